/*
 * Handles the user-facing behaviour of two Gantt views: the main diagram GanttD with its grid
 * GanttDG, and the money diagram GanttDMoney with its grid GanttDGMoney. This covers grid hover
 * hints, date-range change notices, right-click popups, selection forwarding, table layout modes
 * and custom drawing of task relations. Most events go on to the host through m_InterfaceEvents,
 * keyed by each item's "ind" property, and are skipped while that field is null. GanttD_MouseDown
 * stores a double-click in mDbClick and forces a repaint, during which GanttD_BeforeDrawRelation
 * draws each relation, tests every segment with IsDbClickOnRelation and, on a hit, records the
 * relation's keys and enables tmrEditRelation.
 */
namespace GanttPlugin
{
    using KS.Gantt;
    using RemObjects.Hydra;
    using RemObjects.Hydra.CrossPlatform;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;
    using System.Windows.Forms;

    public partial class HdrVPluginGantt : VisualPlugin, IGanttInterface, IHYCrossPlatformInterface
    {
        /// <summary>
        /// Builds the hover text for the "Icons" column: a status line, then for most states a
        /// priority line. The item is found again by its "ind" key, so the text comes from the
        /// diagram's current TaskItem rather than the grid row. An empty string comes back when the
        /// item, column or key is missing, or when the item is not a TaskItem; OnHintGanttDG then
        /// shows nothing.
        /// </summary>
        private string GetTaskIconsHint(GanttDataGrid AGrid, Gantt AGantt, GanttItem AGi, GanttDataColumn AGc)
        {
            string str = "";
            if ((AGi != null) && (AGc != null))
            {
                // The grid row carries the diagram item's key in "ind"; a row without it yields no
                // hint.
                object aKey = AGrid.GetItemProperty(AGi, "ind");
                if (aKey != null)
                {
                    GanttItem item = this.GetItemByID(AGantt, aKey.ToString());
                    if (item != null)
                    {
                        if (item is TaskItem)
                        {
                            TaskItem aTask = item as TaskItem;
                            // Unlisted states fall to the default branch and read the same as
                            // Assigned.
                            switch (aTask.Status)
                            {
                                case TaskItem.TaskStates.Assigned:
                                    str = str + "Назначена";
                                    break;

                                case TaskItem.TaskStates.Done:
                                    str = str + "Выполнена";
                                    // Done returns here, so a finished task's hint has no line
                                    // break and no priority line.
                                    return str;

                                case TaskItem.TaskStates.Consider:
                                    str = str + "Подтверждена";
                                    break;

                                case TaskItem.TaskStates.Notask:
                                    str = str + "Отменена";
                                    break;

                                case TaskItem.TaskStates.Late:
                                    str = str + "Отложена";
                                    break;

                                default:
                                    str = str + "Назначена";
                                    break;
                            }
                            // The line break is added before the priority check, so a
                            // Normal-priority task ends with a trailing "\r\n" and no second line.
                            str = str + "\r\n";
                            switch (aTask.Priority)
                            {
                                // High and ExtraHigh share one text, and every priority other than
                                // these and Normal gets the low-priority text.
                                case TaskItem.TaskPriorities.High:
                                case TaskItem.TaskPriorities.ExtraHigh:
                                    str = str + "Высокий приоритет";
                                    break;

                                case TaskItem.TaskPriorities.Normal:
                                    break;

                                default:
                                    str = str + "Низкий приоритет";
                                    break;
                            }
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Shared by both grids, so both use the same
        /// mLastHintShowedGridRow/mLastHintShowedGridColumn pair. The hint is reconsidered only
        /// when the mouse enters a different item or column, judged by their hash codes, so moving
        /// within one cell does not restart the 3000 ms hint.
        /// </summary>
        private void OnHintGanttDG(Gantt AGantt, GanttDataGrid AGanttDG, int AX, int AY)
        {
            GanttItem item = null;
            // A point below the last row gives a negative index and no item, and then nothing
            // changes, not even hiding a hint that is already shown.
            int aRow = AGanttDG.RowIndexFromPoint(AY);
            if (aRow >= 0)
            {
                item = AGantt.ItemByRowIndex(aRow);
            }
            GanttDataColumn column = AGanttDG.ColumnFromPoint(AX);
            if ((item != null) && (column != null))
            {
                // Both hash codes are stored before the column check, so entering a non-Icons cell
                // also counts as "already handled" until the mouse leaves it.
                if ((this.mLastHintShowedGridRow != item.GetHashCode()) || (this.mLastHintShowedGridColumn != column.GetHashCode()))
                {
                    this.mLastHintShowedGridRow = item.GetHashCode();
                    this.mLastHintShowedGridColumn = column.GetHashCode();
                    if (!"Icons".Equals(column.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        this.HintControl.Hide(AGanttDG);
                    }
                    else
                    {
                        string hint = this.GetTaskIconsHint(AGanttDG, AGantt, item, column);
                        // An empty hint shows nothing but leaves any earlier hint alone; a
                        // non-Icons column hides it explicitly.
                        if ((hint != null) && (hint != ""))
                        {
                            this.HintControl.Show(hint, AGanttDG, new Point(AX, AY), 3000);
                        }
                    }
                }
            }
        }

        private void GanttDG_MouseMove(object sender, MouseEventArgs e)
        {
            this.OnHintGanttDG(this.GanttD, this.GanttDG, e.X, e.Y);
        }

        private void GanttDGMoney_MouseMove(object sender, MouseEventArgs e)
        {
            this.OnHintGanttDG(this.GanttDMoney, this.GanttDGMoney, e.X, e.Y);
        }

        /// <summary>
        /// Paint is used as the trigger for noticing scroll or zoom changes: when StartDate or
        /// EndDate differs from the cached pair, the cache is updated and the host is told once.
        /// Repaints with an unchanged range do nothing.
        /// </summary>
        private void GanttD_Paint(object sender, PaintEventArgs e)
        {
            if ((this.mLastStartDT != this.GanttD.StartDate) || (this.mLastEndDT != this.GanttD.EndDate))
            {
                this.mLastStartDT = this.GanttD.StartDate;
                this.mLastEndDT = this.GanttD.EndDate;
                if (this.m_InterfaceEvents != null)
                {
                    this.m_InterfaceEvents.OnDateTimeIntervalChanged(this.GetTimeInterval(this.GanttD.StartDate, this.GanttD.EndDate));
                }
                // Keeps pnlTopScroll, which SetTableView mode 1 lays over the diagram strip, as
                // tall as the diagram's header rows.
                this.pnlTopScroll.Height = this.GanttD.HeaderManager.Height;
            }
        }

        /// <summary>
        /// Same range-change detection as GanttD_Paint, with its own cache fields so the two
        /// diagrams don't mask each other's changes; it does not resize pnlTopScroll.
        /// </summary>
        private void GanttDMoney_Paint(object sender, PaintEventArgs e)
        {
            if ((this.mLastStartDTMoney != this.GanttDMoney.StartDate) || (this.mLastEndDTMoney != this.GanttDMoney.EndDate))
            {
                this.mLastStartDTMoney = this.GanttDMoney.StartDate;
                this.mLastEndDTMoney = this.GanttDMoney.EndDate;
                if (this.m_InterfaceEvents != null)
                {
                    this.m_InterfaceEvents.OnDateTimeIntervalChanged(this.GetTimeInterval(this.GanttDMoney.StartDate, this.GanttDMoney.EndDate));
                }
            }
        }

        /// <summary>
        /// A right-click on an unselected item first makes it the only selection, so the popup acts
        /// on the clicked item; right-clicking an already selected item keeps the multi-selection.
        /// The false flag tells the host the popup comes from the main diagram.
        /// </summary>
        private void GanttD_ItemClick(object sender, GanttItemMouseEventArgs e)
        {
            if (e.Item != null)
            {
                if (e.Mouse.Button == MouseButtons.Right)
                {
                    if (this.m_InterfaceEvents != null)
                    {
                        if (!e.Item.Selected)
                        {
                            this.GanttD.SelectedItems.Clear();
                            this.GanttD.SelectNone();
                            // After SelectNone the item is unselected, so the toggle in
                            // AddToSelected selects it.
                            this.AddToSelected(e.Item.GetProperty("ind").ToString());
                        }
                        this.m_InterfaceEvents.OnPopupMenuGanntItem(false, e.Item.GetProperty("ind").ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The money diagram passes true and does not change the selection before the popup.
        /// </summary>
        private void GanttDMoney_ItemClick(object sender, GanttItemMouseEventArgs e)
        {
            if (e.Item != null)
            {
                if (e.Mouse.Button == MouseButtons.Right)
                {
                    if (this.m_InterfaceEvents != null)
                    {
                        this.m_InterfaceEvents.OnPopupMenuGanntItem(true, e.Item.GetProperty("ind").ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Forwards each selected item's key to the host; items without an "ind" property are
        /// ignored.
        /// </summary>
        private void GanttD_ItemSelected(object sender, GanttItemCancelEventArgs e)
        {
            if (this.m_InterfaceEvents != null)
            {
                if (e.Item != null)
                {
                    if (e.Item.GetProperty("ind") != null)
                    {
                        this.m_InterfaceEvents.OnDiagramTaskSelected(e.Item.GetProperty("ind").ToString());
                    }
                }
            }
        }

        private void GanttDMoney_ItemSelected(object sender, GanttItemCancelEventArgs e)
        {
            if (this.m_InterfaceEvents != null)
            {
                if (e.Item != null)
                {
                    if (e.Item.GetProperty("ind") != null)
                    {
                        this.m_InterfaceEvents.OnDiagramTaskSelected(e.Item.GetProperty("ind").ToString());
                    }
                }
            }
        }

        private void GanttD_SelectionChanged(object sender)
        {
        }

        /// <summary>
        /// Only the money diagram reports selection changes to the host here.
        /// </summary>
        private void GanttDMoney_SelectionChanged(object sender)
        {
            if (this.m_InterfaceEvents != null)
            {
                this.m_InterfaceEvents.OnDiagramSelectionChanged();
            }
        }

        private void GanttD_AfterDrawItem(object sender, GanttItemDrawEventArgs e)
        {
        }

        /// <summary>
        /// Lays out panelGantt for one of three modes; values other than 0, 1 and 2 change nothing.
        /// Mode 0 shows only the diagram at full width. Mode 1 gives almost the whole width to the
        /// grid, with every column shown, and leaves a thin strip of the diagram at the right edge.
        /// Mode 2 splits the panel at panelSplitter, with the grid on the left and the diagram on
        /// the right.
        /// </summary>
        public void SetTableView(int ATableViewMode)
        {
            switch (ATableViewMode)
            {
                case 0:
                    this.GanttDG.Visible = false;
                    this.panelSplitter.Visible = false;
                    this.GanttD.Left = 0;
                    this.GanttD.Width = this.panelGantt.Width;
                    this.pnlTopScroll.Visible = false;
                    break;

                case 1:
                {
                    int aDiagramWidth = 0;
                    // Estimates whether every row fits, counting 24 pixels per task and per group
                    // plus the header. Example: 10 tasks, 2 groups and a 40 px header give
                    // 12*24+40 = 328; with a diagram height of 400 the rows fit, so the diagram
                    // shrinks to 1 px. With 20 tasks (22*24+40 = 568 > 400) it keeps 18 px and
                    // pnlTopScroll is placed at the strip's top-left.
                    if ((((this.GanttD.Tasks.Count * 24) + (this.GanttD.Groups.Count * 24)) + this.GanttD.HeaderManager.Height) <= this.GanttD.Height)
                    {
                        aDiagramWidth = 1;
                        this.GanttD.Width = 1;
                        this.GanttD.Left = this.panelGantt.Width - this.GanttD.Width;
                    }
                    else
                    {
                        aDiagramWidth = 18;
                        this.GanttD.Width = 18;
                        this.GanttD.Left = this.panelGantt.Width - this.GanttD.Width;
                        this.pnlTopScroll.Top = this.GanttD.Top;
                        this.pnlTopScroll.Left = this.GanttD.Left;
                        this.pnlTopScroll.Visible = true;
                    }
                    this.panelSplitter.Visible = false;
                    this.SetLongColumnList();
                    this.GanttDG.Visible = true;
                    // The grid takes what the diagram strip leaves: panelGantt.Width minus 1 or
                    // 18.
                    this.GanttDG.Width = this.panelGantt.Width - aDiagramWidth;
                    break;
                }
                case 2:
                    this.GanttDG.Visible = true;
                    this.GanttDG.Left = 0;
                    this.panelSplitter.Visible = true;
                    // The diagram starts just right of the splitter and the grid ends at the
                    // splitter's left edge, so moving panelSplitter before calling this sets the
                    // split.
                    this.GanttD.Left = this.panelSplitter.Left + this.panelSplitter.Width;
                    this.GanttD.Width = this.panelGantt.Width - this.GanttD.Left;
                    this.GanttDG.Width = this.panelSplitter.Left;
                    this.pnlTopScroll.Visible = false;
                    this.SetGanttMaxMinDateRange();
                    break;
            }
        }

        /// <summary>
        /// Hides column 0 and every column from index 5 on; columns 1 to 4 keep whatever visibility
        /// they had and are not forced visible. The grid must have at least one task column.
        /// </summary>
        public void SetShortColumnList()
        {
            this.GanttDG.TaskColumns[0].Visible = false;
            for (int i = 5; i < this.GanttDG.TaskColumns.Count; i++)
            {
                this.GanttDG.TaskColumns[i].Visible = false;
            }
        }

        /// <summary>
        /// Shows every task column; SetTableView mode 1 relies on this for its wide table.
        /// </summary>
        public void SetLongColumnList()
        {
            for (int i = 0; i < this.GanttDG.TaskColumns.Count; i++)
            {
                this.GanttDG.TaskColumns[i].Visible = true;
            }
        }

        /// <summary>
        /// Records the choice in mDoneTasksView and shows or hides every task whose PercentDone
        /// equals exactly 1.0; tasks even slightly below that are never touched.
        /// </summary>
        public void SetDoneTasksView(bool AEnabled)
        {
            this.mDoneTasksView = AEnabled;
            for (int i = 0; i < this.GanttD.Tasks.Count; i++)
            {
                TaskItem item = this.GanttD.Tasks[i];
                if (item.PercentDone == 1.0)
                {
                    item.Visible = AEnabled;
                }
            }
            // показанные снова действия подчиняются поиску
            if (AEnabled) this.tbFindText_TextChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A left double-click stores its position for the relation hit test and repaints, so
        /// GanttD_BeforeDrawRelation runs against that point. Any other press resets the point to
        /// (0,0), which is Point.Empty and means "no double-click" to IsDbClickOnRelation.
        /// </summary>
        private void GanttD_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Clicks == 2) && (e.Button == MouseButtons.Left))
            {
                this.mDbClick.X = e.X;
                this.mDbClick.Y = e.Y;
                this.GanttD.Invalidate();
            }
            else
            {
                this.mDbClick.X = 0;
                this.mDbClick.Y = 0;
            }
            this.GanttD.Invalidate();
        }

        private void GanttD_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Hit-tests one straight segment against the stored double-click and can only turn AResult
        /// from false to true, so a chain of calls over a relation's segments reports a hit on any
        /// of them. Only vertical or horizontal segments are tested, and the endpoints are swapped
        /// so the start is the smaller coordinate. A hit needs the click less than 3 px off the
        /// line and strictly between the ends. Example: segment (100,50)-(100,80) and click
        /// (102,60) give |2| &lt; 3 and 50 &lt; 60 &lt; 80, so it is a hit.
        /// </summary>
        private void IsDbClickOnRelation(Point AStartP, Point AEndP, ref bool AResult)
        {
            if (!AResult)
            {
                // A stored point of exactly (0,0) is treated as no click at all.
                if (this.mDbClick.IsEmpty)
                {
                    AResult = false;
                }
                else
                {
                    Point point;
                    if (AStartP.X == AEndP.X)
                    {
                        if (AStartP.Y > AEndP.Y)
                        {
                            point = AEndP;
                            AEndP = AStartP;
                            AStartP = point;
                        }
                        AResult = (Math.Abs(this.mDbClick.X - AEndP.X) < 3) && ((this.mDbClick.Y > AStartP.Y) && (this.mDbClick.Y < AEndP.Y));
                    }
                    else if (AStartP.Y == AEndP.Y)
                    {
                        if (AStartP.X > AEndP.X)
                        {
                            point = AEndP;
                            AEndP = AStartP;
                            AStartP = point;
                        }
                        AResult = (Math.Abs(this.mDbClick.Y - AEndP.Y) < 3) && ((this.mDbClick.X > AStartP.X) && (this.mDbClick.X < AEndP.X));
                    }
                    else
                    {
                        AResult = false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws relations of types 0 to 3 as chains of 2 px blue segments in fixed p1/p2 fields.
        /// The last segment gets the bigArrow end cap, and e.Cancel = true suppresses the control's
        /// own drawing. Other types are left to the default drawing. Bar anchors use Bounds.Y + 8
        /// for a bar's middle and Bounds.Y or Bounds.Y + 16 for its top or lower side, and every
        /// drawn segment is also passed to IsDbClickOnRelation.
        /// </summary>
        private void GanttD_BeforeDrawRelation(object sender, GanttRelationDrawEventArgs e)
        {
            Pen pen = new Pen(Color.Blue, 2f);
            string aFromKey = e.Item1.GetProperty("ind").ToString();
            string aToKey = e.Item2.GetProperty("ind").ToString();
            // The keys go to GetRelationType in reverse order, target before source.
            int relType = this.GetRelationType(aToKey, aFromKey);
            bool iSDbClick = false;
            // Type 2 leaves from Item1's right end. Example: Item1.Right = 100 and Item2.Right =
            // 150 (gap 50 > 19) with Item2.X = 90 ≤ 100 give a short stub from x 100 to 106. An
            // arrow then drops at x 106 to Item2's top, or rises to its Y + 16 when Item2 starts
            // left of Item1.
            if (relType == 2)
            {
                if ((e.Item2.Bounds.Right - e.Item1.Bounds.Right) > 19)
                {
                    this.p1.X = e.Item1.Bounds.Right;
                    this.p1.Y = e.Item1.Bounds.Y + 8;
                    if (e.Item2.Bounds.X <= e.Item1.Bounds.Right)
                    {
                        this.p2.X = this.p1.X + 6;
                    }
                    else
                    {
                        this.p2.X = e.Item2.Bounds.X;
                    }
                    this.p2.Y = this.p1.Y;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    this.p1.X = this.p2.X;
                    if (e.Item2.Bounds.X < e.Item1.Bounds.X)
                    {
                        this.p1.Y = e.Item2.Bounds.Y + 16;
                    }
                    else
                    {
                        this.p1.Y = e.Item2.Bounds.Y;
                    }
                    pen.CustomEndCap = this.bigArrow;
                    e.Graphics.DrawLine(pen, this.p2, this.p1);
                    this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                }
                else if ((e.Item1.Bounds.X <= e.Item2.Bounds.X) && (e.Item1.Bounds.Y < e.Item2.Bounds.Y))
                {
                    if ((e.Item2.Bounds.X - e.Item1.Bounds.X) > 20)
                    {
                        this.p1.X = e.Item2.Bounds.X;
                        this.p1.Y = e.Item1.Bounds.Y + 16;
                        this.p2.X = this.p1.X;
                        this.p2.Y = e.Item2.Bounds.Y + 8;
                        e.Graphics.DrawLine(pen, this.p1, this.p2);
                        this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                        this.p1.Y = this.p2.Y;
                        this.p1.X = e.Item2.Bounds.X;
                        pen.CustomEndCap = this.bigArrow;
                        e.Graphics.DrawLine(pen, this.p2, this.p1);
                        this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                    }
                    else
                    {
                        this.p1.X = e.Item1.Bounds.X;
                        this.p1.Y = e.Item1.Bounds.Y + 8;
                        this.p2.X = e.Item1.Bounds.X - 10;
                        this.p2.Y = this.p1.Y;
                        e.Graphics.DrawLine(pen, this.p1, this.p2);
                        this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                        this.p1.X = this.p2.X;
                        this.p1.Y = e.Item2.Bounds.Y + 8;
                        e.Graphics.DrawLine(pen, this.p2, this.p1);
                        this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                        this.p2.X = e.Item2.Bounds.X;
                        this.p2.Y = this.p1.Y;
                        pen.CustomEndCap = this.bigArrow;
                        e.Graphics.DrawLine(pen, this.p1, this.p2);
                        this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    }
                }
                else if ((e.Item1.Bounds.X - e.Item2.Bounds.X) > 20)
                {
                    this.p1.X = e.Item1.Bounds.X;
                    this.p1.Y = e.Item1.Bounds.Y + 8;
                    this.p2.X = e.Item2.Bounds.X + 6;
                    this.p2.Y = this.p1.Y;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    this.p1.X = this.p2.X;
                    this.p1.Y = e.Item2.Bounds.Y + 16;
                    pen.CustomEndCap = this.bigArrow;
                    e.Graphics.DrawLine(pen, this.p2, this.p1);
                    this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                }
                else
                {
                    this.p1.X = e.Item1.Bounds.X;
                    this.p1.Y = e.Item1.Bounds.Y + 8;
                    this.p2.X = e.Item2.Bounds.X - 12;
                    this.p2.Y = this.p1.Y;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    this.p1.X = this.p2.X;
                    this.p1.Y = e.Item2.Bounds.Y + 8;
                    e.Graphics.DrawLine(pen, this.p2, this.p1);
                    this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                    this.p2.Y = this.p1.Y;
                    this.p2.X = e.Item2.Bounds.X;
                    pen.CustomEndCap = this.bigArrow;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                }
                e.Cancel = true;
            }
            // Type 3 leaves from Item1's left edge and ends at Item2's start. Starts more than 20
            // px apart with Item1 on the right go left then vertical, a gap of 20 px or more
            // otherwise goes vertical then right, and closer starts detour 14 px left of Item2.
            if (relType == 3)
            {
                if ((e.Item1.Bounds.X > e.Item2.Bounds.X) && (Math.Abs(e.Item1.Bounds.X - e.Item2.Bounds.X) > 20))
                {
                    this.p1.X = e.Item1.Bounds.X;
                    this.p1.Y = e.Item1.Bounds.Y + 8;
                    this.p2.X = e.Item2.Bounds.X + 10;
                    this.p2.Y = this.p1.Y;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    pen.CustomEndCap = this.bigArrow;
                    this.p1.X = this.p2.X;
                    this.p1.Y = e.Item2.Bounds.Y + 16;
                    e.Graphics.DrawLine(pen, this.p2, this.p1);
                    this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                }
                else if (Math.Abs(e.Item2.Bounds.X - e.Item1.Bounds.X) >= 20)
                {
                    this.p2.X = e.Item1.Bounds.X + 1;
                    this.p2.Y = e.Item1.Bounds.Y + 16;
                    this.p1.X = this.p2.X;
                    this.p1.Y = e.Item2.Bounds.Y + 8;
                    e.Graphics.DrawLine(pen, this.p2, this.p1);
                    this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                    this.p2.Y = this.p1.Y;
                    this.p2.X = e.Item2.Bounds.X;
                    pen.CustomEndCap = this.bigArrow;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                }
                else
                {
                    this.p1.X = e.Item1.Bounds.X;
                    this.p1.Y = e.Item1.Bounds.Y + 8;
                    this.p2.X = e.Item2.Bounds.X - 14;
                    this.p2.Y = e.Item1.Bounds.Y + 8;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    this.p1.X = this.p2.X;
                    this.p1.Y = e.Item2.Bounds.Y + 8;
                    e.Graphics.DrawLine(pen, this.p2, this.p1);
                    this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                    this.p2.Y = this.p1.Y;
                    this.p2.X = e.Item2.Bounds.X;
                    pen.CustomEndCap = this.bigArrow;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                }
                e.Cancel = true;
            }
            else if (relType == 1)
            {
                // Type 1 ends at Item2: when Item1 starts inside Item2's span, the line goes left
                // from Item1's start. It detours to 15 px before Item2 when their starts are under
                // 15 px apart, and otherwise drops 10 px left of Item1 onto Item2's lower side.
                if ((e.Item1.Bounds.X < e.Item2.Bounds.Right) && (e.Item1.Bounds.X >= e.Item2.Bounds.X))
                {
                    this.p1.X = e.Item1.Bounds.X;
                    this.p1.Y = e.Item1.Bounds.Y + 8;
                    if ((e.Item1.Bounds.X - e.Item2.Bounds.X) < 15)
                    {
                        this.p2.X = e.Item2.Bounds.X - 15;
                    }
                    else
                    {
                        this.p2.X = this.p1.X - 10;
                    }
                    this.p2.Y = this.p1.Y;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    if ((e.Item1.Bounds.X - e.Item2.Bounds.X) < 15)
                    {
                        this.p1.X = this.p2.X;
                        this.p1.Y = e.Item2.Bounds.Y + 8;
                        e.Graphics.DrawLine(pen, this.p2, this.p1);
                        this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                        this.p2.Y = this.p1.Y;
                        this.p2.X = e.Item2.Bounds.X;
                        pen.CustomEndCap = this.bigArrow;
                        e.Graphics.DrawLine(pen, this.p1, this.p2);
                        this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    }
                    else
                    {
                        this.p1.X = this.p2.X;
                        this.p1.Y = e.Item2.Bounds.Y + 16;
                        pen.CustomEndCap = this.bigArrow;
                        e.Graphics.DrawLine(pen, this.p2, this.p1);
                        this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                    }
                }
                else
                {
                    // Otherwise the line leaves Item1's left edge if Item1 lies at or right of
                    // Item2, or else its right edge. When Item1 spans past both ends of Item2, it
                    // goes down at that edge and arrows left into Item2's right end. In other
                    // cases it runs to 5 px before Item2's right end and drops onto Item2's lower
                    // side.
                    if ((e.Item1.Bounds.X >= e.Item2.Bounds.X) && (e.Item1.Bounds.Right >= e.Item2.Bounds.Right))
                    {
                        this.p1.X = e.Item1.Bounds.X;
                    }
                    else
                    {
                        this.p1.X = e.Item1.Bounds.Right;
                    }
                    this.p1.Y = e.Item1.Bounds.Y + 8;
                    if ((e.Item1.Bounds.X < e.Item2.Bounds.X) && (e.Item1.Bounds.Right > e.Item2.Bounds.Right))
                    {
                        this.p2.Y = e.Item2.Bounds.Y + 8;
                        this.p2.X = this.p1.X;
                    }
                    else
                    {
                        this.p2.X = e.Item2.Bounds.Right - 5;
                        this.p2.Y = this.p1.Y;
                    }
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    if ((e.Item1.Bounds.X < e.Item2.Bounds.X) && (e.Item1.Bounds.Right > e.Item2.Bounds.Right))
                    {
                        this.p1.Y = this.p2.Y;
                        this.p1.X = e.Item2.Bounds.Right;
                    }
                    else
                    {
                        this.p1.X = this.p2.X;
                        this.p1.Y = e.Item2.Bounds.Y + 16;
                    }
                    pen.CustomEndCap = this.bigArrow;
                    e.Graphics.DrawLine(pen, this.p2, this.p1);
                    this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                }
                e.Cancel = true;
            }
            else if (relType == 0)
            {
                // Type 0 links right ends. When the right ends are within 20 px, or a narrow Item2
                // (under 20 px wide) starts past Item1's end, the line loops out to 15 px beyond
                // Item2's right end and arrows back into it.
                if ((Math.Abs(e.Item1.Bounds.Right - e.Item2.Bounds.Right) < 20) || ((e.Item2.Bounds.Width < 20) && (e.Item2.Bounds.X > e.Item1.Bounds.Right)))
                {
                    this.p1.X = e.Item1.Bounds.Right;
                    this.p1.Y = e.Item1.Bounds.Y + 8;
                    this.p2.X = e.Item2.Bounds.Right + 15;
                    this.p2.Y = e.Item1.Bounds.Y + 8;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    this.p1.X = this.p2.X;
                    this.p1.Y = e.Item2.Bounds.Y + 8;
                    e.Graphics.DrawLine(pen, this.p2, this.p1);
                    this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                    this.p2.Y = this.p1.Y;
                    this.p2.X = e.Item2.Bounds.Right;
                    pen.CustomEndCap = this.bigArrow;
                    e.Graphics.DrawLine(pen, this.p1, this.p2);
                    this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                }
                else
                {
                    // Otherwise, when Item1 ends first, the line runs to 5 px before Item2's right
                    // end and then vertically onto Item2's top, or onto its lower side when Item1
                    // starts later. When Item1 ends at or after Item2, the line drops at Item1's
                    // right end and arrows left into Item2's right end.
                    if (e.Item1.Bounds.Right < e.Item2.Bounds.Right)
                    {
                        this.p2.X = e.Item1.Bounds.Right;
                        this.p2.Y = e.Item1.Bounds.Y + 8;
                        this.p1.X = e.Item2.Bounds.Right - 5;
                        this.p1.Y = this.p2.Y;
                        e.Graphics.DrawLine(pen, this.p2, this.p1);
                        this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                        if (e.Item1.Bounds.X > e.Item2.Bounds.X)
                        {
                            this.p2.Y = e.Item2.Bounds.Y + 16;
                        }
                        else
                        {
                            this.p2.Y = e.Item2.Bounds.Y;
                        }
                        this.p2.X = this.p1.X;
                        pen.CustomEndCap = this.bigArrow;
                        e.Graphics.DrawLine(pen, this.p1, this.p2);
                        this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    }
                    else
                    {
                        this.p2.X = e.Item1.Bounds.Right;
                        this.p2.Y = e.Item1.Bounds.Y + 8;
                        this.p1.X = this.p2.X;
                        this.p1.Y = e.Item2.Bounds.Y + 8;
                        e.Graphics.DrawLine(pen, this.p2, this.p1);
                        this.IsDbClickOnRelation(this.p2, this.p1, ref iSDbClick);
                        this.p2.Y = this.p1.Y;
                        this.p2.X = e.Item2.Bounds.Right;
                        pen.CustomEndCap = this.bigArrow;
                        e.Graphics.DrawLine(pen, this.p1, this.p2);
                        this.IsDbClickOnRelation(this.p1, this.p2, ref iSDbClick);
                    }
                }
                e.Cancel = true;
            }
            pen.Dispose();
            // The stored click is cleared on the first hit, so relations drawn later in the same
            // paint can't also claim it. The keys are kept in
            // mEditRelationFromAct/mEditRelationToAct, and the edit is then started through
            // tmrEditRelation rather than inside this paint handler.
            if (iSDbClick)
            {
                this.mDbClick.X = 0;
                this.mDbClick.Y = 0;
                this.mEditRelationFromAct = aFromKey;
                this.mEditRelationToAct = aToKey;
                this.tmrEditRelation.Enabled = true;
            }
        }

        /// <summary>
        /// Sets both the TaskItem flag and its "IsMilestone" property so the two stay in agreement;
        /// a missing key or a non-task item is ignored.
        /// </summary>
        public void SetActionAsMilestone(string AKey, bool AIsMileStone)
        {
            GanttItem itemByID = this.GetItemByID(this.GanttD, AKey);
            if ((itemByID != null) && (itemByID is TaskItem))
            {
                (itemByID as TaskItem).IsMilestone = AIsMileStone;
                (itemByID as TaskItem).SetProperty("IsMilestone", AIsMileStone);
            }
        }

        public bool IsTableEditing()
        {
            // An open cbOfficer list counts as editing, even though it is a separate control from
            // the grid.
            return (this.GanttDG.IsEditing || this.cbOfficer.Visible);
        }

        public void TableEditingCancel()
        {
            this.GanttDG.EndEdit(false);
            // Leave при скрытии списка придёт, только если список в фокусе
            this.DoSetOfficer = !this.cbOfficer.Focused;
            this.cbOfficer.Visible = false;
        }

        /// <summary>
        /// Toggles the item's selection rather than only adding to it, so calling it twice for one
        /// key leaves the item unselected; an unknown key is ignored.
        /// </summary>
        public void AddToSelected(string AActionKey)
        {
            GanttItem itemByID = this.GetItemByID(this.GanttD, AActionKey);
            if (itemByID != null)
            {
                if (itemByID.Selected)
                {
                    itemByID.Selected = false;
                }
                else
                {
                    itemByID.Selected = true;
                }
            }
        }

        public bool IsTableFocused()
        {
            return this.GanttDG.Focused;
        }

        public bool IsDiagramFocused()
        {
            return this.GanttD.Focused;
        }

        private string GanttD_ItemTooltip(object sender, GanttItemEventArgs e)
        {
            // Three lines: the item text, its start and end as short dates, and its "Duration_"
            // property.
            return ((((e.Item.Text + "\n") + e.Item.StartDate.ToShortDateString() + " - ") + e.Item.EndDate.ToShortDateString() + "\n") + e.Item.GetProperty("Duration_").ToString());
        }

        public bool IsActionExist(string AKey)
        {
            return (this.GetItemByID(this.GanttD, AKey) != null);
        }

        private void GanttD_DeletingItem(object sender, GanttItemCancelEventArgs e)
        {
            // Tells the host which item, by its "ind" key, is being deleted; the event is not
            // cancelled here.
            this.m_InterfaceEvents.OnItemDeleted(e.Item.GetProperty("ind").ToString());
        }

        /// <summary>
        /// Returns true only for a group item with no children, and also removes that group from
        /// the diagram as a side effect. Non-groups and unknown keys return false and are left
        /// alone.
        /// </summary>
        public bool IsGroupWithoutChilds(string AKey)
        {
            GanttItem itemByID = this.GetItemByID(this.GanttD, AKey);
            if (!(itemByID is GroupItem))
            {
                return false;
            }
            bool aWithoutChilds = (itemByID as GroupItem).ChildCount == 0;
            if (aWithoutChilds)
            {
                this.GanttD.Groups.Remove(itemByID as GroupItem);
            }
            return aWithoutChilds;
        }

        /// <summary>
        /// Removes a group with all its descendants, depth first: tasks are removed from
        /// GanttD.Tasks, nested groups recurse, and the group itself goes last. The loop always
        /// takes child 0 and ends only when ChildCount reaches zero, so each removal must take the
        /// child out of AGroup.ChildItems.
        /// </summary>
        private void DoRemoveGroup(GroupItem AGroup)
        {
            while (AGroup.ChildCount > 0)
            {
                GanttItem item = AGroup.ChildItems[0];
                if (item is TaskItem)
                {
                    this.GanttD.Tasks.Remove(item as TaskItem);
                }
                else if (item is GroupItem)
                {
                    this.DoRemoveGroup(item as GroupItem);
                }
            }
            this.GanttD.Groups.Remove(AGroup);
        }
    }
}
