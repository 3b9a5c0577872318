namespace Zalbemex.DbTools.Common.AppSettings
{
    /// <summary>
    /// A settings page that a plug-in hands to the host's options dialog.
    /// </summary>
    public interface ISettingsUserControl
    {
    }
}
