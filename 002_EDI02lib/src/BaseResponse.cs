namespace EDI02.lib
{
    /// <summary>
    /// Базовый класс для ответов API
    /// </summary>
    public class BaseResponse
    {
        /// <summary>
        /// Код ответа сервера
        /// </summary>
        public string StatusCode { get; set; }

        /// <summary>
        /// Описание ответа сервера
        /// </summary>
        public string StatusDescription { get; set; }
    }
}
