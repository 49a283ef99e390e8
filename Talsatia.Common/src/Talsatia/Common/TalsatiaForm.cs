using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

namespace Talsatia.Common
{
	/// <summary>
	/// This is an extended version of the Form class that can persist its
	/// state to the registry and reload the state from the registry next 
	/// time the program is launched.
	/// </summary>
	public class TalsatiaForm : Form
	{
		/// <summary>
		/// Save the form's current state to the registry
		/// </summary>
		public void SaveWindowState()
		{
			// The key is built from the form's Name, so each form needs a distinct Name to keep
			// separate settings.
			SaveWindowState( NVS.REG_PATH  + "\\" + Name );
		}

		/// <summary>
		/// Save the form's current state to the registry
		/// </summary>
		/// <param name="key"></param>
		public void SaveWindowState( string key )
		{
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key);

			if( regKey != null )
			{
				// A minimized state is never saved, so the form does not reopen minimized.
				if( WindowState != FormWindowState.Minimized )
				{
					regKey.SetValue("WindowState", (int)WindowState);

					// Bounds are saved only in the normal state, so the stored size is the restore
					// size rather than the maximized one.
					if( WindowState == FormWindowState.Normal )
					{
						regKey.SetValue("Left", Left);
						regKey.SetValue("Top", Top);
						regKey.SetValue("Width", Width);
						regKey.SetValue("Height", Height);
					}
				}
				regKey.Close();
			}
		}

		/// <summary>
		///  Load the form's last state from the registry
		/// </summary>
		public void LoadWindowState()
		{
			LoadWindowState( NVS.REG_PATH + "\\" + Name );
		}

		/// <summary>
		/// Load the form's state from the registry
		/// </summary>
		/// <param name="key">
		/// Registry key name where form state information is stored
		/// </param>
		public void LoadWindowState( string key )
		{
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key);

			if( regKey != null )
			{
				// Each value defaults to the form's current setting when absent. A value stored
				// with a non-int type would throw on the cast.
				FormWindowState ws = (FormWindowState)regKey.GetValue("WindowState", (int)WindowState);
				int left = (int)regKey.GetValue("Left", Left);
				int top = (int)regKey.GetValue("Top", Top);
				int width = (int)regKey.GetValue("Width", Width);
				int height = (int)regKey.GetValue("Height", Height);

				// Bounds are applied before the state, so a form restored from maximized returns
				// to its saved normal bounds.
				Location = new Point(left, top);
				Size = new Size(width, height);

				if( ws != FormWindowState.Minimized )
				{
					WindowState = ws;
				}
				regKey.Close();
			}
		}
	}
}
