/*
 * Common base for stored records: the constructor stamps each new instance with the configured app
 * version, a UTC creation time and local-only availability, and derived constructors may change
 * these afterwards.
 */
using System;
using System.Configuration;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValnoDor.Models.Entities
{
    public class EntityBase
    {
        public EntityBase()
        {
            // Reads the "version" app setting; a missing key leaves AppVersion null.
            AppVersion = ConfigurationManager.AppSettings["version"];
            CreationDate = DateTime.UtcNow;
            AvailableLocal = true;
            AvailableOnline = false;
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public bool? AvailableLocal { get; set; }
        public bool? AvailableOnline { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? LastEdit { get; set; }
        public DateTime? LastCloudUpload { get; set; }
        public DateTime? LastCloudDownload { get; set; }
        public string AppVersion { get; set; }
    }
}
