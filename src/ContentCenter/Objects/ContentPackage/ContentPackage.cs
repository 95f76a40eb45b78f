/*
 * Defines the XML-serializable model of a library package: a root Package holding objects and
 * relations between objects, where each object holds its own typed entries. Package round-trips
 * through XmlSerializer. LoadXml builds a Package from a string or a node, and SaveToXml writes
 * the current instance into a new XmlDocument. Each collection is stored in an ArrayList and
 * exposed as a typed array, which is the form the serializer reads and replaces. The Add methods
 * create a child, append it and return it, so callers fill it in place.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;


namespace Connectivity.Library.Common.ContentCenter.Objects.ContentPackage
{
	[XmlType(Namespace="urn:schemas-autodesk-com:library-package")]
	public class ObjectRelation
	{
		private const string ATTRIBUTE_NAME = "name";
		private const string ATTRIBUTE_NAMESPACE = "namespace";
		private const string ATTRIBUTE_OBJECT_A = "object-a";
		private const string ATTRIBUTE_OBJECT_B = "object-b";
		
		public ObjectRelation()
		{
		}
		
		#region Properties

		private string m_name;
		/// <summary>
		/// Qualified form writes the attribute with the package namespace prefix, so a reader must
		/// match both the name and the namespace.
		/// </summary>
		[XmlAttribute(ATTRIBUTE_NAME, Form=XmlSchemaForm.Qualified)]
		public string RelationName
		{
			get{ return m_name; }
			set{ m_name = value; }
		}

		private string m_namespace;
		[XmlAttribute(ATTRIBUTE_NAMESPACE, Form=XmlSchemaForm.Qualified)]
		public string RelationNamespace
		{
			get{ return m_namespace; }
			set{ m_namespace = value; }
		}

		private string m_objectA;
		[XmlAttribute(ATTRIBUTE_OBJECT_A, Form=XmlSchemaForm.Qualified)]
		public string Object_A
		{
			get{ return m_objectA; }
			set{ m_objectA = value; }
		}

		private string m_objectB;
		[XmlAttribute(ATTRIBUTE_OBJECT_B, Form=XmlSchemaForm.Qualified)]
		public string Object_B
		{
			get{ return m_objectB; }
			set{ m_objectB = value; }
		}
		#endregion
	}

	/// <summary>
	/// The Guid and ClassInterface(None) expose the class to COM only through its interfaces, such
	/// as IPackage. XmlRoot fixes the root element as package in this namespace.
	/// </summary>
	[Guid("C1795605-025D-43f1-8275-97F1681EA846"),
	ClassInterface(ClassInterfaceType.None),
	XmlType(Namespace="urn:schemas-autodesk-com:library-package"),
	XmlRoot("package",Namespace="urn:schemas-autodesk-com:library-package",IsNullable = false)]
	public class Package : IPackage
	{
		public static string LIBRARY_PACKAGE_PREFIX = "lp";
		public static string LIBRARY_PACKAGE_NAMESPACE = "urn:schemas-autodesk-com:library-package";

		public static string LIBRARY_ELEMENT_PACKAGE = "package";
		public static string LIBRARY_ELEMENT_OBJECT = "object";

		public static string LIBRARY_ELEMENT_RELATION = "relation";
	
		public static string LIBRARY_ELEMENT_TYPE = "type";
		public static string LIBRARY_ELEMENT_PACKET = "packet";
		public static string LIBRARY_ELEMENT_DATA = "data";
		public static string LIBRARY_ELEMENT_RESOURCES = "resources";
		public static string LIBRARY_SCHEMA_URI = "http://www.autodesk.com/msd/plm/schema/library";


		public Package()
		{

		}

		[XmlIgnore]
		private static XmlSerializer Serializer
		{
			get
			{
				// A new serializer is built on every access; the XmlSerializer(Type) constructor
				// caches its generated code per type, so only the first build is costly.
				return new XmlSerializer(typeof(Package));
			}
		}

		public static Package LoadXml(XmlNode xmlNode)
		{
			// The node is turned back into text and reparsed, so the node itself must be the
			// package element.
			return LoadXml(xmlNode.OuterXml);
		}

		public static Package LoadXml(string strXml) 
		{
			StringReader _StringReader = new StringReader(strXml);
			try
			{
				// Any failure, including malformed text or a different root element, is swallowed,
				// and null is returned below, so callers must check for null.
				return (Package)Serializer.Deserialize(_StringReader);
			}
			catch(Exception)
			{
			
			}
			finally
			{
				_StringReader.Close();
			}

			return null;
		}

		public XmlDocument SaveToXml()
		{
			StringWriter writer = new StringWriter();
			try
			{
				Serializer.Serialize(writer, this);		
				XmlDocument xmlPackage = new XmlDocument();
				// Serializing to text and reparsing gives a document that does not share nodes
				// with this instance.
				xmlPackage.LoadXml(writer.ToString());
				return xmlPackage;
			}
			catch (Exception)
			{

			}  
			finally
			{
				writer.Close();
			}

			return null;
		}

	
		private ArrayList m_objects = new ArrayList();

		[XmlElement("object")]
		public PackageObject[] Objects
		{
			get
			{
				// Each call builds a new array, so replacing an array slot does not change the
				// package, but the PackageObject instances in it are shared.
				return (PackageObject[]) m_objects.ToArray(typeof(PackageObject));
			}
			set
			{
				// Unlike Relations, a null value is not mapped to an empty list; the ArrayList
				// constructor throws on null.
				m_objects = new ArrayList(value);
			}
		}

		private ArrayList m_relations = new ArrayList();

		[XmlElement("relation")]
		public ObjectRelation[] Relations
		{
			get
			{
				return (ObjectRelation[]) m_relations.ToArray(typeof(ObjectRelation));
			}
			set
			{
				// A null value becomes an empty list, so the getter never returns null.
				m_relations = (value != null ) ? new ArrayList(value) : new ArrayList();
		
			}
		}

		public void InitializeNewPackage()
		{
		
		}

		public PackageObject AddObject()
		{
			PackageObject newObject = new PackageObject();
			m_objects.Add(newObject);
			return newObject;
		}
		
		public ObjectRelation AddObjectRelation()
		{
			ObjectRelation newObjectRelation = new ObjectRelation();
			m_relations.Add(newObjectRelation);
			return newObjectRelation;
		}

		#region IPackage Implementation

		public IPackageObject AddPackageObject()
		{
			return AddObject();
		}

		#endregion
	}

	[XmlType(Namespace="urn:schemas-autodesk-com:library-package")]
	public class PackageObject : IPackageObject
	{
		private const string ATTRIBUTE_OBJECT_ID = "object-id";

	
		public PackageObject()
		{
		}
		
		#region Properties

		private string m_objectId = null;
		[XmlAttribute(ATTRIBUTE_OBJECT_ID, Form=XmlSchemaForm.Qualified)]
		public string Object_ID
		{
			get{ return m_objectId; }
			set{ m_objectId = value; }
		}

		private ArrayList m_objectTypes = new ArrayList();

		[XmlElement("type")]
		public PackageObjectType[] ObjectTypes
		{
			get
			{
				return (PackageObjectType[]) m_objectTypes.ToArray(typeof(PackageObjectType));
			}
			set
			{
				m_objectTypes = new ArrayList(value);
			}
		}

		public PackageObjectType AddObjectType()
		{
			PackageObjectType newObjectType = new PackageObjectType();
			m_objectTypes.Add(newObjectType);
			return newObjectType;
		}
	
		public PackageObjectType GetObjectType(string strAspect, string strNamespace)
		{
			// Takes the first entry in insertion order whose name and namespace both match,
			// ignoring case; for example, a type "Geometry" in "urn:x" matches the arguments
			// "GEOMETRY" and "URN:X".
			foreach(PackageObjectType objectType in m_objectTypes)
			{
				if(String.Compare(objectType.TypeName, strAspect, true) == 0 &&
					String.Compare(objectType.TypeNamespace, strNamespace, true) == 0)
				{
					return objectType;
				}
			}

			return null;
		}

		#endregion

		#region IPackage Implementation
		/// <summary>
		/// XmlIgnore stops this alias from being written a second time next to the object-id
		/// attribute.
		/// </summary>
		[XmlIgnore]
		public string ObjectID
		{
			get
			{
				return Object_ID;
			}
			set
			{
				Object_ID = value;
			}
		}

		public IPackageObjectType GetPackageObjectType(string strAspect, string strNamespace)
		{
			return GetObjectType(strAspect, strNamespace);
		}

		#endregion
	}
}
