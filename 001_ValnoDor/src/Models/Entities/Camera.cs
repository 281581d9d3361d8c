/*
 * Stores a camera's required serial number and its width and height as integers.
 */
using System.ComponentModel.DataAnnotations;

namespace ValnoDor.Models.Entities
{
    public class Camera : LocalSettingsBase
    {
        [Required]
        public string SerialNumber { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }
    }
}
