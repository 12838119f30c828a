/*
 * Drives the app-update prompt from UI states. It owns one UpdateFragment dialog and exposes that
 * dialog's UI events, shows the dialog on NeedsUpdate, and opens the app's store listing on
 * GoToStore. Render is the entry point, and callers listen on UiEvents.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using Core.Domain.App.InitUiState;
using Core.Presentation.Base;
using Core.Presentation.Map.UpdateView.States;
using Java.Lang;

namespace QuaroLix.Droid.Map.Update
{
    public class UpdateComponent
    {
        private readonly UpdateFragment _updateView;
        private AndroidX.Fragment.App.FragmentManager _fragmentManager;
        public IObservable<UiEvent> UiEvents { get; }

        public UpdateComponent(AndroidX.Fragment.App.FragmentManager fragmentManager)
        {
            _updateView = new UpdateFragment();
            _fragmentManager = fragmentManager;
            // Taken once from the single dialog instance, so subscribers keep receiving its events
            // across repeated shows.
            UiEvents = _updateView.UIEvents;
        }

        private void Show()
        {
            // The dialog is shown only when the manager already holds at least one fragment and
            // none is tagged "UpdateFragment". This keeps repeated NeedsUpdate states from
            // stacking copies.
            if(_fragmentManager.Fragments.Count >= 1)
            {
                if (_fragmentManager.FindFragmentByTag("UpdateFragment") == null)
                    _updateView.Show(_fragmentManager, "UpdateFragment");
            }
        }

        private void Hide()
        {
            _updateView?.Dismiss();
        }

        public void Render(UiState state)
        {
            switch (state)
            {
                case NeedsUpdate _:
                    Show();
                    break;
                case DoesNotNeedUpdate _:
                    break;
                case GoToStore _:
                    var packageName = Application.Context.PackageName;
                    try
                    {
                        // The market scheme targets an installed store app. If no activity can
                        // handle it, the catch opens the same listing over the web instead.
                        // NewTask is needed because the activity is started from the application
                        // context rather than from an activity.
                        var i = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + packageName));
                        i.AddFlags(ActivityFlags.NewTask);
                        Application.Context.StartActivity(i);
                    }
                    catch (ActivityNotFoundException)
                    {
                        var i = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + packageName));
                        i.AddFlags(ActivityFlags.NewTask);
                        Application.Context.StartActivity(i);
                    }
                    break;
                default:
                    break;
            }
        }
    }

    public class KeyListener : Java.Lang.Object, IDialogInterfaceOnKeyListener
    {
        public KeyListener()
        {
        }

        public bool OnKey(IDialogInterface dialog, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Consuming Back keeps the dialog open. Every other key is left to default handling.
            if (keyCode == Keycode.Back)
                return true;
            return false;
        }
    }
}
