using System;
using System.Windows.Forms;
using System.Collections;
using Microsoft.Win32;

namespace Talsatia.Common
{
	/// <summary>
	/// This class is an extended version of the ComboBox class.
	/// It has the abilit to save its contents to the regsitry so that it can
	/// retain its contents between program executions.
	/// </summary>
	public class TalsatiaComboBox : ComboBox
	{
		/// <summary>
		/// Save the control's items to the registry
		/// </summary>
		/// <param name="key">
		/// Registry key name
		/// </param>
		public void SaveItem( string key )
		{
			// Empty text is never stored in the history.
			if( Text.Length == 0 )
			{
				return;
			}

			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key);

			if( regKey != null )
			{
				string[] keys = ValueNames( regKey );
				string[] items = new string[keys.Length];
				ArrayList array = new ArrayList();

				for( int i=0; i<items.Length; i++ )
				{
					// Existing values are read in registry value-name order, and the current text
					// is dropped so it does not appear twice.
					items[i] = (string)regKey.GetValue(keys[i]);
					if( Text != items[i] )
					{
						array.Add( items[i] );
					}
				}
				// The current text goes first, making the history most-recent-first.
				array.Insert( 0, Text );
				
				for( int i=0; i<keys.Length; i++ )
				{
					// All old values are removed before rewriting, so stale Item_N names beyond
					// the new count do not remain.
					regKey.DeleteValue(keys[i], false );
				}

				// The history is capped at 16 entries (Item_0 to Item_15). Older entries are
				// dropped.
				for( int i=0; i<array.Count && i<16; i++ )
				{
					regKey.SetValue( "Item_" + i, (string)array[i] );
				}

				if( Items.Contains( Text ) )
				{
					Items.Remove( Text );
				}
				// Keeps the on-screen list in step with the registry by moving the text to the
				// top.
				Items.Insert( 0, Text );
				regKey.Close();
			}
		}

		/// <summary>
		/// Load the control's items from the registry
		/// </summary>
		/// <param name="key"></param>
		public void LoadItems( string key )
		{
			// CreateSubKey opens the key, creating it if absent, so loading on first run yields no
			// items instead of failing.
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key);

			if( regKey != null )
			{
				string[] keys = ValueNames( regKey );
				string[] items = new string[keys.Length];

				for( int i=0; i<items.Length; i++ )
				{
					// Assumes every value under the key is a string. A non-string value would
					// throw on the cast.
					items[i] = (string)regKey.GetValue(keys[i]);
				}

				if( items.Length > 0 )
				{
					Items.AddRange( items );
				}
				regKey.Close();
			}
		}

		/// <summary>
		/// The value names in Item_N order: Mono's registry does not keep values in the order
		/// they were written.
		/// </summary>
		private static string[] ValueNames( RegistryKey regKey )
		{
			string[] keys = regKey.GetValueNames();
			Array.Sort( keys, (a, b) => a.Length != b.Length ? a.Length - b.Length : string.CompareOrdinal( a, b ) );
			return keys;
		}
	}
}
