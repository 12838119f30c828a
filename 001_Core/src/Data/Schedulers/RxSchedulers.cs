/*
 * Names the two scheduler choices, Main and Background, as enum keys.
 */
using System.Reactive.Concurrency;

namespace Core.Data.Schedulers
{
    public enum RxSchedulers
    {
        Main,
        Background
    }
}
