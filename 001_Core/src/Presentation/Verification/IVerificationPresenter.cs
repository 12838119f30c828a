/*
 * Declares two calls: verifying an entered PIN and requesting its reset.
 */
namespace Core.Presentation.Verification
{
    public interface IVerificationPresenter
    {
        void Verify(string pin);
        void RequestPinReset();
    }
}
