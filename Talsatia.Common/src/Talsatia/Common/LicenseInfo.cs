/*
 * Checks and records a product license stored as a binary default value under a "clsid\{...}"
 * subkey of HKEY_CLASSES_ROOT. ValidateInstall opens that key, writing a fresh license with
 * set_license if it is missing, then get_license splits the 16 stored bytes into an 8-byte DES
 * block and an 8-byte timestamp and decodes the block into the static lic_ fields. lic_level then
 * decides the result: level 0 is a trial timed from the stored timestamp, levels 1 to 3 pass, and
 * anything else fails. ShowRegistrationDialog turns hex text from a RegisterForm into bytes,
 * appends the current time, checks the result with get_license and, on success, has set_license
 * rewrite the registry. All state is in public static fields, so set_license writes whatever
 * get_license last decoded, or the field defaults on first run.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Talsatia.Common
{
	/// <summary>
	/// Summary description for LicenseInfo.
	/// </summary>
	public class LicenseInfo
	{
		/// <summary>
		/// Placed inside braces to build the subkey name; every read and write of the license uses
		/// this same path.
		/// </summary>
		public static string REGISTRY_KEY = "";
		/// <summary>
		/// Its ASCII bytes serve as both DES key and IV in set_license and get_license, so it must
		/// encode to exactly 8 bytes.
		/// </summary>
		public static string PRIVATE_KEY = "";

		/// <summary>
		/// These defaults are what set_license writes on a first run: a level 0 trial for customer
		/// 0 with 4 computers.
		/// </summary>
		public static int lic_level = 0;
		public static int lic_customer = 0;
		/// <summary>
		/// DateTime ticks read from the last 8 stored bytes, which are the moment the license was
		/// last written.
		/// </summary>
		public static long lic_ticks = 0;
		public static int lic_computers = 4;
		public static string lic_value = "";
	
		#region private_methods

		public LicenseInfo()
		{
		}

		public static bool ValidateInstall( Form form ) 
		{
			// See if there's already been a license written to store on this machine.  The name of the key is based on sitecode.

 			RegistryKey k = Registry.ClassesRoot.OpenSubKey ( "clsid\\{" + REGISTRY_KEY + "}" );
			
			// A missing key means a first run: a trial license stamped with the current time is
			// written, and the key is reopened to read it back.
			if ( k == null ) 
			{
				// Write in an installation license.

				set_license();

				k = Registry.ClassesRoot.OpenSubKey ( "clsid\\{" + REGISTRY_KEY + "}" );
			}

			if ( k == null ) 
			{
				if ( form != null ) 
				{
					MessageBox.Show (
						null,
						"Sorry, you must have administrator rights to run this program.",
						Application.ProductName, 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Hand );
				}

				return false;
			}
			
			// Check the license.

			byte [] license_time_x = (byte []) k.GetValue(null);
			
			// On success this fills lic_level, lic_customer, lic_computers and lic_ticks, which
			// the switch below reads.
			if ( !get_license ( license_time_x ) ) 
			{
				if ( form != null ) 
				{
					MessageBox.Show (
						null,
						"Fatal startup error. Please contact Talsatia about this problem.",
						Application.ProductName, 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Hand );
				}

				return false;
			}

			switch ( lic_level ) 
			{
				case 0:
				{
					/*				TRIAL VERSION
					 *				Check to see if the trial period has expired.
					 */

					DateTime dt = new DateTime ( lic_ticks );

					// The trial is counted from the stored timestamp. For example, a license
					// written 5 days and 3 hours ago gives Days = 5, which is not expired, and the
					// message shows 15 days left.
					TimeSpan ts = DateTime.Now.Subtract ( dt );

	
					// Expiry starts at day 21. On day 20 the user is still admitted and told 0
					// days are left.
					if ( ts.Days > 20 ) 
					{
						if ( form == null ) 
						{
							return false;
						}

						// With No, the && short-circuits, so the registration dialog never opens
						// and the method returns false.
						return ( DialogResult.Yes == MessageBox.Show ( null,
											"You trial period has expired. Would you like to register your product now?",
											Application.ProductName, 
											MessageBoxButtons.YesNo, 
											MessageBoxIcon.Hand ) && LicenseInfo.ShowRegistrationDialog ( form ) );

					}

					if ( form == null ) 
					{
						return true;
					}

					double d = 20 - ts.Days;

					DialogResult rst = MessageBox.Show (
											null,
											"You have " + d + " trial days left.\r\n" +
											"\r\nOnce the trial period expires, you will no \r\n" +
											"longer be able to use this software.\r\n" +
											"\r\nWould you like to register your product now?",
											Application.ProductName, 
											MessageBoxButtons.YesNo, 
											MessageBoxIcon.Question );

					// The registration result is ignored because the trial is still running, so
					// the method returns true either way.
					if ( DialogResult.Yes == rst ) 
					{
						LicenseInfo.ShowRegistrationDialog( form );
					}

					return true;
				}

				case 1: // Personal
				{
				    return true;
				}

				case 2: // Internal
				{
					return true;
				}

				case 3: // NextGen Custom
				{
					return true;
				}

				// Any other level, such as a decrypted byte outside 0 to 3, rejects the install.
				default:
				{
					if ( form != null ) 
					{
						MessageBox.Show (
							null,
							"Installation corrupt. Please contact Talsatia.",
							Application.ProductName, 
							MessageBoxButtons.OK, 
							MessageBoxIcon.Hand );
					}

					return false;
				}
			}
		}

		/// <summary>
		/// Re-shows the dialog after each invalid entry. It returns true only after a valid license
		/// has been written, and false when the user cancels or when form is null.
		/// </summary>
		public static bool ShowRegistrationDialog ( Form form ) 
		{
			if ( form == null ) 
			{
				return false;
			}

			RegisterForm rf = new RegisterForm();
				
			while ( true )
			{
				DialogResult rst = rf.ShowDialog(form );
				if ( rst != DialogResult.OK ) 
				{
					break;
				}

				// Sixteen hex digits give the 8 bytes that get_license requires once the 8 time
				// bytes are appended.
				byte [] license = HexStringToBytes ( rf.license );
				// This gives the entered bytes the same layout as the registry value, so
				// get_license can decode them.
				byte [] license_time_x = add_time_to_license ( license );
				
				if ( get_license ( license_time_x ) ) 
				{
					// This re-encrypts the fields just decoded and stamps a new time, so
					// registering also resets lic_ticks.
					set_license();
					return true;
				}
				else 
				{
					MessageBox.Show (
						form,
						"Invalid license.",
						Application.ProductName, 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Hand );

				}
			}

			return false;
		}

		//
		// Re-writes licensing information out to the registry
		//

		private static bool set_license()
		{
			//
			// Encrypt the present license.
			//

			byte [] toBytes = new byte [ 7 ];
			// Bytes 0 to 3 hold the customer, most significant first. Byte 4 keeps only the low 8
			// bits of the level, and bytes 5 and 6 keep the low 16 bits of the computer count.
			toBytes[0] = (byte)(lic_customer>>24 & 0xff);
			toBytes[1] = (byte)(lic_customer>>16 & 0xff);
			toBytes[2] = (byte)(lic_customer>> 8 & 0xff);
			toBytes[3] = (byte)(lic_customer & 0xff);
			toBytes[4] = (byte)lic_level;
			toBytes[5] = (byte)(lic_computers>>8 & 0xff);
			toBytes[6] = (byte)(lic_computers & 0xff);
		

			long ticks = DateTime.Now.Ticks;

			byte [] toBytes_time = new byte [ 8 ];
			// The ticks are stored most significant byte first, in the same order get_license
			// reassembles them.
			toBytes_time[0] = (byte)(ticks >> 56 & 0xffL);
			toBytes_time[1] = (byte)(ticks >> 48 & 0xffL);
			toBytes_time[2] = (byte)(ticks >> 40 & 0xffL);
			toBytes_time[3] = (byte)(ticks >> 32 & 0xffL);
			toBytes_time[4] = (byte)(ticks >> 24 & 0xffL);
			toBytes_time[5] = (byte)(ticks >> 16 & 0xffL);
			toBytes_time[6] = (byte)(ticks >>  8 & 0xffL);
			toBytes_time[7] = (byte)(ticks >>  0 & 0xffL);

			DESCryptoServiceProvider os = new DESCryptoServiceProvider();
      
			os.Key = System.Text.Encoding.ASCII.GetBytes ( PRIVATE_KEY );
			os.IV = System.Text.Encoding.ASCII.GetBytes ( PRIVATE_KEY );

			ICryptoTransform encryptor = os.CreateEncryptor ();
			
			MemoryStream msCrypt = new MemoryStream();

			CryptoStream cs = new CryptoStream ( msCrypt, encryptor, CryptoStreamMode.Write );

			cs.Write ( toBytes, 0, toBytes.Length );
			
			// With the provider's default CBC mode and PKCS7 padding, the 7 plaintext bytes pad to
			// a single 8-byte block, which is exactly what outputBuffer reads back.
			cs.FlushFinalBlock();

			byte [] outputBuffer = new byte [ 8 ];

			msCrypt.Position = 0;

			msCrypt.Read ( outputBuffer, 0, outputBuffer.Length );
	       
     
			// The stored layout is 8 encrypted bytes followed by 8 unencrypted time bytes, 16
			// bytes in all.
			byte [] combined = new byte [ outputBuffer.Length + toBytes_time.Length ];

			for ( int i = 0; i < outputBuffer.Length; i++ ) 
			{
				combined [ i ] = outputBuffer [ i ];
			}
			for ( int i = 0; i < toBytes_time.Length; i++ ) 
			{
				combined [ outputBuffer.Length + i ] = toBytes_time [ i ];
			}
			
			RegistryKey k = Registry.ClassesRoot.CreateSubKey ( "clsid\\{" + REGISTRY_KEY + "}" );
			if ( k != null ) 
			{	
				k.SetValue (null, combined );
			}
			
			cs.Close ();
			msCrypt.Close();

			if ( k == null ) 
			{
				return false ; // This should not happen since the current user should be Administrator due to install conditions.
			}
			else 
			{
				return true;
			}

		}

		private static bool get_license(byte [] license_time_x)
		{
			int combined_length = license_time_x.Length;

			int license_length = combined_length - 8;

			// Only 16-byte input is accepted, meaning 8 cipher bytes plus 8 time bytes.
			if ( license_length != 8 ) 
			{
				return false;
			}
			lic_value = String.Format ( 
					"{0:X2}{1:X2}-{2:X2}{3:X2}-{4:X2}{5:X2}-{6:X2}{7:X2}",
							license_time_x[0],
							license_time_x[1],
							license_time_x[2],
							license_time_x[3],
							license_time_x[4],
							license_time_x[5],
							license_time_x[6],
							license_time_x[7],
							license_time_x[8]
							);

			// The time is parsed before decryption, so lic_ticks is updated even when decryption
			// later fails.
			lic_ticks = ((long)license_time_x [ license_length + 0 ] << 56);
			lic_ticks += ((long)license_time_x [ license_length + 1 ] << 48);
			lic_ticks += ((long)license_time_x [ license_length + 2 ] << 40);
			lic_ticks += ((long)license_time_x [ license_length + 3 ] << 32);
			lic_ticks += ((long)license_time_x [ license_length + 4 ] << 24);
			lic_ticks += ((long)license_time_x [ license_length + 5 ] << 16);
			lic_ticks += ((long)license_time_x [ license_length + 6 ] << 8);
			lic_ticks += ((long)license_time_x [ license_length + 7 ]);


			try 
			{
				DESCryptoServiceProvider os = new DESCryptoServiceProvider();
				
				os.Key = System.Text.Encoding.ASCII.GetBytes ( PRIVATE_KEY );
				os.IV = System.Text.Encoding.ASCII.GetBytes ( PRIVATE_KEY );

				ICryptoTransform decryptor = os.CreateDecryptor();

				MemoryStream decrypt_from = new MemoryStream();

				// Only the first 8 bytes, the cipher block, are fed to the decryptor.
				decrypt_from.Write ( license_time_x, 0, license_length );

				decrypt_from.Position = 0;

				CryptoStream cs = new CryptoStream ( decrypt_from, decryptor, CryptoStreamMode.Read );
			
				byte [] answer = new byte [ license_length ];

				// Padding removal leaves 7 meaningful bytes, and answer[7] stays unused. A wrong
				// key or bad padding throws, and the catch turns that into false.
				cs.Read ( answer, 0, answer.Length );

				cs.Close ();
				decrypt_from.Close();

				// This reverses the packing in set_license. For example, bytes 00 00 01 02 give
				// customer 258.
				lic_customer = ((int) answer [ 0 ] << 24 );
				lic_customer += ((int) answer [ 1 ] << 16 );
				lic_customer += ((int) answer [ 2 ] << 8 );
				lic_customer += ((int) answer [ 3 ] );
				lic_level       = (int) answer [ 4 ];
				lic_computers   = (int) answer [ 5 ] << 8;
				lic_computers  += (int) answer [ 6 ];
				
				return true;
			}
			catch ( Exception ) 
			{
				return false;
			}
		}

		//
		// Creates the license string to store into the registry
		//
		// just adds time to it
		//

		private static byte [] add_time_to_license ( byte [] license_x ) 
		{
			// Uses the same most-significant-first 8-byte tick encoding as set_license.
			long ticks = DateTime.Now.Ticks;
			byte [] toBytes_time = new byte [ 8 ];
			toBytes_time[0] = (byte)(ticks >> 56 & 0xffL);
			toBytes_time[1] = (byte)(ticks >> 48 & 0xffL);
			toBytes_time[2] = (byte)(ticks >> 40 & 0xffL);
			toBytes_time[3] = (byte)(ticks >> 32 & 0xffL);
			toBytes_time[4] = (byte)(ticks >> 24 & 0xffL);
			toBytes_time[5] = (byte)(ticks >> 16 & 0xffL);
			toBytes_time[6] = (byte)(ticks >>  8 & 0xffL);
			toBytes_time[7] = (byte)(ticks >>  0 & 0xffL);

			byte [] combined = new byte [ license_x.Length + toBytes_time.Length ];

			for ( int i = 0; i < license_x.Length; i++ ) 
			{
				combined [ i ] = license_x [ i ];
			}
			for ( int i = 0; i < toBytes_time.Length; i++ ) 
			{
				combined [ license_x.Length + i ] = toBytes_time [ i ];
			}
			return combined;
		}

		// converts a sequence of hex digits into a corresponding byte array.
		private static byte[] HexStringToBytes(string data)
		{
			// Each pair of hex digits becomes one byte, so "0AFF" gives {0x0A, 0xFF}. An odd
			// length makes the last Substring throw, and a non-hex pair throws FormatException.
			byte[] license = new byte [ data.Length / 2 ];
			int j = 0;
			for(int i=0;i<data.Length;i+=2)
			{
				string x = data.Substring(i,2);
				int myInt = System.Convert.ToUInt16(x,16);
				license [ j ] = (byte) myInt;
				j++;
			}
			return license;
		}
		#endregion
	}
}
