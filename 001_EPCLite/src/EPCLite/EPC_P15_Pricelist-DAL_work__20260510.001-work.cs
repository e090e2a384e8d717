/*
 * Holds the per-session state of a user, plus two small helpers. SessionInfo is filled from a
 * DataSet by Load, or from the single row that a stored-procedure call in SetValue returns.
 * Populate copies the scalar columns and rebuilds the role lookup, and the markup setter keeps a
 * derived expression in step. CommandMap resolves a name to a command description from settings
 * and caches it per name. AppInfo exposes static build values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Net.Http;
using TcdWs.model;
using System.Security.Cryptography;

namespace EPCLite
{
    public class SessionInfo
    {
        /// <summary>
        /// Data-access wrapper that SetValue calls; it also supplies ZgUserGuid at construction.
        /// </summary>
        HandlerWrapper _dal;

        internal SessionInfo(HandlerWrapper dal)
        {
            _dal = dal;
            ZgUserGuid = dal.ZgUserGuid;
        }

        /// <summary>
        /// Copies one session row into the properties. The Guid, decimal and int casts need those
        /// columns to hold exactly those types, and a DBNull or other type throws
        /// InvalidCastException. Setting BaseMarkupRate here also refreshes the BaseMarkupFactor
        /// expression.
        /// </summary>
        internal void Populate(DataRow row)
        {
            BranchCode = row["BranchCode"].ToString();
            CustomerCode = row["CustomerCode"].ToString();
            InitialCustomerCode = row["InitialCustomerCode"].ToString();
            CustomerName = row["CustomerName"].ToString();
            BranchName = row["BranchName"].ToString();
            Lang = row["Lang"].ToString();
            SessionGuid = (Guid)row["SessionGuid"];
            _roles = row["Roles"].ToString();
            BaseMarkupRate = (decimal)row["BaseMarkupRate"];
            CustomerBranchCode = row["CustomerBranchCode"].ToString();
            CurrentFinDocId = (int)row["CurrentFinDocId"];

            // create a dictionary of roles
            _rolesDict.Clear();
            foreach ( var s in _roles.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries))
            {
                _rolesDict[s] = s;
            }
        }
        public string InitialCustomerCode { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }

        /// <summary>
        /// Ordinal, case-sensitive comparison: true whenever the current customer code differs from
        /// the initial one.
        /// </summary>
        public bool IsImpersonating()
        {
            return CustomerCode != InitialCustomerCode;
        }

        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        public string CustomerBranchCode { get; set; }
        public string CustomerBranchName { get; set; }
        public int CurrentFinDocId { get; set; }

        private decimal _baseMarkupRate;
        public decimal BaseMarkupRate {
            get { return _baseMarkupRate;}
            set {
                _baseMarkupRate = value;
                // Stored as an invariant-culture string so the decimal point stays a dot: rate 15
                // gives (100 + 15) / 100 = 1.15, stored as "1.15".
                Expressions["BaseMarkupFactor"] = ((100 + BaseMarkupRate) / 100m).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }
        public string Lang { get; set; }
        public Guid SessionGuid { get; set; }
        public Guid ZgUserGuid { get; set; }


        /// <summary>
        /// Raw pipe-separated role text from the session row; _rolesDict is its case-insensitive
        /// lookup, rebuilt in Populate.
        /// </summary>
        string _roles = "";
        Dictionary<string, string> _rolesDict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        public string[] Roles {
            get
            {
                // Builds a new array from the raw text on each call, so changing the array does
                // not affect the session.
                if (string.IsNullOrEmpty(_roles)) return new string[] { };

                return _roles.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public string RolesMerged {
            get
            {
                // Wrapping in pipes lets a caller match a whole role with a substring search for
                // "|Name|". Roles "A|B" give "|A|B|", and no roles give "||".
                return "|" + _roles + "|";
            }
        }


        /// <summary>
        /// Case-insensitive lookup; a null roleName makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public bool IsInRole(string roleName)
        {
            if ( _rolesDict.ContainsKey(roleName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null array gives false and null entries are skipped, so unlike IsInRole this does not
        /// throw on null input. Returns true at the first matching role.
        /// </summary>
        public bool IsInAnyRole(string[] roles)
        {
            if (roles == null) return false;

            foreach ( var r in  roles)
            {
                if (r != null && IsInRole(r)) return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the name and value through cat_Session_SetValue and reloads the scalar properties
        /// from the first row of the first table returned. Only Populate runs, so prefs, addresses,
        /// branches and alt accounts keep their Load values. The branch name is then looked up
        /// again in those addresses.
        /// </summary>
        public void SetValue(string propName, string propValue)
        {
            try
            {
                var s = _dal.GetData("cat_Session_SetValue", new object[] { propName, propValue });
                Populate(s.Tables[0].Rows[0]);

                CustomerBranchName = LookupObject.Find(CustomerBranchCode, DeliveryAddresses).Description;
            }
            catch (Exception ex)
            {
                // just pass it along
                throw ex;
            }
        }


        List<LookupObject> _branches = new List<LookupObject>();
        public List<LookupObject> Branches { get
            {
                return _branches;
            } }

        Dictionary<string, string> _userPrefs = new Dictionary<string, string>( StringComparer.InvariantCultureIgnoreCase );
        public Dictionary<string, string> UserPrefs { get { return _userPrefs; } }

        Dictionary<string, string> _expressions = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, string> Expressions { get { return _expressions; } }

        List<LookupObject> _deliveryAddresses = new List<LookupObject>();

        List<LookupObject> _altAccounts = new List<LookupObject>();


        public List<LookupObject> DeliveryAddresses { get { return _deliveryAddresses; } }
        public List<LookupObject> AltAccounts { get { return _altAccounts; } }


        /// <summary>
        /// Expects tables in a fixed order: 0 is the session row, 1 holds preference pairs, 2
        /// delivery addresses and 3 branches. Each collection is cleared before it is refilled, so
        /// calling Load again replaces its contents instead of appending.
        /// </summary>
        public void Load(DataSet ds)
        {
            var row = ds.Tables[0].Rows[0];
            Populate(row);

            _userPrefs.Clear();
            foreach ( DataRow xRow in ds.Tables[1].Rows)
            {
                // Key comes from column 0 and value from column 1. Keys compare ignoring case, and
                // a repeated key keeps the last value.
                _userPrefs[xRow[0].ToString()] = xRow[1].ToString();
            }

            _deliveryAddresses.Clear();
            foreach( DataRow xRow in ds.Tables[2].Rows)
            {
                _deliveryAddresses.Add(new LookupObject(xRow));
            }

            _branches.Clear();
            foreach (DataRow xRow in ds.Tables[3].Rows)
            {
                _branches.Add(new LookupObject(xRow));
            }

            // Must follow the address load, since the branch name is looked up in that list.
            CustomerBranchName = LookupObject.Find(CustomerBranchCode, _deliveryAddresses).Description;

            _altAccounts.Clear();
            // Alternate accounts come from every table, at any position, whose first column is
            // named AltCustomerCode. Each table needs at least one column, or Columns[0] throws.
            foreach (DataTable xTable in ds.Tables)
            {
                if (xTable.Columns[0].ColumnName == "AltCustomerCode")
                {
                    foreach (DataRow xRow in xTable.Rows)
                    {
                        _altAccounts.Add(new LookupObject(xRow));
                    }

                }
            }
        }
    }

    public class CommandMap
    {
        /// <summary>
        /// Process-wide cache keyed by name, ignoring case. Entries are never removed, so settings
        /// are read once per name.
        /// </summary>
        static Dictionary<string, CommandMap> _dict = new Dictionary<string, CommandMap>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Stays true until JSON from settings has been applied.
        /// </summary>
        bool _isEmpty = true;

        [System.Reflection.Obfuscation(Exclude = true)]
        public string Name { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        public string Command { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        public string Storage { get; set; }
        public bool IsEmpty => _isEmpty;

        /// <summary>
        /// Returns the cached map or builds a new one. A non-empty setting
        /// "CommandMap.&lt;name&gt;" is read as JSON into the new object, which is then marked not
        /// empty. Otherwise Command falls back to the name itself. Name is set after the JSON, so
        /// any Name in the setting is overridden. Misses are cached as well.
        /// </summary>
        public static CommandMap Get(string name)
        {
            if (_dict.ContainsKey(name))
            {
                return _dict[name];
            }

            // try to retrieve from settings.
            var s = Settings.Default.GetSetting("CommandMap."+name, "");
            var cmdMap = new CommandMap();
            if ( !string.IsNullOrEmpty(s))
            {
                Newtonsoft.Json.JsonConvert.PopulateObject(s, cmdMap);
                cmdMap._isEmpty = false;
            } else
            {
                cmdMap.Command = name;
            }

            cmdMap.Name = name;

            _dict[name] = cmdMap;

            return cmdMap;
        }


    }

    /// <summary>
    /// Public static fields rather than constants, so any code can change them at run time.
    /// </summary>
    public class AppInfo
    {
        public static string SwVersion = "20260510.001";
        public static bool IsDebugMode = false;
    }
}
