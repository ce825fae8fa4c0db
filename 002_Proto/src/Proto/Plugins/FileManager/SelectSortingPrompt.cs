using System;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;

namespace Proto.Plugins.FileManager
{
    /// <summary>
    /// Chooses how a file list is sorted: Up/Down pick the sort type, Left/Right the order.
    /// </summary>
    public class SelectSortingPrompt : Prompt
    {
        public ProtoSortType SortType { get; private set; }
        public ProtoSortOrder SortOrder { get; private set; }

        public SelectSortingPrompt(Tab t, ProtoSortType type, ProtoSortOrder order, Action<IPrompt> onOk)
            : base(t, "", "", onOk)
        {
            SortType = type;
            SortOrder = order;
            input = null;
            keyMappings["Up/Down"] = "Sort type";
            keyMappings["Left/Right"] = "Sort order";
            ShowChoice();
        }

        public override bool ProcessKey(ProtoKey key)
        {
            var types = (ProtoSortType[])Enum.GetValues(typeof(ProtoSortType));
            int i = Array.IndexOf(types, SortType);
            switch (key.Key)
            {
                case Keys.Down:
                    SortType = types[(i + 1) % types.Length];
                    break;
                case Keys.Up:
                    SortType = types[(i + types.Length - 1) % types.Length];
                    break;
                case Keys.Left:
                case Keys.Right:
                    SortOrder = SortOrder == ProtoSortOrder.Ascending ? ProtoSortOrder.Descending : ProtoSortOrder.Ascending;
                    break;
                default:
                    return base.ProcessKey(key);
            }
            ShowChoice();
            GuiManager.RefreshMainWindow();
            return true;
        }

        private void ShowChoice()
        {
            PromptMessage = String.Format("Sort by: < {0} > {1} (Up/Down: type, Left/Right: order, Enter: accept)", SortType, SortOrder);
        }
    }
}
