// Stand-in for the KS.Gantt control library, which no registry serves. Not the real library:
// a plain Gantt diagram with the members that HdrGanttPlugin uses. It lays out rows, bars and
// header bands, paints them through its draw events, and takes mouse and keys for selecting,
// clicking, moving, resizing, tooltips and deleting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace KS.Gantt
{
    public class Gantt : Control, ISupportInitialize
    {
        public delegate void ItemClickEventHandler(object sender, GanttItemMouseEventArgs e);
        public delegate void ItemSelectedEventHandler(object sender, GanttItemCancelEventArgs e);
        public delegate void SelectionChangedEventHandler(object sender);
        public delegate string ItemTooltipEventHandler(object sender, GanttItemEventArgs e);
        public delegate void DeletingItemEventHandler(object sender, GanttItemCancelEventArgs e);
        public delegate void BeforeDrawItemEventHandler(object sender, GanttItemDrawEventArgs e);
        public delegate void AfterDrawItemEventHandler(object sender, GanttItemDrawEventArgs e);
        public delegate void BeforeDrawRelationEventHandler(object sender, GanttRelationDrawEventArgs e);
        public delegate void BeforeMovingItemsEventHandler(object sender, CancelEventArgs e);
        public delegate void BeforeResizingItemsEventHandler(object sender, CancelEventArgs e);

        public enum TooltipDisplayOptions { None, Complete }

        public event ItemClickEventHandler ItemClick;
        public event ItemSelectedEventHandler ItemSelected;
        public event SelectionChangedEventHandler SelectionChanged;
        public event ItemTooltipEventHandler ItemTooltip;
        public event DeletingItemEventHandler DeletingItem;
        public event BeforeDrawItemEventHandler BeforeDrawItem;
        public event AfterDrawItemEventHandler AfterDrawItem;
        public event BeforeDrawRelationEventHandler BeforeDrawRelation;
        public event BeforeMovingItemsEventHandler BeforeMovingItems;
        public event BeforeResizingItemsEventHandler BeforeResizingItems;
        public event EventHandler ItemsMoved;
        public event EventHandler ItemsResized;
        public event EventHandler ScrollChanged;

        internal readonly List<GanttItem> AllItems = new List<GanttItem>();
        internal int FirstRow;
        private DateTime mStartDate = DateTime.Today.AddDays(-7);
        private DateTime mEndDate = DateTime.Today.AddDays(60);
        private bool mShowWeeks;
        private int mUpdateCount;
        private GanttItem mDragItem;
        private Point mDragStart;
        private bool mDragResize;
        private GanttItem mHoverItem;
        private readonly ToolTip mToolTip = new ToolTip();

        public Gantt()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            Tasks = new GanttItemCollection<TaskItem>(this);
            Groups = new GanttItemCollection<GroupItem>(this);
            SelectedItems = new SelectedItemCollection(this);
            HeaderManager = new HeaderManager(this);
        }

        // Looks that the designer sets; the stand-in draws in its own plain way.
        public BackgroundStyle BarAreaFormatStyle { get; set; }
        public BarFormatStyle DefaultBarFormatStyle { get; set; }
        public BarFormatStyle DefaultGroupLineStyle { get; set; }
        public BarFormatStyle DimmedBarFormatStyle { get; set; }
        public BarFormatStyle ResourceBarStyle { get; set; }
        public LineStyle GridLineStyle { get; set; }
        public LineStyle TodayLineStyle { get; set; }
        public BackgroundStyle HeaderBackgroundStyle { get; set; }
        public HeaderFormatStyle HourFormatStyle { get; set; }
        public HeaderFormatStyle MinuteFormatStyle { get; set; }
        public HeaderFormatStyle MonthFormatStyle { get; set; }
        public HeaderFormatStyle WeekendFormatStyle { get; set; }
        public HeaderFormatStyle WeekFormatStyle { get; set; }
        public HeaderFormatStyle YearFormatStyle { get; set; }
        public BorderStyle BorderStyle { get; set; }
        public ImageList GanttItemImages { get; set; }
        public Granularities Granularity { get; set; }
        public int MaxUndoLevels { get; set; }
        public Size PercentBarDeflate { get; set; }
        public bool ShowIcons { get; set; }
        public string WeekPrefix { get; set; } = "W";
        public string DurationSuffix { get; set; } = "d";

        public int BarHeight { get; set; } = 18;
        public int RowHeight { get; set; } = 24;
        public TooltipDisplayOptions BarTooltips { get; set; } = TooltipDisplayOptions.Complete;
        public bool AllowZoom { get; set; }

        public GanttItemCollection<TaskItem> Tasks { get; }
        public GanttItemCollection<GroupItem> Groups { get; }
        public RelationCollection Relations { get; } = new RelationCollection();
        public SelectedItemCollection SelectedItems { get; }
        public HeaderManager HeaderManager { get; }

        public bool ShowWeeks
        {
            get { return mShowWeeks; }
            set { mShowWeeks = value; ItemChanged(); }
        }

        /// <summary>The first date shown at the left edge.</summary>
        public DateTime StartDate
        {
            get { return mStartDate; }
            set { mStartDate = value; ItemChanged(); }
        }

        /// <summary>The last date shown at the right edge.</summary>
        public DateTime EndDate
        {
            get { return mEndDate; }
            set { mEndDate = value; ItemChanged(); }
        }

        public int MaxRowIndex
        {
            get { return GetRows().Count - 1; }
        }

        public void BeginInit() { }
        public void EndInit() { }

        public void BeginUpdate()
        {
            mUpdateCount++;
        }

        public void EndUpdate()
        {
            if (mUpdateCount > 0) mUpdateCount--;
            ItemChanged();
        }

        internal void ItemChanged()
        {
            if (mUpdateCount == 0) Invalidate();
        }

        public GanttItem ItemByRowIndex(int ARowIndex)
        {
            List<GanttItem> aRows = GetRows();
            return (ARowIndex >= 0) && (ARowIndex < aRows.Count) ? aRows[ARowIndex] : null;
        }

        public void SelectNone()
        {
            foreach (GanttItem aItem in AllItems) aItem.Selected = false;
        }

        public void ScrollUp()
        {
            if (FirstRow > 0) FirstRow--;
            ScrollChanged?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        public void ScrollDown()
        {
            if (FirstRow < MaxRowIndex) FirstRow++;
            ScrollChanged?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        public void ZoomIn() { Zoom(0.5); }

        public void ZoomOut() { Zoom(2); }

        private void Zoom(double AFactor)
        {
            if (!AllowZoom) return;
            double aDays = (EndDate - StartDate).TotalDays;
            DateTime aMiddle = StartDate.AddDays(aDays / 2);
            mStartDate = aMiddle.AddDays(-aDays * AFactor / 2);
            EndDate = aMiddle.AddDays(aDays * AFactor / 2);
        }

        /// <summary>The shown items in tree order: a group, then its children; the top level as added.</summary>
        internal List<GanttItem> GetRows()
        {
            List<GanttItem> aRows = new List<GanttItem>();
            foreach (GanttItem aItem in AllItems)
                if ((aItem.ParentItem == null) || !AllItems.Contains(aItem.ParentItem)) AddRows(aRows, aItem);
            return aRows;
        }

        private static void AddRows(List<GanttItem> ARows, GanttItem AItem)
        {
            if (AItem.Visible) ARows.Add(AItem);
            GroupItem aGroup = AItem as GroupItem;
            if (aGroup != null)
                foreach (GanttItem aChild in aGroup.ChildItems) AddRows(ARows, aChild);
        }

        internal int RowTop(int ARowIndex)
        {
            return HeaderManager.Height + (ARowIndex - FirstRow) * RowHeight;
        }

        private double PixelsPerDay
        {
            get { return Width / Math.Max((EndDate - StartDate).TotalDays, 0.001); }
        }

        private int XFromDate(DateTime ADate)
        {
            return (int)Math.Max(-100000, Math.Min(100000, (ADate - StartDate).TotalDays * PixelsPerDay));
        }

        internal Rectangle GetItemBounds(GanttItem AItem)
        {
            int aRow = AItem.RowIndex;
            if (aRow < 0) return Rectangle.Empty;
            int aY = RowTop(aRow) + (RowHeight - BarHeight) / 2;
            int aX = XFromDate(AItem.StartDate);
            TaskItem aTask = AItem as TaskItem;
            if ((aTask != null) && aTask.IsMilestone)
                return new Rectangle(aX - BarHeight / 2, aY, BarHeight, BarHeight);
            return new Rectangle(aX, aY, Math.Max(XFromDate(AItem.EndDate) - aX, 1), BarHeight);
        }

        private GanttItem ItemFromPoint(Point APoint)
        {
            if (APoint.Y < HeaderManager.Height) return null;
            foreach (GanttItem aItem in GetRows())
                if (aItem.Bounds.Contains(APoint)) return aItem;
            return null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics aGraphics = e.Graphics;
            aGraphics.Clear(BackColor);
            HeaderManager.Draw(aGraphics, PixelsPerDay);
            List<GanttItem> aRows = GetRows();
            aGraphics.SetClip(new Rectangle(0, HeaderManager.Height, Width, Math.Max(Height - HeaderManager.Height, 0)));
            for (int i = FirstRow; i < aRows.Count; i++)
            {
                aGraphics.DrawLine(Pens.Gainsboro, 0, RowTop(i + 1) - 1, Width, RowTop(i + 1) - 1);
                GanttItemDrawEventArgs aArgs = new GanttItemDrawEventArgs(aRows[i], aGraphics);
                BeforeDrawItem?.Invoke(this, aArgs);
                if (!aArgs.Cancel) DrawBar(aGraphics, aRows[i]);
                AfterDrawItem?.Invoke(this, aArgs);
            }
            foreach (GanttItem[] aRelation in Relations.Items)
            {
                if ((aRows.IndexOf(aRelation[0]) < FirstRow) || (aRows.IndexOf(aRelation[1]) < FirstRow)) continue;
                GanttRelationDrawEventArgs aArgs = new GanttRelationDrawEventArgs(aRelation[0], aRelation[1], aGraphics);
                BeforeDrawRelation?.Invoke(this, aArgs);
                if (!aArgs.Cancel)
                    aGraphics.DrawLine(Pens.Blue, aRelation[0].Bounds.Right, aRelation[0].Bounds.Y + BarHeight / 2, aRelation[1].Bounds.X, aRelation[1].Bounds.Y + BarHeight / 2);
            }
            aGraphics.ResetClip();
            base.OnPaint(e);
        }

        private static void DrawBar(Graphics AGraphics, GanttItem AItem)
        {
            Rectangle aBounds = AItem.Bounds;
            if (AItem is GroupItem) aBounds.Height = 6;
            AItem.FormatStyle.BackgroundStyle.FillRectangle(AGraphics, aBounds);
            TaskItem aTask = AItem as TaskItem;
            if (aTask != null)
                using (Brush aDone = new SolidBrush(AItem.FormatStyle.ForegroundStyle.Color))
                    AGraphics.FillRectangle(aDone, aBounds.X, aBounds.Y, (int)(aBounds.Width * aTask.PercentDone), aBounds.Height);
            using (Pen aPen = new Pen(AItem.FormatStyle.BorderStyle.Color))
                AGraphics.DrawRectangle(aPen, aBounds);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            mDragItem = null;
            GanttItem aItem = ItemFromPoint(e.Location);
            if (aItem == null) return;
            GanttItemCancelEventArgs aArgs = new GanttItemCancelEventArgs(aItem);
            ItemSelected?.Invoke(this, aArgs);
            if (!aArgs.Cancel && !aItem.Selected)
            {
                if ((ModifierKeys & Keys.Control) == 0) SelectNone();
                aItem.Selected = true;
                SelectionChanged?.Invoke(this);
            }
            ItemClick?.Invoke(this, new GanttItemMouseEventArgs(aItem, e));
            if ((e.Button == MouseButtons.Left) && aItem.Selected && (aItem is TaskItem))
            {
                mDragItem = aItem;
                mDragStart = e.Location;
                mDragResize = e.X >= aItem.Bounds.Right - 4;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (mDragItem != null) return;
            GanttItem aItem = ItemFromPoint(e.Location) as TaskItem;
            Cursor = (aItem != null) && (e.X >= aItem.Bounds.Right - 4) ? Cursors.SizeWE : Cursors.Default;
            if (aItem == mHoverItem) return;
            mHoverItem = aItem;
            if ((aItem != null) && (BarTooltips != TooltipDisplayOptions.None) && (ItemTooltip != null))
                mToolTip.Show(ItemTooltip(this, new GanttItemEventArgs(aItem)), this, e.X + 12, e.Y + 18, 5000);
            else
                mToolTip.Hide(this);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mHoverItem = null;
            mToolTip.Hide(this);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (mDragItem == null) return;
            mDragItem = null;
            int aDays = (int)Math.Round((e.X - mDragStart.X) / PixelsPerDay);
            if (aDays == 0) return;
            CancelEventArgs aArgs = new CancelEventArgs();
            if (mDragResize) BeforeResizingItems?.Invoke(this, aArgs);
            else BeforeMovingItems?.Invoke(this, aArgs);
            if (aArgs.Cancel) return;
            BeginUpdate();
            foreach (GanttItem aItem in SelectedItems)
            {
                if (!(aItem is TaskItem)) continue;
                if (!mDragResize) aItem.StartDate = aItem.StartDate.AddDays(aDays);
                DateTime aEnd = aItem.EndDate.AddDays(aDays);
                aItem.EndDate = aEnd < aItem.StartDate ? aItem.StartDate : aEnd;
            }
            EndUpdate();
            (mDragResize ? ItemsResized : ItemsMoved)?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode != Keys.Delete) return;
            foreach (GanttItem aItem in SelectedItems)
            {
                GanttItemCancelEventArgs aArgs = new GanttItemCancelEventArgs(aItem);
                DeletingItem?.Invoke(this, aArgs);
                if (aArgs.Cancel) continue;
                if (aItem is TaskItem) Tasks.Remove(aItem as TaskItem);
                else Groups.Remove(aItem as GroupItem);
            }
        }

        internal void AddItem(GanttItem AItem)
        {
            AllItems.Add(AItem);
            AItem.Owner = this;
            ItemChanged();
        }

        internal void RemoveItem(GanttItem AItem)
        {
            if (AItem.ParentItem != null) AItem.ParentItem.RemoveChild(AItem.Key);
            AllItems.Remove(AItem);
            AItem.Owner = null;
            ItemChanged();
        }
    }

    public class GanttItemCollection<T> : IEnumerable<T> where T : GanttItem
    {
        private readonly Gantt mOwner;
        private readonly List<T> mItems = new List<T>();

        internal GanttItemCollection(Gantt AOwner) { mOwner = AOwner; }

        public int Count
        {
            get { return mItems.Count; }
        }

        public T this[int AIndex]
        {
            get { return mItems[AIndex]; }
        }

        public void Add(T AItem)
        {
            mItems.Add(AItem);
            mOwner.AddItem(AItem);
        }

        public void Remove(T AItem)
        {
            if (mItems.Remove(AItem)) mOwner.RemoveItem(AItem);
        }

        public IEnumerator<T> GetEnumerator() { return mItems.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The selected items of a diagram, kept in step with each item's Selected.</summary>
    public class SelectedItemCollection : IEnumerable<GanttItem>
    {
        private readonly Gantt mOwner;

        internal SelectedItemCollection(Gantt AOwner) { mOwner = AOwner; }

        public void Clear() { mOwner.SelectNone(); }

        public IEnumerator<GanttItem> GetEnumerator()
        {
            return mOwner.AllItems.FindAll(AItem => AItem.Selected).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class RelationCollection
    {
        internal readonly List<GanttItem[]> Items = new List<GanttItem[]>();

        public void Add(GanttItem AFrom, GanttItem ATo)
        {
            Items.Add(new[] { AFrom, ATo });
        }
    }

    public class GanttHeader
    {
        private readonly Gantt mOwner;
        private bool mVisible;

        internal GanttHeader(Gantt AOwner) { mOwner = AOwner; }

        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; mOwner.Invalidate(); }
        }
    }

    /// <summary>The date bands over the bars: months and days, weeks and hours when shown.</summary>
    public class HeaderManager
    {
        private const int BandHeight = 17;
        private readonly Gantt mOwner;

        internal HeaderManager(Gantt AOwner)
        {
            mOwner = AOwner;
            HourHeader = new GanttHeader(AOwner);
        }

        public GanttHeader HourHeader { get; }

        public int Height
        {
            get { return BandHeight * (2 + (mOwner.ShowWeeks ? 1 : 0) + (HourHeader.Visible ? 1 : 0)); }
        }

        internal void Draw(Graphics AGraphics, double APixelsPerDay)
        {
            AGraphics.FillRectangle(Brushes.WhiteSmoke, 0, 0, mOwner.Width, Height);
            DateTime aStart = mOwner.StartDate;
            int aTop = 0;
            DrawBand(AGraphics, aTop, new DateTime(aStart.Year, aStart.Month, 1), ADate => ADate.AddMonths(1), ADate => ADate.ToString("MMMM yyyy"), APixelsPerDay, 28);
            aTop += BandHeight;
            if (mOwner.ShowWeeks)
            {
                DrawBand(AGraphics, aTop, aStart.Date.AddDays(-(((int)aStart.DayOfWeek + 6) % 7)), ADate => ADate.AddDays(7),
                    ADate => mOwner.WeekPrefix + (ADate.DayOfYear / 7 + 1), APixelsPerDay, 7);
                aTop += BandHeight;
            }
            DrawBand(AGraphics, aTop, aStart.Date, ADate => ADate.AddDays(1), ADate => ADate.Day.ToString(), APixelsPerDay, 1);
            aTop += BandHeight;
            if (HourHeader.Visible)
                DrawBand(AGraphics, aTop, aStart.Date, ADate => ADate.AddHours(1), ADate => ADate.Hour.ToString(), APixelsPerDay, 1.0 / 24);
            AGraphics.DrawLine(Pens.Gray, 0, Height - 1, mOwner.Width, Height - 1);
        }

        private void DrawBand(Graphics AGraphics, int ATop, DateTime AFirst, Func<DateTime, DateTime> ANext, Func<DateTime, string> AText, double APixelsPerDay, double AStepDays)
        {
            double aStepWidth = APixelsPerDay * AStepDays;
            if (aStepWidth < 3) return;
            for (DateTime aDate = AFirst; aDate < mOwner.EndDate; aDate = ANext(aDate))
            {
                float aX = (float)((aDate - mOwner.StartDate).TotalDays * APixelsPerDay);
                AGraphics.DrawLine(Pens.Silver, aX, ATop, aX, ATop + BandHeight);
                if (aStepWidth >= 16)
                    AGraphics.DrawString(AText(aDate), mOwner.Font, Brushes.Black, Math.Max(aX, 0) + 1, ATop + 2);
            }
        }
    }
}
