using System.Windows.Forms;
using Zalbemex.DbTools.Common.AppSettings;

namespace Zalbemex.DbTools.Plugins.Tracer.AppSettings.Controls
{
    /// <summary>
    /// The plug-in's page in the host's settings dialog.
    /// </summary>
    public class LockLoggerSettingsCtrl : UserControl, ISettingsUserControl
    {
        public LockLoggerSettingsCtrl()
        {
            Name = "LockLoggerSettingsCtrl";
        }
    }
}
