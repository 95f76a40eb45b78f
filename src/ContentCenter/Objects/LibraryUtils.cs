/*
 * Static helpers for a content library server. They check library IDs against a fixed set of
 * standard GUIDs, read and write the library attributes that control external search indexing, and
 * work out whether a library or its families need a data migration. Most server-facing methods
 * take the same path: get a security context, skip standard IDs, resolve the GUID to a library
 * name through the knowledge library service, load that library's LibraryInfo, then read or edit
 * its CategoryAttribute array. Lookup failures are rethrown as a COMException, while other errors
 * are traced and turned into a neutral result. Migration state is kept as a small XML document
 * inside one library attribute, per-family data version sits in a package packet, and zip, unzip
 * and deflate helpers handle temporary folders.
 */
using System;
using System.Collections.Generic;
using Connectivity.Core.Exceptions;
using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;
using CCServerProxies.Content;
using CCServerProxies.KnowledgeLibrary;
using System.IO.Compression;
using CCServerProxies.Security;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Every member is static; the two lookup tables are filled once by the static constructor and
    /// are only read afterwards.
    /// </summary>
    public class LibraryUtils
    {
        /// <summary>
        /// Mask over the low 16 bits of a family's hex health status, and any bit set there marks
        /// the family unhealthy: 0x1A0000 &amp; 0xFFFF is 0, so healthy, while 0x0004 &amp; 0xFFFF
        /// is 4, so unhealthy.
        /// </summary>
        const Int64 HS_ErrorCondition = 0xFFFF;
        /// <summary>
        /// Name of the library attribute that holds the Status XML; GetLibInfoAttr matches it
        /// ignoring case.
        /// </summary>
        const string LIBRARY_UPDATE_STATUS = "LibraryUpdateStatus";

        /// <summary>
        /// STATUS, INVENTOR_VERSION and MIGRATE name the element and attributes of the Status XML,
        /// which SetLib2CurrentVersion writes and GetLibraryVersion and IsFamilyDataVersionMigrated
        /// read.
        /// </summary>
        const string STATUS = "Status";
        const string INVENTOR_VERSION = "Inventor";
        const string MIGRATE = "Migrated";
        /// <summary>
        /// Attribute on the FamilyDataVersion element that records which data version a family was
        /// migrated from.
        /// </summary>
        const string MIGRATE_VERSION = "MigratedFromVersion";

        const int CHUNCK_SIZE = 1024;

        public const string INDEXER_ID = "6FA2C205-B845-4af8-90C3-17735566FB49";
        /// <summary>
        /// Parsed once from INDEXER_ID when the type initializes, so INDEXER_ID must stay a valid
        /// GUID string or type initialization fails.
        /// </summary>
        public static Guid INDEXER_GUID = new Guid(INDEXER_ID);

        #region Aspect Names
        /// <summary>
        /// Namespace URI passed with every aspect and packet lookup in this class, next to the
        /// aspect or type name.
        /// </summary>
        public const string LIBRARY_URI = "http://www.autodesk.com/msd/plm/schema/library";
        public const string FamilyType = "Family";
        public const string LibraryType = "Library";
        public const string FamilyTableAspect = "FamilyTable";
        public const string FamilyParametersAspect = "FamilyParameters";
        public const string FamilyResourcesAspect = "FamilyResources";
        public const string FamilyIndexAspect = "FamilyIndex";
        public const string FamilyThumbnailAspect = "Icon";
        public const string TemplateAspect = "Template";
        public const string TemplateParametersAspect = "TemplateParameters";
        public const string TemplateResourcesAspect = "TemplateResources";
        public const string LibraryParametersAspect = "LibraryParameters";
        public const string FamilyDeltaTableAspect = "FamilyDeltaTable";
        public const string DerivativeFamilyInfoAspect = "DerivativeFamilyInfo";
        public const string FamilyResDeltaAspect = "FamilyResDelta";
        public const string FamilyParamDeltaAspect = "FamilyParamDelta";
        public const string TemplateParamDeltaAspect = "TemplateParamDelta";
        public const string TemplateResDeltaAspect = "TemplateResDelta";
        public const string HealthStatusAspect = "HealthStatus";
        public const string FamilyStringsAspect = "FamilyStrings";
        public const string FamilyStringsDeltaAspect = "FamilyStringsDelta";
        public const string NewFamilyTableAspect = "NewFamilyTable";
        public const string NewFamilyTableDeltaAspect = "NewFamilyTableDelta";
        public const string NewFamilyCategoriesAspect = "NewFamilyCategories";
        public const string NewFamilyCategoriesDeltaAspect = "NewFamilyCategoriesDelta";
        public const string NewFamilyParametersAspect = "NewFamilyParameters";
        public const string NewFamilyParametersDeltaAspect = "NewFamilyParametersDelta";
        public const string NewFamilyXMLAspect = "NewFamilyXML";
        public const string NewFamilyDataVersionAspect = "NewFamDataVerAspect";
        public const string NewFamilyColumn2TemplatePropDeltaAspect = "NewCol2TempDelta";
        public const string ClientRevisionAspect = "ClientRevision";
        public const string TransferWizardHelperAspect = "TransferWizardHelper";
        public const string OldFamilyParametersAspect = "OldFamilyParameters";
        public const string FamilyDerivedLinkAspect = "DerivedFamilyLinkAspect";
        /// <summary>
        /// Current family data version kept as a string; every comparison parses it with int.Parse,
        /// so it must stay numeric.
        /// </summary>
        public const string m_CurrentFamilyDataversion = "41";
        #endregion



        #region Library Attributes
        public const string LIBRARYUPDATESTATUS = "LibraryUpdateStatus";

        /// <summary>
        /// Value of this attribute selects the indexing mode in GetColumnsIDsForSearchIndex: "0"
        /// means none, "1" means all columns, and any other value means an explicit column list.
        /// </summary>
        public const string LIBRARYSEARCHINDEX_GENERATE = "ExtSearchIdxGenerate";
        /// <summary>
        /// SetSearchIndexToBeUpdated writes "1" here, and NeedSearchIndexToBeUpdated reports true
        /// only when it reads "0".
        /// </summary>
        public const string LIBRARYSEARCHINDEX_UPDATE_STATUS = "ExtSearchIdxUpdateStatus";
        /// <summary>
        /// Format for the per-column attributes, so index 2 gives ExtSearchIdxCols_2.
        /// </summary>
        public const string LIBRARYSEARCHINDEX_COLUMNS = "ExtSearchIdxCols_{0}";
        /// <summary>
        /// Holds the highest column index to scan; when it is missing, only index 0 is checked.
        /// </summary>
        public const string LIBRARYSEARCHINDEX_COLUMNS_INDEX = "ExtSearchIdxColsIndex";
        public const string LIBRARYSEARCHINDEX_COLUMNS_SEPARATOR = ";";
        public const string LIBRARYSEARCHINDEX_ALLCOLUMNS_VALUE = "ALL_COLUMNS_IDS";
        #endregion
        /// <summary>
        /// Used as a set: every value is 0 and only ContainsKey is called, and the default string
        /// comparer makes lookups case-sensitive.
        /// </summary>
        static SortedDictionary<string, int> m_knownAspects = null;
        /// <summary>
        /// Runs before any static member is used. Static field initializers, including the null one
        /// for m_standardLibIds declared further down, run before this body, so the assignments
        /// here are the ones that stay. Add throws on a duplicate key, which would make the whole
        /// type fail to initialize.
        /// </summary>
        static LibraryUtils()
        {
            // Guid keys compare by value, so any textual form of one of these GUIDs finds its
            // entry.
            m_standardLibIds = new SortedDictionary<Guid, int>();
            m_standardLibIds.Add(new Guid("7c4b738e-bdd6-4b6b-8700-5bf288a284c0"), 0);
            m_standardLibIds.Add(new Guid("8b22eb12-e4e8-449b-a97b-ae3d5bbbfd12"), 0);
            m_standardLibIds.Add(new Guid("2558d7ef-04ac-43eb-8a44-e3748e516d14"), 0);
            m_standardLibIds.Add(new Guid("42d3d0d7-3c4b-4ae9-970d-954ebb779482"), 0);
            m_standardLibIds.Add(new Guid("271cc27b-14af-45c8-8686-bc036143cde5"), 0);
            m_standardLibIds.Add(new Guid("4367dfbc-f228-49f6-b4da-1a8b0df49d3f"), 0);
            m_standardLibIds.Add(new Guid("e759e04d-3827-4431-81a2-046642bff133"), 0);
            m_standardLibIds.Add(new Guid("8d24ac1f-7b83-45c7-8174-f5f0bfde3674"), 0);
            m_standardLibIds.Add(new Guid("0ec56ebe-3a6e-11dc-8314-0800200c9a66"), 0);
            m_standardLibIds.Add(new Guid("92f6856b-8619-4dbf-ac8b-636b5161eabb"), 0);
            m_standardLibIds.Add(new Guid("5d735970-f300-11db-8314-0800200c9a66"), 0);
            m_standardLibIds.Add(new Guid("8FA40FDC-75D4-4c22-9104-D854CF09723B"), 0);
            m_standardLibIds.Add(new Guid("D45C5F67-46A0-4f2e-A3EF-7F7F3130B8B7"), 0);
            m_standardLibIds.Add(new Guid("51DD6D3F-F272-4019-A724-002BE458A6DE"), 0);
            m_standardLibIds.Add(new Guid("22C81190-8BBA-44ee-94BD-E4DFE60D0815"), 0);
            m_standardLibIds.Add(new Guid("512F8B67-01F6-4de7-9C9D-0E6CC2B64FB6"), 0);
            m_standardLibIds.Add(new Guid("E2F5326F-4072-4a1f-A5BE-45F21355A802"), 0);
            m_standardLibIds.Add(new Guid("AFD6180D-0689-4d61-95F6-459D69039D4F"), 0);
            m_standardLibIds.Add(new Guid("5330E3E0-9124-4a18-BF53-8508269BABB8"), 0);
            m_standardLibIds.Add(new Guid("8DF76750-F47F-4597-A1C0-B2F23C9C207D"), 0);
            m_standardLibIds.Add(new Guid("7318C5D6-5E21-47f6-B406-4F69255123F9"), 0);
            m_standardLibIds.Add(new Guid("65023749-DDC2-4ea3-8DBC-C8AE72A63163"), 0);
            m_standardLibIds.Add(new Guid("332F0E4A-8982-413f-BDA1-167D7CA0502D"), 0);
            m_standardLibIds.Add(new Guid("890026DB-E69C-4c39-A480-4C1F234C50FE"), 0);
            m_standardLibIds.Add(new Guid("B367F0DE-9AAE-4ca8-A80D-C7A502B258ED"), 0);
            m_standardLibIds.Add(new Guid("6EDBAB15-A4B5-40ce-B39B-72CB8A8AEC62"), 0);
            m_standardLibIds.Add(new Guid("FEAEF988-C066-47c6-92C7-D381FC4F9A47"), 0);
            m_standardLibIds.Add(new Guid("C909EEEA-1673-45d7-91CD-2B8F65A21952"), 0);
            m_standardLibIds.Add(new Guid("F436ED6D-3E79-40C4-95F7-EF53C8FEBA9E"), 0);
            // Registers every aspect constant from FamilyTableAspect through
            // FamilyDerivedLinkAspect; a new aspect constant must also be added here, or
            // IsKnownAspect rejects it.
            m_knownAspects = new SortedDictionary<string, int>();
            m_knownAspects.Add(FamilyTableAspect, 0);
            m_knownAspects.Add(FamilyParametersAspect, 0);
            m_knownAspects.Add(FamilyResourcesAspect, 0);
            m_knownAspects.Add(FamilyIndexAspect, 0);
            m_knownAspects.Add(FamilyThumbnailAspect, 0);
            m_knownAspects.Add(TemplateAspect, 0);
            m_knownAspects.Add(TemplateParametersAspect, 0);
            m_knownAspects.Add(TemplateResourcesAspect, 0);
            m_knownAspects.Add(LibraryParametersAspect, 0);
            m_knownAspects.Add(FamilyDeltaTableAspect, 0);
            m_knownAspects.Add(DerivativeFamilyInfoAspect, 0);
            m_knownAspects.Add(FamilyResDeltaAspect, 0);
            m_knownAspects.Add(FamilyParamDeltaAspect, 0);
            m_knownAspects.Add(TemplateParamDeltaAspect, 0);
            m_knownAspects.Add(TemplateResDeltaAspect, 0);
            m_knownAspects.Add(HealthStatusAspect, 0);
            m_knownAspects.Add(FamilyStringsAspect, 0);
            m_knownAspects.Add(FamilyStringsDeltaAspect, 0);
            m_knownAspects.Add(NewFamilyTableAspect, 0);
            m_knownAspects.Add(NewFamilyTableDeltaAspect, 0);
            m_knownAspects.Add(NewFamilyCategoriesAspect, 0);
            m_knownAspects.Add(NewFamilyCategoriesDeltaAspect, 0);
            m_knownAspects.Add(NewFamilyParametersAspect, 0);
            m_knownAspects.Add(NewFamilyParametersDeltaAspect, 0);
            m_knownAspects.Add(NewFamilyXMLAspect, 0);
            m_knownAspects.Add(NewFamilyDataVersionAspect, 0);
            m_knownAspects.Add(NewFamilyColumn2TemplatePropDeltaAspect, 0);
            m_knownAspects.Add(ClientRevisionAspect, 0);
            m_knownAspects.Add(TransferWizardHelperAspect, 0);
            m_knownAspects.Add(OldFamilyParametersAspect, 0);
            m_knownAspects.Add(FamilyDerivedLinkAspect, 0);
        }


        /// <summary>
        /// Exact, case-sensitive membership test; a null name makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public static bool IsKnownAspect(string aspectName)
        {
            return m_knownAspects.ContainsKey(aspectName);
        }

        static SortedDictionary<Guid, int> m_standardLibIds = null;
        /// <summary>
        /// Returns false for a standard library ID unless its raw string equals the excluded GUID,
        /// and true otherwise, including for every custom library. The GUID is parsed outside any
        /// try, so a malformed string throws FormatException to the caller.
        /// </summary>
        public static bool SupportsLibrarySearchIndexGeneration(string strLibraryGUID)
        {
            // No search index for all custom or 'Content Collection'
            // The 'Content Collection' Library is a virtual library and indexing can't be set on it
            if (m_standardLibIds.ContainsKey(new Guid(strLibraryGUID)) &&
                !string.Equals(strLibraryGUID, "8d24ac1f-7b83-45c7-8174-f5f0bfde3674", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the search-index column setting of a non-standard library. The result is "" for
        /// no indexing or any failure, ALL_COLUMNS_IDS when the generate flag is "1", or otherwise
        /// a semicolon-joined upper-case list of column IDs. Example: generate "2",
        /// ExtSearchIdxColsIndex "2", ExtSearchIdxCols_0 "ab" and ExtSearchIdxCols_2 "cd" yield
        /// "AB;CD", and the absent index 1 is skipped.
        /// </summary>
        public static string GetColumnsIDsForSearchIndex(string strLibraryGUID, SecurityContext secCtxt)
        {
            if (secCtxt == null)
            {
                return "";
            }

            try
            {
                string strLibName = string.Empty;
                // Parsed inside the outer try, so a malformed GUID is traced and yields "" rather
                // than throwing.
                Guid guidLibraryId = new Guid(strLibraryGUID);

                // No search index for all custom or 'Content Collection'
                // The 'Content Collection' Library is a virtual library and indexing can't be set on it

                if (m_standardLibIds.ContainsKey(guidLibraryId) &&
                    !string.Equals(strLibraryGUID, "8d24ac1f-7b83-45c7-8174-f5f0bfde3674", StringComparison.OrdinalIgnoreCase))
                {
                    return "";
                }

                try
                {
                    // The lookup service takes an array of IDs; only one is requested here, and
                    // only the first result is read.
                    Guid[] guids = new Guid[1];
                    guids.SetValue(guidLibraryId, 0);

                    KnowledgeLibrary[] libs = KnowledgeLibraryServiceMethods.FindKnowledgeLibraries(secCtxt, guids, KnowledgeLibraryServiceMethods.CurrentPartitionId);
                    if (libs.Length == 0 || libs[0].Id == -1)
                    {
                        // no actual knowledge library exists
                        return "";
                    }

                    strLibName = libs[0].Name;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    // Any lookup failure becomes a COMException with a fixed HRESULT. The outer
                    // catch rethrows COMExceptions, so these failures reach the caller, while most
                    // later errors are swallowed.
                    throw new System.Runtime.InteropServices.COMException("WebException", unchecked((int)0x80004005));
                }

                if (strLibName == string.Empty)
                {
                    return "";
                }

                // From here on the library is addressed by name, so the name resolved above is
                // what links the GUID to its attributes.
                LibraryInfo libInfo = ContentServiceMethods.GetLibraryInfo(secCtxt, strLibName);

                if (libInfo == null)
                {
                    return "";
                }

                CategoryAttribute[] currAtrs = libInfo.Attributes;

                // Names are matched ignoring case and only the first match counts; a null
                // attribute array throws here and ends up as "".
                int attrInd = Array.FindIndex(currAtrs, atr => string.Equals(atr.Name, LIBRARYSEARCHINDEX_GENERATE, StringComparison.OrdinalIgnoreCase));
                if (attrInd == -1)
                {
                    return "";
                }

                if (currAtrs[attrInd].Value == "0")
                {
                    return "";
                }

                if (currAtrs[attrInd].Value == "1")
                {
                    return LIBRARYSEARCHINDEX_ALLCOLUMNS_VALUE;
                }

                int nMaxColIdx = 0;
                attrInd = Array.FindIndex(currAtrs, atr => string.Equals(atr.Name, LIBRARYSEARCHINDEX_COLUMNS_INDEX, StringComparison.OrdinalIgnoreCase));
                if (attrInd != -1)
                {
                    // A non-numeric index throws here, and the outer catch turns that into "".
                    nMaxColIdx = int.Parse(currAtrs[attrInd].Value);
                }

                string strColumns = string.Empty;
                // The bound is inclusive: each index from 0 to nMaxColIdx is looked up by name, so
                // gaps are allowed and skipped.
                for (int i = 0; i <= nMaxColIdx; ++i)
                {
                    attrInd = Array.FindIndex(currAtrs, atr => string.Equals(atr.Name, string.Format(LIBRARYSEARCHINDEX_COLUMNS, i), StringComparison.OrdinalIgnoreCase));
                    if (attrInd != -1)
                    {
                        string strColID = currAtrs[attrInd].Value;
                        if (strColumns.Length > 0)
                        {
                            strColumns += LIBRARYSEARCHINDEX_COLUMNS_SEPARATOR;
                        }
                        // IDs are upper-cased, so the joined list has one casing however the
                        // values were stored.
                        strColumns += strColID.ToUpper();
                    }
                }

                return strColumns;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // Rethrown unchanged so the general catch below cannot turn a wrapped lookup
                // failure into "".
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Overload that uses the anonymous context of su and then defers to the SecurityContext
        /// version; a null su throws before any try.
        /// </summary>
        public static string GetColumnsIDsForSearchIndex(string strLibraryGUID, SignInUtil su)
        {
            SecurityContext secCtxt = su.GetAnonymousSecurityContext();

            if (secCtxt == null)
            {
                return "";
            }

            return GetColumnsIDsForSearchIndex(strLibraryGUID, secCtxt);
        }

        /// <summary>
        /// Marks the library's search index for a rebuild by setting ExtSearchIdxUpdateStatus to
        /// "1" and writing LibraryInfo back. Returns false when there is no connection, the library
        /// is standard or unknown, or the attribute is absent, since it is never created here.
        /// Returns true only after UpdateLibraryInfo returns.
        /// </summary>
        public static bool SetSearchIndexToBeUpdated(string strLibraryGUID, SignInUtil su)
        {
            SecurityContext secCtxt = su.GetAnonymousSecurityContext();

            //not connected so do nothing
            if (secCtxt == null)
            {
                return false;
            }
            try
            {
                string strLibName = string.Empty;
                Guid guidLibraryId = new Guid(strLibraryGUID);
                // No search index for all custom or 'Content Collection'
                // The 'Content Collection' Library is a virtual library and indexing can't be set on it

                if (m_standardLibIds.ContainsKey(guidLibraryId)
                    && !string.Equals(strLibraryGUID, "8d24ac1f-7b83-45c7-8174-f5f0bfde3674", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                try
                {
                    Guid[] guids = new Guid[1];
                    guids.SetValue(guidLibraryId, 0);

                    KnowledgeLibrary[] libs = KnowledgeLibraryServiceMethods.FindKnowledgeLibraries(secCtxt, guids, KnowledgeLibraryServiceMethods.CurrentPartitionId);
                    if (libs.Length == 0 || libs[0].Id == -1)
                    {
                        // no actual knowledge library exists
                        return false;
                    }

                    strLibName = libs[0].Name;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    throw new System.Runtime.InteropServices.COMException("WebException", unchecked((int)0x80004005));
                }

                if (strLibName == string.Empty)
                {
                    return false;
                }

                LibraryInfo libInfo = ContentServiceMethods.GetLibraryInfo(secCtxt, strLibName);

                if (libInfo == null)
                {
                    return false;
                }

                CategoryAttribute[] currAtrs = libInfo.Attributes;

                int attrInd = Array.FindIndex(currAtrs, atr => string.Equals(atr.Name, LIBRARYSEARCHINDEX_UPDATE_STATUS, StringComparison.OrdinalIgnoreCase));
                if (attrInd != -1)
                {
                    // A fresh RevisionId goes with the changed value; the edited array is assigned
                    // back to libInfo before the update is sent.
                    currAtrs[attrInd].Value = "1";
                    libInfo.RevisionId = Guid.NewGuid();
                }
                else
                {
                    return false;
                }

                libInfo.Attributes = currAtrs;
                // update the library
                ContentServiceMethods.UpdateLibraryInfo(secCtxt, strLibName, libInfo);
                return true;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads ExtSearchIdxUpdateStatus and changes nothing. Returns true only when the value is
        /// exactly "0"; a missing attribute, any other value, or a non-COM error gives false.
        /// </summary>
        public static bool NeedSearchIndexToBeUpdated(string strLibraryGUID, SignInUtil su)
        {
            SecurityContext secCtxt = su.GetAnonymousSecurityContext();

            if (secCtxt == null)
            {
                return false;
            }
            try
            {
                string strLibName = string.Empty;
                Guid guidLibraryId = new Guid(strLibraryGUID);
                // No search index for all custom or 'Content Collection'
                // The 'Content Collection' Library is a virtual library and indexing can't be set on it

                if (m_standardLibIds.ContainsKey(guidLibraryId) &&
                    !string.Equals(strLibraryGUID, "8d24ac1f-7b83-45c7-8174-f5f0bfde3674", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                try
                {
                    Guid[] guids = new Guid[1];
                    guids.SetValue(guidLibraryId, 0);

                    KnowledgeLibrary[] libs = KnowledgeLibraryServiceMethods.FindKnowledgeLibraries(secCtxt, guids, KnowledgeLibraryServiceMethods.CurrentPartitionId);
                    if (libs.Length == 0 || libs[0].Id == -1)
                    {
                        // no actual knowledge library exists
                        return false;
                    }

                    strLibName = libs[0].Name;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    throw new System.Runtime.InteropServices.COMException("WebException", unchecked((int)0x80004005));
                }

                if (strLibName == string.Empty)
                {
                    return false;
                }

                LibraryInfo libInfo = CCServerProxies.Content.ContentServiceMethods.GetLibraryInfo(secCtxt, strLibName);

                if (libInfo == null)
                {
                    return false;
                }

                bool bUpdateSearchIndex = false;

                CategoryAttribute[] currAtrs = libInfo.Attributes;

                int attrInd = Array.FindIndex(currAtrs, atr => string.Equals(atr.Name, LIBRARYSEARCHINDEX_UPDATE_STATUS, StringComparison.OrdinalIgnoreCase));
                if (attrInd != -1)
                {
                    bUpdateSearchIndex = (currAtrs[attrInd].Value == "0");
                }

                return bUpdateSearchIndex;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns the library's update state: 0 for none, or 1 when families or the library's data
        /// version need migration, and a server result of 3 is reported as 1. Values other than 0,
        /// 1 and 3 pass through unless the data version check forces 1. As a side effect, it may
        /// write the Status attribute when the library is current but has never been stamped.
        /// </summary>
        public static int LibraryNeedsUpdate(string strLibraryGUID, SignInUtil su)
        {
            SecurityContext secCtxt = su.GetAnonymousSecurityContext();
            if (secCtxt == null)
            {
                return 0;
            }

            // Offline mode, return 0 ( no update ) if the preference dont set to check the family updates
            if (secCtxt.AccessOption == SecurityContext.AccessOptionEnum.AccessOption_ADMS)
            {
                // Only ADMS access consults this preference; other access options go straight on
                // to the checks below.
                if (!InvAppWrapper.CheckFamiliesUpdates)
                {
                    return 0;
                }
            }

            // Standard libraries never need an update, and unlike the search-index methods there
            // is no excluded GUID here. This parse is outside the try, so a malformed GUID throws
            // to the caller.
            if (m_standardLibIds.ContainsKey(new Guid(strLibraryGUID)))
            {
                return 0;
            }

            try
            {
                string strLibName = string.Empty;
                Guid guidLibraryId = new Guid(strLibraryGUID);

                try
                {
                    Guid[] guids = new Guid[1];
                    guids.SetValue(guidLibraryId, 0);

                    KnowledgeLibrary[] libs = KnowledgeLibraryServiceMethods.FindKnowledgeLibraries(secCtxt, guids, KnowledgeLibraryServiceMethods.CurrentPartitionId);
                    if (libs.Length == 0 || libs[0].Id == -1)
                    {
                        // no actual knowledge library exists
                        return 0;
                    }

                    strLibName = libs[0].Name;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    throw new System.Runtime.InteropServices.COMException("WebException", unchecked((int)0x80004005));
                }

                if (strLibName == string.Empty)
                {
                    return 0;
                }

                LibraryInfo libInfo = ContentServiceMethods.GetLibraryInfo(secCtxt, strLibName);

                if (libInfo == null)
                {
                    return 0;
                }

                // Server verdict: 3 returns 1 at once, 1 is checked against family health below,
                // and other values fall through to the version checks.
                int migratedResult = ContentServiceMethods.NeedsUpdate(secCtxt, strLibName);
                if (migratedResult == 3)
                {
                    return 1;
                }

                if (migratedResult == 1)
                {
                    // See if any dirty family is healthy
                    Family[] families = ContentServiceMethods.GetAllDirtyFamilies(secCtxt, strLibName);
                    // Example: if three dirty families all carry error bits in their health
                    // status, bNoUpdates stays true and the result drops to 0. An empty or null
                    // list leaves the result at 1.
                    if ((families != null) && (families.Length != 0))
                    {
                        bool bNoUpdates = true;
                        foreach (Family fam in families)
                        {
                            if (IsFamilyHealthy(secCtxt, fam, strLibName))
                            {
                                bNoUpdates = false; // we have a healthy family that needs to be updated
                                break;
                            }
                        }

                        // no healthy families to be updated => bad guys do not cause update required for lib
                        if (bNoUpdates)
                        {
                            migratedResult = 0;
                        }
                    }
                }

                // A current library with no Status attribute gets one, written with the signed-in
                // context instead of the anonymous one used for reading. Unless
                // SetLib2CurrentVersion returns early on a null context, it has already put the
                // Status XML into libInfo, so the check below sees the current data version.
                if (migratedResult == 0 && !LibraryContainsStatus(libInfo))
                {
                    // set to current version
                    SetLib2CurrentVersion(su.GetSecurityContext(), strLibName, libInfo);
                }

                // A library the server reports as current is still forced to 1 when its Status XML
                // lacks a Migrated value at or above the current data version.
                if (migratedResult != 1 && !IsFamilyDataVersionMigrated(libInfo))
                {
                    migratedResult = 1;
                }

                return migratedResult;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// A family counts as healthy when its HealthStatus aspect is absent, cannot be fetched, or
        /// has no bits set in HS_ErrorCondition; only a null family is unhealthy without a lookup.
        /// </summary>
        private static bool IsFamilyHealthy(SecurityContext secCtx, CCServerProxies.Content.Family family, string libraryName)
        {
            if (family == null)
            {
                return false;
            }

            ContentPackage.Package aspect = null;
            try
            {
                // Fetches only the HealthStatus aspect of the Family type for this family ID, and
                // converts the proxy result into a Package.
                aspect = ContentPackage.PackageMarshaler.FromProxyObject(ContentServiceMethods.GetObjectData(secCtx, libraryName,
                        family.FamilyId, LIBRARY_URI, FamilyType, LIBRARY_URI, HealthStatusAspect, null));
                if (aspect == null)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // no aspects => no health status => use it
                return true;
            }

            // GetHealthStatus runs outside the try, so its exceptions go to the caller instead of
            // counting as healthy.
            return ((GetHealthStatus(aspect) & HS_ErrorCondition) == 0);
        }


        #region Internal Migrated Library Version Information
        private static bool LibraryContainsStatus(LibraryInfo libraryInfo)
        {
            return GetLibInfoAttr(libraryInfo) != null;
        }

        /// <summary>
        /// Stamps the library as current. It writes a Status element holding the application's
        /// SoftwareVersion as Major.Minor.ServicePack.BuildIdentifier, with Migrated set to
        /// m_CurrentFamilyDataversion, into the LibraryUpdateStatus attribute, creating the
        /// attribute if missing. It then sends LibraryInfo to the server, and any exception on the
        /// way yields false.
        /// </summary>
        public static bool SetLib2CurrentVersion(SecurityContext secCtx, string libraryName, LibraryInfo libInfo)
        {
            if (libInfo == null || secCtx == null)
            {
                return false;
            }

            try
            {
                XmlDocument root = new XmlDocument();
                XmlElement dataRoot = root.CreateElement(STATUS);
                root.AppendChild(dataRoot);
                var ver = InvAppWrapper.Application.SoftwareVersion;
                string InventorVersion = ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.ServicePack.ToString() + "." + ver.BuildIdentifier.ToString();

                dataRoot.SetAttribute(INVENTOR_VERSION, InventorVersion);
                dataRoot.SetAttribute(MIGRATE, m_CurrentFamilyDataversion);

                CategoryAttribute attrib = GetLibInfoAttr(libInfo);
                if (attrib == null)
                {
                    attrib = new CategoryAttribute();
                    attrib.Name = LIBRARY_UPDATE_STATUS;

                    // Arrays have fixed length, so a copy one slot longer is built and the new
                    // attribute goes at the end; a null Attributes array throws here and the
                    // method returns false.
                    CategoryAttribute[] newAtrs = new CategoryAttribute[libInfo.Attributes.Length + 1];
                    for (int i = 0; i < libInfo.Attributes.Length; i++)
                    {
                        newAtrs[i] = libInfo.Attributes[i];
                    }
                    newAtrs[newAtrs.Length - 1] = attrib;
                    libInfo.Attributes = newAtrs;
                }
                // Set after the attribute is in place, so a found attribute and a new one both get
                // the XML; libInfo stays changed in memory even if the update below fails.
                attrib.Value = root.OuterXml;
                ContentServiceMethods.UpdateLibraryInfo(secCtx, libraryName, libInfo);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the Value attribute of the HealthStatus packet on the first object's first type
        /// and parses it as hexadecimal, so "1A" gives 26. A missing packet, missing XML or empty
        /// value gives 0, which counts as healthy.
        /// </summary>
        private static Int64 GetHealthStatus(ContentPackage.Package userPackage)
        {
            ContentPackage.PackagePacket packet = userPackage.Objects[0].ObjectTypes[0].GetPacket(HealthStatusAspect, LIBRARY_URI);
            if (packet == null)
            {
                return 0;
            }

            XmlDocument dataXML = packet.Data.GetDataXML();
            if (dataXML == null)
            {
                return 0;
            }

            string statusString = dataXML.DocumentElement.GetAttribute("Value");
            if (statusString == null || statusString == string.Empty)
            {
                return 0;
            }

            return Convert.ToInt64(statusString, 16);
        }

        /// <summary>
        /// Parses the dotted version string of the Status XML into four integers. Outputs start at
        /// 0 and are filled left to right, so "3.1" returns false with major 3 and minor 1 already
        /// set; a missing attribute or malformed XML also returns false.
        /// </summary>
        public static bool GetLibraryVersion(LibraryInfo libraryInfo, out Int32 major, out Int32 minor, out Int32 SP, out Int32 build)
        {
            major = minor = SP = build = 0;
            CategoryAttribute attrib = GetLibInfoAttr(libraryInfo);
            if (attrib == null)
            {
                return false;
            }

            string subDoc = attrib.Value;
            XmlDocument tempDoc = new XmlDocument();
            try
            {
                tempDoc.LoadXml(subDoc);
                var ver = tempDoc.SelectSingleNode(STATUS).Attributes[INVENTOR_VERSION].Value.Split('.');
                major = Convert.ToInt32(ver[0]);
                minor = Convert.ToInt32(ver[1]);
                SP = Convert.ToInt32(ver[2]);
                build = Convert.ToInt32(ver[3]);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first attribute whose name equals LIBRARY_UPDATE_STATUS ignoring case, or
        /// null when the info, its array or the attribute is missing. The returned object is the
        /// one in the array, so edits to it change libraryInfo.
        /// </summary>
        private static CategoryAttribute GetLibInfoAttr(LibraryInfo libraryInfo)
        {
            if (libraryInfo == null)
            {
                return null;
            }

            CategoryAttribute[] attribs = libraryInfo.Attributes;
            if (attribs == null)
            {
                return null;
            }

            foreach (CategoryAttribute attr in attribs)
            {
                if (string.Compare(attr.Name, LIBRARY_UPDATE_STATUS, true) == 0)
                {
                    return attr;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the family data version from the root element text of the NewFamilyDataVersion
        /// packet, or -1 when the packet is absent. There is no try, so non-numeric text or missing
        /// XML throws to the caller.
        /// </summary>
        public static int GetFamilyDataVersion(ContentPackage.Package package)
        {
            ContentPackage.PackagePacket packet = package.Objects[0].ObjectTypes[0].GetPacket(NewFamilyDataVersionAspect, LIBRARY_URI);
            if (packet == null)
            {
                return -1;
            }

            return int.Parse(packet.Data.GetDataXML().DocumentElement.InnerText);
        }

        /// <summary>
        /// Writes a FamilyDataVersion element holding the current data version into the package.
        /// With the current value 41, migrateFromVersion 38 is recorded as
        /// MigratedFromVersion="38", while 41, 50 or -1 leave the attribute off; RemoveAttribute
        /// has nothing to remove on the new element.
        /// </summary>
        public static void SetFamilyDataVersion(ContentPackage.Package package, int migrateFromVersion)
        {
            XmlDocument root = new XmlDocument();
            XmlElement dataRoot = root.CreateElement("FamilyDataVersion");
            root.AppendChild(dataRoot);
            dataRoot.InnerText = m_CurrentFamilyDataversion;
            if (migrateFromVersion >= int.Parse(m_CurrentFamilyDataversion) || migrateFromVersion <= -1)
            {
                dataRoot.RemoveAttribute(MIGRATE_VERSION);
            }
            else
            {
                dataRoot.SetAttribute(MIGRATE_VERSION, migrateFromVersion.ToString());
            }
            // If UpdatePacket swaps in a new Package through ref, only this method's parameter
            // changes, not the caller's variable.
            DeltaPublisher.UpdatePacket(ref package, NewFamilyDataVersionAspect, null, root);
        }

        /// <summary>
        /// Returns MigratedFromVersion as an int, or -1 when the packet, the attribute or its value
        /// is missing; every parse or XML error also maps to -1.
        /// </summary>
        public static int GetFamilyMigrateVersion(ContentPackage.Package package)
        {
            ContentPackage.PackagePacket packet = package.Objects[0].ObjectTypes[0].GetPacket(NewFamilyDataVersionAspect, LIBRARY_URI);
            if (packet == null)
            {
                return -1;
            }

            try
            {
                XmlNode attr = packet.Data.GetDataXML().DocumentElement.Attributes[MIGRATE_VERSION];
                if (attr == null || string.IsNullOrEmpty(attr.Value))
                {
                    return -1;
                }

                return int.Parse(attr.Value);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// True when the Status XML shows the current data version and, for a desktop-access
        /// anonymous context, the server does not report 3 for this library name. With no context
        /// or another access option the server is not asked, and a new SignInUtil is created on
        /// each call.
        /// </summary>
        public static bool IsLibraryMigrated(LibraryInfo libraryInfo)
        {
            if (!IsFamilyDataVersionMigrated(libraryInfo))
            {
                return false;
            }

            SignInUtil signInUtil = new SignInUtil();
            SecurityContext secCtxt = signInUtil.GetAnonymousSecurityContext();

            if (secCtxt != null && (secCtxt.AccessOption == SecurityContext.AccessOptionEnum.AccessOption_Desktop) &&
                (3 == ContentServiceMethods.NeedsUpdate(secCtxt, libraryInfo.LibraryName)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example with current version 41: Migrated "40" gives false, and "41" or "42" gives true.
        /// A missing or empty attribute, non-numeric text, bad XML or a missing Status element
        /// throws or fails the test, and every such case gives false.
        /// </summary>
        private static bool IsFamilyDataVersionMigrated(LibraryInfo libraryInfo)
        {
            CategoryAttribute attrib = GetLibInfoAttr(libraryInfo);
            if (attrib == null || attrib.Value == null)
            {
                return false;
            }

            string subDoc = attrib.Value;
            XmlDocument tempDoc = new XmlDocument();
            try
            {
                tempDoc.LoadXml(subDoc);
                XmlNode nodeMigrate = tempDoc.SelectSingleNode(STATUS).Attributes[MIGRATE];
                if (nodeMigrate == null || string.IsNullOrEmpty(nodeMigrate.Value) ||
                    int.Parse(nodeMigrate.Value) < int.Parse(m_CurrentFamilyDataversion))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Extracts the zip into a folder under the system temp path, named by folder or by a new
        /// GUID when folder is empty, and returns that folder's full path. A missing zip throws
        /// CoreException before anything is created. Create does nothing if the folder exists, but
        /// extraction throws IOException when a file it would write is already there.
        /// </summary>
        public static string UnzipContentsToTemp(string path, string folder)
        {
            FileInfo fiZip = new FileInfo(path);
            if (!fiZip.Exists)
            {
                throw new CoreException(CoreErrCodes.AP_FILE_NOT_FOUND, path);
            }

            if (folder == string.Empty)
            {
                folder = Guid.NewGuid().ToString();
            }

            DirectoryInfo diDestination = new DirectoryInfo(Path.Combine(Path.GetTempPath(), folder));
            diDestination.Create();

            if (UnzipContents(fiZip, diDestination) != 1)
            {
                return string.Empty;
            }

            return diDestination.FullName;
        }

        /// <summary>
        /// Same as UnzipContentsToTemp, but folder is used as given, so a relative value resolves
        /// against the current working directory; an empty folder becomes a GUID-named folder
        /// there.
        /// </summary>
        public static string UnzipContentsToFolder(string path, string folder)
        {
            FileInfo fiZip = new FileInfo(path);
            if (!fiZip.Exists)
            {
                throw new CoreException(CoreErrCodes.AP_FILE_NOT_FOUND, path);
            }

            if (folder == string.Empty)
            {
                folder = Guid.NewGuid().ToString();
            }

            DirectoryInfo diDestination = new DirectoryInfo(folder);
            diDestination.Create();

            if (UnzipContents(fiZip, diDestination) != 1)
            {
                return string.Empty;
            }

            return diDestination.FullName;
        }

        /// <summary>
        /// Checks that both sides exist, then extracts every entry; returns 1 on success and lets
        /// extraction errors propagate as exceptions.
        /// </summary>
        private static int UnzipContents(FileInfo fromZipFile, DirectoryInfo toFolder)
        {
            if (fromZipFile == null || fromZipFile.Exists == false)
            {
                throw new ArgumentException();
            }

            if (toFolder == null || toFolder.Exists == false)
            {
                throw new ArgumentException();
            }

            ZipFile.ExtractToDirectory(fromZipFile.FullName, toFolder.FullName);

            return 1;
        }

        /// <summary>
        /// Zips the whole directory at path into a file called name in the temp folder and returns
        /// its full path; the directory must exist.
        /// </summary>
        public static string ZipContentsToTemp(string path, string name)
        {
            DirectoryInfo diSource = new DirectoryInfo(path);
            if (!diSource.Exists)
            {
                throw new CoreException(CoreErrCodes.AP_FILE_NOT_FOUND, path);
            }

            FileInfo fiZip = new FileInfo(Path.Combine(Path.GetTempPath(), name));

            if (ZipContents(fiZip, diSource) != 1)
            {
                return string.Empty;
            }

            return fiZip.FullName;
        }

        /// <summary>
        /// Returns 1 once CreateFromDirectory has written the archive; that call throws IOException
        /// if the zip file already exists.
        /// </summary>
        private static int ZipContents(FileInfo toZipFile, DirectoryInfo fromFolder)
        {
            if (toZipFile == null)
            {
                throw new System.ArgumentException();
            }

            if (fromFolder == null || fromFolder.Exists == false)
            {
                throw new ArgumentException();
            }

            ZipFile.CreateFromDirectory(fromFolder.FullName, toZipFile.FullName);

            return 1;
        }

        /// <summary>
        /// Inflates a byte array after discarding its first two bytes, because DeflateStream reads
        /// raw deflate data with no header. A null array throws ArgumentNullException, and corrupt
        /// data throws from CopyTo.
        /// </summary>
        public static byte[] DecompressBytes(byte[] inArray)
        {
            if (inArray == null)
            {
                throw new System.ArgumentNullException("inArray");
            }

            byte[] outArray = null;
            MemoryStream msOutput = null;
            DeflateStream decompressionStream = null;
            try
            {
                MemoryStream msInput = new MemoryStream(inArray);
                // ReadByte returns -1 without throwing when the array is shorter than two bytes.
                msInput.ReadByte();
                msInput.ReadByte();
                decompressionStream = new DeflateStream(msInput, CompressionMode.Decompress);
                msOutput = new MemoryStream();
                decompressionStream.CopyTo(msOutput);
                outArray = msOutput.ToArray();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closing the DeflateStream also closes msInput, which it owns by default;
                // msOutput is closed separately, after its bytes have been copied out.
                if (decompressionStream != null)
                {
                    decompressionStream.Close();
                }

                if (msOutput != null)
                {
                    msOutput.Close();
                }
            }

            return outArray;
        }
    }
}
