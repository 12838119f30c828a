/*
 * Wraps a search bar card made of a background, an icon, an address text and a scope image. It
 * shows or hides all four together, and it sets the address text from the map UI states passed to
 * Render. Taps on the background become search-bar-clicked events. Taps are throttled and are
 * dropped while the card is not visible, so a hidden bar emits nothing.
 */
using Android.Views;
using Android.Widget;
using Core.Presentation.Base;
using static Core.Presentation.Map.Search.States.SearchBarStates;
using Core.Presentation.Map.Search.UiEvents;
using Core.Presentation.Map.States;
using AndroidX.CardView.Widget;
using System;
using System.Reactive.Linq;

namespace QuaroLix.Droid.Map.Search
{
    public class SearchComponent
    {
        readonly ImageView _scope;
        readonly TextView _address;
        readonly CardView _background;
        readonly ImageView _searchIcon;
        /// <summary>
        /// Localized texts read once in the constructor: one is shown while a reverse address
        /// lookup runs, the other after the lookup fails.
        /// </summary>
        string NotFound { get; }
        string Searching { get; }

        public SearchComponent(View container)
        {
            _background = container.FindViewById<CardView>(Resource.Id.background);
            _searchIcon = container.FindViewById<ImageView>(Resource.Id.searchIcon);
            _address = container.FindViewById<TextView>(Resource.Id.address);
            _scope = container.FindViewById<ImageView>(Resource.Id.scope);
            NotFound = container.Context.GetString(Resource.String.not_found);
            Searching = container.Context.GetString(Resource.String.searching);

            // Throttle waits for 500 ms of quiet before it passes on the last tap, so a burst of
            // taps within half a second yields a single event. The visibility check runs when the
            // throttled tap comes out, not when the tap happened.
            UiEvents = Observable.FromEventPattern(
                handler => _background.Click += handler,
                handler => _background.Click -= handler
            ).Throttle(TimeSpan.FromMilliseconds(500))
            .Where(_ => _background.Visibility == ViewStates.Visible)
            .Select(_ => new SearchBarClicked());
        }

        public IObservable<UiEvent> UiEvents { get; private set; }

        public void Show()
        {
            _background.Visibility = _address.Visibility = _searchIcon.Visibility = _scope.Visibility = ViewStates.Visible;
        }

        public void Hide()
        {
            _background.Visibility = _address.Visibility = _searchIcon.Visibility = _scope.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Any state that matches no case is ignored, and the bar stays as it is.
        /// </summary>
        internal void Render(UiState state)
        {
            switch (state)
            {
                case Core.Presentation.Map.Search.States.SearchBarStates.Open _:
                    Show();
                    break;
                case Closed _:
                    Hide();
                    break;
                case AddressFound s:
                    BindAddress(s.Address);
                    break;
                case PlaceFound p:
                    BindAddress(p.Place.Name);
                    break;
                case CouldNotReverseAddress _:
                    BindAddress(NotFound);
                    break;
                case Reversing _:
                    BindAddress(Searching);
                    break;
            }
        }

        void BindAddress(string address)
        {
            _address.Text = address;
        }
    }
}
