/*
 * Checks for fingerprint hardware with enrolled prints and runs fingerprint scans through
 * FingerprintManagerCompat, turning the platform callbacks into UI events. CheckFingerprint starts
 * a scan with a fresh cancellation signal and a Callback that shares this manager's subject, so
 * each outcome reaches UiEvents subscribers. CancelScanning stops the scan in progress. Success
 * becomes FingerScanSucceeded, while a failed match, an error and a help hint each become
 * FingerScanFailed with a different reason.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using AndroidX.Core.Hardware.Fingerprint;
using AndroidX.Core.OS;
using Core.Presentation.Base;
using QuaroLix.Droid.Login;

namespace QuaroLix.Droid.Managers
{
    /// <summary>
    /// Fingerprint login: tells whether the device has an enrolled fingerprint and reports one
    /// scan's outcome as FingerPrintEvents on UiEvents.
    /// </summary>
    public class BiometricManager
    {
        private readonly FingerprintManagerCompat _fingerprintManager;
        private readonly Subject<UiEvent> _uiEvents = new Subject<UiEvent>();
        /// <summary>
        /// Set by CheckFingerprint and cleared by CancelScanning; only the latest scan's signal is
        /// kept.
        /// </summary>
        private CancellationSignal _cancellationSignal;

        public BiometricManager(Context context)
        {
            _fingerprintManager = FingerprintManagerCompat.From(context);
        }

        public IObservable<UiEvent> UiEvents => _uiEvents.AsObservable();

        public bool CheckIfFingerPrintAvailable()
        {
            // Both checks are needed, because hardware without an enrolled print cannot
            // authenticate.
            return _fingerprintManager.IsHardwareDetected && _fingerprintManager.HasEnrolledFingerprints;
        }

        /// <summary>
        /// Starts listening for a finger; the outcome arrives on UiEvents.
        /// </summary>
        public void CheckFingerprint()
        {
            _cancellationSignal = new CancellationSignal();
            // A null crypto object means a plain match with no key unlocked; flags are 0 and no
            // handler is given.
            _fingerprintManager.Authenticate(null, 0, _cancellationSignal, new Callback(_uiEvents), null);
        }

        public void CancelScanning()
        {
            // The null-conditional call makes cancelling with no scan running do nothing.
            _cancellationSignal?.Cancel();
            _cancellationSignal = null;
        }

        private class Callback : FingerprintManagerCompat.AuthenticationCallback
        {
            private readonly Subject<UiEvent> _uiEvents;

            public Callback(Subject<UiEvent> uiEvents)
            {
                _uiEvents = uiEvents;
            }

            public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
            {
                _uiEvents.OnNext(new FingerPrintEvents.FingerScanSucceeded());
            }

            public override void OnAuthenticationFailed()
            {
                _uiEvents.OnNext(new FingerPrintEvents.FingerScanFailed(new AuthenticationFailed()));
            }

            public override void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
                _uiEvents.OnNext(new FingerPrintEvents.FingerScanFailed(new AuthenticationError()));
            }

            /// <summary>
            /// Help hints are reported as failures too, carrying the hint text, or null when none
            /// is given.
            /// </summary>
            public override void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
            {
                _uiEvents.OnNext(new FingerPrintEvents.FingerScanFailed(new AuthenticationHelp(helpString?.ToString())));
            }
        }
    }
}
