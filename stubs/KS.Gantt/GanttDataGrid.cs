// Stand-in for the KS.Gantt control library, which no registry serves. Not the real library:
// a plain table of a Gantt diagram's rows, one row beside each bar, with its columns, editing
// and the TypeConverter that reads its column list ("Key:Width:Caption;...") from resources.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace KS.Gantt
{
    public class GanttDataGrid : Control, ISupportInitialize
    {
        public delegate void BeforeEditEventHandler(object sender, BeforeEditEventArgs e);
        public delegate void UpdatingItemEventHandler(object sender, UpdatingItemEventArgs e);
        public delegate void ItemUpdatedEventHandler(object sender, ItemUpdatedEventArgs e);

        public event BeforeEditEventHandler BeforeEdit;
        public event UpdatingItemEventHandler UpdatingItem;
        public event ItemUpdatedEventHandler ItemUpdated;
        public event EventHandler SelectedRowIndexChanged;

        private Gantt mGanttControl;
        private int mSelectedRowIndex = -1;
        private TextBox mEditor;
        private GanttItem mEditItem;
        private GanttDataColumn mEditColumn;

        public GanttDataGrid()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        }

        // Looks that the designer sets; the stand-in draws in its own plain way.
        public BorderStyle BorderStyle { get; set; }
        public BackgroundStyle GroupRowColor { get; set; }
        public GlossyBackgroundStyle HeaderBackground { get; set; }
        public LineStyle HeaderBorder { get; set; }
        public ForegroundStyle HeaderForeground { get; set; }
        public LineStyle RowBorder { get; set; }
        public BackgroundStyle RowColor { get; set; }
        public BackgroundStyle SelectedRowColor { get; set; }

        public GanttDataColumnCollection TaskColumns { get; set; } = new GanttDataColumnCollection();
        public int SelectedColumnIndex { get; set; } = -1;

        public bool IsEditing
        {
            get { return mEditor != null; }
        }

        /// <summary>The diagram whose rows this table shows; its changes and scrolling repaint the table.</summary>
        public Gantt GanttControl
        {
            get { return mGanttControl; }
            set
            {
                mGanttControl = value;
                mGanttControl.Invalidated += (ASender, AArgs) => Invalidate();
            }
        }

        public int SelectedRowIndex
        {
            get { return mSelectedRowIndex; }
            set
            {
                if (mSelectedRowIndex == value) return;
                mSelectedRowIndex = value;
                Invalidate();
                SelectedRowIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        public object GetItemProperty(GanttItem AItem, string AKey)
        {
            return AItem.GetProperty(AKey);
        }

        /// <summary>The row under a client y, -1 off the rows.</summary>
        public int RowIndexFromPoint(int AY)
        {
            if (AY < mGanttControl.HeaderManager.Height) return -1;
            int aRow = mGanttControl.FirstRow + (AY - mGanttControl.HeaderManager.Height) / mGanttControl.RowHeight;
            return aRow <= mGanttControl.MaxRowIndex ? aRow : -1;
        }

        /// <summary>The index in TaskColumns of the shown column under a client x, -1 off the columns.</summary>
        public int ColumnIndexFromPoint(int AX)
        {
            int aLeft = 0;
            for (int i = 0; i < TaskColumns.Count; i++)
            {
                if (!TaskColumns[i].Visible) continue;
                if ((AX >= aLeft) && (AX < aLeft + TaskColumns[i].Width)) return i;
                aLeft += TaskColumns[i].Width;
            }
            return -1;
        }

        public GanttDataColumn ColumnFromPoint(int AX)
        {
            return ColumnFromColumnIndex(ColumnIndexFromPoint(AX));
        }

        public GanttDataColumn ColumnFromColumnIndex(int AIndex)
        {
            return (AIndex >= 0) && (AIndex < TaskColumns.Count) ? TaskColumns[AIndex] : null;
        }

        /// <summary>The cell under a client point, in the coordinates of the table's parent.</summary>
        public Rectangle CellBoundsFromPoint(int AX, int AY)
        {
            int aRow = RowIndexFromPoint(AY);
            int aColumn = ColumnIndexFromPoint(AX);
            if ((aRow < 0) || (aColumn < 0)) return Rectangle.Empty;
            return new Rectangle(Left + ColumnLeft(aColumn), Top + mGanttControl.RowTop(aRow), TaskColumns[aColumn].Width, mGanttControl.RowHeight);
        }

        /// <summary>The client x where a column starts: the widths of the shown columns before it.</summary>
        private int ColumnLeft(int AIndex)
        {
            int aLeft = 0;
            for (int i = 0; i < AIndex; i++)
                if (TaskColumns[i].Visible) aLeft += TaskColumns[i].Width;
            return aLeft;
        }

        /// <summary>What a cell shows: the property, or the ValueList text whose Value it is.</summary>
        private string CellText(GanttItem AItem, GanttDataColumn AColumn)
        {
            string aValue = Convert.ToString(GetItemProperty(AItem, AColumn.Key));
            foreach (ValueListItem aEntry in AColumn.ValueList)
                if (Convert.ToString(aEntry.Value) == aValue) return aEntry.Text;
            return aValue;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics aGraphics = e.Graphics;
            aGraphics.Clear(BackColor);
            int aHeader = mGanttControl.HeaderManager.Height;
            int aRowHeight = mGanttControl.RowHeight;
            aGraphics.FillRectangle(Brushes.Gainsboro, 0, 0, Width, aHeader);
            StringFormat aFormat = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
            Font aBold = new Font(Font, FontStyle.Bold);
            for (int aRow = mGanttControl.FirstRow; aRow <= mGanttControl.MaxRowIndex; aRow++)
            {
                GanttItem aItem = mGanttControl.ItemByRowIndex(aRow);
                int aTop = mGanttControl.RowTop(aRow);
                if (aRow == mSelectedRowIndex) aGraphics.FillRectangle(Brushes.LightSkyBlue, 0, aTop, Width, aRowHeight);
                int aLeft = 0;
                foreach (GanttDataColumn aColumn in TaskColumns)
                {
                    if (!aColumn.Visible) continue;
                    aGraphics.DrawString(CellText(aItem, aColumn), aItem is GroupItem ? aBold : Font, Brushes.Black, new RectangleF(aLeft + 2, aTop, aColumn.Width - 4, aRowHeight), aFormat);
                    aLeft += aColumn.Width;
                    aGraphics.DrawLine(Pens.Silver, aLeft - 1, aTop, aLeft - 1, aTop + aRowHeight);
                }
                aGraphics.DrawLine(Pens.Silver, 0, aTop + aRowHeight - 1, Width, aTop + aRowHeight - 1);
            }
            aBold.Dispose();
            int aCaptionLeft = 0;
            foreach (GanttDataColumn aColumn in TaskColumns)
            {
                if (!aColumn.Visible) continue;
                aGraphics.DrawString(aColumn.Caption, Font, Brushes.Black, new RectangleF(aCaptionLeft + 2, aHeader / 2, aColumn.Width - 4, aHeader / 2), aFormat);
                aCaptionLeft += aColumn.Width;
                aGraphics.DrawLine(Pens.Gray, aCaptionLeft - 1, 0, aCaptionLeft - 1, aHeader);
            }
            aGraphics.DrawLine(Pens.Gray, 0, aHeader - 1, Width, aHeader - 1);
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            int aRow = RowIndexFromPoint(e.Y);
            if (aRow < 0) return;
            SelectedColumnIndex = ColumnIndexFromPoint(e.X);
            Invalidate();
            SelectedRowIndex = aRow;
            if ((e.Clicks == 2) && (e.Button == MouseButtons.Left)) BeginEditCell();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.F2) BeginEditCell();
        }

        /// <summary>Opens a text box over the selected cell, unless BeforeEdit cancels.</summary>
        private void BeginEditCell()
        {
            GanttItem aItem = mGanttControl.ItemByRowIndex(SelectedRowIndex);
            GanttDataColumn aColumn = ColumnFromColumnIndex(SelectedColumnIndex);
            if (IsEditing || (aItem == null) || (aColumn == null) || !aColumn.Visible) return;
            BeforeEditEventArgs aArgs = new BeforeEditEventArgs(aItem, aColumn);
            BeforeEdit?.Invoke(this, aArgs);
            if (aArgs.Cancel) return;
            mEditItem = aItem;
            mEditColumn = aColumn;
            mEditor = new TextBox { Text = CellText(aItem, aColumn), Bounds = new Rectangle(ColumnLeft(SelectedColumnIndex), mGanttControl.RowTop(SelectedRowIndex), aColumn.Width, mGanttControl.RowHeight) };
            mEditor.KeyDown += Editor_KeyDown;
            Controls.Add(mEditor);
            mEditor.Focus();
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return) EndEdit(true);
            else if (e.KeyCode == Keys.Escape) EndEdit(false);
        }

        /// <summary>Closes the editor: with ASave, UpdatingItem may refuse the text, else it is set and ItemUpdated raised.</summary>
        public void EndEdit(bool ASave)
        {
            if (mEditor == null) return;
            if (ASave)
            {
                UpdatingItemEventArgs aArgs = new UpdatingItemEventArgs(mEditItem, mEditColumn, mEditor.Text);
                UpdatingItem?.Invoke(this, aArgs);
                if (aArgs.Cancel) return;
                mEditItem.SetProperty(mEditColumn.Key, aArgs.Value);
            }
            TextBox aEditor = mEditor;
            mEditor = null;
            Controls.Remove(aEditor);
            aEditor.Dispose();
            Invalidate();
            if (ASave) ItemUpdated?.Invoke(this, new ItemUpdatedEventArgs(mEditItem, mEditColumn));
        }
    }

    public class ValueListItem
    {
        public ValueListItem(string AText, object AValue)
        {
            Text = AText;
            Value = AValue;
        }
        public string Text { get; }
        public object Value { get; }
    }

    public class GanttDataColumn
    {
        public string Key { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
        public bool Visible { get; set; } = true;
        public List<ValueListItem> ValueList { get; } = new List<ValueListItem>();
    }

    [TypeConverter(typeof(GanttDataColumnCollectionConverter))]
    public class GanttDataColumnCollection : List<GanttDataColumn>
    {
        public GanttDataColumn ColumnByKey(string AKey)
        {
            return Find(AColumn => AColumn.Key == AKey);
        }
    }

    /// <summary>Reads a column list written as "Key:Width:Caption" entries joined by ';'.</summary>
    public class GanttDataColumnCollectionConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(string)) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string aText = value as string;
            if (aText == null) return base.ConvertFrom(context, culture, value);
            GanttDataColumnCollection aColumns = new GanttDataColumnCollection();
            foreach (string aEntry in aText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] aParts = aEntry.Split(new[] { ':' }, 3);
                aColumns.Add(new GanttDataColumn { Key = aParts[0].Trim(), Width = int.Parse(aParts[1], CultureInfo.InvariantCulture), Caption = aParts.Length > 2 ? aParts[2] : "" });
            }
            return aColumns;
        }
    }

    public class BeforeEditEventArgs : CancelEventArgs
    {
        public BeforeEditEventArgs(GanttItem AItem, GanttDataColumn AColumn)
        {
            Item = AItem;
            Column = AColumn;
        }
        public GanttItem Item { get; }
        public GanttDataColumn Column { get; }
    }

    public class UpdatingItemEventArgs : BeforeEditEventArgs
    {
        public UpdatingItemEventArgs(GanttItem AItem, GanttDataColumn AColumn, object AValue) : base(AItem, AColumn) { Value = AValue; }
        public object Value { get; set; }
    }

    public class ItemUpdatedEventArgs : EventArgs
    {
        public ItemUpdatedEventArgs(GanttItem AItem, GanttDataColumn AColumn)
        {
            Item = AItem;
            Column = AColumn;
        }
        public GanttItem Item { get; }
        public GanttDataColumn Column { get; }
    }
}
