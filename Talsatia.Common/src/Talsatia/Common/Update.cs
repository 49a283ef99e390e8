/*
 * Checks a server's versions.xml for a newer release under an element named by a key, and
 * downloads that release's setup program into the install directory. GetCurrentVersionInfo
 * compares the element's four-part number with Application.ProductVersion and swallows its errors.
 * Download fetches on a new thread, reports running byte totals through OnPacketReceived, and ends
 * with OnDownloadComplete giving the saved path or null. Close sets cancel on another thread,
 * drops both handlers and closes the open response stream. Locking on the instance keeps Close
 * from clearing a handler while it is being called.
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using System.Collections;
using System.Windows.Forms;

namespace Talsatia.Common
{
	/// <summary>
	/// number is the dotted version, size the expected byte count used as buffer capacity, file the
	/// name appended to the downloads URL.
	/// </summary>
	public class CurrentVersionInfo
	{
		public string number;
		public int size;
		public string file;
	}
}

namespace Talsatia.Common
{
	public class Update
	{
		private const string NUMBER_VALUE = "number";
		private const string SIZE_VALUE = "size";
		private const string FILE_VALUE = "file";

		public delegate void PacketReceived(int bytes_received);
		public event PacketReceived OnPacketReceived;

		public delegate void DownloadComplete(string filename);
		public event DownloadComplete OnDownloadComplete;

		Stream responseStream = null;
		bool cancel = false;
		string key;
		CurrentVersionInfo cvi;

		/// <summary>
		/// Used for checking; Download needs the cvi constructor, since it reads cvi.file.
		/// </summary>
		public Update(string key)
		{
			this.key = key;
		}


		public Update(CurrentVersionInfo cvi)
		{
			this.cvi = cvi;
		}


		public CurrentVersionInfo GetCurrentVersionInfo()
		{
			try
			{
				// Cleared so the result stays null unless a newer version is found.
				cvi = null;

				WebRequest req = System.Net.WebRequest.Create("https://updates.example/downloads/versions.xml");
				WebResponse response = req.GetResponse();
				responseStream = response.GetResponseStream();
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				try
				{
					doc.Load(responseStream);
				}
				finally
				{
					response.Close();
				}

				XmlNodeList nodeList = doc.GetElementsByTagName(key);
				if (nodeList.Count < 1)
				{
					throw new Exception("Element '" + key + "' not found.");
				}

				//Add all attributes to a hashtable
				Hashtable t = new Hashtable();
				// Only the first element with the key's name is read.
				for (int i = 0; i < nodeList[0].Attributes.Count; i++)
					t.Add(nodeList[0].Attributes[i].Name, nodeList[0].Attributes[i].Value);

				string newVer = (string)t[NUMBER_VALUE];
				string[] verParts = newVer.Split('.'); 
				string[] myVerParts = Application.ProductVersion.Split('.'); 

				//Only proceed if we have both major,minor,build,revision
				if (verParts.Length == 4 && myVerParts.Length == 4)
				{
				
					//Loop through Major,Minor,Build,Revision to see if we have a new version
					for (int i = 0; i < 4; i++)
					{
						//Are the new version parts greater the current ones?
						if (Convert.ToInt32(verParts[i]) > Convert.ToInt32(myVerParts[i]))
						{
							cvi = new CurrentVersionInfo();
							cvi.number = newVer;
							// A missing size attribute converts to 0.
							cvi.size = Convert.ToInt32(t[SIZE_VALUE]);
							cvi.file = (string)t[FILE_VALUE];
							break;
						}

						if (Convert.ToInt32(verParts[i]) < Convert.ToInt32(myVerParts[i]))
							break;
					}
				}
			}
			catch {}

			return cvi;
		}


		public void Close()
		{
			// Returns at once; the lock in CloseThread waits for any handler call in progress.
			System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.CloseThread));
			thread.Start();
		}


		private void CloseThread()
		{
			lock (this)
			{
				cancel = true;
				// With both handlers cleared, no completion event follows Close, not even the null
				// one from the catch.
				OnPacketReceived = null;
				OnDownloadComplete = null;

				// Closing the stream ends a blocked Read, so the download thread finishes through
				// its catch.
				if (responseStream != null)
					responseStream.Close();
			}
		}


		public void Download()
		{
			lock (this)
			{
				// Reset so a download can run after an earlier Close, but the caller must
				// subscribe again.
				cancel = false;
			}

			System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.DownloadThread));
			thread.Start();
		}


		private void DownloadThread()
		{	
			byte[] payload;

			try
			{
				byte[] buffer = new byte[4096];
				int bytes_read = 0;

				// Over TLS, so the setup program that is saved and started comes from the server itself.
				WebRequest req = System.Net.WebRequest.Create("https://updates.example/downloads/" + cvi.file);
				WebResponse response = req.GetResponse();

				lock (this)
				{
					responseStream = response.GetResponseStream();
				}

				// cvi.size is only the starting capacity; the stream grows if the file is larger.
				MemoryStream writeStream = new MemoryStream(cvi.size);
				int bytesRead;

				try
				{
					do
					{
						if (cancel)
							return;

						// The last pass reads 0 bytes, writes nothing and reports the same total
						// once more before the loop ends.
						bytesRead = responseStream.Read(buffer,0, buffer.Length);
						writeStream.Write(buffer, 0, bytesRead);
						bytes_read += bytesRead;

						lock (this)
						{
							// Runs on the download thread, inside the lock so Close cannot null
							// the handler between the check and the call.
							if (OnPacketReceived != null)
								OnPacketReceived(bytes_read);
						}

					} 
					while (bytesRead != 0);

					// The whole file is held in memory, so a cut-off download never reaches the
					// disk.
					payload = writeStream.ToArray();
				}
				finally
				{
					writeStream.Close();
					response.Close();
				}

				string setupFilename = NVS.InstallDirectory + "\\nevsetup.exe";

				//Delete setup if it exists
				FileInfo fi = new FileInfo(setupFilename);

				// Removed first because CreateNew throws when the file exists.
				if (fi.Exists)
					fi.Delete();

				//Save the setup program to the install directory
				FileStream fs = new FileStream(setupFilename, FileMode.CreateNew);
				try
				{
					fs.Write(payload, 0, payload.Length);
				}
				finally
				{
					fs.Close();
				}

				//Inform the caller that the download has completed
				lock (this)
				{
					if (OnDownloadComplete != null)
						OnDownloadComplete(setupFilename);
				}
			}
			catch
			{
				lock (this)
				{
					// A null filename tells the caller the download failed.
					if (OnDownloadComplete != null)
						OnDownloadComplete(null);
				}
			}
		}
	}
}
