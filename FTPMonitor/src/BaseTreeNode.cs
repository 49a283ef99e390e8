/*
 * Tree nodes that mirror a remote directory listing. The ListItems setter hands a listing to the
 * form's thread through Invoke. There UpdateListItems clears the child nodes, rebuilds them and a
 * matching array of list-view items, expands the node and asks the form to refresh its list view.
 * Directory entries become child DirectoryTreeNodes, which are filled recursively when their own
 * listing is already present. Update first copies a directory's totals into this node's entry in
 * the parent's list view, then rebuilds.
 */
using System.Windows.Forms;

using Talsatia;
using Talsatia.Common;

namespace Talsatia.FTPMonitor
{
	public enum Image
	{
		Closed = 0,
		Open = 1,
		LightFolder = 2,
		DarkFolder = 3,
		File = 4
	}

	public abstract class BaseTreeNode : TreeNode
	{
	public		delegate void DelegateUpdateListItems(ListItem[] lis);
	public		DelegateUpdateListItems delegateUpdateListItems;

	protected	MainForm mainForm;
	protected	ListViewItem[] listViewItems;
	protected	BaseTreeNode siteTreeNode;
	/// <summary>
	/// Set by UpdateListItemsRecursively once listViewItems has been filled.
	/// </summary>
	protected	bool isListItemsValid = false;

		public BaseTreeNode(MainForm mainForm)
		{
			this.mainForm = mainForm;
			this.delegateUpdateListItems = new DelegateUpdateListItems(UpdateListItems);
		}

		public ListViewItem[] ListViewItems { get { return this.listViewItems; } }
		public bool IsListItemsValid { get { return this.isListItemsValid; } }

		public ListItem[] ListItems
		{
			// Invoke blocks the calling thread, such as an FTP callback, until the rebuild has run
			// on the thread that owns the form.
			set { mainForm.Invoke(this.delegateUpdateListItems, new object[]{value}); }
		}

		public void Update(DirectoryListItem dli)
		{
			if(dli != null && this.Parent is BaseTreeNode)
			{
				BaseTreeNode tn = (BaseTreeNode)this.Parent;
				foreach(ListViewItem lvi in tn.ListViewItems)
				{
					if(lvi is DirectoryListViewItem)
					{
						DirectoryListViewItem dlvi = (DirectoryListViewItem)lvi;
						// Compares references to find the parent's list entry that stands for this
						// node.
						if(dlvi.DirectoryTreeNode == this)
						{
							dlvi.FileCount = dli.FileCount;
							dlvi.Size = dli.Size;
							dlvi.DiskSize = dli.DiskSize;
						}
					}
				}
			}

			// A null listing still clears the children and refreshes the list view.
			if(dli != null)
				this.UpdateListItems(dli.ListItems);
			else
				this.UpdateListItems(null);
		}

		public void UpdateListItems(ListItem[] lis)
		{
			// get rid of all the nodes
			this.Nodes.Clear();

			// if not null, update nodes
			if(lis != null)
			{
				this.UpdateListItemsRecursively(lis);
				this.Expand();
			}

			// update listview
			this.mainForm.UpdateListView();
		}

		public void UpdateListItemsRecursively(ListItem[] lis)
		{
			// The root node keeps its own image; other nodes go from LightFolder, set at
			// construction, to DarkFolder once their contents are loaded.
			if(this.Parent != null)
				this.ImageIndex = this.SelectedImageIndex = (int)Image.DarkFolder;

			// The array matches lis in length and order, so listViewItems[i] always describes
			// lis[i].
			this.listViewItems = new ListViewItem[lis.Length];

			for(int i = 0; i < lis.Length; i++)
			{
				ListItem li = lis[i];

				if(li is DirectoryListItem)
				{
					DirectoryListItem dli = (DirectoryListItem)li;
					// Children share this node's siteTreeNode, so commands from any depth reach
					// the same site.
					DirectoryTreeNode tn = new DirectoryTreeNode(this.mainForm, this.siteTreeNode, dli);
					DirectoryListViewItem lvi = new DirectoryListViewItem(tn);
					this.listViewItems[i] = lvi;
					this.Nodes.Add(tn);
					// Descends only into directories whose listing is already present; the others
					// stay light folders until they are listed.
					if(dli.ListItems != null)
						tn.UpdateListItemsRecursively(dli.ListItems);
				}
				else if(li is FileListItem)
				{
					FileListViewItem lvi = new FileListViewItem((FileListItem)li);
					this.listViewItems[i] = lvi;
				}
				else
				{
					this.listViewItems[i] = new ListViewItem(li.Name);
				}
			}
			this.isListItemsValid = true;
		}
	}
}
