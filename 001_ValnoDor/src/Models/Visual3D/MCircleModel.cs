/*
 * Builds a flat, frozen disc of radius |radius| lying 4 units above the centre point, coloured by
 * the sign of the radius.
 */
using HelixToolkit.Wpf;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ValnoDor.Models.Visual3D
{
    public class MCircleModel
    {
        public Model3D Model { get; set; }

        public MCircleModel(Point3D center, double radius)
        {
            var mgroup = new Model3DGroup();
            var mb = new MeshBuilder(false, false);
            // Positive radius gives translucent white; zero or negative gives translucent black.
            var color = radius > 0 ? "#99FFFFFF" : "#99000000";
            radius = System.Math.Abs(radius);
            var positions = new List<Point3D>(62);
            // Steps down from 2π by 0.1, giving 63 points that end near u≈0.08; AddPolygon closes
            // the loop back to the start.
            for (double u = System.Math.PI * 2; u >= 0; u -= 0.1)
            {
                positions.Add(new Point3D
                (
                    (System.Math.Sin(u) * radius) + center.X,
                    (System.Math.Cos(u) * radius) + center.Y,
                    center.Z + 4
                ));
            }
            mb.AddPolygon(positions);
            var mesh = mb.ToMesh(true);
            mgroup.Children.Add(new GeometryModel3D
            {
                Geometry = mesh,
                Material = MaterialHelper.CreateMaterial((Color)ColorConverter.ConvertFromString(color))
            });
            // Frozen, so the model cannot be changed afterwards and can be shared across threads.
            mgroup.Freeze();
            Model = mgroup;
        }

    }
}
