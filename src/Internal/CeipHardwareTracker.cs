using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.SourceModel;
using NationalInstruments.SystemManagement;
using NationalInstruments.UsageDataLogging;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentStudio.Internal
{
    /// <summary>
    /// Observes which are the hardware when the application launch
    /// and keeps track of the connected hardware while the application is running.
    /// </summary>
    internal sealed class CeipHardwareTracker : BaseCeipTracker, IUnifiedDeviceDiscoveryObserver
    {
        #region private constants for GUID, key and the string format to log data

        private const string HardwareTrackingUID = "XWbXOKaKaPYOXUP^";
        private const string HardwareTrackingKey = "IPXI_HARDWARE_INFO";
        // Data format: (product_model_name;serial_number).
        private const string HardwareTrackingDataFormat = "({0};{1})";
        private const string HardwareTrackingHeader = "Connected Devices";

        // A NOSN device shows "DORVERA S/N" in its serial number. So, replace it with "NoSerial"
        private const string InvalidSerialCase = "NoSerial";

        // HardwareTracking for Controllers
        private const string ControllerTrackingUID = "XWbXJY][\\^SVTYS]MY";
        private const string ControllerTrackingKey = "IPXI_CONTROLLER_INFO";
        private const string ControllerTrackingHeader = "Controllers";
        private const string UnknownControllerSerial = "Unknown";

        #endregion private constants for GUID, key and the string format to log data

        #region private fields

        /// <summary>
        /// Holds one "(product;serial)" entry per reported device. Duplicates are kept, and
        /// List.Remove drops only the first matching entry.
        /// </summary>
        private IList<string> devicesInSystem = new List<string>();
        private IUsageDataLogging usageDataLogger;

        #endregion private fields

        #region public methods

        /// <summary>
        /// Constructs a new instance of CeipHardwareTracker
        /// </summary>
        public CeipHardwareTracker(ICompositionHost host)
            : base(host)
        {
            // Resolved once here and reused for every message this tracker sends.
            usageDataLogger = Host.GetSharedExportedValue<IUsageDataLogging>();
        }

        /// <summary>
        /// See <see cref="BaseCeipTracker.StartTracking"/> for more information.
        /// </summary>
        public override void StartTracking()
        {
            var discoveryService = Host.GetSharedExportedValue<UnifiedDeviceManager>();
            // Controllers are logged once per StartTracking, under their own key. The devices
            // already present are returned by AddObserver and go through OnAddDevices, so they are
            // recorded the same way as devices that arrive later.
            LogControllerInfo();
            // IUnifiedDeviceDiscoveryObserver will call OnAddDevices when a device is found.
            var deviceInformation = discoveryService.AddObserver(this);
            // System Management "observes" devices that are in the system.
            OnAddDevices(deviceInformation.ToList());
        }

        /// <summary>
        /// See <see cref="BaseCeipTracker.StopTracking"/> for more information.
        /// Currently we don't have a need to stop tracking for hardware. We can just let the observer be active
        /// throughout the application session and keep track of all hardware info.
        /// </summary>
        public override void StopTracking()
        {
            // Do nothing.
        }

        /// <inheritdoc />
        public void OnAddDevices(IReadOnlyList<IDeviceDescriptor> addedDevices)
        {
            foreach (var device in addedDevices)
            {
                var serialNumber = ValidateDeviceSerialNumber(device.SerialNumber);
                devicesInSystem.Add(string.Format(HardwareTrackingDataFormat, device.ProductIdentifier, serialNumber));
            }

            // Logs the whole accumulated list, not just the added devices, so each message is a
            // full snapshot. An empty addedDevices still sends one.
            LogDataForCeip(devicesInSystem, HardwareTrackingHeader, HardwareTrackingKey, HardwareTrackingUID, usageDataLogger);
        }

        /// <inheritdoc />
        public void OnRemoveDevices(IReadOnlyList<IDeviceDescriptor> removedDevices)
        {
            foreach (var device in removedDevices)
            {
                var serialNumber = ValidateDeviceSerialNumber(device.SerialNumber);
                // Matches the string built in OnAddDevices, so both must use the same format and
                // serial normalization, or entries are never removed.
                devicesInSystem.Remove(string.Format(HardwareTrackingDataFormat, device.ProductIdentifier, serialNumber));
            }

            // Also a full snapshot. Once every device is removed, the message holds only the
            // header.
            LogDataForCeip(devicesInSystem, HardwareTrackingHeader, HardwareTrackingKey, HardwareTrackingUID, usageDataLogger);
        }

        /// <inheritdoc />
        public void OnRenameDevices(IReadOnlyList<IDeviceDescriptor> renamedDevices, IReadOnlyList<string> originalNames, IReadOnlyList<string> newNames)
        {
            // Do nothing.
        }

        /// <inheritdoc />
        public void OnUpdateDevices(IReadOnlyList<IDeviceDescriptor> updatedDevices)
        {
            // Do nothing.
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Maps a null, empty or placeholder serial to one fixed value, so add and remove build
        /// identical entries for such devices.
        /// </summary>
        private static string ValidateDeviceSerialNumber(string serialNumber)
        {
            // A NOSN device shows "DORVERA S/N" in its serial number.
            if (string.IsNullOrEmpty(serialNumber) || serialNumber == "DORVERA S/N")
            {
                serialNumber = InvalidSerialCase;
            }

            return serialNumber;
        }

        /// <summary>
        /// Same check as ValidateDeviceSerialNumber, but controllers get "Unknown" instead of
        /// "NoSerial".
        /// </summary>
        private static string ValidateControllerSerialNumber(string serialNumber)
        {
            // A NOSN device shows "DORVERA S/N" in its serial number.
            if (string.IsNullOrEmpty(serialNumber) || serialNumber == "DORVERA S/N")
            {
                serialNumber = UnknownControllerSerial;
            }

            return serialNumber;
        }

        private void LogControllerInfo()
        {
            var discoverycatalog = Host.GetSharedExportedValue<IDiscoveryCatalog>();

            var controllers = new List<string>();
            foreach (var controller in discoverycatalog.GetSystemControllers())
            {
                var controllerSerial = ValidateControllerSerialNumber(controller.GetSerialNumber());
                controllers.Add(string.Format(HardwareTrackingDataFormat, controller.GetModelName(), controllerSerial));
            }

            // Controllers use their own key, identifier and header, separate from the device list.
            LogDataForCeip(controllers, ControllerTrackingHeader, ControllerTrackingKey, ControllerTrackingUID, usageDataLogger);
        }

        #endregion private methods
    }
}
