/*
 * Walks Windows network resources through the WNet functions in mpr.dll, either one level at a
 * time or as a whole tree on a background thread. AsyncDiscoverResources starts a thread that
 * recurses from the network root. It passes each resource found, with its parent, and status text
 * to a WNetObserver, and ends with Complete or Error. Cancel sets a flag that is checked before
 * each enumeration batch. The exception it raises unwinds the recursion, and each level frees its
 * own buffer and handle on the way out.
 */
namespace WNet
{
	using System;
	using System.Runtime.InteropServices;
	using System.Collections;
	using Talsatia.Common;
	
	/// <summary>
	/// Field order and types must match the native record, because PtrToStructure copies by
	/// sequential layout; being a class, it can be passed as null to mean the network root.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public class NETRESOURCE
	{
    public WNetRscScope Scope;
    public WNetRscType RType;
    public WNetRscDisplay Display;
    public WNetRscUsage Usage;
    [MarshalAs(UnmanagedType.LPTStr)]
    public string LocalName;
    [MarshalAs(UnmanagedType.LPTStr)]
    public string RemoteName;
    [MarshalAs(UnmanagedType.LPTStr)]
    public string Comment;
    [MarshalAs(UnmanagedType.LPTStr)]
    public string Provider;
	};
	
	public class WNetResources : IThread
	{
    /// <summary>
    /// Only the background path calls this; DiscoverResources never touches it, so it also works
    /// with the parameterless constructor.
    /// </summary>
    private WNetObserver observer;
    [DllImport("mpr.dll", CharSet=CharSet.Auto)]
    private static extern int WNetOpenEnum(
      WNetRscScope scope,
      WNetRscType type,
      WNetRscUsage usage,
      [In] NETRESOURCE rsc,
      out IntPtr handle);
    [DllImport("mpr.dll", CharSet=CharSet.Auto)]
    private static extern int WNetEnumResource(IntPtr handle, ref int count, IntPtr buffer, ref int size);
    [DllImport("mpr.dll", CharSet=CharSet.Auto)]
    private static extern int WNetCloseEnum(IntPtr handle);
    /// <summary>
    /// Shared between the caller's thread and the discovery thread; a true value is only acted on
    /// at the start of the next batch.
    /// </summary>
    private bool cancel = false;
    private bool isRunning = false;
    
    public WNetResources()
    {
    }
    
    public WNetResources(WNetObserver observer)
    {
      this.observer = observer;
    }
    
    public void SignalClose()
    {
      cancel = true;
    }
    
    public void Cancel()
    {
      cancel = true;
    }
      
    public bool IsRunning()
    {
      return isRunning;
    }
      
    public void AsyncDiscoverResources()
    {
      cancel = false;
      // Set before the thread starts, so IsRunning is already true when this method returns.
      isRunning = true;
      System.Threading.Thread thr = new System.Threading.Thread(new System.Threading.ThreadStart(DiscoverResourcesThread));
      thr.Start();
    }
    
    private void DiscoverResourcesThread()
    {
      try
      {
        GetNextResource(null);
        observer.Complete();
      }
      catch (Exception ex)
      {
        // A cancel also lands here as an exception, so a cancelled run reports Error, not
        // Complete.
        observer.Error(ex);
      }
      isRunning = false;
    }
    
    private void GetNextResource(NETRESOURCE basersc)
    {
      IntPtr handle = IntPtr.Zero, buffer = IntPtr.Zero;
      
      try
      {
        if (basersc != null)
        {
          Status(Priority.Info, "Querying " + basersc.RemoteName + "...");
        }
      
        // GlobalNet with a null base starts at the top of the network; with a resource, it lists
        // that container's children.
        int err = WNetOpenEnum(WNetRscScope.GlobalNet, WNetRscType.Any, WNetRscUsage.Any, basersc, out handle);
        if (err != 0)
        {
          Status(Priority.Err, "Discovery: WNetOpenEnum failed on " + (basersc != null ? basersc.RemoteName : null));
          return;
        }
        
        int count, bufsize = 16384;
        buffer = Marshal.AllocHGlobal(bufsize);
      
        Type nrtype = typeof(NETRESOURCE);
        int size = Marshal.SizeOf(nrtype);
        
        while (true)
        {
          // Throwing, rather than returning, unwinds every recursion level at once while each
          // finally block still releases its resources.
          if (cancel)
          {
            throw new Exception("Operation cancelled by user.");
          }
          
          // -1 asks for as many entries as fit; the size is reset because the call writes back
          // through both refs.
          count = -1;
          bufsize = 16384;
          err = WNetEnumResource(handle, ref count, buffer, ref bufsize);
          
          // Any nonzero code, 259 included, ends the loop, as does a batch with no entries.
          if (err == 259 || err != 0 || count < 1)
          {
            break;
          }
        
          NETRESOURCE nr;
          long bufptr = buffer.ToInt64();
        
          for (int i = 0; i < count; i++)
          {
            // The record's strings point into this buffer, so they are copied into managed strings
            // here, before the next call reuses it.
            nr = (NETRESOURCE)Marshal.PtrToStructure(new IntPtr(bufptr), nrtype);
            Status(Priority.Info, "Discovered " + nr.RemoteName);
            observer.ResourceDiscovered(basersc, nr);
            // Servers are not opened further, so their shares are listed but not descended into;
            // other containers are walked depth-first, each with its own handle and buffer.
            if (nr.Display != WNetRscDisplay.Server)
            {
              GetNextResource(nr);
            }
          
            // Records sit back to back. With a record size of 32, the third record is read at
            // buffer+64.
            bufptr += size;
          }
        }
      }
      finally
      {
        if (buffer != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(buffer);
        }
        if (handle != IntPtr.Zero)
        {
          WNetCloseEnum(handle);
        }
      }
    }
    
    /// <summary>
    /// Lists only the direct children of basersc, synchronously and with no cancel check. The list
    /// holds NETRESOURCE objects and comes back empty if the enumeration cannot be opened.
    /// </summary>
    public ArrayList DiscoverResources(NETRESOURCE basersc)
    {
      ArrayList nrarray = new ArrayList();
      
      int err, count, bufsize = 16384;
      IntPtr handle, buffer;
      Type nrtype = typeof(NETRESOURCE);
      
      err = WNetOpenEnum(WNetRscScope.GlobalNet, WNetRscType.Any, WNetRscUsage.Any, basersc, out handle);
      if (err != 0)
      {
        return nrarray;
      }
      
      buffer = Marshal.AllocHGlobal(bufsize);
      int size = Marshal.SizeOf(nrtype);
      
      while (true)
      {
        count = -1;
        bufsize = 16384;
        err = WNetEnumResource(handle, ref count, buffer, ref bufsize);
      
        if (err == 259 || err != 0 || count < 1)
        {
          break;
        }
      
        NETRESOURCE nr;
        long bufptr = buffer.ToInt64();
      
        for (int i = 0; i < count; i++)
        {
          nr = (NETRESOURCE)Marshal.PtrToStructure(new IntPtr(bufptr), nrtype);
          nrarray.Add(nr);
          bufptr += size;
        }
      }
      
      Marshal.FreeHGlobal(buffer);
      err = WNetCloseEnum(handle);
      
      return nrarray;
    }
    
    private void Status(Priority pri, string msg)
    {
      observer.Status(pri, msg);
    }
    
    /// <summary>
    /// Drops a leading pair of backslashes, so \\HOST\share becomes HOST\share; names without them
    /// are returned as they are.
    /// </summary>
    public static string GetNetResourceRemoteName(NETRESOURCE rsc)
    {
      string name = rsc.RemoteName;
      if (name.StartsWith(@"\\"))
      {
        name = name.Remove(0, 2);
      }
      return name;
    }
	}
}
