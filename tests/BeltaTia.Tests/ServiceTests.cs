using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using Xunit;

namespace BeltaTia
{
    // Each test runs the program as its users do: mono-service, an INI beside the exe,
    // the node server stand-in, and a pipe client playing the DeepLink client.
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Reads eth0's MAC, so that aa:bb:cc:dd:ee:ff becomes AABBCCDDEEFF, the form that
        /// PhysicalAddress.ToString gives and that the node server is told to know.
        /// </summary>
        private static readonly string MAC = File.ReadAllText("/sys/class/net/eth0/address").Trim().Replace(":", "").ToUpper();
        private readonly string _dir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _name = "BeltaTiaTest" + Guid.NewGuid().ToString("N");
        private readonly int _port = new Random().Next(20000, 60000);
        private NodeServer.NodeServer _node_server;
        private Process _service;

        private void WriteIni(int notify)
        {
            // The relative log Directory resolves against the working directory _dir set below,
            // which is where Log looks.
            File.WriteAllText(Path.Combine(_dir, az.bk.B()), string.Format(
                "[DeepLink]\nPipeName={0}\nAuthID=agent\nAuthPassword=right\n[NodeServer]\nIP=127.0.0.1\nPort={1}\n[Agent]\nRemoteConnectNotify={2}\n[Log]\nDirectory={0}\n",
                _name, _port, notify));
        }

        private void Start(int notify, string known_mac)
        {
            _node_server = new NodeServer.NodeServer("127.0.0.1", _port, new[] { known_mac });
            _node_server.Start();
            WriteIni(notify);
            _service = Process.Start(new ProcessStartInfo("mono-service", string.Format("--debug -l:{0}.lock BeltaTia.exe", _name))
            {
                WorkingDirectory = _dir,
                UseShellExecute = false
            });
            // The named pipe appears as this socket file once the service has opened it, and a
            // send made before that could not connect.
            WaitFor(() => File.Exists("/tmp/CoreFxPipe_" + _name));
        }

        /// <summary>
        /// Sends the auth line, then one event, then closes, so the service drops this client and
        /// waits for the next.
        /// </summary>
        private void Send(string auth_password, string line)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", _name, PipeDirection.Out))
            {
                pipe.Connect(5000);
                using (StreamWriter writer = new StreamWriter(pipe))
                    writer.Write("agent " + auth_password + "\n" + line + "\n");
            }
        }

        private string Log()
        {
            string path = Path.Combine(_dir, _name, "BeltaTia.log");
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        private string Account()
        {
            // The node server changes its collections under the Accounts lock from listener
            // threads, and Single expects the one node that Start registered.
            lock (_node_server.Accounts)
                return _node_server.Accounts.Values.Single();
        }

        private string[] ConnectStates()
        {
            lock (_node_server.Accounts)
                return _node_server.ConnectStates.ToArray();
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times at 100 ms, about 20 s, and the final assert reports a timeout
            // as a failure.
            for (int tries = 0; tries < 200 && !condition(); tries++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        public void Dispose()
        {
            _service.Kill();
            // Removes the socket file so it does not outlive the killed service.
            File.Delete("/tmp/CoreFxPipe_" + _name);
        }

        [Fact]
        public void DeviceInfo_SetsTheNodesAccount_AndChangedReplacesIt()
        {
            Start(1, MAC);
            Send("right", "DeviceInfo 0 111 pw1");
            WaitFor(() => Account() == "111 pw1");
            // The password is expected to appear masked in the log.
            Assert.Contains(string.Format(az.bk.J(), "111", "******"), Log());

            Send("right", "DeviceInfoChanged 222 pw2");
            WaitFor(() => Account() == "222 pw2");
        }

        [Fact]
        public void WrongAuth_GetsNothingThrough()
        {
            Start(1, MAC);
            // The client with the wrong password is dropped with no event, and the accepted client
            // after it shows the pipe still serves.
            Send("wrong", "DeviceInfo 0 bad bad");
            Send("right", "DeviceInfo 0 111 pw1");
            WaitFor(() => Account() == "111 pw1");
            Assert.DoesNotContain("bad", Log());
        }

        [Fact]
        public void UnknownNode_StoresNothing_AndTheLogSaysWhy()
        {
            // The node server knows only another MAC, so it answers code 1 with the message
            // unknown node.
            Start(1, "000000000000");
            Send("right", "DeviceInfo 0 111 pw1");
            WaitFor(() => Log().Contains(string.Format(az.bk.aO(), MAC, 1, "unknown node")));
            Assert.Null(Account());
        }

        [Fact]
        public void RemoteControl_PostsConnectedThenDisconnected()
        {
            Start(1, MAC);
            Send("right", "DeviceInfo 0 111 pw1");
            WaitFor(() => Account() == "111 pw1");
            Send("right", "RemoteControlStarted 999");
            WaitFor(() => ConnectStates().Length == 1);
            Send("right", "RemoteControlStoped 999");
            WaitFor(() => ConnectStates().Length == 2);
            Assert.Equal(new[] { "111 999 CONNECTED", "111 999 DISCONNECTED" }, ConnectStates());
        }

        [Fact]
        public void NotifyOff_PostsNothing_UntilTheIniTurnsItOn()
        {
            Start(0, MAC);
            Send("right", "DeviceInfo 0 111 pw1");
            WaitFor(() => Account() == "111 pw1");
            Send("right", "RemoteControlStarted 998");
            WaitFor(() => Log().Contains(string.Format(az.bk.K(), "998")));

            // The start from 998 is only logged; after the INI turns notify on and a pause, only
            // 999 is posted.
            WriteIni(1);
            Thread.Sleep(1000);
            Send("right", "RemoteControlStarted 999");
            WaitFor(() => ConnectStates().Length > 0);
            Assert.Equal(new[] { "111 999 CONNECTED" }, ConnectStates());
        }
    }

    public class RuleTests
    {
        [Fact]
        public void GetPrivateProfile_IgnoresCase_AndFallsBackToTheDefault()
        {
            string ini_file_path = Path.GetTempFileName();
            File.WriteAllText(ini_file_path, "[DeepLink]\nPipeName = pipe\n[NodeServer]\nport=8080\n");

            // Section and key match case-insensitively and spaces around = are trimmed, while a
            // key in another section, a missing section and a missing file all give the default.
            Assert.Equal("pipe", Utils.GetPrivateProfile<string>("deeplink", "PIPENAME", "none", ini_file_path));
            Assert.Equal(8080, Utils.GetPrivateProfile<int>("NodeServer", "Port", 0, ini_file_path));
            Assert.Equal(0, Utils.GetPrivateProfile<int>("DeepLink", "Port", 0, ini_file_path));
            Assert.Equal("none", Utils.GetPrivateProfile<string>("Log", "PipeName", "none", ini_file_path));
            Assert.Equal("none", Utils.GetPrivateProfile<string>("DeepLink", "PipeName", "none", ini_file_path + ".missing"));
        }

        [Fact]
        public void Init_WithoutANodeServerAddress_Throws()
        {
            Exception e = Assert.Throws<Exception>(() => new Baremetal().Init());
            Assert.Equal(string.Format(az.bk.h(), string.Empty, 0), e.Message);
        }
    }
}
