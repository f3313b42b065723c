// Stand-in for NI's Shell platform: core helpers, preferences, file paths, feature toggles and the compiler switch.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace NationalInstruments.Core
{
    public enum CodeReadiness
    {
        Release,
    }

    public struct SMRect
    {
        public SMRect(double x, double y, double width, double height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public double X { get; }

        public double Y { get; }

        public double Width { get; }

        public double Height { get; }
    }

    public sealed class PlatformImage
    {
        public ImageSource Source { get; private set; }

        public static implicit operator PlatformImage(ImageSource source) => source == null ? null : new PlatformImage { Source = source };
    }

    public sealed class PlatformVisual
    {
        public UIElement Visual { get; private set; }

        public static implicit operator PlatformVisual(UIElement visual) => visual == null ? null : new PlatformVisual { Visual = visual };
    }

    public class PlatformApplication : Application
    {
    }

    public static class StringUtilities
    {
        public static string MakeFileNameFilter(string name, string extension) => $"{name} (*{extension})|*{extension}";
    }

    public static class AsyncHelpers
    {
        public static void IgnoreAwait2(Task task, string context) =>
            task.ContinueWith(t => Trace.TraceError("{0}: {1}", context, t.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }

    public static class DelegateHelpers
    {
        public static void InvokeIfNotNull(Action action) => action?.Invoke();
    }

    public static class EnumerableHelper
    {
        public static IEnumerable<T> ToSafeEnumerable<T>(IEnumerable<T> items) => items ?? Enumerable.Empty<T>();
    }

    public sealed class PreferencesHelper
    {
        private static readonly string PreferencesFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "National Instruments", "Preferences.xml");

        private readonly Dictionary<string, string> preferences;

        private PreferencesHelper()
        {
            this.preferences = File.Exists(PreferencesFile)
                ? XElement.Load(PreferencesFile).Elements("Preference").ToDictionary(p => (string)p.Attribute("Key"), p => (string)p.Attribute("Value"))
                : new Dictionary<string, string>();
        }

        public static PreferencesHelper Instance { get; } = new PreferencesHelper();

        public static T GetPreference<T>(Type type, string name, T defaultValue) => Instance.GetPreference(Key(type, name), defaultValue);

        public static void SetPreference(Type type, string name, object value) => Instance.SetPreference(Key(type, name), value);

        public T GetPreference<T>(string key) => this.GetPreference(key, default(T));

        public T GetPreference<T>(string key, T defaultValue) =>
            this.preferences.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

        public void SetPreference(string key, object value) => this.preferences[key] = Convert.ToString(value, CultureInfo.InvariantCulture);

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PreferencesFile));
            new XElement("Preferences", this.preferences.Select(p => new XElement("Preference", new XAttribute("Key", p.Key), new XAttribute("Value", p.Value)))).Save(PreferencesFile);
        }

        private static string Key(Type type, string name) => $"{type.FullName}:{name}";
    }
}

namespace NationalInstruments.Core.IO
{
    public static class LongPath
    {
        public static char DirectorySeparatorChar => Path.DirectorySeparatorChar;

        public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public static string Combine(string path1, string path2) => Path.Combine(path1, path2);
    }

    public static class LongPathDirectory
    {
        public static bool Exists(string path) => Directory.Exists(path);

        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);
    }
}

namespace NationalInstruments.Compiler
{
    public static class CompilerService
    {
        public static bool DisableCompiledCodeCacheServiceDatabase { get; set; }
    }
}

namespace NationalInstruments.FeatureToggles
{
    public sealed class FeatureToggleItem
    {
        public FeatureToggleItem(string preferenceName)
        {
            this.PreferenceName = preferenceName;
        }

        public string PreferenceName { get; }

        public bool IsToggled { get; set; }
    }

    public static class Features
    {
        public static List<FeatureToggleItem> AllFeatureToggleItems { get; } = new List<FeatureToggleItem>();
    }
}
