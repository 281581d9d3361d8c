/*
 * Small helpers for 3D vectors: offsetting a WPF vector and testing whether all components are
 * zero or all are null.
 */
using System.Windows.Media.Media3D;
using SelviVel.Models;

namespace ValnoDor.Models.Helpers
{
    public static class VectorExtension
    {
        /// <summary>
        /// Returns a new vector and leaves the receiver unchanged.
        /// </summary>
        public static Vector3D Add(this Vector3D vector3D, double x, double y, double z)
        {
            return new Vector3D(vector3D.X + x, vector3D.Y + y, vector3D.Z + z);
        }

        public static bool IsZeros(this Vector3d vector)
        {
            return vector.X == 0 && vector.Y == 0 && vector.Z == 0;
        }

        public static bool IsNulls(this Vector3d vector)
        {
            return vector.X == null && vector.Y == null && vector.Z == null;
        }

        public static bool IsNullsOrZeros(this Vector3d vector)
        {
            // Mixed components, such as X null with Y and Z zero, pass neither test, so this
            // returns false.
            return vector.IsNulls() || vector.IsZeros();
        }

    }
}
