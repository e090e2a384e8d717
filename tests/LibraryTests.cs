/*
 * Tests the client library's helpers on hand-built DataTables and settings; no test sends a
 * request. Tables come from the shared Table helper, which takes name and type pairs in column
 * order, and SettingsTable takes alternating names and values. Most tests use fresh objects. The
 * command-map test writes to the shared Settings.Default, which every other test in the same
 * process also sees.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using EDI02.lib;
using EPCLite;
using EPCLite.DAL;
using EPCLite.DAL.Extensions;
using EPCLite.DAL.TcdWs.Data;
using Newtonsoft.Json;
using TcdWs.model;
using Xunit;
using static EPCLite.Tests.Server;

namespace EPCLite.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void MemoryCacheKeepsEntriesUntilTheyExpireAndOverwriteReplacesThem()
        {
            using (var cache = new MyMemoryCache())
            {
                cache.Set("a", 1, TimeSpan.FromMinutes(1));
                // A second Set on the same key replaces its value rather than adding an entry.
                cache.Set("a", 2, TimeSpan.FromMinutes(1));
                Assert.Equal(2, cache.Get("a"));
                // A zero lifetime leaves the entry expired at once, so TryGetValue reports it
                // absent.
                cache.Set("gone", 3, TimeSpan.Zero);
                Assert.False(cache.TryGetValue("gone", out _));
                // Remove returns true for a present key, and Get on a missing key returns null
                // instead of throwing.
                Assert.True(cache.Remove("a"));
                Assert.Null(cache.Get("a"));
                cache.Set("b", 4, TimeSpan.FromMinutes(1));
                cache.Clear();
                Assert.Equal(0, cache.Count);
            }
        }

        [Fact]
        public void JDataSetRoundTripsThroughJsonWithItsTypes()
        {
            var ds = new DataSet("res");
            // A short, a Guid, a decimal and a string column check that JSON, which has none of
            // these types, still brings each column's type back.
            var t = Table(("tcd_sup_id", typeof(short)), ("id", typeof(Guid)), ("price", typeof(decimal)), ("note", typeof(string)));
            t.TableName = "Item";
            var id = Guid.NewGuid();
            // DBNull in note checks that a null comes back as null, not as empty text.
            t.Rows.Add((short)7, id, 12.5m, DBNull.Value);
            ds.Tables.Add(t);

            var json = JsonConvert.SerializeObject(new JDataSet(ds));
            // Newtonsoft writes and reads the JDataSet here, while the app server stub writes one
            // with System.Text.Json. ToDataSet then rebuilds a DataSet from it.
            var back = JsonConvert.DeserializeObject<JDataSet>(json).ToDataSet();

            var row = back.Tables["Item"].Rows[0];
            // The casts themselves test the types: unboxing to short throws if the value comes
            // back as any other type.
            Assert.Equal((short)7, (short)row["tcd_sup_id"]);
            Assert.Equal(id, (Guid)row["id"]);
            Assert.Equal(12.5m, (decimal)row["price"]);
            Assert.True(row.IsNull("note"));
        }

        [Fact]
        public void FormatDataRowFillsFormatsAndDropsMissingColumns()
        {
            var t = Table(("Name", typeof(string)), ("Price", typeof(decimal)));
            t.Rows.Add("Filter", 3.5m);
            // A bracketed name takes that column's value, and text after a colon is a format, so
            // 3.5 with F2 gives 3.50. An unknown column gives empty text, which leaves the
            // trailing space.
            Assert.Equal("<b>Filter</b> 3.50 ", "<b>[Name]</b> [Price:F2] [Missing]".FormatDataRow(t.Rows[0]));
        }

        /// <summary>
        /// Name has a public setter, while Count only exposes the private _count, so both mapping
        /// paths get tested.
        /// </summary>
        class Target
        {
            public string Name { get; set; }
            public int Count => _count;
            private int _count;
        }

        [Fact]
        public void ReflectionUtilFillsPropertiesAndPrivateUnderscoreFields()
        {
            // Column "count" matches no settable property, so its value must reach the field
            // _count. DBNull in Name has to map to null.
            var t = Table(("Name", typeof(string)), ("count", typeof(int)));
            t.Rows.Add("a", 3);
            t.Rows.Add(DBNull.Value, 4);
            var list = ReflectionUtil.GetList<Target>(t);
            Assert.Equal(new[] { "a", null }, list.Select(x => x.Name));
            Assert.Equal(new[] { 3, 4 }, list.Select(x => x.Count));
        }

        [Fact]
        public void CreateTreeDropsOrphansAndSortsChildrenByName()
        {
            var nodes = new[]
            {
                new TcdAssemblyGroupDTO { node_id = 1, name = "Brakes" },
                new TcdAssemblyGroupDTO { node_id = 2, parent_node_id = 1, name = "Pads" },
                new TcdAssemblyGroupDTO { node_id = 3, parent_node_id = 1, name = "Discs" },
                new TcdAssemblyGroupDTO { node_id = 4, parent_node_id = 99, name = "Orphan" },
            }.ToList();
            // Node 4 names the missing parent 99, so it stays out of the tree. Brakes is the
            // single root, and its children come sorted by name: Discs before Pads.
            var tree = TcdAssemblyGroupDTO.CreateTree(nodes);
            Assert.Equal("Brakes", Assert.Single(tree).name);
            Assert.Equal(new[] { "Discs", "Pads" }, tree[0].children.Select(c => c.name));
            // CreateList keeps all four nodes, the orphan included, sorted by name.
            Assert.Equal(new[] { "Brakes", "Discs", "Orphan", "Pads" }, TcdAssemblyGroupDTO.CreateList(nodes).Select(c => c.name));
        }

        [Fact]
        public void SettingsReadTypedValuesAndTheCatalogueServiceKeys()
        {
            var s = new Settings();
            s.SetValues(SettingsTable(
                "Flag", "true", "Count", "42", "Rate", "1.5", "Back", "#FF0000", "Size", "800, 600",
                "List", "a; b ,c|d", "VisiblePriceCols", "Net|Gross", "BaseFont", "Arial, 9pt",
                "tcdws_url", "http://x/ws", "tcdws_legacy_url", "http://x/legacy", "tcdws_variant", "v",
                "tcdws_app_name", "app", "tcdws_active", "True", "tcdws_thumbnail_url_path", "t",
                "tcdws_image_url_path", "i", "tcdws_use_genart_shortcuts", "false"));

            // Name lookup ignores case: "flag" finds Flag. The default's type chooses how the text
            // is parsed.
            Assert.True(s.GetSetting("flag", false));
            Assert.Equal(42, s.GetSetting("Count", 0));
            Assert.Equal(1.5m, s.GetSetting("Rate", 0m));
            // A missing key returns the given default, 7m.
            Assert.Equal(7m, s.GetSetting("NoRate", 7m));
            // Colours are compared through ToArgb, because Color equality also compares names and
            // not just channels.
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), s.GetSetting("Back", Color.Black).ToArgb());
            Assert.Equal(new Size(800, 600), s.GetSetting("Size", Size.Empty));
            // List text is split at ';', ',' and '|' and trimmed, so "a; b ,c|d" gives a, b, c and
            // d; a missing list gives an empty one.
            Assert.Equal(new[] { "a", "b", "c", "d" }, s.GetList("List"));
            Assert.Empty(s.GetList("NoList"));
            Assert.Equal(new[] { "Net", "Gross" }, s.UserVisiblePriceCols);
            // BaseFont is read from "Arial, 9pt" into a font of size 9.
            Assert.Equal(9f, s.BaseFont.Size);
            // A missing key with no default throws a plain Exception with exactly this message.
            Assert.Equal("The specified key [Nothing] does not exist in application settings",
                Assert.Throws<Exception>(() => s.GetSetting("Nothing")).Message);
            // The Count entry is expected to be listed with the ValueType Int and its value text
            // 42.
            Assert.Contains(s.GetActiveEntries(), e => e.Name == "Count" && e.ValueType == "Int" && e.Value == "42");

            // The tcdws_ keys fill TcdWsSettings: "True" turns on IsActive, and "false" turns off
            // use_genart_shortcuts.
            Assert.True(s.TcdWsSettings.IsActive);
            Assert.Equal("http://x/legacy", s.TcdWsSettings.LegacyUrl);
            Assert.Equal("app", s.TcdWsSettings.AppName);
            Assert.False(s.TcdWsSettings.use_genart_shortcuts);
        }

        [Fact]
        public void CommandMapReadsItsSettingAndFallsBackToTheName()
        {
            // The map's setting is named "CommandMap." plus the command and holds JSON with
            // Command and Storage.
            Settings.Default.SetValue("CommandMap.lib_Mapped", "{\"Command\":\"lib_Other\",\"Storage\":\"remote\"}");
            var map = CommandMap.Get("lib_Mapped");
            Assert.False(map.IsEmpty);
            Assert.Equal("lib_Other", map.Command);
            Assert.Equal("remote", map.Storage);
            // A name with no such setting gives an empty map whose Command is the name itself.
            var plain = CommandMap.Get("lib_Plain");
            Assert.True(plain.IsEmpty);
            Assert.Equal("lib_Plain", plain.Command);
        }

        [Fact]
        public void LookupFindIgnoresCaseAndOperatorReadsItsRow()
        {
            var list = new[] { new LookupObject("A1", "First"), new LookupObject("a1", "Second") };
            // Find ignores case and returns the first match, so "a1" finds First; with no match it
            // gives null.
            Assert.Equal("First", LookupObject.Find("a1", list).Description);
            Assert.Null(LookupObject.Find("zz", list));

            var t = Table(("Id", typeof(string)), ("UserName", typeof(string)), ("ErpUserCode", typeof(string)), ("ErpSalesEmployeeCode", typeof(string)));
            t.Rows.Add("5", "anna", "E1", "S1");
            // The Id text "5" is read into the int 5. A row gives a signed-in operator, while
            // Operator.Empty is not signed in.
            var op = new Operator(t.Rows[0]);
            Assert.True(op.IsSignedIn);
            Assert.Equal(5, op.Id);
            Assert.False(Operator.Empty.IsSignedIn);
        }

        [Fact]
        public void RealtimeInfosMergeIntoTheFirstMatchingItemAndSkipReadOnlyColumns()
        {
            // No session is started; the test only calls the wrapper's table helpers.
            var dal = new HandlerWrapper("epc", "http://127.0.0.1:9/");
            var items = Table(("DetailId", typeof(int)), ("ItemCode", typeof(string)), ("NetPrice", typeof(decimal)));
            items.Rows.Add(1, "A", 10m);
            items.Rows.Add(2, "A", 10m);
            dal.SetReadOnlyColumns(items);
            var realtime = Table(("ItemCode", typeof(string)), ("DetailId", typeof(int)), ("NetPrice", typeof(decimal)), ("Stock", typeof(int)));
            realtime.Rows.Add("A", 99, 8m, 5);

            // Realtime row A is merged into the first A item only. NetPrice 10 becomes 8, the
            // Stock column is added with 5, and DetailId keeps 1 rather than 99. The second A row
            // keeps 10 and gets DBNull for Stock.
            dal.MergeItemRealtimeInfos(items, realtime);
            Assert.True(items.Columns["ItemCode"].ReadOnly);
            Assert.Equal(new object[] { 1, "A", 8m, 5 }, items.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2, "A", 10m, DBNull.Value }, items.Rows[1].ItemArray);
            // A null realtime table is expected to pass without an exception.
            dal.MergeItemRealtimeInfos(items, null);
        }

        [Fact]
        public void VendorStockRequestWritesAndResponseReadsItsItems()
        {
            var request = new VendorStockRequest { PubId = 3 };
            request.Items.Add(new PubItem { Code = "1234", ReqQty = 2, ReqPrice = "1000.25", ArtId = 9 });
            // ReqPrice is a string property, so "1000.25" is written as JSON text, while PubId is
            // written as a number.
            var json = JsonConvert.SerializeObject(request);
            Assert.Contains("\"Code\":\"1234\"", json);
            Assert.Contains("\"PubId\":3", json);

            // VendorNetPrice arrives as a JSON number and is read into the decimal 12.5. Fields
            // the text leaves out, such as StatusDescription, are not needed to read it.
            var response = JsonConvert.DeserializeObject<VendorStockResponse>(
                "{\"StatusCode\":\"200\",\"Items\":[{\"ItemCode\":\"1234\",\"VendorName\":\"V\",\"Availability\":\"5\",\"VendorNetPrice\":12.5}]}");
            Assert.Equal("200", response.StatusCode);
            var item = Assert.Single(response.Items);
            Assert.Equal(12.5m, item.VendorNetPrice);
        }
    }
}
