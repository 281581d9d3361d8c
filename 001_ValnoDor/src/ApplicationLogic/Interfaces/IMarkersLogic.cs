/*
 * Declares marker types, identified by name, and markers placed on capture frames. Each type's
 * enabled state, color and display order are set through name-keyed dictionaries.
 */
using System.Collections.Generic;
using ValnoDor.Models.Entities;

namespace ValnoDor.ApplicationLogic.Interfaces
{
    public interface IMarkersLogic
    {
        Marker AddMarker(int markerTypeId, int captureId, int frameIndex);

        MarkerType AddMarkerType(string name);

        /// <summary>
        /// deleteSetMarkers defaults to false, and the bool result reports the outcome.
        /// </summary>
        bool DeleteMarkerType(string name, bool deleteSetMarkers = false);

        List<MarkerType> GetAllMarkerTypes();

        List<Marker> GetMarkersForCapture(int captureId);

        void ToggleMarkerType(string name, bool enable = true);

        /// <summary>
        /// Takes the full marker list for one capture at once.
        /// </summary>
        void UpdateCaptureMarkers(List<Marker> markers, int captureId);

        void ToggleMarkerTypes(IDictionary<string, bool> markerTypes);
        void SaveCustomMarkers(IDictionary<string, bool> markerTypes);

        void SaveMarkerColor(string name, string color);
        void SaveMarkerColors(IDictionary<string, string> markerTypes);
        string GetMarkerColor(string name);
        void SaveMarkersOrder(IDictionary<string, int> orderedMarkers);
    }
}
