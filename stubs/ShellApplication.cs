// Stand-in for NI's Shell platform: the host that starts a standalone application and shows its main window.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.Shell.Launcher.Model;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Shell
{
    public static class ShellApplication
    {
        public static void RunStandalone(StartupInfo startupInfo)
        {
            var featureSet = (ApplicationFeatureSet)startupInfo.CreateFeatureSet();
            startupInfo.CreateLicensingProvider();
            startupInfo.ShowDynamicSplashScreen();

            featureSet.Host = new CompositionHost(startupInfo.ComponentPaths.SelectMany(location => location.Directories()), featureSet.FilterExport);
            var arguments = new CommandLineArguments(startupInfo.CommandLine);
            PinMapParser.PinAwareEnabled = arguments.ContainsArgument("pinMap");

            var app = new PlatformApplication { Resources = featureSet.GetApplicationResources() };
            featureSet.InitializeApplication(app);
            var context = new CommandPresentationContext();
            featureSet.CreateApplicationContent(context);

            var content = new DockPanel();
            var menu = CreateMenu(context.Instances, featureSet);
            DockPanel.SetDock(menu, Dock.Top);
            content.Children.Add(menu);
            var window = new Window { Title = featureSet.ApplicationDisplayName, Icon = featureSet.ApplicationIcon?.Source, Content = content };

            if (!featureSet.InitializeFromCommandLine(new Project(), arguments, null))
            {
                var launcher = featureSet.CreateLauncherControl().Visual;
                DockPanel.SetDock(launcher, Dock.Left);
                content.Children.Add(launcher);
            }

            content.Children.Add(new ListBox { ItemsSource = featureSet.Host.GetSharedExportedValue<IDocumentManager>().Documents });
            startupInfo.CloseSplashScreens();
            app.Run(window);
        }

        private static Menu CreateMenu(IEnumerable<ShellCommandInstance> instances, ApplicationFeatureSet featureSet)
        {
            var removed = new HashSet<ICommandEx>(featureSet.CommandsToRemove);
            var menu = new Menu();
            foreach (var group in instances.Where(i => !removed.Contains(i.Command) && !removed.Contains(i.MenuParent)).OrderBy(i => i.Weight).GroupBy(i => i.MenuParent))
            {
                var parent = new MenuItem { Header = group.Key?.LabelTitle };
                foreach (var instance in group)
                {
                    if (instance.Command == CommandHelpers.SeparatorItem)
                    {
                        parent.Items.Add(new Separator());
                        continue;
                    }

                    var item = new MenuItem { Header = instance.Command.LabelTitle };
                    item.Click += (sender, e) => (instance.Command as ShellRelayCommand)?.Execute(featureSet.Host);
                    parent.Items.Add(item);
                }

                menu.Items.Add(parent);
            }

            return menu;
        }
    }
}

namespace NationalInstruments.Controls.Shell
{
    public static class Theme
    {
        public static ResourceDictionary GetThemeResources() => new ResourceDictionary();
    }

    public static class NIMessageBox
    {
        public static void Show(string message) => MessageBox.Show(message);
    }
}

namespace NationalInstruments.Shell.Launcher
{
    public static class LauncherControl
    {
        public static PlatformVisual Create(ICompositionHost host) =>
            new ListBox { ItemsSource = host.GetSharedExportedValue<RecentFilesPage>().Leaves, DisplayMemberPath = nameof(RecentFile.FilePath) };
    }
}
