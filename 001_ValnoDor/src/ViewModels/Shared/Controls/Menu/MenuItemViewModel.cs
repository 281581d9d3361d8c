using System.Linq;

namespace ValnoDor.ViewModels.Shared.Controls.Menu
{
    public class MenuItemViewModel : MenuViewModel
    {
        public MenuItemViewModel(string name) : base(name)
        {
        }

        /// <summary>
        /// When set, at most one child is selected: triggering one clears the others.
        /// </summary>
        public bool AllowSingleChildActive { get; set; }

        /// <summary>
        /// In a single-active group the selected child stays selected when triggered again.
        /// </summary>
        public override void OnTriggered()
        {
            if (IsEnabled && Parent is MenuItemViewModel group && group.AllowSingleChildActive)
            {
                if (SynchronizePlatesSelect())
                    return;
                foreach (MenuItemViewModel item in group.Children.OfType<MenuItemViewModel>())
                    item.IsSelected = false;
            }
            base.OnTriggered();
        }

        /// <summary>
        /// Returns whether this item is already selected.
        /// </summary>
        protected virtual bool SynchronizePlatesSelect()
        {
            return IsSelected ?? false;
        }
    }
}
