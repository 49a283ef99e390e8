/*
 * Follows a text file from its current end and appends each new line to a ListView. The
 * constructor opens the file, moves to its end and starts a background thread. That thread polls
 * for lines, sleeps a second when none are ready, and posts each line to the list's thread. Stop
 * clears the shared bTail flag, closes the reader and waits for the thread to exit.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Talsatia.Common 
{
	public class Tail
	{
	   private delegate void DelegateLineReceived(string msg);
      private DelegateLineReceived LineReceived;
      private StreamReader r;
      private Thread tailThread;
		private ListView lvw;
      private bool bTail = false;

		public Tail(string filename, ListView lvw)
		{
         this.lvw = lvw;
			this.LineReceived += new DelegateLineReceived(OnLineReceived); 
         // OpenOrCreate makes an empty file if none exists, and FileShare.ReadWrite lets the
         // writing process keep the file open.
         FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
         // Starting at the end means only lines written after construction are shown.
         fs.Seek(0, SeekOrigin.End);
         r = new StreamReader(fs);
         bTail = true;

         tailThread = new Thread(new ThreadStart(TailThread));
         tailThread.Start();
      }

      public void Stop()
      {
         bTail = false;

         try
         {
            if (r != null)
            {
               r.Close();
               r = null;
            }
         }
         catch (Exception)
         {
         }

         try
         {
            if (tailThread != null)
            {
               // The thread ends when it next sees bTail cleared, or when a read on the closed
               // reader throws into its catch.
               while (tailThread.IsAlive)
               {
                  Thread.Sleep(100);
               }
               tailThread = null;
            }
         }
         catch (Exception)
         {
         }
      }

      private void TailThread()
      {
			try
			{
            if (r == null)
               return;

				while (bTail)
				{
					string line = r.ReadLine();
					if (line == null)
						Thread.Sleep(1000);
					else if (bTail)
						// Not waited for, so Stop on the list's thread never waits on a line in delivery.
						lvw.BeginInvoke(this.LineReceived, new object[] {line});
				}

         }
         catch (Exception)
         {
			}
      }

      private void OnLineReceived(string line)
      {
			// Lines posted before Stop can still arrive after it, so they are dropped here.
			if (!bTail)
				return;

			System.Windows.Forms.ListViewItem item = lvw.Items.Add(line);
			item.EnsureVisible();
			// Adding the 1025th row removes the 100 oldest, so the list drops back to 925 rows.
			if (lvw.Items.Count > 1024)
			{
				for (int i = 0; i < 100; i++)
					lvw.Items.RemoveAt(0);
			}
			lvw.Refresh();
      }
   }
}
