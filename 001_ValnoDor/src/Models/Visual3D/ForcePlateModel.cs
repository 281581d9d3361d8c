/*
 * Builds the 3D view of one force plate. It loads a plate mesh from the configured resource
 * folder, recolours its surface and adds a textured footprint quad just above the top face. The
 * plate is then turned 90° about Z and moved to the given position. The constructor keeps an
 * unmodified footprint as a template. SetFoot later replaces the footprint child with a moved and
 * rotated copy of that template on the UI thread.
 */
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace ValnoDor.Models.Visual3D
{
    public class ForcePlateModel
    {
        private readonly Model3DGroup plate;
        private readonly Model3DGroup foot;
        private readonly Material colorMaterial;
        private readonly bool _reverse;
        public Model3D Model => plate;
        public double VectorZOffset { get; }
        public double PlateZOffset { get; }
        

        public ForcePlateModel(Point3D position, string color, bool left = true, bool reverse = false)
        {
            _reverse = reverse;
            // The setting is concatenated without a separator, so it must end with one.
            string uri = ConfigurationManager.AppSettings["resources"] + "plates kistler.3ds";
            plate = new ModelImporter().Load(uri);
            // Both values are measured before any child is removed or any transform is applied:
            // VectorZOffset is the mesh height, and PlateZOffset lifts the bottom to z=0. For
            // example, a Z range starting at -20 gives an offset of 20.
            VectorZOffset = plate.Bounds.SizeZ;
            PlateZOffset = -plate.Bounds.Location.Z;
            // Index-based edit; SetFoot writes index 10, which is the added footprint only when
            // the file yields 11 children, leaving 10 after this removal.
            plate.Children.RemoveAt(10); // removing bad child group
            // Matrix3D is a struct, so these edits take effect only when it is assigned back at
            // the end.
            var platematrix = plate.Transform.Value;
            platematrix.Translate(new Vector3D(0, 0, PlateZOffset));

            colorMaterial = MaterialHelper.CreateMaterial((Color)ColorConverter.ConvertFromString(color));
            // The cast throws if child 9 is not a GeometryModel3D.
            var surfacemodel = (GeometryModel3D)plate.Children[9]; // surface child
            surfacemodel.Material = colorMaterial;

            plate.Children[9] = surfacemodel;

            var mb = new MeshBuilder(false, false);
            // A left plate that is not reversed, or a right plate that is reversed, gets the left
            // image; the other two cases get the right one.
            var bitmap = new BitmapImage(new Uri(ConfigurationManager.AppSettings["resources"] + ((left == _reverse) ? "right_footprint_outlined_small.png" : "left_footprint_outlined_small.png"), UriKind.RelativeOrAbsolute));
            int imgwidth = bitmap.PixelWidth;
            int imgheight = bitmap.PixelHeight;

            var x = plate.Bounds.Location.X;
            var y = plate.Bounds.Location.Y;
            var z = plate.Bounds.Location.Z;
            var llsizeX = plate.Bounds.SizeX;
            var llsizeY = plate.Bounds.SizeY;
            // Quad sized in image pixels as model units and centred on the plate bounds, with X
            // and Y swapped; it sits 2 units above the top face.
            var positions = new List<Point3D>
            {
                new Point3D(y + llsizeY/2 - (imgheight/2), x + (llsizeX/2) - (imgwidth/2), z + VectorZOffset + 2),
                new Point3D(y + llsizeY/2 + (imgheight/2), x + (llsizeX/2) - (imgwidth/2), z + VectorZOffset + 2),
                new Point3D(y + llsizeY/2 + (imgheight/2), x + (llsizeX/2) + (imgwidth/2), z + VectorZOffset + 2),
                new Point3D(y + llsizeY/2 - (imgheight/2), x + (llsizeX/2) + (imgwidth/2), z + VectorZOffset + 2)
            };
            mb.AddPolygon(positions);
            var mesh = mb.ToMesh();
            // Coordinates are in pixels, to match the brush's absolute viewport and viewbox units.
            var coords = new PointCollection { new System.Windows.Point(0, 0), new System.Windows.Point(0, imgheight), new System.Windows.Point(imgwidth, imgheight), new System.Windows.Point(imgwidth, 0) };
            mesh.TextureCoordinates = coords;
            DiffuseMaterial material = new DiffuseMaterial(new ImageBrush
            {
                ImageSource = bitmap,
                TileMode = TileMode.None,
                ViewportUnits = BrushMappingMode.Absolute,
                ViewboxUnits = BrushMappingMode.Absolute,
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                Viewport = new System.Windows.Rect(0, 0, imgwidth, imgheight),
            });
            foot = new Model3DGroup();
            foot.Children.Add(new GeometryModel3D
            {
                Geometry = mesh,
                Material = material
            });
            var fm = foot.Transform.Value;
            // The footprint turns 180° about Z unless the plate is reversed.
            fm.Rotate(new Quaternion(new Vector3D(0, 0, 1), _reverse ? 0 : 180));
            foot.Transform = new MatrixTransform3D(fm);
            // Only a clone is attached; foot itself stays detached as the template for SetFoot.
            plate.Children.Add(foot.Clone());
            // Applied after the lift, so the plate first rises, then rotates about the origin,
            // then moves to position.
            platematrix.Rotate(new Quaternion(new Vector3D(0, 0, 1), 90));
            platematrix.Translate(position.ToVector3D());
            plate.Transform = new MatrixTransform3D(platematrix);
        }

        public void SetFoot(double x, double y, double angle)
        {
            // Invoke blocks the caller until the UI thread swaps the child, because the unfrozen
            // model belongs to that thread.
            App.Current.Dispatcher.Invoke(() =>
            {
                plate.Children[10] = _setFoot(x, y, angle);
            });
        }


        private Model3D _setFoot(double x, double y, double angle)
        {
            var newfoot = foot.Clone();
            var m = newfoot.Transform.Value;
            m.Rotate(new Quaternion(new Vector3D(0, 0, 1), angle));
            // The angle in degrees is appended to the template's base rotation. The shift (y, -x)
            // follows the plate's swapped, quarter-turned axes.
            m.Translate(new Vector3D(y, -x, 0));
            newfoot.Transform = new MatrixTransform3D(m);
            return newfoot;
        }
    }
}
