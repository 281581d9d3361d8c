/*
 * Registers TinyMapper bindings that copy data between the service account and player types, the
 * local User entity, view models, archive types and shot-measurement types. Most pairs copy
 * same-named properties and only declare renames, nested sources or ignored members. Many pairs
 * are registered in both directions with mirrored renames, so a User round-trips through a view
 * model or request without losing Login, Birthday or the service ids. RegisterBindings has to run
 * before these pairs are mapped, or the renames and ignores do not apply.
 */
using Nelibur.ObjectMapper;
using Nelibur.ObjectMapper.Bindings;
using ValnoDor.Models.Archive;
using ValnoDor.Models.Entities;
using ValnoDor.Models.CALDAVIKApi;
using ValnoDor.ViewModels.LoginPage;
using ValnoDor.ViewModels.Library.Controls;
using ValnoDor.ViewModels.Replay.Controls;
using ValnoDor.ViewModels.Shared.Controls;
using SelviVel.Models.Measurement;

namespace ValnoDor.ApplicationLogic.Mapping
{
    public static class MapperBindings
    {
        public static void RegisterBindings()
        {
            
            #region API

            // Has no configuration, so only properties with matching names on Account and User are
            // copied.
            TinyMapper.Bind<Account, User>();

            TinyMapper.Bind<AccountResult, User>(cfg =>
            {
                cfg.Bind(src => src.Account.BirthDate, target => target.Birthday);
                // The service account id goes into CALDAVIKApiUserId. This keeps it apart from
                // CALDAVIKApiPlayerId, which comes from PlayerProfile.Id.
                cfg.Bind(src => src.AccountId, target => target.CALDAVIKApiUserId);
                cfg.Bind(src => src.ThreeDualForcePlates.ValidationDate, target => target.ValidationDateStart);
                // The account's player list is not copied onto the User.
                cfg.Ignore(src => src.Players);
            });

            // Email becomes the User's Login, and the profile Id goes into CALDAVIKApiPlayerId.
            TinyMapper.Bind<PlayerProfile, User>(cfg =>
            {
                cfg.Bind(src => src.Email, target => target.Login);
                cfg.Bind(src => src.BirthDate, target => target.Birthday);
                cfg.Bind(src => src.Id, target => target.CALDAVIKApiPlayerId);
                // These four members are skipped here. PlayerProfile_User sets them through
                // GenderExt and LeftRightExt.
                cfg.Ignore(src => src.Gender);
                cfg.Ignore(src => src.ImpulseLeg);
                cfg.Ignore(src => src.Handedness);
                cfg.Ignore(src => src.GolfLaterality);
            });

            // User.Login holds the email address. The SignUpRequest to User binding below renames
            // it back.
            TinyMapper.Bind<User, SignUpRequest>(cfg =>
            {
                cfg.Bind(src => src.Login, target => target.Email);
                cfg.Bind(src => src.Birthday, target => target.BirthDate);
            });

            // Only the birthday name differs. Every other same-named property is copied as is.
            TinyMapper.Bind<User, UpdateAccountRequest>(cfg =>
            {
                cfg.Bind(src => src.Birthday, target => target.BirthDate);
            });

            TinyMapper.Bind<SignUpRequest, User>(cfg =>
            {
                cfg.Bind(src => src.Email, target => target.Login);
                cfg.Bind(src => src.BirthDate, target => target.Birthday);
            });

            #endregion

            // Copies same-named properties from the local settings into the camera settings.
            TinyMapper.Bind<LocalSettings, NewCameraSettings>();

            #region ViewModel

            // Renames Id and the hand, leg, laterality and gender members to the view model's
            // UserId and Selected* properties. The binding below reverses each rename.
            TinyMapper.Bind<User, AddClientViewModel>(cfg =>
            {
                cfg.Bind(src => src.Id, target => target.UserId);
                cfg.Bind(src => src.Handedness, target => target.SelectedHand);
                cfg.Bind(src => src.ImpulseLeg, target => target.SelectedImpulseLeg);
                cfg.Bind(src => src.GolfLaterality, target => target.SelectedGolfLaterality);
                cfg.Bind(src => src.Gender, target => target.SelectedGender);
            });

            TinyMapper.Bind<AddClientViewModel, User>(cfg =>
            {
                cfg.Bind(src => src.UserId, target => target.Id);
                cfg.Bind(src => src.SelectedHand, target => target.Handedness);
                cfg.Bind(src => src.SelectedImpulseLeg, target => target.ImpulseLeg);
                cfg.Bind(src => src.SelectedGolfLaterality, target => target.GolfLaterality);
                cfg.Bind(src => src.SelectedGender, target => target.Gender);
            });

            // Only the email needs renaming for the client tile.
            TinyMapper.Bind<User, ClientTileViewModel>(cfg => cfg.Bind(src => src.Login, target => target.Email));

            // Registered only in this direction. The phone code comes from the Value of the
            // selected phone-code item.
            TinyMapper.Bind<RegisterViewModel, User>(cfg =>
            {
                cfg.Bind(src => src.SelectedHand, target => target.Handedness);
                cfg.Bind(src => src.SelectedImpulseLeg, target => target.ImpulseLeg);
                cfg.Bind(src => src.SelectedGolfLaterality, target => target.GolfLaterality);
                cfg.Bind(src => src.SelectedGender, target => target.Gender);
                cfg.Bind(src => src.SelectedPhoneCode.Value, target => target.PhoneCode);
            });
            // Login and Email are mirrored here and in the next binding, so editing details
            // round-trips the address.
            TinyMapper.Bind<User, UserDetailsViewModel>(cfg =>
            {
                cfg.Bind(source => source.Login, target => target.Email);
            }
            );
            TinyMapper.Bind<UserDetailsViewModel, User>(cfg =>
            {
                cfg.Bind(source => source.Email, target => target.Login);
            }
            );
            // The archived details view gets the same Login-to-Email rename as the live one.
            TinyMapper.Bind<User, ArchivedUserDetailsViewModel>(cfg => cfg.Bind(source => source.Login, target => target.Email));
            TinyMapper.Bind<User, ViewModels.Settings.LocalAccountModel>();
            #endregion

            #region Syvatro

            // Id is ignored in every Syvatro pair, so copying shot data never overwrites the
            // target's own Id.
            TinyMapper.Bind<SyvatroMeasurement, LaunchData>(cfg => cfg.Ignore(source => source.Id));
            // Extensions.AsSyvatroMeasurement uses this pair.
            TinyMapper.Bind<LaunchData, SyvatroMeasurement>(cfg => cfg.Ignore(source => source.Id));

            TinyMapper.Bind<SyvatroMeasurement, FlightData>(cfg => cfg.Ignore(source => source.Id));
            TinyMapper.Bind<FlightData, SyvatroMeasurement>(cfg => cfg.Ignore(source => source.Id));

            TinyMapper.Bind<SyvatroMeasurement, FullMeasurement>(cfg => cfg.Ignore(source => source.Id));
            TinyMapper.Bind<FullMeasurement, SyvatroMeasurement>(cfg => cfg.Ignore(source => source.Id));

            #endregion

            TinyMapper.Bind<User, PlayerAddOrUpdateRequest>(cfg =>
            {
                cfg.Bind(source => source.Login, target => target.Email);
                cfg.Bind(source => source.Birthday, target => target.BirthDate);
                // The request's UserId carries the service player id, not the local User.Id. The
                // reverse binding puts it back into CALDAVIKApiPlayerId.
                cfg.Bind(source => source.CALDAVIKApiPlayerId, target => target.UserId);
            }
            );

            // Mirrors the binding above, so UserId returns to CALDAVIKApiPlayerId and Email to
            // Login.
            TinyMapper.Bind<PlayerAddOrUpdateRequest, User>(cfg =>
            {
                cfg.Bind(source => source.Email, target => target.Login);
                cfg.Bind(source => source.BirthDate, target => target.Birthday);
                cfg.Bind(source => source.UserId, target => target.CALDAVIKApiPlayerId);
            }
        );
            // User and ArchivedUser are copied by matching names in both directions, with no
            // renames.
            TinyMapper.Bind<User, ArchivedUser>();
            TinyMapper.Bind<ArchivedUser, User>();
        }
    }
}
