/*
 * An exception type whose only data is the message handed to its base Exception.
 */
using System;

namespace Talsatia.FTPMonitor
{
	public class FtpException : Exception
	{
		public FtpException( string message ) : base( message )
		{
		}
	}
}
