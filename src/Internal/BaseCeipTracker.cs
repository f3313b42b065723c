using NationalInstruments.Composition;
using NationalInstruments.UsageDataLogging;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentStudio.Internal
{
    /// <summary>
    /// Base class for other CEIP instrument observers which observe different types of hardware/software.
    /// </summary>
    internal abstract class BaseCeipTracker
    {
        #region public methods

        /// <summary>
        /// Initializes a new instance of <see cref="BaseCeipTracker"/>
        /// </summary>
        public BaseCeipTracker(ICompositionHost host)
        {
            Host = host;
        }

        /// <summary>
        /// Gets the Composition host for the instrument observer
        /// </summary>
        public ICompositionHost Host { get; }

        /// <summary>
        /// Start tracking the instruments that needs to be logged CEIP.
        /// </summary>
        public abstract void StartTracking();

        /// <summary>
        /// Stop tracking the instruments that needs to be logged CEIP.
        /// </summary>
        public abstract void StopTracking();

        #endregion public methods

        #region protected methods

        private const int MaximumCharacterLimit = 1000;
        private const string HeaderFormat = "{0}: ";

        /// <summary>
        /// Splits the items into messages that each start with "header: " and stay under
        /// MaximumCharacterLimit characters. At least one message is always sent, even for an empty
        /// sequence, in which case it holds only the header.
        /// </summary>
        public void LogDataForCeip(IEnumerable<string> dataEnum, string header, string key, string uniqueIdentifier, IUsageDataLogging dataLogger)
        {
            var listForLogging = new List<string>();

            string headerString = string.Format(HeaderFormat, header); 

            listForLogging.Add(headerString);

            var originalNumberOfCharacters = headerString.Length;
            int currentCount = originalNumberOfCharacters;
            foreach (var data in dataEnum)
            {
                // Using >= keeps each combined message below the limit. For example, "Controllers:
                // " is 13 characters, so items totalling up to 986 characters fit in one message.
                // An item too long to fit is still sent whole in its own message, and a
                // header-only message goes out before it if nothing else was pending.
                if (currentCount + data.Length >= MaximumCharacterLimit)
                {
                    CombineAndLogData(listForLogging, key, uniqueIdentifier, dataLogger);
                    listForLogging.Clear();
                    listForLogging.Add(string.Format(HeaderFormat, header));
                    // Each new batch starts with the header again, so the count restarts from the
                    // header length.
                    currentCount = originalNumberOfCharacters;
                }

                listForLogging.Add(data);
                currentCount = currentCount + data.Length;
            }

            CombineAndLogData(listForLogging, key, uniqueIdentifier, dataLogger);
        }

        /// <summary>
        /// Combines the data in the data list into one long string and logs it for CEIP.
        /// </summary>
        private void CombineAndLogData(IList<string> dataList, string key, string uniqueIdentifier, IUsageDataLogging usageDataLogger)
        {
            // Items are joined with no separator, so the item format strings alone delimit
            // entries.
            var combinedVal = string.Join(string.Empty, dataList);
            var metaData = UsageLogMetadata.CreateMetadata(LogMessageFrequency.Low, LogMessageSize.Medium);
            usageDataLogger.LogMessage(key, combinedVal, uniqueIdentifier, metaData);
        }

        #endregion protected methods
    }
}
