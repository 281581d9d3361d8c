/*
 * Serves as the base for settings screens: it tracks unsaved changes in IsChanged and exposes
 * CanSave, which Caliburn.Micro binds as the guard for Save. Setting IsChanged calls
 * CanSaveChanged to raise the CanSave notification, and CanSave evaluates CanSaveCore on each
 * read. Save publishes SaveAll, and Cancel publishes a Close event carrying false and
 * ParentPopupId.
 */
using System;
using Caliburn.Micro;
using Action = System.Action;

namespace ValnoDor.ViewModels.Settings
{
    public abstract class SettingsBaseViewModel : CoreViewModel
    {
        private bool _isChanged;
        private int? _parentPopupId;

        protected SettingsBaseViewModel():base(subscribe:true)
        {
            CanSaveCore = () => IsChanged;
            CanSaveChanged = () => NotifyOfPropertyChange("CanSave");
        }

        public virtual int? ParentPopupId
        {
            get => _parentPopupId;
            set
            {
                _parentPopupId = value;
                NotifyOfPropertyChange(nameof(ParentPopupId));
            }
        }

        public virtual bool IsChanged
        {
            get => _isChanged;
            set
            {
                _isChanged = value;
                NotifyOfPropertyChange(nameof(IsChanged));
                // CanSaveChanged is assigned in the base constructor, before any derived
                // constructor sets IsChanged; if it were set to null, this line would throw.
                CanSaveChanged();
            }
        }

        protected internal virtual Action CanSaveChanged { get; set; }
        protected internal virtual Func<bool> CanSaveCore { get; set; }
        public bool CanSave => CanSaveCore();

        public virtual void Save()
        {
            _events.PublishOnCurrentThread("SaveAll");
        }

        public virtual void Cancel()
        {
            _events.PublishOnCurrentThread(new EventEntity
            {
                MethodName = "Close", MethodParameters = new object[] { false, ParentPopupId }
            });
        }
    }
}
