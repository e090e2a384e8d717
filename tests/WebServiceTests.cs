/*
 * Runs the catalogue calls of HandlerWrapper with the tcdws settings switched on, checking item
 * search, the search tree, vehicle applications, cross references, specifications and the
 * catalogue fields on cart lines. Each test activates a user first and then applies the settings,
 * with the shortcut nodes optionally turned off. Several assertions compare boxed values, so
 * column types such as short and decimal must match exactly.
 */
using System.Data;
using System.Linq;
using Xunit;
using static EPCLite.Tests.Server;

namespace EPCLite.Tests
{
    /// <summary>The catalogue jobs with the setting tcdws_active true.</summary>
    public class WebServiceTests
    {
        static HandlerWrapper Connect(bool shortcuts = true)
        {
            var dal = Server.Activated();
            // bool.ToString yields True or False, so the setting reader has to accept that
            // capitalisation.
            Settings.Default.SetValues(SettingsTable("tcdws_active", "true", "tcdws_use_genart_shortcuts", shortcuts.ToString()));
            return dal;
        }

        [Fact]
        public void ItemSearchByPatternAndFullText()
        {
            var dal = Connect();
            // The result is a DataSet with an Item table, a Detail relation from each item to its
            // detail rows, and a Filters table of property name and value pairs.
            var ds = dal.TcdGetItemsByPattern("code", "B");
            Assert.Equal(new[] { "BD-200", "BP-100" }, Column(ds.Tables["Item"], "ItemCode"));
            Assert.Equal(2, ds.Tables["Item"].Rows[1].GetChildRows("Detail").Length);
            Assert.Contains("Brand=Stopwell", ds.Tables["Filters"].Rows.Cast<DataRow>().Select(r => r["PropName"] + "=" + r["PropValue"]));
            Assert.Equal(new[] { "OF-300" }, Column(dal.TcdGetItemsByPattern("fulltext", "M20x1.5").Tables["Item"], "ItemCode"));
            // A code search also finds AF-400 by a code that differs from its item code.
            Assert.Equal(new[] { "AF-400" }, Column(dal.TcdGetItemsByPattern("code", "FA+400").Tables["Item"], "ItemCode"));
        }

        [Fact]
        public void ItemHeaderComesFromTheCatalogue()
        {
            var header = Connect().GetItemHeader("AF-400", false);
            // The cast to short matters, because a boxed short and a boxed int are not equal.
            Assert.Equal((short)202, header.Rows[0]["tcd_sup_id"]);
            Assert.Equal("PX+400", header.Rows[0]["tcd_art_nr"]);
        }

        [Fact]
        public void SearchTreePutsTheShortcutsFirst()
        {
            var tree = Connect().TcdGetSearchNodes("code", "", 1001);
            // Shortcut nodes carry a g: prefix followed by a comma-separated pair and come before
            // the plain numeric nodes. With shortcuts off, only plain nodes remain.
            Assert.Equal(new[] { "g:402,82", "g:7,8", "1", "2", "11", "12", "21" }, Column(tree, "Id"));
            Assert.Equal(new[] { "1", "11" }, Column(Connect(false).TcdGetSearchNodes("code", "", 1002), "Id"));
        }

        [Fact]
        public void ItemsOfATypeByNodeAndByShortcut()
        {
            var dal = Connect();
            // A node id from the search tree picks the items: node 1 gives two items and node 11
            // gives only BP-100. A g: shortcut id works the same way, and its result depends on
            // the type id passed.
            Assert.Equal(new[] { "BD-200", "BP-100" }, Column(dal.TcdGetItemsByCar("code", 1001, "1").Tables["Item"], "ItemCode"));
            Assert.Equal(new[] { "BP-100" }, Column(dal.TcdGetItemsByCar("code", 1001, "11").Tables["Item"], "ItemCode"));
            Assert.Equal(new[] { "OF-300" }, Column(dal.TcdGetItemsByCar("code", 1001, "g:7,8").Tables["Item"], "ItemCode"));
            Assert.Equal(new[] { "AF-400", "OF-300" }, Column(dal.TcdGetItemsByCar("code", 2001, "g:7,8").Tables["Item"], "ItemCode"));
        }

        [Fact]
        public void ApplicationsCrossReferencesAndSpecifications()
        {
            var dal = Connect();
            var makes = dal.TcdGetItemApps("OF-300", -1, false);
            // With -1 the call returns makes, and reading through DefaultView tests the view's
            // sort order. With 1 it returns vehicles with TypId and Model.
            Assert.Equal(new[] { "Kestrel", "Volta" }, makes.DefaultView.Cast<DataRowView>().Select(r => r["Make"].ToString()));
            var vehicles = dal.TcdGetItemApps("OF-300", 1, false);
            Assert.Equal(new[] { "1001" }, Column(vehicles, "TypId"));
            Assert.Equal("Aria", vehicles.Rows[0]["Model"]);
            Assert.Equal(new[] { "Kestrel" }, Column(dal.TcdGetItemApps("AF-400", -1, false), "Make"));

            var cross = dal.TcdGetItemCross("BP-100");
            // Both sides are sorted, so cross references may arrive in any order.
            Assert.Equal(new[] { "Brakeco BC-4411", "KESTREL K-55810", "Volta OE 5Q0698151", "VOLTA 5Q0698151A" }.OrderBy(x => x),
                cross.Rows.Cast<DataRow>().Select(r => r["Competitor"] + " " + r["RefNo"]).OrderBy(x => x));

            Assert.Equal(new[] { "Thickness: 17 mm", "Width: 155 mm" }, Column(dal.TcdGetItemSpecs("BP-100"), "SpecLine"));
        }

        [Fact]
        public void CartLinesCarryTheCatalogueLink()
        {
            var dal = Connect();
            dal.ShoppingCart_SetItem("BD-200", 1, true);
            var lines = dal.ShoppingCart_GetItems();
            Assert.Equal("SW-200", lines.Rows[0]["tcd_art_nr"]);
            // 52m is a decimal, so LineValue has to be a decimal column.
            Assert.Equal(52m, lines.Rows[0]["LineValue"]);
        }

        [Fact]
        public void AnItemWithoutCatalogueLinkGivesNull()
        {
            var dal = Connect();
            // Items without a catalogue link give null rather than an empty table.
            Assert.Null(dal.TcdGetSingleArticle("SP-500"));
            Assert.Null(dal.TcdGetItemApps("SP-500", -1, false));
            Assert.Null(dal.TcdGetItemSpecs("SP-500"));
        }
    }
}
