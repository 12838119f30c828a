/*
 * Shows a vehicle count badge with a tinted helper view and an expandable helper text, and emits
 * an event when the count or the helper text is tapped. Render binds new counts and shows the
 * badge in the normal state. On open and closed states it switches between a compact "found/total"
 * label and an expanded two-line helper text. The last bound counts are kept in fields, so Open
 * and Close can redraw either form without new data.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.Map.VehicleCount.States;
using Core.Presentation.Map.VehicleCount.UiEvents;
using System.Reactive.Linq;
using System.Reactive.Subjects;
namespace QuaroLix.Droid.Map.VehicleCount
{
    public class CountComponent
    {
        readonly Subject<UiEvent> _emitter;
        readonly TextView _countLabel;
        readonly View _helperCountView;
        readonly TextView _helper;
        readonly View _container;
        /// <summary>
        /// These hold the last counts passed to Bind, with null stored as 0. Open and Close rebuild
        /// their text from these fields.
        /// </summary>
        int _numOfFoundVehicles;
        int _numOfTotalVehicles;

        public CountComponent(View container)
        {
            _countLabel = container.FindViewById<TextView>(Resource.Id.countTv);
            _helperCountView = container.FindViewById<View>(Resource.Id.helperCount);
            _helper = container.FindViewById<TextView>(Resource.Id.helper);
            _emitter = new Subject<UiEvent>();
            _container = container;

            UiEvents = Observable.Merge(
                Observable.Merge(
                    Observable.FromEventPattern(
                        handler => _countLabel.Click += handler,
                        handler => _countLabel.Click -= handler),
                    Observable.FromEventPattern(
                        handler => _helper.Click += handler,
                        handler => _helper.Click -= handler)
                    ).Select(_ => new VehicleCountClicked()),
                _emitter.AsObservable()
            );
        }

        public IObservable<UiEvent> UiEvents { get; }

        internal void Bind(int? count, int? total)
        {
            _numOfFoundVehicles = count ?? 0;
            _numOfTotalVehicles = total ?? 0;
            _countLabel.Text = $"{count ?? 0}";

            // A non-empty helper text means the expanded form is showing, so the new counts keep
            // that form. For example, count 3 and total 10 give "3 in area" and "10 available" on
            // two lines, while the collapsed form would read "3/10".
            if (!string.IsNullOrEmpty(_helper.Text))
            {
                _helper.Text = $"{count ?? 0} in area \n {total ?? 0} available";
                _countLabel.Text = string.Empty;
            }
            else
            {
                _countLabel.Text = $"{count ?? 0}/{total ?? 0}";
                _helper.Text = string.Empty;

            }

            // The tint is the danger colour when at least one vehicle is found, and dark grey when
            // the count is zero or null.
            _helperCountView.Background.SetTint(ContextCompat.GetColor(_countLabel.Context, (count ?? 0) > 0 ? Resource.Color.danger : Resource.Color.darkGrey));
        }

        public void Show()
        {
            // Returns early when the badge is already visible, using the count label as the marker
            // for the whole group.
            if (_countLabel.Visibility == ViewStates.Visible) { return; }
            _countLabel.Visibility = ViewStates.Visible;
            _helperCountView.Visibility = ViewStates.Visible;
            // The helper text stays Gone in the collapsed form, where its text is empty.
            _helper.Visibility = string.IsNullOrEmpty(_helper.Text) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void Hide()
        {
            if (_countLabel.Visibility == ViewStates.Gone) { return; }
            _countLabel.Visibility = ViewStates.Gone;
            _helperCountView.Visibility = ViewStates.Gone;
            _helper.Visibility = ViewStates.Gone;
        }

        void Open()
        {
            _countLabel.Text = string.Empty;
            _helper.Text = $"{_numOfFoundVehicles} in area \n {_numOfTotalVehicles} available";
            _helper.Visibility = ViewStates.Visible;
        }

        void Close()
        {
            _countLabel.Text = $"{_numOfFoundVehicles}/{_numOfTotalVehicles}";
            _helper.Text = string.Empty;
            _helper.Visibility = ViewStates.Gone;
        }

        internal void Render(UiState state)
        {
            switch (state)
            {
                case NormalState _:
                    Show();
                    break;
                case VehicleCountStates.Open _:
                    Open();
                    break;
                case VehicleCountStates.Closed _:
                    Close();
                    break;
                case VehicleCountStates.CountUpdated s:
                    Bind(s.Count, s.Total);
                    break;
            }
        }
    }
}
