/*
 * The root node for one FTP profile, which owns the FtpClient and routes its asynchronous
 * completions back into the tree. Each command records the target node in curDirTreeNode, starts a
 * client operation and shows the status form. A finished directory change or a successful connect
 * triggers a listing. ListHandler pushes that listing into the target node and closes the status
 * form. RecursiveListHandler stores its result in dli, which Recurse shows in a ResultsForm and
 * then applies to the target node.
 */
using System.Windows.Forms;

using Talsatia;
using Talsatia.Common;


namespace Talsatia.FTPMonitor
{
	public class SiteTreeNode : BaseTreeNode
	{
	private BaseTreeNode curDirTreeNode;
	private DirectoryListItem dli;
	private FtpClient ftp;
	private Profile profile;

		public SiteTreeNode(MainForm mainForm, Profile profile) : base(mainForm)
		{
			this.Initialize(profile);
		}

		private void Initialize(Profile profile)
		{
			// Closes any earlier client before a new one replaces it.
			if(this.ftp != null)
				this.ftp.Close();

			this.profile = profile;
			this.curDirTreeNode = this;
			this.siteTreeNode = this;

			// A null array marks the site as not yet listed.
			this.listViewItems = null;

			this.Text = profile.Name + " - " + profile.Host;
			this.ImageIndex = this.SelectedImageIndex = (int)Image.Closed;

			this.ftp = new FtpClient(profile);
			this.ftp.Debug=true;
			this.ftp.ChangeDirectoryComplete			+= new FtpClient.ChangeDirectoryHandler(this.ChangeDirectoryHandler);
			this.ftp.ConnectComplete					+= new FtpClient.ConnectHandler(this.ConnectHandler);
			this.ftp.ListComplete						+= new FtpClient.ListHandler(this.ListHandler);
			this.ftp.Status								+= new FtpClient.StatusHandler(this.mainForm.UpdateStatusFromThread);
			this.ftp.RecvStatus							+= new FtpClient.RecvStatusHandler(this.mainForm.UpdateStatusRecvFromThread);
			this.ftp.SendStatus							+= new FtpClient.SendStatusHandler(this.mainForm.UpdateStatusSendFromThread);
			this.ftp.RecursiveListComplete				+= new FtpClient.RecursiveListHandler(this.RecursiveListHandler);
		}

		public bool IsConnected { get { return this.ftp.IsConnected; } }
		public Profile							Profile { get { return this.profile; } }
		/// <summary>
		/// Returns true only when connected and a connection field has changed, so the caller knows
		/// to reconnect; in every case the new profile is kept.
		/// </summary>
		public bool SetProfile(Profile value)
		{
			if(this.ftp.IsConnected)
			{
				if(	this.profile.Name		!= value.Name		||
					this.profile.Anonymous	!= value.Anonymous	||
					this.profile.Dir		!= value.Dir		||
					this.profile.Host		!= value.Host		||
					this.profile.Port		!= value.Port		||
					this.profile.Pswd		!= value.Pswd		||
					this.profile.User		!= value.User		)
				{
					this.profile = value;
					return true;
				}
			}
			this.profile = value;
			return false;
		}
		public string CurrentDirectory { get { return this.ftp.CurrentDirectory; } }

		public void Close()
		{
			this.ftp.Close();
			this.Nodes.Clear();
			this.curDirTreeNode = this;
			this.listViewItems = null;
			this.ImageIndex = this.SelectedImageIndex = (int)Image.Closed;
		}

		public void Connect()
		{
			this.Close();
			// Passes in the profile again because SetProfile may have replaced it since the client
			// was created.
			this.ftp.Profile = this.profile;
			this.ftp.AsynchConnect();
			this.mainForm.ShowStatusForm("Connecting to " + this.profile.Host + "...");
			// The icon switches to Open only if the client already reports a connection at this
			// point.
			if(this.ftp.IsConnected)
				this.ImageIndex = this.SelectedImageIndex = (int)Image.Open;
		}

		public void ChangeDirectory(DirectoryTreeNode tn)
		{
			this.curDirTreeNode = tn;
			string path = tn.GetPath();
			this.ftp.AsynchChangeDirectory(path);
			this.mainForm.ShowStatusForm("Changing to " + path + "...");
		}

		public void Recurse()
		{
			if(!this.ftp.IsConnected)
				this.Connect();

			if(this.ftp.IsConnected)
			{
				this.curDirTreeNode = this;
				this.ftp.AsynchRecurse("");
				this.mainForm.ShowStatusForm("Recursing " + this.profile.Host + "/" + this.profile.Dir);
				if(this.ftp.IsConnected)
				{
					// The totals come from dli, which RecursiveListHandler stores.
					ResultsForm resultsForm=new ResultsForm(profile.Name,"",dli.Size,dli.DiskSize,dli.FileCount);
					resultsForm.ShowDialog(mainForm);
				}
			}
			// Update copies the totals into the parent's entry and rebuilds the target node from
			// the recursive listing; a null dli just clears it.
			this.curDirTreeNode.Update(this.dli);
		}
		public void Recurse(DirectoryTreeNode tn)
		{
			this.curDirTreeNode = tn;
			string path = tn.GetPath();
			this.ftp.AsynchRecurse(path);
			this.mainForm.ShowStatusForm("Recursing " + this.profile.Host + "/" + path + "...");
			if(this.ftp.IsConnected)
			{
				ResultsForm resultsForm=new ResultsForm(profile.Name,path,dli.Size,dli.DiskSize,dli.FileCount);
				resultsForm.ShowDialog(mainForm);
			}
			this.curDirTreeNode.Update(this.dli);
		}

		public void ChangeDirectoryHandler()
		{
			// Every completed directory change is followed by a listing, which ListHandler
			// delivers to curDirTreeNode.
			this.ftp.AsynchList();
		}

		public void ConnectHandler(bool connected)
		{
			if(connected)
			{
				this.mainForm.UpdateConnectStatusFromThread();
				this.ftp.AsynchList();
			}
			else
			{
				// The status window is closed before the error is raised.
				this.mainForm.CloseStatusFormFromThread();
				// Shown on the window's thread too, after the status window's close.
				this.mainForm.BeginInvoke(new MethodInvoker(delegate { TalsatiaMsg.DisplayError(this.mainForm, "Unable to connect to server."); }));
			}
		}
	
		public void ListHandler(ListItem[] lis)
		{
			// The setter blocks until the tree is rebuilt, so the status form closes only after
			// the new contents are shown.
			this.curDirTreeNode.ListItems = lis;

			this.mainForm.CloseStatusFormFromThread();
		}
	
		public void RecursiveListHandler(DirectoryListItem dli)
		{
			// Kept for the Recurse call that is waiting on the status form.
			this.dli = dli;

			this.mainForm.CloseStatusFormFromThread();
		}
	}
}
