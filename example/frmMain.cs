// Stand-in for the frame application's main window: loads the project view add-in the way the frame does and plays the host's part.
namespace PWFrame
{
    using PWHost;
    using PWID.Enumerations;
    using PWID.Interfaces;
    using PWPROJECT3;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Owns one kernel and one add-in for its whole life. The constructor sets up the add-in and
    /// builds the view the add-in names. OnLoad opens the start file, and OnFormClosed unloads the
    /// view, then the add-in.
    /// </summary>
    public class frmMain : Form
    {
        private readonly clsKernel m_Kernel = new clsKernel();
        private readonly clsAddin m_Addin = new clsAddin();
        /// <summary>
        /// The view control created from the type the add-in names, used through its interface for
        /// initialising, language, icon and unloading.
        /// </summary>
        private readonly IQuaneVelControl m_View;
        private readonly ListBox m_Catalogue = new ListBox { Dock = DockStyle.Left, Width = 190, IntegralHeight = false };
        private readonly MenuItem m_English, m_German;
        private readonly string m_StartFile;
        /// <summary>
        /// Empty while no left-button press on the catalogue is pending; otherwise the area the
        /// pointer may move in before a drag starts.
        /// </summary>
        private Rectangle m_DragBox = Rectangle.Empty;

        public frmMain(string file)
        {
            m_StartFile = file;
            ClientSize = new Size(1100, 520);
            m_Kernel.UserInterface.GUIThreadInvoker = this;
            m_Kernel.ProfileTarget = m_Addin;

            // Each Begin call is ended at once, so the constructor waits for the add-in. The first
            // language, 1033, matches the English menu item that starts checked.
            m_Addin.EndInitialise(m_Addin.BeginInitialise(m_Kernel.UserInterface, null, null));
            m_Addin.EndSetLanguage(m_Addin.BeginSetLanguage(1033, null, null));
            IQuaneVelControlInformation info = m_Addin;
            string name = info.EndGetUserInterfaceInfo(info.BeginGetUserInterfaceInfo(
                QuaneVelEnumUserinterfaceType.enmUserinterfaceType_InsertWnd, "", null, null)).ControlName;
            // The reported name is matched against both short and full type names in the add-in's
            // own assembly. If none matches, type is null and CreateInstance throws, so the window
            // is never built. The created type must also be both a Control and an
            // IQuaneVelControl, or the casts throw.
            Type type = Array.Find(m_Addin.GetType().Assembly.GetTypes(), t => t.Name == name || t.FullName == name);
            Control view = (Control) Activator.CreateInstance(type);
            m_View = (IQuaneVelControl) view;
            // WinForms docks controls from the last added to the first. So the catalogue takes the
            // left edge, the splitter sits beside it, and the view, added first, fills the rest.
            view.Dock = DockStyle.Fill;
            Controls.Add(view);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(m_Catalogue);
            // The window's source is the add-in, so the add-in finds its view again through the window collection.
            IQuaneVelWindow wnd = m_Kernel.UserInterface.RegisterWindow(m_Addin, QuaneVelEnumUserinterfaceType.enmUserinterfaceType_InsertWnd, "", view);
            // Initialise needs the window returned by RegisterWindow, so registration comes first.
            m_View.Initialise(m_Addin, wnd);
            Icon = m_View.Icon;

            Menu = new MainMenu(new[]
            {
                new MenuItem("&File", new[]
                {
                    new MenuItem("&New", (s, e) => { m_Kernel.NewProject(); ShowProject(); }),
                    new MenuItem("&Open...", (s, e) => Open(null)),
                    new MenuItem("&Save", (s, e) => Save()),
                    new MenuItem("-"),
                    new MenuItem("E&xit", (s, e) => Close())
                }),
                new MenuItem("&Language", new[]
                {
                    m_English = new MenuItem("&English", (s, e) => SetLanguage(1033)) { RadioCheck = true, Checked = true },
                    m_German = new MenuItem("&German", (s, e) => SetLanguage(1031)) { RadioCheck = true }
                }),
                new MenuItem("&Tools", new[]
                {
                    new MenuItem("&Start application", (s, e) => StartApplication()),
                    new MenuItem("&Disconnect all", (s, e) => m_Kernel.Transaction(() =>
                    {
                        // Every node of the open project is set to NOT_CONNECTED within a single
                        // kernel Transaction call.
                        foreach (clsProjectNode n in m_Kernel.Project.Nodes)
                        {
                            n.OnlineState = QuaneVelEnumNodeOnlineState.NOT_CONNECTED;
                        }
                    }))
                })
            });

            // A left press records a box of SystemInformation.DragSize centred on the press point;
            // with a 4 by 4 drag size, a press at (50, 20) gives the box (48, 18, 4, 4). Any other
            // button clears it.
            m_Catalogue.MouseDown += (s, e) => m_DragBox = e.Button != MouseButtons.Left ? Rectangle.Empty
                : new Rectangle(e.X - SystemInformation.DragSize.Width / 2, e.Y - SystemInformation.DragSize.Height / 2, SystemInformation.DragSize.Width, SystemInformation.DragSize.Height);
            m_Catalogue.MouseMove += Catalogue_MouseMove;
        }

        /// <summary>
        /// m_StartFile ?? "" turns a missing argument into "", so Open neither shows the dialog nor
        /// opens a file and only refreshes title and catalogue.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Opened only now: the view refreshes at the open event only once it has a window handle.
            Open(m_StartFile ?? "");
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The view is unloaded before the add-in that created it.
            m_View.Unload();
            m_Addin.EndUnload(m_Addin.BeginUnload(null, null));
            base.OnFormClosed(e);
        }

        /// <summary>
        /// A null path asks the user for a file; "" (a cancelled dialog or no start file) opens
        /// nothing. A failure in OpenProject is shown in a message box. ShowProject runs in every
        /// case, so title and catalogue match whatever project the kernel then holds.
        /// </summary>
        private void Open(string path)
        {
            if (path == null)
            {
                using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Projects (*.txt)|*.txt|All files|*.*" })
                {
                    path = dlg.ShowDialog(this) == DialogResult.OK ? dlg.FileName : "";
                }
            }
            try
            {
                if (path != "")
                {
                    m_Kernel.OpenProject(path);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            ShowProject();
        }

        private void Save()
        {
            // A null ProjectPath is taken as a project never saved, so the user picks a file;
            // cancelling returns without saving.
            string path = m_Kernel.ProjectPath;
            if (path == null)
            {
                using (SaveFileDialog dlg = new SaveFileDialog { Filter = "Projects (*.txt)|*.txt" })
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    path = dlg.FileName;
                }
            }
            // The add-in's information, fetched synchronously, is handed to SaveProject along with
            // the path.
            m_Kernel.SaveProject(path, m_Addin.EndGetInformation(m_Addin.BeginGetInformation(null, null)));
            ShowProject();
        }

        private void ShowProject()
        {
            // With an add-in name of View and a path ending in a.txt, the title reads "View -
            // a.txt"; without a path it reads "View - (new project)".
            Text = m_Addin.Name + " - " + (m_Kernel.ProjectPath == null ? "(new project)" : Path.GetFileName(m_Kernel.ProjectPath));
            m_Catalogue.Items.Clear();
            m_Catalogue.Items.AddRange(m_Kernel.Catalogue.Entries.ToArray());
        }

        private void SetLanguage(int lcid)
        {
            m_Addin.EndSetLanguage(m_Addin.BeginSetLanguage(lcid, null, null));
            m_View.SetLanguage(lcid);
            // Only 1033 and 1031 check an item; any other code would leave both unchecked.
            m_English.Checked = lcid == 1033;
            m_German.Checked = lcid == 1031;
            ShowProject();
        }

        private void StartApplication()
        {
            // Called on the GUI thread, where the add-in runs the start at once, so waiting for it is safe.
            IQuaneVelAddinKernel addin = m_Addin;
            addin.EndStartApplication(addin.BeginStartApplication(QuaneVelEnumUserinterfaceType.enmUserinterfaceType_Window, "", null, null));
        }

        /// <summary>
        /// A drag starts only while the left button is held and the pointer has left the press box.
        /// Clearing the box first allows one drag per press. The selected entry's Id is dragged,
        /// not the entry itself, and items that are not clsCatalogueNode start nothing.
        /// </summary>
        private void Catalogue_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && m_DragBox != Rectangle.Empty && !m_DragBox.Contains(e.Location))
            {
                m_DragBox = Rectangle.Empty;
                if (m_Catalogue.SelectedItem is clsCatalogueNode entry)
                {
                    m_Catalogue.DoDragDrop(entry.Id, DragDropEffects.Move | DragDropEffects.Copy);
                }
            }
        }

        [STAThread]
        private static void Main(string[] args)
        {
            // The first argument, if any, is the project to open at start.
            Application.Run(new frmMain(args.Length > 0 ? args[0] : null));
        }
    }
}
