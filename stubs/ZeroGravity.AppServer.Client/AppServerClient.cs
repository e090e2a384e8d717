// Stand-in for the app server's client library (the maker's own, not published): sends data
// requests to the app server over HTTP and reads its answers. Only the members the code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using ProtoBuf.Data;

namespace ZeroGravity.AppServer.Client
{
    public enum DataMethodType { DataSet, ScalarCommand, Command }

    public enum HttpVerb { GET, POST }

    public enum ClrType { Null, String, Byte, Boolean, Int16, Int32, Int64, Decimal, Double, DateTime, Guid }

    public class DataRequestParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public ClrType ClrType { get; set; }
    }

    public class DataRequestParameterColection : IEnumerable<DataRequestParameter>
    {
        readonly List<DataRequestParameter> _items = new List<DataRequestParameter>();

        public int Count => _items.Count;

        public void Add(string name, object value)
        {
            _items.Add(ToParameter(name, value));
        }

        public bool Contains(string name) => _items.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public void Remove(string name) => _items.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Positional parameters: the server binds them in order as $1, $2, ...</summary>
        public void FillWithValues(object[] values)
        {
            _items.Clear();
            for (int i = 0; i < values.Length; i++)
                Add("$" + (i + 1), values[i]);
        }

        static DataRequestParameter ToParameter(string name, object value)
        {
            var p = new DataRequestParameter { Name = name, Value = "" };
            switch (value)
            {
                case null:
                case DBNull _: p.ClrType = ClrType.Null; break;
                case byte[] b: p.ClrType = ClrType.Byte; p.Value = Convert.ToBase64String(b); break;
                case DateTime t: p.ClrType = ClrType.DateTime; p.Value = t.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture); break;
                case Guid g: p.ClrType = ClrType.Guid; p.Value = g.ToString(); break;
                default:
                    ClrType type;
                    p.ClrType = Enum.TryParse(value.GetType().Name, out type) ? type : ClrType.String;
                    p.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                    break;
            }
            return p;
        }

        public IEnumerator<DataRequestParameter> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public class DataRequest
    {
        public string Storage { get; set; }
        public string Method { get; set; }
        public DataMethodType MethodType { get; set; }
        public string CacheKey { get; set; }
        public int CacheDuration { get; set; }
        /// <summary>Seconds.</summary>
        public int Timeout { get; set; } = 30;
        public DataRequestParameterColection Parameters { get; } = new DataRequestParameterColection();
    }

    public class DataRequestProxy
    {
        readonly string _url;

        public DataRequestProxy(string url)
        {
            _url = url;
        }

        public DataSet GetDataSet(DataRequest request, HttpVerb verb = HttpVerb.GET)
        {
            request.MethodType = DataMethodType.DataSet;
            return DataSerializer.DeserializeDataSet(new MemoryStream(Send(request, verb)));
        }

        public DataSet GetDataSet(string storage, string method, object[] args, string cacheKey, int cacheDuration)
        {
            var request = new DataRequest { Storage = storage, Method = method, CacheKey = cacheKey, CacheDuration = cacheDuration };
            request.Parameters.FillWithValues(args);
            return GetDataSet(request);
        }

        public string GetValue(DataRequest request, HttpVerb verb = HttpVerb.GET)
        {
            request.MethodType = DataMethodType.ScalarCommand;
            return Encoding.UTF8.GetString(Send(request, verb));
        }

        public bool Execute(DataRequest request)
        {
            request.MethodType = DataMethodType.Command;
            Send(request, HttpVerb.POST);
            return true;
        }

        public bool Execute(string storage, string method, object[] args)
        {
            var request = new DataRequest { Storage = storage, Method = method };
            request.Parameters.FillWithValues(args);
            return Execute(request);
        }

        /// <summary>
        /// Fields: zg-st storage, zg-m method, zg-t method type, then per parameter "@name" with
        /// its value text and "~name" with its ClrType. A server error throws with its message.
        /// </summary>
        byte[] Send(DataRequest request, HttpVerb verb)
        {
            var form = new NameValueCollection
            {
                { "zg-st", request.Storage },
                { "zg-m", request.Method },
                { "zg-t", request.MethodType.ToString() }
            };
            foreach (var p in request.Parameters)
            {
                form.Add("@" + p.Name, p.Value);
                form.Add("~" + p.Name, p.ClrType.ToString());
            }
            var body = string.Join("&", form.AllKeys.Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(form[k])));

            var http = (HttpWebRequest)WebRequest.Create(verb == HttpVerb.GET ? _url + "?" + body : _url);
            http.Method = verb.ToString();
            http.Timeout = request.Timeout * 1000;
            http.Headers.Add("zg-request-type", "data-request");
            if (verb == HttpVerb.POST)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                http.ContentType = "application/x-www-form-urlencoded";
                using (var s = http.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            }
            try
            {
                using (var response = http.GetResponse())
                    return ReadAll(response);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (ex.Response)
                    throw new Exception(Encoding.UTF8.GetString(ReadAll(ex.Response)));
            }
        }

        static byte[] ReadAll(WebResponse response)
        {
            using (var ms = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(ms);
                return ms.ToArray();
            }
        }
    }

    public class FileRequestProxy
    {
        public FileRequestProxy(string url) { }
    }

    public static class ZgUserIdentity
    {
        /// <summary>The user's Guid, kept in a file under the application-data folder.</summary>
        public static Guid GetIdentity()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZeroGravity", "zguser.id");
            if (File.Exists(path)) return Guid.Parse(File.ReadAllText(path).Trim());
            var id = Guid.NewGuid();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, id.ToString());
            return id;
        }
    }
}
