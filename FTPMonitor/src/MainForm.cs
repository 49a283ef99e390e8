/*
 * The main window, plus the program's entry point, which points the shared settings and licence
 * check at this program before the window runs. Load checks the install, adds one tree node per
 * stored profile and starts the update service. Selecting a node fills the right-hand list from
 * that node's listing, reading a folder from the server first when its listing is not current. The
 * FTP client's threads report back through the FromThread methods, which queue work onto the
 * window's thread with BeginInvoke. The modal status window and its close request may arrive in
 * either order, so a counter lets a close that comes first cancel the next show.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Talsatia.Common;

namespace Talsatia.FTPMonitor
{
	/// <summary>
	/// The window program's main window: the sites and their folders in a tree, the selected
	/// node's listing, the client's status and the commands exchanged with the server.
	/// </summary>
	public class MainForm : TalsatiaForm
	{
		// The licence's registry entry and its DES key.
		private const string REGISTRY_KEY	= "7C3E9A52-4D1B-4F86-A0E2-5B9D13C6F7A8";
		private const string PRIVATE_KEY	= "FtpM0n1t";

		/// <summary>
		/// The signature used to carry one message string to the window's thread through
		/// BeginInvoke.
		/// </summary>
		public delegate void DelegateStatus(string msg);

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mnu;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuNewSite;
		private System.Windows.Forms.MenuItem mnuProperties;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.MenuItem mnuSep1;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.MenuItem mnuSite;
		private System.Windows.Forms.MenuItem mnuConnect;
		private System.Windows.Forms.MenuItem mnuDisconnect;
		private System.Windows.Forms.MenuItem mnuCalculate;
		private System.Windows.Forms.MenuItem mnuTools;
		private System.Windows.Forms.MenuItem mnuOptions;
		private System.Windows.Forms.MenuItem mnuViewLog;
		private System.Windows.Forms.MenuItem mnuServiceConfig;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuTip;
		private System.Windows.Forms.MenuItem mnuAbout;
		private System.Windows.Forms.TreeView tvw;
		private System.Windows.Forms.Splitter splitterTree;
		private System.Windows.Forms.ListView lvw;
		private System.Windows.Forms.ColumnHeader clmName;
		private System.Windows.Forms.ColumnHeader clmSize;
		private System.Windows.Forms.ColumnHeader clmDiskSize;
		private System.Windows.Forms.ColumnHeader clmFiles;
		private System.Windows.Forms.ColumnHeader clmDate;
		private System.Windows.Forms.Splitter splitterCommands;
		private System.Windows.Forms.ListView lvwCommands;
		private System.Windows.Forms.ColumnHeader clmCommand;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.ImageList img;

		/// <summary>
		/// Shared with lvw as its sorter; lvw_ColumnClick changes its Column and Ascending and then
		/// asks lvw to sort again.
		/// </summary>
		private ListViewItemComparer comparer = new ListViewItemComparer();
		/// <summary>
		/// Stays null if Load stops at the licence check or throws before this is set, hence the
		/// null check in MainForm_Closing.
		/// </summary>
		private UpdateService updateService;
		/// <summary>
		/// Set only while ShowStatusForm's modal dialog is open; CloseStatusForm uses null to mean
		/// no window is up.
		/// </summary>
		private StatusForm statusForm;
		// Closes that came while no status window was up; each ends the next one at once.
		private int statusClosesPending = 0;

		public MainForm()
		{
			InitializeComponent();
			// lvw exists only after InitializeComponent, so the sorter is attached here.
			lvw.ListViewItemSorter = comparer;
		}

		[STAThread]
		static void Main()
		{
			// NVS starts REG_PATH as SOFTWARE\Talsatia\ with a trailing backslash, so settings go
			// under SOFTWARE\Talsatia\FTPMonitor. All of these are set before Application.Run
			// because Load reads NVS and LicenseInfo.
			NVS.REG_PATH += "FTPMonitor";
			NVS.SERVICE_NAME = "FTPMonitor";
			NVS.LOG_FILE = "FTPMonitor.log";
			LicenseInfo.REGISTRY_KEY = REGISTRY_KEY;
			LicenseInfo.PRIVATE_KEY = PRIVATE_KEY;
			Application.Run(new MainForm());
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mnu = new System.Windows.Forms.MainMenu();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuNewSite = new System.Windows.Forms.MenuItem();
			this.mnuProperties = new System.Windows.Forms.MenuItem();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.mnuSep1 = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.mnuSite = new System.Windows.Forms.MenuItem();
			this.mnuConnect = new System.Windows.Forms.MenuItem();
			this.mnuDisconnect = new System.Windows.Forms.MenuItem();
			this.mnuCalculate = new System.Windows.Forms.MenuItem();
			this.mnuTools = new System.Windows.Forms.MenuItem();
			this.mnuOptions = new System.Windows.Forms.MenuItem();
			this.mnuViewLog = new System.Windows.Forms.MenuItem();
			this.mnuServiceConfig = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuTip = new System.Windows.Forms.MenuItem();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			this.tvw = new System.Windows.Forms.TreeView();
			this.img = new System.Windows.Forms.ImageList(this.components);
			this.splitterTree = new System.Windows.Forms.Splitter();
			this.lvw = new System.Windows.Forms.ListView();
			this.clmName = new System.Windows.Forms.ColumnHeader();
			this.clmSize = new System.Windows.Forms.ColumnHeader();
			this.clmDiskSize = new System.Windows.Forms.ColumnHeader();
			this.clmFiles = new System.Windows.Forms.ColumnHeader();
			this.clmDate = new System.Windows.Forms.ColumnHeader();
			this.splitterCommands = new System.Windows.Forms.Splitter();
			this.lvwCommands = new System.Windows.Forms.ListView();
			this.clmCommand = new System.Windows.Forms.ColumnHeader();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.SuspendLayout();
			// 
			// mnu
			// 
			this.mnu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuFile, this.mnuSite, this.mnuTools, this.mnuHelp});
			this.mnuFile.Text = "&File";
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuNewSite, this.mnuProperties, this.mnuDelete, this.mnuSep1, this.mnuExit});
			this.mnuNewSite.Text = "&New Site...";
			this.mnuNewSite.Click += new System.EventHandler(this.mnuNewSite_Click);
			this.mnuProperties.Text = "&Properties...";
			this.mnuProperties.Click += new System.EventHandler(this.mnuProperties_Click);
			this.mnuDelete.Text = "&Delete Site";
			this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
			this.mnuSep1.Text = "-";
			this.mnuExit.Text = "E&xit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			this.mnuSite.Text = "&Site";
			this.mnuSite.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuConnect, this.mnuDisconnect, this.mnuCalculate});
			this.mnuConnect.Text = "&Connect";
			this.mnuConnect.Click += new System.EventHandler(this.mnuConnect_Click);
			this.mnuDisconnect.Text = "&Disconnect";
			this.mnuDisconnect.Click += new System.EventHandler(this.mnuDisconnect_Click);
			this.mnuCalculate.Text = "Calculate &Size";
			this.mnuCalculate.Click += new System.EventHandler(this.mnuCalculate_Click);
			this.mnuTools.Text = "&Tools";
			this.mnuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuOptions, this.mnuViewLog, this.mnuServiceConfig});
			this.mnuOptions.Text = "&Options...";
			this.mnuOptions.Click += new System.EventHandler(this.mnuOptions_Click);
			this.mnuViewLog.Text = "View &Log...";
			this.mnuViewLog.Click += new System.EventHandler(this.mnuViewLog_Click);
			this.mnuServiceConfig.Text = "&Service Configuration...";
			this.mnuServiceConfig.Click += new System.EventHandler(this.mnuServiceConfig_Click);
			this.mnuHelp.Text = "&Help";
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuTip, this.mnuAbout});
			this.mnuTip.Text = "&Tip of the Day...";
			this.mnuTip.Click += new System.EventHandler(this.mnuTip_Click);
			this.mnuAbout.Text = "&About FTPMonitor...";
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			// 
			// img
			// 
			this.img.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.img.ImageSize = new System.Drawing.Size(16, 16);
			this.img.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("img.ImageStream")));
			this.img.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// tvw
			// 
			this.tvw.Dock = System.Windows.Forms.DockStyle.Left;
			this.tvw.HideSelection = false;
			this.tvw.ImageList = this.img;
			this.tvw.Name = "tvw";
			this.tvw.Size = new System.Drawing.Size(200, 400);
			this.tvw.TabIndex = 0;
			this.tvw.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvw_AfterSelect);
			// 
			// splitterTree
			// 
			this.splitterTree.Location = new System.Drawing.Point(200, 0);
			this.splitterTree.Name = "splitterTree";
			this.splitterTree.Size = new System.Drawing.Size(3, 400);
			// 
			// lvw
			// 
			this.lvw.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.clmName, this.clmSize, this.clmDiskSize, this.clmFiles, this.clmDate});
			this.lvw.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvw.FullRowSelect = true;
			this.lvw.MultiSelect = false;
			this.lvw.Name = "lvw";
			this.lvw.SmallImageList = this.img;
			this.lvw.TabIndex = 1;
			this.lvw.View = System.Windows.Forms.View.Details;
			this.lvw.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvw_ColumnClick);
			this.lvw.DoubleClick += new System.EventHandler(this.lvw_DoubleClick);
			this.clmName.Text = "Name";
			this.clmName.Width = 160;
			this.clmSize.Text = "Size";
			this.clmSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.clmSize.Width = 80;
			this.clmDiskSize.Text = "Size on Disk";
			this.clmDiskSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.clmDiskSize.Width = 80;
			this.clmFiles.Text = "Files";
			this.clmFiles.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.clmFiles.Width = 50;
			this.clmDate.Text = "Date";
			this.clmDate.Width = 110;
			// 
			// splitterCommands
			// 
			this.splitterCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitterCommands.Name = "splitterCommands";
			this.splitterCommands.Size = new System.Drawing.Size(640, 3);
			// 
			// lvwCommands
			// 
			this.lvwCommands.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.clmCommand});
			this.lvwCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lvwCommands.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvwCommands.Name = "lvwCommands";
			this.lvwCommands.Size = new System.Drawing.Size(640, 100);
			this.lvwCommands.TabIndex = 2;
			this.lvwCommands.View = System.Windows.Forms.View.Details;
			this.clmCommand.Width = 600;
			// 
			// statusBar
			// 
			this.statusBar.Name = "statusBar";
			this.statusBar.Text = "Ready";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(680, 480);
			this.Controls.Add(this.lvw);
			this.Controls.Add(this.splitterTree);
			this.Controls.Add(this.tvw);
			this.Controls.Add(this.splitterCommands);
			this.Controls.Add(this.lvwCommands);
			this.Controls.Add(this.statusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mnu;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultLocation;
			this.Text = "FTPMonitor";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// On failure the window closes from inside Load, before any site is loaded or
			// updateService is created.
			if (!LicenseInfo.ValidateInstall(this))
			{
				Close();
				return;
			}

			// Any failure while loading is shown as a message, and the window stays open with
			// whatever sites were added before it.
			try
			{
				LoadWindowState();
				foreach (Profile profile in Profile.GetProfiles())
					tvw.Nodes.Add(new SiteTreeNode(this, profile));
				UpdateMenus();

				if (NVS.ShowTipOfTheDay)
					new TipOfTheDayForm().ShowDialog(this);

				// Created last, so it starts only after the tip dialog, which blocks, has been
				// closed.
				updateService = new UpdateService(this, "FTPMonitor");
			}
			catch (Exception ex)
			{
				TalsatiaMsg.DisplayError(this, ex.Message);
			}
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The flag goes to the update service first; then every site node closes its
			// connection before the window state is saved.
			if (updateService != null)
				updateService.isClosing = true;
			foreach (SiteTreeNode node in tvw.Nodes)
				node.Close();
			SaveWindowState();
		}

		/// <summary>The site of the selected node, or null.</summary>
		private SiteTreeNode SelectedSite
		{
			get
			{
				// A folder node gives the site it belongs to; for any other node the as cast gives
				// the site node itself or null.
				if (tvw.SelectedNode is DirectoryTreeNode)
					return ((DirectoryTreeNode)tvw.SelectedNode).SiteTreeNode;
				return tvw.SelectedNode as SiteTreeNode;
			}
		}

		private void UpdateMenus()
		{
			SiteTreeNode site = SelectedSite;
			// All four site commands depend only on a site being selected; Disconnect also needs
			// that site to be connected.
			mnuProperties.Enabled = mnuDelete.Enabled = mnuConnect.Enabled = mnuCalculate.Enabled = site != null;
			mnuDisconnect.Enabled = site != null && site.IsConnected;
		}

		/// <summary>Shows the selected node's listing.</summary>
		public void UpdateListView()
		{
			// BeginUpdate and EndUpdate stop a redraw for each added item. A node whose listing is
			// null leaves the list empty.
			lvw.BeginUpdate();
			lvw.Items.Clear();
			BaseTreeNode node = tvw.SelectedNode as BaseTreeNode;
			if (node != null && node.ListViewItems != null)
				lvw.Items.AddRange(node.ListViewItems);
			lvw.EndUpdate();
		}

		/// <summary>
		/// Shows the message in a modal window until CloseStatusFormFromThread closes it.
		/// </summary>
		public void ShowStatusForm(string msg)
		{
			// Handles a close that was queued before this show. For example, a quick operation
			// posts its close first, so the count goes 0 to 1, and this show then lowers it back
			// to 0 and opens nothing.
			if (statusClosesPending > 0)
			{
				statusClosesPending--;
				return;
			}
			statusForm = new StatusForm(msg);
			// ShowDialog blocks, but it keeps processing the window's messages, so a
			// CloseStatusForm queued by a client thread still runs and finds statusForm set.
			statusForm.ShowDialog(this);
			statusForm.Dispose();
			statusForm = null;
		}

		private void CloseStatusForm()
		{
			if (statusForm == null)
				statusClosesPending++;
			else
				statusForm.Done();
		}

		private void UpdateStatus(string msg)
		{
			statusBar.Text = msg;
		}

		private void AddCommand(string msg, Color color)
		{
			ListViewItem item = new ListViewItem(msg);
			item.ForeColor = color;
			lvwCommands.Items.Add(item);
			// Scrolls so the newest command line stays in view.
			item.EnsureVisible();
		}

		// The FromThread methods are called on the FTP client's threads and run on the window's.
		public void UpdateStatusFromThread(string msg)
		{
			// BeginInvoke returns at once, so the client thread does not wait for the window to
			// update.
			BeginInvoke(new DelegateStatus(UpdateStatus), new object[] { msg });
		}

		public void UpdateStatusRecvFromThread(string msg)
		{
			// Received lines are shown in green; sent lines, in the next method, in blue.
			BeginInvoke(new DelegateStatus(delegate(string m) { AddCommand(m, Color.Green); }), new object[] { msg });
		}

		public void UpdateStatusSendFromThread(string msg)
		{
			BeginInvoke(new DelegateStatus(delegate(string m) { AddCommand(m, Color.Blue); }), new object[] { msg });
		}

		public void UpdateConnectStatusFromThread()
		{
			// MethodInvoker is used here because UpdateMenus takes no argument.
			BeginInvoke(new MethodInvoker(UpdateMenus));
		}

		public void CloseStatusFormFromThread()
		{
			BeginInvoke(new MethodInvoker(CloseStatusForm));
		}

		private void tvw_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			try
			{
				// Only folder nodes are read when selected, and only when their listing is not
				// current. If that read fails, the error is shown and the list still refreshes
				// with what the node holds.
				DirectoryTreeNode dir = e.Node as DirectoryTreeNode;
				if (dir != null && !dir.IsListItemsValid)
					dir.ChangeDirectory();
			}
			catch (Exception ex)
			{
				TalsatiaMsg.DisplayError(this, ex.Message);
			}
			UpdateListView();
			UpdateMenus();
		}

		private void lvw_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Clicking the sorted column again reverses the order, while clicking a new column
			// sorts it ascending. For example, Size, then Size, then Date gives Size ascending,
			// Size descending, then Date ascending.
			if (comparer.Column == e.Column)
				comparer.Ascending = !comparer.Ascending;
			else
			{
				comparer.Column = e.Column;
				comparer.Ascending = true;
			}
			lvw.Sort();
		}

		private void lvw_DoubleClick(object sender, System.EventArgs e)
		{
			// Only folder items map to a tree node. Selecting that node raises AfterSelect, which
			// loads and shows the folder.
			if (lvw.SelectedItems.Count == 1 && lvw.SelectedItems[0] is DirectoryListViewItem)
				tvw.SelectedNode = ((DirectoryListViewItem)lvw.SelectedItems[0]).DirectoryTreeNode;
		}

		private void mnuNewSite_Click(object sender, System.EventArgs e)
		{
			// The node is added only when the dialog returns OK, and selecting it refreshes the
			// list and menus through AfterSelect.
			PropertiesForm f = new PropertiesForm(new Profile());
			if (f.ShowDialog(this) == DialogResult.OK)
			{
				SiteTreeNode node = new SiteTreeNode(this, f.profile);
				tvw.Nodes.Add(node);
				tvw.SelectedNode = node;
			}
		}

		private void mnuProperties_Click(object sender, System.EventArgs e)
		{
			SiteTreeNode site = SelectedSite;
			if (site == null)
				return;
			PropertiesForm f = new PropertiesForm(site.Profile);
			DialogResult result = f.ShowDialog(this);
			// SetProfile runs only on OK, and its true result reconnects the site; a Retry result
			// reconnects without saving anything.
			if ((result == DialogResult.OK && site.SetProfile(f.profile)) || result == DialogResult.Retry)
				Connect(site);
		}

		private void mnuDelete_Click(object sender, System.EventArgs e)
		{
			SiteTreeNode site = SelectedSite;
			if (site == null || !TalsatiaMsg.AskQuestion(this, "Are you sure you want to delete the " + site.Profile.Name + " site?"))
				return;
			// The connection is closed before the stored profile is deleted and the node removed.
			// The list and menus are then refreshed because the selection may have moved.
			site.Close();
			site.Profile.Delete();
			tvw.Nodes.Remove(site);
			UpdateListView();
			UpdateMenus();
		}

		private void Connect(SiteTreeNode site)
		{
			// Selecting the site first lets AfterSelect refresh the list and menus before the
			// connection starts.
			tvw.SelectedNode = site;
			site.Connect();
			UpdateMenus();
		}

		private void mnuConnect_Click(object sender, System.EventArgs e)
		{
			if (SelectedSite != null)
				Connect(SelectedSite);
		}

		private void mnuDisconnect_Click(object sender, System.EventArgs e)
		{
			SiteTreeNode site = SelectedSite;
			if (site == null)
				return;
			// The site is selected first so that, once the connection closes, the list shows the
			// site node and not a folder under it.
			tvw.SelectedNode = site;
			site.Close();
			UpdateListView();
			UpdateMenus();
		}

		private void mnuCalculate_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Folder nodes are tested first. When neither a folder nor a site is selected,
				// nothing is calculated, but the list and menus still refresh.
				if (tvw.SelectedNode is DirectoryTreeNode)
					((DirectoryTreeNode)tvw.SelectedNode).Recurse();
				else if (tvw.SelectedNode is SiteTreeNode)
					((SiteTreeNode)tvw.SelectedNode).Recurse();
			}
			catch (Exception ex)
			{
				TalsatiaMsg.DisplayError(this, ex.Message);
			}
			UpdateListView();
			UpdateMenus();
		}

		private void mnuOptions_Click(object sender, System.EventArgs e)
		{
			new OptionsForm().ShowDialog(this);
		}

		private void mnuViewLog_Click(object sender, System.EventArgs e)
		{
			// The log path joins the install folder with LOG_FILE, which Main sets to this
			// program's log name.
			new LogForm(Path.Combine(NVS.InstallDirectory, NVS.LOG_FILE), "ftp.chm", "ftp.chm::/log.htm").ShowDialog(this);
		}

		private void mnuServiceConfig_Click(object sender, System.EventArgs e)
		{
			new ServiceWizardForm("ftp.chm::/service.htm", "ftp.chm").ShowDialog(this);
		}

		private void mnuTip_Click(object sender, System.EventArgs e)
		{
			new TipOfTheDayForm().ShowDialog(this);
		}

		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			new AboutForm().ShowDialog(this);
		}

		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
