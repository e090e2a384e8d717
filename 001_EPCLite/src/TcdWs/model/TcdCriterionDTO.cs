/*
 * Holds one criterion: property id, full and short names, unit, display and raw values, and type.
 */
namespace TcdWs.model
{
    public class TcdCriterionDTO
    {
        public int prop_id { get; set; }
        public string prop_name { get; set; } = "";
        public string prop_name_abbr { get; set; } = "";
        public string um { get; set; } = "";
        public string prop_value { get; set; } = "";
        public string raw_value { get; set; } = "";
        /// <summary>
        /// Defaults to true, so a criterion with no value set counts as shown immediately.
        /// </summary>
        public bool immediate_display { get; set; } = true;
        public string prop_type { get; set; } = "";
    }
}
