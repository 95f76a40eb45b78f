// Plain stand-in for the CAD host's documents, occurrences, property sets and reference keys
// (namespace Inventor). Whoever plays the host fills them; the library reads them back.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Inventor
{
    public class ComponentOccurrence
    {
        public ComponentDefinition Definition { get; set; } = new ComponentDefinition();
    }

    public class ComponentDefinition
    {
        public Document Document { get; set; }
    }

    public class Documents : List<Document>
    {
    }

    public class Document
    {
        public string FullFileName { get; set; } = "";
        public PropertySets PropertySets { get; } = new PropertySets();
        public ReferenceKeyManager ReferenceKeyManager { get; } = new ReferenceKeyManager();
    }

    public class PropertySets : List<PropertySet>
    {
    }

    public class PropertySet
    {
        public string Name { get; set; } = "";
        public string InternalName { get; set; } = "";
        public List<Property> Properties { get; } = new List<Property>();

        /// <summary>
        /// An id that is not in the set gives null in this stub, unlike Inventor, which throws.
        /// </summary>
        public Property get_ItemByPropId(int propId)
        {
            return Properties.FirstOrDefault(p => p.PropId == propId);
        }

        /// <summary>
        /// A name that is not in the set likewise gives null here, where Inventor throws.
        /// </summary>
        public Property get_Item(string name)
        {
            return Properties.FirstOrDefault(p => p.Name == name);
        }
    }

    public class Property
    {
        public int PropId { get; set; }
        public string Name { get; set; } = "";
        public object Value { get; set; }
    }

    public class Material
    {
        public string InternalName { get; set; } = "";
    }

    /// <summary>Turns key strings into key bytes and binds them to the objects registered for them.</summary>
    public class ReferenceKeyManager
    {
        public Dictionary<string, object> BoundObjects { get; } = new Dictionary<string, object>();

        public void StringToKey(string keyString, ref byte[] key)
        {
            key = Encoding.UTF8.GetBytes(keyString);
        }

        public object BindKeyToObject(ref byte[] key, int solutionNature, out object matchType)
        {
            matchType = null;
            return BoundObjects.TryGetValue(Encoding.UTF8.GetString(key), out object bound) ? bound : null;
        }
    }
}
