/*
 * Holds shot conditions: player name, club and ball types, and weather. The enums are nullable, so
 * either type can be absent.
 */
namespace SelviVel.Models
{
    public class Conditions
    {
        public string PlayerName { get; set; }

        public Dictionaries.ClubType? ClubType { get; set; }

        public Dictionaries.BallType? BallType { get; set; }

        public Weather Weather { get; set; }
    }
}
