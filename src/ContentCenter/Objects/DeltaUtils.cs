/*
 * Builds and applies deltas between a server and a user family content package, always working on
 * the first object type of each package's first object. GetRequiredAspects downloads every data
 * index of the requested aspects and merges them into one package. GenerateDeltas and
 * GenerateNewDeltas compare a server package with a user package and add delta packets to the user
 * side, through the table helper here and through the generator classes. ApplyDeltas runs the
 * matching generator on a single package to apply the deltas stored in it. The XML helpers at the
 * end read and write attributes and text children for the node identifier classes.
 */
using System;
using System.Xml;
using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;
using System.Collections;
using System.Collections.Generic;
using CCServerProxies.Security;
using CCServerProxies.Content;
using Package = Connectivity.Library.Common.ContentCenter.Objects.ContentPackage.Package;
using PackageObjectType = Connectivity.Library.Common.ContentCenter.Objects.ContentPackage.PackageObjectType;
using PackagePacket = Connectivity.Library.Common.ContentCenter.Objects.ContentPackage.PackagePacket;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
	public class DeltaUtils
	{
		/// <summary>
		/// Public aspect name lists; each delta list is a string array that can be passed as
		/// deltaAspects to ClearDeltas.
		/// </summary>
		public static string[] m_AspectsToMakeDeltaFor = new string[]{"FamilyTable", "FamilyResources", "FamilyParameters"};
		public static string[] m_OldDeltaAspects = new string[]{"FamilyDeltaTable", "FamilyResDelta", "FamilyParamDelta", "TemplateParamDelta","TemplateResDelta"};
		public static string[] m_NewDeltaAspects = new string[]{ "FamilyStringsDelta", "NewFamilyTableDelta", "NewFamilyParametersDelta", "NewCol2TempDelta" };
		/// <summary>
		/// The static constructor fills this once with twenty culture codes, kept in the order they
		/// are added.
		/// </summary>
		public static List<String> m_AllCCLanguages = null;
		#region static initializer
		static DeltaUtils()
		{
			m_AllCCLanguages = new List<string>();
			DeltaUtils.m_AllCCLanguages.Add("cs-CZ");
			DeltaUtils.m_AllCCLanguages.Add("de-DE");
			DeltaUtils.m_AllCCLanguages.Add("da-DK");
			DeltaUtils.m_AllCCLanguages.Add("es-ES");
			DeltaUtils.m_AllCCLanguages.Add("en-US");
			DeltaUtils.m_AllCCLanguages.Add("fi-FI");
			DeltaUtils.m_AllCCLanguages.Add("fr-FR");
			DeltaUtils.m_AllCCLanguages.Add("hu-HU");
			DeltaUtils.m_AllCCLanguages.Add("it-IT");
			DeltaUtils.m_AllCCLanguages.Add("ja-JP");
			DeltaUtils.m_AllCCLanguages.Add("ko-KR");
			DeltaUtils.m_AllCCLanguages.Add("pt-BR");
			DeltaUtils.m_AllCCLanguages.Add("pl-PL");
			DeltaUtils.m_AllCCLanguages.Add("pt-PT");
			DeltaUtils.m_AllCCLanguages.Add("ru-RU");
			DeltaUtils.m_AllCCLanguages.Add("sv-SE");
			DeltaUtils.m_AllCCLanguages.Add("sl-SI");
			DeltaUtils.m_AllCCLanguages.Add("zh-CN");
			DeltaUtils.m_AllCCLanguages.Add("zh-TW");
			DeltaUtils.m_AllCCLanguages.Add("uk-UA");
		}
		#endregion
		//Copies ONE packet from the src package object to destination package objects with the 
		//given aspect and packetIndexPart. DOES not copy physical data as success.xml will empty when there are no deltas to the Rev1
		public static void PopulateWithOtherFamilyAspects(PackageObjectType srcObjType, string aspectName, PackageObjectType destObjType)
		{
			// Uses false for doPhysicalDataCopy, so packets are added without being cloned.
			PopulateWithOtherFamilyAspects(srcObjType, aspectName, destObjType, false);
		}
		public static void PopulateWithOtherFamilyAspects(PackageObjectType srcObjType, string aspectName, PackageObjectType destObjType, bool doPhysicalDataCopy)
		{
			// A null source adds nothing. A null destination is not checked here;
			// PopulateWithOtherFamilyAspect then rejects each packet.
			if(srcObjType == null)
			{
				return;
			}
			string aspectNameSpace = "http://www.autodesk.com/msd/plm/schema/library";
			ArrayList list = null;
			// If GetPackets returns false for this aspect, the destination is left untouched.
			bool retVal = srcObjType.GetPackets(aspectName, aspectNameSpace, out list);
			if(retVal == false)
			{	
				return;
			}	
			IEnumerator enumer = list.GetEnumerator();
			enumer.Reset();
			while(enumer.MoveNext())
			{
				// Packets go through in list order. A packet whose index already exists in the
				// destination is skipped, so on a conflict the destination keeps its own packet.
				PopulateWithOtherFamilyAspect((PackagePacket)enumer.Current, destObjType, doPhysicalDataCopy);
			}
		}
		/// <summary>
		/// Adds one packet unless the destination already holds a packet with the same aspect,
		/// namespace and index. Returns true only when the packet was added. Example: the
		/// destination has FamilyDeltaTable index "1" and the source has "1" and "2"; only "2" is
		/// added.
		/// </summary>
		public static bool PopulateWithOtherFamilyAspect(PackagePacket src, PackageObjectType destObjType, bool doPhysicalDataCopy)
		{
			if(src == null || destObjType == null)
			{
				return (false);
			}
			//if the same index is present in destObjectType skip it..
			if(destObjType.GetPacket(src.PacketAspect, src.PacketNamespace, src.PacketIndex) != null)
			{
				return(false);
			}
			if(doPhysicalDataCopy)
			{
				// Without this, the source packet object itself is handed to AddPacket. Cloning
				// gives the destination its own packet.
				src = (src.Clone() as PackagePacket);
			}
			destObjType.AddPacket(src);
			return(true);
		}


		/// <summary>
		/// Merges all data indexes of the requested aspects into one package. The first package
		/// fetched becomes outPackage, and each later one has its packets for the current aspect
		/// added to outPackage's first object type. outPackage stays null when nothing is found.
		/// </summary>
		public static void GetRequiredAspects(SecurityContext sc, string attachName, Guid familyGuid, string[] aspects, out Package outPackage)
		{
			outPackage = null;
			PackageObjectType destObjType = null;
			foreach(string aspect in aspects)
			{
                Package userPackage = null;
				try
				{
					string[] indexes = ContentServiceMethods.GetObjectDataIndexes(sc, attachName, familyGuid, "http://www.autodesk.com/msd/plm/schema/library", "Family", "http://www.autodesk.com/msd/plm/schema/library", aspect);
					if(indexes.Length == 0){ continue; }
					foreach(string dataIndex in indexes)
					{
						try
						{
							// When fetching one index fails, only that index is skipped.
							userPackage = PackageMarshaler.FromProxyObject(ContentServiceMethods.GetObjectData(sc, attachName, familyGuid, 
								"http://www.autodesk.com/msd/plm/schema/library", "Family", 
								"http://www.autodesk.com/msd/plm/schema/library", aspect, dataIndex));
						}
						catch(Exception)
						{
							continue; //these exceptions may occur when content package doesn't exist.
						}
						if(userPackage != null)
						{
							Package localPackage = userPackage;
							// The first successful fetch supplies the package that all later
							// fetches merge into.
							if(outPackage == null)
							{
								outPackage = localPackage;
								destObjType = localPackage.Objects[0].ObjectTypes[0];
							}
							else
							{
								// On an index conflict the packet already in outPackage is kept,
								// and packets are added without cloning.
								DeltaUtils.PopulateWithOtherFamilyAspects(localPackage.Objects[0].ObjectTypes[0], aspect, destObjType);
							}
						}
					}
				}
				catch(Exception)
				{
					//some individual operations might fail
				}
			}						
		}
		/// <summary>
		/// Calls RemoveAspect with a null index for each listed aspect in the library namespace on
		/// the first object type. userPackage must have at least one object and one object type.
		/// </summary>
		public static void ClearDeltas(Package userPackage, string[] deltaAspects)
		{
			string aspectNameSpace = "http://www.autodesk.com/msd/plm/schema/library";
			PackageObjectType objType = userPackage.Objects[0].ObjectTypes[0];
			if(objType == null){return;}
			foreach(string aspectName in deltaAspects)
			{
				objType.RemoveAspect(aspectName, aspectNameSpace, null);
			}
		}    
		public static bool GenerateTableDeltas(PackageObjectType clientObjTypeSrc, PackageObjectType clientObjTypeDest)
		{
			return GenerateTableDeltas(clientObjTypeSrc, clientObjTypeDest, false);
		}
		/// <summary>
		/// Compares the FamilyTable packets and, when they differ, appends a new FamilyDeltaTable
		/// packet to clientObjTypeDest. Returns whether any difference was found. justiPropMapping
		/// is passed unchanged to DeltaPublisher.generateDeltaTableXml.
		/// </summary>
		public static bool GenerateTableDeltas(PackageObjectType clientObjTypeSrc, PackageObjectType clientObjTypeDest, bool justiPropMapping)
		{
			bool anyDiffFound = false;
			PackagePacket ftPacketSrc = clientObjTypeSrc.GetPacket("FamilyTable", "http://www.autodesk.com/msd/plm/schema/library");
			PackagePacket ftPacketDest = clientObjTypeDest.GetPacket("FamilyTable", "http://www.autodesk.com/msd/plm/schema/library");
			//copy the other delta aspects so they won't be deleted in the later versions when the deltas were not changed...
			PopulateWithOtherFamilyAspects(clientObjTypeSrc, "FamilyDeltaTable", clientObjTypeDest);
			//if there's no packet in dest, it means probably delete the packet i nthe user version
			//it has to maintain the calling patterns though...
			//if client family has rows but server table doesn't do not delete the packet because
			//its possible that the display rows in iProp dialog might have Values == <NoValue>
			if(ftPacketDest != null && ftPacketSrc != null)
			{
				// Reached only when both sides have a FamilyTable packet. If either is missing, no
				// delta is made and the method returns false.
				XmlDocument docSrc = ftPacketSrc.Data.GetDataXML();
				XmlDocument docDest= ftPacketDest.Data.GetDataXML();
				XmlDocument deltaDoc = DeltaPublisher.generateDeltaTableXml(ref docSrc, ref docDest, ref anyDiffFound, justiPropMapping);
				if(anyDiffFound)
				{
					//Replace the family table delta aspect...
					int deltaId = clientObjTypeDest.GetPacketCount("FamilyDeltaTable", "http://www.autodesk.com/msd/plm/schema/library");
					// The count includes the delta packets just copied from the source, so the new
					// index comes after them. Example: two existing FamilyDeltaTable packets give
					// the new packet index "3".
					deltaId++;
					PackagePacket deltaTablePacket = clientObjTypeDest.AddPacket("FamilyDeltaTable", "http://www.autodesk.com/msd/plm/schema/library", deltaId.ToString());
					deltaTablePacket.Data.SetDataXML(deltaDoc);
					deltaTablePacket.Data.Format = "XML";
				
				}
			}
		return(anyDiffFound);
		}    
		/// <summary>
		/// Runs the table, resource and parameter delta steps in that order, with the server object
		/// type as source and the user object type as destination. Every step runs even after an
		/// earlier one finds differences, and the result is true if any step found one.
		/// </summary>
		public static bool GenerateDeltas(Package serverPackage, Package userPackage)
		{
			//get the objecttypes from which deltas are to be generated...
			PackageObjectType servObjectType = serverPackage.Objects[0].ObjectTypes[0];
			PackageObjectType userObjectType = userPackage.Objects[0].ObjectTypes[0];
			bool retVal = false; 
			//Family Table
			retVal = GenerateTableDeltas(servObjectType, userObjectType);
			//Family Resources...
			FamResourceDeltaGen famResGen = new FamResourceDeltaGen(servObjectType, userObjectType);
			famResGen.GenerateDeltasAndUpdatePackage();
			if(famResGen.AnyDiffFound)
			{
				retVal = true;
			}
			//Family Parameters...
			FamParametersDeltaGen fp = new FamParametersDeltaGen(servObjectType, userObjectType);
			fp.GenerateDeltasAndUpdatePackage();
			if(fp.AnyDiffFound)
			{
				retVal = true;
			}
			return(retVal);
		}
		/// <summary>
		/// The parameter, table and column-to-template generators run only when both sides have a
		/// NewFamilyXML packet with readable XML. The strings generator runs in every case. Returns
		/// true if any generator found a difference.
		/// </summary>
		public static bool GenerateNewDeltas(Package serverPackage, Package userPackage)
		{
			PackageObjectType servObjectType = serverPackage.Objects[0].ObjectTypes[0];
			PackageObjectType userObjectType = userPackage.Objects[0].ObjectTypes[0];
			bool anyDeltasFound = false;
			PackagePacket servPacket = servObjectType.GetPacket("NewFamilyXML", "http://www.autodesk.com/msd/plm/schema/library");
			PackagePacket userPacket = userObjectType.GetPacket("NewFamilyXML", "http://www.autodesk.com/msd/plm/schema/library");
			if(servPacket != null && userPacket != null)
			{
				XmlDocument servDoc = servPacket.Data.GetDataXML();
				XmlDocument userDoc = userPacket.Data.GetDataXML();
				if (servDoc != null && userDoc != null)
				{
					NewFamilyParametersDeltaGen fmParamGen = new NewFamilyParametersDeltaGen(servObjectType, userObjectType, servDoc, userDoc);
					fmParamGen.GenerateDeltasAndUpdatePackage();
					if (fmParamGen.AnyDiffFound)
					{
						anyDeltasFound = true;
					}
					NewFamilyTableDeltaGen fmTableDelta = new NewFamilyTableDeltaGen(servObjectType, userObjectType, servDoc, userDoc);
					fmTableDelta.GenerateDeltasAndUpdatePackage();
					if (fmTableDelta.AnyDiffFound)
					{
						anyDeltasFound = true;
					}

					ColumnToTemplateDeltaGenerator colToTempDelta = new ColumnToTemplateDeltaGenerator(servObjectType, userObjectType, servDoc, userDoc);
					colToTempDelta.GenerateDeltasAndUpdatePackage();
					if (colToTempDelta.AnyDiffFound)
					{
						anyDeltasFound = true;
					}
				}
			}
			NewFamilyStringsDeltaGen fmStringsGen = new NewFamilyStringsDeltaGen(servObjectType, userObjectType);
			fmStringsGen.GenerateDeltasAndUpdatePackage();
			if (fmStringsGen.AnyDiffFound)
			{
				anyDeltasFound = true;
			}
			return (anyDeltasFound);
		}
		/// <summary>
		/// Applies the stored deltas of one aspect within userPackage, passing the same object type
		/// as both source and destination. Returns false only when a generator reports an error or,
		/// for NewFamilyXML, when the packet or its XML is missing. An unknown aspect name returns
		/// true and changes nothing.
		/// </summary>
		public static bool ApplyDeltas(Package userPackage, string aspectName)
		{
			PackageObjectType userObjectType = userPackage.Objects[0].ObjectTypes[0];
			AspectDeltaGenerator deltaGen = null;
			if(aspectName == "FamilyStrings")
			{
				//result..was deltas found...
				deltaGen = new NewFamilyStringsDeltaGen(userObjectType, userObjectType);
			}
			else if(aspectName == "NewFamilyXML")
			{
				PackagePacket userPacket = userObjectType.GetPacket(aspectName, "http://www.autodesk.com/msd/plm/schema/library");
				if(userPacket == null){return(false);}
				XmlDocument userDoc = userPacket.Data.GetDataXML();
				if(userDoc == null){return(false);}
				NewFamilyParametersDeltaGen fmParamGen = new NewFamilyParametersDeltaGen(userObjectType, userObjectType, userDoc, userDoc);
				fmParamGen.ApplyDeltasAndUpdatePackage();
				// All three generators run even after a failure; the first error fixes the result
				// at false.
				bool retVal = (!fmParamGen.ErrorOccured);
				NewFamilyTableDeltaGen tablegen = new NewFamilyTableDeltaGen(userObjectType, userObjectType, userDoc, userDoc);
				tablegen.ApplyDeltasAndUpdatePackage();
				if(retVal){retVal = (!tablegen.ErrorOccured);}
				ColumnToTemplateDeltaGenerator c2tGen = new ColumnToTemplateDeltaGenerator(userObjectType, userObjectType, userDoc, userDoc);
				c2tGen.ApplyDeltasAndUpdatePackage();
				if(retVal){retVal = (!c2tGen.ErrorOccured);}
				return (retVal);
			}
			else if(aspectName == "FamilyParameters")
			{
				deltaGen = new FamParametersDeltaGen(userObjectType, userObjectType);
			}
			else if(aspectName == "TemplateParameters")
			{
				deltaGen = new TemplateParametersDeltaGen(userObjectType, userObjectType);
			}
			else if(aspectName == "TemplateResources")
			{
				deltaGen = new TemplateResourceDeltaGen(userObjectType, userObjectType);
			}
			else if(aspectName == "FamilyResources")
			{
				// Resource deltas are applied with KeepFamilyResources set on the generator.
				deltaGen = new FamResourceDeltaGen(userObjectType, userObjectType);
				(deltaGen as FamResourceDeltaGen).KeepFamilyResources = true;
			}
			if(deltaGen == null){return(true);}
			deltaGen.ApplyDeltasAndUpdatePackage();
			return (!deltaGen.ErrorOccured);
		}
		#region Internal Helpers to manipulate and process XML data
		/// <summary>
		/// Returns the attribute's value, or an empty string when the node has no attribute
		/// collection or lacks the attribute.
		/// </summary>
		public static string GetNodeAttributeValue(XmlNode node, string attrName)
		{
			string strVal = string.Empty;
			XmlAttributeCollection coll = node.Attributes;
			if(coll == null) return(strVal);
			XmlAttribute attrNode = coll[attrName];
			if(attrNode == null) return (strVal);
			return(attrNode.Value);
		}
		//Returns the text of the first text child node within node.
		public static string GetNodeText(XmlNode node)
		{
			string strVal = string.Empty;
			if(node == null){return(strVal);}
			if(!node.HasChildNodes){return(strVal);}
			// Only nodes of type Text count, so CDATA and whitespace children are passed over.
			// Example: for <a>x<b/>y</a> the result is "x".
			for(XmlNode val = node.FirstChild; val != null; val = val.NextSibling)
			{
				if(val.NodeType == XmlNodeType.Text)
				{
					strVal = val.Value;
					break;
				}
			}
			return(strVal);
		}
		//Sets the text (first text child node) within this node.
		public static void SetNodeText(XmlNode node, string text)
		{
			if(node == null){return;}
			XmlNode subNode = null;
			for(XmlNode val = node.FirstChild; val != null; val = val.NextSibling)
			{
				if(val.NodeType == XmlNodeType.Text)
				{
					subNode = val;
					break;
				}
			}
			// When there is no Text child, a new text node is appended after the existing
			// children, which requires node.OwnerDocument.
			if(subNode == null)
			{//append a new child
				XmlText textNode = node.OwnerDocument.CreateTextNode(text);
				node.AppendChild(textNode);
				return;
			}
			subNode.Value = text;
			return;
		}
		/// <summary>
		/// Returns the first FamilyParameters packet whose index contains "DataType" anywhere, for
		/// example an index of "XDataType1". Returns null when no index matches or there are no
		/// packets.
		/// </summary>
		public static PackagePacket GetFamParamsDataTypePacket(PackageObjectType objType)
		{
			ArrayList al;
			bool retVal = objType.GetPackets("FamilyParameters", "http://www.autodesk.com/msd/plm/schema/library", out al);
			if(retVal == false){return(null);}
			foreach(PackagePacket packet in al)
			{
				if(packet.PacketIndex.IndexOf("DataType") != -1)
				{
					return(packet);
				}
			}
			return(null);
		}		
		#endregion

		
	}//class
}
