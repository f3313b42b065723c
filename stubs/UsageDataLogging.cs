// Stand-in for NI's usage data service: keeps each logged message, in order, for its holder to read.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using NationalInstruments.Composition;

namespace NationalInstruments.UsageDataLogging
{
    public enum LogMessageFrequency
    {
        Low,
    }

    public enum LogMessageSize
    {
        Medium,
    }

    public enum UsageDataLoggingMechanism
    {
        NdcWebServicesClient,
    }

    public interface IUsageDataLoggingClient
    {
        bool SupportsUsageDataLogging { get; }

        bool SupportsLicenseCompliance { get; }

        bool SupportsUserFeedback { get; }

        UsageDataLoggingMechanism UsageDataLoggingMechanism { get; }

        string LicenseComplianceClientName { get; }
    }

    public interface IUsageDataLogging
    {
        void LogMessage(string key, string value, string uniqueIdentifier, UsageLogMetadata metadata);
    }

    public sealed class UsageLogMetadata
    {
        private UsageLogMetadata(LogMessageFrequency frequency, LogMessageSize size)
        {
            this.Frequency = frequency;
            this.Size = size;
        }

        public LogMessageFrequency Frequency { get; }

        public LogMessageSize Size { get; }

        public static UsageLogMetadata CreateMetadata(LogMessageFrequency frequency, LogMessageSize size) => new UsageLogMetadata(frequency, size);
    }

    public sealed class LoggedMessage
    {
        public LoggedMessage(string key, string value, string uniqueIdentifier, UsageLogMetadata metadata)
        {
            this.Key = key;
            this.Value = value;
            this.UniqueIdentifier = uniqueIdentifier;
            this.Metadata = metadata;
        }

        public string Key { get; }

        public string Value { get; }

        public string UniqueIdentifier { get; }

        public UsageLogMetadata Metadata { get; }
    }

    [Export(typeof(IUsageDataLogging))]
    public sealed class UsageDataLogger : IUsageDataLogging
    {
        public List<LoggedMessage> Messages { get; } = new List<LoggedMessage>();

        public void LogMessage(string key, string value, string uniqueIdentifier, UsageLogMetadata metadata) =>
            this.Messages.Add(new LoggedMessage(key, value, uniqueIdentifier, metadata));
    }

    public static class UsageDataLoggingInitializer
    {
        public static IUsageDataLogging Initialize(ICompositionHost host) => host.GetSharedExportedValue<IUsageDataLogging>();
    }
}
