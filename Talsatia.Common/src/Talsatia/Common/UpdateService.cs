/*
 * Checks for a newer version on a separate thread as soon as it is constructed, and if one is
 * reported, switches to the owner form's thread to ask the user whether to install it. A Yes opens
 * the download dialog modally, and an OK result from that dialog closes the owner form.
 */
using System.Threading;
using System.Windows.Forms;

namespace Talsatia.Common
{
	public class UpdateService
	{
		public DelegateNewVersionIsAvailable delegateNewVersionIsAvailable;
		public delegate void DelegateNewVersionIsAvailable(CurrentVersionInfo cvi);
		public bool isClosing = false;

		string key;
		Form owner;

		public UpdateService(Form owner, string key)
		{
			this.owner = owner;
			this.key = key;

			delegateNewVersionIsAvailable += 
				new DelegateNewVersionIsAvailable(NewVersionIsAvailable);

			// A thread made this way is a foreground thread, so the process stays alive until the
			// check returns.
			Thread thread = new Thread(new ThreadStart(CheckForUpdate));
			thread.Start();
		}

		void CheckForUpdate()
		{
			Update up = new Update(key);
			CurrentVersionInfo cvi = up.GetCurrentVersionInfo();
			
			// A null result means there is no newer version, so nothing is shown.
			if (cvi != null)
			{
				NewVersionIsAvailableFromThread(cvi);
			}
		}
		void NewVersionIsAvailableFromThread(CurrentVersionInfo cvi)
		{
			if (isClosing) return;
			owner.Invoke(delegateNewVersionIsAvailable, 
				new object[] { cvi });
		}
		void NewVersionIsAvailable(CurrentVersionInfo cvi)
		{
			DialogResult result = 
				MessageBox.Show(owner,
				"A newer version of this software is available.\r\n\r\nWould you like to download and install the latest version?", 
				Application.ProductName, 
				MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			
			if (result == DialogResult.Yes)
			{
				UpdateServiceForm f = new UpdateServiceForm(cvi);
				if (DialogResult.OK == f.ShowDialog(owner))
				{
					owner.Close();
				}
			}

			return;
		}
	}
}
