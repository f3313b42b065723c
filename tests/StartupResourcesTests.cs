/*
 * Checks that the assembly holding CeipHardwareTracker embeds the splash image, the icon and the
 * compiled launcher controls. It reads the assembly's WPF resource stream and lists its keys.
 */
using System.Collections;
using System.Linq;
using System.Resources;
using NationalInstruments.InstrumentStudio.Internal;
using Xunit;

namespace NationalInstruments.InstrumentStudio.Tests
{
    public class StartupResourcesTests
    {
        [Fact]
        public void ProductAssembly_HoldsTheResourcesThatTheStartNames()
        {
            var assembly = typeof(CeipHardwareTracker).Assembly;
            // WPF builds pack images and compiled XAML (.baml) into "<assembly name>.g.resources",
            // with lower-case relative paths as keys. A missing stream gives null, and
            // ResourceReader then throws.
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
            {
                var names = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToList();
                Assert.Contains("resources/images/splashscreenimage.png", names);
                Assert.Contains("resources/images/instrumentstudio.ico", names);
                Assert.Contains("source/productdefinition/launchercontrols.baml", names);
            }
        }
    }
}
