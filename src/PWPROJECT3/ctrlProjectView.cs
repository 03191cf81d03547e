/*
 * Shows the project's nodes in a C1FlexGrid, either as a tree under a host PC root row or as a
 * flat table, and keeps the grid in step with the project model through events. OnInitialized
 * subscribes to the project, action and diagnosis events, restores column layout and sort from the
 * registry, and calls TransactionRefresh, which applies the profile text and rebuilds every row
 * through FillProjectview and AddRowData. Per-node events find their row by the id held in the
 * NODEID column and rewrite single cells, while add, remove, move and visible events insert or
 * delete rows. m_TransactionCount defers row-level updates while a transaction or project open
 * runs and triggers one full refill when it drops back to zero. m_ChangeTrigger stops selection
 * and collapse changes made by the code itself from being echoed back into the model. Dispose
 * detaches the handlers and writes column layout and sort order back to the current user's
 * registry key.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.Collections;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using C1.Win.C1FlexGrid;
using Microsoft.Win32;
using PWUtil5;
using PWID.Interfaces;
using PWID.Enumerations;
using PWID.Classes;
using PWID.EventArgs;
using PWCommon;

namespace PWPROJECT3
{
	/// <summary>
	/// Lifecycle comes from ctrlPWBase through the OnInitialized, OnUnload and OnLanguage
	/// overrides. Grid row 0 is the header; in tree view row 1 is the host PC root and project rows
	/// follow it, while in table view project rows start at row 1.
	/// </summary>
	public class ctrlProjectView : ctrlPWBase
	{
		/// <summary>
		/// Stored in the TYPE column of each data row: EMPTYROOT marks the host PC root row, and
		/// PROJECTNODE marks every row whose NODEID cell holds a project node id.
		/// </summary>
		private enum NODETYPE
		{
			EMPTYROOT = 0, PROJECTNODE
		}

		/// <summary>
		/// Guards m_ChangeTrigger, m_TransactionCount, m_RefreshCallbacks and the row insertion in
		/// AddRowData, because model events can arrive on threads other than the UI thread.
		/// </summary>
		private object m_LockObject = new object();

		// data references
		private const string CCOL_TAG = "TAG";
		/// <summary>
		/// Cells are addressed by these column names, not by position, so lookups still work after
		/// the user drags columns into a new order; each name must exist in the ColumnInfo loaded
		/// from resources.
		/// </summary>
		private const string CCOL_DATACHANGED = "DATACHANGED";
		private const string CCOL_DEVICECHANGED = "DEVICECHANGED";
		private const string CCOL_CONNECTED = "CONNECTED";
		private const string CCOL_CHANNEL = "CHANNEL";
		private const string CCOL_ADDRESS = "ADDRESS";
		private const string CCOL_DEVICEDTM = "DEVICEDTM";
		private const string CCOL_DEVICE = "DEVICE";
		private const string CCOL_TYPE = "TYPE";
		private const string CCOL_NODEID = "NODEID";
		/// <summary>
		/// Hidden rank columns: the visible DATACHANGED, DEVICECHANGED, CONNECTED and STATUS
		/// columns show only images, and ADDRESS holds text, so GetSortColumn redirects sorting to
		/// these numeric keys.
		/// </summary>
		private const string CCOL_DATACHANGEDSORT = "DATACHANGEDSORT";
		private const string CCOL_DEVICECHANGEDSORT = "DEVICECHANGEDSORT";
		private const string CCOL_CONNECTEDSORT = "CONNECTEDSORT";
		private const string CCOL_ADDRESSSORT = "ADDRESSSORT";
		private const string CCOL_STATUS = "STATUS";
		private const string CCOL_TIMESTAMP = "TIMESTAMP";
		private const string CCOL_STATUSSORT = "STATUSSORT";

		/// <summary>
		/// Ids used as indexes into m_HeaderToolTip, as suffixes of the language keys, and as
		/// positions of the header context menu items; they are not live grid column indexes, which
		/// change when the user reorders columns.
		/// </summary>
		private const int CCOL_ID_TAG = 0;
		private const int CCOL_ID_DATACHANGED = 1;
		private const int CCOL_ID_DEVICECHANGED = 2;
		private const int CCOL_ID_CONNECTED = 3;
		private const int CCOL_ID_CHANNEL = 4;
		private const int CCOL_ID_ADDRESS = 5;
		private const int CCOL_ID_STATUS = 6;
		private const int CCOL_ID_TIMESTAMP = 7;
		private const int CCOL_ID_DEVICEDTM = 8;
		private const int CCOL_ID_DEVICE = 9;

		/// <summary>
		/// OFFLINE and NORMAL resolve to the same named grid style; ONLINE is applied to a whole
		/// connected row and ONLINEHIGHLIGHT only to its CONNECTED cell.
		/// </summary>
		private const string CSTYLE_OFFLINE = "NORMAL";
		private const string CSTYLE_NORMAL = "NORMAL";
		private const string CSTYLE_ONLINE = "ONLINE";
		private const string CSTYLE_ONLINEHIGHLIGHT = "ONLINEHIGHLIGHT";

		/// <summary>
		/// Indexes into imglstData, which InitializeComponent fills with thirteen images (0 to 12);
		/// UpdateRowIcon removes any image it adds again so these indexes stay valid.
		/// </summary>
		private const int CIMG_ROOTNODE = 0;
		private const int CIMG_DATACHANGED = 1;
		private const int CIMG_DEVICECHANGED = 2;
		private const int CIMG_CONNECT = 3;
		private const int CIMG_EMPTY = 4;
		private const int CIMG_CONNECTED = 5;
		private const int CIMG_NOTCONNECTED = 6;
		private const int CIMG_CHANGED = 7;
		private const int CIMG_COMMUNICATION = 8;
		private const int CIMG_GATEWAY = 9;
		private const int CIMG_DEVICE = 10;
		private const int CIMG_UNKNOWN = 11;
		private const int CIMG_CONNECTEDONLINE = 12;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox txtEditor;
		private System.Windows.Forms.ToolTip ToolTip;
		private System.Windows.Forms.ImageList imglstData;
		private C1.Win.C1FlexGrid.C1FlexGrid gridData;

		/// <summary>
		/// Nesting counter behind ChangeBlocked; while it is above zero, RowColChange and
		/// BeforeCollapse do not push anything to the model.
		/// </summary>
		private int m_ChangeTrigger;
		/// <summary>
		/// Set in OnInitialized; Dispose swaps it to null under a lock, so only the first Dispose
		/// call detaches handlers and writes the registry.
		/// </summary>
		private clsAddin m_Source;
		private clsControlLanguageHelper m_Language;
		/// <summary>
		/// Localized captions for the two view-mode items in the header context menu, filled by
		/// SetLanguage.
		/// </summary>
		private string m_TableViewStr;
		private string m_TreeViewStr;
		/// <summary>
		/// Snapshot of column names and widths as loaded from resources, taken in OnInitialized
		/// before any saved layout is applied; used for header tooltips and to restore a width when
		/// a hidden column is shown again.
		/// </summary>
		private string[] m_ColName;
		private int[] m_ColDefSize;
		/// <summary>
		/// Set when a new project arrives during a transaction, so the refill after the transaction
		/// also subscribes the node handlers; consumed in TriggerTransactionRefresh.
		/// </summary>
		private bool m_RefreshCallbacks;
		/// <summary>
		/// Count of open transactions, raised by the transaction-start and before-open events and
		/// lowered by EndTransaction; while above zero, row inserts, removals, icon and visibility
		/// updates are skipped and a full refill follows.
		/// </summary>
		private int m_TransactionCount;
		/// <summary>
		/// False means tree view with a host PC root row; true means flat table view without a root
		/// row.
		/// </summary>
		private bool m_TableView;
		/// <summary>
		/// Rectangle of the system drag size centred on the last left-button press; a drag starts
		/// only once the mouse leaves it, and Rectangle.Empty means no drag is armed.
		/// </summary>
		private System.Drawing.Rectangle m_DragBox;
		private MouseButtons m_LastMouseButton;
		/// <summary>
		/// Row under the previous mouse press, updated for every button; a second left click on the
		/// same row can arm tag editing, and a double-click edits this row.
		/// </summary>
		private int m_LastClickedRow;

		/// <summary>
		/// Placeholder until SetLanguage loads the localized host PC caption; MouseMove compares
		/// TAG cells against it to recognise the root row.
		/// </summary>
		private string m_HostPcStr = "##HOST PC##";
		/// <summary>
		/// One tooltip per CCOL_ID_ value (ten entries); the length also bounds the header menu
		/// loop and the id switch in SetLanguage.
		/// </summary>
		private string[] m_HeaderToolTip = new string[10];
		/// <summary>
		/// Empty until OnInitialized reads the saved sort and falls back to TAG; FillProjectview
		/// looks it up with Cols[name], so it must always name an existing column.
		/// </summary>
		private string m_SortColumnName = "";
		private SortFlags m_SortOrder = SortFlags.Ascending;
		/// <summary>
		/// Filled in OnInitialized from the user role: [0] ReadOnly, [1] NormalUser, [2]
		/// CriticalUser, [3] Maintenance, [4] Supervisor or higher. Index 2 gates tag editing,
		/// index 3 gates delete, copy, cut, paste and dragging.
		/// </summary>
		private bool[] m_UserFlags = new bool[5];

		public ctrlProjectView() : base()
		{
			this.InitializeComponent();
			try
			{
				// Replaces the NORMAL font with Tahoma at the same size and derives bold fonts for
				// both online styles from it; any exception is swallowed and the fonts from
				// resources stay in place.
				this.gridData.Styles[CSTYLE_NORMAL].Font = new System.Drawing.Font("Tahoma", gridData.Styles[CSTYLE_NORMAL].Font.Size);

				this.gridData.Styles[CSTYLE_ONLINE].Font = new System.Drawing.Font(gridData.Styles[CSTYLE_NORMAL].Font, System.Drawing.FontStyle.Bold);
				this.gridData.Styles[CSTYLE_ONLINEHIGHLIGHT].Font = new System.Drawing.Font(gridData.Styles[CSTYLE_NORMAL].Font, System.Drawing.FontStyle.Bold);
			}
			catch
			{

			}
			// Called before the grid ever has focus, so the original Highlight style is captured
			// here and the inactive look is applied from the start.
			this.ChangeHighlightStyle(false);
			// Single-shot timer for slow-click renaming: the interval is twice the double-click
			// time (500 ms gives 1000 ms), so a real double-click clears m_StartRowEditor before
			// the timer fires. Elapsed runs on a pool thread, so the handler marshals to the UI
			// thread.
			this.m_EditTimer = new System.Timers.Timer();
			this.m_EditTimer.Interval = (2 * SystemInformation.DoubleClickTime);
			this.m_EditTimer.AutoReset = false;
			this.m_EditTimer.Elapsed += new ElapsedEventHandler(m_EditTimer_Elapsed);
		}

		private bool ChangeBlocked
		{
			get
			{
				return (this.m_ChangeTrigger > 0);
			}
		}

		/// <summary>
		/// The decrement is clamped at zero, so an unpaired reset cannot leave the counter negative
		/// and block a later SetChangedBlocked.
		/// </summary>
		private void ResetChangedBlocked()
		{
			lock (this.m_LockObject)
			{
				this.m_ChangeTrigger--;
				if (this.m_ChangeTrigger < 0)
				{
					this.m_ChangeTrigger = 0;
				}
			}
		}

		/// <summary>
		/// Calls must be paired with ResetChangedBlocked; every caller in this class resets the
		/// counter on its normal exit path.
		/// </summary>
		private void SetChangedBlocked()
		{
			lock (this.m_LockObject)
			{
				this.m_ChangeTrigger++;
			}
		}

		/// <summary>
		/// Only the first call, while m_Source is still set and disposing is true, detaches every
		/// model and node handler and saves the layout. The grid and timer are released on every
		/// call, and m_EditTimer is then set to null.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			clsAddin ldAddin = null;

			lock (this)
			{
				ldAddin = this.m_Source;
				this.m_Source = null;
			}
			if (ldAddin != null)
			{
				if (disposing)
				{
					// Undoes the SetProfileInfoInterface(this) call made in OnInitialized.
					ldAddin.SetProfileInfoInterface(null);

					ldAddin.ProjectViewWndId = "";

					if (ldAddin.PWBO != null)
					{
						ldAddin.PWBO.TransactionEndEvent -= this.PWBO_TransactionEndEvent;
						ldAddin.PWBO.TransactionStartEvent -= this.PWBO_TransactionStartEvent;
						ldAddin.PWBO.SetSelectedProjectNodeEvent -= this.PWBO_SetSelectedProjectNodeEvent;

						ldAddin.PWBO.Project.RemoveProjectNodeEvent -= this.Project_RemoveProjectNodeEvent;
						ldAddin.PWBO.Project.AddProjectNodeEvent -= this.Project_AddProjectNodeEvent;
						ldAddin.PWBO.Project.MoveProjectNodeEvent -= this.Project_MoveProjectNodeEvent;

						ldAddin.PWBO.Action.BeforeOpenProjectEvent -= this.Action_BeforeOpenProjectEvent;
						ldAddin.PWBO.Action.OpenProjectEvent -= this.Action_OpenProjectEvent;
						ldAddin.PWBO.Action.NewProjectEvent -= this.QuaneVelAction_NewProjectEvent;

						ldAddin.PWBO.Diagnosis.ProjectNodeDiagnosisUpdateEvent -= this.Diagnosis_ProjectNodeDiagnosisUpdateEvent;

						if (ldAddin.PWBO.Project != null)
						{
							ldAddin.PWBO.Project.RemoveProjectNodeEvent -= this.Project_RemoveProjectNodeEvent;
							ldAddin.PWBO.Project.AddProjectNodeEvent -= this.Project_AddProjectNodeEvent;
							ldAddin.PWBO.Project.MoveProjectNodeEvent -= this.Project_MoveProjectNodeEvent;

							// Detaches from every node still in the project; the handlers were
							// attached by FillProjectview or by the add-node event.
							foreach (IQuaneVelProjectNode pn in ldAddin.PWBO.Project.Collection)
							{
								pn.IconEvent -= this.ProjectNode_IconEvent;
								pn.VisibleEvent -= this.ProjectNode_VisibleEvent;
								pn.CaptionEvent -= this.ProjectNode_CaptionEvent;
								pn.OnlineStateEvent -= this.ProjectNode_OnlineStateEvent;
								pn.ChangeStateEvent -= this.ProjectNode_ChangeStateEvent;
								pn.DeviceChangeStateEvent -= this.ProjectNode_DeviceChangeStateEvent;
								pn.AddressEvent -= this.ProjectNode_AddressEvent;
								pn.TagnameEvent -= this.ProjectNode_TagnameEvent;
							}
						}
					}
					// Same format as the ColWidth entry of GetProfileInformation, one
					// "name|width|visible|" triple per column in current display order, e.g.
					// "TAG|120|1|ADDRESS|60|0|", read back by SetGridLayout in OnInitialized.
					string regvalue = "";
					for (int i = 0; i < this.gridData.Cols.Count; i++)
					{
						regvalue = regvalue + this.gridData.Cols[i].Name + "|" +
						         this.gridData.Cols[i].Width.ToString() + "|" +
						         (this.gridData.Cols[i].Visible ? "1" : "0") + "|";
					}
					clsRegistry.SetRegValue(Registry.CurrentUser, Consts.CREGPATH_CURRENTUSER,
						Consts.CCLASSID_ADDIN, Consts.CREGPROJECTVIEW_COLWIDTH, regvalue);
					// Sort is stored as "<column name>;<SortFlags as integer>" and parsed back in
					// OnInitialized.
					regvalue = this.m_SortColumnName + ";" + ((int)this.m_SortOrder).ToString();
					clsRegistry.SetRegValue(Registry.CurrentUser, Consts.CREGPATH_CURRENTUSER,
						Consts.CCLASSID_ADDIN, Consts.CREGPROJECTVIEW_COLSORT, regvalue);
				}
			}
			if (this.components != null)
			{
				this.components.Dispose();
			}
			if (this.m_EditTimer != null)
			{
				this.m_EditTimer.Dispose();
			}
			this.m_Language = null;
			this.m_EditTimer = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer setup: an image list with thirteen images indexed by the CIMG_ constants, a
		/// grid with only the header row, row selection, the tree drawn in column 0, and manual
		/// drop mode so the DragOver and DragDrop handlers decide what happens. The hidden
		/// txtEditor becomes each row's editor in AddRowData.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ctrlProjectView));
			this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.imglstData = new System.Windows.Forms.ImageList(this.components);
			this.gridData = new C1.Win.C1FlexGrid.C1FlexGrid();
			this.txtEditor = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.gridData)).BeginInit();
			this.SuspendLayout();
			// 
			// imglstData
			// 
			this.imglstData.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglstData.ImageStream")));
			this.imglstData.TransparentColor = System.Drawing.Color.Transparent;
			this.imglstData.Images.SetKeyName(0, "");
			this.imglstData.Images.SetKeyName(1, "");
			this.imglstData.Images.SetKeyName(2, "");
			this.imglstData.Images.SetKeyName(3, "");
			this.imglstData.Images.SetKeyName(4, "");
			this.imglstData.Images.SetKeyName(5, "");
			this.imglstData.Images.SetKeyName(6, "");
			this.imglstData.Images.SetKeyName(7, "");
			this.imglstData.Images.SetKeyName(8, "");
			this.imglstData.Images.SetKeyName(9, "");
			this.imglstData.Images.SetKeyName(10, "");
			this.imglstData.Images.SetKeyName(11, "");
			this.imglstData.Images.SetKeyName(12, "");
			// 
			// gridData
			// 
			this.gridData.AllowDragging = C1.Win.C1FlexGrid.AllowDraggingEnum.Both;
			this.gridData.ColumnInfo = resources.GetString("gridData.ColumnInfo");
			this.gridData.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridData.DropMode = C1.Win.C1FlexGrid.DropModeEnum.Manual;
			this.gridData.ExtendLastCol = true;
			this.gridData.FocusRect = C1.Win.C1FlexGrid.FocusRectEnum.None;
			this.gridData.Location = new System.Drawing.Point(0, 0);
			this.gridData.Name = "gridData";
			this.gridData.Rows.Count = 1;
			this.gridData.Rows.DefaultSize = 17;
			this.gridData.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.Row;
			this.gridData.Size = new System.Drawing.Size(446, 232);
			this.gridData.StyleInfo = resources.GetString("gridData.StyleInfo");
			this.gridData.TabIndex = 0;
			this.gridData.Tree.Column = 0;
			this.gridData.Tree.LineColor = System.Drawing.Color.FromArgb(128, 128, 128);
			this.gridData.Tree.NodeImageCollapsed = ((System.Drawing.Image)(resources.GetObject("gridData.Tree.NodeImageCollapsed")));
			this.gridData.Tree.NodeImageExpanded = ((System.Drawing.Image)(resources.GetObject("gridData.Tree.NodeImageExpanded")));
			this.gridData.Tree.Style = C1.Win.C1FlexGrid.TreeStyleFlags.SimpleLeaf;
			this.gridData.Enter += new System.EventHandler(this.gridData_Enter);
			this.gridData.BeforeMouseDown += new C1.Win.C1FlexGrid.BeforeMouseDownEventHandler(this.gridData_BeforeMouseDown);
			this.gridData.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridData_KeyDown);
			this.gridData.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridData_MouseDown);
			this.gridData.BeforeDoubleClick += new C1.Win.C1FlexGrid.BeforeMouseDownEventHandler(this.gridData_BeforeDoubleClick);
			this.gridData.BeforeCollapse += new C1.Win.C1FlexGrid.RowColEventHandler(this.gridData_BeforeCollapse);
			this.gridData.ValidateEdit += new C1.Win.C1FlexGrid.ValidateEditEventHandler(this.gridData_ValidateEdit);
			this.gridData.Leave += new System.EventHandler(this.gridData_Leave);
			this.gridData.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridData_MouseUp);
			this.gridData.DragOver += new System.Windows.Forms.DragEventHandler(this.gridData_DragOver);
			this.gridData.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridData_DragDrop);
			this.gridData.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridData_MouseMove);
			this.gridData.BeforeSort += new C1.Win.C1FlexGrid.SortColEventHandler(this.gridData_BeforeSort);
			this.gridData.RowColChange += new System.EventHandler(this.gridData_RowColChange);
			// 
			// txtEditor
			// 
			this.txtEditor.Location = new System.Drawing.Point(173, 106);
			this.txtEditor.Name = "txtEditor";
			this.txtEditor.Size = new System.Drawing.Size(100, 20);
			this.txtEditor.TabIndex = 4;
			this.txtEditor.Visible = false;
			// 
			// ctrlProjectView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.txtEditor);
			this.Controls.Add(this.gridData);
			this.Name = "ctrlProjectView";
			this.Size = new System.Drawing.Size(446, 232);
			((System.ComponentModel.ISupportInitialize)(this.gridData)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Refreshes only when no transaction is open and the window handle exists; otherwise
		/// nothing happens and m_RefreshCallbacks stays set for a later call. The flag is read and
		/// cleared under the lock so it is used once, and the work is posted to the UI thread when
		/// the caller is on another thread.
		/// </summary>
		internal void TriggerTransactionRefresh()
		{
			bool doit = false;
			bool refcallbacks = false;

			lock (this.m_LockObject)
			{
				if (this.m_TransactionCount <= 0)
				{
					if (this.IsHandleCreated)
					{
						refcallbacks = this.m_RefreshCallbacks;
						this.m_RefreshCallbacks = false;

						doit = true;
					}
				}
			}

			if (doit)
			{
				if (this.InvokeRequired)
				{
					this.BeginInvoke(new Action<bool>(this.TransactionRefresh), refcallbacks);
				}
				else
				{
					this.TransactionRefresh(refcallbacks);
				}
			}
		}
		/// <summary>
		/// Refreshes only on the transition to zero: two nested starts go 2 to 1 (no refresh) and
		/// then 1 to 0 (refresh). An end event arriving when the count is already zero does
		/// nothing.
		/// </summary>
		private void EndTransaction()
		{
			bool doit = false;

			lock (this.m_LockObject)
			{
				if (this.m_TransactionCount > 0)
				{
					this.m_TransactionCount--;
					if (this.m_TransactionCount <= 0)
					{
						this.m_TransactionCount = 0;
						doit = true;
					}
				}
			}
			if (doit)
			{
				this.TriggerTransactionRefresh();
			}
		}
		/// <summary>
		/// Prefers the model's selected node; only when that is null does it fall back to the
		/// grid's selected row, and only if that row is a project node. The header row, the host PC
		/// root or no selection gives null.
		/// </summary>
		private IQuaneVelProjectNode GetSelectedProjectNode()
		{
			IQuaneVelProjectNode pnode = this.m_Source.PWBO.SelectedProjectNode;

			if (pnode == null && this.gridData.RowSel > 0 && this.gridData[this.gridData.RowSel, CCOL_TYPE] != null &&
			    (NODETYPE)this.gridData[this.gridData.RowSel, CCOL_TYPE] == NODETYPE.PROJECTNODE)
			{
				pnode = this.m_Source.PWBO.Project.GetProjectNode((string)this.gridData[this.gridData.RowSel, CCOL_NODEID]);
			}
			return pnode;
		}

		/// <summary>
		/// Profile text is newline-separated key=value lines, e.g.
		/// "VIEWMODE=TREEVIEW\nColSort=TAG;0\nColWidth=...\nCOLLAPSED=id1;id2;\n". View mode, sort
		/// and column layout are applied before the fill because they shape how rows are built;
		/// COLLAPSED is held back until the rows exist.
		/// </summary>
		private void TransactionRefresh(bool updatecallbacks)
		{
			string[] sett = null;
			string profileInfo = "";

			if (this.m_Source != null)
			{
				profileInfo = this.m_Source.ProfileInfoDataStream;
			}

			if (profileInfo != "")
			{
				string[] strs = profileInfo.Split('\n');

				foreach (string str in strs)
				{
					// Only the text between the first and second '=' reaches
					// SetProfileInformation, and lines without '=' are ignored.
					string[] pair = str.Split('=');

					if (pair.Length > 1)
					{
						string key = pair[0];

						if (key == "COLLAPSED")
						{
							sett = pair;
						}
						else
						{
							// refreshflag is false so a changed sort does not refill here, because
							// the fill just below already uses the new sort.
							this.SetProfileInformation(pair, false);
						}
					}
				}
			}

			// Blocks change echoes for the whole rebuild so the selection and collapse changes
			// made while filling do not call back into the model.
			this.SetChangedBlocked();
			this.FillProjectview(updatecallbacks, this.m_Source.PWBO.Project.Collection);
			if (sett != null)
			{
				this.SetProfileInformation(sett, true);
			}
			this.ResetChangedBlocked();
		}
		/// <summary>
		/// Applies one key/value pair from the profile text; unknown keys and pairs with fewer than
		/// two items are ignored.
		/// </summary>
		private void SetProfileInformation(string[] items, bool refreshflag)
		{
			if (items.Length > 1)
			{
				switch (items[0])
				{
					case "VIEWMODE":
						// Switches mode only when the stored mode differs; the menu handler flips
						// m_TableView and, when switching to tree view, refills the grid.
						if (this.m_TableView != (items[1] == "TABLEVIEW"))
						{
							this.mnHeaderTableView_Click(this, new System.EventArgs());
						}
						break;
					// Value "column;order": the first NextString call yields the column name
					// (empty means TAG), the second the SortFlags integer. A part that throws
					// while parsing leaves the current setting unchanged.
					case "ColSort":
						bool doit = false;

						if (items[1] != "")
						{
							string col = "";
							string ord = "";

							try
							{
								col = clsStringUtil.NextString(ref items[1], ";", ref ord, true);
								if (col == "")
								{
									col = CCOL_TAG;
								}
								if (col != this.m_SortColumnName)
								{
									doit = true;
									this.m_SortColumnName = col;
								}
							}
							catch
							{
							}
							try
							{
								SortFlags sortord = (SortFlags)System.Convert.ToInt32(clsStringUtil.NextString(ref items[1], ";", ref ord, true), 10);

								if (sortord != this.m_SortOrder)
								{
									this.m_SortOrder = sortord;
									doit = true;
								}
							}
							catch
							{
							}
						}
						// Refills only if the column or order really changed and the caller allows
						// it.
						if (doit && refreshflag)
						{
							this.FillProjectview(false, this.m_Source.PWBO.Project.Collection);
						}
						break;
					case "ColWidth":
						this.SetGridLayout(items[1]);
						break;
					// Tree view only. The list is node ids each followed by ';', and a leading ';'
					// is added so only whole ids match: in ";A;B;" id "A" matches ";A;" but id
					// "AB" finds no ";AB;". Rows not listed keep their current expansion.
					case "COLLAPSED":
						if (!this.m_TableView)
						{
							for (int i = 1; i < this.gridData.Rows.Count; i++)
							{
								string pid = this.gridData[i, CCOL_NODEID] as string;
								if (!string.IsNullOrEmpty(pid) && (";" + items[1]).Contains(";" + pid + ";"))
								{
									this.gridData.Rows[i].Node.Expanded = false;
								}
							}
						}
						break;
				}
			}
		}
		/// <summary>
		/// Reads "name|width|visible|" triples in order; each valid triple moves its column to the
		/// next position i, then sets width and visibility. Example: "TAG|120|1|ADDRESS|60|0|" puts
		/// TAG at 0 with width 120 and ADDRESS at 1, 60 wide and hidden. Empty data changes
		/// nothing.
		/// </summary>
		private void SetGridLayout(string data)
		{
			int i;
			string wid;
			int num = 0;
			string enbl = "";
			bool visible = false;
			Column col = null;
			string found = "";

			for (i = 0; data != "";)
			{
				col = null;
				string colname = clsStringUtil.NextString(ref data, "|", ref found, true);
				wid = clsStringUtil.NextString(ref data, "|", ref found, true);
				enbl = clsStringUtil.NextString(ref data, "|", ref found, true);

				// A width that is not a base-10 integer is blanked, which ends the loop below.
				if (wid != "")
				{
					try
					{
						num = System.Convert.ToInt32(wid, 10);
					}
					catch
					{
						wid = "";
					}
				}

				if (wid != "")
				{
					// Unknown column names end the loop as well, so a saved layout stops being
					// applied at the first column the grid lacks.
					if (this.gridData.Cols.IndexOf(colname) < 0)
					{
						wid = "";
					}
					else
					{
						col = this.gridData.Cols[colname];
					}
				}

				// Only "1" and "0" are accepted; any other visibility text ends the loop.
				if (enbl == "1")
				{
					visible = true;
				}
				else
				{
					if (enbl == "0")
					{
						visible = false;
					}
					else
					{
						enbl = "";
					}
				}

				// Stops at the first invalid triple or once every column position has been
				// assigned; columns never named keep their relative order after the moved ones.
				if (wid != "" && col != null && enbl != "")
				{
					col.Move(i);
					col.Width = num;
					col.Visible = visible;
					i++;
					if (i >= this.gridData.Cols.Count)
					{
						break;
					}
				}
				else
				{
					break;
				}
			}
		}
		/// <summary>
		/// Adds a node's first-parent chain before the node itself, and nodes already present are
		/// skipped, so the collection lists ancestors before descendants. Example: input order
		/// [device D, channel C, gateway G] with D under C under G gives G, C, D, so AddRowData
		/// always finds the parent row already in the grid.
		/// </summary>
		private void AddToSortCol(clsCollection scol, IQuaneVelProjectNode node)
		{
			if (scol.Item(node.Id, null) == null)
			{
				if (node.Parents != null && node.Parents.Count > 0)
				{
					this.AddToSortCol(scol, node.Parents[0]);
				}
				scol.Add(node, node.Id, null, null);
			}
		}
		/// <summary>
		/// Maps an image or address column to its numeric rank column; any other column sorts by
		/// itself. The index argument is a current grid column index.
		/// </summary>
		private int GetSortColumn(int col)
		{
			switch (this.gridData.Cols[col].Name)
			{
				case CCOL_DATACHANGED:
					col = this.gridData.Cols[CCOL_DATACHANGEDSORT].Index;
					break;
				case CCOL_CONNECTED:
					col = this.gridData.Cols[CCOL_CONNECTEDSORT].Index;
					break;
				case CCOL_DEVICECHANGED:
					col = this.gridData.Cols[CCOL_DEVICECHANGEDSORT].Index;
					break;
				case CCOL_ADDRESS:
					col = this.gridData.Cols[CCOL_ADDRESSSORT].Index;
					break;
				case CCOL_STATUS:
					col = this.gridData.Cols[CCOL_STATUSSORT].Index;
					break;
			}
			return col;
		}
		/// <summary>
		/// Reverse of the CCOL_ID_ constants; unknown ids give "". mnHeaderColumn_Click relies on
		/// menu item positions equalling these ids.
		/// </summary>
		private string GetColnameFromIndex(int index)
		{
			string str = "";

			switch (index)
			{
				case CCOL_ID_TAG:
					str = CCOL_TAG;
					break;
				case CCOL_ID_CHANNEL:
					str = CCOL_CHANNEL;
					break;
				case CCOL_ID_ADDRESS:
					str = CCOL_ADDRESS;
					break;
				case CCOL_ID_DEVICEDTM:
					str = CCOL_DEVICEDTM;
					break;
				case CCOL_ID_DATACHANGED:
					str = CCOL_DATACHANGED;
					break;
				case CCOL_ID_CONNECTED:
					str = CCOL_CONNECTED;
					break;
				case CCOL_ID_DEVICECHANGED:
					str = CCOL_DEVICECHANGED;
					break;
				case CCOL_ID_DEVICE:
					str = CCOL_DEVICE;
					break;
				case CCOL_ID_STATUS:
					str = CCOL_STATUS;
					break;
				case CCOL_ID_TIMESTAMP:
					str = CCOL_TIMESTAMP;
					break;
				default:
					str = "";
					break;
			}
			return str;
		}
		/// <summary>
		/// Runs on the UI thread after the edit timer; the flag is consumed here, so any click,
		/// drag, row change, collapse or double-click that cleared it in the meantime cancels the
		/// edit.
		/// </summary>
		private void StartEdit()
		{
			if (this.m_StartRowEditor)
			{
				this.m_StartRowEditor = false;
				if (!this.IsDisposed)
				{
					this.gridData.StartEditing();
				}
			}
		}
		/// <summary>
		/// Needs the CriticalUser role and a node whose catalogue object supports the
		/// ChangeConfiguration use case. verbose asks Yes/No first; connected nodes are refused
		/// with a stop message. Removal is requested asynchronously, and the row disappears later
		/// through the remove-node event.
		/// </summary>
		private void DeleteSelectedProjectNode(bool verbose)
		{
			if (this.m_Source.PWBO.UserRole >= QuaneVelEnumPluginUserLevel.CriticalUser)
			{
				IQuaneVelProjectNode pnode = this.GetSelectedProjectNode();

				if (pnode != null && pnode.CatalogueObject.UseCaseSupported(QuaneVelEnumDeviceUseCase.ChangeConfiguration))
				{
					QuaneVelEnumMessageReturn res = QuaneVelEnumMessageReturn.Yes;

					if (verbose)
					{
						res = modMessage.ShowMessage(this.m_Source.MainLanguage, this.m_Source.PWPOUiKernel, modMessage.MSG_REMOVE_NODE,
							QuaneVelEnumMessageTypes.YesNo | QuaneVelEnumMessageTypes.Question, pnode.Caption);
					}
					if (res == QuaneVelEnumMessageReturn.Yes)
					{
						if (pnode.OnlineState == QuaneVelEnumNodeOnlineState.CONNECTED ||
						    pnode.OnlineState == QuaneVelEnumNodeOnlineState.CONNECTED_ONLINE)
						{
							modMessage.ShowMessage(this.m_Source.MainLanguage, this.m_Source.PWPOUiKernel, modMessage.MSG_DELETE_NOT_POSSIBLE_CONNECT, QuaneVelEnumMessageTypes.Stop, "");
							return;
						}

						this.m_Source.PWBO.Project.BeginRemoveProjectNode(clsGuid.GetGuid(false), pnode.Id, null, null);
					}
				}
			}
		}
		/// <summary>
		/// Plugin nodes are not copied. Returns true only when the clipboard call returns a
		/// non-empty string, which the Ctrl+X path needs before it deletes the node.
		/// </summary>
		private bool CopySelectedProjectNodeToClipboard()
		{
			bool succ = false;

			PWDebug.TraceIn();
			if (this.m_Source.PWBO.UserRole >= QuaneVelEnumPluginUserLevel.CriticalUser)
			{
				IQuaneVelProjectNode pnode = this.GetSelectedProjectNode();

				if (pnode != null)
				{
					if (pnode.NodeTyp != QuaneVelEnumProjectNodeTyp.PLUGIN)
					{
						succ = this.m_Source.PWPOUiKernel.Action.ClipboardAddProjectNode(clsGuid.GetGuid(false), pnode) != "";
					}
				}
			}
			PWDebug.TraceOut(null);
			return succ;
		}

		/// <summary>
		/// Selects the new node only outside a transaction; inside one, the refill at the end
		/// restores selection from the model.
		/// </summary>
		private void AddProjectNode(IQuaneVelProjectNode node)
		{
			this.AddRowData(node);
			if (this.m_TransactionCount <= 0)
			{
				this.m_Source.PWBO.BeginSetSelectedProjectNode(clsGuid.GetGuid(false), node, null, null);
			}
		}
		/// <summary>
		/// Before removing the row, selection moves to the row above it, or is cleared when the
		/// node sits in row 1; in tree view the row above may be its parent or the end of a sibling
		/// subtree.
		/// </summary>
		private void RemoveProjectNode(IQuaneVelProjectNode node)
		{
			string pnodeid = node.Id;

			for (int i = 1; i < this.gridData.Rows.Count; i++)
			{
				if ((string) this.gridData[i, CCOL_NODEID] == pnodeid)
				{
					if (i > 1)
					{
						this.m_Source.PWBO.BeginSetSelectedProjectNode(clsGuid.GetGuid(false),
							this.m_Source.PWBO.Project.GetProjectNode((string) this.gridData[i - 1, CCOL_NODEID]), null, null);
					}
					else
					{
						this.m_Source.PWBO.BeginSetSelectedProjectNode(clsGuid.GetGuid(false), null, null, null);
					}
					this.gridData.Rows.Remove(i);
					break;
				}
			}
		}
		/// <summary>
		/// Blocks change echoes so the selection made here does not trigger RowColChange into the
		/// model. A null node searches for id "", which in tree view matches the host PC root row
		/// and in table view normally matches nothing, leaving no row selected.
		/// </summary>
		private void SelectProjectNode(IQuaneVelProjectNode node)
		{
			if (!this.IsDisposed)
			{
				string nodeid = "";

				this.SetChangedBlocked();
				if (node != null)
				{
					nodeid = node.Id;
				}
				if (this.m_TableView)
				{
					// Table view clears every row's selection first because rows are selected
					// individually there.
					for (int j = 1; j < this.gridData.Rows.Count; j++)
					{
						Row row = this.gridData.Rows[j];

						row.Selected = false;
					}
				}

				for (int i = 1; i < this.gridData.Rows.Count; i++)
				{
					if (this.gridData[i, CCOL_NODEID] != null && this.gridData[i, CCOL_NODEID].ToString() == nodeid)
					{
						if (this.m_TableView)
						{
							this.gridData.Rows[i].Selected = true;
						}
						else
						{
							this.gridData.Rows[i].Node.Select();
							this.gridData.Rows[i].Node.EnsureVisible();
						}
						break;
					}
				}
				this.ResetChangedBlocked();
			}
		}
		delegate void StartEditDelegate();
		/// <summary>
		/// Fires on a pool thread; only users with the CriticalUser role get the edit, and it is
		/// posted to the UI thread through BeginInvoke.
		/// </summary>
		private void m_EditTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (this.m_UserFlags[2] && !this.IsDisposed)
			{
				this.BeginInvoke(new StartEditDelegate(this.StartEdit));
			}
		}

		delegate void EditNodeDelegate(int row);
		/// <summary>
		/// Runs the node's default action for the project view through PWPOUiKernel; a non-empty
		/// window id in the result is passed to ReactivateProjectView. The header, the root row and
		/// unknown ids do nothing.
		/// </summary>
		private void EditNode(int row)
		{
			IQuaneVelProjectNode pnode = null;
			if (row > 0)
			{
				NODETYPE nodetyp = (NODETYPE)this.gridData[row, CCOL_TYPE];

				if (nodetyp == NODETYPE.PROJECTNODE)
				{
					pnode = this.m_Source.PWBO.Project.GetProjectNode((string)this.gridData[row, CCOL_NODEID]);
					if (pnode != null)
					{
						string wndid = this.m_Source.PWPOUiKernel.Action.DoProjectNodeAction(clsGuid.GetGuid(false), pnode,
							QuaneVelEnumUserinterfaceType.PROJECTVIEW, "");

						if (!string.IsNullOrEmpty(wndid))
						{
							this.m_Source.ReactivateProjectView(wndid);
						}
					}
				}
			}
		}
		/// <summary>
		/// A null parent (dropping on the host PC root) is valid only for catalogue nodes without
		/// required protocols. Otherwise the parent must support at least one protocol id the node
		/// requires: required {A} with supported {B, A} is valid, and an empty required list under
		/// a real parent is not.
		/// </summary>
		private bool IsValidParent(IQuaneVelCatalogueNode catalognod, IQuaneVelProjectNode parentnod)
		{
			bool validvers = false;

			if (parentnod == null)
			{
				validvers = (catalognod.RequiredProtocols.Count == 0);
			}
			else
			{
				ReadOnlyCollection<QuaneVelProtocol> rprot = catalognod.RequiredProtocols;
				ReadOnlyCollection<QuaneVelProtocol> sprot = parentnod.CatalogueObject.SupportedProtocols;

				for (int j = 0; j < sprot.Count; j++)
				{
					for (int i = 0; i < rprot.Count; i++)
					{
						if (sprot[j].Id == rprot[i].Id)
						{
							validvers = true;
							break;
						}
					}
					if (validvers)
					{
						break;
					}
				}
			}
			return validvers;
		}
		/// <summary>
		/// The position of the name in m_ColName (resource column order) indexes m_HeaderToolTip,
		/// so the resource column order has to follow the CCOL_ID_ values. Positions of ten or
		/// more, or unknown names, give "".
		/// </summary>
		private string GetHeaderTooltip(string name)
		{
			string str = "";

			for (int i = 0; i < this.m_ColDefSize.Length; i++)
			{
				if (this.m_ColName[i] == name)
				{
					if (i >= this.m_HeaderToolTip.Length)
					{
						break;
					}
					str = this.m_HeaderToolTip[i];
					break;
				}
			}
			return str;
		}
		/// <summary>
		/// Returns the width captured in OnInitialized, or 0 when the name is not found; the search
		/// covers only the first ten names.
		/// </summary>
		private int GetDefColWidth(string name)
		{
			int num = 0;

			for (int i = 0; i < this.m_HeaderToolTip.Length; i++)
			{
				if (this.m_ColName[i] == name)
				{
					num = this.m_ColDefSize[i];
					break;
				}
			}
			return num;
		}

		private delegate void FillProjectViewDelegate(bool updatecallbacks, ReadOnlyCollection<IQuaneVelProjectNode> prjcol);
		/// <summary>
		/// Rebuilds all data rows: records each tree row's expansion by node id, clears rows after
		/// the header, adds the root in tree view, inserts every visible node in ancestor-first
		/// order, restores expansion, sorts, and re-selects the model's selected node.
		/// updatecallbacks also subscribes every node's change handlers.
		/// </summary>
		private void FillProjectview(bool updatecallbacks, ReadOnlyCollection<IQuaneVelProjectNode> prjcol)
		{
			Hashtable halist = new Hashtable();
			int sortcol = 0;

			if (this.gridData.Rows == null)
			{
				return;
			}
			this.Cursor = Cursors.WaitCursor;
			this.SetChangedBlocked();
			if (!this.m_TableView)
			{
				for (int i = 1; i < this.gridData.Rows.Count - 1; i++)
				{
					if ((NODETYPE)this.gridData[i, CCOL_TYPE] == NODETYPE.PROJECTNODE)
					{
						halist.Add((string) this.gridData[i, CCOL_NODEID], this.gridData.Rows[i].Node.Expanded);
					}
				}
			}
			// Removes everything except the header row.
			this.gridData.Rows.RemoveRange(1, this.gridData.Rows.Count - 1);
			if (!this.m_TableView)
			{
				this.AddEmptyRoot();
			}

			clsCollection pncol = new clsCollection();

			foreach (IQuaneVelProjectNode pnode in prjcol)
			{
				this.AddToSortCol(pncol, pnode);
			}
			// clsCollection is read with 1-based positions, from 1 to Count.
			for (int i = 1; i <= pncol.Count; i++)
			{
				IQuaneVelProjectNode pnode = pncol.Item(i, null) as IQuaneVelProjectNode;

				if (pnode != null)
				{
					if (updatecallbacks)
					{
						pnode.IconEvent += this.ProjectNode_IconEvent;
						pnode.VisibleEvent += this.ProjectNode_VisibleEvent;
						pnode.CaptionEvent += this.ProjectNode_CaptionEvent;
						pnode.OnlineStateEvent += this.ProjectNode_OnlineStateEvent;
						pnode.ChangeStateEvent += this.ProjectNode_ChangeStateEvent;
						pnode.DeviceChangeStateEvent += this.ProjectNode_DeviceChangeStateEvent;
						pnode.AddressEvent += this.ProjectNode_AddressEvent;
						pnode.TagnameEvent += this.ProjectNode_TagnameEvent;
					}
					// Hidden nodes are still subscribed above, so a later visible event can add
					// their row.
					if (pnode.Visible)
					{
						this.AddRowData(pnode);
					}
				}
			}

			// Sorting uses the rank column for the saved sort column.
			sortcol = this.GetSortColumn(this.gridData.Cols[this.m_SortColumnName].Index);

			if (!this.m_TableView)
			{
				for (int i = 1; i < this.gridData.Rows.Count; i++)
				{
					if ((NODETYPE) this.gridData[i, CCOL_TYPE] == NODETYPE.PROJECTNODE)
					{
						if (halist.ContainsKey((string) this.gridData[i, CCOL_NODEID]))
						{
							this.gridData.Rows[i].Node.Expanded = (bool) halist[(string) this.gridData[i, CCOL_NODEID]];
						}
					}

					// A tree node's children are sorted only when it has two or more and the row
					// right below it, its first child, is a device, so devices under a channel are
					// sorted while other levels keep their insertion order.
					if (this.gridData.Rows[i].Node.Children > 1)
					{
						IQuaneVelProjectNode pnode = this.m_Source.PWBO.Project.GetProjectNode((string) this.gridData[i + 1, CCOL_NODEID]);

						if (pnode != null && pnode.NodeTyp == QuaneVelEnumProjectNodeTyp.DEVICE)
						{
							this.gridData.Rows[i].Node.Sort(this.m_SortOrder, sortcol, sortcol);
						}
					}
				}
			}
			else
			{
				// Table view has no hierarchy and is sorted as a whole.
				this.gridData.Sort(this.m_SortOrder, sortcol, sortcol);
			}

			this.SelectProjectNode(this.m_Source.PWBO.SelectedProjectNode);

			this.ResetChangedBlocked();
			this.Cursor = null;
		}

		/// <summary>
		/// A pure-digit address gets its numeric value in ADDRESSSORT so "10" sorts after "9";
		/// empty, non-numeric or overflowing values such as "99999999999" get -1 and sort before
		/// all numeric addresses in ascending order.
		/// </summary>
		private void UpdateProjectNodeAddress(int row, string address)
		{
			this.gridData[row, CCOL_ADDRESS] = address;
			if (address != null && address != "")
			{
				if (Regex.IsMatch(address, @"^[0-9]+$"))
				{
					try
					{
						this.gridData[row, CCOL_ADDRESSSORT] = System.Convert.ToInt32(address);
					}
					catch (ArgumentException)
					{
						this.gridData[row, CCOL_ADDRESSSORT] = -1;
					}
					catch (FormatException)
					{
						this.gridData[row, CCOL_ADDRESSSORT] = -1;
					}
					catch (OverflowException)
					{
						this.gridData[row, CCOL_ADDRESSSORT] = -1;
					}
				}
				else
				{
					this.gridData[row, CCOL_ADDRESSSORT] = -1;
					return;
				}
			}
			else
			{
				this.gridData[row, CCOL_ADDRESSSORT] = -1;
			}
		}
		private void UpdateProjectNodeTagname(int row, string tagname)
		{
			this.gridData[row, CCOL_TAG] = tagname;
		}
		/// <summary>
		/// Rewrites the tag as well as the caption (DEVICE) and the device name (DEVICEDTM).
		/// </summary>
		private void UpdateProjectNodeCaption(int row, IQuaneVelProjectNode projnode)
		{
			this.gridData[row, CCOL_TAG] = projnode.Tagname;
			this.gridData[row, CCOL_DEVICE] = projnode.Caption;
			this.gridData[row, CCOL_DEVICEDTM] = projnode.DeviceName;
		}
		/// <summary>
		/// Only ChangedNotDownloaded shows the changed image with rank 1; every other state clears
		/// the image with rank 0.
		/// </summary>
		private void UpdateProjectNodeChangeState(int row, IQuaneVelProjectNode projnode)
		{
			QuaneVelEnumNodeChangeState st = projnode.ChangeState;

			if (st == QuaneVelEnumNodeChangeState.ChangedNotDownloaded)
			{
				this.gridData.SetCellImage(row, this.gridData.Cols[CCOL_DATACHANGED].Index, this.imglstData.Images[CIMG_CHANGED]);
				this.gridData[row, CCOL_DATACHANGEDSORT] = 1;
			}
			else
			{
				this.gridData.SetCellImage(row, this.gridData.Cols[CCOL_DATACHANGED].Index, null);
				this.gridData[row, CCOL_DATACHANGEDSORT] = 0;
			}
		}
		/// <summary>
		/// A node that does not offer diagnosis (diag null) clears the image and gets rank -1;
		/// otherwise the icon comes from DiagnosisInfo and the rank is the state's integer value.
		/// </summary>
		private void UpdateProjectNodeState(int row, IQuaneVelProjectNodeDiagnosis diag)
		{
			Image img = null;

			int status = -1;
			if (diag != null)
			{
				img = DiagnosisInfo.GetIcon(diag.State).ToBitmap();
				status = (int) diag.State;
			}

			this.gridData.SetCellImage(row, this.gridData.Cols[CCOL_STATUS].Index, img);
			this.gridData[row, CCOL_STATUSSORT] = status;
		}
		/// <summary>
		/// DateTime.MinValue means no timestamp and leaves the cell empty; otherwise short date
		/// plus long time in the current culture, which MouseMove appends to the status tooltip.
		/// </summary>
		private void UpdateProjectNodeTimeStamp(int row, DateTime timeStamp)
		{
			string stamp = string.Empty;

			if (timeStamp != DateTime.MinValue)
			{
				stamp = timeStamp.ToShortDateString() + " " + timeStamp.ToLongTimeString();
			}

			this.gridData[row, CCOL_TIMESTAMP] = stamp;
		}
		/// <summary>
		/// Ranks are 0 for unchanged, 1 for DataChanged and 2 for UNKNOWN, so an ascending sort
		/// lists unchanged devices first.
		/// </summary>
		private void UpdateProjectNodeDeviceChangeState(int row, IQuaneVelProjectNode projnode)
		{
			QuaneVelEnumDeviceChangeState st = projnode.DeviceChangeState;

			if (st == QuaneVelEnumDeviceChangeState.UNKNOWN)
			{
				this.gridData.SetCellImage(row, this.gridData.Cols[CCOL_DEVICECHANGED].Index, this.imglstData.Images[CIMG_UNKNOWN]);
				this.gridData[row, CCOL_DEVICECHANGEDSORT] = 2;
			}
			else
			{
				if (st == QuaneVelEnumDeviceChangeState.DataChanged)
				{
					this.gridData.SetCellImage(row, this.gridData.Cols[CCOL_DEVICECHANGED].Index, this.imglstData.Images[CIMG_CHANGED]);
					this.gridData[row, CCOL_DEVICECHANGEDSORT] = 1;
				}
				else
				{
					this.gridData.SetCellImage(row, this.gridData.Cols[CCOL_DEVICECHANGED].Index, null);
					this.gridData[row, CCOL_DEVICECHANGEDSORT] = 0;
				}
			}
		}
		/// <summary>
		/// Connected rows get the bold ONLINE row style; CONNECTED_ONLINE also highlights the
		/// CONNECTED cell. Ranks are 3 connected-online, 2 connected, 1 not connected, 0 for any
		/// other state, which also clears the image.
		/// </summary>
		private void UpdateProjectNodeConnectState(int row, IQuaneVelProjectNode projnode)
		{
			int colindx = this.gridData.Cols[CCOL_CONNECTED].Index;
			CellRange cellrng = this.gridData.GetCellRange(row, colindx);
			Row rw = this.gridData.Rows[row];

			switch (projnode.OnlineState)
			{
				case QuaneVelEnumNodeOnlineState.CONNECTED_ONLINE:
					rw.Style = this.gridData.Styles[CSTYLE_ONLINE];
					cellrng.Style = this.gridData.Styles[CSTYLE_ONLINEHIGHLIGHT];
					this.gridData.SetCellImage(row, colindx, this.imglstData.Images[CIMG_CONNECTEDONLINE]);
					this.gridData[row, CCOL_CONNECTEDSORT] = 3;
					break;

				case QuaneVelEnumNodeOnlineState.CONNECTED:
					rw.Style = this.gridData.Styles[CSTYLE_ONLINE];
					cellrng.Style = this.gridData.Styles[CSTYLE_NORMAL];
					this.gridData.SetCellImage(row, colindx, this.imglstData.Images[CIMG_CONNECTED]);
					this.gridData[row, CCOL_CONNECTEDSORT] = 2;
					break;

				case QuaneVelEnumNodeOnlineState.NOT_CONNECTED:
					rw.Style = this.gridData.Styles[CSTYLE_NORMAL];
					cellrng.Style = this.gridData.Styles[CSTYLE_NORMAL];
					this.gridData.SetCellImage(row, colindx, this.imglstData.Images[CIMG_NOTCONNECTED]);
					this.gridData[row, CCOL_CONNECTEDSORT] = 1;
					break;

				default:
					rw.Style = this.gridData.Styles[CSTYLE_NORMAL];
					cellrng.Style = this.gridData.Styles[CSTYLE_NORMAL];
					this.gridData.SetCellImage(row, colindx, null);
					this.gridData[row, CCOL_CONNECTEDSORT] = 0;
					break;
			}
		}
		/// <summary>
		/// Uses the node's own icon when it has one; otherwise picks an image from the catalogue
		/// object's protocols: none required and none supported gives no image, none required but
		/// some supported gives communication, some required and none supported gives device, and
		/// both gives gateway. A missing catalogue object gives no image.
		/// </summary>
		private void UpdateRowIcon(int row, IQuaneVelProjectNode node)
		{
			Image img = null;

			if (node.Icon != null)
			{
				// workaround because flexgrid images have some problems with icon image
				this.imglstData.Images.Add(node.Icon);
				// The icon is read back as an image and removed again at once, so the list keeps
				// exactly the thirteen images the CIMG_ indexes refer to.
				img = this.imglstData.Images[this.imglstData.Images.Count - 1];
				this.imglstData.Images.RemoveAt(this.imglstData.Images.Count - 1);
			}
			else
			{
				IQuaneVelCatalogueNode cnode = node.CatalogueObject;
				if (cnode != null)
				{
					img = this.imglstData.Images[CIMG_GATEWAY];

					if (cnode.RequiredProtocols.Count == 0)
					{
						if (cnode.SupportedProtocols.Count == 0)
						{
							img = null;
						}
						else
						{
							img = this.imglstData.Images[CIMG_COMMUNICATION];
						}
					}
					else if (cnode.SupportedProtocols.Count == 0)
					{
						img = this.imglstData.Images[CIMG_DEVICE];
					}
				}
			}

			// The same image is shown in the TAG and DEVICEDTM cells.
			this.gridData.SetCellImage(row, this.gridData.Cols[CCOL_TAG].Index, img);
			this.gridData.SetCellImage(row, this.gridData.Cols[CCOL_DEVICEDTM].Index, img);
		}
		/// <summary>
		/// Delegates for marshalling node updates onto the UI thread through BeginInvoke.
		/// </summary>
		delegate void UpdateProjectNodeDelegate(IQuaneVelProjectNode node);
		delegate void UpdateRowDataDelegate(int row, IQuaneVelProjectNode node);
		/// <summary>
		/// Showing a node inserts its row and, in tree view, moves the rows of its children, which
		/// were lifted to its parent while it was hidden, back underneath it. The new node's
		/// children are then sorted, and the parent's children too unless the node is a plugin.
		/// </summary>
		private void UpdateProjectNodeVisible(IQuaneVelProjectNode node)
		{
			this.Cursor = Cursors.WaitCursor;
			if (node.Visible == true)
			{
				int row = this.AddRowData(node);

				int sortcol = this.GetSortColumn(this.gridData.Cols[this.m_SortColumnName].Index);
				if (!this.m_TableView)
				{
					Node pnode = this.gridData.Rows[row].Node;
					int parrow = row - 1;

					// Walks upward from the row above until a row with a lower level appears,
					// which is the parent; row 1 stops the walk, so top-level nodes get the host
					// PC root.
					while (parrow > 1 && this.gridData.Rows[parrow].Node.Level >= pnode.Level)
					{
						parrow--;
					}
					Node parnode = this.gridData.Rows[parrow].Node;

					foreach (IQuaneVelProjectNode pn in node.Children)
					{
						string pnid = pn.Id;

						for (int i = 1; i < this.gridData.Rows.Count; i++)
						{
							if ((string) this.gridData[i, CCOL_NODEID] == pnid)
							{
								this.gridData.Rows[i].Node.Move(NodeMoveEnum.ChildOf, pnode);
							}
						}
					}
					pnode.Sort(this.m_SortOrder, sortcol, sortcol);
					if (node.NodeTyp != QuaneVelEnumProjectNodeTyp.PLUGIN)
					{
						parnode.Sort(this.m_SortOrder, sortcol, sortcol);
					}
				}
			}
			else
			{
				string id = node.Id;

				for (int i = 1; i < this.gridData.Rows.Count; i++)
				{
					if ((string) this.gridData[i, CCOL_NODEID] == id)
					{
						// Hiding a node lifts its whole subtree one level, so its children move up
						// to the hidden node's parent. The scan stops at the first row that is not
						// in the subtree.
						int level = this.gridData.Rows[i].Node.Level + 1;

						for (int j = i + 1; j < this.gridData.Rows.Count; j++)
						{
							if (this.gridData.Rows[j].Node.Level < level)
							{
								break;
							}
							this.gridData.Rows[j].Node.Level--;
						}
						this.gridData.Rows.Remove(i);
						break;
					}
				}
			}
			this.Cursor = null;
		}
		/// <summary>
		/// Returns the row of a node already shown (the last matching row) without changes.
		/// Otherwise it inserts a row under the nearest visible ancestor, fills every cell, and
		/// returns the new index. The lock keeps concurrent inserts from picking the same position.
		/// </summary>
		private int AddRowData(IQuaneVelProjectNode node)
		{
			int row = -1;

			lock(this.m_LockObject)
			{
				/* prejudge new row */
				string pnodeid = node.Id;

				foreach (Row rw in this.gridData.Rows)
				{
					if (rw[CCOL_NODEID] != null && rw[CCOL_NODEID].ToString() == pnodeid)
					{
						row = rw.Index;
					}
				}
				if (row < 0)
				{
					int index = 0;
					IQuaneVelProjectNode pnode = null;

					// Hidden ancestors are skipped, so the row attaches to the nearest visible
					// one, or to the top when none is visible.
					if (node.Parents.Count > 0)
					{
						pnode = node.Parents[0];
						while (pnode != null)
						{
							if (pnode.Visible)
							{
								break;
							}
							if (pnode.Parents.Count > 0)
							{
								pnode = pnode.Parents[0];
							}
							else
							{
								pnode = null;
							}
						}
					}

					// The default anchor is the header row in table view and the host PC root row
					// in tree view.
					if (m_TableView)
					{
						row = 0;
					}
					else
					{
						row = 1;
					}

					if (pnode != null) // check if parents are available
					{
						pnodeid = pnode.Id;
						for (index = 1; index < this.gridData.Rows.Count; index++)
						{
							if ((string) this.gridData[index, CCOL_NODEID] == pnodeid)
							{
								row = index;
								break;
							}
						}
					}

					// Tree example: root at row 1 (level -1), gateway G at row 2 (level 0),
					// channel C at row 3 (level 1); adding a device under C starts at row 4, skips
					// deeper rows, inserts at the end of C's subtree and sets level 2. In table
					// view the row goes directly after its ancestor, or into row 1.
					index = row;
					index++;

					if (!this.m_TableView)
					{
						for (; index < this.gridData.Rows.Count; index++)
						{
							if (this.gridData.Rows[index].Node.Level <= this.gridData.Rows[row].Node.Level)
							{
								break;
							}
						}
					}
					else
					{
						// In table view every selection is cleared before inserting; the caller
						// selects the new node afterwards.
						for (int i = 1; i < this.gridData.Rows.Count; i++)
						{
							Row rw = this.gridData.Rows[i];

							rw.Selected = false;
						}
					}

					this.gridData.Rows.Insert(index);

					Row trow = this.gridData.Rows[index];

					if (!this.m_TableView)
					{
						trow.IsNode = true;
						trow.Node.Level = (this.gridData.Rows[row].Node.Level + 1);
						trow.Node.Expanded = true;
					}
					pnodeid = node.Id;
					this.gridData[index, CCOL_NODEID] = pnodeid;

					string channel = "";

					// The CHANNEL column is filled only for devices and shows the caption of their
					// first parent.
					if (node.NodeTyp == QuaneVelEnumProjectNodeTyp.DEVICE && node.Parents != null && node.Parents.Count > 0)
					{
						channel = node.Parents[0].Caption;
					}

					this.gridData[index, CCOL_CHANNEL] = channel;
					this.UpdateProjectNodeAddress(index, node.Address);
					this.UpdateProjectNodeState(index, node as IQuaneVelProjectNodeDiagnosis);
					DateTime time = DateTime.MinValue;
					if (node is IQuaneVelProjectNodeDiagnosis)
					{
						time = ((IQuaneVelProjectNodeDiagnosis) node).TimeStamp;
					}
					this.UpdateProjectNodeTimeStamp(index, time);
					this.gridData[index, CCOL_DEVICEDTM] = node.DeviceName;
					trow.Style = this.gridData.Styles[CSTYLE_NORMAL];
					trow.AllowEditing = true;
					this.gridData[index, CCOL_TYPE] = NODETYPE.PROJECTNODE;

					this.UpdateProjectNodeCaption(index, node);
					this.UpdateProjectNodeTagname(index, node.Tagname);
					this.UpdateProjectNodeConnectState(index, node);
					this.UpdateProjectNodeChangeState(index, node);
					this.UpdateProjectNodeDeviceChangeState(index, node);
					this.UpdateRowIcon(index, node);

					/* handle editor */
					trow.Editor = this.txtEditor;

					row = index;
				}
			}
			return row;
		}

		/// <summary>
		/// Does nothing before OnInitialized has created m_Language. Header tooltips and header
		/// texts come from keys "HeaderTooltip&lt;id&gt;" and "gridData&lt;id&gt;", with English
		/// fallbacks. The three image columns fall back to empty header text, so they show only
		/// their header image.
		/// </summary>
		private void SetLanguage()
		{
			int i;
			string dfltstr = "";
			string name = "";

			if (this.m_Language == null)
			{
				return;
			}

			this.m_Language.Update();

			this.m_HostPcStr = this.m_Language.GetString("HostPc", "HOST PC");

			for (i = 0; i < this.m_HeaderToolTip.Length; i++)
			{
				switch (i)
				{
					case CCOL_ID_TAG:
						this.m_HeaderToolTip[i] = "Device tag";
						dfltstr = this.m_HeaderToolTip[i];
						name = CCOL_TAG;
						break;
					case CCOL_ID_CHANNEL:
						this.m_HeaderToolTip[i] = "Channel";
						dfltstr = this.m_HeaderToolTip[i];
						name = CCOL_CHANNEL;
						break;
					case CCOL_ID_ADDRESS:
						this.m_HeaderToolTip[i] = "Address";
						dfltstr = this.m_HeaderToolTip[i];
						name = CCOL_ADDRESS;
						break;
					case CCOL_ID_DEVICEDTM:
						this.m_HeaderToolTip[i] = "Device type (DTM)";
						dfltstr = this.m_HeaderToolTip[i];
						name = CCOL_DEVICEDTM;
						break;
					case CCOL_ID_DATACHANGED:
						this.m_HeaderToolTip[i] = "Data changed in project";
						dfltstr = "";
						name = CCOL_DATACHANGED;
						break;
					case CCOL_ID_CONNECTED:
						this.m_HeaderToolTip[i] = "Online state";
						dfltstr = "";
						name = CCOL_CONNECTED;
						break;
					case CCOL_ID_DEVICECHANGED:
						this.m_HeaderToolTip[i] = "Data changed in device";
						dfltstr = "";
						name = CCOL_DEVICECHANGED;
						break;
					case CCOL_ID_DEVICE:
						this.m_HeaderToolTip[i] = "Device";
						dfltstr = this.m_HeaderToolTip[i];
						name = CCOL_DEVICE;
						break;
					case CCOL_ID_STATUS:
						this.m_HeaderToolTip[i] = "Status";
						dfltstr = this.m_HeaderToolTip[i];
						name = CCOL_STATUS;
						break;
					case CCOL_ID_TIMESTAMP:
						this.m_HeaderToolTip[i] = "Timestamp";
						dfltstr = this.m_HeaderToolTip[i];
						name = CCOL_TIMESTAMP;
						break;
					default:
						name = "";
						break;
				}
				if (name != "")
				{
					this.m_HeaderToolTip[i] = this.m_Language.GetString("HeaderTooltip" + i.ToString(), this.m_HeaderToolTip[i]);
					this.gridData[0, name] = this.m_Language.GetString("gridData" + i.ToString(), dfltstr);
				}
			}
			this.m_TableViewStr = this.m_Language.GetString("TableView", "&Tableview");
			this.m_TreeViewStr = this.m_Language.GetString("TreeView", "&Treeview");

			// Row 1 is the host PC root in tree view only; the root label is updated for the new
			// language.
			if (!this.m_TableView && this.gridData.Rows.Count > 1)
			{
				this.gridData[1, CCOL_TAG] = this.m_HostPcStr;
			}
		}
		/// <summary>
		/// Must run right after all data rows are cleared, because it assumes the new row is row 1.
		/// Level -1 makes top-level project rows at level 0 its children; an empty NODEID and no
		/// editing keep it out of id lookups and renaming.
		/// </summary>
		private void AddEmptyRoot()
		{
			int row = 1;

			this.gridData.Rows.Add();
			Row trow = this.gridData.Rows[row];
			trow.IsNode = true;
			trow.Node.Level = -1;
			this.gridData[row, CCOL_NODEID] = "";
			this.gridData[row, CCOL_TAG] = this.m_HostPcStr;
			this.gridData[row, CCOL_TYPE] = NODETYPE.EMPTYROOT;
			this.gridData.SetCellImage(row, this.gridData.Cols[CCOL_TAG].Index, this.imglstData.Images[CIMG_ROOTNODE]);
			trow.AllowEditing = false;
		}

		/// <summary>
		/// Builds the profile text that TransactionRefresh and SetProfileInformation read back. The
		/// COLLAPSED list is empty in table view; in tree view it lists the ids of collapsed rows,
		/// each followed by ';', and skips the root because its id is empty.
		/// </summary>
		internal string GetProfileInformation()
		{
			StringBuilder profile = new StringBuilder();

			PWDebug.TraceIn();

			profile.Append("VIEWMODE=");
			profile.Append((this.m_TableView ? "TABLEVIEW" : "TREEVIEW"));
			profile.Append("\n");
			profile.Append("ColSort");
			profile.Append("=");
			profile.Append(this.m_SortColumnName);
			profile.Append(";");
			profile.Append(((int)this.m_SortOrder).ToString());
			profile.Append("\n");
			profile.Append("ColWidth");
			profile.Append("=");
			for (int i = 0; i < this.gridData.Cols.Count; i++)
			{
				profile.Append(this.gridData.Cols[i].Name);
				profile.Append("|");
				profile.Append(this.gridData.Cols[i].Width.ToString());
				profile.Append("|");
				profile.Append((this.gridData.Cols[i].Visible ? "1" : "0"));
				profile.Append("|");
			}
			profile.Append("\n");
			profile.Append("COLLAPSED=");
			if (!m_TableView)
			{
				for (int i = 1; i < this.gridData.Rows.Count; i++)
				{
					if (!this.gridData.Rows[i].Node.Expanded)
					{
						string pid = this.gridData[i, CCOL_NODEID] as string;
						if (!string.IsNullOrEmpty(pid))
						{
							profile.Append(pid);
							profile.Append(";");
						}
					}
				}
			}
			profile.Append("\n");
			PWDebug.TraceOut(null);
			return profile.ToString();
		}

		#region "Included Imports for IQuaneVelDescriptor"
		/// <summary>
		/// Descriptor id of this control, taken from Consts.
		/// </summary>
		protected override string IQuaneVelDescriptor_Id
		{
			get
			{
				return Consts.CCLASSID_CTRL_PROJECTVIEW;
			}
		}
		#endregion

		#region "Included Imports for IQuaneVelInfomation"
		/// <summary>
		/// Loads the icon resource embedded next to this type; a new Icon object is built on every
		/// get.
		/// </summary>
		public override System.Drawing.Icon IQuaneVelInfomation_Icon
		{
			get
			{
				return new System.Drawing.Icon(this.GetType(), "PWPLANT.ICO");
			}
		}
		#endregion
		/// <summary>
		/// Order matters: m_Source must be set before the events are attached, the column snapshot
		/// must be taken before a saved layout reorders columns, and the first fill runs before the
		/// transaction and selection events are attached. Returns false, doing nothing else, when
		/// the base initialization fails.
		/// </summary>
		protected override bool OnInitialized()
		{
			bool succ = false;

			PWDebug.TraceIn();

			if (base.OnInitialized())
			{
				this.m_Source = (clsAddin) this.Source;

				this.m_Language = new clsControlLanguageHelper(this.m_Source.MainLanguage, this, null);

				this.m_Source.ProjectViewWndId = this.Wnd.Id;

				this.m_Source.PWBO.Project.RemoveProjectNodeEvent += this.Project_RemoveProjectNodeEvent;
				this.m_Source.PWBO.Project.AddProjectNodeEvent += this.Project_AddProjectNodeEvent;
				this.m_Source.PWBO.Project.MoveProjectNodeEvent += this.Project_MoveProjectNodeEvent;

				this.m_Source.PWBO.Action.BeforeOpenProjectEvent += this.Action_BeforeOpenProjectEvent;
				this.m_Source.PWBO.Action.OpenProjectEvent += this.Action_OpenProjectEvent;
				this.m_Source.PWBO.Action.NewProjectEvent += this.QuaneVelAction_NewProjectEvent;

				this.m_Source.PWBO.Diagnosis.ProjectNodeDiagnosisUpdateEvent += this.Diagnosis_ProjectNodeDiagnosisUpdateEvent;

				CellStyle style = this.gridData.Styles.Normal;
				style.TextAlign = TextAlignEnum.LeftCenter;
				style.WordWrap = false;

				this.gridData.SetCellImage(0, this.gridData.Cols[CCOL_CONNECTED].Index, this.imglstData.Images[CIMG_CONNECT]);
				this.gridData.SetCellImage(0, this.gridData.Cols[CCOL_DATACHANGED].Index, this.imglstData.Images[CIMG_DATACHANGED]);
				this.gridData.SetCellImage(0, this.gridData.Cols[CCOL_DEVICECHANGED].Index, this.imglstData.Images[CIMG_DEVICECHANGED]);

				this.m_ColName = new string[this.gridData.Cols.Count];
				this.m_ColDefSize = new int[this.gridData.Cols.Count];
				for (int i = 0; i < this.gridData.Cols.Count; i++)
				{
					this.m_ColDefSize[i] = this.gridData.Cols[i].Width;
					this.m_ColName[i] = this.gridData.Cols[i].Name;
				}

				string regvalue = (string)clsRegistry.GetRegValue(Registry.CurrentUser, Consts.CREGPATH_CURRENTUSER,
					Consts.CCLASSID_ADDIN, Consts.CREGPROJECTVIEW_COLWIDTH, "");

				// A per-user layout whose first column is not TAG is discarded in favour of the
				// machine-wide value; this keeps TAG in column 0, where the grid draws the tree.
				if (regvalue != "")
				{
					string tmpstr = regvalue;
					string str = "";
					string colstr = clsStringUtil.NextString(ref tmpstr, "|", ref str, true);
					if (colstr != CCOL_TAG)
					{
						regvalue = "";
					}
				}
				if (regvalue == "")
				{
					regvalue = (string)clsRegistry.GetRegValue(Registry.LocalMachine, Consts.CREGPATH_HKEYLOCALMACHINE, 
						Consts.CCLASSID_ADDIN, Consts.CREGPROJECTVIEW_COLWIDTH, "");
				}

				this.SetGridLayout(regvalue);

				// Sort follows the same per-user then machine-wide fallback; a part that fails to
				// parse keeps the field defaults, and an empty column name becomes TAG below.
				regvalue = (string)clsRegistry.GetRegValue(Registry.CurrentUser, Consts.CREGPATH_CURRENTUSER,
					Consts.CCLASSID_ADDIN, Consts.CREGPROJECTVIEW_COLSORT, "");
				if (regvalue == "")
				{
					regvalue = (string)clsRegistry.GetRegValue(Registry.LocalMachine, Consts.CREGPATH_HKEYLOCALMACHINE,
					 	Consts.CCLASSID_ADDIN, Consts.CREGPROJECTVIEW_COLSORT, "");
				}
				if (regvalue != "")
				{
					string str = "";
					string ord = "";

					try
					{
						this.m_SortColumnName = clsStringUtil.NextString(ref regvalue, ";", ref str, true);
					}
					catch
					{
					}
					try
					{
						this.m_SortOrder = (SortFlags)System.Convert.ToInt32(clsStringUtil.NextString(ref regvalue, ";", ref ord, true), 10);
					}
					catch
					{
					}
				}

				if (this.m_SortColumnName == "")
				{
					this.m_SortColumnName = CCOL_TAG;
				}
				this.m_UserFlags[0] = (this.m_Source.PWBO.UserRole >= QuaneVelEnumPluginUserLevel.ReadOnly);
				this.m_UserFlags[1] = (this.m_Source.PWBO.UserRole >= QuaneVelEnumPluginUserLevel.NormalUser);
				this.m_UserFlags[2] = (this.m_Source.PWBO.UserRole >= QuaneVelEnumPluginUserLevel.CriticalUser);
				this.m_UserFlags[3] = (this.m_Source.PWBO.UserRole >= QuaneVelEnumPluginUserLevel.Maintenance);
				this.m_UserFlags[4] = (this.m_Source.PWBO.UserRole >= QuaneVelEnumPluginUserLevel.Supervisor);

				// fill profile information
				this.m_Source.SetProfileInfoInterface(this);
				// Localized texts are loaded before the first fill so the root row gets the
				// localized host PC caption.
				this.SetLanguage();
				this.TransactionRefresh(true);
				this.m_Source.PWBO.TransactionEndEvent += this.PWBO_TransactionEndEvent;
				this.m_Source.PWBO.TransactionStartEvent += this.PWBO_TransactionStartEvent;
				this.m_Source.PWBO.SetSelectedProjectNodeEvent += this.PWBO_SetSelectedProjectNodeEvent;

				succ = true;
			}

			PWDebug.TraceOut(null);
			return succ;
		}

		/// <summary>
		/// Finishes any open cell edit and disposes the control when the base unload succeeds;
		/// Dispose then detaches handlers and saves the layout.
		/// </summary>
		protected override bool OnUnload()
		{
			bool succ = false;
			PWDebug.TraceIn();

			if (base.OnUnload() == true)
			{
				if (!this.IsDisposed && !this.Disposing)
				{
					this.gridData.FinishEditing(false);
					this.Dispose();
				}

				succ = true;
			}
			PWDebug.TraceOut(null);

			return succ;
		}

		/// <summary>
		/// Passes the control's language to MainLanguage, then reloads the header texts, tooltips
		/// and menu captions through SetLanguage.
		/// </summary>
		protected override void OnLanguage()
		{
			PWDebug.TraceIn();

			base.OnLanguage();

			if (this.m_Source != null && this.m_Source.MainLanguage != null)
			{
				this.m_Source.MainLanguage.SetLanguageLcid(this.Language, false);
			}
			this.SetLanguage();

			this.m_Language.Update();

			PWDebug.TraceOut(null);
		}

		delegate void RemoveProjectNodeDelegate(IQuaneVelProjectNode node);
		private void Project_RemoveProjectNodeEvent(object sender, PWID.EventArgs.QuaneVelEventActionProjectNodeArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				IQuaneVelProjectNode pnode = e.ProjectNode;

				if (pnode != null)
				{
					// Handlers are detached even inside a transaction so removed nodes stop
					// calling back. Only the row removal waits for the refill; hidden nodes have
					// no row to remove.
					pnode.IconEvent -= this.ProjectNode_IconEvent;
					pnode.VisibleEvent -= this.ProjectNode_VisibleEvent;
					pnode.CaptionEvent -= this.ProjectNode_CaptionEvent;
					pnode.OnlineStateEvent -= this.ProjectNode_OnlineStateEvent;
					pnode.ChangeStateEvent -= this.ProjectNode_ChangeStateEvent;
					pnode.DeviceChangeStateEvent -= this.ProjectNode_DeviceChangeStateEvent;
					pnode.AddressEvent -= this.ProjectNode_AddressEvent;
					pnode.TagnameEvent -= this.ProjectNode_TagnameEvent;

					if (this.m_TransactionCount <= 0)
					{
						if (pnode.Visible)
						{
							// Row removal is posted to the UI thread when the event arrives on
							// another thread.
							if (this.InvokeRequired)
							{
								this.BeginInvoke(new RemoveProjectNodeDelegate(this.RemoveProjectNode), pnode);
							}
							else
							{
								this.RemoveProjectNode(pnode);
							}
						}
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		delegate void AddProjectNodeDelegate(IQuaneVelProjectNode node);
		/// <summary>
		/// Handlers are attached even inside a transaction so the node reports later changes. The
		/// row itself is added only outside a transaction and only for visible nodes; inside one,
		/// the refill at the end adds it.
		/// </summary>
		private void Project_AddProjectNodeEvent(object sender, PWID.EventArgs.QuaneVelEventActionProjectNodeArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				IQuaneVelProjectNode pnode = e.ProjectNode;

				if (pnode != null)
				{
					pnode.IconEvent += this.ProjectNode_IconEvent;
					pnode.VisibleEvent += this.ProjectNode_VisibleEvent;
					pnode.CaptionEvent += this.ProjectNode_CaptionEvent;
					pnode.OnlineStateEvent += this.ProjectNode_OnlineStateEvent;
					pnode.ChangeStateEvent += this.ProjectNode_ChangeStateEvent;
					pnode.DeviceChangeStateEvent += this.ProjectNode_DeviceChangeStateEvent;
					pnode.AddressEvent += this.ProjectNode_AddressEvent;
					pnode.TagnameEvent += this.ProjectNode_TagnameEvent;

					if (this.m_TransactionCount <= 0)
					{
						if (pnode.Visible)
						{
							if (this.InvokeRequired)
							{
								this.BeginInvoke(new AddProjectNodeDelegate(this.AddProjectNode), pnode);
							}
							else
							{
								this.AddProjectNode(pnode);
							}
						}
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		/// <summary>
		/// A move is shown as remove then add, so the row lands under the node's new parent; when
		/// marshalled, both calls are queued in that order. Unlike add and remove, this runs during
		/// transactions too.
		/// </summary>
		private void Project_MoveProjectNodeEvent(object sender, PWID.EventArgs.QuaneVelEventActionMoveProjectNodeArgs e)
		{
			PWDebug.TraceIn();
			if (!this.IsDisposed)
			{
				IQuaneVelProjectNode node = e.ProjectNode;

				if (this.InvokeRequired)
				{
					this.BeginInvoke(new RemoveProjectNodeDelegate(this.RemoveProjectNode), node);
				}
				else
				{
					this.RemoveProjectNode(node);
				}
				if (this.InvokeRequired)
				{
					this.BeginInvoke(new AddProjectNodeDelegate(this.AddProjectNode), node);
				}
				else
				{
					this.AddProjectNode(node);
				}

			}
			PWDebug.TraceOut(null);
		}

		/// <summary>
		/// Skipped during a transaction because the refill rebuilds icons; otherwise the row is
		/// found by node id and the update is marshalled when needed.
		/// </summary>
		private void ProjectNode_IconEvent(object sender, PWID.EventArgs.QuaneVelEventBaseArgs e)
		{
			PWDebug.TraceIn();
			if (!this.IsDisposed)
			{
				if (this.m_TransactionCount <= 0)
				{
					int row;
					string pnodeid = ((IQuaneVelProjectNode)sender).Id;

					for (row = 1; row < this.gridData.Rows.Count; row++)
					{
						if ((string) this.gridData[row, CCOL_NODEID] == pnodeid)
						{
							if (this.InvokeRequired)
							{
								this.BeginInvoke(new UpdateRowDataDelegate(this.UpdateRowIcon), row, (IQuaneVelProjectNode) sender);
							}
							else
							{
								this.UpdateRowIcon(row, (IQuaneVelProjectNode) sender);
							}
							break;
						}
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		/// <summary>
		/// Skipped during a transaction; UpdateProjectNodeVisible adds or removes the row and fixes
		/// the tree levels.
		/// </summary>
		private void ProjectNode_VisibleEvent(object sender, PWID.EventArgs.QuaneVelEventBaseArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				if (this.m_TransactionCount <= 0)
				{
					if (this.InvokeRequired)
					{
						this.BeginInvoke(new UpdateProjectNodeDelegate(this.UpdateProjectNodeVisible), (IQuaneVelProjectNode) sender);
					}
					else
					{
						this.UpdateProjectNodeVisible((IQuaneVelProjectNode) sender);
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		/// <summary>
		/// This and the following per-node handlers are not deferred during a transaction: they
		/// find the node's row by id and rewrite only the affected cells, and nothing happens when
		/// the node has no row.
		/// </summary>
		private void ProjectNode_CaptionEvent(object sender, PWID.EventArgs.QuaneVelEventBaseArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				int row;
				string pnodeid = ((IQuaneVelProjectNode)sender).Id;

				for (row = 1; row < this.gridData.Rows.Count; row++)
				{
					if ((string) this.gridData[row, CCOL_NODEID] == pnodeid)
					{
						this.UpdateProjectNodeCaption(row, (IQuaneVelProjectNode) sender);
						break;
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		private void ProjectNode_ChangeStateEvent(object sender, PWID.EventArgs.QuaneVelEventBaseArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				int row;
				string pnodeid = ((IQuaneVelProjectNode)sender).Id;

				for (row = 1; row < this.gridData.Rows.Count; row++)
				{
					if ((string) this.gridData[row, CCOL_NODEID] == pnodeid)
					{
						this.UpdateProjectNodeChangeState(row, (IQuaneVelProjectNode) sender);
						break;
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		private void ProjectNode_OnlineStateEvent(object sender, PWID.EventArgs.QuaneVelEventBaseArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				int row;
				string pnodeid = ((IQuaneVelProjectNode)sender).Id;

				for (row = 1; row < this.gridData.Rows.Count; row++)
				{
					if ((string) this.gridData[row, CCOL_NODEID] == pnodeid)
					{
						this.UpdateProjectNodeConnectState(row, (IQuaneVelProjectNode) sender);
						break;
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		private void ProjectNode_DeviceChangeStateEvent(object sender, PWID.EventArgs.QuaneVelEventBaseArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				int row;
				string pnodeid = ((IQuaneVelProjectNode)sender).Id;

				for (row = 1; row < this.gridData.Rows.Count; row++)
				{
					if ((string) this.gridData[row, CCOL_NODEID] == pnodeid)
					{
						this.UpdateProjectNodeDeviceChangeState(row, (IQuaneVelProjectNode) sender);
						break;
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		private void ProjectNode_AddressEvent(object sender, PWID.EventArgs.QuaneVelEventBaseArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				int row;
				string pnodeid = ((IQuaneVelProjectNode)sender).Id;

				for (row = 1; row < this.gridData.Rows.Count; row++)
				{
					if ((string) this.gridData[row, CCOL_NODEID] == pnodeid)
					{
						this.UpdateProjectNodeAddress(row, ((IQuaneVelProjectNode) sender).Address);
						break;
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		private void ProjectNode_TagnameEvent(object sender, PWID.EventArgs.QuaneVelEventBaseArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				int row;
				string pnodeid = ((IQuaneVelProjectNode)sender).Id;

				for (row = 1; row < this.gridData.Rows.Count; row++)
				{
					if ((string) this.gridData[row, CCOL_NODEID] == pnodeid)
					{
						this.UpdateProjectNodeTagname(row, ((IQuaneVelProjectNode) sender).Tagname);
						break;
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		/// <summary>
		/// Each transaction start raises the count; the matching end event lowers it through
		/// EndTransaction.
		/// </summary>
		private void PWBO_TransactionStartEvent(object sender, PWID.EventArgs.QuaneVelEventBeforeActionBaseArgs e)
		{
			lock (this.m_LockObject)
			{
				this.m_TransactionCount++;
			}
		}

		/// <summary>
		/// EndTransaction refills once the last open transaction has closed.
		/// </summary>
		private void PWBO_TransactionEndEvent(object sender, PWID.EventArgs.QuaneVelEventActionBaseArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				this.EndTransaction();
			}
			PWDebug.TraceOut(null);
		}

		delegate void SelectProjectNodeDelegate(IQuaneVelProjectNode node);

		/// <summary>
		/// Mirrors the model's selection into the grid, marshalled to the UI thread when needed.
		/// </summary>
		private void PWBO_SetSelectedProjectNodeEvent(object sender, PWID.EventArgs.QuaneVelEventActionProjectNodeArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				if (this.InvokeRequired)
				{
					this.BeginInvoke(new SelectProjectNodeDelegate(this.SelectProjectNode), e.ProjectNode);
				}
				else
				{
					this.SelectProjectNode(e.ProjectNode);
				}
			}
			PWDebug.TraceOut(null);
		}

		/// <summary>
		/// Outside a transaction the grid is refilled at once and the new nodes are subscribed;
		/// inside one, m_RefreshCallbacks asks the refill after the transaction to subscribe them.
		/// </summary>
		private void QuaneVelAction_NewProjectEvent(object sender, PWID.EventArgs.QuaneVelEventActionProjectArgs e)
		{
			PWDebug.TraceIn();

			if (!this.IsDisposed)
			{
				if (this.m_TransactionCount <= 0)
				{
					if (this.InvokeRequired)
					{
						this.BeginInvoke(new FillProjectViewDelegate(this.FillProjectview), true, this.m_Source.PWBO.Project.Collection);
					}
					else
					{
						this.FillProjectview(true, this.m_Source.PWBO.Project.Collection);
					}
				}
				else
				{
					this.m_RefreshCallbacks = true;
				}
			}
			PWDebug.TraceOut(null);
		}

		/// <summary>
		/// Opening a project counts as a transaction, so per-node events during loading are skipped
		/// until OpenProjectEvent closes it.
		/// </summary>
		private void Action_BeforeOpenProjectEvent(object sender, PWID.EventArgs.QuaneVelEventBeforeActionProjectArgs e)
		{
			lock (this.m_LockObject)
			{
				this.m_TransactionCount++;
			}
		}

		private void Action_OpenProjectEvent(object sender, PWID.EventArgs.QuaneVelEventActionProjectArgs e)
		{
			this.EndTransaction();
		}

		/// <summary>
		/// Armed by a second left click on the already selected device row in column 0, and cleared
		/// by double-clicks, other presses, drags, row changes and collapses.
		/// </summary>
		private bool m_StartRowEditor;
		private System.Timers.Timer m_EditTimer;

		/// <summary>
		/// A left double-click on any data row posts EditNode for the last clicked row and cancels
		/// the grid's own double-click handling; EditNode ignores the root row.
		/// </summary>
		private void gridData_BeforeDoubleClick(object sender, BeforeMouseDownEventArgs e)
		{
			this.m_StartRowEditor = false;

			if (this.m_LastMouseButton == MouseButtons.Left)
			{
				if (this.m_LastClickedRow > 0)
				{
					this.BeginInvoke(new EditNodeDelegate(this.EditNode), this.m_LastClickedRow);
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// A left click in column 0 on the row clicked just before, whose node is the model's
		/// selected node and a device, starts the edit timer; every other press only records the
		/// row.
		/// </summary>
		private void gridData_BeforeMouseDown(object sender, BeforeMouseDownEventArgs e)
		{
			IQuaneVelProjectNode pnode = null;
			this.m_StartRowEditor = false;

			HitTestInfo info = this.gridData.HitTest(new System.Drawing.Point(e.X, e.Y));

			if (e.Button == MouseButtons.Left)
			{
				if (info.Row > 0)
				{
					if (info.Column == 0)
					{
						if (this.m_LastClickedRow == info.Row)
						{
							// is selected row
							pnode = this.m_Source.PWBO.Project.GetProjectNode((string)this.gridData[info.Row, CCOL_NODEID]);
							if (pnode != null && pnode == this.m_Source.PWBO.SelectedProjectNode)
							{
								if (pnode.NodeTyp == QuaneVelEnumProjectNodeTyp.DEVICE)
								{
									this.m_StartRowEditor = true;
									this.m_EditTimer.Start();
								}
							}
						}
					}
				}
			}
			this.m_LastClickedRow = info.Row;
		}

		/// <summary>
		/// Records the column and order for GetProfileInformation and the registry, sorts by the
		/// rank column, and marks the event handled so the grid does not sort on its own.
		/// </summary>
		private void gridData_BeforeSort(object sender, SortColEventArgs e)
		{
			this.m_SortColumnName = this.gridData.Cols[e.Col].Name;
			this.m_SortOrder = e.Order;

			int sortcol = this.GetSortColumn(e.Col);

			if (this.m_TableView)
			{
				this.gridData.Sort(e.Order, sortcol);

				for (int i = 1; i < this.gridData.Rows.Count; i++)
				{
					// After sorting the table, the host PC root row, if present, is moved to the
					// bottom.
					if ((NODETYPE) this.gridData[i, CCOL_TYPE] == NODETYPE.EMPTYROOT)
					{
						this.gridData.Rows[i].Move(this.gridData.Rows.Count - 1);
						break;
					}
				}
			}
			else
			{
				// Tree view sorts only the children of nodes whose first child is a device, using
				// the same rule as FillProjectview, then scrolls the selected row back into view.
				for (int i = 1; i < this.gridData.Rows.Count; i++)
				{
					if (this.gridData.Rows[i].Node.Children > 0)
					{
						IQuaneVelProjectNode pnode = this.m_Source.PWBO.Project.GetProjectNode((string) this.gridData[i + 1, CCOL_NODEID]);
						if (pnode != null && pnode.NodeTyp == QuaneVelEnumProjectNodeTyp.DEVICE)
						{
							this.gridData.Rows[i].Node.Sort(e.Order, sortcol, sortcol);
						}
					}
				}

				if (this.gridData.RowSel > 0)
				{
					this.gridData.Rows[this.gridData.RowSel].Node.EnsureVisible();
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// A user collapse notifies the project of a change, since collapsed rows are part of the
		/// profile text from GetProfileInformation; collapses made while the code itself changes
		/// the grid are not reported.
		/// </summary>
		private void gridData_BeforeCollapse(object sender, RowColEventArgs e)
		{
			if (!this.ChangeBlocked)
			{
				this.m_Source.PWBO.Project.BeginTriggerProjectChange(clsGuid.GetGuid(false), null, null);
			}
			this.m_StartRowEditor = false;
		}

		/// <summary>
		/// The dropped text is an id, looked up first as a clipboard node (an exception counts as
		/// not found), then in the catalogue, then in the update catalogue. Dropping on a project
		/// row uses that node as parent; dropping on the root uses no parent. Only drops that
		/// IsValidParent accepts are added.
		/// </summary>
		private void gridData_DragDrop(object sender, DragEventArgs e)
		{
			this.m_StartRowEditor = false;

			HitTestInfo info = this.gridData.HitTest(this.gridData.PointToClient(new System.Drawing.Point(e.X, e.Y)));
			if (info.Row > 0)
			{
				string nodeid = "";
				string cbpath = "";
				IQuaneVelClipboardNode cbpnode = null;
				IQuaneVelCatalogueNode cnode = null;

				if (e.Data.GetDataPresent(DataFormats.Text))
				{
					this.Cursor = Cursors.WaitCursor;

					nodeid = (string) e.Data.GetData(DataFormats.Text);
					try
					{
						cbpnode = this.m_Source.PWBO.Clipboard.GetClipboardNode(nodeid);
					}
					catch
					{
						cbpnode = null;
					}

					if (cbpnode == null)
					{
						foreach (IQuaneVelCatalogueNode cnd in this.m_Source.PWBO.Catalogue.Collection)
						{
							if (cnd.Id == nodeid)
							{
								cnode = cnd;
								break;
							}
						}
						if (cnode == null && this.m_Source.PWBO.UpdateManager != null)
						{
							foreach (IQuaneVelCatalogueNode cnd in this.m_Source.PWBO.UpdateManager.UpdateCatalogue.Collection)
							{
								if (cnd.Id == nodeid)
								{
									cnode = cnd;
									break;
								}
							}
						}
					}
					else
					{
						cbpath = nodeid;
						cnode = cbpnode.CatalogueObject;
					}

					if (cnode != null)
					{
						NODETYPE nodetyp = (NODETYPE)this.gridData[info.Row, CCOL_TYPE];
						if (nodetyp == NODETYPE.PROJECTNODE)
						{
							nodeid = ((string)this.gridData[info.Row, CCOL_NODEID]);
						}
						else
						{
							nodeid = "";
						}

						if (this.IsValidParent(cnode, this.m_Source.PWBO.Project.GetProjectNode(nodeid)))
						{
							if (cbpnode != null)
							{
								// Clipboard nodes and catalogue nodes are added through different
								// UI actions under the same parent.
								this.m_Source.PWBO.UserInterface.Action.ProjectAddClipboardNode(clsGuid.GetGuid(false),
									this.m_Source.PWBO.Project.GetProjectNode(nodeid), this.m_Source.PWBO.Clipboard.GetClipboardNode(cbpath));
							}
							else
							{
								this.m_Source.PWBO.UserInterface.Action.ProjectAddCatalogueNode(clsGuid.GetGuid(false),
									this.m_Source.PWBO.Project.GetProjectNode(nodeid), cnode);
							}
						}
					}
					this.Cursor = null;
				}
			}
		}

		/// <summary>
		/// Runs the same lookup and IsValidParent check as DragDrop, but only sets the effect: Move
		/// for a valid target, None otherwise.
		/// </summary>
		private void gridData_DragOver(object sender, DragEventArgs e)
		{
			DragDropEffects eft = DragDropEffects.None;
			this.m_StartRowEditor = false;

			HitTestInfo info = this.gridData.HitTest(this.gridData.PointToClient(new System.Drawing.Point(e.X, e.Y)));
			if (info.Row > 0)
			{
				string nodeid = "";
				IQuaneVelClipboardNode cbpnode = null;
				IQuaneVelCatalogueNode cnode = null;

				if (e.Data.GetDataPresent(DataFormats.Text))
				{
					nodeid = (string) e.Data.GetData(DataFormats.Text);
					try
					{
						cbpnode = this.m_Source.PWBO.Clipboard.GetClipboardNode(nodeid);
					}
					catch
					{
						cbpnode = null;
					}

					if (cbpnode == null)
					{
						foreach (IQuaneVelCatalogueNode cnd in this.m_Source.PWBO.Catalogue.Collection)
						{
							if (cnd.Id == nodeid)
							{
								cnode = cnd;
								break;
							}
						}
						if (cnode == null && this.m_Source.PWBO.UpdateManager != null)
						{
							foreach (IQuaneVelCatalogueNode cnd in this.m_Source.PWBO.UpdateManager.UpdateCatalogue.Collection)
							{
								if (cnd.Id == nodeid)
								{
									cnode = cnd;
									break;
								}
							}
						}
					}
					else
					{
						cnode = cbpnode.CatalogueObject;
					}
					if (cnode != null)
					{
						NODETYPE nodetyp = (NODETYPE)this.gridData[info.Row, CCOL_TYPE];
						if (nodetyp == NODETYPE.PROJECTNODE)
						{
							nodeid = ((string)this.gridData[info.Row, CCOL_NODEID]);
						}
						else
						{
							nodeid = "";
						}

						if (this.IsValidParent(cnode, this.m_Source.PWBO.Project.GetProjectNode(nodeid)))
						{
							eft = DragDropEffects.Move;
						}
					}
				}
			}
			e.Effect = eft;
		}

		/// <summary>
		/// Plain keys count only without Shift, Alt and Ctrl, and Ctrl shortcuts only with Ctrl
		/// alone. Delete and Ctrl+C, X and V need the Maintenance flag; F2 needs the CriticalUser
		/// flag, an editable row, the TAG column selected and no editor already open.
		/// </summary>
		private void gridData_KeyDown(object sender, KeyEventArgs e)
		{
			if (!e.Handled)
			{
				bool onlyctrl = false;
				bool nomodifier = false;

				if (!(e.Shift || e.Alt))
				{
					if (e.Control)
					{
						onlyctrl = true;
					}
					else
					{
						nomodifier = true;
					}
				}

				if (nomodifier)
				{
					switch (e.KeyCode)
					{
						case Keys.Delete:
							if (this.m_UserFlags[3] == true)
							{
								this.DeleteSelectedProjectNode(true);
								e.Handled = true;
							}
							break;
						case Keys.F2:
							if (this.m_UserFlags[2] && this.gridData.Row > 0 && this.gridData.Rows[this.gridData.Row].AllowEditing &&
								this.gridData.Cols[this.gridData.ColSel].Name == CCOL_TAG && this.txtEditor.Visible == false)
							{
								this.gridData.StartEditing();
								e.Handled = true;
							}
							break;
					}
				}
				if (onlyctrl)
				{
					switch (e.KeyCode)
					{
						case Keys.C:
							if (this.m_UserFlags[3] == true)
							{
								this.CopySelectedProjectNodeToClipboard();
								e.Handled = true;
							}
							break;
						case Keys.X:
							if (this.m_UserFlags[3] == true)
							{
								// Cut deletes without asking, and only after the copy succeeded.
								if (this.CopySelectedProjectNodeToClipboard())
								{
									this.DeleteSelectedProjectNode(false);
								}
								e.Handled = true;
							}
							break;
						case Keys.V:
							if (this.m_UserFlags[3] == true)
							{
								// Pastes the model's selected clipboard node under the selected
								// project node, which is null on the root row.
								this.m_Source.PWBO.UserInterface.Action.ProjectAddClipboardNode(clsGuid.GetGuid(false), this.GetSelectedProjectNode(),
									this.m_Source.PWBO.SelectedClipboardNode);
								e.Handled = true;
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// A right click on the header builds a menu with one item per column id at position equal
		/// to the id (TAG disabled, so it cannot be hidden), then a separator and the tree and
		/// table items. A right click on a data row shows the device menu for its node, or null for
		/// the root.
		/// </summary>
		private void gridData_MouseDown(object sender, MouseEventArgs e)
		{
			this.m_LastMouseButton = e.Button;
			if (e.Button == MouseButtons.Right)
			{
				HitTestInfo info = this.gridData.HitTest(new System.Drawing.Point(e.X, e.Y));

				if (info.Row == 0)
				{
					int i;
					ContextMenu contextMenu = new ContextMenu();
					MenuItem cmItem;
					string colname = "";

					for (i = 0; i < this.m_HeaderToolTip.Length; i++)
					{
						colname = this.GetColnameFromIndex(i);
						if (colname != "")
						{
							cmItem = new MenuItem(this.GetHeaderTooltip(colname));
							cmItem.Checked = this.gridData.Cols[colname].Visible;
							cmItem.Enabled = i > 0;
							cmItem.Click += this.mnHeaderColumn_Click;
							contextMenu.MenuItems.Add(i, cmItem);
						}
					}
					cmItem = new MenuItem("-");
					contextMenu.MenuItems.Add(i++, cmItem);

					cmItem = new MenuItem(this.m_TreeViewStr);
					cmItem.Checked = !this.m_TableView;
					cmItem.Enabled = this.m_TableView;
					cmItem.Click += this.mnHeaderTableView_Click;
					contextMenu.MenuItems.Add(i++, cmItem);

					cmItem = new MenuItem(this.m_TableViewStr);
					cmItem.Checked = this.m_TableView;
					cmItem.Enabled = !this.m_TableView;
					cmItem.Click += this.mnHeaderTableView_Click;
					contextMenu.MenuItems.Add(i++, cmItem);

					contextMenu.Show(this, new System.Drawing.Point(e.X, e.Y));
				}
				else if (info.Row > 0)
				{
					IQuaneVelProjectNode pnode = null;

					NODETYPE nodetyp = (NODETYPE)this.gridData[info.Row, CCOL_TYPE];
					if (nodetyp == NODETYPE.PROJECTNODE)
					{
						pnode = this.m_Source.PWBO.Project.GetProjectNode((string)this.gridData[info.Row, CCOL_NODEID]);
					}
					if (this.m_Source != null && this.m_Source.PWPOUiKernel != null)
					{
						this.m_Source.PWPOUiKernel.BeginShowDeviceMenu(clsGuid.GetGuid(false), pnode, null, null);
					}
				}
			}

			// A left press arms drag detection with a box of the system drag size around the
			// pointer; other buttons disarm it.
			if (e.Button == MouseButtons.Left)
			{
				this.m_DragBox = new System.Drawing.Rectangle(
					new System.Drawing.Point(e.X - SystemInformation.DragSize.Width / 2,
						e.Y - SystemInformation.DragSize.Height / 2), SystemInformation.DragSize);
			}
			else
			{
				this.m_DragBox = System.Drawing.Rectangle.Empty;
			}
		}

		/// <summary>
		/// Sets the tooltip: the column tooltip on the header, the device caption on ordinary data
		/// cells, and the diagnosis text plus timestamp on STATUS cells outside the host PC row.
		/// SetToolTip is called only when the text changes.
		/// </summary>
		private void gridData_MouseMove(object sender, MouseEventArgs e)
		{
			HitTestInfo info = this.gridData.HitTest(new System.Drawing.Point(e.X, e.Y));
			string str;

			if (info.Row == 0 && info.Column > -1)
			{
				str = this.GetHeaderTooltip(this.gridData.Cols[info.Column].Name);
			}
			else if(info.Row > 0)
			{
				string name = this.gridData.Cols[info.Column].Name;
				
				if (name != CCOL_TAG && name != CCOL_STATUS)
				{
					str = ((string) this.gridData[info.Row, CCOL_DEVICE]);
				}
				else if(name == CCOL_STATUS && this.gridData[info.Row, CCOL_TAG].ToString() != this.m_HostPcStr)
				{
					IQuaneVelProjectNodeDiagnosis diag = this.m_Source.PWBO.Project.GetProjectNode((string) this.gridData[info.Row, CCOL_NODEID]) as IQuaneVelProjectNodeDiagnosis;

					if (diag != null)
					{
						string state = DiagnosisInfo.GetText(diag.State);
						
						string times = (string)this.gridData[info.Row, CCOL_TIMESTAMP];
						if (string.IsNullOrEmpty(times))
						{
							str = state;
						}
						else
						{
							str = state + " - " + times;
						}
					}
					else
					{
						str = "";
					}
				}
				else
				{
					str = "";
				}
			}
			else
			{
				str = "";
			}
			if (this.ToolTip.GetToolTip(this.gridData) != str)
			{
				this.ToolTip.SetToolTip(this.gridData, str);
			}

			// A drag starts only with the Maintenance flag, the left button held, the pointer
			// outside the drag box and a project node row, and carries the node id as text.
			if (this.m_UserFlags[3] &&
				e.Button == MouseButtons.Left && this.m_DragBox != System.Drawing.Rectangle.Empty &&
				!this.m_DragBox.Contains(e.X, e.Y) && info.Row > 0)
			{
				string nodeid;
				NODETYPE nodetyp = (NODETYPE)this.gridData[info.Row, CCOL_TYPE];
				
				if (nodetyp == NODETYPE.PROJECTNODE)
				{
					nodeid = ((string) this.gridData[info.Row, CCOL_NODEID]);
					this.gridData.DoDragDrop(nodeid, DragDropEffects.Move);
				}
			}
		}
		
		/// <summary>
		/// Disarms drag detection so moving with the button down cannot start a drag without a
		/// fresh press.
		/// </summary>
		private void gridData_MouseUp(object sender, MouseEventArgs e)
		{
			this.m_DragBox = System.Drawing.Rectangle.Empty;
		}

		/// <summary>
		/// Pushes a user's row change to the model: a project row selects its node, while the root,
		/// the header or no selection clears it. It then selects the first plant node bound to that
		/// project node unless the plant selection already points to it.
		/// </summary>
		private void gridData_RowColChange(object sender, System.EventArgs e)
		{
			this.m_StartRowEditor = false;
			if (!this.ChangeBlocked)
			{
				if (this.gridData.RowSel > 0)
				{
					if (this.gridData[this.gridData.RowSel, CCOL_TYPE] != null)
					{
						switch ((NODETYPE)this.gridData[this.gridData.RowSel, CCOL_TYPE])
						{
							case NODETYPE.EMPTYROOT:
								this.m_Source.PWBO.BeginSetSelectedProjectNode(clsGuid.GetGuid(false), null, null, null);
								break;
							case NODETYPE.PROJECTNODE:
								this.m_Source.PWBO.BeginSetSelectedProjectNode(clsGuid.GetGuid(false),
									this.m_Source.PWBO.Project.GetProjectNode((string) this.gridData[this.gridData.RowSel, CCOL_NODEID]), null, null);
								break;
						}
					}
				}
				else
				{
					this.m_Source.PWBO.BeginSetSelectedProjectNode(clsGuid.GetGuid(false), null, null, null);
				}

				IQuaneVelProjectNode pnode = this.GetSelectedProjectNode();

				if (pnode != null)
				{
					if (this.m_Source.PWBO.SelectedPlantNode == null || this.m_Source.PWBO.SelectedPlantNode.ProjectNode != pnode)
					{
						foreach (IQuaneVelPlantNode pr in this.m_Source.PWBO.Plant.Collection)
						{
							if (pr.ProjectNode == pnode)
							{
								this.m_Source.PWBO.BeginSetSelectedPlantNode(clsGuid.GetGuid(false), pr, null, null);
								break;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Only TAG edits are checked. A changed tag is applied through BeginSetTagname and waited
		/// for at once with EndSetTagname; on failure the editor text is reset to the current tag.
		/// </summary>
		private void gridData_ValidateEdit(object sender, ValidateEditEventArgs arg)
		{
			if (this.gridData.Cols[arg.Col].Name == CCOL_TAG)
			{
				bool succ = false;
				string tag = this.gridData.Editor.Text;
				IQuaneVelProjectNode pnode = this.m_Source.PWBO.Project.GetProjectNode((string)this.gridData[this.gridData.RowSel, CCOL_NODEID]);
				if (pnode != null)
				{
					if (pnode.Tagname != tag)
					{
						string tranid = clsGuid.GetGuid(false);
						IAsyncResult iar = pnode.BeginSetTagname(tranid, tag, null, null);

						if (iar != null)
						{
							succ = pnode.EndSetTagname(iar);
						}
						if (!succ)
						{
							this.gridData.Editor.Text = pnode.Tagname;
						}
					}
				}
			}
		}

		private void gridData_Enter(object sender, System.EventArgs e)
		{
			this.ChangeHighlightStyle(true);
		}
		
		private void gridData_Leave(object sender, System.EventArgs e)
		{
			this.ChangeHighlightStyle(false);
		}

		/// <summary>
		/// The first call copies the grid's Highlight style into "_HighlightOriginal" and builds
		/// the grey "_HighlightInactive"; later calls copy the colors and border of one of them
		/// into the live Highlight style. The constructor makes the first call, so the original is
		/// saved before it is ever changed.
		/// </summary>
		private void ChangeHighlightStyle(bool bActivated)
		{
			if (this.gridData.Styles.Contains("_HighlightOriginal") == false)
			{
				this.gridData.Styles.Add("_HighlightOriginal", this.gridData.Styles.Highlight);
			}

			if (this.gridData.Styles.Contains("_HighlightInactive") == false)
			{
				CellStyle tmpStyle = this.gridData.Styles.Add("_HighlightInactive", this.gridData.Styles.Highlight);

				tmpStyle.BackColor = System.Drawing.SystemColors.Control;
				tmpStyle.ForeColor = System.Drawing.SystemColors.WindowText;
				tmpStyle.Border.Color = System.Drawing.SystemColors.ControlLightLight;
				tmpStyle.Border.Direction = BorderDirEnum.Vertical;
			}

			CellStyle cs;

			if (bActivated)
			{
				cs = this.gridData.Styles["_HighlightOriginal"];
			}
			else
			{
				cs = this.gridData.Styles["_HighlightInactive"];
			}

			this.gridData.Styles.Highlight.BackColor = cs.BackColor;
			this.gridData.Styles.Highlight.ForeColor = cs.ForeColor;
			this.gridData.Styles.Highlight.Border.Color = cs.Border.Color;
			this.gridData.Styles.Highlight.Border.Direction = cs.Border.Direction;
		}
		
		/// <summary>
		/// The menu item's position equals its column id, which maps back to the column name; a
		/// column shown again with a width under 2 pixels gets the width captured in OnInitialized.
		/// </summary>
		private void mnHeaderColumn_Click(object sender, System.EventArgs e)
		{
			PWDebug.TraceIn();

			MenuItem mnItem = (MenuItem)sender;
			string colname = this.GetColnameFromIndex(mnItem.Index);
			if (colname != "")
			{
				this.gridData.Cols[colname].Visible = !this.gridData.Cols[colname].Visible;
				if (this.gridData.Cols[colname].Visible && this.gridData.Cols[colname].Width < 2)
				{
					this.gridData.Cols[colname].Width = this.GetDefColWidth(colname);
				}
			}
			PWDebug.TraceOut(null);
		}

		/// <summary>
		/// Both view-mode items share this handler and only the item for the other mode is enabled,
		/// so a click always toggles. Switching to table view turns rows into plain rows and
		/// removes the root row; switching to tree view rebuilds everything through
		/// FillProjectview.
		/// </summary>
		private void mnHeaderTableView_Click(object sender, System.EventArgs e)
		{
			PWDebug.TraceIn();
			this.m_TableView = !this.m_TableView;
			if (this.m_TableView)
			{
				if (this.gridData.Rows.Count > 1)
				{
					this.Cursor = Cursors.WaitCursor;

					CellStyle style = this.gridData.Styles[CSTYLE_NORMAL];
					for (int i = 1; i < this.gridData.Rows.Count; i++)
					{
						this.gridData.Rows[i].Style = style;
						this.gridData.Rows[i].IsNode = false;
					}
					this.gridData.Rows.Remove(1);
					this.Cursor = null;
				}
			}
			else
			{
				this.gridData.Rows.RemoveRange(1, this.gridData.Rows.Count - 1);
				this.FillProjectview(false, this.m_Source.PWBO.Project.Collection);
			}
			PWDebug.TraceOut(null);
		}

		/// <summary>
		/// Re-posts itself to the UI thread with the same arguments when needed, then updates the
		/// status image, rank and timestamp of the node's row if it has one.
		/// </summary>
		private void Diagnosis_ProjectNodeDiagnosisUpdateEvent(object sender, PWID.EventArgs.QuaneVelEventDiagnosisDataItemArgs e)
		{
			PWDebug.TraceIn();
			if (!this.IsDisposed)
			{
				if (this.InvokeRequired)
				{
					this.BeginInvoke(new EventHandler<QuaneVelEventDiagnosisDataItemArgs>(this.Diagnosis_ProjectNodeDiagnosisUpdateEvent), sender, e);
				}
				else
				{
					int row;
					string pnodeid = e.DataItem.Node.Id;

					for (row = 1; row < this.gridData.Rows.Count; row++)
					{
						if ((string) this.gridData[row, CCOL_NODEID] == pnodeid)
						{
							IQuaneVelProjectNodeDiagnosis diag = e.DataItem.Node as IQuaneVelProjectNodeDiagnosis;
							this.UpdateProjectNodeState(row, diag);
							if (diag != null)
							{
								this.UpdateProjectNodeTimeStamp(row, diag.TimeStamp);
							}
							else
							{
								this.UpdateProjectNodeTimeStamp(row, DateTime.MinValue);
							}
							break;
						}
					}
				}
			}
			PWDebug.TraceOut(null);
		}

		/// <summary>
		/// Rebuilds both bold online fonts from the NORMAL style's current font; any exception is
		/// swallowed and the previous fonts stay.
		/// </summary>
		protected override void OnFontChanged(System.EventArgs e)
		{
			base.OnFontChanged(e);

			try
			{
				this.gridData.Styles[CSTYLE_ONLINE].Font = new System.Drawing.Font(this.gridData.Styles[CSTYLE_NORMAL].Font, FontStyle.Bold);
				this.gridData.Styles[CSTYLE_ONLINEHIGHLIGHT].Font = new System.Drawing.Font(this.gridData.Styles[CSTYLE_NORMAL].Font, FontStyle.Bold);
			}
			catch
			{

			}
		}
	}
}
