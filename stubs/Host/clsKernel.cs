// Stand-in for the frame application: an in-memory project kernel that raises the events the add-in listens to.
namespace PWHost
{
    using PWID.Classes;
    using PWID.Enumerations;
    using PWID.EventArgs;
    using PWID.Interfaces;
    using PWUtil5;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;

    public class clsKernel : IQuaneVelKernel, IQuaneVelAction, IQuaneVelDiagnosis, IQuaneVelClipboard, IQuaneVelUpdateManager, IQuaneVelPlant
    {
        public clsKernel()
        {
            Project = new clsProject(this);
            UserInterface = new clsUIKernel(this);
        }

        public event EventHandler<QuaneVelEventBeforeActionBaseArgs> TransactionStartEvent;
        public event EventHandler<QuaneVelEventActionBaseArgs> TransactionEndEvent;
        public event EventHandler<QuaneVelEventActionProjectNodeArgs> SetSelectedProjectNodeEvent;
        public event EventHandler<QuaneVelEventActionProjectArgs> NewProjectEvent, OpenProjectEvent;
        public event EventHandler<QuaneVelEventBeforeActionProjectArgs> BeforeOpenProjectEvent;
        public event EventHandler<QuaneVelEventDiagnosisDataItemArgs> ProjectNodeDiagnosisUpdateEvent;

        public clsProject Project { get; }
        public clsUIKernel UserInterface { get; }
        public clsCatalogue Catalogue { get; } = new clsCatalogue();
        public clsCatalogue UpdateCatalogue { get; } = new clsCatalogue();
        public List<clsClipboardNode> ClipboardNodes { get; } = new List<clsClipboardNode>();
        public QuaneVelEnumPluginUserLevel UserRole { get; set; } = QuaneVelEnumPluginUserLevel.Maintenance;
        public IQuaneVelProjectNode SelectedProjectNode { get; private set; }
        public IQuaneVelPlantNode SelectedPlantNode { get; private set; }
        public IQuaneVelClipboardNode SelectedClipboardNode { get; set; }

        // Whoever keeps its profile in the project file (the add-in): opening hands it the stored string.
        public IQuaneVelProfileInformation ProfileTarget { get; set; }
        public string Profile { get; private set; } = "";
        public string ProjectPath { get; private set; }

        IQuaneVelAction IQuaneVelKernel.Action => this;
        IQuaneVelProject IQuaneVelKernel.Project => Project;
        IQuaneVelDiagnosis IQuaneVelKernel.Diagnosis => this;
        IQuaneVelCatalogue IQuaneVelKernel.Catalogue => Catalogue;
        IQuaneVelUpdateManager IQuaneVelKernel.UpdateManager => this;
        IQuaneVelClipboard IQuaneVelKernel.Clipboard => this;
        IQuaneVelPlant IQuaneVelKernel.Plant => this;
        IQuaneVelUIKernel IQuaneVelKernel.UserInterface => UserInterface;
        IQuaneVelCatalogue IQuaneVelUpdateManager.UpdateCatalogue => UpdateCatalogue;
        ReadOnlyCollection<IQuaneVelPlantNode> IQuaneVelPlant.Collection => Project.Nodes.Select(n => (IQuaneVelPlantNode) n.PlantNode).ToList().AsReadOnly();

        public IQuaneVelClipboardNode GetClipboardNode(string id) => ClipboardNodes.Find(c => c.Id == id);

        public clsClipboardNode AddClipboardNode(clsProjectNode node)
        {
            clsClipboardNode copy = new clsClipboardNode("C" + (ClipboardNodes.Count + 1), node);
            ClipboardNodes.Add(copy);
            SelectedClipboardNode = copy;
            return copy;
        }

        public IAsyncResult BeginSetSelectedProjectNode(string invokeid, IQuaneVelProjectNode node, AsyncCallback callback, object state)
        {
            return clsAsync.Run(() =>
            {
                SelectedProjectNode = node;
                SetSelectedProjectNodeEvent?.Invoke(this, new QuaneVelEventActionProjectNodeArgs(node));
                return true;
            }, callback, state);
        }

        public IAsyncResult BeginSetSelectedPlantNode(string invokeid, IQuaneVelPlantNode node, AsyncCallback callback, object state)
        {
            SelectedPlantNode = node;
            return clsAsync.Run(() => true, callback, state);
        }

        public void StartTransaction() => TransactionStartEvent?.Invoke(this, new QuaneVelEventBeforeActionBaseArgs());

        public void EndTransaction() => TransactionEndEvent?.Invoke(this, new QuaneVelEventActionBaseArgs());

        public void Transaction(System.Action work)
        {
            StartTransaction();
            try
            {
                work();
            }
            finally
            {
                EndTransaction();
            }
        }

        public void NewProject()
        {
            Clear();
            ProjectPath = null;
            NewProjectEvent?.Invoke(this, new QuaneVelEventActionProjectArgs());
        }

        public void OpenProject(string path)
        {
            OpenProjectText(File.ReadAllText(path));
            ProjectPath = path;
        }

        // The profile reaches the add-in before the open event, so the view's refill applies it.
        public void OpenProjectText(string text)
        {
            BeforeOpenProjectEvent?.Invoke(this, new QuaneVelEventBeforeActionProjectArgs());
            try
            {
                Clear();
                Profile = clsProjectFile.Read(this, text);
                ProfileTarget?.EndSetInformation(ProfileTarget.BeginSetInformation(Profile, null, null));
            }
            finally
            {
                Project.Changed = false;
                OpenProjectEvent?.Invoke(this, new QuaneVelEventActionProjectArgs());
            }
        }

        public string SaveProjectText(string profile)
        {
            Profile = profile ?? "";
            Project.Changed = false;
            return clsProjectFile.Write(this, Profile);
        }

        public void SaveProject(string path, string profile)
        {
            File.WriteAllText(path, SaveProjectText(profile));
            ProjectPath = path;
        }

        internal void RaiseDiagnosis(clsProjectNode node)
        {
            if (Project.Contains(node))
            {
                ProjectNodeDiagnosisUpdateEvent?.Invoke(this, new QuaneVelEventDiagnosisDataItemArgs(new QuaneVelDiagnosisDataItem(node)));
            }
        }

        private void Clear()
        {
            Project.Clear();
            SelectedProjectNode = null;
            SelectedPlantNode = null;
            Profile = "";
        }
    }

    internal static class clsAsync
    {
        // The stand-in does its work at once and hands back a completed result.
        public static IAsyncResult Run<T>(Func<T> work, AsyncCallback callback, object state)
        {
            AsyncResult<T> result = new AsyncResult<T>(callback, state);
            try
            {
                result.SetAsCompleted(work(), true);
            }
            catch (Exception e) when (!result.IsCompleted)
            {
                result.SetAsCompleted(e, true);
            }
            return result;
        }

        public static T End<T>(IAsyncResult asyncResult) => ((AsyncResult<T>) asyncResult).EndInvoke();
    }
}
