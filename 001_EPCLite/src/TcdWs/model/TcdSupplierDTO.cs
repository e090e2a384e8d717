/*
 * Holds a supplier's id, logo id and name, all defaulting to empty or zero.
 */
namespace TcdWs.model
{
    public class TcdSupplierDTO
    {
        public int supplier_id { get; set; }
        public string supplier_logo_id { get; set; } = "";
        public string supplier_name { get; set; } = "";
    }
}
