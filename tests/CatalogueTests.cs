/*
 * Checks the catalogue calls of HandlerWrapper against the data of a running test server. Every
 * test but one takes a ready wrapper from Server.Activated. The tests compare exact codes, names
 * and values, in a fixed order unless they sort first, so any change to the server's data or to
 * its row order shows up here. The Column helper supplies one column of a table for comparison
 * with string arrays.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using static EPCLite.Tests.Server;

namespace EPCLite.Tests
{
    public class CatalogueTests
    {
        [Fact]
        public void ItemSearchMergesRealtimeDataAndRelatesDetails()
        {
            var dal = Server.Activated();
            var ds = dal.TcdGetItemsByPattern("code", "B");
            var items = ds.Tables["Item"];
            // BC-4411 is absent here even though it starts with B; the last test shows it only as
            // a cross reference of BP-100.
            Assert.Equal(new[] { "BD-200", "BP-100" }, Column(items, "ItemCode"));
            // Rows[1] is BP-100, the second code asserted above.
            var pads = items.Rows[1];
            // Assert.Equal compares these as boxed objects, so NetPrice must be a decimal and
            // Stock an int. Decimal equality ignores trailing zeros, so a stored 36.9 also matches
            // 36.90m.
            Assert.Equal(36.90m, pads["NetPrice"]);
            Assert.Equal(14, pads["Stock"]);
            // Expects ItemCode to be read-only after a search, which SetReadOnlyColumns gives it
            // in LibraryTests.
            Assert.True(items.Columns["ItemCode"].ReadOnly);
            // GetChildRows("Detail") needs the returned DataSet to hold a relation named Detail.
            // The texts are sorted, so their order is not checked.
            Assert.Equal(new[] { "Position: Front axle", "Thickness: 17 mm" },
                pads.GetChildRows("Detail").Select(r => r["Text"].ToString()).OrderBy(x => x));

            // A full-text pattern with a space in it finds exactly one item, here read from the
            // first table instead of by name.
            Assert.Equal(new[] { "AF-400" }, Column(dal.TcdGetItemsByPattern("fulltext", "240 mm").Tables[0], "ItemCode"));
        }

        [Fact]
        public void ItemSearchCarriesFiltersFromBrandsAndDetailTexts()
        {
            var ds = Server.Activated().TcdGetItemsByPattern("code", "B");
            var filters = ds.Tables["Filters"];
            var names = filters.Rows.Cast<DataRow>().Select(r => r["PropName"] + "=" + r["PropValue"]).ToList();
            // Each detail text of the form "Name: value" shows up as a filter with PropName and
            // PropValue, next to one filter per brand. Both lists are sorted, so the order of rows
            // is free.
            Assert.Equal(new[] { "Brand=Stopwell", "Position=Front axle", "Diameter=280 mm", "Thickness=17 mm" }.OrderBy(x => x), names.OrderBy(x => x));
            // Looks a filter's Id up by its "name=value" text; Single throws when that text is
            // missing or appears twice.
            string Id(string name) => filters.Rows.Cast<DataRow>().Single(r => r["PropName"] + "=" + r["PropValue"] == name)["Id"].ToString();
            var pads = ds.Tables["Item"].Rows.Cast<DataRow>().Single(r => (string)r["ItemCode"] == "BP-100");
            // FilterIds is a |-joined list of filter Ids that starts with a separator, so a text
            // like "|5|8|9" splits into 5, 8 and 9 once empty parts are dropped.
            var ids = ((string)pads["FilterIds"]).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(x => x);
            Assert.StartsWith("|", (string)pads["FilterIds"]);
            // BP-100 carries its brand and its two detail filters, but not Diameter=280 mm.
            Assert.Equal(new[] { Id("Brand=Stopwell"), Id("Position=Front axle"), Id("Thickness=17 mm") }.OrderBy(x => x), ids);
        }

        [Fact]
        public void ItemHeaderAndSuggestions()
        {
            var dal = Server.Activated();
            var header = dal.GetItemHeader("OF-300", false);
            // Assert.Single fails unless the header table has exactly one row.
            Assert.Equal("Oil filter", Assert.Single(header.Rows.Cast<DataRow>())["Description"]);
            // With true the suggestions also include BC-4411, a cross-reference number; with false
            // only the two item codes come back.
            Assert.Equal(new[] { "BC-4411", "BD-200", "BP-100" }, Column(dal.GetMatchingPatterns("B", true), "Pattern"));
            Assert.Equal(new[] { "BD-200", "BP-100" }, Column(dal.GetMatchingPatterns("B", false), "Pattern"));
        }

        [Fact]
        public void VehicleSearchWalksMakesModelsAndTypes()
        {
            var dal = Server.Activated();
            // Walks the vehicle levels by id: make 1 gives its models, model 10 its types, and
            // type ids such as 1001 and 1002 their details and short info.
            Assert.Equal(new[] { "Kestrel", "Norda", "Volta" }, Column(dal.AppSearch2_GetMakes(), "Make"));
            Assert.Equal(new[] { "Aria", "Bora" }, Column(dal.AppSearch2_GetModels(1), "Model"));
            Assert.Equal(new[] { "1.4 TSI", "2.0 TDI" }, Column(dal.AppSearch2_GetModelTypes(10), "ModelType"));
            Assert.Equal(new[] { "2001" }, Column(dal.AppSearch2_GetModelTypesByPattern("swift"), "TypId"));
            Assert.Equal(new[] { "Body", "Fuel" }, Column(dal.AppSearch2_GetModelTypeDetails(1001, 1), "Name"));
            // ShortInfo joins make, model, type and the production years into one text.
            Assert.Equal("Volta Aria 2.0 TDI (2015-2021)", dal.AppSearch2_GetModelTypeShortInfo(1002).Rows[0]["ShortInfo"]);
        }

        [Fact]
        public void NoSelectionGivesNullWithoutACall()
        {
            Server.Connect();
            // The wrapper is built on a port-9 URL instead of through Server.Activated. The
            // asserted nulls are expected for an id of -1 or an empty pattern.
            var dal = new HandlerWrapper("epc", "http://127.0.0.1:9/");
            Assert.Null(dal.AppSearch2_GetModels(-1));
            Assert.Null(dal.AppSearch2_GetModelTypes(-1));
            Assert.Null(dal.AppSearch2_GetModelTypesByPattern(""));
            Assert.Null(dal.TcdGetSearchNodes("code", "", -1));
        }

        [Fact]
        public void ModelBookmarksAreSetAndUnsetPerUser()
        {
            var dal = Server.Activated();
            // The first argument false adds a bookmark and true removes it, as the following lines
            // show.
            Assert.True(dal.AppSearch2_SetModelBookmark(false, "recent", 1001));
            dal.AppSearch2_SetModelBookmark(false, "recent", 2001);
            Assert.Equal(new[] { "1001", "2001" }, Column(dal.AppSearch2_GetModelBookmarks("recent"), "TypId"));
            dal.AppSearch2_SetModelBookmark(true, "recent", 1001);
            Assert.Equal(new[] { "2001" }, Column(dal.AppSearch2_GetModelBookmarks("recent"), "TypId"));
            // A second activation must not see the first one's "recent" bookmarks, so they are
            // expected to be kept per user.
            Assert.Empty(Server.Activated().AppSearch2_GetModelBookmarks("recent").Rows);
        }

        [Fact]
        public void SearchTreeAndItemsOfAVehicleNode()
        {
            var dal = Server.Activated();
            var tree = dal.TcdGetSearchNodes("code", "", 2001);
            // Each node is compared as "Id|ParentId|Name" in the given order. ParentId 0 marks the
            // root node Filters.
            Assert.Equal(new[] { "2|0|Filters", "21|2|Oil filters", "22|2|Air filters" },
                tree.Rows.Cast<DataRow>().Select(r => r["Id"] + "|" + r["ParentId"] + "|" + r["Name"]));

            var ds = dal.TcdGetItemsByCar("code", 1001, "1");
            Assert.Equal(new[] { "BD-200", "BP-100" }, Column(ds.Tables["Item"], "ItemCode"));
            // BD-200's Stock is expected as an int 0 here, not DBNull.
            Assert.Equal(0, ds.Tables["Item"].Rows[0]["Stock"]);
            Assert.Equal(new[] { "OF-300" }, Column(dal.TcdGetItemsByCar("code", 1001, "21").Tables[0], "ItemCode"));
        }

        [Fact]
        public void ApplicationsGiveMakesThenThatMakesVehicles()
        {
            var dal = Server.Activated();
            // A make id of -1 lists the makes the item fits. A real make id then lists that make's
            // vehicle types, with the engine size in the ccm column.
            Assert.Equal(new[] { "Kestrel", "Volta" }, Column(dal.TcdGetItemApps("OF-300", -1, false), "Make"));
            var vehicles = dal.TcdGetItemApps("OF-300", 1, false);
            Assert.Equal(new[] { "1001" }, Column(vehicles, "TypId"));
            Assert.Equal(1395, vehicles.Rows[0]["ccm"]);
        }

        [Fact]
        public void CrossReferencesSpecificationsSpecialCatalogueAndGenericQuery()
        {
            var dal = Server.Activated();
            Assert.Equal(new[] { "BC-4411", "5Q0698151" }, Column(dal.TcdGetItemCross("BP-100"), "RefNo"));
            Assert.Equal(new[] { "Width: 155 mm", "Thickness: 17 mm" }, Column(dal.TcdGetItemSpecs("BP-100"), "SpecLine"));

            var special = dal.SpecialCatalog_GetItems("WINTER");
            Assert.Equal(new[] { "AF-400", "SP-500" }, Column(special.Tables[0], "ItemCode"));
            // Rows[1] is SP-500; its single Detail child shows that the special catalogue result
            // carries the same Detail relation as the search.
            Assert.Equal("Thread: M14x1.25", special.Tables[0].Rows[1].GetChildRows("Detail").Single()["Text"]);

            // The command name and a dictionary of named parameters are passed straight through;
            // the Pattern "SP" selects SP-500, and the result holds an Item table.
            var generic = dal.GetItemsGeneric("cat_GetMatchingItems02", new System.Collections.Generic.Dictionary<string, object> { { "Pattern", "SP" } });
            Assert.Equal(new[] { "SP-500" }, Column(generic.Tables["Item"], "ItemCode"));
        }
    }
}
