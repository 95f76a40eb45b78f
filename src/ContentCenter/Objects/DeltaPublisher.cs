using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Security.Cryptography;
using System.Collections;
using Connectivity.Library.Common.ContentCenter.Objects;
using System.Collections.Generic;


namespace Connectivity.Library.Common.ContentCenter.Objects
{
	public class DeltaPublisher
	{
		Guid m_famGuid;
		private const string tag_DerivedFamilyInfo	= "DerivedFamilyInfo";
		private const string tag_LibraryName 		= "LibName";
		private const string tag_ServerName 		= "LibServer";
		private const string tag_InternalName 		= "LibInternalName";
		private const string tag_RevisionGuid 		= "SrcRevision"; //The revision that this family was derived from.
		private const string tag_DerivationDepth	= "Depth"; //Nth derivative from an original parent

		private const string xPath_RevisionDepthAttr	=   "@Depth";
		private const string xPath_DerivedRevision		=	"/DerivedFamilyInfo/@Depth";

		private const string XmlSchemaNamespace = "http://www.autodesk.com/msd/plm/schema/library";
		
		public DeltaPublisher(Guid familyGuid)
		{
			m_famGuid = familyGuid;
		}

		//UpdatePacket() overloaded for XmlDocument, bytes, string

		/// <summary>
		/// Updates the data packet for the given package to the new xml.  If it doesn't exist then create it.
		/// </summary>
		/// <param name="package">The package to update.</param>
		/// <param name="aspect">The packet aspect.</param>
		/// <param name="dataXml">The xml to publish to the store.</param>
		public static void UpdatePacket( ref ContentPackage.Package package, string aspect, string index, XmlDocument dataXml)
		{
			if (dataXml == null) {return;}
			ContentPackage.PackageObjectType familyObjType = package.Objects[0].GetObjectType("Family",XmlSchemaNamespace);

			ContentPackage.PackagePacket packet = (ContentPackage.PackagePacket) familyObjType.GetPackagePacket(aspect,XmlSchemaNamespace,index);

			//if the packet exists set the data or create a new packet with the xml data.
			if (packet != null)
			{
				packet.Data.SetDataXML(dataXml);
			}
			else
			{
				packet = (ContentPackage.PackagePacket)familyObjType.AddPackagePacket(aspect,XmlSchemaNamespace,index);
				packet.Data.SetDataXML(dataXml);
				packet.Data.Format = "XML"; 
			}
		}

		/// <param name="sXml">The xml to publish to the store as a string.</param>
		public static void UpdatePacket( ref ContentPackage.Package package, string aspect, string index, string sXml)
		{
			if (sXml == "") {return;}
			ContentPackage.PackageObjectType familyObjType = package.Objects[0].GetObjectType("Family",XmlSchemaNamespace);
			ContentPackage.PackagePacket packet = (ContentPackage.PackagePacket) familyObjType.GetPackagePacket(aspect,XmlSchemaNamespace,index);

			//if the packet exists set the data or create a new packet with the xml data
			if (packet != null)
			{
				packet.Data.SetXMLString(sXml);
			}
			else
			{
				packet = (ContentPackage.PackagePacket)familyObjType.AddPackagePacket(aspect,XmlSchemaNamespace,index);
				packet.Data.SetXMLString(sXml);
				packet.Data.Format = "XML";
			}

		}

		/// <summary>
		/// Updates the data packet for the given package to the new byte array.  If it doesn't exist then create it.
		/// </summary>
		/// <param name="package">The package to update.</param>
		/// <param name="aspect">The packet aspect.</param>
		/// <param name="bytes">The byte array to publish to the store.</param>
		/// <param name="format">The format of the file.</param>
		public static void UpdatePacket( ref ContentPackage.Package package, string aspect, string index, byte[] bytes, string format)
		{
			if (bytes == null) {return;}
			ContentPackage.PackageObjectType familyObjType = package.Objects[0].GetObjectType("Family",XmlSchemaNamespace);
			ContentPackage.PackagePacket packet = (ContentPackage.PackagePacket) familyObjType.GetPackagePacket(aspect,XmlSchemaNamespace,index);

			//if the packet exists set the data or create a new packet with the xml data
			if (packet == null) 
			{
				packet = (ContentPackage.PackagePacket)familyObjType.AddPackagePacket(aspect,XmlSchemaNamespace,index);
			}
			
			packet.Data.SetDataUncompressedBytes(bytes);
			packet.Data.Format = format;
		}

		public static int getDerivationDepth(ContentPackage.Package package)
		{
			ContentPackage.PackagePacket packet = (ContentPackage.PackagePacket) package.Objects[0].GetObjectType("Family",XmlSchemaNamespace).GetPackagePacket("DerivativeFamilyInfo", XmlSchemaNamespace, null);
			if(packet == null) return 0;
			XmlDocument derivedFamilyInfoXml = packet.Data.GetDataXML();

			XmlNode depthAttr = derivedFamilyInfoXml.SelectSingleNode(xPath_DerivedRevision);
			int depth = 0;
			if(depthAttr != null)
			{
				string depthStr = depthAttr.InnerText;
				try
				{
					depth = int.Parse(depthStr);
				}
				catch(FormatException)
				{
					depth = 0;
				}
				catch(OverflowException)
				{
					depth = 0;
				}
			}
			else
			{
				return 0;
			}
			return depth;
		}

		/// <summary>
		/// Generates Derivative family info which will be used when user derives family in level 2. 
		/// DerivedFamilyInfo include :
		/// 1. Parent family lib name
		/// 2. Parent family server name
		/// 3. Parent family lib internal name
		/// 4. Parent family revision
		/// 5. The derivation depth
		/// </summary>
		/// <param name="srcLibName">Parent family lib name</param>
		/// <param name="serverName">Parent family server name</param>
		/// <param name="libID">Parent family lib internal name</param>
		/// <param name="package">Parent family package</param>
		/// <returns>DerivedFamilyInfo xml</returns>
		public static XmlDocument generateDerivativeFamilyInfo(string srcLibName, string serverName, 
			string libID, ContentPackage.Package package)
		{
			XmlDocument xdoc = new XmlDocument();
			XmlElement docElem = xdoc.CreateElement(tag_DerivedFamilyInfo);
			xdoc.AppendChild(docElem);
			docElem.SetAttribute(tag_LibraryName, srcLibName);
			docElem.SetAttribute(tag_ServerName,  serverName);
			docElem.SetAttribute(tag_InternalName, libID);
			
			string srcRev = package.Objects[0].ObjectTypes[0].TypeRevision.ToString();
			docElem.SetAttribute(tag_RevisionGuid, srcRev);
			int depth = getDerivationDepth(package) + 1;
			docElem.SetAttribute(tag_DerivationDepth, depth.ToString());
			return xdoc;
		}

		public static XmlDocument generateDeltaTableXml(ref XmlDocument familyTableXml, ref XmlDocument updatedTableXml, ref bool somethingChanged)
		{
			return generateDeltaTableXml(ref familyTableXml, ref updatedTableXml, ref somethingChanged, false);
		}

		/// <summary>
		///   This one currently computes deltaTable by first compose deltaTable xml and then compose DeltaTable.
		/// </summary>
		/// <param name="familyTableXml"> family table xml</param>
		/// <param name="updatedTableXml"> updated family table xml of current design</param>
		/// <param name="somethingChanged"> whether the new family has changed the definition of parent family</param>
		/// <returns>generated DeltaTableXml</returns>
		public static XmlDocument generateDeltaTableXml(ref XmlDocument familyTableXml, ref XmlDocument updatedTableXml, 
			ref bool somethingChanged, bool justiPropMapping)
		{
			somethingChanged = false;
			XmlDocument deltaXml = null;
			
			DataSet parentDS = new DataSet();
			XmlNodeReader reader = new XmlNodeReader(familyTableXml);
			parentDS.ReadXml(reader);
			reader.Close();

			DataSet updatedDS = new DataSet();
			reader = new XmlNodeReader(updatedTableXml);
			updatedDS.ReadXml(reader);
			reader.Close();

			DataSet deltaTableDS = new DataSet("DeltaTable");
			deltaTableDS.BeginInit();
			DataTable dt = deltaTableDS.Tables.Add("ForwardDeltaTableData");
			DataTable deletedCellDT = deltaTableDS.Tables.Add("ForwardDeltaTableDeletedCellData");
			generateDeltaTableData(parentDS, ref updatedDS, ref dt, ref deletedCellDT, ref somethingChanged,justiPropMapping);
			dt = deltaTableDS.Tables.Add("BackwardDeltaTableData");
			deletedCellDT = deltaTableDS.Tables.Add("BackwardDeltaTableDeletedCellData");
			generateDeltaTableData(updatedDS, ref parentDS, ref dt, ref deletedCellDT, ref somethingChanged, justiPropMapping);
			
			if(deltaTableDS != null)
			{
				//Creating deltaTableXml from deltaTableDS
				MemoryStream mStream = new MemoryStream();
				deltaTableDS.WriteXml(mStream, XmlWriteMode.WriteSchema);
				mStream.Position = 0;
				deltaXml = new XmlDocument();
				deltaXml.Load(mStream);
			}

			if (parentDS != null)
			{
				MemoryStream mStream = new MemoryStream();
				parentDS.WriteXml(mStream, XmlWriteMode.WriteSchema);
				mStream.Position = 0;
				familyTableXml.Load(mStream);
			}

			if (updatedDS != null)
			{
				MemoryStream mStream = new MemoryStream();
				updatedDS.WriteXml(mStream, XmlWriteMode.WriteSchema);
				mStream.Position = 0;
				updatedTableXml.Load(mStream);
			}

			return deltaXml;
		}

		/// <summary>
		/// Generates DeltaTable based on the difference between sourceDS and destinationDS.
		/// DeltaTable records operations from destinationDS on sourceDS.
		/// Action values:
		///		ForwardDeltaTable: inserted, deleted, modified, unchanged as for family table
		///		BackwardDeltaTable: deleted, inserted, modified, unchanged as for family table
		/// </summary>
		/// <param name="sourceDS"> The source DataSet </param>
		/// <param name="destinationDS">The destination DataSet</param>
		/// <param name="dt"> The table saving delta information between destinationDS and sourceDS </param>
		/// <param name="deletedCellDT"> The table saving deleted cell information </param>
		/// <param name="somethingChanged"> tell whether the destinationDS is heterogenous to sourceDS </param>
		private static void generateDeltaTableData(DataSet sourceDS, ref DataSet destinationDS, 
			ref DataTable dt, ref DataTable deletedCellDT, ref bool somethingChanged, bool justiPropMapping)
		{
			dt.ExtendedProperties.Add("Action","unchanged");
			if(String.Compare(sourceDS.Tables[0].ExtendedProperties["controlColumns"].ToString(),
				destinationDS.Tables[0].ExtendedProperties["controlColumns"].ToString())!=0)
			{
				somethingChanged = true;
				dt.ExtendedProperties["Action"] = "modified";
				dt.ExtendedProperties.Add("controlColumns", destinationDS.Tables[0].ExtendedProperties["controlColumns"].ToString());
			}

			DataColumnCollection sourceColumns = sourceDS.Tables["TableData"].Columns;
			DataColumnCollection destinationColumns = destinationDS.Tables["TableData"].Columns;
			
			//Record the columns of destination into dt
			foreach(DataColumn c in destinationColumns)
			{
				dt.Columns.Add(c.ColumnName).ExtendedProperties.Add("Action","unchanged");
			}

			Hashtable columnNameMapSrc2Dest = new Hashtable();
			Hashtable columnNameMapDest2Src = new Hashtable();
			foreach(DataColumn destinationC in destinationColumns)
			{
				//also need to detect not exist columns
				DataColumn sourceC = sourceColumns[destinationC.ColumnName];
				if (sourceC == null  && destinationC.ExtendedProperties.Contains("mappedColumnName"))
				{
					sourceC = sourceColumns[destinationC.ExtendedProperties["mappedColumnName"].ToString()];
					if (sourceC == null) continue;
					if (!sourceC.ExtendedProperties.Contains("mappedColumnName"))
					{
						sourceC.ExtendedProperties.Add("mappedColumnName",destinationC.ColumnName.ToString());
					}
				}
				if(sourceC == null)
				{
					if (!justiPropMapping)
					{
						//column only in destination DataSet, insertion operation take place.
						DataColumn deltaColumn = dt.Columns[destinationC.ColumnName];
						deltaColumn.ExtendedProperties["Action"] = "inserted";
						somethingChanged = true;
						//add properties in destination Column to delta Column
						foreach(string property in destinationC.ExtendedProperties.Keys)
						{
							deltaColumn.ExtendedProperties.Add(property,destinationC.ExtendedProperties[property]);
						}
					}
				}
				else
				{	
					//for the column, in DestinationDS it has different name from the name in parent DS.
					//we need to record this information.
					//Important : this is the key to resolve old and DA content center legacy families
					if( sourceC.ColumnName != destinationC.ColumnName)
					{
						DataColumn deltaColumn = dt.Columns[destinationC.ColumnName];
						deltaColumn.ExtendedProperties["Action"] = "modified";
						somethingChanged = true;
						deltaColumn.ExtendedProperties.Add("mappedColumnName", sourceC.ColumnName);
						columnNameMapDest2Src.Add(sourceC.ColumnName, destinationC.ColumnName);
						columnNameMapSrc2Dest.Add(destinationC.ColumnName, sourceC.ColumnName);
					}
					//columns present in both DataSet, property modification might happen.
					foreach(string property in destinationC.ExtendedProperties.Keys)
					{
						//mappedColumnName is test case for column name modification action.
						if(property == "mappedColumnName")
							continue;
						
						if (justiPropMapping && property != "controlledInventorProperty") continue;
						if(!sourceC.ExtendedProperties.Contains(property) || 
							destinationC.ExtendedProperties[property].ToString() != sourceC.ExtendedProperties[property].ToString())
						{
							DataColumn deltaColumn = dt.Columns[destinationC.ColumnName];
							deltaColumn.ExtendedProperties["Action"] = "modified";
							somethingChanged = true;
							deltaColumn.ExtendedProperties.Add(property,destinationC.ExtendedProperties[property]);
						}
					}
					//modification of def on element can only be tested here, since there is no way to tell whether
					//columns have same name are intended to different properties or not.  
					if (!justiPropMapping)
					{
						foreach(string property in sourceC.ExtendedProperties.Keys)
						{
							if(!destinationC.ExtendedProperties.Contains(property))
							{
								DataColumn deltaColumn = dt.Columns[destinationC.ColumnName];
								deltaColumn.ExtendedProperties["Action"] = "modified";
								somethingChanged = true;
								deltaColumn.ExtendedProperties.Add(property,null);
							}
						}
					}
				}
			}
			
			if (!justiPropMapping)
			{
				//first detect the missing columns
				foreach (DataColumn sourceC in sourceColumns)
				{
					if (!columnNameMapDest2Src.ContainsKey(sourceC.ColumnName) && destinationColumns[sourceC.ColumnName] == null )
					{
						dt.Columns.Add(sourceC.ColumnName).ExtendedProperties.Add("Action", "deleted");
						somethingChanged = true;
					}
				}

				//Add Action column in dt
				dt.Columns.Add("Action");

				deletedCellDT.Columns.Add("RID");
				deletedCellDT.Columns.Add("Action");	
			
				//Record Action column add the row delta of each row between sourceDS and destinationDS
				//first generate the map between RowId and row position, which will be used to retrieve position information of delta properties
				DataRowCollection sourceRows = sourceDS.Tables["TableData"].Rows;
				DataRowCollection destinationRows = destinationDS.Tables["TableData"].Rows;
				Hashtable sourceRID2Pos = new Hashtable();
				Hashtable destinationRID2Pos = new Hashtable();

				Hashtable destination2sourceMap = new Hashtable(); //the rows with keys presents the rows exists in destination table, with null value it presents the row doesn't exist
																	//in source table.
				for (int i = 0; i < destinationRows.Count; i++)
				{
					DataRow dr = destinationRows[i];
					destinationRID2Pos.Add(dr["RID"].ToString(), i);
				}

				for (int i = 0; i < sourceRows.Count; i++)
				{
					DataRow dr = sourceRows[i];
					sourceRID2Pos.Add(dr["RID"].ToString(), i);
				}

				foreach (string RID in destinationRID2Pos.Keys)
				{
					if (sourceRID2Pos.ContainsKey(RID))
					{
						destination2sourceMap.Add(int.Parse(destinationRID2Pos[RID].ToString()), int.Parse(sourceRID2Pos[RID].ToString()));
					}
					else
					{
						destination2sourceMap.Add(int.Parse(destinationRID2Pos[RID].ToString()), null);
					}
				}

				Hashtable RID2Pos = new Hashtable(); //it stores the rows in delta table DataSet
				Hashtable deletedCellRID2Pos = new Hashtable(); //it stores the rows in deleted cell delta sheet.

				for (int i = 0; i < destinationRows.Count; i++)
				{
					DataRow destinationDR = destinationRows[i];
					if (destination2sourceMap[i] == null)//target DataSet contains row that is not in source DataSet
					{
						//row in destination doesn't exist in source, insertion operation has taken place.
						DataRow dr = dt.NewRow();
						dr["Action"] = "inserted";
						somethingChanged = true;

						//get properties from destinationDS's corresponding sheet to copy them to deltaTable
						foreach(DataColumn dc in destinationColumns)
						{
							if(destinationDR[dc.ColumnName] != null)
							{
								dr[dc.ColumnName] = destinationDR[dc.ColumnName];
							}
						}
						dt.Rows.Add(dr);
						RID2Pos.Add(destinationDR["RID"], dt.Rows.Count-1);
						continue;
					}
					else
					{
						DataRow sourceDR = sourceRows[(int)destination2sourceMap[i]];
					
						//row content modification take place
						foreach(DataColumn destinationC in destinationColumns)
						{
							string destinationColumnName = destinationC.ColumnName;
							string sourceColumnName = destinationC.ColumnName;
							if(columnNameMapSrc2Dest.Contains(destinationColumnName))
							{
								sourceColumnName = columnNameMapSrc2Dest[destinationColumnName].ToString();
							}
							if(destinationDR[destinationColumnName] is DBNull)
							{
								//do not record empty content
							}
							else
							{
								if(!sourceColumns.Contains(sourceColumnName) || sourceDR[sourceColumnName] is DBNull
									||
									destinationDR[destinationColumnName].ToString() != sourceDR[sourceColumnName].ToString()
									)
								{
									DataRow deltaDR = null;
									if(!RID2Pos.Contains(destinationDR["RID"]))
									{
										//first check whether there are rows present in dt already, otherwise, generate new row;
										deltaDR = dt.NewRow();
										deltaDR["Action"] = "modified";
										somethingChanged = true;
										deltaDR["RID"] = destinationDR["RID"];
										dt.Rows.Add(deltaDR);
										RID2Pos.Add(destinationDR["RID"], dt.Rows.Count - 1);
									}
										deltaDR = dt.Rows[(int)RID2Pos[destinationDR["RID"]]];
										deltaDR[destinationColumnName] = destinationDR[destinationColumnName];

								}
							}
						}

						//for empty content needs to be deleted.
						foreach(DataColumn sourceC in sourceColumns)
						{
							string destinationColumnName = sourceC.ColumnName;
							string sourceColumnName = sourceC.ColumnName;
							if(columnNameMapDest2Src.Contains(sourceColumnName))
							{
								destinationColumnName = columnNameMapDest2Src[sourceColumnName].ToString();
							}

							if(sourceDR[sourceColumnName] is DBNull)
							{
								//no record needed
							}
							else
							{
								if(!destinationColumns.Contains(destinationColumnName) || destinationDR[destinationColumnName] is DBNull)
								{
									if (!deletedCellDT.Columns.Contains(destinationColumnName))
									{
										deletedCellDT.Columns.Add(destinationColumnName);
									}
									DataRow deltaDR = null;
									if(!deletedCellRID2Pos.Contains(sourceDR["RID"]))
									{
										//first check whether there are rows present in dt already, otherwise, generate new row;
										deltaDR = deletedCellDT.NewRow();
										deltaDR["RID"] = sourceDR["RID"];
										deletedCellDT.Rows.Add(deltaDR);
										deletedCellRID2Pos.Add(sourceDR["RID"], deletedCellDT.Rows.Count - 1);
									}
									
									somethingChanged = true;
									deltaDR = deletedCellDT.Rows[(int)deletedCellRID2Pos[sourceDR["RID"]]];
									deltaDR[destinationColumnName] = "deleted";
								}
							}
						}
					}				
				}

				for (int i = 0; i < sourceRows.Count; i++)
				{
					if (!destination2sourceMap.ContainsValue(i)) //source DataSet contains a row that is not in target DataSet
					{
						DataRow dr = dt.NewRow();
						dr["Action"] = "deleted";
						somethingChanged = true;
						dr["RID"] = sourceRows[i]["RID"];
						dt.Rows.Add(dr);
						RID2Pos.Add(dr["RID"], dt.Rows.Count - 1);
					}
				}
			}
			foreach(DataColumn dc in destinationColumns)
			{
				if(dc.ExtendedProperties.Contains("mappedColumnName"))
				{
					dc.ExtendedProperties.Remove("mappedColumnName");
				}
			}
		}
		
		/// <summary>
		/// Merge deltaTableXml into familyTableXml, and return the merged XmlDocument
		/// </summary> 
		/// <param name="familyTableXml"> family table xml of current design </param>
		/// <param name="deltaTableXml"> deltaTableXml of delta authoring </param>
		/// <param name="direction"> forward or backward </param>
		/// <returns> Merged XmlDocument</returns>
		public static XmlDocument mergeDeltaTableXml(XmlDocument familyTableXml, XmlDocument deltaTableXml, 
			string direction, ref List<string> inUsingColumns, ref List<string> inUsingRows)
		{
			XmlDocument mergedXml = null;
			DataSet tableDS = new DataSet();
			XmlNodeReader reader = new XmlNodeReader(familyTableXml);
			tableDS.ReadXml(reader);
			reader.Close();

			DataSet deltaDS = new DataSet();
			reader = new XmlNodeReader(deltaTableXml);
			deltaDS.ReadXml(reader);
			reader.Close();
			
			DataTable dt = null, deletedCellDT = null;

			bool bForward = false;

			direction = direction.ToLower();
			if(direction == "forward")
			{
				dt = deltaDS.Tables["ForwardDeltaTableData"];
				deletedCellDT = deltaDS.Tables["ForwardDeltaTableDeletedCellData"];
				bForward = true;
			}
			if(direction == "backward")
			{
				dt = deltaDS.Tables["BackwardDeltaTableData"];
				deletedCellDT = deltaDS.Tables["BackwardDeltaTableDeletedCellData"];
			}

			mergeDeltaTableData(ref tableDS, dt, deletedCellDT, ref inUsingColumns, ref inUsingRows, bForward);
		
			if(tableDS != null)
			{
				MemoryStream mStream = new MemoryStream();
				tableDS.WriteXml(mStream, XmlWriteMode.WriteSchema);
				mStream.Position = 0;
				mergedXml = new XmlDocument();
				mergedXml.Load(mStream);
			}
			
			return mergedXml;
		}
		
		/// <summary>
		/// Merge deltaTable into familyTable
		/// </summary>
		/// <param name="tableDS"> The DataSet of target data that will be transformed</param>
		/// <param name="dt"> The delta Table showing difference between tableDS and the expected DataSet </param>
		/// <param name="deletedCellDT"> The delta Table showing difference between tableDS and the expected DataSet for deleted cells </param>
		/// <param name="bForward"> tell whether it's forward or backward merging </param>
		public static void mergeDeltaTableData(ref DataSet tableDS, 
			DataTable dt, DataTable deletedCellDT, 
			ref List<string> inUsingColumns, ref List<string> inUsingRows, bool bForward)
		{
			//columns are first modified

			DataTable table = tableDS.Tables["TableData"];

			//control column attributes
			if(dt.ExtendedProperties["Action"] != null	&&
				dt.ExtendedProperties["Action"].ToString().CompareTo("modified") == 0)
			{
				table.ExtendedProperties["controlColumns"] = dt.ExtendedProperties["controlColumns"].ToString();
			}

			Hashtable columnNameMap = new Hashtable();
			//control general column properties
			foreach(DataColumn dc in dt.Columns)
			{
				if(dc.ColumnName == "Action")
					continue;
				string action = dc.ExtendedProperties["Action"].ToString();
				
				switch(action)
				{
					case "inserted":
						DataColumn newColumn = null;
						try
						{
							newColumn = table.Columns.Add(dc.ColumnName);
							foreach(string property in dc.ExtendedProperties.Keys)
							{
								if(property != "Action")	
									newColumn.ExtendedProperties.Add(property, dc.ExtendedProperties[property]);
							}
						}
						catch(DuplicateNameException)
						{
							continue;
						}
						break;
					case "modified":
						if(dc.ExtendedProperties.Contains("mappedColumnName"))
						{
							string mappedColumnName = dc.ExtendedProperties["mappedColumnName"].ToString();
							columnNameMap.Add(dc.ColumnName, mappedColumnName);
							newColumn = table.Columns[mappedColumnName];
							newColumn.ColumnName = dc.ColumnName;
						}
						//other modification is directly stored to newColumn object.
						newColumn = table.Columns[dc.ColumnName];
						if(newColumn != null)
						{
							foreach(string property in dc.ExtendedProperties.Keys)
							{
								if(property != "Action")
								{
									if(dc.ExtendedProperties[property] == null)
										newColumn.ExtendedProperties.Remove(property);
									else
										newColumn.ExtendedProperties[property] = dc.ExtendedProperties[property];
								}
							}
						}
						break;
					case "deleted":
						try
						{
							//in the case of forward resolution of partsList template, we will ignore deletion
							//if column is used in partsList
							if ( bForward && inUsingColumns.Contains(dc.ColumnName) )
								continue;
							table.Columns.Remove(dc.ColumnName);
						}
						catch(ArgumentException)
						{
							continue;
						}
						break;
					default:
						continue;
				}
			}

			//row properties needs to be manipulated.
			Hashtable sRID2Pos = new Hashtable();
			Hashtable tRID2Pos = new Hashtable();
			Hashtable tPos2srcPos = new Hashtable();
			Hashtable destination2sourceMap = new Hashtable(); //the rows with keys presents the rows exists in destination table, with negative keys it presents the row doesn't exist
			//in source table.
			ArrayList compactList = new ArrayList();

			for(int i = 0; i < table.Rows.Count; i++)
			{
				DataRow dr = table.Rows[i];
				sRID2Pos.Add(dr["RID"], i);
			}
			for(int i = 0; i < dt.Rows.Count; i++)
			{
				DataRow dr = dt.Rows[i];
				tRID2Pos.Add(dr["RID"], i);
			}
			
			int previousRow = 0;
			foreach(string RID in tRID2Pos.Keys)
			{
				if(sRID2Pos.ContainsKey(RID))
				{
					tPos2srcPos.Add(tRID2Pos[RID], sRID2Pos[RID]);
					destination2sourceMap.Add(sRID2Pos[RID], tRID2Pos[RID]);
				}
				else
				{
					previousRow--;
					tPos2srcPos.Add(tRID2Pos[RID], previousRow);
					destination2sourceMap.Add(previousRow, tRID2Pos[RID]);
				}
			}

			ArrayList ascendingPosList = new ArrayList(tPos2srcPos.Values);
			ascendingPosList.Sort();

			foreach(int index in ascendingPosList)
			{
				compactList.Add(destination2sourceMap[index]);
			}

			//before manipulating each Row, first we need to synchronize the columns in case
			//column rename occurred
			DataColumnCollection tableColumns = table.Columns;
			//row properties are manipulated from back to front so that row position won't get changed when deleting or inserting rows in front.
			for(int i = compactList.Count - 1; i >= 0; i--)
			{
				int tablePosition = (int)compactList[i];
				DataRow dr = dt.Rows[tablePosition];
				string action = dr["Action"].ToString();
				string targetRID = "";
				try
				{
					targetRID = dr["RID"].ToString();
				}
				catch(ArgumentException)
				{
					continue;
				}
				switch(action)
				{	
					case "inserted":
						try
						{
							if(sRID2Pos.ContainsKey(targetRID))
							{
								//row in destination already exists, need to check it
							}
							else
							{
								if(bForward && !inUsingRows.Contains(targetRID))
								{
									//row is not in using by Parts list
									break;
								}

								//row in destination table doesn't exist in table, insertion operation has taken place.
								DataRow newDataRow = table.NewRow();
								foreach(DataColumn dc in dt.Columns)
								{
									if(dc.ColumnName == "Action")
										continue;
									if(!(dr[dc.ColumnName] is DBNull))
									{
										if(tableColumns.Contains(dc.ColumnName))//we need to check because we only insert what's available.
											newDataRow[dc.ColumnName] = dr[dc.ColumnName];
									}
								}
								table.Rows.Add(newDataRow);
							}
						}
						catch(ArgumentException)
						{
							//probably back tracing is taking place, and don't need to add row twice
						}
						catch (Exception)
						{
							throw;
						}
						break;	
					case "modified":
						try
						{
							//row content modification has taken place;
							DataRow sourceDataRow = table.Rows[(int)tPos2srcPos[tablePosition]];
							foreach(DataColumn dc in dt.Columns)
							{
								if(dc.ColumnName == "Action" || dc.ColumnName == "RID")
									continue;
								if(!(dr[dc.ColumnName] is DBNull))
								{
									if(tableColumns.Contains(dc.ColumnName))//we need to check because we only modify what's available.
										sourceDataRow[dc.ColumnName] = dr[dc.ColumnName];
								}
							}
						}
						catch(ArgumentException)
						{
							//probably back tracing is taking place, in that case we don't need to modify row.
						}
						catch(IndexOutOfRangeException)
						{
							//probably back tracing is taking place, in that case we don't need to modify row.
						}
						catch (Exception)
						{
							throw;
						}
						break;
					case "deleted":
						if((int)tPos2srcPos[tablePosition] >= 0)
						{
							try
							{	
								if(bForward && inUsingRows.Contains(targetRID))
								{
									//row is in using by Parts list
									break;
								}
								DataRow sourceDataRow = table.Rows[(int)tPos2srcPos[tablePosition]];
								table.Rows.Remove(sourceDataRow);
							}
							catch(ArgumentException)
							{
								//probably back tracing is taking place, in that case we don't need to modify row.
							}
							catch(IndexOutOfRangeException)
							{
								//probably back tracing is taking place, in that case we don't need to modify row.
							}
							catch (Exception)
							{
								throw;
							}
						}
						break;
					default:
						break;
				}
			}

			//cell level modification must be done after all the other modification because cell deletion must retore an emptyness cell
			Hashtable deletedCellPos2srcPos = new Hashtable();
			Hashtable deletedCellDRID2Pos = new Hashtable();

			sRID2Pos.Clear();
			for(int i = 0; i < table.Rows.Count; i++)
			{
				DataRow dr = table.Rows[i];
				try
				{
					sRID2Pos.Add(dr["RID"], i);
				}
				catch(ArgumentException)
				{
					//in case forward rid mapping relationship has been screwed up
				}
			}
			
			//now deleting cells that should be deleted because the content change.
			//deleted cell should restore the cell to the content that's written in the deltaTable
			deletedCellPos2srcPos.Clear();
			for(int i = 0; i < deletedCellDT.Rows.Count; i++)
			{
				DataRow deletedCell = deletedCellDT.Rows[i];
				deletedCellDRID2Pos.Add(deletedCell["RID"], i);
			}
			foreach(string deletedCellRID in deletedCellDRID2Pos.Keys)
			{
				if(sRID2Pos.Contains(deletedCellRID))
				{
					deletedCellPos2srcPos.Add(deletedCellDRID2Pos[deletedCellRID], sRID2Pos[deletedCellRID]);
				}
				else
				{
					deletedCellPos2srcPos.Add(deletedCellDRID2Pos[deletedCellRID], null);
				}
			}
			//perform deleting
			for(int i = 0; i < deletedCellDT.Rows.Count; i++)
			{
				DataRow deletedCell = deletedCellDT.Rows[i];
				DataRow sourceDR = null;
				if(deletedCellPos2srcPos[i] != null)
				{
					sourceDR = table.Rows[(int)deletedCellPos2srcPos[i]];
					if(sourceDR != null)
					{
						foreach(DataColumn dc in deletedCellDT.Columns)
						{
							//modification only works to available columns
							if(tableColumns.Contains(dc.ColumnName) 
								&& dc.ColumnName != "RID" && dc.ColumnName != "Action" 
								&& !(deletedCell[dc.ColumnName] is DBNull) 
								&& (string)deletedCell[dc.ColumnName] == "deleted")
							{
								sourceDR[dc.ColumnName] = null;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Now sort the Rows of target Family Table according to inUsingRows list.
		/// 
		/// This method will physically move DataRows of target family table in order to meet
		/// the requirement; the rows not in the list follow in their old order.
		/// </summary>
		/// <param name="familyTableXml">target family table</param>
		/// <param name="inUsingRows">rows in use</param>
		public static void ResortDataRows(ref XmlDocument familyTableXml, ref List<string> inUsingRows)
		{
			DataSet ds = GenerateDeltaDataSet(familyTableXml);
			DataTable table = ds.Tables["TableData"];
			DataTable oldTable = new DataTable();
			oldTable = table.Copy();   
			table.Rows.Clear();
			Dictionary<string, DataRow> RID2Row = new Dictionary<string, DataRow>(); 

			foreach(DataRow dr in oldTable.Rows)
			{
				string RID = dr["RID"].ToString();
				RID2Row.Add(RID, dr);
			}

			foreach(string RID in inUsingRows)
			{
				if(RID2Row.ContainsKey(RID))
				{
					DataRow dr_old = RID2Row[RID];
					DataRow dr = table.NewRow();
					
					foreach(DataColumn dc in table.Columns)
					{
						dr[dc.ColumnName] = dr_old[dc.ColumnName];
					}
					
					table.Rows.Add(dr);
				}
			}
			foreach(DataRow dr_old in oldTable.Rows)
			{
				if(!inUsingRows.Contains(dr_old["RID"].ToString()))
				{
					table.ImportRow(dr_old);
				}
			}

			//now write back
			oldTable.Clear();
			MemoryStream stream = new MemoryStream();
			ds.WriteXml(stream, XmlWriteMode.WriteSchema);
			stream.Position = 0;
			familyTableXml.Load(stream);
		}
	
		/// <summary>
		/// Generate a dataset from an Xml document storing the definition of a family table.
		/// </summary>
		/// <param name="familyDeltaTableXml">Family delta definition </param>
		/// <returns>DataSet</returns>
		public static DataSet GenerateDeltaDataSet(XmlDocument familyDeltaTableXml)
		{
			DataSet ds = new DataSet();
			XmlNodeReader reader = new XmlNodeReader(familyDeltaTableXml);
			ds.ReadXml(reader);
			reader.Close();
			return ds;
		}

		/// <summary>
		/// Generate XmlDocument from a dataset.
		/// </summary>
		/// <param name="ds">DataSet to which family table definition has been loaded. </param>
		public static XmlDocument GenerateXmlFromDataSet(DataSet ds)
		{	
			XmlDocument doc = new XmlDocument();

			MemoryStream mStream = new MemoryStream();
			ds.WriteXml(mStream, XmlWriteMode.WriteSchema);
			mStream.Position = 0;
			doc.Load(mStream);

			return doc;
		}


		/// <summary>
		/// This function will check whether the empty cell of the current family table design has been 
		///		covered by the incoming families or not.
		/// </summary>
		/// <param name="delta0DS"> topological summation of forward deltas of current around the empty cell</param>
		/// <param name="deltaDS">In this case the delta published by incoming delta.</param>
		/// <returns> If the the empty cell is properly covered then return true, otherwise, return false</returns>
		public static bool GenerateConflict(DataSet delta0DS, DataSet deltaDS, ref Hashtable emptyCellMap)
		{
			bool bRes = false;
			DataColumnCollection dc_0_DC = delta0DS.Tables["ForwardDeltaTableData"].Columns;
			DataColumnCollection dc_DC = deltaDS.Tables["ForwardDeltaTableData"].Columns;
			DataRowCollection dc_DR = deltaDS.Tables["ForwardDeltaTableData"].Rows;
			DataRowCollection dc_0_DR = delta0DS.Tables["ForwardDeltaTableData"].Rows;

			List<string> ExemptColumns = new List<string>();
			ExemptColumns.Add("PreMergeRowIdR10");
			ExemptColumns.Add("PreMergeFamilyIdR10");
			ExemptColumns.Add("MERGE11");
			ExemptColumns.Add("SPLIT");
			
			ArrayList dc_0_columns = new ArrayList();
			for (int i = 0; i < dc_0_DC.Count; i++)
			{
				DataColumn dc = dc_0_DC[i];
				if (dc.ExtendedProperties["Action"] != null &&
					dc.ExtendedProperties["Action"].ToString() == "inserted" &&
					dc.ExtendedProperties["dataType"].ToString() != "string" &&
					//private family info is only valid for delta publishing
					!ExemptColumns.Contains(dc.ColumnName))
				{
					if (!dc.ExtendedProperties.Contains("formula") ||
						dc.ExtendedProperties["formula"].ToString() == "")
						dc_0_columns.Add(dc.ColumnName);
				}
			}

			ArrayList dc_columns = new ArrayList();
			for (int i = 0; i < dc_DC.Count; i++)
			{
				DataColumn dc = dc_DC[i];
				if (dc.ExtendedProperties["Action"] != null &&
					dc.ExtendedProperties["Action"].ToString() == "inserted" &&
					dc.ExtendedProperties["dataType"].ToString() != "string" &&
					//private family info is only valid for delta publishing
					!ExemptColumns.Contains(dc.ColumnName))
				{
					if (!dc.ExtendedProperties.Contains("formula") ||
						dc.ExtendedProperties["formula"].ToString() == "")
						dc_columns.Add(dc.ColumnName);
				}
			}

			ArrayList dc_0_rows = new ArrayList();
			for (int i = 0; i < dc_0_DR.Count; i++)
			{
				DataRow dr = dc_0_DR[i];
				if (dr["Action"] != null &&
					dr["Action"].ToString() == "inserted" &&
					dr["RID"] != null &&
					dr["RID"].ToString() != "")
					dc_0_rows.Add(dr["RID"].ToString());
			}

			ArrayList dc_rows = new ArrayList();
			for (int i = 0; i < dc_DR.Count; i++)
			{
				DataRow dr = dc_DR[i];
				if (dr["Action"] != null &&
					dr["Action"].ToString() == "inserted" &&
					dr["RID"] != null &&
					dr["RID"].ToString() != "")
					dc_rows.Add(dr["RID"].ToString());
			}

			if (dc_0_rows.Count > 0)
			{
				foreach (string dc_0_RID in dc_0_rows)
				{
					if (dc_columns.Count > 0)
					{ 
						emptyCellMap.Add(dc_0_RID, dc_columns);
						bRes = true;
					}
				}
			}

			if (dc_rows.Count > 0)
			{
				foreach (string dc_RID in dc_rows)
				{
					if (dc_0_columns.Count > 0)
					{ 
						emptyCellMap.Add(dc_RID, dc_0_columns);
						bRes = true;
					}
				}
			}

			return bRes;
		}

		/// <summary>
		/// This one is used to generate a structure to save the merging family table.
		/// In this structure:
		/// The first layer is a DataSet that contains all the family tables participating 
		///	in the merging process for a certain level.
		///	The columns, not rows, of family tables from the low level source
		/// are propagated.
		/// The second layer is a set of DataTables, in which DataRows are propagated.
		/// The third layer is the inner layer, which keeps track of same DataRows in 
		/// different DataTables.
		/// </summary>
		/// <param name="mergedDS"></param>
		/// <param name="familyIdTable"></param>
		/// <param name="familyIdR10Map"></param>
		/// <param name="rowIdR10Map"></param>
		/// <param name="newRowIdMap"></param>
		/// <returns></returns>
		public static DataSet GenerateMergingFamily(DataSet mergedDS, ref Hashtable familyIdTable, 
			ref Hashtable familyIdR10Map, ref Hashtable rowIdR10Map, ref Hashtable newRowIdMap)
		{
			DataSet mergingDS = new DataSet(mergedDS.DataSetName);

			//first generate DataTables to record family IDs, like M_3
			for (int i = 0; i < mergedDS.Tables[0].Rows.Count; i++)
			{
				DataRow dr = mergedDS.Tables[0].Rows[i];
				if (dr["PreMergeFamilyIdR10"].ToString() != "" &&
					dr["PreMergeRowIdR10"].ToString() != "" &&
					!familyIdTable.Contains(dr["PreMergeFamilyIdR10"].ToString()))
				{
					string familyId = dr["PreMergeFamilyIdR10"].ToString();
					Hashtable rowTable = new Hashtable();
					for (int j = 0; j < mergedDS.Tables[0].Rows.Count; j++)
					{
						DataRow rowsDr = mergedDS.Tables[0].Rows[j];
						if (familyId == rowsDr["PreMergeFamilyIdR10"].ToString())
						{
							rowTable.Add(rowsDr["PreMergeRowIdR10"].ToString(),
								rowsDr["RID"].ToString());
						}
					}
					familyIdTable.Add(familyId, rowTable);
				}				
			}
			
			//extract the PreMergeFamilyId and PreMergeRowId columns
			for (int i = 0; i < mergedDS.Tables[0].Columns.Count; i++)
			{
				DataColumn dc = mergedDS.Tables[0].Columns[i];
				if (dc.ColumnName == "PreMergeFamilyIdR10")
				{
					foreach (string property in dc.ExtendedProperties.Keys)
					{
						familyIdR10Map.Add(property, dc.ExtendedProperties[property]);
					}
				}

				if (dc.ColumnName == "PreMergeRowIdR10")
				{
					foreach (string property in dc.ExtendedProperties.Keys)
					{
						rowIdR10Map.Add(property, dc.ExtendedProperties[property]);
					}
				}
			}
			
			//Now generate merging DataSet
			foreach (string familyId in familyIdTable.Keys)
			{
				DataTable dt = mergingDS.Tables.Add(familyId);
				foreach (string property in mergedDS.Tables[0].ExtendedProperties.Keys)
				{
					dt.ExtendedProperties.Add(property, mergedDS.Tables[0].ExtendedProperties[property]);
				}

				for (int i = 0; i < mergedDS.Tables[0].Columns.Count; i++)
				{
					DataColumn dc = mergedDS.Tables[0].Columns[i];
					if (dc.ColumnName != "PreMergeFamilyIdR10" && 
						dc.ColumnName != "PreMergeRowIdR10")
					{
						DataColumn newDC = dt.Columns.Add(dc.ColumnName);
						foreach (string property in dc.ExtendedProperties.Keys)
						{
							newDC.ExtendedProperties.Add(property, dc.ExtendedProperties[property]);
						}
					}
				}

				foreach (string rowId in ((Hashtable)familyIdTable[familyId]).Keys)
				{
					for (int i = 0; i < mergedDS.Tables[0].Rows.Count; i++)
					{
						DataRow dr_merged = mergedDS.Tables[0].Rows[i];
						if (familyId == dr_merged["PreMergeFamilyIdR10"].ToString() &&
							rowId == dr_merged["PreMergeRowIdR10"].ToString())
						{
							DataRow newDr = dt.NewRow();
							for (int j = 0; j < mergedDS.Tables[0].Columns.Count; j++)
							{
								DataColumn dc = mergedDS.Tables[0].Columns[j];
								if (dc.ColumnName == "RID")
								{
									newDr[dc.ColumnName] = rowId;
									continue;
								}

								if (dr_merged[dc.ColumnName] != null &&
									dr_merged[dc.ColumnName].ToString() != "" &&
									dc.ColumnName != "PreMergeFamilyIdR10" &&
									dc.ColumnName != "PreMergeRowIdR10")
								{	
									newDr[dc.ColumnName] = dr_merged[dc.ColumnName].ToString();
								}
							}
							dt.Rows.Add(newDr);
						}
					}
				}
			}

			//extract new family rows
			for (int i = 0; i < mergedDS.Tables[0].Rows.Count; i++)
			{
				DataRow dr = mergedDS.Tables[0].Rows[i];
				string rid = string.Empty;
				if (dr["PreMergeFamilyIdR10"].ToString() == "" &&
					dr["PreMergeRowIdR10"].ToString() == "")
				{
					Hashtable addedRow = new Hashtable();
					for (int j = 0; j < mergedDS.Tables[0].Columns.Count; j++)
					{
						DataColumn dc = mergedDS.Tables[0].Columns[j];
						if (dc.ColumnName == "RID")
						{
							rid = dr[dc.ColumnName].ToString();
						}
						if (dr[dc.ColumnName] != null &&
							dr[dc.ColumnName].ToString() != "" &&
							dc.ColumnName != "PreMergeFamilyIdR10" &&
							dc.ColumnName != "PreMergeRowIdR10")
						{
							addedRow.Add(dc.ColumnName, dr[dc.ColumnName].ToString());
						}
					}

					if (rid != string.Empty)
					{
						newRowIdMap.Add(rid, addedRow);
					}
				}
			}

			return mergingDS;
		}
		
		/// <summary>
		///  knit up a big table from parts the mergingDS, familyIdTable, familyIdR10Map, rowIdR10Map, newRowIdMap.
		/// </summary>
		/// <param name="mergingDS"></param>
		/// <param name="familyIdTable"></param>
		/// <param name="familyIdR10Map"></param>
		/// <param name="rowIdR10Map"></param>
		/// <param name="newRowIdMap"></param>
		public static DataSet GenerateMergedFamily(DataSet mergingDS, Hashtable familyIdTable, 
			Hashtable familyIdR10Map, Hashtable rowIdR10Map, Hashtable newRowIdMap)
		{
			DataSet mergedDS = new DataSet(mergingDS.DataSetName);
			DataTable dt = mergedDS.Tables.Add("TableData");
			
			//add table extended properties
			for (int i = 0; i < mergingDS.Tables.Count; i++)
			{
				foreach (string property in mergingDS.Tables[i].ExtendedProperties.Keys)
				{
					if (!dt.ExtendedProperties.ContainsKey(property))
						dt.ExtendedProperties.Add(property, mergingDS.Tables[i].ExtendedProperties[property]);
				}
			}
			
			//add columns in target DataSet
			for (int i = 0; i < mergingDS.Tables.Count; i++)
			{
				for (int j = 0; j < mergingDS.Tables[i].Columns.Count; j++)
				{
					DataColumn old_dc = mergingDS.Tables[i].Columns[j];
					if (!dt.Columns.Contains(old_dc.ColumnName))
					{
						DataColumn new_dc = dt.Columns.Add(old_dc.ColumnName);
						foreach (string property in old_dc.ExtendedProperties.Keys)
						{
							new_dc.ExtendedProperties.Add(property, old_dc.ExtendedProperties[property]);
						}
					}
				}
			}

			//add two columns to save the relationship between merged and merging tables
			DataColumn newColumn = dt.Columns.Add("PreMergeFamilyIdR10");
			foreach (string property in familyIdR10Map.Keys)
			{
				newColumn.ExtendedProperties.Add(property, familyIdR10Map[property]);
			}

			newColumn = dt.Columns.Add("PreMergeRowIdR10");
			foreach (string property in rowIdR10Map.Keys)
			{
				newColumn.ExtendedProperties.Add(property, rowIdR10Map[property]);
			}

			for (int i = 0; i < mergingDS.Tables.Count; i++)
			{
				DataTable oldTb = mergingDS.Tables[i];
				Hashtable rowMap = (Hashtable)familyIdTable[oldTb.TableName];
				for (int j = 0; j < oldTb.Rows.Count; j++)
				{
					DataRow newRow = dt.NewRow();
					//assigning RIDs for old rows.
					if (!rowMap.ContainsKey(oldTb.Rows[j]["RID"].ToString()))
					{
						newRow["RID"] = Guid.NewGuid().ToString();	
					}
					else 
					{
						newRow["RID"] = (string)rowMap[oldTb.Rows[j]["RID"].ToString()];
					}

					DataRow oldRow = oldTb.Rows[j];
					for (int k = 0; k < oldTb.Columns.Count; k++)
					{
						DataColumn oldColumn = oldTb.Columns[k];
						if (oldColumn.ColumnName == "RID")
							continue;
						if (oldRow[oldColumn.ColumnName] != null && 
							oldRow[oldColumn.ColumnName].ToString() != "")
						{
							newRow[oldColumn.ColumnName] = oldRow[oldColumn.ColumnName].ToString();
						}
					}

					newRow["PreMergeRowIdR10"] = oldTb.Rows[j]["RID"].ToString();
					newRow["PreMergeFamilyIdR10"] = oldTb.TableName;

					dt.Rows.Add(newRow);
				}
			}
			
			//adding new rows
			foreach (string rid in newRowIdMap.Keys)
			{
				DataRow newRow = dt.NewRow();
				newRow["PreMergeRowIdR10"] = "";
				newRow["PreMergeFamilyIdR10"] = "";
				Hashtable props = (Hashtable)newRowIdMap[rid];
				for (int j = 0; j < mergingDS.Tables[0].Columns.Count; j++)
				{
					DataColumn mergingColumn = mergingDS.Tables[0].Columns[j];
					if (props.ContainsKey(mergingColumn.ColumnName))
					{ 
						newRow[mergingColumn.ColumnName] = props[mergingColumn.ColumnName].ToString();
					}
				}
				
				dt.Rows.Add(newRow);
			}

			return mergedDS;
		}

		/// <summary>
		/// This function will make sure that the color range formulas in the input document hold four values.
		/// </summary>
		/// <param name="familyTableXml"></param>
		public static void CorrectFamilyTableRangeFormat(ref XmlDocument familyTableXml)
		{
			try
			{
				XmlNodeReader reader = new XmlNodeReader(familyTableXml);
				DataSet tableDS = new DataSet();
				tableDS.ReadXml(reader);
				reader.Close();
				
				foreach (DataColumn c in tableDS.Tables[0].Columns)
				{
					if (c.ExtendedProperties.ContainsKey("classType") && 
						c.ExtendedProperties["classType"].ToString() == "1" &&
						c.ExtendedProperties.ContainsKey("formula") &&
						c.ExtendedProperties["formula"].ToString() != "")
					{
						string formula_s = c.ExtendedProperties["formula"].ToString();
						formula_s = formula_s.Substring(1, formula_s.Length - 2);
						string[] rangeValues = formula_s.Split(';');
						formula_s = "[";
						for (int i = 0; i < rangeValues.Length; i++)
						{
							formula_s += rangeValues[i];
							if (i < 3)
							{
								formula_s += ";";
							}
							else if (i == 3)
							{
								break;
							}
						}
						for (int j = 0; j < 3-rangeValues.Length; j++)
						{
							formula_s += ";";
						}

						formula_s += "]";
							
						c.ExtendedProperties["formula"] = formula_s;
					}
				}

				MemoryStream mStream = new MemoryStream();
				tableDS.WriteXml(mStream, XmlWriteMode.WriteSchema);
				mStream.Position = 0;
				familyTableXml.Load(mStream);
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Caught exception during correcting FamilyTable range format");
				System.Diagnostics.Trace.WriteLine(e.ToString());
			}
		}
		
		/// <summary>
		/// Make sure resource delta is
		/// (1) only one record per resource
		/// (2) the delta records are consistent across the language records
		/// </summary>
		/// <param name="userPackage"></param>
		public static void CorrectResourceDeltasInUserPackage(ref ContentPackage.Package userPackage)
		{
			if (userPackage == null) return;
			
			ContentPackage.PackageObjectType userObjType = userPackage.Objects[0].ObjectTypes[0];
			ArrayList arrResDeltaDataIndexes = null;
			userObjType.GetObjectDataIndexes("FamilyResDelta", XmlSchemaNamespace, out arrResDeltaDataIndexes);
			if (arrResDeltaDataIndexes == null) return;
			 
			for (int indexCount = arrResDeltaDataIndexes.Count, j = 0; j < indexCount; j++)
			{					
				ContentPackage.PackagePacket packet = userObjType.GetPacket("FamilyResDelta", XmlSchemaNamespace, (string)arrResDeltaDataIndexes[j]);  
				if (packet == null) continue;

				string packetAspect = packet.PacketAspect;
				string packetIndex = packet.PacketIndex;
				XmlDocument deltaXML = packet.Data.GetDataXML();
					
				RestoreMissingResDeltaRecordsAndUpdatePacket(ref userPackage, packetAspect, packetIndex, ref deltaXML);
			}
		}	

		/// <summary>
		/// Utility function to make sure that ResourceDelta aspect has 
		/// (1) only one entry for each res id
		/// (2) all the language should have the consistent delta records.
		/// If there is a resource delta record that exists only in some specific languages, 
		/// a delta with same language will be made to make the delta consistent.
		///  This happens when derived translated family is modified with a new resource, hence new record in some languages.
		/// </summary>
		/// <param name="deltaXML"></param>
		private static void RestoreMissingResDeltaRecordsAndUpdatePacket(ref ContentPackage.Package userPackage, string aspect, string index, ref XmlDocument deltaXML)
		{
			// Key: ResId, Val: Resource delta record xml
			Dictionary<string, XmlNode> res2Deltas = new Dictionary<string, XmlNode>(); 

			// Get all the record first
			// and then filled in missing records language-wise
			XmlNodeList ResNodeList = deltaXML.SelectNodes("//Resource");
			if (ResNodeList == null) return;

			foreach (XmlNode ResNode in ResNodeList)
			{
				string ResId = ((XmlElement)ResNode).GetAttribute("resid");
				if (string.IsNullOrEmpty(ResId)) continue;

				if (res2Deltas.ContainsKey(ResId)) continue;
				
				res2Deltas.Add(ResId, ResNode);
			}

			// Now check if that's missing also in other lang aspects
			XmlNodeList CCDeltaNodeList = deltaXML.SelectNodes("/FamilyResDelta//CCDelta"); // make it an absolute path to make it perform better.
			if (CCDeltaNodeList == null) return;

			List<string> foundLanguages = new List<string>();
			foreach (XmlNode CCDelta in CCDeltaNodeList)
			{
				string language = ((XmlElement)CCDelta).GetAttribute("Index");
				foundLanguages.Add(language);
				foreach (string sResId in res2Deltas.Keys)
				{
					string format_s = string.Format("./Resource[@resid = \"{0}\"]", sResId);
					XmlNode xDelta = CCDelta.SelectSingleNode(format_s);
					if (xDelta == null)
					{
						// To sync res deltas explicitly to make all the deltas consistent
						XmlNode newDelta = res2Deltas[sResId].CloneNode(true);
						CCDelta.AppendChild(newDelta);
					}
				}
			}

			//Now we check if each language exists

			foreach (string language in DeltaUtils.m_AllCCLanguages)
			{
				if (!foundLanguages.Contains(language))
				{
					XmlElement CCDelta_clone = (XmlElement)deltaXML.SelectSingleNode("/FamilyResDelta/CCDelta").CloneNode(true);
					CCDelta_clone.SetAttribute("Index", language);
					deltaXML.DocumentElement.AppendChild(CCDelta_clone);
				}
			}

			UpdatePacket(ref userPackage, aspect, index, deltaXML);
		}

		/// <summary>
		/// R2.1: All G_L should be replaced B_L
		/// </summary>
		/// <param name="familyTableXml"></param>
		public static void CorrectFamilyFormula(ref XmlDocument familyTableXml)
		{
			try
			{
				XmlNodeReader reader = new XmlNodeReader(familyTableXml);
				DataSet tableDS = new DataSet();
				tableDS.ReadXml(reader);
				reader.Close();

				bool bIsRealFamilyTable = false;
				foreach (DataColumn column in tableDS.Tables[0].Columns)
				{
					if (string.Compare(column.ColumnName, "B_L", true) == 0)
					{
						bIsRealFamilyTable = true;
						break;
					}
				}

				if (bIsRealFamilyTable)
				{
					DataColumnCollection columns = tableDS.Tables[0].Columns;
					foreach (DataColumn c in columns)
					{
						if (c.ExtendedProperties.ContainsKey("formula") &&
							c.ExtendedProperties["formula"].ToString() != "")
						{
							string formula_s = c.ExtendedProperties["formula"].ToString();
							if (formula_s.IndexOf("{G_L}", StringComparison.OrdinalIgnoreCase) != -1)
								formula_s = Regex.Replace(formula_s, Regex.Escape("{G_L}"), "{B_L}", RegexOptions.IgnoreCase);
							
							// "{NLG}" also hard code here. Not good but now every unexpected column will have this formula.
							if (formula_s.IndexOf("{NLG}", StringComparison.OrdinalIgnoreCase) != -1)
								formula_s = Regex.Replace(formula_s, Regex.Escape("{NLG}"), "{B_L}", RegexOptions.IgnoreCase);

							c.ExtendedProperties["formula"] = formula_s;
						}
					}

					MemoryStream mStream = new MemoryStream();
					tableDS.WriteXml(mStream, XmlWriteMode.WriteSchema);
					mStream.Position = 0;
					familyTableXml.Load(mStream);
					mStream.Close();
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Caught exception during correcting FamilyTable formula");
				System.Diagnostics.Trace.WriteLine(e.ToString());
			}
		}

		/// <summary>
		/// Helper to dump aspect to file in xml format for debug.
		/// </summary>
		/// <param name="packet"></param>
		/// <param name="strFilename"></param>
		public static void DumpPacket(ContentPackage.PackagePacket packet,string strDir,string strFilename) 
		{
			string myPath = Path.Combine(strDir, strFilename);
			FileStream myFile= null;
			try
			{
				if (!Directory.Exists(strDir))
				{
					Directory.CreateDirectory(strDir);
				}

				byte[] myBytes = packet.Data.GetDataUncompressedBytes();
				myFile = new FileStream(myPath, FileMode.Create);
				myFile.Write(myBytes,0, myBytes.Length);
			}
			catch(Exception)
			{
			}
			if (myFile != null) myFile.Close();
		}

		/// <summary>
		/// Dump source packet to file in xml format for debug.
		/// </summary>
		/// <param name="packet"></param>
		/// <param name="strFilename"></param>
		public static void DumpSourcePacket(ContentPackage.PackagePacket packet, string strDir, string strFilename)
		{
			string myPath = Path.Combine(strDir, strFilename);
			if (packet.PacketData.Format != "XML")
			{
				DumpPacket(packet, strDir, strFilename);
				return;
			}
			XmlTextWriter myWriter = null;
			try
			{
				if (!Directory.Exists(strDir))
				{
					Directory.CreateDirectory(strDir);
				}

				string xmlString = packet.Data.GetXMLString();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlString);

				// Now remove the aspect that will be generated at content ingestion time.
                if (packet.PacketAspect == "ClientRevision")
                {
                    xmlDoc.DocumentElement.RemoveAttribute("SourceFamilyRevision");
                }

                myWriter = new XmlTextWriter(myPath, System.Text.Encoding.UTF8);
                myWriter.Formatting = Formatting.Indented;
                xmlDoc.Save(myWriter);
			}
			catch (Exception)
			{
				if (myWriter != null) myWriter.Close();
				return;
			}

			if (myWriter != null) myWriter.Close();
		}
		
		/// Helpers to dump libraries files(aspects, xml) to file system for debug.
		public static void DumpPackage(ContentPackage.Package package, string version)
		{
			DumpPackage(package, version, true);
		}

		public static void DumpPackage(ContentPackage.Package package, string version, bool justXml)
		{
			string dir = "C:\\Temp\\" + version;
			try
			{
				Directory.Delete(dir, true);
			}
			catch (Exception)
			{
				//if it fails, assume directory did not exist.
			}

			DumpPackageToPath(package, dir, justXml);
		}
	
		public static void DumpPackageToPath(ContentPackage.Package package, string directoryPath, bool justXml)
		{
			DumpPackageToPath(package, directoryPath, justXml, false);
		}

		/// <summary>
		/// Convert packetIndex to reduce the length, which is deep related to aspect file name.
		/// </summary>
		/// <param name="packetIndex"></param>
		/// <param name="index"></param>
		private static void ConvertIndexForFileName(string packetIndex, out string index)
		{
			if (packetIndex.IndexOf("DataType", StringComparison.OrdinalIgnoreCase) != -1)
			{
				// DataTypeDomainFeatures
				index = "DataTypeDomain";
			}
			else if (packetIndex.IndexOf("StandardPart", StringComparison.OrdinalIgnoreCase) != -1 && packetIndex.IndexOf("TubeAndPipe", StringComparison.OrdinalIgnoreCase) == -1)
			{
				index = "StandardPartsDomain";
			}
			else if (packetIndex.IndexOf("LegacyMapDA", StringComparison.OrdinalIgnoreCase) != -1) 
			{
				index = "LegacyMapDADomain";
			}
			else if (packetIndex.IndexOf("LegacyMapR10", StringComparison.OrdinalIgnoreCase) != -1) 
			{
				index = "LegacyMapR10Domain";
			}
			else if (packetIndex.IndexOf("LegacyMap", StringComparison.OrdinalIgnoreCase) != -1) 
			{
				// This is to deal with LegacyMapx100, LegacyMapx325 converting. 
				// We have LegacyMapR10 and LegacyMapDA. We have to distinguish them before 
				// this step in order to reduce chance of mistaken substitution.
				index = "LegacyMapDomain";
			}
			else if (packetIndex.IndexOf("TubeAndPipe", StringComparison.OrdinalIgnoreCase) != -1)
			{
				// TubeAndPipeX100StandardPart -> TPDomain
				index = "TPDomain";
			}
			else if (packetIndex.IndexOf("Features", StringComparison.OrdinalIgnoreCase) != -1)
			{
				index = "Features";
			}
			else if (packetIndex.IndexOf("Assemblies", StringComparison.OrdinalIgnoreCase) != -1)
			{
				index = "Assemblies";
			}
			else if (packetIndex.IndexOf("CableAndHarness", StringComparison.OrdinalIgnoreCase) != -1)
			{
				index = "CableAndHarness";
			}
			else if (packetIndex.IndexOf("IDF", StringComparison.OrdinalIgnoreCase) != -1)
			{
				index = "IDF";
			}
			else 
			{
				index = packetIndex;
			}
		}

		static string[] sourceAspects = new string[] { 
			"FamilyStrings", 
			"NewFamilyXML", 
			"FamilyParameters", 
			"ClientRevision" };

        public static void DumpPackageToPath(ContentPackage.Package package, string directoryPath, bool justXml, bool bSaveAsFamilySource)
        {
            foreach (ContentPackage.PackagePacket originalPacket in package.Objects[0].ObjectTypes[0].Packets)
            {
                if( ! bSaveAsFamilySource || IsSourceAspect(originalPacket) )
                {
					string index = originalPacket.PacketIndex;
					string fileExt = originalPacket.Data.Format; //files format to extention
					bool isXmlFormat = fileExt == "XML";
				
					if (!justXml || isXmlFormat)
					{
						if (isXmlFormat && index != null)
						{
							ConvertIndexForFileName(originalPacket.PacketIndex, out index);
						}

						string fileName;
						if (index != null && index != "")
						{
							if (fileExt == "IPT" || fileExt == "JPG")
							{
								index = RemoveExtension(index);
							}

							string prefix = "";
							if (!bSaveAsFamilySource || originalPacket.PacketAspect == "FamilyStrings" || originalPacket.PacketAspect == "FamilyParameters")
							{
								prefix = originalPacket.PacketAspect + "-";
							}

							fileName = prefix + index + "." + fileExt;
						}
						else
						{
							fileName = originalPacket.PacketAspect + "." + fileExt;
						}
						string path = Path.Combine(directoryPath, fileName);
						if (File.Exists(path))
						{
							DeleteFileRegardlessAttributes(path);
						}

						if (bSaveAsFamilySource && ! originalPacket.PacketAspect.Contains("NewFamDataVerAspect") )
						{
							DumpSourcePacket(originalPacket, directoryPath, fileName);
						}
						else
						{
							DumpPacket(originalPacket, directoryPath, fileName);
						}
					}
                }
            }
        }

        /// <summary>
        /// Helper to write aspect.xml for debug.
        /// Used to write aspect.xml that maps aspect and its representing xml file in directory.
        /// </summary>
        /// <param name="package">ContentPackage</param>
        /// <param name="strOutputDir">aspects.xml output directory</param>
        public static void CreateAspactsXML(ContentPackage.Package package, string strOutputDir)
        {
            CreateAspactsXML(package, strOutputDir, false);
        }

        private static bool IsSourceAspect(ContentPackage.PackagePacket packet)
        {
            if (packet.PacketData.Format == "IPT" || packet.PacketData.Format == "JPG")
            {
                return true;
            }

            foreach (string sourceAspect in sourceAspects)
            {
                if (packet.PacketAspect.Contains(sourceAspect))
                {
                    return true;
                }
            }
            
            return false;
        }
      
        /// <summary>
        /// Used to write aspect.xml that maps aspect and its representing xml file in directory.
        /// </summary>
        /// <param name="package">ContentPackage</param>
        /// <param name="strOutputDir">aspects.xml output directory</param>
        /// <param name="bSaveAsFamilySource">Whether only source aspects are listed.</param>
        public static void CreateAspactsXML(ContentPackage.Package package, string strOutputDir, bool bSaveAsFamilySource)
        {
            try
            {
				ContentPackage.PackagePacket[] packets = package.Objects[0].ObjectTypes[0].Packets;
				string objID = package.Objects[0].ObjectID;
				
				XmlDocument xdoc = new XmlDocument();
                XmlElement elemPackage = xdoc.CreateElement("Package");
				elemPackage.SetAttribute("ID", objID);
                xdoc.AppendChild(elemPackage);

				for (int i = 0; i < packets.Length; i++)
				{
					if( ! bSaveAsFamilySource || IsSourceAspect(packets[i]) )
					{
						string fileName;
                        if (packets[i].PacketIndex != null && packets[i].PacketIndex != string.Empty)
                        {
                            string index = packets[i].PacketIndex;
							if (packets[i].Data.Format == "XML")
								ConvertIndexForFileName(packets[i].PacketIndex, out index);

							if (packets[i].Data.Format == "IPT" || packets[i].Data.Format == "JPG")
							{
								index = RemoveExtension(index);
								fileName = (bSaveAsFamilySource ? "" : packets[i].PacketAspect + "-") + index + "." + packets[i].Data.Format;
							}
							else
							{
								fileName = packets[i].PacketAspect + "-" + index + "." + packets[i].Data.Format;
							}
						}
						else
						{
							fileName = packets[i].PacketAspect + "." + packets[i].Data.Format;
						}
						AddAspect(elemPackage, packets[i].PacketAspect, packets[i].PacketIndex, fileName);
					}
				}

                string path = Path.Combine(strOutputDir, "aspects.xml");
                if (File.Exists(path))
                {
                    DeleteFileRegardlessAttributes(path);
                }

                XmlTextWriter writer = new XmlTextWriter(path, System.Text.Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				xdoc.Save(writer);
				writer.Close();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in CreateAspactsXML method");
                System.Diagnostics.Trace.WriteLine(e.ToString());
                throw new ApplicationException("Caught exception in CreateAspactsXML method", e);
            }
        }

		private static void DeleteFileRegardlessAttributes(string filePath)
		{
			FileAttributes fAttr = File.GetAttributes(filePath);
			// if the readonly attr is set, remove it.
			if ( (fAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly )
			{
				File.SetAttributes(filePath, fAttr & ~FileAttributes.ReadOnly);
			}
            
            try
            {
                File.Delete(filePath);
            }
            catch (Exception)
            {
                // this must be running process.
                // leave it be
            }
        }

		private static void AddAspect(XmlElement elemPackage, string aspect, string idx, string fileName)
		{
			XmlDocument xdoc = elemPackage.OwnerDocument;
			if (xdoc == null) return;
			
			XmlElement elemAspect = xdoc.CreateElement("aspect");
			elemAspect.SetAttribute("aspect", aspect);
			elemAspect.SetAttribute("dataPacket", fileName);
			
			if ( idx != null )
			{
				elemAspect.SetAttribute("index", idx);
			}

			elemPackage.AppendChild(elemAspect);
		}

		private static string RemoveExtension(string fileName)
		{
			string res = fileName;
			int pos = fileName.LastIndexOf('.');
			if ( pos != -1 )
			{
				res = fileName.Remove(pos);
			}

			return res;
		}
	}
}
