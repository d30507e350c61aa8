/*
 * Loads the Growl framework binary from a Frameworks folder two directory levels above the app's
 * base directory, then starts AppKit.
 */
using System;


namespace Telmeria.Hubic.MacOS
{
	public class MainClass
	{
		public MainClass ()
		{
		}	

		public static void Main(string[] args)
		{
			string assemblyFullname = System.IO.Directory.GetParent (System.IO.Directory.GetParent (AppDomain.CurrentDomain.BaseDirectory).ToString ()) +"/Frameworks/Growl.framework/Growl";
			MonoMac.ObjCRuntime.Dlfcn.dlopen (assemblyFullname, 0);
			MonoMac.AppKit.NSApplication.Init ();
			MonoMac.AppKit.NSApplication.Main (args);
		}
	}
}
