using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Win32;
using Nelibur.ObjectMapper;
using ValnoDor.Models;
using ValnoDor.Models.CALDAVIKApi;
using Caliburn.Micro;
using Nelibur.ObjectMapper.Bindings;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.Models.Entities;
using ValnoDor.Models.Helpers;
using User = ValnoDor.Models.Entities.User;

namespace ValnoDor.ApplicationLogic.Mapping
{
    /// <summary>
    /// TinyMapper copies matching properties, then an optional IMappable exported for the type pair
    /// converts the rest. MapBase skips that second step.
    /// </summary>
    public static class ExtendedMapper
    {
        public static TTarget Map<TSource, TTarget>(this TSource source) where TTarget : class
        {
            var target = TinyMapper.Map<TSource, TTarget>(source);

            var binding = GetExtendedBinding<TSource, TTarget>();

            // Runs after TinyMapper so the binding's values overwrite copied ones.
            binding?.Map(source, target);

            return target;
        }

        public static TTarget Map<TSource, TTarget>(TSource source, TTarget target) where TTarget : class
        {
            // The binding writes to the instance TinyMapper returns.
            var target2 = TinyMapper.Map(source, target);

            var binding = GetExtendedBinding<TSource, TTarget>();
            binding?.Map(source, target2);
            
            return target2;
        }

        public static TTarget Map<TSource, TTarget>(TSource source, Action<TSource, TTarget> action) where TTarget : class
        {
            var target = TinyMapper.Map<TTarget>(source);
            
            var binding = GetExtendedBinding<TSource, TTarget>();

            binding?.Map(source, target);

            // The caller's action runs last and can override both earlier steps.
            action?.Invoke(source, target);

            return target;
        }

        public static TTarget Map<TSource, TTarget>(TSource source, TTarget target, Action<TSource, TTarget> action) where TTarget : class
        {
            var target2 = TinyMapper.Map(source, target);
            
            var binding = GetExtendedBinding<TSource, TTarget>();
            binding?.Map(source, target2);
            
            action?.Invoke(source, target2);

            return target2;
        }

        public static TTarget MapBase<TSource, TTarget>(TSource source, Action<TSource, TTarget> action) where TTarget : class
        {
            var target = TinyMapper.Map<TTarget>(source);

            action?.Invoke(source, target);

            return target;
        }
        
        public static TTarget MapBase<TSource, TTarget>(TSource source, TTarget target) where TTarget : class
        {
            return TinyMapper.Map(source, target);
        }

        public static TTarget MapBase<TSource, TTarget>(TSource source) where TTarget : class
        {
            return TinyMapper.Map<TTarget>(source);
        }

        public static TTarget MapBase<TTarget>(this object source) where TTarget : class
        {
            return TinyMapper.Map<TTarget>(source);
        }

        static IMappable<TSource, TTarget> GetExtendedBinding<TSource, TTarget>() where TTarget : class
        {
            // A null result means there is no extra binding for this type pair.
            return IoC.Get<IMappable<TSource, TTarget>>("__allow__null__");
        }
    }

    [Export(typeof(IMappable<User, SignUpRequest>))]
    public class User_SignUpModel : IMappable<User, SignUpRequest>
    {
        public void Map(User source, SignUpRequest target)
        {
            if(target == null)
                target = new SignUpRequest();

            // The password is sent as the hex SHA-256 of its UTF-8 bytes. A null password throws
            // here.
            var passwordBytes = System.Text.Encoding.UTF8.GetBytes(source.Password);
            var sha = new System.Security.Cryptography.SHA256CryptoServiceProvider();
            target.Password = HexStringConverter.ByteArrayToString(sha.ComputeHash(passwordBytes));

            target.Gender = GenderExt.ToCore(source.Gender);
            // Plate serial numbers come from local settings, not from the user.
            target.ForcePlatesSerialNumber = IoC.Get<IUserSettingsLogic>().GetForcePlatesSerialNumbers();
        }
    }

    [Export(typeof(IMappable<User, UpdateAccountRequest>))]
    public class User_UpdateUserModel : IMappable<User, UpdateAccountRequest>
    {
        public void Map(User source, UpdateAccountRequest target)
        {
            if (target == null)
                target = new UpdateAccountRequest();

            target.Gender = GenderExt.ToCore(source.Gender);
            target.ForcePlatesSerialNumber = IoC.Get<IUserSettingsLogic>().GetForcePlatesSerialNumbers();
        }
    }

    [Export(typeof(IMappable<User, ViewModels.Shared.Controls.AddClientViewModel>))]
    public class User_AddClientViewModel : IMappable<User, ViewModels.Shared.Controls.AddClientViewModel>
    {
        public void Map(User source, ViewModels.Shared.Controls.AddClientViewModel target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            target.IsEditModel = true;

            var code = source.PhoneCode;
            // A stored code may lack the leading "+", so it is added before lookup and "1" finds
            // the same entry as "+1".
            code = !string.IsNullOrWhiteSpace(code) && !code.StartsWith("+") ? "+" + code : code;
            target.SelectedPhoneCode = IoC.Get<PhoneCodes>().Find(code);

            // Picks the height option whose key is closest to the user's height. A tie keeps the
            // earlier option, and an empty list throws.
            target.SelectedUserHeight = target.UserHeight.Aggregate((x, y) => Math.Abs(x.Key - source.Height) > Math.Abs(y.Key - source.Height) ? y : x);

            // 100 is used when no weight is set. The result is rounded to one decimal.
            target.Weight = (Math.Round(UnitsSystemsConverter.GetWeight(target.Weight ?? 100, target.UnitSelection.ForceUnitProfile), 1));

            target.UnitSelection.ShoeSizeUnitProfile = IoC.Get<AuthenticatableUser>().Settings.ProfileUnits.ShoeSizeUnit;
            // Converts the shoe size from the user's stored unit (0 when missing) to the profile
            // unit. Without a size, the default for the stored unit is converted. The male flag
            // selects the size scale.
            target.ShoeSize = (target.ShoeSize?.ConvertShoeSize(source.Gender == ValnoDor.Models.Entities.Gender.Male, source.ShoeSizeUnit ?? 0, target.UnitSelection.ShoeSizeUnitProfile)) ??
                              ((source.ShoeSizeUnit ?? 0).GetDefaultShoeSize()).ConvertShoeSize(source.Gender == ValnoDor.Models.Entities.Gender.Male, source.ShoeSizeUnit ?? 0, target.UnitSelection.ShoeSizeUnitProfile);
        }
    }

    [Export(typeof(IMappable<ViewModels.Shared.Controls.AddClientViewModel, User>))]
    public class AddClientViewModel_User : IMappable<ViewModels.Shared.Controls.AddClientViewModel, User>
    {
        public void Map(ViewModels.Shared.Controls.AddClientViewModel source, User target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            target.PhoneCode = source.SelectedPhoneCode?.Value ?? "";
            // An existing owner is kept. Only an unowned user gets the logged-in user's id.
            target.OwnerId =  target.OwnerId ?? IoC.Get<AuthenticatableUser>()?.Current?.Id;
            // Weight is stored in metric, with 100 used when blank.
            target.Weight = UnitsSystemsConverter.GetMetricWeight(source.Weight ?? 100, source.UnitSelection.ForceUnitProfile);
            target.ShoeSizeUnit = source.UnitSelection.ShoeSizeUnitProfile;
        }
    }

    [Export(typeof(IMappable<ViewModels.LoginPage.RegisterViewModel, User>))]
    public class RegisterViewModel_User : IMappable<ViewModels.LoginPage.RegisterViewModel, User>
    {
        public void Map(ViewModels.LoginPage.RegisterViewModel source, User target)
        {
            if(target == null)
                target = new User();

            target.Weight = UnitsSystemsConverter.GetMetricWeight(source.Weight ?? 100, source.UnitSelection.ForceUnitProfile);
            target.PhoneCode = source.SelectedPhoneCode?.Value ?? "";
            target.ShoeSizeUnit = source.UnitSelection.ShoeSizeUnitProfile;
        }
    }

    [Export(typeof(IMappable<AccountResult, User>))]
    public class Account_User : IMappable<AccountResult, User>
    {
        public void Map(AccountResult source, User target)
        {
            if (target == null)
                target = new User();

            // A missing birth date becomes 1 Jan 1900.
            target.Birthday = source?.Account?.BirthDate ?? new DateTime(1900, 1, 1);
            target.ValidationDateStart = source.ThreeDualForcePlates.ValidationDate;
            ExtendedMapper.Map<Account, User>(source.Account, target);

            // Set after the generic map so the converted gender replaces anything copied.
            target.Gender = GenderExt.ToBase(source.Account.Gender);

            // Serial numbers are saved only as an exact pair, one per plate.
            if (source?.Devices?.SerialNumbers?.Length == 2)
            {
                IoC.Get<IUserSettingsLogic>().SetForcePlatesSerialNumbers(source.Devices.SerialNumbers[0], source.Devices.SerialNumbers[1]);
            }
        }
    }

    [Export(typeof(IMappable<User, ViewModels.Library.Controls.UserDetailsViewModel>))]
    public class User_UserDetailsViewModel : IMappable<User, ViewModels.Library.Controls.UserDetailsViewModel>
    {
        public void Map(User source, ViewModels.Library.Controls.UserDetailsViewModel target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // Trim removes the separating space when the code or number is empty.
            target.Phone = (source.PhoneCode + " " + source.Phone).Trim();
        }
    }
    
    [Export(typeof(IMappable<User, ViewModels.Settings.LocalAccountModel>))]
    public class User_LocalAccountViewModel : IMappable<User, ViewModels.Settings.LocalAccountModel>
    {
        public void Map(User source, ViewModels.Settings.LocalAccountModel target)
        {
            if(target == null)
                target = new ViewModels.Settings.LocalAccountModel();

            target.FullName = source.FullName;
            target.Email = source.Login;

            // Unregistered accounts show no validation state or last login date.
            if (!source.IsRegistered)
            {
                target.Status = "Unregistered";
                return;
            }

            target.Status = source.IsValidated? $"Active, last login on {source.LastLoginDate:dd.MM.yyyy}": $"Inactive or expired";
        }
    }

    [Export(typeof(IMappable<User, PlayerAddOrUpdateRequest>))]
    public class User_PlayerProfileAddOrUpdateRequest : IMappable<User, PlayerAddOrUpdateRequest>
    {
        public void Map(User source, PlayerAddOrUpdateRequest target = null)
        {
            if(target == null)
                target = new PlayerAddOrUpdateRequest();

            target.Gender = GenderExt.ToCore(source.Gender);
            target.ImpulseLeg = LeftRightExt.ToCore(source.ImpulseLeg);
            target.Handedness = LeftRightExt.ToCore(source.Handedness);
            target.GolfLaterality = LeftRightExt.ToCore(source.GolfLaterality);
        }
    }
}
