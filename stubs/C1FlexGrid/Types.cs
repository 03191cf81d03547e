// Stand-in for ComponentOne's C1FlexGrid, which no registry serves: a small grid with only the members the project view calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    public enum AllowDraggingEnum { None, Columns, Rows, Both }
    public enum DropModeEnum { None, Manual }
    public enum FocusRectEnum { None, Light }
    public enum SelectionModeEnum { Row }
    public enum TreeStyleFlags { SimpleLeaf }
    public enum TextAlignEnum { LeftCenter, CenterCenter, RightCenter }
    public enum BorderDirEnum { Horizontal, Vertical, Both }
    public enum NodeMoveEnum { ChildOf }
    public enum SortFlags { None = 0, Ascending = 1, Descending = 2 }

    public delegate void BeforeMouseDownEventHandler(object sender, BeforeMouseDownEventArgs e);
    public delegate void RowColEventHandler(object sender, RowColEventArgs e);
    public delegate void ValidateEditEventHandler(object sender, ValidateEditEventArgs e);
    public delegate void SortColEventHandler(object sender, SortColEventArgs e);

    public class BeforeMouseDownEventArgs : EventArgs
    {
        public MouseButtons Button { get; internal set; }
        public int Clicks { get; internal set; }
        public int X { get; internal set; }
        public int Y { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class RowColEventArgs : EventArgs
    {
        public int Row { get; internal set; }
        public int Col { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class ValidateEditEventArgs : RowColEventArgs
    {
    }

    public class SortColEventArgs : EventArgs
    {
        public int Col { get; internal set; }
        public SortFlags Order { get; set; }
        public bool Handled { get; set; }
    }

    public class HitTestInfo
    {
        public int Row { get; internal set; }
        public int Column { get; internal set; }
    }

    public class CellRange
    {
        readonly Row m_Row;
        readonly Column m_Col;

        internal CellRange(Row row, Column col)
        {
            m_Row = row;
            m_Col = col;
        }

        public CellStyle Style
        {
            get { return m_Row.Cell(m_Col, false)?.Style; }
            set { m_Row.Cell(m_Col, true).Style = value; m_Row.Grid.Invalidate(); }
        }
    }

    public class GridTree
    {
        internal GridTree()
        {
            Column = -1;
            LineColor = Color.Gray;
        }

        public int Column { get; set; }
        public Color LineColor { get; set; }
        public Image NodeImageCollapsed { get; set; }
        public Image NodeImageExpanded { get; set; }
        public TreeStyleFlags Style { get; set; }
    }

    public class CellBorder
    {
        readonly CellStyle m_Style;
        Color m_Color = Color.FromArgb(208, 208, 208);
        BorderDirEnum m_Dir = BorderDirEnum.Both;

        internal CellBorder(CellStyle style)
        {
            m_Style = style;
        }

        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; m_Style.Changed(); }
        }

        public BorderDirEnum Direction
        {
            get { return m_Dir; }
            set { m_Dir = value; m_Style.Changed(); }
        }
    }

    public class CellStyle
    {
        readonly C1FlexGrid m_Grid;
        Font m_Font;
        Color m_Back, m_Fore;
        TextAlignEnum m_Align;
        bool m_Wrap;

        internal CellStyle(C1FlexGrid grid, string name)
        {
            m_Grid = grid;
            Name = name;
            Border = new CellBorder(this);
        }

        public string Name { get; }
        public CellBorder Border { get; }

        // Unset font and colours follow the Normal style, as the project view expects of its named styles.
        bool IsNormal => this == m_Grid.Styles.Normal;

        public Font Font
        {
            get { return m_Font ?? (IsNormal ? m_Grid.Font : m_Grid.Styles.Normal.Font); }
            set { m_Font = value; Changed(); }
        }

        public Color BackColor
        {
            get { return !m_Back.IsEmpty ? m_Back : IsNormal ? SystemColors.Window : m_Grid.Styles.Normal.BackColor; }
            set { m_Back = value; Changed(); }
        }

        public Color ForeColor
        {
            get { return !m_Fore.IsEmpty ? m_Fore : IsNormal ? SystemColors.WindowText : m_Grid.Styles.Normal.ForeColor; }
            set { m_Fore = value; Changed(); }
        }

        public TextAlignEnum TextAlign
        {
            get { return m_Align; }
            set { m_Align = value; Changed(); }
        }

        public bool WordWrap
        {
            get { return m_Wrap; }
            set { m_Wrap = value; Changed(); }
        }

        internal void Changed()
        {
            m_Grid.Invalidate();
        }

        internal CellStyle Copy(string name)
        {
            var s = new CellStyle(m_Grid, name);
            s.m_Font = m_Font;
            s.m_Back = m_Back;
            s.m_Fore = m_Fore;
            s.m_Align = m_Align;
            s.m_Wrap = m_Wrap;
            s.Border.Color = Border.Color;
            s.Border.Direction = Border.Direction;
            return s;
        }
    }

    public class CellStyleCollection
    {
        readonly C1FlexGrid m_Grid;
        readonly Dictionary<string, CellStyle> m_Map = new Dictionary<string, CellStyle>(StringComparer.Ordinal);

        internal CellStyleCollection(C1FlexGrid grid)
        {
            m_Grid = grid;
            // Only Normal and Highlight are created in this stub, whereas C1FlexGrid's style
            // collection also starts with further built-in styles such as Fixed, Alternate and
            // Focus.
            Normal = Put(new CellStyle(grid, "Normal"));
            Highlight = Put(new CellStyle(grid, "Highlight"));
            Highlight.BackColor = SystemColors.Highlight;
            Highlight.ForeColor = SystemColors.HighlightText;
        }

        public CellStyle Normal { get; }
        public CellStyle Highlight { get; }

        public CellStyle this[string name]
        {
            get
            {
                m_Map.TryGetValue(name, out var s);
                return s;
            }
        }

        public bool Contains(string name) => m_Map.ContainsKey(name);

        public CellStyle Add(string name, CellStyle basedOn) => Put((basedOn ?? Normal).Copy(name));

        internal CellStyle GetOrAdd(string name) => this[name] ?? Put(new CellStyle(m_Grid, name));

        CellStyle Put(CellStyle s)
        {
            m_Map[s.Name] = s;
            return s;
        }
    }
}
