/*
 * Stores and edits marker types and the markers that place a type on a frame of a capture, all
 * through the injected IRepository. Most type methods find the type by name, and batch methods
 * loop over the single-name ones. UpdateCaptureMarkers compares a capture's stored markers with a
 * given list and deletes, inserts or updates to match. SaveCustomMarkers does the same for
 * non-predefined types, matching names without regard to case, and removes types that are absent
 * together with their markers through DeleteMarkerType.
 */
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.DAL;
using ValnoDor.Models.Entities;
using System.Linq;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System;

namespace ValnoDor.ApplicationLogic
{
    /// <summary>
    /// Logic for setMarkers and markerTypes
    /// </summary>
    [Export(typeof(IMarkersLogic))]
    [Export(typeof(MarkersLogic))]
    public class MarkersLogic:IMarkersLogic
    {
        private IRepository _repository;
        [ImportingConstructor]
        public MarkersLogic([Import]IRepository repository)
        {
            this._repository = repository;
        }
        public Marker AddMarker(int markerTypeId,int captureId,int frameIndex)
        {
            return _repository.Insert<Marker>(new Marker() { CaptureId = captureId, MarkerTypeId = markerTypeId,FrameIndex = frameIndex});
        }
        public List<Marker> GetMarkersForCapture(int captureId)
        {
            // The "MarkerType" include loads each marker's type so the IsEnabled filter can use
            // it; markers of disabled types are left out.
            return _repository.Get<Marker>(x => x.CaptureId == captureId && x.MarkerType.IsEnabled , "MarkerType").ToList();
        }

        public List<MarkerType> GetAllMarkerTypes()
        {
            return _repository.Get<MarkerType>().ToList();
        }
        public string GetMarkerColor(string name)
        {
            // When no type has this name, the fixed default colour is returned.
            return _repository.Get<MarkerType>(x => x.Name == name)?.FirstOrDefault()?.Color ?? "#00a553";
        }

        public void SaveMarkerColor(string name, string color)
        {
            _repository.Update<MarkerType>(new { Color = color }, x => x.Name == name);
        }

        public void SaveMarkerOrder(string name, int order)
        {
            _repository.Update<MarkerType>(new { Order = order }, x => x.Name == name);
        }
        public MarkerType AddMarkerType(string name)
        {
            // User-added types start enabled, available locally and not predefined.
            return _repository.Insert<MarkerType>(new MarkerType() { Name = name, IsPredefined = false, IsEnabled = true, AvailableLocal = true });
        }
        public bool DeleteMarkerType(string name, bool deleteSetMarkers = false)
        {
            // Null when no type has the name; SingleOrDefault throws if two types share it.
            var markerTypeId = _repository.Get<MarkerType>(x => x.Name == name)?.SingleOrDefault()?.Id;
            var markers = _repository.Get<Marker>(x => x.MarkerTypeId == markerTypeId);
            // An unknown name returns false before anything is deleted.
            if (!markerTypeId.HasValue) { return false; }
            if (markers.Any())
            {
                // A type still used by markers is kept, and false returned, unless the caller
                // allows deleting those markers too.
                if (!deleteSetMarkers) { return false; }
                foreach (var mr in markers)
                {
                    mr.MarkerType = null;
                    _repository.Delete(mr);
                }
            }
            _repository.Delete<MarkerType>(markerTypeId.Value);
            return true;
        }

        /// <summary>
        /// Syncs a capture's markers with the list, one marker per type: missing types are deleted,
        /// new ones inserted, changed frame indexes updated, and a null or empty list removes all.
        /// Only markers of enabled types are deleted: those of disabled types stay stored.
        /// Each marker's CaptureId must equal captureId, since inserts keep it and the update
        /// lookup filters on it.
        /// </summary>
        public void UpdateCaptureMarkers(List<Marker> markers, int captureId)
        {
            // A null list is treated as empty, so every marker of an enabled type is deleted.
            markers = markers ?? new List<Marker>();
            var existingMarkers = _repository.Get<Marker>(x => x.CaptureId == captureId, "MarkerType");
            // Example: stored markers of enabled types 1, 2 and 3 and a list with types 2 and 4
            // delete the markers of types 1 and 3.
            var deleted = existingMarkers.Where(x => x.MarkerType.IsEnabled && !markers.Any(y => x.MarkerTypeId == y.MarkerTypeId)).ToList();
            foreach (var marker in deleted)
                _repository.Delete<Marker>(marker.Id);
            // Continuing the example, type 4 is inserted and type 2 updated only if its frame
            // index differs; a list type whose stored marker belongs to a disabled type is not
            // inserted.
            var inserted =  markers.Where(x => !existingMarkers.Any(y => x.MarkerTypeId == y.MarkerTypeId)).ToList();
            var updated =  markers.Where(x => existingMarkers.Any(y => x.MarkerTypeId == y.MarkerTypeId && x.FrameIndex!=y.FrameIndex)).ToList();

            foreach (var marker in inserted)
            {
                var markerType = marker.MarkerType;
                marker.MarkerType = null; //prevent deep copy of type
                _repository.Insert(marker);
                // Restores the reference so the caller's object is unchanged after the insert.
                marker.MarkerType = markerType;
            }
            foreach (var marker in updated)
            {
                // The lookup uses the marker's own CaptureId, which is why it must equal
                // captureId.
                var existing = _repository.Get<Marker>(x => x.MarkerTypeId == marker.MarkerTypeId && x.CaptureId == marker.CaptureId).SingleOrDefault()?.Id;
                _repository.Update<Marker>(new { FrameIndex = marker.FrameIndex, DateUpdated = DateTime.UtcNow }, x => x.Id == existing);
            }
        }

        public void ToggleMarkerType(string name, bool enable = true)
        {
            _repository.Update<MarkerType>(new { IsEnabled = enable, DateUpdated = DateTime.UtcNow }, marker => marker.Name == name);
        }
        public void ToggleMarkerTypes(IDictionary<string, bool> markerTypes)
        {
            // Each entry is a separate update by name.
            foreach (var marker in markerTypes)
            {
                _repository.Update<MarkerType>(new { IsEnabled = marker.Value, DateUpdated = DateTime.UtcNow }, m => m.Name == marker.Key);

            }
        }
        public void SaveMarkerColors(IDictionary<string, string> markerColors)
        {
            foreach (var color in markerColors)
            {
                SaveMarkerColor(color.Key, color.Value);
            }
        }
        public void SaveMarkersOrder(IDictionary<string, int> orderedMarkers)
        {
            foreach (var order in orderedMarkers)
            {
                SaveMarkerOrder(order.Key, order.Value);
            }
        }
        public void SaveCustomMarkers(IDictionary<string, bool> markerTypes)
        {
            // Only non-predefined types are compared, so predefined types are never changed or
            // deleted here.
            var existing = _repository.Get<MarkerType>(x => x.IsPredefined == false).ToList();
            // Example: stored "Impact" and key "impact" match, so the type is updated and its name
            // saved as "impact".
            var toUpdate = existing.Where(x => markerTypes.Any(y => y.Key.ToLowerInvariant() == x.Name.ToLowerInvariant()));
            var toDelete = existing.Where(x => markerTypes.All(y => y.Key.ToLowerInvariant() != x.Name.ToLowerInvariant()));
            var toInsert = markerTypes.Where(x => existing.All(y => y.Name.ToLowerInvariant() != x.Key.ToLowerInvariant()));
            foreach (var marker in toUpdate)
            {
                // Keys must be unique ignoring case, since Single throws when two match.
                var toggle = markerTypes.Single(x => x.Key.ToLowerInvariant()==marker.Name.ToLowerInvariant());
                _repository.Update<MarkerType>(new { IsEnabled = toggle.Value, DateUpdated = DateTime.UtcNow, Name = toggle.Key  }, m => m.Id == marker.Id);
            }

            foreach (var marker in toInsert)
            {
                // Unlike AddMarkerType, AvailableLocal is left at its default here.
                _repository.Insert<MarkerType>(new MarkerType() { IsEnabled = marker.Value, Name = marker.Key, IsPredefined = false });
            }
            foreach (var marker in toDelete)
            {
                // Passing true also deletes the markers that use the absent type.
                DeleteMarkerType(marker.Name, true);
            }

        }
    }
 }
