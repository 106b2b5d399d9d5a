/*
 * Writes service messages to BeltaTia.log in the configured log directory through one Serilog
 * logger built on first use, so Config must be loaded before the first INFO or ERROR call.
 */
using System;
using System.IO;
using Serilog;

namespace BeltaTia
{
    internal static class Logger
    {
        private static readonly Lazy<ILogger> _log = new Lazy<ILogger>(() => new LoggerConfiguration()
            .WriteTo.File(Path.Combine(Config.Instance.LogPath, "BeltaTia.log"))
            .CreateLogger());

        public static void INFO(string message)
        {
            _log.Value.Information("{Message:l}", message);
        }

        public static void ERROR(string message)
        {
            _log.Value.Error("{Message:l}", message);
        }
    }
}
