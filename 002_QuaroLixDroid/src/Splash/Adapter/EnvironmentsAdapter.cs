/*
 * Lists environment addresses as strings and reports the one the user taps. Every view holder is
 * given the adapter's single Subject and pushes its TextView's text into it on click.
 * SelectedEnvironmentObs exposes that Subject to subscribers as a read-only stream.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.Splash.Adapter
{
    internal class EnvironmentsAdapter : ZALNODORBaseAdapter<string>
    {
        private readonly Subject<string> _emitter = new Subject<string>();
        public IObservable<string> SelectedEnvironmentObs => _emitter.AsObservable();

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new EnvironmentsViewHolder(LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.cell_environments, parent, false), _emitter);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of any other type are left unbound.
            if (!(holder is EnvironmentsViewHolder castedHolder)) { return; }
            castedHolder.Bind(Items[position]);
        }
    }

    internal class EnvironmentsViewHolder : RecyclerView.ViewHolder
    {
        public TextView Address { get; }

        public EnvironmentsViewHolder(View itemView, Subject<string> emitter) : base(itemView)
        {
            Address = itemView.FindViewById<TextView>(Resource.Id.address);
            Observable.FromEventPattern(h => Address.Click += h,
                    h => Address.Click -= h)
                .Subscribe(_ =>
                {
                    // The text is read at click time, so a recycled holder that Bind has rebound
                    // emits its current address, not the one it was created with.
                    emitter.OnNext(Address.Text);
                });
        }

        internal void Bind(string address)
        {
            Address.Text = address;
        }
    }
}
