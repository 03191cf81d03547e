// Stand-in for the frame application's user interface kernel: its window list, plain windows, device menu, message boxes and node actions.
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
    using System.Windows.Forms;

    public class clsWindow : IQuaneVelWindow
    {
        public string Id { get; set; }
        public object Source { get; set; }
        public QuaneVelEnumUserinterfaceType UiTyp { get; set; }
        public string UiTypInfo { get; set; } = "";
        public Control Control { get; set; }
    }

    public class clsUIKernel : IQuaneVelUIKernel, IQuaneVelUIAction, IQuaneVelSystemInformation
    {
        private readonly clsKernel m_Kernel;
        private readonly List<clsWindow> m_Windows = new List<clsWindow>();

        public clsUIKernel(clsKernel kernel)
        {
            m_Kernel = kernel;
        }

        public event EventHandler<QuaneVelEventWindowArgs> WindowLoadEvent;

        // A control made on the GUI thread, normally the main form; without it no window is opened.
        public ISynchronizeInvoke GUIThreadInvoker { get; set; }
        public string LanguagePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        // When set, answers message boxes instead of showing them (for tests).
        public Func<string, QuaneVelEnumMessageReturn> MessageAnswer { get; set; }
        public ContextMenu DeviceMenu { get; private set; }

        public ReadOnlyCollection<IQuaneVelWindow> WindowCollection => m_Windows.ToList<IQuaneVelWindow>().AsReadOnly();
        IQuaneVelSystemInformation IQuaneVelUIKernel.SystemInformation => this;
        IQuaneVelKernel IQuaneVelUIKernel.QuaneVelKernel => m_Kernel;
        IQuaneVelUIAction IQuaneVelUIKernel.Action => this;
        private Form MainForm => (GUIThreadInvoker as Control)?.FindForm();

        public clsWindow RegisterWindow(object source, QuaneVelEnumUserinterfaceType typ, string typinfo, Control control)
        {
            clsWindow wnd = new clsWindow { Id = Guid.NewGuid().ToString("B"), Source = source, UiTyp = typ, UiTypInfo = typinfo ?? "", Control = control };
            m_Windows.Add(wnd);
            return wnd;
        }

        public void RaiseWindowLoad(string invokeid) => WindowLoadEvent?.Invoke(this, new QuaneVelEventWindowArgs(invokeid));

        public IAsyncResult BeginShowWindow(string invokeid, object source, QuaneVelEnumUserinterfaceType typ, string typinfo, AsyncCallback callback, object state)
        {
            return clsAsync.Run(() =>
            {
                clsWindow wnd = m_Windows.Find(w => w.Source == source && w.UiTyp == typ && w.UiTypInfo == (typinfo ?? ""));
                if (wnd == null)
                {
                    return false;
                }
                // Posted: a request made while another window loads must come after that window is shown.
                Post(() =>
                {
                    wnd.Control.FindForm()?.Activate();
                    wnd.Control.BringToFront();
                    wnd.Control.Focus();
                });
                return true;
            }, callback, state);
        }

        public IAsyncResult BeginShowModalWindow(string invokeid, object source, QuaneVelEnumUserinterfaceType typ, string typinfo, IQuaneVelWindow owner, AsyncCallback callback, object state)
        {
            return clsAsync.Run(() =>
            {
                // Posted, so the caller is not blocked while the dialog is open.
                Post(() =>
                {
                    string name = (source as IQuaneVelInfomation)?.Name ?? "Application";
                    Label text = new Label { Text = name + "\n\n" + typ + " " + typinfo, TextAlign = ContentAlignment.MiddleCenter };
                    Form ownerForm = (owner as clsWindow)?.Control.FindForm() ?? MainForm;
                    Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                    using (Form f = MakeWindow(invokeid, name, source, typ, typinfo, text, ownerForm))
                    {
                        f.Controls.Add(ok);
                        f.AcceptButton = ok;
                        f.ClientSize = new Size(320, 140);
                        f.ShowDialog(ownerForm);
                    }
                });
                return GUIThreadInvoker != null;
            }, callback, state);
        }

        public IAsyncResult BeginShowDeviceMenu(string invokeid, IQuaneVelProjectNode node, AsyncCallback callback, object state)
        {
            return clsAsync.Run(() =>
            {
                clsProjectNode pn = node as clsProjectNode;
                Control ctrl = GUIThreadInvoker as Control;
                if (pn == null || ctrl == null)
                {
                    return false;
                }
                Post(() =>
                {
                    bool online = pn.OnlineState != QuaneVelEnumNodeOnlineState.NOT_CONNECTED;
                    ContextMenu menu = DeviceMenu = new ContextMenu();
                    menu.MenuItems.Add(new MenuItem("Connect", (s, e) => pn.OnlineState = QuaneVelEnumNodeOnlineState.CONNECTED) { Enabled = !online });
                    menu.MenuItems.Add(new MenuItem("Disconnect", (s, e) => pn.OnlineState = QuaneVelEnumNodeOnlineState.NOT_CONNECTED) { Enabled = online });
                    menu.Show(ctrl, ctrl.PointToClient(Control.MousePosition));
                });
                return true;
            }, callback, state);
        }

        public IAsyncResult BeginShowMessageBox(IWin32Window owner, string text, string caption, QuaneVelEnumMessageTypes types, AsyncCallback callback, object state)
        {
            return clsAsync.Run(() =>
            {
                if (MessageAnswer != null)
                {
                    return MessageAnswer(text);
                }
                DialogResult res = OnGui(() => MessageBox.Show(owner, text, caption,
                    types.HasFlag(QuaneVelEnumMessageTypes.YesNo) ? MessageBoxButtons.YesNo : MessageBoxButtons.OK,
                    types.HasFlag(QuaneVelEnumMessageTypes.Stop) ? MessageBoxIcon.Stop
                    : types.HasFlag(QuaneVelEnumMessageTypes.Question) ? MessageBoxIcon.Question : MessageBoxIcon.None));
                return res == DialogResult.Yes ? QuaneVelEnumMessageReturn.Yes : res == DialogResult.No ? QuaneVelEnumMessageReturn.No : QuaneVelEnumMessageReturn.OK;
            }, callback, state);
        }

        public QuaneVelEnumMessageReturn EndShowMessageBox(IAsyncResult asyncResult) => clsAsync.End<QuaneVelEnumMessageReturn>(asyncResult);

        public string ClipboardAddProjectNode(string invokeid, IQuaneVelProjectNode node) =>
            node is clsProjectNode pn ? m_Kernel.AddClipboardNode(pn).Id : "";

        // A property window over the node: its state, address, caption, visibility or parent can be changed by hand.
        public string DoProjectNodeAction(string invokeid, IQuaneVelProjectNode node, QuaneVelEnumUserinterfaceType typ, string typinfo)
        {
            clsProjectNode pn = node as clsProjectNode;
            if (pn == null || GUIThreadInvoker == null)
            {
                return "";
            }
            return OnGui(() =>
            {
                PropertyGrid grid = new PropertyGrid { SelectedObject = pn, ToolbarVisible = false, HelpVisible = false };
                MakeWindow(invokeid, pn.Tagname, pn, typ, typinfo, grid, MainForm).Show(MainForm);
                return invokeid;
            });
        }

        public string ProjectAddCatalogueNode(string invokeid, IQuaneVelProjectNode parent, IQuaneVelCatalogueNode node) =>
            node is clsCatalogueNode c ? m_Kernel.Project.AddNew(parent as clsProjectNode, c, c.Name, c.DeviceName).Id : "";

        public string ProjectAddClipboardNode(string invokeid, IQuaneVelProjectNode parent, IQuaneVelClipboardNode node) =>
            node is clsClipboardNode c ? m_Kernel.Project.AddNew(parent as clsProjectNode, c.CatalogueObject, c.Node.Caption, c.Node.DeviceName, c.Node.NodeTyp).Id : "";

        private Form MakeWindow(string invokeid, string title, object source, QuaneVelEnumUserinterfaceType typ, string typinfo, Control content, Form owner)
        {
            Form f = new Form { Text = title, ShowInTaskbar = false, ClientSize = new Size(360, 420) };
            content.Dock = DockStyle.Fill;
            f.Controls.Add(content);
            if (owner != null)
            {
                f.StartPosition = FormStartPosition.Manual;
                f.Location = new Point(Math.Max(owner.Left, owner.Right - f.Width - 30), owner.Top + 60);
            }
            clsWindow wnd = RegisterWindow(source, typ, typinfo, f);
            f.Load += (s, e) => RaiseWindowLoad(invokeid);
            f.FormClosed += (s, e) => m_Windows.Remove(wnd);
            return f;
        }

        // Runs on the GUI thread later; without a usable GUI thread nothing is shown.
        private void Post(System.Action action)
        {
            Control ctrl = GUIThreadInvoker as Control;
            if (GUIThreadInvoker != null && (ctrl == null || ctrl.IsHandleCreated))
            {
                GUIThreadInvoker.BeginInvoke(action, null);
            }
        }

        private T OnGui<T>(Func<T> work)
        {
            ISynchronizeInvoke inv = GUIThreadInvoker;
            return inv != null && inv.InvokeRequired ? (T) inv.Invoke(work, null) : work();
        }
    }
}
