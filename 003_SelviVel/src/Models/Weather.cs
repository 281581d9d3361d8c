/*
 * Holds weather values: nullable altitude, humidity, position, pressure and temperature. Wind
 * velocity is a three-component vector.
 */
namespace SelviVel.Models
{
    public class Weather
    {
        public double? Altitude { get; set; }

        public double? Humidity { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double? Pressure { get; set; }

        public double? Temperature { get; set; }

        public Vector3d WindVelocity { get; set; }
    }
}
