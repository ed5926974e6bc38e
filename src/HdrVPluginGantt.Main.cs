/*
 * Hosts two Gantt diagram-and-table pairs in one panel: a main pair and a money pair, of which
 * only one is shown at a time. A Hydra host fills and steers them through IGanttInterface, and
 * user edits flow back to it through IGanttInterfaceEvents. Items are created by AddGroup and
 * AddAction, tagged with the host's key in an "ind" property and found again by a linear scan over
 * that property; attaching a child to an action first turns the action into a group. Moving,
 * resizing or editing dates rewrites an item's date texts and reports each changed field to the
 * host, with gantt index 0 for the main pair and 1 for the money pair. A draggable splitter sizes
 * both pairs together, a Ctrl+F filter hides items by text in both diagrams, and printing paints
 * the visible panel children into one bitmap scaled onto a single page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;

using RemObjects.Hydra;
using RemObjects.Hydra.CrossPlatform;
using KS.Gantt;

namespace GanttPlugin
{
    public partial class HdrVPluginGantt : VisualPlugin, IGanttInterface, IHYCrossPlatformInterface
    {
        /// <summary>
        /// Host callback stored by SetInterfaceEvents. The selection, update and popup handlers
        /// call it without a null check, so it must be set before the user can interact with the
        /// control.
        /// </summary>
        private IGanttInterfaceEvents m_InterfaceEvents;
        private string mEditRelationFromAct = "";
        private string mEditRelationToAct = "";
        private bool DoSetOfficer;
        private Rectangle Cell_Rect;
        private BarFormatStyle mBFS;
        private int mLastHintShowedGridRow;
        private int mLastHintShowedGridColumn;
        private DateTime mLastStartDT;
        private DateTime mLastEndDT;
        private DateTime mLastStartDTMoney;
        private DateTime mLastEndDTMoney;
        private Point mDbClick;
        private Point p1;
        private Point p2;
        private AdjustableArrowCap bigArrow;
        /// <summary>
        /// типы связей: ключ "от>к"
        /// </summary>
        private Dictionary<string, int> mRelationTypes = new Dictionary<string, int>();
        /// <summary>
        /// X offset inside the splitter where the left button went down. panelSplitter_MouseMove
        /// subtracts it, so the grabbed point stays under the cursor instead of the splitter's left
        /// edge jumping to the mouse.
        /// </summary>
        private int mSplitterMouseX;
        /// <summary>
        /// Starts true. While it is false, every change of the search text re-applies
        /// SetDoneTasksView(false) after the filter pass, because that pass has just made every
        /// matching item visible again.
        /// </summary>
        private bool mDoneTasksView = true;
        /// <summary>
        /// Which pair is shown; it starts false, which matches the constructor hiding the money
        /// pair.
        /// </summary>
        private bool mMoneyView;
        /// <summary>
        /// Snapshot of the panel that lives for one print job only: built in BeginPrint, drawn by
        /// PrintPage, then disposed and cleared in EndPrint.
        /// </summary>
        private Bitmap mPrintPicture;

        public HdrVPluginGantt()
        {
            InitializeComponent();
            mBFS = new BarFormatStyle();
            bigArrow = new AdjustableArrowCap(4, 4);
            DoSetOfficer = true;

            // Pins the bottom message label to the panel's bottom edge and ends the main diagram
            // and its table just above it, so the label does not cover bars or rows.
            lbDiagramBottomMessage.Top = panelGantt.Height - lbDiagramBottomMessage.Height;
            lbDiagramBottomMessage.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            GanttD.Height = lbDiagramBottomMessage.Top - GanttD.Top;
            GanttDG.Height = GanttD.Height;
            // The money pair takes the main pair's bounds and anchors and starts hidden, so
            // switching views swaps the pairs in the same place.
            GanttDMoney.Bounds = GanttD.Bounds;
            GanttDMoney.Anchor = GanttD.Anchor;
            GanttDMoney.Visible = false;
            GanttDGMoney.Bounds = GanttDG.Bounds;
            GanttDGMoney.Anchor = GanttDG.Anchor;
            GanttDGMoney.Visible = false;
        }

        #region IGanttInterface
        public void SetInterfaceEvents(IGanttInterfaceEvents AInterfaceEvents)
        {
            m_InterfaceEvents = AInterfaceEvents;
        }

        public void AddGroup(bool AIsMoney, string AKey, string AParentKey, string AText)
        {
            // AIsMoney picks the money diagram, otherwise the main one. Naming and parent linking
            // are shared with AddAction through SetNewItem.
            Gantt aGantt = AIsMoney ? GanttDMoney : GanttD;
            GroupItem aGroup = new GroupItem();
            aGantt.Groups.Add(aGroup);
            SetNewItem(aGantt, aGroup, AKey, AParentKey, AText);
        }

        public void AddAction(bool AIsMoney, string AKey, string AParentKey, string AText, double AStartDate, double AEndDate, double APercentDone)
        {
            Gantt aGantt = AIsMoney ? GanttDMoney : GanttD;
            TaskItem aAction = new TaskItem();
            // Dates arrive as OLE Automation values: the whole part counts days from 30 December
            // 1899 and the fraction is the time of day, so a value ending in .5 starts at noon.
            aAction.StartDate = DateTime.FromOADate(AStartDate);
            aAction.EndDate = DateTime.FromOADate(AEndDate);
            aAction.PercentDone = APercentDone;
            aGantt.Tasks.Add(aAction);
            SetNewItem(aGantt, aAction, AKey, AParentKey, AText);
            // Date texts are written after SetNewItem, so they belong to the new action. If its
            // parent was an action, that parent's own date texts were already copied onto the
            // group that replaced it.
            SetDateTexts(aGantt, aAction);
        }

        public void AddRelation(string AFromAct, string AToAct, int ARelationType)
        {
            // Relations are looked up and kept in the main diagram only. If either key is unknown
            // there, the call does nothing and no type is stored.
            GanttItem aFrom = GetItemByID(GanttD, AFromAct);
            GanttItem aTo = GetItemByID(GanttD, AToAct);
            if ((aFrom == null) || (aTo == null)) return;
            GanttD.Relations.Add(aFrom, aTo);
            // The type is stored under the key "from>to", e.g. "12>15"; adding the same pair again
            // overwrites the stored type.
            mRelationTypes[AFromAct + ">" + AToAct] = ARelationType;
        }

        public void AddOfficer(string AKey, string AName)
        {
            // Each officer becomes a value-list entry of the main table's Officer column, with the
            // name as text and the key as value. GanttDG_BeforeEdit matches an item's Officer
            // property against these values to preselect the combo box.
            GanttDG.TaskColumns.ColumnByKey("Officer").ValueList.Add(new ValueListItem(AName, AKey));
        }

        public void SetItemPropertyText(string AKey, string APropertyName, string AText)
        {
            // Only the main diagram is searched, and a key not found there is ignored. Both the
            // table and the diagram are invalidated so that both redraw with the new value.
            GanttItem GI = GetItemByID(GanttD, AKey);
            if (GI == null) return;
            GI.SetProperty(APropertyName, AText);
            GanttDG.Invalidate();
            GanttD.Invalidate();
        }

        public void SetActionState(string AKey, int AStatus, int APriority)
        {
            // Applies to the action in each diagram that holds the key. A group, or a key that is
            // not found, gives null from the cast and is skipped.
            foreach (Gantt aGantt in new Gantt[] { GanttD, GanttDMoney })
            {
                TaskItem aAction = GetItemByID(aGantt, AKey) as TaskItem;
                if (aAction == null) continue;
                // The integers are cast straight to the enums; C# does not check such casts, so a
                // number outside the enum is stored as it is.
                aAction.Status = (TaskItem.TaskStates)AStatus;
                aAction.Priority = (TaskItem.TaskPriorities)APriority;
            }
        }

        public void SetMoneyView(bool AMoneyView)
        {
            // пара уже показана; скрытая могла отстать от якорей
            if (AMoneyView == mMoneyView) return;
            mMoneyView = AMoneyView;
            // скрытая пара не следует за якорями: ставим показываемую на место другой
            if (AMoneyView)
            {
                GanttDMoney.Bounds = GanttD.Bounds;
                GanttDGMoney.Bounds = GanttDG.Bounds;
                // и диапазон дат другой: своего диаграмме по деньгам никто не задаёт
                GanttDMoney.StartDate = GanttD.StartDate;
                GanttDMoney.EndDate = GanttD.EndDate;
            }
            else
            {
                GanttD.Bounds = GanttDMoney.Bounds;
                GanttDG.Bounds = GanttDGMoney.Bounds;
            }
            GanttD.Visible = !AMoneyView;
            GanttDG.Visible = !AMoneyView;
            GanttDMoney.Visible = AMoneyView;
            GanttDGMoney.Visible = AMoneyView;
            // рамка ячейки принадлежит основной таблице
            if (AMoneyView) HideSelectedCell(); else UpdateSelectedCell();
        }

        public void Print(int APrintMode)
        {
            // Mode 0 prints once the user confirms the print dialog, 1 opens the preview and 2
            // opens page setup; any other mode does nothing.
            switch (APrintMode)
            {
                case 0:
                    if (GanttPrintDialog.ShowDialog() == DialogResult.OK) printGanttDocument.Print();
                    break;
                case 1:
                    GanttPrintPreviewDialog.ShowDialog();
                    break;
                case 2:
                    pageganttSetupDialog.ShowDialog();
                    break;
            }
        }
        #endregion

        #region Помощники
        private IEnumerable<GanttItem> GetItems(Gantt AGantt)
        {
            // Tasks are yielded before groups, so when a task and a group share an "ind" value,
            // GetItemByID returns the task. The sequence is lazy and reads the collections while
            // it is being enumerated.
            foreach (TaskItem aAction in AGantt.Tasks) yield return aAction;
            foreach (GroupItem aGroup in AGantt.Groups) yield return aGroup;
        }

        private GanttItem GetItemByID(Gantt AGantt, string AKey)
        {
            // Linear scan comparing the "ind" property through object Equals, which also copes
            // with a null property. Each lookup is O(n), so building a tree of n items with
            // parents takes O(n²) comparisons.
            foreach (GanttItem GI in GetItems(AGantt))
                if (Equals(GI.GetProperty("ind"), AKey)) return GI;
            return null;
        }

        /// <summary>
        /// общие свойства нового действия или группы; родитель-действие становится группой
        /// </summary>
        private void SetNewItem(Gantt AGantt, GanttItem AItem, string AKey, string AParentKey, string AText)
        {
            AItem.Key = AKey;
            AItem.Text = AText;
            AItem.SetProperty("ind", AKey);
            AItem.SetProperty("Text", AText);
            // Every new item starts with a placeholder officer name and an empty Officer key until
            // the host sets them.
            AItem.SetProperty("OfficerName", "[без назначения]");
            AItem.SetProperty("Officer", "");
            // A parent key that is not found leaves the item at top level. An action parent is
            // first replaced by a group, because only groups take children here: a new child under
            // action A1 turns A1 into a group that holds it.
            GanttItem aParent = GetItemByID(AGantt, AParentKey);
            if (aParent is TaskItem) aParent = ConvertActionToGroup(AGantt, aParent as TaskItem);
            if (aParent is GroupItem) (aParent as GroupItem).AddChild(AItem);
        }

        private GroupItem ConvertActionToGroup(Gantt AGantt, TaskItem AAction)
        {
            // The group takes over the key, the text and whichever of the listed properties are
            // set, date texts included, so its table row reads as the action's did. The action's
            // own dates, percent done and state are not carried over.
            GroupItem aGroup = new GroupItem();
            // The action's parent is read before the action leaves Tasks; afterwards that parent
            // gets the new group as a child in the action's place.
            GroupItem aParent = AAction.ParentItem;
            aGroup.Key = AAction.Key;
            aGroup.Text = AAction.Text;
            foreach (string aName in new string[] { "ind", "Text", "OfficerName", "Officer", "StartDate", "PlanedFinish", "Duration_", "IsMilestone" })
                if (AAction.GetProperty(aName) != null) aGroup.SetProperty(aName, AAction.GetProperty(aName));
            AGantt.Tasks.Remove(AAction);
            AGantt.Groups.Add(aGroup);
            if (aParent != null) aParent.AddChild(aGroup);
            return aGroup;
        }

        /// <summary>
        /// тексты дат действия для таблицы
        /// </summary>
        private void SetDateTexts(Gantt AGantt, GanttItem AItem)
        {
            // Short date strings follow the current culture, the same culture that
            // DateTime.TryParse uses in DoUpdatingItem, so a cell's own text parses back.
            AItem.SetProperty("StartDate", AItem.StartDate.ToShortDateString());
            AItem.SetProperty("PlanedFinish", AItem.EndDate.ToShortDateString());
            // Duration is whole days, rounded with Math.Round's default round-half-to-even rule,
            // plus the diagram's suffix. From 1 March 08:00 to 3 March 20:00 is 2.5 days, which
            // gives 2; 3.5 days would give 4.
            AItem.SetProperty("Duration_", Math.Round((AItem.EndDate - AItem.StartDate).TotalDays).ToString() + AGantt.DurationSuffix);
        }

        /// <summary>
        /// Update brackets act on the main diagram only.
        /// </summary>
        private void BeginUpdate()
        {
            GanttD.BeginUpdate();
        }

        private void EndUpdate()
        {
            GanttD.EndUpdate();
        }

        private string GetSelectedItemInDG()
        {
            return GetItemKeyByRow(GanttDG.SelectedRowIndex);
        }

        private string GetTimeInterval(DateTime AStart, DateTime AEnd)
        {
            return AStart.ToShortDateString() + " - " + AEnd.ToShortDateString();
        }

        /// <summary>
        /// Takes the target first and the source second, but still builds the key as
        /// source&gt;target, the way AddRelation stores it. It returns -1 when no type is stored
        /// for the pair.
        /// </summary>
        private int GetRelationType(string AToAct, string AFromAct)
        {
            int aType;
            return mRelationTypes.TryGetValue(AFromAct + ">" + AToAct, out aType) ? aType : -1;
        }

        private void SetGanttMaxMinDateRange()
        {
            // With no tasks, the range is left as it was. Otherwise it spans from the earliest
            // start to the latest finish of the main diagram's tasks, not counting groups: tasks
            // on days 3 to 10 and 5 to 20 give 3 to 20.
            if (GanttD.Tasks.Count == 0) return;
            DateTime aStart = DateTime.MaxValue;
            DateTime aEnd = DateTime.MinValue;
            foreach (TaskItem aAction in GanttD.Tasks)
            {
                if (aAction.StartDate < aStart) aStart = aAction.StartDate;
                if (aAction.EndDate > aEnd) aEnd = aAction.EndDate;
            }
            // Only the main diagram gets this range; SetMoneyView copies it to the money diagram
            // when that diagram is shown.
            GanttD.StartDate = aStart;
            GanttD.EndDate = aEnd;
        }

        private void UpdateSplitterPanels()
        {
            // Both pairs are laid out, hidden or not, so a later switch shows the other pair at
            // the same split. With a 1000-pixel panel and a 5-pixel splitter at left 300, the
            // tables get width 300 and the diagrams get left 305 and width 695.
            foreach (Control aGrid in new Control[] { GanttDG, GanttDGMoney })
            {
                aGrid.Left = 0;
                aGrid.Width = panelSplitter.Left;
            }
            foreach (Control aDiagram in new Control[] { GanttD, GanttDMoney })
            {
                aDiagram.Left = panelSplitter.Right;
                aDiagram.Width = panelGantt.Width - panelSplitter.Right;
            }
        }

        /// <summary>
        /// после переноса или растяжения: тексты дат и события хосту; true, если окончание в выходной
        /// </summary>
        private bool DoItemDatesChanged(Gantt AGantt, GanttItem AItem, int AGanttIndex)
        {
            SetDateTexts(AGantt, AItem);
            // Every item made through SetNewItem carries "ind", the host's key for it.
            string aKey = AItem.GetProperty("ind").ToString();
            // Two updates are raised for each item, one per date field, whether or not both fields
            // changed.
            m_InterfaceEvents.OnItemUpdated(aKey, AGanttIndex, "StartDate");
            m_InterfaceEvents.OnItemUpdated(aKey, AGanttIndex, "PlanedFinish");
            // Only the finish date is checked: a finish on a Saturday or Sunday returns true.
            return (AItem.EndDate.DayOfWeek == DayOfWeek.Saturday) || (AItem.EndDate.DayOfWeek == DayOfWeek.Sunday);
        }
        #endregion

        #region Обработчики диаграмм
        private void GanttD_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F opens the filter box over the diagrams. The money diagram and the money table
            // forward their key presses here, so the shortcut works in either view.
            if (e.Control && (e.KeyCode == Keys.F))
            {
                panelFilterText.Visible = true;
                panelFilterText.BringToFront();
                tbFindText.Focus();
            }
        }

        private void GanttDMoney_KeyDown(object sender, KeyEventArgs e)
        {
            GanttD_KeyDown(sender, e);
        }

        private void GanttDGMoney_KeyDown(object sender, KeyEventArgs e)
        {
            GanttD_KeyDown(sender, e);
        }

        private void GanttD_MouseUp(object sender, MouseEventArgs e)
        {
        }

        private void GanttDMoney_DoubleClick(object sender, EventArgs e)
        {
        }

        private void GanttD_BeforeMovingItems(object sender, CancelEventArgs e)
        {
            // A bar drag is cancelled while a table cell is being edited; resizing goes through
            // the same check.
            if (IsTableEditing()) e.Cancel = true;
        }

        private void GanttD_BeforeResizingItems(object sender, CancelEventArgs e)
        {
            GanttD_BeforeMovingItems(sender, e);
        }

        private void GanttD_ItemsMoved(object sender, EventArgs e)
        {
            bool aWeekend = false;
            // Every selected item of the main diagram is reported with index 0. The weekend flag
            // becomes true if any of them now ends on a weekend.
            foreach (GanttItem GI in GanttD.SelectedItems)
                if (DoItemDatesChanged(GanttD, GI, 0)) aWeekend = true;
            // скрытая метка не следует за якорями: ставим её под диаграмму
            lbDiagramBottomMessage.Top = panelGantt.Height - lbDiagramBottomMessage.Height;
            // The message keeps this state until the next move or resize decides again.
            lbDiagramBottomMessage.Visible = aWeekend;
        }

        private void GanttD_ItemsResized(object sender, EventArgs e)
        {
            GanttD_ItemsMoved(sender, e);
        }

        private void GanttDMoney_ItemsMoved(object sender, EventArgs e)
        {
            // Money items are reported with index 1; the weekend result is dropped and the message
            // label is left alone.
            foreach (GanttItem GI in GanttDMoney.SelectedItems)
                DoItemDatesChanged(GanttDMoney, GI, 1);
        }

        private void GanttDMoney_ItemsResized(object sender, EventArgs e)
        {
            GanttDMoney_ItemsMoved(sender, e);
        }
        #endregion

        #region Обработчики таблиц
        private void GanttDG_BeforeEdit(object sender, BeforeEditEventArgs e)
        {
            // Only the Officer column gets special handling; other columns use the table's own
            // editor.
            if (e.Column.Key != "Officer") return;
            // The built-in edit is cancelled, and a combo box listing the column's value-list
            // texts in order is laid over the cell instead.
            e.Cancel = true;
            // Clearing the items also resets the selection, so when no entry's value equals the
            // item's Officer, nothing is preselected.
            cbOfficer.Items.Clear();
            for (int i = 0; i < e.Column.ValueList.Count; i++)
            {
                cbOfficer.Items.Add(e.Column.ValueList[i].Text);
                if (Equals(e.Column.ValueList[i].Value, e.Item.GetProperty("Officer"))) cbOfficer.SelectedIndex = i;
            }
            UpdateSelectedCell();
            cbOfficer.Bounds = Cell_Rect;
            cbOfficer.Visible = true;
            cbOfficer.BringToFront();
            cbOfficer.Focus();
        }

        private void GanttDGMoney_BeforeEdit(object sender, BeforeEditEventArgs e)
        {
        }

        private void GanttDG_UpdatingItem(object sender, UpdatingItemEventArgs e)
        {
            // Main-table edits go to main diagram items; the diagram passed on supplies the
            // duration suffix for the rewritten date texts.
            DoUpdatingItem(GanttD, e);
        }

        private void GanttDGMoney_UpdatingItem(object sender, UpdatingItemEventArgs e)
        {
            DoUpdatingItem(GanttDMoney, e);
        }

        /// <summary>
        /// правка ячейки: текст или даты; текст, не являющийся датой, отвергается
        /// </summary>
        private void DoUpdatingItem(Gantt AGantt, UpdatingItemEventArgs e)
        {
            // Convert.ToString turns a null value into an empty string, which fails the date parse
            // below and so cancels a date edit.
            string aText = Convert.ToString(e.Value);
            DateTime aDate;
            if (e.Column.Key == "Text")
            {
                // Only Text and the two date columns are acted on; values for other columns pass
                // through as typed.
                e.Item.Text = aText;
            }
            else if ((e.Column.Key == "StartDate") || (e.Column.Key == "PlanedFinish"))
            {
                // Text that does not parse as a date, such as a day 31 in February, cancels the
                // update and leaves the item's dates untouched.
                if (!DateTime.TryParse(aText, out aDate))
                {
                    e.Cancel = true;
                    return;
                }
                // Setting a date rewrites all three texts, so the duration follows. e.Value is
                // then replaced by the regenerated short date, so a date typed with a time shows
                // as the bare date while the item keeps the time.
                if (e.Column.Key == "StartDate") e.Item.StartDate = aDate;
                else e.Item.EndDate = aDate;
                SetDateTexts(AGantt, e.Item);
                e.Value = e.Item.GetProperty(e.Column.Key);
            }
        }

        private void ganttDG_ItemUpdated(object sender, ItemUpdatedEventArgs e)
        {
            // Each accepted table edit reaches the host with index 0 and the column key as the
            // field name, e.g. "StartDate".
            m_InterfaceEvents.OnItemUpdated(e.Item.GetProperty("ind").ToString(), 0, e.Column.Key);
        }

        private void GanttDGMoney_ItemUpdated(object sender, ItemUpdatedEventArgs e)
        {
            // Same report for the money table, with index 1.
            m_InterfaceEvents.OnItemUpdated(e.Item.GetProperty("ind").ToString(), 1, e.Column.Key);
        }

        private void GanttDG_SelectedRowIndexChanged(object sender, EventArgs e)
        {
            // Both tables share this handler, and only the main table refreshes the cell frame.
            // The new row is mapped to its item through the table's diagram, and when there is an
            // item, its key goes to the host.
            if (sender == GanttDG) UpdateSelectedCell();
            GanttDataGrid aGrid = sender as GanttDataGrid;
            GanttItem GI = aGrid.GanttControl.ItemByRowIndex(aGrid.SelectedRowIndex);
            if (GI != null) m_InterfaceEvents.OnDiagramTaskSelected(GI.GetProperty("ind").ToString());
        }

        private void GanttDG_MouseUp(object sender, MouseEventArgs e)
        {
            GanttDataGrid aGrid = sender as GanttDataGrid;
            // The row is taken from the click's Y position. A right click that maps to no item
            // raises nothing, and the AIsMoney flag tells the host which table was clicked.
            GanttItem GI = aGrid.GanttControl.ItemByRowIndex(aGrid.RowIndexFromPoint(e.Y));
            if ((e.Button == MouseButtons.Right) && (GI != null))
                m_InterfaceEvents.OnPopupMenuGanntItem(sender == GanttDGMoney, GI.GetProperty("ind").ToString());
        }

        private void GanttDG_Resize(object sender, EventArgs e)
        {
        }
        #endregion

        #region Поиск
        private void tbFindText_TextChanged(object sender, EventArgs e)
        {
            string aText = tbFindText.Text;
            // The placeholder word that the box shows when empty counts as empty, so showing it
            // restores all items.
            bool aShowAll = (aText == "") || (aText == "Поиск");
            foreach (Gantt aGantt in new Gantt[] { GanttD, GanttDMoney })
            {
                aGantt.BeginUpdate();
                foreach (GanttItem GI in GetItems(aGantt))
                    GI.Visible = aShowAll || (GI.Text.IndexOf(aText, StringComparison.OrdinalIgnoreCase) >= 0);
                aGantt.EndUpdate();
            }
            // выполненные действия, скрытые хостом, поиск не показывает
            if (!mDoneTasksView) SetDoneTasksView(false);
        }

        private void tbFindText_Enter(object sender, EventArgs e)
        {
            // Focusing or clicking the box clears the placeholder before typing, and
            // tbFindText_Leave puts it back when the box is left empty. Both changes pass through
            // tbFindText_TextChanged, which treats either value as "show all".
            if (tbFindText.Text == "Поиск") tbFindText.Text = "";
        }

        private void tbFindText_MouseDown(object sender, MouseEventArgs e)
        {
            tbFindText_Enter(sender, e);
        }

        private void tbFindText_Leave(object sender, EventArgs e)
        {
            if (tbFindText.Text == "") tbFindText.Text = "Поиск";
        }

        private void tbFindText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape) return;
            // Clearing the text shows every item again, through the TextChanged handler, before
            // the panel hides.
            tbFindText.Text = "";
            panelFilterText.Visible = false;
            GanttD.Focus();
        }

        private void tbFindText_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Return and Escape are marked handled so the text box does not take them as typed
            // characters; Escape itself is acted on in tbFindText_KeyDown.
            if ((e.KeyChar == (char)Keys.Return) || (e.KeyChar == (char)Keys.Escape)) e.Handled = true;
        }
        #endregion

        #region Разделитель
        private void panelSplitter_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) mSplitterMouseX = e.X;
        }

        private void panelSplitter_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            // e.X is relative to the splitter, so the new left is the old left plus the mouse's
            // shift from the grab point: a splitter at 300 grabbed at x 2 with the mouse now at x
            // 12 moves to 310. The result is clamped so the splitter stays wholly inside the
            // panel.
            int aLeft = panelSplitter.Left + e.X - mSplitterMouseX;
            panelSplitter.Left = Math.Max(0, Math.Min(panelGantt.Width - panelSplitter.Width, aLeft));
        }

        private void panelSplitter_LocationChanged(object sender, EventArgs e)
        {
            // Moving the splitter lays out both pairs again on either side of it.
            UpdateSplitterPanels();
        }

        private void panelSplitter_MouseEnter(object sender, EventArgs e)
        {
            panelSplitter.BackColor = Color.LightSteelBlue;
        }

        private void panelSplitter_MouseLeave(object sender, EventArgs e)
        {
            panelSplitter.BackColor = Color.White;
        }

        private void panelSplitter_SizeChanged(object sender, EventArgs e)
        {
        }

        private void panelSplitter_Resize(object sender, EventArgs e)
        {
        }

        private void panelGantt_Resize(object sender, EventArgs e)
        {
        }
        #endregion

        #region Печать
        private void printGanttDocument_BeginPrint(object sender, PrintEventArgs e)
        {
            // DrawToBitmap под Mono не рисует дочерние элементы панели: каждый видимый рисуем на его месте
            mPrintPicture = new Bitmap(panelGantt.Width, panelGantt.Height);
            using (Graphics aGraphics = Graphics.FromImage(mPrintPicture))
            {
                aGraphics.Clear(panelGantt.BackColor);
                // WinForms keeps the front-most child at index 0, so walking down from the last
                // index paints back to front and leaves front children on top. Hidden children,
                // such as the pair not in view, are left out.
                for (int i = panelGantt.Controls.Count - 1; i >= 0; i--)
                {
                    Control aChild = panelGantt.Controls[i];
                    if (!aChild.Visible) continue;
                    // Each child paints in its own coordinates, so the origin moves to its
                    // top-left corner and drawing is clipped to its size.
                    aGraphics.ResetTransform();
                    aGraphics.TranslateTransform(aChild.Left, aChild.Top);
                    aGraphics.SetClip(new Rectangle(Point.Empty, aChild.Size));
                    PaintEventArgs aArgs = new PaintEventArgs(aGraphics, aChild.ClientRectangle);
                    // InvokePaintBackground and InvokePaint run the child's own background and
                    // paint code on the bitmap's Graphics. The using block disposes that Graphics
                    // but keeps the bitmap for printing.
                    InvokePaintBackground(aChild, aArgs);
                    InvokePaint(aChild, aArgs);
                }
            }
        }

        private void printGanttDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            Rectangle aMargins = e.MarginBounds;
            // One scale for both axes, the smaller of the two ratios, fits the whole snapshot
            // inside the margins without distortion. Margins of 650×900 and a 1000×600 picture
            // give min(0.65, 1.5) = 0.65, so the picture is drawn at 650×390.
            float aScale = Math.Min((float)aMargins.Width / mPrintPicture.Width, (float)aMargins.Height / mPrintPicture.Height);
            e.Graphics.DrawImage(mPrintPicture, aMargins.X, aMargins.Y, mPrintPicture.Width * aScale, mPrintPicture.Height * aScale);
            // The whole panel goes on a single page.
            e.HasMorePages = false;
        }

        private void printGanttDocument_EndPrint(object sender, PrintEventArgs e)
        {
            mPrintPicture.Dispose();
            mPrintPicture = null;
        }

        private void GanttPrintPreviewDialog_Load(object sender, EventArgs e)
        {
            GanttPrintPreviewDialog.WindowState = FormWindowState.Maximized;
        }
        #endregion
    }
}
