/*
 * Builds a folder row from a tree node; size, disk size and count are filled only when the node's
 * list items are valid, else left blank.
 */
namespace Talsatia.FTPMonitor
{

	using System;
	using System.Windows.Forms;


	public class DirectoryListViewItem: DirInfoListViewItem
	{
		public DirectoryTreeNode DirectoryTreeNode;

		public DirectoryListViewItem(DirectoryTreeNode dtn)
		{
			DirectoryTreeNode = dtn;
			Text = Name = dtn.DirectoryListItem.Name;
			// Placeholders let the setters below write indexes 1 to 3.
			SubItems.Add("");
			SubItems.Add("");
			SubItems.Add("");
			DateTime = dtn.DirectoryListItem.DateTime;
			SubItems.Add(DateTime);
			if (dtn.IsListItemsValid)
			{
				Size = dtn.DirectoryListItem.Size;
				DiskSize = dtn.DirectoryListItem.DiskSize;
				FileCount = dtn.DirectoryListItem.FileCount;
			}

			ImageIndex = (int)Image.LightFolder;
		}
	}
}
