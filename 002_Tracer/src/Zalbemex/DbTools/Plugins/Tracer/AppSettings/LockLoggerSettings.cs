using System.Configuration;

namespace Zalbemex.DbTools.Plugins.Tracer.AppSettings
{
    /// <summary>
    /// The plug-in's settings, kept by the host with its own application settings.
    /// </summary>
    public sealed class LockLoggerSettings : ApplicationSettingsBase
    {
        private static LockLoggerSettings _default = (LockLoggerSettings)Synchronized(new LockLoggerSettings());

        public static LockLoggerSettings Default
        {
            get { return _default; }
        }
    }
}
