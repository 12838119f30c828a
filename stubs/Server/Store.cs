// Stand-in backend server for local runs and tests: the in-memory state seeded from seed.json and
// the rules behind the routes of Program.cs (members, reservations, prices, cards, payments).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace QuaroLix.Server
{
    /// <summary>
    /// An error answer: the HTTP status and the description the client shows.
    /// </summary>
    internal sealed class ApiError : Exception
    {
        public int Status { get; }

        public ApiError(int status, string description) : base(description)
        {
            Status = status;
        }
    }

    /// <summary>
    /// A member account and what the server keeps for it.
    /// </summary>
    internal sealed class Member
    {
        public int Id;
        public string Email, Password, Pin, Name, Token, Language = "en", CustomerType = "individual", Avatar = "";
        public bool Verified, Paypass;
        public JsonObject Personal = new JsonObject(), Billing;
        public List<JsonObject> Cards = new List<JsonObject>();
        public List<string> PushTokens = new List<string>();
    }

    /// <summary>
    /// A sharing or rental reservation and where it is in its life cycle.
    /// </summary>
    internal sealed class Booking
    {
        public int Id, MemberId, StartStation, StopStation, Extensions;
        public string Scope, State, Code, Timezone, Provider;
        public JsonObject Vehicle, Group, Options, Cost, Rating;
        public DateTime Created, Start, Stop;
        public DateTime? Unlock, Lock, End, Cancel;
        public double? Price;
        public double ExtraCost, PaidCost;
        public bool Paid, DamagesBefore, DamagesAfter, Locked = true;
        public int Damages, Images;
        public List<int> Transactions = new List<int>();
        public bool Active => State != "completed" && State != "cancelled";
    }

    /// <summary>
    /// The server's state. Callers hold the lock on it while a request runs.
    /// </summary>
    internal sealed class Store
    {
        private const string NotVerified = "Member account is not verified. Please check your email in order to activate your account.";
        private static readonly string[] Providers = { "viva", "cardlink", "paypal", "paymentexpress" };
        private readonly JsonObject _seed;
        private readonly List<Member> _members = new List<Member>();
        private readonly List<Booking> _bookings = new List<Booking>();
        private readonly List<JsonObject> _transactions = new List<JsonObject>();
        private readonly Dictionary<string, Member> _tokens = new Dictionary<string, Member>();
        private readonly Dictionary<string, Member> _vivaTokens = new Dictionary<string, Member>();
        private readonly Dictionary<string, Member> _chargeTokens = new Dictionary<string, Member>();
        private int _nextId = 1000;

        /// <summary>
        /// Set only by the test route POST /test/payments/accept; while false every charge is declined.
        /// </summary>
        public bool AcceptPayments { get; set; }

        public string BaseUrl { get; }

        public Store(string seedPath, string baseUrl)
        {
            BaseUrl = baseUrl;
            _seed = JsonNode.Parse(File.ReadAllText(seedPath), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
            Company["info"]["bank_setup"]["details"]["viva"]["tokenization"] = baseUrl + "/viva";
            foreach (JsonNode m in _seed["members"].AsArray())
            {
                var member = new Member { Id = ++_nextId, Email = Str(m, "email"), Password = Str(m, "password"), Name = Str(m, "name"), Verified = Bool(m, "verified"), Paypass = Bool(m, "paypass"), Pin = Str(_seed, "default_pin") };
                _members.Add(member);
                foreach (JsonNode c in m["cards"]?.AsArray() ?? new JsonArray())
                {
                    JsonObject card = C(c).AsObject();
                    card["id"] = ++_nextId;
                    member.Cards.Add(card);
                }
            }
        }

        #region json and time helpers
        private JsonObject Company => _seed["company"].AsObject();
        private JsonNode Settings => Company["settings"];
        private IEnumerable<JsonObject> List(string key) => _seed[key].AsArray().Select(n => n.AsObject());
        private static DateTime Now => DateTime.UtcNow;
        private static JsonNode C(JsonNode n) => n?.DeepClone();
        private static JsonArray Array(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.ToArray());

        /// <summary>
        /// A member of an object by name, ignoring case and underscores ("ChargeToken" finds "charge_token").
        /// </summary>
        internal static JsonNode At(JsonNode n, string key)
        {
            if (!(n is JsonObject o)) return null;
            string k = key.Replace("_", "");
            return o.FirstOrDefault(p => string.Equals(p.Key.Replace("_", ""), k, StringComparison.OrdinalIgnoreCase)).Value;
        }

        internal static string Str(JsonNode n, string key)
        {
            JsonNode v = At(n, key);
            if (v == null) return null;
            return v is JsonValue jv && jv.TryGetValue(out string s) ? s : v.ToJsonString();
        }

        internal static double Num(JsonNode n, string key, double fallback = 0) =>
            double.TryParse(Str(n, key), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : fallback;

        private static double Val(JsonNode n) => double.TryParse(n?.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;

        internal static bool Bool(JsonNode n, string key) => Str(n, key) is string s && (s == "true" || s == "1");

        private static DateTime? Time(string s) =>
            DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime d) ? d : null;

        private static int Days(DateTime start, DateTime stop) => Math.Max(1, (int)Math.Ceiling((stop - start).TotalMinutes / 1440 - 1e-9));

        /// <summary>
        /// A time in the company's datetime_format, in the given time zone (UTC when none or unknown).
        /// </summary>
        private string Fmt(DateTime? utc, string zone = null)
        {
            if (utc == null) return null;
            DateTime t = utc.Value;
            try
            {
                if (zone != null) t = TimeZoneInfo.ConvertTimeFromUtc(t, TimeZoneInfo.FindSystemTimeZoneById(zone));
            }
            catch (Exception)
            {
            }
            string format = Str(Settings, "datetime_format") switch
            {
                "d/m/Y H:i:s" => "dd/MM/yyyy HH:mm:ss",
                "m/d/Y H:i:s" => "MM/dd/yyyy HH:mm:ss",
                _ => "yyyy-MM-dd HH:mm:ss"
            };
            return t.ToString(format, CultureInfo.InvariantCulture);
        }

        private JsonObject Price(double gross)
        {
            gross = Math.Round(gross, 2);
            double vat = Num(Settings, "vat"), net = Math.Round(gross / (1 + vat / 100), 2);
            var raw = new JsonObject { ["gross"] = gross, ["base_cost"] = net, ["vat_cost"] = Math.Round(gross - net, 2), ["vat"] = vat };
            var price = raw.DeepClone().AsObject();
            price["raw"] = raw;
            price["live_data"] = new JsonObject { ["fuel_delta_cost"] = 0 };
            return price;
        }

        private static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>
        /// A circle (radius in metres around the first point) or, for alias "polygon", the polygon of the points.
        /// </summary>
        private static bool Inside(JsonNode fence, double lat, double lon)
        {
            var pts = (At(fence, "points") as JsonArray ?? new JsonArray()).Select(p => (lat: Num(p, "latitude"), lon: Num(p, "longitude"))).ToList();
            if (pts.Count == 0) return false;
            if (Str(fence, "alias") != "polygon") return Distance(lat, lon, pts[0].lat, pts[0].lon) <= Num(fence, "radius");
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                if ((pts[i].lon > lon) != (pts[j].lon > lon) && lat < (pts[j].lat - pts[i].lat) * (lon - pts[i].lon) / (pts[j].lon - pts[i].lon) + pts[i].lat) inside = !inside;
            }
            return inside;
        }
        #endregion

        #region members
        private Member Find(string email) => _members.FirstOrDefault(m => string.Equals(m.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        public Member Authorize(string token)
        {
            if (token != null && token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) token = token.Substring(7).Trim();
            if (string.IsNullOrEmpty(token) || !_tokens.TryGetValue(token, out Member m)) throw new ApiError(401, "Token not found");
            return m;
        }

        private string Primary(Member m) => Str(m.Cards.FirstOrDefault(c => Bool(c, "active")), "provider");

        private JsonObject UserJson(Member m) => new JsonObject
        {
            ["token"] = m.Token, ["email"] = m.Email, ["name"] = m.Name, ["type"] = "member", ["verified"] = m.Verified, ["paypass"] = m.Paypass,
            ["validated"] = new JsonObject { ["driver_info"] = Str(m.Personal, "firstname") != null ? "yes" : "no", ["billing_details"] = m.Billing != null ? "yes" : "no", ["payment_details"] = m.Cards.Count > 0 ? "yes" : "no" },
            ["last_login"] = Fmt(Now), ["avatar"] = m.Avatar, ["company"] = null, ["customer_type"] = m.CustomerType, ["language"] = m.Language
        };

        public bool Register(JsonObject body)
        {
            string email = Str(body, "email")?.Trim(), password = Str(body, "password");
            if (email == null || email.IndexOf('@') < 1 || !email.Contains('.')) throw new ApiError(400, "Please enter a valid email address");
            if (password == null || password.Length < 6) throw new ApiError(400, "The password must have at least 6 characters");
            if (Find(email) != null) throw new ApiError(400, "This email is already registered");
            if (Bool(Settings, "documents_on_registration") && (string.IsNullOrEmpty(Str(body, "id_file")) || string.IsNullOrEmpty(Str(body, "license"))))
                throw new ApiError(400, "Please add your ID and your driving licence");
            var m = new Member { Id = ++_nextId, Email = email, Password = password, Pin = Str(_seed, "default_pin"), Name = email.Split('@')[0], Verified = true, CustomerType = Str(body, "customer_type") ?? "individual" };
            foreach (var (file, flag) in new[] { ("id_file", "id_file_upload"), ("id_file_back", "id_file_back_upload"), ("license", "license_file_upload"), ("license_back", "license_file_back_upload"), ("selfie", "selfie") })
            {
                m.Personal[flag] = !string.IsNullOrEmpty(Str(body, file));
            }
            _members.Add(m);
            return true;
        }

        public JsonNode Login(JsonObject body)
        {
            Member m = Find(Str(body, "email"));
            if (m == null || Str(body, "password") != m.Password) throw new ApiError(400, "Wrong email or password");
            if (!m.Verified) throw new ApiError(403, NotVerified);
            m.Token = Guid.NewGuid().ToString("N");
            _tokens[m.Token] = m;
            return UserJson(m);
        }

        public bool ResetPassword(JsonObject body) => Find(Str(body, "email")) != null ? true : throw new ApiError(404, "No member with this email");

        /// <summary>
        /// Stands for the member following the link of the verification email: the account becomes verified.
        /// </summary>
        public bool ResendVerification(JsonObject body)
        {
            Member m = Find(Str(body, "email")) ?? throw new ApiError(404, "No member with this email");
            m.Verified = true;
            return true;
        }

        public bool ResetPin(Member m)
        {
            m.Pin = Str(_seed, "default_pin");
            return true;
        }

        public bool UpdateAccount(Member m, JsonObject body)
        {
            if (At(body, "newPin") != null)
            {
                string pin = Str(body, "newPin").PadLeft(4, '0');
                if (Str(body, "currentPin")?.PadLeft(4, '0') != m.Pin) throw new ApiError(400, "The current PIN is wrong");
                if (pin.Length != 4 || !pin.All(char.IsDigit)) throw new ApiError(400, "The PIN must have 4 digits");
                m.Pin = pin;
            }
            else if (At(body, "newPassword") != null)
            {
                if (Str(body, "currentPassword") != m.Password) throw new ApiError(400, "The current password is wrong");
                if (Str(body, "newPassword").Length < 6) throw new ApiError(400, "The password must have at least 6 characters");
                m.Password = Str(body, "newPassword");
            }
            else if (At(body, "picture") != null)
            {
                m.Avatar = Str(body, "picture");
            }
            else
            {
                throw new ApiError(400, "Nothing to update");
            }
            return true;
        }

        /// <summary>
        /// The answer is 200 either way; the client reads only the envelope's success.
        /// </summary>
        public bool VerifyPassword(Member m, JsonObject body) =>
            string.Equals(Str(body, "email"), m.Email, StringComparison.OrdinalIgnoreCase) && Str(body, "password") == m.Password ? true : throw new ApiError(200, "Wrong password");

        public JsonNode ChangeLanguage(Member m, string lang)
        {
            if (!new[] { "en", "de_DE", "nl", "pt_BR" }.Contains(lang)) throw new ApiError(400, "Unsupported language");
            m.Language = lang;
            return UserJson(m);
        }

        public bool PushToken(Member m, JsonObject body, bool add)
        {
            string token = Str(body, "fcmToken");
            if (string.IsNullOrEmpty(token)) throw new ApiError(400, "The push token is missing");
            m.PushTokens.Remove(token);
            if (add) m.PushTokens.Add(token);
            return true;
        }

        public JsonNode Personal(Member m) => m.Personal;

        public bool UpdatePersonal(Member m, JsonObject body)
        {
            string birth = Str(body, "birth_date");
            if (!string.IsNullOrEmpty(birth))
            {
                if (!DateTime.TryParseExact(birth, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)) throw new ApiError(400, "The birth date is not valid");
                if (date.AddYears(18) > Now) throw new ApiError(400, "The driver must be at least 18 years old");
            }
            var names = new Dictionary<string, string> { ["first_name"] = "firstname", ["last_name"] = "lastname", ["id_card_file"] = "id_file_upload", ["id_card_file_back"] = "id_file_back_upload", ["driver_license_file"] = "license_file_upload", ["driver_license_file_back"] = "license_file_back_upload" };
            foreach (var p in body ?? new JsonObject())
            {
                if (p.Value == null) continue;
                string key = names.TryGetValue(p.Key, out string name) ? name : p.Key;
                m.Personal[key] = key.EndsWith("_upload") || key == "selfie" ? Str(body, p.Key).Length > 0 || Bool(m.Personal, key) : p.Value.DeepClone();
            }
            m.Personal["validated"] = "pending";
            return true;
        }

        public JsonNode Billing(Member m) => m.Billing ?? throw new ApiError(404, "No billing or shipping info found");

        public bool UpdateBilling(Member m, JsonObject body)
        {
            string vat = Str(body, "vat");
            bool company = Str(body, "billing_customer_type") == "billing_company";
            if (company && string.IsNullOrWhiteSpace(vat)) throw new ApiError(400, "A VAT number is required for a company");
            var billing = (body ?? new JsonObject()).DeepClone().AsObject();
            billing["is_billing_company"] = company;
            billing["is_shipping_company"] = Str(body, "shipping_customer_type") == "shipping_company";
            billing["no_vat"] = string.IsNullOrWhiteSpace(vat);
            billing["known_vat"] = VatProfile(vat) != null;
            m.Billing = billing;
            return true;
        }

        private JsonObject VatProfile(string vat)
        {
            string Key(string v) => v?.Replace(" ", "").ToUpperInvariant();
            if (string.IsNullOrWhiteSpace(vat)) return null;
            return List("vat_registry").Concat(_members.Where(x => x.Billing != null).Select(x => x.Billing)).FirstOrDefault(b => Key(Str(b, "vat")) == Key(vat));
        }

        public JsonNode CheckVat(string vat)
        {
            var profile = (VatProfile(vat) ?? throw new ApiError(404, "VAT number not found")).DeepClone().AsObject();
            profile["known_vat"] = true;
            profile["no_vat"] = false;
            profile["is_billing_company"] = true;
            return profile;
        }
        #endregion

        #region catalog, search, stations, vehicle groups
        public JsonNode Init() => new JsonObject { ["company"] = C(Company), ["equipment"] = C(_seed["equipment"]), ["types"] = C(_seed["types"]), ["brands"] = C(_seed["brands"]) };

        public JsonNode Catalog(string key) => _seed[key];

        public JsonNode Faq(string locale, string scope)
        {
            var items = List("faq").Where(f => scope == null || Str(f, "scope") == scope).ToList();
            string lang = (locale ?? "en").Split('_', '-')[0];
            var local = items.Where(f => Str(f, "locale_iso").StartsWith(lang, StringComparison.OrdinalIgnoreCase)).ToList();
            return Array((local.Count > 0 ? local : items.Where(f => Str(f, "locale_iso") == "en")).Select(C));
        }

        private IEnumerable<JsonObject> Vehicles(string scope) => List("vehicles").Where(v => Str(v, "scope") == scope);

        private bool Busy(JsonNode vehicle) => _bookings.Any(b => b.Active && b.Vehicle == vehicle);

        private JsonObject PricingModel(JsonNode vehicle) => List("pricing_models").FirstOrDefault(p => Num(p, "id") == Num(vehicle, "pricing_model_id"));

        private JsonObject FenceAt(JsonNode telemetry) => List("geofences").FirstOrDefault(g => Inside(g, Num(telemetry, "latitude"), Num(telemetry, "longitude")));

        private JsonObject VehicleJson(JsonObject vehicle, bool locked = true)
        {
            var v = vehicle.DeepClone().AsObject();
            v["pricing_model"] = C(PricingModel(vehicle));
            var t = v["telemetry"].AsObject();
            JsonObject fence = FenceAt(t);
            t["geofence"] = new JsonObject { ["type"] = "area", ["alias"] = Str(fence, "alias"), ["name"] = Str(fence, "name"), ["inside_geofence"] = fence != null };
            t["locked"] = locked;
            return v;
        }

        /// <summary>
        /// Free share vehicles within radius metres of lat/lng, nearest first; total counts all matches before paging.
        /// </summary>
        public JsonNode Search(Call c)
        {
            double? Q(string key) => double.TryParse(c.Query(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : null;
            double? lat = Q("lat"), lon = Q("lng") ?? Q("lon"), radius = Q("radius");
            var found = Vehicles("sharing").Where(v => c.Query("show_unavailable") == "1" || !Busy(v))
                .Select(v => (v, d: lat == null || lon == null ? 0 : Distance(lat.Value, lon.Value, Num(v["telemetry"], "latitude"), Num(v["telemetry"], "longitude"))))
                .Where(x => radius == null || x.d <= radius).OrderBy(x => x.d).Select(x => x.v).ToList();
            c.Total = found.Count;
            int limit = (int)(Q("limit") ?? Math.Max(found.Count, 1)), page = (int)(Q("page") ?? 1);
            return Array(found.Skip(Math.Max(page - 1, 0) * limit).Take(limit).Select(v => VehicleJson(v)));
        }

        public JsonNode Stations(string scope)
        {
            var result = new JsonArray();
            foreach (JsonObject s in List("stations").Where(s => scope == null || Str(s, "scope") == scope))
            {
                var station = s.DeepClone().AsObject();
                var inside = Vehicles(Str(s, "scope")).Where(v => Num(v["station"], "id", -1) == Num(s, "id") && !Busy(v)).Select(v => (JsonNode)(int)Num(v, "id")).ToArray();
                station["vehicle_inside_ids"] = new JsonArray(inside);
                station["occupied"] = inside.Length;
                result.Add(station);
            }
            return result;
        }

        private JsonObject Group(double id) => List("vehicle_groups").FirstOrDefault(g => Num(g, "id") == id) ?? throw new ApiError(404, "Vehicle group not found");

        /// <summary>
        /// The rental groups that the pick-up station holds, each with its cost for the chosen dates.
        /// </summary>
        public JsonNode Groups(Call c)
        {
            DateTime start = Time(c.Query("pickupDateTime")) ?? Now, stop = Time(c.Query("returnDateTime")) ?? start.AddDays(1);
            JsonArray held = At(List("stations").FirstOrDefault(s => Str(s, "id") == c.Query("stationRentalPickupId")), "vehiclegroup_ids") as JsonArray;
            return Array(List("vehicle_groups").Where(g => held?.Any(id => Val(id) == Num(g, "id")) == true).Select(g =>
            {
                var group = g.DeepClone().AsObject();
                group["total_cost"] = C(Cost(g, start, stop, null, false)["total"]);
                return group;
            }));
        }
        #endregion

        #region prices
        /// <summary>
        /// Whole days at the day price, the rest at the cheapest of minutes, started hours or one day;
        /// never below the minimum charge.
        /// </summary>
        private static double TripCost(JsonNode pm, double minutes)
        {
            double? Gross(string key) => At(pm, key) == null ? null : Num(At(pm, key), "gross");
            minutes = Math.Max(0, Math.Ceiling(minutes - 1e-9));
            double? minute = Gross("minute_price"), hour = Gross("hour_price"), day = Gross("day_price");
            int days = day == null ? 0 : (int)(minutes / 1440);
            double rest = minutes - days * 1440;
            var options = new List<double>();
            if (minute != null) options.Add(rest * minute.Value);
            if (hour != null) options.Add(Math.Ceiling(rest / 60) * hour.Value);
            if (day != null && rest > 0) options.Add(day.Value);
            double cost = days * (day ?? 0) + (options.Count > 0 ? options.Min() : 0);
            return Math.Round(Math.Max(cost, Gross("min_reservation_charge") ?? 0), 2);
        }

        private double CurrentPrice(Booking b)
        {
            if (b.Scope == "rental") return Num(b.Cost["total"], "gross") + b.ExtraCost;
            if (b.Price != null) return b.Price.Value;
            return b.Unlock == null ? 0 : TripCost(PricingModel(b.Vehicle), (Now - b.Unlock.Value).TotalMinutes);
        }

        /// <summary>
        /// Rental cost: day price times days (less the pay-now discount), plus extras and protection per day.
        /// </summary>
        private JsonObject Cost(JsonObject group, DateTime start, DateTime stop, JsonNode options, bool discount)
        {
            int days = Days(start, stop);
            double basic = Num(group["pricing_model"]["day_price"], "gross") * days;
            double payNow = discount && Bool(options, "pay_now") ? Num(group["information"], "pay_now_discount") * basic : 0;
            var extras = new JsonArray();
            double extrasDay = 0;
            foreach (JsonNode e in group["extras"].AsArray())
            {
                JsonNode asked = (At(options, "extras") as JsonArray)?.FirstOrDefault(x => Num(x, "id") == Num(e, "id"));
                bool toggle = Bool(e, "toggle");
                int count = (int)Math.Clamp(asked == null ? Num(e, "default") : Num(asked, "count"), toggle ? 0 : Num(e, "min"), toggle ? 1 : Num(e, "max"));
                double fee = Num(e, "fee") * count;
                extrasDay += fee;
                extras.Add(new JsonObject { ["id"] = (int)Num(e, "id"), ["alias"] = Str(e, "alias"), ["toggle"] = toggle ? 1 : 0, ["min"] = (int)Num(e, "min"), ["max"] = (int)Num(e, "max"), ["defaul"] = (int)Num(e, "default"), ["count"] = count, ["total"] = Price(fee * days), ["day"] = Price(fee) });
            }
            JsonNode protection = group["protections"].AsArray().FirstOrDefault(p => Str(options, "protection_option_id") == Str(p, "id"));
            double protectionDay = Num(At(protection, "price"), "gross"), total = basic - payNow + (extrasDay + protectionDay) * days;
            JsonObject Analysis(double share) => new JsonObject
            {
                ["basic"] = Math.Round(basic * share, 2), ["pay_now_discount_cost"] = Math.Round(payNow * share, 2), ["after_pay_now_discount"] = Math.Round((basic - payNow) * share, 2),
                ["rental_extras"] = Math.Round(extrasDay * days * share, 2), ["rental_protection_option"] = Math.Round(protectionDay * days * share, 2),
                ["without_vat"] = Num(Price(total * share), "base_cost"), ["vat_cost"] = Num(Price(total * share), "vat_cost")
            };
            return new JsonObject
            {
                ["total"] = Price(total), ["day"] = Price(total / days),
                ["extras"] = new JsonObject { ["total"] = Price(extrasDay * days), ["data"] = extras },
                ["protection_option"] = new JsonObject
                {
                    ["id"] = (int)Num(protection, "id"), ["title"] = Str(protection, "title") ?? "", ["description"] = Str(protection, "description") ?? "", ["details"] = Str(protection, "details") ?? "",
                    ["price"] = new JsonObject { ["total"] = Price(protectionDay * days), ["day"] = Price(protectionDay) }
                },
                ["details"] = new JsonObject
                {
                    ["days"] = days,
                    ["total"] = new JsonObject { ["start_date"] = Fmt(start), ["stop_date"] = Fmt(stop), ["reservation_cost_analysis"] = Analysis(1) },
                    ["day"] = new JsonObject { ["start_date"] = Fmt(start), ["stop_date"] = Fmt(start.AddDays(1)), ["reservation_cost_analysis"] = Analysis(1.0 / days) }
                }
            };
        }

        private (JsonObject cost, JsonObject group, DateTime start, DateTime stop) RentalQuote(JsonObject body)
        {
            JsonObject group = Group(Num(body, "vgid"));
            DateTime start = Time(Str(body, "start_time")) ?? throw new ApiError(400, "The pickup date is missing");
            DateTime stop = Time(Str(body, "stop_time")) ?? throw new ApiError(400, "The return date is missing");
            if (stop <= start) throw new ApiError(400, "The return date must be after the pickup date");
            return (Cost(group, start, stop, At(body, "rental"), true), group, start, stop);
        }

        public JsonNode RentalCost(JsonObject body) => RentalQuote(body).cost;
        #endregion

        #region reservations
        /// <summary>
        /// Time-driven changes: an unlocked sharing booking expires; a paid rental starts at pickup and gets a vehicle.
        /// </summary>
        public void Tick()
        {
            foreach (Booking b in _bookings)
            {
                if (b.Scope == "sharing" && (b.State == "booked" || b.State == "verified") && Now > b.Stop)
                {
                    b.State = "cancelled";
                    b.Cancel = b.Stop;
                }
                if (b.Scope == "rental" && b.State == "paid" && Now >= b.Start)
                {
                    b.State = "started";
                    b.Vehicle ??= Vehicles("rental").FirstOrDefault(v => Num(v, "vehiclegroup_id") == Num(b.Group, "id") && !Busy(v));
                }
            }
        }

        private Booking Own(Member m, string id) => _bookings.FirstOrDefault(b => b.MemberId == m.Id && b.Id.ToString() == id) ?? throw new ApiError(404, "Reservation not found");

        private JsonObject Location(int stationId, JsonNode vehicle)
        {
            JsonObject s = List("stations").FirstOrDefault(x => Num(x, "id") == stationId);
            if (s != null) return new JsonObject { ["name"] = Str(s, "location"), ["latitude"] = Num(s, "latitude"), ["longitude"] = Num(s, "longitude") };
            return vehicle == null ? null : new JsonObject { ["name"] = Str(vehicle, "name"), ["latitude"] = Num(vehicle["telemetry"], "latitude"), ["longitude"] = Num(vehicle["telemetry"], "longitude") };
        }

        private JsonObject ReservationJson(Booking b)
        {
            Member m = _members.First(x => x.Id == b.MemberId);
            TimeSpan span = (b.End ?? Now) - (b.Scope == "rental" ? b.Start : b.Unlock ?? b.Created);
            if (b.Scope == "rental") span = b.Stop - b.Start;
            var o = new JsonObject
            {
                ["id"] = b.Id, ["member_id"] = b.MemberId, ["customer_id"] = null, ["vehicle_id"] = b.Vehicle == null ? null : (int)Num(b.Vehicle, "id"),
                ["pricing_model_id"] = b.Vehicle == null ? null : (int)Num(b.Vehicle, "pricing_model_id"), ["vehiclegroup_id"] = b.Group == null ? null : (int)Num(b.Group, "id"),
                ["transaction_ids"] = Array(b.Transactions.Select(t => (JsonNode)t)),
                ["information"] = new JsonObject
                {
                    ["code"] = b.Code, ["start_datetime"] = Fmt(b.Start, b.Timezone), ["start_datetime_utc"] = Fmt(b.Start), ["stop_datetime"] = Fmt(b.Stop, b.Timezone), ["stop_datetime_utc"] = Fmt(b.Stop),
                    ["unlock_datetime"] = Fmt(b.Unlock, b.Timezone), ["unlock_datetime_utc"] = Fmt(b.Unlock), ["lock_datetime"] = Fmt(b.Lock, b.Timezone),
                    ["end_trip_datetime"] = Fmt(b.End, b.Timezone), ["cancel_datetime"] = Fmt(b.Cancel, b.Timezone), ["distance"] = 0, ["price"] = Price(CurrentPrice(b)),
                    ["currency"] = Str(Company["info"], "currency"), ["report"] = new JsonObject { ["damages"] = b.Damages, ["images"] = b.Images }, ["fuel_delta"] = 0,
                    ["scope"] = b.Scope, ["rating"] = C(b.Rating), ["vehicle"] = null, ["paid"] = b.Paid, ["remaining_time"] = (int)Math.Max(0, Math.Ceiling((b.Stop - Now).TotalMinutes))
                },
                ["state"] = b.State, ["updated"] = Fmt(Now), ["created"] = Fmt(b.Created),
                ["duration"] = new JsonObject
                {
                    ["string"] = $"{(int)span.TotalHours}h {span.Minutes}m",
                    ["object"] = new JsonObject { ["days"] = span.Days, ["hours"] = span.Hours, ["minutes"] = span.Minutes, ["seconds"] = span.Seconds }
                },
                ["extension_allowed"] = b.Scope == "rental" && b.Extensions < (int)Num(Settings, "number_of_extensions_allowed") && b.State is "booked" or "paid" or "started" or "ontrip",
                ["cost_analysis"] = null,
                ["vehicle"] = b.Vehicle == null ? null : VehicleJson(b.Vehicle, b.Locked),
                ["vehiclegroup"] = C(b.Group),
                ["member"] = new JsonObject
                {
                    ["payment"] = new JsonObject { ["paypass"] = m.Paypass, ["registration"] = new JsonObject { ["bonus_value"] = 0, ["bonus_time"] = 0 }, ["primary_method"] = Primary(m) },
                    ["timezone"] = b.Timezone, ["datetime_format"] = Str(Settings, "datetime_format")
                },
                ["station_locations"] = new JsonObject { ["start_location"] = Location(b.StartStation, b.Vehicle), ["stop_location"] = Location(b.StopStation, b.Vehicle) },
                ["damages"] = new JsonObject { ["images"] = new JsonObject { ["before_unlock"] = b.DamagesBefore, ["after_unlock"] = b.DamagesAfter } }
            };
            if (b.Cost != null)
            {
                var extras = b.Cost["extras"]["data"].AsArray().Select(e =>
                {
                    var x = e.DeepClone().AsObject();
                    x["total"] = Num(e["total"], "gross");
                    x["day"] = Num(e["day"], "gross");
                    return (JsonNode)x;
                });
                double total = CurrentPrice(b);
                o["cost_analysis"] = new JsonObject
                {
                    ["protection_cost"] = C(b.Cost["protection_option"]), ["cost_per_extra_per_day"] = Array(extras),
                    ["vat_cost"] = Price(Num(Price(total), "vat_cost")), ["without_vat"] = Price(Num(Price(total), "base_cost")),
                    ["without_vat_day"] = Price(Num(Price(total / Days(b.Start, b.Stop)), "base_cost"))
                };
            }
            return o;
        }

        public JsonNode MemberState(Member m) => Array(_bookings.Where(b => b.MemberId == m.Id && b.Active).Select(ReservationJson));

        public JsonNode Report(Member m, string id) => new JsonObject { ["reservation"] = ReservationJson(Own(m, id)) };

        public JsonNode LivePrice(Member m, string id)
        {
            Booking b = Own(m, id);
            return b.Active ? ReservationJson(b) : throw new ApiError(404, "Reservation not found");
        }

        public JsonNode ReserveShare(Member m, JsonObject body)
        {
            JsonObject vehicle = Vehicles("sharing").FirstOrDefault(v => Num(v, "id") == Num(body, "vid")) ?? throw new ApiError(404, "Vehicle not found");
            if (_bookings.Any(b => b.MemberId == m.Id && b.Active && b.Scope == "sharing")) throw new ApiError(400, "You already have an active reservation");
            if (Busy(vehicle)) throw new ApiError(409, "The vehicle is not available");
            double minutes = Num(Settings, "max_reservation_time", 20);
            var booking = new Booking
            {
                Id = ++_nextId, MemberId = m.Id, Scope = "sharing", State = "booked", Code = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant(),
                Timezone = Str(body, "timezone") ?? Str(_seed, "timezone"), Vehicle = vehicle, Created = Now, Start = Now, Stop = Now.AddMinutes(minutes > 0 ? minutes : 20),
                StartStation = (int)Num(body, "start_station_id"), StopStation = (int)Num(body, "stop_station_id")
            };
            _bookings.Add(booking);
            return new JsonObject { ["id"] = booking.Id.ToString() };
        }

        public JsonNode ReserveRental(Member m, JsonObject body)
        {
            var (cost, group, start, stop) = RentalQuote(body);
            int pickup = (int)Num(body, "start_station_id");
            JsonObject station = List("stations").FirstOrDefault(s => Num(s, "id") == pickup);
            if (pickup != 0 && (station == null || !(At(station, "vehiclegroup_ids") as JsonArray ?? new JsonArray()).Any(id => Num(group, "id") == Val(id))))
                throw new ApiError(400, "This vehicle group is not available at the pickup station");
            var booking = new Booking
            {
                Id = ++_nextId, MemberId = m.Id, Scope = "rental", State = "booked", Code = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant(),
                Timezone = Str(body, "timezone") ?? Str(_seed, "timezone"), Group = group, Options = C(At(body, "rental")) as JsonObject, Cost = cost,
                Created = Now, Start = start, Stop = stop, StartStation = pickup, StopStation = (int)Num(body, "stop_station_id")
            };
            _bookings.Add(booking);
            return ReservationJson(booking);
        }

        public bool Verify(Member m, string id, JsonObject body)
        {
            Booking b = Own(m, id);
            if (b.State != "booked") throw new ApiError(400, "The reservation is not waiting for a PIN");
            if (Str(body, "pin")?.Trim().PadLeft(4, '0') != m.Pin) throw new ApiError(400, "Wrong PIN");
            b.State = "verified";
            return true;
        }

        public bool Unlock(Member m, string id)
        {
            Booking b = Own(m, id);
            bool allowed = b.Scope == "sharing" ? b.State is "verified" or "ontrip" or "paid" or "payment_failed" : b.State is "started" or "ontrip" or "ended";
            if (!allowed) throw new ApiError(400, b.Scope == "sharing" ? "Please verify the reservation with your PIN first" : b.Paid ? "The rental has not started yet" : "The reservation is not paid");
            if (b.Vehicle == null) throw new ApiError(409, "No vehicle is assigned yet");
            if (b.State is "verified" or "started")
            {
                b.State = "ontrip";
                b.Unlock ??= Now;
            }
            b.Locked = false;
            return true;
        }

        /// <summary>
        /// Locks the vehicle; after a paid share trip or an ended rental this closes the reservation.
        /// </summary>
        public bool Lock(Member m, string id)
        {
            Booking b = Own(m, id);
            if (b.Vehicle == null || b.Unlock == null || !b.Active) throw new ApiError(400, "The vehicle is not unlocked");
            b.Locked = true;
            b.Lock = Now;
            if (b.Scope == "sharing" && b.State == "paid" || b.State == "ended") b.State = "completed";
            return true;
        }

        /// <summary>
        /// Checks the return conditions from the vehicle's telemetry; when all are met a share trip
        /// gets its final price (paid at once if 0) and a rental becomes ended. Can be repeated.
        /// </summary>
        public JsonNode EndTrip(Member m, string id)
        {
            Booking b = Own(m, id);
            if (b.State != "ontrip" && b.State != "payment_failed") throw new ApiError(400, "The trip has not started");
            JsonNode t = b.Vehicle["telemetry"];
            bool floating = Bool(b.Vehicle, "is_floating"), electric = Str(b.Vehicle, "fuel_type") == "electric";
            bool geofence = FenceAt(t) != null, keys = At(t, "keys_on_place") == null || Bool(t, "keys_on_place"), engine = Bool(t, "engine_on");
            var assigned = (At(b.Vehicle, "assigned_stations") as JsonArray ?? new JsonArray()).Select(Val).ToList();
            bool station = List("stations").Any(s => (assigned.Contains(Num(s, "id")) || b.Scope == "rental" && Str(s, "scope") == "rental")
                && Distance(Num(t, "latitude"), Num(t, "longitude"), Num(s, "latitude"), Num(s, "longitude")) <= Math.Max(Num(s["geofence"], "radius"), 50));
            bool? charging = electric && !floating ? Bool(t, "charging") : null;
            bool met = geofence && keys && !engine && (floating || station) && charging != false;
            if (met && b.End == null)
            {
                if (b.Scope == "sharing")
                {
                    b.Price = CurrentPrice(b);
                    if (b.Price == 0) b.State = "paid";
                }
                else
                {
                    b.State = "ended";
                }
                b.End = Now;
            }
            return new JsonObject
            {
                ["status"] = met,
                ["data"] = new JsonObject { ["geofence"] = geofence, ["station"] = floating ? null : station, ["telemetry"] = new JsonObject { ["car_key_placed"] = keys, ["engine_on"] = engine, ["charging"] = charging } },
                ["payment_provider"] = b.Provider ?? Primary(m) ?? "paypass",
                ["price"] = b.Scope == "sharing" ? CurrentPrice(b) : 0
            };
        }

        public bool Rate(Member m, string id, JsonObject body)
        {
            Booking b = Own(m, id);
            int stars = (int)Num(body, "stars");
            if (stars < 1 || stars > 5) throw new ApiError(400, "Please choose from 1 to 5 stars");
            b.Rating = new JsonObject { ["stars"] = stars, ["feedback"] = Str(body, "feedback") };
            return true;
        }

        public bool Damages(Member m, string id, JsonObject body)
        {
            Booking b = Own(m, id);
            var parts = At(body, "damages") as JsonObject;
            b.Damages = parts?.Count(p => Num(parts, p.Key) > 0) ?? 0;
            b.Images = (At(body, "images") as JsonArray)?.Count ?? 0;
            if (b.Unlock == null) b.DamagesBefore = true;
            else b.DamagesAfter = true;
            return true;
        }

        public JsonNode Extend(Member m, string id, JsonObject body, bool quoteOnly)
        {
            Booking b = Own(m, id);
            if (b.Scope != "rental" || !(b.State is "booked" or "paid" or "started" or "ontrip")) throw new ApiError(400, "This reservation cannot be extended");
            if (b.Extensions >= (int)Num(Settings, "number_of_extensions_allowed")) throw new ApiError(400, "No more extensions are allowed");
            DateTime stop = Time(Str(body, "stop_time")) ?? throw new ApiError(400, "The new return time is missing");
            if (stop <= b.Stop) throw new ApiError(400, "The new return time must be after the current one");
            if ((stop - b.Stop).TotalDays > Num(Settings, "allowed_extension_days", 365)) throw new ApiError(400, "The extension is too long");
            JsonObject cost = Cost(b.Group, b.Stop, stop, b.Options, false);
            if (quoteOnly) return cost;
            b.Stop = stop;
            b.Extensions++;
            b.ExtraCost += Num(cost["total"], "gross");
            return new JsonObject
            {
                ["rid"] = b.Id, ["vid"] = b.Vehicle == null ? 0 : (int)Num(b.Vehicle, "id"), ["request_time"] = Fmt(Now), ["request_time_local"] = Fmt(Now, b.Timezone),
                ["stop_time"] = Fmt(stop), ["stop_time_local"] = Fmt(stop, b.Timezone), ["status"] = b.State,
                ["price"] = Num(cost["total"], "gross"), ["price_raw"] = Num(cost["total"], "base_cost")
            };
        }

        /// <summary>
        /// Cancels a share booking before unlocking or a rental before pickup. Past the free time a
        /// share cancellation costs post_cancellation_fee, charged through the provider.
        /// </summary>
        public bool Cancel(Member m, string id, string provider)
        {
            Booking b = Own(m, id);
            if (!(b.State is "booked" or "verified" || b.Scope == "rental" && b.State == "paid")) throw new ApiError(400, "This reservation can no longer be cancelled");
            bool late = b.Scope == "sharing" && (Now - b.Created).TotalMinutes > Num(Settings, "free_cancellation_time");
            if (late && Num(Settings, "post_cancellation_fee") > 0) Charge(m, b, provider ?? Primary(m) ?? "paypass", Num(Settings, "post_cancellation_fee"), $"Cancellation {b.Code}");
            b.State = "cancelled";
            b.Cancel = Now;
            return true;
        }

        public JsonNode History(Member m) => Array(_bookings.Where(b => b.MemberId == m.Id).OrderByDescending(b => b.Created).Select(b => (JsonNode)new JsonObject
        {
            ["id"] = b.Id, ["member_id"] = m.Id, ["vehicle_id"] = b.Vehicle == null ? null : (int)Num(b.Vehicle, "id"), ["transaction_ids"] = Array(b.Transactions.Select(t => (JsonNode)t)),
            ["vehicle"] = new JsonObject { ["image"] = b.Vehicle == null ? "" : $"{BaseUrl}/public/images/vehicles/{Str(b.Vehicle, "id")}", ["brand"] = Str(b.Vehicle, "brand") ?? Str(b.Group, "name"), ["model"] = Str(b.Vehicle, "model") ?? Str(b.Group["information"], "description") },
            ["information"] = new JsonObject { ["start_datetime"] = Fmt(b.Start, b.Timezone), ["price"] = Price(CurrentPrice(b)) }
        }));
        #endregion

        #region payments and cards
        private JsonObject Transaction(Member m, Booking b, string provider, double amount, string description, string status)
        {
            JsonObject card = m.Cards.FirstOrDefault(c => Str(c, "provider") == provider && Bool(c, "active")) ?? m.Cards.FirstOrDefault(c => Str(c, "provider") == provider);
            var t = new JsonObject
            {
                ["id"] = ++_nextId, ["member_id"] = m.Id, ["reservation_id"] = b?.Id, ["description"] = description, ["invoice_filename"] = "", ["timezone"] = b?.Timezone ?? Str(_seed, "timezone"),
                ["card_number"] = Str(card, "number") ?? "", ["payment_provider"] = provider, ["transaction_code"] = Guid.NewGuid().ToString("N").Substring(0, 12),
                ["status"] = status, ["vat"] = Str(Settings, "vat"), ["price"] = Price(amount), ["updated"] = Fmt(Now), ["created"] = Fmt(Now)
            };
            _transactions.Add(t);
            b?.Transactions.Add((int)Num(t, "id"));
            return t;
        }

        /// <summary>
        /// The billing stand-in: records the charge and declines it unless a test has set AcceptPayments.
        /// </summary>
        private void Charge(Member m, Booking b, string provider, double amount, string description)
        {
            Transaction(m, b, provider, amount, description, AcceptPayments ? "success" : "failed");
            if (!AcceptPayments) throw new ApiError(402, "Payment declined");
        }

        /// <summary>
        /// Charges a finished share trip, or what a rental owes: its price with its extensions, less what was paid.
        /// </summary>
        public object Pay(Member m, string id, string provider)
        {
            Booking b = Own(m, id);
            if (b.Scope == "sharing" && (b.End == null || !(b.State is "ontrip" or "payment_failed"))) throw new ApiError(400, "There is nothing to pay for this reservation");
            double owed = Math.Round(CurrentPrice(b) - b.PaidCost, 2);
            if (b.Scope == "rental" && (owed <= 0 || !b.Active)) throw new ApiError(400, "The reservation is already paid");
            try
            {
                Charge(m, b, provider, owed, $"Reservation {b.Code}");
            }
            catch (ApiError)
            {
                if (b.Scope == "sharing") b.State = "payment_failed";
                throw;
            }
            b.Provider = provider;
            b.Paid = true;
            b.PaidCost += owed;
            if (b.Scope == "sharing" || b.State == "booked") b.State = "paid";
            return provider == "paypal" ? "paid" : true;
        }

        private void AddCard(Member m, string provider, string number, string type, string validate)
        {
            m.Cards.Add(new JsonObject { ["id"] = ++_nextId, ["active"] = m.Cards.Count == 0, ["number"] = number, ["type"] = type, ["provider"] = provider, ["validate"] = validate });
        }

        private JsonObject Card(Member m, string id) => m.Cards.FirstOrDefault(c => Str(c, "id") == id) ?? throw new ApiError(404, "Card not found");

        /// <summary>
        /// A card registration started by a provider's page is settled when the page or the client reads it.
        /// </summary>
        private void Settle(JsonObject t)
        {
            if (Str(t, "status") != "pending") return;
            t["status"] = AcceptPayments ? "success" : "failed";
            if (AcceptPayments) AddCard(_members.First(x => x.Id == Num(t, "member_id")), Str(t, "payment_provider"), (1000 + Num(t, "id") % 9000).ToString(CultureInfo.InvariantCulture), "visa", Now.AddYears(3).ToString("MM/yy", CultureInfo.InvariantCulture));
        }

        public JsonNode Cards(Member m)
        {
            _transactions.Where(t => Num(t, "member_id") == m.Id).ToList().ForEach(Settle);
            var cards = new JsonObject();
            foreach (string p in Providers)
            {
                cards[p] = Array(m.Cards.Where(c => Str(c, "provider") == p).Select(C));
            }
            return cards;
        }

        public bool SetPrimaryCard(Member m, string id)
        {
            JsonObject card = Card(m, id);
            m.Cards.ForEach(c => c["active"] = c == card);
            return true;
        }

        public bool DeleteCard(Member m, string id)
        {
            JsonObject card = Card(m, id);
            m.Cards.Remove(card);
            if (Bool(card, "active") && m.Cards.Count > 0) m.Cards[0]["active"] = true;
            return true;
        }

        public JsonNode Transactions(Member m) => Array(_transactions.Where(t => Num(t, "member_id") == m.Id).Reverse().Select(C));

        public JsonNode Transaction(Member m, string id)
        {
            JsonObject t = _transactions.FirstOrDefault(x => Num(x, "member_id") == m.Id && Str(x, "id") == id) ?? throw new ApiError(404, "Transaction not found");
            Settle(t);
            return t;
        }

        /// <summary>
        /// Viva and PaymentExpress card registration: a pending transaction and the page that settles it.
        /// </summary>
        public JsonNode StartRegistration(Member m, string provider)
        {
            JsonObject t = Transaction(m, null, provider, Num(Settings, "registration_fee"), "Card registration", "pending");
            var result = new JsonObject { ["url"] = $"{BaseUrl}/pages/register?tid={Str(t, "id")}" };
            if (provider == "viva") result["transaction_id"] = Str(t, "id");
            return result;
        }

        public string RegistrationPage(string tid)
        {
            JsonObject t = _transactions.FirstOrDefault(x => Str(x, "id") == tid && Str(x, "description") == "Card registration") ?? throw new ApiError(404, "Registration not found");
            Settle(t);
            return Str(t, "status") == "success" ? "true" : "Payment declined";
        }

        public string RegisterCardlink(Member m)
        {
            JsonObject t = Transaction(m, null, "cardlink", Num(Settings, "registration_fee"), "Card registration", "pending");
            Settle(t);
            return Str(t, "status") == "success" ? "registered" : throw new ApiError(402, "Payment declined");
        }

        public string RegisterPaypal(Member m, JsonObject body)
        {
            if (string.IsNullOrEmpty(Str(body, "nonce"))) throw new ApiError(400, "The PayPal nonce is missing");
            Charge(m, null, "paypal", Num(Settings, "registration_fee"), "PayPal registration");
            AddCard(m, "paypal", m.Email, "paypal", "");
            return "registered";
        }

        public JsonNode VivaAccessToken(Member m)
        {
            string token = Guid.NewGuid().ToString("N");
            _vivaTokens[token] = m;
            return new JsonObject { ["token_type"] = "Bearer", ["access_token"] = token };
        }

        private JsonNode ChargeToken(Member m)
        {
            string token = Guid.NewGuid().ToString("N");
            _chargeTokens[token] = m;
            return new JsonObject { ["charge_token"] = token, ["chargeToken"] = token, ["html_redirect"] = "", ["htmlRedirect"] = "" };
        }

        /// <summary>
        /// A charge of the member's primary Viva card. A card marked three_d_secure first needs the
        /// cardholder's 3-D Secure page, whose confirmation goes to the Viva return address.
        /// </summary>
        public JsonNode IssueChargeToken(Member m)
        {
            JsonNode token = ChargeToken(m);
            if (Bool(m.Cards.FirstOrDefault(c => Str(c, "provider") == "viva" && Bool(c, "active")), "three_d_secure"))
            {
                string page = $"<html><body><p>3-D Secure: confirm the charge to your card.</p><a href=\"{BaseUrl}/public/viva/response?token={Str(token, "charge_token")}\">Confirm</a></body></html>";
                token["html_redirect"] = page;
                token["htmlRedirect"] = page;
            }
            return token;
        }

        /// <summary>
        /// The Viva return address the 3-D Secure page lands on: "true" once for a charge token the
        /// provider issued; the charge itself is then made (and declined) as any other.
        /// </summary>
        public string VivaReturn(string token) => token != null && _chargeTokens.Remove(token) ? "true" : "false";

        /// <summary>
        /// The card provider's tokenization call (raw answer, no envelope): checks the card, then
        /// pre-authorises the amount (in cents) through the billing stand-in.
        /// </summary>
        public JsonNode VivaCardToken(string authorization, JsonObject body)
        {
            string token = authorization?.Split(' ').Last();
            if (token == null || !_vivaTokens.TryGetValue(token, out Member m)) throw new ApiError(401, "Token not found");
            string number = new string((Str(body, "cardCardNumber") ?? "").Where(char.IsDigit).ToArray()), cvv = Str(body, "cardCvv") ?? "";
            int month = (int)Num(body, "cardtExpirationMonth"), year = (int)Num(body, "cardtExpirationYear");
            if (number.Length < 12 || number.Length > 19) throw new ApiError(400, "Invalid card number");
            if (cvv.Length < 3 || cvv.Length > 4 || !cvv.All(char.IsDigit)) throw new ApiError(400, "Invalid CVV");
            if (month < 1 || month > 12 || year < 2000 || year > 2100 || new DateTime(year, month, 1).AddMonths(1) <= Now) throw new ApiError(400, "The card has expired");
            Charge(m, null, "viva", Num(body, "amount") / 100, "Card verification");
            return ChargeToken(m);
        }

        public bool SaveVivaCard(Member m, JsonObject body)
        {
            string token = Str(body, "ChargeToken");
            if (token == null || !_chargeTokens.Remove(token, out Member owner) || owner != m) throw new ApiError(400, "Invalid charge token");
            AddCard(m, "viva", Str(body, "CardNumber"), Str(body, "CardType") ?? "visa", Str(body, "ExpirationDate"));
            return true;
        }

        /// <summary>
        /// For tests only: changes a vehicle's telemetry (position, engine_on, keys_on_place, charging...).
        /// </summary>
        public bool SetTelemetry(string id, JsonObject body)
        {
            JsonObject vehicle = List("vehicles").FirstOrDefault(v => Str(v, "id") == id) ?? throw new ApiError(404, "Vehicle not found");
            foreach (var p in body ?? new JsonObject())
            {
                vehicle["telemetry"][p.Key] = C(p.Value);
            }
            return true;
        }
        #endregion
    }
}
