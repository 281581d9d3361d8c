using Caliburn.Micro;
using Newtonsoft.Json;
using ValnoDor.ApplicationLogic;
using System.Web.Script.Serialization;

namespace ValnoDor.Models
{
    /// <summary>
    /// One scan of both plates. Per the property docs, suffix 1 is the left plate and 2 the right.
    /// Plain data holder: nothing here fills in or checks the values.
    /// </summary>
    public class SingleScanReadouts
    {
        #region PropertiesField

        int _markerIndex;

        float _timeStamp;

        float _fx1;

        float _fx2;

        float _fy1;

        float _fy2;

        float _fz1;

        float _fz2;

        float _mx1;

        float _mx2;

        float _my1;

        float _my2;

        float _mz1;

        float _mz2;

        float _tz1;

        float _tz2;

        float _ax1;

        float _ax2;

        float _ay1;

        float _ay2;

        float _axy1;

        float _axy2;

        float _ax1_der;

        float _ax2_der;

        float _ay1_der;

        float _ay2_der;

        float _axy1_der;

        float _axy2_der;

        float _axTotal;

        float _ayTotal;

        float _axyTotal;

        float _ax_derTotal;

        float _ay_derTotal;

        float _axy_derTotal;

        float _cofx1;

        float _cofx2;

        float _cofy1;

        float _cofy2;

        float _cofxy1;

        float _cofxy2;

        #endregion


        #region Properties
        /// <summary>
        /// The timestamp of the reading
        /// </summary>
        public float TimeStamp { get => _timeStamp; set => _timeStamp = value; }
        /// <summary>
        /// Smoothed X-axis Force Reading of the Left Plate.
        /// </summary>
        public float Fx1 { get => _fx1; set => _fx1 = value; }
        /// <summary>
        /// Smoothed X-axis Force Reading of the Right Plate.
        /// </summary>
        public float Fx2 { get => _fx2; set => _fx2 = value; }
        /// <summary>
        /// Smoothed Y-axis Force Reading of the Left Plate.
        /// </summary>
        public float Fy1 { get => _fy1; set => _fy1 = value; }
        /// <summary>
        /// Smoothed Y-axis Force Reading of the Right Plate.
        /// </summary>
        public float Fy2 { get => _fy2; set => _fy2 = value; }
        /// <summary>
        /// Smoothed Z-axis Force Reading of the Left Plate.
        /// </summary>
        public float Fz1 { get => _fz1; set => _fz1 = value; }
        /// <summary>
        /// Smoothed Z-axis Force Reading of the Right Plate.
        /// </summary>
        public float Fz2 { get => _fz2; set => _fz2 = value; }
        /// <summary>
        /// Smoothed X-axis Torque Reading of the Left Plate.
        /// </summary>
        public float Mx1 { get => _mx1; set => _mx1 = value; }
        /// <summary>
        /// Smoothed X-axis Torque Reading of the Right Plate.
        /// </summary>
        public float Mx2 { get => _mx2; set => _mx2 = value; }
        /// <summary>
        /// Smoothed Y-axis Torque Reading of the Left Plate.
        /// </summary>
        public float My1 { get => _my1; set => _my1 = value; }
        /// <summary>
        /// Smoothed Y-axis Torque Reading of the Right Plate.
        /// </summary>
        public float My2 { get => _my2; set => _my2 = value; }
        /// <summary>
        /// Smoothed Z-axis Torque Reading of the Left Plate.
        /// </summary>
        public float Mz1 { get => _mz1; set => _mz1 = value; }
        /// <summary>
        /// Smoothed Z-axis Torque Reading of the Right Plate.
        /// </summary>
        public float Mz2 { get => _mz2; set => _mz2 = value; }
        /// <summary>
        /// Smoothed Torque calculation around the Z-axis in the Left Plate. Calculated
        /// </summary>
        public float Tz1 { get => _tz1; set => _tz1 = value; }
        /// <summary>
        /// Smoothed Torque calculation around the Z-axis in the Right Plate. Calculated
        /// </summary>
        public float Tz2 { get => _tz2; set => _tz2 = value; }
        /// <summary>
        /// Acceleration on the X-axis on the Left Plate.
        /// </summary>
        public float Ax1 { get => _ax1; set => _ax1 = value; }
        /// <summary>
        /// Acceleration on the X-axis on the Right Plate.
        /// </summary>
        public float Ax2 { get => _ax2; set => _ax2 = value; }
        /// <summary>
        /// Acceleration on the Y-axis on the Left Plate.
        /// </summary>
        public float Ay1 { get => _ay1; set => _ay1 = value; }
        /// <summary>
        /// Acceleration on the Y-axis on the Right Plate.
        /// </summary>
        public float Ay2 { get => _ay2; set => _ay2 = value; }
        /// <summary>
        /// Acceleration on the XY-axes on the Left Plate.
        /// </summary>
        public float Axy1 { get => _axy1; set => _axy1 = value; }
        /// <summary>
        /// Acceleration on the XY-axes on the Right Plate.
        /// </summary>
        public float Axy2 { get => _axy2; set => _axy2 = value; }
        /// <summary>
        /// X-axis derivative acceleration on the Left Plate.
        /// </summary>
        public float Ax1_der { get => _ax1_der; set => _ax1_der = value; }
        /// <summary>
        /// X-axis derivative acceleration on the Right Plate.
        /// </summary>
        public float Ax2_der { get => _ax2_der; set => _ax2_der = value; }
        /// <summary>
        /// Y-axis derivative acceleration on the Left Plate.
        /// </summary>
        public float Ay1_der { get => _ay1_der; set => _ay1_der = value; }
        /// <summary>
        /// Y-axis derivative acceleration on the Right Plate.
        /// </summary>
        public float Ay2_der { get => _ay2_der; set => _ay2_der = value; }
        /// <summary>
        /// XY-axes derivative acceleration on the Left Plate.
        /// </summary>
        public float Axy1_der { get => _axy1_der; set => _axy1_der = value; }
        /// <summary>
        /// XY-axes derivative acceleration on the Right Plate.
        /// </summary>
        public float Axy2_der { get => _axy2_der; set => _axy2_der = value; }
        /// <summary>
        /// Total X-axis force reading on both sides - 100% equals 1, 50% equals 0.5.
        /// </summary>
        public float AxTotal { get => _axTotal; set => _axTotal = value; }
        /// <summary>
        /// Total Y-axis force reading on both sides - 100% equals 1, 50% equals 0.5.
        /// </summary>
        public float AyTotal { get => _ayTotal; set => _ayTotal = value; }
        /// <summary>
        /// Total XY-axes force reading on both sides - 100% equals 1, 50% equals 0.5.
        /// </summary>
        public float AxyTotal { get => _axyTotal; set => _axyTotal = value; }
        /// <summary>
        /// Total X-axis derivative force reading on both sides - 100% equals 1, 50% equals 0.5.
        /// </summary>
        public float Ax_derTotal { get => _ax_derTotal; set => _ax_derTotal = value; }
        /// <summary>
        /// Total Y-axis derivative force reading on both sides - 100% equals 1, 50% equals 0.5.
        /// </summary>
        public float Ay_derTotal { get => _ay_derTotal; set => _ay_derTotal = value; }
        /// <summary>
        /// Total XY-axes derivative force reading on both sides - 100% equals 1, 50% equals 0.5.
        /// </summary>
        public float Axy_derTotal { get => _axy_derTotal; set => _axy_derTotal = value; }
        /// <summary>
        /// Smoothed X-axis CoF Reading of the Left Plate.
        /// </summary>
        public float CoFx1 { get => _cofx1; set => _cofx1 = value; }
        /// <summary>
        /// Smoothed X-axis CoF Reading of the Right Plate.
        /// </summary>
        public float CoFx2 { get => _cofx2; set => _cofx2 = value; }
        /// <summary>
        /// Smoothed Y-axis CoF Reading of the Left Plate.
        /// </summary>
        public float CoFy1 { get => _cofy1; set => _cofy1 = value; }
        /// <summary>
        /// Smoothed Y-axis CoF Reading of the Right Plate.
        /// </summary>
        public float CoFy2 { get => _cofy2; set => _cofy2 = value; }
        /// <summary>
        /// Smoothed XY-axes CoF Reading of the Left Plate.
        /// </summary>
        public float CoFxy1 { get => _cofxy1; set => _cofxy1 = value; }
        /// <summary>
        /// Smoothed XY-axes CoF Reading of the Right Plate.
        /// </summary>
        public float CoFxy2 { get => _cofxy2; set => _cofxy2 = value; }
        /// <summary>
        /// Scaled Raw Force Reading #1 on the Left Plate.
        /// </summary>
        public float Left_raw_Fz1 { get; set; }
        /// <summary>
        /// Scaled Raw Force Reading #2 on the Left Plate.
        /// </summary>
        public float Left_raw_Fz2 { get; set; }
        /// <summary>
        /// Scaled Raw Force Reading #3 on the Left Plate.
        /// </summary>
        public float Left_raw_Fz3 { get; set; }
        /// <summary>
        /// Scaled Raw Force Reading #4 on the Left Plate.
        /// </summary>
        public float Left_raw_Fz4 { get; set; }
        /// <summary>
        /// Scaled Raw Force Reading #1 on the Right Plate.
        /// </summary>
        public float Right_raw_Fz1 { get; set; }
        /// <summary>
        /// Scaled Raw Force Reading #2 on the Right Plate.
        /// </summary>
        public float Right_raw_Fz2 { get; set; }
        /// <summary>
        /// Scaled Raw Force Reading #3 on the Right Plate.
        /// </summary>
        public float Right_raw_Fz3 { get; set; }
        /// <summary>
        /// Scaled Raw Force Reading #4 on the Right Plate.
        /// </summary>
        public float Right_raw_Fz4 { get; set; }

        public double Foot1PosX { get; set; }
        public double Foot1PosY { get; set; }
        public double Foot1Angle { get; set; }
        public double Foot2PosX { get; set; }
        public double Foot2PosY { get; set; }
        public double Foot2Angle { get; set; }

        public int MarkerIndex { get => _markerIndex; set => _markerIndex = value; }

        public double PlayerWeight { get; set; }

        public float LeftCoPXCoordinate { get; set; }
        public float LeftCoPYCoordinate { get; set; }
        public float RightCoPXCoordinate { get; set; }
        public float RightCoPYCoordinate { get; set; }

        /// <summary>
        /// Excluded from both Newtonsoft.Json and JavaScriptSerializer output. Serialised scans
        /// therefore never contain the frame, and it is null after a round trip.
        /// </summary>
        [JsonIgnore]
        [ScriptIgnore]
        public byte[] CameraFrame { get; set; }

        public bool ReversePlates { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Combines both plates' readings into one torque about Z. It reads only its arguments,
        /// never this instance's fields. Each plate offset is pushed outward by half the gap: with
        /// the defaults, −210 and 210 become −212.5 and 212.5, 425 apart. Worked example: fy1 = 10
        /// and fy2 = 20, all other inputs zero except fz1 + fz2 = 100. Then (−212.5·10) +
        /// (212.5·20) = 2125, and both trailing terms are 0.
        /// </summary>
        public float CalculateTotalTorque(float ax1, float ax2, float ay1, float ay2, float fx1, float fx2, float fy1, float fy2, float fz1, float fz2, float distance = 5f, float xOffset1 = -210f, float xOffset2 = 210f)
        {
            xOffset1 = xOffset1 - (distance / 2);
            xOffset2 = xOffset2 + (distance / 2);
            // The first two groups are each plate's own term, (offset + a_x)·f_y − a_y·f_x. The
            // last two use the summed a and f values divided by the total vertical force. When fz1
            // + fz2 is 0, float division yields infinity or NaN instead of throwing.
            return (((xOffset1 + ax1) * fy1) - (ay1 * fx1)) + (((xOffset2 + ax2) * fy2) - (ay2 * fx2)) - ((fy1 + fy2) * (ax1 + ax2) / (fz1 + fz2)) + ((fx1 + fx2) * (ay1 + ay2) / (fz1 + fz2));
        }
        #endregion
    }
}
