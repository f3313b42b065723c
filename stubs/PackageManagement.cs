// Stand-in for NI Package Manager: the installed packages that its holder adds, and the program on Windows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.PackageManagement
{
    public sealed class Package
    {
        public Package(string displayName, string displayVersion, IDictionary<string, IEnumerable<string>> attributes)
        {
            this.DisplayName = displayName;
            this.DisplayVersion = displayVersion;
            this.Attributes = attributes;
        }

        public IDictionary<string, IEnumerable<string>> Attributes { get; }

        public string DisplayName { get; }

        public string DisplayVersion { get; }
    }

    [Export]
    public sealed class PackageManagerWrapper
    {
        private readonly List<Package> installedPackages = new List<Package>();

        public void AddPackage(Package package) => this.installedPackages.Add(package);

        public Task<IEnumerable<Package>> RetrieveAllInstalledPackagesAsync(CancellationToken cancellationToken) =>
            Task.FromResult<IEnumerable<Package>>(this.installedPackages.ToArray());
    }

    public static class PackageManagerHelper
    {
        private static readonly string PackageManagerPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "National Instruments", "NI Package Manager", "NIPackageManager.exe");

        public static bool IsPackageManagerInstalled() => File.Exists(PackageManagerPath);

        public static bool TryLaunchPackageManager(string productName)
        {
            try
            {
                return IsPackageManagerInstalled() && Process.Start(PackageManagerPath) != null;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }
    }
}
