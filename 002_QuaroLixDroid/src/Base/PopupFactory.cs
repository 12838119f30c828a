/*
 * Builds and shows a dialog with a searchable single-choice list, and tears it down again when the
 * dialog closes. Create inflates the layout, puts a PickerAdapter over the stored items, and wires
 * the header controls. The search icon swaps the title for a query box, and the clear icon swaps
 * it back. Each text change filters the adapter's full list. All subscriptions go into one
 * CompositeDisposable, which Destroy clears when the dialog is dismissed. Destroy also drops the
 * context, listener and dialog references.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Domain.Search;
using Core.Extensions;
using QuaroLix.Droid.Main;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace QuaroLix.Droid.Base
{
    public class PopupFactory
    {
        /// <summary>
        /// Dialog that is currently shown; Create checks it to avoid opening a second one, and
        /// Destroy sets it to null.
        /// </summary>
        private AlertDialog _dialog;
        /// <summary>
        /// Holds every subscription made in SetupSubscriptions; Clear in Destroy disposes them but
        /// leaves the composite itself usable.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private Context _context;
        private readonly List<SingleChoiceItem> _singleChoiceItems;
        private IPickerItemListener _listener;
        
        public PopupFactory(Context context, List<SingleChoiceItem> singleChoiceItems, IPickerItemListener listener)
        {
            _context = context;
            _singleChoiceItems = singleChoiceItems;
            _listener = listener;
            _disposables = new CompositeDisposable();
        }
        
        private void SetupSubscriptions(Context context, ImageView search, EditText query, ImageView clear, TextView title, PickerAdapter selectableAdapter)
        {
            // Search mode: the title hides, the query field and clear icon appear, and the field
            // gets focus and the soft keyboard.
            Observable.FromEventPattern(h => search.Click += h, h => search.Click -= h).Subscribe(_ =>
            {
                (context as Activity).RunOnUiThread(() =>
                {
                    title.Visibility = ViewStates.Invisible;
                    search.Visibility = ViewStates.Gone;
                    query.Visibility = ViewStates.Visible;
                    clear.Visibility = ViewStates.Visible;
                    query.RequestFocus();
                    var imm = (Android.Views.InputMethods.InputMethodManager) query.Context.GetSystemService(Context.InputMethodService);
                    imm.ShowSoftInput(query, Android.Views.InputMethods.ShowFlags.Implicit);
                });
            }).DisposeWith(_disposables);

            // Leaving search mode: setting the text to empty fires TextChanged with "", which
            // matches every item and so restores the full list.
            Observable.FromEventPattern(h => clear.Click += h, h => clear.Click -= h).Subscribe(_ =>
            {
                (context as Activity).RunOnUiThread(() =>
                {
                    query.Visibility = ViewStates.Gone;
                    clear.Visibility = ViewStates.Gone;
                    query.Text = string.Empty;
                    title.Visibility = ViewStates.Visible;
                    search.Visibility = ViewStates.Visible;
                });
            }).DisposeWith(_disposables);

            // Runs on every focus change of the query field, gaining or losing, since the event
            // args are not checked; it uses the title's window token.
            _disposables.Add(Observable.FromEventPattern<View.FocusChangeEventArgs>(h => query.FocusChange += h, h => query.FocusChange -= h)
                .Subscribe(_ => (_context as MainActivity).CloseKeyboardAndRequestFocus(title.WindowToken)));
            
            // Matching ignores case by upper-casing both sides. For example, typing "ab" keeps an
            // item with Value "Cab", because "CAB" contains "AB".
            _disposables.Add(Observable.FromEventPattern<Android.Text.TextChangedEventArgs>(h => query.TextChanged += h, h => query.TextChanged -= h)
                .Select(e => e.EventArgs.Text.ToString())
                .Select(text => selectableAdapter.UnfilteredList.Where(code => code.Value.ToUpper().Contains(text.ToUpper())).ToImmutableList())
                .ManageThreading()
                .Subscribe(filteredItems => { selectableAdapter.Update(filteredItems); })
            );
        }

        internal void Create(SingleChoiceType singleChoiceType)
        {
            // A second call while the dialog is still showing is ignored, so one tap cannot open
            // two dialogs.
            if (_dialog is not null && _dialog.IsShowing) return;
            
            var dialogBuilder = new AlertDialog.Builder(_context);
            var view = LayoutInflater.From(_context).Inflate(Resource.Layout.dialog_picker_single_choice_item, null);

            var search = view.FindViewById<ImageView>(Resource.Id.search);
            var title = view.FindViewById<TextView>(Resource.Id.title);
            var query = view.FindViewById<EditText>(Resource.Id.query);
            var clear = view.FindViewById<ImageView>(Resource.Id.clear);

            // Each new dialog starts in title mode, with the search field hidden.
            query.Visibility = ViewStates.Gone;
            clear.Visibility = ViewStates.Gone;
            title.Visibility = ViewStates.Visible;
            search.Visibility = ViewStates.Visible;
            
            // Only CustomerType sets a title here; any other type keeps the title text from the
            // layout.
            if (singleChoiceType == SingleChoiceType.CustomerType)
            {
                title.Text = (_context as MainActivity).Resources.GetString(Resource.String.user_type_title);
            }
            
            var choicesRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerviewSingleChoiceItem);
            choicesRecyclerView.SetLayoutManager(new LinearLayoutManager(_context, LinearLayoutManager.Vertical, false));
            // A new adapter is made on every Create, built over the same stored item list.
            var selectableAdapter = new PickerAdapter(_singleChoiceItems, _listener, singleChoiceType);
            choicesRecyclerView.SetAdapter(selectableAdapter);

            dialogBuilder.SetView(view);
            dialogBuilder.SetCancelable(true);
            
            // Wired before Show, so the controls react as soon as the dialog appears.
            SetupSubscriptions(_context, search, query, clear, title, selectableAdapter);
            
            _dialog = dialogBuilder.Show();
            // Attached after Show, because Show returns the dialog instance.
            _dialog.DismissEvent += OnDismiss;
        }

        private void OnDismiss(object sender, System.EventArgs e)
        {
            // Returns if Destroy has already cleared the dialog.
            if (_dialog is null) return;

            // Unhooked first, so the Dismiss call inside Destroy cannot run this handler again.
            _dialog.DismissEvent -= OnDismiss;
            
            Destroy();
        }

        internal void Destroy()
        {
            _dialog?.Dismiss();
            
            // Clears the search, clear, focus and text subscriptions of the last Create.
            _disposables?.Clear();
            
            _listener = null;
            _context = null;
            _dialog = null;
        }
    }
}
