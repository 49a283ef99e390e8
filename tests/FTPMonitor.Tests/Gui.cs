using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace FTPMonitor.Tests
{
	/// <summary>
	/// Answers the windows that forms open while a test drives them. Every 100 ms, on the window
	/// thread (inside modal loops too), each new window goes to Answer once; a message box that
	/// Answer leaves is recorded in Messages and answered No, else OK.
	/// </summary>
	public class Gui : IDisposable
	{
		readonly Timer timer = new Timer();
		readonly Dictionary<Form, DateTime> opened = new Dictionary<Form, DateTime>();
		public readonly List<string> Messages = new List<string>();
		public Func<Form, bool> Answer = f => false;

		public Gui()
		{
			timer.Interval = 100;
			timer.Tick += Tick;
			timer.Start();
		}

		void Tick(object sender, EventArgs e)
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
			{
				if (!f.Visible)
					continue;
				if (opened.ContainsKey(f))
				{
					// A window left open by a failing test is closed, so the test ends.
					if (DateTime.Now - opened[f] > TimeSpan.FromSeconds(20) && f.Modal)
						f.Close();
					continue;
				}
				opened[f] = DateTime.Now;
				string msg = MessageText(f);
				if (msg != null)
					Messages.Add(msg);
				if (!Answer(f) && msg != null)
					Click(f, f.Controls.OfType<Button>().Any(b => b.Text == "No") ? "No" : "OK");
			}
		}

		/// <summary>The text of a message box, or null for another window.</summary>
		public static string MessageText(Form f)
		{
			FieldInfo field = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return field == null ? null : (string)field.GetValue(f);
		}

		/// <summary>Clicks, once the current event is done, the button with that text.</summary>
		public static void Click(Control c, string text)
		{
			Button b = All<Button>(c).First(x => x.Text.Replace("&", "") == text);
			c.BeginInvoke(new MethodInvoker(() => Invoke(b, "OnClick", EventArgs.Empty)));
		}

		public static IEnumerable<T> All<T>(Control c) where T : Control
		{
			foreach (Control child in c.Controls)
			{
				if (child is T)
					yield return (T)child;
				foreach (T t in All<T>(child))
					yield return t;
			}
		}

		public static T Get<T>(Control c, string name) where T : Control
		{
			return (T)c.Controls.Find(name, true)[0];
		}

		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
		}

		public static void Invoke(object o, string method, params object[] args)
		{
			o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(o, args);
		}

		/// <summary>Pumps the window thread until done holds.</summary>
		public static void Wait(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}

		public void Dispose()
		{
			timer.Stop();
			timer.Dispose();
			foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				f.Dispose();
		}
	}
}
