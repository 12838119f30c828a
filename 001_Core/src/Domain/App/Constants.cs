using System;
using System.Collections.Generic;
using Core.Domain.Search;

namespace Core.Domain.App
{
    /// <summary>
    /// App-wide settings and names. The server addresses point at the stand-in server on this
    /// machine: QUAROLIX_SERVER_URL replaces the whole base address, otherwise
    /// QUAROLIX_SERVER_PORT (default 5080) picks the port.
    /// </summary>
    public static class Constants
    {
        public const string CurrentApiVersion = "v1";
        public const string CurrentApiVersionV2 = "v2";

        public static string ProdAddress => ServerAddress();
        public static string DevAddress => ServerAddress();

        /// <summary>
        /// The address in use; an environment change sets it.
        /// </summary>
        public static string CurrentAddress { get; set; } = ProdAddress;

        /// <summary>
        /// Sent in the access_token header of every request.
        /// </summary>
        public const string AccessToken = "quarolix-access-token";
        public const int TimeoutSeconds = 30;

        /// <summary>
        /// Seconds before the first live price poll.
        /// </summary>
        public const int PriceDelay = 5;

        /// <summary>
        /// Appended to the Viva tokenization address of the company.
        /// </summary>
        public const string VivaApiUrl = "/nativecheckout/v2";

        /// <summary>
        /// Appended to CurrentAddress: where the Viva 3-D Secure page sends the user back.
        /// </summary>
        public const string VivaResponse = "/public/viva/response";

        /// <summary>
        /// Cardlink page action that registers a card.
        /// </summary>
        public const string Register = "register";

        /// <summary>
        /// Ids match Gender in the driver profile.
        /// </summary>
        public static List<SingleChoiceItem> Genders => new List<SingleChoiceItem>
        {
            new SingleChoiceItem("male", "Male"),
            new SingleChoiceItem("female", "Female")
        };

        /// <summary>
        /// Cardlink web page for a card action (Register) of the member owning the token.
        /// </summary>
        public static string CardLinkEnv(string token, string action) =>
            $"{CurrentAddress}/member/cardlink/{action}?token={Uri.EscapeDataString(token ?? string.Empty)}";

        /// <summary>
        /// Cardlink web page that pays a reservation.
        /// </summary>
        public static string CardLinkEnvReserve(string reservationId, string token) =>
            $"{CurrentAddress}/member/reservations/{reservationId}/pay/cardlink?token={Uri.EscapeDataString(token ?? string.Empty)}";

        /// <summary>
        /// Cardlink web page that cancels a reservation.
        /// </summary>
        public static string CancelCardLink(string reservationId, string token) =>
            $"{CurrentAddress}/member/reservations/{reservationId}/cancel/cardlink?token={Uri.EscapeDataString(token ?? string.Empty)}";

        public static string VehicleImagesAddress(string vehicleId) =>
            $"{CurrentAddress}/public/images/vehicles/{vehicleId}";

        public static string VehicleGroupImagesAddress(string vehicleGroupId) =>
            $"{CurrentAddress}/public/images/vehiclegroups/{vehicleGroupId}";

        private static string ServerAddress()
        {
            var url = Environment.GetEnvironmentVariable("QUAROLIX_SERVER_URL");
            if (!string.IsNullOrEmpty(url))
                return url.TrimEnd('/');

            var port = Environment.GetEnvironmentVariable("QUAROLIX_SERVER_PORT");
            return $"http://127.0.0.1:{(string.IsNullOrEmpty(port) ? "5080" : port)}/api/{CurrentApiVersion}";
        }

        /// <summary>
        /// Reservation states; ToState maps the server's names. Closed and Active have no server
        /// name; RentalAccepted and VehicleToReservationConfirm are the same values as OnTrip and Ended.
        /// </summary>
        public enum States
        {
            Unknown,
            Booked,
            Cancelled,
            Completed,
            OnTrip,
            Paid,
            Verified,
            Started,
            PaymentFailed,
            Ended,
            Closed,
            Active,
            VehicleToReservationConfirm = Ended,
            RentalAccepted = OnTrip
        }

        /// <summary>
        /// Payment providers; Cardlink is another spelling of CardLink.
        /// </summary>
        public enum Provider
        {
            CardLink,
            Cardlink = CardLink,
            VivaWallet,
            Paypal,
            PaymentExpress,
            Paypass
        }

        /// <summary>
        /// App languages. EN and PT are the same values as English and Brazil; FR and ES have no
        /// mapping of their own in ToLanguage.
        /// </summary>
        public enum Languages
        {
            English,
            German,
            Dutch,
            Brazil,
            EN = English,
            PT = Brazil,
            FR,
            ES
        }

        /// <summary>
        /// Company variants the app can be set up for.
        /// </summary>
        public enum Variant
        {
            Velsarex
        }

        /// <summary>
        /// Features switched on in this build.
        /// </summary>
        public static class Settings
        {
            public static bool HasPush => true;
            public static bool HasLanguages => true;
            public static bool HasBiometric => true;
        }

        /// <summary>
        /// Equipment ids (Equipment.Id) that have an icon of their own.
        /// </summary>
        public static class Equipements
        {
            public const int ChildSafeSeat1 = 1;
            public const int ChildSafeSeat2 = 2;
            public const int BoosterSeat1 = 3;
            public const int BoosterSeat2 = 4;
            public const int BabySafeSeat = 5;
            public const int CampingGaz = 6;
            public const int GPS = 7;
        }
    }
}
