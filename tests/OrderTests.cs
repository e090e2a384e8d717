/*
 * Exercises the cart, order, generic-command and image calls of HandlerWrapper, each test starting
 * from a freshly activated user obtained through Server.Activated. The assertions expect data the
 * server already holds, such as orders 1 to 3 and fixed item prices. Most table values are
 * compared as strings through Server.Column, so numbers are formatted before they are checked. The
 * command-map test changes the shared Settings.Default and clears the HTML format setting again in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using static EPCLite.Tests.Server;

namespace EPCLite.Tests
{
    public class OrderTests
    {
        [Fact]
        public void CartLinesValueTheOperatorPriceThenTheNetPrice()
        {
            var dal = Server.Activated();
            // The return value is expected to be the number of cart lines after the call: 1 here,
            // 3 after the third item, and -1 for an item code the server does not know.
            Assert.Equal(1, dal.ShoppingCart_SetItem("BP-100", 2, true));
            dal.ShoppingCart_SetItem("OF-300", 3, true);
            Assert.Equal(3, dal.ShoppingCart_SetItem("AF-400", 1, false));
            Assert.Equal(-1, dal.ShoppingCart_SetItem("NO-SUCH", 1, true));

            var lines = dal.ShoppingCart_GetItems();
            // Parsing and reformatting with F2 keeps the check independent of the decimal scale
            // the server returns. The figures fit quantity times unit price, e.g. 3 × 7.90 = 23.70
            // on the last line, whose OperatorNetPrice is null; 7.90 is the NetPrice that GetOrder
            // reports for OF-300.
            Assert.Equal(new[] { "0.00", "70.00", "23.70" }, Column(lines, "LineValue").Select(v => decimal.Parse(v).ToString("F2")));
            Assert.Equal(DBNull.Value, lines.Rows[2]["OperatorNetPrice"]);
            // Assert.Single fails unless exactly one row comes back, and the boxed 3 only equals
            // the cell if the column type is int.
            Assert.Equal(3, Assert.Single(dal.ShoppingCart_GetItem("OF-300").Rows.Cast<DataRow>())["QtyInCart"]);

            Assert.True(dal.ShoppingCart_Clear());
            Assert.Empty(dal.ShoppingCart_GetItems().Rows);
        }

        [Fact]
        public void SentOrdersShowInTheHistoryAndTheirStatusChangesOnlyFromTheNamedOne()
        {
            var dal = Server.Activated();
            dal.ShoppingCart_SetItem("BP-100", 2, true);
            // The order lines come from the XML passed in, not from the cart: the cart held only
            // BP-100, yet the order also has OF-300. Sending still empties the cart.
            int id = dal.SendOrder("Test order", "<lines><line ItemCode=\"BP-100\" Qty=\"2\"/><line ItemCode=\"OF-300\" Qty=\"1\"/></lines>");
            Assert.Empty(dal.ShoppingCart_GetItems().Rows);

            var lines = dal.GetOrder(id);
            Assert.Equal(new[] { "BP-100", "OF-300" }, Column(lines, "ItemCode"));
            Assert.Equal(new[] { "35.00", "7.90" }, Column(lines, "NetPrice"));
            // Qty is read-only and NetPrice editable, in line with the
            // OrderHistory_Detail_ReadOnlyColumns setting that SessionTests reads as ItemCode and
            // Qty.
            Assert.True(lines.Columns["Qty"].ReadOnly);
            Assert.False(lines.Columns["NetPrice"].ReadOnly);

            var today = DateTime.Today;
            // With the first argument true, the history lists pending orders: the new order is
            // expected first, order 2 is present, and order 1 only appears when the flag is false.
            // The last argument filters, and C300 narrows the list to order 3.
            var pending = dal.GetOrderHistory(true, new DateTime(2026, 1, 1), today, "");
            Assert.Equal(id.ToString(), Column(pending, "OrderId")[0]);
            Assert.Contains("2", Column(pending, "OrderId"));
            Assert.DoesNotContain("1", Column(pending, "OrderId"));
            // The description uses the current culture's short date, so the expected text is built
            // with the same {today:d} format.
            Assert.Equal($"Order {id} of {today:d}: Test order", pending.Rows[0]["HtmlDescription"]);
            Assert.Contains("1", Column(dal.GetOrderHistory(false, new DateTime(2026, 1, 1), today, ""), "OrderId"));
            Assert.Equal(new[] { "3" }, Column(dal.GetOrderHistory(false, new DateTime(2026, 1, 1), today, "C300"), "OrderId"));

            // Per these assertions, the third argument names the status the order must currently
            // have. The new order is at 0, so a call naming 1 leaves it unchanged, and a call
            // naming 0 moves it to 2. Both reads take the first row of today's history, which must
            // be the new order.
            dal.SetOrderStatus(id, 2, 1);
            Assert.Equal(0, dal.GetOrderHistory(false, today, today, "").Rows[0]["Status"]);
            dal.SetOrderStatus(id, 2, 0);
            Assert.Equal(2, dal.GetOrderHistory(false, today, today, "").Rows[0]["Status"]);

            var web = dal.GetWebOrderHeaders("web", "fleet");
            Assert.Equal(new[] { "3" }, Column(web, "OrderId"));
            Assert.StartsWith("Order 3 of ", (string)web.Rows[0]["HtmlDescription"]);
        }

        [Fact]
        public void MessagesLookupsAndPanels()
        {
            var dal = Server.Activated();
            Assert.Equal("Closed on 24 and 25 December.", dal.GetAdminMessage());
            Assert.EndsWith("downloads/epc-20261201.001.zip", dal.GetNewVersionUrl());
            // Descriptions are sorted on both sides, so lookup entries may arrive in any order,
            // while panels and delivery methods are compared in the order returned.
            Assert.Equal(new[] { "Pending", "Done" }.OrderBy(x => x), Column(dal.GetLookupEntries("OrderStatus"), "Description"));
            Assert.Equal(new[] { "Stock", "Specs" }, dal.GetActiveListPanels());
            Assert.Equal(new[] { "TOUR", "EXPRESS", "PICKUP" }, dal.DeliveryMethods.Select(m => m.Code));
        }

        [Fact]
        public void GenericCallsReachTheLocalAndTheRemoteStorage()
        {
            var dal = Server.Activated();
            // CreateArgs takes alternating names and values, and the indexer adds AddToOrder
            // afterwards.
            var args = dal.CreateArgs("ItemCode", "SP-500", "Qty", 4);
            args["AddToOrder"] = true;
            Assert.True(dal.Execute("", "cat_ShoppingCart_SetLine", args));
            var line = Table(("ItemCode", typeof(string)), ("Qty", typeof(int)), ("AddToOrder", typeof(bool)));
            line.Rows.Add("SP-500", 6, true);
            // A DataRow can serve as the argument set too. Sending 6 after 4 leaves 6 in the cart,
            // so the command sets the quantity rather than adding to it.
            Assert.True(dal.Execute("", "cat_ShoppingCart_SetLine", line.Rows[0]));
            Assert.Equal(6, dal.ShoppingCart_GetItem("SP-500").Rows[0]["QtyInCart"]);
            Assert.Equal("1", dal.ExecuteGetValue("", "cat_ShoppingCart_SetLine", args));

            // Local and remote storage keep separate preference lists: each read below sees only
            // the name written to its own side.
            Assert.True(dal.Execute("cat_User_SetPref", new object[] { "Local", "1" }));
            Assert.True(dal.ExecuteRemote("cat_User_SetPref", new object[] { "Remote", "2" }));
            Assert.Equal(new[] { "Local" }, Column(dal.GetData("cat_User_GetPrefs", new object[0]).Tables[0], "Name"));
            Assert.Equal(new[] { "Local" }, Column(dal.GetTable("cat_User_GetPrefs", new object[0]), "Name"));
            Assert.Equal(new[] { "Remote" }, Column(dal.GetRemoteData("cat_User_GetPrefs", new object[0]).Tables[0], "Name"));
            Assert.Equal(new[] { "Remote" }, Column(dal.GetData("remote", "cat_User_GetPrefs", new object[0]).Tables[0], "Name"));
            Assert.Equal("Remote stock system in maintenance on Sunday.", dal.ExecuteGetValue("remote", "cat_GetAdminMessage", dal.EmptyArgs));

            var lookupRow = Table(("LookupType", typeof(string)));
            lookupRow.Rows.Add("DeliveryMethod");
            // Three rows, matching the three DeliveryMethods codes checked in the messages test.
            Assert.Equal(3, dal.ExecuteGetData("", "cat_LookupEntry_GetLines", lookupRow.Rows[0]).Tables[0].Rows.Count);
        }

        [Fact]
        public void CommandMapAndHtmlFormatSettingsApplyToGenericCalls()
        {
            var dal = Server.Activated();
            // A CommandMap.<alias> setting maps an alias to a JSON object holding Command and an
            // optional Storage. A Storage in the map wins over the empty storage the caller
            // passes. Without one, the caller's storage decides, as the two test_Message calls
            // show.
            Settings.Default.SetValue("CommandMap.test_RemoteMessage", "{\"Command\":\"cat_GetAdminMessage\",\"Storage\":\"remote\"}");
            Settings.Default.SetValue("CommandMap.test_Lookups", "{\"Command\":\"cat_LookupEntry_GetLines\"}");
            Assert.Equal("Remote stock system in maintenance on Sunday.", dal.ExecuteGetValue("", "test_RemoteMessage", dal.EmptyArgs));
            Settings.Default.SetValue("CommandMap.test_Message", "{\"Command\":\"cat_GetAdminMessage\"}");
            Assert.Equal("Remote stock system in maintenance on Sunday.", dal.ExecuteGetData("remote", "test_Message", dal.EmptyArgs).Tables[0].Rows[0][0]);
            Assert.Equal("Closed on 24 and 25 December.", dal.ExecuteGetData("", "test_Message", dal.EmptyArgs).Tables[0].Rows[0][0]);

            // The [Code] and [Description] placeholders are filled per row, so a description
            // becomes e.g. <b>1</b> Done. The finally block clears the setting because
            // Settings.Default is shared with every later test.
            Settings.Default.SetValue("Description.HtmlFormat", "<b>[Code]</b> [Description]");
            try
            {
                var t = dal.ExecuteGetData("", "test_Lookups", dal.CreateArgs("LookupType", "OrderStatus")).Tables[0];
                Assert.Equal(new[] { "<b>1</b> Done", "<b>0</b> Pending" }, Column(t, "Description"));
            }
            finally
            {
                Settings.Default.SetValue("Description.HtmlFormat", "");
            }
        }

        [Fact]
        public void ImagesAreFetchedCheckedAndCached()
        {
            var dal = Server.Activated();
            var known = new Guid("7d3f0c2e-0000-4000-8000-000000000001");
            // Removing the cached copy makes GetImageBytes fetch the image and write the cache
            // file, which the next asserts compare byte for byte.
            File.Delete(dal.GetImagePath(known));
            var bytes = dal.GetImageBytes(known);
            Assert.Equal(0xFF, bytes[0]);
            Assert.Equal(bytes, File.ReadAllBytes(dal.GetImagePath(known)));

            // Once the cache holds text instead of the image, DownloadImage is expected to bring
            // back the original bytes.
            File.WriteAllText(dal.GetImagePath(known), "not an image");
            dal.DownloadImage(known);
            Assert.Equal(bytes, File.ReadAllBytes(dal.GetImagePath(known)));

            // A random GUID has no image: the call gives null and leaves no cache file behind.
            var unknown = Guid.NewGuid();
            Assert.Null(dal.GetImageBytes(unknown));
            Assert.False(File.Exists(dal.GetImagePath(unknown)));
        }
    }
}
