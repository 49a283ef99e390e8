namespace Talsatia.FTPMonitor
{

	using System;
	using System.Collections;


	public class ListViewItemComparer: IComparer
	{
		public bool Ascending = true;
		public int Column;

		public int Compare(object x, object y) 
		{
			long result = 0;
			DirInfoListViewItem xlvi = (DirInfoListViewItem)x;
			DirInfoListViewItem ylvi = (DirInfoListViewItem)y;

			// Folders always sort ahead of files, in both directions; only the order within
			// folders and within files is reversed.
			if (x is DirectoryListViewItem)
			{
				if (y is DirectoryListViewItem)
				{
					if (Ascending)
						result = compare(xlvi, ylvi);
					else 
						result = compare(ylvi, xlvi);
				}
				else
				{
					// y is a file
					result = -1;
				}
			}
			else if (x is FileListViewItem)
			{
				if (y is FileListViewItem)
				{
					if (Ascending)
						result = compare(xlvi, ylvi);
					else 
						result = compare(ylvi, xlvi);
				}
				else
				{
					// y is a directory
					result = 1;
				}
			}
			// If either item is neither subclass, result stays 0 and they count as equal.
			return (int)result;
		}

		private int compare(DirInfoListViewItem x, DirInfoListViewItem y)
		{
			long result = 0;

			switch (Column)
			{
				case 0:
					result = String.Compare(x.Name, y.Name);
					break;

				case 1: // Size
					result = x.Size.CompareTo(y.Size);
					break;

				case 2: // Size on Disk
					result = x.DiskSize.CompareTo(y.DiskSize);
					break;

				case 3: // File Count
					// Subtraction gives the sign; counts are non-negative ints, so it does not
					// overflow.
					result = x.FileCount - y.FileCount;
					break;

				case 4:  // DateTime
					result = String.Compare(x.DateTime, y.DateTime);
					break;
			}

			// Don't return 0 (stay in same order) because they are different directory nodes,
			// so they must be in a different order.
			if ((result == 0)  &&  (Column != 0))
			{
				// If the rankings are the same, compare the item names
				result = String.Compare(x.Name, y.Name);
			}

			return (int)result;
		}
	}

}
