using ValnoDor.ApplicationLogic.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoDor.ApplicationLogic
{
    ///<inheritdoc/>
    public class MenuItem : IMenuItem
    {
        /// <summary>   The children. Not publicly accessible. </summary>
        protected List<IMenuItem> _children;

        /// <summary>
        /// Initialises a new instance of the <see cref="MenuItem" /> class with the specified <see cref="string" /> as name.
        /// Initialises the <see cref="IMenuItem"/> collection typed backing field.
        /// </summary>
        /// <param name="name">The <see cref="string"/> holding this item's name.</param>
        public MenuItem(string name)
        {
            Name = name;
            _children = new List<IMenuItem>();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="MenuItem" /> class with a default name of 'Menu'.
        /// Initialises the <see cref="IMenuItem"/> collection typed backing field.
        /// </summary>
        public MenuItem() : this("Menu")
        {
        }

        ///<inheritdoc cref="IMenuItem"/>
        public bool HasChildren => _children?.Count > 0;

        ///<inheritdoc cref="IMenuItem"/>
        public bool HasParent => Parent != null;

        ///<inheritdoc cref="IMenuItem"/>
        public string Name { get; }

        ///<inheritdoc cref="IMenuItem"/>
        public IMenuItem Parent { get; protected internal set; }

        ///<inheritdoc cref="IMenuItem"/>
        public IEnumerable<IMenuItem> Children => _children;

        ///<inheritdoc cref="IMenuItem"/>
        public bool? IsSelected { get; set; }

        ///<inheritdoc cref="IMenuItem"/>
        public bool IsEnabled { get; set; }

        ///<inheritdoc cref="IMenuItem"/>
        public object ItemType { get; protected set; }

        ///<inheritdoc cref="IMenuItem"/>
        public event EventHandler<bool> Triggered;
        ///<inheritdoc cref="IMenuItem"/>
        public event EventHandler<MenuItemEventArgs> ChildTriggered;
        ///<inheritdoc cref="IMenuItem"/>
        public event EventHandler ParentTriggered;

        ///<inheritdoc cref="IMenuItem"/>
        public virtual void OnTriggered()
        {
            // Nothing happens, not even parent or child notification, unless this item is enabled
            // and Triggered has a subscriber.
            if (IsEnabled && Triggered != null)
            {
                // A null IsSelected marks an item without selection state, so it stays null and
                // the event reports false. Selection flips before the event is raised, so handlers
                // see the new state.
                if (IsSelected != null)
                    IsSelected = !IsSelected;

                Triggered(this, IsSelected ?? false);

                if (HasParent)
                    Parent.OnChildTriggered(this);

                if (HasChildren)
                    _children.ForEach(x => x.OnParentTriggered());
            }
        }
        ///<inheritdoc cref="IMenuItem"/>
        public virtual void OnChildTriggered(IMenuItem child)
        {
            if (child == null)
                throw new ArgumentNullException("child");

            // The child must be enabled and be one of this item's own children by reference, and
            // this item must be enabled too.
            if (IsEnabled && HasChildren && child.IsEnabled && ChildTriggered != null && Children.Any(x => x == child))
                ChildTriggered(this, new MenuItemEventArgs() { TriggeringChild = child });
        }
        ///<inheritdoc cref="IMenuItem"/>
        public virtual void OnParentTriggered()
        {
            // The parent must be enabled as well. Handlers receive null event args.
            if (IsEnabled && HasParent && Parent.IsEnabled && ParentTriggered != null)
                ParentTriggered(this, null);
        }
        ///<inheritdoc cref="IMenuItem"/>
        public virtual void AssignToParent(IMenuItem parent)
        {
            // Parent is set before AddChild. Calling this again adds the item once more, and a
            // previous parent keeps it.
            Parent = parent ?? throw new ArgumentNullException("parent");
            Parent.AddChild(this);
        }
        ///<inheritdoc cref="IMenuItem"/>
        public virtual void AddChild(IMenuItem child)
        {
            _children.Add(child ?? throw new ArgumentNullException("child"));
            if (child is MenuItem item)
                item.Parent = this;
        }
        ///<inheritdoc cref="IMenuItem"/>
        public virtual void AddChildren(IEnumerable<IMenuItem> children)
        {
            foreach (var child in children ?? throw new ArgumentNullException("children"))
                AddChild(child);
        }
        ///<inheritdoc cref="IMenuItem"/>
        public IMenuItem GetChild(string name)
        {
            // The match is case-sensitive. With duplicate names the first one wins, and
            // InvalidOperationException is thrown when none matches.
            return _children.First(x => x.Name.Equals(name));
        }
        ///<inheritdoc cref="IMenuItem"/>
        public IEnumerable<IMenuItem> SubMenus => _children.Where(x => x.HasChildren);
        ///<inheritdoc cref="IMenuItem"/>
        public virtual void ToggleVisible(bool hideOnly)
        {
        }
        ///<inheritdoc cref="IMenuItem"/>
        public virtual void ToggleChildrenVisible(bool hideOnly)
        {
            _children.ForEach(x => x.ToggleVisible(hideOnly));
        }
        ///<inheritdoc cref="IMenuItem"/>
        public virtual void ToggleSelected(bool hideOnly)
        {
            // hideOnly only clears the selection, here and below; an item without selection state
            // stays null.
            if (IsSelected != null)
                IsSelected = !hideOnly && !IsSelected.Value;
            ToggleChildrenSelected(hideOnly);
        }
        ///<inheritdoc cref="IMenuItem"/>
        public virtual void ToggleChildrenSelected(bool hideOnly)
        {
            _children.ForEach(x => x.ToggleSelected(hideOnly));
        }
    }
}
