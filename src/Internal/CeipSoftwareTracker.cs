using NationalInstruments.Composition;
using NationalInstruments.PackageManagement;
using NationalInstruments.UsageDataLogging;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentStudio.Internal
{
    /// <summary>
    /// Tracks software information to log CEIP.
    /// </summary>
    internal sealed class CeipSoftwareTracker : BaseCeipTracker
    {
        #region private constants

        private const string SoftwareTrackingUniqueIdentifier = "XWbXZYU[aPYOXUP^";
        private const string SoftwareTrackingKey = "IPXI_SOFTWARE_INFO";

        private const string FilterForStoreProducts = @"StoreProduct";
        private const string FilterForUserVisibleProducts = @"UserVisible";
        private const string SoftwareTrackingDataFormat = "({0};{1})";

        #endregion private constants

        #region private fields

        private readonly IUsageDataLogging dataLogger;

        #endregion private fields
        #region public methods

        /// <summary>
        /// Constructs a new instance of CeipSoftwareTracker
        /// </summary>
        public CeipSoftwareTracker(ICompositionHost host)
            : base(host)
        {
            // This tracker gets its logger from UsageDataLoggingInitializer, not from the shared
            // IUsageDataLogging export that CeipHardwareTracker uses.
            dataLogger = UsageDataLoggingInitializer.Initialize(host);
        }


        /// <summary>
        /// See <see cref="BaseCeipTracker.StartTracking"/> for more information.
        /// </summary>
        public override void StartTracking()
        {
            var packageManager = Host.GetSharedExportedValue<PackageManagerWrapper>();
            RetrievePackages(packageManager);

            // For now, since this method does not have any external dependencies to start tracking software, we can go ahead
            // to start tracking the pinaware usage.
            TrackPinAwareUsageOnApplicationLaunch();
        }

        /// <summary>
        /// See <see cref="BaseCeipTracker.StopTracking"/> for more information.
        /// Currently we don't have a need to stop tracking for software. The list should just remain the same during the runtime of
        /// the application.
        /// </summary>
        public override void StopTracking()
        {
            // Do nothing.
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Extracts the package names and versions for all the packages that match the "required" tag specified in the package "attributes" file.
        /// </summary>
        private static IEnumerable<string> ExtractRequiredPackages(IEnumerable<Package> allInstalledPackages, string packageType)
        {
            var requiredSoftwarePackages = new List<string>();

            foreach (var package in allInstalledPackages)
            {
                // packageType is used as the attribute name. Packages without that attribute are
                // skipped.
                if (package.Attributes.TryGetValue(packageType, out var requiredVals))
                {
                    foreach (var val in requiredVals)
                    {
                        // The match is exact and case-sensitive. The break lists a package only
                        // once even if it has several "yes" values.
                        if (val == "yes")
                        {
                            var packageName = package.DisplayName;
                            var packageVersion = package.DisplayVersion;

                            requiredSoftwarePackages.Add(string.Format(SoftwareTrackingDataFormat, packageName, packageVersion));
                            break;
                        }
                    }
                }
            }

            return requiredSoftwarePackages;
        }

        /// <summary>
        /// Being async void, this returns to StartTracking at the first incomplete await. Pin-aware
        /// usage may therefore be logged before the package messages.
        /// </summary>
        private async void RetrievePackages(PackageManagerWrapper packageManager)
        {
            var allPackages = await packageManager.RetrieveAllInstalledPackagesAsync(System.Threading.CancellationToken.None);

            // Each filter is logged as a separate message under the same key and identifier, with
            // the filter name as its header. allPackages is enumerated once per filter.
            ExtractAndLogData(allPackages, FilterForStoreProducts);
            ExtractAndLogData(allPackages, FilterForUserVisibleProducts);
        }

        private void ExtractAndLogData(IEnumerable<Package> allInstalledPackages, string packageType)
        {
            var requiredSoftwarePackages = ExtractRequiredPackages(allInstalledPackages, packageType);

            LogPackagesUsingCeip(requiredSoftwarePackages, packageType);
        }

        private void LogPackagesUsingCeip(IEnumerable<string> requiredSoftwarePackages, string packageType)
        {
            LogDataForCeip(requiredSoftwarePackages, packageType, SoftwareTrackingKey, SoftwareTrackingUniqueIdentifier, dataLogger);
        }

        private void TrackPinAwareUsageOnApplicationLaunch()
        {
            // Application is pin aware if -pinmap argument is provided.
            if (InstrumentFramework.PinMapParser.PinAwareEnabled)
            {
                InstrumentFramework.CeipLogger.UnifiedTaskUsageLoggerInstance.LogPinAwareUsed();
            }
        }
        #endregion private methods
    }
}
