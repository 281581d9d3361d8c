/*
 * Flat snapshot of a user's profile and body data, kept alongside an archived capture without
 * links to live entities.
 */
using System;

namespace ValnoDor.Models.Archive
{
    public class ArchivedUser
    {
        public int Id { get; set; }
        public int CaptureId { get; set; }

        public string Address { get; set; }
        public string AppVersion { get; set; }
        /// <summary>
        /// Birthday is a non-nullable DateTime here, while User.Birthday is nullable, so a missing
        /// birthday cannot be stored as null.
        /// </summary>
        public DateTime Birthday { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Entities.Gender Gender { get; set; }
        public Entities.LeftRight GolfLaterality { get; set; }
        public Entities.LeftRight Handedness { get; set; }
        public Entities.LeftRight ImpulseLeg { get; set; }

        public double Height { get; set; }
        public double Weight { get; set; }
        public string Phone { get; set; }
        public string PhoneCode { get; set; }
        public double ShoeSize { get; set; }
        public string Login { get; set; }
        public string CALDAVIKApiPlayerId { get; set; }
    }
}
