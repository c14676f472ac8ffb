// Stand-in for the Eto platform Rhino gives plug-ins: the TableLayout handler, a Windows Forms panel that
// places its cells as Eto does. A column (row) not scaled is as wide (high) as its widest (highest) control;
// scaled columns (rows) share what is left, and when none is scaled the last one is. Each control fills its
// cell; Spacing lies between cells and Padding around them.
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace ZenviNia.EtoPlatform
{
    public class TableLayoutHandler : ControlHandler<TableLayoutHandler.TablePanel, TableLayout, TableLayout.ICallback>, TableLayout.IHandler
    {
        public class TablePanel : swf.Panel
        {
            internal swf.Control[,] cells = new swf.Control[0, 0];
            internal bool[] columnScale = new bool[0], rowScale = new bool[0];
            internal sd.Size spacing;

            int Columns => cells.GetLength(0);
            int Rows => cells.GetLength(1);

            static sd.Size Preferred(swf.Control c)
            {
                if (!(c?.Tag is Control eto) || !eto.Visible) return sd.Size.Empty;
                var s = eto.GetPreferredSize(SizeF.PositiveInfinity);
                return new sd.Size((int)Math.Ceiling(s.Width), (int)Math.Ceiling(s.Height));
            }

            int[] ColumnWidths() => Enumerable.Range(0, Columns).Select(x => Enumerable.Range(0, Rows).Select(y => Preferred(cells[x, y]).Width).DefaultIfEmpty(0).Max()).ToArray();
            int[] RowHeights() => Enumerable.Range(0, Rows).Select(y => Enumerable.Range(0, Columns).Select(x => Preferred(cells[x, y]).Height).DefaultIfEmpty(0).Max()).ToArray();

            public override sd.Size GetPreferredSize(sd.Size proposedSize) =>
                new sd.Size(ColumnWidths().Sum() + spacing.Width * Math.Max(0, Columns - 1) + Padding.Horizontal,
                            RowHeights().Sum() + spacing.Height * Math.Max(0, Rows - 1) + Padding.Vertical);

            /// Gives the space left after the sizes that aren't scaled to the scaled ones, in equal shares.
            static void Stretch(int[] sizes, bool[] scale, int available)
            {
                if (sizes.Length == 0) return;
                var scaled = Enumerable.Range(0, sizes.Length).Where(i => scale[i]).ToList();
                if (scaled.Count == 0) scaled.Add(sizes.Length - 1);
                int left = available - Enumerable.Range(0, sizes.Length).Where(i => !scaled.Contains(i)).Sum(i => sizes[i]);
                for (int k = 0; k < scaled.Count; k++)
                    sizes[scaled[k]] = Math.Max(0, left / scaled.Count + (k < left % scaled.Count ? 1 : 0));
            }

            protected override void OnLayout(swf.LayoutEventArgs levent)
            {
                base.OnLayout(levent);
                var widths = ColumnWidths(); var heights = RowHeights();
                var area = DisplayRectangle; // the client area inside Padding
                Stretch(widths, columnScale, area.Width - spacing.Width * Math.Max(0, Columns - 1));
                Stretch(heights, rowScale, area.Height - spacing.Height * Math.Max(0, Rows - 1));
                int top = area.Top;
                for (int y = 0; y < Rows; y++)
                {
                    int left = area.Left;
                    for (int x = 0; x < Columns; x++)
                    {
                        cells[x, y]?.SetBounds(left, top, widths[x], heights[y]);
                        left += widths[x] + spacing.Width;
                    }
                    top += heights[y] + spacing.Height;
                }
            }
        }

        protected override TablePanel CreateControl() => new TablePanel();

        public void CreateControl(int cols, int rows)
        {
            Control.Controls.Clear();
            Control.cells = new swf.Control[cols, rows];
            Control.columnScale = new bool[cols];
            Control.rowScale = new bool[rows];
        }
        public bool GetColumnScale(int column) => Control.columnScale[column];
        public void SetColumnScale(int column, bool scale) { Control.columnScale[column] = scale; Control.PerformLayout(); }
        public bool GetRowScale(int row) => Control.rowScale[row];
        public void SetRowScale(int row, bool scale) { Control.rowScale[row] = scale; Control.PerformLayout(); }
        public Size Spacing { get => Control.spacing.ToEto(); set { Control.spacing = value.ToSD(); Control.PerformLayout(); } }
        public Padding Padding { get => Control.Padding.ToEto(); set => Control.Padding = value.ToSD(); }
        public Size ClientSize { get => Control.ClientSize.ToEto(); set => Control.ClientSize = value.ToSD(); }
        public bool RecurseToChildren => true;
        public override System.Collections.Generic.IEnumerable<Control> VisualControls => Control.cells.Cast<swf.Control>().Where(c => c != null).Select(c => c.Tag).OfType<Control>();

        public void Update() => Control.PerformLayout();

        public void Add(Control child, int x, int y)
        {
            if (Control.cells[x, y] is swf.Control old) Control.Controls.Remove(old);
            var c = child.Native();
            Control.cells[x, y] = c;
            if (c != null) { c.Dock = swf.DockStyle.None; Control.Controls.Add(c); }
            Control.PerformLayout();
        }
        public void Move(Control child, int x, int y)
        {
            var c = child.Native();
            for (int i = 0; i < Control.cells.GetLength(0); i++)
                for (int j = 0; j < Control.cells.GetLength(1); j++)
                    if (Control.cells[i, j] == c) Control.cells[i, j] = null;
            if (Control.cells[x, y] is swf.Control old && old != c) Control.Controls.Remove(old);
            Control.cells[x, y] = c;
            Control.PerformLayout();
        }
        public void Remove(Control child)
        {
            var c = child.Native();
            for (int i = 0; i < Control.cells.GetLength(0); i++)
                for (int j = 0; j < Control.cells.GetLength(1); j++)
                    if (Control.cells[i, j] == c) Control.cells[i, j] = null;
            if (c != null) Control.Controls.Remove(c);
            Control.PerformLayout();
        }
    }
}
