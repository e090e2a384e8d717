namespace TcdWs.model
{
    /// <summary>
    /// TMC "Comparable Number" - OEM code
    /// </summary>
    public class TcdComparableNumberDTO
    {
        /// <summary>
        /// Brand of the original equipment maker that issued ref_number.
        /// </summary>
        public int brand_id { get; set; }
        public string brand_name { get; set; } = "";
        public string ref_number { get; set; } = "";
    }
}
