/*
 * Groups club names into five categories and maps any club name to its category list, its category
 * title or its image path. Every lookup uses only the first word of the name, lowercased, so "Wood
 * 3" and "wood" hit the same case. The category lists are static instances, so a list returned for
 * a known club is the same object held in Categories and in the matching field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoDor.Models
{
    public static class ClubType
    {
        public static readonly List<string> Woods = new[] { "Driver", "Wood 3", "Wood 5", "Wood 7", "Wood 9" }.ToList();
        public static readonly List<string> Hybrids = new[] { "Hybrid 1", "Hybrid 2", "Hybrid 3", "Hybrid 4", "Hybrid 5", "Hybrid 6", "Hybrid 7" }.ToList();
        public static readonly List<string> Irons = new[] { "Iron 1", "Iron 2", "Iron 3", "Iron 4", "Iron 5", "Iron 6", "Iron 7", "Iron 8", "Iron 9" }.ToList();
        public static readonly List<string> Wedges = new[] { "Pitch", "Wedge 48", "Wedge 50", "Wedge 52", "Wedge 54", "Wedge 56", "Wedge 58", "Wedge 60", "Wedge 62", "Wedge 64" }.ToList();
        public static readonly List<string> Putters = new[] { "Putter" }.ToList();
        /// <summary>
        /// Keys are the same titles that GetCategoryName returns, and each value is the field
        /// instance above rather than a copy.
        /// </summary>
        public static readonly Dictionary<string, List<string>> Categories = new Dictionary<string, List<string>> { { "Woods", Woods }, { "Hybrids", Hybrids }, { "Irons", Irons }, { "Wedges", Wedges }, { "Putters", Putters } };
        private static readonly string _resource = "/Resources/clubs/";

        public static List<string> GetCategory(string club)
        {
            // Null, empty or blank input gives a new empty list rather than null.
            if (String.IsNullOrWhiteSpace(club)) return new List<string>();
            // Only the first space-separated word decides the case: "Wedge 56" gives "wedge" and
            // "Pitch" gives "pitch", and both map to Wedges.
            club = club.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.ToLowerInvariant();
            switch (club)
            {
                case "driver":
                case "wood":
                    return Woods;

                case "hybrid":
                    return Hybrids;

                case "wedge":
                case "pitch":
                    return Wedges;

                case "iron":
                    return Irons;

                case "putter":
                    return Putters;
                default:
                    // An unknown first word comes back as a new one-item list holding the
                    // lowercased word, so "Chipper X" gives a list holding "chipper".
                    return new List<string>(new[] { club });
            }
        }

        /// <summary>
        /// Follows the same first-word rule as GetCategory, but blank or unknown input gives an
        /// empty string.
        /// </summary>
        public static string GetCategoryName(string club)
        {
            if (String.IsNullOrWhiteSpace(club)) return "";
            club = club.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.ToLowerInvariant();
            switch (club)
            {
                case "driver":
                case "wood":
                    return "Woods";

                case "hybrid":
                    return "Hybrids";

                case "wedge":
                case "pitch":
                    return "Wedges";

                case "iron":
                    return "Irons";

                case "putter":
                    return "Putters";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds the resource path from the club kind plus a suffix, so "Wood 5" with selected
        /// false gives "/Resources/clubs/wood unselected.png". Driver and wood get separate images
        /// even though both belong to Woods.
        /// </summary>
        public static string GetImagePath(string club, bool selected = false)
        {
            var extension = selected ? " selected.png" : " unselected.png";
            // Blank names fall back to the iron image, as unrecognised names do in the default
            // case.
            if (String.IsNullOrWhiteSpace(club)) return _resource + "iron" + extension;
            club = club.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.ToLowerInvariant();
            switch (club)
            {
                case "driver":
                    return _resource + "driver" + extension;
                case "wood":
                    return _resource + "wood" + extension;
                case "hybrid":
                    return _resource + "hybrid" + extension;
                case "wedge":
                case "pitch":
                    return _resource + "wedge" + extension;
                case "iron":
                    return _resource + "iron" + extension;
                case "putter":
                    return _resource + "putter" + extension;
                default:
                    return _resource + "iron" + extension;
            }
        }
    }
}
