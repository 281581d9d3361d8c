/*
 * Holds one recording from two force plates. Each channel is kept both as a semicolon-delimited
 * string and as a float array, and setting either form rewrites the other. The string properties
 * carry no NotMapped or JsonIgnore attribute, so they are the form the mapper and serializer see.
 * From the four vertical raw forces per plate and the sensor positions, getters build
 * centre-of-pressure series, pass them through Differentiate, and then form magnitudes and
 * left/right averages. Each derived array is computed on first read and cached, so the raw forces
 * and sensor positions must be set before any derived property is read.
 */
using ValnoDor.ApplicationLogic.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows;

namespace ValnoDor.Models.Entities
{
	public class ReadoutsEntity : EntityBase
	{
		#region Private properties

		/// <summary>
		/// String forms of each stored channel, read and written through the public *_arr
		/// properties.
		/// </summary>
		private string _timeStamp_arr;
		private string _fx1_arr;
		private string _fx2_arr;
		private string _fy1_arr;
		private string _fy2_arr;
		private string _fz1_arr;
		private string _fz2_arr;
		private string _right_raw_Fz4_arr;
		private string _right_raw_Fz3_arr;
		private string _right_raw_Fz2_arr;
		private string _right_raw_Fz1_arr;
		private string _left_raw_Fz4_arr;
		private string _left_raw_Fz3_arr;
		private string _left_raw_Fz2_arr;
		private string _left_raw_Fz1_arr;
		private string _tz2_arr;
		private string _tz1_arr;
		private string _mx2_arr;
		private string _mx1_arr;
		private string _my2_arr;
		private string _my1_arr;
		private string _mz2_arr;
		private string _mz1_arr;
		private string _coFx1_arr;
		private string _coFxy2_arr;
		private string _coFxy1_arr;
		private string _coFy2_arr;
		private string _coFx2_arr;
		private string _coFy1_arr;

		/// <summary>
		/// Array forms of the stored channels, mixed with caches for the derived series (_ax*,
		/// _ay*, _axy*, the *_der fields and the totals); a null cache means it has not been
		/// computed yet.
		/// </summary>
		private float[] _timeStamp;
		private float[] _fx1;
		private float[] _fx2;
		private float[] _fy1;
		private float[] _fy2;
		private float[] _fz1;
		private float[] _right_raw_Fz4;
		private float[] _right_raw_Fz3;
		private float[] _right_raw_Fz2;
		private float[] _right_raw_Fz1;
		private float[] _left_raw_Fz4;
		private float[] _left_raw_Fz3;
		private float[] _left_raw_Fz2;
		private float[] _left_raw_Fz1;
		private float[] _ay2;
		private float[] _ay1;
		private float[] _ax2;
		private float[] _ax1;
		private float[] _tz2;
		private float[] _tz1;
		private float[] _mx2;
		private float[] _mx1;
		private float[] _my2;
		private float[] _my1;
		private float[] _mz2;
		private float[] _mz1;
		private float[] _fz2;
		private float[] _coFxy2;
		private float[] _coFxy1;
		private float[] _coFy2;
		private float[] _coFy1;
		private float[] _coFx2;
		private float[] _coFx1;
		private float[] _axy1;
		private float[] _axy2;
		private float[] _ax1_der;
		private float[] _ax2_der;
		private float[] _ay1_der;
		private float[] _ay2_der;
		private float[] _axy1_der;
		private float[] _axy2_der;
		private float[] _axTotal;
		private float[] _ayTotal;
		private float[] _axyTotal;
		private float[] _ax_derTotal;
		private float[] _ay_derTotal;
		private float[] _axy_derTotal;

		/// <summary>
		/// Each holds the deferred weighted-sum query built inside the matching CoP getter; it is
		/// enumerated only when that getter's ToArray runs.
		/// </summary>
		private IEnumerable<float> _leftX;
		private IEnumerable<float> _leftY;
		private IEnumerable<float> _rightX;
		private IEnumerable<float> _rightY;
		/// <summary>
		/// Cached CoP series, filled on the first read of the matching CoP coordinate property and
		/// never cleared afterwards.
		/// </summary>
		private float[] _leftCopX;
		private float[] _leftCopY;
		private float[] _rightCopX;
		private float[] _rightCopY;
		private bool _reversePlates;

		#endregion

		#region Public properties

		/// <summary>
		/// Setting the string also parses it into the float[] field, so the array getter reflects
		/// it at once; the same string-to-array pattern repeats for every *_arr property below.
		/// </summary>
		public string CoFx1_arr
		{
			get { return _coFx1_arr; }
			set
			{
				_coFx1_arr = value;
				_coFx1 = value.ParseToEnumerable().ToArray();
			}
		}
		public string CoFy1_arr
		{
			get { return _coFy1_arr; }
			set
			{
				_coFy1_arr = value;
				_coFy1 = value.ParseToEnumerable().ToArray();
			}
		}
		public string CoFx2_arr
		{
			get { return _coFx2_arr; }
			set
			{
				_coFx2_arr = value;
				_coFx2 = value.ParseToEnumerable().ToArray();
			}
		}
		public string CoFy2_arr
		{
			get { return _coFy2_arr; }
			set
			{
				_coFy2_arr = value;
				_coFy2 = value.ParseToEnumerable().ToArray();
			}
		}
		public string CoFxy1_arr
		{
			get { return _coFxy1_arr; }
			set
			{
				_coFxy1_arr = value;
				_coFxy1 = value.ParseToEnumerable().ToArray();
			}
		}
		public string CoFxy2_arr
		{
			get { return _coFxy2_arr; }
			set
			{
				_coFxy2_arr = value;
				_coFxy2 = value.ParseToEnumerable().ToArray();
			}
		}

		public string TimeStamp_arr
		{
			get { return _timeStamp_arr; }
			set
			{
				_timeStamp_arr = value;
				_timeStamp = value.ParseToEnumerable().ToArray();
			}
		}

		public string Fx1_arr
		{
			get { return _fx1_arr; }
			set
			{
				_fx1_arr = value;
				_fx1 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Fx2_arr
		{
			get { return _fx2_arr; }
			set
			{
				_fx2_arr = value;
				_fx2 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Fy1_arr
		{
			get { return _fy1_arr; }
			set
			{
				_fy1_arr = value;
				_fy1 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Fy2_arr
		{
			get { return _fy2_arr; }
			set
			{
				_fy2_arr = value;
				_fy2 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Fz1_arr
		{
			get { return _fz1_arr; }
			set
			{
				_fz1_arr = value;
				_fz1 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Fz2_arr
		{
			get { return _fz2_arr; }
			set
			{
				_fz2_arr = value;
				_fz2 = value.ParseToEnumerable().ToArray();
			}
		}

		public string Mx1_arr { get { return _mx1_arr; } set { _mx1_arr = value; _mx1 = value.ParseToEnumerable().ToArray(); } }
		public string Mx2_arr { get { return _mx2_arr; } set { _mx2_arr = value; _mx2 = value.ParseToEnumerable().ToArray(); } }
		public string My1_arr { get { return _my1_arr; } set { _my1_arr = value; _my1 = value.ParseToEnumerable().ToArray(); } }
		public string My2_arr { get { return _my2_arr; } set { _my2_arr = value; _my2 = value.ParseToEnumerable().ToArray(); } }
		public string Mz1_arr { get { return _mz1_arr; } set { _mz1_arr = value; _mz1 = value.ParseToEnumerable().ToArray(); } }
		public string Mz2_arr { get { return _mz2_arr; } set { _mz2_arr = value; _mz2 = value.ParseToEnumerable().ToArray(); } }

		public string Tz1_arr
		{
			get { return _tz1_arr; }
			set
			{
				_tz1_arr = value;
				_tz1 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Tz2_arr
		{
			get { return _tz2_arr; }
			set
			{
				_tz2_arr = value;
				_tz2 = value.ParseToEnumerable().ToArray();
			}
		}
		#region Raw forces

		/// <summary>
		/// These four raw vertical forces per plate feed the CoP getters. Because those getters
		/// cache their results, assigning new raw forces after a CoP or acceleration property has
		/// been read leaves the derived arrays built from the earlier data.
		/// </summary>
		public string Left_raw_Fz1_arr
		{
			get { return _left_raw_Fz1_arr; }
			set
			{
				_left_raw_Fz1_arr = value;
				_left_raw_Fz1 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Left_raw_Fz2_arr
		{
			get { return _left_raw_Fz2_arr; }
			set
			{
				_left_raw_Fz2_arr = value;
				_left_raw_Fz2 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Left_raw_Fz3_arr
		{
			get { return _left_raw_Fz3_arr; }
			set
			{
				_left_raw_Fz3_arr = value;
				_left_raw_Fz3 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Left_raw_Fz4_arr
		{
			get { return _left_raw_Fz4_arr; }
			set
			{
				_left_raw_Fz4_arr = value;
				_left_raw_Fz4 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Right_raw_Fz1_arr
		{
			get { return _right_raw_Fz1_arr; }
			set
			{
				_right_raw_Fz1_arr = value;
				_right_raw_Fz1 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Right_raw_Fz2_arr
		{
			get { return _right_raw_Fz2_arr; }
			set
			{
				_right_raw_Fz2_arr = value;
				_right_raw_Fz2 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Right_raw_Fz3_arr
		{
			get { return _right_raw_Fz3_arr; }
			set
			{
				_right_raw_Fz3_arr = value;
				_right_raw_Fz3 = value.ParseToEnumerable().ToArray();
			}
		}
		public string Right_raw_Fz4_arr
		{
			get { return _right_raw_Fz4_arr; }
			set
			{
				_right_raw_Fz4_arr = value;
				_right_raw_Fz4 = value.ParseToEnumerable().ToArray();
			}
		}
		#endregion
		public double PlayerWeight { get; set; }

		[NotMapped]
		[JsonIgnore]
		public float[] Axy1
		{
			// Element-wise magnitude of Ax1 and Ay1: for x = 3 and y = 4 the entry is 5. Zip stops
			// at the shorter input, and the result is cached after the first read.
			get { return _axy1 ?? (_axy1 = Ax1.Zip(Ay1, (x, y) => (float)Math.Sqrt(x * x + y * y)).ToArray()); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] AxTotal
		{
			// Element-wise average of the left and right series, so 2 and 4 give 3; the length is
			// that of the shorter input.
			get { return _axTotal ?? (_axTotal = Ax1.Zip(Ax2, (x, y) => (x + y) / 2).ToArray()); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] AyTotal
		{
			get { return _ayTotal ?? (_ayTotal = Ay1.Zip(Ay2, (x, y) => (x + y) / 2).ToArray()); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] AxyTotal
		{
			// Averages the two magnitudes rather than taking the magnitude of AxTotal and AyTotal.
			// For left (3,0) and right (-3,0) this gives 3, whereas the averaged components (0,0)
			// would give 0.
			get { return _axyTotal ?? (_axyTotal = Axy1.Zip(Axy2, (x, y) => (x + y) / 2).ToArray()); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Ax_derTotal
		{
			// Averages the two Differentiate(5) results. Reading it runs the whole chain for both
			// plates: raw forces to CoP, then Differentiate(10), then Differentiate(5).
			get { return _ax_derTotal ?? (_ax_derTotal = Ax1_der.Zip(Ax2_der, (x, y) => (x + y) / 2).ToArray()); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Ay_derTotal
		{
			get { return _ay_derTotal ?? (_ay_derTotal = Ay1_der.Zip(Ay2_der, (x, y) => (x + y) / 2).ToArray()); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Axy_derTotal
		{
			get { return _axy_derTotal ?? (_axy_derTotal = Axy1_der.Zip(Axy2_der, (x, y) => (x + y) / 2).ToArray()); }
		}

		[NotMapped]
		[JsonIgnore]
		public float[] Axy2
		{
			get { return _axy2 ?? (_axy2 = Ax2.Zip(Ay2, (x, y) => (float)Math.Sqrt(x * x + y * y)).ToArray()); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Ax1_der
		{
			// Applies Differentiate with argument 5 to the cached Ax1 series, which has already
			// been through Differentiate(10).
			get { return _ax1_der ?? (_ax1_der = Ax1.Differentiate(5)); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Ax2_der
		{
			get { return _ax2_der ?? (_ax2_der = Ax2.Differentiate(5)); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Ay1_der
		{
			get { return _ay1_der ?? (_ay1_der = Ay1.Differentiate(5)); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Ay2_der
		{
			get { return _ay2_der ?? (_ay2_der = Ay2.Differentiate(5)); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Axy1_der
		{
			// Applies Differentiate(5) to the magnitude series itself, not to the two
			// differentiated components.
			get { return _axy1_der ?? (_axy1_der = Axy1.Differentiate(5)); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Axy2_der
		{
			get { return _axy2_der ?? (_axy2_der = Axy2.Differentiate(5)); }
		}


		[NotMapped]
		[JsonIgnore]
		public float[] CoFx1
		{
			get { return _coFx1; }
			// Setting the array rewrites the string form with ';' as separator, so both forms of
			// the channel stay in step; each array setter below follows the same rule.
			set { _coFx1 = value; _coFx1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] CoFx2
		{
			get { return _coFx2; }
			set
			{
				_coFx2 = value; _coFx2_arr = value.ToDelimited(";");
			}
		}
		[NotMapped]
		[JsonIgnore]
		public float[] CoFy1
		{
			get { return _coFy1; }
			set { _coFy1 = value; _coFy1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] CoFy2
		{
			get { return _coFy2; }
			set { _coFy2 = value; _coFy2_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] CoFxy1
		{
			get { return _coFxy1; }
			set { _coFxy1 = value; _coFxy1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] CoFxy2
		{
			get { return _coFxy2; }
			set { _coFxy2 = value; _coFxy2_arr = value.ToDelimited(";"); }
		}

		[NotMapped]
		[JsonIgnore]
		public float[] TimeStamp
		{
			get { return _timeStamp; }
			set { _timeStamp = value; _timeStamp_arr = value.ToDelimited(";"); }
		}

		[NotMapped]
		[JsonIgnore]
		public float[] Fx1
		{
			get { return _fx1; }
			set { _fx1 = value; _fx1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Fx2
		{
			get { return _fx2; }
			set { _fx2 = value; _fx2_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Fy1
		{
			get { return _fy1; }
			set { _fy1 = value; _fy1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Fy2
		{
			get { return _fy2; }
			set { _fy2 = value; _fy2_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Fz1
		{
			get { return _fz1; }
			set { _fz1 = value; _fz1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Fz2
		{
			get { return _fz2; }
			set { _fz2 = value; _fz2_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Mx1
		{
			get { return _mx1; }
			set { _mx1 = value; _mx1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Mx2
		{
			get { return _mx2; }
			set { _mx2 = value; _mx2_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] My1
		{
			get { return _my1; }
			set { _my1 = value; _my1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] My2
		{
			get { return _my2; }
			set { _my2 = value; _my2_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Mz1
		{
			get { return _mz1; }
			set { _mz1 = value; _mz1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Mz2
		{
			get { return _mz2; }
			set { _mz2 = value; _mz2_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Tz1
		{
			get { return _tz1; }
			set { _tz1 = value; _tz1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Tz2
		{
			get { return _tz2; }
			set { _tz2 = value; _tz2_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Ax1
		{
			// Built from the left plate's CoP X series via Differentiate(10). Ax1 and Ay1 read the
			// left plate, and Ax2 and Ay2 read the right.
			get { return _ax1 ?? (_ax1 = LeftCoPXCoordinate.Differentiate(10)); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Ax2
		{
			get { return _ax2 ?? (_ax2 = RightCoPXCoordinate.Differentiate(10)); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Ay1
		{
			get { return _ay1 ?? (_ay1 = LeftCoPYCoordinate.Differentiate(10)); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Ay2
		{
			get { return _ay2 ?? (_ay2 = RightCoPYCoordinate.Differentiate(10)); }
		}
		#region Raw forces
		[NotMapped]
		[JsonIgnore]
		public float[] Left_raw_Fz1
		{
			get { return _left_raw_Fz1; }
			set { _left_raw_Fz1 = value; _left_raw_Fz1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Left_raw_Fz2
		{
			get { return _left_raw_Fz2; }
			set { _left_raw_Fz2 = value; _left_raw_Fz2_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Left_raw_Fz3
		{
			get { return _left_raw_Fz3; }
			set { _left_raw_Fz3 = value; _left_raw_Fz3_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Left_raw_Fz4
		{
			get { return _left_raw_Fz4; }
			set { _left_raw_Fz4 = value; _left_raw_Fz4_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Right_raw_Fz1
		{
			get { return _right_raw_Fz1; }
			set { _right_raw_Fz1 = value; _right_raw_Fz1_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Right_raw_Fz2
		{
			get { return _right_raw_Fz2; }
			set { _right_raw_Fz2 = value; _right_raw_Fz2_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Right_raw_Fz3
		{
			get { return _right_raw_Fz3; }
			set { _right_raw_Fz3 = value; _right_raw_Fz3_arr = value.ToDelimited(";"); }
		}
		[NotMapped]
		[JsonIgnore]
		public float[] Right_raw_Fz4
		{
			get { return _right_raw_Fz4; }
			set { _right_raw_Fz4 = value; _right_raw_Fz4_arr = value.ToDelimited(";"); }
		}
		#endregion

		/// <summary>
		/// Starts at -1, a value no array index can take.
		/// </summary>
		public int MarkerIndex { get; set; } = -1;

		/// <summary>
		/// Sets the same sensor positions that the parameterized constructor produces from its
		/// defaults (420/2, 520/2, 5, false). Because that constructor has only optional
		/// parameters, new ReadoutsEntity() binds to this one, since C# prefers the overload that
		/// needs no defaults filled in.
		/// </summary>
		public ReadoutsEntity()
		{
			SensorX1 = -210f;
			SensorX2 = 210f;
			
			SensorY1 = 260;
			SensorY2 = -260;

			Distance = 5f;
			ReversePlates = false;
		}

		/// <summary>
		/// Initialiseert een readout-instance o.b.v. configuratiewaarden (in mm).
		/// </summary>
		public ReadoutsEntity(float sensorSpacingX = 420, float sensorSpacingY = 520, float platesDistance = 5, bool swapPlates = false)
		{

			// Centres the sensors on the origin: a spacing of 420 gives X1 = -210 and X2 = 210,
			// and a spacing of 520 gives Y1 = 260 and Y2 = -260. Index 1 is therefore the positive
			// side in Y but the negative side in X.
			SensorX1 = -sensorSpacingX / 2;
			SensorX2 = sensorSpacingX / 2;
			SensorY1 = sensorSpacingY / 2;
			SensorY2 = -sensorSpacingY / 2;
			Distance = platesDistance;
			ReversePlates = swapPlates;
		}

		[JsonIgnore]
		[ScriptIgnore]
		[NotMapped]
		public float[] LeftCoPXCoordinate
		{
			get {
				if (_leftCopX == null)
				{
					// Force-weighted sum of X positions: sensors 1 and 4 sit at SensorX1, and
					// sensors 2 and 3 sit at SensorX2.
					_leftX = Left_raw_Fz1.Select(x => x * SensorX1).Zip(Left_raw_Fz2, (z1, z2) => z1 + z2 * SensorX2).Zip(Left_raw_Fz3, (z12, z3) => z12 + z3 * SensorX2).Zip(Left_raw_Fz4, (z123, z4) => z123 + z4 * SensorX1);
					// Divides the weighted sum by the total force of each sample. Forces 10, 30,
					// 30, 10 with X1 = -210 and X2 = 210 give (-2100 + 6300 + 6300 - 2100) / 80 =
					// 105. A zero total gives NaN or infinity under float division rather than an
					// exception, and a null raw array makes the LINQ call throw
					// ArgumentNullException.
					_leftCopX = Left_raw_Fz1.Zip(Left_raw_Fz2, (z1, z2) => z1 + z2).Zip(Left_raw_Fz3, (z12, z3) => z12 + z3).Zip(Left_raw_Fz4, (z123, z4) => z123 + z4).Zip(_leftX, (sum, y) => y / sum).ToArray();
				}
					return _leftCopX;
			}
		}

		[JsonIgnore]
		[ScriptIgnore]
		[NotMapped]
		public float[] LeftCoPYCoordinate
		{
			get {
				if (_leftCopY == null)
				{
					// Y weights: sensors 1 and 2 sit at SensorY1, and sensors 3 and 4 at SensorY2.
					// Forces 10, 30, 30, 10 give (2600 + 7800 - 7800 - 2600) / 80 = 0.
					_leftY = Left_raw_Fz1.Select(x => x * SensorY1).Zip(Left_raw_Fz2, (z1, z2) => z1 + z2 * SensorY1).Zip(Left_raw_Fz3, (z12, z3) => z12 + z3 * SensorY2).Zip(Left_raw_Fz4, (z123, z4) => z123 + z4 * SensorY2);
					_leftCopY = Left_raw_Fz1.Zip(Left_raw_Fz2, (z1, z2) => z1 + z2).Zip(Left_raw_Fz3, (z12, z3) => z12 + z3).Zip(Left_raw_Fz4, (z123, z4) => z123 + z4).Zip(_leftY, (sum, y) => y / sum).ToArray();
				}
					return _leftCopY;
			}
		}

		[JsonIgnore]
		[ScriptIgnore]
		[NotMapped]
		public float[] RightCoPXCoordinate
		{
			get {
				if (_rightCopX == null)
				{
					// Uses the same weighting and the same SensorX1/SensorX2 as the left plate. No
					// Distance offset is applied here, so both plates' CoP series share the same
					// local coordinates.
					_rightX = Right_raw_Fz1.Select(x => x * SensorX1).Zip(Right_raw_Fz2, (z1, z2) => z1 + z2 * SensorX2).Zip(Right_raw_Fz3, (z12, z3) => z12 + z3 * SensorX2).Zip(Right_raw_Fz4, (z123, z4) => z123 + z4 * SensorX1);
					_rightCopX = Right_raw_Fz1.Zip(Right_raw_Fz2, (z1, z2) => z1 + z2).Zip(Right_raw_Fz3, (z12, z3) => z12 + z3).Zip(Right_raw_Fz4, (z123, z4) => z123 + z4).Zip(_rightX, (sum, y) => y / sum).ToArray();
				}
					return _rightCopX;
			}
		}

		[JsonIgnore]
		[ScriptIgnore]
		[NotMapped]
		public float[] RightCoPYCoordinate
		{
			get {
				if (_rightCopY == null)
				{
					_rightY = Right_raw_Fz1.Select(x => x * SensorY1).Zip(Right_raw_Fz2, (z1, z2) => z1 + z2 * SensorY1).Zip(Right_raw_Fz3, (z12, z3) => z12 + z3 * SensorY2).Zip(Right_raw_Fz4, (z123, z4) => z123 + z4 * SensorY2);
					_rightCopY = Right_raw_Fz1.Zip(Right_raw_Fz2, (z1, z2) => z1 + z2).Zip(Right_raw_Fz3, (z12, z3) => z12 + z3).Zip(Right_raw_Fz4, (z123, z4) => z123 + z4).Zip(_rightY, (sum, y) => y / sum).ToArray();
				}
					return _rightCopY;
			}
		}

		[JsonIgnore]
		[ScriptIgnore]
		[NotMapped]
		public IEnumerable<Point> LeftCoP
		{
			get {
				// Pairs the cached X and Y series into points lazily, creating new Point values on
				// each enumeration; Point widens the floats to double.
				return LeftCoPXCoordinate.Zip(LeftCoPYCoordinate, (x, y) => new Point(x, y));
			}
		}

		[JsonIgnore]
		[ScriptIgnore]
		[NotMapped]
		public IEnumerable<Point> RightCoP
		{
			get {
				return RightCoPXCoordinate.Zip(RightCoPYCoordinate, (x, y) => new Point(x, y));
			}
		}
		#endregion

		// DB columns with defaults equal to current hardware (in mm)
		[DefaultValue(-210)]
		public float SensorX1 { get; set; }

		/// <summary>
		/// DefaultValue only records metadata and never assigns the property.
		/// </summary>
		[DefaultValue(210)]
		public float SensorX2 { get; set; }

		[DefaultValue(260)]
		public float SensorY1 { get; set; }

		[DefaultValue(-260)]
		public float SensorY2 { get; set; }

		[DefaultValue(5)]
		public float Distance { get; set; }

		public bool ReversePlates { get; set; }

		/// <summary>
		/// Combines one sample per channel into a torque about the vertical axis, with each plate's
		/// X shifted outward by half of Distance. With the defaults, xOffset1 = -210 - 2.5 = -212.5
		/// and xOffset2 = 212.5.
		/// </summary>
		public float CalculateTotalTorque(float ax1, float ax2, float ay1, float ay2, float fx1, float fx2, float fy1, float fy2, float fz1, float fz2)
		{
			float xOffset1 = SensorX1 - (Distance / 2);
			float xOffset2 = SensorX2 + (Distance / 2);

			// Sums x*Fy - y*Fx for each plate at its offset, then subtracts the combined Fy times
			// the summed X values and adds the combined Fx times the summed Y values, each divided
			// by the total vertical force. When fz1 + fz2 = 0 this yields infinity or NaN instead
			// of throwing.
			return (xOffset1 + ax1) * fy1
				 - ay1 * fx1
				 + (xOffset2 + ax2) * fy2
				 - ay2 * fx2
				 - (fy1 + fy2) * (ax1 + ax2) / (fz1 + fz2)
				 + (fx1 + fx2) * (ay1 + ay2) / (fz1 + fz2);
		}
		#region Foot position data for sprint type tests
		public double Foot1PosX { get; set; }
		public double Foot1PosY { get; set; }
		public double Foot1Angle { get; set; }
		public double Foot2PosX { get; set; }
		public double Foot2PosY { get; set; }
		public double Foot2Angle { get; set; }
		#endregion
	}
}
