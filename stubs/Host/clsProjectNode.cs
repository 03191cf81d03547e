// Stand-in for a project node of the frame application: an in-memory device whose setters raise the events the view listens to.
namespace PWHost
{
    using PWID.Enumerations;
    using PWID.EventArgs;
    using PWID.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;

    public class clsProjectNode : IQuaneVelProjectNode, IQuaneVelProjectNodeDiagnosis
    {
        private readonly clsKernel m_Kernel;
        private readonly List<clsProjectNode> m_Children = new List<clsProjectNode>();
        private clsProjectNode m_Parent;
        private string m_Tagname = "", m_Caption = "", m_DeviceName = "", m_Address = "";
        private bool m_Visible = true;
        private QuaneVelEnumNodeOnlineState m_OnlineState;
        private QuaneVelEnumNodeChangeState m_ChangeState;
        private QuaneVelEnumDeviceChangeState m_DeviceChangeState;
        private QuaneVelEnumDiagnosisState m_State;
        private DateTime m_TimeStamp = DateTime.MinValue;
        private Icon m_Icon;
        private IQuaneVelCatalogueNode m_Catalogue;

        public clsProjectNode(clsKernel kernel, string id)
        {
            m_Kernel = kernel;
            Id = id;
            PlantNode = new clsPlantNode(this);
        }

        public event EventHandler<QuaneVelEventBaseArgs> IconEvent, VisibleEvent, CaptionEvent, OnlineStateEvent,
            ChangeStateEvent, DeviceChangeStateEvent, AddressEvent, TagnameEvent;

        public string Id { get; }
        public QuaneVelEnumProjectNodeTyp NodeTyp { get; set; }
        public string Tagname { get => m_Tagname; set => Set(ref m_Tagname, value, TagnameEvent); }
        public string Caption { get => m_Caption; set => Set(ref m_Caption, value, CaptionEvent); }
        public string DeviceName { get => m_DeviceName; set => Set(ref m_DeviceName, value, CaptionEvent); }
        public string Address { get => m_Address; set => Set(ref m_Address, value, AddressEvent); }
        public bool Visible { get => m_Visible; set => Set(ref m_Visible, value, VisibleEvent); }
        public QuaneVelEnumNodeOnlineState OnlineState { get => m_OnlineState; set => Set(ref m_OnlineState, value, OnlineStateEvent); }
        public QuaneVelEnumNodeChangeState ChangeState { get => m_ChangeState; set => Set(ref m_ChangeState, value, ChangeStateEvent); }
        public QuaneVelEnumDeviceChangeState DeviceChangeState { get => m_DeviceChangeState; set => Set(ref m_DeviceChangeState, value, DeviceChangeStateEvent); }
        public QuaneVelEnumDiagnosisState State { get => m_State; set => SetDiagnosis(value, m_TimeStamp); }
        public DateTime TimeStamp { get => m_TimeStamp; set => SetDiagnosis(m_State, value); }
        public string CatalogueId => m_Catalogue?.Id ?? "";

        [Browsable(false)]
        public Icon Icon { get => m_Icon; set => Set(ref m_Icon, value, IconEvent); }

        // The view draws the row image from the entry's protocols, so a new entry is an icon change.
        [Browsable(false)]
        public IQuaneVelCatalogueNode CatalogueObject { get => m_Catalogue; set => Set(ref m_Catalogue, value, IconEvent); }

        [Browsable(false)]
        public clsPlantNode PlantNode { get; }

        [Browsable(false)]
        public clsProjectNode Parent
        {
            get => m_Parent;
            set
            {
                if (value == m_Parent)
                {
                    return;
                }
                for (clsProjectNode p = value; p != null; p = p.m_Parent)
                {
                    if (p == this)
                    {
                        throw new ArgumentException("A node cannot be moved below itself.");
                    }
                }
                SetParent(value);
                m_Kernel.Project.RaiseMove(this);
            }
        }

        // The property window edits the parent as its id; empty means top level.
        public string ParentId
        {
            get => m_Parent?.Id ?? "";
            set => Parent = string.IsNullOrEmpty(value) ? null
                : m_Kernel.Project.GetProjectNode(value) ?? throw new ArgumentException("There is no node " + value + ".");
        }

        [Browsable(false)]
        public ReadOnlyCollection<IQuaneVelProjectNode> Parents =>
            Array.AsReadOnly(m_Parent == null ? new IQuaneVelProjectNode[0] : new IQuaneVelProjectNode[] { m_Parent });

        [Browsable(false)]
        public ReadOnlyCollection<IQuaneVelProjectNode> Children => Array.AsReadOnly(m_Children.ToArray<IQuaneVelProjectNode>());

        public void SetDiagnosis(QuaneVelEnumDiagnosisState state, DateTime timeStamp)
        {
            if (state != m_State || timeStamp != m_TimeStamp)
            {
                m_State = state;
                m_TimeStamp = timeStamp;
                m_Kernel.RaiseDiagnosis(this);
            }
        }

        public IAsyncResult BeginSetTagname(string invokeid, string tagname, AsyncCallback callback, object state)
        {
            return clsAsync.Run(() =>
            {
                if (string.IsNullOrWhiteSpace(tagname))
                {
                    return false;
                }
                Tagname = tagname;
                return true;
            }, callback, state);
        }

        public bool EndSetTagname(IAsyncResult asyncResult) => clsAsync.End<bool>(asyncResult);

        public override string ToString() => m_Tagname;

        // Links without the move event: for loading and adding.
        internal void SetParent(clsProjectNode parent)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
        }

        private void Set<T>(ref T field, T value, EventHandler<QuaneVelEventBaseArgs> handler)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                handler?.Invoke(this, new QuaneVelEventBaseArgs());
            }
        }
    }
}
