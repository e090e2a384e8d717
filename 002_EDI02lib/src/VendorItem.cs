namespace EDI02.lib
{
    /// <summary>
    /// Availability is kept as text, while the net price, excluding VAT, is a decimal.
    /// </summary>
    public class VendorItem
    {
        /// <summary>
        /// Код позиции
        /// </summary>
        public string ItemCode { get; set; }

        /// <summary>
        /// Наименование вендора
        /// </summary>
        public string VendorName { get; set; }

        /// <summary>
        /// Код позиции у вендора
        /// </summary>
        public string VendorItemCode { get; set; }

        /// <summary>
        /// Наличие
        /// </summary>
        public string Availability { get; set; }

        /// <summary>
        /// Цена вендора без НДС
        /// </summary>
        public decimal VendorNetPrice { get; set; }

    }
}
