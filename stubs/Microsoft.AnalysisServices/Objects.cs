// Stand-in for AMO's database objects (Microsoft.AnalysisServices): databases, cubes and dimensions
// read from the stand-in server's XML file, with their collections.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.AnalysisServices
{
    public class NamedComponent
    {
        protected XmlElement _element;

        internal NamedComponent(XmlElement element)
        {
            _element = element;
        }

        /// <summary>
        /// ID, Name and Description have no setters here, unlike AMO, where they can be changed.
        /// </summary>
        public string ID
        {
            get { return _element.GetAttribute("ID"); }
        }

        public string Name
        {
            get { return _element.GetAttribute("Name"); }
        }

        public string Description
        {
            get { return _element.GetAttribute("Description"); }
        }

        public DateTime CreatedTimestamp
        {
            get { return _element.HasAttribute("CreatedTimestamp") ? XmlConvert.ToDateTime(_element.GetAttribute("CreatedTimestamp"), XmlDateTimeSerializationMode.Unspecified) : DateTime.MinValue; }
        }
    }

    public class Database : NamedComponent
    {
        internal Database(XmlElement element) : base(element) { }

        /// <summary>
        /// Each read builds a new collection from the XML, unlike AMO, which returns the same
        /// collection object every time.
        /// </summary>
        public NamedObjectCollection<Cube> Cubes
        {
            get
            {
                List<Cube> list = new List<Cube>();
                foreach (XmlElement e in _element.SelectNodes("Cube"))
                    list.Add(new Cube(e));
                return new NamedObjectCollection<Cube>(list);
            }
        }

        public NamedObjectCollection<Dimension> Dimensions
        {
            get
            {
                List<Dimension> list = new List<Dimension>();
                foreach (XmlElement e in _element.SelectNodes("Dimension"))
                    list.Add(new Dimension(e));
                return new NamedObjectCollection<Dimension>(list);
            }
        }
    }

    public class Cube : NamedComponent
    {
        internal Cube(XmlElement element) : base(element) { }

        public string StorageMode
        {
            get { return _element.GetAttribute("StorageMode"); }
        }
    }

    public class Dimension : NamedComponent
    {
        internal Dimension(XmlElement element) : base(element) { }
    }

    public class NamedObjectCollection<T> where T : NamedComponent
    {
        private List<T> _items;

        internal NamedObjectCollection(List<T> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
        }

        public T this[string id]
        {
            get
            {
                foreach (T item in _items)
                    if (item.ID == id)
                        return item;
                throw new ArgumentException("No object with ID '" + id + "'.");
            }
        }
    }
}
