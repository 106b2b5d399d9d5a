// The table of the strings that Config, Baremetal and Deeplink use.
namespace az
{
    /// <summary>
    /// Each accessor returns one fixed string, and several are format strings whose placeholders
    /// are filled by string.Format, as the tests do with J, K, aO and h.
    /// </summary>
    internal static class bk
    {
        internal static string B() => "BeltaTia.ini";
        /// <summary>
        /// These are the section and key names of the INI: DeepLink holds PipeName, AuthID and
        /// AuthPassword, NodeServer holds IP and Port, Agent holds RemoteConnectNotify and
        /// SystemManagerPort, and Log holds Directory, matching the file the tests write.
        /// </summary>
        internal static string b() => "DeepLink";
        internal static string C() => "PipeName";
        internal static string c() => "AuthID";
        internal static string D() => "AuthPassword";
        internal static string d() => "NodeServer";
        internal static string E() => "IP";
        internal static string e() => "Port";
        internal static string F() => "Agent";
        internal static string f() => "RemoteConnectNotify";
        internal static string G() => "SystemManagerPort";
        internal static string g() => "Log";
        internal static string H() => "Directory";

        /// <summary>
        /// Filled with the IP and port; the rule test expects it with an empty IP and port 0.
        /// </summary>
        internal static string h() => "Node server address is not set: IP '{0}', port {1}";
        internal static string I() => "http://{0}:{1}";
        internal static string aA() => "eth";
        internal static string aL() => "api/nodes/{0}";
        internal static string at() => "api/nodes/deeplink";
        internal static string ap() => "api/deeplink/connect";
        internal static string al() => "application/json";
        internal static string am() => "code";
        internal static string an() => "message";
        internal static string aQ() => "Accept";
        internal static string aq() => "application/json; charset=utf-8";
        internal static string aM() => "GET node failed: {0} {1}";
        internal static string aU() => "PUT DeepLink account failed: {0} {1}";
        internal static string aR() => "POST connect state failed: {0} {1}";
        internal static string aN() => "GET node: no code in {0}";
        internal static string au() => "PUT DeepLink account: no code in {0}";
        internal static string ar() => "POST connect state: no code in {0}";
        internal static string aO() => "Node {0} refused: code {1}, {2}";
        internal static string aV() => "DeepLink account refused: code {0}, {1}";
        internal static string aS() => "Connect state refused: code {0}, {1}";
        internal static string ao() => "Node UUID: {0}";
        internal static string aP() => "GetNodeUUID failed: {0}\n{1}";
        internal static string av() => "DeepLink account of node {0} set: {1} / {2}";
        internal static string @as() => "Connect state sent: {0} <- {1} {2}";
        /// <summary>
        /// These two hold no placeholder and serve as prefixes.
        /// </summary>
        internal static string aW() => "SetDeeplink failed: ";
        internal static string aT() => "NotifyDeeplinkConnect failed: ";

        internal static string i() => "BeltaTia";
        internal static string J() => "DeepLink device info: {0} / {1}";
        internal static string j() => "DeepLink device info changed: {0} / {1}";
        internal static string K() => "Remote control started by {0}";
        internal static string k() => "Remote control stopped by {0}";
    }
}
