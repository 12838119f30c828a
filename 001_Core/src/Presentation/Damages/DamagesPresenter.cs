using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Lock.Damages;
using Core.Domain.Photo;
using Core.Domain.Reservation;
using Core.Domain.Tabs;
using Core.Extensions;
using Core.Presentation.Base;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Core.Presentation.Damages
{
    /// <summary>
    /// Presenter for the damage report: step 1 marks the damaged parts, step 2 takes up to six
    /// photos, then the report is sent for the current reservation.
    /// </summary>
    public class DamagesPresenter : BasePresenter<IDamagesView>
    {
        private readonly IAccountManager _accountManager;
        private readonly DamagesActionCreator _damagesActionCreator;
        private readonly Damage _damage = new Damage();
        private readonly SortedDictionary<int, string> _photos = new SortedDictionary<int, string>();

        public DamagesPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, DamagesActionCreator damagesActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _damagesActionCreator = damagesActionCreator;
        }

        /// <summary>
        /// Skip(1) drops the report status current at subscription, so only a report sent from
        /// this screen closes it; a status with the same values (ResetError copies it) is no change.
        /// </summary>
        public override void StartSubscriptions()
        {
            DamagesInteractor.TripFlag
                .Subscribe(tripState => View?.ShowTripState(tripState == DamagesInteractor.TripState.BeforeTrip))
                .DisposeWith(Disposables);

            DamagesInteractor.ShowDamagedParts
                .Subscribe(show => View?.ShowDamagedParts(show))
                .DisposeWith(Disposables);

            ReservationInteractor.DamageReportSent
                .DistinctUntilChanged(a => (a.Loading, a.Result, a.Error))
                .Skip(1)
                .Subscribe(OnDamageReportSent)
                .DisposeWith(Disposables);

            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        private void OnDamageReportSent(Async<bool?> async)
        {
            View?.ShowDamagesSentLoading(async.Loading);
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            if (async.Result == true)
            {
                if (IsRental())
                    View?.NavigateBackToSelectedRentalReservation();
                else
                    View?.ShowLockScreen();
            }
        }

        /// <summary>
        /// Each change toggles the part, as the check box does.
        /// </summary>
        public void DamageMarkerCheckedChanged(DamageMarkers marker)
        {
            switch (marker)
            {
                case DamageMarkers.Front: _damage.Front = 1 - _damage.Front; break;
                case DamageMarkers.FrontBumper: _damage.FrontBumper = 1 - _damage.FrontBumper; break;
                case DamageMarkers.StartUpper: _damage.StartUpper = 1 - _damage.StartUpper; break;
                case DamageMarkers.StartLower: _damage.StartLower = 1 - _damage.StartLower; break;
                case DamageMarkers.Back: _damage.Back = 1 - _damage.Back; break;
                case DamageMarkers.BackBumper: _damage.BackBumper = 1 - _damage.BackBumper; break;
                case DamageMarkers.EndUpper: _damage.EndUpper = 1 - _damage.EndUpper; break;
                case DamageMarkers.EndLower: _damage.EndLower = 1 - _damage.EndLower; break;
            }
        }

        /// <summary>
        /// A new photo for a slot replaces the one taken before; a cancelled photo changes nothing.
        /// </summary>
        public void TakePhotoClicked(int slot)
        {
            ShowPhotoInSlot(CrossMedia.Current.TakePhotoAsync(PhotoSettings.GenerateTakePhotoSettings()), slot);
        }

        /// <summary>
        /// A photo picked from the gallery for a slot replaces the one before, as a new photo does.
        /// </summary>
        public void PickPhotoClicked(int slot)
        {
            ShowPhotoInSlot(CrossMedia.Current.PickPhotoAsync(PhotoSettings.GeneratePickPhotoSettings()), slot);
        }

        private void ShowPhotoInSlot(Task<MediaFile> mediaFile, int slot)
        {
            mediaFile
                .ToObservable()
                .Select(media => File.ReadAllBytes(media.Path))
                .Select(Convert.ToBase64String)
                .ManageThreading()
                .Subscribe(photo =>
                {
                    _photos[slot] = photo;
                    View?.ShowImgThumbnail(photo, slot);
                }, _ => { })
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// fromUser is true for a tap on Next, false when the parts step is skipped; the step then
        /// shows without a transition.
        /// </summary>
        public void NextButtonClicked(bool fromUser)
        {
            View?.ShowStep2(fromUser);
        }

        /// <summary>
        /// Photos go in slot order.
        /// </summary>
        public void SaveButtonClicked()
        {
            var report = new DamageReport { Damage = _damage, Images = _photos.Values.ToList() };
            ZALNODORApp.Store.Dispatch(_damagesActionCreator.SendDamageReport(_accountManager, report, Disposables, true));
        }

        public void CloseDamages()
        {
            if (IsRental())
                View?.NavigateBackToSelectedRentalReservation();
            else
                View?.NavigateBackToLock();
        }

        public void InfoClicked()
        {
            View?.ShowInfo(ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Url?.Information);
        }

        public void GetTelephoneNumber()
        {
            View?.ShowPhoneForCall(ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Phone?.Emergency ?? string.Empty);
        }

        private static bool IsRental() => ZALNODORApp.Store.GetState().TabState.CurrentTab == Tabs.Rental;
    }
}
