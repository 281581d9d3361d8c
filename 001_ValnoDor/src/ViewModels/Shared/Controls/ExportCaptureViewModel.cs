/*
 * Offers two exports, JSON and CSV. Each publishes its export request and then a Close event for
 * this dialog, in that order, over the shared event aggregator.
 */
using Caliburn.Micro;
namespace ValnoDor.ViewModels.Shared.Controls {
    public class ExportCaptureViewModel : CoreViewModel {
        #region Properties

        public bool? IncludeVideoFrames { get; set; } = true;

        #endregion

        public ExportCaptureViewModel() : base(false) {


        }
        public bool? IncludePlayerInfo { get; set; }

        public void ExportJson() {
            // An undetermined (null) checkbox state is sent as false. JSON uses only
            // IncludePlayerInfo, while CSV below uses only IncludeVideoFrames.
            _events.PublishOnCurrentThread(new EventEntity() { MethodName = "ExportJson", MethodParameters = new object[] { IncludePlayerInfo ?? false } });

            // The dialog closes right after the request is published, with the same true-and-Id
            // parameters as the other dialogs.
            _events.PublishOnCurrentThread(new EventEntity { MethodName = "Close", MethodParameters = new object[] { true, Id } });

        }

        public void ExportCsv() {
            _events.PublishOnCurrentThread(new EventEntity() { MethodName = "ExportCsv", MethodParameters = new object[] { IncludeVideoFrames ?? false } });

            _events.PublishOnCurrentThread(new EventEntity { MethodName = "Close", MethodParameters = new object[] { true, Id } });

        }

        
    }
}
