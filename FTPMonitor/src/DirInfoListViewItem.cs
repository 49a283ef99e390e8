/*
 * Base row for folder and file lists; the Size, DiskSize and FileCount setters store the value and
 * rewrite subitem 1, 2 or 3 to match.
 */
namespace Talsatia.FTPMonitor
{
	using System;
	using System.Windows.Forms;


	public abstract class DirInfoListViewItem: ListViewItem
	{
		public string Name;
		public string DateTime;

		protected int fileCount;
		protected ulong size;
		protected ulong diskSize;

		public int FileCount
		{
			get { return fileCount; } 
			// The setters fail unless the row already has four subitems, so derived constructors
			// must add them first.
			set
			{
				fileCount = value;
				SubItems[3].Text = fileCount.ToString();
			} 
		}
		public ulong Size
		{
			get { return size; }
			set
			{
				size = value;
				SubItems[1].Text = Talsatia.Common.BinarySizeFormat.Format(size);
			}
		}
		public ulong DiskSize
		{
			get { return diskSize; } 
			set
			{
				diskSize = value;
				SubItems[2].Text = Talsatia.Common.BinarySizeFormat.Format(diskSize);
			}
		}
	}

}
