using System;
using System.Windows;
using System.Reflection;
using NationalInstruments.Shell;
using System.ComponentModel.Composition;
using NationalInstruments.InstrumentStudio.ProductDefinition.Resources;
namespace NationalInstruments.InstrumentStudio
{
	/// <summary>
	/// This class is the main entry point to an application built using the
	/// Shell, Windows Presentation Foundation (WPF) UI model.
	///
	/// This entry point will start the application and can be accessed via normal
	/// WPF patterns.
	/// </summary>
	static public class App
	{
		/// <summary>
		/// The application entry point. Use the ShellApplication object to
		/// run a WPF application. This entry point will show a splash
		/// screen and expose that via the subsequent startup and closing methods.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// the resource assembly is needed for defining a pack URI in the splash screen,
			// as a pack uri wont know where to look for the image otherwise
			Assembly resourceAssembly = Assembly.GetAssembly(typeof(ProductDefinition.Resources.Images));
			// The path is resolved inside the resource assembly rather than on disk, so the image
			// has to be embedded there under this name.
			string SplashScreenImageUri = @"resources/images/splashscreenimage.png";
			StandaloneApplicationStartupInfo startupInfo = new StandaloneApplicationStartupInfo(new SplashScreen(resourceAssembly, SplashScreenImageUri));
			// If this call throws, SuccessfulShutdown below is skipped, since nothing catches the
			// exception.
			ShellApplication.RunStandalone(startupInfo);

			// after the application has run, clean up.
			startupInfo.SuccessfulShutdown();
		}
	}
}
