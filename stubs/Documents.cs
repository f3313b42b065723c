// Stand-in for NI's Shell platform: projects, the open documents and the recent files.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Shell.Launcher.Model;

namespace NationalInstruments.SourceModel
{
    public sealed class Project
    {
        public string FilePath { get; set; }

        public override string ToString() => this.FilePath;
    }

    public sealed class ProjectCreateOptions
    {
        public bool HideProjectPane { get; set; }
    }

    public sealed class ProjectCreateInfo
    {
        public IEnumerable<T> QueryService<T>() => Enumerable.Empty<T>();
    }

    public interface IDocumentManager
    {
        ObservableCollection<object> Documents { get; }

        void OpenProject(bool addToRecentFiles, Project project, string filePath, Action onCompleted);
    }

    [Export(typeof(IDocumentManager))]
    public sealed class DocumentManager : IDocumentManager
    {
        private readonly RecentFilesPage recentFilesPage;

        [ImportingConstructor]
        public DocumentManager(RecentFilesPage recentFilesPage)
        {
            this.recentFilesPage = recentFilesPage;
        }

        public ObservableCollection<object> Documents { get; } = new ObservableCollection<object>();

        public void OpenProject(bool addToRecentFiles, Project project, string filePath, Action onCompleted)
        {
            project = project ?? new Project();
            project.FilePath = filePath;
            this.Documents.Add(project);
            if (addToRecentFiles)
            {
                this.recentFilesPage.Add(filePath);
            }

            onCompleted?.Invoke();
        }
    }
}

namespace NationalInstruments.SourceModel.Envoys
{
    public interface IStorageTypeInfo
    {
    }
}

namespace NationalInstruments.Shell.Launcher.Model
{
    public sealed class RecentFile
    {
        public RecentFile(string filePath)
        {
            this.FilePath = filePath;
        }

        public string FilePath { get; }
    }

    [Export]
    public sealed class RecentFilesPage
    {
        public ObservableCollection<RecentFile> Leaves { get; } = new ObservableCollection<RecentFile>();

        public void Add(string filePath)
        {
            var index = this.Leaves.ToList().FindIndex(leaf => string.Equals(leaf.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                this.Leaves.Insert(0, new RecentFile(filePath));
            }
            else
            {
                this.Leaves.Move(index, 0);
            }
        }
    }
}

namespace NationalInstruments.Shell.Internal
{
    [Export]
    public sealed class AutomationPipe
    {
    }
}
