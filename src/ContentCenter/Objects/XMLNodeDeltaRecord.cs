/*
 * Forms the tree of per-element differences that XMLDeltaGenerator builds, serializes and replays.
 * Each record holds a bit set of Action flags, the element it describes and its child records;
 * creating a record with an owner adds it to that owner's children. Save writes the tree as
 * elements tagged with a hex CCDeltaStatus attribute, and Load rebuilds it with each record
 * pointing at its delta element. ApplyDeltas walks the tree in step with a target document,
 * pairing elements the same way the generator does.
 */
using System;
using System.Collections;
using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{

    public class XMLNodeDeltaRecord
    {
        /// <summary>
        /// Flags combine in one byte. kAnyChildChanged marks a record whose descendants changed; a
        /// record whose status is exactly that flag carries no change of its own.
        /// </summary>
        public enum Action
        {
            kNoChange = 0x00,
            kTextChanged = 0x01,
            kAttributeChanged = 0x02,
            kAttributeDeleted = 0x04,
            kAdded = 0x08,
            kDeleted = 0x10,
            kAnyChildChanged = 0x20
        }

        public XMLNodeDeltaRecord(XMLNodeDeltaRecord owner,
                                   XMLDeltaGenerator xmlGen,
                                   XmlNode elem)
        {
            m_Owner = owner;
            m_Generator = xmlGen;
            m_Element = elem;
            // Only the root, built with a null owner, stays detached.
            if (m_Owner != null)
            {
                m_Owner.AddChild(this);
            }
        }

        /// <summary>
        /// Each call appends, so a name passed twice is stored twice.
        /// </summary>
        public void AddChangedAttrib(string attrName)
        {
            if (m_ChangedAttributes == null)
            {
                m_ChangedAttributes = new ArrayList();
            }
            SetStatusOn(Action.kAttributeChanged);
            m_ChangedAttributes.Add(attrName);
        }

        public void AddDeletedAttrib(string attrName)
        {
            if (m_DeletedAttributes == null)
            {
                m_DeletedAttributes = new ArrayList();
            }
            SetStatusOn(Action.kAttributeDeleted);
            m_DeletedAttributes.Add(attrName);
        }

        public byte Status { get { return m_Status; } }
        public ArrayList Children { get { return m_Children; } }
        public XmlNode Element { get { return m_Element; } }
        /// <summary>
        /// ORs the flag into the status. For any flag other than kAnyChildChanged or kNoChange, it
        /// also sets kAnyChildChanged on each ancestor, stopping at the first ancestor already
        /// flagged, because that ancestor's own ancestors were flagged when it was. Example: when a
        /// grandchild gets kTextChanged (0x01), its parent and the root each gain 0x20.
        /// </summary>
        public void SetStatusOn(Action action)
        {
            m_Status |= (byte)action;
            if ((Action.kAnyChildChanged == action) || (Action.kNoChange == action))
            {
                return;
            }
            XMLNodeDeltaRecord owner = m_Owner;
            while (owner != null)
            {
                if (owner.IsStatusOn(Action.kAnyChildChanged))
                {
                    break;
                }
                owner.SetStatusOn(Action.kAnyChildChanged);
                owner = owner.m_Owner;
            }
        }

        public bool IsStatusOn(Action action)
        {
            return ((m_Status & (byte)action) != 0) ? true : false;
        }

        /// <summary>
        /// Writes this record and its descendants under dest. The root record writes no element and
        /// passes dest straight to its children; a record with status zero writes nothing and skips
        /// its children.
        /// </summary>
        public void Save(XmlNode dest)
        {
            try
            {
                if (m_Owner != null)
                {
                    if (m_Status == (byte)Action.kNoChange)
                    {
                        return;
                    }
                    XmlNode newElem = null;
                    XmlDocument doc = dest.OwnerDocument;
                    if (IsStatusOn(Action.kAdded))
                    {
                        // An added element is copied whole, with its subtree, from the changed
                        // document.
                        newElem = doc.ImportNode(m_Element, true);
                    }
                    else
                    {
                        // Otherwise an empty element of the same name is written, and when an
                        // identifier is registered for the name, its CopyId is called with the
                        // source element and the new one.
                        newElem = doc.CreateElement(m_Element.Name);
                        XMLNodeIdentifier nodeId = m_Generator.NodeIdentifier(m_Element.Name);
                        if (nodeId != null)
                        {
                            nodeId.CopyId(m_Element, newElem);
                        }
                    }

                    dest.AppendChild(newElem);
                    XmlElement newElement = (XmlElement)newElem;
                    // The status is written in lowercase hex, so kAnyChildChanged plus
                    // kTextChanged (0x21) is written as "21".
                    newElement.SetAttribute(CC_STATUS, m_Status.ToString("x"));
                    // Added and deleted elements end here: an added copy already holds its
                    // subtree, and a deleted element needs none.
                    if (IsStatusOn(Action.kDeleted) || IsStatusOn(Action.kAdded))
                    {
                        return;
                    }
                    if (IsStatusOn(Action.kTextChanged))
                    {
                        DeltaUtils.SetNodeText(newElement, DeltaUtils.GetNodeText(m_Element));
                    }

                    if (IsStatusOn(Action.kAttributeChanged))
                    {
                        XmlElement orgElem = (XmlElement)m_Element;
                        IEnumerator it = m_ChangedAttributes.GetEnumerator();
                        while (it.MoveNext())
                        {
                            string attrName = (string)it.Current;
                            // Values come from m_Element, which here is the element from the
                            // changed document.
                            newElement.SetAttribute(attrName, orgElem.GetAttribute(attrName));
                        }
                    }

                    if (IsStatusOn(Action.kAttributeDeleted))
                    {

                        // Deleted attribute names are listed as empty attributes on one child
                        // element, which ApplyDeltas reads back.
                        XmlElement deleteAtrribElem = doc.CreateElement(CC_DELETED_ATTRIBS);
                        newElement.AppendChild(deleteAtrribElem);
                        IEnumerator it = m_DeletedAttributes.GetEnumerator();
                        while (it.MoveNext())
                        {
                            string attrName = (string)it.Current;
                            deleteAtrribElem.SetAttribute(attrName, ""); //no value is needed
                        }
                    }
                    // Children are written inside this record's element.
                    dest = newElement;
                }
                //Now process children
                if (m_Children != null)
                {
                    foreach (XMLNodeDeltaRecord rec in m_Children)
                    {
                        rec.Save(dest);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds records from a delta element written by Save, and each record keeps that delta
        /// element as m_Element. A missing status attribute counts as zero, and a non-root record
        /// with status zero loads no children. Elements without a status, such as the identifier
        /// list and the deleted-attribute list, therefore become records that are skipped.
        /// </summary>
        public void Load(XmlNode root, XMLDeltaGenerator generator)
        {
            if (m_Owner != null)
            {
                string statusVal = ((XmlElement)root).GetAttribute(CC_STATUS);
                if (statusVal != string.Empty)
                {
                    // Convert.ToByte with base 16 throws on text that is not hex or that exceeds
                    // 255.
                    m_Status = Convert.ToByte(statusVal, 16);
                }
                if (m_Status == (byte)Action.kNoChange)
                {
                    return;
                }
            }
            //Now process children
            XmlNode child = root.FirstChild;
            while (child != null)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    XMLNodeDeltaRecord rec = new XMLNodeDeltaRecord(this, generator, child);
                    rec.Load(child, generator);
                }
                child = child.NextSibling;
            }
        }

        /// <summary>
        /// root is the target parent, and dest is the paired target element, or null when none was
        /// found. A status of exactly kAnyChildChanged skips this record's own changes and only
        /// descends. Children are applied after this record, with dest as their parent.
        /// </summary>
        public void ApplyDeltas(XmlNode root, XmlNode dest)
        {
            if (m_Owner != null)
            {
                if ((m_Status == (byte)Action.kNoChange))
                {
                    return;
                }

                if (m_Status != (byte)Action.kAnyChildChanged)
                {

                    // An added element is imported from the delta element and either replaces the
                    // paired element or is appended. Its status attribute is then removed, and its
                    // subtree needs no further walking.
                    if (IsStatusOn(Action.kAdded))
                    {
                        XmlNode newNode = root.OwnerDocument.ImportNode(m_Element, true);
                        if (dest != null)
                        {
                            root.ReplaceChild(newNode, dest);
                        }
                        else
                        {
                            root.AppendChild(newNode);
                        }
                        XmlElement newElement = (XmlElement)newNode;
                        newElement.RemoveAttribute(CC_STATUS);
                        return;
                    }
                    else if (IsStatusOn(Action.kDeleted))
                    {
                        if (dest == null)
                        {
                            return;
                        }
                        // With KeepFamilyResources set, deleted elements stay in the target.
                        if (m_Generator.KeepFamilyResources)
                        {
                            return;
                        }
                        else
                        {
                            root.RemoveChild(dest);
                            return;
                        }
                    }
                    else
                    {
                        // A changed element with no counterpart in the target is an error, unless
                        // it is a Cell under a Row whose text changed and whose ColumnId names a
                        // Column in the target's FamilyTable.
                        if (dest == null && !m_Generator.KeepFamilyResources)
                        {
                            // check if it is potentially an Resource element referenced by a FamilyTable cell. This might occur on update of spredsheet in FamilyTable.
                            // Check text attr values to make sure node is not deleted.
                            if (IsStatusOn(Action.kTextChanged))
                            {
                                if (root.Name == "Row" && m_Element.Name == "Cell")
                                {
                                    // check if it is real change in Cell text; compare to existing column ids.
                                    string sColID = DeltaUtils.GetNodeAttributeValue(m_Element, "ColumnId");
                                    string szUpperColID = sColID.ToUpperInvariant();
                                    // XPath 1.0 has no upper-case function, so translate maps the
                                    // listed lower-case letters to upper case, and the result is
                                    // compared with the upper-cased ID. Example: ColumnId "col1"
                                    // becomes "COL1" and matches a Column whose ColumnId is
                                    // "Col1".
                                    string szColumnXPath = string.Format("//FamilyTable/Columns/Column[translate(@ColumnId,{0})='{1}']", gszUpperCaseTranslation, szUpperColID);
                                    // ChangedXml is the document being patched, so this lookup
                                    // searches the target itself; reading it also restores the
                                    // stripped namespace attribute on the root.
                                    XmlNode spCC_Col = m_Generator.ChangedXml.SelectSingleNode(szColumnXPath);
                                    if (spCC_Col != null)
                                    {
                                        //Get the new Element and append to dest.
                                        XmlNode newElem = root.OwnerDocument.ImportNode(m_Element, true);
                                        root.AppendChild(newElem);
                                        XmlElement newElement = (XmlElement)newElem;
                                        newElement.RemoveAttribute(CC_STATUS);
                                        return;
                                    }
                                }
                            }
                            m_Generator.Errors.AddError(ErrorCollection.ErrorCode.kElemChgFailed, new string[] { });
                            return;
                        }
                        if (IsStatusOn(Action.kTextChanged))
                        {
                            // With KeepFamilyResources set and no target element, the delta
                            // element is appended as a whole copy instead of failing.
                            if (dest == null && m_Generator.KeepFamilyResources)
                            {
                                //Get the new Element and append to dest.
                                XmlNode newElem = root.OwnerDocument.ImportNode(m_Element, true);
                                root.AppendChild(newElem);
                                XmlElement newElement = (XmlElement)newElem;
                                newElement.RemoveAttribute(CC_STATUS);
                            }
                            else
                                DeltaUtils.SetNodeText(dest, DeltaUtils.GetNodeText(m_Element));
                        }
                        if (IsStatusOn(Action.kAttributeChanged) && dest != null)
                        {
                            XmlElement destElem = (XmlElement)dest;
                            XmlElement changedElem = (XmlElement)m_Element;
                            // Every attribute on the delta element is copied, including the status
                            // attribute, so that attribute is removed afterwards.
                            foreach (XmlAttribute attr in changedElem.Attributes)
                            {
                                destElem.SetAttribute(attr.Name, attr.Value);
                            }
                            destElem.RemoveAttribute(CC_STATUS);
                        }
                        if (IsStatusOn(Action.kAttributeDeleted) && dest != null)
                        {
                            // The delta element's CCDeltaDelAttributes child lists the names to
                            // remove.
                            XmlElement deleteAttribElem = (XmlElement)m_Element.SelectSingleNode(CC_DELETED_ATTRIBS);
                            XmlElement destElem = (XmlElement)dest;
                            foreach (XmlAttribute attr in deleteAttribElem.Attributes)
                            {
                                destElem.RemoveAttribute(attr.Name);
                            }
                        }
                    }
                }
                // With no target element there is nothing to descend into, so this is an error
                // unless KeepFamilyResources is set; in that case root becomes null and the
                // children are skipped.
                if (dest == null && !m_Generator.KeepFamilyResources)
                {
                    m_Generator.Errors.AddError(ErrorCollection.ErrorCode.kElemChgFailed, new string[] { });
                    return;
                }
                root = dest;
            }
            if (m_Children != null && root != null)
            {
                // Children are paired with target elements under root the same way the generator
                // pairs them, using a fresh copy of the identifiers. Ignored children are skipped,
                // and unmatched ones receive a null dest.
                Hashtable idMapCopy = m_Generator.NodeIDMapCopy();
                foreach (XMLNodeDeltaRecord rec in m_Children)
                {
                    string childName = rec.m_Element.Name;
                    XMLNodeIdentifier Id = m_Generator.NodeIdentifier(idMapCopy, childName);
                    XmlNode child = null;
                    if (Id == null)
                    {
                        child = root.SelectSingleNode(childName);
                    }
                    else
                    {
                        if (Id.IgnoreNode(rec.m_Element))
                        {
                            continue;
                        }
                        Hashtable idMap = Id.GetID2NodeMap(root, childName);
                        child = (XmlNode)idMap[Id.ElementID(rec.m_Element)];
                    }
                    rec.ApplyDeltas(root, child);
                }
            }
        }

        protected void AddChild(XMLNodeDeltaRecord rec)
        {
            if (m_Children == null)
            {
                m_Children = new ArrayList();
            }
            m_Children.Add(rec);
        }

        private XmlNode m_Element;
        private XMLDeltaGenerator m_Generator;
        private ArrayList m_ChangedAttributes;
        private ArrayList m_DeletedAttributes;
        private byte m_Status;
        private XMLNodeDeltaRecord m_Owner;
        private ArrayList m_Children;
        /// <summary>
        /// A pair of quoted letter lists given to XPath translate in the FamilyTable column lookup;
        /// each letter in the first list maps to the letter at the same position in the second.
        /// </summary>
        static string gszUpperCaseTranslation = "'aábcčdďeěéfghiíjklmnoópqrřsštťuúůvwxyýzžαβγδϵζηθικλμνξοπρστυϕχψωäöüßø','AÁBCČDĎEĚÉFGHIÍJKLMNOÓPQRŘSŠTŤUÚŮVWXYÝZŽΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩÄÖÜßØ'";
        /// <summary>
        /// Attribute that carries a record's hex status in saved deltas.
        /// </summary>
        private const string CC_STATUS = "CCDeltaStatus";
        private const string CC_DELETED_ATTRIBS = "CCDeltaDelAttributes";
    }
}
