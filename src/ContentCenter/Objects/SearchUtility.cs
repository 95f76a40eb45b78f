/*
 * Translates a client content query, given as XML with Return and Constraint elements, into the
 * server's native query XML. It deserializes that into a ContentQuery, runs it against each
 * selected library, and gathers every returned row into one ContentQueryResult document. SetQuery
 * must run first: it resets state, writes returns and constraints, fills the ReturnAs list that
 * later drives result mapping, and picks the libraries to search. Search then calls the content
 * service once per library, and MergeQueryResults turns each server row into a Result of named
 * Property values. Constraints on MATERIAL_INTERNALNAME are rewritten through a helper reached by
 * reflection, and an environment variable turns on trace files for the query text and the search
 * timing.
 */
using System;
using System.Xml;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections.Generic;
using Microsoft.Win32;

using CCServerProxies;
using CCServerProxies.Security;
using CCServerProxies.Content;
using System.Xml.Serialization;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
	/// <summary>
	/// CC Query and results
	/// </summary>

	public class SearchUtility
	{
		/// <summary>
		/// Element and attribute names of the client query and result XML; the SERVER_ constants
		/// below name the matching items in the native query and in server rows.
		/// </summary>
		private const string CONTENT_QUERY_RESULT_ELEMENT  = "ContentQueryResult";
		
		private const string RETURN_ELEMENT			       = "Return";
		private const string PROPERTY_ELEMENT			   = "Property";
		private const string CONSTRAINT_ELEMENT		       = "Constraint";
		
		private const string RESULTS_ELEMENT		       = "Results"; 
		private const string RESULT_ELEMENT			       = "Result"; 
		
		private const string FAMILYID_ATTR		           = "FamilyId";
		private const     string ROWID_ATTR			        = "RowId";
		private const string INDEX_ATTR			           = "Index";
		private const string TYPE_ATTR			           = "Type";
		private const string RETURNAS_ATTR			       = "ReturnAs";
		private const string NAME_ATTR			           = "Name";
		private const string INTERNALNAME_ATTR		       = "InternalName" ;
		private const string OPERATOR_ATTR			       = "Operator";
		private const string VALUE_ATTR			           = "Value";
		private const string REFERENCEDAS_ATTR		       = "ReferencedAs";
		private const string TOLERANCE_ATTR            = "Tolerance";

		/// <summary>
		/// Constraints whose InternalName equals MATERIAL_INTERNALNAME, compared ignoring case, are
		/// rewritten by ReplaceMaterialConstraintByRef to use MATERIALREF_INTERNALNAME, with their
		/// values replaced by encoded internal names.
		/// </summary>
		public static string MATERIAL_INTERNALNAME		    = "818a152a-d3c3-49ca-80ee-df7d91421b8e";
		public static string MATERIALREF_INTERNALNAME	    = "5c9a8adb-dd2b-4535-b97f-0a94a95fe41f";

		private const string SERVER_TOLERANCE_ATTR     = "tolerance";
		//type attributes

		private const string INTERNALNAME_PROP		      = "InternalName";
		private const string LIBRARY_PROP			          = "Library";
		private const string VALUE_PROP                    = "Value";

		/// <summary>
		/// Values of the client Type attribute that select special handling in WriteQueryReturns
		/// and WriteQueryConstraints; other types are passed over.
		/// </summary>
		private const string CATEGORY_PARAMETER_OBJECT     = "kCategoryParameterObject";  
		private const string FAMILY_OBJECT                 = "kFamilyObject";
		private const string FAMILY_MEMBER_OBJECT          = "kFamilyMemberObject";
		private const string LIBRARY_OBJECT                = "kLibraryObject";
		private const string CATEGORY_OBJECT               = "kCategoryObject";

		//server query element names
		private const string SERVER_QUERY_ELEMENT		    = "Query";
		private const string SERVER_RETURN_ELEMENT		    = "return";
		private const string SERVER_CONSTRAINT_ELEMENT	    = "constraint";
		private const string SERVER_RESULTS_ELEMENT	        = "results";
		private const string SERVER_ROW_ELEMENT		      = "row";
		//server query attribute names
		private const string SERVER_MAXRESULTS_ATTR	        = "MaxResults";
		private const string SERVER_TYPE_ATTR			    = "type";
		private const string SERVER_PROPERTY_ATTR		    = "property";
		private const string SERVER_PROPERTY_ALIAS_ATTR    = "propertyAlias";
      private const string SERVER_PROPERTY_INDEX_ATTR    = "propertyIndex";
      private const string SERVER_RETURNAS_ATTR		    = "returnAs";
		private const string SERVER_REFERENCED_AS_ATTR	    = "referencedAs";
		private const string SERVER_VALUE_ATTR			    = "value";
		private const string SERVER_VALUE_REF_ATTR		    = "valueReference";
		private const string SERVER_OPERATOR_ATTR		    = "operator";
		private const string SERVER_TAG_ATTR			    = "tag";
		private const string SERVER_PROP_RELATION_ATTRIBUTE       = "propertyRelation";
		private const string SERVER_PROP_NAMESPACE_ATTRIBUTE      = "propertyNamespace";

		//server property names
		private const string SERVER_OBJECTID_PROP		    = "ObjectID";
		private const string SERVER_CATEGORY_PROP          = "Category";
		private const string SERVER_ROWID_PROP		        = "RowID";
		private const string SERVER_VALUE_PROP             = "Value";
		private const string SERVER_NAME_PROP              = "Name";
		//xpath strings
		private const string XP_SRC_RETTYPENODE		        = "Return/@Type";

		private const string SERVER_FAMILY_CATEGORY_RELATION  = "FamilyCategory";
		private const string FamilyCategoriesSchemaURI     = "http://www.autodesk.com/msd/plm/schema/library/FamilyCategories.xsd";
		/// <summary>
		/// Prefix of the moniker MergeQueryResults builds for family members, in the form
		/// MONIKER_VERSION#familyId#rowId.
		/// </summary>
		private const string MONIKER_VERSION               = "v3";

		//ivars
		private ArrayList		mReturnAsPropList;
		/// <summary>
		/// Accumulates Result elements across all library searches of one query.
		/// </summary>
		private XmlDocument		mResultsDoc;
		private ContentQuery	mQuery;
		/// <summary>
		/// Maps library GUID strings from the query's library constraints to the library id passed
		/// to the content service; the key is what MergeQueryResults writes as the Library
		/// property.
		/// </summary>
		private Dictionary<string,string> mLibraryIds;
		/// <summary>
		/// A category parameter constraint whose InternalName parses to this GUID filters on
		/// ObjectID instead of on a Value alias.
		/// </summary>
		private Guid	        FAMILY_INTERNALNAME_GUID = new Guid("cf1d0246-76d9-4b4a-8305-fa0409afb5c1");
		/// <summary>
		/// Set only after SetQuery has deserialized the native query; Search refuses to run while
		/// it is false.
		/// </summary>
		private bool			mIsInitialized;

		/// <summary>
		/// mResultsDoc has no root until SetQuery calls Reset, so GetResult before then returns an
		/// empty string.
		/// </summary>
		public SearchUtility()
		{
			mIsInitialized = false;
			mReturnAsPropList = new ArrayList();
			mResultsDoc = new XmlDocument();
			mQuery = new ContentQuery();
			mLibraryIds = new Dictionary<string, string>();
		}

		/// <summary>
		/// One entry per client return property that results should carry, kept in
		/// mReturnAsPropList in the order WriteQueryReturns meets them; MergeQueryResults walks
		/// that list for every row, so this is also the order of Property elements in each Result.
		/// </summary>
		private class ReturnAsProperty 
		{
			public ReturnAsProperty( string strReturnAs1, string strPropName1 )
			{
				strReturnAs = strReturnAs1;
				strPropName = strPropName1;
				strServerAttrName = "";
			}

			/// <summary>
			/// bConcatFamilyId turns the value into a moniker built with the row's FamilyId;
			/// bConvertToLowerCase lowercases the final value.
			/// </summary>
			public bool bConcatFamilyId;
			public bool bConvertToLowerCase;
			public string strReturnAs;
			public string strPropName;
			/// <summary>
			/// Name of the server row attribute to read; it stays empty for the Library entry,
			/// whose value comes from the library key instead.
			/// </summary>
			public string strServerAttrName;
		}

		/////////////////////////////////////////////////////////
		//  WriteQueryReturns
		/// <summary>
		/// Writes query returns
		/// </summary>
		/// <param name = "queryNode"></param>
		/// <param name = "xmlQueryWriter"></param>
		//  ARGUMENTS:
		//  queryNode		-
		//  xmlQueryWriter	-
		/////////////////////////////////////////////////////////
		private void WriteQueryReturns ( XmlNode queryNode, XmlTextWriter xmlQueryWriter )
		{
			// bFamilyReturned ensures the ObjectID-as-FamilyId return is written at most once for
			// the whole query, however many family or member InternalName properties ask for it;
			// bLibraryExists keeps only the first Library property.
			bool bFamilyReturned = false;
			bool bLibraryExists  = false;

			//add member and family iids to returns.
			foreach ( XmlNode returnNode in queryNode.SelectNodes ( RETURN_ELEMENT ) )
			{
				XmlNode returnTypeNode = returnNode.Attributes.GetNamedItem ( TYPE_ATTR );
				foreach ( XmlNode propertyNode in returnNode.SelectNodes ( PROPERTY_ELEMENT ) )
				{
					XmlNode propNameNode = propertyNode.Attributes.GetNamedItem ( NAME_ATTR );
					//create the return as for this property
					ReturnAsProperty retAs = new ReturnAsProperty ( 
						propertyNode.Attributes.GetNamedItem(RETURNAS_ATTR).Value, propNameNode.Value );

					// The Library property needs no server return because MergeQueryResults fills
					// it from the library key. A second Library property skips this branch and,
					// matching no case below, is dropped. Any property that matches none of the
					// three cases is never recorded and never appears in results.
					if ( propNameNode.Value == LIBRARY_PROP && !bLibraryExists )
					{
						mReturnAsPropList.Add ( retAs );
						bLibraryExists = true;
						continue;
					}
					
					//special handling for family and member
					if ( (returnTypeNode.Value  == FAMILY_OBJECT ||
                          returnTypeNode.Value == FAMILY_MEMBER_OBJECT ) &&
						 propNameNode.Value == INTERNALNAME_PROP ) 
					{
						//if returning 
						if ( returnTypeNode.Value  == FAMILY_OBJECT )
						{
							// A family's InternalName is read from the FamilyId attribute that the
							// ObjectID return below produces.
							retAs.strServerAttrName = FAMILYID_ATTR;
						}

						if ( !bFamilyReturned ) 
						{
							//return the family id property
							xmlQueryWriter.WriteStartElement ( SERVER_RETURN_ELEMENT );
							xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_ATTR , SERVER_OBJECTID_PROP );
							xmlQueryWriter.WriteAttributeString ( SERVER_RETURNAS_ATTR , FAMILYID_ATTR );
							xmlQueryWriter.WriteEndElement ();
							bFamilyReturned = true;
						}

						//in case of object member we create both return as and row id
						if ( returnTypeNode.Value  == FAMILY_MEMBER_OBJECT ) 
						{
							// A member needs both ids: its RowID comes back under the property's
							// own ReturnAs name and is later joined with FamilyId. For example,
							// FamilyId ABC and RowID 12 give v3#ABC#12, which is lowercased to
							// v3#abc#12.
							retAs.strServerAttrName = retAs.strReturnAs;
							xmlQueryWriter.WriteStartElement ( SERVER_RETURN_ELEMENT );
							xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_ATTR , SERVER_ROWID_PROP );
							xmlQueryWriter.WriteAttributeString ( SERVER_RETURNAS_ATTR , retAs.strServerAttrName );
							xmlQueryWriter.WriteEndElement ();
							retAs.bConcatFamilyId = true;
						}

						//converter family ids to lower case
						retAs.bConvertToLowerCase = true;

						mReturnAsPropList.Add ( retAs );
						continue;
					}


					if (returnTypeNode.Value == CATEGORY_PARAMETER_OBJECT &&
        			    propNameNode.Value == VALUE_PROP)
					{

						// A parameter value is returned under its ReturnAs name, aliased by the
						// Return element's InternalName, with propertyIndex added only when Index
						// is present. referencedAs carries the same name that the matching
						// valueReference constraint written in WriteQueryConstraints uses.
						retAs.strServerAttrName = retAs.strReturnAs;

						xmlQueryWriter.WriteStartElement ( SERVER_RETURN_ELEMENT );
						xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_ATTR , 
                             SERVER_VALUE_PROP );
						xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_ALIAS_ATTR , 
                             returnNode.Attributes.GetNamedItem(INTERNALNAME_ATTR).Value );
                  XmlNode npropertyIndex = returnNode.Attributes.GetNamedItem(INDEX_ATTR);
                  if ( npropertyIndex != null )
                  {
						   xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_INDEX_ATTR, 
                                   npropertyIndex.Value );
                  }
						xmlQueryWriter.WriteAttributeString ( SERVER_RETURNAS_ATTR , retAs.strServerAttrName );
						xmlQueryWriter.WriteAttributeString (SERVER_REFERENCED_AS_ATTR, retAs.strServerAttrName );
						xmlQueryWriter.WriteEndElement ();

						mReturnAsPropList.Add ( retAs );
					}
				}
			}
		}


		/////////////////////////////////////////////////////////
		//  WriteQueryConstraints
		/// <summary>
		/// Writes out  technoque constraints
		/// </summary>
		/// <param name = "queryNode"></param>
		/// <param name = "xmlQueryWriter"></param>
		//  ARGUMENTS:
		//  queryNode		-
		//  xmlQueryWriter	-
		/////////////////////////////////////////////////////////
		private void WriteQueryConstraints ( XmlNode queryNode, XmlTextWriter xmlQueryWriter,
			ArrayList libGUIDs )
		{
			//category object constraints apply to objects in libraries 
			//therefore a category object constraint and a library object constraint anding only deals with the library property
			//while the arrayList libIIDs helps us to keep track of which library internal name GUIDs are specified 
			//in the case a category object constraint always include the library object constraint.
			
			int constraintTag = 0;

			// Each client Constraint becomes at most one server constraint. Library constraints
			// write nothing and only collect GUIDs into libGUIDs, and types other than the three
			// handled here are ignored.
			foreach ( XmlNode constNode in queryNode.SelectNodes ( CONSTRAINT_ELEMENT ) )
			{
				XmlNode constTypeNode = constNode.Attributes.GetNamedItem ( TYPE_ATTR );
				XmlNodeList constPropertyNodes = constNode.SelectNodes ( PROPERTY_ELEMENT );

				// Category constraints filter on the Category property. Values come from Property
				// children named Value as value child elements or, when there are no Property
				// children at all, from the constraint's own InternalName as a value attribute.
				if ( constTypeNode.Value == CATEGORY_OBJECT)
				{
					xmlQueryWriter.WriteStartElement ( SERVER_CONSTRAINT_ELEMENT );
					xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_ATTR , SERVER_CATEGORY_PROP );
					XmlNode operatorNode = constNode.Attributes.GetNamedItem ( OPERATOR_ATTR ); 
					xmlQueryWriter.WriteAttributeString ( SERVER_OPERATOR_ATTR , operatorNode.Value );
					if ( constPropertyNodes.Count > 0 )
					{
						foreach ( XmlNode constPropNode in constPropertyNodes )
						{
							if ( constPropNode.Attributes.GetNamedItem("Name").Value == "Value" )
								xmlQueryWriter.WriteElementString(SERVER_VALUE_ATTR, constPropNode.Attributes.GetNamedItem("Value").Value);                                                                   
						}
					}
					else
						xmlQueryWriter.WriteAttributeString ( SERVER_VALUE_ATTR, 
						    constNode.Attributes.GetNamedItem(INTERNALNAME_ATTR).Value );
					xmlQueryWriter.WriteEndElement ();
				}
				else if ( constTypeNode.Value == CATEGORY_PARAMETER_OBJECT)
				{
               //replace and and Material constraint with Constraint on MaterialRef 
               ReplaceMaterialConstraintByRef(constNode);

					// The material rewrite just above runs first because it may change
					// InternalName and the Property values read below. InternalName must parse as
					// a GUID; a FormatException here is caught neither in this method nor in
					// SetQuery.
					Guid constIIDGUID = new Guid ( constNode.Attributes.GetNamedItem(INTERNALNAME_ATTR).Value );
					xmlQueryWriter.WriteStartElement ( SERVER_CONSTRAINT_ELEMENT );
					// The client's ReferencedAs becomes the server tag; tolerance and
					// propertyIndex are copied only when present on the constraint.
					xmlQueryWriter.WriteAttributeString ( SERVER_TAG_ATTR,
						                        constNode.Attributes.GetNamedItem(REFERENCEDAS_ATTR).Value);            
                  //tolerance
					 XmlNode constTolAttr = constNode.Attributes.GetNamedItem(TOLERANCE_ATTR);
					 if (constTolAttr != null)
					 {
                  xmlQueryWriter.WriteAttributeString(SERVER_TOLERANCE_ATTR, constTolAttr.Value); 
					 }
                  //index
                  XmlNode nIndex = constNode.Attributes.GetNamedItem(INDEX_ATTR);
                  if ( nIndex != null )
                  {
						   xmlQueryWriter.WriteAttributeString (SERVER_PROPERTY_INDEX_ATTR, nIndex.Value );
                  }

					XmlNode operatorNode = constNode.Attributes.GetNamedItem ( OPERATOR_ATTR ); 
					xmlQueryWriter.WriteAttributeString ( SERVER_OPERATOR_ATTR , operatorNode.Value );

					//if constrinat on family we have to hit server side and use the ObjectID property.
					//old edge servers still deal with the simpler value property alias
					if (constIIDGUID == this.FAMILY_INTERNALNAME_GUID )
					{
						// Family constraints filter on ObjectID. Any other parameter filters on
						// Value aliased by the GUID in the lowercase hyphenated form that
						// Guid.ToString() produces.
						xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_ATTR, SERVER_OBJECTID_PROP);
					}
					else
					{
						xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_ATTR , SERVER_VALUE_PROP );
						xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_ALIAS_ATTR, constIIDGUID.ToString() );
					}

					foreach ( XmlNode constPropNode in constPropertyNodes )
					{
						if ( constPropNode.Attributes.GetNamedItem("Name").Value == "Value" )
							xmlQueryWriter.WriteElementString(SERVER_VALUE_ATTR, constPropNode.Attributes.GetNamedItem("Value").Value);                                                                                                                                                         
					}
					xmlQueryWriter.WriteEndElement ();

				}
				else if ( constTypeNode.Value == LIBRARY_OBJECT)
				{
					//add all the library property constraints to list
					foreach ( XmlNode constPropNode in constPropertyNodes )
					{
						// Only Property children named InternalName count; SetQuery later looks
						// their Value up in the supplied libraries.
						if ( constPropNode.Attributes.GetNamedItem(NAME_ATTR).Value == "InternalName" )
                     libGUIDs.Add(constPropNode.Attributes.GetNamedItem(VALUE_ATTR).Value);
					}
				}
			}

            
			//the bit below is a saty of removing category filters from libraries on server side.
			//we do this by having a constraint parameter in the query which does not filter
			//on who ever is returning 
			foreach ( XmlNode returnNode in queryNode.SelectNodes ( RETURN_ELEMENT ) )
			{
				// Every returned parameter Value also gets an equality constraint whose
				// valueReference names its own ReturnAs column. These are tagged constraintTag1,
				// constraintTag2 and so on; the counter is pre-incremented, so numbering starts at
				// 1.
				if ( returnNode.Attributes.GetNamedItem(TYPE_ATTR).Value == CATEGORY_PARAMETER_OBJECT)
				{
					foreach ( XmlNode propertyNode in returnNode.SelectNodes ( PROPERTY_ELEMENT ) )
					{
						if ( propertyNode.Attributes.GetNamedItem(NAME_ATTR).Value == VALUE_PROP)
						{
							xmlQueryWriter.WriteStartElement ( SERVER_CONSTRAINT_ELEMENT );
							xmlQueryWriter.WriteAttributeString ( SERVER_TAG_ATTR, 
								"constraintTag" + ++constraintTag );
							xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_ATTR , 
                             SERVER_VALUE_PROP );
							xmlQueryWriter.WriteAttributeString ( SERVER_PROPERTY_ALIAS_ATTR, 
								returnNode.Attributes.GetNamedItem(INTERNALNAME_ATTR).Value);
							xmlQueryWriter.WriteAttributeString ( SERVER_VALUE_REF_ATTR, 
								propertyNode.Attributes.GetNamedItem(RETURNAS_ATTR).Value );
							xmlQueryWriter.WriteAttributeString ( SERVER_OPERATOR_ATTR, 
								"=");
							xmlQueryWriter.WriteEndElement ();
						}
					}
				}
			}
		}


		/////////////////////////////////////////////////////////
		//  MergeQueryResults
		/// <summary>
		/// Merge's local server results into user's results.
		/// </summary>
		/// <param name = "serverResultsNode"></param>
		/// <param name = "libraryId"></param>
		//  ARGUMENTS:
		//  serverResultsNode	-
		//  libraryId			-
		/////////////////////////////////////////////////////////
		private void MergeQueryResults ( XmlNode serverResultsNode, string libraryId )
		{
			// Results is the container created by Reset. Rows are only appended, so calling Search
			// again without a new SetQuery adds further Result elements.
			XmlNode resultsNode = mResultsDoc.DocumentElement.SelectSingleNode ( RESULTS_ELEMENT );
			XmlNodeList resultNodes;

			// When the service returns a whole document, its rows sit under results/row; any other
			// node holds row children directly.
			if ( serverResultsNode is XmlDocument )
			{
				resultNodes = serverResultsNode.SelectNodes ( SERVER_RESULTS_ELEMENT + "/" + SERVER_ROW_ELEMENT );
			}
			else
			{
				resultNodes = serverResultsNode.SelectNodes ( SERVER_ROW_ELEMENT );
			}

			foreach ( XmlNode serverRowNode in resultNodes )
			{
				XmlElement rowElem = serverRowNode as XmlElement;
				XmlNode resultNode = mResultsDoc.CreateElement ( RESULT_ELEMENT );

				foreach ( ReturnAsProperty retAs in mReturnAsPropList )
				{
					// A value left null means the property is left out of this Result rather than
					// written empty.
					string strReturnValue = null;
					if ( retAs.strPropName == LIBRARY_PROP )
					{
						// Library takes the dictionary key of the library being merged, not an
						// attribute of the row.
						strReturnValue = libraryId;
					}
					else
					{
						XmlNode lookupPropNode = serverRowNode.Attributes.GetNamedItem(retAs.strServerAttrName);
                  // When the exact attribute is missing, the first attribute whose name starts
                  // with that name plus an underscore is used; for Size, an attribute named
                  // Size_Parts matches. With no match, the property is omitted.
                  if ( lookupPropNode == null )
                  {
                     //some servers return column names as ColumnName_tablename if not deifned as 
                     //ColumnName
                     string strpropName = retAs.strServerAttrName + "_";
                     int nLen = strpropName.Length;
                     foreach ( XmlNode nodeAttr in serverRowNode.Attributes )
                     {
                        string strName = nodeAttr.Name;
                        if(strName.StartsWith(strpropName))
                        {
                           lookupPropNode = nodeAttr;
                           break;
                        }
                     }
                  }
						if ( lookupPropNode != null )
						{
							if ( !retAs.bConcatFamilyId )
							{
								strReturnValue = lookupPropNode.Value;
							}
							else
							{
								//if the property requres to have family id concat with it do so
								XmlNode famIdNode = serverRowNode.Attributes.GetNamedItem(FAMILYID_ATTR);
								// This relies on the row carrying FamilyId, which the ObjectID
								// return written by WriteQueryReturns requests.
								strReturnValue = MONIKER_VERSION + "#" + famIdNode.Value + "#" + lookupPropNode.Value;
							}
						}
					}

					if ( strReturnValue != null ) 
					{
                  if ( retAs.bConvertToLowerCase )
                  {
                     strReturnValue = strReturnValue.ToLower();
                  }
						// Each value becomes a Property with Name set to the ReturnAs name and
						// Value set to the value, inside the row's Result.
						XmlNode propNode = mResultsDoc.CreateElement ( PROPERTY_ELEMENT );
						XmlAttribute propNameAttr = mResultsDoc.CreateAttribute ( NAME_ATTR );
						propNameAttr.Value = retAs.strReturnAs;
						XmlAttribute propValueAttr = mResultsDoc.CreateAttribute ( VALUE_ATTR );
						propValueAttr.Value = strReturnValue;
						propNode.Attributes.Append ( propNameAttr );
						propNode.Attributes.Append ( propValueAttr );

						resultNode.AppendChild ( propNode );
					}
				}
				
				resultsNode.AppendChild ( resultNode );
			}
		}

		/////////////////////////////////////////////////////////
		//  Reset
		/// <summary>
		/// Reset to initial state.
		/// </summary>
		/////////////////////////////////////////////////////////
		private void Reset()
		{
			mIsInitialized = false;
			mReturnAsPropList.Clear();
			mLibraryIds.Clear();
			// Rebuilds the empty ContentQueryResult/Results document that MergeQueryResults
			// appends to. The library map and the ReturnAs list are cleared, so a new query starts
			// with nothing carried over.
			mResultsDoc.LoadXml ( "<" + CONTENT_QUERY_RESULT_ELEMENT + "><" + RESULTS_ELEMENT + " /></" + CONTENT_QUERY_RESULT_ELEMENT + ">" );
		}

		/////////////////////////////////////////////////////////
		//  GetResult
		/// <summary>
		/// Return all the search results
		/// </summary>
		//  RETURNS:
		//  string
		/////////////////////////////////////////////////////////
		public string GetResult()
		{
			// After a failed SetQuery this is the empty skeleton left by Reset.
			return mResultsDoc.OuterXml.ToString();
		}

		/////////////////////////////////////////////////////////
		//  SetQuery
		/// <summary>
		/// Set the query
		/// </summary>
		/// <param name = "strQueryXML"></param>
		/// <param name = "libs"></param>
		//  ARGUMENTS:
		//  strQueryXML	-
		//  libs	-
		//  RETURNS:
		//  bool
		/////////////////////////////////////////////////////////
		public bool SetQuery (string strQueryXML, Dictionary<string,string> libs)
		{
			// Tracing is on only when the trace variable is exactly "1". It copies the query text
			// to the next free cqN.xml, with N counting up from 1, in a per-day folder under TMP
			// named year_month_day. It also overwrites CCQueryStart.log with the current time of
			// day for Search to measure against. Any exception here, including an unset TMP, is
			// swallowed, so tracing never stops the query.
			if ( Environment.GetEnvironmentVariable("INVENTOR_TRACECCSEARCH") == "1" )
			{
				try 
				{
					// figure out where to make trace dir (%TEMP%)
					string path =  Environment.GetEnvironmentVariable("TMP") ;
					DateTime now = DateTime.Now;

					// now with date (make it flat dir for upload)
					path =  System.IO.Path.Combine(path,string.Format("CCTRACESEARCH\\{0}_{1}_{2}", 
						now.Year, now.Month, now.Day));
					if (!Directory.Exists(path))
					{
						Directory.CreateDirectory(path);
					}

					string pathFile;
					int nfile =0;
					// figure out a name for it
					do
					{
						pathFile = System.IO.Path.Combine(path,string.Format("cq{0}.xml", ++nfile));
					}
					while(File.Exists(pathFile));

					using (StreamWriter fileWriter = new StreamWriter(pathFile, false))
					{
						fileWriter.Write(strQueryXML);
						fileWriter.Flush();
					}
					using (StreamWriter fileWriter = new StreamWriter(System.IO.Path.Combine(path,"CCQueryStart.log"), false))
					{
						fileWriter.WriteLine(DateTime.Now.TimeOfDay);
						fileWriter.Flush();
					}
				}
				catch
				{
				}
			}
			// Reset comes first so that returns, libraries and results from an earlier query are
			// gone before the new ones are collected.
			Reset ();
			//load cross platform query
			XmlDocument xmlQueryDoc = new XmlDocument ();
			// With no resolver, external DTDs or entities referenced by the query text are not
			// fetched while loading.
			xmlQueryDoc.XmlResolver = null;
			xmlQueryDoc.LoadXml ( strQueryXML );
			
			//create a "native query" this query is in the native tongue of the server.
			StringWriter sw = new StringWriter() ;
			XmlTextWriter xmlQueryWriter = new XmlTextWriter ( sw );
			xmlQueryWriter.WriteStartElement ( SERVER_QUERY_ELEMENT );
			// Writes an empty xml:lang attribute on the root; Search later sets the language on
			// the deserialized ContentQuery.
			xmlQueryWriter.WriteAttributeString ( "xml", "lang", null, "" );

			//write max results attribute
			string strMaxResults = ConfigurationManager.AppSettings["Connectivity.Content.MaxSearchResults"];
			// MaxResults is copied from the Connectivity.Content.MaxSearchResults app setting only
			// when that setting exists and is non-empty; its text is passed on unchanged.
			if ( strMaxResults != null && strMaxResults.Length > 0 )
			{
				xmlQueryWriter.WriteAttributeString ( SERVER_MAXRESULTS_ATTR, strMaxResults );
			}

			XmlNode queryNode = xmlQueryDoc.DocumentElement;
			// Returns are written before constraints. WriteQueryReturns also fills
			// mReturnAsPropList, which MergeQueryResults needs for every row.
			WriteQueryReturns ( queryNode, xmlQueryWriter );
			ArrayList libGUIDs = new ArrayList();
			WriteQueryConstraints ( queryNode, xmlQueryWriter, libGUIDs );

			xmlQueryWriter.WriteEndElement ();
			xmlQueryWriter.Close ();

			// With no library constraint, every supplied library is searched, using a copy so
			// later changes to libs do not alter it. Otherwise only listed GUIDs that libs
			// contains are kept and unknown ones are skipped. A GUID listed twice makes Add throw
			// ArgumentException, which is not caught. If no library survives, Search throws.
			if ( libGUIDs.Count == 0 )
			{
				mLibraryIds = new Dictionary<string, string>(libs);
			}
			else
			{
				//create the library subset of id's that we need to query.
				foreach (String strLibraryguid in libGUIDs)
				{
					try
					{
						mLibraryIds.Add(strLibraryguid, libs[strLibraryguid]);
					}
					catch (KeyNotFoundException )
					{
					}
				}
			}

			XmlTextWriter resultDocWriter = new XmlTextWriter ( new StringWriter () );
			resultDocWriter.WriteStartElement ( CONTENT_QUERY_RESULT_ELEMENT );
			resultDocWriter.WriteStartElement ( RESULTS_ELEMENT );
			resultDocWriter.WriteEndElement ();
			resultDocWriter.WriteEndElement ();
			resultDocWriter.Close ();

			XmlDocument nativeQueryDoc = new XmlDocument ();
			// The native query text is parsed back and deserialized into ContentQuery. Any
			// deserialization failure resets state and returns false, leaving mIsInitialized
			// false.
			nativeQueryDoc.LoadXml(sw.ToString ());

			// create the serializer for our query object model
			XmlSerializer xs = new XmlSerializer ( typeof(ContentQuery) );
			try
			{
				mQuery = (ContentQuery)xs.Deserialize (new XmlNodeReader(nativeQueryDoc.DocumentElement) );
			}
			catch (System.Exception)
			{
				Reset();
				return false;
			}
			mIsInitialized = true;
			return true;
		}

		/// <summary>
		/// Searches the server for the query.
		/// </summary>
      /// <param name="secCtxt"> The current security context.</param>
		/// <returns> Result indicator.</returns>
		public bool Search (SecurityContext secCtxt, string lang,bool recurse)
		{
			// The performance log is disposed by hand on every exit path, including just before
			// the COMException.
			CCServerProxies.Performance.Log perfLog = 
				new CCServerProxies.Performance.Log("SearchUtility::Search", "");
			if ( !mIsInitialized || secCtxt == null )
			{
				perfLog.Dispose();
				return false;
			}

			// An empty library set is treated as an error rather than as an empty result.
			if ( mLibraryIds.Count == 0 )
			{
				perfLog.Dispose();
				throw new COMException ("No libraries available", unchecked((int)0x80004005));
			}

			// The language is applied on each call, so one prepared query can be searched in
			// different languages.
			mQuery.lang = lang; //inventor teaches us that the default lang supported by loc is ssytem.current

			//loop thru each of the libraries
			int nerr = 0;
			// Each library is searched with its id (the value) and merged under its GUID (the
			// key). An exception from the service call or from the merge counts that library as
			// failed and the loop goes on; rows merged before the exception stay in the results.
			foreach ( KeyValuePair<String,string> libDictProp in mLibraryIds )
			{
				String libraryId = libDictProp.Value;
				try 
				{ 
					XmlNode serverResultsNode = ContentServiceMethods.Search ( secCtxt, libraryId, mQuery , recurse);
					MergeQueryResults ( serverResultsNode , libDictProp.Key );  
				}
				catch (System.Exception)
				{
					//ignore
					nerr++;
				}
			}
			// With tracing on, appends the seconds between the time stored by the latest SetQuery
			// and now, followed by a semicolon, to CCSearch.csv in the same per-day folder; errors
			// are swallowed.
			if ( Environment.GetEnvironmentVariable("INVENTOR_TRACECCSEARCH") == "1" )
			{
				try 
				{
					DateTime now = DateTime.Now;

					// figure out where to make trace dir (%TEMP%)
					string path =  Environment.GetEnvironmentVariable("TMP") ;

					// now with date (make it flat dir for upload)
					path =  System.IO.Path.Combine(path,string.Format("CCTRACESEARCH\\{0}_{1}_{2}", 
						now.Year, now.Month, now.Day));

					 using (var sr = new StreamReader(@System.IO.Path.Combine(path,"CCQueryStart.log")))
					 {
						 string contents;
						 if (!String.IsNullOrEmpty(contents = sr.ReadLine()))
						 {
							 TimeSpan tp = now.TimeOfDay - TimeSpan.Parse(contents);
							 using (StreamWriter sw1 = new StreamWriter(System.IO.Path.Combine(path,"CCSearch.csv"), true))
							 {
								 sw1.Write(tp.TotalSeconds.ToString()+";");
							 }
						 }
					 }
				}
				catch
				{
				}
			}
			perfLog.Dispose();

			
			//full failure
			if ( nerr == mLibraryIds.Count )
			{
				return false;
			}

			return true;
		}

      /// <summary>
      /// Rewrites a constraint in place when its InternalName matches MATERIAL_INTERNALNAME
      /// ignoring case. Each Property child with a non-empty Value has that value turned into an
      /// internal name by InvokeHelper, then into Base64 of its UTF-16LE bytes; for example, ab
      /// gives YQBiAA==. The constraint's InternalName then becomes MATERIALREF_INTERNALNAME.
      /// Values whose extracted name is empty are left unchanged.
      /// </summary>
      private static void ReplaceMaterialConstraintByRef(XmlNode constraintNode)
      {
         XmlElement constraintElem = constraintNode as XmlElement;
         if (constraintElem == null)
            return;
         if (String.Compare(constraintElem.GetAttribute("InternalName"), MATERIAL_INTERNALNAME, /*ignoreCase*/ true) != 0)
            return;

         foreach (XmlNode node in constraintElem.SelectNodes("Property") )
         {
            XmlElement element = node as XmlElement;
            if (element != null)
            {
               string refKeyStr = element.GetAttribute("Value");
               if (!String.IsNullOrEmpty(refKeyStr))
               {
                  string intNameMaterial = InvokeHelper.ExtractIntNameFromRefKey(refKeyStr);
                  if (!String.IsNullOrEmpty(intNameMaterial))
                  {
                     string materialIntName = Convert.ToBase64String(Encoding.Unicode.GetBytes (intNameMaterial));
                     if (!String.IsNullOrEmpty(materialIntName))
                     {
                        constraintElem.SetAttribute("InternalName", MATERIALREF_INTERNALNAME);
                        element.SetAttribute("Value", materialIntName);
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Binds a reference key string to an object in the given document and, if that object is a
      /// material, returns its internal name as Base64 of UTF-16LE bytes through
      /// materialInternalName. Any exception, including one raised when the bound object is not a
      /// material, gives false.
      /// </summary>
      private static bool MatIntNameByRefKey(Inventor.Document doc, string refKeyStr, ref string materialInternalName)
      {
         try
         {
            byte[] refKey = new byte[0];
            Inventor.ReferenceKeyManager ReferenceKeyMgr = doc.ReferenceKeyManager;
            ReferenceKeyMgr.StringToKey(refKeyStr, ref refKey);
            object context;
            object boundObj = null;
            context = null;
            Inventor.Material material = null;
            boundObj = ReferenceKeyMgr.BindKeyToObject(ref refKey, 0, out context);
            material = boundObj as Inventor.Material;
            materialInternalName = material.InternalName;

            materialInternalName = System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(materialInternalName));
         }
         catch (System.Exception)
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Returns the first non-null document whose FullFileName contains filename as a
      /// case-sensitive substring. It returns null when no document matches or when enumeration
      /// throws.
      /// </summary>
      private static Inventor.Document FindDocument(Inventor.Documents documents, string filename)
      {
         try
         {
            foreach (Inventor.Document document in documents)
            {
               if (document == null)
                  continue;
               if (document.FullFileName.Contains(filename) == true)
               {
                  return document;
               }
            }
         }
         catch
         {
            return null;
         }
         return null;
      }
	}
	class InvokeHelper
	{
      /// <summary>
      /// Loads the CCCBL assembly and calls the static IntNameFromRefKey(string) on
      /// ManagedIndexer.Utils by reflection on every call. Load, lookup or invocation errors
      /// propagate to the caller, which for the material rewrite means out of SetQuery.
      /// </summary>
      public static string ExtractIntNameFromRefKey(string strRefKey)
      {
         Assembly asm = System.Reflection.Assembly.Load("CCCBL");
         Type utilsClass = asm.GetType("ManagedIndexer.Utils");
         Type[] parameterTypes = new Type[1];
         object[] args;

         parameterTypes[0] = Type.GetType("System.String");
         MethodInfo getIntName = utilsClass.GetMethod("IntNameFromRefKey", parameterTypes);
         args = new object[1];
         args[0] = strRefKey;
         return (string)getIntName.Invoke(null, args);
      }
   }
}
