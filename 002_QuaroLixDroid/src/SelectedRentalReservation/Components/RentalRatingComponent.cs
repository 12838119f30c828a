/*
 * Shows the rating dialog as a child of the owning fragment when a ShowRentalRating state arrives.
 * It raises no events of its own, so UiEvents never emits. One RatingFragment is created on first
 * use and reused on later renders.
 */
using Core.Domain.Rating;
using Core.Presentation.Base;
using QuaroLix.Droid.Rating;
using System;
using System.Reactive.Linq;

namespace QuaroLix.Droid.SelectedRentalReservation.Components
{
    public class RentalRatingComponent
    {
        private RatingFragment _ratingFragment;
        public IObservable<UiEvent> UiEvents { get; }
        private SelectedRentalReservationFragment _owner;

        public RentalRatingComponent(SelectedRentalReservationFragment owner)
        {
            _owner = owner;
            this.UiEvents = Observable.Never<UiEvent>();
        }

        public void Render(UiState state)
        {
            if (state is ShowRentalRating)
            {
                _ratingFragment ??= new RatingFragment();
                _ratingFragment.SetRental(true);
                // Show is skipped while the fragment already has a dialog or is added, so repeated
                // ShowRentalRating states do not stack dialogs. ExecutePendingTransactions applies
                // the show at once, so IsAdded is already set by the next render.
                if (_ratingFragment.Dialog == null && !_ratingFragment.IsAdded)
                {
                    _ratingFragment.Show(_owner.ChildFragmentManager,nameof(RatingFragment));
                    _owner.ChildFragmentManager.ExecutePendingTransactions();

                }
            }
        }
    }
}
