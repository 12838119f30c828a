/*
 * Exposes the search-bar slice of the Redux store as streams of UI states for the map. Each
 * property reads one field of SearchBarState, filters out empty values and maps what remains to a
 * state object. Because the properties are expression-bodied, each access builds a new observable
 * chain.
 */
using System;
using System.Reactive.Linq;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Map.Search.Actions;
using Core.Presentation.Map.Search.States;
using Core.Presentation.Map.States;
using Xamarin.Essentials;

namespace Core.Presentation.Map.Search.Interactor
{
    public static class SearchBarInteractor
    {
        /// <summary>
        /// Null values are dropped and repeats suppressed, so a view sees Open or Closed only when
        /// the flag flips; false maps to Closed and true to Open.
        /// </summary>
        public static IObservable<UiState> IsOpen =>
            ZALNODORApp.Store
                .Select(state => state.SearchBarState.IsOpen)
                .Where(isOpen => isOpen != null)
                .DistinctUntilChanged()
                .Select(isOpen =>
                {
                    if (isOpen != null && !(bool)isOpen)
                    {
                        return (SearchBarStates)new SearchBarStates.Closed();
                    }

                    return (SearchBarStates)new SearchBarStates.Open();
                });
        /// <summary>
        /// Same pattern as IsOpen: false gives HidePlaces and true gives ShowPlaces.
        /// </summary>
        public static IObservable<UiState> PlacesOpen =>
            ZALNODORApp.Store
                .Select(state => state.SearchBarState.PlacesOpen)
                .Where(isOpen => isOpen != null)
                .DistinctUntilChanged()
                .Select(isOpen =>
                {
                    if (isOpen != null && !(bool)isOpen)
                    {
                        return (SearchBarStates)new SearchBarStates.HidePlaces();
                    }

                    return (SearchBarStates)new SearchBarStates.ShowPlaces();
                });

        /// <summary>
        /// A null Place is filtered out rather than reported. SearchBarState.With produces a null
        /// Place for any update that does not pass one.
        /// </summary>
        public static IObservable<UiState> Place =>
            ZALNODORApp.Store
                .Select(state => state.SearchBarState.Place)
                .Where(place => place != null)
                .DistinctUntilChanged()
                .Select(place => new PlaceFound(place));

        /// <summary>
        /// There is no DistinctUntilChanged here, so every store update emits again while a
        /// placemark result is held. An empty address from PositionToAddress becomes
        /// CouldNotReverseAddress.
        /// </summary>
        public static IObservable<UiState> PlacemarkFound =>
            ZALNODORApp.Store
                .Select(state => state.SearchBarState.Placemark)
                .Where(async => async.Result != null)
                .Select(async => async.Result.PositionToAddress())
                .Select((address) =>
                {
                    if (!string.IsNullOrEmpty(address))
                    {
                        return (UiState)new SearchBarStates.AddressFound(address);
                    }
                    else
                    {
                        return (UiState)new SearchBarStates.CouldNotReverseAddress();
                    }
                });
        public static IObservable<UiState> UnknownPlacemark =>
            ZALNODORApp.Store
                .Select(state => state.SearchBarState.Placemark.Error)
                .Where(e => e != null)
                .Select((address) => new SearchBarStates.CouldNotReverseAddress());

        /// <summary>
        /// Emits Reversing while the placemark is loading; repeated emissions of the same loading
        /// Async are suppressed.
        /// </summary>
        public static IObservable<UiState> Reversing =>
            ZALNODORApp.Store
                .Select(state => state.SearchBarState.Placemark)
                .Where(async => async.Loading)
                .DistinctUntilChanged()
                .Select(address => new SearchBarStates.Reversing());
    }
}
