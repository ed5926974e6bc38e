// Stand-in for the KS.Gantt control library, which no registry serves. Not the real library:
// the items of a diagram (actions and groups) and the arguments of its events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace KS.Gantt
{
    public class GanttItem
    {
        private readonly Dictionary<string, object> mProperties = new Dictionary<string, object>();
        private DateTime mStartDate;
        private DateTime mEndDate;
        private bool mVisible = true;
        private bool mSelected;
        internal Gantt Owner;

        public string Key { get; set; }
        public string Text { get; set; }
        public GroupItem ParentItem { get; set; }
        public BarFormatStyle FormatStyle { get; } = new BarFormatStyle();

        public virtual DateTime StartDate
        {
            get { return mStartDate; }
            set { mStartDate = value; Changed(); }
        }

        public virtual DateTime EndDate
        {
            get { return mEndDate; }
            set { mEndDate = value; Changed(); }
        }

        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; Changed(); }
        }

        public bool Selected
        {
            get { return mSelected; }
            set { mSelected = value; Changed(); }
        }

        /// <summary>The row the item is shown in, -1 while it is not shown.</summary>
        public int RowIndex
        {
            get { return Owner == null ? -1 : Owner.GetRows().IndexOf(this); }
        }

        /// <summary>The bar in the diagram's client coordinates.</summary>
        public Rectangle Bounds
        {
            get { return Owner == null ? Rectangle.Empty : Owner.GetItemBounds(this); }
        }

        public object GetProperty(string AName)
        {
            object aValue;
            return mProperties.TryGetValue(AName, out aValue) ? aValue : null;
        }

        public void SetProperty(string AName, object AValue)
        {
            mProperties[AName] = AValue;
            Changed();
        }

        protected void Changed()
        {
            if (Owner != null) Owner.ItemChanged();
        }
    }

    public class TaskItem : GanttItem
    {
        public enum TaskStates { Assigned, Done, Consider, Notask, Late }

        public enum TaskPriorities { Low, Normal, High, ExtraHigh }

        /// <summary>The done share, 0 to 1.</summary>
        public double PercentDone { get; set; }
        public bool IsMilestone { get; set; }
        public TaskStates Status { get; set; }
        public TaskPriorities Priority { get; set; }
    }

    /// <summary>A group: its bar spans its children.</summary>
    public class GroupItem : GanttItem
    {
        private readonly List<GanttItem> mChildItems = new List<GanttItem>();

        public IList<GanttItem> ChildItems
        {
            get { return mChildItems.AsReadOnly(); }
        }

        public int ChildCount
        {
            get { return mChildItems.Count; }
        }

        public void AddChild(GanttItem AItem)
        {
            if (AItem.ParentItem != null) AItem.ParentItem.RemoveChild(AItem.Key);
            mChildItems.Add(AItem);
            AItem.ParentItem = this;
            Changed();
        }

        public void RemoveChild(string AKey)
        {
            GanttItem aChild = mChildItems.Find(AItem => AItem.Key == AKey);
            if (aChild == null) return;
            mChildItems.Remove(aChild);
            aChild.ParentItem = null;
            Changed();
        }

        public override DateTime StartDate
        {
            get
            {
                DateTime aDate = DateTime.MaxValue;
                foreach (GanttItem aChild in mChildItems)
                    if (aChild.StartDate < aDate) aDate = aChild.StartDate;
                return ChildCount == 0 ? base.StartDate : aDate;
            }
            set { base.StartDate = value; }
        }

        public override DateTime EndDate
        {
            get
            {
                DateTime aDate = DateTime.MinValue;
                foreach (GanttItem aChild in mChildItems)
                    if (aChild.EndDate > aDate) aDate = aChild.EndDate;
                return ChildCount == 0 ? base.EndDate : aDate;
            }
            set { base.EndDate = value; }
        }
    }

    public class GanttItemEventArgs : EventArgs
    {
        public GanttItemEventArgs(GanttItem AItem) { Item = AItem; }
        public GanttItem Item { get; }
    }

    public class GanttItemCancelEventArgs : CancelEventArgs
    {
        public GanttItemCancelEventArgs(GanttItem AItem) { Item = AItem; }
        public GanttItem Item { get; }
    }

    public class GanttItemMouseEventArgs : GanttItemEventArgs
    {
        public GanttItemMouseEventArgs(GanttItem AItem, MouseEventArgs AMouse) : base(AItem) { Mouse = AMouse; }
        public MouseEventArgs Mouse { get; }
    }

    public class GanttItemDrawEventArgs : GanttItemCancelEventArgs
    {
        public GanttItemDrawEventArgs(GanttItem AItem, Graphics AGraphics) : base(AItem) { Graphics = AGraphics; }
        public Graphics Graphics { get; }
    }

    public class GanttRelationDrawEventArgs : CancelEventArgs
    {
        public GanttRelationDrawEventArgs(GanttItem AItem1, GanttItem AItem2, Graphics AGraphics)
        {
            Item1 = AItem1;
            Item2 = AItem2;
            Graphics = AGraphics;
        }
        public GanttItem Item1 { get; }
        public GanttItem Item2 { get; }
        public Graphics Graphics { get; }
    }
}
