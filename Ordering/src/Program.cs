using System;
using System.Reflection;
using System.Windows.Forms;
using CydeRex.Lib;
using CydeRex.Biz;
using NLog;

namespace Ordering
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[MTAThread]
		static void Main()
		{
			// install any updates found
			Utils.InstallUpdates(Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName);

			// global exception handling
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(GlobalExceptionHandler.CurrentDomain_UnhandledException);
			// InstallUpdates runs before the handler is hooked, so its exceptions are not routed
			// here.
			GlobalExceptionHandler.EntryAssembly = System.Reflection.Assembly.GetExecutingAssembly();

			// setup logging
			NLog.Logger logger = LogManager.GetLogger("Ordering");
			// Logging is set up with the executing assembly's version string.
			LogUtils.SetupLogging(logger, Assembly.GetExecutingAssembly().GetName().Version.ToString());

			// Runs only after updates, error handling and logging are in place.
			Dialogs.StartApplication(new MainForm());
		}
	}
}
