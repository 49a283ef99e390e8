using System;

namespace Talsatia.FTPMonitor
{
	/**
	* This is the base class for FTP list directory. Two
	* derived classes (File and Directory) will implement
	* it.
	*
	*/
	public abstract class ListItem
	{
		public string 		Name;
		public string 		DateTime;
		/// <summary>
		/// Both sizes are protected so each subclass decides what callers may set. A file derives
		/// diskSize from size, while a directory takes both as sums.
		/// </summary>
		protected ulong 	size;       // Size of the file. In bytes.
		protected ulong		diskSize;    // Disk space used. In bytes
		/// <summary>
		/// Filled only for directories reached by FtpClient's recursive walk; null otherwise.
		/// </summary>
		public ListItem []	ListItems;
	}

	/**
	* This class represents the file.
	*/
	public class FileListItem : ListItem
	{
		public ulong		Size
		{
			get
			{
				return size;
			}
			// Disk use is size rounded up to whole 4096-byte blocks: 5000 gives 8192, 4096 stays
			// 4096, and 0 stays 0.
			set
			{
				size					= value;
				long				remainder;

				Math.DivRem ((long)size, 4096, out remainder);
				if (remainder > 0)
					diskSize		= size - (ulong)remainder + 4096;
				else
					diskSize 		= size;
			}
		}

		/// <summary>
		/// Read-only; it changes only through Size.
		/// </summary>
		public ulong		DiskSize
		{
			get
			{
				return diskSize;
			}
		}
	}

	/**
	* This class represents the directory.
	*
	*/
	public class DirectoryListItem : ListItem
	{
		/// <summary>
		/// Number of files in the whole subtree, not counting directories.
		/// </summary>
		public int				FileCount;
		/// <summary>
		/// Sum of the file sizes below this directory, filled in by the walk; 0 until then.
		/// </summary>
		public ulong		Size
		{
			get
			{
				return size;
			}
			set
			{
				size					= value;
			}
		}

		public ulong		DiskSize
		{
			get
			{
				return diskSize;
			}
			set
			{
				diskSize				= value;
			}
		}	
	}

	/**
	* FTP protocal LIST result is different from one
	* OS to another. And even different from one FTP
	* server to another FTP server. This is the utility
	* parse the listings and provides list directory using
	* a consistent manner.
	*
	* Following list styles are supported:
	*
	*                         UNIX style             
	*  drwxrwxrwx   2 root     staff        4096 Dec  1  1998 LibDemo
	*  -rw-rw-rw-   1 root     other      114176 Jun 24  1999 classes.zip
	*  lrwxrwxrwx   1 root     staff          26 Feb 26 10:46 pub -> /usr/local/ftp/pub
	*  brwxr-x---   1 root     sys       112213 Sep  8  1999 fd0
	*  crw-r-----   1 root     sys       112213 Sep  8  1999 fd0
	*
	*                         MICROSOFT STYLE
	*  08-25-99  10:36AM       <DIR>          FAQ
	*  12-15-95  10:20AM                  393 Readme.txt
	*
	*  Usage:
	*   strList -- the listing lines separated by '\n'
	*   systemType -- The remote FTP system type. which obtain by
	*                 send SYST FTP command. 
	*/
	public class FtpListResult
	{
		public const int DIRECTORY = 1;
		public const int FILE = 2;
		public const int LINK = 3;
		public const int BLK_DEV = 4;
		public const int CHAR_DEV = 5;
		public const int OTHERS = 6;

		/// <summary>
		/// Parallel arrays with one slot per listing line, all read at the position held in index.
		/// </summary>
		private int[] type;
		private ulong[] size;
		private string[] permission;
		private string[] owner;
		private string[] group;
		private string[] name;
		private string[] date;
		/// <summary>
		/// Starts before the first entry, so Next() must return true before any property is read.
		/// </summary>
		private int index = -1;

		private bool DEBUG = false;

		/** return the date */
		public string Date
		{
			get
			{
				return date[index]; 
			}
		}
	
		/** return the group */
		public string Group
		{
			get
			{
				return group[index];
			}
		}

		/** return the name */
		public string Name
		{
			get
			{
				return name[index];
			}
		}

		/** return the owner */
		public string Owner
		{
			get
			{
				return owner[index];
			}
		}

		/** return the permission */
		public string Permission
		{
			get
			{
				return permission[index];
			}
		}

		/** return the size */
		public ulong Size
		{
			get
			{
				return size[index];
			}
		}

		/** return the type */
		public int Type
		{
			get
			{
				return type[index];
			}
		}

		/** return the result of whether the owner can read */
		public bool OwnerReadable
		{
			get
			{
				// DOS listings carry no permissions, so every check reports true for them.
				if (permission[index].Equals(""))
				       return true;

				// Positions 0 to 8 map the nine characters after the type letter: "rwxr-x---"
				// gives owner rwx, group r-x, global ---.
				if (permission[index][0] == '-')
				{
					return false;
				}
				return true;
			}
		}

		/** return the result of whether the owner can write */
		public bool OwnerWritable
		{
			get
			{
				if (permission[index].Equals(""))
				       return true;
				if (permission[index][1] == '-')
				{
					return false;
				}
				return true;
			}
		}


		/** return the result of whether the owner can execute */
		public bool OwnerExecutable
		{
			get
			{
				if (permission[index].Equals(""))
				       return true;
				if (permission[index][2] == '-')
				{
					return false;
				}
				return true;
			}
		}


		/** return the result of whether the group can read */
		public bool GroupReadable
		{
			get
			{
				if (permission[index].Equals(""))
				       return true;
				if (permission[index][3] == '-')
				{
					return false;
				}
				return true;
			}
		}

		/** return the result of whether the group can write */
		public bool GroupWritable
		{
			get
			{
				if (permission[index].Equals(""))
				       return true;
				if (permission[index][4] == '-')
				{
					return false;
				}
				return true;
			}
		}

		/** return the result of whether the group can execute */
		public bool GroupExecutable
		{
			get
			{
				if (permission[index].Equals(""))
				       return true;
				if (permission[index][5] == '-')
				{
					return false;
				}
				return true;
			}
		}


		/** return the result of whether the global can read */
		public bool GlobalReadable
		{
			get
			{
				if (permission[index].Equals(""))
				       return true;
				if (permission[index][6] == '-')
				{
					return false;
				}
				return true;
			}
		}

		/** return the result of whether the global can write */
		public bool GlobalWritable
		{
			get
			{
				if (permission[index].Equals(""))
				       return true;
				if (permission[index][7] == '-')
				{
					return false;
				}
				return true;
			}
		}

		/** return the result of whether the global can execute */
		public bool GlobalExecutable
		{
			get
			{
				if (permission[index].Equals(""))
				       return true;
				if (permission[index][8] == '-')
				{
					return false;
				}
				return true;
			}
		}


		/** return the number of list */
		public int Count
		{
			get
			{
				if (name == null)
					return 0;
				return name.Length;
			}
		}

		/** next list */
		public bool Next()
		{
			// Also false when nothing was parsed, such as after an empty list.
			if (name == null || index >= name.Length - 1)
				return false;
			index ++;
			return true;
		}

		/** parse the list string 
		*
		* @param strlist list string
		* @param system_type ftp remote system type
		*
		*/

		public void ParseList(string strlist, string system_type)
		{
			if (DEBUG)
			{
				Console.Out.WriteLine("FtpListResult: Remote system type is " + system_type);
				Console.Out.WriteLine("FtpListResult: Parsing list ....... ");
			}

			if (strlist.Length <= 0)
			{
				if (DEBUG)
					Console.Out.WriteLine("FtpListResult: Length of String == 0, return.");
				return;
			}

			// system_type must not be null. Any type not containing "windows" is treated as
			// Unix-like.
			if (system_type.ToLower().IndexOf("windows") == -1)
			{
				// Unix like system
				switch (strlist[0])
		        	{
					case 'd' : 
					case '-' : 
					case 'l' :
					case 'b' : 
					case 'c' :
						parseUnixList(strlist, 0);
						break;
					default  :
				               // A Unix listing that does not start with a type letter is taken to
				               // begin with a header line, such as "total 24", which is skipped.
				               parseUnixList(strlist, 1);
				               break;
				}
			}
			else
			{
				// Windows like system
				switch (strlist[0])
				{
					case 'd' : 
					case '-' : 
					case 'l' : 
					case 'b' :
					case 'c' :
						parseUnixList(strlist, 0);
						break;
					
					// A Windows server may still send Unix-style lines, so the first character
					// decides the format.
					default  :
						parseDosList(strlist);	
						break;
				}
			}
		}

		/** get the directory listing info in a UNIX format */ 
		private void parseUnixList(string strlist, int skip)
		{
			string    token;
			// The skipped header line is left out of the entry count.
			int        count = countLine(strlist) - skip;

			if (DEBUG)
				Console.Out.WriteLine("FtpListResult: Parse UNIX format list ...... skip " + skip + " line");
				
			type              = new int[count];
			permission        = new string[count];
			owner             = new string[count];
			group             = new string[count];
			size              = new ulong[count];
			name              = new string[count];
			date              = new string[count];
			int        index  = 0;
			int        start  = 0;
			int        subLen = 0;

			if (skip == 1)
			{
				// skip first line
				start = strlist.IndexOf('\n') + 1;
			}

			for (int j = 0; j < count; j ++)
			{

				// get sub-string
				subLen = strlist.Substring(start).IndexOf('\n');
				// The last line may have no '\n'.
				if (subLen == -1)
					subLen = strlist.Length - start;
				// get substring. skip last character which is '\n'
				token  = strlist.Substring(start, start + subLen - start);

				if (DEBUG)
					Console.Out.WriteLine("FtpListResult: " + token);

				// point to next token
				start += subLen + 1;

				// find out the missing column
				int count2 = 3;

				Tokenizer     tok    = new Tokenizer (token, " ");
				token                = tok.NextToken();
				type[j]              = parseType (token);
				permission[j]        = parsePermission(token);

				// skip one column. Don't know what information in here.
				tok.NextToken();
				owner[j]             = tok.NextToken();
				group[j]             = tok.NextToken();
				string     tempString= "";
				
				// Device entries have an extra column before the date. It is kept here in case it
				// has to serve as the size.
				if (type[j]          == BLK_DEV ||
					type[j]          == CHAR_DEV)
				{
					tempString       = tok.NextToken();
				}
                        
				date[j]              = "";
				try
				{
					size[j]          = ulong.Parse (token = tok.NextToken());
				}
				catch (FormatException )
				{
					// A non-numeric value means the listing has no group column: the value read as
					// group is the size, and the token just read is the month. Example:
					// "-rw-r--r-- 1 root 114176 Jun 24 1999 x" gives size 114176 and date "Jun 24
					// 1999". For device entries the extra column is used when group does not
					// parse. Either way, group is blanked.
					try
					{
						size[j]       = ulong.Parse(group[j]);

					}
					catch (FormatException )
					{
						size[j]       = ulong.Parse(tempString);
					}
					date[j]          = token + " ";
					// The month is already taken, so only the day and the year or time remain.
					count2           = 2;
					group[j]         = "";
				}

				for (int i = 0; i < count2; i ++)
				{
					if (i > 0)
						date[j] += " ";
					date[j] += tok.NextToken();
				}

				name[j] = tok.NextToken("\n").Trim();

				// remove link information
				if (type[j] == LINK)
				{
					// Link entries read "pub -> /usr/local/ftp/pub"; only the part before the last
					// "->" is kept.
					int      iIndex = name[j].LastIndexOf("->");
					if (iIndex > -1)
						name[j] = name[j].Substring(0, iIndex).Trim();
				}
			}

			if (DEBUG)
				Console.Out.WriteLine("FtpListResult: Parse list finished.");

		}

		private void parseDosList(string strlist)
		{
			string    token;
			if (DEBUG)
				Console.Out.WriteLine("FtpListResult: Parsing MS-DOS list ..... ");

			int      list_number = countLine(strlist);

			type                 = new int[list_number];
			permission           = new string[list_number];
			owner                = new string[list_number];
			group                = new string[list_number];
			size                 = new ulong[list_number];
			name                 = new string[list_number];
			date                 = new string[list_number];

			int      start        = 0;
			int      subLen       = 0;

			for (int i = 0; i < list_number; i++)
			{
				// get sub-string
				subLen = strlist.Substring(start).IndexOf('\n');
				// The last line may have no '\n'.
				if (subLen == -1)
					subLen = strlist.Length - start;
				// get substring. skip last character '\n'
				token  = strlist.Substring(start, start + subLen - start);
				// point to next token
				start += subLen + 1;

				permission[i] = "";
				owner[i]      = "";
				group[i]      = "";

				Tokenizer  tok = new Tokenizer (token, " ");
				// The date and time columns, joined as "08-25-99 10:36AM".
				date[i]        = tok.NextToken() + " " + tok.NextToken();
				token          = tok.NextToken();
				// "<DIR>" stands in place of the size for directories, and the size is recorded as
				// 0.
				if (token.Equals("<DIR>"))
				{
					type[i]  = DIRECTORY;
					size[i]  = 0;
				}
				else
				{
					type[i]  = FILE;
					size[i]  = ulong.Parse(token);
				}
				name[i]  = tok.NextToken ("\n").Trim();
			}

			if (DEBUG)
				Console.Out.WriteLine("FtpListResult: Parse finished.");
		}

		/** parse the type */
		private int parseType(string str)
		{
			char first = str[0];
			int  type = 0;

			if (first == 'd')
				type = DIRECTORY;
			else if (first == '-')
				type = FILE;
			else if (first == 'l')
				type = LINK;
			else if (first == 'b')
				type = BLK_DEV;
			else if (first == 'c')
				type = CHAR_DEV;
			else
				type = OTHERS;

			return type;
		}

		/** parse the permission */
		private string parsePermission(string str)
		{
			// Drops the type letter: "drwxrwxrwx" gives "rwxrwxrwx".
			return str.Substring(1, str.Length - 1);
		}

		/** count the number of entries for this list */
		private int countLine(string str)
		{
			int start = 0;
			int num = 0;
			int length;

			// Counts lines ending in '\n', plus a final unterminated one: "a\nb\n" and "a\nb" both
			// give 2, and "" gives 0.
			while ((length = str.Substring(start).IndexOf("\n")) != -1)
			{
				num ++;
				start += length + 1;
			}

			if (str.Substring(start).Length > 0)
				num ++;

			
			if (DEBUG)
				Console.Out.WriteLine("FtpListResult: " + num + " number of lines counted.");

			return num;
		}
	}
}
