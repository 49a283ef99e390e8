using System;
using System.Security.Cryptography;
using System.Text;

namespace Talsatia.Common
{
	/// <summary>
	/// Encrypts the passwords kept in the registry. The machine's key is used, not the user's, so
	/// what the window program saves as a user the service reads under its own account.
	/// </summary>
	public class SecureData
	{
		private static readonly byte[] ENTROPY = Encoding.UTF8.GetBytes( "Talsatia.Common.SecureData" );

		private SecureData()
		{
		}

		public static string Encrypt( string text )
		{
			byte[] data = ProtectedData.Protect( Encoding.UTF8.GetBytes( text ), ENTROPY, DataProtectionScope.LocalMachine );
			return Convert.ToBase64String( data );
		}

		/// <summary>
		/// Throws on text that Encrypt did not make.
		/// </summary>
		public static string Decrypt( string text )
		{
			byte[] data = ProtectedData.Unprotect( Convert.FromBase64String( text ), ENTROPY, DataProtectionScope.LocalMachine );
			return Encoding.UTF8.GetString( data );
		}
	}
}
