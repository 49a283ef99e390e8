namespace Talsatia.Common
{ 
	/// <summary>
	/// Syslog facility levels.
	/// </summary>
	public enum Facility
	{
    /// <summary>
    /// Numbers are syslog facility codes.
    /// </summary>
    Kern = 0,
    User = 1,
    Mail = 2,
    Daemon = 3,
    Auth = 4,
    Syslog = 5,
    Lpr = 6,
    News = 7,
    Uucp = 8,
    Clock = 9,
    Auth10 = 10,
    Ftp = 11,
    Ntp = 12,
    Auth13 = 13,
    Auth14 = 14,
    Clock15 = 15,
    Local0 = 16,
    Local1 = 17,
    Local2 = 18,
    Local3 = 19,
    Local4 = 20,
    Local5 = 21,
    Local6 = 22,
    Local7 = 23
  }

	/// <summary>
	/// Syslog priority levels.
	/// </summary>
	public enum Priority
	{
	  /// <summary>
	  /// Values are syslog severity codes; 2 and 4 have no member.
	  /// </summary>
	  Invalid = 0,
    Alert = 1, 
    Err = 3,
    Notice = 5,
    Info = 6,
    Debug = 7
	}

  /// <summary>
	/// CheckBox states for controls supporting CheckBoxes.
	/// </summary>
	public enum TreeViewCheckState
	{
    /// <summary>
    /// None = 0 is the default for an uninitialised field.
    /// </summary>
    None = 0,
    UnChecked = 1,
    Checked = 2
	}
}
