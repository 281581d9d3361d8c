/*
 * Loads an archived user by id and exposes their profile fields for display. The constructor maps
 * the archived record to a User and passes that to ExtendedMapper.Map with this object as the
 * target. Setting Gender also sets Title, which NameWithTitle puts in front of FullName.
 */
using Caliburn.Micro;
using ValnoDor.ApplicationLogic.Mapping;
using ValnoDor.Models.Archive;
using ValnoDor.Models.Entities;

namespace ValnoDor.ViewModels.Library.Controls
{
    public class ArchivedUserDetailsViewModel : CoreViewModel
    {
        public ArchivedUser UserDetails { get; set; }
        public ArchivedUserDetailsViewModel(int userId) : base(false)
        {
            UserDetails = ArchiveLogic.GetUser(userId);
            ExtendedMapper.Map(ExtendedMapper.MapBase<ValnoDor.Models.Entities.User>(UserDetails), this);
        }

        public string FullName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public double Height { get; set; }
        public double Weight { get; set; }
        public LeftRight Handedness { get; set; }
        public LeftRight ImpulseLeg { get; set; }
        public LeftRight GolfLaterality { get; set; }
        public double ShoeSize { get; set; }
        public string NameWithTitle => Title + FullName;

        private Gender _gender;

        public Gender Gender
        {
            get => _gender;
            set
            {
                _gender = value;
                // Female gives "Mrs. ", Male gives "Mr. " and any other value an empty title. The
                // trailing space separates the title from the name in NameWithTitle, for example
                // "Mr. " followed by FullName.
                Title = value == Gender.Female ? "Mrs. " : (value == Gender.Male ? "Mr. " : "");
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                NotifyOfPropertyChange(nameof(Title));
            }
        }
    }
}
