/*
 * Defines what the live-pricing screen shows during a trip: the running price, out-of-zone status,
 * end-trip preconditions, payment frames and end-trip confirmations.
 */
using System;
using Core.Presentation.Base;
using Core.Data.DTO;
using Core.Domain.Errors;
namespace Core.Presentation.LivePrice
{
    /// <summary>
    /// The end-trip checks the view animates through AnimateCondition, with ConditionsMet listed
    /// alongside the individual checks.
    /// </summary>
    public enum Condition
    {
        InsideGeofence,
        KeyPlaced,
        EngineOff,
        InsideStation,
        IsCharging,
        Idle,
        ConditionsMet
    }

    public interface ILivePriceView : IView
    {
        void ShowLoading(bool loading);

        /// <summary>
        /// currency is the symbol plus whether it is written after the amount; for example, with
        /// SymbolAfterAmount true, 12.50 is shown with the symbol following it.
        /// </summary>
        void ShowPrice(LivePricing livePrice, (string Symbol, bool SymbolAfterAmount) currency);

        void ShowOutOfZone(bool isOutOfZone);

        void ShowTimeUnlocked(DateTime unlockTime);

        void ShowPhoneForCall(string phone);

        void ShowMap();

        /// <summary>
        /// numberOfPreconditionsToMeet is the same count that PrepareConditionsDialog receives.
        /// error is optional and defaults to null.
        /// </summary>
        void AnimateCondition(Condition condition, int numberOfPreconditionsToMeet, Error error = null);

        void ShowError(Error error);

        void ShowCardlinkFrame(string rid, string token);

        void ShowVivaFrame(Data.DTO.Cards.VivaChargeToken vivaChargeToken);

        void ShowPaymentInProcess(bool cardlink = false);

        void ShowPaymentComplete(bool navigateToDamages);

        void PrepareConditionsDialog(int numberOfPreconditionsToMeet);

        void ShowInfo(string infoORL);

        void ShowEndTripConfirmation();

        void ShowEndTripConfirmationWithDeltaFuel(LiveData liveData, (string Symbol, bool SymbolAfterAmount) currency);

        void SetRental(bool hasRental);

        void SetSharing(bool hasSharing);
    }
}
