/*
 * Keeps named parameter values as an ordered list with a parallel lookup by name. LibParameters
 * stores items in CollectionBase's list and mirrors them in a HybridDictionary keyed by ParamName.
 * Its Add and Insert write the dictionary directly, while the CollectionBase hooks keep the
 * dictionary in step on removal, replacement and clearing, and reject any other item type.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Summary description for LibParameter.
    /// </summary>	
    public class LibParameter
    {
        private string m_strParamName;
        private string m_strParamValue;

        public LibParameter() : this(string.Empty, string.Empty)
        {
        }

        public LibParameter(string name) : this(name, string.Empty)
        {			
        }

        public LibParameter(string name, string value)
        {
            m_strParamName = name;
            m_strParamValue = value;        
        }

        public string ParamName { get { return m_strParamName; } set { m_strParamName = value; } }
        public string ParamValue { get { return m_strParamValue; } set { m_strParamValue = value; } }

    }

    /// <summary>
    /// Summary description for LibParameters.
    /// </summary>
    public class LibParameters : CollectionBase
    {
        /// <summary>
        /// Name index over the list. For duplicate names it holds the item most recently added,
        /// inserted or set, and renaming an item after adding it does not re-key the entry.
        /// </summary>
        private System.Collections.Specialized.HybridDictionary m_dictionary;
        public LibParameters()
        {
            m_dictionary = new System.Collections.Specialized.HybridDictionary();
        }

        [XmlIgnore]
        public LibParameter this[string param]
        {
            // Returns null when no item has that name.
            get
            {
                return (LibParameter)m_dictionary[param];
            }
        }

        [XmlIgnore]
        public LibParameter this[int index]
        {
            get
            {
                return (LibParameter)this.List[index];
            }
            set
            {
                this.List[index] = value;
            }
        }

        public int Add(LibParameter value)
        {
            // Adding a second item with an existing name keeps both items in the list but points
            // the name at the new one.
            m_dictionary[value.ParamName] = value;
            return (List.Add(value));
        }

        public int IndexOf(LibParameter value)
        {
            return (List.IndexOf(value));
        }

        public void Insert(int index, LibParameter value)
        {
            m_dictionary[value.ParamName] = value;
            List.Insert(index, value);
        }

        public void Remove(LibParameter value)
        {
            // List.Remove also runs OnRemove, which drops the name again. The name entry is
            // cleared even if another item in the list still shares that name.
            m_dictionary.Remove(value.ParamName);
            List.Remove(value);
        }

        public bool Contains(LibParameter value)
        {
            // If value is not of type LibParameter, this will return false.
            return (List.Contains(value));
        }

        protected override void OnInsert(int index, object value)
        {
            // The exact-type comparison rejects subclasses of LibParameter as well as unrelated
            // objects.
            if (value.GetType() != System.Type.GetType("Connectivity.Library.Common.ContentCenter.Objects.LibParameter"))
                throw new ArgumentException("value must be of type LibParameter.", "value");
        }

        protected override void OnRemove(int index, object value)
        {
            if (value.GetType() != System.Type.GetType("Connectivity.Library.Common.ContentCenter.Objects.LibParameter"))
                throw new ArgumentException("value must be of type LibParameter.", "value");
            m_dictionary.Remove(((LibParameter)value).ParamName);
        }

        /// <summary>
        /// Replacing an item by index re-keys the dictionary: the old item's name is dropped and
        /// the new item's name points at the new item.
        /// </summary>
        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (newValue.GetType() != System.Type.GetType("Connectivity.Library.Common.ContentCenter.Objects.LibParameter"))
                throw new ArgumentException("newValue must be of type LibParameter.", "newValue");
            m_dictionary.Remove(((LibParameter)oldValue).ParamName);
            m_dictionary[((LibParameter)newValue).ParamName] = newValue;
        }

        protected override void OnClear()
        {
            m_dictionary.Clear();
        }

        /// <summary>
        /// CollectionBase calls this before inserts, removals and sets, so a wrong type is refused
        /// before the other hooks run.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if (value.GetType() != System.Type.GetType("Connectivity.Library.Common.ContentCenter.Objects.LibParameter"))
                throw new ArgumentException("value must be of type LibParameter.");
        }
    }
}
