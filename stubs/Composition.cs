// Stand-in for NI's Shell platform: the composition host (MEF) that holds the platform's parts and the plug-ins.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using NationalInstruments.PackageManagement;
using NationalInstruments.Shell.Internal;
using NationalInstruments.Shell.Launcher.Model;
using NationalInstruments.SourceModel;
using NationalInstruments.SystemApi.Internal;
using NationalInstruments.SystemManagement;
using NationalInstruments.UsageDataLogging;

namespace NationalInstruments.Composition
{
    public enum FilterResult
    {
        Include,
        Exclude,
    }

    public interface ICompositionHost
    {
        T GetSharedExportedValue<T>();
    }

    public sealed class CompositionHost : ICompositionHost
    {
        private static readonly Type[] PlatformParts =
        {
            typeof(UsageDataLogger), typeof(UnifiedDeviceManager), typeof(DiscoveryService), typeof(PackageManagerWrapper),
            typeof(RecentFilesPage), typeof(DocumentManager), typeof(AutomationPipe),
        };

        private readonly CompositionContainer container;

        public CompositionHost(IEnumerable<string> pluginDirectories, Func<ComposablePartDefinition, string, FilterResult> filterExport)
        {
            var catalog = new AggregateCatalog(new TypeCatalog(PlatformParts));
            foreach (var directory in pluginDirectories)
            {
                catalog.Catalogs.Add(new DirectoryCatalog(directory));
            }

            var included = new FilteredCatalog(catalog, part => part.ExportDefinitions.All(export => filterExport(part, export.ContractName) != FilterResult.Exclude));
            this.container = new CompositionContainer(included);
        }

        public T GetSharedExportedValue<T>() => this.container.GetExportedValue<T>();
    }
}
