/*
 * Declares the contract for LocalSettings records: reading one by id, get-or-create and create for
 * a user id, and many narrow setters that each take a settings id and change one group of fields.
 * Those groups include units, laterality, camera flips, force plates, cursor color and SelviVel
 * launch-data units. Some members take no id, such as the force plate serial numbers and the
 * capture storage folder, so their signatures tie them to no single record.
 */
using ValnoDor.Models;
using ValnoDor.Models.Entities;

namespace ValnoDor.ApplicationLogic.Interfaces
{
    public interface IUserSettingsLogic
    {
        /// <summary>
        /// Get is keyed by id, whereas the ForUser methods take a userId.
        /// </summary>
        LocalSettings Get(int id);
        LocalSettings GetOrCreateForUser(int userId);
        LocalSettings CreateForUser(int userId);
        void UpdateDateTimeFormats(int id, string dateFormat, string timeFormat);
        /// <summary>
        /// Unlike its neighbours, this setter takes userId as its last parameter instead of a
        /// leading settings id.
        /// </summary>
        void UpdateForcePlateSettings(ForcePlateType forcePlateType, DistanceUnit platesDistanceUnit, int distance,
            int userId);
        void UpdateSeries(LocalSettings settings);
        void Update(LocalSettings settings);

        /// <summary>
        /// Profile units and chart units are passed separately, so distance and force can show in
        /// one unit on the profile and another on charts.
        /// </summary>
        void UpdateUnitSettings(int id,
            DistanceUnit distanceUnitProfile, ForceUnit forceUnitProfile,
            ShoeSizeUnit shoeSizeUnitProfile,
            DistanceUnit distanceUnitCharts, ForceUnit forceUnitCharts);

        void UpdateLateralitySettings(int id,
            LeftRight defaultLaterality, bool overrideProfileSettings, bool autoSoftwarePlatesReversal,
            bool allowSoftwarePlatesReversal);
        void UpdateCameraSettings(int id, bool flipCameraX, bool flipCameraY, bool flipDisplayX, bool flipDisplayY);

        void UpdateOptimalZoneSettings(int id, bool isEnabled);

        void UpdateSyvatroActiveData(int id, string[] orderedActiveData);
        /// <summary>
        /// Serial numbers go in as exactly two strings but come back from the getter as an array.
        /// </summary>
        void SetForcePlatesSerialNumbers(string sn1, string sn2);
        string[] GetForcePlatesSerialNumbers();
        void UpdateLastSelectedClub(int id, string club);
        void SetBallType(int id, SelviVel.Dictionaries.BallType ball);
        void SetSyvatroUnits(int id, SelviVel.Dictionaries.LaunchDataDisplayUnit lengthUnit,
            SelviVel.Dictionaries.LaunchDataDisplayUnit velocityUnit);
        void SetAutoTrigger(int id, bool allowAutotrigger);
        void SetCaptureStorageFolder(string newStorageDirectory);
        void UpdateCursorColorSettings(int id, string color);
    }
}
