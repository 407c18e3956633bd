// Stand-in for the medicines verification hub, which can't be had here: a small HTTP server that
// issues OAuth tokens (client credentials) and verifies and changes the state of the packs in
// packs.txt (gtin;serial;batch;expiry;state), kept in memory. Usage: Hub <url prefix> <client id> <client secret>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace Stubs
{
    public class Hub
    {
        readonly HttpListener listener = new HttpListener();
        readonly string clientId, clientSecret;
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly Dictionary<string, string[]> packs;

        public static void Main(string[] args)
        {
            new Hub(args[0], args[1], args[2]);
            Console.WriteLine("Hub stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public Hub(string prefix, string clientId, string clientSecret)
        {
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            packs = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "packs.txt"))
                .Select(line => line.Split(';'))
                .ToDictionary(p => p[0] + "/" + p[1]);
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() => { while (true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            var pack = Regex.Match(request.Url.AbsolutePath, "/product/gtin/([^/]+)/pack/([^/]+)$");
            if (request.Url.AbsolutePath.EndsWith("/token") && request.HttpMethod == "POST")
            {
                var form = HttpUtility.ParseQueryString(body);
                if (form["grant_type"] != "client_credentials" || form["client_id"] != clientId || form["client_secret"] != clientSecret)
                {
                    Send(context, 401, "");
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                Send(context, 200, "{\"access_token\":\"" + token + "\",\"token_type\":\"bearer\",\"expires_in\":3600}");
            }
            else if (!pack.Success)
            {
                Send(context, 404, "");
            }
            else if (!tokens.Contains((request.Headers["Authorization"] ?? "").Replace("Bearer ", "")))
            {
                SendPack(context, 401, "Unknown or missing bearer token", "", "");
            }
            else if (!packs.TryGetValue(pack.Groups[1].Value + "/" + pack.Groups[2].Value, out var p)
                || (request.QueryString["batch"] ?? p[2]) != p[2] || (request.QueryString["expiry"] ?? p[3]) != p[3])
            {
                SendPack(context, 404, "Pack not found", "", "", Guid.NewGuid().ToString("N"));
            }
            else if (request.HttpMethod == "GET")
            {
                SendPack(context, 200, "Pack verified", p[4], "");
            }
            else
            {
                string newState;
                try
                {
                    newState = JsonDocument.Parse(body).RootElement.GetProperty("state").GetString();
                }
                catch (Exception)
                {
                    SendPack(context, 400, "Body is not JSON with the new value", "", "");
                    return;
                }
                string warning = p[4] == newState ? "Pack is " + newState + " already" : "";
                p[4] = newState;
                SendPack(context, 200, warning == "" ? "Pack updated" : "Pack unchanged", newState, warning);
            }
        }

        static void SendPack(HttpListenerContext context, int status, string information, string state, string warning, string alertId = "")
        {
            Send(context, status, "{\"operationCode\":\"" + (HttpStatusCode)status + "\",\"information\":\"" + information
                + "\",\"state\":\"" + state + "\",\"warning\":\"" + warning + "\",\"alertId\":\"" + alertId + "\"}");
        }

        static void Send(HttpListenerContext context, int status, string json)
        {
            var data = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
