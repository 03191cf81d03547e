// Stand-in for ComponentOne's C1FlexGrid, which no registry serves: a small grid with only the members the project view calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    class Cell
    {
        public object Value;
        public Image Image;
        public CellStyle Style;
    }

    public class Row
    {
        // Cells are keyed by Column object so that Column.Move carries the data along.
        readonly Dictionary<Column, Cell> m_Cells = new Dictionary<Column, Cell>();
        CellStyle m_Style;
        bool m_IsNode;
        internal int m_Index, m_Level;
        internal bool m_Expanded = true, m_Vis = true;

        internal Row(C1FlexGrid grid)
        {
            Grid = grid;
            Node = new Node(this);
            AllowEditing = true;
        }

        internal C1FlexGrid Grid { get; }
        public int Index => m_Index;
        public Node Node { get; }
        public bool AllowEditing { get; set; }
        public Control Editor { get; set; }

        public CellStyle Style
        {
            get { return m_Style; }
            set { m_Style = value; Grid.Invalidate(); }
        }

        public bool IsNode
        {
            get { return m_IsNode; }
            set { m_IsNode = value; Grid.Dirty(); }
        }

        public bool Selected
        {
            get { return Grid.CurrentRow == this; }
            set { Grid.SelectRow(this, value); }
        }

        public object this[string colName]
        {
            get { return Get(Grid.Cols[colName]); }
            set { Set(Grid.Cols[colName], value); }
        }

        // A row that is not a node counts as a level 0 leaf.
        internal int Level => m_IsNode ? m_Level : 0;

        internal bool HasKids => m_IsNode && m_Index + 1 < Grid.Rows.Count && Grid.Rows[m_Index + 1].Level > Level;

        internal Cell Cell(Column col, bool create)
        {
            if (!m_Cells.TryGetValue(col, out var c) && create)
            {
                m_Cells[col] = c = new Cell();
            }
            return c;
        }

        internal object Get(Column col) => col == null ? null : Cell(col, false)?.Value;

        internal void Set(Column col, object value)
        {
            if (col != null)
            {
                Cell(col, true).Value = value;
                Grid.Invalidate();
            }
        }

        public void Move(int newIndex)
        {
            var list = Grid.Rows.m_List;
            list.RemoveAt(m_Index);
            list.Insert(Math.Max(0, Math.Min(newIndex, list.Count)), this);
            Grid.Rows.Changed();
        }
    }

    public class Node
    {
        internal Node(Row row)
        {
            Row = row;
        }

        public Row Row { get; }
        C1FlexGrid Grid => Row.Grid;
        List<Row> List => Grid.Rows.m_List;

        public int Level
        {
            get { return Row.Level; }
            set { Row.m_Level = value; Grid.Dirty(); }
        }

        public bool Expanded
        {
            get { return Row.m_Expanded; }
            set { Grid.SetExpanded(Row, value); }
        }

        // One past the last row of this node's subtree.
        internal int End
        {
            get
            {
                int i = Row.Index + 1;
                while (i < List.Count && List[i].Level > Level)
                {
                    i++;
                }
                return i;
            }
        }

        public int Children
        {
            get
            {
                int n = 0;
                for (int i = Row.Index + 1, end = End; i < end; i++)
                {
                    if (List[i].Level == Level + 1)
                    {
                        n++;
                    }
                }
                return n;
            }
        }

        public void Select() => Grid.SetCursor(Row, Grid.ColSel);

        public void EnsureVisible() => Grid.EnsureVisible(Row);

        public void Move(NodeMoveEnum where, Node target)
        {
            int start = Row.Index, end = End, t = target.Row.Index;
            if (t >= start && t < end) return;
            int shift = target.Level + 1 - Level;
            var block = List.GetRange(start, end - start);
            List.RemoveRange(start, end - start);
            Grid.Rows.Changed();
            List.InsertRange(target.End, block);
            foreach (var r in block)
            {
                r.m_Level += shift;
            }
            Grid.Rows.Changed();
        }

        public void Sort(SortFlags order, int col1, int col2) => Grid.SortGroups(Row.Index + 1, End, Level + 1, order, col1, col2);
    }

    public class RowCollection : IEnumerable<Row>
    {
        readonly C1FlexGrid m_Grid;
        /// <summary>
        /// The row list starts empty in this stub, whereas a new C1FlexGrid already holds default
        /// rows, the first of them a fixed header row.
        /// </summary>
        internal readonly List<Row> m_List = new List<Row>();
        int m_Size = 17;

        internal RowCollection(C1FlexGrid grid)
        {
            m_Grid = grid;
        }

        public int Count
        {
            get { return m_List.Count; }
            set
            {
                if (value < Count)
                {
                    RemoveRange(value, Count - value);
                }
                while (Count < value)
                {
                    m_List.Add(new Row(m_Grid));
                }
                Changed();
            }
        }

        public int DefaultSize
        {
            get { return m_Size; }
            set { m_Size = Math.Max(1, value); m_Grid.Dirty(); }
        }

        public Row this[int index] => m_List[index];

        public Row Add() => Insert(Count);

        public Row Insert(int index)
        {
            var r = new Row(m_Grid);
            m_List.Insert(index, r);
            Changed();
            return r;
        }

        public void Remove(int index) => RemoveRange(index, 1);

        public void RemoveRange(int index, int count)
        {
            if (count <= 0) return;
            int old = m_Grid.Row;
            m_List.RemoveRange(index, count);
            Changed();
            m_Grid.RowsRemoved(old, index, count);
        }

        internal void Changed()
        {
            for (int i = 0; i < m_List.Count; i++)
            {
                m_List[i].m_Index = i;
            }
            m_Grid.Dirty();
        }

        public IEnumerator<Row> GetEnumerator() => m_List.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Column
    {
        readonly C1FlexGrid m_Grid;
        int m_Width = 75;
        bool m_Visible = true;

        internal Column(C1FlexGrid grid, string name)
        {
            m_Grid = grid;
            Name = name;
        }

        public string Name { get; set; }
        public int Index => m_Grid.Cols.m_List.IndexOf(this);

        public int Width
        {
            get { return m_Width; }
            set { m_Width = Math.Max(0, value); m_Grid.Invalidate(); }
        }

        public bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; m_Grid.Invalidate(); }
        }

        public void Move(int newIndex)
        {
            var list = m_Grid.Cols.m_List;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(newIndex, list.Count)), this);
            m_Grid.Invalidate();
        }
    }

    public class ColumnCollection : IEnumerable<Column>
    {
        internal readonly List<Column> m_List = new List<Column>();

        public int Count => m_List.Count;
        public Column this[int index] => m_List[index];

        public Column this[string name]
        {
            get
            {
                int i = IndexOf(name);
                return i < 0 ? null : m_List[i];
            }
        }

        public int IndexOf(string name) => m_List.FindIndex(c => c.Name == name);

        public IEnumerator<Column> GetEnumerator() => m_List.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
