// Stand-in for the node server, the REST server that BeltaTia reports to.
// Usage: NodeServer.exe <ip> <port> <MAC> [<MAC> ...], the MACs of the nodes it knows, as BeltaTia sends them.
// It takes the three calls that BeltaTia makes, answers each with {"code": ..., "message": ...},
// and prints one line a request: what it stored or refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace NodeServer
{
    public class NodeServer
    {
        // MAC of each known node, with its DeepLink "<id> <password>" once stored.
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        // "<server id> <client id> <status>" of each connect state recorded.
        public readonly List<string> ConnectStates = new List<string>();
        private readonly HttpListener _listener = new HttpListener();

        public NodeServer(string ip, int port, IEnumerable<string> macs)
        {
            foreach (string mac in macs)
                Accounts[mac] = null;
            _listener.Prefixes.Add(string.Format("http://{0}:{1}/", ip, port));
        }

        public static void Main(string[] args)
        {
            new NodeServer(args[0], int.Parse(args[1]), args.Skip(2)).Start();
            Console.WriteLine("Node server at {0}:{1}, nodes: {2}", args[0], args[1], string.Join(" ", args.Skip(2)));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context = _listener.EndGetContext(result);
            _listener.BeginGetContext(OnRequest, null);

            string call = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
            JObject body = context.Request.HasEntityBody ? JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()) : null;
            string refusal = null;
            lock (Accounts)
            {
                if (call.StartsWith("GET /api/nodes/"))
                {
                    if (!Accounts.ContainsKey(call.Substring("GET /api/nodes/".Length)))
                        refusal = "unknown node";
                }
                else if (call == "PUT /api/nodes/deeplink")
                {
                    string mac = (string)body["node_uuid"];
                    if (!Accounts.ContainsKey(mac))
                        refusal = "unknown node";
                    else
                        Accounts[mac] = body["deeplink_id"] + " " + body["deeplink_password"];
                }
                else if (call == "POST /api/deeplink/connect")
                {
                    string server_id = (string)body["server_deeplink_id"];
                    if (!Accounts.Values.Any(account => account != null && account.Split(' ')[0] == server_id))
                        refusal = "no node holds that server id";
                    else
                        ConnectStates.Add(server_id + " " + body["client_deeplink_id"] + " " + body["status"]);
                }
                else
                    refusal = "no such call";
            }
            Console.WriteLine("{0} {1}: {2}", call, body == null ? string.Empty : body.ToString(Newtonsoft.Json.Formatting.None),
                refusal == null ? "ok" : "refused, " + refusal);

            byte[] answer = Encoding.UTF8.GetBytes(new JObject { ["code"] = refusal == null ? 0 : 1, ["message"] = refusal ?? "ok" }.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
