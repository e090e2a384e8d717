namespace EDI02.lib
{
    /// <summary>
    /// Запрос к методу VendorStock
    /// </summary>
    public class VendorStockRequest
    {
        /// <summary>
        /// Список позиций для запроса
        /// </summary>
        public System.Collections.Generic.List<PubItem> Items
        {
            // Read-only: callers add to this list rather than replace it, so it is never null,
            // starting empty when no items are added.
            get { return _items; }
        }

        /// <summary>
        /// Not set by the constructor, so it stays 0 until assigned.
        /// </summary>
        public int PubId {get; set;}


		/// <summary>
		/// Created with the request, so a freshly built request has an empty item list, not a
		/// missing one.
		/// </summary>
		private System.Collections.Generic.List<PubItem> _items = new System.Collections.Generic.List<PubItem>();
	}

    /// <summary>
    /// Позиция в запросе к методу VendorStock
    /// </summary>
    public class PubItem
	{
		/// <summary>
		/// Код позиции
		/// </summary>
		/// <example>1234</example>
		public string Code { get; set; }

		/// <summary>
		/// Запрашиваемое количество
		/// </summary>
		public int ReqQty { get; set; }


		/// <summary>
		/// Запрашиваемая цена
		/// </summary>
		/// <example>1000.25</example>
		public string ReqPrice { get; set; }

		/// <summary>
		/// Идентификатор записи разложения тиражей на номер в файле заказа
		/// </summary>
		/// <example>1234</example>
		public int ArtId { get; set; }

    }
}
