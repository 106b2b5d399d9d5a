/*
 * Runs BeltaTia as a ServiceBase service: on start it loads the configuration, initialises
 * Baremetal, then opens the DeepLink pipe and forwards its two events to Baremetal's node server
 * calls.
 */
using System.ServiceProcess;

namespace BeltaTia
{
    internal class Program
    {
        static void Main()
        {
            ServiceBase.Run(new BeltaTiaService());
        }
    }

    internal class BeltaTiaService : ServiceBase
    {
        private Baremetal _baremetal;
        private Deeplink _deeplink;

        public BeltaTiaService()
        {
            ServiceName = "BeltaTia";
        }

        protected override void OnStart(string[] args)
        {
            Config.Instance.Load(true);

            _baremetal = new Baremetal();
            _baremetal.Init();

            _deeplink = new Deeplink();
            _deeplink.EVENT_SendDeeplinkAccount += OnSendDeeplinkAccount;
            _deeplink.EVENT_SendDeeplinkRemoteConnectStat += OnSendDeeplinkRemoteConnectStat;
            // A pipe that will not open is only logged, and the service keeps running without
            // DeepLink events.
            if (!_deeplink.Setup(Config.Instance.DeeplinkPipeName, Config.Instance.DeeplinkAuthID, Config.Instance.DeeplinkAuthPassword))
                Logger.ERROR(string.Format("DeepLink pipe '{0}' could not be opened", Config.Instance.DeeplinkPipeName));
        }

        private async void OnSendDeeplinkAccount(string id, string password)
        {
            // A null or empty node UUID skips storing the account.
            string node_uuid = await _baremetal.GetNodeUUID();
            if (!string.IsNullOrEmpty(node_uuid))
                await _baremetal.SetDeeplink(node_uuid, id, password);
        }

        private async void OnSendDeeplinkRemoteConnectStat(string server_id, string client_id, DeepLinkConnectState stat)
        {
            // The notify flag is read on each event, not once at start.
            if (Config.Instance.RemoteConnectNotify)
                await _baremetal.NotifyDeeplinkConnect(server_id, client_id, stat);
        }
    }
}
