/*
 * Reducer for the search-bar state: each recognised action yields a new SearchBarState through
 * With, and unknown actions return the previous instance unchanged. With does not carry Place
 * over, so every handled case except PickPlace clears the picked place.
 */
using Core.Domain.App.Actions;
using Core.Extensions;
using Core.Presentation.Map.Search.Actions;
using Core.Presentation.Map.Search.States;
using Redux;

namespace Core.Presentation.Map.Search.Reducer
{
    public static class SearchBarReducer
    {
        public static SearchBarState Reduce(SearchBarState previous, IAction action)
        {
            switch (action)
            {
                case ChangeSearchBar _:
                    // Negating a null bool? gives null, and With then keeps the old value, so a
                    // null IsOpen stays null.
                    return previous.With(IsOpen: !previous.IsOpen);
                case OpenPlaces _:
                    return previous.With(PlacesOpen: true);
                case HidePlaces _:
                    return previous.With(PlacesOpen: false);
                case PickPlace place:
                    return previous.With(PlacesOpen: false, Place: place.Place);
                case ReverseGeocoding.InProgress _:
                    return previous.With(Placemark: previous.Placemark.LoadingState());
                case ReverseGeocoding.Success succeeded:
                    return previous.With(Placemark: previous.Placemark.ResultState(succeeded.Placemark));
                case ReverseGeocoding.Failed _:
                    // A failure records an error, which UnknownPlacemark reports.
                    return previous.With(Placemark: previous.Placemark.ErrorState(new Domain.Errors.PlacesError()));
                // Moving to any state other than NormalState closes the search bar; NormalState
                // leaves it as is.
                case SetShareState state:
                    if (!(state.State is Presentation.Map.States.NormalState))
                    {
                        return previous.With(IsOpen: false);
                    }
                    return previous;
                default:
                    return previous;
            }
        }
    }
}
