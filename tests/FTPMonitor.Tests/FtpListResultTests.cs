/*
 * Feeds FtpListResult.ParseList fixed listing texts together with the server's SYST reply, then
 * walks the entries with Next and checks each one's fields. The reply chooses between the Unix and
 * DOS line forms. The extern alias takes the type from the assembly referenced as service.
 */
extern alias service;
using Xunit;
using FtpListResult = service::Talsatia.FTPMonitor.FtpListResult;

namespace FTPMonitor.Tests
{
	public class FtpListResultTests
	{
		[Fact]
		public void UnixListingSkipsTheHeaderAndReadsEachKindOfLine()
		{
			FtpListResult r = new FtpListResult();
			// "total 24" is not an entry, so six lines give a Count of 5. Runs of spaces inside
			// the date collapse to one, and a name may contain a space.
			r.ParseList("total 24\r\n" +
				"drwxr-x---   2 root     staff        4096 Dec  1  1998 LibDemo\r\n" +
				"-rw-rw-rw-   1 root     other      114176 Jun 24 10:46 two words.zip\r\n" +
				"lrwxrwxrwx   1 root     staff          26 Feb 26 10:46 pub -> /usr/local/ftp/pub\r\n" +
				"brwxr-x---   1 root     sys       112213 Sep  8  1999 fd0\r\n" +
				"-rw-r--r--   1 root     5000 Jun 24  1999 nogroup\r\n", "215 UNIX Type: L8");

			Assert.Equal(5, r.Count);
			Assert.True(r.Next());
			// A leading d gives DIRECTORY. The group's r-x gives GroupExecutable, and the others'
			// --- leaves GlobalReadable false.
			Assert.Equal(FtpListResult.DIRECTORY, r.Type);
			Assert.Equal("LibDemo", r.Name);
			Assert.Equal("staff", r.Group);
			Assert.Equal("Dec 1 1998", r.Date);
			Assert.True(r.GroupExecutable);
			Assert.False(r.GlobalReadable);

			Assert.True(r.Next());
			Assert.Equal(FtpListResult.FILE, r.Type);
			Assert.Equal("two words.zip", r.Name);
			Assert.Equal(114176UL, r.Size);

			Assert.True(r.Next());
			Assert.Equal(FtpListResult.LINK, r.Type);
			// For a link, only the part before " -> " is the name.
			Assert.Equal("pub", r.Name);

			Assert.True(r.Next());
			Assert.Equal(FtpListResult.BLK_DEV, r.Type);
			Assert.Equal(112213UL, r.Size);
			Assert.Equal("Sep 8 1999", r.Date);
			Assert.Equal("fd0", r.Name);

			Assert.True(r.Next());
			// This line has one column fewer, with no group. It still parses: Group is empty and
			// the size is the number just before the date.
			Assert.Equal(5000UL, r.Size);
			Assert.Equal("", r.Group);
			Assert.Equal("Jun 24 1999", r.Date);
			Assert.Equal("nogroup", r.Name);
			Assert.False(r.Next());
		}

		[Fact]
		public void DosListingFromAWindowsServer()
		{
			FtpListResult r = new FtpListResult();
			// With a Windows_NT reply the DOS form is used. <DIR> marks a directory, otherwise the
			// number is the size, and the date and time are joined by a single space.
			r.ParseList("08-25-99  10:36AM       <DIR>          FAQ\r\n" +
				"12-15-95  10:20AM                  393 Read me.txt\r\n", "215 Windows_NT");

			Assert.True(r.Next());
			Assert.Equal(FtpListResult.DIRECTORY, r.Type);
			Assert.Equal("FAQ", r.Name);
			Assert.Equal("08-25-99 10:36AM", r.Date);
			Assert.True(r.Next());
			Assert.Equal(FtpListResult.FILE, r.Type);
			Assert.Equal(393UL, r.Size);
			Assert.Equal("Read me.txt", r.Name);
			// A DOS line has no permission letters, yet a file still reports OwnerWritable.
			Assert.True(r.OwnerWritable);
			Assert.False(r.Next());
		}

		[Fact]
		public void ALastLineWithoutANewlineIsRead()
		{
			FtpListResult unix = new FtpListResult();
			// A final entry that ends without CRLF must still be read, in both forms.
			unix.ParseList("total 8\r\n-rw-r--r--   1 root     staff       5 Jun 24  1999 last", "215 UNIX Type: L8");
			Assert.True(unix.Next());
			Assert.Equal("last", unix.Name);
			Assert.Equal(5UL, unix.Size);

			FtpListResult dos = new FtpListResult();
			dos.ParseList("12-15-95  10:20AM                  393 last.txt", "215 Windows_NT");
			Assert.True(dos.Next());
			Assert.Equal("last.txt", dos.Name);
			Assert.Equal(393UL, dos.Size);
		}

		[Fact]
		public void EmptyListingHasNoEntries()
		{
			FtpListResult r = new FtpListResult();
			r.ParseList("", "215 UNIX Type: L8");
			// Empty text yields no entries, and Next returns false at once.
			Assert.Equal(0, r.Count);
			Assert.False(r.Next());
		}
	}
}
