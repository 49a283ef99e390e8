/*
 * Builds a file row, appending formatted size and disk-size subitems and a blank file-count
 * column.
 */
namespace Talsatia.FTPMonitor
{

	using System;
	using System.Windows.Forms;


	public class FileListViewItem: DirInfoListViewItem
	{
		public FileListViewItem(FileListItem fli)
		{
			Text = Name = fli.Name;
			// Fields, not setters, since subitems 1 and 2 don't exist yet.
			size = fli.Size;
			SubItems.Add(Talsatia.Common.BinarySizeFormat.Format(size));
			diskSize = fli.DiskSize;
			SubItems.Add(Talsatia.Common.BinarySizeFormat.Format(diskSize));
			SubItems.Add("");
			DateTime = fli.DateTime;
			SubItems.Add(DateTime);
			ImageIndex = (int)Image.File;
		}
	}

}
