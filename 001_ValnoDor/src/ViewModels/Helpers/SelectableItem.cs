/*
 * Wraps a value as a bindable, selectable item with a display name and an event that fires on
 * every selection change. The name comes from an explicitly set value, else from the NameMaker
 * result cached when NameMaker was assigned, else from the item's ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Helpers
{
    public class SelectableItem<T> : Screen
    {
        bool _isSelected;
        T _item;
        Func<T, string> _nameMaker;
        string _name;

        public event EventHandler SelectedChanged;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // Fires on every set, even when the value is unchanged, and before the property
                // change notification.
                SelectedChanged?.Invoke(this, null);
                NotifyOfPropertyChange("IsSelected");
            }
        }

        public T Item { get => _item; set { _item = value; NotifyOfPropertyChange("Item"); } }
        public string Name
        {
            // A null item with no NameMaker gives a null name.
            get => _name ?? (NameMaker == null ? Item?.ToString() : NameMaker(Item));
            set => _name = value;
        }

        public Func<T, string> NameMaker
        {
            get => _nameMaker;
            set
            {
                _nameMaker = value;
                // The name is computed once here, so a later change to Item does not refresh it. A
                // direct Name set replaces this cached value.
                _name = value?.Invoke(Item);
                NotifyOfPropertyChange("Name");
            }
        }

        /// <summary>
        /// A null handler adds no subscriber.
        /// </summary>
        public static SelectableItem<T> Create(T item, EventHandler selectedChanged = null)
        {
            var newItem = new SelectableItem<T>() { Item = item };
            newItem.SelectedChanged += selectedChanged;
            return newItem;
        }

        public static SelectableItem<T> Create(T item)
        {
            return Create(item, null);
        }

        public static List<SelectableItem<T>> CreateCollection(IEnumerable<T> list)
        {
            return list.Select(SelectableItem<T>.Create).ToList();
        }

        public static List<SelectableItem<T>> CreateCollection(IEnumerable<T> list, EventHandler selectedChanged = null)
        {
            return list.Select(x => Create(x, selectedChanged)).ToList();
        }
    }
}
