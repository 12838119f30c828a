/*
 * Declares the Newtonsoft.Json data shapes exchanged with a reservation and vehicle backend, plus
 * one plain search model used in the client. Most types are passive property bags whose
 * JsonProperty names map snake_case keys onto C# members. SearchTerms also carries Refit AliasAs
 * names, so the same object can be sent as a JSON body or as Refit query parameters.
 * ReservationInformation is not self-contained: its expiry properties read the global
 * ZALNODORApp.Store state on every access. Because of that, the store's reservation and company
 * state must be loaded before those properties are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Domain.App;
using Core.Extensions;
using Newtonsoft.Json;
using Refit;

namespace Core.Data.DTO
{
    /// <summary>
    /// Times arrive twice: as raw strings under their JSON keys, and as DateTime members with no
    /// JsonProperty. Newtonsoft fills the DateTime members only if the payload has keys matching
    /// their own names or if code assigns them. The raw strings do not update them.
    /// </summary>
    public class ReservationInformation
    {
        [JsonProperty("code")] public string Code { get; set; }

        [JsonProperty("start_datetime")] public string StartTime { get; set; }

        public DateTime StartDateTime { get; set; }

        [JsonProperty("start_datetime_utc")] public string StartTimeUTC { get; set; }

        public DateTime StartDateTimeUTC { get; set; }

        [JsonProperty("stop_datetime")] public string StopTime { get; set; }

        public DateTime StopDateTime { get; set; }

        [JsonProperty("stop_datetime_utc")] public string StopTimeUTC { get; set; }

        public DateTime StopDateTimeUTC { get; set; }

        [JsonProperty("unlock_datetime")] public string UnlockTime { get; set; }

        [JsonProperty("unlock_datetime_utc")] public string UnlockTimeUTC { get; set; }

        [JsonProperty("lock_datetime")] public string LockTime { get; set; }

        [JsonProperty("end_trip_datetime")] public string EndTime { get; set; }

        [JsonProperty("cancel_datetime")] public string CancelTime { get; set; }

        [JsonProperty("distance")] public double Distance { get; set; }

        [JsonProperty("price")] public Price Price { get; set; }

        [JsonProperty("currency")] public string Currency { get; set; }

        [JsonProperty("report")] public Report Report { get; set; }

        [JsonProperty("fuel_delta")] public double? FuelDelta { get; set; }

        [JsonProperty("scope")] public string Scope { get; set; }

        [JsonProperty("rating")] public Rating Rating { get; set; }

        [JsonProperty("vehicle")] public Vehicle Vehicle { get; set; }

        [JsonProperty("paid")] public bool Paid { get; set; }

        [JsonProperty("remaining_time")] public int RemainingTime { get; set; }

        /// <summary>
        /// Recomputed on every read from live store state, so the result can change between reads
        /// with no change to this object. activeRental is true only when the store's rental
        /// reservation list is non-null, non-empty and has at least one entry with RentalActive
        /// set. That flag is passed to ToExpiringSteps together with RemainingTime and the
        /// company's notify thresholds.
        /// </summary>
        public ExpiringSteps ExpiresIn
        {
            get
            {
                var activeRental = ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result != null &&
                                   ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result.Count > 0 &&
                                   ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result.Any(x => x.RentalActive);
                var remainingtimevalue = RemainingTime;
                // CompanyState.Company.Settings is dereferenced with no null checks. Company
                // settings must already be in the store before this getter runs.
                return remainingtimevalue.ToExpiringSteps(ZALNODORApp.Store.GetState().CompanyState.Company.Settings.EndReservationTimeNotify, activeRental);
            }
        }

        /// <summary>
        /// Uses the same thresholds as ExpiresIn, but does not consult whether any rental is
        /// active.
        /// </summary>
        public int ExpiresInMinutes => RemainingTime.ToExpiringMinutes(ZALNODORApp.Store.GetState().CompanyState.Company.Settings.EndReservationTimeNotify);
    }

    /// <summary>
    /// Both counts are nullable, so a report missing a key reads as null rather than 0.
    /// </summary>
    public class Report
    {
        [JsonProperty("damages")] public int? Damages { get; set; }

        [JsonProperty("images")] public int? Images { get; set; }
    }

    public class Member
    {
        private string _dateTimeFormat;

        [JsonProperty("payment")] public Payment Payment { get; set; }

        [JsonProperty("timezone")] public string Timezone { get; set; }

        [JsonProperty("datetime_format")] public string DatetimeFormatODT { get; set; }

        /// <summary>
        /// Every read converts DatetimeFormatODT through the ToDateTimeFormats extension, so the
        /// returned format always follows the current DatetimeFormatODT value.
        /// </summary>
        public string DateTimeFormat
        {
            get { return DatetimeFormatODT.ToDateTimeFormats(); }
            private set { _dateTimeFormat = value; }
        }
    }

    public class Payment
    {
        [JsonProperty("paypass")] public bool Paypass { get; set; }

        [JsonProperty("registration")] public Registration Registration { get; set; }

        [JsonProperty("primary_method")] public string PrimaryMethod { get; set; }
    }

    public class Registration
    {
        [JsonProperty("bonus_value")] public double BonusValue { get; set; }

        [JsonProperty("bonus_time")] public double BonusTime { get; set; }
    }

    /// <summary>
    /// The server's ready-made duration text sits beside the same span split into day, hour, minute
    /// and second components.
    /// </summary>
    public class Duration
    {
        [JsonProperty("string")] public string DurationText { get; set; }

        [JsonProperty("object")] public TimeElements TimeElements { get; set; }
    }

    public class TimeElements
    {
        [JsonProperty("days")] public int Days { get; set; }

        [JsonProperty("hours")] public int Hours { get; set; }

        [JsonProperty("minutes")] public int Minutes { get; set; }

        [JsonProperty("seconds")] public int Seconds { get; set; }
    }

    /// <summary>
    /// Targets a single vehicle by id. RentalReservationRequest instead targets a vehicle group
    /// through vgid.
    /// </summary>
    public class ReservationRequest
    {
        [JsonProperty("vid")] public int VehicleId { get; set; }

        [JsonProperty("timezone")] public string Timezone { get; set; }

        [JsonProperty("start_time")] public string StartTime { get; set; }

        [JsonProperty("stop_time")] public string StopTime { get; set; }

        /// <summary>
        /// The station ids are non-nullable ints, so an unset id is 0, and Newtonsoft writes it
        /// unless the serializer is configured to skip default values.
        /// </summary>
        [JsonProperty("start_station_id")] public int StartStationId { get; set; }

        [JsonProperty("stop_station_id")] public int StopStationId { get; set; }
    }

    /// <summary>
    /// Booking payload for a rental. It names a vehicle group rather than a vehicle, and nests the
    /// payment, extras and protection choices under the rental key.
    /// </summary>
    public class RentalReservationRequest
    {
        [JsonProperty("vgid")] public int VehicleGroupId { get; set; }

        [JsonProperty("timezone")] public string Timezone { get; set; }

        [JsonProperty("start_time")] public string StartTime { get; set; }

        [JsonProperty("stop_time")] public string StopTime { get; set; }

        [JsonProperty("scope")] public string Scope { get; set; }

        [JsonProperty("rental")] public OptionsOfRentalToReserve Rental { get; set; }

        [JsonProperty("start_station_id")] public int StartStationId { get; set; }

        [JsonProperty("stop_station_id")] public int StopStationId { get; set; }
    }

    public class OptionsOfRentalToReserve
    {
        [JsonProperty("pay_now")] public bool PayNow { get; set; }

        [JsonProperty("extras")] public List<ExtrasOfRentalToReserve> Extras { get; set; }

        /// <summary>
        /// Nullable, so the request can go out with no protection option chosen.
        /// </summary>
        [JsonProperty("protection_option_id")] public int? ProtectionId { get; set; }
    }

    public class ExtrasOfRentalToReserve
    {
        [JsonProperty("id")] public int Id { get; set; }

        /// <summary>
        /// The number of units of the extra with the given Id.
        /// </summary>
        [JsonProperty("count")] public int Count { get; set; }
    }

    public class SearchTerms
    {
        /// <summary>
        /// Builds a UTC timestamp string. T and Z are copied literally, the colons are escaped so
        /// the culture's time separator cannot replace them, and milliseconds are always written as
        /// .000. For example, a local time of 14:30:15.789 at UTC+2 formats with the time part
        /// T12:30:15.000Z.
        /// </summary>
        public const string Format = @"yyyy-MM-ddTHH\:mm\:ss.000Z";

        /// <summary>
        /// The default search window runs from now to two hours from now, with both ends converted
        /// to UTC before formatting. DateTime.Now is read twice, so the window can be a few ticks
        /// longer than exactly two hours.
        /// </summary>
        public SearchTerms()
        {
            var startTime = DateTime.Now;
            startTime = startTime.ToUniversalTime();
            StartDate = startTime.ToString(Format);
            var stopTime = DateTime.Now;
            stopTime = stopTime.AddHours(2);
            stopTime = stopTime.ToUniversalTime();
            StopDate = stopTime.ToString(Format);
        }

        /// <summary>
        /// ToUniversalTime leaves a Utc-kind value unchanged and treats an Unspecified-kind value
        /// as local time. Callers must pass a DateTime with the right Kind, or the string will be
        /// shifted by the device offset.
        /// </summary>
        public SearchTerms(DateTime startDate, DateTime stopDate)
        {
            StartDate = startDate.ToUniversalTime().ToString(Format);
            StopDate = stopDate.ToUniversalTime().ToString(Format);                       
        }

        [JsonProperty("start_date")]
        [AliasAs("start_date")]
        public string StartDate { get; set; }

        [JsonProperty("stop_date")]
        [AliasAs("stop_date")]
        public string StopDate { get; set; }

        [JsonProperty("brand")]
        [AliasAs("brand")]
        public string Brand { get; set; }

        [JsonProperty("type")]
        [AliasAs("type")]
        public string Type { get; set; }

        [JsonProperty("equipment")]
        [AliasAs("equipment")]
        public string Equipment { get; set; }

        [JsonProperty("price_min")]
        [AliasAs("price_min")]
        public string MinPrice { get; set; }

        [JsonProperty("price_max")]
        [AliasAs("price_max")]
        public string MaxPrice { get; set; }

        /// <summary>
        /// Radius, latitude and longitude are nullable floats, so a search without a position can
        /// leave all three unset.
        /// </summary>
        [JsonProperty("radius")]
        [AliasAs("radius")]
        public float? Radius { get; set; }

        [JsonProperty("lat")]
        [AliasAs("lat")]
        public float? Latitude { get; set; }

        /// <summary>
        /// The JSON key here is lon, while the Refit query name is lng. A body and a query built
        /// from this same object therefore carry the longitude under different names.
        /// </summary>
        [JsonProperty("lon")]
        [AliasAs("lng")]
        public float? Longitude { get; set; }

        [JsonProperty("sort")]
        [AliasAs("sort")]
        public string Sort { get; set; }

        /// <summary>
        /// This is an int rather than a bool, so the value sent is a number.
        /// </summary>
        [JsonProperty("show_unavailable")]
        [AliasAs("show_unavailable")]
        public int? ShowUnavailable { get; set; }

        [JsonProperty("station")]
        [AliasAs("station")]
        public string Station { get; set; }

        [JsonProperty("page")]
        [AliasAs("page")]
        public int? Page { get; set; }

        [JsonProperty("limit")]
        [AliasAs("limit")]
        public int? Limit { get; set; }
    }

    /// <summary>
    /// Holds company-wide limits, fees and alert thresholds. Other code reaches it through
    /// CompanyState.Company.Settings in the store.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// ShowDamages and ShowDamagedParts are public fields rather than properties. Newtonsoft
        /// still binds them through their JsonProperty attributes.
        /// </summary>
        [JsonProperty("show_damages_screen_mobile")]
        public bool ShowDamages;

        [JsonProperty("show_damaged_car_parts")]
        public bool ShowDamagedParts;

        [JsonProperty("id")] public int Id { get; set; }

        [JsonProperty("vat")] public double VAT { get; set; }

        [JsonProperty("active")] public bool Active { get; set; }

        [JsonProperty("created")] public string Created { get; set; }

        [JsonProperty("availability_period")] public int AvailabilityPeriod { get; set; }

        [JsonProperty("max_travel_minute")] public int MaxTravelMinute { get; set; }

        [JsonProperty("max_travel_km")] public int MaxTravelKm { get; set; }

        [JsonProperty("max_reservation_time")] public int MaxReservationTime { get; set; }

        [JsonProperty("min_reservation_time")] public int MinReservationTime { get; set; }

        [JsonProperty("registration_fee")] public double RegistrationFee { get; set; }

        [JsonProperty("free_cancellation_time")] public int FreeCancellationTime { get; set; }

        /// <summary>
        /// Pre and max cancellation times pair with the pre and post cancellation fees below. Their
        /// units are not stated here.
        /// </summary>
        [JsonProperty("pre_cancellation_time")]
        public int PreCancellationTime { get; set; }

        [JsonProperty("max_cancellation_time")]
        public int MaxCancellationTime { get; set; }

        [JsonProperty("pre_cancellation_fee")] public double PreCancellationFee { get; set; }

        [JsonProperty("post_cancellation_fee")]
        public double PostCancellationFee { get; set; }

        [JsonProperty("registration_fee_refund_minute")]
        public int RegistrationFeeRefundMinute { get; set; }

        [JsonProperty("registration_fee_refund_value")]
        public double RegistrationFeeRefundValue { get; set; }

        [JsonProperty("number_of_login_attempts")]
        public int NumberOfLoginAttempts { get; set; }

        [JsonProperty("alerts_limit")] public int AlertsLimits { get; set; }

        [JsonProperty("fuel_level_limit_alert")]
        public double FuelLevelLimitAlert { get; set; }

        [JsonProperty("battery_level_limit_alert")]
        public double BatteryLevelLimitAlert { get; set; }

        [JsonProperty("company_id")] public int CompanyId { get; set; }

        [JsonProperty("min_reservation_charge")]
        public double MinReservationCharge { get; set; }

        [JsonProperty("day_limit")] public int DayLimit { get; set; }

        [JsonProperty("overnight_rate")] public double OvernightRate { get; set; }

        /// <summary>
        /// The overnight window bounds are kept as raw strings and are not parsed here.
        /// </summary>
        [JsonProperty("min_overnight_time")] public string MinOvernightTime { get; set; }

        [JsonProperty("max_overnight_time")] public string MaxOvernightTime { get; set; }

        /// <summary>
        /// Nullable, so a company with no proximity setting yields null rather than 0.
        /// </summary>
        [JsonProperty("unlock_proximity")] public double? ProximityMeters { get; set; }

        [JsonProperty("allowed_extension_days")]
        public int? MaxNumberOfExtensionDays { get; set; }

        [JsonProperty("number_of_extensions_allowed")]
        public int NumberOfExtensionsAllowed { get; set; }
        
        /// <summary>
        /// Notification thresholds passed to ToExpiringSteps and ToExpiringMinutes from
        /// ReservationInformation. A null list reaches those extensions as null.
        /// </summary>
        [JsonProperty("end_reservation_time_notify")]
        public List<int> EndReservationTimeNotify { get; set; }

        [JsonProperty("documents_on_registration")]
        public bool DocumentsOnRegistration { get; set; }
    }

    /// <summary>
    /// Id starts at -1, so a station built in code, or parsed from JSON with no id key, keeps -1
    /// rather than 0. The -1 matches the "no station" convention in StationRentalSearchModel.
    /// </summary>
    public class Station
    {
        public Station() { Id = -1; }

        /// <summary>
        /// Status and VehicleIds start as empty lists, so a payload missing these keys leaves them
        /// empty rather than null.
        /// </summary>
        [JsonProperty("status")] public List<string> Status { get; set; } = new List<string>();

        [JsonProperty("vehicle_inside_ids")] public List<int> VehicleIds { get; set; } = new List<int>();

        [JsonProperty("id")] public int Id { get; set; }

        [JsonProperty("geofence")] public Geofence Geofence { get; set; }

        [JsonProperty("scope")] public string Scope { get; set; }

        [JsonProperty("location")] public string Location { get; set; }

        [JsonProperty("latitude")] public double? Latitude { get; set; }

        [JsonProperty("longitude")] public double? Longitude { get; set; }

        [JsonProperty("spots")] public int Spots { get; set; }

        [JsonProperty("location_id")] public string LocationId { get; set; }

        [JsonProperty("company_id")] public int CompanyId { get; set; }

        [JsonProperty("vehiclepool_ids")] public List<int> VehiclepoolIds { get; set; }

        [JsonProperty("available")] public bool Available { get; set; }

        [JsonProperty("type")] public string Type { get; set; }

        [JsonProperty("occupied")] public int Occupied { get; set; }

        [JsonProperty("inside_station")] public bool IsInside { get; set; }

        [JsonProperty("total_spots")] public int? TotalSpots { get; set; }

        /// <summary>
        /// Has no JsonProperty, so it binds only from a key named like the property itself or is
        /// filled by code.
        /// </summary>
        public List<Vehicle> Vehicles { get; set; }

        [JsonProperty("vehiclegroup_ids")] public List<int> VehicleGroupIds { get; set; }

        /// <summary>
        /// Connectors and HasFreeNonElectricSpots are JsonIgnore'd. They are client-side values
        /// that are never read from or written to JSON.
        /// </summary>
        [JsonIgnore]
        public List<(string Reservations, int Id)> Connectors { get; set; } = new List<(string, int)>();

        [JsonIgnore] 
        public bool HasFreeNonElectricSpots { get; set; }
    }

    /// <summary>
    /// Immutable after construction because every property is getter-only. A station id of -1 means
    /// no station has been chosen yet.
    /// </summary>
    public class StationRentalSearchModel
    {
        /// <summary>
        /// Default window: pickup one hour from now, return one day after pickup. For example, at
        /// 10:00 the pickup is 11:00 and the return is 11:00 the next day. Times are local
        /// DateTime.Now values, not UTC.
        /// </summary>
        public StationRentalSearchModel()
        {
            StationRentalPickupId = -1;
            StationRentalReturnId = -1;
            PickupDateTime = DateTime.Now.AddHours(1);
            ReturnDateTime = PickupDateTime.AddDays(1);
            SamePoints = false;
        }

        /// <summary>
        /// Same default times as the parameterless constructor, but with the pickup station
        /// preselected and no return station chosen.
        /// </summary>
        public StationRentalSearchModel(int stationPickupId)
        {
            StationRentalPickupId = stationPickupId;
            StationRentalReturnId = -1;
            PickupDateTime = DateTime.Now.AddHours(1);
            ReturnDateTime = PickupDateTime.AddDays(1);
            SamePoints = false;
        }
        
        public StationRentalSearchModel(int stationPickupId, int stationReturnId, DateTime pickupDateTime, DateTime returnDateTime, bool samePoints)
        {
            SamePoints = samePoints;
            StationRentalPickupId = stationPickupId;
            StationRentalReturnId = stationReturnId;
            PickupDateTime = pickupDateTime;
            ReturnDateTime = returnDateTime;
            // When SamePoints is true, the pickup id overrides the given return id. For example,
            // (5, 9, ..., true) stores a return id of 5.
            if(SamePoints)
            {
                StationRentalReturnId = stationPickupId;
            }
        }

        public int StationRentalPickupId { get; }
        public int StationRentalReturnId { get; }
        public DateTime PickupDateTime { get; }
        public DateTime ReturnDateTime { get; }
        public bool SamePoints { get; }
    }

    /// <summary>
    /// Rates per minute, hour and day, in whatever currency accompanies them.
    /// </summary>
    public class Tariff
    {
        [JsonProperty("minute")] public double Minute { get; set; }

        [JsonProperty("hour")] public double Hour { get; set; }

        [JsonProperty("day")] public double Day { get; set; }
    }

    /// <summary>
    /// Every reading is nullable, so a sensor the vehicle does not report stays null instead of
    /// looking like a real 0 or false.
    /// </summary>
    public class Telemetry
    {
        [JsonProperty("range_electric")] public double? RangeElectric { get; set; }

        [JsonProperty("speed")] public double? Speed { get; set; }

        [JsonProperty("engine_rpm")] public double? EngineRpm { get; set; }

        [JsonProperty("immobilizer")] public bool? Immobilizer { get; set; }

        [JsonProperty("last_signal")] public string LastSignal { get; set; }

        [JsonProperty("lost_signal")] public bool? LostSignal { get; set; }

        [JsonProperty("engine_temperature")] public double? EngineTemperature { get; set; }

        [JsonProperty("driver_id")] public long? DriverId { get; set; }

        [JsonProperty("altitude")] public double? Altitude { get; set; }

        [JsonProperty("odometer")] public double? Odemeter { get; set; }

        [JsonProperty("battery_level")] public double? BatteryLevel { get; set; }

        [JsonProperty("fuel_rate")] public double? FuelRate { get; set; }

        [JsonProperty("fuel_level")] public double? FuelLevel { get; set; }

        [JsonProperty("charging")] public bool? IsCharging { get; set; }

        [JsonProperty("longitude")] public double? Longitude { get; set; }

        [JsonProperty("latitude")] public double? Latitude { get; set; }

        [JsonProperty("location")] public string Location { get; set; }

        [JsonProperty("geofence")] public Geofence Geofence { get; set; }

        [JsonProperty("locked")] public bool? IsLocked { get; set; }

        [JsonProperty("keys_on_place")] public bool? CarKeyPlaced { get; set; }
        
        [JsonProperty("engine_on")] public bool? EngineOn { get; set; }
    }

    /// <summary>
    /// VAT here is a string, while Price.VAT is a double, so the two are not interchangeable
    /// without parsing.
    /// </summary>
    public class Transaction
    {
        [JsonProperty("id")] public int? Id { get; set; }

        [JsonProperty("member_id")] public int? MemberId { get; set; }

        [JsonProperty("reservation_id")] public int? ReservationId { get; set; }

        [JsonProperty("description")] public string Description { get; set; }

        [JsonProperty("invoice_filename")] public string InvoiceFilename { get; set; }

        [JsonProperty("timezone")] public string TimeZone { get; set; }

        [JsonProperty("card_number")] public string CardNumber { get; set; }

        [JsonProperty("payment_provider")] public string PaymentProvider { get; set; }

        [JsonProperty("transaction_code")] public string TransactionCode { get; set; }

        [JsonProperty("status")] public string Status { get; set; }

        [JsonProperty("vat")] public string VAT { get; set; }

        [JsonProperty("price")] public Price Price { get; set; }

        [JsonProperty("updated")] public string Updated { get; set; }

        [JsonProperty("created")] public string Created { get; set; }
    }

    /// <summary>
    /// Carries gross, base, VAT cost and VAT rate, plus a raw copy of the same four figures under
    /// the raw key and live cost data.
    /// </summary>
    public class Price
    {
        [JsonProperty("gross")] public double Gross { get; set; }

        [JsonProperty("base_cost")] public double BaseCost { get; set; }

        [JsonProperty("vat_cost")] public double VatCost { get; set; }

        [JsonProperty("vat")] public double VAT { get; set; }

        /// <summary>
        /// Mirrors the four top-level price fields. Its values are whatever the server sends under
        /// raw, with nothing here deriving one from the other.
        /// </summary>
        [JsonProperty("raw")] public PriceRaw PriceRaw { get; set; }

        [JsonProperty("live_data")] public LiveData LiveData { get; set; }
    }

    public class LiveData
    {
        [JsonProperty("fuel_delta_cost")] public double FuelCost { get; set; }
    }

    public class PriceRaw
    {
        [JsonProperty("gross")] public double Gross { get; set; }

        [JsonProperty("base_cost")] public double BaseCost { get; set; }

        [JsonProperty("vat_cost")] public double VatCost { get; set; }

        [JsonProperty("vat")] public double VAT { get; set; }
    }


    /// <summary>
    /// Token, verification flags and company data for the signed-in account.
    /// </summary>
    public class User
    {
        [JsonProperty("token")] public string Token { get; set; }

        [JsonProperty("email")] public string Email { get; set; }

        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("type")] public string Type { get; set; }

        [JsonProperty("verified")] public bool IsVerified { get; set; }

        [JsonProperty("paypass")] public bool HasPaypass { get; set; }

        [JsonProperty("validated")] public ValidatedProfile ValidatedProfile { get; set; }

        [JsonProperty("last_login")] public string LastLogin { get; set; }

        [JsonProperty("avatar")] public string Avatar { get; set; }

        [JsonProperty("company")] public Company Company { get; set; }

        [JsonProperty("customer_type")] public string CustomerType { get; set; }

        [JsonProperty("language")] public string Language { get; set; }

        /// <summary>
        /// Has no JsonProperty, so the snake_case payload does not set it and it stays false unless
        /// assigned.
        /// </summary>
        public bool NotActivated { get; set; }
    }

    /// <summary>
    /// Each section is a string as sent by the server. Nothing here interprets its values.
    /// </summary>
    public class ValidatedProfile
    {
        [JsonProperty("driver_info")] public string DriverInfo { get; set; }

        [JsonProperty("billing_details")] public string BillingDetails { get; set; }

        [JsonProperty("payment_details")] public string PaymentDetails { get; set; }
    }
}
