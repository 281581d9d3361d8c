using System;
using System.Collections.Generic;
using ValnoDor.ApplicationLogic;

namespace ValnoDor.ApplicationLogic.Interfaces
{
    /// <summary>
    /// Node in a menu tree. Parent and child links are kept in both directions by AssignToParent
    /// and AddChild.
    /// </summary>
    public interface IMenuItem
    {
        /// <summary>
        ///     True if <see cref="Children" /> are not empty
        /// </summary>
        bool HasChildren { get; }

        /// <summary>
        ///     True if <see cref="Parent" /> is assigned
        /// </summary>
        bool HasParent { get; }

        /// <summary>
        ///     Is Selected?
        /// </summary>
        bool? IsSelected { get; }

        /// <summary>
        ///     Is enabled?
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        ///     Name displayed in menu
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     Action called when this item is triggered. Only works if is leaf in tree.
        /// </summary>
        event EventHandler<bool> Triggered;

        /// <summary>
        ///     Action called when this item has any children and when any of children is triggered.
        ///     For example Parent has children A, B, C.
        ///     If A, B, C are not triggered, this function is not called.
        ///     If at least one of them is triggered, this function is called. Sequential triggers have no impact and function is
        ///     not called.
        ///     In other words, function is called only for changes (including first trigger).
        ///     First parameter is this Parent, second one is the values the child returns.
        ///     Useful for context menus where more selection is allowed and where whole menu can be changed if selection
        ///     changes.
        /// </summary>
        event EventHandler<MenuItemEventArgs> ChildTriggered;

        /// <summary>
        ///     Action called when this item parent is triggered.
        /// </summary>
        event EventHandler ParentTriggered;

        /// <summary>
        /// Raises Triggered. Per the event's contract, this works only for leaf items.
        /// </summary>
        void OnTriggered();
        /// <summary>
        /// Called on the parent when a child triggers. ChildTriggered fires only when the selection
        /// changes.
        /// </summary>
        void OnChildTriggered(IMenuItem child);
        /// <summary>
        /// Raises ParentTriggered on this child.
        /// </summary>
        void OnParentTriggered();

        /// <summary>
        ///     Returns all children IMenu that has this menu as a parent
        /// </summary>
        IEnumerable<IMenuItem> Children { get; }

        /// <summary>
        ///     Returns all children IMenu if <see cref="ItemType" /> == <see cref="MenuItemType.SubMenu" />
        /// </summary>
        IEnumerable<IMenuItem> SubMenus { get; }

        /// <summary>
        ///     Returns parent IMenu if is any
        /// </summary>
        IMenuItem Parent { get; }

        /// <summary>
        ///     Assigns parent to IMenu and add this as child to this parent
        /// </summary>
        /// <param name="parent"></param>
        void AssignToParent(IMenuItem parent);

        /// <summary>
        ///     Adds child to IMenu and assigns this to child as Parent
        /// </summary>
        /// <param name="child"></param>
        void AddChild(IMenuItem child);

        /// <summary>
        /// Adds each child as AddChild would, so every child gets this item as its parent.
        /// </summary>
        void AddChildren(IEnumerable<IMenuItem> children);

        /// <summary>
        ///     Returns child from <see cref="Children" />
        ///     Useful for measurement menu for returning structure of measurement settings
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IMenuItem GetChild(string name);

        /// <summary>
        ///     Type of item in MenuItem Hierarchy
        /// </summary>
        object ItemType { get; }

        /// <summary>
        ///     Hides only upper window, not children windows.
        /// </summary>
        void ToggleVisible(bool hideOnly);
        /// <summary>
        /// Applies the same toggle to the children instead of this item.
        /// </summary>
        void ToggleChildrenVisible(bool hideOnly);

        /// <summary>
        /// Selection counterpart of the visibility pair, taking the same hideOnly flag.
        /// </summary>
        void ToggleSelected(bool hideOnly);
        void ToggleChildrenSelected(bool hideOnly);
    }
}
