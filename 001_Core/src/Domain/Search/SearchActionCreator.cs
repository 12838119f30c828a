/*
 * Runs the search and reverse-geocoding flows as thunks that a Redux-style store can dispatch, and
 * builds the plain actions that search screens send for filters and selections. Each thunk
 * dispatches a "started" action right away, does the network or geocoding call on the background
 * scheduler, and then dispatches a success or failure action. Every subscription is added to the
 * caller's CompositeDisposable. When the caller is not a presenter, the thunk clears that whole
 * collection once a result or error arrives.
 */
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Stations;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Core.Domain.App.ZALNODORApp;
using static Core.Extensions.DisposableExtensions;
using static Core.Extensions.StoreExtensions;
using static System.Reactive.Linq.Observable;

namespace Core.Domain.Search
{
    /// <summary>
    /// Search Action Creator
    /// </summary>
    public class SearchActionCreator
    {
        /// <summary>
        /// Public and private searches each have their own requested, failed and succeeded actions.
        /// The init action replaces the requested action for either kind when isInitSearch is set.
        /// </summary>
        private IAction InitSearchRequest(SearchTerms terms) => new InitSearchRequested(terms);

        private IAction SearchRequest(SearchTerms terms) => new SearchRequested(terms);

        private IAction SearchRequestFailed(Error error) => new SearchRequestFailed(error);

        private IAction SearchRequestSucceeded(IEnumerable<Vehicle> results, int total) => new SearchResultsReceived(results, total);

        private IAction PrivateSearchRequest(SearchTerms terms) => new PrivateSearchRequested(terms);

        private IAction PrivateSearchRequestFailed(Error error) => new PrivateSearchRequestFailed(error);

        private IAction PrivateSearchRequestSucceeded(IEnumerable<Vehicle> results, int total) => new PrivateSearchResultsReceived(results, total);

        public IAction UpdateFilter(Filter filter) => new FilterUpdated(filter);

        public IAction SelectSearchResult(int id) => new SearchResultSelected(id);

        public IAction SelectSearchStationResult(int id, bool isRental = false) => new StationSelected(id, isRental);

        public IAction SelectSearchStationRentalReturn(int id) => new StationRentalReturnSelected(id);

        public IAction SelectSearchStationRentalPickupDateTimeResult(DateTime pickupDateTime) => new StationRentalPickupDateSelected(pickupDateTime);

        public IAction SelectSearchStationRentalReturnDateTimeResult(DateTime returnDateTime) => new StationRentalReturnDateTimeSelected(returnDateTime);

        public IAction SelectSamePickupReturnPoints() => new StationRentalSamePointSelected();

        /// <summary>
        /// Makes the search.
        /// </summary>
        /// <returns>The search.</returns>
        /// <param name="terms">Terms.</param>
        public ActionsCreator<AppState> PublicSearch(SearchTerms terms, CompositeDisposable disposables, bool fromPresenter = true, bool isInitSearch = false)
        {
            // The returned delegate does nothing until the store runs it with its dispatch
            // function and state. Only dispatch is used.
            return (dispatch, state) =>
            {
                // Return's argument is evaluated when the delegate runs, so the requested action
                // is dispatched right away on the calling thread, before the subscription starts.
                // StartWith with no values adds nothing, and SelectMany discards the dispatched
                // action, using its single emission only to start the API call.
                Return(isInitSearch ? dispatch(InitSearchRequest(terms)) : dispatch(SearchRequest(terms)))
            .StartWith()
            .SelectMany(_ => Api.PublicSearch(terms))
            .SubscribeOn(BackgroundPolicy.Scheduler)
            .Subscribe(response =>
            {
                // A null response is dispatched as an empty list with a total of 0, so reducers
                // never get a null result set.
                dispatch(SearchRequestSucceeded(response?.Results ?? new List<Vehicle>(), response?.Total ?? 0));

                // Clear disposes every subscription in the shared collection, including this one,
                // and leaves it usable for later additions. Presenter callers keep theirs alive
                // until they dispose them.
                if (!fromPresenter)
                    disposables.Clear();

            }, error =>
            {
                dispatch(SearchRequestFailed(ErrorFactory.CreateError(error)));

                if (!fromPresenter)
                    disposables.Clear();

            }).DisposeWith(disposables);

            };
        }

        /// <summary>
        /// Works like PublicSearch but calls the authenticated endpoint. The token is read from the
        /// account manager only when the API call starts, not when this delegate is built.
        /// </summary>
        public ActionsCreator<AppState> Search(SearchTerms terms, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true, bool isInitSearch = false)
        {
            return (dispatch, state) =>
            {
                Return(isInitSearch ? dispatch(InitSearchRequest(terms)) : dispatch(PrivateSearchRequest(terms)))
            .StartWith()
            .SelectMany(_ => Api.Search(terms, manager.GetToken()))
            .SubscribeOn(BackgroundPolicy.Scheduler)
            .Subscribe(response =>
            {
                dispatch(PrivateSearchRequestSucceeded(response?.Results ?? new List<Vehicle>(), response?.Total ?? 0));

                if (!fromPresenter)
                    disposables.Clear();

            }, error =>
            {
                dispatch(PrivateSearchRequestFailed(ErrorFactory.CreateError(error)));

                if (!fromPresenter)
                    disposables.Clear();

            }).DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Turns a coordinate into the first placemark the device geocoder returns and dispatches
        /// it, or dispatches Failed.
        /// </summary>
        public ActionsCreator<AppState> FindLocation(double latitude, double longitude, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                Return(dispatch(new Core.Presentation.Map.Search.Actions.ReverseGeocoding.InProgress()))
                    .StartWith()
                    .SelectMany(a => FromAsync(token => Task.Run(() => Geocoding.GetPlacemarksAsync(latitude, longitude), token)))
                    .Select(placemarks => placemarks?.FirstOrDefault())
                    .Where(placemark => placemark != null)
                    .FirstAsync()
                    .SubscribeOn(BackgroundPolicy.Scheduler)
                    .Subscribe(placemark =>
                    {
                        dispatch(new Core.Presentation.Map.Search.Actions.ReverseGeocoding.Success(placemark));

                        if (!fromPresenter)
                            disposables.Clear();

                    }, error =>
                    {
                        dispatch(new Core.Presentation.Map.Search.Actions.ReverseGeocoding.Failed());

                        if (!fromPresenter)
                            disposables.Clear();

                    }).DisposeWith(disposables);
            };
        }
    }
}
