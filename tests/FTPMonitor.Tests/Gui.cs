using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace FTPMonitor.Tests
{
	/// <summary>
	/// Answers the windows that forms open while a test drives them. Every 100 ms each window newly
	/// shown is handed, on its own thread (inside modal loops too), to Answer once; a message box that
	/// Answer leaves is recorded in Messages and answered No, else OK.
	/// </summary>
	public class Gui : IDisposable
	{
		readonly System.Threading.Timer timer;
		readonly Dictionary<Form, DateTime> opened = new Dictionary<Form, DateTime>();
		public readonly List<string> Messages = new List<string>();
		public Func<Form, bool> Answer = f => false;

		public Gui()
		{
			timer = new System.Threading.Timer(Tick, null, 100, 100);
		}

		void Tick(object state)
		{
			Form[] forms;
			try
			{
				forms = Application.OpenForms.Cast<Form>().ToArray();
			}
			catch (InvalidOperationException)
			{
				return;
			}
			lock (opened)
			{
				foreach (Form f in forms)
				{
					if (!f.IsHandleCreated || !f.Visible)
						continue;
					if (!opened.ContainsKey(f))
					{
						opened[f] = DateTime.Now;
						f.BeginInvoke(new MethodInvoker(() => Handle(f)));
					}
					// A window left open by a failing test is closed, so the test ends.
					else if (DateTime.Now - opened[f] > TimeSpan.FromSeconds(20) && f.Modal)
						f.BeginInvoke(new MethodInvoker(f.Close));
				}
				// A window shown again, as a dialog is, counts as new.
				foreach (Form f in opened.Keys.Where(f => !forms.Contains(f) || !f.Visible).ToArray())
					opened.Remove(f);
			}
		}

		void Handle(Form f)
		{
			string msg = MessageText(f);
			if (msg != null)
				Messages.Add(msg);
			if (!Answer(f) && msg != null)
				Click(f, f.Controls.OfType<Button>().Any(b => b.Text == "No") ? "No" : "OK");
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
			timer.Dispose();
			foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				f.Dispose();
		}
	}
}
