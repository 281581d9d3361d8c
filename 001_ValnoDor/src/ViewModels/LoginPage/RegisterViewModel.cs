/*
 * Backs a registration form: it holds the entered user fields, checks them against their data
 * annotation attributes plus extra birthdate and password rules, and creates the account when all
 * checks pass. Every property change not listed in _skip starts two background checks on the
 * thread pool, one for that property alone and one for the whole object. Both run under the same
 * lock, write into the shared _errors dictionary, and raise or lower the ValidationsInProgress
 * counter. CanRegister combines that dictionary with the counter, and Register awaits a final
 * whole-object pass before mapping the view model to a user and storing it with the unit and date
 * settings chosen in UnitSelection.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ValnoDor.ApplicationLogic.Mapping;
using ValnoDor.Models.Entities;
using ValnoDor.Models.Helpers;
using ValnoDor.ViewModels.Shared.Controls;
using static ValnoDor.Models.Helpers.HelpersExt;

namespace ValnoDor.ViewModels.LoginPage
{
	public class RegisterViewModel : CoreViewModel, INotifyDataErrorInfo
	{
		//properties

		private static DateTime _minBirthdate = new DateTime(1900, 1, 1);

		#region Lists

		/// <summary>
		/// Lists every Gender value except Unspecified, so the user must pick a real value for
		/// SelectedGender to pass its Required check.
		/// </summary>
		public IReadOnlyList<Gender> Gender { get; }

		/// <summary>
		/// Each LeftRight list omits Unknown for the same reason, leaving only real sides to choose
		/// from.
		/// </summary>
		public IReadOnlyList<LeftRight> ImpulseLeg { get; }
		public IReadOnlyList<LeftRight> Hand { get; }
		public IReadOnlyList<LeftRight> GolfLaterality { get; }

		public IReadOnlyList<ITooltipped<string>> PhoneCode { get; }

		/// <summary>
		/// Choosing an entry copies its key into Height, so the Height attributes, not this pair,
		/// decide whether the height is valid.
		/// </summary>
		public KeyValuePair<double, string> SelectedUserHeight
		{
			get => _selectedUserHeight;
			set
			{
				_selectedUserHeight = value;
				Height = value.Key;
			}
		}

		[Required(AllowEmptyStrings = false, ErrorMessage = "Height is required")]
		public IDictionary<double, string> UserHeight { get; private set; }

	    #endregion

        //fields
		private readonly string[] _skip = new string[]
		{
			"Parent", "IsInitialized", "IsActive",
			nameof( ValidationsInProgress ), nameof( CanRegister )
		};

		/// <summary>
		/// Maps a property name to its current error messages; an empty list means the property was
		/// checked and passed, and HasErrors ignores it.
		/// </summary>
		private ConcurrentDictionary<string, List<string>> _errors =
			new ConcurrentDictionary<string, List<string>>();

		private CancellationTokenSource _cancellationTokenSorce = new CancellationTokenSource();
		/// <summary>
		/// Serialises every validation pass, so single-property and whole-object checks never write
		/// _errors or the counter at the same time.
		/// </summary>
		private object _lock = new object();
		private int _validationsInProgress;

		private bool _passwordConfirmationHasError;

		private string _passwordConfirmationError;
		private string _passwordError;
		private bool _passwordHasError;
		private UnitSelectionViewModel _unitSelection;


		#region UnitSelection

		/// <summary>
		/// Created on first use; the constructor reaches it first to subscribe to Confirmed, so the
		/// popup and this view model share one instance.
		/// </summary>
		public UnitSelectionViewModel UnitSelection => _unitSelection ?? (_unitSelection = new UnitSelectionViewModel());

		#endregion

		private string _password;
		private string _passwordConfirmation;
		private string _firstName;
		private DateTime? _birthday;
		private UnitsSystemsConverter _heightProvider;
		private Gender? _gender;
		private ITooltipped<string> _selectedPhoneCode;
		private string _phone;
		private string _lastName;
		private string _email;
		private double? _height;
		private double? _weight;
		private double? _shoeSize;
		private LeftRight? _lat;
		private LeftRight? _hand;
		private LeftRight? _leg;
		private string _address;
		private KeyValuePair<double, string> _selectedUserHeight;
		//methods

		public RegisterViewModel() : base(false)
		{
	        // Starts with metric heights; the Confirmed handler below may switch the list to
	        // imperial later.
	        _heightProvider = new UnitsSystemsConverter();
                UserHeight = _heightProvider.GetMetricHeights();

		    UnitSelection.Confirmed += (s, _) =>
		                               {
		                                   NotifyOfPropertyChange( nameof( SelectedUnitsString ) );
		                                   NotifyOfPropertyChange( nameof( ShoeSizeTag ) );
		                                   NotifyOfPropertyChange( nameof( WeightTag ) );
                                           // Any distance unit other than Inches falls back to the
                                           // metric height list.
                                           if(UnitSelection.DistanceUnitProfile == DistanceUnit.Inches)
		                                   {
		                                       UserHeight = _heightProvider.GetImperialHeights();
                                          }
		                                   else
		                                   {
                                               UserHeight = _heightProvider.GetMetricHeights();
                                            }
                                           NotifyOfPropertyChange(nameof(BirthdateString));
		                                   // Raising this notification also runs the
		                                   // PropertyChanged handler below, so UserHeight is
		                                   // checked again against its Required attribute.
		                                   NotifyOfPropertyChange( nameof( UserHeight ) );
                                    };

		    // The enum member is fully qualified because, inside this class, the bare name Gender
		    // in an expression means the list property.
		    Gender = Enum.GetValues( typeof( Gender ) ).Cast<Gender>().Where( x => x != Models.Entities.Gender.Unspecified ).ToList();
		    ImpulseLeg = Enum.GetValues( typeof( LeftRight ) ).Cast<LeftRight>()
		                     .Where( x => x != LeftRight.Unknown ).ToList();
		    Hand = Enum.GetValues( typeof( LeftRight ) ).Cast<LeftRight>().Where( x => x != LeftRight.Unknown ).ToList();
		    GolfLaterality = Enum.GetValues( typeof( LeftRight ) ).Cast<LeftRight>().Where( x => x != LeftRight.Unknown )
		                         .ToList();

		    PhoneCode = IoC.Get<PhoneCodes>().AllPhoneCodes;

		    // Each change not named in _skip starts one property check and one whole-object check;
		    // the Validate task is not awaited here. The skip list matters: both checks change
		    // ValidationsInProgress, whose setter notifies CanRegister, so without skipping those
		    // names each check would start more checks without end.
		    PropertyChanged += ( s, e ) =>
		                       {
		                           if( _skip.Any( x => x == e.PropertyName ) )
		                           {
		                               return;
		                           }

		                           // Notifications with a blank name return early inside
		                           // ValidatePropertyAsync but still start the whole-object pass.
		                           ValidatePropertyAsync(e.PropertyName); Validate();
		                       };
		}

		public void ChangeUnits()
		{
			// Shows the shared UnitSelection, so confirming in the popup runs the Confirmed
			// handler set in the constructor.
			var popup = new PopupViewModel<UnitSelectionViewModel>( "Select units", canEscape: true, content: UnitSelection );
			popup.Show();
		}

		
		public string SelectedUnitsString =>
			$"Units: {UnitSelection.ForceUnitProfile.GetDescription()}, {UnitSelection.DistanceUnitProfile.GetDescription()}, " +
			$"{UnitSelection.ShoeSizeUnitProfile.GetDescription()}";

        
        public string WeightTag => $"Weight ({UnitSelection.ForceUnitProfile.GetDescription()})";

        
        public string ShoeSizeTag => $"Shoe Size ({UnitSelection.ShoeSizeUnitProfile.GetDescription()})";

		/// <summary>
		/// Awaiting Validate first means CanRegister reads errors from a full pass, including
		/// properties the user never touched.
		/// </summary>
		public async void Register()
		{
			await Validate();
			if( !CanRegister )
			{
				return;
			}
			
			WaitFor( () =>
			         {
				         // An existing account for the entered login shows a message and stops
				         // here, before any mapping or saving.
				         if( UserLogic.AccountExists( Login ) )
				         {
					         System.Windows.MessageBox.Show( "Account or profile with this email already exists." );

					         return;
				         }

				         // Maps this view model to a User; the user's Id is then used to look up
				         // or create that user's settings.
				         var user = this.Map<RegisterViewModel, User>();
				         if( UserLogic.AddAccount( user ) )
				         {
					         var localSettings = UserSettingsLogic.GetOrCreateForUser( user.Id );

					         // Stores the three unit choices from the form and passes back the
					         // chart distance and force units already held in the settings.
					         UserSettingsLogic.UpdateUnitSettings(localSettings.Id, UnitSelection.DistanceUnitProfile, UnitSelection.ForceUnitProfile, UnitSelection.ShoeSizeUnitProfile, localSettings.ChartsUnits.DistanceUnit, localSettings.ChartsUnits.ForceUnit );

                             // The keys of the selected date and time examples are what get stored
                             // as the user's formats.
                             UserSettingsLogic.UpdateDateTimeFormats(localSettings.Id, UnitSelection.SelectedDateExample.Key, UnitSelection.SelectedTimeExample.Key );
                             // Returns to the login page only when AddAccount reports success.
                             _events.PublishOnCurrentThread( "ShowLoginPage" );
				         }
			         }, "Registering new user" );
		}

		public void ShowLoginPage()
		{
			_events.PublishOnCurrentThread( "ShowLoginPage" );
		}

		/// <summary>
		/// True only when no property holds an error message and no validation pass is still
		/// running.
		/// </summary>
		public bool CanRegister
		{
			get { return !HasErrors && ValidationsInProgress == 0; }
		}

		#region INotifyDataErrorInfo members

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		/// <summary>
		/// Returns null for a property that has never been checked, since TryGetValue leaves the
		/// list at its default.
		/// </summary>
		public IEnumerable GetErrors( string propertyName )
		{
			_errors.TryGetValue( propertyName, out var errorsForName );
			return errorsForName;
		}

		public bool HasErrors => _errors.Any( kv => kv.Value?.Count > 0 );

		#endregion

		/// <summary>
		/// Counts running validation passes; each change notifies CanRegister so bound controls
		/// refresh while checks start and finish.
		/// </summary>
		private int ValidationsInProgress
		{
			get { return _validationsInProgress; }
			set
			{
				_validationsInProgress = value;
				NotifyOfPropertyChange( nameof( CanRegister ) );
			}
		}

		#region Errors

		/// <summary>
		/// Password errors are also copied into these plain properties, each holding the first
		/// message, alongside the standard error lookup.
		/// </summary>
		public bool PasswordHasError
		{
			get { return _passwordHasError; }
			set
			{
				_passwordHasError = value;
				NotifyOfPropertyChange();
			}
		}

		public string PasswordError
		{
			get { return _passwordError; }
			set
			{
				_passwordError = value;
				NotifyOfPropertyChange();
			}
		}

		public bool PasswordConfirmationHasError
		{
			get { return _passwordConfirmationHasError; }
			set
			{
				_passwordConfirmationHasError = value;
				NotifyOfPropertyChange();
			}
		}

		public string PasswordConfirmationError
		{
			get { return _passwordConfirmationError; }
			set
			{
				_passwordConfirmationError = value;
				NotifyOfPropertyChange();
			}
		}

		#endregion

		/// <summary>
		/// Queues the work on the thread pool and returns at once. Inside the lock the order is
		/// fixed: attribute checks, storing them, mirroring password errors, then the extra
		/// birthdate rules, which add to the same list and store it again. The go flag lets a
		/// password check start one check of its partner field, which runs with go false so the two
		/// never keep queuing each other.
		/// </summary>
		private void ValidatePropertyAsync( string propName, bool go = true )
		{
			Task.Run( () =>
			          {
				          lock( _lock )
				          {
					          if( string.IsNullOrWhiteSpace( propName ) )
					          {
						          return;
					          }

					          ValidationsInProgress += 1;
					          var validationResults = _validatePropertyCore( propName );

					          _addErrors( propName, validationResults );
					          _validatePassword( propName, go, validationResults );
					          _validateBirthdate( propName, validationResults );
					          ValidationsInProgress -= 1;
				          }
			          } );
		}

		/// <summary>
		/// The date rules add to the list that already holds the attribute results, so the stored
		/// entry holds both kinds of message. A null Birthday fails neither comparison (lifted
		/// comparisons with null are false) and shows only the Required message; a date of exactly
		/// 1 January 1900 fails the minimum rule because the test is less than or equal.
		/// </summary>
		private void _validateBirthdate( string propName, List<ValidationResult> validationResults )
		{
			//specific validators
			if( propName == nameof( Birthday ) )
			{
				if( Birthday > DateTime.Today )
				{
					validationResults.Add(
						new ValidationResult( "Cannot set birthdate in the future", new[]
						                                                            {
							                                                            propName
						                                                            } ) );
				}

				if( Birthday <= _minBirthdate )
				{
					validationResults.Add(
						new ValidationResult( "Birthdate must be after 01.01.1900", new[]
						                                                            {
							                                                            propName
						                                                            } ) );
				}

				_addErrors( propName, validationResults );
			}
		}

		/// <summary>
		/// MemberName tells the validator which property's attributes to apply, and passing this as
		/// the instance lets Compare read Password when PasswordConfirmation is checked.
		/// </summary>
		private List<ValidationResult> _validatePropertyCore( string propName )
		{
			var context = new ValidationContext( this )
			              {
				              MemberName = propName
			              };


			var validationResults = new List<ValidationResult>();
			Validator.TryValidateProperty(
				GetType().GetProperty( propName ).GetValue( this ), context, validationResults );
			return validationResults;
		}

		/// <summary>
		/// Checking Password also queues a check of PasswordConfirmation, so a match message
		/// updates when either field changes.
		/// </summary>
		private void _validatePassword( string propName, bool go, List<ValidationResult> validationResults )
		{
			if( propName == nameof( Password ) )
			{
				PasswordHasError = validationResults.Count > 0;
				PasswordError = validationResults.FirstOrDefault()?.ErrorMessage;
				if( go )
				{
					ValidatePropertyAsync( nameof( PasswordConfirmation ), false );
				}
			}

			if( propName == nameof( PasswordConfirmation ) )
			{
				PasswordConfirmationHasError = validationResults.Count > 0;
				PasswordConfirmationError = validationResults.FirstOrDefault()?.ErrorMessage;
				if( go )
				{
					ValidatePropertyAsync( nameof( Password ), false );
				}
			}
		}

		/// <summary>
		/// The whole entry is replaced, even with an empty list, and ErrorsChanged is raised from
		/// the pool thread running the check so bound views ask GetErrors again.
		/// </summary>
		private void
			_addErrors( string propName, List<ValidationResult> validationResults )
		{
			if( _errors.ContainsKey( propName ) )
			{
				_errors.TryRemove( propName, out _ );
			}

			_errors.TryAdd( propName, validationResults.Select( x => x.ErrorMessage ).ToList() );

			ErrorsChanged?.Invoke( this, new DataErrorsChangedEventArgs( propName ) );
		}

		/// <summary>
		/// Whole-object pass: validateAllProperties set to true runs every attribute such as Range,
		/// MinLength and EmailAddress, not only Required. Entries are replaced here without raising
		/// ErrorsChanged; the result is read through HasErrors and CanRegister.
		/// </summary>
		private Task Validate()
		{
			return Task.Run( () =>
			                 {
				                 lock( _lock )
				                 {
					                 ValidationsInProgress += 1;
					                 var context =
						                 new ValidationContext( this, serviceProvider: null, items: null );
					                 var validationResults = new List<ValidationResult>();
					                 Validator.TryValidateObject( this, context, validationResults, true );

					                 foreach( var kv in _errors.ToList() )
					                 {
						                 // A key with no result in this pass is dropped entirely, except Birthday: its own
						                 // pass also holds the date rules that this pass lacks.
						                 if( kv.Key != nameof( Birthday ) && validationResults.All( r => r.MemberNames.All( m => m != kv.Key ) ) )
						                 {
							                 _errors.TryRemove( kv.Key, out _ );
						                 }
					                 }

					                 // Splits each result into one result per member name, then
					                 // groups them by that name. For example, a result naming
					                 // Password and PasswordConfirmation adds its message to both
					                 // entries.
					                 foreach( var prop in validationResults.SelectMany( x => x.MemberNames.Select( y =>
							                                                                        new ValidationResult(
								                                                                        x.ErrorMessage,
								                                                                        new[] { y } ) ) )
					                                                       .GroupBy( x => x.MemberNames.FirstOrDefault() ) )
					                 {
						                 var newE = prop.Select( r => r.ErrorMessage ).ToList();

						                 if( _errors.ContainsKey( prop.Key ) )
						                 {
							                 _errors.TryRemove( prop.Key, out _ );
						                 }

						                 // Only properties that failed in this pass get a new
						                 // entry; properties that passed keep whatever an earlier
						                 // single-property check stored.
						                 _errors.TryAdd( prop.Key, newE );
					                 }

					                 ValidationsInProgress -= 1;
				                 }
			                 } );
		}

        #region Notify properties

        /// <summary>
        /// Each setter below also notifies CanRegister; that name is in _skip, so only the
        /// property's own notification starts validation.
        /// </summary>
        [Required(AllowEmptyStrings =false, ErrorMessage = "Email address is required")]
        [EmailAddress(ErrorMessage = "Entered value is not correct email")]
        public string Login
		{
			get { return _email; }
			set
			{
				_email = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		/// <summary>
		/// Both length limits apply together, so a stored password has 5 to 255 characters.
		/// </summary>
		[Required(AllowEmptyStrings =false, ErrorMessage = "Password is required")]
		[DataType(DataType.Password)]
		[MaxLength(255, ErrorMessage = "Password must be up to 255 characters long")]
		[MinLength(5, ErrorMessage = "Password must be at least 5 characters long")]
		public string Password
		{
			get { return _password; }
			set
			{
				_password = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		/// <summary>
		/// Compare fails whenever this value differs from Password, so the same message comes back
		/// after either field changes.
		/// </summary>
		[Required(AllowEmptyStrings =false, ErrorMessage = "Password confirmation is required")]
		[Compare( nameof( Password ), ErrorMessage = "Passwords must match" )]
		public string PasswordConfirmation
		{
			get { return _passwordConfirmation; }
			set
			{
				_passwordConfirmation = value;
				NotifyOfPropertyChange();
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
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

        [Required(AllowEmptyStrings = false, ErrorMessage = "Last name is required")]
        public string LastName
		{
			get { return _lastName; }
			set
			{
				_lastName = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		/// <summary>
		/// MinLength counts characters, so an address of 9 characters fails even when it is not
		/// empty.
		/// </summary>
		[Required(AllowEmptyStrings =false, ErrorMessage = "Address is required")]
		[MinLength(10, ErrorMessage = "Address must be at least 10 characters long.")]
        public string Address
		{
			get { return _address; }
			set
			{
				_address = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		/// <summary>
		/// Phone checks only the format; a null value passes it and is caught by Required.
		/// </summary>
		[Phone(ErrorMessage = "Entered value is not a valid phone number format")]
		[Required(AllowEmptyStrings =false, ErrorMessage = "Phone number is required")]
		public string Phone
		{
			get { return _phone; }
			set
			{
				_phone = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings =false, ErrorMessage = "Gender is required")]
		public Gender? SelectedGender
		{
			get { return _gender; }
			set
			{
				_gender = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings =false, ErrorMessage = "Phone code is required")]
		public ITooltipped<string> SelectedPhoneCode
		{
			get { return _selectedPhoneCode; }
			set
			{
				_selectedPhoneCode = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

        /// <summary>
        /// Formats with the key of the selected date example under the invariant culture and gives
        /// null when no birthday is set.
        /// </summary>
        public string BirthdateString => Birthday?.ToString(UnitSelection.SelectedDateExample.Key, CultureInfo.InvariantCulture);
		[Required(AllowEmptyStrings =false, ErrorMessage = "Birthdate is required.")]
		public DateTime? Birthday
		{
			get { return _birthday; }
			set
			{
				_birthday = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(BirthdateString));
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}
		

		/// <summary>
		/// double.Epsilon is the smallest positive double, so zero and negative heights fail while
		/// any positive value passes; Range lets null through, which Required then rejects.
		/// </summary>
		[Range(double.Epsilon, double.MaxValue, ErrorMessage = "Height must be greater than 0")]
		[Required(AllowEmptyStrings =false, ErrorMessage = "Height is required")]
		public double? Height
		{
			get { return _height; }
			set
			{
				_height = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		/// <summary>
		/// Same bounds as Height: 0 fails and 0.5 passes, while a null weight is left to Required.
		/// </summary>
		[Range(double.Epsilon, double.MaxValue, ErrorMessage = "Weight must be greater than 0")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Weight is required")]
        public double? Weight
		{
			get { return _weight; }
			set
			{
				_weight = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings =false, ErrorMessage = "Impulse leg is required")]
		public LeftRight? SelectedImpulseLeg
		{
			get { return _leg; }
			set
			{
				_leg = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings =false, ErrorMessage = "Handedness is required")]
		public LeftRight? SelectedHand
		{
			get { return _hand; }
			set
			{
				_hand = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		[Required(AllowEmptyStrings =false, ErrorMessage = "Golf laterality is required")]
		public LeftRight? SelectedGolfLaterality
		{
			get { return _lat; }
			set
			{
				_lat = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}

		/// <summary>
		/// Shoe size uses the same positive-only bound; its unit label comes from ShoeSizeTag, not
		/// from this value.
		/// </summary>
		[Range(double.Epsilon, double.MaxValue, ErrorMessage = "Shoe size must be greater than 0")]
		[Required(AllowEmptyStrings =false, ErrorMessage = "Shoe size is required")]
		public double? ShoeSize
		{
			get { return _shoeSize; }
			set
			{
				_shoeSize = value;
				NotifyOfPropertyChange();
			    NotifyOfPropertyChange(nameof(CanRegister));
			}
		}
        #endregion
    }
}
