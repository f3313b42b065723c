/*
 * Tests a hardware tracker that reports system controllers and connected devices to the usage
 * logger. Each test seeds the shared discovery and device-manager exports of its own composition
 * host, starts the tracker and reads back what the shared UsageDataLogger recorded. Order matters:
 * hardware present before StartTracking shows up in the messages logged at start, while devices
 * added or removed afterwards produce further messages.
 */
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentStudio.Internal;
using NationalInstruments.SystemApi.Internal;
using NationalInstruments.SystemManagement;
using NationalInstruments.UsageDataLogging;
using Xunit;

namespace NationalInstruments.InstrumentStudio.Tests
{
    public class CeipHardwareTrackerTests
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so each test gets a fresh
        /// host, with no component directories and a filter that includes every part, and shared
        /// exports start empty.
        /// </summary>
        private readonly CompositionHost host = new CompositionHost(Enumerable.Empty<string>(), (part, exportIdentifier) => FilterResult.Include);

        /// <summary>
        /// The cast only works while the composed IUsageDataLogging export is the stub
        /// UsageDataLogger, whose Messages list records each LogMessage call in order.
        /// </summary>
        private UsageDataLogger Logger => (UsageDataLogger)this.host.GetSharedExportedValue<IUsageDataLogging>();

        private UnifiedDeviceManager Devices => this.host.GetSharedExportedValue<UnifiedDeviceManager>();

        [Fact]
        public void StartTracking_LogsControllersAndDevicesPresent()
        {
            var discovery = (DiscoveryService)this.host.GetSharedExportedValue<IDiscoveryCatalog>();
            discovery.AddController(new SystemController("PXIe-8880", "01ABCDEF"));
            // An empty serial number is expected to appear as "Unknown" in the controller message
            // below.
            discovery.AddController(new SystemController("PXIe-8861", string.Empty));
            this.Devices.AddDevices(
                new DeviceDescriptor("PXI1Slot2", "PXIe-4139", "0200F1A3", DeviceType.Physical),
                new DeviceDescriptor("PXI1Slot3", "PXIe-5162", "DORVERA S/N", DeviceType.Physical));

            new CeipHardwareTracker(this.host).StartTracking();

            // Exactly two messages are expected, controllers before devices. Each entry is
            // "(model;serial)" with no separator between entries, and the slot name is left out.
            // The second device's serial is expected to be reported as NoSerial.
            Assert.Equal(
                new[]
                {
                    "IPXI_CONTROLLER_INFO=Controllers: (PXIe-8880;01ABCDEF)(PXIe-8861;Unknown)",
                    "IPXI_HARDWARE_INFO=Connected Devices: (PXIe-4139;0200F1A3)(PXIe-5162;NoSerial)",
                },
                this.Logger.Messages.Select(m => $"{m.Key}={m.Value}"));
        }

        [Fact]
        public void AddedAndRemovedDevices_LogTheDevicesNowPresent()
        {
            var first = new DeviceDescriptor("PXI1Slot2", "PXIe-4139", "0200F1A3", DeviceType.Physical);
            var second = new DeviceDescriptor("Dev1", "USB-6001", "01C5E7A9", DeviceType.Physical);
            // The tracker starts with no devices present, so its first hardware message is the one
            // dropped by Skip(1) below.
            new CeipHardwareTracker(this.host).StartTracking();

            this.Devices.AddDevices(first);
            this.Devices.AddDevices(second);
            this.Devices.RemoveDevices(first);

            // Each add or remove logs the whole current device list, not just the change.
            Assert.Equal(
                new[] { "Connected Devices: (PXIe-4139;0200F1A3)", "Connected Devices: (PXIe-4139;0200F1A3)(USB-6001;01C5E7A9)", "Connected Devices: (USB-6001;01C5E7A9)" },
                this.Logger.Messages.Where(m => m.Key == "IPXI_HARDWARE_INFO").Skip(1).Select(m => m.Value));
        }

        [Fact]
        public void LongDeviceList_IsSplitIntoMessagesUnderTheLimit()
        {
            // Serials are "0200" plus the index padded to four digits, so i = 7 gives "02000007".
            // Each entry "(PXIe-4139;0200xxxx)" is 20 characters, so 60 entries take 1200
            // characters, and 1219 with the 19-character prefix, which is over the 1000 limit, so
            // the list must be split.
            var devices = Enumerable.Range(0, 60).Select(i => new DeviceDescriptor($"PXI1Slot{i}", "PXIe-4139", $"0200{i:D4}", DeviceType.Physical)).ToArray();
            this.Devices.AddDevices(devices);

            new CeipHardwareTracker(this.host).StartTracking();

            var values = this.Logger.Messages.Where(m => m.Key == "IPXI_HARDWARE_INFO").Select(m => m.Value).ToList();
            Assert.True(values.Count > 1);
            // Each chunk repeats the prefix and stays under 1000 characters.
            Assert.All(values, value => Assert.True(value.Length < 1000 && value.StartsWith("Connected Devices: ")));
            // Joining the chunk bodies must give the full list in order, so no entry is dropped,
            // duplicated or reordered across messages.
            Assert.Equal(
                string.Concat(devices.Select(d => $"(PXIe-4139;{d.SerialNumber})")),
                string.Concat(values.Select(value => value.Substring("Connected Devices: ".Length))));
        }
    }
}
