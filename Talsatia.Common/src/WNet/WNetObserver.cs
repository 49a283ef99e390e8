/*
 * Callbacks a background network discovery uses to report status, each resource found with its
 * parent, and how the run ended.
 */
namespace WNet
{
	using System;
	using Talsatia.Common;
	
	public interface WNetObserver
	{
    void Status(Priority pri, string msg);
    void ResourceDiscovered(NETRESOURCE basersc, NETRESOURCE rsc);
    void Complete();
    void Error(Exception ex);
	}
}
