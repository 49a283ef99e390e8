/*
 * A tree node for one remote directory that keeps its listing entry and forwards close,
 * change-directory and recurse requests to the site node, passing itself so the site knows which
 * node to update.
 */
using System.Windows.Forms;

using Talsatia;
using Talsatia.Common;


namespace Talsatia.FTPMonitor
{
	public class DirectoryTreeNode : BaseTreeNode
	{
	public DirectoryListItem DirectoryListItem;

		public DirectoryTreeNode(MainForm mainForm, BaseTreeNode siteTreeNode, DirectoryListItem dli) : base(mainForm)
		{
			this.siteTreeNode = siteTreeNode;
			this.DirectoryListItem = dli;
			this.Text = dli.Name;
			this.ImageIndex = this.SelectedImageIndex = (int)Image.LightFolder;
			// A directory that arrives with its listing counts as already loaded.
			if(dli.ListItems != null)
				this.isListItemsValid = true;
		}

		public SiteTreeNode SiteTreeNode { get { return (SiteTreeNode)this.siteTreeNode; } }

		public void Close()
		{
			this.SiteTreeNode.Close();
		}

		public void ChangeDirectory()
		{
			this.SiteTreeNode.ChangeDirectory(this);
		}

		public string GetPath()
		{
			// Builds the path by walking up directory parents; for example, "pub" under "a" gives
			// "/a/pub".
			if(this.Parent is DirectoryTreeNode)
				return ((DirectoryTreeNode)this.Parent).GetPath() + "/" + this.DirectoryListItem.Name;
			else
				return "/" + this.DirectoryListItem.Name;
		}
		
		public void Recurse()
		{
			this.SiteTreeNode.Recurse(this);
		}
	}
}
