using System;
using System.IO;
using Microsoft.Win32;

namespace Talsatia.Common
{
	/// <summary>
	/// The programs' settings, kept in the registry under HKLM\REG_PATH. Each program's start
	/// appends its own name to REG_PATH and sets SERVICE_NAME and LOG_FILE.
	/// </summary>
	public class NVS
	{
		public static string REG_PATH		= @"SOFTWARE\Talsatia\";
		public static string SERVICE_NAME	= null;
		public static string LOG_FILE		= null;

		private const string MAIL_HOST			= "mail_host";
		private const string MAIL_USER			= "mail_user";
		private const string MAIL_PSWD			= "mail_pswd";
		private const string MAX_LOG_SIZE		= "max_log_size";
		private const string SHOW_TIP_OF_THE_DAY	= "show_tip_of_the_day";

		// Megabytes
		private const int DEFAULT_MAX_LOG_SIZE	= 10;

		private NVS()
		{
		}

		/// <summary>
		/// The folder holding the programs and this library.
		/// </summary>
		public static string InstallDirectory
		{
			get
			{
				return Path.GetDirectoryName( typeof( NVS ).Assembly.Location );
			}
		}

		public static string MailHost
		{
			get { return GetString( MAIL_HOST ); }
			set { SetValue( MAIL_HOST, value ); }
		}

		public static string MailUser
		{
			get { return GetString( MAIL_USER ); }
			set { SetValue( MAIL_USER, value ); }
		}

		/// <summary>
		/// Kept encrypted, as Profile keeps its password.
		/// </summary>
		public static string MailPswd
		{
			get
			{
				string val = GetString( MAIL_PSWD );
				return val.Length == 0 ? val : SecureData.Decrypt( val );
			}
			set { SetValue( MAIL_PSWD, SecureData.Encrypt( value ) ); }
		}

		/// <summary>
		/// Megabytes past which Logger.TruncateLogFile trims the log.
		/// </summary>
		public static int MaxLogSize
		{
			get
			{
				RegistryKey key = OpenLocalMachineRegistryKey( REG_PATH );
				try { return GetIntValue( key, MAX_LOG_SIZE, DEFAULT_MAX_LOG_SIZE ); }
				finally { key.Close(); }
			}
		}

		public static bool ShowTipOfTheDay
		{
			get
			{
				RegistryKey key = OpenLocalMachineRegistryKey( REG_PATH );
				try { return GetBoolValue( key, SHOW_TIP_OF_THE_DAY, true ); }
				finally { key.Close(); }
			}
			set
			{
				RegistryKey key = OpenLocalMachineRegistryKey( REG_PATH );
				try { SetBoolValue( key, SHOW_TIP_OF_THE_DAY, value ); }
				finally { key.Close(); }
			}
		}

		/// <summary>
		/// Opens the key under HKLM for writing, creating it when missing.
		/// </summary>
		public static RegistryKey OpenLocalMachineRegistryKey( string path )
		{
			return Registry.LocalMachine.CreateSubKey( path );
		}

		public static string GetStringValue( RegistryKey key, string name )
		{
			return GetStringValue( key, name, "" );
		}

		public static string GetStringValue( RegistryKey key, string name, string def )
		{
			object val = key.GetValue( name );
			return val == null ? def : val.ToString();
		}

		public static int GetIntValue( RegistryKey key, string name )
		{
			return GetIntValue( key, name, 0 );
		}

		public static int GetIntValue( RegistryKey key, string name, int def )
		{
			object val = key.GetValue( name );
			return val == null ? def : Convert.ToInt32( val );
		}

		public static bool GetBoolValue( RegistryKey key, string name )
		{
			return GetBoolValue( key, name, false );
		}

		/// <summary>
		/// Booleans are stored as the ints 1 and 0.
		/// </summary>
		public static bool GetBoolValue( RegistryKey key, string name, bool def )
		{
			object val = key.GetValue( name );
			return val == null ? def : Convert.ToInt32( val ) != 0;
		}

		/// <summary>
		/// A ulong is stored as a string by SetValue, and read back from it.
		/// </summary>
		public static ulong GetULongValue( RegistryKey key, string name )
		{
			object val = key.GetValue( name );
			return val == null ? 0 : Convert.ToUInt64( val );
		}

		public static void SetBoolValue( RegistryKey key, string name, bool val )
		{
			key.SetValue( name, val ? 1 : 0 );
		}

		private static string GetString( string name )
		{
			RegistryKey key = OpenLocalMachineRegistryKey( REG_PATH );
			try { return GetStringValue( key, name ); }
			finally { key.Close(); }
		}

		private static void SetValue( string name, object val )
		{
			RegistryKey key = OpenLocalMachineRegistryKey( REG_PATH );
			try { key.SetValue( name, val ); }
			finally { key.Close(); }
		}
	}
}
