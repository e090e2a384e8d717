namespace EDI02.lib
{
    /// <summary>
    /// Ответ метода VendorStock
    /// </summary>
	public class VendorStockResponse
	{
		/// <summary>
		/// Код ответа
		/// </summary>
		public string StatusCode { get; set; }

		/// <summary>
		/// Описание ответа
		/// </summary>
		public string StatusDescription { get; set; }

        /// <summary>
        /// Список позиций ответа
        /// </summary>
		public System.Collections.Generic.List<VendorItem> Items
		{
			// Getter only; a new response starts with an empty item list that deserialized or
			// added items fill.
			get { return _items; }
		}
		private System.Collections.Generic.List<VendorItem> _items = new System.Collections.Generic.List<VendorItem>();

	}
}
