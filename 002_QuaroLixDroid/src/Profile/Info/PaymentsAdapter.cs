/*
 * Lists payment methods in a RecyclerView, one row per item in the base adapter's Items. Every
 * view holder receives the adapter's two subjects, and a row click pushes that row's current
 * payment method into one of them. Callers subscribe to MakePrimaryObservable and
 * DeleteCardObservable to act on those requests.
 */
using System;
using System.Reactive.Linq;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Core.Data.DTO.Accounts;
using Core.Data.DTO.Cards;
using QuaroLix.Droid.Base;
using Observable = System.Reactive.Linq.Observable;
using System.Reactive.Subjects;

namespace QuaroLix.Droid.Profile.Info
{
    public class PaymentsAdapter : ZALNODORBaseAdapter<IPaymentMethod>
    {
        /// <summary>
        /// One subject is shared by all rows; AsObservable exposes it without letting subscribers
        /// call OnNext.
        /// </summary>
        private Subject<IPaymentMethod> _makePrimary = new Subject<IPaymentMethod>();
        public IObservable<IPaymentMethod> MakePrimaryObservable => Observable.AsObservable(_makePrimary);

        private Subject<IPaymentMethod> _deleteCard = new Subject<IPaymentMethod>();
        public IObservable<IPaymentMethod> DeleteCardObservable => Observable.AsObservable(_deleteCard);

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The cast relies on holders coming from OnCreateViewHolder below.
            var item = holder as PaymentsViewHolder;
            var card = Items[position];
            item.BindPaymentMethod(card);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_payment_method, parent, false);
            // Passing the subjects lets row clicks surface through the adapter's observables.
            return new PaymentsViewHolder(view, _makePrimary, _deleteCard);
        }
    }

    
    class PaymentsViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Replaced on every bind because holders are recycled; click handlers read it at click
        /// time, so they report the item currently shown.
        /// </summary>
        private IPaymentMethod _paymentMethod;

        public TextView Provider { get; }
        public TextView Delete { get; }
        public TextView Number { get; }
        public TextView Active { get; }
        public TextView Type { get; }

        public PaymentsViewHolder(View itemView, Subject<IPaymentMethod> makePrimary, Subject<IPaymentMethod> deleteCard) : base(itemView)
        {
            Provider = itemView.FindViewById<TextView>(Resource.Id.cp_provider);
            Number = itemView.FindViewById<TextView>(Resource.Id.cp_card_number);
            Active = itemView.FindViewById<TextView>(Resource.Id.cp_active_payment);
            Type = itemView.FindViewById<TextView>(Resource.Id.cp_type);
            Delete = ItemView.FindViewById<TextView>(Resource.Id.cp_delete);

            // IsActive returns a nullable bool, and comparing it with false drops both active and
            // null items, so only inactive methods raise make-primary.
            Observable.FromEventPattern(handler => Active.Click += handler, handler => Active.Click -= handler)
                .Where(_ => _paymentMethod.IsActive() == false)
                .Subscribe(_ => makePrimary.OnNext(_paymentMethod));

            // These subscriptions are made once per holder and live as long as the holder.
            Observable.FromEventPattern(handler => Delete.Click += handler, handler => Delete.Click -= handler)
                .Subscribe(_ => deleteCard.OnNext(_paymentMethod));
        }

        internal void BindPaymentMethod(IPaymentMethod card)
        {
            _paymentMethod = card;

            Provider.Text = card.GetProvider().ToString();
            Provider.Alpha = 0;
            // PayPal shows no number; otherwise the last digits are masked, e.g. "1234" becomes
            // "XXXX-XXXX-XXXX-1234".
            Number.Text = card.GetProvider() == CardProviders.Paypal ? "" : "XXXX-XXXX-XXXX-" + card.GetNumber();
            Active.Text = card.IsActive().Value ? ItemView.Context.GetString(Resource.String.AccountProfilePaymentMethodPrimary) : ItemView.Context.GetString(Resource.String.AccountProfilePaymentMethodMakePrimary);
            // Delete is hidden for the active method, so the primary one cannot be removed from
            // this list.
            Delete.Visibility = card.IsActive().Value ? ViewStates.Gone : ViewStates.Visible;

            Type.Text = card.GetTypeCard();
        }
    }
}
