/*
 * Asks whether to follow the current profile's laterality or to force left or right. On Accept it
 * stores the choice in ChosenReversal and publishes a Close event carrying true and this
 * instance's Id.
 */
using Caliburn.Micro;
namespace ValnoDor.ViewModels.Shared.Controls {
    public class AskReversalViewModel : CoreViewModel {

        public AskReversalViewModel() :base(subscribe: true) {
            // The profile option is offered only when a profile exists and its GolfLaterality is
            // non-zero. If it is offered it starts selected; otherwise Right starts selected.
            ShowAsProfileOption = CurrentProfile != null && CurrentProfile.GolfLaterality != 0;
            AsProfile = ShowAsProfileOption;
            Right = !ShowAsProfileOption;
        }

        #region Properties

        public bool ShowAsProfileOption { get; set; }
        public bool AsProfile { get; set; }
        public bool Left { get; set; }
        public bool Right { get; set; }



        #endregion

        public void Accept() {
            bool? chosenReversal;
            // null means follow the profile; otherwise true means Left, so anything other than
            // Left counts as Right.
            if (AsProfile) chosenReversal = null;
            else chosenReversal = Left;
            ChosenReversal = chosenReversal;
            _events.PublishOnCurrentThread(new EventEntity() { MethodName = "Close", MethodParameters = new object[] { true, Id } });

        }
    }
}
