using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Licensing;
using NationalInstruments.Shell;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.InstrumentStudio
{
    /// <summary>
    /// Holds information about the application, encapsulates interactions with the composition framework to select an application style,
    /// and determines where to look for plugins (which may depend on composition settings or application arguments).
    /// </summary>
    public sealed class StandaloneApplicationStartupInfo : StartupInfo
    {
        internal const string ApplicationIdentifier = "InstrumentStudio";
        private const string PluginDirectoryFormat = @"National Instruments\{0}\{1}";
        private StandaloneApplicationFeatureSet applicationFeatureSet;

        /// <summary>
        /// Constructs an instance of StandaloneApplicationStartupInfo
        /// </summary>
        public StandaloneApplicationStartupInfo(SplashScreen splashScreen)
            : base(CodeReadiness.Release, ApplicationIdentifier, null, splashScreen)
        {
            // Passing false as autoClose keeps the splash screen open until it is closed
            // explicitly.
            splashScreen.Show(false);
        }

        /// <inheritdoc />
        public override IEnumerable<ComponentLocation> ComponentPaths
        {
            get
            {
                // Calls UpdatePluginsDirectories to make sure the plugins directories preferences are updated.
                var internalComponentPath = ComponentLocation.BuildLocation(Assembly.GetAssembly(GetType()), @"Addons", true, true);

                // This also creates missing directories and saves the preferences, so every read
                // of ComponentPaths writes to disk. It must run before the preference below is
                // read.
                UpdatePluginsDirectories();

                // Path built from preferences, based on UpdatePluginsDirectories
                var pluginPath = new ComponentLocation(PreferencesHelper.Instance.GetPreference<string>("DotNetPluginsDirectory"), true, true);

                // Base locations come first, then the Addons folder beside this assembly, then the
                // configured plugins directory.
                return base.ComponentPaths.Concat(new[]
                {
                    internalComponentPath,      // .NET plugins in the Addons directory
                    pluginPath,                 // .NET plugins in the plugins directory from where LabVIEW/DotNet plugins are installed
                });
            }
        }

        /// <inheritdoc />
        public override IApplicationFeatureSet CreateFeatureSet()
        {
            // Stored so SuccessfulShutdown can reach it. Until this runs, the field is null and
            // SuccessfulShutdown does nothing.
            applicationFeatureSet = new StandaloneApplicationFeatureSet(this);

            return applicationFeatureSet;
        }

        /// <inheritdoc />
        public override ILicensingProvider CreateLicensingProvider()
        {
            return new PermissiveLicensingProvider();
        }

        /// <summary>
        /// Handles successful shutdown code path
        /// </summary>
        public void SuccessfulShutdown()
        {
            applicationFeatureSet?.SuccessfulShutdown();
        }

        #region protected methods

        /// <inheritdoc />
        protected override Window CreateDynamicSplashScreenOnBackgroundThread()
        {
            return new UpdatingSplashScreen
            {
                Foreground = new SolidColorBrush(Colors.White),
                ApplicationInfo = ApplicationInfo,
                ProductName = ProductDefinition.Resources.Strings.ApplicationDisplayName,
                TextBounds = new SMRect(94, 484, 600, 32),
                FontSize = 12
            };
        }

        #endregion protected methods

        #region private methods

        /// <summary>
        /// The name of the executable's folder selects the subfolder, so applications run from
        /// differently named folders get separate plugin trees. For example, a folder named
        /// InstrumentStudio with "Addons\DotNet Plugins" gives Public Documents\National
        /// Instruments\InstrumentStudio\Addons\DotNet Plugins.
        /// </summary>
        private static string GetDefaultPluginsDirectory(string pluginsDirectoryName)
        {
            // Get the name of the Entry Assembly directory containing the application executable to know which application is running.
            var lastDirectoryName = LongPath.GetDirectoryName(Assembly.GetEntryAssembly().Location).Split(LongPath.DirectorySeparatorChar).Last();

            var commonDocumentPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments); // C:\Users\Public\Documents
            return LongPath.Combine(commonDocumentPath, string.Format(PluginDirectoryFormat, lastDirectoryName, pluginsDirectoryName));
        }

        /// <summary>
        /// A stored preference overrides the default. The directory is created when missing, so
        /// callers get a path that exists unless creation throws.
        /// </summary>
        private static string GetPluginsDirectory(string directoryKey, string defaultDirectory)
        {
            var directoryPath = PreferencesHelper.Instance.GetPreference<string>(directoryKey, defaultDirectory);

            if (!LongPathDirectory.Exists(directoryPath))
            {
                LongPathDirectory.CreateDirectory(directoryPath);
            }

            return directoryPath;
        }

        private void UpdatePluginsDirectories()
        {
            // DotNetDevices plugins
            var dotnetPluginDirectory = GetDefaultPluginsDirectory(@"Addons\DotNet Plugins");
            var pluginsDirectory = GetPluginsDirectory("DotNetPluginsDirectory", dotnetPluginDirectory);
            // Writing the resolved path back stores the default on first run, so ComponentPaths
            // can read it under the same key.
            PreferencesHelper.Instance.SetPreference("DotNetPluginsDirectory", pluginsDirectory);

            // LabviewDevices plugins
            var labviewPluginsDirectory = GetDefaultPluginsDirectory(@"Addons\LabVIEW Plugins");
            var labviewPath = GetPluginsDirectory("LabviewPluginsDirectory", labviewPluginsDirectory);
            // The LabVIEW directory is resolved, created and stored the same way as the .NET one.
            PreferencesHelper.Instance.SetPreference("LabviewPluginsDirectory", labviewPath);

            // save preferences permanently
            PreferencesHelper.Instance.Save();
        }
        #endregion private methods
    }
}
