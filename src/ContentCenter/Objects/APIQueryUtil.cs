/*
 * Resolves the catalog, family and member identifiers of a Content Center part occurrence in
 * Inventor, then completes or checks them through Content Center XML queries. GetIDsAndStatus
 * reads the part document's property sets and picks a scheme from the description and catalog
 * number values: a '#'-separated moniker, an XML moniker, an '@'-joined catalog number, or tokens
 * of the file name. GetFamMemIDsFromDoc runs that step and, unless the IDs are already complete,
 * fills them with a query built in QueryFamilyMember. Every query is a ContentQuery XML document
 * sent through the Content Center query object, and the FamilyId and MemberId values are read back
 * from its result XML. Many methods swallow exceptions and signal failure through empty strings or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Inventor;
using System.Xml;
using Connectivity.Library.Common.Utilities;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
	/// <summary>
	/// Queries Content Center identifiers of standard and transportation plus parts.
	/// </summary>
	public class APIQueryUtil
	{
		public APIQueryUtil()
		{
		}

		/// <summary>
		/// Extract the family ID ,member ID and isRefresh  out of the current Standard and transportation plus occurrence.
		/// isRefresh means whether the Catalog Number(and family name for Material OCCR) property can be get by the PartNumber (or name for Material OCCR)
		/// </summary>
		/// <param name="occr"></param>
		/// <param name="catalogID"></param>
		/// <param name="familyID"></param>
		/// <param name="memberID"></param>
		/// <returns></returns>
		public bool GetIDsAndStatus(ComponentOccurrence occr, ref string catalogID,ref string familyID,ref string memberID, ref bool isRefresh, ref bool isMoniker,ref bool isTP, ref bool isSTD,ref PropertySet propSetDT,ref PropertySet propSetCL,ref PropertySet propSetCC)
		{
			// Outputs are reset first, so a false return leaves empty IDs and null property sets.
			// isSTD starts true and is cleared only when a required property set is missing.
			// catalogID is not reset here, so it changes only in the branches that assign it.
			familyID = String.Empty;
			memberID = String.Empty;
			isRefresh = false;
			isMoniker = false;
			isTP = false;
			isSTD = true;
			propSetDT = null;
			propSetCL = null;
			propSetCC = null;

			string libraryID = string.Empty; 

			// Properties come from the occurrence's definition document, not from the occurrence
			// itself.
			Document sourceDoc = (Document)occr.Definition.Document;

			string strCL = "{B9600981-DEE8-4547-8D7C-E525B3A1727A}";  //cat_library propset

			string strDT = "{32853F0F-3444-11D1-9E93-0060B03C1CA6}";  //design track propset

			// Two sets are matched by internal name and the third by display name. If several sets
			// match, the last one found is kept.
			foreach (PropertySet oSet in sourceDoc.PropertySets)
			{
				if (oSet.InternalName == strCL)
				{
					propSetCL = oSet;
				}
				if (oSet.InternalName == strDT)
				{
					propSetDT = oSet ;
				}
				if(oSet.Name == "ContentCenter")
				{
					propSetCC = oSet ;
				}
			}
			// no design track and category library property sets - can't be a Std or TP occurrence
			if (propSetDT == null || propSetCL == null) 
			{
				isSTD = false;
				return false;
			}

			string strDesc = string.Empty;

			// Property 14 of the catalog-library set supplies the text whose parentheses decide
			// the scheme below. A missing property or a null value becomes an empty string.
			Inventor.Property oProp = propSetCL.get_ItemByPropId(14);
			if (oProp != null)  
			{
				strDesc = (string)oProp.Value; //description			
			}
			if (strDesc == null) strDesc = "";

			//  identify different options to acquire family and member id  occurrence and 
			// ref doc schemes

			if (strDesc.IndexOf("(") < 0)
			{
				// A description with no '(' selects the refresh scheme, where the catalog number
				// alone carries the IDs. An empty description also selects it.
				isRefresh = true;
			}

			// Get Catalog Number from moniker prop
			string strMon = string.Empty;

			// If property 16 is missing, strMon stays empty. That makes the refresh case fail at
			// once, and it sends the other cases down the legacy property path, because the '@'
			// branch needs a non-empty value.
			oProp = propSetCL.get_ItemByPropId(16);
			if (oProp != null)
			{
				strMon = (string)oProp.Value;  // catalog number
				if (strMon == null) strMon = "";
			}
			if (isRefresh && strMon.Length == 0) 
			{
				return false;
			}

			bool isPiping = false;
			bool isR7 = false;
			if (isRefresh)   // in this case, the catalog number contains the memberID 
			{
				string strVersion;
				// SplitMoniker cuts the string on '#'. For "v#f#r", familyID becomes "f" and
				// memberID is then overwritten with the whole "v#f#r". Fewer than three tokens
				// give an empty familyID and a false return.
				SplitMoniker(strMon,out strVersion,out familyID,out memberID);   // memberID should be strMon
				memberID = strMon;

				if (familyID.Length == 0 || memberID.Length == 0) 
				{					
					return false;
				}
			}
			else if (strMon.StartsWith("<") || strMon.StartsWith("#lt;"))   // catalog number is moniker XML!
			{
				// The moniker may be raw XML or use #lt;-style tokens.
				// GetLibraryAndLegacyIDFromMoniker decodes it and sets isTP by the root element it
				// finds. This branch returns true even when the XML yields no IDs.
				isMoniker = true;
				GetLibraryAndLegacyIDFromMoniker(strMon, ref libraryID, ref catalogID,
					ref familyID, ref memberID, ref isTP);
			}
			else
			{
				// IndexOf(...) > 0 requires the marker to come after the first character, so a
				// description that starts with "(R7.0)" sets neither flag.
				if (strDesc.IndexOf("(R7.0)") > 0)
				{
					isR7 = true;
				}
				else if (strDesc.IndexOf("(Piping 7.0)")>0)
				{
					isPiping = true;
				}

				if (!isR7 && !isPiping && strMon.Length > 0)  // catalog number contains combined catalog id and memberID
				{
					// Family ID comes from property 6, and the catalog number is split at its
					// first '@'. "C1@M1" gives catalogID "C1" and memberID "M1". With no '@', or
					// only a leading one, memberID stays empty and the method returns false.
					oProp = propSetCL.get_ItemByPropId(6);
					if (oProp != null)
					{
						familyID = (string)oProp.Value;
					}
					int nPos = strMon.IndexOf('@');
					if (nPos > 0)
					{
						catalogID = strMon.Substring(0,nPos);
						memberID = strMon.Substring(nPos+1);
					}
					if (catalogID.Length == 0 || familyID.Length == 0 || memberID.Length == 0) 
					{					
						return false;
					}
				}
				else //// either piping  or family legacy standard metadata or transportation plus
				{
					// isR7 and isPiping are passed in as the method's isStd and isTP flags. With
					// neither set, the IDs come from the file name, and isTP becomes true when no
					// catalog ID is found there.
					GetLibraryAndLegacyIDFromProps(sourceDoc,isR7,isPiping, propSetCL, ref libraryID, ref catalogID,ref familyID, ref memberID,ref isTP);
					//in this case , the design track propset marks the part as standard or piping or transportation plus                                                               

					if (isPiping || isTP) // piping or transportation plus
					{
						try
						{
							// The Guid constructor serves only as a format test: a member ID that
							// does not parse as a GUID rejects the part in the piping and TP
							// cases.
							Guid id = new Guid(memberID);
						}
						catch(System.FormatException)
						{
							// piping etc. are only permissible with the new data, always GUIDs
							// if not a GUID, must be standard or new content moddelled by the user  
							return false;
						}
					}
				}
			}           
			// The refresh and '@' schemes have already checked their IDs; for the moniker and
			// property schemes the caller must check for empty IDs.
			return true;
		}

		/// <summary>
		///  the file is in Inventor content center location
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="app"></param>
		/// <param name="propSetDT"></param>
		/// <param name="propSetCL"></param>
		/// <returns></returns>
		public bool IsInLibraryLocation(string filePath,Inventor.Application app, PropertySet propSetDT, PropertySet propSetCL)
		{
			// Rebuilds the expected library path as ContentCenterPath\P\S\F.ipt, where P is
			// property 50 of the design-tracking set and S and F are properties 19 and 21 of the
			// catalog-library set. Empty folder parts are left out. Example: a ContentCenterPath
			// of C:\CC\ with values "P", "S" and "F" yields C:\CC\P\S\F.ipt.
			Inventor.Property oProp = propSetDT.get_ItemByPropId(50);

			string strPCat = string.Empty;

			if (oProp != null)  
			{
				strPCat = (string)oProp.Value;
			}
			if (strPCat == null) strPCat = "";

			string strSCat = string.Empty;

			oProp = propSetCL.get_ItemByPropId(19);
			if (oProp != null)  
			{
				strSCat = (string)oProp.Value;
			}
			if (strSCat == null) strSCat = "";
            
			string strFileName = string.Empty;
            
			oProp = propSetCL.get_ItemByPropId(21); //moniker
			if (oProp != null)  
			{
				strFileName = (string)oProp.Value;  
			}
			if (strFileName == null) strFileName = "";

			// ".ipt" is appended only when it occurs nowhere in the name, so "F" becomes "F.ipt"
			// while a name already containing ".ipt" is kept as it is.
			if (strFileName.LastIndexOf(".ipt") < 0)
				strFileName += ".ipt";

			string strPath = app.FileLocations.ContentCenterPath;
            
			// One trailing backslash is removed so that joining with "\\" does not double it. An
			// empty ContentCenterPath makes the index -1 and throws here.
			if (strPath[strPath.Length-1] == '\\')
				strPath = strPath.Remove(strPath.Length-1,1);
            
			string strFile = strPath;
			// The primary category is inserted as it is, while the subcategory and the file name
			// pass through LegalizeFileName.
			if (strPCat.Length > 0)
				strFile += "\\" + strPCat;

			if (strSCat.Length > 0)
				strFile += "\\" + LegalizeFileName(strSCat);

			strFile += "\\" + LegalizeFileName(strFileName);

			// The comparison ignores letter case through ToLower but otherwise needs the exact
			// same text, so a relative path or different separators do not match.
			if (filePath.ToLower() == strFile.ToLower())
				return true;

			return false;
		}
        
		private bool IsTPPipe(PropertySet propSetDT)
		{
			try
			{
                // is the category a piping category
                string s = (string)propSetDT.get_Item("Domain Categories").Value;
                if (s == null || s.Length == 0)
                    return false;

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(s);
                if (XmlUtil.GetElementText(doc,"domain/piping/@type").ToLower() == "pipe")
                {                                                     
                    return true;
                }
			}
			catch(System.Exception)
			{
			}

			return false;
		}

		public bool GetFamMemIDsFromDoc(ComponentOccurrence occr,ref string familyID,ref string memberID)
		{
			// A null occurrence, and any exception thrown during the lookup or query, gives false.
			if (occr == null)
				return false;

			try
			{
				string catalogID = string.Empty;

				familyID = String.Empty;
				memberID = String.Empty;

				bool isRefresh = false;
				bool isSTD = false;
                bool isMoniker = false;

				bool isTransPlus = false;

				PropertySet propSetCL = null;
				PropertySet propSetDT = null;
				PropertySet propSetCC = null;

				// The flags returned here are used only to skip the query in the refresh case and
				// to choose the TP parameter names.
				if (!GetIDsAndStatus(occr,ref catalogID,ref familyID,ref memberID,ref isRefresh,ref isMoniker,ref isTransPlus,ref isSTD, ref propSetDT,ref propSetCL,ref propSetCC))
				{
					return false;
				}

				// In the refresh case GetIDsAndStatus has already checked both IDs. Otherwise the
				// query replaces familyID and memberID with the values Content Center returns, or
				// with empty strings when nothing matches.
				if (!isRefresh) ///// refresh case - already OK
				{
					Document sourceDoc = (Document)occr.Definition.Document;

					// The application comes from InvAppWrapper, not from a parameter.
					QueryFamilyMember(InvAppWrapper.Application,catalogID,ref familyID,ref memberID,isTransPlus);
				}   

				if (familyID.Length == 0 || memberID.Length == 0) return false;
			}
			catch(System.Exception)
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// get family id by queryConstraint
		/// </summary>
		/// <param name="app"></param>
		/// <param name="catalogID"></param>
		/// <param name="familyID"></param>
		/// <returns></returns>
		public bool QueryForFamily(Inventor.Application app, string catalogID, ref string familyID)
		{
			// only query for family ID
			if (catalogID.Length == 0 && familyID.Length == 0)
				return false;

			// Each given ID becomes a Constraint with an alias, C or F, and the
			// ConstraintExpression ANDs the aliases present, so when both IDs are given the family
			// must match both. Only the family InternalName is requested, returned as FamilyId.
			string CAT_NAME_ID = "d99d1e27-aa94-4de2-af4c-c348882a6f4f";
			string FAM_NAME_ID = "e705e1f4-09cb-413e-91f9-551b4188271e";

			try
			{
				XmlDocument doc = new XmlDocument();
				XmlNode ndRoot = XmlUtil.AddElement(doc, "ContentQuery","");

				if (catalogID.Length > 0)
				{
					// Add constraint on catalog id
					XmlElement ndCons = XmlUtil.AddElement(ndRoot, "Constraint", "");

					XmlUtil.AddAttribute(ndCons,"InternalName",CAT_NAME_ID);
					XmlUtil.AddAttribute(ndCons,"Operator","=");
					XmlUtil.AddAttribute(ndCons,"ReferencedAs", "C");
					XmlUtil.AddAttribute(ndCons, "Type", "kCategoryParameterObject");

					// Add Constraint property
					XmlElement ndConsProp = XmlUtil.AddElement(ndCons, "Property", "");
					XmlUtil.AddAttribute(ndConsProp, "Name","Value");
					XmlUtil.AddAttribute(ndConsProp,"Value", catalogID);
				}  


				if (familyID.Length > 0)
				{
					// Add constraint on family id
					XmlElement ndCons = XmlUtil.AddElement(ndRoot, "Constraint", "");

					XmlUtil.AddAttribute(ndCons,"InternalName",FAM_NAME_ID);
					XmlUtil.AddAttribute(ndCons,"Operator","=");
					XmlUtil.AddAttribute(ndCons,"ReferencedAs", "F");
					XmlUtil.AddAttribute(ndCons, "Type", "kCategoryParameterObject");

					// Add Constraint property
					XmlElement ndConsProp = XmlUtil.AddElement(ndCons, "Property", "");
					XmlUtil.AddAttribute(ndConsProp, "Name","Value");
					XmlUtil.AddAttribute(ndConsProp,"Value", familyID);
				}


				XmlNode ndExpr = XmlUtil.AddElement(ndRoot, "ConstraintExpression","");

				// Always group them together
				XmlNode ndCondit = XmlUtil.AddElement(ndExpr, "Conditional", "");
				XmlUtil.AddAttribute(ndCondit, "Type","AND");

				if (catalogID.Length > 0)
				{
					XmlElement ndRef = XmlUtil.AddElement(ndCondit, "ConstraintReference", "");
					XmlUtil.AddAttribute(ndRef, "Name", "C");
				}

				if (familyID.Length > 0)
				{
					XmlElement ndRef = XmlUtil.AddElement(ndCondit, "ConstraintReference", "");
					XmlUtil.AddAttribute(ndRef, "Name", "F");
				}


				// Return the family Id
				XmlElement ndRetObj = XmlUtil.AddElement(ndRoot, "Return", "");
				XmlUtil.AddAttribute(ndRetObj,"Type","kFamilyObject");

				XmlElement ndRetProp = XmlUtil.AddElement(ndRetObj, "Property", "");
				XmlUtil.AddAttribute(ndRetProp, "Name","InternalName");
				XmlUtil.AddAttribute(ndRetProp,"ReturnAs", "FamilyId");

				// familyID is cleared before the query, so the return value reflects only the
				// query result. A failed query leaves it empty rather than at its input value.
				familyID = string.Empty ;
				DoFamilyIDQuery(app,doc.OuterXml,ref familyID);
			}
			catch(System.Exception)
			{
			}

			return familyID.Length > 0;
		}


		public void QueryFamilyMember(Inventor.Application app, ref string familyID, ref string memberID)
		{
			// Builds a single-constraint query on one family parameter and asks for the family
			// InternalName as FamilyId. When no Results node comes back, or the query throws,
			// familyID keeps its input value.
			string FAM_ID_NAME_ID = "cf1d0246-76d9-4b4a-8305-fa0409afb5c1";
			if (familyID.Length == 0)
				return;
			try
			{
				XmlDocument doc = new XmlDocument();
                XmlElement ndRoot = XmlUtil.AddElement(doc, "ContentQuery", "");
                XmlElement ndCons = XmlUtil.AddElement(ndRoot, "Constraint", "");

				XmlUtil.AddAttribute(ndCons,"InternalName",FAM_ID_NAME_ID);
				XmlUtil.AddAttribute(ndCons,"Operator","=");
				XmlUtil.AddAttribute(ndCons,"ReferencedAs", "F");
				XmlUtil.AddAttribute(ndCons, "Type", "kCategoryParameterObject");

				// Add Constraint property
				XmlElement ndConsProp = XmlUtil.AddElement(ndCons, "Property", "");
				XmlUtil.AddAttribute(ndConsProp, "Name","Value");
				XmlUtil.AddAttribute(ndConsProp,"Value", familyID);

				// the return famid
				XmlElement ndRetObj = XmlUtil.AddElement(ndRoot, "Return", "");
				XmlUtil.AddAttribute(ndRetObj,"Type","kFamilyObject");

				XmlElement ndRetProp = XmlUtil.AddElement(ndRetObj, "Property", "");
				XmlUtil.AddAttribute(ndRetProp, "Name","InternalName");
				XmlUtil.AddAttribute(ndRetProp,"ReturnAs", "FamilyId");

				DoFamilyIDQuery(app,doc.OuterXml,ref familyID);
			}
			catch(System.Exception)
			{
			}
		}

		/// <summary>
		/// Query the family and memberId out
		/// </summary>
		/// <param name="catalogID"></param>
		/// <param name="familyID"></param>
		/// <param name="memberID"></param>
		/// <returns></returns>

		public void QueryFamilyMember(Inventor.Application app, string catalogID, ref string familyID, ref string memberID, bool bTP)
		{
			// Two sets of parameter internal names are kept. bTP selects the second set for every
			// constraint, so a TP search uses none of the first set.
			string CAT_NAME_ID = "d99d1e27-aa94-4de2-af4c-c348882a6f4f";
			string FAM_NAME_ID = "e705e1f4-09cb-413e-91f9-551b4188271e";
			string MEMBER_ID_NAME_ID = "8e5e0294-fc51-4c8f-b3d7-003dc5ed94f6";
		
			//new standards queries
			string NEW_CAT_NAME_ID = "0DA51C36-8FD3-4028-86CC-0C9C9E96136A";
			string NEW_FAM_NAME_ID = "1C0B589C-8BBE-4e1e-80CF-07C0DE42AC2A";
			string NEW_MEMBER_ID_NAME_ID = "A368EA03-DB8A-4d6e-962B-2AA46306B8F5";




			// With all three IDs empty, no query is run and the references are left as they are.
			if (catalogID.Length == 0 && familyID.Length == 0 && memberID.Length == 0)
				return;

			try
			{
				XmlDocument doc = new XmlDocument();
				XmlNode ndRoot = XmlUtil.AddElement(doc, "ContentQuery","");

				if (catalogID.Length > 0)
				{
					// Add constraint on catalog id
					XmlElement ndCons = XmlUtil.AddElement(ndRoot, "Constraint", "");

					XmlUtil.AddAttribute(ndCons,"InternalName",bTP?NEW_CAT_NAME_ID:CAT_NAME_ID);
					XmlUtil.AddAttribute(ndCons,"Operator","=");
					XmlUtil.AddAttribute(ndCons,"ReferencedAs", "C");
					XmlUtil.AddAttribute(ndCons, "Type", "kCategoryParameterObject");

					// Add Constraint property
					XmlElement ndConsProp = XmlUtil.AddElement(ndCons, "Property", "");
					XmlUtil.AddAttribute(ndConsProp, "Name","Value");
					XmlUtil.AddAttribute(ndConsProp,"Value", catalogID);
				}


				if (familyID.Length > 0)
				{
					// Add constraint on family id
					XmlElement ndCons = XmlUtil.AddElement(ndRoot, "Constraint", "");

					XmlUtil.AddAttribute(ndCons,"InternalName",bTP?NEW_FAM_NAME_ID:FAM_NAME_ID);
					XmlUtil.AddAttribute(ndCons,"Operator","=");
					XmlUtil.AddAttribute(ndCons,"ReferencedAs", "F");
					XmlUtil.AddAttribute(ndCons, "Type", "kCategoryParameterObject");

					// Add Constraint property
					XmlElement ndConsProp = XmlUtil.AddElement(ndCons, "Property", "");
					XmlUtil.AddAttribute(ndConsProp, "Name","Value");
					XmlUtil.AddAttribute(ndConsProp,"Value", familyID);
				}

				if (memberID.Length > 0)
				{
					// Add constraint on member id
					XmlElement ndCons = XmlUtil.AddElement(ndRoot, "Constraint", "");

					XmlUtil.AddAttribute(ndCons,"InternalName",bTP?NEW_MEMBER_ID_NAME_ID:MEMBER_ID_NAME_ID);
					XmlUtil.AddAttribute(ndCons,"Operator","=");
					XmlUtil.AddAttribute(ndCons,"ReferencedAs", "M");
					XmlUtil.AddAttribute(ndCons, "Type", "kCategoryParameterObject");

					// Add Constraint property
					XmlElement ndConsProp = XmlUtil.AddElement(ndCons, "Property", "");
					XmlUtil.AddAttribute(ndConsProp, "Name","Value");
					XmlUtil.AddAttribute(ndConsProp,"Value", memberID);
				}

				XmlNode ndExpr = XmlUtil.AddElement(ndRoot, "ConstraintExpression","");

				// Always group them together
				XmlNode ndCondit = XmlUtil.AddElement(ndExpr, "Conditional", "");
				XmlUtil.AddAttribute(ndCondit, "Type","AND");

				// Aliases C, F and M are referenced only for constraints that were actually added,
				// so the expression never names a missing constraint.
				if (catalogID.Length > 0)
				{
					XmlElement ndRef = XmlUtil.AddElement(ndCondit, "ConstraintReference", "");
					XmlUtil.AddAttribute(ndRef, "Name", "C");
				}

				if (familyID.Length > 0)
				{
					XmlElement ndRef = XmlUtil.AddElement(ndCondit, "ConstraintReference", "");
					XmlUtil.AddAttribute(ndRef, "Name", "F");
				}

				if (memberID.Length > 0)
				{
					XmlElement ndRef = XmlUtil.AddElement(ndCondit, "ConstraintReference", "");
					XmlUtil.AddAttribute(ndRef, "Name", "M");
				}


				// Return the family Id
				XmlElement ndRetObj = XmlUtil.AddElement(ndRoot, "Return", "");
				XmlUtil.AddAttribute(ndRetObj,"Type","kFamilyObject");

				XmlElement ndRetProp = XmlUtil.AddElement(ndRetObj, "Property", "");
				XmlUtil.AddAttribute(ndRetProp, "Name","InternalName");
				XmlUtil.AddAttribute(ndRetProp,"ReturnAs", "FamilyId");

				// Return the ID
				XmlElement ndRetMem = XmlUtil.AddElement(ndRoot, "Return", "");
				XmlUtil.AddAttribute(ndRetMem,"Type","kFamilyMemberObject");

				XmlElement ndRetId = XmlUtil.AddElement(ndRetMem, "Property", "");
				XmlUtil.AddAttribute(ndRetId, "Name","InternalName");
				XmlUtil.AddAttribute(ndRetId,"ReturnAs", "MemberId");

				// Both IDs are cleared before querying, so an empty result or a failure leaves
				// them empty instead of holding the search values.
				familyID = string.Empty ;
				memberID = string.Empty;

				DoFamilyMemberIDQuery(app,doc.OuterXml, ref familyID, ref memberID);
			}
			catch(System.Exception)
			{
			}
		}

		private void DoFamilyIDQuery(Inventor.Application app, string queryXml,ref string familyID)
		{
			try
			{
				// Reads the first Result under ContentQueryResult/Results. Without a Results node
				// familyID is unchanged. An empty query result makes LoadXml throw, which is
				// swallowed and also leaves familyID unchanged.
				string result = DoQuery(app,queryXml);

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(result);

				// Then need to get just the result members
				XmlNode res = doc.SelectSingleNode("ContentQueryResult/Results");

				if (res != null)
				{
					res = res.SelectNodes("Result")[0];

					familyID = XmlUtil.GetElementText(res,"Property[@Name=\"FamilyId\"]/@Value");
				}
			}
			catch(System.Exception)
			{
			}
		}

		public void DoFamilyMemberIDQuery(Inventor.Application app, string queryXml, ref string familyID, ref string memberID)
		{
			try
			{
				string result = DoQuery(app,queryXml);

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(result);

				// Then need to get just the result members
				XmlNode res = doc.SelectSingleNode("ContentQueryResult/Results");

				if (res != null)
				{
					// Only the first Result is read and further rows are ignored. With no rows,
					// both IDs keep the values they had on entry.
					XmlNodeList nodes = res.SelectNodes("Result");
					if (nodes.Count >= 1) // should always be 1
					{
						res = nodes[0];

						familyID = XmlUtil.GetElementText(res,"Property[@Name=\"FamilyId\"]/@Value");
						memberID = XmlUtil.GetElementText(res,"Property[@Name=\"MemberId\"]/@Value");
					}
				}
			}
			catch(System.Exception)
			{
			}
		}

		public string DoQuery(Inventor.Application app, string queryXml)
		{
			string result = string.Empty;
			try
			{
				// Any exception yields an empty string. Callers that parse the result then fail in
				// LoadXml.
				Inventor.ContentQueryObject query = (Inventor.ContentQueryObject)app.ContentCenter.Query;

				// You can only do this synchronously
				result = query.StartWaitQuery(queryXml,true);
			}
			catch(System.Exception)
			{
			}
			return result;
		}
		public void GetLibraryAndLegacyIDFromProps(Document doc, 
			bool isStd,bool isTP, PropertySet propSetCL, ref string libraryID, ref string catalogID, 
			ref string familyID, ref string memberID ,ref bool bTP)
		{
			Inventor.Property oProp = null;

			try
			{
				// The flags choose the source. Neither flag means the IDs are parsed from the file
				// name; isStd means properties 16 and 6 are read with the file name as fallback;
				// isTP means only the member ID is taken, from the file name.
				if (!isStd && !isTP)
				{
					bTP = false;
					// try and recover catalogID , familyID, and memberID from the last three tokens in the file name
					GetStdIDsFromFileName(doc.FullFileName, ref catalogID, ref familyID, ref memberID);

					// no catalogID means it's not a standard part, must be TP then
					if (catalogID.Length == 0)
					{
						// An empty catalogID after file-name parsing is taken to mean TP. The
						// family ID is then cleared and the member ID is re-read as the single
						// token before the extension.
						bTP = true;
						familyID = string.Empty;
						GetTPMemberIDFromFileName(doc.FullFileName, ref memberID);
					}

				}
				else if (isStd)
				{
					bTP = false;

					// A missing property leaves oProp null, so reading Value throws. The catch
					// then leaves the remaining IDs as they stood.
					oProp = propSetCL.get_ItemByPropId(16); //partnumber
					catalogID = (string)oProp.Value ;

					oProp = propSetCL.get_ItemByPropId(6);  //name
					familyID = (string)oProp.Value ; 

					// Parsed tokens go into separate locals so they replace the property values
					// only when those are null or empty. memberID, however, is taken from the file
					// name whenever parsing reaches its token.
					string catalogIDFromFile = string.Empty;
					string familyIDFromFile = string.Empty;
					GetStdIDsFromFileName(doc.FullFileName, ref catalogIDFromFile, ref familyIDFromFile, ref memberID);

					if (catalogID == null || catalogID.Length == 0)
					{
						catalogID = catalogIDFromFile ;
					}

					if (familyID == null || familyID.Length == 0)
					{
						familyID = familyIDFromFile ;
					}
				}
				else if (isTP)
				{
					bTP = true;
					catalogID = string.Empty;
					familyID = string.Empty;
					GetTPMemberIDFromFileName(doc.FullFileName, ref memberID);
				}

			}
			catch(System.Exception)
			{
			}

		}

		private void GetTPMemberIDFromFileName(string filePath, ref string memID)
		{
			if (filePath == null)
				return; 

			// Takes the token between the last two dots. "D:\p\n.{m1}.ipt" loses ".ipt", then
			// yields "{m1}", and RemoveBraces turns it into "m1". With fewer than two dots, memID
			// is unchanged.
			int nIndex = filePath.LastIndexOf(".");
			if (nIndex < 0)
				return;
			string strTmp = filePath.Remove(nIndex,filePath.Length - nIndex);

			nIndex = strTmp.LastIndexOf(".");
			if (nIndex < 0)
				return;

			// The memberId is the last token
			memID = strTmp.Substring(nIndex+1);

			memID = RemoveBraces(memID);
		}


		private string RemoveBraces(string str)
		{
			// Strips at most one leading '{' and one trailing '}', each independently, so "{a}"
			// gives "a" and "a}" gives "a". Null and empty input both give an empty string.
			if (str == null || str.Length == 0) return string.Empty;

			string ret = str;
			if (ret.StartsWith("{"))
				ret = ret.Remove(0,1);
			if (ret.EndsWith("}"))
				ret = ret.Remove(ret.Length-1,1);

			return ret;
		}

		private void GetStdIDsFromFileName(string filePath,ref string catID, ref string famID, ref string memID)
		{
            if (filePath == null)
                return;  // leave the IDs unchanged

			// Works right to left over dot-separated tokens, dropping the extension and one more
			// token before reading member, family and catalog. Example: "D:\p\n.c1.f1.m1.r.ipt"
			// gives memID "m1", famID "f1" and catID "c1". Each ID is set as soon as its token is
			// found, so "n.f1.m1.r.ipt" sets only memID and famID. Dots in folder names also count
			// as separators, because the whole path is scanned.
			int nIndex = filePath.LastIndexOf(".");

            if (nIndex < 0)
            {
                return;   // leave the IDs unchanged
            }

			string strTmp = filePath.Remove(nIndex,filePath.Length - nIndex);

			nIndex = strTmp.LastIndexOf(".");
			if (nIndex < 0)
				return;
			strTmp= strTmp.Remove(nIndex,strTmp.Length - nIndex);

			nIndex = strTmp.LastIndexOf(".");
			if (nIndex < 0)
				return;

			// The memberId is the last token
			memID = strTmp.Substring(nIndex+1);
			strTmp = strTmp.Remove(nIndex,strTmp.Length - nIndex);

			nIndex = strTmp.LastIndexOf(".");
			if (nIndex < 0)
				return ;

			// the familyId is the next
			famID = strTmp.Substring(nIndex+1);
			strTmp = strTmp.Remove(nIndex,strTmp.Length - nIndex);

			nIndex = strTmp.LastIndexOf(".");
			if (nIndex < 0)
				return ;


			catID = strTmp.Substring(nIndex+1);
		}

		private string DecodeXML(string strValue)
		{
			// Turns the #lt;, #gt;, #quot; and #apos; tokens back into <, >, " and '. Everything
			// else is left unchanged.
			return strValue.Replace("#lt;", "<").Replace("#gt;", ">").Replace("#quot;", "\"").Replace("#apos;", "'");
		}

		public void GetLibraryAndLegacyIDFromMoniker(string strMoniker, ref string libraryID , 
			ref string catalogID ,ref string familyID , ref string memberID  ,ref bool bTP)
		{
			try
			{
				// 1. get propsDoc from XML
				XmlDocument docXML = new XmlDocument();
				// Decoding happens only when a #lt; token is present; raw XML is parsed directly.
				// Text that is neither throws in LoadXml, and the catch leaves all outputs
				// unchanged.
				if (strMoniker.IndexOf("#lt;") >= 0) //if not contain "<", means encoded. need to decode first.
					strMoniker = DecodeXML(strMoniker);
				docXML.LoadXml(strMoniker);

				XmlNode qlRoot = docXML.SelectSingleNode("alf_moniker/QuickLink");
				XmlNode tpQlRoot = docXML.SelectSingleNode("key/QuickLink");

				// The two forms store IDs differently. alf_moniker keeps them in value attributes
				// and only the library ID has its braces removed. key keeps them as element text
				// and has the catalog, family and member braces removed. With neither root, all
				// outputs, including bTP, are left as passed in.
				if (qlRoot != null) // standard content
				{
					bTP = false;


					libraryID = XmlUtil.GetElementText(qlRoot,"LibraryId/@value");
					catalogID = XmlUtil.GetElementText(qlRoot,"SublibraryId/@value");
					familyID = XmlUtil.GetElementText(qlRoot,"FamilyId/@value");
					memberID = XmlUtil.GetElementText(qlRoot,"MemberId/@value");

					libraryID =RemoveBraces(libraryID);
				}
				else if (tpQlRoot != null)  // transportation plus content
				{
					bTP = true;
					libraryID = XmlUtil.GetElementText(tpQlRoot,"LibraryId" );
					catalogID = XmlUtil.GetElementText(tpQlRoot,"SublibraryId");
					familyID = XmlUtil.GetElementText(tpQlRoot,"FamilyId");
					memberID = XmlUtil.GetElementText(tpQlRoot,"MemberId");

					catalogID =RemoveBraces(catalogID);
					familyID =RemoveBraces(familyID);
					memberID =RemoveBraces(memberID);
				}
				// else  // not content center content 
			}
			catch(System.Exception)
			{
			}
		}


		public void GetIDsFromMoniker(string strMoniker,ref string libraryID , 
			ref string familyID , ref string memberID)
		{
			try
			{
				// 1. get propsDoc from XML
				XmlDocument docXML = new XmlDocument();
				if (strMoniker.IndexOf("#lt;") >= 0) //if not contain "<", means encoded. need to decode first.
					strMoniker = DecodeXML(strMoniker);
				docXML.LoadXml(strMoniker);

				// Only the alf_moniker form is read; no catalog ID is returned and braces are
				// kept. Outputs not yet assigned when an exception occurs keep their values.
				XmlNode qlRoot = docXML.SelectSingleNode("alf_moniker/QuickLink");

				libraryID = XmlUtil.GetElementText(qlRoot,"LibraryId/@value");
				familyID = XmlUtil.GetElementText(qlRoot,"FamilyId/@value");
				memberID = XmlUtil.GetElementText(qlRoot,"MemberId/@value");
			}
			catch(System.Exception)
			{
			}
		}

		/// <summary>
		/// the merge result may be one or zero, it will not be more than one!
		/// </summary>
		/// <param name="strFamilyId"></param>
		/// <param name="strMemberId"></param>
		/// <returns></returns>
		public XmlDocument QueryForMergedFamilyMember(Inventor.Application app,string strFamilyId, string strMemberId)
		{
			// Builds the query by hand with an xml processing instruction. Two parameters, aliases
			// A and B, are constrained to the family and member IDs and joined by AND. Family and
			// member InternalName are requested back as familyId and memberId, in lowercase unlike
			// the other queries here.
			XmlDocument xmlDoc = new XmlDocument();
			string strVersion = "version='1.0'";
			XmlProcessingInstruction xmlpi = xmlDoc.CreateProcessingInstruction("xml", strVersion);
			xmlDoc.AppendChild(xmlpi);
			XmlElement xmlRoot = xmlDoc.CreateElement("ContentQuery");
			xmlDoc.AppendChild(xmlRoot);

			XmlElement xmlConstraintCat = xmlDoc.CreateElement("Constraint");
			xmlConstraintCat.SetAttribute("InternalName","E2CC04C6-09A4-4218-9B13-CC2651121187");
			xmlConstraintCat.SetAttribute("Operator","=");
			xmlConstraintCat.SetAttribute("ReferencedAs","A");
			xmlConstraintCat.SetAttribute("Type","kCategoryParameterObject");
			xmlRoot.AppendChild(xmlConstraintCat);
			XmlElement xmlPropCat = xmlDoc.CreateElement("Property");
			xmlPropCat.SetAttribute("Name","Value");
			xmlPropCat.SetAttribute("Value",strFamilyId);
			xmlConstraintCat.AppendChild(xmlPropCat);

			xmlConstraintCat = null;
			xmlConstraintCat = xmlDoc.CreateElement("Constraint");
			xmlConstraintCat.SetAttribute("InternalName","9345FE05-DA15-4943-BE2B-92536398CD61");
			xmlConstraintCat.SetAttribute("Operator","=");
			xmlConstraintCat.SetAttribute("ReferencedAs","B");
			xmlConstraintCat.SetAttribute("Type","kCategoryParameterObject");
			xmlRoot.AppendChild(xmlConstraintCat);
			xmlPropCat = null;
			xmlPropCat = xmlDoc.CreateElement("Property");
			xmlPropCat.SetAttribute("Name","Value");
			xmlPropCat.SetAttribute("Value",strMemberId);
			xmlConstraintCat.AppendChild(xmlPropCat);

			xmlConstraintCat = null;
			xmlConstraintCat = xmlDoc.CreateElement("ConstraintExpression");
			xmlRoot.AppendChild(xmlConstraintCat);
			xmlPropCat = null;
			xmlPropCat = xmlDoc.CreateElement("Conditional");
			xmlPropCat.SetAttribute("Type","AND");
			xmlConstraintCat.AppendChild(xmlPropCat);
			XmlElement xmlCons = xmlDoc.CreateElement("ConstraintReference");
			xmlCons.SetAttribute("Name","A");
			xmlPropCat.AppendChild(xmlCons);
			xmlCons = null;
			xmlCons = xmlDoc.CreateElement("ConstraintReference");
			xmlCons.SetAttribute("Name","B");
			xmlPropCat.AppendChild(xmlCons);

			XmlElement xmlRetObj = xmlDoc.CreateElement("Return");
			xmlRetObj.SetAttribute("Type","kFamilyObject");
			xmlRoot.AppendChild(xmlRetObj);
			XmlElement xmlRetProp = xmlDoc.CreateElement("Property");
			xmlRetProp.SetAttribute("Name","InternalName");
			xmlRetProp.SetAttribute("ReturnAs","familyId");
			xmlRetObj.AppendChild(xmlRetProp);

			xmlRetObj = null;
			xmlRetObj = xmlDoc.CreateElement("Return");
			xmlRetObj.SetAttribute("Type","kFamilyMemberObject");
			xmlRoot.AppendChild(xmlRetObj);
			xmlRetProp = null;
			xmlRetProp = xmlDoc.CreateElement("Property");
			xmlRetProp.SetAttribute("Name","InternalName");
			xmlRetProp.SetAttribute("ReturnAs","memberId");
			xmlRetObj.AppendChild(xmlRetProp);

			// The whole result document is returned without picking a Result. If DoQuery returns
			// an empty string, LoadXml throws, and since nothing here catches it the exception
			// reaches the caller.
			string strQueryResult = this.DoQuery(app,xmlDoc.OuterXml);
			XmlDocument xmlDocQueryResult = new XmlDocument();
			xmlDocQueryResult.LoadXml(strQueryResult);
			return xmlDocQueryResult; 
		}
        public static void SplitMoniker(string strMoniker, out string strVersion, out string strFamilyId, out string strRowId)
        {
            // Split keeps empty tokens and ignores any beyond the third: "v#f#r#x" gives "v", "f"
            // and "r", and "v##r" gives an empty family ID. Fewer than three tokens set all three
            // outputs to empty strings.
            string[] tokens = strMoniker.Split('#');

            if (tokens.Length < 3)
            {
                strVersion = "";
                strFamilyId = "";
                strRowId = "";
                return;
            }

            strVersion = tokens[0];
            strFamilyId = tokens[1];
            strRowId = tokens[2];
        }

        private string LegalizeFileName(string strFileName)
        {
            try
            {
                // A backslash and the character after it are first collapsed by the encode and
                // decode pair below, so a backslash followed by n becomes just n before the
                // reserved characters are replaced. If either step throws, the name goes on as it
                // stands.
                if (EncodeEscapeSeq(ref strFileName) == true)
                    DecodeEscapeSeq(ref strFileName);
            }
            catch (System.Exception)
            {
            }

            // Remaining reserved characters, including any single backslash left, become
            // underscores. Surrounding whitespace is trimmed last.
            strFileName = strFileName.Replace("?", "_");
            strFileName = strFileName.Replace("\\", "_");
            strFileName = strFileName.Replace("/", "_");
            strFileName = strFileName.Replace("<", "_");
            strFileName = strFileName.Replace(">", "_");
            strFileName = strFileName.Replace(":", "_");
            strFileName = strFileName.Replace("*", "_");
            strFileName = strFileName.Replace("|", "_");
            strFileName = strFileName.Replace("\"", "_");
            strFileName = strFileName.Replace("$", "_");  // for Mac compatibility

            return strFileName.Trim();
        }

        private bool EncodeEscapeSeq(ref string strValue)
        {
            int nIndex = 0;
            bool blEncoded = false;
            while (nIndex != -1)
            {
                // Each backslash plus the character after it is replaced everywhere by the Base64
                // of both characters' UTF-16 bytes, four characters each. The backslash itself
                // encodes to "XAA=". Base64 output contains no backslash, so the loop ends once
                // none remain.
                nIndex = strValue.IndexOf(@"\", nIndex, strValue.Length - nIndex);
                if (nIndex != -1)
                {
                    blEncoded = true;
                    string strFind = strValue.Substring(nIndex, 2);
                    string strNewValue = string.Empty;
                    foreach (char c in strFind.ToCharArray())
                    {
                        byte[] temp;
                        string strTemp = new string(c, 1);
                        temp = System.Text.Encoding.Unicode.GetBytes(strTemp);
                        strNewValue += System.Convert.ToBase64String(temp);
                    }
                    strValue = strValue.Replace(strFind, strNewValue);
                }
            }
            return blEncoded;
        }

        private void DecodeEscapeSeq(ref string strValue)
        {
            string strFind = @"\";
            // Searches for the encoded backslash and replaces each eight-character run with the
            // character decoded from its last four characters. The pair written by EncodeEscapeSeq
            // thus collapses to the escaped character alone.
            string strTemp = System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(strFind));
            int nIndex = 0;
            for (nIndex = 0; nIndex != -1; nIndex++)
            {
                nIndex = strValue.IndexOf(strTemp, nIndex, strValue.Length - nIndex);
                if (nIndex != -1)
                {
                    string strDecode = strValue.Substring(nIndex, 8);
                    byte[] bt = System.Convert.FromBase64String(strDecode.Substring(4, 4));
                    string strDecoded = System.Text.Encoding.Unicode.GetString(bt);
                    strValue = strValue.Replace(strDecode, strDecoded);
                }
                else
                    return;
            }
        }

        /// <summary>
        /// Check whether the member is in the library
        /// </summary>
        /// <param name="memberID"></param>
        /// <param name="libID"></param>
        /// <returns></returns>
        // utility function
        public static bool MemberExist(string memberID, string libID)
        {
            // this query also considers things exist in DN and DO and DP, but not
            // in this, so rely on author instruction that the library must
            // not in any other library

            String FAM_ID_NAME_ID = "cf1d0246-76d9-4b4a-8305-fa0409afb5c1";
            String PART_NUMBER_NAME_ID = "016b6077-bfbe-49bd-92c9-d8d59c39c941";

            string strVersion = string.Empty;
            string strFamilyId = string.Empty;
            string rowId = string.Empty;

            // memberID is expected in the '#'-separated form, and its second token becomes the
            // family constraint. A string with fewer than three tokens constrains on an empty
            // family ID.
            SplitMoniker(memberID, out strVersion, out strFamilyId, out rowId);

            try
            {
                XmlDocument doc = new XmlDocument();

                XmlElement ndRoot = XmlUtil.AddElement(doc, "ContentQuery", "");

                // constrain to the library
                XmlElement ndLibCons = XmlUtil.AddElement(ndRoot, "Constraint", "");
                XmlUtil.AddAttribute(ndLibCons, "Type", "kLibraryObject");

                XmlElement ndLibConsProp = XmlUtil.AddElement(ndLibCons, "Property", "");
                XmlUtil.AddAttribute(ndLibConsProp, "Name", "InternalName");
                XmlUtil.AddAttribute(ndLibConsProp, "Value", libID);

                // Add constraint on family id
                XmlElement ndFamCons = XmlUtil.AddElement(ndRoot, "Constraint", "");

                XmlUtil.AddAttribute(ndFamCons, "InternalName", FAM_ID_NAME_ID);
                XmlUtil.AddAttribute(ndFamCons, "Operator", "=");
                XmlUtil.AddAttribute(ndFamCons, "ReferencedAs", "FamilyInternalName");
                XmlUtil.AddAttribute(ndFamCons, "Type", "kCategoryParameterObject");

                // Add Constraint property
                XmlElement ndFamConsProp = XmlUtil.AddElement(ndFamCons, "Property", "");
                XmlUtil.AddAttribute(ndFamConsProp, "Name", "Value");
                XmlUtil.AddAttribute(ndFamConsProp, "Value", strFamilyId);

                // Add constraint on part number
                XmlElement ndCons = XmlUtil.AddElement(ndRoot, "Constraint", "");

                XmlUtil.AddAttribute(ndCons, "InternalName", PART_NUMBER_NAME_ID);
                // LIKE with "%" matches any part number, so this constraint does not narrow the
                // family's members.
                XmlUtil.AddAttribute(ndCons, "Operator", "LIKE");
                XmlUtil.AddAttribute(ndCons, "ReferencedAs", "PartNumber");
                XmlUtil.AddAttribute(ndCons, "Type", "kCategoryParameterObject");

                // Add Constraint property
                XmlElement ndConsProp = XmlUtil.AddElement(ndCons, "Property", "");
                XmlUtil.AddAttribute(ndConsProp, "Name", "Value");
                XmlUtil.AddAttribute(ndConsProp, "Value", "%");

                // Return MemberID
                XmlElement ndRet = XmlUtil.AddElement(ndRoot, "Return", "");
                XmlUtil.AddAttribute(ndRet, "Type", "kFamilyMemberObject");

                XmlElement ndRetProp = XmlUtil.AddElement(ndRet, "Property", "");
                XmlUtil.AddAttribute(ndRetProp, "Name", "InternalName");
                XmlUtil.AddAttribute(ndRetProp, "ReturnAs", "MemberId");

                // This query goes straight to QueryManager on the wrapped application instead of
                // through DoQuery.
                string result = InvAppWrapper.Application.ContentCenter.QueryManager.Query(doc.OuterXml, true);

                XmlDocument docRetItems = new XmlDocument();
                docRetItems.LoadXml(result);

                // Each returned MemberId is compared with the whole memberID string by exact,
                // case-sensitive equality, so a returned value must carry the full '#'-separated
                // form to count.
                foreach (XmlNode node in docRetItems.SelectNodes("//Property[@Name = \"MemberId\"]"))
                {
                    XmlAttribute valueAttr = node.Attributes["Value"];
                    if (valueAttr != null && valueAttr.Value == memberID)
                        return true;
                }
                return false;
            }
            catch (System.Exception)
            {
                // Any failure, including an unparsable query result, reports the member as absent.
                return false;
            }
        }
	}
}
