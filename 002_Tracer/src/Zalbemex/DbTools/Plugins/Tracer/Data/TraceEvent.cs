namespace Zalbemex.DbTools.Plugins.Tracer.Data
{
    /// <summary>
    /// One traceable server event: its display name, its server event number, a version flag and
    /// the data column numbers recorded for it.
    /// </summary>
    class TraceEvent
    {
        private string _name;
        private int _id;
        private bool _versionFlag;
        private int[] _columns;

        public TraceEvent(string name, int id, bool versionFlag, int[] columns)
        {
            _name = name;
            _id = id;
            _versionFlag = versionFlag;
            _columns = columns;
        }

        public string Name
        {
            get { return _name; }
        }

        public int Id
        {
            get { return _id; }
        }
    }
}
