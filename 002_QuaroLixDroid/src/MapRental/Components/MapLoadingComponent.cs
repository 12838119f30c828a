/*
 * Toggles the map's progress spinner around station rental requests and emits no UI events.
 */
using System;
using System.Reactive.Linq;
using Android.Views;
using Android.Widget;
using Core.Presentation.Base;
using Core.Presentation.Map.States;

namespace QuaroLix.Droid.MapRental.Components
{

    public class MapLoadingComponent
    {

        private readonly ProgressBar _loading;
        public IObservable<UiEvent> UiEvents { get; }

        public MapLoadingComponent(View view)
        {
            _loading = view.FindViewById<ProgressBar>(Resource.Id.map_loading);
            UiEvents = Observable.Never<UiEvent>();
        }

        internal void Render(UiState state)
        {
            switch (state)
            {
                // The spinner appears when a station request starts and hides only when a
                // StationsRentalReceivedOrErrored state arrives.
                case StationRentalRequestStarted stationRequest:
                    _loading.Visibility = ViewStates.Visible;
                    break;
                case StationsRentalReceivedOrErrored received:
                    _loading.Visibility = ViewStates.Gone;
                    break;
            }
        }
    }
}
