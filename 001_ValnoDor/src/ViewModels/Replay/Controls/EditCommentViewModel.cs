/*
 * Edits one comment and hands it to a caller-supplied callback: changing Comment enables saving,
 * Save passes the text to SaveComment and disables saving, and Close publishes a Close event with
 * this view model's Id.
 */
namespace ValnoDor.ViewModels.Replay.Controls
{
    using System;
    using Caliburn.Micro;

    public class EditCommentViewModel : CoreViewModel
    {
        private string _comment;
        private bool _canSave;

        public EditCommentViewModel(string comment) : base(subscribe: false)
        {
            Comment = comment;
        }

        public string Comment
        {
            get
            {
                return _comment;
            }

            set
            {
                _comment = value;
                // Set on every assignment, including the constructor's, so saving starts enabled
                // even before any edit.
                CanSave = true;
                NotifyOfPropertyChange(nameof(Comment));
            }
        }

        public bool CanSave
        {
            get
            {
                return _canSave;
            }

            set
            {
                _canSave = value;
                NotifyOfPropertyChange(nameof(CanSave));
            }
        }

        public Action<string> SaveComment { get; set; }

        public void Save()
        {
            SaveComment?.Invoke(Comment);
            CanSave = false;
        }

        public void Close()
        {
            _events.PublishOnCurrentThread(new EventEntity { MethodName = nameof(Close), MethodParameters = new object[] { true, Id } });
        }
    }
}
