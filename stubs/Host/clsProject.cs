// Stand-in for the frame application's project: the in-memory node list that raises add, remove and move events, and the catalogue, clipboard and plant records.
namespace PWHost
{
    using PWID.Classes;
    using PWID.Enumerations;
    using PWID.EventArgs;
    using PWID.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class clsProject : IQuaneVelProject
    {
        private readonly clsKernel m_Kernel;
        private readonly List<clsProjectNode> m_Nodes = new List<clsProjectNode>();
        private int m_NextId;

        public clsProject(clsKernel kernel)
        {
            m_Kernel = kernel;
        }

        public event EventHandler<QuaneVelEventActionProjectNodeArgs> AddProjectNodeEvent, RemoveProjectNodeEvent;
        public event EventHandler<QuaneVelEventActionMoveProjectNodeArgs> MoveProjectNodeEvent;

        // Set by edits of the structure and by BeginTriggerProjectChange; cleared by open, new and save.
        public bool Changed { get; set; }

        public ReadOnlyCollection<clsProjectNode> Nodes => m_Nodes.AsReadOnly();
        public ReadOnlyCollection<IQuaneVelProjectNode> Collection => m_Nodes.ToList<IQuaneVelProjectNode>().AsReadOnly();
        IQuaneVelProjectNode IQuaneVelProject.GetProjectNode(string id) => GetProjectNode(id);
        public clsProjectNode GetProjectNode(string id) => m_Nodes.Find(n => n.Id == id);
        public bool Contains(clsProjectNode node) => m_Nodes.Contains(node);

        public clsProjectNode Add(clsProjectNode node, clsProjectNode parent)
        {
            node.SetParent(parent);
            m_Nodes.Add(node);
            Changed = true;
            AddProjectNodeEvent?.Invoke(this, new QuaneVelEventActionProjectNodeArgs(node));
            return node;
        }

        // A new node under parent (null: top level) with a fresh id, a tag made from the entry's name and the next free address.
        public clsProjectNode AddNew(clsProjectNode parent, IQuaneVelCatalogueNode entry, string caption, string deviceName,
            QuaneVelEnumProjectNodeTyp typ = QuaneVelEnumProjectNodeTyp.DEVICE)
        {
            string id, name = ((entry as clsCatalogueNode)?.Name ?? caption).Trim().Replace(' ', '_');
            do
            {
                id = "N" + (++m_NextId);
            }
            while (GetProjectNode(id) != null);
            int i = 1;
            while (m_Nodes.Exists(n => n.Tagname == name + "_" + i))
            {
                i++;
            }
            int address = m_Nodes.Where(n => n.Parent == parent).Select(n => int.TryParse(n.Address, out int a) ? a : 0).DefaultIfEmpty().Max() + 1;
            return Add(new clsProjectNode(m_Kernel, id)
            {
                NodeTyp = typ, Tagname = name + "_" + i, Caption = caption, DeviceName = deviceName,
                Address = parent == null ? "" : address.ToString(), CatalogueObject = entry
            }, parent);
        }

        // Removes the node and its subtree, deepest first, raising the remove event for each.
        public bool Remove(string id)
        {
            clsProjectNode node = GetProjectNode(id);
            if (node == null)
            {
                return false;
            }
            foreach (IQuaneVelProjectNode child in node.Children)
            {
                Remove(child.Id);
            }
            m_Nodes.Remove(node);
            Changed = true;
            RemoveProjectNodeEvent?.Invoke(this, new QuaneVelEventActionProjectNodeArgs(node));
            node.SetParent(null);
            return true;
        }

        public IAsyncResult BeginRemoveProjectNode(string invokeid, string nodeid, AsyncCallback callback, object state) =>
            clsAsync.Run(() => Remove(nodeid), callback, state);

        public IAsyncResult BeginTriggerProjectChange(string invokeid, AsyncCallback callback, object state) =>
            clsAsync.Run(() => Changed = true, callback, state);

        internal void Clear()
        {
            m_Nodes.Clear();
            m_NextId = 0;
            Changed = false;
        }

        // Adds a loaded node after its ancestors, so each add event finds the parent in place.
        internal void AddLoaded(clsProjectNode node)
        {
            if (!Contains(node))
            {
                if (node.Parent != null)
                {
                    AddLoaded(node.Parent);
                }
                m_Nodes.Add(node);
                AddProjectNodeEvent?.Invoke(this, new QuaneVelEventActionProjectNodeArgs(node));
            }
        }

        internal void RaiseMove(clsProjectNode node)
        {
            if (Contains(node))
            {
                Changed = true;
                MoveProjectNodeEvent?.Invoke(this, new QuaneVelEventActionMoveProjectNodeArgs(node));
            }
        }
    }

    public class clsCatalogueNode : IQuaneVelCatalogueNode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeviceName { get; set; }
        public List<string> Required { get; } = new List<string>();
        public List<string> Supported { get; } = new List<string>();
        public bool ChangeConfiguration { get; set; } = true;
        public ReadOnlyCollection<QuaneVelProtocol> RequiredProtocols => Required.Select(p => new QuaneVelProtocol(p)).ToList().AsReadOnly();
        public ReadOnlyCollection<QuaneVelProtocol> SupportedProtocols => Supported.Select(p => new QuaneVelProtocol(p)).ToList().AsReadOnly();
        public bool UseCaseSupported(QuaneVelEnumDeviceUseCase usecase) => usecase == QuaneVelEnumDeviceUseCase.ChangeConfiguration && ChangeConfiguration;
        public override string ToString() => Name;
    }

    public class clsCatalogue : IQuaneVelCatalogue
    {
        public List<clsCatalogueNode> Entries { get; } = new List<clsCatalogueNode>();
        public ReadOnlyCollection<IQuaneVelCatalogueNode> Collection => Entries.ToList<IQuaneVelCatalogueNode>().AsReadOnly();
        public clsCatalogueNode Find(string id) => Entries.Find(e => e.Id == id);
    }

    // What was copied of a project node, for pasting it elsewhere.
    public class clsClipboardNode : IQuaneVelClipboardNode
    {
        public clsClipboardNode(string id, clsProjectNode node)
        {
            Id = id;
            Node = new clsProjectNode(null, "") { NodeTyp = node.NodeTyp, Caption = node.Caption, DeviceName = node.DeviceName, CatalogueObject = node.CatalogueObject };
        }

        public string Id { get; }
        public clsProjectNode Node { get; }
        public IQuaneVelCatalogueNode CatalogueObject => Node.CatalogueObject;
    }

    public class clsPlantNode : IQuaneVelPlantNode
    {
        public clsPlantNode(clsProjectNode node)
        {
            ProjectNode = node;
        }

        public IQuaneVelProjectNode ProjectNode { get; }
    }
}
