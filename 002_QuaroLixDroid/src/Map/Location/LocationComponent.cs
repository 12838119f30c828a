/*
 * Shows a snackbar while location permission is denied and removes it once permission is granted,
 * emitting OpenSettingsClicked when its action is tapped. The snackbar is built lazily and reused
 * across repeated Denied renders. Hide clears it, so the next denial builds a fresh one.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using FFImageLoading;
using FFImageLoading.Transformations;
using Google.Android.Material.Snackbar;
using Core.Domain.Auth;
using static Core.Domain.Auth.UserStates;
using Core.Domain.Errors;
using Core.Presentation.Base;
using Core.Domain.App.UiEvents;
using Core.Presentation.UserLocation.States;
using QuaroLix.Droid.Main;
using Fragment = AndroidX.Fragment.App.Fragment;
using View = Android.Views.View;

namespace QuaroLix.Droid.Map.Location
{
    internal class LocationComponent
    {

        public IObservable<UiEvent> UiEvents { get; }

        private readonly View _rootView;
        private Snackbar _uiView;

        private readonly Subject<UiEvent> _emitter;


        public LocationComponent(View rootView)
        {
            _rootView = rootView;
            _emitter = new Subject<UiEvent>();

            UiEvents = _emitter.AsObservable();
        }

        public void Render(UiState state)
        {
            switch (state)
            {
                case Denied d: Show(); break;
                case Granted g: Hide(); break;
            }
        }

        private void Show()
        {
            if (_uiView == null)
            {
                // The message text comes from the hosting MainActivity, so the root view's context
                // must be that activity.
                _uiView = Snackbar.Make(_rootView, (_rootView.Context as MainActivity).GetErrorMessage(new Core.Domain.Errors.LocationError.PermissionsDeniedForLocation()), -2);
                _uiView.SetAction("SETTINGS", (_) => OnClick());
            }

            // Repeated Denied states do not show or queue the same snackbar twice.
            if (!_uiView.IsShownOrQueued)
            {
                _uiView.Show();
            }
        }

        private void Hide()
        {
            _uiView?.Dismiss();
            _uiView = null;
        }

        /// <summary>
        /// Dismisses without clearing the field, so a later Denied shows this same snackbar
        /// instance again.
        /// </summary>
        private void OnClick()
        {
            _emitter.OnNext(new OpenSettingsClicked());
            _uiView?.Dismiss();
        }
    }
}
