/*
 * Turns the differences between one aspect of two content package objects into XML delta packets,
 * and replays such packets onto a package. When generating, GenerateDeltas pairs each packet of
 * the changed object with the original packet of the same index. It diffs their XML with an
 * XMLDeltaGenerator and appends each non-empty delta as a CCDelta element to one shared document,
 * which UpdatePackage then stores as a new packet of the delta aspect. When applying, m_Original
 * holds the delta packets and m_Changed is the target: ApplyDeltasAndUpdatePackage loads each
 * delta packet in numeric index order, and ApplyDeltas patches the target packets with matching
 * indexes. Subclasses supply node identifiers for repeated elements, and errors from applying
 * gather in one ErrorCollection.
 */
using System;
using System.Collections;
using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{

    /// <summary>
    /// Subclasses must implement ProvideAmbiguousNodeIDs, which is called on every
    /// XMLDeltaGenerator before it diffs or loads a delta. They may override the three data
    /// conversion methods when packet data is not plain XML.
    /// </summary>
    public abstract class AspectDeltaGenerator
    {
        /// <summary>
        /// Private so a generator can only be built with both aspect names and both package
        /// objects.
        /// </summary>
        private AspectDeltaGenerator()
        {
        }

        /// <summary>
        /// Either package object may be null; the generate and apply entry points then return
        /// without doing anything. aspectName names the packets that hold data, and deltaAspectName
        /// names the packets that hold deltas.
        /// </summary>
        public AspectDeltaGenerator(string aspectName, string deltaAspectName, ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
        {
            m_Original = original;
            m_Changed = changed;
            m_AnyDiffFound = false;
            m_AspectName = aspectName;
            m_DeltaAspectName = deltaAspectName;
            m_ErrorCollection = new ErrorCollection();
        }

        /// <summary>
        /// If packet contains some thing else then raw data then this method should be overridden to 
        /// return the raw data as XML string.
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        public virtual string GetDestDataXMLString(ContentPackage.PackagePacket packet)
        {
            // By default the destination text comes from GetSrcDataXMLString, so overriding only
            // that method changes both sides.
            return GetSrcDataXMLString(packet);
        }

        /// <summary>
        /// If packet contains some thing else then raw data then this method should be overridden to 
        /// return the raw data as XML string.
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        public virtual string GetSrcDataXMLString(ContentPackage.PackagePacket packet)
        {
            return packet.Data.GetXMLString();
        }

        /// <summary>
        /// If packet contains some thing else then raw data then this method should be overridden to 
        /// set the raw data from its XML representation.
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="doc"></param>
        public virtual void SetDestDataXML(ContentPackage.PackagePacket packet, XmlDocument doc)
        {
            packet.Data.SetDataXML(doc);
        }

        /// <summary>
        /// Some aspect generators need direct access to the destination package
        /// </summary>
        protected ContentPackage.PackageObjectType DestinationPackage
        {
            get { return m_Changed; }
        }
        /// <summary>
        /// Diffs every changed packet against the original packet with the same index and returns
        /// whether any of them produced a delta. Returns false without diffing when a package
        /// object is null or the changed object has no packets of the aspect. Changed packets with
        /// no original counterpart are skipped, so they add nothing to the delta.
        /// </summary>
        public virtual bool GenerateDeltas()
        {
            // Reset first so that a previous run does not leave a stale true.
            m_AnyDiffFound = false;

            if (m_Original == null || m_Changed == null)
            {
                return false;
            }
            ArrayList packets;
            if (!m_Changed.GetPackets(m_AspectName, LIBRARY_SCHEMA_NS, out packets))
            {
                return false;
            }
            foreach (ContentPackage.PackagePacket packet in packets)
            {
                if (packet == null)
                {
                    continue;
                }
                ContentPackage.PackagePacket originalPacket = m_Original.GetPacket(m_AspectName, LIBRARY_SCHEMA_NS, packet.PacketIndex);
                if (originalPacket == null)
                {
                    continue;
                }
                // The original text is the source and the changed text the destination, so the
                // delta describes how to get from the original packet to the changed one.
                XMLDeltaGenerator generator = new XMLDeltaGenerator(GetSrcDataXMLString(originalPacket), GetDestDataXMLString(packet));
                generator.SkipDeletedNodeCheck = m_SkipDeletedNodeCheck;
                // Identifiers must be registered before GenerateDelta, because the diff uses them
                // to pair repeated elements.
                ProvideAmbiguousNodeIDs(generator);
                if (generator.GenerateDelta())
                {
                    m_AnyDiffFound = true;
                    // GetDeltaXML creates the shared document once and returns it from then on, so
                    // every packet's delta, and the deltas from any later call, go under the same
                    // root element.
                    XmlDocument delta = GetDeltaXML();
                    XmlNode root = delta.DocumentElement;
                    XmlElement deltaPortion = delta.CreateElement(CC_DELTA);
                    // The packet index is stored so that ApplyDeltas can find the target packet
                    // with the same index.
                    deltaPortion.SetAttribute(CC_DELTA_INDEX, packet.PacketIndex);
                    root.AppendChild(deltaPortion);
                    generator.Save(deltaPortion);
                }
            }

            return m_AnyDiffFound;
        }

        /// <summary>
        /// Stores the accumulated delta document as a new delta-aspect packet on the changed
        /// object. Does nothing unless the last GenerateDeltas found a difference (or AnyDiffFound
        /// was set) and a delta document exists.
        /// </summary>
        public void UpdatePackage()
        {
            if (!m_AnyDiffFound)
            {
                return;
            }
            if (m_Changed == null || m_DeltaXML == null)
            {
                return;
            }

            // Check the packets in the delta-package.
            int lastIndexDelta = m_Changed.GetPacketCount(m_DeltaAspectName, LIBRARY_SCHEMA_NS);

            // Allocate new packet.
            lastIndexDelta++;
            // The new index is one past the current packet count: with two delta packets already
            // present, the new one gets index "3".
            ContentPackage.PackagePacket deltaPacket = m_Changed.AddPacket(m_DeltaAspectName, LIBRARY_SCHEMA_NS, lastIndexDelta.ToString());
            deltaPacket.Data.SetDataXML(m_DeltaXML);
            deltaPacket.Data.Format = "XML";
        }

        /// <summary>
        /// Generate the deltas and attach it to the differencing package
        /// AND
        /// export other aspects to the differencing package
        /// </summary>
        public void GenerateDeltasAndUpdatePackage()
        {
            // The order matters: GenerateDeltas fills the delta document and the diff flag that
            // UpdatePackage reads last. Its return value is not needed because UpdatePackage
            // checks the flag itself.
            GenerateDeltas();

            // Called once with the data aspect name and once with the delta aspect name, both
            // times from the original object into the changed one.
            DeltaUtils.PopulateWithOtherFamilyAspects(m_Original, m_AspectName, m_Changed);

            DeltaUtils.PopulateWithOtherFamilyAspects(m_Original, m_DeltaAspectName, m_Changed);

            UpdatePackage();
        }

        /// <summary>
        /// Applies every CCDelta element of m_DeltaXML to the packet of m_Changed with the same
        /// index; deltas whose target packet is missing are skipped. Requires m_DeltaXML to be set,
        /// which ApplyDeltasAndUpdatePackage does before each call.
        /// </summary>
        protected virtual void ApplyDeltas()
        {
            XmlNodeList Packets = m_DeltaXML.DocumentElement.SelectNodes(CC_DELTA);
            foreach (XmlNode singlePacketNode in Packets)
            {
                XmlElement singlePacket = (XmlElement)singlePacketNode;
                string index = singlePacket.GetAttribute(CC_DELTA_INDEX);
                ContentPackage.PackagePacket packet = m_Changed.GetPacket(m_AspectName, LIBRARY_SCHEMA_NS, index);
                if (packet == null)
                {
                    continue;
                }
                // remember the error count.
                int oldErrorCount = m_ErrorCollection.ErrorCount;
                // This constructor loads only the target text, because the delta itself carries
                // the new values; errors go to the shared collection.
                XMLDeltaGenerator generator = new XMLDeltaGenerator(GetDestDataXMLString(packet), m_ErrorCollection);
                ProvideAmbiguousNodeIDs(generator);
                generator.KeepFamilyResources = KeepFamilyResources;
                // Load runs after the identifiers are provided, so identifiers already registered
                // take priority over those saved in the delta.
                generator.Load(singlePacket);
                generator.ApplyDeltas();
                // if no error has occured set the packet with the resulting XML.
                // This avoids corruption of the result if an exception occurs.
                if (oldErrorCount == m_ErrorCollection.ErrorCount)
                {
                    // ChangedXml puts back the default namespace that was removed while parsing.
                    SetDestDataXML(packet, generator.ChangedXml);
                }
            }
        }


        public abstract void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator);

        /// <summary>
        /// In this mode m_Original is read for delta packets and m_Changed is patched. Returns
        /// early when either object is null or the original has no delta-aspect indexes.
        /// </summary>
        public virtual void ApplyDeltasAndUpdatePackage()
        {
            if (m_Original == null || m_Changed == null)
            {
                return;
            }
            ArrayList indexColl = null;
            m_Original.GetObjectDataIndexes(m_DeltaAspectName, LIBRARY_SCHEMA_NS, out indexColl);
            if (indexColl == null)
            {
                return;
            }
            // Indexes are parsed as integers and sorted numerically, so "10" follows "9" rather
            // than coming before "2" as it would in text order. A non-numeric index makes
            // Int32.Parse throw.
            ArrayList indices = new ArrayList(indexColl.Count);
            foreach (string iter in indexColl)
            {
                indices.Add(Int32.Parse(iter));
            }
            indices.Sort();
            int nCount = indices.Count;
            for (int i = 0; i < nCount; i++)
            {
                ContentPackage.PackagePacket deltaPacket = m_Original.GetPacket(m_DeltaAspectName, LIBRARY_SCHEMA_NS, indices[i].ToString());
                if (deltaPacket != null)
                {
                    // Each delta packet replaces m_DeltaXML before ApplyDeltas reads it.
                    m_DeltaXML = deltaPacket.Data.GetDataXML();
                    ApplyDeltas();
                }
            }
        }

        /// <summary>
        /// True once any apply step has recorded an error; the collection has no way to remove
        /// errors, so it stays true.
        /// </summary>
        public bool ErrorOccured
        {
            get
            {
                return m_ErrorCollection.ErrorOccured;
            }
        }

        /// <summary>
        /// Creates the delta document on first use, with a root element named after the delta
        /// aspect.
        /// </summary>
        protected XmlDocument GetDeltaXML()
        {
            if (m_DeltaXML != null)
            {
                return m_DeltaXML;
            }

            m_DeltaXML = new XmlDocument();
            XmlElement root = m_DeltaXML.CreateElement(m_DeltaAspectName);
            m_DeltaXML.AppendChild(root);

            return m_DeltaXML;
        }
        /// <summary>
        /// Copied onto each diff generator in GenerateDeltas; when true, elements removed from the
        /// changed packet are not recorded.
        /// </summary>
        public bool SkipDeletedNodeCheck
        {
            get
            {
                return m_SkipDeletedNodeCheck;
            }
            set
            {
                m_SkipDeletedNodeCheck = value;
            }
        }
        /// <summary>
        /// Passed to each generator in ApplyDeltas; when true, elements the delta marks as deleted
        /// are kept, and elements missing from the target are tolerated instead of recorded as
        /// errors.
        /// </summary>
        public bool KeepFamilyResources
        {
            get { return m_bKeepDeletedFamResource; }
            set { m_bKeepDeletedFamResource = value; }
        }

        public bool m_bKeepDeletedFamResource;

        /// <summary>
        /// Settable, so a caller can force or suppress UpdatePackage.
        /// </summary>
        public bool AnyDiffFound
        {
            get { return m_AnyDiffFound; }
            set { m_AnyDiffFound = value; }
        }

        public string GetDeltaAspectName()
        {
            return m_DeltaAspectName;
        }

        protected ErrorCollection Errors
        {
            get { return m_ErrorCollection; }
        }

        ContentPackage.PackageObjectType m_Original;
        ContentPackage.PackageObjectType m_Changed;
        bool m_AnyDiffFound;
        /// <summary>
        /// Holds the generated delta while generating, and the delta packet being applied while
        /// applying.
        /// </summary>
        protected XmlDocument m_DeltaXML;
        private string m_AspectName;
        private string m_DeltaAspectName;
        ErrorCollection m_ErrorCollection;
        private bool m_SkipDeletedNodeCheck;

        private const string CC_DELTA = "CCDelta";
        private const string CC_DELTA_INDEX = "Index";
        /// <summary>
        /// Namespace used for every packet lookup and insertion.
        /// </summary>
        private const string LIBRARY_SCHEMA_NS = "http://www.autodesk.com/msd/plm/schema/library";
    }
}
