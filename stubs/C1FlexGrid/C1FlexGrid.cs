// Stand-in for ComponentOne's C1FlexGrid, which no registry serves: a small grid with only the members the project view calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    public class C1FlexGrid : Control, ISupportInitialize
    {
        const int Indent = 16;
        readonly VScrollBar m_VBar = new VScrollBar();
        readonly List<Row> m_Vis = new List<Row>();
        Row m_Cur, m_EdRow;
        Column m_EdCol;
        Control m_Editor;
        int m_Col, m_Top, m_SortCol = -1, m_SizeCol = -1, m_SizeX, m_SizeW;
        SortFlags m_SortOrder;
        DropModeEnum m_DropMode;
        bool m_Dirty = true, m_Extend, m_InFinish;

        public C1FlexGrid()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            Rows = new RowCollection(this);
            Cols = new ColumnCollection();
            Styles = new CellStyleCollection(this);
            Tree = new GridTree();
            Rows.Count = 1;
            m_VBar.Dock = DockStyle.Right;
            m_VBar.Visible = false;
            m_VBar.ValueChanged += delegate
            {
                FinishEditing(false);
                m_Top = m_VBar.Value;
                Invalidate();
            };
            Controls.Add(m_VBar);
        }

        public event BeforeMouseDownEventHandler BeforeMouseDown;
        public event BeforeMouseDownEventHandler BeforeDoubleClick;
        public event RowColEventHandler BeforeCollapse;
        public event ValidateEditEventHandler ValidateEdit;
        public event SortColEventHandler BeforeSort;
        public event EventHandler RowColChange;

        /// <summary>
        /// AllowDragging, FocusRect and SelectionMode are only stored and never read in this stub,
        /// so they change no dragging, focus drawing or selection, as they do in C1FlexGrid.
        /// </summary>
        public AllowDraggingEnum AllowDragging { get; set; }
        public FocusRectEnum FocusRect { get; set; }
        public SelectionModeEnum SelectionMode { get; set; }
        public RowCollection Rows { get; }
        public ColumnCollection Cols { get; }
        public CellStyleCollection Styles { get; }
        public GridTree Tree { get; }
        public Control Editor => m_Editor;
        internal Row CurrentRow => m_Cur;

        public DropModeEnum DropMode
        {
            get { return m_DropMode; }
            set { m_DropMode = value; AllowDrop = value == DropModeEnum.Manual; }
        }

        public bool ExtendLastCol
        {
            get { return m_Extend; }
            set { m_Extend = value; Invalidate(); }
        }

        public int Row
        {
            get { return m_Cur == null ? -1 : m_Cur.Index; }
            set { SetCursor(value > 0 && value < Rows.Count ? Rows[value] : null, m_Col); }
        }

        /// <summary>
        /// RowSel is just Row here and ColSel moves the cursor column, whereas in C1FlexGrid both
        /// set the far corner of the selection apart from the cursor.
        /// </summary>
        public int RowSel
        {
            get { return Row; }
            set { Row = value; }
        }

        public int ColSel
        {
            get { return m_Col; }
            set { SetCursor(m_Cur, value); }
        }

        /// <summary>
        /// Only the Width and Visible keys of each column entry are read here, while C1FlexGrid
        /// also applies the other column settings the string carries.
        /// </summary>
        public string ColumnInfo
        {
            set
            {
                Cols.m_List.Clear();
                Parse(value, (name, key, v) =>
                {
                    if (key == null)
                    {
                        Cols.m_List.Add(new Column(this, name));
                    }
                    else if (key == "Width" && int.TryParse(v, out var w))
                    {
                        Cols[Cols.Count - 1].Width = w;
                    }
                    else if (key == "Visible")
                    {
                        Cols[Cols.Count - 1].Visible = !string.Equals(v, "False", StringComparison.OrdinalIgnoreCase);
                    }
                });
                Invalidate();
            }
        }

        public string StyleInfo
        {
            set
            {
                Parse(value, (name, key, v) =>
                {
                    var st = Styles.GetOrAdd(name);
                    try
                    {
                        switch (key)
                        {
                            case "Font":
                                st.Font = (Font)new FontConverter().ConvertFromInvariantString(v);
                                break;
                            case "BackColor":
                                st.BackColor = (Color)new ColorConverter().ConvertFromInvariantString(v);
                                break;
                            case "ForeColor":
                                st.ForeColor = (Color)new ColorConverter().ConvertFromInvariantString(v);
                                break;
                            case "TextAlign":
                                st.TextAlign = (TextAlignEnum)Enum.Parse(typeof(TextAlignEnum), v);
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // A value this stand-in cannot read leaves the default, as unknown keys do.
                    }
                });
            }
        }

        // Both designer strings are tab-separated "Name{Key:Value;Key:Value;}" entries; add gets
        // (name, null, null) at the start of each entry, then (name, key, value) per item.
        static void Parse(string text, Action<string, string, string> add)
        {
            foreach (var def in (text ?? "").Split('\t'))
            {
                int b = def.IndexOf('{');
                if (b < 0) continue;
                string name = def.Substring(0, b).Trim();
                add(name, null, null);
                foreach (var item in def.Substring(b + 1).Trim().TrimEnd('}').Split(';'))
                {
                    int c = item.IndexOf(':');
                    if (c > 0)
                    {
                        add(name, item.Substring(0, c).Trim(), item.Substring(c + 1).Trim());
                    }
                }
            }
        }

        public object this[int row, int col]
        {
            get { return Rows[row].Get(Cols[col]); }
            set { Rows[row].Set(Cols[col], value); }
        }

        public object this[int row, string colName]
        {
            get { return Rows[row][colName]; }
            set { Rows[row][colName] = value; }
        }

        public void BeginInit() { }

        public void EndInit() { }

        public void SetCellImage(int row, int col, Image img)
        {
            Rows[row].Cell(Cols[col], true).Image = img;
            Invalidate();
        }

        public CellRange GetCellRange(int row, int col) => new CellRange(Rows[row], Cols[col]);

        int RowH => Rows.DefaultSize;
        int ViewW => ClientSize.Width - (m_VBar.Visible ? m_VBar.Width : 0);
        int PageRows => Math.Max(1, (ClientSize.Height - RowH) / RowH);

        // Drawn x and width of every column; hidden columns get width 0.
        void ColGeo(out int[] x, out int[] w)
        {
            int n = Cols.Count, pos = 0, last = -1;
            x = new int[n];
            w = new int[n];
            for (int i = 0; i < n; i++)
            {
                x[i] = pos;
                w[i] = Cols[i].Visible ? Cols[i].Width : 0;
                pos += w[i];
                if (w[i] > 0)
                {
                    last = i;
                }
            }
            if (m_Extend && last >= 0 && pos < ViewW)
            {
                w[last] += ViewW - pos;
            }
        }

        // Space taken by the tree indent and +/- glyph in front of a cell's image and text.
        int TreeIndent(Row r, int col)
        {
            return col == Tree.Column && r.IsNode && r.Index > 0 ? Math.Max(0, r.Level + 1) * Indent + Indent : 0;
        }

        Size ImageSize(Image img)
        {
            int h = Math.Min(img.Height, RowH - 1);
            return new Size(img.Width * h / Math.Max(1, img.Height), h);
        }

        int EdgeAt(int x, out int width)
        {
            ColGeo(out var xs, out var ws);
            int found = -1;
            width = 0;
            for (int i = 0; i < xs.Length; i++)
            {
                if (ws[i] > 0 && Math.Abs(x - xs[i] - ws[i]) <= 3)
                {
                    found = i;
                    width = ws[i];
                }
            }
            return found;
        }

        // Visibility and the scroll bar are recomputed lazily, so bulk row edits stay linear.
        internal void Dirty()
        {
            m_Dirty = true;
            Invalidate();
        }

        internal void Sync()
        {
            if (!m_Dirty) return;
            m_Dirty = false;
            m_Vis.Clear();
            int hide = int.MaxValue;
            for (int i = 1; i < Rows.Count; i++)
            {
                var r = Rows[i];
                r.m_Vis = r.Level <= hide;
                if (r.m_Vis)
                {
                    m_Vis.Add(r);
                    hide = r.IsNode && !r.m_Expanded ? r.Level : int.MaxValue;
                }
            }
            int page = PageRows, top = Math.Max(0, Math.Min(m_Top, m_Vis.Count - page));
            if (m_Vis.Count > page)
            {
                m_VBar.Maximum = m_Vis.Count - 1;
                m_VBar.LargeChange = page;
                m_VBar.Value = top;
                m_VBar.Visible = true;
            }
            else
            {
                m_VBar.Visible = false;
            }
            m_Top = top;
        }

        void ScrollTo(int top)
        {
            m_Top = top;
            Dirty();
            Sync();
        }

        internal void EnsureVisible(Row r)
        {
            int level = r.Level;
            for (int i = r.Index - 1; i > 0; i--)
            {
                var a = Rows[i];
                if (a.Level < level)
                {
                    level = a.Level;
                    a.m_Expanded |= a.IsNode;
                }
            }
            Dirty();
            Sync();
            int p = m_Vis.IndexOf(r);
            if (p >= 0 && p < m_Top)
            {
                ScrollTo(p);
            }
            else if (p >= m_Top + PageRows)
            {
                ScrollTo(p - PageRows + 1);
            }
        }

        internal void SetExpanded(Row r, bool value)
        {
            r.m_Expanded = value;
            Dirty();
            if (!value && m_Cur != null && m_Cur.Index > r.Index && m_Cur.Index < r.Node.End)
            {
                SetCursor(r, m_Col);
            }
        }

        internal void SetCursor(Row r, int col)
        {
            if (r == m_Cur && col == m_Col) return;
            m_Cur = r;
            m_Col = col;
            Invalidate();
            RowColChange?.Invoke(this, EventArgs.Empty);
        }

        internal void SelectRow(Row r, bool selected)
        {
            if (selected)
            {
                SetCursor(r, m_Col);
            }
            else if (m_Cur == r)
            {
                m_Cur = null;
                Invalidate();
            }
        }

        internal void RowsRemoved(int old, int index, int count)
        {
            var cur = m_Cur;
            if (m_Cur != null && old >= index && old < index + count)
            {
                int n = Math.Min(old, Rows.Count - 1);
                m_Cur = n > 0 ? Rows[n] : null;
            }
            if (Row != old || cur != m_Cur)
            {
                RowColChange?.Invoke(this, EventArgs.Empty);
            }
        }

        public HitTestInfo HitTest(Point p)
        {
            Sync();
            ColGeo(out var x, out var w);
            int col = -1, row = -1;
            for (int i = 0; i < x.Length; i++)
            {
                if (w[i] > 0 && p.X >= x[i] && p.X < x[i] + w[i] && p.X < ViewW)
                {
                    col = i;
                }
            }
            if (p.Y >= 0 && p.Y < RowH)
            {
                row = 0;
            }
            else if (p.Y >= RowH && p.Y < ClientSize.Height)
            {
                int k = m_Top + (p.Y - RowH) / RowH;
                row = k < m_Vis.Count ? m_Vis[k].Index : -1;
            }
            // The caller indexes Cols with the column of any data-row hit, so a miss is a miss on both.
            return new HitTestInfo { Row = col < 0 ? -1 : row, Column = col };
        }

        public void Sort(SortFlags order, int col) => Sort(order, col, col);

        /// <summary>
        /// Here only col1 and col2 serve as keys, compared in that order, whereas C1FlexGrid sorts
        /// on every column from col1 through col2.
        /// </summary>
        public void Sort(SortFlags order, int col1, int col2)
        {
            int min = int.MaxValue;
            for (int i = 1; i < Rows.Count; i++)
            {
                min = Math.Min(min, Rows[i].Level);
            }
            SortGroups(1, Rows.Count, min, order, col1, col2);
        }

        // Sorts rows [from, to) as groups, each starting at a row of the given level or above,
        // so every subtree moves with its head row.
        internal void SortGroups(int from, int to, int level, SortFlags order, int col1, int col2)
        {
            if (order == SortFlags.None || to - from < 2) return;
            var groups = new List<List<Row>>();
            for (int i = from; i < to; i++)
            {
                if (groups.Count == 0 || Rows[i].Level <= level)
                {
                    groups.Add(new List<Row>());
                }
                groups[groups.Count - 1].Add(Rows[i]);
            }
            Column a = Cols[col1], b = Cols[col2];
            var cmp = Comparer<List<Row>>.Create((x, y) =>
            {
                int c = Compare(x[0].Get(a), y[0].Get(a));
                return c != 0 ? c : Compare(x[0].Get(b), y[0].Get(b));
            });
            var sorted = order == SortFlags.Descending ? groups.OrderByDescending(g => g, cmp) : groups.OrderBy(g => g, cmp);
            int k = from;
            foreach (var r in sorted.SelectMany(g => g).ToList())
            {
                Rows.m_List[k++] = r;
            }
            Rows.Changed();
        }

        static int Compare(object x, object y)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            var c = x as IComparable;
            if (c != null && x.GetType() == y.GetType()) return c.CompareTo(y);
            return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
        }

        public void StartEditing()
        {
            FinishEditing(false);
            var r = m_Cur;
            if (r == null || r.Editor == null || !r.AllowEditing || m_Col < 0 || m_Col >= Cols.Count) return;
            EnsureVisible(r);
            ColGeo(out var x, out var w);
            if (w[m_Col] == 0) return;
            var cell = r.Cell(Cols[m_Col], false);
            int left = x[m_Col] + 2 + TreeIndent(r, m_Col);
            if (cell != null && cell.Image != null)
            {
                left += ImageSize(cell.Image).Width + 2;
            }
            var ed = r.Editor;
            m_Editor = ed;
            m_EdRow = r;
            m_EdCol = Cols[m_Col];
            if (ed.Parent != this)
            {
                Controls.Add(ed);
            }
            ed.Bounds = new Rectangle(left, RowH * (1 + m_Vis.IndexOf(r) - m_Top),
                Math.Max(20, x[m_Col] + w[m_Col] - left), RowH);
            ed.Text = cell == null || cell.Value == null ? "" : cell.Value.ToString();
            ed.PreviewKeyDown -= EditorPreviewKeyDown;
            ed.PreviewKeyDown += EditorPreviewKeyDown;
            ed.KeyDown -= EditorKeyDown;
            ed.KeyDown += EditorKeyDown;
            ed.LostFocus -= EditorLostFocus;
            ed.LostFocus += EditorLostFocus;
            ed.Visible = true;
            ed.BringToFront();
            ed.Focus();
            (ed as TextBoxBase)?.SelectAll();
        }

        public void FinishEditing(bool cancel)
        {
            var ed = m_Editor;
            if (ed == null || m_InFinish) return;
            // ValidateEdit handlers may show dialogs that take the focus and re-enter here.
            m_InFinish = true;
            try
            {
                if (!cancel)
                {
                    var a = new ValidateEditEventArgs { Row = m_EdRow.Index, Col = m_EdCol.Index };
                    ValidateEdit?.Invoke(this, a);
                    if (!a.Cancel)
                    {
                        m_EdRow.Set(m_EdCol, ed.Text);
                    }
                }
            }
            finally
            {
                m_Editor = null;
                m_InFinish = false;
                bool focused = ed.ContainsFocus;
                ed.Visible = false;
                if (focused)
                {
                    Focus();
                }
            }
        }

        void EditorPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                e.IsInputKey = true;
            }
        }

        void EditorKeyDown(object sender, KeyEventArgs e)
        {
            if (sender == m_Editor && (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape))
            {
                e.Handled = e.SuppressKeyPress = true;
                FinishEditing(e.KeyCode == Keys.Escape);
            }
        }

        void EditorLostFocus(object sender, EventArgs e)
        {
            if (sender == m_Editor)
            {
                FinishEditing(false);
            }
        }

        void Toggle(Row r)
        {
            var a = new RowColEventArgs { Row = r.Index, Col = Tree.Column };
            BeforeCollapse?.Invoke(this, a);
            if (!a.Cancel)
            {
                r.Node.Expanded = !r.m_Expanded;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            var a = new BeforeMouseDownEventArgs { Button = e.Button, Clicks = e.Clicks, X = e.X, Y = e.Y };
            BeforeMouseDown?.Invoke(this, a);
            bool dbl = !a.Cancel && e.Clicks == 2;
            if (dbl)
            {
                BeforeDoubleClick?.Invoke(this, a);
            }
            if (!a.Cancel && e.Button == MouseButtons.Left)
            {
                LeftDown(e, dbl);
            }
            base.OnMouseDown(e);
        }

        void LeftDown(MouseEventArgs e, bool dbl)
        {
            var h = HitTest(e.Location);
            if (e.Y < RowH)
            {
                int col = EdgeAt(e.X, out m_SizeW);
                if (col >= 0)
                {
                    m_SizeCol = col;
                    m_SizeX = e.X;
                }
                else if (h.Column >= 0 && !dbl)
                {
                    var order = h.Column == m_SortCol && m_SortOrder == SortFlags.Ascending ? SortFlags.Descending : SortFlags.Ascending;
                    var a = new SortColEventArgs { Col = h.Column, Order = order };
                    m_SortCol = h.Column;
                    m_SortOrder = order;
                    BeforeSort?.Invoke(this, a);
                    if (!a.Handled)
                    {
                        Sort(a.Order, a.Col);
                    }
                }
                return;
            }
            if (h.Row <= 0) return;
            var r = Rows[h.Row];
            ColGeo(out var x, out var w);
            int glyph = h.Column == Tree.Column && r.HasKids ? x[h.Column] + 2 + TreeIndent(r, h.Column) - Indent : int.MinValue;
            if (e.X >= glyph && e.X < glyph + Indent)
            {
                Toggle(r);
                return;
            }
            SetCursor(r, h.Column);
            if (dbl && r.HasKids)
            {
                Toggle(r);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_SizeCol >= 0)
            {
                Cols[m_SizeCol].Width = m_SizeW + e.X - m_SizeX;
            }
            else
            {
                // null falls back to the parent's cursor, so the caller's wait cursor still shows.
                Cursor = e.Y < RowH && EdgeAt(e.X, out _) >= 0 ? Cursors.VSplit : null;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            m_SizeCol = -1;
            base.OnMouseUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            ScrollTo(m_Top - e.Delta / 120 * 3);
            base.OnMouseWheel(e);
        }

        protected override void OnResize(EventArgs e)
        {
            Dirty();
            base.OnResize(e);
        }

        // PageUp through Down (33..40) are the navigation keys: PageUp, PageDown, End, Home and the arrows.
        protected override bool IsInputKey(Keys keyData)
        {
            var k = keyData & Keys.KeyCode;
            return (k >= Keys.PageUp && k <= Keys.Down) || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            Sync();
            int p = m_Cur == null ? -1 : m_Vis.IndexOf(m_Cur);
            switch (e.KeyCode)
            {
                case Keys.Up: p--; break;
                case Keys.Down: p++; break;
                case Keys.PageUp: p -= PageRows; break;
                case Keys.PageDown: p += PageRows; break;
                case Keys.Home: p = 0; break;
                case Keys.End: p = m_Vis.Count - 1; break;
                default:
                    return;
            }
            e.Handled = true;
            if (m_Vis.Count > 0)
            {
                var r = m_Vis[Math.Max(0, Math.Min(m_Vis.Count - 1, p))];
                SetCursor(r, m_Col);
                EnsureVisible(r);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Sync();
            var g = e.Graphics;
            g.Clear(Styles.Normal.BackColor);
            ColGeo(out var x, out var w);
            DrawRow(g, Rows[0], 0, x, w);
            for (int k = m_Top, y = RowH; k < m_Vis.Count && y < ClientSize.Height; k++, y += RowH)
            {
                DrawRow(g, m_Vis[k], y, x, w);
            }
            base.OnPaint(e);
        }

        void DrawRow(Graphics g, Row r, int y, int[] x, int[] w)
        {
            for (int c = 0; c < x.Length; c++)
            {
                if (w[c] > 0)
                {
                    DrawCell(g, r, c, new Rectangle(x[c], y, w[c], RowH));
                }
            }
        }

        void DrawCell(Graphics g, Row r, int c, Rectangle rc)
        {
            var cell = r.Cell(Cols[c], false);
            bool header = r.Index == 0;
            var st = (cell == null ? null : cell.Style) ?? r.Style ?? Styles.Normal;
            var look = r == m_Cur ? Styles.Highlight : st;
            Color fore = header ? SystemColors.ControlText : look.ForeColor;
            using (var b = new SolidBrush(header ? SystemColors.Control : look.BackColor))
            {
                g.FillRectangle(b, rc);
            }
            g.SetClip(rc);
            int tx = rc.X + 2 + TreeIndent(r, c);
            if (c == Tree.Column && r.HasKids)
            {
                DrawGlyph(g, r, tx - Indent, rc);
            }
            string text = cell == null || cell.Value == null ? "" : cell.Value.ToString();
            if (cell != null && cell.Image != null)
            {
                var size = ImageSize(cell.Image);
                // An image without text (the state columns) sits in the middle of its cell.
                int ix = text.Length == 0 && tx == rc.X + 2 ? rc.X + (rc.Width - size.Width) / 2 : tx;
                g.DrawImage(cell.Image, ix, rc.Y + (rc.Height - size.Height) / 2, size.Width, size.Height);
                tx += size.Width + 2;
            }
            if (text.Length > 0)
            {
                var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis |
                    (st.WordWrap ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine);
                if (st.TextAlign == TextAlignEnum.CenterCenter)
                {
                    flags |= TextFormatFlags.HorizontalCenter;
                }
                else if (st.TextAlign == TextAlignEnum.RightCenter)
                {
                    flags |= TextFormatFlags.Right;
                }
                TextRenderer.DrawText(g, text, st.Font, new Rectangle(tx, rc.Y, rc.Right - tx - 2, rc.Height), fore, flags);
            }
            g.ResetClip();
            var dir = header ? BorderDirEnum.Both : look.Border.Direction;
            using (var p = new Pen(header ? SystemColors.ControlDark : look.Border.Color))
            {
                if (dir != BorderDirEnum.Horizontal)
                {
                    g.DrawLine(p, rc.Right - 1, rc.Y, rc.Right - 1, rc.Bottom - 1);
                }
                if (dir != BorderDirEnum.Vertical)
                {
                    g.DrawLine(p, rc.X, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
                }
            }
        }

        void DrawGlyph(Graphics g, Row r, int x, Rectangle rc)
        {
            var img = r.m_Expanded ? Tree.NodeImageExpanded : Tree.NodeImageCollapsed;
            if (img != null)
            {
                var size = ImageSize(img);
                g.DrawImage(img, x + (Indent - size.Width) / 2, rc.Y + (rc.Height - size.Height) / 2, size.Width, size.Height);
                return;
            }
            int cx = x + Indent / 2, cy = rc.Y + rc.Height / 2;
            using (var p = new Pen(Tree.LineColor))
            {
                g.DrawRectangle(p, cx - 4, cy - 4, 8, 8);
                g.DrawLine(p, cx - 2, cy, cx + 2, cy);
                if (!r.m_Expanded)
                {
                    g.DrawLine(p, cx, cy - 2, cx, cy + 2);
                }
            }
        }
    }
}
