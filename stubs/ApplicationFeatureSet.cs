// Stand-in for NI's Shell platform: the feature set through which an application answers the host.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    public enum ProjectSaveFormat
    {
        Files,
    }

    public interface IToolWindowTypeInfo
    {
        string UniqueID { get; }
    }

    public interface INiDotComProductServicesClient
    {
        string RoutingServiceClientKey { get; }
    }

    public interface IApplicationFeatureSet
    {
    }

    public sealed class SingleDocumentEditorContentProvider
    {
        public SingleDocumentEditorContentProvider(ICompositionHost host)
        {
        }
    }

    public static class LaunchWebBrowserHelpers
    {
        public static void LaunchWebBrowser(string address) => Process.Start(address.Contains("://") ? address : "http://" + address);
    }

    public abstract class ApplicationFeatureSet : IApplicationFeatureSet
    {
        private readonly List<object> services = new List<object>();

        protected ApplicationFeatureSet(StartupInfo startupInfo)
        {
        }

        public ICompositionHost Host { get; internal set; }

        public abstract bool SingleProjectOnly { get; }

        public abstract bool EnableProjectSupport { get; }

        public abstract string ApplicationDisplayName { get; }

        public abstract string ApplicationShortName { get; }

        public abstract string ApplicationNameIdentifier { get; }

        public abstract PlatformImage ApplicationIcon { get; }

        public abstract IEnumerable<ICommandEx> CommandsToRemove { get; }

        public abstract bool DefaultToSingleDirectoryProject { get; }

        public abstract string ProjectFileNamePattern { get; }

        public abstract string ProjectExtension { get; }

        public abstract bool SingleDocumentEditor { get; }

        public abstract string VersionString { get; }

        protected abstract string InitialDefaultProjectSaveDirectory { get; }

        public void AttachService(object service) => this.services.Add(service);

        public virtual void InitializeApplication(PlatformApplication app)
        {
        }

        public virtual void InitializeNewProject(Project project, ProjectCreateInfo projectCreateInfo)
        {
        }

        public virtual void CreateApplicationContent(ICommandPresentationContext context)
        {
        }

        public virtual string GetApplicationString(string identifier) => null;

        public abstract bool AllowToolWindow(IToolWindowTypeInfo toolWindowInfo);

        public abstract ResourceDictionary GetApplicationResources();

        public abstract ProjectSaveFormat GetProjectSaveFormats(IStorageTypeInfo storageTypeInfo);

        public virtual void InitializeProjectFromCommandLine(Project project, CommandLineArguments arguments)
        {
        }

        public virtual bool InitializeFromCommandLine(Project project, CommandLineArguments arguments, Action onCompleted) => false;

        public abstract PlatformVisual CreateLauncherControl();

        public virtual FilterResult FilterLicensedExport(ComposablePartDefinition part, IEnumerable<string> licenseIdentifiers) => FilterResult.Exclude;

        public virtual FilterResult FilterExport(ComposablePartDefinition part, string exportIdentifier) => FilterResult.Include;
    }
}
