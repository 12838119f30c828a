/*
 * Hosts the selected rental reservation screen and links its UI components to two presenters.
 * OnCreateView inflates the layout, creates the components on it, and resolves the presenters from
 * the dependency container. Each OnStart wires subscriptions again, and each OnStop stops both
 * presenters. Presenter output is published once and shared by every component's Render, and each
 * subscription is kept in the presenter's Disposables so the next start can clear it.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Autofac;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.MapRental.Components;
using QuaroLix.Droid.SelectedRentalReservation.Components;
using Core.Data.Di;
using Core.Presentation.RentalReservationDetails;
using Core.Presentation.PaymentPresenter;
using Core.Presentation.Base;
using Core.Extensions;
using AndroidX.AppCompat.App;

namespace QuaroLix.Droid.SelectedRentalReservation
{
    public class SelectedRentalReservationFragment : Fragment
    {
        private RentalReservationDetailsPresenter _presenter;
        private RentalRatingComponent _rentalRatingComponent;
        private RentalReservationDetailsComponent _rentalReservationDetailsComponent;
        private MoreEquipmentsComponent _moreEquipmentsComponent;
        private ConfirmCancelationComponent _confirmCancelationComponent;
        private ExtendStep1ReservationComponent _extendStep1ReservationComponent;
        private ExtendStep2ReservationComponent _extendStep2ReservationComponent;
        private ErrorComponent _errorComponent;
        private PaymentsPresenter _paymentsPresenter;
        private PaymentsComponent _paymentsComponent;
        protected int LayoutResource => Resource.Layout.selected_rental_reservation_layout;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(LayoutResource, container, false);

            // The host Context is cast to MainActivity, so this fragment can only be attached to
            // that activity type; any other host throws an invalid cast.
            _rentalReservationDetailsComponent = new RentalReservationDetailsComponent(view, (MainActivity)Context, ChildFragmentManager);
            _moreEquipmentsComponent = new MoreEquipmentsComponent(view);
            _confirmCancelationComponent = new ConfirmCancelationComponent(view);
            _extendStep1ReservationComponent = new ExtendStep1ReservationComponent(view);
            _extendStep2ReservationComponent = new ExtendStep2ReservationComponent(view);
            _rentalRatingComponent = new RentalRatingComponent(this);
            _errorComponent = new ErrorComponent((MainActivity)Context, true);
            _paymentsComponent = new PaymentsComponent((MainActivity)Context);

            // Presenters come from the container on each view creation, replacing any earlier
            // instances.
            _presenter =
                Ioc.Container.Resolve<RentalReservationDetailsPresenter>();
            _paymentsPresenter = Ioc.Container.Resolve<PaymentsPresenter>();

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            Start();
        }

        public override void OnStop()
        {
            base.OnStop();
            Stop();
        }

        public void Start()
        {
            SetupSubscriptions();
        }

        public void Stop()
        {
            _presenter?.Stop();
            _paymentsPresenter?.Stop();
        }

        private void SetupSubscriptions()
        {
            // Disposing the subscriptions left from an earlier start prevents two sets of renders
            // running after a stop and start.
            if (_presenter?.Disposables?.Count > 0)
            {
                _presenter?.Disposables?.Clear();
            }

            // All component events feed one presenter, and Publish makes its output a single
            // upstream subscription shared by the seven Render subscribers below.
            var observable = _presenter.Start(Observable.Merge(
            _rentalReservationDetailsComponent?.UiEvents,
            _moreEquipmentsComponent?.UiEvents,
            _errorComponent?.UiEvents,
            _rentalRatingComponent?.UiEvents,
            _extendStep1ReservationComponent?.UiEvents,
            _extendStep2ReservationComponent?.UiEvents,
            _confirmCancelationComponent?.UiEvents)).Publish();

            observable.Subscribe(_rentalReservationDetailsComponent.Render).DisposeWith(_presenter.Disposables);
            observable.Subscribe(_moreEquipmentsComponent.Render).DisposeWith(_presenter.Disposables);
            observable.Subscribe(_errorComponent.Render).DisposeWith(_presenter.Disposables);
            observable.Subscribe(_rentalRatingComponent.Render).DisposeWith(_presenter.Disposables);
            observable.Subscribe(_extendStep1ReservationComponent.Render).DisposeWith(_presenter.Disposables);
            observable.Subscribe(_extendStep2ReservationComponent.Render).DisposeWith(_presenter.Disposables);
            observable.Subscribe(_confirmCancelationComponent.Render).DisposeWith(_presenter.Disposables);

            // Connect runs only after every Render is subscribed, so no component misses the first
            // states; the connection is disposed together with them.
            observable.Connect().DisposeWith(_presenter.Disposables);

            // The Cardlink page of the pay and cancel buttons, started after the screen's
            // presenter has cleared an earlier payment.
            if (_paymentsPresenter?.Disposables?.Count > 0)
            {
                _paymentsPresenter?.Disposables?.Clear();
            }
            // The payments flow has its own presenter and disposables, separate from the
            // reservation stream.
            _paymentsPresenter.Start(_paymentsComponent.UiEvents)
                .Subscribe(_paymentsComponent.Render).DisposeWith(_paymentsPresenter.Disposables);
        }

        internal bool WillConsumeBackPress()
        {
            // Returns true in every case, so callers treat each back press as handled here.
            return true;
        }
    }
}
