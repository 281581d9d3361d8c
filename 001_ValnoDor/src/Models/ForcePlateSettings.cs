/*
 * Holds force plate configuration as a tree of classes for XmlSerializer: a device list, and for
 * each device its channels, identity and internal amplifier data. The amplifier data splits into
 * physical dimensions, per-channel sensitivities, range settings and offsets. Every member is a
 * plain field-backed property that XML reads and writes through. The one exception is the
 * sensitivity block, which calls an optional callback on each assignment.
 */
using System;
using System.Xml.Serialization;

namespace ValnoDor.Models
{

    /// <summary>
    /// Serves only as a container for the nested types; it has no members of its own.
    /// </summary>
    public class ForcePlateSettings
    {
        /// <summary>
        /// Root of the device list; with no XmlRoot attribute, serializing this type uses the
        /// element name "Devices".
        /// </summary>
        public class Devices
        {

            private string configurationNameField;

            /// <summary>
            /// Null until set or filled from XML.
            /// </summary>
            private DevicesDevice[] deviceField;

            public string ConfigurationName
            {
                get
                {
                    return this.configurationNameField;
                }
                set
                {
                    this.configurationNameField = value;
                }
            }

            /// <summary>
            /// Each array item is written as a repeated &lt;Device&gt; element directly under the
            /// parent, with no wrapping array element.
            /// </summary>
            [XmlElement("Device")]
            public DevicesDevice[] Device
            {
                get
                {
                    return this.deviceField;
                }
                set
                {
                    this.deviceField = value;
                }
            }
        }

        /// <summary>
        /// Marks the type as an anonymous schema type, so a generated schema gives it no named
        /// type; element names still come from the property names.
        /// </summary>
        [XmlType(AnonymousType = true)]
        public class DevicesDevice
        {

            /// <summary>
            /// A byte, so XML values outside 0–255 fail to deserialize.
            /// </summary>
            private byte startChannelField;

            /// <summary>
            /// Also a byte, limited to 0–255.
            /// </summary>
            private byte channelsField;

            /// <summary>
            /// Free text; nothing here checks the value.
            /// </summary>
            private string typeField;

            private string serialNumberField;

            private string manufacturerField;

            private string nameField;

            /// <summary>
            /// Stays null when the XML has no PlateInternalAmp element.
            /// </summary>
            private DevicesDevicePlateInternalAmp plateInternalAmpField;

            public byte StartChannel
            {
                get
                {
                    return this.startChannelField;
                }
                set
                {
                    this.startChannelField = value;
                }
            }

            public byte Channels
            {
                get
                {
                    return this.channelsField;
                }
                set
                {
                    this.channelsField = value;
                }
            }

            public string Type
            {
                get
                {
                    return this.typeField;
                }
                set
                {
                    this.typeField = value;
                }
            }

            public string SerialNumber
            {
                get
                {
                    return this.serialNumberField;
                }
                set
                {
                    this.serialNumberField = value;
                }
            }

            public string Manufacturer
            {
                get
                {
                    return this.manufacturerField;
                }
                set
                {
                    this.manufacturerField = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.nameField;
                }
                set
                {
                    this.nameField = value;
                }
            }

            public DevicesDevicePlateInternalAmp PlateInternalAmp
            {
                get
                {
                    return this.plateInternalAmpField;
                }
                set
                {
                    this.plateInternalAmpField = value;
                }
            }
        }

        /// <summary>
        /// Groups the four amplifier sections; any of them can be null if its element is missing.
        /// </summary>
        [XmlType(AnonymousType = true)]
        public class DevicesDevicePlateInternalAmp
        {

            private DevicesDevicePlateInternalAmpPhysical physicalField;

            private DevicesDevicePlateInternalAmpSensitivities sensitivitiesField;

            private DevicesDevicePlateInternalAmpControl controlField;

            private DevicesDevicePlateInternalAmpOffsets offsetsField;

            public DevicesDevicePlateInternalAmpPhysical Physical
            {
                get
                {
                    return this.physicalField;
                }
                set
                {
                    this.physicalField = value;
                }
            }

            public DevicesDevicePlateInternalAmpSensitivities Sensitivities
            {
                get
                {
                    return this.sensitivitiesField;
                }
                set
                {
                    this.sensitivitiesField = value;
                }
            }

            public DevicesDevicePlateInternalAmpControl Control
            {
                get
                {
                    return this.controlField;
                }
                set
                {
                    this.controlField = value;
                }
            }

            public DevicesDevicePlateInternalAmpOffsets Offsets
            {
                get
                {
                    return this.offsetsField;
                }
                set
                {
                    this.offsetsField = value;
                }
            }
        }

        /// <summary>
        /// Dimension fields with mixed widths: width, length and b are ushort (0–65535), a is byte
        /// (0–255) and Azx is sbyte (-128–127), so negative values are accepted only for Azx.
        /// </summary>
        [XmlType(AnonymousType = true)]
        public class DevicesDevicePlateInternalAmpPhysical
        {

            private ushort width_mmField;

            private ushort length_mmField;

            private byte a_mmField;

            private ushort b_mmField;

            private sbyte azx_mmField;

            public ushort Width_mm
            {
                get
                {
                    return this.width_mmField;
                }
                set
                {
                    this.width_mmField = value;
                }
            }

            public ushort Length_mm
            {
                get
                {
                    return this.length_mmField;
                }
                set
                {
                    this.length_mmField = value;
                }
            }

            /// <summary>
            /// The lower-case property name is the XML element name, so renaming it changes the
            /// file format.
            /// </summary>
            public byte a_mm
            {
                get
                {
                    return this.a_mmField;
                }
                set
                {
                    this.a_mmField = value;
                }
            }

            public ushort b_mm
            {
                get
                {
                    return this.b_mmField;
                }
                set
                {
                    this.b_mmField = value;
                }
            }

            /// <summary>
            /// The only signed dimension, so it can hold a negative XML value.
            /// </summary>
            public sbyte Azx_mm
            {
                get
                {
                    return this.azx_mmField;
                }
                set
                {
                    this.azx_mmField = value;
                }
            }
        }

        /// <summary>
        /// Eight decimal sensitivities, one per named channel combination; decimal keeps the exact
        /// XML text value without binary rounding.
        /// </summary>
        [XmlType(AnonymousType = true)]
        public class DevicesDevicePlateInternalAmpSensitivities
        {

            private decimal sx12_mVperNField;

            private decimal sx34_mVperNField;

            private decimal sy14_mVperNField;

            private decimal sy23_mVperNField;

            private decimal sz1_mVperNField;

            private decimal sz2_mVperNField;

            private decimal sz3_mVperNField;

            private decimal sz4_mVperNField;

            public decimal Sx12_mVperN
            {
                get
                {
                    return this.sx12_mVperNField;
                }
                set
                {
                    // Assigns first and then notifies, so a handler reads the new value; the call
                    // runs even when the value is unchanged.
                    this.sx12_mVperNField = value;
                    PropertyChanged?.Invoke();
                }
            }

            /// <summary>
            /// XmlIgnore keeps the delegate out of serialization, which XmlSerializer could not
            /// handle. It is null on a freshly deserialized object, so assignments made during
            /// reading notify nobody.
            /// </summary>
            [XmlIgnore]
            public System.Action PropertyChanged;

            public decimal Sx34_mVperN
            {
                get
                {
                    return this.sx34_mVperNField;
                }
                set
                {
                    this.sx34_mVperNField = value;
                    // Same pattern as Sx12: store, then invoke the optional callback.
                    PropertyChanged?.Invoke();
                }
            }

            public decimal Sy14_mVperN
            {
                get
                {
                    return this.sy14_mVperNField;
                }
                set
                {
                    this.sy14_mVperNField = value;
                    // Notifies after every assignment, with no equality check.
                    PropertyChanged?.Invoke();
                }
            }

            public decimal Sy23_mVperN
            {
                get
                {
                    return this.sy23_mVperNField;
                }
                set
                {
                    this.sy23_mVperNField = value;
                    // Same store-then-notify step as the other channels.
                    PropertyChanged?.Invoke();
                }
            }

            public decimal Sz1_mVperN
            {
                get
                {
                    return this.sz1_mVperNField;
                }
                set
                {
                    this.sz1_mVperNField = value;
                    // The Z-channel setters follow the same notify rule.
                    PropertyChanged?.Invoke();
                }
            }

            public decimal Sz2_mVperN
            {
                get
                {
                    return this.sz2_mVperNField;
                }
                set
                {
                    this.sz2_mVperNField = value;
                    // A subscriber attached after loading sees every later edit to any of the
                    // eight channels.
                    PropertyChanged?.Invoke();
                }
            }

            public decimal Sz3_mVperN
            {
                get
                {
                    return this.sz3_mVperNField;
                }
                set
                {
                    this.sz3_mVperNField = value;
                    PropertyChanged?.Invoke();
                }
            }

            public decimal Sz4_mVperN
            {
                get
                {
                    return this.sz4_mVperNField;
                }
                set
                {
                    this.sz4_mVperNField = value;
                    // Last of the eight setters that invoke PropertyChanged; none of the other
                    // sections notify.
                    PropertyChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Both ranges are kept as raw strings and are not parsed or checked here.
        /// </summary>
        [XmlType(AnonymousType = true)]
        public class DevicesDevicePlateInternalAmpControl
        {

            private string rangeXYField;

            private string rangeZField;

            public string RangeXY
            {
                get
                {
                    return this.rangeXYField;
                }
                set
                {
                    this.rangeXYField = value;
                }
            }

            public string RangeZ
            {
                get
                {
                    return this.rangeZField;
                }
                set
                {
                    this.rangeZField = value;
                }
            }
        }

        /// <summary>
        /// Holds the auto-adjust flag and the list of per-channel offsets.
        /// </summary>
        [XmlType(AnonymousType = true)]
        public class DevicesDevicePlateInternalAmpOffsets
        {

            private bool autoAdjustOffsetsField;

            private sbyte[] offset_mVField;

            public bool AutoAdjustOffsets
            {
                get
                {
                    return this.autoAdjustOffsetsField;
                }
                set
                {
                    this.autoAdjustOffsetsField = value;
                }
            }

            /// <summary>
            /// Each value is a repeated &lt;Offset_mV&gt; element; each is an sbyte, so values must
            /// lie within -128–127.
            /// </summary>
            [XmlElement("Offset_mV")]
            public sbyte[] Offset_mV
            {
                get
                {
                    return this.offset_mVField;
                }
                set
                {
                    this.offset_mVField = value;
                }
            }
        }


    }
}
