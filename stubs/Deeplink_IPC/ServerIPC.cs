// Stand-in for the IPC library of the DeepLink remote-desktop client, which no registry serves.
// It serves a local named pipe, one client after another. A client first sends "<auth id> <auth password>",
// then one event a line, its values split by spaces:
//   DeviceInfo <result code> <device id> <password>
//   DeviceInfoChanged <device id> <password>
//   RemoteControlStarted <device id>
//   RemoteControlStoped <device id>
// A client whose first line is not the right auth is dropped with no event.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Deeplink_IPC
{
    public class ServerIPC
    {
        public event Action<int, string, string> EVENT_DeviceInfo;
        public event Action<string, string> EVENT_DeviceInfoChanged;
        public event Action<string> EVENT_RemoteControlStarted;
        public event Action<string> EVENT_RemoteControlStoped;

        // security and client_name have no use in this stand-in and stay unused.
        public bool SetupLocalPIPE(string pipe_name, string auth_id, string auth_pwd, object security, string client_name)
        {
            NamedPipeServerStream pipe;
            try
            {
                pipe = new NamedPipeServerStream(pipe_name, PipeDirection.In);
            }
            catch (Exception)
            {
                return false;
            }
            new Thread(() => Serve(pipe, auth_id + " " + auth_pwd)) { IsBackground = true }.Start();
            return true;
        }

        private void Serve(NamedPipeServerStream pipe, string auth_line)
        {
            while (true)
            {
                pipe.WaitForConnection();
                StreamReader reader = new StreamReader(pipe);
                if (reader.ReadLine() == auth_line)
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        Raise(line.Split(' '));
                }
                pipe.Disconnect();
            }
        }

        private void Raise(string[] values)
        {
            switch (values[0])
            {
                case "DeviceInfo":
                    EVENT_DeviceInfo?.Invoke(int.Parse(values[1]), values[2], values[3]);
                    break;
                case "DeviceInfoChanged":
                    EVENT_DeviceInfoChanged?.Invoke(values[1], values[2]);
                    break;
                case "RemoteControlStarted":
                    EVENT_RemoteControlStarted?.Invoke(values[1]);
                    break;
                case "RemoteControlStoped":
                    EVENT_RemoteControlStoped?.Invoke(values[1]);
                    break;
            }
        }
    }
}
