/*
 * Selectable club entry with a name and an icon path. Setting IsSelected to true raises OnSelect
 * every time, even when the entry is already selected, and before the icon is refreshed. The icon
 * path is recomputed for the new state, and both properties notify only when the value actually
 * changes.
 */
using Caliburn.Micro;
using ValnoDor.Models;
using System;

namespace ValnoDor.ViewModels.Shared.ClubSelector
{
    public class ClubTypeViewModel : Screen
    {
        private bool _isSelected;

        public string Name { get; set; }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                var wasIsSelected = _isSelected;
                _isSelected = value;
                if (value==true)
                    OnSelect?.Invoke(this, new EventArgs());
                if (wasIsSelected != value)
                {
                    IconPath = ClubType.GetImagePath(Name, value);
                    NotifyOfPropertyChange("IsSelected");
                    NotifyOfPropertyChange("IconPath");
                }
            }
        }

        public int ParentId { get; set; }
        

        public void Select()
        {
            IsSelected = true;
        }

        public string IconPath { get; set; }

        public event EventHandler OnSelect;
    }
}
