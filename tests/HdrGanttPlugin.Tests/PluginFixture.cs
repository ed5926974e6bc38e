/*
 * Builds the setup every test class inherits: a Form with the plug-in docked in it, a recorder for
 * the calls the plug-in makes on its host, and a small plan loaded through the host interface. It
 * also provides reflection helpers that read the plug-in's private fields and call controls'
 * protected input methods directly, so tests do not need real mouse or keyboard events. The events
 * are attached before any item is added, so calls made while loading are recorded too. The
 * assembly attribute turns off parallel tests, as every test drives Windows Forms controls and
 * forms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using GanttPlugin;
using KS.Gantt;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HdrGanttPlugin.Tests
{
    /// <summary>What the plug-in tells its host, one "Name(arg, ...)" a call.</summary>
    public class RecordingEvents : IGanttInterfaceEvents
    {
        /// <summary>
        /// Entries are kept in call order. Arguments go through string.Join, so bools appear as
        /// True or False.
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        private void Add(string AName, params object[] AArgs) { Calls.Add(AName + "(" + string.Join(", ", AArgs) + ")"); }

        public void DoAddGroup(string AKey) { Add("DoAddGroup", AKey); }
        public void DoEditRelation(string AFromAct, string AToAct, bool ANewRelation) { Add("DoEditRelation", AFromAct, AToAct, ANewRelation); }
        public void OnItemUpdated(string AKey, int AGanttIndex, string AFieldName) { Add("OnItemUpdated", AKey, AGanttIndex, AFieldName); }
        public void OnItemDeleted(string AKey) { Add("OnItemDeleted", AKey); }
        public void OnDateTimeIntervalChanged(string AInterval) { Add("OnDateTimeIntervalChanged", AInterval); }
        public void OnPopupMenuGanntItem(bool AIsMoney, string AKey) { Add("OnPopupMenuGanntItem", AIsMoney, AKey); }
        public void OnDiagramTaskSelected(string AKey) { Add("OnDiagramTaskSelected", AKey); }
        public void OnDiagramSelectionChanged() { Add("OnDiagramSelectionChanged"); }
    }

    /// <summary>
    /// A plug-in shown in a Form as a host joins it, with a small plan loaded through IGanttInterface:
    /// rows g1 "Этап" (a1 "Обмер" 2-6 March 2026, done; a2 "Проект" 9-13 March, half done), a3 "Сдача" 16-20 March;
    /// a1 to a2 finish-start; a1 also in the money diagram.
    /// </summary>
    public abstract class PluginFixture : IDisposable
    {
        protected readonly Form mForm = new Form();
        protected readonly HdrVPluginGantt mPlugin = new HdrVPluginGantt();
        protected readonly IGanttInterface mGantt;
        protected readonly RecordingEvents mEvents = new RecordingEvents();

        protected PluginFixture()
        {
            mForm.ClientSize = new Size(1000, 400);
            mPlugin.Dock = DockStyle.Fill;
            mForm.Controls.Add(mPlugin);
            // The same plug-in object, reached through the interface the host uses.
            mGantt = mPlugin;
            mGantt.SetInterfaceEvents(mEvents);
            // The unassigned officer has the empty key and is added first, so it heads the officer
            // lists.
            mGantt.AddOfficer("", "[без назначения]");
            mGantt.AddOfficer("7", "Иванов");
            mGantt.AddGroup(false, "g1", "", "Этап");
            mGantt.AddAction(false, "a1", "g1", "Обмер", Day(2), Day(6), 1);
            mGantt.AddAction(false, "a2", "g1", "Проект", Day(9), Day(13), 0.5);
            mGantt.AddAction(false, "a3", "", "Сдача", Day(16), Day(20), 0);
            // The same key is added again with the money flag set, this time into the money
            // diagram only.
            mGantt.AddAction(true, "a1", "", "Обмер", Day(2), Day(6), 1);
            mGantt.AddRelation("a1", "a2", 2);
            // The splitter is set, then table view 2, both before the form is shown. DoEvents then
            // lets layout and painting run.
            mGantt.SetSplitterPosition(620);
            mGantt.SetTableView(2);
            mForm.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            mForm.Dispose();
        }

        protected static double Day(int ADay)
        {
            // Dates cross the host interface as OLE Automation numbers, so tests compare against
            // this form.
            return new DateTime(2026, 3, ADay).ToOADate();
        }

        protected T Get<T>(string AField)
        {
            // If the field name is wrong, GetField returns null and GetValue throws a
            // NullReferenceException. A wrong T throws an InvalidCastException.
            return (T)typeof(HdrVPluginGantt).GetField(AField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mPlugin);
        }

        /// <summary>The text Mono's ToolTip shows after Show(text, control, ...).</summary>
        protected static string TooltipText(ToolTip ATooltip)
        {
            // Reads the Text of the ToolTip's private popup window, which holds the last text
            // shown.
            return ((Control)typeof(ToolTip).GetField("tooltip_window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ATooltip)).Text;
        }

        protected Gantt Diagram { get { return Get<Gantt>("GanttD"); } }
        protected GanttDataGrid Table { get { return Get<GanttDataGrid>("GanttDG"); } }

        protected static GanttItem Item(Gantt AGantt, string AKey)
        {
            // Searches tasks before groups and returns null when no item has the key.
            return AGantt.Tasks.Cast<GanttItem>().Concat(AGantt.Groups).FirstOrDefault(AItem => AItem.Key == AKey);
        }

        /// <summary>Calls a control's protected input method (OnMouseDown, OnKeyDown, ...).</summary>
        protected static void Input(Control AControl, string AMethod, EventArgs AArgs)
        {
            Type aType = AControl.GetType();
            MethodInfo aMethod = null;
            // Climbs to base types until a method with the exact argument type is found. If none
            // is found, aType becomes null and the next GetMethod throws.
            while (aMethod == null)
            {
                aMethod = aType.GetMethod(AMethod, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { AArgs.GetType() }, null);
                aType = aType.BaseType;
            }
            aMethod.Invoke(AControl, new object[] { AArgs });
        }

        protected static void Mouse(Control AControl, string AMethod, MouseButtons AButton, Point APoint, int AClicks = 1)
        {
            // Wheel delta is always 0. Pass AClicks = 2 for a double click.
            Input(AControl, AMethod, new MouseEventArgs(AButton, AClicks, APoint.X, APoint.Y, 0));
        }

        protected static void Key(Control AControl, Keys AKeys)
        {
            Input(AControl, "OnKeyDown", new KeyEventArgs(AKeys));
        }

        protected static Point Middle(GanttItem AItem)
        {
            return new Point(AItem.Bounds.X + AItem.Bounds.Width / 2, AItem.Bounds.Y + AItem.Bounds.Height / 2);
        }

        /// <summary>A point in the table's cell of a row and a column key.</summary>
        protected Point Cell(int ARow, string AColumn)
        {
            // x is the sum of the widths of the visible columns before the named one. Hidden
            // columns add nothing, and an unknown key yields the width of all visible columns.
            int aX = 0;
            foreach (GanttDataColumn aColumn in Table.TaskColumns)
            {
                if (aColumn.Key == AColumn) break;
                if (aColumn.Visible) aX += aColumn.Width;
            }
            // Rows are measured with the diagram's header height and RowHeight, as table rows line
            // up with diagram rows. For row 2 this gives header + 2 × RowHeight + 5.
            return new Point(aX + 5, Diagram.HeaderManager.Height + ARow * Diagram.RowHeight + 5);
        }

        /// <summary>The diagram painted through its own OnPaint into a picture.</summary>
        protected Bitmap Paint(Gantt AGantt)
        {
            // OnPaint is called directly, so no screen is needed. The caller disposes the returned
            // bitmap.
            Bitmap aPicture = new Bitmap(AGantt.Width, AGantt.Height);
            using (Graphics aGraphics = Graphics.FromImage(aPicture))
                Input(AGantt, "OnPaint", new PaintEventArgs(aGraphics, AGantt.ClientRectangle));
            return aPicture;
        }
    }
}
