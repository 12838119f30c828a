/*
 * Declares the app's HTTP API as a Refit interface. Each method's attribute gives the verb and
 * route, and Refit builds the implementation that sends the request and reads the reply. Every
 * method returns an IObservable of ApiResult around the payload type, so callers chain requests as
 * Rx streams. Routes under /public take no credentials. Most /member routes take the caller's
 * token as a parameter that Refit writes into the Authorization header. Path placeholders such as
 * {reservationId} are filled from the parameter of the same name, so renaming either side breaks
 * the binding.
 */
using Core.Data.DTO;
using Core.Data.DTO.Accounts;
using Core.Data.DTO.Cards;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Refit;
using System;
using System.Collections.Generic;

namespace Core.Data.Network
{
    /// <summary>
    /// All members share the ApiResult wrapper, so a consumer can unwrap results in one place. The
    /// reservation calls below share the /member/reservations/{reservationId} prefix.
    /// </summary>
    public interface IQuaroLixApi
    {

        #region public
        /// <summary>
        /// GETs the initialization parameters of the app
        /// </summary>
        [Get("/public/init")]
        IObservable<ApiResult<InitData>> GetInitialization();

        /// <summary>
        /// POSTs signin credentials to API to get back the user
        /// </summary>
        /// <param name="credentials">Credentials to login with</param>
        [Post("/member/authenticate")]
        IObservable<ApiResult<User>> Authenticate(LoginCredentials credentials);

        /// <summary>
        /// POSTs signin/register credentials to API to create an account
        /// </summary>
        /// <param name="credentials">Credentials to signup with</param>
        [Post("/member/register")]
        IObservable<ApiResult<Boolean>> Register(Credentials credentials);

        /// <summary>
        /// GETs the vehicles around a geolocation, starting a datetime, at a limited time window.
        /// </summary>
        /// <param name="terms">search terms</param>
        [Get("/public/search?")]
        IObservable<ApiResult<IEnumerable<Vehicle>>> PublicSearch([Query("&")] SearchTerms terms);

        /// <summary>
        /// GETs the vehicles around a geolocation, starting a datetime, at a limited time window.
        /// </summary>
        /// <param name="terms">search terms</param>
        [Get("/member/search?")]
        IObservable<ApiResult<IEnumerable<Vehicle>>> Search([Query("&")] SearchTerms terms, [Header("Authorization")] string token);

        /// <summary>
        /// GETs the geofences in the world.
        /// </summary>
        [Get("/public/geofences")]
        IObservable<ApiResult<IEnumerable<Geofence>>> GetGeofences();

        /// <summary>
        /// GETs the equipments
        /// </summary>
        [Get("/public/equipment")]
        IObservable<ApiResult<IEnumerable<Equipment>>> GetEquipments();

        /// <summary>
        /// GETs the brands of vehicles
        /// </summary>
        [Get("/public/brands")]
        IObservable<ApiResult<IEnumerable<Brand>>> GetBrands();

        /// <summary>
        /// GETs all the models of vehicles
        /// </summary>
        [Get("/public/models")]
        IObservable<ApiResult<IEnumerable<Model>>> GetModels();

        /// <summary>
        /// GETs all the supported types of vehicles
        /// </summary>
        [Get("/public/types")]
        IObservable<ApiResult<IEnumerable<VehicleType>>> GetVehicleTypes();

        /// <summary>
        /// Creates a reservation and returns only its id. The later reservation calls take that id
        /// as reservationId in their routes.
        /// </summary>
        [Post("/member/reservations")]
        IObservable<ApiResult<ReservationId>> ReserveVehicle(ReservationRequest reservationDetails, [Header("Authorization")] string token);

        /// <summary>
        /// reservationId is placed into the path. No body parameter is declared, so the reservation
        /// is picked out by the route alone.
        /// </summary>
        [Get("/member/reservations/{reservationId}/report")]
        IObservable<ApiResult<ReservationReport>> GetReservationReport(string reservationId, [Header("Authorization")] string token);

        /// <summary>
        /// Cancels with a PUT to the reservation's status resource and declares no other data
        /// parameter. The payment-specific cancels further down use their own routes.
        /// </summary>
        [Put("/member/reservations/{reservationId}/status")]
        IObservable<ApiResult<bool>> CancelReservation(string reservationId, [Header("Authorization")] string token);

        /// <summary>
        /// pin is typed object, so a caller can pass any value, such as an anonymous object, with
        /// the shape the server reads. It is not part of the route.
        /// </summary>
        [Put("/member/reservations/{reservationId}/verification")]
        IObservable<ApiResult<bool>> VerifyReservationByPin(string reservationId, object pin, [Header("Authorization")] string token);

        /// <summary>
        /// Lock and unlock differ only in the last path segment, and both return a bool result for
        /// the given reservation.
        /// </summary>
        [Put("/member/reservations/{reservationId}/vehicle/lock")]
        IObservable<ApiResult<bool>> LockVehicle(string reservationId, [Header("Authorization")] string token);

        [Put("/member/reservations/{reservationId}/vehicle/unlock")]
        IObservable<ApiResult<bool>> UnlockVehicle(string reservationId, [Header("Authorization")] string token);

        /// <summary>
        /// Although the method name mentions telemetry, the reply is a list of Reservation items
        /// read from /member/state, not a single telemetry object.
        /// </summary>
        [Get("/member/state")]
        IObservable<ApiResult<List<Reservation>>> GetReservedVehicleTelemetry([Header("Authorization")] string token);

        /// <summary>
        /// Returns a single Reservation, unlike GetReservedVehicleTelemetry, which returns a list.
        /// </summary>
        [Get("/member/reservations/{reservationId}/pricing/live")]
        IObservable<ApiResult<Reservation>> GetReservedVehicleLivePricing(string reservationId, [Header("Authorization")] string token);

        [Put("/member/reservations/{reservationId}/endtrip")]
        IObservable<ApiResult<ReservationEndedReport>> EndTrip(string reservationId, [Header("Authorization")] string token);

        /// <summary>
        /// rating comes first in the parameter list but is not in the route, and reservationId
        /// fills the placeholder. Route binding goes by name, not position.
        /// </summary>
        [Post("/member/reservations/{reservationId}/rating")]
        IObservable<ApiResult<bool>> RateReservation(Rating rating, string reservationId, [Header("Authorization")] string token);

        /// <summary>
        /// The personal and billing profiles each use one route for both directions. GET returns
        /// the full profile type, while POST sends a separate ...ToUpdate type and returns a bool.
        /// </summary>
        [Get("/member/personal")]
        IObservable<ApiResult<DriverProfile>> GetPersonalAccount([Header("Authorization")] string token);

        [Post("/member/personal")]
        IObservable<ApiResult<bool>> UpdatePersonalAccount(DriverProfileToUpdate personalAccount, [Header("Authorization")] string token);

        [Get("/member/billing")]
        IObservable<ApiResult<BillingProfile>> GetBillingAccount([Header("Authorization")] string token);

        [Post("/member/billing")]
        IObservable<ApiResult<bool>> UpdateBillingAccount(BillingProfileToUpdate billingAccount, [Header("Authorization")] string token);

        /// <summary>
        /// The list and single-item calls share a prefix; the single one adds {id} to the path.
        /// </summary>
        [Get("/member/transactions")]
        IObservable<ApiResult<IEnumerable<Transaction>>> GetTransactions([Header("Authorization")] string token);

        [Get("/member/transactions/{id}")]
        IObservable<ApiResult<Transaction>> GetTransaction(string id, [Header("Authorization")] string token);

        [Get("/member/cards")]
        IObservable<ApiResult<CardProfileDTO>> GetCards([Header("Authorization")] string token);

        /// <summary>
        /// The same /member/reservations path serves history on GET and a new reservation on POST;
        /// only the verb tells them apart.
        /// </summary>
        [Get("/member/reservations")]
        IObservable<ApiResult<IEnumerable<ReservationHistory>>> GetReservationHistory([Header("Authorization")] string token);

        [Put("/member/account")]
        IObservable<ApiResult<Boolean>> UpdateAccount(object details, [Header("Authorization")] string token);

        /// <summary>
        /// id is an Int32 that fills {id}, and provider is an object outside the route. DeleteCard
        /// below takes provider as a string in the query instead.
        /// </summary>
        [Put("/member/cards/{id}")]
        IObservable<ApiResult<Boolean>> UpdatePrimaryCard(Int32 id, object provider, [Header("Authorization")] string token);

        /// <summary>
        /// Both parameters are template placeholders. For example, id 7 and provider "x" give
        /// /member/cards/7?payment_provider=x.
        /// </summary>
        [Delete("/member/cards/{id}?payment_provider={provider}")]
        IObservable<ApiResult<Boolean>> DeleteCard(int id, string provider, [Header("Authorization")] string token);

        [Post("/member/reservations/{reservationId}/damages")]
        IObservable<ApiResult<bool>> UploadDamages(DamageReport damageReport, string reservationId, [Header("Authorization")] string token);

        /// <summary>
        /// Neither this call nor ResendVerification takes an Authorization parameter. The email
        /// goes as an object rather than a string.
        /// </summary>
        [Put("/member/account/reset/password")]
        IObservable<ApiResult<Boolean>> ResetPassword(object email);

        [Post("/member/account/verify/generation")]
        IObservable<ApiResult<Boolean>> ResendVerification(object email);

        /// <summary>
        /// The Viva routes cover registration, fetching an access token and a charge token, and
        /// posting a charge token back to /member/viva/tokens/card.
        /// </summary>
        [Post("/member/viva/register")]
        IObservable<ApiResult<VivaRegistration>> RegisterVivaWallet([Header("Authorization")] string token);

        [Get("/member/viva/accesstoken")]
        IObservable<ApiResult<VivaAccessToken>> GetVivaNativeAccessToken([Header("Authorization")] string token);

        [Get("/member/viva/tokens/charge")]
        IObservable<ApiResult<VivaChargeToken>> GetVivaChargeToken([Header("Authorization")] string token);

        [Post("/member/viva/tokens/card")]
        IObservable<ApiResult<Boolean>> SendVivaChargeToken(object chargeToken, [Header("Authorization")] string token);

        /// <summary>
        /// Each payment provider has its own pay route under the reservation. PayPaypal below
        /// returns a string where the others return a bool.
        /// </summary>
        [Post("/member/reservations/{reservationId}/pay/viva")]
        IObservable<ApiResult<Boolean>> PayVivaWallet(string reservationId, [Header("Authorization")] string token);

        [Post("/member/reservations/{reservationId}/pay/paymentexpress")]
        IObservable<ApiResult<Boolean>> PayPaymentExpress(string reservationId, [Header("Authorization")] string token);

        [Post("/member/paymentexpress/register")]
        IObservable<ApiResult<PaymentExpressRegistration>> RegisterPaymentExpress([Header("Authorization")] string token);

        /// <summary>
        /// Here the token is a query value in the route rather than an Authorization header, so it
        /// travels in the URL itself.
        /// </summary>
        [Post("/member/cardlink/register?token={token}")]
        IObservable<ApiResult<String>> RegisterCardLink(string token);

        [Post("/member/reservations/{reservationId}/pay/paypal")]
        IObservable<ApiResult<string>> PayPaypal(string reservationId, [Header("Authorization")] string token);

        /// <summary>
        /// Both values are query placeholders, e.g. locale_iso "en" and scope "s" give
        /// ?locale_iso=en&amp;scope=s.
        /// </summary>
        [Get("/public/support/faq?locale_iso={locale_iso}&scope={scope}")]
        IObservable<ApiResult<IEnumerable<FAQItem>>> GetFaq(string locale_iso, string scope);

        [Post("/member/paypal/register")]
        IObservable<ApiResult<string>> RegisterPaypal(object nonce, [Header("Authorization")] string token);

        /// <summary>
        /// The locale is fixed to en in the route, and no parameter changes it.
        /// </summary>
        [Get("/public/data/countries?locale=en")]
        IObservable<ApiResult<IEnumerable<CountryCode>>> GetCountryCodes();

        /// <summary>
        /// The public and member station calls share the scopes query and differ only in prefix and
        /// in the token header.
        /// </summary>
        [Get("/public/stations?scopes={scope}")]
        IObservable<ApiResult<IEnumerable<Station>>> GetPublicStations(string scope);

        [Get("/member/stations?scopes={scope}")]
        IObservable<ApiResult<IEnumerable<Station>>> GetPrivateStations(string scope, [Header("Authorization")] string token);

        [Get("/member/check/vat/{vat}")]
        IObservable<ApiResult<BillingProfile>> GetBillingProfileBasedOnVat(String vat, [Header("Authorization")] string token);

        /// <summary>
        /// The cancel routes differ by provider. The Cardlink variant is a GET with the token in
        /// the query, while the Viva, PayPal, PaymentExpress and PayPass cancels are PUTs with the
        /// Authorization header.
        /// </summary>
        [Put("/member/reservations/{reservationId}/cancel/viva")]
        IObservable<ApiResult<Boolean>> CancelReservationViva(string reservationId, [Header("Authorization")] string token);

        [Put("/member/reservations/{reservationId}/cancel/paypal")]
        IObservable<ApiResult<Boolean>> CancelReservationPaypal(string reservationId, [Header("Authorization")] string token);

        [Put("/member/reservations/{reservationId}/cancel/paymentexpress")]
        IObservable<ApiResult<Boolean>> CancelReservationPaymentExpress(string reservationId, [Header("Authorization")] string token);

        [Get("/member/reservations/{reservationId}/cancel/cardlink?token={token}")]
        IObservable<ApiResult<bool>> CancelReservationCardlink(string reservationId, string token);

        [Post("/member/reservations/{reservationId}/pay/paypass")]
        IObservable<ApiResult<bool>> PayPaypass(string reservationId, [Header("Authorization")] string token);

        [Put("/member/reservations/{reservationId}/cancel/paypass")]
        IObservable<ApiResult<bool>> CancelReservationPaypass(string reservationId, [Header("Authorization")] string token);

        /// <summary>
        /// The route already carries scopes[]=rental, so the properties of terms are added as
        /// further query values after it.
        /// </summary>
        [Get("/public/vehiclegroups?scopes[]=rental")]
        IObservable<ApiResult<IEnumerable<VehicleGroup>>> GetVehicleGroups([Query("&")] object terms);

        /// <summary>
        /// This shares its POST path with ReserveVehicleGroup and differs only by
        /// calculate_cost_only. True returns a ReservationCost quote, while false returns a created
        /// Reservation.
        /// </summary>
        [Post("/member/reservations?calculate_cost_only=true")]
        IObservable<ApiResult<ReservationCost>> CalculateReservationCost(RentalReservationRequest request, [Header("Authorization")] string token);

        /// <summary>
        /// The public counterpart of the cost quote, with no token, for callers who are not signed
        /// in.
        /// </summary>
        [Post("/public/reservations/calculation")]
        IObservable<ApiResult<ReservationCost>> CalculatePublicReservationCost(RentalReservationRequest request);

        [Post("/member/reservations?calculate_cost_only=false")]
        IObservable<ApiResult<Reservation>> ReserveVehicleGroup(RentalReservationRequest request, [Header("Authorization")] string token);

        [Post("/member/reservations/{reservationId}/extension")]
        IObservable<ApiResult<ReservationExtendReport>> ExtendReservation(ReservationExtendRequest newDate, string reservationId, [Header("Authorization")] string token);

        /// <summary>
        /// Mirrors ExtendReservation with calculate_cost_only=true, returning a cost instead of an
        /// extension report.
        /// </summary>
        [Post("/member/reservations/{reservationId}/extension?calculate_cost_only=true")]
        IObservable<ApiResult<ReservationCost>> CalculateExtendedReservationCost(ReservationExtendRequest newDate, string reservationId, [Header("Authorization")] string token);

        [Post("/member/exists")]
        IObservable<ApiResult<bool>> VerifyPassword(object body, [Header("Authorization")] string token);

        [Put("/member/profile/language?lang={value}")]
        IObservable<ApiResult<User>> ChangeLanguage(string value, [Header("Authorization")] string token);

        /// <summary>
        /// fcm is marked [Body] explicitly, so it is serialized into the body of this DELETE.
        /// UpdateFCM below sends the same kind of value with PUT.
        /// </summary>
        [Delete("/member/notification/token/delete")]
        IObservable<ApiResult<bool>> DeleteFCM([Body] object fcm, [Header("Authorization")] string token);

        [Put("/member/notification/token/update")]
        IObservable<ApiResult<bool>> UpdateFCM(object fcm, [Header("Authorization")] string token);

        [Put("/member/reset/pin")]
        IObservable<ApiResult<bool>> ResetPin([Header("Authorization")] string token);
        #endregion

    }
}
