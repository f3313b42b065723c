/*
 * Tests a software tracker that logs installed packages grouped by their StoreProduct and
 * UserVisible attributes, and counts pin-aware use. Packages are added to the shared
 * PackageManagerWrapper export before StartTracking, and the logged messages are read from the
 * shared UsageDataLogger.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentStudio.Internal;
using NationalInstruments.PackageManagement;
using NationalInstruments.UsageDataLogging;
using Xunit;

namespace NationalInstruments.InstrumentStudio.Tests
{
    public class CeipSoftwareTrackerTests
    {
        private readonly CompositionHost host = new CompositionHost(Enumerable.Empty<string>(), (part, exportIdentifier) => FilterResult.Include);

        [Fact]
        public void StartTracking_LogsStoreProductAndUserVisiblePackages()
        {
            var packages = this.host.GetSharedExportedValue<PackageManagerWrapper>();
            packages.AddPackage(new Package("NI-DCPower", "24.0", new Dictionary<string, IEnumerable<string>> { ["StoreProduct"] = new[] { "yes" } }));
            // The first value is "no", yet the expected output lists NI-SCOPE under UserVisible,
            // so any "yes" among the values is enough.
            packages.AddPackage(new Package("NI-SCOPE", "23.5", new Dictionary<string, IEnumerable<string>> { ["UserVisible"] = new[] { "no", "yes" } }));
            // Neither attribute has a "yes", so NI-DMM appears in neither list, nor does NI-VISA,
            // which has no attributes.
            packages.AddPackage(new Package("NI-DMM", "23.8", new Dictionary<string, IEnumerable<string>> { ["StoreProduct"] = new[] { "no" }, ["UserVisible"] = new[] { "No" } }));
            packages.AddPackage(new Package("NI-VISA", "24.0", new Dictionary<string, IEnumerable<string>>()));
            packages.AddPackage(new Package("InstrumentStudio", "24.1", new Dictionary<string, IEnumerable<string>> { ["StoreProduct"] = new[] { "yes" }, ["UserVisible"] = new[] { "yes" } }));

            new CeipSoftwareTracker(this.host).StartTracking();

            var logger = (UsageDataLogger)this.host.GetSharedExportedValue<IUsageDataLogging>();
            // StoreProduct is logged before UserVisible, both under the same key. Within each
            // list, packages keep the order they were added in, and InstrumentStudio appears in
            // both lists.
            Assert.Equal(
                new[]
                {
                    "IPXI_SOFTWARE_INFO=StoreProduct: (NI-DCPower;24.0)(InstrumentStudio;24.1)",
                    "IPXI_SOFTWARE_INFO=UserVisible: (NI-SCOPE;23.5)(InstrumentStudio;24.1)",
                },
                logger.Messages.Select(m => $"{m.Key}={m.Value}"));
        }

        [Fact]
        public void StartTracking_LogsPinAwareUseOnlyWhenEnabled()
        {
            // The usage logger is a static instance shared across tests, so counts are compared
            // against a baseline rather than zero.
            var usageLogger = CeipLogger.UnifiedTaskUsageLoggerInstance;
            var before = usageLogger.PinAwareUsedCount;
            try
            {
                // PinAwareEnabled is static too; the finally block puts it back to false so other
                // tests never see it enabled.
                PinMapParser.PinAwareEnabled = false;
                new CeipSoftwareTracker(this.host).StartTracking();
                Assert.Equal(before, usageLogger.PinAwareUsedCount);

                PinMapParser.PinAwareEnabled = true;
                new CeipSoftwareTracker(this.host).StartTracking();
                // One StartTracking call with pin-aware enabled adds exactly one to the count.
                Assert.Equal(before + 1, usageLogger.PinAwareUsedCount);
            }
            finally
            {
                PinMapParser.PinAwareEnabled = false;
            }
        }
    }
}
