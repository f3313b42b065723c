/*
 * Adapts the host application framework into this application: it decides which composition
 * exports, licensed parts, commands, tool windows and menu items exist, and how the application
 * starts from its command line. Startup runs through InitializeApplication, which registers a weak
 * listener on the recent-files list and loads the stored most-recent-project path.
 * InitializeFromCommandLine then goes through HandleCommandLine, whose first matching branch opens
 * a document, a device task, a saved project or nothing. The static firstExeInstance flag limits
 * feature-toggle changes and first-launch handling to the first command line that reaches the end
 * of HandleCommandLine. The stored project path is blanked at startup and only written back by
 * SuccessfulShutdown, so after a run that does not end cleanly the next launch finds no path.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.ContextualHelp;
using NationalInstruments.FeatureToggles;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Internal;
using NationalInstruments.InstrumentFramework.Constants;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentStudio.Internal;
using NationalInstruments.InstrumentStudio.ProductDefinition;
using NationalInstruments.InstrumentStudio.ProductDefinition.Resources;
using NationalInstruments.PackageManagement;
using NationalInstruments.Shell;
using NationalInstruments.Shell.Internal;
using NationalInstruments.Shell.Launcher;
using NationalInstruments.Shell.Launcher.Model;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SystemApi;
using NationalInstruments.SystemApi.Internal;
using NationalInstruments.SystemManagement;
using NationalInstruments.UsageDataLogging;
using InstrumentStudioStrings = NationalInstruments.InstrumentStudio.ProductDefinition.Resources.Strings;

namespace NationalInstruments.InstrumentStudio
{
    /// <summary>
    /// defines InstrumentStudio feature set
    /// </summary>
    public sealed class StandaloneApplicationFeatureSet : ApplicationFeatureSet, INiDotComProductServicesClient, IWeakEventListener, IUsageDataLoggingClient
    {
		/// <summary>
		/// Represent CheckForUpdates command
		/// </summary>
        public static readonly ICommandEx CheckForUpdatesCommand;

        /// <summary>
        /// Indicates UserManual command
        /// </summary>
        public static readonly ICommandEx UserManualCommand;

        #region ProductInformation

        /// <summary>
        /// Most efficient icon size to use in the shell (16x16)
        /// </summary>
        private const int PreferredIconSize = 16;

        /// <summary>
        /// Preferred bitmap bit depth for efficiency (32 bits per pixel)
        /// </summary>
        private const int PreferredBitsPerPixel = 32;
        #endregion

        /// <summary>
        /// Id of the preference used to store the path of the most recent project
        /// </summary>
        private const string MostRecentProjectKey = "Most Recent Project";
        /// <summary>
        /// Preference that stays true until the first empty-command-line launch writes false; while
        /// it is true, that launch creates an auto-layout task instead of reopening a project.
        /// </summary>
        private const string IsFirstLaunchEverKey = "Is First Launch Ever";
        /// <summary>
        /// Argument names looked up through CommandLineArguments: "instrument" names an instrument
        /// to open a task for, "pinMap" is a pin map file path, and the two feature keys can repeat
        /// to switch feature toggles on or off.
        /// </summary>
        private const string InstrumentCommandLine = "instrument";
        private const string PinMapCommandLine = "pinMap";
        private const string DisableFeatureArgument = "disableFeature";
        private const string EnableFeatureArgument = "enableFeature";
        private const string EnablePinSiteAwareViewKey = "Enable Pin Site Aware View";
        private const string FullFilePathKey = "Full File Path";
        /// <summary>
        /// Static, so it is shared by every instance in the process; the static constructor sets it
        /// to true and only the fall-through end of HandleCommandLine sets it to false.
        /// </summary>
        private static bool firstExeInstance;
        private const string InstrumentStudioUserManualUrl = "docs.example/bycode/InstrumentStudioHelp";
        private const string SlcpClientName = "INSTRUMENTSTUDIO";
        /// <summary>
        /// Tiny offset added to a menu weight so a separator gets a value just above another weight
        /// rather than equal to it.
        /// </summary>
        private const double SmallMenuWeight = 0.00001;
        /// <summary>
        /// Export identifiers that FilterExport always excludes; matching uses the list's default
        /// string equality, so an identifier must match exactly, including letter case.
        /// </summary>
        private readonly IList<string> unwantedFeatures;
        /// <summary>
        /// Filled only by TryGetLegacyCommandLineArguments, which sets at most one of the two;
        /// DeviceMatchesId checks deviceId first and falls back to comparing deviceGuid.
        /// </summary>
        private string deviceGuid;
        private string deviceId;
        private RecentFilesPage recentFilesPage;
        private IList<BaseCeipTracker> ceipTrackers;
        private string mostRecentProjectPath;
        /// <summary>
        /// Set once InitializeNewProject sees a hidden project pane or single-document mode, which
        /// turns EnableProjectSupport off for the rest of this instance.
        /// </summary>
        private bool hideProject;
        /// <summary>
        /// Tool windows that AllowToolWindow accepts, keyed by GUID; InitializeNewProject empties
        /// the set in hidden-project mode, after which every tool window is refused.
        /// </summary>
        private readonly HashSet<Guid> allowedToolWindows = new HashSet<Guid>()
        {
            // UnitUnderTest tool window
            new Guid("{93F86101-6C34-42ED-8688-9D7C421B8A81}")
        };

        /// <summary>
        /// FilterLicensedExport includes a part as soon as any one of its license identifiers
        /// appears in this set, before asking the base class.
        /// </summary>
        private readonly HashSet<string> allowedLicenses = new HashSet<string>()
        {
            // Core 2015
            "{5721175B-8D92-4D21-87D3-2BB28F27F65B}",

            // Express 2015
            "{1B1C88D5-AAE5-42DA-8329-4BA3187BD456}",

            // FlexRIO FPGA Designer 2016
            "{122FDEB4-55AB-4C2D-93C4-237758491FD5}"
        };

        /// <summary>
        /// Set only by HandleCommandLine when the single-document-editor argument is present, so it
        /// is false until the command line has been handled.
        /// </summary>
        private bool singleDocumentEditor;
        /// <summary>
        /// Builds the two Help menu commands once per process and marks the next command line
        /// handled as the first one seen by this executable.
        /// </summary>
        static StandaloneApplicationFeatureSet()
        {
            CheckForUpdatesCommand = new ShellRelayCommand(CheckForUpdates)
            {
                LabelTitle = InstrumentStudioStrings.CheckForUpdates,
                UniqueId = "NationalInstruments.InstrumentStudio:CheckForUpdates",
                MenuParent = MenuPathCommands.HelpMenu,
            };

            UserManualCommand = new ShellRelayCommand(LaunchUserManual)
            {
                LabelTitle = InstrumentStudioStrings.UserManual,
                UniqueId = "NationalInstruments.InstrumentStudio:UserManual",
                MenuParent = MenuPathCommands.HelpMenu,
            };

            // Starts true so the first HandleCommandLine call applies feature toggles and may run
            // first-launch or most-recent-project logic.
            firstExeInstance = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StandaloneApplicationFeatureSet" /> class.
        /// </summary>
        /// <param name="startupInfo">Startup Info.</param>
        public StandaloneApplicationFeatureSet(StartupInfo startupInfo)
            : base(startupInfo)
        {
            // Exact export identifiers that FilterExport drops before the base filter is asked,
            // removing those features from composition.
            this.unwantedFeatures = new List<string>
                {
                    "ProductLevel:Full",

                    // Ribbon and tools associated with InstrumentStudio.VerificationTool plugin
                    // View/Tools
                    "{6C99C9B3-D84E-48AA-A3E6-44E5AFD96D94}",

                    // SD tools
                    "{9C5A2F8B-F973-434C-BA81-D994D6AFD5F1}", "{47C2972E-D1AD-445C-B168-CB61FFA094A7}", "{3E2022E7-1BDA-46A0-BFD6-828568F6B5BF}",
                    "{333BFD57-012D-4C42-8BFF-58B4F6ABD0E3}", "{AB3A5AD1-DEF4-4620-88FF-E50EB853CF09}", "{754FEC40-8FD2-4409-9C0E-BC037F35A3AE}",
                    "{0A7D75B8-6132-4F4A-AD29-D4A81E5191BA}",

                    // LabVIEW Projects
                    "{8657F6D9-F091-4C05-9173-326F34A0DDB7}",

                    // Express
                    "{8743E22D-704C-4944-94BB-70EE3793F561}", "{7D71B6C4-5E87-47C4-99DE-8A0AEA6B0D73}",

                    // Simulation Configuration
                    "{F5AF74FC-9D73-47B3-960B-9BF8AA829522}", "{7B4ED3BC-CF75-4994-9D5E-26A4BA71DB06}",

                    // Actor Framework
                    "{F8D6F912-34FA-4E16-9805-FB19978D738D}", "{055D9DFB-D9A2-4347-A240-5CBC3225ECEE}", "{E0F1A31A-B077-4841-AD19-8F37F0AFA53E}",
                    "{CAE9A952-83A3-4055-B413-D446F971A8F2}",

                    // Custom VI
                    "{8B6BE161-DF25-4FEA-88F4-3307019192DB}", "{CB3649AC-99B1-4BC5-895A-FC779E49F5F1}", "{0FE5DC26-5197-4115-B55C-A6CB9D7B32EC}",

                    // Audit Trail
                    "{E24ADA75-3AF0-49c4-957E-016DCAD0EC88}",

                    // Configuration Files
                    "{FC84DC87-AE4D-4E77-B5A1-04E9F8FFD520}", "{7C2C827F-4A93-404A-9C31-55E993F29671}", "{9FB4B324-A39C-4301-8F98-0ADA5B8A04CA}",
                    "{989BC40F-5590-4752-98B6-C5C490813990}", "{495AA1A8-C920-40F8-ABA2-A59C0AEC3910}",

                                                                // LVODC
                    "{D6F66B7F-F614-42FB-93C3-3C1A5D5DBD29}", "{79A1B9F6-0139-4380-9763-8530E184B3F0}", "{5226982D-8FED-47BE-93B5-A29EFF9D5E05}",
                    "{83081395-8E8A-4B4C-91C4-E8126D2BFFCC}",

                    // C-API
                    "{CE2688DC-1079-42F7-A341-A60BE4728C08}",

                    // Build VI
                    "{A0529921-9519-4577-A0F1-CA450E285528}", "{E613D64E-1EC9-401E-AA8C-6D1AC3E3252F}", "{5083B095-F74A-40A9-8BD4-C1DA31B240CA}",

                    // Dynamic Data Link
                    "{00F06E12-B888-4854-BCDE-80399C8F4585}",

                    // Deploy Instrument Driver and Sync Server
                    "{37844535-3C55-4211-AB4B-5BFE500D5E47}", "{303E0CCB-ECA1-4D96-AC0E-F153FD5EC9E1}", "{F567A736-E258-4304-A9DF-0D3F279EC282}",
                };
        }

        public HashSet<Guid> AllowedToolWindows
        {
            get { return this.allowedToolWindows; }
        }

        public override bool SingleProjectOnly
        {
            get { return false; }
        }

        public override bool EnableProjectSupport
        {
            // Reads false once InitializeNewProject has chosen hidden-project mode; until then
            // project support is on.
            get { return !this.hideProject; }
        }

        public override string ApplicationDisplayName
        {
            get { return InstrumentStudioStrings.ApplicationDisplayName; }
        }

        public override string ApplicationShortName
        {
            get { return InstrumentStudioStrings.ApplicationShortName; }
        }

        public override string ApplicationNameIdentifier
        {
            get { return "InstrumentStudio"; }
        }

        public override PlatformImage ApplicationIcon
        {
            get
            {
                // Pack URI to the embedded .ico; if it cannot be parsed, the getter returns null
                // instead of an image.
                if (Uri.TryCreate("pack://application:,,,/NationalInstruments.InstrumentStudio.ProductDefinition.Plugin;component/resources/images/InstrumentStudio.ico", UriKind.RelativeOrAbsolute, out var uri))
                {
                    var decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    // Looks for the 16-pixel frame stored at 32 bits per pixel; a 16-pixel frame
                    // at another bit depth does not match.
                    var bestResolution = decoder.Frames.FirstOrDefault(f => f.Width == PreferredIconSize && f.Format.BitsPerPixel == PreferredBitsPerPixel);

                    // Fallback when no frame matches: the narrowest frame, so an icon holding 48,
                    // 32 and 24 pixel frames at 8 bpp yields the 24 pixel frame; First throws if
                    // the decoder has no frames.
                    return bestResolution ?? decoder.Frames.OrderBy(f => f.Width).First();
                }

                return (ImageSource)null;
            }
        }

        public override IEnumerable<ICommandEx> CommandsToRemove
        {
            get
            {
                // LabVIEW commands to remove
                return new[]
                           {
                               DocumentCustomCommandContentProvider.ImportDataMenuCommand,
                               MenuPathCommands.DataMenu,
                               MenuPathCommands.EditMenu,
                               MenuPathCommands.RunMenu,
                               MenuPathCommands.ViewMenu,
                               ShellCommands.Print,
                               ShellCommands.ShowExamplesCommand,
                               HelpCommonHelpers.ContextHelpNoToggleApplicationCommand,
                               HelpCommonHelpers.ContextHelpToggleCommand,
                               HelpCommonHelpers.ToggleOverlayHelpCommand,
                               DocumentCommands.Undo,
                               DocumentCommands.Redo,
                               HelpCommonHelpers.ReferenceHelpMenuCommand
                           };
            }
        }

        public override bool DefaultToSingleDirectoryProject
        {
            get { return false; }
        }

        public override string ProjectFileNamePattern
        {
            get { return StringUtilities.MakeFileNameFilter(InstrumentStudioStrings.ProjectName, this.ProjectExtension); }
        }

        public override string ProjectExtension
        {
            get { return InstrumentStudioStrings.ProjectExtension; }
        }

        /// <summary>
        /// Returns true if "-singledocumenteditor" is passed in on the command-line
        /// </summary>
        public override bool SingleDocumentEditor
        {
            get
            {
                return this.singleDocumentEditor;
            }
        }

        public string RoutingServiceClientKey
        {
            get { return "00000000-0000-0000-0000-000000000000"; }
        }

        public bool SupportsUsageDataLogging
        {
            get
            {
                return true;
            }
        }

        public bool SupportsLicenseCompliance
        {
            get
            {
                return true;
            }
        }

        public bool SupportsUserFeedback
        {
            get
            {
                return true;
            }
        }

        public UsageDataLoggingMechanism UsageDataLoggingMechanism
        {
            get { return UsageDataLoggingMechanism.NdcWebServicesClient; }
        }

        public string LicenseComplianceClientName
        {
            get { return SlcpClientName; }
        }

        public override string VersionString
        {
            get
            {
                // Joins only major, minor and build, so any revision part of the version is left
                // out of the string.
                return $"{ProductDefinition.Constants.ApplicationVersion.Major}.{ProductDefinition.Constants.ApplicationVersion.Minor}." + $"{ProductDefinition.Constants.ApplicationVersion.Build}";
            }
        }

        protected override string InitialDefaultProjectSaveDirectory
        {
            get { return LongPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), InstrumentStudioStrings.DefaultProjectSaveDirectory); }
        }

        /// <summary>
        /// Initializes the application.
        /// </summary>
        /// <param name="app">Application.</param>
        public override void InitializeApplication(PlatformApplication app)
        {
            base.InitializeApplication(app);
            // Process-wide static switch, set on every InitializeApplication call before any
            // project is opened.
            CompilerService.DisableCompiledCodeCacheServiceDatabase = true;
            this.recentFilesPage = this.Host.GetSharedExportedValue<RecentFilesPage>();
            // Weak registration, so the recent-files collection does not keep this feature set
            // alive; changes then arrive in ReceiveWeakEvent.
            CollectionChangedEventManager.AddListener(this.recentFilesPage.Leaves, this);

            this.InitializeAndStartCeipTrackers();

            #region For Installer

            // Keeps the path saved by the last clean shutdown in memory; null when the preference
            // was never written.
            this.mostRecentProjectPath = PreferencesHelper.GetPreference(this.GetType(), MostRecentProjectKey, (string)null);
            // Blanks and saves the stored path at once, so if this run ends without
            // SuccessfulShutdown the next launch reads an empty path and LoadMostRecentProject
            // opens nothing.
            this.ForceWriteToPreferences(this.GetType(), MostRecentProjectKey, string.Empty);

            AttachService(new SingleDocumentEditorContentProvider(Host));

            // Requested only for the side effect of obtaining the shared export; the returned
            // value is discarded.
            Host.GetSharedExportedValue<AutomationPipe>();

            #endregion
        }

        public override void InitializeNewProject(Project project, ProjectCreateInfo projectCreateInfo)
        {
            base.InitializeNewProject(project, projectCreateInfo);
            // Either the create options ask to hide the project pane (a missing options object
            // counts as false) or the app runs in single-document mode.
            if ((projectCreateInfo.QueryService<ProjectCreateOptions>().FirstOrDefault()?.HideProjectPane ?? false) || this.singleDocumentEditor)
            {
                // Clearing the set makes AllowToolWindow return false for every tool window from
                // now on, not only for this project.
                this.allowedToolWindows.Clear();
                this.hideProject = true;
            }
        }

        public override void CreateApplicationContent(ICommandPresentationContext context)
        {
            base.CreateApplicationContent(context);

            // User Manual command
            context.Add(new ShellCommandInstance(UserManualCommand) { Weight = 0.595 });

            // Only display the CheckForUpdates menu item if the packagemanager is present
            if (PackageManagerHelper.IsPackageManagerInstalled())
            {
                context.Add(new ShellCommandInstance(CheckForUpdatesCommand) { Weight = 0.7 });
            }

            // Separator under the File New menu at weight 0.14001 (0.14 plus SmallMenuWeight), so
            // it gets its own position next to an item weighted 0.14 rather than the same one.
            context.Add(new ShellCommandInstance(CommandHelpers.SeparatorItem) { Weight = 0.14 + SmallMenuWeight, MenuParent = MenuPathCommands.FileNewMenu });
        }

        public override string GetApplicationString(string identifier)
        {
            // Only this one identifier is replaced with an application-specific message; every
            // other identifier goes to the base class.
            if (identifier == "NI_PlatformFramework_NoDocumentsText")
            {
                return InstrumentStudioStrings.NoOpenDocumentsMessage;
            }
            return base.GetApplicationString(identifier);
        }

        public override bool AllowToolWindow(IToolWindowTypeInfo toolWindowInfo)

        {
            Guid toolWindowGuid;
            // IDs that are not valid GUID text never reach the set lookup and are refused by the
            // return below.
            if (Guid.TryParse(toolWindowInfo.UniqueID, out toolWindowGuid))
            {
                return this.AllowedToolWindows.Contains(toolWindowGuid);
            }

            return false;
        }

        public override ResourceDictionary GetApplicationResources()
        {
            // Starts from the theme dictionary and merges the launcher control styles into it, so
            // both are returned together.
            var results = Theme.GetThemeResources();

            foreach (var d in new[]
            {
                "pack://application:,,,/NationalInstruments.InstrumentStudio.ProductDefinition.Plugin;component/source/ProductDefinition/LauncherControls.xaml"
            })
            {
                results.MergedDictionaries.Add(new ResourceDictionary {Source = new Uri(d, UriKind.RelativeOrAbsolute)});
            }

            return results;
        }

        /// <summary>
        /// Returns the expected project save format based on the storage type.
        /// </summary>
        /// <param name="storageTypeInfo">The storage type expected to be used to determine the project format.</param>
        /// <returns>Project save format type that the storage type should use.</returns>
        public override ProjectSaveFormat GetProjectSaveFormats(IStorageTypeInfo storageTypeInfo)
        {
            // Every storage type gets the same file-based save format; the argument is not read.
            return ProjectSaveFormat.Files;
        }

        public override void InitializeProjectFromCommandLine(Project project, CommandLineArguments arguments)
        {
            base.InitializeProjectFromCommandLine(project, arguments);

            // Applies the pin map preferences here as well, for projects initialized through this
            // path rather than through HandleCommandLine.
            if (arguments.TryGetArgument(PinMapCommandLine, out string pinMapPath))
            {
                EnablePinAwareMode(pinMapPath);
            }
        }

        /// <summary>
        /// Initializes project from the command line.
        /// </summary>
        /// <param name="project">Project to initialize from command line arguments.</param>
        /// <param name="arguments">Command line arguments.</param>
        /// <param name="onCompleted">The callback invoked after the initialize has successfully completed. No callback will be invoked if the application exits because no initialize succeeded.</param>
        /// <returns>
        /// True if the command line initialized a project
        /// </returns>
        public override bool InitializeFromCommandLine(Project project, CommandLineArguments arguments, Action onCompleted)
        {
            // When a branch of HandleCommandLine claims the command line, the callback runs right
            // away and the base class never sees the arguments.
            if (this.HandleCommandLine(arguments))
            {
                DelegateHelpers.InvokeIfNotNull(onCompleted);
                return true;
            }
            return base.InitializeFromCommandLine(project, arguments, onCompleted);
        }

        /// <summary>
        /// Creates a launcher control.
        /// </summary>
        /// <returns>A launcher control instance.</returns>
        public override PlatformVisual CreateLauncherControl()
        {
            return LauncherControl.Create(this.Host);
        }

        #region Licensed Exports

        public override FilterResult FilterLicensedExport(ComposablePartDefinition part, IEnumerable<string> licenseIdentifiers)
        {
            // An empty identifier list never matches, so such parts are decided by the base class.
            if (licenseIdentifiers.Any(identifier => this.allowedLicenses.Contains(identifier)))
            {
                return FilterResult.Include;
            }

            return base.FilterLicensedExport(part, licenseIdentifiers);
        }

        #endregion

        /// <summary>
        /// Called when a successful clean shut down occurred
        /// </summary>
        public void SuccessfulShutdown()
        {
            // Null means nothing was stored at startup and no recent file was added or moved
            // since, so the preference keeps the blank value written at startup.
            if (mostRecentProjectPath == null)
            {
                return;
            }

            // Restores the path blanked in InitializeApplication, now updated to the latest recent
            // file, so the next launch can reopen it.
            this.ForceWriteToPreferences(this.GetType(), MostRecentProjectKey, this.mostRecentProjectPath);
        }

        public override FilterResult FilterExport(ComposablePartDefinition part, string exportIdentifier)
        {
            // Exclusion by identifier happens first; a part that passes is still removed below if
            // it exports the named initialization contract.
            if (this.unwantedFeatures.Contains(exportIdentifier))
            {
                return FilterResult.Exclude;
            }

            // Drops any part exporting this contract, whatever identifier was asked about.
            if (part.ExportDefinitions.Any(e => e.ContractName == @"NationalInstruments.Restricted.SystemModel.Envoys.SystemDesignerProjectInitialization"))
            {
                return FilterResult.Exclude;
            }

            return base.FilterExport(part, exportIdentifier);
        }

        /// <summary>
        /// called when a change has been made to one of the collections
        /// </summary>
        /// <param name="managerType">the weak event listener manager that is handling this call</param>
        /// <param name="sender">the sender of the changed event</param>
        /// <param name="e">the event arguments for the changed event</param>
        /// <returns>true if we are handling the event</returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only collection changes from the recent-files Leaves are handled; all other events
            // are still reported as handled by the return true below.
            if (managerType == typeof(CollectionChangedEventManager) && this.recentFilesPage != null && sender == this.recentFilesPage.Leaves)
            {
                var collectionChangedArgs = (NotifyCollectionChangedEventArgs)e;
                // Add and Move are treated as bringing a file to the front; Remove, Replace and
                // Reset leave the remembered path as it is.
                if (collectionChangedArgs.Action == NotifyCollectionChangedAction.Add || collectionChangedArgs.Action == NotifyCollectionChangedAction.Move)
                {
                    if (this.recentFilesPage.Leaves.Count > 0)
                    {
                        // The first leaf is taken as the most recent file, and its path is what
                        // SuccessfulShutdown will save.
                        this.mostRecentProjectPath = this.recentFilesPage.Leaves.First().FilePath;
                    }
                }
            }

            // Returns true for every event, including ones this method ignored.
            return true;
        }

        private static void CheckForUpdates(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // A failed launch of the package manager is reported to the user with a message box;
            // on success nothing else happens.
            if (!PackageManagerHelper.TryLaunchPackageManager(InstrumentStudioStrings.ApplicationDisplayName))
            {
                NIMessageBox.Show(InstrumentStudioStrings.CheckForUpdatesError);
            }
        }

        /// <summary>
        /// Launch the User Manual
        /// </summary>
        /// <param name="parameter"><see cref="ICommandParameter"/></param>
        /// <param name="host"><see cref="ICompositionHost"/></param>
        /// <param name="site"><see cref="DocumentEditSite"/></param>
        private static void LaunchUserManual(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Opens the fixed user manual address in the browser; the command's parameter, host
            // and site are not used.
            LaunchWebBrowserHelpers.LaunchWebBrowser(InstrumentStudioUserManualUrl);
        }

        /// <summary>
        /// Enables the Pin Site Aware mode in the preferences
        /// </summary>
        /// <param name="pinMapPath">The path of the Pin Map file</param>
        private static void EnablePinAwareMode(string pinMapPath)
        {
            // Writes the pin map path and turns on the pin/site aware view through
            // PreferencesHelper.SetPreference, without the immediate Save that
            // ForceWriteToPreferences performs.
            PreferencesHelper.SetPreference(
                typeof(PinSiteAwarePreferences),
                FullFilePathKey,
                pinMapPath);
            PreferencesHelper.SetPreference(
                typeof(PinSiteAwarePreferences),
                EnablePinSiteAwareViewKey,
                true);
        }

        /// <summary>
        /// Creates the hardware and software usage trackers with the composition host, keeps them
        /// in ceipTrackers and starts each one in list order.
        /// </summary>
        private void InitializeAndStartCeipTrackers()
        {
            // Instantiate our CeipTrackers
            this.ceipTrackers = new List<BaseCeipTracker>
                {
                    new CeipHardwareTracker(this.Host),
                    new CeipSoftwareTracker(this.Host),
                };

            // Start the CeipTrackers
            foreach (var ceipTracker in this.ceipTrackers)
            {
                ceipTracker.StartTracking();
            }
        }

        /// <summary>
        /// Handles the command-line that was passed into the application.
        /// </summary>
        /// <returns>True if a project was loaded from the command-line.</returns>
        private bool HandleCommandLine(CommandLineArguments arguments)
        {
            // Runs before any branch, so feature toggles are set even when a later branch returns
            // early; it does nothing once firstExeInstance is false.
            this.UpdateCommandLineToggles(arguments);

            bool commandLineInvoked = false;

            // Branches are checked in this order and the first match returns: single-document
            // editor, pin map, instrument, legacy device arguments, then an empty command line.
            if (arguments.ContainsArgument(Internal.CommandLineArguments.SingleDocumentEditor))
            {
                this.singleDocumentEditor = true;
                return true;
            }

            // A pin map argument stores the pin map preferences, then opens one auto-layout task
            // covering all physical devices.
            if (arguments.TryGetArgument(PinMapCommandLine, out string pinMapFilePath))
            {
                EnablePinAwareMode(pinMapFilePath);
                this.CreateAutoLayoutDocument();
                return true;
            }

            // Detect if the command line came from ISSystemTaskProvider
            if (arguments.TryGetArgument(InstrumentCommandLine, out string instrumentName))
            {
                // ISSystemTaskProvider (MODDeviceTask) is asking us to create a task for that instrument
                // This is not used when an instrument is in DeviceExplorer.exe
                ShellUtilities.CreateAndEditUnifiedTaskDocumentAsync(Host, instrumentName, InstrumentCreation.NoSelectedDevices, UnifiedTaskLayoutCreationMode.AutoLayout);
                // The task creation is started without waiting for it; the command line counts as
                // handled immediately.
                return true;
            }
            // Otherwise, fall back to looking for a project or devices on the same command line
            else if (this.TryGetLegacyCommandLineArguments(arguments, out this.deviceGuid, out this.deviceId))
            {
                // The out arguments are the deviceGuid and deviceId fields themselves, read later
                // by DeviceMatchesId; discovery and opening continue in the background while this
                // returns true.
                AsyncHelpers.IgnoreAwait2(this.EnsureDiscoveryAndOpenDeviceAsync(), "HandleCommandLine");
                return true;
            }

            // If this is the very first time that the application is running through the exe (so the InstrumentStudio.exe client instance that runs when a device is in discoveryinfo)
            // only load the most recent project when there is only the exe passed in with no other arguments
            else if (firstExeInstance == true && this.IsCommandLineEmpty(arguments))
            {
                // If the application has never been initialized, automatically create a new project and device task.
                if (PreferencesHelper.GetPreference(this.GetType(), IsFirstLaunchEverKey, true))
                {
                    // Written and saved before the document is created, so this branch runs on one
                    // launch only even if creation fails later.
                    this.ForceWriteToPreferences(this.GetType(), IsFirstLaunchEverKey, false);

                    CreateAutoLayoutDocument();

                    commandLineInvoked = true;
                }

                // Load the most recent project
                else
                {
                    // False when no usable path was stored, which lets the base class handle the
                    // command line instead.
                    commandLineInvoked = LoadMostRecentProject();
                }
            }

            // Only calls that reach the end of this method clear the flag; the early returns above
            // leave it set for the next call.
            firstExeInstance = false;
            return commandLineInvoked;
        }

        private bool TryGetLegacyCommandLineArguments(CommandLineArguments arguments, out string deviceGuid, out string deviceId)
        {
            deviceGuid = null;
            deviceId = null;

            // Goes through argument keys in order and stops at the first key carrying any
            // recognized prefix.
            foreach (var kvp in arguments)
            {
                // Prefix checks ignore case; for example a key "DEV:1234" gives deviceGuid "1234",
                // and "devID:Dev1" gives deviceId "Dev1" because "devI" does not match "dev:".
                if (this.TryGetValueForKey(kvp.Key, "dev:", out deviceGuid))
                {
                    return true;
                }

                if (this.TryGetValueForKey(kvp.Key, "devID:", out deviceId))
                {
                    return true;
                }

                if (this.TryGetValueForKey(kvp.Key, "device:", out deviceId))
                {
                    return true;
                }
            }

            return false;
        }

        private bool TryGetValueForKey(string fullArgument, string key, out string value)
        {
            value = null;

            // Case-insensitive ordinal prefix test; on a match the rest of the argument after the
            // prefix becomes the value, which can be an empty string.
            if (fullArgument.StartsWith(key, StringComparison.OrdinalIgnoreCase))
            {
                // Key "device:" gives length 7, so "device:Scope1" yields "Scope1".
                value = fullArgument.Substring(key.Length);
                return true;
            }

            return false;
        }

        private bool IsCommandLineEmpty(CommandLineArguments arguments)
        {
            // Both conditions must hold: no parsed arguments and an empty string form of the
            // arguments.
            return arguments.Count == 0 && string.IsNullOrEmpty(arguments.ToString());
        }

        private bool LoadMostRecentProject()
        {
            // Empty covers the blank value written at startup when the last run did not end
            // through SuccessfulShutdown; a deleted file is skipped too.
            if (string.IsNullOrEmpty(this.mostRecentProjectPath) || !File.Exists(this.mostRecentProjectPath))
            {
                return false;
            }

            // Hands the stored path to the document manager's OpenProject and reports success
            // without waiting for any result.
            this.Host.GetSharedExportedValue<IDocumentManager>().OpenProject(true, null, this.mostRecentProjectPath, null);
            return true;
        }

        private async Task EnsureDiscoveryAndOpenDeviceAsync()
        {
            var discoveryManager = this.Host.GetSharedExportedValue<IDiscoveryManager>();
            // Waits for the first discovery pass on the local machine so the catalog below is
            // filled before it is searched.
            await discoveryManager.EnsureFirstDiscoveryAsync("localhost");

            var devices = this.Host.GetSharedExportedValue<IDiscoveryCatalog>().Hardware;
            // Takes the first hardware entry that matches the command-line alias or GUID.
            var deviceContent = devices.FirstOrDefault(device => DeviceMatchesId(device, discoveryManager));

            // If no device matches, the method returns without opening anything and without
            // telling the user.
            if (deviceContent == null)
            {
                return;
            }

            var deviceAlias = deviceContent.GetUserAlias();
            // A null panel list means no task is opened; otherwise only the first supported panel
            // is used, with this one device by alias.
            var supportedPanels = deviceContent.GetSupportedSoftFrontPanels();
            if (supportedPanels != null)
            {
                var firstSupportedPanel = supportedPanels.First();
                ShellUtilities.CreateAndEditUnifiedTaskDocumentAsync(this.Host, firstSupportedPanel, new[] { deviceAlias }, UnifiedTaskLayoutCreationMode.OnlySpecifiedDevicesAutoCreateTask);
            }
        }

        private void ForceWriteToPreferences(Type type, string optionName, object value)
        {
            PreferencesHelper.SetPreference(type, optionName, value);
            // Saves the preferences store immediately after setting the value, instead of only
            // updating it in memory.
            PreferencesHelper.Instance.Save();
        }

        private bool DeviceMatchesId(ISystemModelContent device, IDiscoveryManager discoveryManager)
        {
            // Prefer user alias if both options are given. Doing a string comparison instead of converting argument to enum value.
            if (this.deviceId != null)
            {
                // An alias match ignores case, so "dev1" matches a device whose alias is "Dev1".
                return string.Equals(device.GetUserAlias(), this.deviceId, StringComparison.OrdinalIgnoreCase);
            }

            // Compares the device's DriverUniqueID0 property text to deviceGuid, ignoring case; if
            // the device resolves to no property bag, null is compared and matches only when
            // deviceGuid is also null.
            return string.Equals(discoveryManager.ResolveContentToResourceData<IReadOnlyPropertyBag>(device)?.GetProperty(AttributeTag.DriverUniqueID0).ToString(), this.deviceGuid, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates a unified task with an AutoLayout for every device in discoveryinfo.
        /// </summary>
        private void CreateAutoLayoutDocument()
        {
            var devices = Host.GetSharedExportedValue<UnifiedDeviceManager>().Devices;
            // Keeps only devices whose type is Physical; every other device type is left out of
            // the task.
            var allNonSimDevices = devices.Where(device => device.DeviceType == DeviceType.Physical);
            // Starts the task creation with the device names and does not wait for it to finish.
            ShellUtilities.CreateAndEditUnifiedTaskDocumentAsync(this.Host, "NationalInstruments.InstrumentFramework.UnifiedTask", allNonSimDevices.Select(descriptor => descriptor.DeviceName), UnifiedTaskLayoutCreationMode.AutoLayout);
        }

        /// <summary>
        /// Updates the command-line arguments 'enableFeature' and 'disableFeature' to determine how to toggle the start-up state of the feature toggles
        /// </summary>
        private void UpdateCommandLineToggles(CommandLineArguments commandLineArguments)
        {
            // Toggle changes are applied only while firstExeInstance is still set, which is the
            // case on the first handled command line.
            if (!firstExeInstance)
            {
                return;
            }

            // One counter per toggle preference name; argument names that are not in this
            // dictionary are ignored by the ContainsKey filters below.
            IDictionary<string, int> togglesToAlter = new Dictionary<string, int>();

            // Initialize all values to 0, inside this dictionary
            foreach (var featureToggleItem in Features.AllFeatureToggleItems)
            {
                togglesToAlter[featureToggleItem.PreferenceName] = 0;
            }

            // Increment the value by 1 for every 'enableFeature' command-line arg that names a feature toggle
            IEnumerable<string> enableFeatureArgs;
            // The return value is ignored; the argument values are wrapped by ToSafeEnumerable
            // before filtering.
            commandLineArguments.TryGetArguments(EnableFeatureArgument, out enableFeatureArgs);
            foreach (var toggleName in EnumerableHelper.ToSafeEnumerable(enableFeatureArgs).Where(togglesToAlter.ContainsKey))
            {
                togglesToAlter[toggleName]++;
            }

            // Decrement the value by 1 for every 'disableFeature' command-line arg that names a feature toggle
            IEnumerable<string> disableFeatureArgs;
            commandLineArguments.TryGetArguments(DisableFeatureArgument, out disableFeatureArgs);
            foreach (var toggleName in EnumerableHelper.ToSafeEnumerable(disableFeatureArgs).Where(togglesToAlter.ContainsKey))
            {
                togglesToAlter[toggleName]--;
            }

            // Assumption: Duplicate command-line arguments are excluded, if user specifies '-enableFeature dbgInterrupts -disableFeature dbgInterrupts'
            //             then will toggle the feature on
            foreach (var featureToggleItem in Features.AllFeatureToggleItems)
            {
                // The net count decides: "-enableFeature X" gives +1 and switches X on,
                // "-disableFeature X" gives -1 and switches it off, and 0 leaves the current
                // toggle state as it is.
                var toggleValue = togglesToAlter[featureToggleItem.PreferenceName];
                if (toggleValue > 0)
                {
                    featureToggleItem.IsToggled = true;
                }
                else if (toggleValue < 0)
                {
                    featureToggleItem.IsToggled = false;
                }
            }
        }
    }
}
