// Stand-in for HelixToolkit.Wpf (a WPF 3D library no package registry here serves): only the
// members ValnoDor calls, written from its callers, on plain WPF 3D types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    /// <summary>A plain WPF viewport: its Children and Camera are those of Viewport3D.</summary>
    public class HelixViewport3D : Viewport3D
    {
        /// <summary>
        /// Unlike the library's viewport, this one adds no mouse camera control or view
        /// decorations, so the camera moves only when code sets it.
        /// </summary>
        public HelixViewport3D()
        {
            Focusable = true;
        }
    }

    public static class MaterialHelper
    {
        public static Material CreateMaterial(Color color)
        {
            return new DiffuseMaterial(new SolidColorBrush(color));
        }
    }

    public static class Vector3DExtensions
    {
        public static Point3D ToPoint3D(this Vector3D v) => new Point3D(v.X, v.Y, v.Z);
    }

    public static class Point3DExtensions
    {
        public static Vector3D ToVector3D(this Point3D p) => new Vector3D(p.X, p.Y, p.Z);
    }

    /// <summary>Collects triangles and gives them as one mesh.</summary>
    public class MeshBuilder
    {
        private readonly Point3DCollection _positions = new Point3DCollection();
        private readonly Int32Collection _indices = new Int32Collection();

        /// <summary>
        /// Both arguments are ignored in this stub: the mesh never gets normals or texture
        /// coordinates, unlike the library, which generates them when asked.
        /// </summary>
        public MeshBuilder(bool generateNormals, bool generateTextureCoordinates)
        {
        }

        /// <summary>Adds a convex polygon as a triangle fan.</summary>
        public void AddPolygon(IList<Point3D> points)
        {
            int first = _positions.Count;
            foreach (Point3D p in points)
                _positions.Add(p);
            for (int i = 1; i + 1 < points.Count; i++)
            {
                _indices.Add(first);
                _indices.Add(first + i);
                _indices.Add(first + i + 1);
            }
        }

        public void AddCylinder(Point3D p1, Point3D p2, double diameter, int thetaDiv, bool cap1, bool cap2)
        {
            Vector3D dir = p2 - p1;
            AddCone(p1, dir, diameter / 2, diameter / 2, dir.Length, cap1, cap2, thetaDiv);
        }

        /// <summary>Adds a cone (or frustum) from origin along direction.</summary>
        public void AddCone(Point3D origin, Vector3D direction, double baseRadius, double topRadius, double height, bool baseCap, bool topCap, int thetaDiv)
        {
            direction.Normalize();
            Vector3D u = Vector3D.CrossProduct(direction, Math.Abs(direction.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0));
            u.Normalize();
            Vector3D v = Vector3D.CrossProduct(direction, u);
            Point3D top = origin + direction * height;
            var bottomRing = new List<Point3D>();
            var topRing = new List<Point3D>();
            for (int i = 0; i < thetaDiv; i++)
            {
                double t = 2 * Math.PI * i / thetaDiv;
                Vector3D r = u * Math.Cos(t) + v * Math.Sin(t);
                bottomRing.Add(origin + r * baseRadius);
                topRing.Add(top + r * topRadius);
            }
            for (int i = 0; i < thetaDiv; i++)
            {
                int j = (i + 1) % thetaDiv;
                AddPolygon(new[] { bottomRing[i], bottomRing[j], topRing[j], topRing[i] });
            }
            if (baseCap)
            {
                bottomRing.Reverse();
                AddPolygon(bottomRing);
            }
            if (topCap)
                AddPolygon(topRing);
        }

        public MeshGeometry3D ToMesh(bool freeze = false)
        {
            var mesh = new MeshGeometry3D { Positions = _positions.Clone(), TriangleIndices = _indices.Clone() };
            if (freeze)
                mesh.Freeze();
            return mesh;
        }
    }

    /// <summary>Loads the meshes of a .3ds file, one grey GeometryModel3D per object.</summary>
    public class ModelImporter
    {
        /// <summary>
        /// Every path is read as .3ds here, and the file's materials and object transforms are
        /// skipped, so each mesh comes out grey and untransformed; the library picks a reader by
        /// the file's extension and applies the file's materials.
        /// </summary>
        public Model3DGroup Load(string path)
        {
            var group = new Model3DGroup();
            using (var reader = new BinaryReader(File.OpenRead(path)))
                ReadChunks(reader, reader.BaseStream.Length, group, null);
            return group;
        }

        private static void ReadChunks(BinaryReader reader, long end, Model3DGroup group, MeshGeometry3D mesh)
        {
            while (reader.BaseStream.Position + 6 <= end)
            {
                ushort id = reader.ReadUInt16();
                long chunkEnd = reader.BaseStream.Position - 2 + reader.ReadUInt32();
                switch (id)
                {
                    case 0x4D4D: // main
                    case 0x3D3D: // editor
                        ReadChunks(reader, chunkEnd, group, null);
                        break;
                    case 0x4000: // named object
                        while (reader.ReadByte() != 0) { }
                        ReadChunks(reader, chunkEnd, group, null);
                        break;
                    case 0x4100: // triangle mesh
                        mesh = new MeshGeometry3D();
                        ReadChunks(reader, chunkEnd, group, mesh);
                        group.Children.Add(new GeometryModel3D(mesh, MaterialHelper.CreateMaterial(Colors.Gray)));
                        break;
                    case 0x4110: // vertices
                        for (int n = reader.ReadUInt16(); n > 0; n--)
                            mesh.Positions.Add(new Point3D(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                        break;
                    case 0x4120: // faces
                        for (int n = reader.ReadUInt16(); n > 0; n--)
                        {
                            mesh.TriangleIndices.Add(reader.ReadUInt16());
                            mesh.TriangleIndices.Add(reader.ReadUInt16());
                            mesh.TriangleIndices.Add(reader.ReadUInt16());
                            reader.ReadUInt16();
                        }
                        break;
                }
                reader.BaseStream.Position = chunkEnd;
            }
        }
    }
}
