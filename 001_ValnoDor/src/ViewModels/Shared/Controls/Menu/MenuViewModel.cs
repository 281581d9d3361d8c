using ValnoDor.ApplicationLogic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoDor.ViewModels.Shared.Controls.Menu
{
    /// <summary>
    /// Root of a menu tree. Items start enabled, and the items below are found by type or name.
    /// </summary>
    public class MenuViewModel : MenuItem
    {
        public MenuViewModel(string name) : base(name)
        {
            IsEnabled = true;
        }

        /// <summary>
        /// Items whose ItemType has the same member name, e.g. AllTypes.Fx finds Forces.Fx.
        /// </summary>
        public IEnumerable<MenuViewModel> GetDescendants(object itemType) => GetDescendants(x => x.ItemType?.ToString() == itemType.ToString());

        public IEnumerable<MenuViewModel> GetDescendants(string name) => GetDescendants(x => x.Name == name);

        private IEnumerable<MenuViewModel> GetDescendants(Func<MenuViewModel, bool> match) =>
            Children.OfType<MenuViewModel>().SelectMany(x => (match(x) ? new[] { x } : new MenuViewModel[0]).Concat(x.GetDescendants(match)));
    }
}
