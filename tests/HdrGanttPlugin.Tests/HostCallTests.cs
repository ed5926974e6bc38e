/*
 * Drives the plug-in through the calls a host makes on IGanttInterface, starting from the plan
 * PluginFixture loads, and checks the results in the plug-in's private controls and in the calls
 * recorded by mEvents. xUnit builds a new fixture for each test, so changes made in one test never
 * carry over into another. Several tests also feed input through the fixture's helpers or read
 * pixels from painted bitmaps. Event checks look at the end of mEvents.Calls, so they depend on
 * the order in which the plug-in reports its calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

using KS.Gantt;
using Xunit;

namespace HdrGanttPlugin.Tests
{
    /// <summary>What the host asks through IGanttInterface.</summary>
    public class HostCallTests : PluginFixture
    {
        [Fact]
        public void LoadPlan_RowsInTreeOrderWithTheirProperties()
        {
            // "7" is the key the fixture gave the second officer, so the Officer column holds the
            // key, not the name.
            mGantt.SetItemPropertyText("a2", "Officer", "7");
            mGantt.SetActionState("a2", 4, 2);

            // Rows follow tree order: the group, then its children a1 and a2, then the top-level
            // a3. Row 4 lies past the last row and yields an empty key.
            Assert.Equal(new[] { "g1", "a1", "a2", "a3", "" }, Enumerable.Range(0, 5).Select(mGantt.GetItemKeyByRow));
            Assert.Equal("a2", Table.GanttControl.ItemByRowIndex(2).Key);
            GanttItem aAction = Item(Diagram, "a2");
            Assert.Equal(new DateTime(2026, 3, 9).ToShortDateString(), Table.GetItemProperty(aAction, "StartDate"));
            // a2 runs from Day(9) to Day(13), and 13 - 9 gives the 4 days shown.
            Assert.Equal("4д", Table.GetItemProperty(aAction, "Duration_"));
            Assert.Equal("7", Table.GetItemProperty(aAction, "Officer"));
            Assert.Equal(TaskItem.TaskStates.Late, ((TaskItem)aAction).Status);
            Assert.Equal(TaskItem.TaskPriorities.High, ((TaskItem)aAction).Priority);
            // ValueList follows the fixture's AddOfficer order, so index 0 is the unassigned entry
            // and index 1 is the second officer.
            Assert.Equal("Иванов", Table.TaskColumns.ColumnByKey("Officer").ValueList[1].Text);
            // Only a1 was added with the money flag set, so it is the money diagram's first row.
            Assert.Equal("a1", Get<Gantt>("GanttDMoney").ItemByRowIndex(0).Key);

            // Adding a child under the action a3 turns a3 into a GroupItem. a4 becomes the first
            // row after a3, which is row 3.
            mGantt.AddAction(false, "a4", "a3", "Акт", Day(20), Day(21), 0);
            Assert.IsType<GroupItem>(Item(Diagram, "a3"));
            Assert.Equal(4, mGantt.GetItemRowIndex("a4"));
        }

        [Fact]
        public void MoveToNewParent_ActionUnderGroupAndParentsUpdated()
        {
            // Under g1, a3 follows the existing children a1 (row 1) and a2 (row 2), so it lands on
            // row 3.
            mGantt.MoveToNewParent("a3", "g1");

            Assert.Equal(3, mGantt.GetItemRowIndex("a3"));
            Assert.Same(Item(Diagram, "g1"), Item(Diagram, "a3").ParentItem);
            // The new parent is reported with gantt index 0, once for StartDate and once for
            // PlanedFinish.
            Assert.Contains("OnItemUpdated(g1, 0, StartDate)", mEvents.Calls);
            Assert.Contains("OnItemUpdated(g1, 0, PlanedFinish)", mEvents.Calls);
            // Cleared so the next check sees only the calls made by the second move.
            mEvents.Calls.Clear();
            // An empty parent key moves a1 to the top level. Its old parent g1 is still reported
            // with PlanedFinish.
            mGantt.MoveToNewParent("a1", "");
            Assert.Null(Item(Diagram, "a1").ParentItem);
            Assert.Contains("OnItemUpdated(g1, 0, PlanedFinish)", mEvents.Calls);
        }

        [Fact]
        public void MoveToNewParent_ActionAsParentBecomesGroup()
        {
            // The action used as a parent becomes a GroupItem. It keeps its own parent g1 and its
            // Text.
            mGantt.MoveToNewParent("a3", "a2");

            GroupItem aGroup = Assert.IsType<GroupItem>(Item(Diagram, "a2"));
            Assert.Same(aGroup, Item(Diagram, "a3").ParentItem);
            Assert.Same(Item(Diagram, "g1"), aGroup.ParentItem);
            Assert.Equal("Проект", aGroup.GetProperty("Text"));
        }

        [Fact]
        public void MoveToNewParent_MovedGroupIsRemovedAndAskedFromHost()
        {
            // Moving a group under an action removes the group together with its child a1. The
            // plug-in then calls DoAddGroup(g1) on the host instead of moving the group itself.
            mGantt.MoveToNewParent("g1", "a3");

            Assert.False(mGantt.IsActionExist("g1"));
            Assert.False(mGantt.IsActionExist("a1"));
            Assert.Contains("DoAddGroup(g1)", mEvents.Calls);
        }

        [Fact]
        public void RowsAndItems_KeysIndicesAndEmptyGroups()
        {
            Assert.Equal(2, mGantt.GetItemRowIndex("a2"));
            Assert.Equal(-1, mGantt.GetItemRowIndex("x"));
            // A negative row yields an empty key rather than throwing.
            Assert.Equal("", mGantt.GetItemKeyByRow(-1));
            // There are four rows and the result is 3; the search test gets -1 with no rows. The
            // value is therefore the last row index, not the count.
            Assert.Equal(3, mGantt.GetTableRowCount());
            Assert.True(mGantt.IsItemVisible("a1"));
            Assert.False(mGantt.IsItemVisible("x"));
            Assert.True(mGantt.IsActionExist("a3"));
            Assert.False(mGantt.IsActionExist("x"));

            // A group without children does not count as an existing action, while g1, which has
            // children, does.
            mGantt.AddGroup(false, "g2", "", "Пустая");
            Assert.True(mGantt.IsGroupWithoutChilds("g2"));
            Assert.False(mGantt.IsActionExist("g2"));
            Assert.False(mGantt.IsGroupWithoutChilds("g1"));
            Assert.False(mGantt.IsGroupWithoutChilds("a1"));
            Assert.True(mGantt.IsActionExist("g1"));
        }

        [Fact]
        public void ColumnWidth_SetAndReadBack()
        {
            mGantt.SetColumnWidth("Text", 123);

            Assert.Equal(123, mGantt.GetColumnWidth("Text"));
            // An unknown column key yields 0.
            Assert.Equal(0, mGantt.GetColumnWidth("x"));
        }

        [Fact]
        public void Splitter_TableAndDiagramFollowIt()
        {
            // The table width follows the splitter, and the diagram starts at the splitter's right
            // edge.
            mGantt.SetSplitterPosition(300);
            Assert.Equal(300, mGantt.GetSplitterPosition());
            Assert.Equal(300, Table.Width);
            Panel aSplitter = Get<Panel>("panelSplitter");
            Assert.Equal(aSplitter.Right, Diagram.Left);

            // With the left button held, the mouse moves from x = 2 to x = 52. That drags the
            // splitter 50 px, so 300 + 50 = 350.
            Mouse(aSplitter, "OnMouseDown", MouseButtons.Left, new Point(2, 50));
            Mouse(aSplitter, "OnMouseMove", MouseButtons.Left, new Point(52, 50));
            Assert.Equal(350, mGantt.GetSplitterPosition());
            Assert.Equal(350, Table.Width);
            // The diagram's right edge stays on the panel's right edge, so the diagram narrows as
            // the table widens.
            Assert.Equal(Get<Panel>("panelGantt").Width, Diagram.Right);
        }

        [Fact]
        public void Zoom_RangeHalvesAndDoublesAndMaxZoomPast22PixelsAMonth()
        {
            double aDays = (Diagram.EndDate - Diagram.StartDate).TotalDays;
            mGantt.ZoomIn();
            // ZoomIn halves the visible span in days and ZoomOut restores it, compared to 3
            // decimal places.
            Assert.Equal(aDays / 2, (Diagram.EndDate - Diagram.StartDate).TotalDays, 3);
            mGantt.ZoomOut();
            Assert.Equal(aDays, (Diagram.EndDate - Diagram.StartDate).TotalDays, 3);
            mGantt.EnableZoom(true);
            Assert.True(Diagram.AllowZoom);

            Assert.False(mGantt.IsMaxZoom());
            // The far end date makes the range about 24 months, so Diagram.Width / 24 is pixels
            // per month. Below 22 pixels, IsMaxZoom turns true.
            mGantt.SetDiagramEndDate(new DateTime(2028, 3, 1).ToOADate());
            Assert.True(Diagram.Width / 24 < 22);
            Assert.True(mGantt.IsMaxZoom());
        }

        [Fact]
        public void HeaderBands_WeeksAndHoursAddABand()
        {
            int aHeight = Diagram.HeaderManager.Height;
            // Showing weeks, and then hours, each adds a header band, so the header height grows
            // each time.
            mGantt.ShowWeeks(true);
            Assert.True(Diagram.HeaderManager.Height > aHeight);
            aHeight = Diagram.HeaderManager.Height;
            mGantt.ShowHours(true);
            Assert.True(Diagram.HeaderManager.Height > aHeight);
        }

        [Fact]
        public void DateRange_RoundTripsAndIsReportedWhenPainted()
        {
            mGantt.SetDiagramStartDate(Day(1));
            mGantt.SetDiagramEndDate(Day(31));
            Assert.Equal(Day(1), mGantt.GetDiagramStartDate());
            Assert.Equal(Day(31), mGantt.GetDiagramEndDate());

            // The interval is reported only when the diagram paints, as "start - end" in short
            // date form, and it is the last call recorded.
            Diagram.Refresh();
            Assert.Equal("OnDateTimeIntervalChanged(" + new DateTime(2026, 3, 1).ToShortDateString() + " - " + new DateTime(2026, 3, 31).ToShortDateString() + ")", mEvents.Calls.Last());
        }

        [Fact]
        public void Scroll_FirstRowMovesAndTableSelectionCleared()
        {
            // A table row is selected first so the test can show that scrolling clears the
            // selection back to -1.
            Table.SelectedRowIndex = 1;
            int aTop = Item(Diagram, "a2").Bounds.Y;
            mGantt.ScrollDown();
            // One ScrollDown moves every row up by exactly one RowHeight, and ScrollUp moves it
            // back.
            Assert.Equal(aTop - Diagram.RowHeight, Item(Diagram, "a2").Bounds.Y);
            Assert.Equal(-1, Table.SelectedRowIndex);
            mGantt.ScrollUp();
            Assert.Equal(aTop, Item(Diagram, "a2").Bounds.Y);
        }

        [Fact]
        public void TableView_ModesAndColumnLists()
        {
            // Mode 0 hides the table, and the diagram takes the left edge.
            mGantt.SetTableView(0);
            Assert.False(Table.Visible);
            Assert.Equal(0, Diagram.Left);

            // Mode 1 gives the table the panel's whole width except for a diagram at most 18 px
            // wide.
            mGantt.SetTableView(1);
            Assert.True(Table.Visible);
            Assert.Equal(Get<Panel>("panelGantt").Width - Diagram.Width, Table.Width);
            Assert.True(Diagram.Width <= 18);

            // Mode 2 replaces the start date set here: the range becomes Day(2) to Day(20), which
            // are a1's start and a3's end.
            mGantt.SetDiagramStartDate(Day(1));
            mGantt.SetTableView(2);
            Assert.True(Table.Visible);
            Assert.Equal(Get<Panel>("panelSplitter").Right, Diagram.Left);
            Assert.Equal(Day(2), mGantt.GetDiagramStartDate());
            Assert.Equal(Day(20), mGantt.GetDiagramEndDate());

            mGantt.SetShortColumnList();
            // The short list hides the first and the last of the six task columns.
            Assert.Equal(new[] { false, true, true, true, true, false }, Table.TaskColumns.Select(AColumn => AColumn.Visible));
            mGantt.SetLongColumnList();
            Assert.All(Table.TaskColumns, AColumn => Assert.True(AColumn.Visible));
        }

        [Fact]
        public void DoneTasks_HiddenAndShownAgain()
        {
            // With done tasks hidden, a1 (fully done) disappears and has no row, while the
            // half-done a2 stays.
            mGantt.SetDoneTasksView(false);
            Assert.False(mGantt.IsItemVisible("a1"));
            Assert.True(mGantt.IsItemVisible("a2"));
            Assert.Equal(-1, mGantt.GetItemRowIndex("a1"));
            // Clearing the search text does not bring back a row that is hidden as done.
            Get<TextBox>("tbFindText").Text = "";
            Assert.False(mGantt.IsItemVisible("a1"));
            // The search text matches a2 but not a1, so a1 stays hidden even after done tasks are
            // shown again. It returns only once the search is cleared.
            Get<TextBox>("tbFindText").Text = "Проект";
            mGantt.SetDoneTasksView(true);
            Assert.False(mGantt.IsItemVisible("a1"));
            Get<TextBox>("tbFindText").Text = "";
            Assert.True(mGantt.IsItemVisible("a1"));
        }

        [Fact]
        public void Milestone_DrawnAsDiamond()
        {
            mGantt.SetActionAsMilestone("a3", true);

            GanttItem aMilestone = Item(Diagram, "a3");
            Assert.Equal(true, aMilestone.GetProperty("IsMilestone"));
            Rectangle aBounds = aMilestone.Bounds;
            using (Bitmap aPicture = Paint(Diagram))
            {
                Point aMiddle = Middle(aMilestone);
                // The centre of the bounds is painted, while a point 2 px inside the top-left
                // corner stays white, as a diamond leaves its box's corners empty.
                Assert.NotEqual(Color.White.ToArgb(), aPicture.GetPixel(aMiddle.X, aMiddle.Y).ToArgb());
                Assert.Equal(Color.White.ToArgb(), aPicture.GetPixel(aBounds.X + 2, aBounds.Y + 2).ToArgb());
            }
        }

        [Fact]
        public void TableEditing_TrueWhileCellOrOfficerBoxOpenAndCancelClosesBoth()
        {
            // A click selects the cell, then F2 opens the editor.
            Mouse(Table, "OnMouseDown", MouseButtons.Left, Cell(1, "Text"));
            Key(Table, Keys.F2);
            Assert.True(mGantt.IsTableEditing());
            mGantt.TableEditingCancel();
            Assert.False(mGantt.IsTableEditing());

            // On the Officer column, F2 opens the cbOfficer combo box instead of a text editor.
            // TableEditingCancel closes either one.
            Mouse(Table, "OnMouseDown", MouseButtons.Left, Cell(1, "Officer"));
            Key(Table, Keys.F2);
            Assert.True(Get<ComboBox>("cbOfficer").Visible);
            Assert.True(mGantt.IsTableEditing());
            mGantt.TableEditingCancel();
            Assert.False(mGantt.IsTableEditing());
        }

        [Fact]
        public void SelectionAndFocus_ToggledAndReported()
        {
            // A second AddToSelected on the same key removes it from the selection.
            mGantt.AddToSelected("a2");
            Assert.True(Item(Diagram, "a2").Selected);
            mGantt.AddToSelected("a2");
            Assert.False(Item(Diagram, "a2").Selected);

            Table.Focus();
            Assert.True(mGantt.IsTableFocused());
            Assert.False(mGantt.IsDiagramFocused());
            Diagram.Focus();
            Assert.True(mGantt.IsDiagramFocused());
        }

        [Fact]
        public void MoneyView_ShownInPlaceAndItsEventsSayMoney()
        {
            Rectangle aMain = Diagram.Bounds;
            // Switching the money view off while it is already off leaves the diagram where it
            // was.
            mGantt.SetMoneyView(false);
            Assert.Equal(aMain, Diagram.Bounds);
            Panel aFrameTop = Get<Panel>("pnlCellTop");
            Mouse(Table, "OnMouseDown", MouseButtons.Left, Cell(2, "StartDate"));
            mGantt.SetMoneyView(true);
            Gantt aMoney = Get<Gantt>("GanttDMoney");
            GanttDataGrid aMoneyTable = Get<GanttDataGrid>("GanttDGMoney");
            Assert.True(aMoney.Visible && aMoneyTable.Visible);
            Assert.False(Diagram.Visible || Table.Visible);
            // The money diagram takes the main diagram's bounds and scrolls a1 into its client
            // area.
            Assert.Equal(Diagram.Bounds, aMoney.Bounds);
            Assert.True(aMoney.ClientRectangle.Contains(Middle(Item(aMoney, "a1"))));
            Assert.False(aFrameTop.Visible);

            // In the money view, a right click reports the selection and then a popup with the
            // money flag True. A right mouse-up on the money table reports a second popup.
            Mouse(aMoney, "OnMouseDown", MouseButtons.Right, Middle(Item(aMoney, "a1")));
            Mouse(aMoneyTable, "OnMouseUp", MouseButtons.Right, Cell(0, "Text"));
            Assert.Equal(new[] { "OnDiagramTaskSelected(a1)", "OnDiagramSelectionChanged()", "OnPopupMenuGanntItem(True, a1)", "OnPopupMenuGanntItem(True, a1)" },
                mEvents.Calls.Skip(mEvents.Calls.Count - 4));
            // A left click in the money table reports only the task selection and does not bring
            // back the cell frame.
            Mouse(aMoneyTable, "OnMouseDown", MouseButtons.Left, Cell(0, "Text"));
            Assert.Equal("OnDiagramTaskSelected(a1)", mEvents.Calls.Last());
            Assert.False(aFrameTop.Visible);

            Mouse(aMoneyTable, "OnMouseMove", MouseButtons.None, Cell(0, "Icons"));
            Assert.Equal("Назначена\r\nНизкий приоритет", TooltipText(Get<ToolTip>("HintControl")));
            // Leaving the money view restores the diagram, the table and the cell frame, and hides
            // the money diagram.
            mGantt.SetMoneyView(false);
            Assert.True(Diagram.Visible && Table.Visible && !aMoney.Visible && aFrameTop.Visible);
        }

        [Fact]
        public void Print_OnePageWithTableAndDiagram()
        {
            PrintDocument aDocument = Get<PrintDocument>("printGanttDocument");
            PreviewPrintController aPreview = new PreviewPrintController();
            aDocument.PrintController = aPreview;
            aDocument.Print();

            PreviewPageInfo[] aPages = aPreview.GetPreviewPageInfo();
            Assert.Single(aPages);
            Bitmap aPage = new Bitmap(aPages[0].Image);
            // The page is sampled every 4th pixel in both directions, looking for the pure blue
            // the diagram paints bars with.
            Assert.Contains(Enumerable.Range(0, aPage.Width / 4).SelectMany(AX => Enumerable.Range(0, aPage.Height / 4).Select(AY => aPage.GetPixel(AX * 4, AY * 4).ToArgb())),
                AColor => AColor == Color.FromArgb(0, 0, 255).ToArgb());
        }

        [Fact]
        public void Print_DialogsOpenForEachMode()
        {
            HashSet<Form> aOpened = new HashSet<Form>();
            // Each Print mode opens a modal dialog that blocks until the dialog closes. This timer
            // ticks inside that dialog's message loop and closes every form except the fixture's,
            // recording each one it closes.
            Timer aCloser = new Timer { Interval = 300 };
            aCloser.Tick += (ASender, AArgs) =>
            {
                foreach (Form aDialog in Application.OpenForms.Cast<Form>().Where(AForm => AForm != mForm).ToList())
                {
                    aOpened.Add(aDialog);
                    aDialog.Close();
                }
            };
            aCloser.Start();
            for (int aMode = 0; aMode < 3; aMode++) mGantt.Print(aMode);
            aCloser.Dispose();

            Assert.Contains(Get<Form>("GanttPrintPreviewDialog"), aOpened);
            // The two common dialogs are told apart by their Text, sorted so their order of
            // opening does not matter.
            Assert.Equal(new[] { "Page Setup", "Print" }, aOpened.Where(AForm => AForm.GetType().Name == "DialogForm").Select(AForm => AForm.Text).OrderBy(AText => AText));
        }
    }
}
