/*
 * Simulates mouse and keyboard input on the plug-in's diagram, table, search box and officer box
 * through the fixture's helpers, then checks painted pixels, item dates and texts, control
 * visibility and the calls recorded for the host. Drags are turned from days into pixels with the
 * diagram's current scale. Pixel checks compare against the pure blue found on bars and relation
 * lines, or against dark pixels for text and brackets.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using KS.Gantt;
using Xunit;

namespace HdrGanttPlugin.Tests
{
    /// <summary>What a user does, through the stand-in controls' own input methods.</summary>
    public class UserActionTests : PluginFixture
    {
        private static readonly int Blue = Color.FromArgb(0, 0, 255).ToArgb();

        private double PixelsPerDay
        {
            // For example, 600 px over a 20-day range gives 30 px per day.
            get { return Diagram.Width / (Diagram.EndDate - Diagram.StartDate).TotalDays; }
        }

        private void Drag(Point AFrom, int ADays)
        {
            // Mouse down and then up at the end point, with no moves in between, so the item
            // changes only on release.
            Mouse(Diagram, "OnMouseDown", MouseButtons.Left, AFrom);
            // Rounding keeps the drag as close as possible to whole days. With 30 px per day, 2
            // days is 60 px.
            Mouse(Diagram, "OnMouseUp", MouseButtons.Left, new Point(AFrom.X + (int)Math.Round(ADays * PixelsPerDay), AFrom.Y));
        }

        [Fact]
        public void Paint_BarsWithDonePartHaloOfficerAndGroupBracket()
        {
            mGantt.AddToSelected("a2");
            mGantt.SetItemPropertyText("a2", "OfficerName", "Иванов");
            Rectangle aBar = Item(Diagram, "a2").Bounds;
            Rectangle aGroup = Item(Diagram, "g1").Bounds;
            using (Bitmap aPicture = Paint(Diagram))
            {
                int aMiddle = aBar.Y + aBar.Height / 2;
                // a2 is half done, so a quarter of the way along it lies in the solid blue done
                // part.
                Assert.Equal(Blue, aPicture.GetPixel(aBar.X + aBar.Width / 4, aMiddle).ToArgb());
                Color aRest = aPicture.GetPixel(aBar.X + aBar.Width * 3 / 4, aMiddle);
                // Three quarters along is the part not yet done: full blue with a red share
                // between 50 and 254, a lighter blue.
                Assert.True(aRest.B == 255 && aRest.R > 50 && aRest.R < 255);
                // Selection draws a dark blue halo 2 px left of the bar.
                Assert.Equal(Color.DarkBlue.ToArgb(), aPicture.GetPixel(aBar.X - 2, aMiddle).ToArgb());
                // The officer name set above is drawn as dark text somewhere in the 50 px that
                // start 6 px right of the bar.
                Assert.Contains(Enumerable.Range(aBar.Right + 6, 50), AX => aPicture.GetPixel(AX, aBar.Y + 7).GetBrightness() < 0.3);
                // The group's bracket shows as a dark pixel inside its bounds.
                Assert.True(aPicture.GetPixel(aGroup.X + 10, aGroup.Y + 8).GetBrightness() < 0.3);
            }
        }

        [Fact]
        public void Relations_ArrowsByTypeAndDoubleClickAsksToEdit()
        {
            mGantt.AddRelation("a2", "a3", 3);
            Rectangle aFrom = Item(Diagram, "a1").Bounds;
            Rectangle aTo = Item(Diagram, "a2").Bounds;
            Rectangle aLast = Item(Diagram, "a3").Bounds;
            // Halfway between a1's right end and a2's start, 8 px below a1's top, lies the a1 to
            // a2 line.
            Point aOnLine = new Point((aFrom.Right + aTo.X) / 2, aFrom.Y + 8);
            using (Bitmap aPicture = Paint(Diagram))
            {
                Assert.Equal(Blue, aPicture.GetPixel(aOnLine.X, aOnLine.Y).ToArgb());
                // The type 3 line from a2 to a3 is blue at a2's left edge, on a3's top row.
                Assert.Equal(Blue, aPicture.GetPixel(aTo.X + 1, aLast.Y).ToArgb());
            }

            Mouse(Diagram, "OnMouseDown", MouseButtons.Left, aOnLine, 2);
            Paint(Diagram).Dispose();
            Stopwatch aWatch = Stopwatch.StartNew();
            while (!mEvents.Calls.Contains("DoEditRelation(a1, a2, False)") && aWatch.ElapsedMilliseconds < 3000) Application.DoEvents();
            Assert.Contains("DoEditRelation(a1, a2, False)", mEvents.Calls);
        }

        [Fact]
        public void Relations_DoubleClickOffEveryLineAsksNothing()
        {
            Rectangle aFrom = Item(Diagram, "a1").Bounds;
            // 5 px right of a1 and 20 px below its top is off every line, so the double click must
            // not start the edit timer.
            Mouse(Diagram, "OnMouseDown", MouseButtons.Left, new Point(aFrom.Right + 5, aFrom.Y + 20), 2);
            Paint(Diagram).Dispose();

            Assert.False(Get<Timer>("tmrEditRelation").Enabled);
        }

        [Fact]
        public void Relations_WithoutTypeAreLeftToThePlainLine()
        {
            Rectangle aFrom = Item(Diagram, "a2").Bounds;
            Rectangle aTo = Item(Diagram, "a3").Bounds;
            // Added directly, with no type, so only the plain line is drawn.
            Diagram.Relations.Add(Item(Diagram, "a2"), Item(Diagram, "a3"));
            Point aMiddle = new Point((aFrom.Right + aTo.X) / 2, (aFrom.Y + aTo.Y) / 2 + Diagram.BarHeight / 2);
            using (Bitmap aPicture = Paint(Diagram))
                Assert.Contains(Enumerable.Range(-2, 5), ADY => aPicture.GetPixel(aMiddle.X, aMiddle.Y + ADY).ToArgb() == Blue);
        }

        [Fact]
        public void PopupMenu_RightClickOnBarOrTableRow()
        {
            // A right click selects the bar under it and asks for the popup with the money flag
            // False.
            Mouse(Diagram, "OnMouseDown", MouseButtons.Right, Middle(Item(Diagram, "a2")));
            Assert.Equal("OnPopupMenuGanntItem(False, a2)", mEvents.Calls.Last());
            Assert.True(Item(Diagram, "a2").Selected);

            // In the table, the popup comes on right mouse-up, for the item on that row.
            Mouse(Table, "OnMouseUp", MouseButtons.Right, Cell(3, "Text"));
            Assert.Equal("OnPopupMenuGanntItem(False, a3)", mEvents.Calls.Last());
        }

        [Fact]
        public void Selection_ClickBarOrPickTableRow()
        {
            Mouse(Diagram, "OnMouseDown", MouseButtons.Left, Middle(Item(Diagram, "a1")));
            // The selected task is reported first, then the selection change.
            Assert.Equal(new[] { "OnDiagramTaskSelected(a1)", "OnDiagramSelectionChanged()" }, mEvents.Calls.Skip(mEvents.Calls.Count - 2));

            Mouse(Table, "OnMouseDown", MouseButtons.Left, Cell(2, "StartDate"));
            Assert.Equal("OnDiagramTaskSelected(a2)", mEvents.Calls.Last());
            Panel aFrameTop = Get<Panel>("pnlCellTop");
            Assert.True(aFrameTop.Visible);
            // The cell frame's top sits on row 2 below the header, in the form's coordinates.
            Assert.Equal(Table.Top + Diagram.HeaderManager.Height + 2 * Diagram.RowHeight, aFrameTop.Top);
            // Cell adds 5 px into the cell, so the frame's left edge is that point minus 5.
            Assert.Equal(Table.Left + Cell(2, "StartDate").X - 5, aFrameTop.Left);
        }

        [Fact]
        public void Tooltip_OnBarAndHintOnIconsCell()
        {
            Mouse(Diagram, "OnMouseMove", MouseButtons.None, Middle(Item(Diagram, "a1")));
            // The bar tooltip holds the text, the date range and the duration, separated by "\n".
            Assert.Equal("Обмер\n" + new DateTime(2026, 3, 2).ToShortDateString() + " - " + new DateTime(2026, 3, 6).ToShortDateString() + "\n4д",
                TooltipText((ToolTip)typeof(Gantt).GetField("mToolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Diagram)));

            // Changing a2's state and priority changes the icon hint, whose two lines are
            // separated by "\r\n".
            mGantt.SetActionState("a2", 0, 2);
            Mouse(Table, "OnMouseMove", MouseButtons.None, Cell(2, "Icons"));
            Assert.Equal("Назначена\r\nВысокий приоритет", TooltipText(Get<ToolTip>("HintControl")));
        }

        [Fact]
        public void Delete_SelectedBarIsReportedAndRemoved()
        {
            mGantt.AddToSelected("a3");
            // Delete removes only the selected item and reports it to the host.
            Key(Diagram, Keys.Delete);

            Assert.Equal("OnItemDeleted(a3)", mEvents.Calls.Last());
            Assert.False(mGantt.IsActionExist("a3"));
        }

        [Fact]
        public void MoveAndResize_DatesTextsEventsAndWeekendMessage()
        {
            Label aMessage = Get<Label>("lbDiagramBottomMessage");
            // Moving a3 by one day shifts its start and its PlanedFinish text by one day. Each
            // change is reported, StartDate first.
            Drag(Middle(Item(Diagram, "a3")), 1);

            GanttItem aAction = Item(Diagram, "a3");
            Assert.Equal(new DateTime(2026, 3, 17), aAction.StartDate);
            Assert.Equal(new DateTime(2026, 3, 21).ToShortDateString(), aAction.GetProperty("PlanedFinish"));
            Assert.Equal(new[] { "OnItemUpdated(a3, 0, StartDate)", "OnItemUpdated(a3, 0, PlanedFinish)" }, mEvents.Calls.Skip(mEvents.Calls.Count - 2));
            // The bottom message appears right under the diagram after this move and is gone after
            // the next.
            Assert.True(aMessage.Visible);
            Assert.Equal(Diagram.Bottom, aMessage.Top);

            // Grabbing 2 px inside the right edge resizes instead of moving. The end goes from
            // Day(21) to Day(23) and the start stays, so 23 - 17 = 6 days.
            Drag(new Point(aAction.Bounds.Right - 2, aAction.Bounds.Y + 5), 2);
            Assert.Equal(new DateTime(2026, 3, 17), aAction.StartDate);
            Assert.Equal(new DateTime(2026, 3, 23), aAction.EndDate);
            Assert.Equal("6д", aAction.GetProperty("Duration_"));
            Assert.False(aMessage.Visible);
        }

        [Fact]
        public void MoveAndResize_RefusedWhileTableIsEdited()
        {
            Mouse(Table, "OnMouseDown", MouseButtons.Left, Cell(1, "Text"));
            Key(Table, Keys.F2);
            GanttItem aAction = Item(Diagram, "a3");
            // Moving and resizing are both ignored while a cell editor is open, so the dates stay
            // at Day(16) to Day(20).
            Drag(Middle(aAction), 2);
            Drag(new Point(aAction.Bounds.Right - 2, aAction.Bounds.Y + 5), 2);

            Assert.Equal(new DateTime(2026, 3, 16), aAction.StartDate);
            Assert.Equal(new DateTime(2026, 3, 20), aAction.EndDate);
        }

        [Fact]
        public void EditCell_TypeAndReturnUpdatesTheItem()
        {
            // A double click opens the editor directly, without F2, as the only TextBox in the
            // table.
            Mouse(Table, "OnMouseDown", MouseButtons.Left, Cell(1, "Text"), 2);
            TextBox aEditor = Table.Controls.OfType<TextBox>().Single();
            aEditor.Text = "Обмер участка";
            // Return commits the text, reports the Text field and closes the editor.
            Key(aEditor, Keys.Return);

            Assert.Equal("OnItemUpdated(a1, 0, Text)", mEvents.Calls.Last());
            Assert.Equal("Обмер участка", Item(Diagram, "a1").Text);
            Assert.False(mGantt.IsTableEditing());
        }

        [Fact]
        public void EditCell_NoDateInDateCellIsRefusedAndDateMovesTheStart()
        {
            Mouse(Table, "OnMouseDown", MouseButtons.Left, Cell(2, "StartDate"));
            Key(Table, Keys.F2);
            TextBox aEditor = Table.Controls.OfType<TextBox>().Single();
            aEditor.Text = "abc";
            // Text that is not a date keeps the editor open and reports nothing.
            Key(aEditor, Keys.Return);
            Assert.True(mGantt.IsTableEditing());
            Assert.DoesNotContain(mEvents.Calls, ACall => ACall.StartsWith("OnItemUpdated"));

            // A new start date keeps the end at Day(13), so the duration becomes 13 - 10 = 3 days.
            aEditor.Text = new DateTime(2026, 3, 10).ToShortDateString();
            Key(aEditor, Keys.Return);
            Assert.Equal("OnItemUpdated(a2, 0, StartDate)", mEvents.Calls.Last());
            Assert.Equal(new DateTime(2026, 3, 10), Item(Diagram, "a2").StartDate);
            Assert.Equal("3д", Item(Diagram, "a2").GetProperty("Duration_"));
        }

        [Fact]
        public void Officer_ChosenInTheBoxIsSetWhenItIsLeft()
        {
            // Any open editor is closed first, so F2 opens a fresh officer box.
            mGantt.TableEditingCancel();
            Mouse(Table, "OnMouseDown", MouseButtons.Left, Cell(1, "Officer"));
            Key(Table, Keys.F2);
            ComboBox aBox = Get<ComboBox>("cbOfficer");
            Assert.Equal(new[] { "[без назначения]", "Иванов" }, aBox.Items.Cast<string>());
            // The box lists officers in AddOfficer order and starts on a1's officer, the
            // unassigned one.
            Assert.Equal(0, aBox.SelectedIndex);
            aBox.SelectedIndex = 1;
            // Leaving the box stores the chosen officer's key, not its name, reports Officer and
            // hides the box.
            Input(aBox, "OnLeave", EventArgs.Empty);

            Assert.Equal("7", Item(Diagram, "a1").GetProperty("Officer"));
            Assert.Equal("OnItemUpdated(a1, 0, Officer)", mEvents.Calls.Last());
            Assert.False(aBox.Visible);
        }

        [Fact]
        public void Search_HidesRowsWithoutTheTextUntilEscape()
        {
            Key(Diagram, Keys.Control | Keys.F);
            Panel aPanel = Get<Panel>("panelFilterText");
            TextBox aFind = Get<TextBox>("tbFindText");
            Assert.True(aPanel.Visible);
            // Entering the box clears its text.
            Input(aFind, "OnEnter", EventArgs.Empty);
            Assert.Equal("", aFind.Text);
            // Matching ignores case, and only a1 remains. Even its group g1 is hidden, so row 1 is
            // empty.
            aFind.Text = "ОБМ";
            Assert.Equal(new[] { "a1", "" }, new[] { mGantt.GetItemKeyByRow(0), mGantt.GetItemKeyByRow(1) });

            // Escape hides the panel and brings back all four rows, whose last index is 3.
            Key(aFind, Keys.Escape);
            Assert.False(aPanel.Visible);
            Assert.Equal(3, mGantt.GetTableRowCount());
        }

        [Fact]
        public void Search_PlaceholderOrEmptyTextShowsAll()
        {
            TextBox aFind = Get<TextBox>("tbFindText");
            aFind.Text = "x";
            // Text that matches nothing leaves no rows, so the result is -1.
            Assert.Equal(-1, mGantt.GetTableRowCount());
            // The placeholder text counts as no search, like the empty text below.
            aFind.Text = "Поиск";
            Assert.Equal(3, mGantt.GetTableRowCount());
            aFind.Text = "x";
            aFind.Text = "";
            Assert.Equal(3, mGantt.GetTableRowCount());
        }
    }
}
