/*
 * Entity for an account or player: login credentials, personal and body data, external API ids, a
 * validation window and an owner-to-players hierarchy. IsValid checks that the profile is
 * complete. The computed flags IsValidated, IsRegistered and IsPlayerOnly are not stored.
 * FindPlayer searches this user's own Players by keywords.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValnoDor.Models.Entities
{
    public class User : EntityBase
    {
        #region Constructor
        /// <summary>
        /// The DefaultValue attribute below is metadata only, so the constructor is what actually
        /// sets EU.
        /// </summary>
        public User() { ShoeSizeUnit = Entities.ShoeSizeUnit.EU; }
        #endregion

        #region Properties
        /// <summary>
        /// Non-unique index, so duplicate logins are not prevented by the database.
        /// </summary>
        [Index(IsUnique = false)]
        [Column(TypeName = "VARCHAR")]
        [StringLength(450)]
        public string Login { get; set; }

        public string Password { get; set; }
        public string Salt { get; set; }
        public DateTime? LastLoginDate { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }

        /// <summary>
        /// Not stored. The empty setter discards assigned values, and a null LastName yields the
        /// first name followed by a trailing space.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [NotMapped]
        public string FullName { get => $"{FirstName} {LastName}"; private set { } }
        public string PhoneCode { get; set; }
        public string Phone { get; set; }
        public Gender Gender { get; set; }
        public DateTime? Birthday { get; set; }
        public virtual ICollection<Capture> Captures { get; set; }
        #endregion

        #region Body Properties
        public double Height { get; set; }
        public double Weight { get; set; }
        public double ShoeSize { get; set; }

        [DefaultValue(Entities.ShoeSizeUnit.EU)]
        public ShoeSizeUnit? ShoeSizeUnit { get; set; }

        public LeftRight ImpulseLeg { get; set; }
        /// <summary>
        /// The database column keeps this spelling, so renaming the property does not rename the
        /// column.
        /// </summary>
        [Column("GolfLatelarity")]
        public LeftRight GolfLaterality { get; set; }
        public LeftRight Handedness { get; set; }
        #endregion

        #region CALDAVIK API Properties
        public string CALDAVIKApiUserId { get; set; }
        public string CALDAVIKApiPlayerId { get; set; }
        #endregion

        /// <summary>
        /// Requires an email-shaped Login and, unless allowed empty, a password, then non-blank
        /// first name, last name and address. Phone must match an optional leading plus or digit
        /// followed by digits, spaces or hyphens: "+1 23-45" passes, while a null or empty Phone
        /// fails.
        /// </summary>
        public bool IsValid(bool allowEmptyPassword = false)
        {
            if (new EmailAddressAttribute().IsValid(Login) && (allowEmptyPassword || !string.IsNullOrEmpty(Password)))
            {
                return !(string.IsNullOrWhiteSpace(FirstName) ||
                         string.IsNullOrWhiteSpace(LastName) ||
                         string.IsNullOrWhiteSpace(Address) ||
                         !Regex.IsMatch(Phone ?? "", @"^(\+?|\d)[\d -]+$"));
            }

            return false;
        }

        /// <summary>
        /// A null end date compares as false, so users without a validation window are not
        /// validated; the end date itself must be after today.
        /// </summary>
        [NotMapped]
        public bool IsValidated => ValidationDateEnd > DateTime.Today;
        public DateTime? ValidationDateStart { get; set; }
        public DateTime? ValidationDateEnd { get; set; }

        public bool ToDelete { get; set; }

        [NotMapped]
        public bool IsRegistered => !string.IsNullOrWhiteSpace(CALDAVIKApiUserId);

        [ForeignKey("Owner")]
        public int? OwnerId { get; set; }
        public virtual User Owner { get; set; }

        public virtual List<User> Players { get; set; }

        /// <summary>
        /// True only when both Password and Salt are blank.
        /// </summary>
        [NotMapped]
        public bool IsPlayerOnly => string.IsNullOrWhiteSpace(Password) && string.IsNullOrWhiteSpace(Salt);


        /// <summary>
        /// Throws for a blank phrase. It splits the phrase on runs of non-word characters, so
        /// "golf, 079" gives "golf" and "079". It returns the first non-deleted player, in list
        /// order, for whom every keyword appears in login, first name, last name, phone or address.
        /// Matching ignores case except for phone. A phrase of punctuation only leaves no keywords,
        /// so the first non-deleted player matches. A null Players list returns null.
        /// </summary>
        public User FindPlayer(string searchingPhrase)
        {
            if(string.IsNullOrWhiteSpace(searchingPhrase)) throw new ArgumentException("message", nameof(searchingPhrase));

            // Split string on non-word characters.
            var keywords = Regex.Split(searchingPhrase, "\\W+").Where(x => !string.IsNullOrWhiteSpace(x)).ToList();

            // Get list
            var list = Players;

            if (list == null) return null;

            // Find player that contains keywords
            return list.FirstOrDefault(user => !user.ToDelete && keywords.All(word =>
                                                                                   {
                                                                                       if (user.Login?.ToLower().Contains(word.ToLower()) ?? false) return true;
                                                                                       if (user.FirstName?.ToLower().Contains(word.ToLower()) ?? false) return true;
                                                                                       if (user.LastName?.ToLower().Contains(word.ToLower()) ?? false) return true;
                                                                                       if (user.Phone?.Contains(word) ?? false) return true;
                                                                                       if (user.Address?.ToLower().Contains(word.ToLower()) ?? false) return true;

                                                                                       return false;
                                                                                   }));
        } 
    }
}
