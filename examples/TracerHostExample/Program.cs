using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Plugins.Tracer;

// Does the DbTools host's part for the Tracer plug-in: registers the host's database service,
// makes a plugin through the factory and opens its "Trace Properties" dialog. Given a server
// (TracerHostExample.exe server [-U user -P password]) it lists the traces installed there
// instead and reopens the first.
class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        ApplicationServices.RegisterService(typeof(IDatabaseServices), new DatabaseServices());

        PluginFactory factory = new PluginFactory();
        if (args.Length == 0)
        {
            IPlugin plugin = factory.CreatePluginInstance();
            Console.WriteLine("Opening " + factory.PluginName + ": " + plugin.DisplayName);
            plugin.ShowModal();
            return;
        }

        RecentConnection conn = new RecentConnection();
        conn.ServerName = args[0];
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            conn.AuthenticationMode = AuthenticationMode.Username;
            if (args[i] == "-U")
                conn.UserName = args[i + 1];
            else if (args[i] == "-P")
                conn.Password = args[i + 1];
        }

        List<IPlugin> plugins = factory.GetInstalledInstances(conn);
        Console.WriteLine(plugins.Count + " traces installed on " + conn.ServerName);
        foreach (Plugin plugin in plugins)
        {
            Console.Write(plugin.DisplayName + " (" + plugin.State + "), events:");
            if (plugin.Parameters.ContainsKey("EVENTS"))
                foreach (Plugin.EventInfo info in (List<Plugin.EventInfo>)plugin.Parameters["EVENTS"])
                    Console.Write(" " + info.EventId + "=" + info.ColumnId);
            Console.WriteLine();
        }
        if (plugins.Count > 0)
            plugins[0].ShowModal();
    }
}
