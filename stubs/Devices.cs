// Stand-in for NI's device discovery: holds the devices, hardware and controllers that its holder adds.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.SystemApi;
using NationalInstruments.SystemManagement;

namespace NationalInstruments.SystemManagement
{
    public enum DeviceType
    {
        Physical,
    }

    public interface IDeviceDescriptor
    {
        string SerialNumber { get; }

        string ProductIdentifier { get; }

        DeviceType DeviceType { get; }

        string DeviceName { get; }
    }

    public interface IUnifiedDeviceDiscoveryObserver
    {
        void OnAddDevices(IReadOnlyList<IDeviceDescriptor> addedDevices);

        void OnRemoveDevices(IReadOnlyList<IDeviceDescriptor> removedDevices);

        void OnRenameDevices(IReadOnlyList<IDeviceDescriptor> renamedDevices, IReadOnlyList<string> originalNames, IReadOnlyList<string> newNames);

        void OnUpdateDevices(IReadOnlyList<IDeviceDescriptor> updatedDevices);
    }

    public sealed class DeviceDescriptor : IDeviceDescriptor
    {
        public DeviceDescriptor(string deviceName, string productIdentifier, string serialNumber, DeviceType deviceType)
        {
            this.DeviceName = deviceName;
            this.ProductIdentifier = productIdentifier;
            this.SerialNumber = serialNumber;
            this.DeviceType = deviceType;
        }

        public string SerialNumber { get; }

        public string ProductIdentifier { get; }

        public DeviceType DeviceType { get; }

        public string DeviceName { get; }
    }

    [Export]
    public sealed class UnifiedDeviceManager
    {
        private readonly List<IDeviceDescriptor> devices = new List<IDeviceDescriptor>();
        private readonly List<IUnifiedDeviceDiscoveryObserver> observers = new List<IUnifiedDeviceDiscoveryObserver>();

        public IEnumerable<IDeviceDescriptor> Devices => this.devices;

        public IEnumerable<IDeviceDescriptor> AddObserver(IUnifiedDeviceDiscoveryObserver observer)
        {
            this.observers.Add(observer);
            return this.devices.ToList();
        }

        public void AddDevices(params IDeviceDescriptor[] added)
        {
            this.devices.AddRange(added);
            this.observers.ForEach(observer => observer.OnAddDevices(added));
        }

        public void RemoveDevices(params IDeviceDescriptor[] removed)
        {
            this.devices.RemoveAll(removed.Contains);
            this.observers.ForEach(observer => observer.OnRemoveDevices(removed));
        }
    }

    public sealed class SystemController
    {
        private readonly string modelName;
        private readonly string serialNumber;

        public SystemController(string modelName, string serialNumber)
        {
            this.modelName = modelName;
            this.serialNumber = serialNumber;
        }

        public string GetModelName() => this.modelName;

        public string GetSerialNumber() => this.serialNumber;
    }

    public interface IDiscoveryCatalog
    {
        IEnumerable<ISystemModelContent> Hardware { get; }

        IEnumerable<SystemController> GetSystemControllers();
    }
}

namespace NationalInstruments.SystemApi
{
    public enum AttributeTag
    {
        DriverUniqueID0,
    }

    public interface IReadOnlyPropertyBag
    {
        object GetProperty(AttributeTag tag);
    }

    public interface ISystemModelContent
    {
        string GetUserAlias();

        IEnumerable<string> GetSupportedSoftFrontPanels();
    }

    public interface IDiscoveryManager
    {
        Task EnsureFirstDiscoveryAsync(string target);

        T ResolveContentToResourceData<T>(ISystemModelContent content);
    }
}

namespace NationalInstruments.SystemApi.Internal
{
    [Export(typeof(IDiscoveryCatalog))]
    [Export(typeof(IDiscoveryManager))]
    public sealed class DiscoveryService : IDiscoveryCatalog, IDiscoveryManager
    {
        private readonly List<ISystemModelContent> hardware = new List<ISystemModelContent>();
        private readonly List<SystemController> controllers = new List<SystemController>();

        public IEnumerable<ISystemModelContent> Hardware => this.hardware;

        public IEnumerable<SystemController> GetSystemControllers() => this.controllers;

        public void AddHardware(ISystemModelContent content) => this.hardware.Add(content);

        public void AddController(SystemController controller) => this.controllers.Add(controller);

        public Task EnsureFirstDiscoveryAsync(string target) => Task.CompletedTask;

        public T ResolveContentToResourceData<T>(ISystemModelContent content) => content is T data ? data : default(T);
    }
}
