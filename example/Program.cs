using System;
using EDI02.lib;
using EPCLite;
using Newtonsoft.Json;

// Connects to the app server, starts a session (activating first when a code is given) and
// prints it; searches items with their realtime stock, orders
// one of them through the cart and prints the order history; then writes a vendor-stock request and reads a response.
class Program
{
    static int Main(string[] args)
    {
        // The default URL matches the address the app server stub listens on when APPSERVER_PORT
        // is unset, so with no arguments the demo talks to that stub.
        var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        var dal = new HandlerWrapper("epc", url);
        Settings.Default.Initialize();
        // A second argument is taken as an activation code for ActivateUser; without one,
        // StartSession is tried on its own. A false result from either ends the run below.
        bool started = args.Length > 1 ? dal.ActivateUser(args[1]) : dal.StartSession();
        if (!started)
        {
            Console.WriteLine("This installation is not activated: run again with an activation code.");
            return 1;
        }
        var session = dal.SessionInfo;
        Console.WriteLine($"Customer: {session.CustomerCode} {session.CustomerName}");
        Console.WriteLine($"Branch:   {session.BranchCode} {session.BranchName}");
        Console.WriteLine($"Roles:    {string.Join(", ", session.Roles)}");

        // Searches by code for the pattern "B" and reads the result's table named Item; the loop
        // needs the ItemCode, Description, Brand, NetPrice and Stock columns there.
        var items = dal.TcdGetItemsByPattern("code", "B").Tables["Item"];
        foreach (System.Data.DataRow row in items.Rows)
            Console.WriteLine($"Item {row["ItemCode"]}: {row["Description"]}, {row["Brand"]}, net {row["NetPrice"]}, in stock {row["Stock"]}");

        // Only the first item found is ordered; with an empty result Rows[0] throws an
        // IndexOutOfRangeException.
        var code = items.Rows[0]["ItemCode"].ToString();
        // Puts two units of that item in the cart; the order line below repeats the same code and
        // quantity.
        dal.ShoppingCart_SetItem(code, 2, true);
        foreach (System.Data.DataRow row in dal.ShoppingCart_GetItems().Rows)
            Console.WriteLine($"Cart {row["ItemCode"]}: {row["QtyInCart"]} x {row["NetPrice"]} = {row["LineValue"]}");
        // The order lines go as an XML string holding one line element, with the item code and
        // quantity as attributes.
        int orderId = dal.SendOrder("Example order", $"<lines><line ItemCode=\"{code}\" Qty=\"2\"/></lines>");
        Console.WriteLine($"Sent order {orderId}");
        // History covers one year back from today.
        foreach (System.Data.DataRow row in dal.GetOrderHistory(false, DateTime.Today.AddYears(-1), DateTime.Today, "").Rows)
            Console.WriteLine($"History: {row["HtmlDescription"]} ({row["OrderValue"]})");

        var request = new VendorStockRequest { PubId = 1 };
        request.Items.Add(new PubItem { Code = "1234", ReqQty = 2, ReqPrice = "10.50", ArtId = 1 });
        request.Items.Add(new PubItem { Code = "5678", ReqQty = 1, ReqPrice = "99.00", ArtId = 2 });
        Console.WriteLine("Vendor stock request: " + JsonConvert.SerializeObject(request));
        // VendorNetPrice is a JSON number and Availability a string in this text, matching the
        // shapes the vendor-stock test in LibraryTests reads.
        var response = JsonConvert.DeserializeObject<VendorStockResponse>(
            "{\"StatusCode\":\"200\",\"StatusDescription\":\"OK\",\"Items\":[{\"ItemCode\":\"1234\",\"VendorName\":\"Vendor A\",\"VendorItemCode\":\"VA-1234\",\"Availability\":\"12\",\"VendorNetPrice\":9.80}]}");
        foreach (var item in response.Items)
            Console.WriteLine($"Vendor stock: {item.ItemCode} at {item.VendorName}: {item.Availability} for {item.VendorNetPrice}");
        return 0;
    }
}
