/*
 * Gives a catalog client one object for talking to an application server and to a Tcd web service.
 * It covers session start and activation, orders, the shopping cart, lookups, item and vehicle
 * searches, and image files. Most server calls follow the same path. TransposeCommandName maps the
 * command name, and possibly the storage, through CommandMap. SessionGuid and ZgUserGuid are then
 * put in front of the caller's arguments, and the request goes to DataRequestProxy by GET or POST.
 * When Settings.Default.TcdWsSettings.IsActive is set, several item reads go to the web service
 * through the shared HttpClient and are built into DataTables here; results are cached either in
 * the per-instance dataCache or in the process-wide MyMemoryCache.
 */
namespace EPCLite
{
    using EPCLite.DAL;
    using EPCLite.DAL.Extensions;
    using EPCLite.DAL.TcdWs;
    using EPCLite.DAL.TcdWs.Data;
    using Microsoft.IdentityModel.Tokens;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using ZeroGravity.AppServer.Client;

    /// <summary>
    /// Per instance it holds the storage name, the app server URL, the user GUID read at
    /// construction, a lazily created SessionInfo and a result dictionary. The HttpClient for web
    /// service calls is static, so every instance shares it.
    /// </summary>
    public class HandlerWrapper
    {
        private SessionInfo _sessionInfo;
        /// <summary>
        /// Holds results keyed by a method prefix plus roles and arguments. Entries are only ever
        /// added or replaced and have no expiry; ClearLocalDataCache is the only place that empties
        /// them.
        /// </summary>
        private Dictionary<string, object> dataCache;
        /// <summary>
        /// Passed as cacheDurationMinutes by GetMatchingPatterns, so the server-side cache entry
        /// for auto-suggest results is given 120 minutes.
        /// </summary>
        private const int defaultCacheDuration = 120;
        private Guid _zgUserGuid;
        private string _storage;
        private string _appServerUrl;
        private DataRequestProxy dProxy;
        private FileRequestProxy fProxy;
        
        /// <summary>
        /// One client for all instances and all web service calls; every call blocks on .Result
        /// instead of awaiting.
        /// </summary>
        private static HttpClient _tcdWsClient = new HttpClient();

        public SessionInfo SessionInfo
        {
            get
            {
                // Created on first access and handed this wrapper. Any request built below reads
                // SessionInfo.SessionGuid, so the object exists before StartSession loads data
                // into it.
                if (this._sessionInfo == null)
                {
                    this._sessionInfo = new SessionInfo(this);
                }
                return _sessionInfo;
            }
        }

        internal Guid ZgUserGuid
        {
            get
            {
                return this._zgUserGuid;
            }
        }
        public string Storage
        {
            get { return _storage; }
        }
        public string RemoteStorage
        {
            get
            {
                // For example, a storage of "main" gives "main_remote". Every place that accepts
                // the literal storage "remote" swaps it for this value.
                return Storage + "_remote";
            }            
        }

#pragma warning disable IDE1006 // Benennungsstile
        /// <summary>
        /// Set to the system temp path by InitPicCache; GetImagePath places every cached image file
        /// directly in this folder.
        /// </summary>
        string picCacheRoot = "";
#pragma warning restore IDE1006 // Benennungsstile
        /// <summary>
        /// StartSession clears and refills this from the "DeliveryMethod" lookup entries each time
        /// it succeeds.
        /// </summary>
        public List<LookupObject> DeliveryMethods = new List<LookupObject>();
        /// <summary>
        /// Used as the request timeout only when GetAppServerData switches to POST because the
        /// arguments are long.
        /// </summary>
        int defaultRequestTimeout = 5;

        public HandlerWrapper(string storage, string appServerUrl)
        {
            // The user GUID is read first because Utility.Initialize receives it as a string. Both
            // proxies below are built from the same appServerUrl.
            this._zgUserGuid = ZeroGravity.AppServer.Client.ZgUserIdentity.GetIdentity();
            this._appServerUrl = appServerUrl;
            EPCLite.DAL.Utility.Initialize(appServerUrl, storage, this._zgUserGuid.ToString());
            InitPicCache();            
            this._storage = storage;
            this.dataCache = new Dictionary<string, object>();
            this.dProxy = new DataRequestProxy(appServerUrl);
            this.fProxy = new FileRequestProxy(appServerUrl);
        }
        private void InitPicCache()
        {
            picCacheRoot = Path.GetTempPath();
        }
        public void ClearLocalDataCache()
        {
            // Only the per-instance dictionary is emptied; entries in MyMemoryCache stay until
            // their own lifetime ends.
            this.dataCache.Clear();
        }
        #region store proc wrappers
        internal DataTable GetAppServerTable(string commandName, IEnumerable<object> arguments)
        {
            // Zusätzliche Parameter ermöglichen Cachen über die QueryString-Cache-Option zu aktivieren
            return GetAppServerTable(_storage, commandName, arguments);
        }
        internal DataTable GetAppServerTable(string storage, string commandName, IEnumerable<object> arguments)
        {
            // No cache key and a duration of 0 are passed on.
            return GetAppServerTable(storage, commandName, arguments, "", 0);
        }
        internal DataTable GetAppServerTable(string storage, string commandName, IEnumerable<object> arguments, string cacheKey, int cacheDurationMinutes)
        {
            // Mapping runs before the argument list is built, so the storage and command sent are
            // the mapped ones.
            TransposeCommandName(ref storage, ref commandName);

            List<object> args = new List<object>();
            // The positional arguments always start with SessionGuid and then ZgUserGuid, followed
            // by the caller's values in their order; a null arguments sequence makes AddRange
            // throw ArgumentNullException.
            args.Add(this.SessionInfo.SessionGuid); 
            args.Add(this._zgUserGuid); 
            args.AddRange(arguments);
            try
            {
                DataSet ds = this.dProxy.GetDataSet(storage, commandName, args.ToArray(), cacheKey, cacheDurationMinutes);
                // Only the first table of the returned DataSet is handed back.
                return ds.Tables[0];
            }
            catch (Exception ex)
            {
                string xx = ex.Message;
                throw ex;
            }
        }

        public Dictionary<string, object> EmptyArgs
        {
            // Each read returns a new, empty dictionary whose keys compare case-insensitively, so
            // "ItemCode" and "itemcode" name the same entry.
            get { return new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase); }
        }
        public Dictionary<string, object> CreateArgs(string key1, object value1)
        {
            Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            // Assigned through the indexer rather than Add, so in the two-key overload a key2
            // equal to key1 (ignoring case) overwrites value1 instead of throwing.
            args[key1] = value1;
            return args;
        }
        public Dictionary<string, object> CreateArgs(string key1, object value1, string key2, object value2)
        {
            Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            args[key1] = value1;
            args[key2] = value2;
            return args;
        }
        public bool Execute(string storage, string commandName, Dictionary<string, object> args)
        {
            // An empty storage is replaced before mapping, so a mapped command without its own
            // storage inherits the wrapper storage from TransposeCommandName.
            if (string.IsNullOrEmpty(storage))
            {
                storage = this._storage;
            }

            TransposeCommandName(ref storage, ref commandName);
            DataRequest request = new DataRequest();
            request.Storage = storage;
            request.MethodType = DataMethodType.Command;
            request.Method = commandName;
            request.Parameters.Add("SessionGuid", this.SessionInfo.SessionGuid);
            request.Parameters.Add("ZgUserGuid", this._zgUserGuid);
            foreach (string key in args.Keys)
            {
                // Null values are left out entirely; DBNull.Value is not null and is passed on.
                if (args[key] == null) continue;
                // A caller key equal to an existing parameter name replaces it. This lets args
                // override SessionGuid or ZgUserGuid here, whereas ExecuteGetValue and
                // ExecuteGetData keep the session values.
                if (request.Parameters.Contains(key))
                {
                    request.Parameters.Remove(key);
                }
                request.Parameters.Add(key, args[key]);
            }
            try
            {
                var bRes = this.dProxy.Execute(request);
                return bRes;
            }
            catch ( Exception ex )
            {
                string message = ex.Message;
                throw ex;
            }
        }

        public bool Execute(string storage, string commandName, DataRow args)
        {
            // Every column of the row is copied, including DBNull cells, which then reach the
            // request because only null is skipped.
            Dictionary<string, object> hash = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            foreach (DataColumn dc in args.Table.Columns)
            {
                hash[dc.ColumnName] = args[dc];
            }
            return Execute(storage, commandName, hash);
        }

        public string ExecuteGetValue(string storage, string commandName, Dictionary<string, object> args)
        {
            // The command is mapped with an empty storage in a local, so the caller's storage wins
            // over the mapped one. For example, a caller storage of "remote" with a command mapped
            // to storage "x" still ends at RemoteStorage. An empty caller storage takes the mapped
            // storage, or _storage if that is empty too.
            string oldStorage = "";

            TransposeCommandName(ref oldStorage, ref commandName);
            if (string.IsNullOrEmpty(storage))
            {
                storage = oldStorage;
            }

            if (string.IsNullOrEmpty(storage))
            {
                storage = this._storage;
            }
            // The comparison ignores case, so "Remote" and "REMOTE" also select RemoteStorage.
            if (storage.ToLowerInvariant() == "remote")
            {
                storage = this.RemoteStorage;
            }

            DataRequest request = new DataRequest();
            request.Storage = storage;
            request.MethodType = DataMethodType.DataSet;
            request.Method = commandName;
            request.Parameters.Add("SessionGuid", this.SessionInfo.SessionGuid);
            request.Parameters.Add("ZgUserGuid", this._zgUserGuid);

            foreach (string key in args.Keys)
            {
                if (args[key] == null) continue;
                // Keys already present, namely SessionGuid and ZgUserGuid, are skipped, so a
                // caller cannot replace the session values here.
                if (request.Parameters.Contains(key)) continue;
                request.Parameters.Add(key, args[key]);
            }

            // The verb is chosen from the collected parameters, session values included.
            HttpVerb httpVerb = this.CheckHttpVerb(request.Parameters);

            try
            {
                // The request is sent as ScalarCommand; the DataSet type set when the request was
                // built does not reach the proxy.
                request.MethodType = DataMethodType.ScalarCommand;
                var val = this.dProxy.GetValue(request, httpVerb);
                return val;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw ex;
            }
        }

        // Entscheidung, ob HTTP POST für Request verwendet werden soll
        private HttpVerb CheckHttpVerb(DataRequestParameterColection args)
        {
            // With no parameters, GET is used.
            if (args == null || args.Count == 0)
            {
                return HttpVerb.GET;
            }

            var totalLength = 0;
            foreach (var arg in args)
            {
                // The loop can only return POST early, so a single Byte parameter anywhere in the
                // collection gives POST.
                if (arg.ClrType == ClrType.Byte)
                {
                    return HttpVerb.POST; // Binärdaten => immer POST
                }

                if (arg.ClrType == ClrType.String && arg.Value.Length > 200)
                {
                    return HttpVerb.POST; // String > 200 => immer POST
                }

                // Names and values count together. For example, two parameters with 4-character
                // names and 100-character values sum to 208, which gives POST; a sum of exactly
                // 200 stays GET because the test is strictly greater.
                totalLength = totalLength + arg.Name.Length;
                totalLength = totalLength + arg.Value.Length;
            }

            return totalLength > 200 ? HttpVerb.POST : HttpVerb.GET; // Parameterwerte < 200 => immer GET
        }

        public DataSet ExecuteGetData(string storage, string commandName, Dictionary<string, object> args, string cacheKey = "", int cacheDurationMinutes = 0)
        {
            // A null storage becomes "" so it can be passed by ref.
            string newStorage = storage ?? "";

            TransposeCommandName(ref newStorage, ref commandName);
            // TransposeCommandName only changes newStorage for a mapped command, and then it is
            // never empty unless _storage is. This means a mapped storage overrides the caller's,
            // while an unmapped command keeps the caller's storage.
            if (!string.IsNullOrEmpty(newStorage))
            {
                storage = newStorage;
            }

            if (string.IsNullOrEmpty(storage))
            {
                storage = this._storage;
            }
            if (storage.ToLowerInvariant() == "remote")
            {
                storage = this.RemoteStorage;
            }

            DataRequest request = new DataRequest();
            request.Storage = storage;
            request.MethodType = DataMethodType.DataSet;
            request.Method = commandName;
            request.Parameters.Add("SessionGuid", this.SessionInfo.SessionGuid);
            request.Parameters.Add("ZgUserGuid", this._zgUserGuid);
            // The cache key and duration travel with the request; empty and 0 are the defaults.
            request.CacheKey = cacheKey;
            request.CacheDuration = cacheDurationMinutes;

            // args may be null, as AppSearch2_GetMakes passes, and then only the two session
            // values are sent.
            if (args != null)
            {
                foreach (string key in args.Keys)
                {
                    if (args[key] == null) continue;
                    if (request.Parameters.Contains(key)) continue;
                    request.Parameters.Add(key, args[key]);
                }
            }

            try
            {
                // Always POST, whatever the parameter size, unlike ExecuteGetValue which decides
                // by CheckHttpVerb.
                DataSet ds = this.dProxy.GetDataSet(request, HttpVerb.POST);
                // Every result from this method passes through HTML formatting before callers see
                // it.
                PreprocessDataSet(ds);
                return ds;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw ex;
            }
        }

        private void PreprocessDataSet(DataSet ds)
        {
            if (ds == null) return;
            if (ds.Tables.Count == 0) return;
            foreach (DataTable tbl in ds.Tables)
            {
                foreach (DataColumn col in tbl.Columns)
                {                    
                    // The setting name is the column name plus ".HtmlFormat", for example
                    // "Description.HtmlFormat". It is looked up for every column of every table,
                    // and only string columns with a non-empty value are rewritten.
                    String sFormat = Settings.Default.GetSetting(col.ColumnName + ".HtmlFormat", "");
                    if (!string.IsNullOrEmpty(sFormat) && col.DataType == typeof(string))
                    {
                        foreach (DataRow row in tbl.Rows)
                        {
                            try
                            {
                                // Each cell is replaced by the text FormatDataRow produces from
                                // the whole row. A failing row gets the exception message written
                                // into the cell, so one bad row does not stop the others.
                                row[col] = sFormat.FormatDataRow(row);
                            }
                            catch (Exception ex)
                            {
                                row[col] = ex.Message;
                            }
                        }
                    }
                }
            }
        }

        public DataSet ExecuteGetData(string storage, string commandName, DataRow args)
        {
            // Same row-to-dictionary copy as the DataRow overload of Execute, then no cache key.
            Dictionary<string, object> hash = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            foreach (DataColumn dc in args.Table.Columns)
            {
                hash[dc.ColumnName] = args[dc];
            }
            return this.ExecuteGetData(storage, commandName, hash);
        }
        private DataSet GetAppServerData(string commandName, IEnumerable<object> arguments)
        {
            // Uses the wrapper storage unchanged; mapping still happens further down.
            return GetAppServerData(_storage, commandName, arguments);
        }

        private DataSet GetAppServerData(string storage, string commandName, IEnumerable<object> arguments)
        {
            return GetAppServerData(storage, commandName, arguments, "", 0);
        }

        private bool ShouldUsePostRequest(IEnumerable<object> arguments)
        {
            // A null argument sequence never triggers POST.
            if (arguments == null)
            {
                return false;
            }

            var totalLength = 0;
            foreach (var arg in arguments)
            {
                // Null and DBNull entries add nothing to the length.
                if (arg != null && !arg.Equals(DBNull.Value))
                {
                    if (arg is byte[])
                    {
                        // A byte array counts by its byte length; everything else counts by the
                        // length of ToString().
                        totalLength = totalLength + ((byte[])arg).Length;
                    }
                    else
                    {
                        totalLength = totalLength + arg.ToString().Length;
                    }
                }
            }

            // Only the caller's arguments are measured, not the session values. For example, a
            // 150-character string plus the int 12345 gives 155, which means GET, while a 201-byte
            // array means POST.
            return totalLength > 200;
        }

        private void TransposeCommandName(ref string storage, ref string commandName)
        {
            // In debug mode each lookup is appended to a text file as a tab-separated line:
            // storage and command before mapping, then a second line with the mapped values.
            if (AppInfo.IsDebugMode) File.AppendAllText(@"P:\temp\__epc_commands.txt", storage + "\t" + commandName + "\r\n");
            CommandMap cm = CommandMap.Get(commandName);
            // An unmapped command returns here with both values untouched. An empty or "remote"
            // storage therefore passes through as it is, and each caller does its own fallback.
            if (cm.IsEmpty) return;

            // CommandMap.Get returns a shared entry, so the storage is resolved in a local and the
            // entry itself is left as configured.
            string mapStorage = cm.Storage;
            if (string.IsNullOrEmpty(mapStorage))
            {
                mapStorage = storage;                 
            }

            // For example, a map entry with storage "Remote" on a wrapper with storage "main" ends
            // as "main_remote".
            if (mapStorage.ToLowerInvariant() == "remote")
            {
                mapStorage = this.RemoteStorage;
            }
            if (AppInfo.IsDebugMode) File.AppendAllText(@"P:\temp\__epc_commands.txt", storage + "\t" + commandName + "\t" + mapStorage + "\t" + cm.Command + "\r\n");
            commandName = cm.Command;
            storage = mapStorage;
            // A map entry without storage and an empty incoming storage resolve to the wrapper
            // storage.
            if (string.IsNullOrEmpty(storage))
            {
                storage = _storage;
            }
        }

        private DataSet GetAppServerData(string storage, string commandName, IEnumerable<object> arguments, string cacheKey, int cacheDurationMinutes)
        {
            TransposeCommandName(ref storage, ref commandName);

            List<object> args = new List<object>();
            args.Add(this.SessionInfo.SessionGuid);
            args.Add(this.SessionInfo.ZgUserGuid);
            // Unlike GetAppServerTable, a null argument list is allowed and sends only the two
            // session values.
            if (arguments != null)
            {
                args.AddRange(arguments);
            }
            try
            {
                // The POST decision looks only at the caller's values. The caller's arguments, not
                // args, are passed on because GetAppServerDataViaPost prepends the session values
                // itself. The mapped names are looked up in CommandMap once more there, and the
                // cache key and duration are not carried on this path.
                if (this.ShouldUsePostRequest(arguments))
                {
                    return this.GetAppServerDataViaPost(storage, commandName, arguments, this.defaultRequestTimeout);
                }

                // Positional call with the session values first; the cache key and duration reach
                // the proxy only on this branch.
                DataSet ds = this.dProxy.GetDataSet(storage, commandName, args.ToArray(), cacheKey, cacheDurationMinutes);
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private DataSet GetAppServerData(string storage, string commandName, string cacheKey, int cacheDurationMinutes)
        {
            TransposeCommandName(ref storage, ref commandName);
            DataRequest request = new DataRequest();
            request.Storage = storage;
            request.Method = commandName;
            request.CacheKey = cacheKey;
            request.CacheDuration = cacheDurationMinutes;
            request.Parameters.Add("SessionGuid", this.SessionInfo.SessionGuid);
            request.Parameters.Add("ZgUserGuid", this.SessionInfo.ZgUserGuid);
            try
            {
                DataSet ds = this.dProxy.GetDataSet(request);
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private string GetAppServerValue(string storage, string commandName, Dictionary<string, object> args = null)
        {
            TransposeCommandName(ref storage, ref commandName);
            DataRequest request = new DataRequest();
            // The storage the command map resolved, else the wrapper's own storage.
            request.Storage = string.IsNullOrEmpty(storage) ? this._storage : storage;
            request.Method = commandName;
            request.MethodType = DataMethodType.ScalarCommand;
            request.Parameters.Add("SessionGuid", this.SessionInfo.SessionGuid);
            request.Parameters.Add("ZgUserGuid", this.SessionInfo.ZgUserGuid);
            // Unlike ExecuteGetValue, null values are added as they are and keys are not checked
            // against the two session parameters already present.
            if (args != null)
            {
                foreach (string key in args.Keys)
                {
                    request.Parameters.Add(key, args[key]);
                }
            }
            // Sent without an explicit verb, so the proxy's default applies.
            return this.dProxy.GetValue(request);
        }

        private string GetAppServerValueViaPost(string storage, string commandName, Dictionary<string, object> args, int timeout)
        {
            TransposeCommandName(ref storage, ref commandName);
            DataRequest request = new DataRequest();
            request.Storage = storage;
            request.Method = commandName;
            request.MethodType = DataMethodType.ScalarCommand;
            request.Timeout = timeout;
            request.Parameters.Add("SessionGuid", this.SessionInfo.SessionGuid);
            request.Parameters.Add("ZgUserGuid", this.SessionInfo.ZgUserGuid);
            if (args != null)
            {
                foreach (string key in args.Keys)
                {
                    request.Parameters.Add(key, args[key]);
                }
            }
            return this.dProxy.GetValue(request, HttpVerb.POST);
        }

        private DataSet GetAppServerDataViaPost(string storage, string commandName, IEnumerable<object> arguments, int timeout)
        {
            TransposeCommandName(ref storage, ref commandName);

            // Builds the positional array GetAppServerTable also uses: SessionGuid, ZgUserGuid,
            // then the caller's values.
            List<object> args = new List<object>();
            args.Add(this.SessionInfo.SessionGuid); 
            args.Add(this._zgUserGuid); 
            if (arguments != null)
            {
                args.AddRange(arguments);
            }

            DataRequest request = new DataRequest();
            request.Storage = storage;
            request.Method = commandName;
            request.MethodType = DataMethodType.DataSet;
            request.Timeout = timeout;
            // The values go in by position; FillWithValues receives them without names.
            request.Parameters.FillWithValues(args.ToArray());

            return this.dProxy.GetDataSet(request, HttpVerb.POST);
        }
        private DataSet GetAppServerDataViaPost(string storage, string commandName, Dictionary<string, object> arguments, int timeout)
        {
            TransposeCommandName(ref storage, ref commandName);

            // Session values go in first and caller keys are assigned afterwards through the
            // indexer. A caller key such as "sessionguid" therefore replaces the session value,
            // because the comparer ignores case.
            Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            args["SessionGuid"] = this.SessionInfo.SessionGuid; 
            args["ZgUserGuid"] = this.SessionInfo.ZgUserGuid;
            if (arguments != null)
            {
                foreach (string key in arguments.Keys)
                {
                    args[key] = arguments[key];
                }
            }
            DataRequest request = new DataRequest();
            request.Storage = storage;
            request.Method = commandName;
            request.MethodType = DataMethodType.DataSet;
            request.Timeout = timeout;
            // Parameters are added in the dictionary's enumeration order, starting with the two
            // session values.
            foreach (string key in args.Keys)
            {
                request.Parameters.Add(key, args[key]);
            }
            return this.dProxy.GetDataSet(request, HttpVerb.POST);
        }

        private bool ExecuteAppServerMethod(string commandName, IEnumerable<object> arguments)
        {
            // Positional call on the wrapper storage; a null argument list makes AddRange throw.
            return ExecuteAppServerMethod(_storage, commandName, arguments);
        }

        private bool ExecuteAppServerMethod(string storage, string commandName, IEnumerable<object> arguments)
        {
            TransposeCommandName(ref storage, ref commandName);

            List<object> args = new List<object>();
            args.Add(this.SessionInfo.SessionGuid);
            args.Add(this._zgUserGuid);
            args.AddRange(arguments);

            return this.dProxy.Execute(storage, commandName, args.ToArray());
        }

        private bool ExecuteAppServerMethod(string storage, string commandName, Dictionary<string, object> args, int timeout = 10)
        {
            TransposeCommandName(ref storage, ref commandName);

            DataRequest request = new DataRequest();
            request.Storage = storage;
            request.Method = commandName;
            request.MethodType = DataMethodType.Command;
            request.Timeout = timeout;
            request.Parameters.Add("SessionGuid", this.SessionInfo.SessionGuid);
            request.Parameters.Add("ZgUserGuid", this.SessionInfo.ZgUserGuid);

            if (args != null)
            {
                // Caller keys are added without a null or duplicate check.
                foreach (string key in args.Keys)
                {
                    request.Parameters.Add(key, args[key]);
                }
            }
            return this.dProxy.Execute(request);
        }

        public bool Execute(string method, IEnumerable<object> args)
        {
            return this.ExecuteAppServerMethod(method, args);
        }

        public bool ExecuteRemote(string method, IEnumerable<object> args)
        {
            // RemoteStorage is only the starting storage; a command mapped to its own storage
            // still goes there.
            return this.ExecuteAppServerMethod(this.RemoteStorage, method, args);
        }

        public DataSet GetData(string commandName)
        {
            return this.GetAppServerData(_storage, commandName, "", 0);
        }

        public DataSet GetData(string commandName, object[] arguments)
        {
            return this.GetAppServerData(commandName, arguments);
        }

        public DataSet GetData(string storage, string commandName, object[] arguments)
        {
            // An empty storage means the wrapper storage, and "remote" in any case means
            // RemoteStorage; any other name is passed on as given.
            if (string.IsNullOrEmpty(storage))
            {
                return this.GetAppServerData(commandName, arguments);
            }
            if (storage.ToLowerInvariant() == "remote")
            {
                return this.GetAppServerData(this.RemoteStorage, commandName, arguments);
            }
            return this.GetAppServerData(storage, commandName, arguments);
        }

        public DataSet GetRemoteData(string commandName, object[] arguments)
        {
            return this.GetAppServerData(this.RemoteStorage, commandName, arguments);
        }

        public DataTable GetTable(string commandName, object[] arguments)
        {
            return this.GetAppServerTable(commandName, arguments);
        }

        public bool SetOrderStatus(int orderId, int newStatus, int oldStatus)
        {
            // Positional call: after the session values the server receives orderId, newStatus and
            // oldStatus in that order.
            string commandName = "cat_SetOrderStatus";
            
            List<object> args = new List<object>();
            args.Add(orderId);
            args.Add(newStatus);
            args.Add(oldStatus);

            return this.ExecuteAppServerMethod(commandName, args.ToArray());
        }

        public bool SetUserPref(string setting, string value)
        {
            string commandName = "cat_User_SetPref";

            List<object> args = new List<object>();
            args.Add(setting);
            args.Add(value);
            // The server's boolean result is not checked; the method returns true whenever nothing
            // throws.
            this.ExecuteAppServerMethod(commandName, args);

            // Only BaseMarkupRate is mirrored into SessionInfo. An unparsable value makes
            // decimal.Parse throw after the server call has run but before the local Settings are
            // updated.
            if (setting == "BaseMarkupRate")
            {
                SessionInfo.BaseMarkupRate = decimal.Parse(value);
            }
            // Every preference is also written to the local Settings under the same name.
            Settings.Default.SetValue(setting, value);

            return true;
        }

        public int SendOrder(string comments, string xml_lines)
        {
            string result = "";

            string commandName = "cat_SendOrder";

            Dictionary<string, object> args = new Dictionary<string, object>();
            args["Comments"] = comments;
            args["xml_lines"] = xml_lines;

            // Named parameters go by POST with a 10-second timeout, since the order lines travel
            // as one string.
            result = this.GetAppServerValueViaPost(this.Storage, commandName, args, 10);

            // The scalar reply must be an integer string; anything else makes int.Parse throw
            // FormatException.
            return int.Parse(result);
        }

        public DataTable GetOrderHistory(bool onlyPendingOrders, DateTime dateFrom, DateTime dateTo, string customerFilter)
        {
            string commandName = "cat_GetOrderHistory";

            Dictionary<string, object> args = new Dictionary<string, object>();
            args["OnlyPending"] = onlyPendingOrders;
            args["DateFrom"] = dateFrom;
            args["DateTo"] = dateTo;
            args["CustomerCodeFilter"] = customerFilter;

            var tbl = this.ExecuteGetData("", commandName, args).Tables[0];
            // The new column is last, so the loop below stops one short of it and only real data
            // columns become placeholders.
            tbl.Columns.Add("HtmlDescription");
            string sFormat = Settings.Default.GetSetting("OrderHistory_MasterDescrFormat");
            for (int i = 0; i < tbl.Columns.Count - 1; i++)
            {
                // Each "[ColumnName]" in the format setting becomes that column's index, with
                // case-sensitive matching. For example, with columns OrderNo and Customer, a
                // setting of "{[OrderNo]}: {[Customer]}" becomes "{0}: {1}", which string.Format
                // then fills from each row's ItemArray.
                sFormat = sFormat.Replace("[" + tbl.Columns[i].ColumnName + "]", i.ToString());
            }
            foreach (DataRow row in tbl.Rows)
            {
                row["HtmlDescription"] = string.Format(sFormat, row.ItemArray);
            }
            // Accepting changes leaves the filled-in HtmlDescription values as unchanged rows.
            tbl.AcceptChanges();

            return tbl;
        }

        public DataTable GetWebOrderHeaders(string variantCode, string pattern)
        {
            string commandName = "cat_WebOrderBrowser_GetHeaders";

            Dictionary<string, object> args = new Dictionary<string, object>();
            args["VariantCode"] = variantCode;
            args["Pattern"] = pattern;

            var tbl = this.ExecuteGetData("", commandName, args).Tables[0];
            tbl.Columns.Add("HtmlDescription");
            // Uses the same format setting as GetOrderHistory, with placeholders resolved against
            // this table's own column positions.
            string sFormat = Settings.Default.GetSetting("OrderHistory_MasterDescrFormat");
            for (int i = 0; i < tbl.Columns.Count - 1; i++)
            {
                sFormat = sFormat.Replace("[" + tbl.Columns[i].ColumnName + "]", i.ToString());
            }
            foreach (DataRow row in tbl.Rows)
            {
                row["HtmlDescription"] = string.Format(sFormat, row.ItemArray);
            }
            tbl.AcceptChanges();

            return tbl;
        }

        public string GetAdminMessage()
        {
            string commandName = "cat_GetAdminMessage";

            // An empty storage makes GetAppServerValue fall back to the wrapper storage unless the
            // command is mapped elsewhere.
            string message = this.GetAppServerValue("", commandName, null);

            return message;
        }

        public DataTable GetOrder(int orderId)
        {
            string commandName = "cat_GetOrderLines";

            Dictionary<string, object> args = this.CreateArgs("OrderId", orderId);

            var tbl = this.ExecuteGetData("", commandName, args).Tables[0];

            // Every column named in the OrderHistory_Detail_ReadOnlyColumns list becomes
            // read-only; names the table lacks are ignored.
            string[] readonlyCols = Settings.Default.GetList("OrderHistory_Detail_ReadOnlyColumns");
            foreach (string s in readonlyCols)
            {
                if (tbl.Columns.Contains(s))
                {
                    tbl.Columns[s].ReadOnly = true;
                }
            }


            return tbl;
        }

        public string GetNewVersionUrl()
        {
            string commandName = "cat_GetNewVersionUrl_2";

            Dictionary<string, object> args = new Dictionary<string, object>();
            // The running version is sent so the server can answer with the URL returned here.
            args["CurrentVersion"] = AppInfo.SwVersion;

            var url = this.GetAppServerValue(_storage, commandName, args);
            return url;
        }

        public bool StartSession()
        {
            string commandName = "cat_Session_Start";
            string osDescription = RuntimeInformation.OSDescription; 
            // The "Microsoft Windows " prefix and trailing spaces are removed, so only the rest of
            // the OS description is sent.
            osDescription = osDescription.Replace("Microsoft Windows ", "").TrimEnd();

            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "OsUserName", Environment.UserDomainName + "\\" + Environment.UserName },
                { "OsVersion", osDescription },
                { "IpAddress", "{REMOTE_ADDR}" },
                { "SwVersion", AppInfo.SwVersion }
            };

            DataSet ds = null;
            try
            {
                ds = this.GetAppServerDataViaPost(_storage, commandName, args, 10);
            }
            catch (Exception ex)
            {
                // Only a server error whose message is exactly ERR_NOT_ACTIVATED returns false.
                // Any other failure is thrown again as a new Exception that carries only the
                // message.
                if (ex.Message == "ERR_NOT_ACTIVATED")
                {
                    return false;
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }

            if (this._sessionInfo == null)
            {
                this._sessionInfo = new SessionInfo(this);
            }
            // The order matters. The session is loaded first, then table 1 goes into Settings, and
            // only then are lookups loaded, because the lookup request goes through
            // ExecuteGetData, whose PreprocessDataSet reads the ".HtmlFormat" settings just
            // stored. The result must therefore hold at least two tables.
            this._sessionInfo.Load(ds);            

            Settings.Default.SetValues(ds.Tables[1]);
            LoadLookups(DeliveryMethods, "DeliveryMethod");
            return true;
        }

        public void ChangeCustomer(string newCustomerCode)
        {
            string commandName = "cat_ChangeCustomer";

            Dictionary<string, object> args = new Dictionary<string, object>();
            args["CustomerCode"] = newCustomerCode;

            // The returned DataSet replaces the session data, just as in StartSession, but
            // Settings and lookups are not reloaded.
            DataSet ds = this.GetAppServerDataViaPost(_storage, commandName, args, 10);
            this._sessionInfo.Load(ds);
        }

        public void ChangeAccount(string newCustomerCode)
        {
            string commandName = "cat_ChangeAccount";

            Dictionary<string, object> args = new Dictionary<string, object>();
            // The parameter name differs from ChangeCustomer's "CustomerCode"; the server command
            // reads "newCustomerCode".
            args["newCustomerCode"] = newCustomerCode;

            DataSet ds = this.GetAppServerDataViaPost(_storage, commandName, args, 10);
            this._sessionInfo.Load(ds);
        }

        private void LoadLookups(IList<LookupObject> lst, string lookupType)
        {
            // The list is emptied first, so a lookup type with no rows leaves it empty rather than
            // keeping the old entries.
            lst.Clear();
            var tbl = this.GetLookupEntries(lookupType);
            foreach (var row in tbl.Rows)
            {
                // Each row is wrapped as it comes; the order of the list follows the order of the
                // result rows.
                LookupObject e = new LookupObject((DataRow)row);
                lst.Add(e);
            }
        }

        public DataTable GetLookupEntries(string lookupType)
        {
            string commandName = "cat_LookupEntry_GetLines";

            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "LookupType", lookupType }
            };

            // The empty storage resolves through CommandMap or falls back to the wrapper storage
            // in ExecuteGetData.
            var tbl = this.ExecuteGetData("", commandName, args).Tables[0];
            return tbl;
        }

        public bool ActivateUser(string activationCode)
        {
            string commandName = "cat_Activation_Consume";

            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "ActivationCode", activationCode.Replace("-","") }
            };

            // && short-circuits, so the session is only started when the activation command
            // returns true. A false from StartSession (not activated) also yields false.
            return this.ExecuteAppServerMethod(this._storage, commandName, args, 10) && this.StartSession();
        }

        public CreateActivationResult CreateActivationCode(string customerCode, string roles)
        {
            string commandName = "cat_Activation_Create";

            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "CustomerCode", customerCode },
                { "Roles", roles }
            };

            var ds = this.GetAppServerDataViaPost(this.Storage, commandName, args, 10);
            // The first row of the first table is read; an empty result throws when Rows[0] is
            // accessed.
            var row = ds.Tables[0].Rows[0];

            CreateActivationResult ar = new CreateActivationResult()
            {
                CustomerCode = row["CustomerCode"].ToString(),
                CustomerName = row["CustomerName"].ToString(),
                ActivationCode = row["ActivationCode"].ToString()
            };

            return ar;
        }

        // Item

        public DataTable GetItemHeader(string itemCode, bool tcdMode)
        {            
            // With the web service active, the header is table 0 of the cached legacy search
            // result, and no read-only marks are applied; a null result returns null.
            if (Settings.Default.TcdWsSettings.IsActive)
            {
                var res = TcdGetSingleEpcArticle(itemCode);
                if (res == null) return null;
                return res.Tables[0];
            }

            string commandName = "cat_GetMatchingItems02";

            Dictionary<string, object> args = new Dictionary<string, object>();
            args["ItemCode"] = itemCode;
            var itemDs = this.ExecuteGetData("", commandName, args);
            // On the server path the key columns are marked read-only before the table is handed
            // out.
            this.SetReadOnlyColumns(itemDs);

            return itemDs.Tables[0];
        }

        // Suchbegriff - Pattern

        public DataTable GetMatchingPatterns(string pattern, bool fullTcd)
        {
            // The key holds roles, pattern and mode. For example, roles "A|B", pattern "brake" and
            // fullTcd true give "AutoSuggest_A|B_brake_True". The same string is used here and as
            // the server-side cache key below.
            string cacheKey = string.Format("AutoSuggest_{0}_{1}_{2}", this.SessionInfo.RolesMerged, pattern, fullTcd);

            if (this.dataCache.ContainsKey(cacheKey))
            {
                return this.dataCache[cacheKey] as DataTable;
            }

            string commandName = "cat_GetMatchingPatterns";
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["Pattern"] = pattern;
            args["TcdMode"] = fullTcd;
            var ds = this.ExecuteGetData(Storage, commandName, args, cacheKey, HandlerWrapper.defaultCacheDuration);
            var res = ds.Tables[0];

            dataCache[cacheKey] = res;

            return res;
        }

        /// <summary>
        /// MergeItemData runs first, so the realtime columns are merged before the filters and the
        /// master/detail relations are added. It returns on its own for a null DataSet.
        /// </summary>
        private void ProcessRelations(DataSet ds)
        {
            MergeItemData(ds);
            ProcessFilters(ds);

            if (ds == null) return;
            if (ds.Tables.Count <= 1) return;
            // The relation needs DetailId in the master and a later table whose first column is
            // DetailId in any case. The "Filters" table that ProcessFilters adds starts with "Id",
            // so it never qualifies.
            if (ds.Tables[0].Columns.Contains("DetailId"))
            {
                DataTable master = ds.Tables[0];
                for (int i = 1; i < ds.Tables.Count; i++)
                {
                    DataTable tbl = ds.Tables[i];
                    if (tbl.Columns.Count > 0 && tbl.Columns[0].ColumnName.ToLowerInvariant() == "detailid")
                    {
                        // Each qualifying table gets a relation named "Detail", and relation names
                        // must be unique within a DataSet, so only one detail table can qualify.
                        // With constraints created, master DetailIds must be unique and every
                        // detail DetailId must exist in the master, or Add throws.
                        ds.Relations.Add("Detail", master.Columns["DetailId"], tbl.Columns["DetailId"], true);
                    }

                }
            }
        }

        private void MergeItemData(DataSet ds)
        {
            // Nothing happens unless table 0 has rows and tables named "item" and "ErpItemData"
            // are both present.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;

            if (!ds.Tables.Contains("item")) return;
            if (!ds.Tables.Contains("ErpItemData")) return;

            DataTable dtItems = ds.Tables["item"];
            DataTable dtRealtime = ds.Tables["ErpItemData"];

            if (dtItems.Columns.Contains("aa")) dtItems.Columns["aa"].ReadOnly = true; // second column - should not see it
            if (dtItems.Columns.Contains("DetailId")) dtItems.Columns["DetailId"].ReadOnly = true; // should not see it

            // tbl schema merge
            foreach (DataColumn dc in dtRealtime.Columns)
            {
                // Missing columns are added with the realtime column's type; existing columns keep
                // their own type.
                if (!dtItems.Columns.Contains(dc.ColumnName))
                {
                    dtItems.Columns.Add(dc.ColumnName, dc.DataType);
                }
            }

            // Each item row is compared with every realtime row by ItemCode text. If several
            // realtime rows match, the last one's values remain, and duplicate item rows all
            // receive the values.
            foreach (DataRow rowItem in dtItems.Rows)
            {
                foreach (DataRow rowRealtime in dtRealtime.Rows)
                {
                    if (rowItem["ItemCode"].ToString() == rowRealtime["ItemCode"].ToString())
                    {
                        foreach (DataColumn dc in dtRealtime.Columns)
                        {
                            // Read-only columns are skipped because assigning them throws
                            // ReadOnlyException. Callers run SetReadOnlyColumns before
                            // ProcessRelations, so ItemCode, ItemId, Id, aa and DetailId are never
                            // overwritten here.
                            if (!rowItem.Table.Columns[dc.ColumnName].ReadOnly)
                            {
                                rowItem[dc.ColumnName] = rowRealtime[dc];
                            }
                        }
                    }

                }
            }
            // The whole DataSet is accepted, so merged values show as unchanged rather than
            // modified.
            ds.AcceptChanges();
        }

        public string[] GetActiveListPanels()
        {
            string commandName = "cat_GetActiveListPanels";

            // Only the first column of each row of table 0 is used, converted to text.
            var panels = this.GetData(commandName).Tables[0].AsEnumerable()
                .Select(row => row[0].ToString())
                .ToArray();
            return panels;
        }

        // Modellsuche

        public bool AppSearch2_SetModelBookmark(bool unset, string entryType, int typId)
        {
            string commandName = "cat_AppSearch2_SetModelBookmark";
            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "Unset", unset },
                { "EntryType", entryType },
                { "TypId", typId }
            };
            // Named parameters with a 2-second timeout; the result is the server's boolean.
            var res = this.ExecuteAppServerMethod(this.Storage, commandName, args, 2);
            return res;
        }

        public DataTable AppSearch2_GetModelBookmarks(string entryType)
        {
            string commandName = "cat_AppSearch2_GetModelBookmarks";
            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "EntryType", entryType }
            };
            var res = this.ExecuteGetData(this.Storage, commandName, args).Tables[0];
            return res;
        }

        public DataTable AppSearch2_GetMakes()
        {
            // Keyed by the merged roles, so users with the same roles share the entry within this
            // instance.
            string cacheKey = "Makes_" + this.SessionInfo.RolesMerged;

            if (this.dataCache.ContainsKey(cacheKey))
            {
                return this.dataCache[cacheKey] as DataTable;
            }

            string commandName = "cat_AppSearch2_GetMakes";
            // null args are allowed by ExecuteGetData; the server-side cache gets the same key for
            // 30 minutes.
            var res = this.ExecuteGetData(this.Storage, commandName, null, cacheKey, 30).Tables[0];

            dataCache[cacheKey] = res;

            return res;
        }

        public DataTable AppSearch2_GetModels(int makeId)
        {
            // -1 returns null without a call or a cache entry.
            if (makeId == -1) return null;

            string cacheKey = string.Format("Models_{0}_{1}", this.SessionInfo.RolesMerged, makeId);

            if (this.dataCache.ContainsKey(cacheKey))
            {
                return this.dataCache[cacheKey] as DataTable;
            }

            string commandName = "cat_AppSearch2_GetModels";
            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "MakeId", makeId }
            };
            // The server cache duration is 4 * 60 = 240 minutes.
            var ds = this.ExecuteGetData(this.Storage, commandName, args, cacheKey, 4 * 60).Tables[0];

            dataCache[cacheKey] = ds;
            return ds;
        }

        public DataTable AppSearch2_GetModelTypes(int modelId)
        {
            if (modelId == -1) return null;

            // The key holds only the model id, with no roles part.
            string cacheKey = string.Format("ModelTypes_{0}", modelId);
            if (this.dataCache.ContainsKey(cacheKey))
            {
                return this.dataCache[cacheKey] as DataTable;
            }

            string commandName = "cat_AppSearch2_GetModelTypes";
            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "ModelId", modelId }
            };
            var ds = this.ExecuteGetData(this.Storage, commandName, args).Tables[0];

            dataCache[cacheKey] = ds;
            return ds;
        }

        public DataTable AppSearch2_GetModelTypesByPattern(string pattern)
        {
            // An empty or null pattern returns null without a call.
            if (string.IsNullOrEmpty(pattern)) return null;

            // The dictionary uses the default comparer, so "Golf" and "golf" are cached and
            // fetched separately.
            string cacheKey = "ModelTypesByPattern_" + pattern;
            if (this.dataCache.ContainsKey(cacheKey))
            {
                return this.dataCache[cacheKey] as DataTable;
            }

            string commandName = "cat_AppSearch2_GetModelTypesByPattern";
            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "pattern", pattern }
            };
            var ds = this.ExecuteGetData("", commandName, args).Tables[0];

            dataCache[cacheKey] = ds;
            return ds;
        }

        public DataTable AppSearch2_GetModelTypeDetails(int typId, int detailId)
        {

            // Both ids are in the key; the server receives detailId under the name CritSlotId.
            string cacheKey = string.Format("ModelTypeDetails_{0}_{1}", typId, detailId);
            if (this.dataCache.ContainsKey(cacheKey))
            {
                return this.dataCache[cacheKey] as DataTable;
            }

            string commandName = "cat_AppSearch2_GetModelTypeDetails";
            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "TypId", typId },
                { "CritSlotId", detailId }
            };
            var ds = this.ExecuteGetData("", commandName, args).Tables[0];

            dataCache[cacheKey] = ds;
            return ds;
        }

        public DataTable AppSearch2_GetModelTypeShortInfo(int typId)
        {

            string cacheKey = string.Format("ModelTypeShortInfo_{0}", typId);
            if (this.dataCache.ContainsKey(cacheKey))
            {
                return this.dataCache[cacheKey] as DataTable;
            }

            string commandName = "cat_AppSearch2_GetModelTypeShortInfo";
            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "TypId", typId }
            };
            var ds = this.ExecuteGetData(this.Storage, commandName, args).Tables[0];

            dataCache[cacheKey] = ds;
            return ds;
        }

        // Anwendungen - passend zum Artikel
        public DataTable TcdGetItemApps(string itemCode, int makeId, bool tcdMode)
        {
            // The web service path ignores tcdMode; only the server command receives it.
            if (Settings.Default.TcdWsSettings.IsActive)
            {
                return TcdGetItemApps_ws(itemCode, makeId);
            }

            return TcdGetItemApps_db(itemCode, makeId, tcdMode);
        }

        /// <summary>
        /// über tecdoc webservice
        /// </summary>
        /// <param name="itemCode"></param>
        /// <param name="makeId"></param>
        /// <returns></returns>
        private DataTable TcdGetItemApps_ws(string itemCode, int makeId)
        {
            TcdWsSettings st = Settings.Default.TcdWsSettings;

            // A null article, for an unknown item or one without a Tcd supplier, ends here with
            // null.
            TcdWs.model.TcdArticleDTO res = TcdGetSingleArticle(itemCode);
            if (res == null)
                return null;

            // Ergebnis-Cache
            string resCacheKey = $"TcdApps:{res.supplier_id}:{res.article_no}";

            List<TcdWs.model.TcdLinkedVehicleDTO> lst = null;
            object oresCacheContent = null;
            if (MyMemoryCache.Default.TryGetValue(resCacheKey, out oresCacheContent))
            {
                lst = oresCacheContent as List<TcdWs.model.TcdLinkedVehicleDTO>;
            }
            else 
            {
                // Only article_no is escaped; supplier_id is numeric and the session GUID contains
                // no reserved characters.
                string url = $"{st.Url}/{st.AppName}/article-links?supplier_id={res.supplier_id}&article_no={Uri.EscapeDataString(res.article_no)}&session={SessionInfo.SessionGuid}";

                try
                {
                    // .Result blocks the caller. A failed request surfaces as an
                    // AggregateException wrapping the HTTP error, and it is thrown again
                    // unchanged.
                    string strRes = _tcdWsClient.GetStringAsync(url).Result;
                    lst = JsonConvert.DeserializeObject<List<TcdWs.model.TcdLinkedVehicleDTO>>(strRes);

                    // Only a successful download is cached, with a 60-minute lifetime passed to
                    // MyMemoryCache.
                    MyMemoryCache.Default.Set(resCacheKey, lst, TimeSpan.FromMinutes(60));
                }
                catch (Exception ex)
                {
                    throw;
                }
            }

            // The makeId value selects the result. -1 gives the make list, a positive id gives
            // that make's vehicles, and 0 or any other negative gives null.
            if (makeId == -1)
            {
                // Herstellerliste
                DataTable dt = new DataTable();
                dt.Columns.Add("MakeId", typeof(int));
                dt.Columns.Add("Make", typeof(string));
                List<int> lstManu = new List<int>();
                foreach (var v in lst)
                {
                    // Duplicates are skipped by make id. For example, links with manuId 5, 5 and 7
                    // give two rows, in the order first seen.
                    if (!lstManu.Contains(v.manuId))
                    {
                        dt.Rows.Add(new object[] { v.manuId, v.manuDesc });
                        lstManu.Add(v.manuId);
                    }
                }
                // The sort is set on DefaultView only; dt.Rows keeps insertion order, so only
                // consumers of the view see makes sorted by name.
                dt.DefaultView.Sort = "Make";
                dt.AcceptChanges();
                return dt;
            }
            else if (makeId > 0)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Model", typeof(string));
                dt.Columns.Add("ModelType", typeof(string));
                dt.Columns.Add("ccm", typeof(int));
                dt.Columns.Add("ps", typeof(int));
                dt.Columns.Add("Period", typeof(string));
                dt.Columns.Add("Engines", typeof(string));
                dt.Columns.Add("Details", typeof(string));
                dt.Columns.Add("TypId", typeof(int));

                foreach (var v in lst)
                {
                    if (v.manuId == makeId)
                    {
                        // The Engines and Details columns are filled with empty strings, since the
                        // link data carries no values for them.
                        dt.Rows.Add(new object[] {
                            v.modelDesc, v.carDesc, v.cylinderCapacity, v.powerHpFrom, v.period, "", "", v.typ_id
                        });
                    }
                }
                dt.AcceptChanges();
                return dt;
            }
            else
            {
                // nicht verlinkt
                return null;
            }
        }

        private DataTable TcdGetItemApps_db(string itemCode, int makeId, bool tcdMode)
        {
            string commandName = "cat_GetItemApps";
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["ItemCode"] = itemCode;
            args["makeId"] = makeId;
            args["tcdMode"] = tcdMode;
            var tbl = this.ExecuteGetData("", commandName, args).Tables[0];
            return tbl;
        }

        // Kreuzreferenzen zum Artikel

        public DataTable TcdGetItemCross(string itemCode, bool tcdMode = false)
        {
            TcdWsSettings st = Settings.Default.TcdWsSettings;

            // The server cross references are always fetched, with tcdMode false, even when the
            // web service is active.
            DataTable tmp1 = TcdGetItemCross_db(itemCode, false);

            if (st.IsActive)
            {
                TcdWs.model.TcdArticleDTO res = TcdGetSingleArticle(itemCode);

                DataTable newtmp = new DataTable();
                newtmp.Columns.Add("Competitor", typeof(string));
                newtmp.Columns.Add("RefNo", typeof(string));

                // With a null article only the server rows appear; otherwise the OEM numbers come
                // first, then the server rows.
                if (res != null)
                {
                    foreach (TcdWs.model.TcdComparableNumberDTO cn in res.oem_numbers)
                    {
                        newtmp.Rows.Add(new object[] { cn.brand_name, cn.ref_number });
                    }
                }

                foreach (DataRow r in tmp1.Rows)
                {
                    newtmp.Rows.Add(new object[] { r["Competitor"], r["RefNo"] });
                }
                // As with the make list, sorting lives only in DefaultView.
                newtmp.DefaultView.Sort = "Competitor, RefNo";
                newtmp.AcceptChanges();
                return newtmp;
            }

            return tmp1;
        }

        private DataTable TcdGetItemCross_db(string itemCode, bool tcdMode = false)
        {
            TcdWsSettings st = Settings.Default.TcdWsSettings;

            // The key format matches TcdGetItemSpecs_db's, but the two are kept in different
            // stores (MyMemoryCache here, dataCache there), so they do not collide.
            string cacheKey = string.Format("ItemSpecs_{0}_{1}", this.SessionInfo.RolesMerged, itemCode);
            object cacheContent = null;
            if (MyMemoryCache.Default.TryGetValue(cacheKey, out cacheContent))
            {
                DataTable tblDebug = cacheContent as DataTable;
                return tblDebug;
            }

            string commandName = "tcdws_GetItemCross";
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["itemCode"] = itemCode;
            args["tcdMode"] = tcdMode;
            var idx = this.ExecuteGetData("", commandName, args).Tables[0];

            // Cached for 5 minutes; later calls with the same roles and item code within that time
            // return the stored table, whatever tcdMode they pass.
            MyMemoryCache.Default.Set(cacheKey, idx, TimeSpan.FromMinutes(5));

            return idx;
        }

        public DataTable TcdGetItemSpecs(string itemCode, bool tcdMode = false)
        {
            TcdWsSettings st = Settings.Default.TcdWsSettings;

            if (st.IsActive)
            {
                TcdWs.model.TcdArticleDTO res = TcdGetSingleArticle(itemCode);
                if (res == null)
                    return null;

                DataTable newtmp = new DataTable();
                newtmp.Columns.Add("SortNr", typeof(int));
                newtmp.Columns.Add("KritNr", typeof(int));
                newtmp.Columns.Add("SpecLine", typeof(string));
                foreach (TcdWs.model.TcdCriterionDTO c in res.criteria)
                {
                    // Every row gets SortNr 0, and the line joins name and value. For example,
                    // prop_name "Length" with prop_value "120" gives "Length: 120".
                    newtmp.Rows.Add(new object[] { 0, c.prop_id, c.prop_name + ": " + c.prop_value });
                }
                newtmp.AcceptChanges();
                return newtmp;
            }

            // The server path always runs with tcdMode false.
            return TcdGetItemSpecs_db(itemCode, false);
        }

        private DataTable TcdGetItemSpecs_db(string itemCode, bool tcdMode = false)
        {
            TcdWsSettings st = Settings.Default.TcdWsSettings;

            string cacheKey = string.Format("ItemSpecs_{0}_{1}", this.SessionInfo.RolesMerged, itemCode);

            // Cached for the life of this instance or until ClearLocalDataCache.
            if (this.dataCache.ContainsKey(cacheKey))
            {
                return this.dataCache[cacheKey] as DataTable;
            }

            string commandName = "cat_GetItemSpecs";
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["itemCode"] = itemCode;
            var tbl = this.ExecuteGetData("", commandName, args).Tables[0];

            dataCache[cacheKey] = tbl;

            return tbl;
        }

        public DataTable TcdGetSearchNodes(string searchMode, string treeType, int modelTypeId)
        {
            // The key includes the session language, so switching language fetches a new tree.
            string cacheKey = string.Format("{0}_{1}_{2}_{3}_{4}", "TcdGetSearchNodes", searchMode, treeType, modelTypeId.ToString(), this.SessionInfo.Lang);

            object cacheContent = null;
            if (MyMemoryCache.Default.TryGetValue(cacheKey, out cacheContent))
            {
                return (DataTable)cacheContent;
            }

            TcdWsSettings st = Settings.Default.TcdWsSettings;

            DataTable res = null;
            if (st.IsActive)
            {
                res = TcdGetSearchNodes_ws(searchMode, treeType, modelTypeId);
            }
            else
            {
                res = TcdGetSearchNodes_db(searchMode, treeType, modelTypeId);
            }

            // The result is stored for 30 minutes, whichever source produced it.
            MyMemoryCache.Default.Set(cacheKey, res, TimeSpan.FromMinutes(30));

            return res;
        }

        private DataTable TcdGetSearchNodes_ws(string searchMode, string treeType, int modelTypeId)
        {
            DataTable dtres = new DataTable("nodes");
            dtres.Columns.Add("Id", typeof(string));
            dtres.Columns.Add("ParentId", typeof(string));
            dtres.Columns.Add("Name", typeof(string));

            // Loading mode suspends notifications and constraint checks until EndLoadData below.
            dtres.BeginLoadData();

            TcdWsSettings st = Settings.Default.TcdWsSettings;

            string url = $"{st.Url}/{st.AppName}/typ/{modelTypeId}/nodelist?session={SessionInfo.SessionGuid}";
            // The request blocks on .Result; a failure propagates to TcdGetSearchNodes and nothing
            // is cached.
            string strRes = _tcdWsClient.GetStringAsync(url).Result;

            if (strRes != null)
            {
                List<TcdWs.model.TcdAssemblyGroupDTO> res = JsonConvert.DeserializeObject<List<TcdWs.model.TcdAssemblyGroupDTO>>(strRes);
                foreach (TcdWs.model.TcdAssemblyGroupDTO a in res)
                {
                    dtres.Rows.Add(new object[] { a.node_id, a.parent_node_id, a.name });
                }
            }

            // When enabled, shortcut nodes from the server are put in front of the web service
            // nodes.
            if (st.use_genart_shortcuts)
            {
                object shortcuts = null;
                DataTable dtshortcuts = null;
                // The shortcut list is stored under one fixed key for a day and shared by every
                // model type.
                if (MyMemoryCache.Default.TryGetValue("genartshortcuts", out shortcuts))
                {
                    dtshortcuts = (DataTable)shortcuts;
                }
                else
                {
                    try
                    {
                        Dictionary<string, object> args = new Dictionary<string, object>();

                        dtshortcuts = this.ExecuteGetData("", "tcdws_genartshortcuts_getlist", args).Tables[0];

                        MyMemoryCache.Default.Set("genartshortcuts", dtshortcuts, TimeSpan.FromDays(1));
                    }
                    catch (Exception ex)
                    {
                        // A failure to load shortcuts is swallowed, so the tree is returned with
                        // only the web service nodes and the next call tries again.
                        dtshortcuts = null;
                    }
                }

                if (dtshortcuts != null)
                {
                    int _insertpos = 0;
                    foreach (DataRow sr in dtshortcuts.Rows)
                    {
                        DataRow nr = dtres.NewRow();
                        nr["Id"] = sr["Id"];
                        nr["ParentId"] = sr["ParentId"];
                        nr["Name"] = sr["Name"];
                        // Increasing insert positions keep the shortcuts in their server order at
                        // rows 0, 1, 2 and so on, ahead of the nodes added earlier.
                        dtres.Rows.InsertAt(nr, _insertpos);
                        _insertpos++;
                    }
                }
            }

            dtres.EndLoadData();
            dtres.AcceptChanges();
            return dtres;
        }

        /// <summary>
        /// liefert eine(n) einzige(n) artikel bzw. item
        /// sofern vorhanden  / artikel solange es die tcd - verläge gibt
        /// artikel wird als epc format geliefert
        /// </summary>
        /// <param name="itemCode"></param>
        /// <returns></returns>
        public DataSet TcdGetSingleEpcArticle(string itemCode)
        {
            TcdWsSettings st = Settings.Default.TcdWsSettings;

            // Cached by item code for 1 minute; TcdGetSingleArticle and GetItemHeader both read
            // through this entry.
            string cacheKey = "epcitem:" + itemCode;
            object cacheContent = null;
            DataSet dsres = null;

            if (MyMemoryCache.Default.TryGetValue(cacheKey, out cacheContent))
            {
                dsres = cacheContent as DataSet;
            }
            else
            {
                string url = $"{st.LegacyUrl}/{st.AppName}/tcdsearch?itemCode={Uri.EscapeDataString(itemCode)}&search_mode=item&session={SessionInfo.SessionGuid}";

                try
                {
                    // Every "{}" in the reply text is turned into "null" before deserializing, so
                    // empty JSON objects arrive as null. The JDataSet is then converted to a
                    // DataSet.
                    dsres = JsonConvert.DeserializeObject<JDataSet>(_tcdWsClient.GetStringAsync(url).Result.Replace("{}", "null")).ToDataSet();
                    MyMemoryCache.Default.Set(cacheKey, dsres, TimeSpan.FromMinutes(1));
                }
                catch (Exception ex)
                {
                    throw;
                }
            }

            return dsres;
        }

        public TcdWs.model.TcdArticleDTO TcdGetSingleArticle(string itemCode)
        {
            TcdWsSettings st = Settings.Default.TcdWsSettings;

            DataSet ds = TcdGetSingleEpcArticle(itemCode);
            if (ds == null)
                return null;

            // The first row of table 0 must exist; an empty result throws here.
            DataRow row = ds.Tables[0].Rows[0];

            short supplierId = 0;
            string articleNo = "";
            if (!row.IsNull("tcd_sup_id"))
            {
                // Unboxing to short requires the cell to hold an Int16; any other numeric type
                // throws InvalidCastException.
                supplierId = (short)row["tcd_sup_id"];
                articleNo = row["tcd_art_nr"].ToString();
            }
            // A missing or zero supplier id means the item has no Tcd article, and null is
            // returned without a second request.
            if (supplierId == 0)
            {
                ds = null;
                return null;
            }

            string cacheKey = string.Format("tcditem:{0}:{1}", supplierId, articleNo);

            object cacheContent = null;
            TcdWs.model.TcdArticleDTO res = null;

            if (MyMemoryCache.Default.TryGetValue(cacheKey, out cacheContent))
            {
                res = cacheContent as TcdWs.model.TcdArticleDTO;
            }
            else
            {
                string url = $"{st.Url}/{st.AppName}/articles/search?sup_id={supplierId}&art_nr={Uri.EscapeDataString(articleNo)}&session={SessionInfo.SessionGuid}";

                try
                {
                    string strRes = _tcdWsClient.GetStringAsync(url).Result.Replace("{}", "null");
                    List<TcdWs.model.TcdArticleDTO> arr = JsonConvert.DeserializeObject<List<TcdWs.model.TcdArticleDTO>>(strRes);
                    // An empty array leaves res null, and that null is what gets passed to the
                    // 3-hour cache entry.
                    if (arr.Count > 0)
                    {
                        res = arr[0];
                    }

                    MyMemoryCache.Default.Set(cacheKey, res, TimeSpan.FromHours(3));
                }
                catch (Exception ex)
                {
                    throw;
                }
            }

            return res;
        }

        private DataTable TcdGetSearchNodes_db(string searchMode, string treeType, int modelTypeId)
        {
            // -1 returns null without a server call.
            if (modelTypeId == -1) return null;

            string commandName = "cat_AppSearch3_GetItemTree";
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("SearchMode", searchMode);
            args.Add("TreeType", treeType);
            args.Add("ModelTypeId", modelTypeId);
            var dt = this.ExecuteGetData("", commandName, args).Tables[0];
            DataTable dtres = new DataTable("nodes");
            dtres.Columns.Add("Id", typeof(string));
            dtres.Columns.Add("ParentId", typeof(string));
            dtres.Columns.Add("Name", typeof(string));
            dtres.BeginLoadData();
            foreach (DataRow row in dt.Rows)
            {
                // Ids are converted to strings so both sources yield the same three string
                // columns.
                dtres.Rows.Add(new object[] { row["Id"].ToString(), row["ParentId"].ToString(), row["Name"].ToString() });
            }
            dtres.EndLoadData();
            return dtres;
        }

        public DataSet TcdGetItemsByPattern(string searchMode, string pattern)
        {
            var settings = Settings.Default.TcdWsSettings;

            DataSet res = null;
            if (settings.IsActive)
            {
                res = TcdGetItemsByPattern_ws(searchMode, pattern);
            }
            else
            {
                res = TcdGetItemsByPattern_db(searchMode, pattern);
            }

            // Read-only marks come first, so the merge inside ProcessRelations cannot overwrite
            // key columns; then filters and the master/detail relation are added.
            this.SetReadOnlyColumns(res);
            this.ProcessRelations(res);

            return res;
        }

        private DataSet TcdGetItemsByPattern_db(string searchMode, string pattern)
        {
            // The command name comes from a setting, with cat_GetMatchingItems02 as default.
            string commandName = Settings.Default.GetSetting("DirectSearch.CommandName", "cat_GetMatchingItems02");
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["SearchMode"] = searchMode;
            args["Pattern"] = pattern;
            string nextCommands = Settings.Default.GetSetting("GetItems.NextCommands", "");
            // NextCommands is only sent when the setting has a value; ObjectNames is always
            // "Item|ItemDetail".
            if (!string.IsNullOrEmpty(nextCommands))
            {
                args["NextCommands"] = nextCommands;
            }
            args["ObjectNames"] = "Item|ItemDetail";
            var res = this.ExecuteGetData(this._storage, commandName, args);

            return res;
        }

        private DataSet TcdGetItemsByPattern_ws(string searchMode, string pattern)
        {
            string ftpattern = "";
            // Full-text searches move the text into ftpattern as Base64Url and clear pattern. For
            // example, "ab" is sent as ftpattern "YWI", which needs no further escaping. Other
            // modes send the escaped pattern and an empty ftpattern.
            if (searchMode.ToLowerInvariant() == "fulltext")
            {
                ftpattern = Base64UrlEncoder.Encode(pattern); // wegen urlencoding
                pattern = "";
            }

            TcdWsSettings st = Settings.Default.TcdWsSettings;

            string url = $"{st.LegacyUrl}/{st.AppName}/tcdsearch?pattern={Uri.EscapeDataString(pattern)}&search_mode={searchMode}&ftpattern={ftpattern}&session={SessionInfo.SessionGuid}";

            try
            {
                // The same "{}" to "null" replacement is applied as for single articles; nothing
                // is cached here.
                DataSet ds = JsonConvert.DeserializeObject<JDataSet>(_tcdWsClient.GetStringAsync(url).Result.Replace("{}", "null")).ToDataSet();
                return ds;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public DataSet TcdGetItemsByCar(string searchMode, int modelTypeId, string searchNodeId)
        {
            TcdWsSettings st = Settings.Default.TcdWsSettings;

            DataSet res = null;
            if (st.IsActive)
            {
                res = TcdGetItemsByCar_ws(searchMode, modelTypeId, searchNodeId);
            }
            else
            {
                res = TcdGetItemsByCar_db(searchMode, modelTypeId, searchNodeId);
            }

            // Same post-processing order as TcdGetItemsByPattern.
            this.SetReadOnlyColumns(res);
            this.ProcessRelations(res);

            return res;
        }

        private DataSet TcdGetItemsByCar_db(string searchMode, int modelTypeId, string searchNodeId)
        {
            string commandName = Settings.Default.GetSetting("AppSearch.CommandName", "cat_appsearch3_getitems");
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["SearchMode"] = searchMode;
            // TreeType is always sent empty on this path.
            args["TreeType"] = "";
            args["ModelTypeId"] = modelTypeId;
            args["SearchNodeId"] = searchNodeId;
            string nextCommands = Settings.Default.GetSetting("GetItems.NextCommands", "");
            if (!string.IsNullOrEmpty(nextCommands))
            {
                args["NextCommands"] = nextCommands;
            }
            args["ObjectNames"] = "Item|ItemDetail";
            var res = this.ExecuteGetData(this._storage, commandName, args);

            return res;
        }

        private DataSet TcdGetItemsByCar_ws(string searchMode, int modelTypeId, string searchNodeId)
        {
            string genarts = "";
            string nid = searchNodeId;

            // A node id with the "g:" prefix carries the rest as genarts and sends node id "0".
            // For example, "g:42" gives genarts "42" and nodeid 0; other ids go as nodeid with
            // empty genarts.
            if (searchNodeId.StartsWith("g:"))
            {
                genarts = searchNodeId.Substring("g:".Length);
                nid = "0";
            }

            TcdWsSettings st = Settings.Default.TcdWsSettings;

            string url = $"{st.LegacyUrl}/{st.AppName}/tcdsearch?typid={modelTypeId}&nodeid={nid}&genarts={genarts}&search_mode={searchMode}&session={SessionInfo.SessionGuid}";

            try
            {
                DataSet ds = JsonConvert.DeserializeObject<JDataSet>(_tcdWsClient.GetStringAsync(url).Result.Replace("{}", "null")).ToDataSet();
                return ds;
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        /// <summary>
        /// generik - für erweiterte apis - die noch kommen werden, später
        /// z.b. tcd gen art js handling - usw
        /// </summary>
        /// <param name="command"></param>
        /// <param name="sessionValues"></param>
        /// <returns></returns>
        public DataSet GetItemsGeneric(string command, Dictionary<string, object> sessionValues)
        {
            string commandName = command;
            // The caller's values are copied into a case-insensitive dictionary; two keys
            // differing only in case make the constructor throw ArgumentException.
            Dictionary<string, object> args = new Dictionary<string, object>(sessionValues, StringComparer.InvariantCultureIgnoreCase);
            string nextCommands = Settings.Default.GetSetting("GetItems.NextCommands", "");
            if (!string.IsNullOrEmpty(nextCommands))
            {
                // NextCommands and ObjectNames are set after the copy, so they override any caller
                // values with those names.
                args["NextCommands"] = nextCommands;
            }
            args["ObjectNames"] = "Item|ItemDetail";
            var res = this.ExecuteGetData(this._storage, commandName, args);

            this.SetReadOnlyColumns(res);
            this.ProcessRelations(res);

            return res;
        }

        private void ProcessFilters(DataSet ds)
        {
            // Needs at least two tables and some master rows. Master rows must have int DetailId
            // and a Brand column, and table 1 holds filter rows with DetailId and the filter text
            // in column 1.
            if (ds == null || ds.Tables.Count < 2) return;
            if (ds.Tables[0].Rows.Count == 0) return;

            var master = ds.Tables[0];
            var filters = ds.Tables[1];

            List<LookupObject> lst = new List<LookupObject>();
            Dictionary<int, string> dict = new Dictionary<int, string>();
            Dictionary<string, int> dictIds = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            foreach (DataRow row in master.Rows)
            {
                int detailId = (int)row["DetailId"];
                dict[detailId] = "|"; // Default, wird immer benötigt, wenn keine Filter-Zuordnung gefunden, um Fehlerwert zu erkennen

                int idx = -1;
                // Every master row contributes its brand as the key "Brand:<value>". Keys get
                // codes 0, 1, 2 and so on in first-seen order, ignoring case.
                string key = string.Format("Brand:{0}", row["Brand"]);
                if (!dictIds.ContainsKey(key))
                {
                    idx = dictIds.Count; // next code
                    dictIds.Add(key, idx);
                    lst.Add(new LookupObject(idx.ToString(), key));
                }
                else {
                    idx = dictIds[key];
                }

                // Codes are appended with "|" separators. For example, detail 7 with brand code 0
                // and filter codes 3 and 5 ends as "|0|3|5|".
                dict[detailId] = dict[detailId] + idx.ToString() + "|";
            }

            foreach (DataRow row in filters.Rows)
            {
                // Each filter row's DetailId must already be in dict from the master loop;
                // otherwise reading dict[detailId] throws KeyNotFoundException.
                int detailId = (int)row["DetailId"];

                int idx = -1;
                string key = row[1].ToString();
                if (!dictIds.ContainsKey(key))
                {
                    idx = dictIds.Count; // next code
                    dictIds.Add(key, idx);
                    lst.Add(new LookupObject(idx.ToString(), key));
                }
                else
                {
                    idx = dictIds[key];
                }

                dict[detailId] = dict[detailId] + idx.ToString() + "|";
            }

            // attach master table - add col - items/specs...
            master.Columns.Add("FilterIds", typeof(string));
            foreach (DataRow row in master.Rows)
            {
                int detailId = (int)row["DetailId"];
                // Every master DetailId was added in the first loop, so each master row receives
                // its code string.
                if (dict.ContainsKey(detailId))
                {
                    row["FilterIds"] = dict[detailId];
                }
            }

            // make lookup datatable - push to ds Tables
            var tbl = new DataTable();
            tbl.Columns.Add("Id", typeof(string));
            tbl.Columns.Add("PropName", typeof(string));
            tbl.Columns.Add("PropValue", typeof(string));
            foreach (LookupObject e in lst)
            {
                // Bold tags are stripped before splitting.
                e.Description = e.Description.Replace("<b>", "").Replace("</b>", "");
                if (e.Description.Contains(":"))
                {
                    // The text is split at the first colon. For example, "Brand:Foo" gives
                    // PropName "Brand" and PropValue "Foo"; text without a colon gets an empty
                    // PropName.
                    int i = e.Description.IndexOf(":");
                    tbl.Rows.Add(new object[] { e.Code, e.Description.Substring(0, i).Trim(), e.Description.Substring(i + 1).Trim() });
                }
                else
                {
                    tbl.Rows.Add(new object[] { e.Code, "", e.Description });
                }
            }

            tbl.TableName = "Filters";
            // Added as a new last table named "Filters", after the relation-free check in
            // ProcessRelations runs on it.
            ds.Tables.Add(tbl);
        }

        public void SetReadOnlyColumns(DataSet ds)
        {
            // Each table is processed; a null DataSet throws on ds.Tables.
            foreach (DataTable tbl in ds.Tables)
            {
                this.SetReadOnlyColumns(tbl);
            }
        }

        public void SetReadOnlyColumns(DataTable tbl)
        {
            // These five key columns become read-only wherever present. Later assignments to them
            // on existing rows throw ReadOnlyException, which MergeItemData avoids by checking
            // ReadOnly.
            string[] columns = new string[] { "aa", "DetailId", "ItemCode", "ItemId", "Id" };
            foreach (string s in columns)
            {
                if (tbl.Columns.Contains(s))
                {
                    tbl.Columns[s].ReadOnly = true;
                }
            }
        }

        // Spezialkatalog
        public DataSet SpecialCatalog_GetItems(string nodeCode)
        {
            string commandName = "cat_SpecialCatalog_GetItems";
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["NodeCode"] = nodeCode;
            var res = this.ExecuteGetData("", commandName, args);
            // The relation is only added for exactly two tables with DetailId in the first; with
            // constraints on, mismatched detail rows make Add throw.
            if (res.Tables.Count == 2) // Master-Detail
            {
                if (res.Tables[0].Columns.Contains("DetailId"))
                {
                    res.Relations.Add("Detail", res.Tables[0].Columns["DetailId"], res.Tables[1].Columns["DetailId"], true);
                }
            }
            return res;
        }

        // Warenkorb

        public DataTable ShoppingCart_GetItems()
        {
            // The command depends on whether the web service mode is active; both go through
            // GetData on the wrapper storage.
            string commandName = Settings.Default.TcdWsSettings.IsActive ? "tcdws_ShoppingCart_GetLines" : "cat_ShoppingCart_GetLines";
            DataSet res = this.GetData(commandName);
            this.SetReadOnlyColumns(res);
            var tbl = res.Tables[0];
            // LineValue becomes computed. When AddToOrder is true it is QtyInCart *
            // OperatorNetPrice, falling back to QtyInCart * NetPrice when that is null, and
            // otherwise 0. For example, quantity 2 with no operator price and NetPrice 10 gives
            // 20. The result must already have a LineValue column.
            tbl.Columns["LineValue"].Expression = "Iif([AddToOrder]=True, ISNULL([QtyInCart]*[OperatorNetPrice], [QtyInCart]*[NetPrice]), 0)";
            return tbl;
        }

        public DataTable ShoppingCart_GetItem(string itemCode)
        {
            string commandName = "cat_ShoppingCart_GetLine";
            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "ItemCode", itemCode }
            };
            var res = this.ExecuteGetData(this.Storage, commandName, args).Tables[0];
            return res;
        }

        public int ShoppingCart_SetItem(string itemCode, int qty, bool addToOrder)
        {
            string commandName = "cat_ShoppingCart_SetLine";
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["ItemCode"] = itemCode; 
            args["Qty"] = qty;
            args["AddToOrder"] = addToOrder;

            try {
                // POST with a 5-second timeout; the scalar reply is parsed as an int.
                var sres = this.GetAppServerValueViaPost(this.Storage, commandName, args, 5);
                return int.Parse(sres);
            }
            catch (Exception ex)
            {
            }
            // Any failure, in the call or in parsing, ends here with -1.
            return -1;
        }

        public bool ShoppingCart_Clear()
        {
            string commandName = "cat_ShoppingCart_Clear";

            List<object> args = new List<object>();
            bool res = false;
            try
            {
                // An empty positional list sends only the two session values; any exception
                // becomes false.
                res = this.ExecuteAppServerMethod(commandName, args);
            }
            catch (Exception ex)
            {
                res = false;
            }

            return res;
        }



        public void MergeItemRealtimeInfos(DataTable dtItems, DataTable dtRealtime)
        {
            // A null realtime table leaves dtItems untouched.
            if (dtRealtime == null) { return; }

            // tbl schema merge
            foreach (DataColumn dc in dtRealtime.Columns)
            {
                if (!dtItems.Columns.Contains(dc.ColumnName))
                {
                    dtItems.Columns.Add(dc.ColumnName, dc.DataType);
                }
            }

            // For each realtime row only the first item row with the same ItemCode text is
            // updated, because of the break. This differs from MergeItemData, which updates every
            // matching item row.
            foreach (DataRow rowRealtime in dtRealtime.Rows)
            {
                string itemCode = rowRealtime["ItemCode"].ToString();
                foreach (DataRow rowItem in dtItems.Rows)
                {
                    if (rowItem["ItemCode"].ToString() == itemCode)
                    {
                        // row schema merge ()
                        foreach (DataColumn dc in dtRealtime.Columns)
                        {
                            // ItemCode itself is never copied, compared without regard to case.
                            if (dc.ColumnName.ToLowerInvariant() != "itemcode")
                            {
                                try
                                {
                                    // Per-cell failures, such as read-only columns or values that
                                    // do not fit the column type, are ignored and the remaining
                                    // columns are still copied.
                                    rowItem[dc.ColumnName] = rowRealtime[dc];
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                        break;
                    }

                }
            }
            // Accepting changes makes the merged values the rows' original values.
            dtItems.AcceptChanges();
        }

        #region "Image Caching"
        public string GetImagePath(Guid imageGuid)
        {
            // The file name is the GUID in its default hyphenated form plus ".jpg", directly under
            // the temp folder.
            return Path.Combine(picCacheRoot, imageGuid.ToString()) + ".jpg";
        }

        public byte[] GetImageBytes(Guid imageGuid)
        {
            string localPath = GetImagePath(imageGuid);

            // An existing file is returned as it is, without the validity check DownloadImage
            // applies.
            if (File.Exists(localPath))
            {
                return File.ReadAllBytes(localPath);
            }

            string baseUrl = Settings.Default.GetSetting("GetImage_Url");
            // The GetImage_Url setting is a format string whose {0} receives the GUID.
            string url = string.Format(baseUrl, imageGuid);

            WebClient Client = new WebClient();
            try
            {
                byte[] bytes = Client.DownloadData(url);
                // Only bytes that decode as an image are written to disk and returned. Invalid
                // data or any download failure leaves no file and ends with null.
                if (this.IsValidImage(bytes))
                {
                    File.WriteAllBytes(localPath, bytes);
                    return bytes;
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                Client.Dispose();
            }

            return null;
        }

        public void DownloadImage(Guid imageGuid)
        {
            string localPath = GetImagePath(imageGuid);

            if (File.Exists(localPath))
            {
                // A valid cached file means nothing to download; an undecodable one is deleted
                // first, ignoring deletion errors, and then fetched again.
                if (this.IsValidImage(localPath))
                {
                    return;
                }
                else
                {
                    try { File.Delete(localPath); }
                    catch { }
                }
            }

            string baseUrl = Settings.Default.GetSetting("GetImage_Url");
            string url = string.Format(baseUrl, imageGuid);

            WebClient Client = new WebClient();
            try
            {
                byte[] bytes = Client.DownloadData(url);
                // Bytes that do not decode are discarded, so a failed download leaves no file and
                // the next call tries again.
                if (this.IsValidImage(bytes))
                {
                    File.WriteAllBytes(localPath, bytes);
                }
            }
            catch (Exception ex)
            {
            }
            Client.Dispose();
        }

        private bool IsValidImage(string path)
        {
            try
            {
                // Decoding succeeds only for image formats GDI+ can read. Disposing releases the
                // file lock Image.FromFile holds, so the file can be deleted afterwards.
                using (var f = Image.FromFile(path))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private bool IsValidImage(byte[] imageBytes)
        {
            try
            {
                // A null array makes the MemoryStream constructor throw, which is caught like any
                // decoding error and gives false.
                using (var ms = new MemoryStream(imageBytes))
                {
                    using (Image image = Image.FromStream(ms))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion
        #endregion
    }
}
