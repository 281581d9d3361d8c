/*
 * Builds a frozen arrow mesh, a cylinder from the origin to an end point with a cone on top,
 * shifted by an offset. It keeps the end point, offset and colour for callers to read.
 */
using HelixToolkit.Wpf;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ValnoDor.Models.Visual3D
{
    public class Vector3dModel
    {
        private Vector3D _translate;
        private Point3D _end;
        private Color _color;

        public Model3D Model { get; set; }

        public Point3D End => _end;

        public Vector3D Translate => _translate;
        public Color Color => _color;

        /// <summary>
        /// The default is an arrow from the origin to (150,150,150) with no offset.
        /// </summary>
        public Vector3dModel() : this(new Vector3D(0, 0, 0), new Point3D(150, 150, 150), "#e51b21") { }

        public Vector3dModel(Vector3D offset, Point3D end, string color)
        {
            _color = (Color)ColorConverter.ConvertFromString(color);
            _translate = offset;
            _end = end;
            var mgroup = new Model3DGroup();
            var mb = new MeshBuilder(false, false);
            // The cone points along the origin-to-end direction, with base radius 15 and height
            // 50, so the tip reaches 50 units beyond End.
            mb.AddCone(end, new Vector3D(end.X, end.Y, end.Z), 15, 0d, 50, true, false, 50);
            // The shaft has radius 10 and 50 segments, with both ends capped.
            mb.AddCylinder(new Point3D(0, 0, 0), end, 10, 50, true, true);
            var mesh = mb.ToMesh(true);
            mgroup.Children.Add(new GeometryModel3D
            {
                Geometry = mesh,
                Material = MaterialHelper.CreateMaterial(_color)
            });
            var m = mgroup.Transform.Value;
            m.Translate(offset);
            mgroup.Transform = new MatrixTransform3D(m);
            // Once frozen, the model cannot be edited; a different arrow needs a new instance.
            mgroup.Freeze();
            Model = mgroup;
        }
    }
}
