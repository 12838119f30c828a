/*
 * Exposes back presses as an observable stream of Unit events.
 */
using System;
using System.Reactive;

namespace QuaroLix.Droid.Interactors
{
    public interface IBackPressDispatcher
    {
        IObservable<Unit> OnBackPressedIntent();
    }
}
