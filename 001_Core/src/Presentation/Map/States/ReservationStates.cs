/*
 * A family of reservation UI states nested under one abstract base with a protected constructor,
 * so observers can pattern-match on ReservationStates and then on each nested case. Each case is
 * sealed and immutable, holding only what that step needs: nothing, a report with its currency, a
 * card flag, or a VivaChargeToken.
 */
using System.Collections.Generic;
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public abstract class ReservationStates : UiState
    {
        protected ReservationStates() { }

        public sealed class ReservingVehicle : ReservationStates { }

        public sealed class ShowReservationReport : ReservationStates
        {
            public ReservationReport ReservationReport { get; }
            /// <summary>
            /// The currency is a symbol paired with a flag that says whether the symbol is written
            /// after the amount rather than before it.
            /// </summary>
            public (string Symbol, bool SymbolAfterAmount) Currency { get; }

            public ShowReservationReport(ReservationReport report, (string Symbol, bool SymbolAfterAmount) currency)
            {
                ReservationReport = report;
                Currency = currency;
            }
        }

        public sealed class CancellingReservation : ReservationStates
        {
            public bool IsCardlink { get; }
            /// <summary>
            /// The flag is stored unchanged, so observers can branch on it without further lookups.
            /// </summary>
            public CancellingReservation(bool isCardlink)
            {
                IsCardlink = isCardlink;
            }
        }

        public sealed class RedirectNeededOnCanceling : ReservationStates
        {
            public VivaChargeToken VivaChargeToken { get; }

            public RedirectNeededOnCanceling(VivaChargeToken vivaChargeToken)
            {
                VivaChargeToken = vivaChargeToken;
            }
        }

        /// <summary>
        /// This class derives from UiState, not ReservationStates, so a match on ReservationStates
        /// does not catch it even though it is nested here; the list is stored as passed.
        /// </summary>
        public sealed class RentalReservations : UiState
        {
            public List<Core.Data.DTO.Reservation> Reservations { get; }

            public RentalReservations(List<Core.Data.DTO.Reservation> rentalReservations)
            {
                Reservations = rentalReservations;
            }
        }
    }
}
