using System;
using System.Windows.Forms;
using Zalbemex.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Plugins.Tracer;

// Does the DbTools host's part for the Tracer plug-in: registers the host's database service,
// makes a plugin through the factory and opens its "Trace Properties" dialog.
class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        ApplicationServices.RegisterService(typeof(IDatabaseServices), new DatabaseServices());

        IPluginFactory factory = new PluginFactory();
        IPlugin plugin = factory.CreatePluginInstance();
        Console.WriteLine("Opening " + factory.PluginName + ": " + plugin.DisplayName);
        plugin.ShowModal();
    }
}
