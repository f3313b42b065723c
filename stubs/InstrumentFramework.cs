// Stand-in for NI's instrument framework: pin-aware mode, its usage logger and the unified task documents.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Constants;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SourceModel;

namespace NationalInstruments.InstrumentFramework
{
    public static class PinMapParser
    {
        public static bool PinAwareEnabled { get; set; }
    }

    public sealed class UnifiedTaskUsageLogger
    {
        public int PinAwareUsedCount { get; private set; }

        public void LogPinAwareUsed() => this.PinAwareUsedCount++;
    }

    public static class CeipLogger
    {
        public static UnifiedTaskUsageLogger UnifiedTaskUsageLoggerInstance { get; } = new UnifiedTaskUsageLogger();
    }

    public static class ShellUtilities
    {
        public static Task CreateAndEditUnifiedTaskDocumentAsync(ICompositionHost host, string panelType, InstrumentCreation creation, UnifiedTaskLayoutCreationMode mode) =>
            Open(host, new UnifiedTaskDocument(panelType, Enumerable.Empty<string>(), creation, mode));

        public static Task CreateAndEditUnifiedTaskDocumentAsync(ICompositionHost host, string panelType, IEnumerable<string> devices, UnifiedTaskLayoutCreationMode mode) =>
            Open(host, new UnifiedTaskDocument(panelType, devices.ToList(), null, mode));

        private static Task Open(ICompositionHost host, UnifiedTaskDocument document)
        {
            host.GetSharedExportedValue<IDocumentManager>().Documents.Add(document);
            return Task.CompletedTask;
        }
    }
}

namespace NationalInstruments.InstrumentFramework.Internal
{
    public static class PinSiteAwarePreferences
    {
    }
}

namespace NationalInstruments.InstrumentFramework.Constants
{
    public enum InstrumentCreation
    {
        NoSelectedDevices,
    }
}

namespace NationalInstruments.InstrumentFramework.Converters
{
    public enum UnifiedTaskLayoutCreationMode
    {
        AutoLayout,
        OnlySpecifiedDevicesAutoCreateTask,
    }
}

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    public sealed class UnifiedTaskDocument
    {
        public UnifiedTaskDocument(string panelType, IEnumerable<string> devices, InstrumentCreation? creation, UnifiedTaskLayoutCreationMode layoutMode)
        {
            this.PanelType = panelType;
            this.Devices = devices;
            this.Creation = creation;
            this.LayoutMode = layoutMode;
        }

        public string PanelType { get; }

        public IEnumerable<string> Devices { get; }

        public InstrumentCreation? Creation { get; }

        public UnifiedTaskLayoutCreationMode LayoutMode { get; }

        public override string ToString() => $"{this.PanelType}: {string.Join(", ", this.Devices)} {this.Creation} ({this.LayoutMode})";
    }
}
