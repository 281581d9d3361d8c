/*
 * Builds a 3D scene with a left and a right force plate. Each plate has a force arrow and a circle
 * at its centre of pressure, plus a combined arrow and circle. The constructor fixes the order of
 * the group's children. SetLeft and SetRight then replace the per-plate arrows and circles by
 * index and store the latest readings. UpdateTotalVector reads those stored readings to rebuild
 * the combined arrow, so it should follow them.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using ValnoDor.Models.Helpers;
using ValnoDor.Models.Visual3D;

namespace ValnoDor.ViewModels.Shared {
    public class ForceChart3dViewModel : Caliburn.Micro.Screen {

        #region Properties

        private ForcePlateModel _leftForcePlate;
        private ForcePlateModel _rightForcePlate;
        private double _lx;
        private double _ly;
        private double _lz;
        private double _rx;
        private double _ry;
        private double _rz;
        private double _lCopX;
        private double _lCopY;
        private double _rCopX;
        private double _rCopY;
        private double _lm;
        private double _rm;

        /// <summary>
        /// The constructor replaces this value. Each plate centre sits 250 plus half this gap from
        /// the origin in X, so Distance 5 gives -252.5 and 252.5.
        /// </summary>
        public double Distance { get; } = 5d;
        public double LeftOffset => -250d - Distance / 2;
        public double RightOffset => 250d + Distance / 2;

        public double VectorZOffset { get; set; }
        public double PlateZOffset { get; set; }

        public Point3D CameraPosition {
            get => _cameraPosition;
            // Setters run on the application's UI dispatcher and block until done, so the camera
            // can be set from any thread.
            set => System.Windows.Application.Current.Dispatcher.Invoke(() => {
                this._cameraPosition = value;
                NotifyOfPropertyChange(nameof(CameraPosition));
            });
        }

        public Vector3D CameraDirection {
            get => _cameraDirection;
            set => System.Windows.Application.Current.Dispatcher.Invoke(() => {
                this._cameraDirection = value;
                NotifyOfPropertyChange(nameof(CameraDirection));
            });
        }

        private Vector3D VectorLeftOffset { get; set; }
        private Vector3D VectorRightOffset { get; set; }
        private Vector3D VectorTotalOffset { get; set; }
        private readonly bool _reverse;
        private Vector3D _cameraDirection;
        private Point3D _cameraPosition;
        #endregion

        public ForceChart3dViewModel(double distance = 5d, bool reverse = false) {
            Distance = distance;
            _reverse = reverse;
            var model = new Model3DGroup();
            // The plates are added first and occupy children 0 and 1. The order of every Add below
            // fixes the indices that SetLeft, SetRight and UpdateTotalVector overwrite.
            _leftForcePlate = new ForcePlateModel(new Point3D(LeftOffset, 0d, 0d), "#2579b6", true, _reverse);
            _rightForcePlate = new ForcePlateModel(new Point3D(RightOffset, 0d, 0d), "#c6706b", false, _reverse);
            model.Children.Add(_leftForcePlate.Model);
            model.Children.Add(_rightForcePlate.Model);

            // Arrows and circles are placed at the left plate's vector height; the right plate's
            // offsets are not read.
            VectorZOffset = _leftForcePlate.VectorZOffset;
            PlateZOffset = _leftForcePlate.PlateZOffset;

            // Camera 
            var x = -1300;
          
            var y = 300;
            // Reversing negates X and Y, so (-1300, 300, 1300) becomes (1300, -300, 1300).
            if (reverse) {
                x *= -1;
                y *= -1;
            }
            CameraPosition = new Point3D(x, y, 1300);
              // The direction is the negated position, so the camera always looks at the origin.
              CameraDirection = new Vector3D(-x, -y, -1300);

            // Add offsets
            VectorLeftOffset = new Vector3D(LeftOffset, 0d, VectorZOffset);
            VectorRightOffset = new Vector3D(RightOffset, 0d, VectorZOffset);
            VectorTotalOffset = new Vector3D(0d, 0d, VectorZOffset);
            // Children 2, 3 and 4 are the left, right and total arrows, built with fixed starting
            // forces. Children 5, 6 and 7 are their circles, each with radius 100.
            model.Children.Add(new Vector3dModel(VectorLeftOffset, new Point3D(150d, 150d, 150d), "#2c4999").Model);
            model.Children.Add(new Vector3dModel(VectorRightOffset, new Point3D(150d, 150d, 150d), "#e51b21").Model);
            model.Children.Add(new Vector3dModel(VectorTotalOffset, new Point3D(0d, 0d, 300d), "#e7e22f").Model);
            model.Children.Add(new MCircleModel(VectorLeftOffset.ToPoint3D(), 100d).Model);
            model.Children.Add(new MCircleModel(VectorRightOffset.ToPoint3D(), 100d).Model);
            model.Children.Add(new MCircleModel(VectorTotalOffset.ToPoint3D(), 100d).Model);
            
   
            // The whole group, plates and arrows alike, is turned 90 degrees about Z. The offsets
            // above are in the unrotated frame.
            var matrix = model.Transform.Value;
            matrix.Rotate(new Quaternion(new Vector3D(0d, 0d, 1d),90));
            model.Transform = new MatrixTransform3D(matrix);
            Model = model;
        }

        /// <summary>
        /// Stores the left readings for UpdateTotalVector. On the model's dispatcher it replaces
        /// child 2 with an arrow of force (x, y, z), starting at the plate offset moved by the CoP.
        /// It replaces child 5 with a circle of radius m at that same point.
        /// </summary>
        public void SetLeft(double x, double y, double z, double m, double copX, double copY) {
            _lx = x;
            _ly = y;
            _lz = z;
            _lCopX = copX;
            _lCopY = copY;
            _lm = m;
            Model.Dispatcher.Invoke(() => {
                var vector = VectorLeftOffset.Add(copX, copY, 0);
                Model.Children[2] = new Vector3dModel(vector, new Point3D(x, y, z), "#2c4999").Model;
                Model.Children[5] = new MCircleModel(vector.ToPoint3D(), m).Model;
            });
        }

        /// <summary>
        /// Same as SetLeft for the right plate, replacing children 3 and 6.
        /// </summary>
        public void SetRight(double x, double y, double z, double m, double copX, double copY) {
            _rx = x;
            _ry = y;
            _rz = z;
            _rCopX = copX;
            _rCopY = copY;
            _rm = m;
            Model.Dispatcher.Invoke(() => {
                var vector = VectorRightOffset.Add(copX, copY, 0);
                Model.Children[3] = new Vector3dModel(vector, new Point3D(x, y, z), "#e51b21").Model;
                Model.Children[6] = new MCircleModel(vector.ToPoint3D(), m).Model;
            });
        }

        /// <summary>
        /// Uses the values last stored by SetLeft and SetRight. Until both have run, the missing
        /// side counts as zero.
        /// </summary>
        public void UpdateTotalVector(float totalRadius) {
            Model.Dispatcher.Invoke(() => {
                // The total centre of pressure is the two plate points weighted by vertical force.
                // Only X carries the plate offsets, because the plates differ only in X. E.g. both
                // CoPs at 0, lz 300, rz 100, Distance 5: (-252.5·300 + 252.5·100) / 400 = -126.25.
                // With no vertical force on either plate it stays at the centre, where it starts.
                var newVector = _lz + _rz == 0 ? VectorTotalOffset : VectorTotalOffset.Add(((_lCopX + LeftOffset) * _lz + (_rCopX + RightOffset) * _rz) / (_lz + _rz),
                    (_lCopY * _lz + _rCopY * _rz) / (_lz + _rz), 0);
                // The combined force is the component-wise sum of the two plates' forces.
                Model.Children[4] = new Vector3dModel(newVector, new Point3D( _lx + _rx, _ly + _ry, _lz + _rz),
                    "#e7e22f").Model;
                // The circle radius comes from the caller, not from the stored m values.
                Model.Children[7] = new MCircleModel(newVector.ToPoint3D(), totalRadius).Model;
            });
        }

        /// <summary>
        /// Hands each foot's position and angle to its own plate model.
        /// </summary>
        public void SynchronizeFeet(double lX, double lY, double rX, double rY, double leftAngle, double rightAngle) {
            _leftForcePlate.SetFoot(lX, lY, leftAngle);
            _rightForcePlate.SetFoot(rX, rY, rightAngle);
        }

        /// <summary>
        /// Set by the constructor; the index-based updates depend on the child order built there.
        /// </summary>
        public Model3DGroup Model { get; set; }
    }
}
