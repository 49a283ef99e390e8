// Stand-in for the product's setup program, which cannot be had here. The real one installs the
// new version; this one only records that it was started, in nevsetup.log beside itself.
using System;
using System.IO;

class Program
{
	static void Main()
	{
		// Update starts it by a path built with a backslash, which Mono does not split on.
		string exe = typeof(Program).Assembly.Location.Replace('\\', '/');
		string log = Path.Combine(Path.GetDirectoryName(exe), "nevsetup.log");
		File.AppendAllText(log, "Setup stand-in started " + DateTime.Now + Environment.NewLine);
		Console.WriteLine("Setup stand-in: nothing to install.");
	}
}
