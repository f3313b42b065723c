// Stand-in for NI's Shell platform: what the application tells the host before it starts, and its splash screens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using NationalInstruments.Core;
using NationalInstruments.Licensing;

namespace NationalInstruments.Shell
{
    public sealed class ComponentLocation
    {
        public ComponentLocation(string path, bool includeSubdirectories, bool optional)
        {
            this.Path = path;
            this.IncludeSubdirectories = includeSubdirectories;
        }

        public string Path { get; }

        public bool IncludeSubdirectories { get; }

        public static ComponentLocation BuildLocation(Assembly assembly, string relativePath, bool includeSubdirectories, bool optional) =>
            new ComponentLocation(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(assembly.Location), relativePath), includeSubdirectories, optional);

        internal IEnumerable<string> Directories() => !Directory.Exists(this.Path)
            ? Enumerable.Empty<string>()
            : new[] { this.Path }.Concat(this.IncludeSubdirectories ? Directory.GetDirectories(this.Path, "*", SearchOption.AllDirectories) : new string[0]);
    }

    public abstract class StartupInfo
    {
        private readonly CodeReadiness codeReadiness;
        private Window dynamicSplashScreen;

        protected StartupInfo(CodeReadiness codeReadiness, string applicationIdentifier, IEnumerable<string> commandLine, SplashScreen splashScreen)
        {
            this.codeReadiness = codeReadiness;
            this.CommandLine = commandLine ?? Environment.GetCommandLineArgs().Skip(1);
            this.SplashScreen = splashScreen;
        }

        public virtual IEnumerable<ComponentLocation> ComponentPaths => Enumerable.Empty<ComponentLocation>();

        public string ApplicationInfo => $"Version {Assembly.GetEntryAssembly()?.GetName().Version} ({this.codeReadiness})";

        internal IEnumerable<string> CommandLine { get; }

        internal SplashScreen SplashScreen { get; }

        public abstract IApplicationFeatureSet CreateFeatureSet();

        public abstract ILicensingProvider CreateLicensingProvider();

        internal void ShowDynamicSplashScreen()
        {
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                this.dynamicSplashScreen = this.CreateDynamicSplashScreenOnBackgroundThread();
                this.dynamicSplashScreen.Show();
                shown.Set();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            shown.Wait();
        }

        internal void CloseSplashScreens()
        {
            this.SplashScreen.Close(TimeSpan.Zero);
            this.dynamicSplashScreen.Dispatcher.Invoke(this.dynamicSplashScreen.Close);
            this.dynamicSplashScreen.Dispatcher.InvokeShutdown();
        }

        protected abstract Window CreateDynamicSplashScreenOnBackgroundThread();
    }

    public class UpdatingSplashScreen : Window
    {
        public UpdatingSplashScreen()
        {
            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;
            this.Background = Brushes.Transparent;
            this.ShowInTaskbar = false;
            this.Topmost = true;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public string ApplicationInfo { get; set; }

        public string ProductName { get; set; }

        public SMRect TextBounds { get; set; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var text = new TextBlock { Text = $"{this.ProductName} {this.ApplicationInfo}", Width = this.TextBounds.Width, Height = this.TextBounds.Height };
            Canvas.SetLeft(text, this.TextBounds.X);
            Canvas.SetTop(text, this.TextBounds.Y);
            this.Content = new Canvas { Width = this.TextBounds.X + this.TextBounds.Width, Height = this.TextBounds.Y + this.TextBounds.Height, Children = { text } };
        }
    }
}
