/*
 * Bindable row for one local account, holding its id, name, email and status. Setting ToDelete
 * notifies the view and raises ToDeleteChanged every time, even when the value is unchanged. The
 * event is raised with this row as sender and null args, and IsEnabled starts true.
 */
using Caliburn.Micro;
using System;

namespace ValnoDor.ViewModels.Settings
{
    public class LocalAccountModel : CoreViewModel
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Status { get; set; }
        public EventHandler ToDeleteChanged;
        private bool _toDelete;
        public bool ToDelete {
            get { return _toDelete; }
            set {
                _toDelete = value;
                NotifyOfPropertyChange("ToDelete");
                ToDeleteChanged?.Invoke(this, null);
            }
        }

        public bool IsEnabled { get; set; } = true;

        public LocalAccountModel():base(true)
        {

        }
    }
}
