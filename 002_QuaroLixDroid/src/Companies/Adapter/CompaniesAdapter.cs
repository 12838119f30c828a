/*
 * Lists company entries in a RecyclerView and turns a tap on an entry's name into an emission of
 * that entry's tuple. The adapter owns one subject that it hands to every view holder it creates.
 * Each holder subscribes to its name view's clicks once, when it is created, and emits whatever
 * tuple was last bound to it, so a recycled row reports its current item. Consumers listen through
 * the exposed observable.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Domain.App;
using Core.Extensions;
using QuaroLix.Droid.Base;
using Observable = System.Reactive.Linq.Observable;

namespace QuaroLix.Droid.Companies.Adapter
{
    public class CompaniesAdapter : ZALNODORBaseAdapter<(string, string, Constants.Variant)>
    {
        /// <summary>
        /// AsObservable hides the subject, so subscribers can listen but cannot push values into
        /// it.
        /// </summary>
        public IObservable<(string, string, Constants.Variant)> SelectedEnvironmentObs => _emitter.AsObservable();

        private readonly Subject<(string, string, Constants.Variant)> _emitter = new Subject<(string, string, Constants.Variant)>();

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new CompaniesViewHolder(
                LayoutInflater.From(parent.Context)
                    .Inflate(Resource.Layout.item_companies, parent, false),
                _emitter);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of any other type are left unbound.
            if (!(holder is CompaniesViewHolder viewHolder))
            {
                return;
            }

            viewHolder.Bind(Items[position]);
        }
    }

    public class CompaniesViewHolder : RecyclerView.ViewHolder
    {
        private (string, string, Constants.Variant) _item;
        public TextView Company { get; }

        public CompaniesViewHolder(View itemView, Subject<(string, string, Constants.Variant)> emitter) : base(itemView)
        {
            Company = itemView.FindViewById<TextView>(Resource.Id.item_companies_name);

            Observable.FromEventPattern(
                    handler => Company.Click += handler,
                    handler => Company.Click -= handler)
                .Subscribe(_ => emitter.OnNext(_item));
        }

        internal void Bind((string, string, Constants.Variant) item)
        {
            _item = item;
            // Only the first tuple item is displayed; the whole tuple is what a click emits.
            Company.Text = _item.Item1;
        }
    }
}
