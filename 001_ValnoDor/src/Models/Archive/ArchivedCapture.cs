/*
 * Plain record of an archived capture: club, description, thumbnail and replay path, with
 * CreationDate stamped in local time at construction.
 */
using ValnoDor.Models.Entities;
using System;

namespace ValnoDor.Models.Archive
{
    public class ArchivedCapture
    {
        public ArchivedCapture() { CreationDate = DateTime.Now; }

        public int Id { get; set; }
        public string Club { get; set; }
        public string Description { get; set; }
        public string Thumbnail { get; set; }
        public string ReplayPath { get; set; }
        public DateTime CreationDate { get;set; }
    }
}
