/*
 * Drives the project view on the UI thread and checks what it shows. Every fact runs inside Ui.Run
 * and builds a Harness that hosts the view's grid over a kernel project. The facts steer the view
 * through registry values, menu handlers invoked by name, simulated mouse, key and drag input, and
 * direct kernel calls. They then compare the grid cells, the row string from Tree() and the
 * kernel's selection, clipboard and nodes. Where a change reaches the grid later, Ui.Pump runs
 * before the assertion. Harnesses built with open: false get their registry values or user role
 * set first and are opened afterwards, so the view reads those settings when it opens.
 */
using C1.Win.C1FlexGrid;
using Microsoft.Win32;
using PWHost;
using PWID.Enumerations;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PWPROJECT3.Tests
{
    public class ViewTests
    {
        [Fact]
        public void OpenRestoresTheUserLayoutFromTheRegistry() => Ui.Run(() =>
        {
            using (Harness h = new Harness(open: false))
            {
                // Each column is stored as name, width and a flag, separated by bars; the trailing
                // 0 on CHANNEL is what hides it after Open, and ADDRESS listed second becomes
                // column index 1.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(Harness.UserKey);
                key.SetValue("ColWidth", "TAG|100|1|ADDRESS|60|1|CHANNEL|40|0|");
                // Sorting ADDRESS with mode 2 orders the devices as FX1, PT1, PT2, GW1, TT1. This
                // is the same order that two header clicks on ADDRESS give in the sort fact.
                key.SetValue("ColSort", "ADDRESS;2");
                h.Open();
                Assert.Equal(1, h.Grid.Cols["ADDRESS"].Index);
                Assert.Equal(60, h.Grid.Cols["ADDRESS"].Width);
                Assert.False(h.Grid.Cols["CHANNEL"].Visible);
                Assert.Equal("HOST PC:-1 COM1:0 FX1:1 PT1:1 PT2:1 GW1:1 TT1:2", h.Tree());
            }
        });

        [Fact]
        public void AUserLayoutNotStartingWithTagGivesWayToTheMachineLayout() => Ui.Run(() =>
        {
            using (Harness h = new Harness(open: false))
            {
                // The user layout starts with CHANNEL instead of TAG, so the machine layout
                // replaces it and DEVICE becomes column 1. CHANNEL appears in neither layout that
                // is used and gets width 90, the same width the column menu restores.
                Registry.CurrentUser.CreateSubKey(Harness.UserKey).SetValue("ColWidth", "CHANNEL|10|1|");
                Registry.LocalMachine.CreateSubKey(Harness.MachineKey).SetValue("ColWidth", "TAG|90|1|DEVICE|80|1|");
                h.Open();
                Assert.Equal(1, h.Grid.Cols["DEVICE"].Index);
                Assert.Equal(90, h.Grid.Cols["CHANNEL"].Width);
            }
        });

        [Fact]
        public void TheTreeShowsEachVisibleNodeWithItsColumns() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // The default order differs from the restored one: GW1 and TT1 come before PT1 and
                // PT2.
                Assert.Equal("HOST PC:-1 COM1:0 FX1:1 GW1:1 TT1:2 PT1:1 PT2:1", h.Tree());
                int pt1 = h.Row("PT1"), pt2 = h.Row("PT2");
                // ADDRESS holds the text "10" and ADDRESSSORT the integer 10, so sorting on the
                // hidden key is numeric and not by text.
                Assert.Equal(new object[] { "Master", "10", 10, "DEV DTM", "Device", 1, 1, 2 },
                    new[] { "CHANNEL", "ADDRESS", "ADDRESSSORT", "DEVICEDTM", "DEVICE", "DATACHANGEDSORT", "DEVICECHANGEDSORT", "CONNECTEDSORT" }.Select(c => h.Grid[pt1, c]));
                Assert.True(h.Grid.Rows[pt1].Style.Font.Bold);
                Assert.False(h.Grid.Rows[pt2].Style.Font.Bold);
                // A top-level communication row shows an empty CHANNEL cell.
                Assert.Equal("", h.Grid[h.Row("COM1"), "CHANNEL"]);
                Assert.Equal((int) QuaneVelEnumDiagnosisState.Failure, h.Grid[pt2, "STATUSSORT"]);
                Assert.Equal(2, h.Grid[pt2, "DEVICECHANGEDSORT"]);
                Assert.Equal(new DateTime(2024, 5, 14, 9, 31, 7).ToShortDateString() + " " + new DateTime(2024, 5, 14, 9, 31, 7).ToLongTimeString(), h.Grid[pt2, "TIMESTAMP"]);
            }
        });

        [Fact]
        public void TheHeaderMenuSwitchesBetweenTreeAndTable() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // Calling the handler once switches to the table, where the HOST PC row is gone
                // and every row's number becomes 0; a second call brings the tree back unchanged.
                Ui.Call(h.View, "mnHeaderTableView_Click", h.View, EventArgs.Empty);
                Assert.Equal("COM1:0 FX1:0 GW1:0 TT1:0 PT1:0 PT2:0", h.Tree());
                Ui.Call(h.View, "mnHeaderTableView_Click", h.View, EventArgs.Empty);
                Assert.Equal("HOST PC:-1 COM1:0 FX1:1 GW1:1 TT1:2 PT1:1 PT2:1", h.Tree());
            }
        });

        [Fact]
        public void TheHeaderMenuHidesAndShowsColumns() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // The handler is given a menu item as its sender, and item 4 of this menu maps to
                // the CHANNEL column. The other items only fill the positions before and after it.
                ContextMenu menu = new ContextMenu(Enumerable.Range(0, 10).Select(i => new MenuItem(i.ToString())).ToArray());
                Ui.Call(h.View, "mnHeaderColumn_Click", menu.MenuItems[4], EventArgs.Empty);
                Assert.False(h.Grid.Cols["CHANNEL"].Visible);
                // Shrinking the hidden column to width 1 shows that showing it again resets the
                // width to 90 and does not keep the last width.
                h.Grid.Cols["CHANNEL"].Width = 1;
                Ui.Call(h.View, "mnHeaderColumn_Click", menu.MenuItems[4], EventArgs.Empty);
                Assert.True(h.Grid.Cols["CHANNEL"].Visible);
                Assert.Equal(90, h.Grid.Cols["CHANNEL"].Width);
            }
        });

        [Fact]
        public void AHeaderClickSortsDevicesByTheAddressKeyAndTheSortIsKept() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // Row 0 is the header row, so this is the ADDRESS header cell; the first click
                // gives GW1, TT1, PT2, PT1, FX1 and the second gives the reverse device order.
                Point header = h.Cell(0, "ADDRESS");
                h.Mouse("MouseDown", MouseButtons.Left, header);
                Assert.Equal("HOST PC:-1 COM1:0 GW1:1 TT1:2 PT2:1 PT1:1 FX1:1", h.Tree());
                h.Mouse("MouseDown", MouseButtons.Left, header);
                Assert.Equal("HOST PC:-1 COM1:0 FX1:1 PT1:1 PT2:1 GW1:1 TT1:2", h.Tree());
                // An empty transaction followed by pumping makes the view refresh, and the
                // assertion proves the header sort survives that refresh.
                h.Kernel.Transaction(() => { });
                Ui.Pump();
                Assert.Equal("HOST PC:-1 COM1:0 FX1:1 PT1:1 PT2:1 GW1:1 TT1:2", h.Tree());
            }
        });

        [Fact]
        public void ClosingStoresTheLayoutAndTheProfileRestoresCollapsedNodes() => Ui.Run(() =>
        {
            // The profile is newline-separated key=value text; COLLAPSED lists node ids, and N2 is
            // the node shown as GW1, so only that row starts collapsed.
            using (Harness h = new Harness("VIEWMODE=TREEVIEW\nColSort=ADDRESS;2\nCOLLAPSED=N2;\n"))
            {
                Assert.False(h.Grid.Rows[h.Row("GW1")].Node.Expanded);
                Assert.True(h.Grid.Rows[h.Row("COM1")].Node.Expanded);
                Assert.Contains("COLLAPSED=N2;\n", h.View.GetProfileInformation());
                ((PWID.Interfaces.IQuaneVelControl) h.View).Unload();
                RegistryKey key = Registry.CurrentUser.OpenSubKey(Harness.UserKey);
                Assert.StartsWith("TAG|150|1|DATACHANGED|20|1|", (string) key.GetValue("ColWidth"));
                Assert.Equal("ADDRESS;2", key.GetValue("ColSort"));
            }
        });

        [Fact]
        public void NodeChangesAreFollowedInTheirRows() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // N5 is the node shown as PT2; after its tag changes the row has to be found under
                // the new tag PT9.
                clsProjectNode pt2 = h.Node("N5");
                pt2.Caption = "Renamed";
                pt2.Tagname = "PT9";
                pt2.Address = "x";
                pt2.OnlineState = QuaneVelEnumNodeOnlineState.CONNECTED_ONLINE;
                pt2.ChangeState = QuaneVelEnumNodeChangeState.ChangedNotDownloaded;
                pt2.DeviceChangeState = QuaneVelEnumDeviceChangeState.NotChanged;
                pt2.SetDiagnosis(QuaneVelEnumDiagnosisState.Maintenance, DateTime.MinValue);
                int row = h.Row("PT9");
                // The text "x" is not a number, so ADDRESSSORT becomes -1; a minimum-value
                // diagnosis time leaves TIMESTAMP empty.
                Assert.Equal(new object[] { "Renamed", "x", -1, 3, 1, 0, 1, "" },
                    new[] { "DEVICE", "ADDRESS", "ADDRESSSORT", "CONNECTEDSORT", "DATACHANGEDSORT", "DEVICECHANGEDSORT", "STATUSSORT", "TIMESTAMP" }.Select(c => h.Grid[row, c]));
                Assert.True(h.Grid.Rows[row].Style.Font.Bold);
                // Eleven digits exceed the int range, so the sort key is -1 here as well, the same
                // as for non-numeric text.
                pt2.Address = "99999999999";
                Assert.Equal(-1, h.Grid[row, "ADDRESSSORT"]);
            }
        });

        [Fact]
        public void AddRemoveMoveTransactionsAndNewProjectsAreFollowed() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // The added HART device appears under GW1 at the depth of TT1, and the new row
                // becomes the grid's selected row.
                h.Kernel.UserInterface.ProjectAddCatalogueNode("", h.Node("N2"), h.Kernel.Catalogue.Find("HDEV"));
                Assert.Equal("HOST PC:-1 COM1:0 FX1:1 GW1:1 TT1:2 Hart_device_1:2 PT1:1 PT2:1", h.Tree());
                Assert.Equal(h.Row("Hart_device_1"), h.Grid.RowSel);
                // Removing N2 takes GW1 and its child TT1 out of the tree; moving N5 under N4 puts
                // PT2 one level deeper.
                h.Kernel.Project.BeginRemoveProjectNode("", "N2", null, null);
                h.Node("N5").Parent = h.Node("N4");
                Ui.Pump();
                Assert.Equal("HOST PC:-1 COM1:0 FX1:1 PT1:1 PT2:2", h.Tree());
                h.Kernel.StartTransaction();
                // A node added inside an open transaction gets no row until EndTransaction has run
                // and the queue is pumped; Row returns -1 for a missing tag.
                h.Kernel.UserInterface.ProjectAddCatalogueNode("", null, h.Kernel.Catalogue.Find("COM"));
                Assert.Equal(-1, h.Row("Master_1"));
                h.Kernel.EndTransaction();
                Ui.Pump();
                Assert.EndsWith("PT2:2 Master_1:0", h.Tree());
                // A new project leaves only the host row.
                h.Kernel.NewProject();
                Ui.Pump();
                Assert.Equal("HOST PC:-1", h.Tree());
            }
        });

        [Fact]
        public void SelectionGoesBothWays() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // Clicking a row sets both the kernel's project selection and its plant selection
                // to that node; clicking row 1, the host row, clears the project selection.
                h.Click(h.Row("PT1"));
                Assert.Equal("N4", h.Kernel.SelectedProjectNode.Id);
                Assert.Equal("N4", h.Kernel.SelectedPlantNode.ProjectNode.Id);
                h.Click(1);
                Assert.Null(h.Kernel.SelectedProjectNode);
                // Selection also flows the other way: selecting N5 in the kernel moves the grid's
                // row selection to PT2.
                h.Select("N5");
                Assert.Equal(h.Row("PT2"), h.Grid.RowSel);
            }
        });

        [Fact]
        public void TagsAreRenamedInPlaceAndARefusedTagStays() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // Two single clicks are followed by a pump longer than two double-click times. The
                // second click on the already selected cell opens the editor once that time has
                // passed, without counting as a double click.
                h.Click(h.Row("PT1"), "TAG");
                h.Click(h.Row("PT1"), "TAG");
                Ui.Pump(2 * SystemInformation.DoubleClickTime + 300);
                Assert.True(h.Grid.Editor != null && h.Grid.Editor.Visible);
                h.Grid.Editor.Text = "PT7";
                h.Grid.FinishEditing(false);
                Assert.Equal("PT7", h.Node("N4").Tagname);
                h.Key(Keys.F2);
                // An empty tag is refused: the node keeps PT7 and the cell shows PT7 again.
                h.Grid.Editor.Text = "";
                h.Grid.FinishEditing(false);
                Assert.Equal("PT7", h.Node("N4").Tagname);
                Assert.Equal("PT7", h.Grid[h.Row("PT7"), "TAG"]);
            }
            using (Harness h = new Harness(open: false))
            {
                // With the NormalUser role, F2 opens no editor.
                h.Kernel.UserRole = QuaneVelEnumPluginUserLevel.NormalUser;
                h.Open();
                h.Click(h.Row("PT1"), "TAG");
                h.Key(Keys.F2);
                Assert.False(h.Grid.Editor != null && h.Grid.Editor.Visible);
            }
        });

        [Fact]
        public void DeleteAsksAndRemovesButNotConnectedNodes() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                h.Click(h.Row("PT2"));
                h.Key(Keys.Delete);
                Assert.Null(h.Node("N5"));
                // Deleting PT2 asks with the device's name and removes the node; deleting PT1 is
                // refused with a message, and deleting FX1 neither removes it nor adds a message,
                // so three messages remain.
                Assert.Equal("Remove node <Device>?", h.Messages[0]);
                h.Click(h.Row("PT1"));
                h.Key(Keys.Delete);
                Assert.NotNull(h.Node("N4"));
                Assert.StartsWith("It is not possible to remove devices", h.Messages[2]);
                h.Click(h.Row("FX1"));
                h.Key(Keys.Delete);
                Assert.NotNull(h.Node("N7"));
                Assert.Equal(3, h.Messages.Count);
            }
        });

        [Fact]
        public void BelowMaintenanceTheKeysDoNothing() => Ui.Run(() =>
        {
            using (Harness h = new Harness(open: false))
            {
                // With the CriticalUser role, Delete and Ctrl+C change nothing: the node stays and
                // the clipboard stays empty.
                h.Kernel.UserRole = QuaneVelEnumPluginUserLevel.CriticalUser;
                h.Open();
                h.Click(h.Row("PT2"));
                h.Key(Keys.Delete);
                h.Key(Keys.Control | Keys.C);
                Assert.NotNull(h.Node("N5"));
                Assert.Empty(h.Kernel.ClipboardNodes);
            }
        });

        [Fact]
        public void CopyCutAndPasteGoThroughTheClipboard() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                h.Click(h.Row("PT2"));
                // Cut removes the node without asking; the pasted copy lands two rows below GW1,
                // after its child TT1.
                h.Key(Keys.Control | Keys.X);
                Assert.Null(h.Node("N5"));
                Assert.Empty(h.Messages);
                h.Click(h.Row("GW1"));
                h.Key(Keys.Control | Keys.V);
                Assert.Equal(h.Row("GW1") + 2, h.Row("Device_1"));
                // After GW1's node type is set to PLUGIN, copying it puts exactly one node on the
                // clipboard.
                h.Node("N2").NodeTyp = QuaneVelEnumProjectNodeTyp.PLUGIN;
                h.Click(h.Row("GW1"));
                h.Key(Keys.Control | Keys.C);
                Assert.Single(h.Kernel.ClipboardNodes);
            }
        });

        /// <summary>
        /// Builds text drag data positioned at the screen point of the row's DEVICE cell and raises
        /// the grid's protected drag handler. It returns the Effect the view set: Move when the
        /// drop is accepted, None when it is refused.
        /// </summary>
        private static DragDropEffects Drag(Harness h, string what, int row, bool drop = false)
        {
            Point p = h.Grid.PointToScreen(h.Cell(row, "DEVICE"));
            DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.Text, what), 0, p.X, p.Y, DragDropEffects.All, DragDropEffects.None);
            Ui.Call(h.Grid, drop ? "OnDragDrop" : "OnDragOver", e);
            return e.Effect;
        }

        [Fact]
        public void DropsAreTakenWhereTheProtocolsFit() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // The HDEV entry fits under GW1 but not under COM1, DEV does not fit under PT1,
                // and COM does not fit under GW1. On the host row, only COM is accepted.
                Assert.Equal(DragDropEffects.Move, Drag(h, "HDEV", h.Row("GW1")));
                Assert.Equal(DragDropEffects.None, Drag(h, "HDEV", h.Row("COM1")));
                Assert.Equal(DragDropEffects.None, Drag(h, "DEV", h.Row("PT1")));
                Assert.Equal(DragDropEffects.None, Drag(h, "COM", h.Row("GW1")));
                Assert.Equal(DragDropEffects.None, Drag(h, "DEV", 1));
                Assert.Equal(DragDropEffects.Move, Drag(h, "COM", 1));
                Drag(h, "HDEV", h.Row("GW1"), true);
                Assert.Equal(h.Row("GW1") + 2, h.Row("Hart_device_1"));
                // A clipboard node id works as drag data too, so dropping the copied N1 on the
                // host row adds Master_1.
                h.Kernel.UserInterface.ClipboardAddProjectNode("", h.Node("N1"));
                Drag(h, h.Kernel.ClipboardNodes[0].Id, 1, true);
                Assert.True(h.Row("Master_1") > 0);
            }
        });

        [Fact]
        public void ADoubleClickOpensTheNodeAndThenShowsTheViewAgain() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                h.Click(h.Row("PT1"));
                // The single click selects PT1 before the double click. After a short pump there
                // is exactly one property form, it shows N4, and the view has the focus back.
                h.Click(h.Row("PT1"), clicks: 2);
                Ui.Pump(300);
                Form props = h.Kernel.UserInterface.WindowCollection.OfType<clsWindow>().Select(w => w.Control).OfType<Form>().Single();
                Assert.Same(h.Node("N4"), ((PropertyGrid) props.Controls[0]).SelectedObject);
                Assert.True(h.View.ContainsFocus);
                props.Close();
            }
        });

        [Fact]
        public void TheViewIsShownAgainWhicheverOfRequestAndLoadComesFirst() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // A load for a different id than the request is remembered in
                // m_OnShowProjNodeWndId. A later matching request clears it, whichever of the two
                // came first.
                h.Addin.ReactivateProjectView("a");
                h.Kernel.UserInterface.RaiseWindowLoad("b");
                Assert.Equal("b", Ui.Field<string>(h.Addin, "m_OnShowProjNodeWndId"));
                h.Addin.ReactivateProjectView("b");
                Assert.Equal("", Ui.Field<string>(h.Addin, "m_OnShowProjNodeWndId"));
                h.Kernel.UserInterface.RaiseWindowLoad("c");
                Assert.Equal("c", Ui.Field<string>(h.Addin, "m_OnShowProjNodeWndId"));
                h.Addin.ReactivateProjectView("c");
                Assert.Equal("", Ui.Field<string>(h.Addin, "m_ShowProjNodeWndId"));
            }
        });

        [Fact]
        public void ARightClickOnARowOpensTheNodesDeviceMenu() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // The right click on PT2's DEVICE cell opens the kernel's device menu; its first
                // item sets N5 to CONNECTED, and the row then turns bold.
                h.Mouse("MouseDown", MouseButtons.Right, h.Cell(h.Row("PT2"), "DEVICE"));
                // The menu runs its own loop: the click, and closing it through Mono's menu tracker, are queued behind it.
                h.Form.BeginInvoke((MethodInvoker) (() =>
                {
                    ContextMenu menu = h.Kernel.UserInterface.DeviceMenu;
                    menu.MenuItems[0].PerformClick();
                    object tracker = typeof(Menu).GetField("tracker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
                    Ui.Call(tracker, "Deactivate");
                }));
                Ui.Pump();
                Assert.Equal(QuaneVelEnumNodeOnlineState.CONNECTED, h.Node("N5").OnlineState);
                Assert.True(h.Grid.Rows[h.Row("PT2")].Style.Font.Bold);
            }
        });

        [Fact]
        public void TooltipsNameTheHeaderTheDeviceAndTheDiagnosis() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // The header tooltip names the column, a device cell names the device, and the
                // status cell joins the diagnosis with the row's TIMESTAMP text.
                ToolTip tip = Ui.Field<ToolTip>(h.View, "ToolTip");
                h.Mouse("MouseMove", MouseButtons.None, h.Cell(0, "TAG"));
                Assert.Equal("Device tag", tip.GetToolTip(h.Grid));
                h.Mouse("MouseMove", MouseButtons.None, h.Cell(h.Row("PT2"), "ADDRESS"));
                Assert.Equal("Device", tip.GetToolTip(h.Grid));
                h.Mouse("MouseMove", MouseButtons.None, h.Cell(h.Row("PT2"), "STATUS"));
                Assert.Equal("Failure - " + h.Grid[h.Row("PT2"), "TIMESTAMP"], tip.GetToolTip(h.Grid));
            }
        });

        [Fact]
        public void TheViewTakesItsTextsFromTheLanguageFile() => Ui.Run(() =>
        {
            // The language text gives the view's section and keys, which replace the header text,
            // the host caption, the tooltips and the table menu caption.
            Harness.WithLanguage("[ctrlProjectView]\nHostPc=RECHNER\ngridData0=Kennung\nHeaderTooltip0=Geraetekennung\nTableView=&Tabelle\n", () =>
            {
                using (Harness h = new Harness())
                {
                    ((PWID.Interfaces.IQuaneVelControl) h.View).SetLanguage(1031);
                    Assert.Equal("Kennung", h.Grid[0, "TAG"]);
                    Assert.Equal("RECHNER", h.Grid[1, "TAG"]);
                    Assert.Equal("Geraetekennung", Ui.Field<string[]>(h.View, "m_HeaderToolTip")[0]);
                    Assert.Equal("&Tabelle", Ui.Field<string>(h.View, "m_TableViewStr"));
                    // In table view there is no host row, so row 1 shows COM1 after the language
                    // is applied again.
                    Ui.Call(h.View, "mnHeaderTableView_Click", h.View, EventArgs.Empty);
                    ((PWID.Interfaces.IQuaneVelControl) h.View).SetLanguage(1031);
                    Assert.Equal("COM1", h.Grid[1, "TAG"]);
                }
            });
        });

        [Fact]
        public void TheSelectionColoursFollowTheFocus() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                // Entering the grid gives its highlight the system Highlight colour, and leaving
                // it switches the highlight to the Control colour.
                Ui.Call(h.Grid, "OnEnter", EventArgs.Empty);
                Assert.Equal(SystemColors.Highlight, h.Grid.Styles.Highlight.BackColor);
                Ui.Call(h.Grid, "OnLeave", EventArgs.Empty);
                Assert.Equal(SystemColors.Control, h.Grid.Styles.Highlight.BackColor);
            }
        });
    }
}
