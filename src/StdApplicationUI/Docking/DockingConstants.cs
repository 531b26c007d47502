/*
 * Shared string IDs for the docking actions, plus the data key under which the docking window is
 * handed to them.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application.DataContext;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
    public static class DockingConstants
    {
        public const string ActionFloatId = "Docking.Float";
        public const string ActionDockId = "Docking.Dock";
        public const string ActionDockAsDocumentId = "Docking.DockAsDocument";
        public const string ActionAutoHideId = "Docking.AutoHide";
        public const string ActionNewHorizontalTabGroupId = "Docking.NewHorizontalTabGroup";
        public const string ActionNewVerticalTabGroupId = "Docking.NewVerticalTabGroup";

        public const string ActionGroupId = "TabbedWindowActions";

        /// <summary>
        /// Every handler here reads its target window through this key, and the document-only
        /// actions cast the value to DocumentWindow.
        /// </summary>
        public static readonly DataConstant<DockingWindow> DockingWindow =
            new DataConstant<DockingWindow>("DockingWindow");
    }
}
