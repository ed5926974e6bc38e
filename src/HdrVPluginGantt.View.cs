/*
 * Implements the view-side operations of a Gantt visual plugin: moving items between parents,
 * reading and writing column widths, the splitter position, the diagram date range and zoom, and
 * custom painting of task bars, milestones and group brackets. Most public methods act directly on
 * the diagram control GanttD or the grid GanttDG, and they translate between item keys (the "ind"
 * property) and row indexes. Tree changes are reported outward through m_InterfaceEvents, so the
 * host hears about parent and date updates. The selected-cell frame is made of four panels that
 * are repositioned on every grid paint and hidden whenever no cell can be shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RemObjects.Hydra; 
using KS.Gantt;
using RemObjects.Hydra.CrossPlatform;

namespace GanttPlugin
{

    public partial class HdrVPluginGantt : VisualPlugin, IGanttInterface, IHYCrossPlatformInterface
    {
        /// <summary>
        /// Detaches the item from its current parent and attaches it under ANewParent, all between
        /// BeginUpdate and EndUpdate. Tasks are moved with RemoveChild and AddChild. Groups are
        /// removed with DoRemoveGroup and then re-added through the host with DoAddGroup(AKey).
        /// Afterwards the new and old parents are told to recompute StartDate and PlanedFinish.
        /// </summary>
        public void MoveToNewParent(string AKey, string ANewParent)
        {
            BeginUpdate();
            
            GanttItem GI = GetItemByID(this.GanttD, AKey);
            GanttItem GINewParent = GetItemByID(this.GanttD, ANewParent);
            // The old parent's key is captured before the item is detached, so the old parent can
            // still be refreshed after the move.
            string OldParentInd = "";

            if ((GI != null) && (GI.ParentItem != null))
            OldParentInd = GI.ParentItem.GetProperty("ind").ToString();
           
            if (GI != null)
            {
                if (GI is TaskItem)
                {
                    if (GI.ParentItem != null) (GI as TaskItem).ParentItem.RemoveChild(GI.Key);
                }
                else if (GI is GroupItem)
                {
                    DoRemoveGroup(GI as GroupItem);
                }

                // An unresolved ANewParent key has the same effect as moving the item to the root:
                // a task loses its parent, and a group is re-added with no parent given.
                if (GINewParent == null)
                {
                    if (GI is TaskItem) GI.ParentItem = null;
                    else if (GI is GroupItem) m_InterfaceEvents.DoAddGroup(AKey);
                }
                else
                {
                    // A task cannot hold children, so a target task is first converted into a
                    // group and the converted item replaces GINewParent. The GroupItem check below
                    // then takes effect.
                    if (GINewParent is TaskItem) GINewParent = ConvertActionToGroup(this.GanttD, GINewParent as TaskItem);
                    if (GINewParent is GroupItem)
                    {
                        if (GI is TaskItem)
                        {
                            (GINewParent as GroupItem).AddChild(GI);
                        }
                        else if (GI is GroupItem) m_InterfaceEvents.DoAddGroup(AKey);
                    }
                }
                // These notifications are sent with the ANewParent key even when that key resolved
                // to no item.
                m_InterfaceEvents.OnItemUpdated(ANewParent, 0, "StartDate");
                m_InterfaceEvents.OnItemUpdated(ANewParent, 0, "PlanedFinish");

                // The old parent is refreshed only if it still exists as a group with children. If
                // the lookup returns null or a non-group, ?. yields null and the comparison is
                // false.
                if ((OldParentInd != "") && ((GetItemByID(this.GanttD, OldParentInd) as GroupItem)?.ChildCount > 0))
                {
                    m_InterfaceEvents.OnItemUpdated(OldParentInd, 0, "StartDate");
                    m_InterfaceEvents.OnItemUpdated(OldParentInd, 0, "PlanedFinish");
                }
            }
            EndUpdate();
        }


        /// <summary>
        /// Accepts rows from 0 to MaxRowIndex inclusive. A row outside that range, or a row with no
        /// item, gives an empty key.
        /// </summary>
        public string GetItemKeyByRow (int ARow)
        {
            if ((ARow >= 0) && (ARow <= GanttD.MaxRowIndex) && (GanttD.ItemByRowIndex(ARow) != null))
                return GanttD.ItemByRowIndex(ARow).GetProperty("ind").ToString();
            else 
            return "";
        }

       
        /// <summary>
        /// Works as a one-shot timer. It stops itself, sends the pending relation edit to the host,
        /// then clears the stored endpoints so a later tick cannot resend them.
        /// </summary>
        private void tmrEditRelation_Tick(object sender, EventArgs e)
        {
            tmrEditRelation.Enabled = false;
            m_InterfaceEvents.DoEditRelation(this.mEditRelationFromAct, this.mEditRelationToAct, false);
            mEditRelationFromAct = "";
            mEditRelationToAct = "";
        }

        /// <summary>
        /// An unknown column key yields width 0. SetColumnWidth silently ignores unknown keys.
        /// </summary>
        public int GetColumnWidth(string AKey)
        {
            GanttDataColumn GDC = GanttDG.TaskColumns.ColumnByKey(AKey);
            if (GDC != null)
                return GDC.Width;
            else return 0;
        }

        public void SetColumnWidth(string AKey, int AWidth)
        {
            GanttDataColumn GDC = GanttDG.TaskColumns.ColumnByKey(AKey);
            if (GDC != null)
            GDC.Width = AWidth;
        }

        public int GetSplitterPosition()
        {
            return panelSplitter.Left;
        }

        /// <summary>
        /// Order matters here. The splitter is moved first, then the panels on each side are laid
        /// out again, and the grid's resize handler, called with null arguments, recomputes the
        /// grid layout for the new width.
        /// </summary>
        public void SetSplitterPosition(int APos)
        {
            panelSplitter.Left = APos;
            UpdateSplitterPanels();
            GanttDG_Resize(GanttDG, null);
        }

        /// <summary>
        /// Treats the diagram as fully zoomed when it shows fewer than 22 pixels per month across
        /// the StartDate to EndDate span.
        /// </summary>
        public bool IsMaxZoom()
        {
            int aMonthCount;
            double CurrentPixelPerMonth;

            // Month span example: a start in month 1 and an end in month 3 of the same year gives
            // (0*12+3)-1 = 2 months.
            aMonthCount = ((GanttD.EndDate.Year - GanttD.StartDate.Year) * 12 + GanttD.EndDate.Month) - GanttD.StartDate.Month;
            CurrentPixelPerMonth = 100;
            // Width and aMonthCount are both ints, so the quotient is truncated before it is
            // stored. For example, 500 px over 30 months gives 16, so the diagram counts as max
            // zoom. A span of zero months keeps the value 100 and never counts as max zoom.
            if (aMonthCount > 0) CurrentPixelPerMonth = GanttD.Width / aMonthCount;

            return CurrentPixelPerMonth < 22;
        }

        public void EnableZoom(bool AEnabled)
        {
            panelSplitter.Invalidate();
            GanttD.AllowZoom = AEnabled;
        }

        public void ShowWeeks(bool ADo)
        {
            GanttD.ShowWeeks = ADo;
            GanttD.Invalidate();
        }

        public void ShowHours(bool ADo)
        {
            GanttD.HeaderManager.HourHeader.Visible = ADo;
        }

        private void GanttD_Enter(object sender, EventArgs e)
        {
            string aKey;

            // When focus enters the diagram, the row already selected in the grid is added to the
            // diagram's selection.
            aKey = GetSelectedItemInDG();
            if (aKey != "")
                AddToSelected(aKey);
        }

        public void SetDiagramStartDate(double ADate)
        {
            // Dates cross the interface as OLE Automation doubles (days since 30 Dec 1899) and are
            // converted with FromOADate and ToOADate.
            GanttD.StartDate = DateTime.FromOADate(ADate);
        }

        public void SetDiagramEndDate(double ADate)
        {
            GanttD.EndDate = DateTime.FromOADate(ADate);
        }

        public double GetDiagramStartDate()
        {
            return GanttD.StartDate.ToOADate();
        }

        public double GetDiagramEndDate()
        {
            return GanttD.EndDate.ToOADate();
        }

        public int GetItemRowIndex(string AKey)
        {
            // Returns -1 when the key matches no item.
            int rslt = -1;
            GanttItem Item = GetItemByID(GanttD, AKey);
            if (Item != null)
                rslt = Item.RowIndex;

            return rslt;
        }

        public int GetTableRowCount()
        {
            // GetItemKeyByRow accepts rows up to and including this value.
            return GanttD.MaxRowIndex;
        }

        /// <summary>
        /// Commits the officer combo box choice to the selected item. It finds the "Officer"
        /// column, maps the combo's display text to the stored value through that column's
        /// ValueList, writes the value, and notifies the host. If the text matches no ValueList
        /// entry, the display text itself is stored. Only the first "Officer" column is handled.
        /// </summary>
        void SetSelectedOfficer()
        {
            for (int i = 0; i < GanttDG.TaskColumns.Count; i++)
            {
                if (GanttDG.TaskColumns[i].Key == "Officer")
                {
                    var aKeyStr = "";
                    // Index 0 and indexes past the ValueList size leave the key empty instead of
                    // reading a combo item.
                    if ((cbOfficer.SelectedIndex > 0) && (cbOfficer.SelectedIndex < GanttDG.TaskColumns[i].ValueList.Count))
                        aKeyStr = cbOfficer.Items[cbOfficer.SelectedIndex].ToString();

                    for (int j = 0; j < GanttDG.TaskColumns[i].ValueList.Count; j++)
                    {
                        if (aKeyStr == GanttDG.TaskColumns[i].ValueList[j].Text)
                        {
                            aKeyStr = GanttDG.TaskColumns[i].ValueList[j].Value.ToString();
                            break;
                        }
                    }

                    string key = this.GetSelectedItemInDG();
                    SetItemPropertyText(key, "Officer", aKeyStr);
                    m_InterfaceEvents.OnItemUpdated(key, 0, "Officer");
                    return;
                }
            }
        }

        private void cbOfficer_Leave(object sender, EventArgs e)
        {
            // DoSetOfficer lets one Leave event skip the commit. The flag is then reset to true,
            // so later Leave events commit again.
            if (DoSetOfficer) SetSelectedOfficer();
            DoSetOfficer = true;
            cbOfficer.Visible = false;
        }

        private void cbOfficer_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return while the table is editing only hides the combo; the commit happens
            // in the Leave handler.
            if ((e.KeyCode == Keys.Return) && (IsTableEditing()))
            {
                cbOfficer.Visible = false;
            }
        }

        public bool IsItemVisible(string AKey)
        {
            GanttItem GI = GetItemByID(GanttD, AKey);

            if (GI != null)
                return GI.Visible;
            else return false;
        }

        /// <summary>
        /// Positions the four-panel frame around the grid's selected cell. It hides the frame when
        /// the table is editing, when the selected row has no item, or when no column is selected.
        /// </summary>
        void UpdateSelectedCell()
        {
            GanttItem GI;
            GanttDataColumn SelectedColumn;

            if (IsTableEditing())
            {
                HideSelectedCell();
                return;
            }

            GI = GetItemByID(GanttD, GetItemKeyByRow(GanttDG.SelectedRowIndex));

            if (GI == null)
            {
                HideSelectedCell();
                return;
            }


            SelectedColumn = GanttDG.ColumnFromColumnIndex(GanttDG.SelectedColumnIndex);
            if (SelectedColumn == null)
            {
                HideSelectedCell();
                return;
            }

            // The grid is sampled every 10 px across its bounds to find an x coordinate inside the
            // selected column. The cell bounds are then taken at that x and at the item's Y.
            for (int i = GanttDG.Bounds.Left; i < this.GanttDG.Bounds.Right; i += 10)
            { 
                GanttDataColumn aCol = GanttDG.ColumnFromPoint(i);
                if ((aCol != null) && (aCol.Key == SelectedColumn.Key))
                { 
                     Cell_Rect = GanttDG.CellBoundsFromPoint(i, GI.Bounds.Y);
                     break;
                }
            }

            // The first 13 px of the grid are treated as a margin. A cell ending inside the margin
            // is hidden, and a cell starting inside it is clipped. Example: with Bounds.X = 0 and
            // a cell at X = 5 with Width = 40, Right is 45, so the frame starts at 13 and is 32 px
            // wide.
            if (this.Cell_Rect.Right < GanttDG.Bounds.X + 13)
            {
                HideSelectedCell();
                return;
            }
            int Cell_Width = 0;
            if (this.Cell_Rect.X < GanttDG.Bounds.X + 13)
            {
                Cell_Width = Cell_Rect.Right - (GanttDG.Bounds.X + 13);
                Cell_Rect.X = GanttDG.Bounds.X + 13;
            }
            else Cell_Width = Cell_Rect.Width;


            // Top bar is 3 px high, bottom bar is 4 px, and the side bars are 4 px wide with a
            // fixed 23 px height. The horizontal bars are one pixel narrower than the cell.
            pnlCellTop.Left = Cell_Rect.X;
            pnlCellTop.Top = Cell_Rect.Y;
            pnlCellTop.Height = 3;
            pnlCellTop.Width = Cell_Width - 1;

            pnlCellBottom.Left = Cell_Rect.X;
            pnlCellBottom.Top = Cell_Rect.Bottom - 4;
            pnlCellBottom.Height = 4;
            pnlCellBottom.Width = Cell_Width - 1;

            pnlCellLeft.Left = Cell_Rect.X;
            pnlCellLeft.Top = Cell_Rect.Y;
            pnlCellLeft.Height = 23;
            pnlCellLeft.Width = 4;

            // The right bar sits inside the cell's right edge, not outside it.
            pnlCellRight.Left = Cell_Rect.X + Cell_Width - 4;
            pnlCellRight.Top = Cell_Rect.Y;
            pnlCellRight.Height = 23;
            pnlCellRight.Width = 4;

            pnlCellTop.Visible = true;
            pnlCellBottom.Visible = true;
            pnlCellLeft.Visible = true;
            pnlCellRight.Visible = true;
        }

        private void HideSelectedCell()
        {
            pnlCellTop.Visible = false;
            pnlCellBottom.Visible = false;
            pnlCellLeft.Visible = false;
            pnlCellRight.Visible = false;
        }

        private void GanttDG_Paint(object sender, PaintEventArgs e)
        {
            // Repositioning on every grid paint keeps the frame aligned after scrolling, resizing
            // or a selection change.
            UpdateSelectedCell();
        }

        /// <summary>
        /// Draws tasks, milestones and groups itself, then sets e.Cancel so the control skips its
        /// default drawing. All drawing goes through the shared mBFS style, whose color and width
        /// settings carry over between calls. A diagram only 1 px wide is left to default drawing.
        /// </summary>
        private void GanttD_BeforeDrawItem(object sender, GanttItemDrawEventArgs e)
        {
            if (this.GanttD.Width == 1) return;
            if (e.Item is TaskItem)
            {
                // aShift is the gap between the bar and the officer name: 1 px normally, 5 px when
                // selected so the text clears the highlight.
                int aShift = 1;
                TaskItem aTI = e.Item as TaskItem;
                // A milestone is drawn as a diamond through the middle of the left edge, the top
                // centre, the middle of the right edge and the bottom centre. The diamond is
                // shifted 2 px left unless the milestone is selected.
                if (aTI.IsMilestone)
                {
                    System.Drawing.Rectangle aDraw = e.Item.Bounds;
                    int aOffset = -2;
                    mBFS.BackgroundStyle.GlossGradient = false;
                    // A selected milestone first gets a darker highlight rectangle, 4 px up and
                    // left of its bounds and extending 6 px past the right and bottom. Only
                    // yellow, blue, red and green map to a darker color; any other foreground
                    // color leaves mBFS with the color it last held.
                    if (e.Item.Selected)
                    {
                        aShift = 5;
                        aDraw.X = aDraw.X - 4;
                        aDraw.Y = aDraw.Y - 4;
                        aDraw.Height = aDraw.Height + 10;
                        aDraw.Width = aDraw.Width + 10;
                        if (e.Item.FormatStyle.ForegroundStyle.Color == Color.Yellow) mBFS.BackgroundStyle.Color = Color.Gold;
                        else if (e.Item.FormatStyle.ForegroundStyle.Color == Color.Blue) mBFS.BackgroundStyle.Color = Color.DarkBlue;
                        else if (e.Item.FormatStyle.ForegroundStyle.Color == Color.Red) mBFS.BackgroundStyle.Color = Color.Crimson;
                        else if (e.Item.FormatStyle.ForegroundStyle.Color == Color.Green) mBFS.BackgroundStyle.Color = Color.DarkGreen;
                        mBFS.BackgroundStyle.FillRectangle(e.Graphics, aDraw);
                        aOffset = 0;
                    }
                    
                    mBFS.BackgroundStyle.Hatch = false;
                    // The diamond uses the item's foreground color at alpha 200, over the
                    // highlight if there is one.
                    mBFS.BackgroundStyle.Color = Color.FromArgb(200, e.Item.FormatStyle.ForegroundStyle.Color);
                    mBFS.BorderStyle.Color = Color.Black;
                    
                    Point MPoint1 = new Point(e.Item.Bounds.X + aOffset, e.Item.Bounds.Y + e.Item.Bounds.Height / 2);
                    Point MPoint2 = new Point(e.Item.Bounds.X + e.Item.Bounds.Width / 2 + aOffset, e.Item.Bounds.Y );
                    Point MPoint3 = new Point(e.Item.Bounds.X + e.Item.Bounds.Width + aOffset, e.Item.Bounds.Y + e.Item.Bounds.Height / 2);
                    Point MPoint4 = new Point(e.Item.Bounds.X + e.Item.Bounds.Width / 2 + aOffset, e.Item.Bounds.Y + e.Item.Bounds.Height);
                    Point[] MPoints = { MPoint1, MPoint2, MPoint3,MPoint4 };
                    mBFS.BackgroundStyle.FillPolygon(e.Graphics, MPoints, e.Item.Bounds);
                }
                else
                {

                    // Normal tasks are drawn as a progress bar. A selected task first gets a 3 px
                    // darker highlight and a white fill of its own bounds, which makes the
                    // translucent remainder render over white.
                    System.Drawing.Rectangle aDraw = e.Item.Bounds;
                    mBFS.BackgroundStyle.GlossGradient = false;
                    int ShadowTransparenty = 150;
                    if (e.Item.Selected)
                    {
                        ShadowTransparenty = 140;
                        aShift = 5;
                        aDraw.X = aDraw.X - 3;
                        aDraw.Y = aDraw.Y - 3;
                        aDraw.Height = aDraw.Height + 6;
                        aDraw.Width = aDraw.Width + 6;
                        if (e.Item.FormatStyle.ForegroundStyle.Color == Color.Yellow) mBFS.BackgroundStyle.Color = Color.Gold;
                        else if (e.Item.FormatStyle.ForegroundStyle.Color == Color.Blue) mBFS.BackgroundStyle.Color = Color.DarkBlue;
                        else if (e.Item.FormatStyle.ForegroundStyle.Color == Color.Red) mBFS.BackgroundStyle.Color = Color.Crimson;
                        else if (e.Item.FormatStyle.ForegroundStyle.Color == Color.Green) mBFS.BackgroundStyle.Color = Color.DarkGreen;

                        mBFS.BackgroundStyle.FillRectangle(e.Graphics, aDraw);


                        mBFS.BackgroundStyle.Color = Color.White;
                        mBFS.BackgroundStyle.FillRectangle(e.Graphics, e.Item.Bounds);
                    }
                    mBFS.BackgroundStyle.Color = Color.FromArgb(255, e.Item.FormatStyle.ForegroundStyle.Color);

                    aDraw.X = e.Item.Bounds.X;
                    aDraw.Y = e.Item.Bounds.Y;
                    // The done part is the rounded fraction of the bar width plus one. Example:
                    // Width 99 and PercentDone 0.25 give round(100*0.25) = 25 px solid. The
                    // remaining 75 px use alpha 150, or 140 when selected.
                    int aBarWidth = (int)Math.Round((e.Item.Bounds.Width + 1) * aTI.PercentDone);
                    aDraw.Height = e.Item.Bounds.Height + 1;
                    aDraw.Width = aBarWidth;
                    mBFS.BackgroundStyle.FillRectangle(e.Graphics, aDraw);


                    mBFS.BackgroundStyle.Color = Color.FromArgb(ShadowTransparenty, e.Item.FormatStyle.ForegroundStyle.Color);
                    aDraw.X = e.Item.Bounds.X + aBarWidth;
                    aDraw.Y = e.Item.Bounds.Y;
                    aDraw.Height = e.Item.Bounds.Height + 1;
                    aDraw.Width = e.Item.Bounds.Width + 1 - aBarWidth;
                    mBFS.BackgroundStyle.FillRectangle(e.Graphics, aDraw);

                    
                }
                // The officer name is drawn to the right of the bar unless it equals the fixed
                // literal compared here.
                string aOfficerName = e.Item.GetProperty("OfficerName").ToString();
                if (aOfficerName != "[без назначения]")
                {
                    e.Graphics.DrawString(aOfficerName, new System.Drawing.Font("Verdana", 8), new SolidBrush(Color.Black), new PointF(e.Item.Bounds.Right + aShift, e.Item.Bounds.Y));
                }
                // The item's own background and border are made transparent as well as cancelled,
                // so nothing of the default style shows around the custom drawing.
                e.Item.FormatStyle.BackgroundStyle.Color = Color.Transparent;
                e.Item.FormatStyle.BorderStyle.Color = Color.Transparent;
                e.Cancel = true;
            }
            else if (e.Item is GroupItem)
            {
                mBFS.BorderStyle.Color = Color.Black;
                mBFS.BorderStyle.LineWidth = 2F;
                System.Drawing.Rectangle aDraw = e.Item.Bounds;
                aDraw.Y = aDraw.Y + 8;
                aDraw.X = aDraw.X + 5;
                aDraw.Width = aDraw.Width - 5;
                aDraw.Height = 2;

                int aMiddleX = aDraw.X + aDraw.Width / 2;

                Point MPoint1 = new Point(aDraw.X, aDraw.Y);
                Point MPoint2 = new Point(aMiddleX - 5, aDraw.Y);
                mBFS.BorderStyle.DrawLine(e.Graphics, MPoint1, MPoint2);

                MPoint1 = new Point(aMiddleX - 5, aDraw.Y);
                MPoint2 = new Point(aMiddleX, aDraw.Y - 5);
                mBFS.BorderStyle.DrawLine(e.Graphics, MPoint1, MPoint2);

                MPoint1 = new Point(aMiddleX - 1, aDraw.Y - 5);
                MPoint2 = new Point(aMiddleX + 4, aDraw.Y);
                mBFS.BorderStyle.DrawLine(e.Graphics, MPoint1, MPoint2);

                MPoint1 = new Point(aMiddleX + 4, aDraw.Y);
                MPoint2 = new Point(aDraw.Right, aDraw.Y);
                mBFS.BorderStyle.DrawLine(e.Graphics, MPoint1, MPoint2);

                MPoint1 = new Point(aDraw.X, aDraw.Y);
                MPoint2 = new Point(aDraw.X - 5, aDraw.Y + 5);
                mBFS.BorderStyle.DrawLine(e.Graphics, MPoint1, MPoint2);

                MPoint1 = new Point(aDraw.Right - 1, aDraw.Y);
                MPoint2 = new Point(aDraw.Right + 4, aDraw.Y + 5);
                mBFS.BorderStyle.DrawLine(e.Graphics, MPoint1, MPoint2);

                string aOfficerName = e.Item.GetProperty("OfficerName").ToString();
                if (aOfficerName != "[без назначения]")
                {
                    e.Graphics.DrawString(aOfficerName, new System.Drawing.Font("Verdana", 8), new SolidBrush(Color.Black), new PointF(e.Item.Bounds.Right, e.Item.Bounds.Y));
                }
                
                e.Cancel = true;
            }
        }

        public void ScrollUp()
        {
            // The grid's row selection is cleared before scrolling. Otherwise the selected-cell
            // frame would be computed for a row that has scrolled away.
            GanttDG.SelectedRowIndex = -1;
            GanttD.ScrollUp();
        }

        public void ScrollDown()
        {
            GanttDG.SelectedRowIndex = -1;
            GanttD.ScrollDown();
        }

        public void ZoomIn()
        {
            // Zoom is switched on only for this call, so programmatic zoom works even when user
            // zoom is disabled. Afterwards AllowZoom is left false regardless of its earlier
            // value.
            GanttD.AllowZoom = true;
            GanttD.ZoomIn();
            GanttD.AllowZoom = false;
        }
        public void ZoomOut()
        {
            GanttD.AllowZoom = true;
            GanttD.ZoomOut();
            GanttD.AllowZoom = false;
        }

        private void GanttD_ScrollChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Standard dispose pattern: the designer's components container is disposed only on an
        /// explicit dispose, never from the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
