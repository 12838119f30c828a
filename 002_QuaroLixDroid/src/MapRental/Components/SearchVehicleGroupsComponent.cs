/*
 * Binds a search panel for choosing pickup and return stations and times, and turns its widget
 * events into one stream of UiEvent objects that an outside presenter consumes. Clicks carry the
 * component's cached station ids and dates, which Render refreshes from each StationRentalSelected
 * state. Picker callbacks (station popup, date dialog, then time dialog) come back through
 * IPickerItemListener, IDatePicker and ITimePicker and are pushed into the same stream through a
 * Subject. The date and time flow needs a fixed order: RenderDatePicker records which field is
 * being edited, FetchDateFromDialog stores the date and opens the time dialog, and
 * FetchTimeFromDialog checks the combined value and emits it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Map.Stations.States;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.SearchVehicleGroups;
using Core.Presentation.MapRental.UiEvents.SearchVehicleGroups;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Main;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using SamePickupReturnPointClicked = Core.Presentation.MapRental.UiEvents.SearchVehicleGroups.SamePickupReturnPointClicked;

namespace QuaroLix.Droid.MapRental.Components
{
    public class SearchVehicleGroupsComponent : IPickerItemListener, IDatePicker, ITimePicker
    {
        private readonly ConstraintLayout _searchVehicleGroups;
        private readonly TextView _pickupStation;
        private readonly TextView _returnStation;
        private readonly CheckBox _samePoints;
        private readonly TextView _pickupDateTime;
        private readonly TextView _returnDateTime;
        private readonly TextView _returnStationLbl;
        private readonly Button _searchButton;
        private readonly ProgressBar _loading;
        /// <summary>
        /// Built on first use by ShowEndTripConfirmation and reused after that, so repeated
        /// past-time picks never stack several dialogs.
        /// </summary>
        private AlertDialog _wrongTimeDialog;
        /// <summary>
        /// Carries events that come from callbacks rather than widget events; it is merged into
        /// UiEvents, so one subscriber sees both kinds.
        /// </summary>
        private readonly Subject<UiEvent> _emitter;
        private readonly View _container;
        /// <summary>
        /// These four values mirror the last rendered state or the last picker choice; click events
        /// read them when the click happens, not when the stream is built.
        /// </summary>
        private int _pickupStationId;
        private int _returnStationId;
        private DateTime _pickupDateTimeDateTime;
        private DateTime _returnDateTimeDateTime;
        private PopupFactory _pickupStationPopup;
        /// <summary>
        /// Records which date is being edited between RenderDatePicker and the two dialog
        /// callbacks; those callbacks do nothing if it matches neither field.
        /// </summary>
        private Profile.Info.DateField _dateField;

        public bool IsVisible => _searchVehicleGroups.Visibility == ViewStates.Visible;

        public SearchVehicleGroupsComponent(View container)
        {
            _emitter = new Subject<UiEvent>();
            _container = container;
            _searchVehicleGroups = container.FindViewById<ConstraintLayout>(Resource.Id.searchVehicleGroups);
            _pickupStation = container.FindViewById<TextView>(Resource.Id.pickupPoint);
            _returnStation = container.FindViewById<TextView>(Resource.Id.returnPoint);
            _returnStationLbl = container.FindViewById<TextView>(Resource.Id.returnStationLbl);
            _samePoints = container.FindViewById<CheckBox>(Resource.Id.samePoints);
            _pickupDateTime = container.FindViewById<TextView>(Resource.Id.pickupDateTime);
            _returnDateTime = container.FindViewById<TextView>(Resource.Id.returnDateTime);
            _searchButton = container.FindViewById<Button>(Resource.Id.searchVehicles);
            _loading = container.FindViewById<ProgressBar>(Resource.Id.mapRentalLoading);
            
            // A clickable root view consumes touches on the panel's empty areas, so they don't
            // reach views behind it.
            _searchVehicleGroups.Focusable = true;
            _searchVehicleGroups.Clickable = true;
            
            // FromEventPattern attaches its handler only while UiEvents has a subscriber, and
            // removes it when that subscription is disposed.
            var samePointsChangedObservable = Observable
                .FromEventPattern<CompoundButton.CheckedChangeEventArgs>(h => { _samePoints.CheckedChange += h; },
                    h => { _samePoints.CheckedChange -= h; }).Select<EventPattern<CompoundButton.CheckedChangeEventArgs>, UiEvent>(a =>
                {
                    // Pressed is true only during a user touch, so the programmatic Checked
                    // changes made in Render yield IdleEvent instead of feeding a click back to
                    // the presenter.
                    if ((a.Sender as CheckBox).Pressed) return new SamePickupReturnPointClicked();

                    return new IdleEvent();
                });

            var pickupStationsObservable = Observable.FromEventPattern(h => _pickupStation.Click += h,
                    h => _pickupStation.Click -= h)
                .Select(_ => new PickupStationClicked(_pickupStationId));

            var returnStationsObservable = Observable.FromEventPattern(h => _returnStation.Click += h,
                    h => _returnStation.Click -= h)
                .Select(_ => new ReturnStationClicked(_returnStationId));
            
            var pickupDateTimeObservable = Observable.FromEventPattern(h => _pickupDateTime.Click += h,
                    h => _pickupDateTime.Click -= h)
                .Select(_ => new PickupDateTimeClicked(_pickupDateTimeDateTime));
            
            var returnDateTimeObservable = Observable.FromEventPattern(h => _returnDateTime.Click += h,
                    h => _returnDateTime.Click -= h)
                .Select(_ => new ReturnDateTimeClicked(_returnDateTimeDateTime));
            
            var searchVehicleGroupsObservable = Observable.FromEventPattern(h => _searchButton.Click += h,
                    h => _searchButton.Click -= h)
                .Select(_ => new SearchVehicleGroupsClicked());

            // Merge forwards events from all seven sources in the order they happen and completes
            // only when every source completes; the Subject never completes here.
            UiEvents = Observable.Merge(
                samePointsChangedObservable,
                pickupStationsObservable,
                returnStationsObservable,
                pickupDateTimeObservable,
                returnDateTimeObservable,
                searchVehicleGroupsObservable,
                _emitter.AsObservable()
            );
        }

        public void Show()
        {
            _searchVehicleGroups.Visibility = ViewStates.Visible;
        }

        public void Hide()
        {
            // Gone removes the panel from layout, not just from view, so IsVisible then reports
            // false.
            _searchVehicleGroups.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Assigned once in the constructor; each subscriber gets its own set of widget handlers,
        /// but all subscribers share the one Subject.
        /// </summary>
        public IObservable<UiEvent> UiEvents;

        /// <summary>
        /// Each state updates only the widgets it concerns; a state type not listed here leaves the
        /// panel unchanged.
        /// </summary>
        public void Render(UiState viewState)
        {
            switch (viewState)
            {
                case StationRentalSelected stationViewState:
                    // Cached before any text is set, so the next click echoes these values even
                    // when a station is still unset.
                    _pickupStationId = stationViewState.PickupStation.Id;
                    _returnStationId = stationViewState.ReturnStation.Id;
                    _pickupDateTimeDateTime = stationViewState.PickupDateTime;
                    _returnDateTimeDateTime = stationViewState.ReturnDateTime;

                    // An Id of -1 marks a station that is not chosen yet; the label then keeps its
                    // current text, such as the layout's placeholder.
                    if (stationViewState.PickupStation.Id != -1)
                    {
                        _pickupStation.Text = stationViewState.PickupStation.Geofence.Name;
                    }

                    if (stationViewState.ReturnStation.Id != -1)
                    {
                        _returnStation.Text = stationViewState.ReturnStation.Geofence.Name;
                    }
                    
                    // An empty date shows the prompt string; otherwise the 12-hour clock with
                    // AM/PM and the UTC offset is used, for example "05 Mar 2024 | 02:30 PM
                    // GMT+01:00" in an English culture.
                    if (stationViewState.PickupDateTime.IsEmpty())
                    {
                        _pickupDateTime.Text = _container.Context.GetString(Resource.String.set_pickup_date_time);
                    }
                    else
                    {
                        _pickupDateTime.Text = _pickupDateTimeDateTime.ToString(@"dd MMM yyyy | hh\:mm tt ""GMT""zzz", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    
                    if (stationViewState.ReturnDateTime.IsEmpty())
                    {
                        _returnDateTime.Text = _container.Context.GetString(Resource.String.set_return_date_time);
                    }
                    else
                    {
                        _returnDateTime.Text = _returnDateTimeDateTime.ToString(@"dd MMM yyyy | hh\:mm tt ""GMT""zzz", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    
                    
                    // With the same point for both legs, the return row and its label are hidden
                    // and cleared; otherwise they are shown again, and the return text falls back
                    // to "Return" when any part of the name chain is null.
                    if (stationViewState.AreSamePoints)
                    {
                        _samePoints.Checked = true;
                        _returnStation.Visibility = ViewStates.Gone;
                        _returnStation.Text = string.Empty;
                        _returnStationLbl.Visibility = ViewStates.Gone;
                        _returnStationLbl.Text = string.Empty;
                    }
                    else
                    {
                        _samePoints.Checked = false;
                        _returnStation.Visibility = ViewStates.Visible;
                        _returnStation.Text = stationViewState?.ReturnStation?.Geofence?.Name ?? "Return";
                        _returnStationLbl.Visibility = ViewStates.Visible;
                        _returnStationLbl.Text = "Return";
                    }

                    break;
                case ShowStationsForPickup pickupStationsViewState:
                {
                    // Station ids become strings because SingleChoiceItem keys are strings;
                    // PickerItemSelected parses them back with Convert.ToInt32. Every item starts
                    // unselected.
                    var stations = pickupStationsViewState.Stations.Select(station => new
                        {station.Id, Name = station.Geofence.Name}).ToList();

                    // An empty station list returns without opening a popup, so the user sees no
                    // change.
                    if (stations == null || stations?.Count == 0) return;
                    
                    var singleChoiceItems = new List<Core.Domain.Search.SingleChoiceItem>();
                    foreach (var item in stations)
                    {
                        singleChoiceItems.Add(new Core.Domain.Search.SingleChoiceItem(item.Id.ToString(),
                            item.Name, false));
                    }

                    // The popup reports its choice to this object through PickerItemSelected,
                    // tagged with the SingleChoiceType passed to Create.
                    _pickupStationPopup = new PopupFactory(_container.Context, singleChoiceItems, this);
                    _pickupStationPopup.Create(SingleChoiceType.PickupStation);

                    break;
                }

                case ShowStationsForReturn returnStationsViewState:
                {
                    var stations = returnStationsViewState.Stations.Select(station => new
                        {station.Id, Name = station.Geofence.Name}).ToList();

                    if (stations == null || stations?.Count == 0) return;
                    
                    var singleChoiceItems = new List<Core.Domain.Search.SingleChoiceItem>();
                    foreach (var item in stations)
                    {
                        singleChoiceItems.Add(new Core.Domain.Search.SingleChoiceItem(item.Id.ToString(),
                            item.Name, false));
                    }

                    // The return list reuses the pickup popup field, so only one popup reference
                    // is held; PickerItemSelected destroys whichever one is open.
                    _pickupStationPopup = new PopupFactory(_container.Context, singleChoiceItems, this);
                    _pickupStationPopup.Create(SingleChoiceType.ReturnStation);

                    break;
                }
                
                case ShowPickupDateTime _:
                    RenderDatePicker(Profile.Info.DateField.PickupDate);
                    break;
                
                case ShowReturnDateTime _:
                    RenderDatePicker(Profile.Info.DateField.ReturnDate);
                    break;
                
                // While a search request runs, the button is made Invisible rather than Gone, so
                // it keeps its space and the layout does not shift under the spinner.
                case VehicleGroupsRequestStarted _:
                    _loading.Visibility = ViewStates.Visible;
                    _searchButton.Visibility = ViewStates.Invisible;
                    break;
                
                case VehicleGroupsRequestFinished _:
                    _loading.Visibility = ViewStates.Gone;
                    _searchButton.Visibility = ViewStates.Visible;
                    break;
            }
        }

        /// <summary>
        /// Opens the date dialog on the cached date for the chosen field and sets up the callback
        /// chain that ends in FetchTimeFromDialog.
        /// </summary>
        private void RenderDatePicker(Profile.Info.DateField dateField)
        {
            _dateField = dateField;
            
            if (_dateField == Profile.Info.DateField.PickupDate)
            {
                // Android's DatePickerDialog counts months from zero, so March (Month 3) is passed
                // as 2.
                var piker = new DatePickerDialog(_container.Context as MainActivity, new Interactors.DatePickerListener(this), _pickupDateTimeDateTime.Year,
                    _pickupDateTimeDateTime.Month - 1, _pickupDateTimeDateTime.Day);
                // MinDate takes epoch milliseconds; using the current instant greys out every day
                // before today.
                piker.DatePicker.MinDate = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

                piker.Show();
                return;
            }
            if (_dateField == Profile.Info.DateField.ReturnDate)
            {
                var piker = new DatePickerDialog(_container.Context as MainActivity, new Interactors.DatePickerListener(this), _returnDateTimeDateTime.Year,
                    _returnDateTimeDateTime.Month - 1, _returnDateTimeDateTime.Day);
                piker.DatePicker.MinDate = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

                piker.Show();
            }
        }

        /// <summary>
        /// Stores the picked id, emits a selection event for the presenter, then frees the popup; a
        /// SingleChoiceType that matches neither case still frees the popup but emits nothing.
        /// </summary>
        public void PickerItemSelected(Core.Domain.Search.SingleChoiceItem item, SingleChoiceType singleChoice)
        {
            switch (singleChoice)
            {
                case SingleChoiceType.PickupStation:
                {
                    // Convert.ToInt32 throws on a non-numeric id; ids here come from station ids
                    // made in Render, so they parse back to the same number.
                    _pickupStationId = Convert.ToInt32(item.Id);
                    _emitter.OnNext(new Core.Presentation.MapRental.States.SearchVehicleGroups.PickupStationSelectedClicked(_pickupStationId));
                    break;
                }

                case SingleChoiceType.ReturnStation:
                {
                    _returnStationId = Convert.ToInt32(item.Id);
                    _emitter.OnNext(new Core.Presentation.MapRental.States.SearchVehicleGroups.ReturnStationSelectedClicked(_returnStationId));
                    break;
                }
            }

            _pickupStationPopup?.Destroy();
            _pickupStationPopup = null;
        }

        /// <summary>
        /// The time dialog opens on the previously stored hour and minute, in 24-hour mode.
        /// </summary>
        public void FetchDateFromDialog(int year, int month, int dayOfMonth)
        {
            if (_dateField == Profile.Info.DateField.PickupDate)
            {
                // Show returns at once, so the date below is stored before the user confirms a
                // time; the time callback then reads this new date.
                var timePiker = new TimePickerDialog(_container.Context as MainActivity, new Interactors.TimePickerListener(this), _pickupDateTimeDateTime.Hour,
                    _pickupDateTimeDateTime.Minute, true);
                timePiker.Show();

                // The date is kept at midnight until a time is picked; if the time is rejected, it
                // stays at midnight.
                _pickupDateTimeDateTime = new DateTime(year, month, dayOfMonth);
                return;
            }
            
            if (_dateField == Profile.Info.DateField.ReturnDate)
            {
                var timePiker = new TimePickerDialog(_container.Context as MainActivity, new Interactors.TimePickerListener(this), _returnDateTimeDateTime.Hour,
                    _returnDateTimeDateTime.Minute, true);
                timePiker.Show();

                _returnDateTimeDateTime = new DateTime(year, month, dayOfMonth);
            }
        }

        /// <summary>
        /// Joins the stored date with the picked time and emits it only if it is not in the past;
        /// rejected picks emit nothing and leave the label as it was.
        /// </summary>
        public void FetchTimeFromDialog(int hour, int minute)
        {
            if (_dateField == Profile.Info.DateField.PickupDate)
            {
                var date = new DateTime(_pickupDateTimeDateTime.Year, _pickupDateTimeDateTime.Month, _pickupDateTimeDateTime.Day, hour, minute, 0);

                // Compared with local DateTime.Now. For example, a pick of today at 09:00 made at
                // 14:30 is earlier, so the wrong-time dialog shows and no event is sent.
                if (date < DateTime.Now)
                {
                    ShowEndTripConfirmation();
                    return;
                }

                // The label is updated here at once, without waiting for the presenter to render a
                // new state.
                _pickupDateTimeDateTime = new DateTime(_pickupDateTimeDateTime.Year, _pickupDateTimeDateTime.Month,
                    _pickupDateTimeDateTime.Day, hour, minute, 0);
                _pickupDateTime.Text = _pickupDateTimeDateTime.ToString(@"dd MMM yyyy | hh\:mm tt ""GMT""zzz");

                _emitter.OnNext(new PickupDateTimeSelected(_pickupDateTimeDateTime));
                return;
            }

            if (_dateField == Profile.Info.DateField.ReturnDate)
            {
                var date = new DateTime(_returnDateTimeDateTime.Year, _returnDateTimeDateTime.Month,
                    _returnDateTimeDateTime.Day, hour, minute, 0);

                // The same past-time check as for pickup; it does not compare the return time with
                // the pickup time.
                if (date < DateTime.Now)
                {
                    ShowEndTripConfirmation();
                    return;
                }

                _returnDateTimeDateTime = new DateTime(_returnDateTimeDateTime.Year, _returnDateTimeDateTime.Month,
                    _returnDateTimeDateTime.Day, hour, minute, 0);
                _returnDateTime.Text = _returnDateTimeDateTime.ToString(@"dd MMM yyyy | hh\:mm tt ""GMT""zzz");
                _emitter.OnNext(new ReturnDateTimeSelected(_returnDateTimeDateTime));
            }
        }
        
        
        /// <summary>
        /// Reports a rejected past date or time; once the dialog exists it is shown again only when
        /// it is not already on screen.
        /// </summary>
        public void ShowEndTripConfirmation()
        {
            if (_wrongTimeDialog == null)
            {
                var builder = new AlertDialog.Builder(_searchVehicleGroups.Context);
                builder.SetTitle(_searchVehicleGroups.Context.GetString(Resource.String.wrong_time_title));
                builder.SetMessage(_searchVehicleGroups.Context.GetString(Resource.String.wrong_time_description));
                // The neutral button's empty handler still closes the dialog, because AlertDialog
                // buttons dismiss it after their handler runs.
                builder.SetNeutralButton(Resource.String.close, (c,ev) => {});

                // Builder.Show both creates and displays the dialog; the instance is kept so later
                // calls can show it again.
                _wrongTimeDialog = builder.Show();
                return;
            }

            if (!_wrongTimeDialog.IsShowing) _wrongTimeDialog.Show();
        }
    }
}
