/*
 * Drives the map's navigation bar, which exists in two layouts: a tabs variant with search,
 * location and filter buttons, and a plain variant that adds a profile button. The constructor
 * picks one layout for the component's lifetime, hides the other, and wires only the chosen
 * layout's clicks into UiEvents. Show and Hide toggle that layout through a two-value open or
 * closed state. Render sets the profile icon from the login state, and the filter icon's opacity
 * and drawable from the filter state. SetMap must run before any filter click, because that click
 * reads the map camera.
 */
using System;
using System.Reactive.Linq;
using Android.Content;
using Android.Widget;
using AndroidX.CardView.Widget;
using static Core.Domain.Auth.UserStates;
using Core.Presentation.Base;
using Core.Presentation.Filter.States;
using Core.Presentation.Map.NavigationBar.UiEvents;
using Google.Android.Material.Snackbar;

using Android.Gms.Maps;
using Android.Views;

namespace QuaroLix.Droid.Map.NavBar
{

    public class NavigationBarComponent
    {
        /// <summary>
        /// Holds Closed or Opened. It starts at 0, which is Closed, so IsOpen is false until Show
        /// runs, even though the constructor leaves the chosen layout visible.
        /// </summary>
        private int _state;
        private const int Closed = 0;
        private const int Opened = 1;

        public bool IsFilterEnabled { get; set; }

        public bool IsOpen => _state == Opened;

        private readonly CardView _background_tabs;
        private readonly ImageButton _search_tabs;
        private readonly ImageButton _location_tabs;
        private readonly ImageButton _filter_tabs;

        private readonly CardView _background;
        private readonly ImageButton _search;
        private readonly ImageButton _location;
        private readonly ImageButton _filter;
        private readonly ImageButton _profile;

        /// <summary>
        /// Supplied later through SetMap and read lazily inside the filter click selectors, so each
        /// click captures the camera as it is at that moment.
        /// </summary>
        private GoogleMap _uiView;

        /// <summary>
        /// Fixed at construction; every method branches on it so it touches only the active
        /// layout's views.
        /// </summary>
        private bool _hasTabs = false;


        public IObservable<UiEvent> UiEvents { get; }

        public NavigationBarComponent(View container, bool hasTabs)
        {
            _hasTabs = hasTabs;

            _background_tabs = container.FindViewById<CardView>(Resource.Id.card_background_tabs);
            _search_tabs = container.FindViewById<ImageButton>(Resource.Id.button_search_tabs);
            _location_tabs = container.FindViewById<ImageButton>(Resource.Id.button_location_tabs);
            _filter_tabs = container.FindViewById<ImageButton>(Resource.Id.button_filter_tabs);

            _background = container.FindViewById<CardView>(Resource.Id.card_background);
            _search = container.FindViewById<ImageButton>(Resource.Id.button_search);
            _location = container.FindViewById<ImageButton>(Resource.Id.button_location);
            _filter = container.FindViewById<ImageButton>(Resource.Id.button_filter);
            _profile = container.FindViewById<ImageButton>(Resource.Id.button_profile);

            // Both layouts' views are looked up before this branch, so the container must hold
            // every id. Otherwise FindViewById yields null and the visibility writes below throw.
            if (_hasTabs)
            {
                _background.Visibility = ViewStates.Gone;
                _search.Visibility = ViewStates.Gone;
                _location.Visibility = ViewStates.Gone;
                _filter.Visibility = ViewStates.Gone;
                _profile.Visibility = ViewStates.Gone;

                _background_tabs.Visibility = ViewStates.Visible;
                _search_tabs.Visibility = ViewStates.Visible;
                _location_tabs.Visibility = ViewStates.Visible;
                _filter_tabs.Visibility = ViewStates.Visible;

                // Merge<UiEvent> gives the three differently typed click streams one common
                // element type. Each subscriber attaches its own handlers. FilterClicked snapshots
                // the camera target and zoom at click time: a camera centred at 37.98, 23.72 with
                // zoom 14 sends exactly those three values.
                UiEvents = Observable.Merge<UiEvent>
                (
                    Observable.FromEventPattern(
                            handler => _search_tabs.Click += handler,
                            handler => _search_tabs.Click -= handler)
                        .Select(_ => new SearchClicked()),

                    Observable.FromEventPattern(
                            handler => _location_tabs.Click += handler,
                            handler => _location_tabs.Click -= handler)
                        .Select(_ => new LocationClicked()),

                    Observable.FromEventPattern(
                            handler => _filter_tabs.Click += handler,
                            handler => _filter_tabs.Click -= handler)
                        .Select(_ => new FilterClicked(_uiView.CameraPosition.Target.Latitude,
                            _uiView.CameraPosition.Target.Longitude,
                            _uiView.CameraPosition.Zoom))
                );
            }
            else
            {
                _background.Visibility = ViewStates.Visible;
                _search.Visibility = ViewStates.Visible;
                _location.Visibility = ViewStates.Visible;
                _filter.Visibility = ViewStates.Visible;
                _profile.Visibility = ViewStates.Visible;

                _background_tabs.Visibility = ViewStates.Gone;
                _search_tabs.Visibility = ViewStates.Gone;
                _location_tabs.Visibility = ViewStates.Gone;
                _filter_tabs.Visibility = ViewStates.Gone;

                // Same wiring as the tabs branch, plus the profile button, which exists only in
                // this layout.
                UiEvents = Observable.Merge<UiEvent>
                (
                    Observable.FromEventPattern(
                            handler => _search.Click += handler,
                            handler => _search.Click -= handler)
                        .Select(_ => new SearchClicked()),

                    Observable.FromEventPattern(
                            handler => _location.Click += handler,
                            handler => _location.Click -= handler)
                        .Select(_ => new LocationClicked()),

                    Observable.FromEventPattern(
                            handler => _filter.Click += handler,
                            handler => _filter.Click -= handler)
                        .Select(_ => new FilterClicked(_uiView.CameraPosition.Target.Latitude,
                            _uiView.CameraPosition.Target.Longitude,
                            _uiView.CameraPosition.Zoom)),

                    Observable.FromEventPattern(
                            handler => _profile.Click += handler,
                            handler => _profile.Click -= handler)
                        .Select(_ => new ProfileClicked())
                );
            }
        }

        /// <summary>
        /// Stores the map whose camera the filter clicks read; calling it again replaces the
        /// reference for later clicks.
        /// </summary>
        public void SetMap(GoogleMap map)
        {
            _uiView = map;
        }

        public void Show()
        {
            _state = Opened;
            AnimateVisibility();
        }

        /// <summary>
        /// Closing hides the background card as well as the buttons of the active layout.
        /// </summary>
        public void Hide()
        {
            _state = Closed;
            AnimateVisibility();
        }

        /// <summary>
        /// Sets visibility directly to Visible or Gone. Only the active layout is touched, so the
        /// inactive one stays Gone as the constructor left it.
        /// </summary>
        private void AnimateVisibility()
        {
            if (_hasTabs)
            {
                _background_tabs.Visibility = _state == Opened ? ViewStates.Visible : ViewStates.Gone;
                _search_tabs.Visibility = _state == Opened ? ViewStates.Visible : ViewStates.Gone;
                _location_tabs.Visibility = _state == Opened ? ViewStates.Visible : ViewStates.Gone;
                _filter_tabs.Visibility = _state == Opened ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                _background.Visibility = _state == Opened ? ViewStates.Visible : ViewStates.Gone;
                _search.Visibility = _state == Opened ? ViewStates.Visible : ViewStates.Gone;
                _location.Visibility = _state == Opened ? ViewStates.Visible : ViewStates.Gone;
                _filter.Visibility = _state == Opened ? ViewStates.Visible : ViewStates.Gone;
                _profile.Visibility = _state == Opened ? ViewStates.Visible : ViewStates.Gone;
            }

        }

        /// <summary>
        /// Enabled draws the filter icon fully opaque at alpha 255; disabled draws it at 125 of
        /// 255, about half transparent. The button still receives clicks, because only its drawable
        /// changes.
        /// </summary>
        internal void SetFilterEnabled(bool enabled)
        {
            if (_hasTabs)
            {
                _filter_tabs.Drawable.Alpha = enabled ? 255 : 125;
            }
            else
            {
                _filter.Drawable.Alpha = enabled ? 255 : 125;
            }
        }

        /// <summary>
        /// Picks ic_filters_active when a filter is applied and ic_filters otherwise, on whichever
        /// layout is active.
        /// </summary>
        internal void SetFilterDrawable(bool hasFilter)
        {
            if (_hasTabs)
            {
                if (hasFilter)
                {
                    _filter_tabs.SetImageDrawable(_filter.Context.GetDrawable(Resource.Drawable.ic_filters_active));
                }
                else
                {
                    _filter_tabs.SetImageDrawable(_filter.Context.GetDrawable(Resource.Drawable.ic_filters));
                }
            }
            else
            {
                if (hasFilter)
                {
                    _filter.SetImageDrawable(_filter.Context.GetDrawable(Resource.Drawable.ic_filters_active));
                }
                else
                {
                    _filter.SetImageDrawable(_filter.Context.GetDrawable(Resource.Drawable.ic_filters));
                }
            }
        }

        /// <summary>
        /// Login states only change the profile icon, so the tabs layout ignores them. AlphaOn
        /// restores full opacity and refreshes the icon from HasFilter. AlphaOff only dims the icon
        /// and keeps whichever drawable was last set. Any other state passes through with no
        /// effect.
        /// </summary>
        internal void Render(UiState state)
        {
            switch (state)
            {
                case UserIsLogged _:
                case UserIsAutoLogged _:
                    if (!_hasTabs) _profile.SetImageDrawable(_profile.Context.GetDrawable(Resource.Drawable.ic_profile_collapsed));
                    break;

                case UserNotLogged _:
                    if (!_hasTabs) _profile.SetImageDrawable(_profile.Context.GetDrawable(Resource.Drawable.ic_profile));
                    break;

                case Core.Presentation.Filter.States.FilterStates.AlphaOn a:
                    SetFilterEnabled(true);
                    SetFilterDrawable(a.HasFilter);
                    break;

                case Core.Presentation.Filter.States.FilterStates.AlphaOff _:
                    SetFilterEnabled(false);
                    break;
            }
        }
    }
}
