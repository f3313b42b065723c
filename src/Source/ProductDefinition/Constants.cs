using System;

namespace NationalInstruments.InstrumentStudio.ProductDefinition
{
    /// <summary>
    /// Constants that describe the product.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The version of the application, as the build sets it on the product's assembly.
        /// </summary>
        public static readonly Version ApplicationVersion = typeof(Constants).Assembly.GetName().Version;
    }
}
