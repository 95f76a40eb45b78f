/*
 * Turns the binary .alfdb tables and the XML and compressed files of a content database folder
 * into XmlDocument objects and CompressedDataFile handles. Database finds its root folder from a
 * current-user registry entry or from Location, and Catalog wraps one folder under Catalogs; both
 * load each file on the first read of its property and keep the result in a field for later reads.
 * Each table class derives from AlfTableLoader2 and overrides ProcessRecord to read one record's
 * columns from a BinaryReader and write them under the given node. The delta tables also unpack a
 * variable-length blob in each record into typed values.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;

using Connectivity.Library.Common.XML;

namespace Connectivity.Library.Common.AlfDB
{
	public class AttributeTable : AlfTableLoader2
	{
		public AttributeTable(int codePage):
			base(codePage){}

		protected override void ProcessRecord( BinaryReader input, int[] intColSize, XmlNode node )
		{
			// Columns are read strictly in record order: the id takes four bytes, then
			// intColSize[1] and intColSize[2] give the byte lengths of name and value, so reading
			// them in another order would misalign every later field.
			int partId = input.ReadInt32();
			string name = BytesToString( input.ReadBytes(intColSize[1])); 
			string val =  BytesToString( input.ReadBytes(intColSize[2])); 
			XmlUtil.AddElement( node, "partId", partId.ToString() );
			XmlUtil.AddElement( node, "name", name );
			XmlUtil.AddElement( node, "value", val );
		}
	}

	/// <summary>
	/// One catalog folder; each getter loads its file on first read and returns the same cached
	/// object afterwards, so changes made to a returned XmlDocument are seen by later callers.
	/// </summary>
	public class Catalog
	{
		string m_strName;
		string m_strDir;

		XmlDocument m_attributeXml;
		XmlDocument m_legacyXml;
		XmlDocument m_partXml;
		XmlDocument m_partDeltaXml;
		XmlDocument m_tabledefXml;
		XmlDocument m_tableDefDeltaXml;
		CompressedDataFile m_tableCdf;
		XmlDocument m_tableDataDeltaXml;

		public string Name
		{
			get{return m_strName;}
		}

		public XmlDocument AttributeXml
		{
			get
			{
				if( m_attributeXml == null )
				{
					AttributeTable at = new AttributeTable( 1252 );
					m_attributeXml = at.Load( Path.Combine(m_strDir,"attribute.alfdb") );
				}
				return m_attributeXml;
			}
		}

		public XmlDocument LegacyXml
		{
			get
			{
				if( m_legacyXml == null )
				{
					LegacyTable lt = new LegacyTable( 1252 );
					m_legacyXml = lt.Load( Path.Combine(m_strDir,"legacy.alfdb") );
				}
				return m_legacyXml;
			}
		}


		public XmlDocument PartXml
		{
			get
			{
				if( m_partXml == null )
				{				
					PartTable pt = new PartTable( 1252 );
					m_partXml = pt.Load( Path.Combine(m_strDir, "part.alfdb") );
				}
				return m_partXml;
			}
		}

		public XmlDocument PartDeltaXml
		{
			get
			{
				if( m_partDeltaXml == null )
				{
					// Delta files are optional: when the file is missing the getter returns null,
					// and because the field stays null the existence check runs again on every
					// read, so a file added later is picked up.
					string strAlfDBPath = Path.Combine(m_strDir,"part_delta.alfdb");
					if( File.Exists( strAlfDBPath ) )
					{
						DeltaTable dt = new DeltaTable( 1252 );
						m_partDeltaXml = dt.Load( strAlfDBPath );
					}
				}
				return m_partDeltaXml;
			}
		}


		public XmlDocument TableDefXml
		{
			get
			{
				if( m_tabledefXml == null )
				{
					TableDefTable tt = new TableDefTable( 1252 );
					m_tabledefXml = tt.Load( Path.Combine(m_strDir,"tabledef.alfdb") );
				}
				return m_tabledefXml;
			}
		}
		
		public XmlDocument TableDefDeltaXml
		{
			get
			{
				if( m_tableDefDeltaXml == null )
				{
					string strAlfDBPath = Path.Combine(m_strDir,"tableDef_delta.alfdb");
					if( File.Exists( strAlfDBPath ) )
					{
						DeltaTable dt = new DeltaTable( 1252 );
						m_tableDefDeltaXml = dt.Load( strAlfDBPath );
					}
				}
				return m_tableDefDeltaXml;
			}
		}

		public CompressedDataFile TableData
		{
			get
			{
				if( m_tableCdf == null )
				{
					m_tableCdf = new CompressedDataFile(Path.Combine(m_strDir,"table.alfcf"));
				}
				return m_tableCdf;
			}
		}
				
		public XmlDocument TableDataDeltaXml
		{
			get
			{
				if( m_tableDataDeltaXml == null )
				{
					string strAlfDBPath = Path.Combine(m_strDir,"table_delta.alfdb");
					if( File.Exists( strAlfDBPath ) )
					{
						DeltaTextTable dt = new DeltaTextTable( 1252 );
						m_tableDataDeltaXml = dt.Load( strAlfDBPath );
					}
				}
				return m_tableDataDeltaXml;
			}
		}

		/// <summary>
		/// Only stores the name and folder; no file is opened until a property is read.
		/// </summary>
		public Catalog( string strName, string strDir )
		{
			m_strName = strName;
			m_strDir = strDir;
		}
	}

	/// <summary>
	/// Holder for one compressed block, storing the CRC, both sizes and the buffer exactly as
	/// passed, with no check that the sizes match the buffer.
	/// </summary>
	public class CompressedData
	{
		public int m_intCRC;
		public int m_intCompSize;
		public int m_intUncompSize;
		public byte[] m_compData;
		public CompressedData( int intCRC, int intCompSize, int intUncompSize, byte[] bufIn)
		{
			this.m_intCRC = intCRC;
			this.m_intCompSize = intCompSize;
			this.m_intUncompSize = intUncompSize;
			this.m_compData = bufIn;
 		}
	};

	/// <summary>
	/// Root of a content database: every path is combined with m_strDir, support files sit under
	/// its support subfolder and catalogs under Catalogs.
	/// </summary>
	public class Database
	{
		#region Constants
		const string INVREG_KEYBASE = @"SOFTWARE\Autodesk\Inventor";
		const string INVREG_KEY = @"SOFTWARE\Autodesk\Inventor\Current Version";
		const string INVREG_REGVER = "RegistryVersion";
		const string INVREG_LOCATION = "InventorLocation";
		const string ALF_CONTENT = "Content";
		#endregion

		#region Class variables
		/// <summary>
		/// Stays null when the constructor finds no local server key; Location must then be set
		/// before any property is read, because Path.Combine throws on a null argument.
		/// </summary>
		string m_strDir;
		#endregion
		
		#region Member variables
		private XmlDocument m_browseXml;
		private XmlDocument m_libraryInfoXml;
		private CompressedDataFile m_imagesCdf;
		private CompressedDataFile m_recipesCdf;
		private XmlDocument m_materialsXml;
		private XmlDocument m_materialsDeltaXml;
		private XmlDocument m_recipesXml;
		private XmlDocument m_recipesDeltaXml;
		private Hashtable m_catalogs;
		private Translations m_translations;

		#endregion


		#region Properties
		public XmlDocument BrowseXml
		{
			get
			{
				if( m_browseXml == null )
				{
					// load once
					m_browseXml = new XmlDocument();
					m_browseXml.Load( Path.Combine(m_strDir,"browse.xml") );
				}
				return m_browseXml;
			}
		}

		public XmlDocument LibraryInfoXml
		{
			get
			{
				if( m_libraryInfoXml == null )
				{
					// load once
					m_libraryInfoXml = new XmlDocument();
					m_libraryInfoXml.Load( Path.Combine(m_strDir,"libraryinfo.xml") );
				}
				return m_libraryInfoXml;
			}
		}

		public CompressedDataFile ImageData
		{
			get
			{
				if( m_imagesCdf == null )
				{
					m_imagesCdf = new CompressedDataFile(Path.Combine(m_strDir,@"support\images.alfcf"));
				}
				return m_imagesCdf;
			}
		}

		public CompressedDataFile RecipeData
		{
			get
			{
				if( m_recipesCdf == null )
				{
					m_recipesCdf = new CompressedDataFile(Path.Combine(m_strDir,@"support\recipes.alfcf"));
				}
				return m_recipesCdf;
			}
		}

		public XmlDocument MaterialsXml
		{
			get
			{
				if( m_materialsXml == null )
				{
					MaterialTable mt = new MaterialTable( 1252 );
					m_materialsXml = mt.Load( Path.Combine(m_strDir,@"support\materials.alfdb") );
				}
				return m_materialsXml;
			}
		}

		public XmlDocument MaterialsDeltaXml
		{
			get
			{
				if( m_materialsDeltaXml == null )
				{
					// As with the catalog deltas, null means the optional file was absent at the
					// last read.
					string strAlfDBPath = Path.Combine(m_strDir, @"support\materials_delta.alfdb");
					if( File.Exists( strAlfDBPath ) )
					{
						DeltaTable dt = new DeltaTable( 1252 );
						m_materialsDeltaXml = dt.Load( strAlfDBPath );
					}
				}
				return m_materialsDeltaXml;
			}
		}

		public XmlDocument RecipesXml
		{
			get
			{
				if( m_recipesXml == null )
				{
					RecipeTable rt = new RecipeTable( 1252 );
					m_recipesXml = rt.Load( Path.Combine(m_strDir,@"support\recipes.alfdb") );
				}
				return m_recipesXml;
			}
		}

		public XmlDocument RecipesDeltaXml
		{
			get
			{
				if( m_recipesDeltaXml == null )
				{
					string strAlfDBPath = Path.Combine(m_strDir,@"support\recipes_delta.alfdb");
					if( File.Exists( strAlfDBPath ) )
					{
						DeltaTable dt = new DeltaTable( 1252 );
						m_recipesDeltaXml = dt.Load( strAlfDBPath );
					}
				}
				return m_recipesDeltaXml;
			}
		}

		public Hashtable Catalogs
		{
			get
			{
				if( m_catalogs == null )
				{
					m_catalogs = new Hashtable();

					// Reading LibraryInfoXml here loads libraryinfo.xml if needed; each catalog
					// element must carry a name attribute, which is both the Hashtable key and the
					// folder name under Catalogs, and Hashtable.Add throws ArgumentException when
					// two elements share a name.
					XmlNodeList nodes = LibraryInfoXml.SelectNodes("/serverinfo/catalogs/catalog");
					foreach( XmlNode node in nodes )
					{
						string strCatalog = node.Attributes["name"].Value;
						string strCatalogDir = Path.Combine( Path.Combine(m_strDir,"Catalogs"), strCatalog);
						Catalog catalog = new Catalog( strCatalog, strCatalogDir );
						m_catalogs.Add( strCatalog, catalog );
					}
				}
				return m_catalogs;
			}
		}

		public Translations Trans
		{
			get
			{
				if( m_translations == null )
				{
					m_translations = new Translations( Path.Combine(m_strDir,"support") );
				}
				return m_translations;
			}
		}
		#endregion

		#region Constructor
		public Database()
		{
			// The registry version string read here selects a version branch under the base key,
			// and the database folder is then read from the Content\Servers\local key below that
			// branch.
			RegistryKey regkey = Registry.CurrentUser.OpenSubKey( INVREG_KEY );
			string strVersion = (string)regkey.GetValue( INVREG_REGVER );
			regkey.Close();
			string localKey = INVREG_KEYBASE +"\\" + strVersion + "\\" + ALF_CONTENT + @"\Servers\local";

			regkey = Registry.CurrentUser.OpenSubKey( localKey );
			if(regkey != null)
			{
				m_strDir = (string)regkey.GetValue("Database");
				regkey.Close();
			}
		}
	
		/// <summary>
		/// Setting Location does not clear documents already loaded, so those keep the contents
		/// read from the earlier folder.
		/// </summary>
		public string Location
		{
			get
			{
				return m_strDir;
			}
			set
			{
				m_strDir = value;
			}
		}
		#endregion
	}

	public class DeltaTable : AlfTableLoader2
	{
		public DeltaTable(int codePage):
			base(codePage){}
	
		/// <summary>
		/// Blob layout: a leading 32-bit int, the entry count, five 32-bit sizes per entry (array
		/// record id, data type, record id, entry id, value), then the fields of each entry in
		/// turn. A field is read only when its size equals its width (4 bytes, or 1 for the type
		/// byte); otherwise it counts as 0 and no bytes are consumed.
		/// </summary>
		void ProcessDeltaArray( byte[] buffer, XmlNode node )
		{
			MemoryStream stream = new MemoryStream( buffer );
			BinaryReader input = new BinaryReader( stream );

			int intMagicNo = input.ReadInt32(); 
			int intTotal = input.ReadInt32();
			// Each entry needs 20 bytes of size table, so the count cannot exceed the remaining
			// bytes divided by 20: a 48-byte buffer has 40 bytes left after the two header ints,
			// allowing at most 2 entries, which keeps a corrupt count from allocating a huge
			// array.
			if( intTotal < 0 || intTotal > (stream.Length - stream.Position) / 20 )
				throw new InvalidDataException( "Invalid delta entry count." );
			int[,] intDataArr = new int[intTotal,5]; 
			for( int i=0; i<intTotal; i++ )
			{ 
				for( int j=0; j<5; j++ )
				{ 
					intDataArr[i,j] = input.ReadInt32(); 
				}
			}
			for( int i=0; i<intTotal; i++ )
			{
				XmlNode attrNode = XmlUtil.AddElement( node, "delta", "" );
				int arrayRecordId = (intDataArr[i,0]==4) ? input.ReadInt32() : 0;
				byte dataType = (intDataArr[i,1]==1) ? input.ReadByte() : (byte)0;
				int recordId = (intDataArr[i,2]==4) ? input.ReadInt32() : 0;
				int entryId = (intDataArr[i,3]==4) ? input.ReadInt32() : 0;
				string strValue = "";
              
				// The type byte is taken as a VARIANT type code: a string uses the value size as
				// its byte length, numbers are read only when the size is their natural width, and
				// any other type gives an empty value.
				switch( (VarEnum)dataType )
				{
					case VarEnum.VT_BSTR:
						strValue = BytesToString(input.ReadBytes(intDataArr[i,4]));
						break;
					case VarEnum.VT_INT:
						int intValue = (intDataArr[i,4]==4) ? input.ReadInt32() : 0;
						strValue = intValue.ToString();
						break;
					case VarEnum.VT_I1:
						byte byteValue = (intDataArr[i,4]==1) ? input.ReadByte() : (byte)0;
						strValue = byteValue.ToString();
						break;
					case VarEnum.VT_R4:
						float floatValue = (intDataArr[i,4]==4) ? input.ReadSingle() : (float)0;
						strValue = floatValue.ToString();
						break;
					default:
						strValue="";
						break;
				}

				// Each entry becomes one delta element carrying all five fields as attributes,
				// with 0 standing for a field that was not present.
				XmlUtil.AddAttribute(attrNode, "arrayRecordId", arrayRecordId.ToString() );
				XmlUtil.AddAttribute(attrNode, "dataType", dataType.ToString() );
				XmlUtil.AddAttribute(attrNode, "recordId", recordId.ToString() );
				XmlUtil.AddAttribute(attrNode, "entryId", entryId.ToString() );
				XmlUtil.AddAttribute(attrNode, "value", strValue );

			}
		}

		protected override void ProcessRecord( BinaryReader input, int[] intColSize, XmlNode node )
		{
			int deltaSourceIdx = input.ReadInt32(); // ID of actual part in part.alfdb
			XmlUtil.AddAttribute( node, "deltaSourceIdx", deltaSourceIdx.ToString() );

			// The second column's width is the blob length; the blob is parsed from its own
			// MemoryStream, so its contents cannot move the outer reader.
			byte[] buffer = input.ReadBytes(intColSize[1]); // delta binary info
			ProcessDeltaArray( buffer, node ); 
		}
	}

	public class DeltaTranslationTable : AlfTableLoader2
	{
		public DeltaTranslationTable(int codePage):
			base(codePage){}
	
		void ProcessDeltaArray( byte[] buffer, XmlNode node )
		{
			MemoryStream stream = new MemoryStream( buffer );
			BinaryReader input = new BinaryReader( stream );

			int intMagicNo = input.ReadInt32(); 
			int intTotal = input.ReadInt32();
			if( intTotal < 0 || intTotal > (stream.Length - stream.Position) / 20 )
				throw new InvalidDataException( "Invalid delta entry count." );
			int[,] intDataArr = new int[intTotal,5]; 
			for( int i=0; i<intTotal; i++ )
			{ 
				for( int j=0; j<5; j++ )
				{ 
					intDataArr[i,j] = input.ReadInt32(); 
				}
			}
			// Same layout as DeltaTable, but the ids are read only to step past them; only the
			// value is kept, as a value element under the record node.
			for( int i=0; i<intTotal; i++ )
			{
				if(intDataArr[i, 0] == 4)
				{
					input.ReadInt32();
				}
				byte dataType = (intDataArr[i,1]==1) ? input.ReadByte() : (byte)0;
				if (intDataArr[i,2]==4) 
					input.ReadInt32();
				if (intDataArr[i,3]==4) 
					input.ReadInt32();
				string strValue = "";
				// Any exception thrown in this block is swallowed, so that entry adds no value
				// element and the loop goes on to the next entry.
				try
				{
					switch( (VarEnum)dataType )
					{
						case VarEnum.VT_BSTR:
							strValue = BytesToString(input.ReadBytes(intDataArr[i,4]));
							break;
						case VarEnum.VT_INT:
							int intValue = (intDataArr[i,4]==4) ? input.ReadInt32() : 0;
							strValue = intValue.ToString();
							break;
						case VarEnum.VT_I1:
							byte byteValue = (intDataArr[i,4]==1) ? input.ReadByte() : (byte)0;
							strValue = byteValue.ToString();
							break;
						case VarEnum.VT_R4:
							float floatValue = (intDataArr[i,4]==4) ? input.ReadSingle() : (float)0;
							strValue = floatValue.ToString();
							break;
						default:
							strValue="";
							break;
					}
					// For example "[abc]" becomes "abc" and "[]" becomes an empty string.
					if( strValue.StartsWith("[") && strValue.EndsWith("]") ) // Hack for Language data
						strValue = strValue.Substring(1, strValue.Length-2); // we need to trim off the braces
					XmlUtil.AddElement(node, "value", strValue );
				} catch{}
				
			}
		}

		protected override void ProcessRecord( BinaryReader input, int[] intColSize, XmlNode node )
		{
			int recordId = input.ReadInt32(); // ID of actual part in part.alfdb
			// The value elements added below all belong to this rid.
			XmlUtil.AddAttribute( node, "rid", recordId.ToString() );

			byte[] buffer = input.ReadBytes(intColSize[1]); // delta binary info
			ProcessDeltaArray( buffer, node ); 
		}
	}

	public class LegacyTable : AlfTableLoader2
	{
		public LegacyTable(int codePage):
			base(codePage){}

		protected override void ProcessRecord( BinaryReader input, int[] intColSize, XmlNode node )
		{
			// 2 columns
			string strBranch = BytesToString( input.ReadBytes(intColSize[0])); 
			XmlUtil.AddElement( node, "branch", strBranch );
			// Unlike the other tables the string comes first, so its width is intColSize[0] and
			// the part id follows directly after it.
			int partId = input.ReadInt32();
			XmlUtil.AddElement( node, "idPart", partId.ToString() );
		}
	}

	public class MaterialTable : AlfTableLoader2
	{
		public MaterialTable(int codePage):
			base(codePage){}

		protected override void ProcessRecord( BinaryReader input, int[] intColSize, XmlNode node )
		{
			// Three string columns, each read with the byte width given for its column index.
			string name = BytesToString( input.ReadBytes(intColSize[0])); 
			string refKey = BytesToString( input.ReadBytes(intColSize[1])); 
			string translation = BytesToString( input.ReadBytes(intColSize[2])); 
			XmlUtil.AddElement( node, "name", name );
			XmlUtil.AddElement( node, "refKey", refKey );
			XmlUtil.AddElement( node, "translation", translation );
		}
	}
}
