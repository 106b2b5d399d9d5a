/*
 * Talks to a node server over HTTP through a RestSharp client that Init builds from the node
 * server IP and port in Config. Init must run first, because the other three methods all use that
 * client. GetNodeUUID tries each Ethernet adapter's MAC address against the server and returns the
 * first one accepted. SetDeeplink registers the node's deeplink ID and password with a PUT, and
 * NotifyDeeplinkConnect reports a connection-state change with a POST. Every response must pass
 * the same checks (success status, expected content type, JSON object whose result field is 0);
 * failures are logged and returned as an empty string or false rather than thrown.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using RestSharp;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Serilog;

namespace BeltaTia
{
    internal class Baremetal
    {
        /// <summary>
        /// Null until Init succeeds; a call made before then fails inside the callers' try blocks
        /// and ends as a logged error.
        /// </summary>
        private RestClient _client;

        public void Init()
        {
            try
            {
                // Init is the only method here that throws: an empty IP or a port of 0 or below
                // stops it before any client is built.
                if (string.IsNullOrEmpty(Config.Instance.NodeServerIP) || Config.Instance.NodeServerPort <= 0)
                    throw new Exception(string.Format(az.bk.h(), Config.Instance.NodeServerIP, Config.Instance.NodeServerPort));

                // The base URL comes from the IP and port, and every request below adds only a
                // path relative to it.
                RestClientOptions options = new RestClientOptions(string.Format(az.bk.I(), Config.Instance.NodeServerIP, Config.Instance.NodeServerPort));
                _client = new RestClient(options);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<string> GetNodeUUID()
        {
            try
            {
                // Only Ethernet interfaces are tried, in the order Utils.GetIPAddress lists them;
                // an empty list falls through to the empty-string result.
                List<Utils.IP4Addr> nics = Utils.GetIPAddress(az.bk.aA(), NetworkInterfaceType.Ethernet);
                // This inner try lets a network error, bad JSON or bad field on one adapter be
                // logged and skipped, so the next adapter is still tried.
                foreach (var nic in nics) try
                {
                    CancellationTokenSource ct_source = new CancellationTokenSource();
                    // The adapter's MAC address is placed in the request path, so each attempt
                    // asks the server about one address.
                    var request = new RestRequest(string.Format(az.bk.aL(), nic.MACAddress), Method.Get);
                    RestResponse response = await _client.GetAsync(request, ct_source.Token);

                    // Both a success status and an exact content-type match are required; a
                    // successful status with any other content type is treated as a failure.
                    if (!response.IsSuccessStatusCode || response.ContentType != az.bk.al())
                    {
                        Logger.ERROR(string.Format(az.bk.aM(), response.StatusCode.ToString(), response.Content));
                        continue;
                    }

                    // JObject.Parse throws on a body that is not a JSON object, and the inner
                    // catch turns that into a skip to the next adapter.
                    JObject res_content = JObject.Parse(response.Content);
                    if (res_content == null || !res_content.ContainsKey(az.bk.am()))
                    {
                        Logger.ERROR(string.Format(az.bk.aN(), response.Content));
                        continue;
                    }

                    // A result value that cannot convert to int throws here and is also caught per
                    // adapter.
                    int code = res_content[az.bk.am()].ToObject<int>();
                    if (code != 0)
                    {
                        string err_msg = string.Empty;
                        if (res_content.ContainsKey(az.bk.an()))
                        {
                            err_msg = res_content[az.bk.an()].ToString();
                        }
                        Logger.ERROR(string.Format(az.bk.aO(), nic.MACAddress, code, err_msg));
                        continue;
                    }

                    Logger.INFO(string.Format(az.bk.ao(), nic.MACAddress));
                    // The first accepted MAC address is the node UUID; adapters after it are not
                    // queried.
                    return nic.MACAddress;
                }
                catch (Exception e)
                {
                    Logger.ERROR(string.Format(az.bk.aP(), e.Message, e.ToString()));
                }
            }
            catch (Exception e)
            {
                Logger.ERROR(string.Format(az.bk.aP(), e.Message, e.ToString()));
            }
            // Reached when the list is empty or every adapter was rejected or failed.
            return string.Empty;
        }
        /// <summary>
        /// Sends the node UUID and deeplink credentials as one compact JSON body; true only if the
        /// server answers with result 0.
        /// </summary>
        public async Task<bool> SetDeeplink(string node_uuid, string deeplink_id, string deeplink_pwd)
        {
            try
            {
                CancellationTokenSource ct_source = new CancellationTokenSource();
                var request = new RestRequest(az.bk.at(), Method.Put);
                request.AddHeader(az.bk.aQ(), az.bk.aq());

                // The anonymous type's property names become the JSON keys as written, so renaming
                // them changes what the server receives.
                JObject req_data = JObject.FromObject(new
                {
                    node_uuid = node_uuid,
                    deeplink_id = deeplink_id,
                    deeplink_password = deeplink_pwd
                });
                request.AddBody(req_data.ToString(Newtonsoft.Json.Formatting.None), ContentType.Json);
                RestResponse response = await _client.PutAsync(request, ct_source.Token);

                if (!response.IsSuccessStatusCode || response.ContentType != az.bk.al())
                {
                    Logger.ERROR(string.Format(az.bk.aU(), response.StatusCode.ToString(), response.Content));
                    return false;
                }

                JObject res_content = JObject.Parse(response.Content);
                if (res_content == null || !res_content.ContainsKey(az.bk.am()))
                {
                    Logger.ERROR(string.Format(az.bk.au(), response.Content));
                    return false;
                }

                int code = res_content[az.bk.am()].ToObject<int>();
                if (code != 0)
                {
                    string err_msg = string.Empty;
                    if (res_content.ContainsKey(az.bk.an()))
                    {
                        err_msg = res_content[az.bk.an()].ToString();
                    }
                    Logger.ERROR(string.Format(az.bk.aV(), code, err_msg));
                    return false;
                }

                // The password is masked in the log and only the IDs are written out.
                Logger.INFO(string.Format(az.bk.av(), node_uuid, deeplink_id, "******"));
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including a null client or unparsable body, is logged and the
                // method returns false.
                Logger.ERROR(az.bk.aW() + e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Reports a connect or disconnect between two deeplink IDs; the state is sent as its enum
        /// name, for example "CONNECTED".
        /// </summary>
        public async Task<bool> NotifyDeeplinkConnect(string server_deeplink_id, string client_deeplink_id, DeepLinkConnectState state)
        {
            try
            {
                CancellationTokenSource ct_source = new CancellationTokenSource();
                var request = new RestRequest(az.bk.ap(), Method.Post);
                request.AddHeader(az.bk.aQ(), az.bk.aq());

                JObject req_data = JObject.FromObject(new
                {
                    server_deeplink_id = server_deeplink_id,
                    client_deeplink_id = client_deeplink_id,
                    status = state.ToString()
                });
                // The body is serialised compactly and sent with the JSON content type.
                request.AddBody(req_data.ToString(Newtonsoft.Json.Formatting.None), ContentType.Json);
                RestResponse response = await _client.PostAsync(request, ct_source.Token);

                if (!response.IsSuccessStatusCode || response.ContentType != az.bk.al())
                {
                    Logger.ERROR(string.Format(az.bk.aR(), response.StatusCode.ToString(), response.Content));
                    return false;
                }

                JObject res_content = JObject.Parse(response.Content);
                if (res_content == null || !res_content.ContainsKey(az.bk.am()))
                {
                    Logger.ERROR(string.Format(az.bk.ar(), response.Content));
                    return false;
                }

                int code = res_content[az.bk.am()].ToObject<int>();
                if (code != 0)
                {
                    string err_msg = string.Empty;
                    if (res_content.ContainsKey(az.bk.an()))
                    {
                        err_msg = res_content[az.bk.an()].ToString();
                    }
                    Logger.ERROR(string.Format(az.bk.aS(), code, err_msg));
                    return false;
                }

                // Success is logged with both IDs and the state before returning true.
                Logger.INFO(string.Format(az.bk.@as(), server_deeplink_id, client_deeplink_id, state.ToString()));
                return true;
            }
            catch (Exception e)
            {
                Logger.ERROR(az.bk.aT() + e.ToString());
            }
            return false;
        }
    }
}
