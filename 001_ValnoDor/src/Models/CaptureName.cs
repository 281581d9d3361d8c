/*
 * Pairs a capture's file name with a user name.
 */
namespace ValnoDor.Models
{
    public class CaptureName
    {
        public string FileName { get; set; }
        public string UserName { get; set; }
    }
}
