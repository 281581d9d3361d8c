/*
 * Edits force-plate settings held in two places: a device configuration XML file under the user's
 * application-data folder, deserialized into Settings, and the per-user plate type, plate distance
 * and distance unit read from User.Settings. The constructor loads both stores and wires change
 * tracking, so edits to serial numbers, amplifier sensitivities, distance, unit or plate type set
 * IsChanged. It clears IsChanged at the end because the setters it calls along the way raise it.
 * Save writes the XML first, converts the distance back to the stored unit, stores the user
 * settings, and may push the user to the server on a background task while IsSaving stays true.
 */
using ValnoDor.Models;
using ValnoDor.Models.Chart;
using ValnoDor.Models.Entities;
using ValnoDor.ViewModels.Shared.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using static ValnoDor.Models.ForcePlateSettings;
using ValnoDor.Models.Helpers;
using Task = System.Threading.Tasks.Task;

namespace ValnoDor.ViewModels.Settings
{
    public class ForcePlatesSettingsViewModel : SettingsBaseViewModel
    {
        /// <summary>
        /// Unit that the Distance validator divides by. The SelectedDistanceUnit setter updates it
        /// before rewriting Distance.StringValue, so any validation run during that assignment
        /// already uses the new unit's coefficient.
        /// </summary>
        private DistanceUnit _newestUnit;

        private string _path;

        private XmlSerializer _serializer;

        private ForcePlateType _selectedForcePlateType;

        private string _forcePlate1SN;
        public string ForcePlate1SN
        {
            get { return _forcePlate1SN; }
            set
            {
                _forcePlate1SN = value;
                // Writes through to the first device entry of the deserialized configuration,
                // which SaveForcePlatesOnly later persists. Settings must be loaded first; the
                // constructor deserializes it before assigning this property.
                Settings.Device[0].SerialNumber = value;
                NotifyOfPropertyChange(nameof(ForcePlate1SN));
                IsChanged = true;
            }
        }

        private string _forcePlate2SN;
        public string ForcePlate2SN
        {
            get { return _forcePlate2SN; }
            set
            {
                _forcePlate2SN = value;
                // Writes to index 1, so the configuration must hold at least two device entries.
                Settings.Device[1].SerialNumber = value;
                NotifyOfPropertyChange(nameof(ForcePlate2SN));
                IsChanged = true;
            }
        }

        public DevicesDevicePlateInternalAmpSensitivities AmpSensitivities1 { get; set; }

        public DevicesDevicePlateInternalAmpSensitivities AmpSensitivities2 { get; set; }

        public Devices Settings { get; private set; }
        
        public NumericUpDownViewModel<double> Distance { get; set; }

        private KeyValuePair<DistanceUnit, string> _selectedDistanceUnit;
        public KeyValuePair<DistanceUnit, string> SelectedDistanceUnit
        {
            get { return _selectedDistanceUnit; }
            set
            {
                // Re-selecting the current unit does nothing: no rescaling and no change flag.
                if (_selectedDistanceUnit.Key != value.Key)
                {
                    _newestUnit = value.Key;
                    // Rescales the shown value as value × coefficient[new] / coefficient[old],
                    // then keeps at most 7 characters of its string form; for example, 12.3456789
                    // becomes "12.3456".
                    Distance.StringValue = new string((Distance.Value * UnitCoefficientDictionary.DistanceUnitCoefficient[value.Key] / UnitCoefficientDictionary.DistanceUnitCoefficient[_selectedDistanceUnit.Key])
                        .ToString().Take(7).ToArray());
                    _selectedDistanceUnit = value;
                    Distance.Unit = value.Key.GetDescription();
                    NotifyOfPropertyChange(nameof(SelectedDistanceUnit));
                    IsChanged = true;
                }
            }
        }

        public KeyValuePair<DistanceUnit, string>[] DistanceUnit { get; }

        public KeyValuePair<ForcePlateType, string>[] ForcePlateType { get; }

        public KeyValuePair<ForcePlateType, string> SelectedForcePlateType
        {
            get { return new KeyValuePair<ForcePlateType, string>(_selectedForcePlateType, ForcePlateTypeHelper.GetName(_selectedForcePlateType, true)); }
            set
            {
                _selectedForcePlateType = value.Key;
                NotifyOfPropertyChange(nameof(SelectedForcePlateType));
                IsChanged = true;
            }
        }

        public ForcePlatesSettingsViewModel()
        {
            DistanceUnit = new[]
            {
                new KeyValuePair<DistanceUnit, string>(Models.Entities.DistanceUnit.Millimeters, Models.Entities.DistanceUnit.Millimeters.ToString()),
                new KeyValuePair<DistanceUnit, string>(Models.Entities.DistanceUnit.Centimeters, Models.Entities.DistanceUnit.Centimeters.ToString()),
                new KeyValuePair<DistanceUnit, string>(Models.Entities.DistanceUnit.Inches, Models.Entities.DistanceUnit.Inches.ToString())
            };

            _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "CALDAVIKForcePlates", "config.xml");
            ForcePlateType =
                Enum.GetValues(typeof(ForcePlateType))
                    .Cast<ForcePlateType>()
                    .Select(x => new KeyValuePair<ForcePlateType, string>(x, ForcePlateTypeHelper.GetName(x, true)))
                    .ToArray();

            // Only the local field is set here, so the setter's IsChanged is not raised.
            _selectedForcePlateType = User.Settings.ForcePlateType;

            // FirstOrDefault yields a default pair, with a null label, if the stored unit is not
            // one of the three listed.
            _selectedDistanceUnit = DistanceUnit.FirstOrDefault(x => x.Key == User.Settings.PlatesDistanceUnit);
            _newestUnit = _selectedDistanceUnit.Key;

            // The shown value is the stored distance × the unit coefficient, and Save divides by
            // the same coefficient. The validator accepts only positive values whose stored-unit
            // equivalent is at most 1000, so 0 or a negative entry is an error.
            Distance = new NumericUpDownViewModel<double>()
            {
                StringValue = new string((User.Settings.PlatesDistance * UnitCoefficientDictionary.DistanceUnitCoefficient[User.Settings.PlatesDistanceUnit])
                    .ToString().Take(7).ToArray()),
                Unit = SelectedDistanceUnit.Key.GetDescription(),
                ValueValidator = val => ((val) / UnitCoefficientDictionary.DistanceUnitCoefficient[_newestUnit] <= 1000) && (val > 0)
            };

            // SettingsViewModel replaces this predicate when it builds its pages, so this version
            // applies only while the page is used alone.
            CanSaveCore = () => IsChanged && !Distance.HasErrors && !IsSaving;
            Distance.ValueChanged += (s, e) => { IsChanged = true; };
            // CanSaveChanged may be unassigned, hence the null-conditional call.
            Distance.ErrorsChanged += (s, e) => { this.CanSaveChanged?.Invoke(); };

            _serializer = new XmlSerializer(typeof (Devices));

            // The configuration file must already exist; File.OpenRead throws otherwise, and
            // nothing in this constructor catches it.
            using (var stream = File.OpenRead(_path))
            {
                Settings = _serializer.Deserialize(stream) as Devices;
            }
            
            // With a single device entry, First and Last are the same object, so both
            // serial-number fields show it.
            var first = Settings.Device.First();
            var last = Settings.Device.Last();
            ForcePlate1SN = first.SerialNumber;
            ForcePlate2SN = last.SerialNumber;

            AmpSensitivities1 = first.PlateInternalAmp.Sensitivities;
            AmpSensitivities2 = last.PlateInternalAmp.Sensitivities;

            // Sensitivity edits are reported through these parameterless handlers, not through the
            // serial-number setters.
            AmpSensitivities1.PropertyChanged += () => { IsChanged = true; };
            AmpSensitivities2.PropertyChanged += () => { IsChanged = true; };

            // The assignments above went through setters that set IsChanged, so it is cleared here
            // to start the page clean.
            IsChanged = false;
        }

        /// <summary>
        /// Sets the distance to 5 in the stored unit, converted to the selected unit and cut to 7
        /// characters, in the same way the constructor formats it.
        /// </summary>
        public void SetDeafultDistance()
        {
            Distance.StringValue = new string((5 * UnitCoefficientDictionary.DistanceUnitCoefficient[SelectedDistanceUnit.Key]).ToString().Take(7).ToArray());
            IsChanged = true;
        }

        /// <summary>
        /// Serializes to a string first so that XmlDocument can add the schema-location attribute
        /// in the XML Schema instance namespace before saving. FileMode.Create truncates any
        /// existing file when the stream opens.
        /// </summary>
        public void SaveForcePlatesOnly()
        {
            using (FileStream stream = File.Open(_path, FileMode.Create, FileAccess.Write))
            {
                using (StringWriter textWriter = new StringWriter())
                {
                    _serializer.Serialize(textWriter, Settings);
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(textWriter.ToString());
                    xmlDocument.DocumentElement.SetAttribute("noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "DeviceConfiguration.xsd");
                    xmlDocument.Save(stream);
                }
            }
        }

        private bool _isSaving;
        /// <summary>
        /// Raises "CanSave" rather than its own name, because the page's save predicate reads
        /// IsSaving. It may be set from the worker task in Save.
        /// </summary>
        public bool IsSaving
        {
            get { return _isSaving; }
            set { _isSaving = value; NotifyOfPropertyChange("CanSave"); }
        }

        public override void Save()
        {
            // With nothing changed, only the base save runs and neither store is written.
            if (!IsChanged)
            {
                base.Save();
                return;
            }

            IsSaving = true;

            try
            {
                // Cleared before writing; the catch block sets it back to true if any step throws.
                IsChanged = false;
                SaveForcePlatesOnly();

                // Converts the display value back to the stored unit and rounds it to an integer;
                // for example, a display value of 52 with a coefficient of 10 gives Round(5.2) =
                // 5.
                var distance = (int)(Math.Round(Distance.Value / UnitCoefficientDictionary.DistanceUnitCoefficient[this.SelectedDistanceUnit.Key]));
                UserSettingsLogic.UpdateForcePlateSettings(_selectedForcePlateType, _selectedDistanceUnit.Key, distance, User.Current.Id);
                User.RefreshSettings();

                // When connected, IsSaving stays true until the server update finishes on the
                // worker. An exception thrown there is not caught by the catch block below.
                if (IsConnected)
                {
                    Task.Run(() =>
                    {
                        UserLogic.UpdateUserOnServer(User.Current.Login);
                        IsSaving = false;
                    });
                }
                else
                {
                    IsSaving = false;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Saving settings error");
                this.IsChanged = true;
                this.IsSaving = false;
                return;
            }

            this.IsChanged = false;

            base.Save();
        }
    }
}
