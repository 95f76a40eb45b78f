using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Connectivity.Library.Conversions
{
    public class PackageConversions
    {
        static string netFAMILY_STRINGS = "FamilyStrings";
        static string netCATEGORY_STR = "Category";

        //categories element storing declared categories
        static string netCATEGORIES = "Categories";
        static string netXML_LANG = "xml:lang";

        static string en_US = "en-US";

        static string netDOMAIN_NAME = "DomainName";

        /// <summary>
        /// Translates the old family XML of the package into the new format
        /// </summary>
        /// <param name="package">Content Package</param>
        /// <returns>The translated XML</returns>
        public static string TranslateToNewPackage(ref Connectivity.Library.Common.ContentCenter.Objects.ContentPackage.Package package)
        {
            //Translate the main Family XML
            string translatedStr = TranslatorsInvoker.TranslateFamilyXML(
                    GetOldFamilyXML(package).OuterXml, true, en_US);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(translatedStr);

            ArrayList pktList = package.Objects[0].ObjectTypes[0].PacketsRef;
            for (int inx = pktList.Count - 1; inx >= 0; inx--)
            {
                PackagePacket pkt = (PackagePacket)pktList[inx];
                string aspect = pkt.PacketAspect;

                if ((string.Compare(aspect, "FamilyDeltaTable", true) == 0) ||
                    (string.Compare(aspect, "FamilyParamDelta", true) == 0) ||
                    (string.Compare(aspect, "FamilyResDelta", true) == 0) ||
                    (string.Compare(aspect, "FamilyResources", true) == 0) ||
                    (string.Compare(aspect, "FamilyTable", true) == 0) ||
                    (string.Compare(aspect, "TemplateParamDelta", true) == 0) ||
                    (string.Compare(aspect, "TemplateResources", true) == 0) ||
                    (string.Compare(aspect, "TemplateParameters", true) == 0) ||
                    (string.Compare(aspect, "TemplateResDelta", true) == 0) 
                    )
                    //For the packets listed in the above list, we no longer need to worry
                    //about them as they would have been already translated in
                    //TranslateFullXML. Hence we remove the packets from the list
                {
                    pktList.RemoveAt(inx);
                }
                else if (string.Compare(aspect, "FamilyParameters") == 0)
                    //For the FamilyParameter packets we will need to remove
                    //attributes that we no longer want in the packets
                {
                    XmlDocument xDoc = pkt.Data.GetDataXML();
                    if (null != xDoc)
                    {
                        XmlElement parXmlElem = xDoc.DocumentElement;
                        if (null != parXmlElem)
                        {
                            XmlNodeList xNodeList = parXmlElem.ChildNodes;
                            for (int j = xNodeList.Count - 1; j >= 0; j--)
                            {
                                XmlNode oldXmlNode = xNodeList[j];
                                if((null != oldXmlNode) && 
                                    (string.Compare( oldXmlNode.Name, netCATEGORY_STR, true) != 0))
                                {
                                    parXmlElem.RemoveChild(oldXmlNode);
                                }
                            }
                            pkt.Data.SetDataXML(xDoc);
                        }
                    }
                }
            }

            //adding packets of translated xml 
            XmlElement xmlRoot = xmlDoc.DocumentElement;

            // FamilyStrings element can be present in two different locations in the
            // translatedXML. Case 1) If Family has multiple families then we have
            // FamilyStrings element(s) as a part of individual Family element in
            // the translated XML. Case 2) If Family has only one family then we have
            // FamilyStrings element(s) as a part of the distinct FamilyData element in the
            // translated XML. Here we are only considering Case 2
            //
            // We need to move all such FamilyString element(s) to packet FamilyStrings
            XmlNodeList famStringNodeList = xmlRoot.SelectNodes(netFAMILY_STRINGS);
            foreach (XmlNode famString in famStringNodeList.Cast<XmlNode>().ToList())
            {
                XmlDocument tmpXml = new XmlDocument();
                tmpXml.AppendChild(tmpXml.ImportNode(famString, true));
                xmlRoot.RemoveChild(famString);
                Connectivity.Library.Common.ContentCenter.Objects.DeltaPublisher.
                    UpdatePacket(ref package, netFAMILY_STRINGS,
                    ((XmlElement)famString).GetAttribute(netXML_LANG), tmpXml);
            }

            XmlNode catNode = xmlRoot.SelectSingleNode(netCATEGORIES);
            if (null != catNode)
                xmlRoot.RemoveChild(catNode);
            
            //Store the translate XML as NewFamilyXML packet
            Connectivity.Library.Common.ContentCenter.Objects.DeltaPublisher.UpdatePacket(ref package, "NewFamilyXML", null, xmlDoc);

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Retrieves the xml from the content package and creates an XML Document
        /// </summary>
        /// <param name="package">Content Package in the old format</param>
        /// <returns>XML document containing all the xmls present in the package</returns>
        public static XmlDocument GetOldFamilyXML(Package package)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlEle = xmlDoc.CreateElement("Family");
            xmlDoc.AppendChild(xmlEle);

            PackageObjectType objType = package.Objects[0].ObjectTypes[0];
            xmlEle.SetAttribute("InternalName", package.Objects[0].Object_ID);

            ArrayList pktArray = objType.PacketsRef;

            Stack<string> templateStack = new Stack<string>();

            foreach (PackagePacket packet in pktArray)
            {
                string aspect = packet.PacketAspect;
                if ((aspect != "FamilyDeltaTable") &&
                    (aspect != "FamilyIndex") &&
                    (aspect != "FamilyParamDelta") &&
                    (aspect != "FamilyResDelta") &&
                    (aspect != "Icon") &&
                    (aspect != "Template") &&
                    (aspect != "TemplateParamDelta") &&
                    (aspect != "TemplateResDelta")
                    )
                {
                    if (aspect == "TemplateParameters" ||
                        aspect == "TemplateResources")
                    {
                        templateStack.Push(packet.PacketIndex);
                    }
                    else
                    {
                        PackagePacketData pktData = packet.Data;
                        if (pktData.Format == "XML")
                        {
                            XmlDocument pktXmlDoc = pktData.GetDataXML();
                            if (null != pktXmlDoc)
                            {
                                XmlElement pktEle = pktXmlDoc.DocumentElement;
                                if (null != pktEle)
                                {
                                    XmlNode pktNode = xmlDoc.ImportNode(pktEle, true);
                                    xmlEle.AppendChild(pktNode);
                                }
                            }

                        }
                    }
                }
            }

            int serverIndex = 0;

            Stack<string> aspectStack = new Stack<string>();
            aspectStack.Push("TemplateParameters");
            aspectStack.Push("TemplateResources");

            foreach (string serverInx in templateStack)
            {
                //Create Template XMl element to contain all the Template
                //relegated xmls- TemplateResources and TemplateParameters.
                //For each aspect stored in an ServerIndexed delta stack we
                //need to have an individual Template XML element.
                //For e.g. if we have TemplateResources in the stack with 3
                //serverIndex we will need 3 Template Elements each having a
                //TemplateResources element in it.
                //Recaping
                //One template XMl element for one enity in the delta stack
                //Serverindex attribute decides if the two entities should be considered
                //separate or duplicate

                XmlElement templEle = xmlDoc.CreateElement("Template");
                templEle.SetAttribute("serverindex", serverInx);
                serverIndex++;
                templEle.SetAttribute("index", serverInx);

                xmlEle.AppendChild(templEle);

                foreach (string aspect in aspectStack)
                {
                    PackagePacket pkt = objType.GetPacket(aspect, 
                        "http://www.autodesk.com/msd/plm/schema/library", serverInx);

                    if (null != pkt)
                    {
                        XmlDocument templXml = pkt.Data.GetDataXML();

                        if (null != templXml)
                        {
                            XmlNode templNode = xmlDoc.ImportNode(templXml.DocumentElement, true );
                            templEle.AppendChild(templNode);
                        }
                    }
                }
            }

            return xmlDoc;
        }

        /// <summary>
        /// Translates the new package into old package.
        /// </summary>
        /// <param name="newFormatPackage">Package in the new format</param>
        /// <returns>Package in the old format</returns>
        public static Package TranslateToOldPackage(Package newFormatPackage)
        { 
            Package package = null;
            if (null == newFormatPackage)
                throw new System.ArgumentNullException();

            string translatedStr = TranslatorsInvoker.TranslateToOldFamilyXML(GetNewFamilyXML(newFormatPackage).OuterXml);
            
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(translatedStr);
            
            package = new Package();

            PackageObject pkObj = package.AddObject();
            PackageObjectType objectType = pkObj.AddObjectType();
            objectType.TypeName = "Family";
            objectType.TypeNamespace = "http://www.autodesk.com/msd/plm/schema/library";

            XmlElement xmlRoot = xmlDoc.DocumentElement;
            
            if (null == xmlRoot)
                throw new System.NullReferenceException();

            foreach (XmlNode node in xmlRoot.ChildNodes)
            {
                string name = node.Name;
                if (string.Compare("FamilyParameters", name) == 0)
                {
                    AddNodeToPackage(ref package, "FamilyParameters", 
                        netDOMAIN_NAME, node);
                }
                else if (string.Compare("FamilyResources", name) == 0)
                {
                    AddNodeToPackage(ref package, "FamilyResources",
                        netXML_LANG , node);
                }
                else if (string.Compare("FamilyTable", name) == 0)
                {
                    AddNodeToPackage(ref package, "FamilyTable", null, node);
                }
                else if (string.Compare("Template", name) == 0)
                {
                    System.Text.StringBuilder ssb = new System.Text.StringBuilder(
                        node.Attributes["serverindex"].Value.ToString());
                    string serverIndex = ssb.Append(".ipt").ToString();

                    foreach(XmlNode child in node.ChildNodes)
                    {
                        if (string.Compare("TemplateParameters", child.Name) == 0)
                        {
                            AddNodeToPackage2(ref package, "TemplateParameters",
                                        serverIndex, child );
                        }
                        else if (string.Compare("TemplateResources", child.Name) == 0)
                        {
                            AddNodeToPackage2(ref package, "TemplateResources",
                                serverIndex, child );
                        }                        
                    }
                }
            }

            pkObj.ObjectID = newFormatPackage.Objects[0].ObjectID;
            pkObj.ObjectTypes[0].TypeRevision = newFormatPackage.Objects[0].ObjectTypes[0].TypeRevision;

            foreach (PackagePacket pkt in newFormatPackage.Objects[0].ObjectTypes[0].Packets)
            {
                if (string.Compare(pkt.PacketAspect, "Template") == 0 ||
                    string.Compare(pkt.PacketAspect, "Icon") == 0)
                {
                    objectType.AddPacket(pkt);
                }
            }

            return package;
        }

        /// <summary>
        /// Takes a XmlNode and adds it to the package Object Type
        /// </summary>
        /// <param name="package">package on which the xmlnode would be added</param>
        /// <param name="aspectName">string containing the xml packet aspect type</param>
        /// <param name="attrName">attribute name of the xmlNode element if none it is null</param>
        /// <param name="node">XmlNode data to be added in the package</param>
        public static void AddNodeToPackage(ref Package package, string aspectName, string attrName , XmlNode node)
        {
            XmlDocument packetXml = new XmlDocument();
            packetXml.AppendChild(packetXml.ImportNode(node, true));

            XmlElement xEle = (XmlElement)node;
            string serverIndex = (null != attrName) ? xEle.GetAttribute(attrName) : null;

            Connectivity.Library.Common.ContentCenter.Objects.DeltaPublisher.
                UpdatePacket(ref package, aspectName, 
                serverIndex, packetXml);
        }

        /// <summary>
        /// Adds the specific xmlNode to the packet in the packet with index serverIndex.
        /// </summary>
        public static void AddNodeToPackage2(ref Package package, string aspectName, string serverIndex, XmlNode node)
        {
            XmlDocument packetXml = new XmlDocument();
            packetXml.AppendChild(packetXml.ImportNode(node, true));

            Connectivity.Library.Common.ContentCenter.Objects.DeltaPublisher.
                UpdatePacket(ref package, aspectName, serverIndex, packetXml);
        }

        /// <summary>
        /// Retrieves all the the xml packets from the package and stores them in a single XmlDocument
        /// </summary>
        /// <param name="package">Package in the new format</param>
        /// <returns>XmlDocument containing the xmls in package</returns>
        public static XmlDocument GetNewFamilyXML(Package package)
        {
            PackageObjectType newObjType = package.Objects[0].ObjectTypes[0];
            if (null == newObjType)
                throw new System.Exception("newObjType = null");
            
            PackagePacket newFamilyPacket = newObjType.GetPacket("NewFamilyXML", "http://www.autodesk.com/msd/plm/schema/library");
            if (null == newFamilyPacket)
                throw new System.Exception("newFamilyPacket = null");

            XmlDocument newFamilyXML = newFamilyPacket.Data.GetDataXML();

            if (null == newFamilyXML)
                throw new System.Exception("newFamilyXML = null");

            XmlElement familyXmlRoot = newFamilyXML.DocumentElement;
            if (null == familyXmlRoot)
                throw new System.Exception("familyXmlRoot = null");

            ArrayList packetsRef = newObjType.PacketsRef;
            int packetCount = packetsRef.Count;
            
            for (int i = 0; i < packetCount; ++i)
            {
                PackagePacket packet = (PackagePacket)packetsRef[i];
                if (string.Compare(packet.PacketAspect, "FamilyStrings", false) == 0)
                {
                    XmlDocument pXml = packet.Data.GetDataXML();
                    if (null != pXml)
                    {
                        XmlElement pElem = pXml.DocumentElement;
                        if (null != pElem)
                        {
                            XmlNode pNode = newFamilyXML.ImportNode(pElem, true);
                            if (null != pNode)
                                familyXmlRoot.AppendChild(pNode);
                        }
                    }
                }
            }
         
            return newFamilyXML;
        }

    }
}
