using System;
using System.Threading;

namespace Talsatia.Common
{
	/// <summary>
	/// Raises ControlEvent when Ctrl-C is pressed in the console.
	/// </summary>
	public class ConsoleCtrl : IDisposable
	{
		public enum ConsoleEvent
		{
			CTRL_C = 0
		}

		public delegate void ControlEventHandler( ConsoleEvent consoleEvent );
		public event ControlEventHandler ControlEvent;

		public ConsoleCtrl()
		{
			Console.CancelKeyPress += new ConsoleCancelEventHandler( Handler );
		}

		private void Handler( object sender, ConsoleCancelEventArgs e )
		{
			// The process is ended by the handler, not by the key. The handler runs on a
			// foreground thread, so the process lasts until the stop it starts has finished.
			e.Cancel = true;
			Thread t = new Thread( delegate()
			{
				if( ControlEvent != null )
					ControlEvent( ConsoleEvent.CTRL_C );
			} );
			t.Start();
		}

		public void Dispose()
		{
			Console.CancelKeyPress -= new ConsoleCancelEventHandler( Handler );
		}
	}
}
