/*
 * Declares the calls and events exchanged between the host and the Gantt plugin across the Hydra
 * boundary, each interface with a fixed GUID. Items are addressed by the host's string keys, and
 * dates travel as OLE Automation doubles. The money diagram is picked by a bool flag, or in
 * OnItemUpdated by gantt index 1 against 0 for the main diagram. The host hands over its event
 * sink through SetInterfaceEvents before the plugin can report anything.
 */
using System.Runtime.InteropServices;

using RemObjects.Hydra.CrossPlatform;

namespace GanttPlugin
{
    /// <summary>
    /// вызовы хоста к плагину
    /// </summary>
    [Guid("6C0F2A51-3B7E-4C1D-9A8E-2F5B7D4E1A01")]
    public interface IGanttInterface : IHYCrossPlatformInterface
    {
        void SetInterfaceEvents(IGanttInterfaceEvents AInterfaceEvents);
        void AddGroup(bool AIsMoney, string AKey, string AParentKey, string AText);
        void AddAction(bool AIsMoney, string AKey, string AParentKey, string AText, double AStartDate, double AEndDate, double APercentDone);
        /// <summary>
        /// Relations are kept in the main diagram only, so no money flag is passed.
        /// </summary>
        void AddRelation(string AFromAct, string AToAct, int ARelationType);
        void AddOfficer(string AKey, string AName);
        void SetItemPropertyText(string AKey, string APropertyName, string AText);
        void SetActionState(string AKey, int AStatus, int APriority);
        void SetMoneyView(bool AMoneyView);
        void Print(int APrintMode);

        void SetTableView(int ATableViewMode);
        void SetShortColumnList();
        void SetLongColumnList();
        void SetDoneTasksView(bool AEnabled);
        void SetActionAsMilestone(string AKey, bool AIsMileStone);
        bool IsTableEditing();
        void TableEditingCancel();
        void AddToSelected(string AActionKey);
        bool IsTableFocused();
        bool IsDiagramFocused();
        bool IsActionExist(string AKey);
        bool IsGroupWithoutChilds(string AKey);

        void MoveToNewParent(string AKey, string ANewParent);
        string GetItemKeyByRow(int ARow);
        int GetColumnWidth(string AKey);
        void SetColumnWidth(string AKey, int AWidth);
        int GetSplitterPosition();
        void SetSplitterPosition(int APos);
        bool IsMaxZoom();
        void EnableZoom(bool AEnabled);
        void ShowWeeks(bool ADo);
        void ShowHours(bool ADo);
        void SetDiagramStartDate(double ADate);
        void SetDiagramEndDate(double ADate);
        double GetDiagramStartDate();
        double GetDiagramEndDate();
        int GetItemRowIndex(string AKey);
        int GetTableRowCount();
        bool IsItemVisible(string AKey);
        void ScrollUp();
        void ScrollDown();
        void ZoomIn();
        void ZoomOut();
    }

    /// <summary>
    /// события плагина для хоста
    /// </summary>
    [Guid("6C0F2A51-3B7E-4C1D-9A8E-2F5B7D4E1A02")]
    public interface IGanttInterfaceEvents : IHYCrossPlatformInterface
    {
        void DoAddGroup(string AKey);
        void DoEditRelation(string AFromAct, string AToAct, bool ANewRelation);
        /// <summary>
        /// AGanttIndex is 0 for the main diagram and 1 for the money diagram; AFieldName is a table
        /// column key such as "StartDate" or "PlanedFinish".
        /// </summary>
        void OnItemUpdated(string AKey, int AGanttIndex, string AFieldName);
        void OnItemDeleted(string AKey);
        void OnDateTimeIntervalChanged(string AInterval);
        /// <summary>
        /// AIsMoney is true when the right click came from the money table.
        /// </summary>
        void OnPopupMenuGanntItem(bool AIsMoney, string AKey);
        void OnDiagramTaskSelected(string AKey);
        void OnDiagramSelectionChanged();
    }
}
