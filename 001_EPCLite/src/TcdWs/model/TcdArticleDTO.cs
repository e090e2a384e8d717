/*
 * Carries one article record: identifiers, brand, status, generic article, media flags and links,
 * GTINs, criteria, replacement article numbers and OEM numbers. Strings start empty and lists
 * start as new empty lists, so a fresh object has no nulls there.
 */
using System.Collections.Generic;

namespace TcdWs.model
{
    public class TcdArticleDTO
    {
        public int supplier_id { get; set; }
        public string article_no { get; set; } = "";
        public string brand_name { get; set; } = "";
        public int status_id { get; set; }
        public string status_descr { get; set; } = "";
        /// <summary>
        /// Nullable, unlike the other ids, so an absent additional description id stays null rather
        /// than 0.
        /// </summary>
        public int? additional_descr_id { get; set; }
        public string additional_descr { get; set; } = "";
        public int generic_article_id { get; set; }
        public string generic_article_descr { get; set; } = "";
        public int legacy_article_id { get; set; }
        public bool has_3d_image { get; set; } = false;
        public bool has_pdf { get; set; } = false;
        public string thumbnail_url { get; set; } = "";

        public List<string> images { get; set; } = new List<string>();
        public List<string> images_3d { get; set; } = new List<string>();
        public string gtin { get; set; } = "";
        public List<string> gtins { get; set; } = new List<string>();
        public List<TcdCriterionDTO> criteria { get; set; } = new List<TcdCriterionDTO>();
        /// <summary>
        /// Named in camelCase among snake_case names. A name-based serializer uses the names as
        /// written, so renaming one changes the data shape.
        /// </summary>
        public List<string> replacesArticles { get; set; } = new List<string>();
        public List<string> replacedByArticles { get; set; } = new List<string>();
        public List<TcdComparableNumberDTO> oem_numbers { get; set; } = new List<TcdComparableNumberDTO>();
        public List<TcdLinkDTO> links { get; set; } = new List<TcdLinkDTO>();
        public List<TcdLinkDTO> pdfs { get; set; } = new List<TcdLinkDTO>();
    }
}
