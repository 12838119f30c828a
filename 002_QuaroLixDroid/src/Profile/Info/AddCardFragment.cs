/*
 * Shows a dialog that collects a card's name, number, CVV and expiry date and publishes the entry
 * as a VivaNativeCard. OnViewCreated finds the input views. OnStart wires Rx subscriptions that
 * format and colour the inputs and re-check them on each edit, then builds UiEvent and asks the
 * owner to subscribe to it. OnStop clears those subscriptions. OnResume sizes the window and
 * disables the add button until CheckFields finds every field valid.
 */
namespace QuaroLix.Droid.Profile.Info
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.OS;
    using Android.Text;
    using Android.Views;
    using Android.Widget;
    using AndroidX.Core.Content;
    using AndroidX.Fragment.App;
    using Core.Data.DTO.Cards;
    using Core.Extensions;
    using Google.Android.Material.TextField;

    public class AddCardFragment : DialogFragment, NumberPicker.IOnValueChangeListener
    {
        /// <summary>
        /// Cold observable rebuilt on each OnStart: every subscriber attaches its own click
        /// handler, and each click reads the current field texts into a new card.
        /// </summary>
        public IObservable<VivaNativeCard> UiEvent;

        private Button _addCard;

        private TextInputEditText _cardName;

        private TextInputEditText _cardNumber;

        private TextInputEditText _cardCVV;

        private TextInputEditText _expDate;

        /// <summary>
        /// Null when the parameterless constructor is used, in which case OnStart skips
        /// SubscribeUiEvent.
        /// </summary>
        private IUiEventsListener _owner;

        private CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Card number text after the previous edit, used to tell typing from deleting so a hyphen
        /// is not re-added while the user backspaces.
        /// </summary>
        private string tmpCardNumber = string.Empty;

        /// <summary>
        /// Android recreates fragments through a public parameterless constructor.
        /// </summary>
        public AddCardFragment()
        {
        }

        public AddCardFragment(IUiEventsListener owner)
        {
            _owner = owner;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.dialog_addCard, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _cardName = view.FindViewById<TextInputEditText>(Resource.Id.et_cardName);
            _cardNumber = view.FindViewById<TextInputEditText>(Resource.Id.et_cardNumber);
            _cardCVV = view.FindViewById<TextInputEditText>(Resource.Id.et_cardCVV);
            _expDate = view.FindViewById<TextInputEditText>(Resource.Id.et_expDate);
            _addCard = view.FindViewById<Button>(Resource.Id.btn_addCard);

            _expDate.Clickable = true;
            // With a null input type no keyboard opens, so the date can only be set through the
            // picker dialog.
            _expDate.InputType = InputTypes.Null;
        }

        public override void OnStart()
        {
            base.OnStart();

            Observable
                .FromEventPattern<View.FocusChangeEventArgs>(
                    handler => _expDate.FocusChange += handler,
                    handler => _expDate.FocusChange -= handler)
                .Subscribe(e =>
                {
                    // Focus opens the picker; the picker's dismiss listener clears focus so the
                    // next tap can open it again.
                    if (e.EventArgs.HasFocus)
                    {
                        ShowExpirationDateDialog();
                    }
                }).DisposeWith(_disposables);

            Observable
                .FromEventPattern<AfterTextChangedEventArgs>(
                    handler => _cardNumber.AfterTextChanged += handler,
                    handler => _cardNumber.AfterTextChanged -= handler)
                .Subscribe((a) =>
                {
                    if (_cardNumber.Text.Length > 0)
                    {
                        // Hyphens are counted out so the length below counts only digits.
                        var removeLineCounter = _cardNumber.Text.ToList().Count(x => x == '-');
                        var lengthOfNumberText = _cardNumber.Text.Length - removeLineCounter;

                        // Appends a hyphen after each group of four digits while typing forward:
                        // "1234" becomes "1234-". Setting Text fires this handler again, but the
                        // trailing hyphen then blocks a second append. At 16 digits the check
                        // fails, so no hyphen follows the last group.
                        if (lengthOfNumberText % 4 == 0 && lengthOfNumberText < 16 &&
                            _cardNumber.Text.Last() != '-' && tmpCardNumber.Length < _cardNumber.Text.Length)
                        {
                            _cardNumber.Text = _cardNumber.Text + '-';
                            _cardNumber.SetSelection(_cardNumber.Text.Length);
                        }
                        // Red text marks an over-long number, and CheckFields reads this colour as
                        // an invalid flag, so the colour doubles as validation state.
                        if (lengthOfNumberText > 16)
                        {
                            _cardNumber.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.lighterred)));
                        }
                        else
                        {
                            _cardNumber.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.light)));
                        }

                        CheckFields();
                        tmpCardNumber = _cardNumber.Text;
                    }
                }).DisposeWith(_disposables);

            Observable
                .FromEventPattern<AfterTextChangedEventArgs>(
                    handler => _cardCVV.AfterTextChanged += handler,
                    handler => _cardCVV.AfterTextChanged -= handler)
                .Subscribe(_ =>
                {
                    // Over three characters turns the CVV red, which CheckFields treats as
                    // invalid.
                    if (_cardCVV.Text.Length > 3)
                    {
                        _cardCVV.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.lighterred)));
                    }
                    else
                    {
                        _cardCVV.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.light)));
                    }

                    CheckFields();
                }).DisposeWith(_disposables);

            Observable
                .FromEventPattern<AfterTextChangedEventArgs>(
                    handler => _cardName.AfterTextChanged += handler,
                    handler => _cardName.AfterTextChanged -= handler)
                .Subscribe(_ => CheckFields())
                .DisposeWith(_disposables);

            Observable
                .FromEventPattern<AfterTextChangedEventArgs>(
                    handler => _expDate.AfterTextChanged += handler,
                    handler => _expDate.AfterTextChanged -= handler)
                .Subscribe(_ => CheckFields())
                .DisposeWith(_disposables);

            UiEvent =
                Observable.FromEventPattern(
                    handler => _addCard.Click += handler,
                    handler => _addCard.Click -= handler)
                .Select(_ => new VivaNativeCard()
                { 
                    Name = _cardName.Text,
                    Number = _cardNumber.Text.RemoveChars(new[] { '-' }),
                    CVV = _cardCVV.Text,
                    ExpirationDate = DateTime.ParseExact(_expDate.Text, "MM/yyyy", CultureInfo.InvariantCulture)
                });

            if (_owner != null)
            {
                // Runs after UiEvent is assigned so the owner subscribes to the observable built
                // in this OnStart.
                _owner.SubscribeUiEvent();
            }
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            // Fields are cleared before the base cancel handling so a reopened dialog starts
            // empty.
            Reset();
            base.OnCancel(dialog);
        }

        private void ShowExpirationDateDialog()
        {
            // Own disposable set for this picker instance, cleared when Set is pressed, separate
            // from the fragment's lifecycle subscriptions.
            var tmpDisposables = new CompositeDisposable();

            var expDateDialog = new Dialog(Context);
            expDateDialog.SetContentView(Resource.Layout.dialog_expire_date_picker);
            expDateDialog.SetTitle("Expiration Date");

            var buttonSet = expDateDialog.FindViewById<Button>(Resource.Id.buttonSet);
            var monthPicker = expDateDialog.FindViewById<NumberPicker>(Resource.Id.np_month);
            var yearPicker = expDateDialog.FindViewById<NumberPicker>(Resource.Id.np_year);
            monthPicker.MinValue = 1;
            monthPicker.MaxValue = 12;
            monthPicker.Value = DateTime.Now.Month;
            monthPicker.WrapSelectorWheel = false;
            monthPicker.SetOnValueChangedListener(this);
            // Years run from the current year to 100 years ahead, and months from 1 to 12, without
            // wrapping.
            yearPicker.MinValue = DateTime.Now.Year;
            yearPicker.MaxValue = DateTime.Now.Year + 100;
            yearPicker.WrapSelectorWheel = false;
            yearPicker.SetOnValueChangedListener(this);

            Observable
                .FromEventPattern(
                    handler => buttonSet.Click += handler,
                    handler => buttonSet.Click -= handler)
                .Subscribe(_ =>
                {
                    // Formats the month with two digits, so month 3 and year 2030 give "03/2030".
                    _expDate.Text = $"{monthPicker.Value.ToString("00")}/{yearPicker.Value}";
                    expDateDialog.Dismiss();
                    tmpDisposables.Clear();
                }).DisposeWith(tmpDisposables);

            expDateDialog.SetOnDismissListener(new OnDismissListener(() => { _expDate.ClearFocus(); }));

            expDateDialog.Show();
        }

        public override void OnStop()
        {
            // Detaches every handler added in OnStart; OnStart adds them again on the next start.
            _disposables.Clear();
            base.OnStop();
        }

        public override void OnResume()
        {
            Point size = new Point();
            Dialog.Window.WindowManager.DefaultDisplay.GetSize(size);
            // Width is 90% of the display width, so a 1080-pixel-wide display gives 972; height
            // follows the content.
            Dialog.Window.SetLayout((int)(size.X * 0.9), WindowManagerLayoutParams.WrapContent);
            Dialog.Window.SetGravity(GravityFlags.Center);

            // Starts disabled; only CheckFields, run on each edit, enables the button.
            _addCard.Alpha = 0.5f;
            _addCard.Enabled = false;
            _addCard.Clickable = false;

            base.OnResume();
        }

        private void CheckFields()
        {
            // All four fields must be non-empty, the date must differ from the "today" string,
            // neither the number nor the CVV may be red, the number must hold 16 characters once
            // the hyphen passed to RemoveChars is stripped, and the CVV must be exactly 3
            // characters.
            if (!string.IsNullOrEmpty(_cardName.Text)
                && !string.IsNullOrEmpty(_cardNumber.Text)
                && !string.IsNullOrEmpty(_expDate.Text)
                && !string.IsNullOrEmpty(_cardCVV.Text)
                && !_expDate.Text.Equals(GetString(Resource.String.today))
                && _cardCVV.CurrentTextColor != new Color(ContextCompat.GetColor(Context, Resource.Color.lighterred))
                && _cardNumber.CurrentTextColor != new Color(ContextCompat.GetColor(Context, Resource.Color.lighterred))
                && _cardNumber.Text.RemoveChars(new[] { '-' }).Length == 16
                && _cardCVV.Text.Length == 3)
            {
                _addCard.Alpha = 1f;
                _addCard.Enabled = true;
                _addCard.Clickable = true;
            }
            else
            {
                _addCard.Alpha = 0.5f;
                _addCard.Enabled = false;
                _addCard.Clickable = false;
            }
        }

        /// <summary>
        /// Wraps a .NET Action in a Java object so it can be passed to the Android dialog as its
        /// dismiss listener.
        /// </summary>
        private sealed class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
        {
            private readonly Action action;

            public OnDismissListener(Action action)
            {
                this.action = action;
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                action();
            }
        }

        /// <summary>
        /// Required by NumberPicker.IOnValueChangeListener; picker values are read only when Set is
        /// pressed.
        /// </summary>
        public void OnValueChange(NumberPicker picker, int oldVal, int newVal)
        {
        }

        /// <summary>
        /// Reset fields
        /// </summary>
        public void Reset()
        {
            // Setting Text fires the text-changed handlers while they are subscribed; the card
            // number handler ignores empty text.
            _cardName.Text = string.Empty;
            _cardNumber.Text = string.Empty;
            _expDate.Text = string.Empty;
            _cardCVV.Text = string.Empty;
        }
    }
}
