namespace NationalInstruments.InstrumentStudio.ProductDefinition.Resources
{
    /// <summary>
    /// Marks the assembly that holds the product's images (resources/images), so that pack URIs can name it.
    /// </summary>
    public static class Images
    {
    }
}
