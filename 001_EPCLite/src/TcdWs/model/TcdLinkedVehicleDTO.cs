/*
 * Describes one linked vehicle: maker, model and car ids and names, construction type, cylinder
 * capacity, and power and year ranges.
 */
namespace TcdWs.model
{
    /// <summary>
    /// Linked Vehicle (10009)
    /// applies to K-type only
    /// </summary>
    internal class TcdLinkedVehicleDTO
    {
        public int typ_id { get; set; }

        public string period { get; set; } = "";
        public int carId { get; set; }
        public string carDesc { get; set; } = "";
        public string constructionType { get; set; } = "";
        public int? cylinderCapacity { get; set; }
        public string linkingTargetType { get; set; } = "";
        public int manuId { get; set; }
        public string manuDesc { get; set; } = "";
        public int modelId { get; set; }
        public string modelDesc { get; set; } = "";

        /// <summary>
        /// These bounds are nullable, so a missing range end stays null, while the strings default
        /// to empty.
        /// </summary>
        public int? powerHpFrom { get; set; }
        public int? powerHpTo { get; set; }
        public int? powerKwFrom { get; set; }
        public int? powerKwTo { get; set; }

        public int? yearOfConstructionFrom { get; set; }
        public int? yearOfConstructionTo { get; set; }
    }
}
