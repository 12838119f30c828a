/*
 * Snapshot of the search bar, holding the open flags, the reverse-geocoding placemark and the
 * picked place; it changes only by copying through With.
 */
using Xamarin.Essentials;
using Core.Data.DTO;
using Core.Domain.Async;

namespace Core.Presentation.Map.Search.States
{
    public class SearchBarState
    {
        /// <summary>
        /// Starts closed, with an empty Async placemark and no place.
        /// </summary>
        public SearchBarState()
        {
            IsOpen = false;
            Placemark = new Async<Placemark>();
            PlacesOpen = false;
            Place = null;
        }

        private SearchBarState(bool? isOpen, Async<Placemark> placemark, bool? placesOpen, Place place)
        {
            IsOpen = isOpen;
            PlacesOpen = placesOpen;
            Placemark = placemark;
            Place = place;
        }

        /// <summary>
        /// Null arguments keep the current IsOpen, Placemark and PlacesOpen, but Place is taken as
        /// passed, so omitting it resets Place to null. For example, With(PlacesOpen: true) on a
        /// state holding a place returns one with Place null.
        /// </summary>
        public SearchBarState With(bool? IsOpen = null, Async<Placemark> Placemark = null, bool? PlacesOpen = null, Place Place = null)
        {
            return new SearchBarState(
                    IsOpen ?? this.IsOpen,
                    Placemark ?? this.Placemark,
                    PlacesOpen ?? this.PlacesOpen,
                    Place
                    );
        }

        public bool? IsOpen { get; private set; }
        public Async<Placemark> Placemark { get; }
        public bool? PlacesOpen { get; private set; }
        public Place Place { get; private set; }
    }
}
