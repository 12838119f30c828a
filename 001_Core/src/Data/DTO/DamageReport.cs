/*
 * Holds a vehicle damage report for JSON: a list of image strings plus one integer for each body
 * area.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class DamageReport
    {
        /// <summary>
        /// Both members start non-null, so code can add images or set damage values on a new report
        /// without checking for null first.
        /// </summary>
        public DamageReport()
        {
            Images = new List<string>();
            Damage = new Damage();
        }
        [JsonProperty("images")]
        public List<String> Images { get; set; }
        [JsonProperty("damages")]
        public Damage Damage { get; set; }
    }

    public class Damage
    {
        /// <summary>
        /// The JSON keys name body parts, but the properties use other names: bonnet goes to Front,
        /// trunk to Back, fl_door to StartUpper, fr_door to EndUpper, rl_door to StartLower and
        /// rr_door to EndLower.
        /// </summary>
        [JsonProperty("bonnet")]
        public int Front { get; set; }
        [JsonProperty("trunk")]
        public int Back { get; set; }
        [JsonProperty("fl_door")]
        public int StartUpper { get; set; }
        [JsonProperty("fr_door")]
        public int EndUpper { get; set; }
        [JsonProperty("rl_door")]
        public int StartLower { get; set; }
        [JsonProperty("rr_door")]
        public int EndLower { get; set; }
        [JsonProperty("rear_bumper")]
        public int BackBumper { get; set; }
        [JsonProperty("front_bumper")]
        public int FrontBumper { get; set; }
    }
}
