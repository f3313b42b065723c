using System.Linq.Expressions;
using NationalInstruments;

namespace NationalInstruments.InstrumentStudio.Internal
{
    /// <summary>
    /// Holds constant argument strings only. The other values do not include CommandPrefix.
    /// </summary>
    internal sealed class CommandLineArguments
    {
        // Command prefix for all command line arguments.
        public const string CommandPrefix = "-";

        // Command to open an instrument document (.iide file) on startup.
        public const string OpenDevice = "/device:";

        public const string SingleDocumentEditor = "singledocumenteditor";

    }
}
