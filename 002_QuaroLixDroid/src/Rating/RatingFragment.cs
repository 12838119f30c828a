/*
 * Shows a rating dialog in which the user picks whole stars, may add a comment and then submits or
 * skips. The view fields are looked up in OnViewCreated. OnStart then resolves a presenter,
 * attaches this view, hands it the stored rental flag and wires the bar and button events through
 * Rx into one CompositeDisposable. Stop undoes that attach-and-subscribe step. The presenter calls
 * RatingDoneOrSkipped to close the dialog.
 */
namespace QuaroLix.Droid.Rating;

using System;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Autofac;
using Core.Data.Di;
using Core.Extensions;
using Core.Presentation.Rating;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using Point = Android.Graphics.Point;

public class RatingFragment : DialogFragment, IRatingView
{
 /// <summary>
 /// Holds every event subscription made in SetupSubscriptions, so Stop can drop them all with a
 /// single Clear.
 /// </summary>
 private readonly CompositeDisposable _disposables = new CompositeDisposable();
 private RatingBar _rating;
 private EditText _comments;
 private Button _skip;
 private Button _submit;
 private RatingPresenter _presenter;
 /// <summary>
 /// Keeps the flag given before OnStart, so a presenter created later still receives it.
 /// </summary>
 private bool _isRental;

 public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
 {
  return inflater.Inflate(Resource.Layout.fragment_rating, container, false);
 }

 public override void OnViewCreated(View view, Bundle? savedInstanceState)
 {
  base.OnViewCreated(view, savedInstanceState);

  _rating = view.FindViewById<RatingBar>(Resource.Id.rating);
  // With a step of 1 the bar only holds whole stars, so the int cast in SetRating loses nothing.
  _rating.StepSize = 1;
  _comments = view.FindViewById<EditText>(Resource.Id.comments);
  _skip = view.FindViewById<Button>(Resource.Id.skip);
  _submit = view.FindViewById<Button>(Resource.Id.submit);
  // The comment box stays locked until the first rating change fires EnableComments.
  _comments.Enabled = false;
 }

 public override void OnStart()
 {
  base.OnStart();
  _presenter = Ioc.Container.Resolve<RatingPresenter>();
  _presenter.AttachView(this);
  _presenter.SetRental(_isRental);
  SetupSubscriptions();
 }

 public override void OnResume()
 {
  var displaySize = new Point();
  Dialog.Window.WindowManager.DefaultDisplay.GetSize(displaySize);
  // Sizes the dialog to 90% of the screen width, for example 1080 px wide gives (int)972.0 = 972
  // px, and lets the height follow the content.
  Dialog.Window.SetLayout((int)(displaySize.X * 0.9), ViewGroup.LayoutParams.WrapContent);
  Dialog.Window.SetGravity(GravityFlags.Center);
  base.OnResume();
 }

 public void Stop()
 {
  // Detaches and drops the presenter, then disposes the subscriptions; Clear leaves the
  // CompositeDisposable usable for the next OnStart.
  _presenter?.DetachView();
  _presenter = null;
  _disposables?.Clear();
 }

 public void SetRental(bool isRental)
 {
  // Before OnStart there is no presenter yet, so only the field is set and OnStart passes it on.
  if (_presenter != null)
  {
   _presenter.SetRental(isRental);
  }

  _isRental = isRental;
 }

 private void SetupSubscriptions()
 {
  Observable.FromEventPattern<EventHandler<RatingBar.RatingBarChangeEventArgs>, RatingBar.RatingBarChangeEventArgs>(
     handler => _rating.RatingBarChange += handler,
     handler => _rating.RatingBarChange -= handler)
   .Do(EnableComments)
   .Subscribe()
   .DisposeWith(_disposables);

  Observable.FromEventPattern<EventHandler, EventArgs>(
     handler => _skip.Click += handler,
     handler => _skip.Click -= handler)
   .Subscribe(_ =>
   {
    _presenter.SkipRating();
   })
   .DisposeWith(_disposables);

  Observable.FromEventPattern<EventHandler, EventArgs>(
     handler => _submit.Click += handler,
     handler => _submit.Click -= handler)
   .Subscribe(_ =>
   {
    // Stars and any feedback are pushed to the presenter first, because SendRating sends what it
    // already holds.
    SetRating();
    SetComments();
    _presenter.SendRating();
   })
   .DisposeWith(_disposables);
 }

 private void EnableComments(System.Reactive.EventPattern<RatingBar.RatingBarChangeEventArgs> obj)
 {
  _comments.Enabled = true;
 }

 private void SetRating()
 {
  _presenter.SetStars((int)_rating.Rating);
 }

 private void SetComments()
 {
  // An empty or null comment is never passed, so the presenter gets feedback only when the user
  // typed something.
  if (!string.IsNullOrEmpty(_comments.Text))
  {
   _presenter.SetFeedback(_comments.Text);
  }
 }

 public void RatingDoneOrSkipped()
 {
  Dismiss();
 }
}
