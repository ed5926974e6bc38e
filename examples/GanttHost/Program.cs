// Пример хоста: играет роль программы на Delphi, которая загружает плагин через Hydra.
// Окно с одним HdrVPluginGantt; события плагина пишутся в консоль; небольшой план
// загружается только через IGanttInterface.
using System;
using System.Windows.Forms;

using GanttPlugin;

namespace GanttHost
{
    /// <summary>
    /// события плагина: каждый вызов и его аргументы в консоль
    /// </summary>
    class ConsoleEvents : IGanttInterfaceEvents
    {
        /// <summary>
        /// Each argument is turned into text by string.Join and the whole call is printed on one
        /// line, so Write("OnPopupMenuGanntItem", true, "a2") prints "OnPopupMenuGanntItem(True,
        /// a2)" and a call with no arguments prints "OnDiagramSelectionChanged()".
        /// </summary>
        private static void Write(string AName, params object[] AArgs)
        {
            Console.WriteLine(AName + "(" + string.Join(", ", AArgs) + ")");
        }

        public void DoAddGroup(string AKey) { Write("DoAddGroup", AKey); }
        public void DoEditRelation(string AFromAct, string AToAct, bool ANewRelation) { Write("DoEditRelation", AFromAct, AToAct, ANewRelation); }
        public void OnItemUpdated(string AKey, int AGanttIndex, string AFieldName) { Write("OnItemUpdated", AKey, AGanttIndex, AFieldName); }
        public void OnItemDeleted(string AKey) { Write("OnItemDeleted", AKey); }
        public void OnDateTimeIntervalChanged(string AInterval) { Write("OnDateTimeIntervalChanged", AInterval); }
        public void OnPopupMenuGanntItem(bool AIsMoney, string AKey) { Write("OnPopupMenuGanntItem", AIsMoney, AKey); }
        public void OnDiagramTaskSelected(string AKey) { Write("OnDiagramTaskSelected", AKey); }
        public void OnDiagramSelectionChanged() { Write("OnDiagramSelectionChanged"); }
    }

    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            HdrVPluginGantt aPlugin = new HdrVPluginGantt();
            // Fill docking makes the control resize with the form.
            aPlugin.Dock = DockStyle.Fill;
            Form aForm = new Form();
            aForm.Text = "GanttHost";
            aForm.ClientSize = new System.Drawing.Size(1100, 420);
            aForm.Controls.Add(aPlugin);

            // All later setup goes through the interface, not through the control's own members.
            IGanttInterface aGantt = aPlugin;
            // Handlers are attached before any data is added.
            aGantt.SetInterfaceEvents(new ConsoleEvents());
            aGantt.AddOfficer("", "[без назначения]");
            aGantt.AddOfficer("1", "Иванов И.И.");
            aGantt.AddOfficer("2", "Петрова А.С.");
            aGantt.AddGroup(false, "g1", "", "Проектирование");
            aGantt.AddGroup(false, "g2", "", "Строительство");
            // Each row holds key, group key, name, start, end and a fraction. Row a6 has an empty
            // group key.
            object[,] aActions =
            {
                { "a1", "g1", "Обследование участка", new DateTime(2026, 3, 2), new DateTime(2026, 3, 6), 1.0 },
                { "a2", "g1", "Эскизный проект", new DateTime(2026, 3, 9), new DateTime(2026, 3, 20), 0.6 },
                { "a3", "g1", "Утверждение проекта", new DateTime(2026, 3, 23), new DateTime(2026, 3, 23), 0.0 },
                { "a4", "g2", "Фундамент", new DateTime(2026, 3, 24), new DateTime(2026, 4, 7), 0.3 },
                { "a5", "g2", "Стены и перекрытия", new DateTime(2026, 4, 8), new DateTime(2026, 4, 30), 0.0 },
                { "a6", "", "Сдача объекта", new DateTime(2026, 5, 4), new DateTime(2026, 5, 8), 0.0 },
            };
            // Each row becomes two actions, one for each flag value. Actions with the flag set get
            // an empty group key.
            for (int i = 0; i < aActions.GetLength(0); i++)
            {
                foreach (bool aIsMoney in new bool[] { false, true })
                    aGantt.AddAction(aIsMoney, (string)aActions[i, 0], aIsMoney ? "" : (string)aActions[i, 1], (string)aActions[i, 2],
                        ((DateTime)aActions[i, 3]).ToOADate(), ((DateTime)aActions[i, 4]).ToOADate(), (double)aActions[i, 5]);
            }
            // These calls use keys added by the loop above, so they must come after it.
            aGantt.SetActionState("a1", 1, 1);
            aGantt.SetActionState("a2", 0, 2);
            aGantt.SetActionState("a4", 2, 1);
            aGantt.SetActionState("a5", 4, 0);
            // Action a3 starts and ends on the same day.
            aGantt.SetActionAsMilestone("a3", true);
            // The officer key and the displayed name are set as two separate text properties.
            aGantt.SetItemPropertyText("a2", "Officer", "1");
            aGantt.SetItemPropertyText("a2", "OfficerName", "Иванов И.И.");
            aGantt.AddRelation("a1", "a2", 2);
            aGantt.AddRelation("a2", "a3", 2);
            aGantt.AddRelation("a4", "a5", 3);
            aGantt.SetSplitterPosition(480);
            aGantt.SetTableView(2);

            // Blocks until the form is closed.
            Application.Run(aForm);
        }
    }
}
