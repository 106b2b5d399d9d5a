/*
 * Holds the program's settings, read from an INI file in the entry assembly's folder, as a lazily
 * created singleton. Until Load runs, strings are empty and numbers and flags are zero or false.
 * Load reads every value once. With watching set, it also attaches a FileSystemWatcher whose
 * Changed handler rereads the file, so the properties can change while the program runs.
 */
using System;
using System.IO;


namespace BeltaTia
{
    internal class Config
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so racing first accesses still build exactly one
        /// Config.
        /// </summary>
        private static readonly Lazy<Config> m_instance = new Lazy<Config>(() => { return new Config(); });
        public static Config Instance
        {
            get
            {
                return m_instance.Value;
            }
        }

        private FileSystemWatcher _ini_file_watcher;
        private readonly string INI_FILE_NAME = az.bk.B();

        private string _log_dir;
        private string _deeplink_pipe_name;
        private string _deeplink_auth_id;
        private string _deeplink_auth_password;

        private string _node_server_ip;
        private int _node_server_port;

        private int _system_mgr_port;
        private bool _remote_connect_notify;

        public string LogPath { get { return _log_dir; } }
        public string DeeplinkPipeName { get { return _deeplink_pipe_name; } }
        public string DeeplinkAuthID { get { return _deeplink_auth_id; } }
        public string DeeplinkAuthPassword { get { return _deeplink_auth_password; } }

        public string NodeServerIP { get { return _node_server_ip; } }
        public int NodeServerPort { get { return _node_server_port; } }

        public int SystemManagerPort { get { return _system_mgr_port; } }
        public bool RemoteConnectNotify { get { return _remote_connect_notify; } }

        /// <summary>
        /// Private, so Instance is the only way to obtain a Config.
        /// </summary>
        private Config() 
        {
            _log_dir = string.Empty;
            _deeplink_pipe_name = string.Empty;
            _deeplink_auth_id = string.Empty;
            _deeplink_auth_password = string.Empty;
            _node_server_ip = string.Empty;
            _node_server_port = 0;
        }

        public void Load(bool watching = false)
        {
            try
            {
                // The file is looked up beside the executable rather than in the current working
                // directory.
                string path = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                string file =  Path.Combine(path, INI_FILE_NAME);

                ReadConfig(file);

                // Without watching, an earlier watcher is left running as it was.
                if(!watching)
                    return;

                // A second Load(true) replaces the old watcher, so OnChanged is not subscribed
                // twice.
                if (_ini_file_watcher != null)
                {
                    _ini_file_watcher.EnableRaisingEvents = false;
                    _ini_file_watcher.Dispose();
                    _ini_file_watcher = null;
                }
                _ini_file_watcher = new FileSystemWatcher(path);
                // Only size and last-write changes raise events, and the filter limits them to the
                // INI file.
                _ini_file_watcher.NotifyFilter = NotifyFilters.Size | NotifyFilters.LastWrite;
                _ini_file_watcher.Filter = INI_FILE_NAME;
                _ini_file_watcher.Changed += new FileSystemEventHandler(OnChanged);
                _ini_file_watcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void ReadConfig(string ini_file_path)
        {
            try
            {
                _deeplink_pipe_name = Utils.GetPrivateProfile<string>(az.bk.b(), az.bk.C(), string.Empty, ini_file_path);
                _deeplink_auth_id = Utils.GetPrivateProfile<string>(az.bk.b(), az.bk.c(), string.Empty, ini_file_path);
                _deeplink_auth_password = Utils.GetPrivateProfile<string>(az.bk.b(), az.bk.D(), string.Empty, ini_file_path);

                _node_server_ip = Utils.GetPrivateProfile<string>(az.bk.d(), az.bk.E(), string.Empty, ini_file_path);
                _node_server_port = Utils.GetPrivateProfile<int>(az.bk.d(), az.bk.e(), 0, ini_file_path);

                // Stored as an integer; Convert.ToBoolean makes any nonzero value true, so 1 gives
                // true and 0 gives false.
                _remote_connect_notify = Convert.ToBoolean(Utils.GetPrivateProfile<int>(az.bk.F(), az.bk.f(), 0, ini_file_path));
                _system_mgr_port = Utils.GetPrivateProfile<int>(az.bk.F(), az.bk.G(), 0, ini_file_path);

                _log_dir = Utils.GetPrivateProfile<string>(az.bk.g(), az.bk.H(), string.Empty, ini_file_path);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Runs on the watcher's thread and rereads the changed file from the path in the event.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            ReadConfig(e.FullPath);

        }
    }
}
