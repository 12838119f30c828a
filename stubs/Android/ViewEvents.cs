// Stand-in for ReactiveUI.Events (the Rx wrappers of Android view events): item.Events() (and
// EditTextEvents() on an EditText) gives the view's C# events as observables.
using System;
using System.Reactive.Linq;

namespace Android.Views
{
    /// <summary>
    /// Turns view events into observables that attach the handler when subscribed and detach it
    /// when the subscription is disposed, giving only the EventArgs; only Click, TextChanged,
    /// CheckedChange and ItemSelected are offered here.
    /// </summary>
    public static class EventExtensions
    {
        public static RxViewEvents Events(this View item) => new RxViewEvents(item);
    }

    public class RxViewEvents
    {
        private readonly View _data;

        public RxViewEvents(View data)
        {
            _data = data;
        }

        public IObservable<EventArgs> Click => Observable.FromEventPattern<EventHandler, EventArgs>(h => _data.Click += h, h => _data.Click -= h).Select(e => e.EventArgs);
    }
}

namespace Android.Widget
{
    public static class EventExtensions
    {
        public static RxCompoundButtonEvents Events(this CompoundButton item) => new RxCompoundButtonEvents(item);

        public static RxAdapterViewEvents Events(this AdapterView item) => new RxAdapterViewEvents(item);

        public static RxTextViewEvents EditTextEvents(this EditText item) => new RxTextViewEvents(item);
    }

    public class RxTextViewEvents : Android.Views.RxViewEvents
    {
        private readonly TextView _data;

        public RxTextViewEvents(TextView data) : base(data)
        {
            _data = data;
        }

        public IObservable<Android.Text.TextChangedEventArgs> TextChanged =>
            Observable.FromEventPattern<Android.Text.TextChangedEventArgs>(h => _data.TextChanged += h, h => _data.TextChanged -= h).Select(e => e.EventArgs);
    }

    public class RxCompoundButtonEvents : Android.Views.RxViewEvents
    {
        private readonly CompoundButton _data;

        public RxCompoundButtonEvents(CompoundButton data) : base(data)
        {
            _data = data;
        }

        public IObservable<CompoundButton.CheckedChangeEventArgs> CheckedChange =>
            Observable.FromEventPattern<CompoundButton.CheckedChangeEventArgs>(h => _data.CheckedChange += h, h => _data.CheckedChange -= h).Select(e => e.EventArgs);
    }

    public class RxAdapterViewEvents : Android.Views.RxViewEvents
    {
        private readonly AdapterView _data;

        public RxAdapterViewEvents(AdapterView data) : base(data)
        {
            _data = data;
        }

        public IObservable<AdapterView.ItemSelectedEventArgs> ItemSelected =>
            Observable.FromEventPattern<AdapterView.ItemSelectedEventArgs>(h => _data.ItemSelected += h, h => _data.ItemSelected -= h).Select(e => e.EventArgs);
    }
}
