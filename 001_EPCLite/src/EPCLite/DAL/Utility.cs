/*
 * Fetches a named settings table from an application server. Initialize must run first, because it
 * stores the server URL, storage name and user id that every request sends. GetSettings posts
 * these with the code as form fields, marks the request with a custom header, and decodes the
 * reply as a protobuf-serialized DataTable.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using ProtoBuf.Data;
using Newtonsoft.Json;

namespace EPCLite.DAL
{
    public class Utility
    {
        private static string _appServerUrl;
        private static string _storage;
        private static string _zgUserGuid;
        internal static void Initialize(string appServerUrl, string storage, string zgUserGuid)
        {
            _appServerUrl = appServerUrl;
            _storage = storage;
            _zgUserGuid = zgUserGuid;
        }

        public static DataTable GetSettings(string code)
        {
            // In debug mode each requested code is appended to a local text file.
            if (AppInfo.IsDebugMode)
            {
                // write debug commands to a specific file so i can check
                System.IO.File.AppendAllText(@"P:\temp\__epc_commands.txt", "settings:" + code + "\r\n");
            }

            var request = new WebClient();
            request.Headers.Add("zg-request-type", "settings-request");
            var parameters = new NameValueCollection();
            parameters.Add("st", _storage);
            parameters.Add("uid", _zgUserGuid);
            parameters.Add("f", code);
            byte[] response = new byte[] { };
            try
            {
                response = request.UploadValues(_appServerUrl, parameters);
            }
            catch (WebException ex)
            {
                throw ex;
            }
            finally
            {
                request.Dispose();
            }

            // A reply that cannot be decoded yields null instead of an exception, while network
            // failures still surface as WebException.
            try
            {
                return DataSerializer.DeserializeDataTable(new MemoryStream(response));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
