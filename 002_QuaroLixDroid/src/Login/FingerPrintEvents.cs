/*
 * The fingerprint scan's outcome as UiEvents: success, cancellation, or failure carrying its
 * Error.
 */
using Core.Domain.Errors;
using Core.Presentation.Base;

namespace QuaroLix.Droid.Login;

/// <summary>
/// Groups the nested event classes; the class itself is only a container and cannot be created.
/// </summary>
public abstract class FingerPrintEvents
{
    public sealed class FingerScanSucceeded : UiEvent {}
    
    public sealed class FingerScanCancelled : UiEvent {}

    public sealed class FingerScanFailed : UiEvent
    {
        public Error Error { get;  }
        
        public FingerScanFailed(Error error)
        {
            Error = error;
        }
    }
}
