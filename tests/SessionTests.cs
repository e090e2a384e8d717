/*
 * Checks what HandlerWrapper and its SessionInfo report across activation, account switches and
 * preference changes. Each test takes a fresh connection from Server, so activation state never
 * carries over. Assert.Throws<Exception> passes only for the exact Exception type, not for a
 * subclass.
 */
using System;
using System.Linq;
using Xunit;

namespace EPCLite.Tests
{
    public class SessionTests
    {
        [Fact]
        public void InitializeLoadsTheServerSettings()
        {
            Server.Connect();
            // These values arrive from the server during Settings.Default.Initialize;
            // TcdWsSettings.Url is the server URL with tcdws appended.
            Assert.Equal("ErpItemData", Settings.Default.GetSetting("GetItems.NextCommands"));
            Assert.Equal(new[] { "ItemCode", "Qty" }, Settings.Default.GetList("OrderHistory_Detail_ReadOnlyColumns"));
            Assert.Equal(Server.Url + "tcdws", Settings.Default.TcdWsSettings.Url);
            Assert.Equal(new[] { "NetPrice", "GrossPrice" }, Settings.Default.UserVisiblePriceCols);
        }

        [Fact]
        public void StartSessionIsRefusedUntilTheUserIsActivated()
        {
            var dal = Server.Connect();
            // Without an activated user, StartSession returns false rather than throwing.
            Assert.False(dal.StartSession());
            var created = dal.CreateActivationCode("C300", "user|sales");
            Assert.Equal("Beta Parts", created.CustomerName);
            Assert.True(dal.ActivateUser(created.ActivationCode));

            var s = dal.SessionInfo;
            Assert.NotEqual(Guid.Empty, s.SessionGuid);
            Assert.Equal("C300", s.CustomerCode);
            Assert.Equal("B02", s.BranchCode);
            Assert.Equal("de", s.Lang);
            // Roles are passed pipe-separated, and the check ignores case: sales was granted and
            // SALES is asked.
            Assert.True(s.IsInRole("SALES"));
            Assert.Equal("Beta Parts, Hauptstrasse 9", s.CustomerBranchName);
            Assert.Equal(new[] { "B01", "B02" }, s.Branches.Select(b => b.Code));
            Assert.True(dal.StartSession());

            Assert.True(dal.ActivateUser(dal.CreateActivationCode("C300", "user").ActivationCode));
            // s was read before the second activation, so the SessionInfo instance is expected to
            // be updated in place, not replaced.
            Assert.False(s.IsInRole("sales"));
        }

        [Fact]
        public void AnUnknownOrUsedActivationCodeThrows()
        {
            var first = Server.Activated();
            var code = first.CreateActivationCode("C100", "user").ActivationCode;
            var dal = Server.Connect();
            Assert.Throws<Exception>(() => dal.ActivateUser("NO-SUCH-CODE"));
            // A code with a hyphen inserted after its fourth character is still accepted; Insert
            // throws if the code is shorter than four characters. Once used, the same code is
            // refused on another connection.
            Assert.True(dal.ActivateUser(code.Insert(4, "-")));
            Assert.Throws<Exception>(() => Server.Connect().ActivateUser(code));
        }

        [Fact]
        public void ChangeCustomerImpersonatesAndChangeAccountTakesOnlyAltAccounts()
        {
            var dal = Server.Activated();
            Assert.Equal(new[] { "C100", "C200" }, dal.SessionInfo.AltAccounts.Select(a => a.Code));

            // ChangeCustomer switches to a customer outside AltAccounts while keeping
            // InitialCustomerCode, which marks the session as impersonating. ChangeAccount takes
            // only AltAccounts codes, so C200 works and ends the impersonation, while C300 throws.
            dal.ChangeCustomer("C300");
            Assert.Equal("Beta Parts", dal.SessionInfo.CustomerName);
            Assert.Equal("C100", dal.SessionInfo.InitialCustomerCode);
            Assert.True(dal.SessionInfo.IsImpersonating());

            dal.ChangeAccount("C200");
            Assert.Equal("C200", dal.SessionInfo.CustomerCode);
            Assert.False(dal.SessionInfo.IsImpersonating());
            Assert.Equal("S1", dal.SessionInfo.CustomerBranchCode);

            Assert.Throws<Exception>(() => dal.ChangeAccount("C300"));
        }

        [Fact]
        public void SetValueChangesTheSessionRow()
        {
            var dal = Server.Activated();
            dal.SessionInfo.SetValue("CustomerBranchCode", "A2");
            Assert.Equal("A2", dal.SessionInfo.CustomerBranchCode);
            Assert.Equal("Alpha Motors, Depot 7", dal.SessionInfo.CustomerBranchName);
            // Changing the branch also refreshes CustomerBranchName. S1, the branch seen under
            // C200 in the account test, is refused for C100.
            Assert.Throws<Exception>(() => dal.SessionInfo.SetValue("CustomerBranchCode", "S1"));
        }

        [Fact]
        public void PreferencesAreKeptByTheServerAndReachSettings()
        {
            var dal = Server.Activated();
            Assert.True(dal.SetUserPref("BaseMarkupRate", "15"));
            // The factor is 1 + rate / 100, so a rate of 15 gives 1.15.
            Assert.Equal("1.15", dal.SessionInfo.Expressions["BaseMarkupFactor"]);
            dal.SetUserPref("ListLayout", "compact");

            Settings.Default.SetValue("ListLayout", "wide");
            // StartSession replaces the locally set wide with the compact preference held by the
            // server.
            Assert.True(dal.StartSession());
            Assert.Equal("compact", Settings.Default.GetSetting("ListLayout"));
            Assert.Equal("compact", dal.SessionInfo.UserPrefs["ListLayout"]);
            Assert.Equal(15m, dal.SessionInfo.BaseMarkupRate);
        }
    }
}
