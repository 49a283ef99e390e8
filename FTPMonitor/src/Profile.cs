/*
 * Keeps one monitoring profile per registry subkey under NVS.REG_PATH, named after the profile,
 * and loads, saves and deletes those subkeys. Load and GetProfiles fill the public fields from a
 * subkey, and Save writes them all back in one pass. The email subject and body templates,
 * AlertState, LastTime's setter and NextTime go to the registry directly on each access, whether
 * or not Save is called. Email texts resolve through the profile's own value, then a value shared
 * at the root path, then a built-in constant, and ReplaceTags then fills in the placeholders.
 * IsNew stops getters from reading a subkey that Save has not yet written, and Name must be set
 * before any registry access because the subkey path is built from it.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using Talsatia.Common;

namespace Talsatia.FTPMonitor
{
	/// <summary>
	/// Placeholder strings that ReplaceTags substitutes into email templates; a template must
	/// contain these exact strings, spelled as shown, for the replacement to happen.
	/// </summary>
	public class Tags
	{
		public const string NAME							= "<NAME>";
		public const string SCHEDULE						= "<SCHEDULE>";
		public const string WARNING_THRESHOLD				= "<WARNING_THREHSHOLD>";
		public const string CRITICAL_THRESHOLD				= "<CRITICAL_THREHSHOLD>";
	}

	/// <summary>
	/// The setter of Profile.AlertState persists these as their int values, so renumbering them
	/// changes the meaning of states already stored.
	/// </summary>
	public enum AlertState
	{
		OK = 0,
		Warning = 1,
		Critical = 2
	}

	public class Profile
	{
		/// <summary>
		/// Registry value names inside a profile's subkey; renaming one means existing stored data
		/// is no longer found under it.
		/// </summary>
		private const string HOST							= "host";
		private const string PORT							= "port";
		private const string ANONYMOUS						= "anonymous";
		private const string USER							= "user";
		private const string PSWD							= "pswd";
		private const string DIR							= "dir";
		private const string ENABLED						= "enabled";
		private const string SCHEDULE						= "schedule";
		private const string LAST_TIME						= "last_time";
		private const string NEXT_TIME						= "next_time";
		private const string ALERT_STATE					= "state";
		private const string APPEND							= "append";
		private const string FILE							= "file";

		private const string WARNING_ALERT					= "warning_alert";
		private const string WARNING_THRESHOLD				= "warning_threshold";
		private const string WARNING_UNITS					= "warning_units";
		private const string WARNING_EMAIL_1				= "warning_email_1";
		private const string WARNING_EMAIL_1_ADDR			= "warning_email_1_addr";
		private const string WARNING_EMAIL_2				= "warning_email_2";
		private const string WARNING_EMAIL_2_ADDR			= "warning_email_2_addr";
		private const string WARNING_EMAIL_1_SUBJECT		= "warning_email_1_subject";
		private const string WARNING_EMAIL_2_SUBJECT		= "warning_email_2_subject";
		private const string WARNING_EMAIL_2_BODY			= "warning_email_2_body";
		
		/// <summary>
		/// The critical group mirrors the warning group above, name for name; the subject and body
		/// names are also used at the root path for the shared defaults.
		/// </summary>
		private const string CRITICAL_ALERT					= "critical_alert";
		private const string CRITICAL_THRESHOLD				= "critical_threshold";
		private const string CRITICAL_UNITS					= "critical_units";
		private const string CRITICAL_EMAIL_1				= "critical_email_1";
		private const string CRITICAL_EMAIL_1_ADDR			= "critical_email_1_addr";
		private const string CRITICAL_EMAIL_2				= "critical_email_2";
		private const string CRITICAL_EMAIL_2_ADDR			= "critical_email_2_addr";
		private const string CRITICAL_EMAIL_1_SUBJECT		= "critical_email_1_subject";
		private const string CRITICAL_EMAIL_2_SUBJECT		= "critical_email_2_subject";
		private const string CRITICAL_EMAIL_2_BODY			= "critical_email_2_body";

		/// <summary>
		/// Built-in templates, used when neither the profile nor the root path holds a value; the
		/// ones containing Tags.NAME get the profile name through ReplaceTags.
		/// </summary>
		private const string DEFAULT_WARNING_EMAIL_1_SUBJECT	= "FTPMonitor Warning Alert - " + Tags.NAME;
		private const string DEFAULT_CRITICAL_EMAIL_1_SUBJECT= "FTPMonitor Critical Alert - " + Tags.NAME;
		private const string DEFAULT_WARNING_EMAIL_2_SUBJECT	= "FTPMonitor Warning Alert";
		private const string DEFAULT_CRITICAL_EMAIL_2_SUBJECT= "FTPMonitor Critical Alert";
		private const string DEFAULT_WARNING_EMAIL_2_BODY	= Tags.NAME + " exceeded warning threshold";
		private const string DEFAULT_CRITICAL_EMAIL_2_BODY	= Tags.NAME + " exceeded critical threshold";

		/// <summary>
		/// True only for a profile built with the parameterless constructor and not yet saved;
		/// while true, the template, AlertState and NextTime getters return defaults without
		/// opening the profile's subkey.
		/// </summary>
		public bool IsNew;

		/// <summary>
		/// Changed only through the Name setter, which validates it, or set to "" by the
		/// parameterless constructor; RegistryKeyPath is built from it.
		/// </summary>
		private string name;
		public string Host;
		public int Port;
		public bool Anonymous;
		public string User;
		public string Pswd;
		public string Dir;
		public bool Enabled;
		public string Schedule;
		public bool WarningAlert;
		/// <summary>
		/// Held in the units named by WarningUnits, not in bytes; for example 5 with units of
		/// megabytes is converted to bytes only when the text is rendered.
		/// </summary>
		public UInt64 WarningThreshold;
		public string WarningUnits;
		public bool WarningEmail1;
		public string WarningEmail1Addr;
		public bool WarningEmail2;
		public string WarningEmail2Addr;
		public bool CriticalAlert;
		public UInt64 CriticalThreshold;
		public string CriticalUnits;
		public bool CriticalEmail1;
		public string CriticalEmail1Addr;
		public bool CriticalEmail2;
		public string CriticalEmail2Addr;
		public bool Append;
		/// <summary>
		/// Path of the history CSV; derived from Name when Name is set, then replaced by the stored
		/// value if Load finds one.
		/// </summary>
		public string File;
		/// <summary>
		/// Cached copy; filled from the registry only by Load, and afterwards by the LastTime
		/// setter.
		/// </summary>
		private long lastTime;
		/// <summary>
		/// Cache that each NextTime get refreshes from the registry, so it is never read directly.
		/// </summary>
		private long nextTime;
		
		/// <summary>
		/// Because the Name setter does not run here, File stays null until Name is assigned.
		/// </summary>
		public Profile()
		{
			IsNew = true;
			this.name = "";
			Initialize();
		}

		/// <summary>
		/// The Name setter runs before Initialize; this order is safe because Initialize touches
		/// neither name nor File. The remaining fields hold defaults until Load overwrites them.
		/// </summary>
		public Profile( string name )
		{
			IsNew = false;
			this.Name = name;
			Initialize();
		}

		/// <summary>
		/// These defaults match several of Load's fallbacks (for example port 21 and anonymous
		/// login), so a profile reads the same whether it is fresh or loaded from a sparse subkey.
		/// </summary>
		private void Initialize()
		{
			this.Host = "";
			this.Port = 21;
			this.Anonymous = true;
			this.User = "";
			this.Pswd = "";
			this.Dir = "";
			this.Enabled = true;
			this.Schedule = "daily=00:00";
			this.WarningAlert = false;
			this.WarningThreshold = 0;
			this.WarningUnits = "";
			this.WarningEmail1 = false;
			this.WarningEmail1Addr = "";
			this.WarningEmail2 = false;
			this.WarningEmail2Addr = "";
			this.CriticalAlert = false;
			this.CriticalThreshold = 0;
			this.CriticalUnits = "";
			this.CriticalEmail1 = false;
			this.CriticalEmail1Addr = "";
			this.CriticalEmail2 = false;
			this.CriticalEmail2Addr = "";
			this.Append = false;
			this.lastTime = 0;
			this.nextTime = 0;
		}

		/// <summary>
		/// Get/Set the name of this FTP Monitor Profile. When the name is set, the File 
		/// property is updated to the "History" folder below the current install directory
		/// and the name of this profile with ".csv" appended to it.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				// Rejects the characters Windows does not allow in file names, because the name
				// becomes both the history file name and a registry subkey name; a backslash would
				// also split the subkey path. A null value throws NullReferenceException here. For
				// example, "Site:A" throws, while "Site A" is accepted.
				char[] chars = value.ToCharArray();
				foreach( char ch in chars )
				{
					switch( ch )
					{
						case '\"':
						case '*':
						case '/':
						case ':':
						case '<':
						case '>':
						case '?':
						case '\\':
						case '|':
							throw new Exception( "The name cannot contain any of the following characters:" + "\r\n\r\n" + @"\/:*?""<>|" );
					}
				}
				// The assignment comes only after every character has passed, so a rejected value
				// leaves both name and File unchanged.
				this.name = value;

				// File is overwritten on every rename, so for "Site A" it becomes the install
				// directory plus \History\Site A.csv, and any path stored earlier is replaced.
				this.File = NVS.InstallDirectory + @"\History\" + this.name + ".csv";
			}
		}

		/// <summary>
		/// Returns the registry path for this profile, based on its name.
		/// </summary>
		private string RegistryKeyPath
		{
			get
			{
				// Delete passes this same path to Registry.LocalMachine, so the path is relative
				// to HKEY_LOCAL_MACHINE; an empty name gives the root path followed by a
				// backslash.
				return NVS.REG_PATH + @"\" + name;
			}
		}

		/// <summary>
		/// Replacement is ordinal and case-sensitive, so "&lt;name&gt;" is left as it is. The name
		/// is substituted first, and because names cannot contain '&lt;' or '&gt;', that
		/// substitution cannot bring in another tag. For example, "Alert - &lt;NAME&gt;" for
		/// profile "Backup" gives "Alert - Backup".
		/// </summary>
		private string ReplaceTags( string val )
		{
			val = val.Replace( Tags.NAME,							this.name );
			val = val.Replace( Tags.SCHEDULE,						this.Schedule );
			// Both threshold texts are computed through BinarySizeFormat on every call, even when
			// the template holds no threshold tag.
			val = val.Replace( Tags.WARNING_THRESHOLD,				this.WarningThresholdText );
			val = val.Replace( Tags.CRITICAL_THRESHOLD,				this.CriticalThresholdText );

			return val;
		}

		private string WarningThresholdText
		{
			get
			{
				// Renders the threshold in its stored units, as the user configured them: the
				// threshold is in those units, so it is converted to bytes for Format.
				return BinarySizeFormat.Format( BinarySizeFormat.ConvertToBytes( WarningThreshold, WarningUnits ), WarningUnits );
			}
		}

		private string CriticalThresholdText
		{
			get
			{
				// Same conversion as the warning text, using the critical threshold and units.
				return BinarySizeFormat.Format( BinarySizeFormat.ConvertToBytes( CriticalThreshold, CriticalUnits ), CriticalUnits );
			}
		}

		/// <summary>
		/// An empty string from the tag getter falls straight to the built-in constant, skipping
		/// the shared root value. For example, an empty stored value for profile "Backup" gives
		/// "FTPMonitor Warning Alert - Backup".
		/// </summary>
		public string Warning_Email_1_Subject
		{
			get
			{
				string val = this.Warning_Email_1_Subject_Tag;

				if( (val == null) || (val.Length == 0) )
				{
					val = DEFAULT_WARNING_EMAIL_1_SUBJECT;
				}

				return ReplaceTags( val );
			}
		}

		/// <summary>
		/// Returns the raw template, without substitution, for editing. The key is opened and
		/// closed on each access. The setter writes at once, even for a profile that is still new,
		/// without waiting for Save.
		/// </summary>
		public string Warning_Email_1_Subject_Tag
		{
			get
			{
				if( this.IsNew )
				{
					return Default_Warning_Email_1_Subject_Tag;
				}

				// GetValue returns null when the value is absent, which selects the shared default
				// below; a stored empty string is returned as it is.
				RegistryKey key	= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );

				object val		= key.GetValue( WARNING_EMAIL_1_SUBJECT );

				string res;
				if( val == null )
				{
					res			= Default_Warning_Email_1_Subject_Tag;
				}
				else
				{
					res			= val.ToString();
				}

				key.Close();

				return res;
			}
			set
			{
				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				key.SetValue( WARNING_EMAIL_1_SUBJECT,		value );
				key.Close();
			}
		}

		/// <summary>
		/// Same resolution as Warning_Email_1_Subject, ending in the critical constant that
		/// includes the name tag.
		/// </summary>
		public string Critical_Email_1_Subject
		{
			get
			{
				string val = this.Critical_Email_1_Subject_Tag;

				if( (val == null) || (val.Length == 0) )
				{
					val = DEFAULT_CRITICAL_EMAIL_1_SUBJECT;
				}

				return ReplaceTags( val );
			}
		}

		/// <summary>
		/// Same pattern as Warning_Email_1_Subject_Tag, under the critical value name.
		/// </summary>
		public string Critical_Email_1_Subject_Tag
		{
			get
			{
				if( this.IsNew )
				{
					return Default_Critical_Email_1_Subject_Tag;
				}

				RegistryKey key	= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );

				object val		= key.GetValue( CRITICAL_EMAIL_1_SUBJECT );

				string res;
				if( val == null )
				{
					res			= Default_Critical_Email_1_Subject_Tag;
				}
				else
				{
					res			= val.ToString();
				}

				key.Close();

				return res;
			}
			set
			{
				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				key.SetValue( CRITICAL_EMAIL_1_SUBJECT,		value );
				key.Close();
			}
		}

		/// <summary>
		/// Same resolution, but this constant has no name tag, so only user templates can carry
		/// placeholders.
		/// </summary>
		public string Warning_Email_2_Subject
		{
			get
			{
				string val = this.Warning_Email_2_Subject_Tag;

				if( (val == null) || (val.Length == 0) )
				{
					val = DEFAULT_WARNING_EMAIL_2_SUBJECT;
				}

				return ReplaceTags( val );
			}
		}

		/// <summary>
		/// Same read-through pattern under the warning email 2 subject value name.
		/// </summary>
		public string Warning_Email_2_Subject_Tag
		{
			get
			{
				if( this.IsNew )
				{
					return Default_Warning_Email_2_Subject_Tag;
				}

				RegistryKey key	= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );

				object val		= key.GetValue( WARNING_EMAIL_2_SUBJECT );

				string res;
				if( val == null )
				{
					res			= Default_Warning_Email_2_Subject_Tag;
				}
				else
				{
					res			= val.ToString();
				}

				key.Close();

				return res;
			}
			set
			{
				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				key.SetValue( WARNING_EMAIL_2_SUBJECT,		value );
				key.Close();
			}
		}

		/// <summary>
		/// Same resolution, ending in the fixed critical subject constant.
		/// </summary>
		public string Critical_Email_2_Subject
		{
			get
			{
				string val = this.Critical_Email_2_Subject_Tag;

				if( (val == null) || (val.Length == 0) )
				{
					val = DEFAULT_CRITICAL_EMAIL_2_SUBJECT;
				}

				return ReplaceTags( val );
			}
		}

		/// <summary>
		/// Same read-through pattern under the critical email 2 subject value name.
		/// </summary>
		public string Critical_Email_2_Subject_Tag
		{
			get
			{
				if( this.IsNew )
				{
					return Default_Critical_Email_2_Subject_Tag;
				}

				RegistryKey key	= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );

				object val		= key.GetValue( CRITICAL_EMAIL_2_SUBJECT );

				string res;
				if( val == null )
				{
					res			= Default_Critical_Email_2_Subject_Tag;
				}
				else
				{
					res			= val.ToString();
				}

				key.Close();

				return res;
			}
			set
			{
				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				key.SetValue( CRITICAL_EMAIL_2_SUBJECT,		value );
				key.Close();
			}
		}

		/// <summary>
		/// Same resolution; the default body inserts the profile name before the warning text.
		/// </summary>
		public string Warning_Email_2_Body
		{
			get
			{
				string val = this.Warning_Email_2_Body_Tag;

				if( (val == null) || (val.Length == 0) )
				{
					val = DEFAULT_WARNING_EMAIL_2_BODY;
				}

				return ReplaceTags( val );
			}
		}

		/// <summary>
		/// Same read-through pattern under the warning email 2 body value name.
		/// </summary>
		public string Warning_Email_2_Body_Tag
		{
			get
			{
				if( this.IsNew )
				{
					return Default_Warning_Email_2_Body_Tag;
				}

				RegistryKey key	= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );

				object val		= key.GetValue( WARNING_EMAIL_2_BODY );

				string res;
				if( val == null )
				{
					res			= Default_Warning_Email_2_Body_Tag;
				}
				else
				{
					res			= val.ToString();
				}

				key.Close();

				return res;
			}
			set
			{
				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				key.SetValue( WARNING_EMAIL_2_BODY,		value );
				key.Close();
			}
		}

		/// <summary>
		/// Same resolution; the default body inserts the profile name before the critical text.
		/// </summary>
		public string Critical_Email_2_Body
		{
			get
			{
				string val = this.Critical_Email_2_Body_Tag;

				if( (val == null) || (val.Length == 0) )
				{
					val = DEFAULT_CRITICAL_EMAIL_2_BODY;
				}

				return ReplaceTags( val );
			}
		}

		/// <summary>
		/// Same read-through pattern under the critical email 2 body value name.
		/// </summary>
		public string Critical_Email_2_Body_Tag
		{
			get
			{
				if( this.IsNew )
				{
					return Default_Critical_Email_2_Body_Tag;
				}

				RegistryKey key	= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );

				object val		= key.GetValue( CRITICAL_EMAIL_2_BODY );

				string res;
				if( val == null )
				{
					res			= Default_Critical_Email_2_Body_Tag;
				}
				else
				{
					res			= val.ToString();
				}

				key.Close();

				return res;
			}
			set
			{
				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				key.SetValue( CRITICAL_EMAIL_2_BODY,		value );
				key.Close();
			}
		}


		/// <summary>
		/// A missing value reads as OK. The cast unboxes the stored object, so it works for the int
		/// the setter writes and throws InvalidCastException for a value of any other type. A
		/// stored 3 comes back as an undefined AlertState without error.
		/// </summary>
		public AlertState AlertState
		{
			get
			{
				if( this.IsNew )
				{
					return AlertState.OK;
				}

				AlertState result;

				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				object val			= key.GetValue( ALERT_STATE );
				if( val == null )
				{
					result			= AlertState.OK;
				}
				else
				{
					result			= (AlertState)val;
				}
				key.Close();
				return result;
			}
			set
			{
				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				// Cast to int so the value is stored as a 32-bit integer, which the getter's
				// unboxing cast accepts.
				key.SetValue( ALERT_STATE,	(int)value );
				key.Close();
			}
		}

		/// <summary>
		/// This method saves the profile to the registry.
		/// </summary>
		public void Save()
		{
			// Values are written one by one with no rollback, so an exception partway leaves
			// earlier values written and IsNew unchanged.
			RegistryKey key = null;

			try
			{
				key = NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				key.SetValue( HOST,							this.Host );
				key.SetValue( PORT,							this.Port );
				NVS.SetBoolValue( key, ANONYMOUS,			this.Anonymous );
				key.SetValue( USER,							this.User );

				// Encrypt the password
				try
				{
					// If Encrypt throws, the password value is not written, and whatever was
					// stored before remains.
					string p		= SecureData.Encrypt( this.Pswd );
					key.SetValue( PSWD,						p );
				}
				catch( Exception )
				{
				}

				key.SetValue( DIR,							this.Dir );
				NVS.SetBoolValue( key, ENABLED,				this.Enabled );

				// With a null Schedule, neither the schedule nor the next time is written.
				// Otherwise, every Save recalculates NextTime from the current time, so saving
				// also reschedules the next check.
				if( this.Schedule != null )
				{
					key.SetValue( SCHEDULE,					this.Schedule );
					this.NextTime							= Talsatia.Common.Schedule.CalculateNextTime( DateTime.Now.Ticks, this.Schedule );
					// Closing the setter's handle ends this one too under Mono, so it is opened again.
					key.Close();
					key										= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				}
			
				NVS.SetBoolValue( key, WARNING_ALERT,		this.WarningAlert );
				// Thresholds are written as UInt64 and read back by Load through
				// NVS.GetULongValue.
				key.SetValue( WARNING_THRESHOLD,			this.WarningThreshold );
				key.SetValue( WARNING_UNITS,				this.WarningUnits );
				NVS.SetBoolValue( key, WARNING_EMAIL_1,		this.WarningEmail1 );
				key.SetValue( WARNING_EMAIL_1_ADDR,			this.WarningEmail1Addr );
				NVS.SetBoolValue( key, WARNING_EMAIL_2,		this.WarningEmail2 );
				key.SetValue( WARNING_EMAIL_2_ADDR,			this.WarningEmail2Addr );

				NVS.SetBoolValue( key, CRITICAL_ALERT,		this.CriticalAlert );
				key.SetValue( CRITICAL_THRESHOLD,			this.CriticalThreshold );
				key.SetValue( CRITICAL_UNITS,				this.CriticalUnits );
				NVS.SetBoolValue( key, CRITICAL_EMAIL_1,	this.CriticalEmail1 );
				key.SetValue( CRITICAL_EMAIL_1_ADDR,		this.CriticalEmail1Addr );
				NVS.SetBoolValue( key, CRITICAL_EMAIL_2,	this.CriticalEmail2 );
				key.SetValue( CRITICAL_EMAIL_2_ADDR,		this.CriticalEmail2Addr );

				NVS.SetBoolValue( key, APPEND,				this.Append );
				key.SetValue( FILE,							this.File );
				// Set only after every write has succeeded; from then on, the getters read this
				// profile's own subkey.
				this.IsNew									= false;
			}
			finally
			{
				// Closes whichever handle is current, including the one reopened after the
				// schedule was written.
				if( key != null )
				{
					key.Close();
				}
			}
		}

		/// <summary>
		/// Deletes this profile
		/// </summary>
		public void Delete()
		{
			// Passing false means a missing subkey is ignored rather than raising an error. The
			// history file and this object's fields are left as they are; ClearHistory removes the
			// file.
			Registry.LocalMachine.DeleteSubKey( RegistryKeyPath , false);
		}

		/// <summary>
		/// Get/Set the last time this profile was checked. It is saved to the registry
		/// everytime it is set, and is retrieved when the profile is loaded.
		/// </summary>
		public long LastTime
		{
			get
			{
				return this.lastTime;
			}
			// The registry is written before the cache is updated, so if the write throws,
			// lastTime keeps its old value.
			set
			{
				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				key.SetValue( LAST_TIME,		value );
				key.Close();
				this.lastTime		= value;
			}
		}

		/// <summary>
		/// Get/Set the next time this profile will be checked. It is saved to the registry
		/// everytime it is set, and is read from the registry everytime it is retrieved.
		/// </summary>
		public long NextTime
		{
			// Reads the registry on every get. A missing value gives Convert.ToInt64(null), which
			// is 0, and the stored decimal string is parsed, so "638000000000000000" gives that
			// long.
			get
			{
				if( this.IsNew )
				{
					return 0;
				}
				
				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				this.nextTime		= Convert.ToInt64( key.GetValue( NEXT_TIME ) );
				key.Close();
				return this.nextTime;
			}
			set
			{
				RegistryKey key		= NVS.OpenLocalMachineRegistryKey( RegistryKeyPath );
				// Stored as text, which the getter's Convert.ToInt64 parses back.
				key.SetValue( NEXT_TIME,		value.ToString() );
				key.Close();
				this.nextTime		= value;
			}
		}

		/// <summary>
		/// Clears the history file for this profile by deleting it from the file system.
		/// </summary>
		public void ClearHistory()
		{
			// A null or empty path, or a file that does not exist, makes this a no-op.
			if( (this.File != null) && (this.File.Length > 0) )
			{
				FileInfo fileInfo = new FileInfo( this.File );
				if( fileInfo.Exists )
				{
					fileInfo.Delete();
				}
			}
		}

		/// <summary>
		/// Overridden ToString() method. Returns the name of the Profile.
		/// </summary>
		/// <returns>The name of this Profile.</returns>
		public override string ToString()
		{
			// A new profile that has not been named returns "".
			return this.Name;
		}

		/// <summary>
		/// Static method to load all of the FTP Monitor Profiles
		/// </summary>
		/// <returns>An array of all FTP Monitor Profiles</returns>
		public static Profile[] GetProfiles()
		{
			// Starts as an empty array and is replaced only after every subkey has been processed,
			// so an exception during enumeration returns an empty array rather than a partial one
			// or null.
			Profile[] profiles		= new Profile[0];

			RegistryKey key			= null;

			try
			{
				key = NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				string[] names = key.GetSubKeyNames();

				ArrayList list			= new ArrayList();
				for( int i = 0; i < names.Length; i++ )
				{
					// Load returns null for a subkey it cannot read, for example one whose name
					// contains ':' and fails the Name validation; such entries are skipped, not
					// reported.
					Profile p			= Profile.Load( names[i] );
					if( p != null )
					{
						list.Add( p );
					}
				}

				// Copies the ArrayList into a typed array, keeping the order returned by
				// GetSubKeyNames.
				profiles				= new Profile[list.Count];
				for( int i = 0; i < list.Count; i++ )
				{
					profiles[i]			= (Profile)list[i];
				}
			}
			catch( Exception )
			{
			}
			finally
			{
				if( key != null )
				{
					key.Close();
				}
			}

			return profiles;
		}

		/// <summary>
		/// Loads a single profile from the registry.
		/// </summary>
		/// <param name="name">The Name of the profile being loaded.</param>
		/// <returns>The loaded profile, or null if it could not be loaded.</returns>
		public static Profile Load( string name )
		{
			RegistryKey key		= null;

			try
			{
				// The key is opened before the Profile is constructed, so a name failing
				// validation still reaches the finally block with a handle to close.
				key						= NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH + @"\" + name );
				Profile p				= new Profile( name );
				p.Host					= NVS.GetStringValue( key,	HOST,		"" );
				p.Port					= NVS.GetIntValue( key,		PORT,		21 );
				p.Anonymous				= NVS.GetBoolValue( key,	ANONYMOUS,	true );
				p.User					= NVS.GetStringValue( key,	USER,		"" );
				// The raw stored value is read first, so if decryption fails below, that value is
				// kept as the password.
				p.Pswd					= NVS.GetStringValue( key,	PSWD,		"" );
				
				try
				{
					p.Pswd				= SecureData.Decrypt( p.Pswd );
				}
				catch( Exception )
				{
					// If decryption fails, password was not encrypted.
				}
				
				p.Dir					= NVS.GetStringValue( key,	DIR,		"" );
				p.Enabled				= NVS.GetBoolValue( key,	ENABLED );
				p.Schedule				= NVS.GetStringValue( key,	SCHEDULE );

				p.WarningAlert			= NVS.GetBoolValue( key,	WARNING_ALERT );
				p.WarningThreshold		= NVS.GetULongValue( key,	WARNING_THRESHOLD );
				p.WarningUnits			= NVS.GetStringValue( key,	WARNING_UNITS );
				p.WarningEmail1			= NVS.GetBoolValue( key,	WARNING_EMAIL_1 );
				p.WarningEmail1Addr		= NVS.GetStringValue( key,	WARNING_EMAIL_1_ADDR );
				p.WarningEmail2			= NVS.GetBoolValue( key,	WARNING_EMAIL_2 );
				p.WarningEmail2Addr		= NVS.GetStringValue( key,	WARNING_EMAIL_2_ADDR );

				p.CriticalAlert			= NVS.GetBoolValue( key,	CRITICAL_ALERT );
				p.CriticalThreshold		= NVS.GetULongValue( key,	CRITICAL_THRESHOLD );
				p.CriticalUnits			= NVS.GetStringValue( key,	CRITICAL_UNITS );
				p.CriticalEmail1		= NVS.GetBoolValue( key,	CRITICAL_EMAIL_1 );
				p.CriticalEmail1Addr	= NVS.GetStringValue( key,	CRITICAL_EMAIL_1_ADDR );
				p.CriticalEmail2		= NVS.GetBoolValue(	key,	CRITICAL_EMAIL_2 );
				p.CriticalEmail2Addr	= NVS.GetStringValue( key,	CRITICAL_EMAIL_2_ADDR );

				p.Append				= NVS.GetBoolValue( key,	APPEND );
				// The fallback is the File path the constructor derived from the name, so a subkey
				// with no stored file uses the History folder path.
				p.File					= NVS.GetStringValue( key,	FILE,		p.File );

				try
				{
					// The cast throws InvalidCastException when the value is not a string, and
					// Convert throws FormatException on non-numeric text; both are caught, and
					// lastTime stays 0.
					string val			= (string)key.GetValue( LAST_TIME,	"" );
					if( (val != null) && (val != "") )
					{
						p.lastTime		= Convert.ToInt64( val );
					}
				}
				catch( Exception )
				{
					// Usually caused from val not being valid string
				}
				
				p.IsNew					= false;
				return p;
			}
			catch( Exception )
			{
				// Any failure, including a rejected name, yields null, which GetProfiles skips.
				return null;
			}
			finally
			{
				// The finally block runs after the return above, so the key is closed on success
				// as well.
				if( key != null )
				{
					key.Close();
				}
			}
		}

		/// <summary>
		/// Class accessor for Default_Warning_Email_1_Subject_Tag. This value is
		/// stored at the root registry path shared by all profiles.
		/// </summary>
		public static string Default_Warning_Email_1_Subject_Tag
		{
			// Read from the root path itself, under the same value name that profiles use, and
			// shared by every profile without a value of its own; the setter changes the fallback
			// for all of them. The cast throws if the stored value is not a string.
			get
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				string res			= (string)key.GetValue( WARNING_EMAIL_1_SUBJECT,	DEFAULT_WARNING_EMAIL_1_SUBJECT );
				key.Close();
				return res;
			}
			set
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				key.SetValue( WARNING_EMAIL_1_SUBJECT,	value );
				key.Close();
			}
		}

		/// <summary>
		/// Class accessor for Default_Critical_Email_1_Subject_Tag. This value is
		/// stored at the root registry path shared by all profiles.
		/// </summary>
		public static string Default_Critical_Email_1_Subject_Tag
		{
			// Shared default for the critical email 1 subject, falling back to the constant that
			// includes the name tag.
			get
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				string res			= (string)key.GetValue( CRITICAL_EMAIL_1_SUBJECT,	DEFAULT_CRITICAL_EMAIL_1_SUBJECT );
				key.Close();
				return res;
			}
			set
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				key.SetValue( CRITICAL_EMAIL_1_SUBJECT,	value );
				key.Close();
			}
		}

		/// <summary>
		/// Class accessor for Default_Warning_Email_2_Subject_Tag. This value is
		/// stored at the root registry path shared by all profiles.
		/// </summary>
		public static string Default_Warning_Email_2_Subject_Tag
		{
			// Shared default for the warning email 2 subject, falling back to the fixed constant.
			get
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				string res			= (string)key.GetValue( WARNING_EMAIL_2_SUBJECT,	DEFAULT_WARNING_EMAIL_2_SUBJECT );
				key.Close();
				return res;
			}
			set
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				key.SetValue( WARNING_EMAIL_2_SUBJECT,	value );
				key.Close();
			}
		}

		/// <summary>
		/// Class accessor for Default_Critical_Email_2_Subject_Tag. This value is
		/// stored at the root registry path shared by all profiles.
		/// </summary>
		public static string Default_Critical_Email_2_Subject_Tag
		{
			// Shared default for the critical email 2 subject, read and written at the root path.
			get
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				string res			= (string)key.GetValue( CRITICAL_EMAIL_2_SUBJECT,	DEFAULT_CRITICAL_EMAIL_2_SUBJECT );
				key.Close();
				return res;
			}
			set
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				key.SetValue( CRITICAL_EMAIL_2_SUBJECT,	value );
				key.Close();
			}
		}
		
		/// <summary>
		/// Class accessor for Default_Warning_Email_2_Body_Tag. This value is
		/// stored at the root registry path shared by all profiles.
		/// </summary>
		public static string Default_Warning_Email_2_Body_Tag
		{
			// Shared default for the warning email 2 body; its constant starts with the name tag.
			get
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				string res			= (string)key.GetValue( WARNING_EMAIL_2_BODY,	DEFAULT_WARNING_EMAIL_2_BODY );
				key.Close();
				return res;
			}
			set
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				key.SetValue( WARNING_EMAIL_2_BODY,	value );
				key.Close();
			}
		}

		/// <summary>
		/// Class accessor for Default_Critical_Email_2_Body_Tag. This value is
		/// stored at the root registry path shared by all profiles.
		/// </summary>
		public static string Default_Critical_Email_2_Body_Tag
		{
			// Shared default for the critical email 2 body, read and written at the root path like
			// the others.
			get
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				string res			= (string)key.GetValue( CRITICAL_EMAIL_2_BODY,	DEFAULT_CRITICAL_EMAIL_2_BODY );
				key.Close();
				return res;
			}
			set
			{
				RegistryKey key		=  NVS.OpenLocalMachineRegistryKey( NVS.REG_PATH );
				key.SetValue( CRITICAL_EMAIL_2_BODY,	value );
				key.Close();
			}
		}
	}
}
