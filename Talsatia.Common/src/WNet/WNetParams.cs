/*
 * Codes passed to and read from the native WNet enumeration calls; their values must match what
 * that API expects.
 */
namespace WNet
{
	using System;
	
	public enum WNetRscScope
	{
    Connected = 1,
    GlobalNet,
    Remembered,
    Recent,
    Context
	}
	
	[Flags]
	public enum WNetRscType
	{
    Any = 0,
    Disk = 1,
    /// <summary>
    /// Print takes the value after Disk, so it is 2.
    /// </summary>
    Print,
    Reserved = 8,
    Unknown = -1
	}
	
	[Flags]
	public enum WNetRscUsage
	{
    Any = 0,
    Connectable = 1,
    Container = 2,
    NoLocalDevice = 4,
    Sibling = 8,
    Attached = 16,
    /// <summary>
    /// Combines 1, 2 and 16, giving 19.
    /// </summary>
    All = (Connectable | Container | Attached),
    /// <summary>
    /// unchecked is needed because 0x80000000 is above int's maximum and becomes the sign bit.
    /// </summary>
    Reserved = unchecked((int)0x80000000)
	}
	
	public enum WNetRscDisplay
	{
    Generic = 0,
    Domain,
    Server,
    Share,
    File,
    Group,
    Network,
    Root,
    ShareAdmin,
    Directory,
    Tree,
    NdsContainer
	}
}
