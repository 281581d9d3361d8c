namespace SelviVel.Models.Measurement
{
    public class ClubConfiguration
    {
        /// <summary>
        /// Club head effective face. Direction from frontmost point of the club shaft to the frontmost point of club head face.
        /// Resetting to default vector [0.0, -100.0, 0.0] # Regulations: "The hosel offset is the distance between the center of the shaft
        /// and the center of the face measured perpendicular to the leading edge".
        /// </summary>
        public double[] HoselOffset { get; set; }

        /// <summary>
        /// Up is positive, down is negative. Shaft line in relation to the club head normal line in addressing position.
        /// </summary>
        public double? StaticLoft { get; set; }

        /// <summary>
        /// Heel is positive, toe is negative. Shaft line in relation to the club head normal line in addressing position.
        /// </summary>
        public double? StaticLie { get; set; }

        /// <summary>
        /// When heel is positive, toe is negative. Club face tension.
        /// </summary>
        public double? Roll { get; set; }

        /// <summary>
        /// Positive is inside the center hollow (club head looks like an eggcup), negative is outside the center hollow (club head looks like a dome). Loft measured from vertex of curve to extreme outlying point.
        /// </summary>
        public double? Bulge { get; set; }

        /// <summary>
        /// How far the ball travels into the face.
        /// </summary>
        public double? BallCompression { get; set; }
    }
}
