/*
 * Holds one typed part of a package object: a name, a namespace and a revision id, plus a list of
 * data packets that the XML serializer writes as repeated packet elements. Packets live in one
 * untyped list and are found by linear scans that compare aspect and namespace without regard to
 * case; an optional index narrows the match. Add methods append to the end, so a lookup that
 * ignores the index returns the earliest added match. The interface methods near the end forward
 * to the typed Add and Get methods.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;
using CCServerProxies.Content;

namespace Connectivity.Library.Common.ContentCenter.Objects.ContentPackage
{
    [System.Xml.Serialization.XmlType(Namespace = "urn:schemas-autodesk-com:library-package")]
    public class PackageObjectType : IPackageObjectType
    {
        private const string ATTRIBUTE_NAME = "name";
        private const string ATTRIBUTE_NAMESPACE = "namespace";
        private const string ATTRIBUTE_REVISION = "revision";

        string m_name;
        string m_namespace;
        /// <summary>
        /// Stays Guid.Empty until a revision is set or deserialized.
        /// </summary>
        Guid m_revisionGuid = Guid.Empty;
        /// <summary>
        /// Every scan below casts its elements to PackagePacket, so the list is meant to hold only
        /// packets.
        /// </summary>
        ArrayList m_packets = new ArrayList();

        #region Constructors

        public PackageObjectType()
        { }

        #endregion //Constructors

        #region Public Properties

        /// <summary>
        /// The getter builds a new array each time, so writing into that array does not change the
        /// list; use PacketsRef or the Add and Remove methods for that. The setter replaces the
        /// list with a copy of the given array, which must not be null.
        /// </summary>
        [XmlElement("packet")]
        public PackagePacket[] Packets 
        {
            get
            {
                return (PackagePacket[])m_packets.ToArray(typeof(PackagePacket));
            }
            set
            {
                m_packets = new ArrayList(value);
            }
        }

        [System.Xml.Serialization.XmlAttribute(ATTRIBUTE_NAME, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string TypeName
        {
            get
            { return m_name; }
            set
            { m_name = value; }
        }

        [System.Xml.Serialization.XmlAttribute(ATTRIBUTE_NAMESPACE, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string TypeNamespace 
        {
            get
            { return m_namespace; }
            set
            { m_namespace = value; }
        }

        [System.Xml.Serialization.XmlAttribute(ATTRIBUTE_REVISION, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public Guid TypeRevision
        {
            get
            { return m_revisionGuid; }
            set
            { m_revisionGuid = value; }
        }
        #endregion //Public Properties

        #region Public Methods
        /// <summary>
        /// Adds a packet with an empty aspect and namespace and a null index.
        /// </summary>
        public PackagePacket AddPacket()
        {
            return AddPacket(string.Empty, string.Empty, null);
        }

        public PackagePacket AddPacket(string strAspect, string strNamespace)
        {
            return AddPacket(strAspect, strNamespace, null);
        }

        public PackagePacket AddPacket(string strAspect, string strNamespace, string strIndex)
        {
            PackagePacket packet = new PackagePacket();
            packet.PacketAspect = strAspect;
            packet.PacketNamespace = strNamespace;
            packet.PacketIndex = strIndex;

            m_packets.Add(packet);
            return packet;
        }

        /// <summary>
        /// Appends the given packet as is, without checking for an existing packet with the same
        /// aspect, namespace and index.
        /// </summary>
        public void AddPacket(PackagePacket packet)
        {
            m_packets.Add(packet);
        }


        public PackagePacket GetPacket(string strAspect, string strNamespace)
        {
            return GetPacket(strAspect, strNamespace, null);
        }

        /// <summary>
        /// Collects every packet whose aspect and namespace match without regard to case, in list
        /// order. The out list stays null when nothing matches, and the result is true only when at
        /// least one packet was found.
        /// </summary>
        public bool GetPackets(string strAspect,
                               string strNamespace,
                               out ArrayList packets)
        {
            packets = null;

            foreach (PackagePacket packet in m_packets)
            {
                if (string.Compare(packet.PacketAspect, strAspect, true) == 0 &&
                    string.Compare(packet.PacketNamespace, strNamespace, true) == 0)
                {
                    if (packets == null)
                        packets = new ArrayList();

                    packets.Add(packet);
                }
            }

            return (packets != null && packets.Count > 0);
        }

        /// <summary>
        /// Works like the list overload but keys the matches by index. A null index is stored under
        /// the empty string, and a later packet with the same key replaces an earlier one. Keys
        /// compare case-sensitively in the Hashtable even though aspect and namespace ignore case:
        /// indexes "A", null and "a" give the three keys "A", "" and "a".
        /// </summary>
        public bool GetPackets(string strAspect,
                               string strNamespace,
                               out Hashtable packets)
        {
            packets = null;

            foreach (PackagePacket packet in m_packets)
            {
                if (string.Compare(packet.PacketAspect, strAspect, true) == 0 &&
                    string.Compare(packet.PacketNamespace, strNamespace, true) == 0)
                {
                    if (packets == null)
                        packets = new Hashtable();

                    if (packet.PacketIndex != null)
                        packets[packet.PacketIndex] = packet;
                    else
                        packets[string.Empty] = packet;
                }
            }

            return (packets != null && packets.Count > 0);
        }

        /// <summary>
        /// Counts matches with the same case-insensitive rule as GetPackets; returns 0 when none
        /// match.
        /// </summary>
        public int GetPacketCount(string strAspect, string strNamespace)
        {
            int nCount = 0;

            foreach (PackagePacket packet in m_packets)
            {
                if (string.Compare(packet.PacketAspect, strAspect, true) == 0 &&
                    string.Compare(packet.PacketNamespace, strNamespace, true) == 0)
                {
                    nCount++;
                }
            }

            return nCount;
        }

        /// <summary>
        /// Returns the first packet in list order whose aspect and namespace match without regard
        /// to case. With a null or empty index any index matches: if packets with indexes 2 and
        /// then 1 were added, a call with a null index returns the one with index 2. Returns null
        /// when nothing matches.
        /// </summary>
        public PackagePacket GetPacket(string strAspect,
                                      string strNamespace,
                                      string strIndex)
        {
            foreach (PackagePacket packet in m_packets)
            {
                if (string.Compare(packet.PacketAspect, strAspect, true) == 0 &&
                    string.Compare(packet.PacketNamespace, strNamespace, true) == 0)
                {
                    if (strIndex == null || strIndex == string.Empty)
                    {
                        return packet;
                    }
                    else if (string.Compare(packet.PacketIndex, strIndex, true) == 0)
                    {
                        return packet;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes packets from this type's list; it does not touch any other aspect data.
        /// </summary>
        public void RemoveAspect(string strAspect,
                                 string strNamespace,
                                 string strIndex)
        {
            int nSize = m_packets.Count;
            PackagePacket packet = null;
            // Walks backwards so that RemoveAt does not shift entries still to be visited. A null
            // or empty index removes every packet with a matching aspect and namespace; otherwise
            // only packets whose index also matches, without regard to case, are removed.
            for (int x = nSize - 1; x >= 0; x--)
            {
                packet = m_packets[x] as PackagePacket;
                if (packet != null &&
                    string.Compare(packet.PacketAspect, strAspect, true) == 0 &&
                string.Compare(packet.PacketNamespace, strNamespace, true) == 0)
                {
                    if (strIndex == null || strIndex == string.Empty)
                    {
                        m_packets.RemoveAt(x);
                    }
                    else if (string.Compare(packet.PacketIndex, strIndex, true) == 0)
                    {
                        m_packets.RemoveAt(x);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the index of each matching packet in list order, with null indexes included as
        /// null entries. The out list stays null when nothing matches.
        /// </summary>
        public void GetObjectDataIndexes(string aspectName,
                                            string strNamespace,
                                            out ArrayList list)
        {
            list = null;

            foreach (PackagePacket packet in m_packets)
            {
                if (string.Compare(packet.PacketAspect, aspectName, true) == 0 &&
                    string.Compare(packet.PacketNamespace, strNamespace, true) == 0)
                {
                    if (list == null)
                        list = new ArrayList();

                    list.Add(packet.PacketIndex);
                }
            }
        }
        #endregion //Public Methods

        /// <summary>
        /// Exposes the live list itself, so changes made through it affect this type and the
        /// packets it serializes.
        /// </summary>
        public ArrayList PacketsRef
        {
            get
            { return m_packets; }
        }

        /// <summary>
        /// The interface forms forward to AddPacket and GetPacket, so they keep the same matching
        /// and ordering rules.
        /// </summary>
        public IPackagePacket AddPackagePacket(string strAspect, string strNamespace)
        {
            return AddPackagePacket(strAspect, strNamespace, null);
        }

        public IPackagePacket AddPackagePacket(string strAspect, string strNamespace, string strIndex)
        {
            return AddPacket(strAspect, strNamespace, strIndex);
        }

        public IPackagePacket GetPackagePacket(string strAspect, string strNamespace)
        {
            return GetPackagePacket(strAspect, strNamespace, null);
        }

        public IPackagePacket GetPackagePacket(string strAspect, string strNamespace, string strIndex)
        {
            return GetPacket(strAspect, strNamespace, strIndex);
        }


    }
}
