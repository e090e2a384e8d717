/*
 * Gives each test a new HandlerWrapper connection, optionally with an activated user, plus helpers
 * that build DataTables and read a column as strings. Connect changes the process-wide
 * XDG_CONFIG_HOME, deletes the shared config directory and reinitialises Settings.Default. For
 * that reason the assembly attribute below turns off parallel test runs.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EPCLite.Tests
{
    /// <summary>Connects to the running stand-in app server, each time as a new OS user identity.</summary>
    static class Server
    {
        /// <summary>
        /// The APPSERVER_URL environment variable overrides the default address.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("APPSERVER_URL") ?? "http://127.0.0.1:5080/";
        static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "epclite-tests");

        public static HandlerWrapper Connect()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            if (Directory.Exists(ConfigHome)) Directory.Delete(ConfigHome, true);
            var dal = new HandlerWrapper("epc", Url);
            // Initialize runs after the wrapper exists, and SessionTests expects it to load the
            // server's settings.
            Settings.Default.Initialize();
            return dal;
        }

        public static HandlerWrapper Activated(string customer = "C100", string roles = "user")
        {
            var dal = Connect();
            Assert.True(dal.ActivateUser(dal.CreateActivationCode(customer, roles).ActivationCode));
            return dal;
        }

        public static DataTable Table(params (string name, Type type)[] columns)
        {
            var t = new DataTable();
            foreach (var c in columns) t.Columns.Add(c.name, c.type);
            return t;
        }

        public static DataTable SettingsTable(params string[] pairs)
        {
            var t = Table(("name", typeof(string)), ("value", typeof(string)));
            // Arguments alternate name and value; an odd count reads past the array and throws.
            for (int i = 0; i < pairs.Length; i += 2) t.Rows.Add(pairs[i], pairs[i + 1]);
            return t;
        }

        /// <summary>
        /// ToString turns DBNull into an empty string and formats numbers in the current culture.
        /// </summary>
        public static string[] Column(DataTable t, string name) => t.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();
    }
}
