/*
 * Turns a template with bracketed field tokens into text filled from a DataRow. Each token such as
 * [Name] or [Price:N2] becomes a composite-format placeholder built from the column's ordinal.
 * Tokens naming a column the row lacks are dropped, and string.Format then fills the placeholders
 * from the row's ItemArray.
 */
using System.Data;
using System.Text.RegularExpressions;

namespace EPCLite.DAL.Extensions
{
    public static class MyExtensions
    {
        /// <summary>
        /// The format part may hold only letters, digits and underscores, so [Price:N2] matches but
        /// [Price:0.00] does not.
        /// </summary>
        private static Regex RegField = new Regex(@"([[](?<FieldName>\w+)(:(?<Format>\w+))?])", RegexOptions.Compiled);
        public static string FormatDataRow(this string aString, DataRow row)
        {
            var vString = aString;
            foreach (Match xMatch in RegField.Matches(aString))
            {
                var vField = xMatch.Groups["FieldName"].Value;
                var vMatch = xMatch.Value;
                var vFormat = xMatch.Groups["Format"].Value;
                if (!row.Table.Columns.Contains(vField))
                {
                    vString = vString.Replace(vMatch, "");
                }
                else
                {
                    if(vFormat != "")
                        vString = vString.Replace(vMatch, "{" + row.Table.Columns[vField].Ordinal + ":" + vFormat + "}");
                    else
                        vString = vString.Replace(vMatch, "{" + row.Table.Columns[vField].Ordinal + "}");
                }
            }
            // With columns Id (ordinal 0) and Price (ordinal 1), "[Price:N2] ([Id])" becomes
            // "{1:N2} ({0})" before formatting.
            return string.Format(vString, row.ItemArray);
        }
    }
}
