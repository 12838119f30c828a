/*
 * One FAQ entry as sent in JSON, with question, answer, ordering weight, scope, locale and
 * timestamps, plus a display flag.
 */
using System;
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class FAQItem
    {
        /// <summary>
        /// Id, Weight and both timestamps are nullable, so absent keys stay null instead of
        /// becoming 0 or DateTime.MinValue.
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("weight")]
        public int? Weight { get; set; }

        [JsonProperty("question")]
        public string Question { get; set; }

        [JsonProperty("answer")]
        public string Answer { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        [JsonProperty("locale_iso")]
        public string LocaleISO { get; set; }

        [JsonProperty("updated")]
        public DateTime? Updated { get; set; }

        [JsonProperty("created")]
        public DateTime? Created { get; set; }

        /// <summary>
        /// Newtonsoft skips IsExpanded, so it holds only local view state and starts as false.
        /// </summary>
        [JsonIgnore]
        public bool IsExpanded { get; set; }
    }
}
