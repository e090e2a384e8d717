// Stand-in for the app server (the maker's own, not to be had): answers settings and data
// requests of the client stub over HTTP, running the SQL files under commands/ on PostgreSQL.
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;
using EPCLite.DAL.TcdWs.Data;
using Npgsql;
using ProtoBuf.Data;

var port = Environment.GetEnvironmentVariable("APPSERVER_PORT") ?? "5080";
var connectionString = Environment.GetEnvironmentVariable("APPSERVER_DB")
    ?? "Host=127.0.0.1;Username=appserver;Password=appserver;Database=appserver";
var commandDir = Path.Combine(AppContext.BaseDirectory, "commands");
using var dataSource = NpgsqlDataSource.Create(connectionString);

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"listening on http://127.0.0.1:{port}/");
while (true)
{
    var context = listener.GetContext();
    ThreadPool.QueueUserWorkItem(_ => Handle(context));
}

void Handle(HttpListenerContext context)
{
    var response = context.Response;
    try
    {
        var body = Answer(context.Request);
        response.OutputStream.Write(body);
    }
    catch (Exception ex)
    {
        Console.WriteLine($"{context.Request.Url}: {ex.Message}");
        response.StatusCode = ex is FileNotFoundException ? 404 : 500;
        response.OutputStream.Write(Encoding.UTF8.GetBytes(ex is PostgresException pg ? pg.MessageText : ex.Message));
    }
    response.Close();
}

byte[] Answer(HttpListenerRequest request)
{
    var path = request.Url.AbsolutePath;
    if (path.StartsWith("/images/"))
        return Image(path.Substring("/images/".Length));
    var ws = Regex.Match(path, @"^/tcd(?:ws|legacy)/(\w+)/(articles/search|article-links|typ/(\d+)/nodelist|tcdsearch)$");
    if (ws.Success)
        return CatalogueService(ws.Groups[1].Value, ws.Groups[2].Value, ws.Groups[3].Value, request.QueryString);

    var form = request.QueryString;
    if (request.HttpMethod == "POST")
        form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());

    if (request.Headers["zg-request-type"] == "settings-request")
        return Protobuf(stream => DataSerializer.Serialize(stream, Query(form["st"], "select name, value from settings order by name", new()).Tables[0]));

    var method = form["zg-m"] ?? "";
    var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    foreach (var key in form.AllKeys.Where(k => k != null && k.StartsWith('@')))
        parameters[key.Substring(1).Replace("$", "_p")] = ToValue(form[key], form["~" + key.Substring(1)], request);

    var ds = Query(form["zg-st"], CommandSql(method), parameters);
    switch (form["zg-t"])
    {
        case "Command":
            return Encoding.UTF8.GetBytes("True");
        case "ScalarCommand":
            var value = ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0][0] : null;
            return Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
        default:
            var names = (parameters.GetValueOrDefault("ObjectNames") as string ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < names.Length && i < ds.Tables.Count; i++)
                ds.Tables[i].TableName = names[i];
            foreach (var next in (parameters.GetValueOrDefault("NextCommands") as string ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (var t in Query(form["zg-st"], CommandSql(next), parameters).Tables.Cast<DataTable>().ToList())
                {
                    t.DataSet.Tables.Remove(t);
                    t.TableName = ds.Tables.Contains(next) ? next + ds.Tables.Count : next;
                    ds.Tables.Add(t);
                }
            }
            return Protobuf(stream => DataSerializer.Serialize(stream, ds));
    }
}

// The catalogue web service: {url}/{app}/... answers the JSON that tcdws/<route>.sql builds in
// the app's schema; {legacy}/{app}/tcdsearch answers its tables as a JDataSet.
byte[] CatalogueService(string app, string route, string typId, NameValueCollection query)
{
    var parameters = query.AllKeys.Where(k => k != null).ToDictionary(k => k, k => (object)query[k], StringComparer.OrdinalIgnoreCase);
    parameters["typ_id"] = typId;
    if (!string.IsNullOrEmpty(query["ftpattern"]))
    {
        var b64 = query["ftpattern"].Replace('-', '+').Replace('_', '/');
        parameters["ftpattern"] = Encoding.UTF8.GetString(Convert.FromBase64String(b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=')));
    }
    var name = route.StartsWith("typ/") ? "nodelist" : route.Replace('/', '_').Replace('-', '_');
    var ds = Query(app, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tcdws", name + ".sql")), parameters);
    if (name != "tcdsearch")
        return Encoding.UTF8.GetBytes((string)ds.Tables[0].Rows[0][0]);
    ds.Tables[0].TableName = "Item";
    ds.Tables[1].TableName = "ItemDetail";
    return JsonSerializer.SerializeToUtf8Bytes(new JDataSet(ds));
}

// Blank placeholder JPEGs, one per image guid; an unknown guid is a 404.
byte[] Image(string name)
{
    var file = Path.Combine(AppContext.BaseDirectory, "images", name);
    if (!Regex.IsMatch(name, @"^[\w-]+\.jpg$") || !File.Exists(file))
        throw new FileNotFoundException("no image " + name);
    return File.ReadAllBytes(file);
}

byte[] Protobuf(Action<Stream> write)
{
    var ms = new MemoryStream();
    write(ms);
    return ms.ToArray();
}

string CommandSql(string method)
{
    if (!Regex.IsMatch(method, @"^\w+$"))
        throw new ArgumentException("invalid command name");
    var path = Path.Combine(commandDir, method.ToLowerInvariant() + ".sql");
    if (!File.Exists(path))
        throw new ArgumentException("unknown command " + method);
    return File.ReadAllText(path);
}

object ToValue(string text, string type, HttpListenerRequest request)
{
    if (text == "{REMOTE_ADDR}")
        return request.RemoteEndPoint.Address.ToString();
    var inv = CultureInfo.InvariantCulture;
    return type switch
    {
        "Null" => DBNull.Value,
        "Byte" => Convert.FromBase64String(text),
        "Boolean" => bool.Parse(text),
        "Int16" => short.Parse(text, inv),
        "Int32" => int.Parse(text, inv),
        "Int64" => long.Parse(text, inv),
        "Decimal" => decimal.Parse(text, inv),
        "Double" => double.Parse(text, inv),
        "DateTime" => DateTime.Parse(text, inv, DateTimeStyles.None),
        "Guid" => Guid.Parse(text),
        _ => text
    };
}

// Runs the SQL in the storage's schema. Positional parameters ($1, $2, ... sent as "$1", kept
// as "_p1") and named ones (@Name) are both bound by name; a parameter the SQL names and the call leaves out is NULL.
DataSet Query(string storage, string sql, Dictionary<string, object> parameters)
{
    using var conn = dataSource.OpenConnection();
    using (var check = new NpgsqlCommand("select set_config('search_path', nspname, false) from pg_namespace where nspname = @s", conn))
    {
        check.Parameters.AddWithValue("s", storage ?? "");
        if (check.ExecuteScalar() == null)
            throw new ArgumentException("unknown storage " + storage);
    }
    sql = Regex.Replace(sql, @"\$(\d+)\b", "@_p$1");
    using var cmd = new NpgsqlCommand(sql, conn);
    foreach (Match m in Regex.Matches(sql, @"(?<![@\w:])@(\w+)"))
    {
        var name = m.Groups[1].Value;
        if (!cmd.Parameters.Contains(name))
            cmd.Parameters.Add(new NpgsqlParameter(name, parameters.GetValueOrDefault(name) ?? DBNull.Value));
    }
    var ds = new DataSet();
    using var reader = cmd.ExecuteReader();
    do
    {
        if (reader.FieldCount == 0) continue;
        var table = new DataTable(ds.Tables.Count == 0 ? "Table" : "Table" + ds.Tables.Count);
        for (int i = 0; i < reader.FieldCount; i++)
            table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
        while (reader.Read())
        {
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            table.Rows.Add(values);
        }
        ds.Tables.Add(table);
    } while (reader.NextResult());
    return ds;
}
