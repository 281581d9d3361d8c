/*
 * Backs a form that creates a new client profile or edits an existing one, checking each field
 * with data-annotation attributes plus hand-written rules and reporting the results through
 * INotifyDataErrorInfo. Each property change whose name is not in _skip starts two background
 * passes that run one at a time under _lock. The first is a per-property check that stores that
 * property's messages and raises ErrorsChanged, and the second is a whole-object check that
 * rebuilds _errors from every attribute. A counter of running passes, together with the stored
 * errors, feeds CanRegister, so saving stays off while any check is pending. Register maps the
 * view model onto a User and either adds it as a player owned by the logged-in user or updates it,
 * while Delete and Close end the form by publishing events.
 */
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows;
using ValnoDor.Models.Entities;
using ValnoDor.Models.Helpers;
using ValnoDor.ApplicationLogic.Interfaces;
using System.Threading;
using ValnoDor.ApplicationLogic.Mapping;
using ValnoDor.ViewModels.LoginPage;
using System.Collections;

namespace ValnoDor.ViewModels.Shared.Controls
{
	public class AddClientViewModel : CoreViewModel, INotifyDataErrorInfo
	{
		private string _firstName;
		private DateTime? _birthday;
		private Gender? _gender;
		private string _phone;
		private string _lastName;
		private string _email;
		private double? _height;
		private double? _shoeSize;
		private LeftRight? _lat;
		private LeftRight? _hand;
		private LeftRight? _leg;
		private double? _weight;
		private string _address;
		private ITooltipped<string> _selectedPhoneCode;
		/// <summary>
		/// Built once and kept, so the Confirmed handler can swap between its imperial and metric
		/// height lists without a new converter.
		/// </summary>
		private UnitsSystemsConverter _heightProvider;
		/// <summary>
		/// The key is the numeric height copied into Height, and the value is the text shown for
		/// it.
		/// </summary>
		private KeyValuePair<double, string> _selectedUserHeight;


		/// <summary>
		/// Filled from the PhoneCodes service in the constructor; SelectedPhoneCode may append to
		/// it.
		/// </summary>
		public List<ITooltipped<string>> PhoneCode { get; }
		public bool IsEditModel { get; set; }

		private int _userId;
		public int UserId
		{
			get { return _userId;}
			set
			{
				_userId = value;
				// IsPlayerModel is derived from UserId, so it is raised again whenever the id
				// changes.
				NotifyOfPropertyChange(nameof(IsPlayerModel));
			}
		}

		/// <summary>
		/// Built on each read from UnitSelection; the Confirmed handler raises it, and the two tags
		/// below, after a unit change.
		/// </summary>
		public string SelectedUnitsString => "Units: "
		                                      + UnitSelection.ForceUnitProfile.GetDescription() + ", "
		                                      + UnitSelection.DistanceUnitProfile.GetDescription() + ", "
		                                      + UnitSelection.ShoeSizeUnitProfile.GetDescription();

        public string WeightTag => $"Weight ({UnitSelection.ForceUnitProfile.GetDescription()})"; 
        public string ShoeSizeTag => $"Shoe Size ({UnitSelection.ShoeSizeUnitProfile.GetDescription()})";


        public KeyValuePair<double, string> SelectedUserHeight
		{
			get { return _selectedUserHeight;}
			set
			{
				_selectedUserHeight = value;
				// Picking an entry writes its key through the Height setter, so Height's Range and
				// Required checks run on it; a default pair carries key 0.0, which fails Range.
				Height = value.Key;
			}
		}

		public void ChangeUnits()
		{
			// Shows the same UnitSelection instance whose Confirmed event the constructor handles,
			// so choices made in the popup reach this form.
			var vm = new PopupViewModel<UnitSelectionViewModel>("Select units", true, UnitSelection);
			vm.Show(false);
		}

		public AddClientViewModel() : base(false)
		{
            // Unspecified and Unknown are left out of every picker, so Required on the nullable selections is
            // met only by a real choice.
            Gender = Enum.GetValues(typeof(Gender)).Cast<Gender>().Where(x => x != Models.Entities.Gender.Unspecified).ToList();
            ImpulseLeg = Enum.GetValues(typeof(LeftRight)).Cast<LeftRight>().Where(x => x != LeftRight.Unknown).ToList();
            Hand = Enum.GetValues(typeof(LeftRight)).Cast<LeftRight>().Where(x => x != LeftRight.Unknown).ToList();
            GolfLaterality = Enum.GetValues(typeof(LeftRight)).Cast<LeftRight>().Where(x => x != LeftRight.Unknown).ToList();
			_heightProvider = new UnitsSystemsConverter();

			// The first height list follows the saved profile units; later changes follow
			// UnitSelection in the Confirmed handler below.
			if (User.Settings.ProfileUnits.DistanceUnit == DistanceUnit.Inches)
            {
                UserHeight = _heightProvider.GetImperialHeights();
            }
            else
            {
                UserHeight = _heightProvider.GetMetricHeights();
            }

			// After units are confirmed, the unit labels are refreshed and the height list is
			// swapped for the matching system; BirthdateString is raised too because its format
			// comes from UnitSelection.SelectedDateExample.
			UnitSelection.Confirmed += (s, _) =>
			{
				NotifyOfPropertyChange(nameof(SelectedUnitsString));
				NotifyOfPropertyChange(nameof(ShoeSizeTag));
				NotifyOfPropertyChange(nameof(WeightTag));
                if (UnitSelection.DistanceUnitProfile == DistanceUnit.Inches)
                {
                    UserHeight = _heightProvider.GetImperialHeights();
                }
                else
                {
                    UserHeight = _heightProvider.GetMetricHeights();
                }
                NotifyOfPropertyChange(nameof(BirthdateString));
                NotifyOfPropertyChange(nameof(UserHeight));
            };

			PhoneCode = IoC.Get<PhoneCodes>().AllPhoneCodes;
			// Needs at least one phone code, since First throws on an empty list; the field is set
			// directly, so no notification or validation runs here.
			_selectedPhoneCode = PhoneCode.First();

			// Runs before PropertyChanged is hooked, so the empty form's Required failures are
			// collected without waiting for a first edit.
			Validate();

			PropertyChanged += (s, e) =>
			{
				// CanRegister must stay in _skip: every counter change raises it, and without the
				// skip each validation pass would start new ones without end.
				if(_skip.Any(x => x == e.PropertyName)) return;
				ValidatePropertyAsync(e.PropertyName);
				Validate();
			};
		}

		[SetOptionalIfEqual(PropertyName = nameof(IsPlayerModel), Value = true)]
		public ITooltipped<string> SelectedPhoneCode
		{
			get { return _selectedPhoneCode; }
			set
			{
				_selectedPhoneCode = value;

                // A value not yet in the list is appended and the list is raised, so the picker
                // can show it.
                if (!PhoneCode.Contains(value))
                {
                    PhoneCode.Add(value);
                    NotifyOfPropertyChange(nameof(PhoneCode));
                }

				NotifyOfPropertyChange(nameof(SelectedPhoneCode));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		/// <summary>
		/// Only edit mode for a profile other than the logged-in user enables deletion.
		/// </summary>
		public bool CanDelete => IsEditModel && !(UserId == User.Current.Id);

		public void Delete()
		{
			var msg = "Are you sure you want to delete this profile and all its data?";
			if (!IsConnected)
				msg += "\nYou are offline. Profile will be deleted locally and scheduled to delete online on next login.";

			// Repeats the CanDelete guard, so a direct call still can't remove the logged-in user.
			if (UserId == User.Current.Id) return;

			if (MessageBox.Show(msg, "Confirm deleting account", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				UserLogic.DeleteProfile(UserId, true);
				Close();
				User.Refresh();
				_events.PublishOnCurrentThread("BrowseLibrary");
			}
		}

		/// <summary>
		/// On a non-string value, Required only checks for null; AllowEmptyStrings matters only for
		/// strings.
		/// </summary>
		[Required(AllowEmptyStrings = false, ErrorMessage = "Height is required")]
	    public IDictionary<double, string> UserHeight { get; private set; }

		/// <summary>
		/// True when the form holds someone other than the logged-in user; several
		/// SetOptionalIfEqual attributes are keyed to it.
		/// </summary>
		public bool IsPlayerModel => !(UserId == User.Current.Id);

		private UnitSelectionViewModel _unitSelection;
		/// <summary>
		/// Created on first access, which happens in the constructor, and then shared by the
		/// labels, the Confirmed handler and ChangeUnits.
		/// </summary>
		public UnitSelectionViewModel UnitSelection => _unitSelection ?? (_unitSelection = new UnitSelectionViewModel());

		public void Register()
		{
			WaitFor(() =>
			{
				var userEntity = ExtendedMapper.Map<AddClientViewModel, User>(this);
				
				if (!IsEditModel)
				{ 
					// New profiles belong to the logged-in user.
					userEntity.OwnerId = User.Current.Id;
				    // The form closes and data reloads only after a successful add. The new
				    // player's Id is then found by matching Login among the reloaded Players, and
				    // if found it is stored as ShowClient temp data before the list refresh is
				    // published. A failed add leaves the form open.
				    if (UserLogic.AddPlayer(userEntity))
				    {
					    _events.PublishOnCurrentThread(new EventEntity
					    {
							MethodName = "Close",
							MethodParameters = new object[] {true, Id}
						});
						User.Refresh();
						var lastUserId = User.Current.Players.FirstOrDefault(x => x.Login == userEntity.Login)?.Id;
                        if (lastUserId != null)
                        {
                            SetTempData("ShowClient", lastUserId);
                            _events.PublishOnCurrentThread("RefreshClientList");
                        }
					}
				}
				else
				{
					// Edit mode needs the mapped entity to carry an OwnerId, since Value throws
					// InvalidOperationException when it is null.
					UserLogic.UpdatePlayer(userEntity, userEntity.OwnerId.Value);
					// Only edits of the logged-in user's own profile reload local data; when
					// online, the server copy is updated in a task that is not awaited, so the
					// save doesn't wait on it.
					if (UserId == User.Current.Id)
					{
						User.Refresh();
						if (IsConnected)
						{
							Task.Run(() => { UserLogic.UpdateUserOnServer(User.Current.Login); });
						}

					}
				}
			}, IsEditModel ? "Updating user information" : "Registering new user");
		}

		public void Close()
		{
			// Sends the same close message that a successful add sends, with this view model's Id.
			_events.PublishOnCurrentThread(new EventEntity
			{
				MethodName = "Close",
				MethodParameters = new object[]{true, Id}
			});
		}

		public IReadOnlyList<Gender> Gender { get; }
		public IReadOnlyList<LeftRight> ImpulseLeg { get; }
		public IReadOnlyList<LeftRight> Hand { get; }
		public IReadOnlyList<LeftRight> GolfLaterality { get; }
		/// <summary>
		/// Saving needs no stored errors, no running validation pass, and either no login or a
		/// login that is not a demo user.
		/// </summary>
		public bool CanRegister => !HasErrors && (!User.IsLoggedIn || !User.IsDemoUser) && ValidationsInProgress == 0;

		[EmailAddress(ErrorMessage = "Entered value is not correct email")]
		[Required(AllowEmptyStrings = false, ErrorMessage = "Email address is required")]
		public string Login
		{
			// Login holds the e-mail; once its attribute checks pass, a change also starts the
			// delayed duplicate lookup in _validateLogin.
			get { return _email; }
			set
			{
				_email = value;
				NotifyOfPropertyChange(nameof(Login));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings = false, ErrorMessage = "First name is required")]
		public string FirstName
		{
			get { return _firstName; }
			set
			{
				_firstName = value;
				NotifyOfPropertyChange(nameof(FirstName));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings = false, ErrorMessage = "Last name is required")]
		public string LastName
		{
			get { return _lastName;}
			set
			{
				_lastName = value;
				NotifyOfPropertyChange(nameof(LastName));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[MinLength(10, ErrorMessage = "Address must be at least 10 characters long.")]
		[SetOptionalIfEqual(PropertyName = nameof(IsPlayerModel), Value = true)]
		public string Address
		{
			get { return _address;}
			set
			{
				// Empty text becomes null because MinLength accepts null while an empty string
				// fails MinLength(10), so a cleared field reads as not entered.
				_address = value == string.Empty ? null : value;
				NotifyOfPropertyChange(nameof(Address));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[SetOptionalIfEqual(PropertyName = nameof(IsPlayerModel), Value = true)]
		[Phone(ErrorMessage = "Entered value is not a valid phone number format")]
		public string Phone
		{
			get { return _phone; }
			set
			{
				_phone = value == string.Empty ? null : value;
				NotifyOfPropertyChange(nameof(Phone));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings = false, ErrorMessage = "Gender is required")]
		public Gender? SelectedGender
		{
			get { return _gender; }
			set
			{
				_gender = value;
				NotifyOfPropertyChange(nameof(SelectedGender));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[SetOptionalIfEqual(PropertyName = nameof(IsPlayerModel), Value = true)]
		public DateTime? Birthday
		{
			get { return _birthday; }
			set
			{
				_birthday = value;
				NotifyOfPropertyChange(nameof(Birthday));
				NotifyOfPropertyChange(nameof(BirthdateString));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		public string BirthdateString => Birthday?.ToString(UnitSelection.SelectedDateExample.Key, System.Globalization.CultureInfo.InvariantCulture);

		/// <summary>
		/// Range starts at double.Epsilon, so 0 and negative values fail and any positive value
		/// passes; Range lets null through, so Required is what catches an empty field.
		/// </summary>
		[Range(double.Epsilon, double.MaxValue, ErrorMessage = "Height must be greater than 0")]
		[Required(AllowEmptyStrings = false, ErrorMessage = "Height is required")]
		public double? Height
		{
			get { return _height; }
			set
			{
				_height = value;
				NotifyOfPropertyChange(nameof(Height));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Range(double.Epsilon, double.MaxValue, ErrorMessage = "Weight must be greater than 0")]
		[Required(AllowEmptyStrings = false, ErrorMessage = "Weight is required")]
		public double? Weight
		{
			get { return _weight; }
			set
			{
				_weight = value;
				NotifyOfPropertyChange(nameof(Weight));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings = false, ErrorMessage = "Impulse leg is required")]
		public LeftRight? SelectedImpulseLeg
		{
			get { return _leg; }
			set
			{
				_leg = value;
				NotifyOfPropertyChange(nameof(SelectedImpulseLeg));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings = false, ErrorMessage = "Handedness is required")]
		public LeftRight? SelectedHand
		{
			get { return _hand; }
			set
			{
				_hand = value;
				NotifyOfPropertyChange(nameof(SelectedHand));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings = false, ErrorMessage = "Golf laterality is required")]
		public LeftRight? SelectedGolfLaterality
		{
			get { return _lat; }
			set
			{
				_lat = value;
				NotifyOfPropertyChange(nameof(SelectedGolfLaterality));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Range(double.Epsilon, double.MaxValue, ErrorMessage = "Shoe size must be greater than 0")]
		[Required(AllowEmptyStrings = false, ErrorMessage = "Shoe size is required")]
		public double? ShoeSize
		{
			get { return _shoeSize; }
			set
			{
				_shoeSize = value;
				NotifyOfPropertyChange(nameof(ShoeSize));
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		#region INotifyDataErrorInfo

		/// <summary>
		/// Raised only from _addErrors, once per property stored.
		/// </summary>
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		/// <summary>
		/// Framework and bookkeeping notifications that must not start validation.
		/// </summary>
		private readonly string[] _skip =
		{ nameof(Parent), nameof(IsInitialized), nameof(IsActive), nameof(ValidationsInProgress), nameof(CanRegister) };

		/// <summary>
		/// An empty list means the property was checked and passed; a missing key means no pass has
		/// stored anything for it.
		/// </summary>
		private ConcurrentDictionary<string, List<string>> _errors = new ConcurrentDictionary<string, List<string>>();
		/// <summary>
		/// Replaced on every Login check, so a lookup that is still waiting can tell that a newer
		/// entry has started.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSorce = new CancellationTokenSource();

		public IEnumerable GetErrors(string propertyName)
		{
			List<string> errorsForName;
			// Gives null for a name with no entry.
			_errors.TryGetValue(propertyName, out errorsForName);
			return errorsForName;
		}

		/// <summary>
		/// Counts only non-empty lists, so entries left empty by a passing check don't block
		/// saving.
		/// </summary>
		public bool HasErrors => _errors.Any(kv => kv.Value?.Count > 0);

		/// <summary>
		/// Makes the per-property and whole-object passes, which run on pool threads, run one at a
		/// time.
		/// </summary>
		private object _lock = new object();

		private int _validationsInProgress;
		/// <summary>
		/// Each pass raises this while it runs and lowers it when done, always under _lock; the
		/// setter raises CanRegister so saving follows every change.
		/// </summary>
		private int ValidationsInProgress
		{
			get { return _validationsInProgress; }
			set
			{
				_validationsInProgress = value;
				NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		/// <summary>
		/// Birthdays on or before this date fail: 1900-01-01 is rejected, 1900-01-02 passes.
		/// </summary>
		private static readonly DateTime _minBirthdate = new DateTime(1900, 1, 1);

		/// <summary>
		/// Password feedback flags and messages; each setter only stores the value and raises its
		/// own change.
		/// </summary>
		public bool PasswordHasError
		{
			get
			{
				return _passwordHasError;
			}
			set
			{
				_passwordHasError = value;
				NotifyOfPropertyChange(nameof(PasswordHasError));
			}
		}

		public string PasswordError
		{
			get
			{
				return _passwordError;
			}
			set
			{
				_passwordError = value;
				NotifyOfPropertyChange(nameof(PasswordError));
			}
		}

		public bool PasswordConfirmationHasError
		{
			get
			{
				return _passwordConfirmationHasError;
			}
			set
			{
				_passwordConfirmationHasError = value;
				NotifyOfPropertyChange(nameof(PasswordConfirmationHasError));
			}
		}

		public string PasswordConfirmationError
		{
			get
			{
				return _passwordConfirmationError;
			}
			set
			{
				_passwordConfirmationError = value;
				NotifyOfPropertyChange(nameof(PasswordConfirmationError));
			}
		}

		private void ValidatePropertyAsync(string propName, bool go = true)
		{
			// Attribute results come first, and the Login lookup starts only if they are empty.
			// The results are then stored, and Birthday adds its range messages to the same list
			// and stores it again. A blank name returns before the counter moves, which keeps the
			// counter balanced.
			Task.Run(() =>
			{
				lock (_lock)
				{
					if (string.IsNullOrWhiteSpace(propName)) return;
					ValidationsInProgress++;

					var results = _validatePropertyCore(propName);

					_validateLogin(propName, results);
					_addErrors(propName, results);

					_validateBirthdate(propName, results);

					ValidationsInProgress--;
				}
			});
		}

		private void _validateBirthdate(string propName, List<ValidationResult> validationResults)
		{
			// A null Birthday makes both lifted comparisons false, so only attribute results
			// remain; a date of tomorrow adds the future message.
			if (propName == nameof(Birthday))
			{
				if (Birthday > DateTime.Today)
				{
					validationResults.Add(new ValidationResult("Cannot set birthdate in the future", new [] {propName}));
				}

				if (Birthday <= _minBirthdate)
				{
					validationResults.Add(new ValidationResult("Birthdate must be after 01.01.1900", new[] { propName }));
				}

				_addErrors(propName, validationResults);
			}
		}

		private List<ValidationResult> _validatePropertyCore(string propName)
		{
			var validationContext = new ValidationContext(this) { MemberName = propName };
			var validationResults = new List<ValidationResult>();
			// Reads the property's current value by reflection, and MemberName limits the check to
			// that property's own attributes.
			Validator.TryValidateProperty(GetType().GetProperty(propName).GetValue(this), validationContext, validationResults);

			return validationResults;
		}

		private void _validateLogin(string propName, List<ValidationResult> validationResults)
		{
			if (propName == nameof(Login) && validationResults.Count == 0)
			{
				// Cancelling the old source marks any lookup still sleeping as stale: if two
				// addresses are typed within 400 ms, the first lookup sees cancellation after its
				// sleep and skips PlayerExists.
				_cancellationTokenSorce.Cancel();
				_cancellationTokenSorce = new CancellationTokenSource();
				var token = _cancellationTokenSorce.Token;

				// Counted here, under the caller's lock, so CanRegister stays false while the
				// lookup waits.
				ValidationsInProgress++;
				Task.Run(() =>
				{
					Thread.Sleep(400); //Wait before searching again if user entered new value

					// A matching Login counts as a duplicate only when it belongs to a profile
					// other than the one being edited, so saving an edit with an unchanged e-mail
					// passes.
					var exists = !token.IsCancellationRequested 
					             && UserLogic.PlayerExists(Login, User.Current.Id) && UserId != UserLogic.GetPlayer(Login, User.Current.Id).Id;
					if (exists)
					{
						// The message joins the attribute results already stored, and the whole
						// entry is replaced.
						validationResults.Add(new ValidationResult("Account or profile with this email already exists", new[] { propName }));
						_addErrors(propName, validationResults);
					}
					lock (_lock) ValidationsInProgress--;
				});
			}
		}

		private void _addErrors(string propName, List<ValidationResult> validationResults)
		{
			// Replaces rather than merges, so the latest pass wins; a passing result stores an
			// empty list.
			if (_errors.ContainsKey(propName))
			{
				List<string> e;
				_errors.TryRemove(propName, out e);
			}
			_errors.TryAdd(propName, validationResults.Select(x => x.ErrorMessage).ToList());

			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propName));
		}

		private string _passwordConfirmationError;
		private string _passwordError;
		private bool _passwordConfirmationHasError;
		private bool _passwordHasError;

		private void Validate()
		{
			Task.Run(() =>
			{
				lock (_lock)
				{
					ValidationsInProgress++;
					var validationContext = new ValidationContext(this, null, null);
					var validationResults = new List<ValidationResult>();
					// With validateAllProperties set to true, every property attribute is checked,
					// not just Required.
					Validator.TryValidateObject(this, validationContext, validationResults, true);

					// Entries for properties that no longer produce any result are dropped.
					foreach (var kv in _errors.ToList())
					{
						// Birthday and Login keep what their own passes found: the birthdate range
						// rules and the duplicate e-mail lookup are no attributes, so this pass lacks them.
						if (kv.Key != nameof(Birthday) && kv.Key != nameof(Login) && validationResults.All(r => r.MemberNames.All(m => m != kv.Key)))
						{
							List<string> e;
							_errors.TryRemove(kv.Key, out e);
						}
					}

					// A result naming several members is split into one per member and grouped by
					// name, so each property gets its own list; results naming no member yield
					// nothing and are not stored.
					foreach (var grp in validationResults.SelectMany(x => x.MemberNames.Select(y => new ValidationResult(x.ErrorMessage, new[] { y }))).GroupBy(x => x.MemberNames.FirstOrDefault()))
					{
						var errors = grp.Select(r => r.ErrorMessage).ToList();

						// Entries are replaced as in _addErrors, but this pass raises no
						// ErrorsChanged.
						if (_errors.ContainsKey(grp.Key))
						{
							List<string> e;
							_errors.TryRemove(grp.Key, out e);
						}
						_errors.TryAdd(grp.Key, errors);
					}
						
					ValidationsInProgress--;
				}
			});
		}
		#endregion
	}
}
