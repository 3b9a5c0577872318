// Stand-in for the DbTools host's plug-in framework (Zalbemex.DbTools.Plugin.Framework): the base
// class, interfaces and service registry that a plug-in uses, with the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Plugin.Framework
{
    public enum PluginTypes
    {
        UtilityPlugin
    }

    public interface IPlugin
    {
        string DisplayName { get; }
        void ShowModal();
    }

    public interface IPluginFactory
    {
        string PluginName { get; }
        IPlugin CreatePluginInstance();
    }

    /// <summary>
    /// Base of every plug-in: its parameters, its host connection and the errors it collected.
    /// </summary>
    public abstract class PluginBase : IPlugin
    {
        private Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private List<Exception> _exceptions = new List<Exception>();
        private RecentConnection _connection;
        private IPluginFactory _pluginFactory;

        public Dictionary<string, object> Parameters
        {
            get { return _parameters; }
        }

        public List<Exception> Exceptions
        {
            get { return _exceptions; }
        }

        public RecentConnection Connection
        {
            get { return _connection; }
        }

        public IPluginFactory PluginFactory
        {
            get { return _pluginFactory; }
            set { _pluginFactory = value; }
        }

        /// <summary>
        /// Initializes the GUI of the plug-in.
        /// </summary>
        public abstract void Init();

        /// <summary>
        /// Takes the connection, lets the plug-in set up its database part, then initializes the GUI.
        /// </summary>
        public virtual void Init(RecentConnection connection)
        {
            _connection = connection;
            OnConnected();
            Init();
        }

        protected virtual void OnConnected()
        {
        }

        public abstract bool CanClose(bool confirm);
        public abstract bool Activated();
        public abstract Control GetServerInformationalPanel();
        public abstract Control GetWindow();
        public abstract PluginTypes PluginType { get; }
        public abstract void ShowModal();
        public abstract void DeinstallUI(bool showWarning, bool showErrors);

        public virtual string DisplayName
        {
            get { return GetType().Name; }
        }

        public virtual void Close()
        {
        }
    }
}
