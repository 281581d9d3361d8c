/*
 * Defines a marker type record whose name is unique and at most 100 characters long, with defaults
 * set when an instance is built.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValnoDor.Models.Entities
{
    public class MarkerType : EntityBase
    {
        #region Constructors

        public MarkerType()
        {
            // New instances start enabled and carry a default hex colour string.
            IsEnabled = true;
            Color = "#00a553";
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// A database index enforces uniqueness, so saving two marker types with the same name
        /// fails.
        /// </summary>
        [Index(IsUnique = true)]
        [StringLength(100)]
        public string Name { get; set; }

        public bool IsPredefined { get; set; }

        public bool IsEnabled { get; set; }

        public string Color { get; set; }

        public int Order { get; set; }

        #endregion Properties
    }
}
