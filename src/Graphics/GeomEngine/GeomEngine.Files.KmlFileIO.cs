/*
 * Reads and writes KML files as in-memory recordsets of geometry elements with attribute
 * properties. Opening a file loads it into an XmlDocument, and the loader turns Schema, Placemark
 * and TcGISElement nodes into cElement objects, building the field list and the extent as it goes.
 * Appends, updates and deletes mark the set as changed. Close then writes it back by building a
 * new document that groups the elements into one folder per feature id. The nested XmlUtils class
 * holds the XML building and XPath parsing helpers, and the file is written only from Close, after
 * Open or Create.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.XPath;
using LORVETEC.Utils;	// output


namespace LORVETEC.Graphics.GeomEngine
{
/*
	KML 2.0 Element Reference
	http://code.google.com/apis/kml/documentation/kmlIndex.html
*/


internal class cKmlFileIO : cKmlFileIO_base
{
	public cKmlFileIO()
	{
	}

	/// <summary>
	/// Open sets the file name and calls this before the recordset counts as open, so an already
	/// open instance refuses to reload over itself.
	/// </summary>
	protected override bool LoadElements()
	{
		if (IsOpen())
			return false;

		XmlDocument doc = new XmlDocument();
		// With no resolver, loading fetches no external resources such as DTDs or entities that
		// the file refers to.
		doc.XmlResolver = null;
		doc.Load(m_sFileName);
		return base.LoadElements(doc);
	}

	/// <summary>
	/// The document is built completely in memory, and the file on disk is overwritten only when
	/// the base save reports success.
	/// </summary>
	protected override bool SaveElements()
	{
		if (!IsOpen() || m_bReadOnly)
			return false;

		XmlDocument doc = new XmlDocument();
		if (base.SaveElements(ref doc))
		{
			doc.Save(m_sFileName);
			return true;
		}
		return false;		
	}
}


/// <summary>
/// Keeps the KML-specific state (file name and dirty flag) on top of the in-memory recordset base,
/// and maps KML nodes to and from the base's element list and field definitions.
/// </summary>
internal abstract class cKmlFileIO_base : IMemRecordset, IDisposable
{
	// Module Constants

	internal const string SCHEMA_ITEM_NAME = "TcGISElement";
	/// <summary>
	/// These tag names are written as the placemark name when an element has none, and the two
	/// style ids are declared by AddStyles and referenced through "#" styleUrl values.
	/// </summary>
	internal const string POINT_TAG_NAME = "Point";
	internal const string LINE_TAG_NAME = "Line";
	internal const string POLYGON_TAG_NAME = "Polygon";
	internal const string POINT_STYLE_NAME = "PointStyle";
	internal const string TEXT_STYLE_NAME = "TextStyle";


	// Module Member Variables

	protected string m_sFileName = string.Empty;
	/// <summary>
	/// Set by Create and by every edit, and cleared by Open and Close; Close writes the file only
	/// while it is set.
	/// </summary>
	private bool m_bNeedFlushing;


	// Class Constructor

	protected cKmlFileIO_base() : base()
	{
		// The element list stays null until Open or Create runs, and GetTableDef and SaveElements
		// both check for that.
		m_oMemElements = null;
	}


	// Element IO

	protected abstract bool LoadElements();
	protected abstract bool SaveElements();


	// Public Interface

	public static IGisRecordset CreateInstance(string sSourceName)
	{
		// Only a non-empty name with a ".kml" extension in any letter case gets an instance; for
		// example "roads.KML" qualifies and "roads.shp" returns null. The instance is not opened
		// here.
		if (!string.IsNullOrEmpty(sSourceName))
		{
			if (Path.GetExtension(sSourceName).ToLower() != ".kml")
				return null;
			return new cKmlFileIO();
		}
		return null;
	}

	public override bool Open(string sSourceName, bool bReadOnly)
	{
		if (!IsOpen())
		{
			// The name must be stored before LoadElements, which reads the file from m_sFileName.
			m_sFileName = sSourceName;
			// A freshly loaded file starts unchanged, so closing it without edits does not rewrite
			// it.
			m_bNeedFlushing = false;
			if (LoadElements())
				return base.Open(m_oMemElements, bReadOnly);
		}
		return false;
	}

	public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, System.Collections.Hashtable oUserParameters)
	{
		if (!IsOpen())
		{
			m_sFileName = sSourceName;
			// A new source is dirty from the start, so Close writes a file even when nothing was
			// appended.
			m_bNeedFlushing = true;
			if (base.Open(new cElements(), false))
			{
				if (oSeedRecordset != null)
					m_oFields = new cFieldsDef(oSeedRecordset.GetTableDef());
				return true;
			}
		}
		return false;
	}

	public override void Close()
	{
		// Saving has to happen before the name is cleared below, because SaveElements uses
		// m_sFileName both as the path and as the Document name. The save result is not checked.
		if (m_bNeedFlushing && !m_bReadOnly && IsOpen())
			SaveElements();
		
		m_sFileName = string.Empty;
		m_bNeedFlushing = false;
		base.Close();
	}

	public override string GetSourceName()
	{
		return m_sFileName;
	}

	public override string GetTableName()
	{
		// For example, a source "C:\data\roads.kml" gives the table name "roads".
		return Path.GetFileNameWithoutExtension(m_sFileName);
	}


	public override cFieldsDef GetTableDef()
	{
		// With no fields and no elements, such as a recordset created without a seed, callers get
		// the four default fields.
		if (m_oFields == null && (m_oMemElements == null || ((ArrayList)m_oMemElements).Count == 0))
			return ms_defaultTableDef; 
		else
			return base.GetTableDef();
	}

	/// <summary>
	/// The default layout used when no schema is read: shape, feature, mslink and name. The loader
	/// starts every field list from this definition.
	/// </summary>
	static readonly cFieldsDef ms_defaultTableDef = new cFieldsDef
	(
		new cFieldDef("shape", ePropertyTypes.Integer, -1, 0), 
		new cFieldDef("feature", ePropertyTypes.UInteger, -1, 0),
		new cFieldDef("mslink", ePropertyTypes.UInteger, -1, 0),
		new cFieldDef("name", ePropertyTypes.String, 50, 0)
	); 


	/// <summary>
	/// Makes sure a "shape" field exists and is Integer. When it is missing, it is inserted at
	/// position 0, and when it is present with another type, that type is overwritten.
	/// </summary>
	private static void NormalizeTableDef(cFieldsDef oTableDef)
	{
		cFieldDef fd_shape = oTableDef["shape"];
		if (fd_shape == null)
			oTableDef.Insert(0, new cFieldDef("shape", ePropertyTypes.Integer, -1, -1));
		else
			fd_shape.Type = ePropertyTypes.Integer;
	}

	public override int GetSRS(string sSourceName)
	{
		// Returns the same value whatever source name is passed in.
		return 4326;
	}
	

	// Editing Interface

	public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
	{
		// The element is stored as a clone instead of the caller's object. The flag is set before
		// the base call, so a failed append still marks the set as changed.
		m_bNeedFlushing = true;
		return base.AppendElement(oElement.Clone(eAssignDataModes.AssignReferences, eAssignDataModes.AssignReferences), oUseProperties);
	}

	public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
	{
		m_bNeedFlushing = true;
		return base.UpdateElement(index, oElement.Clone(eAssignDataModes.AssignReferences, eAssignDataModes.AssignReferences), oUseProperties);
	}

	public override bool DeleteElement(int index)
	{
		m_bNeedFlushing = true;
		// The slot is set to null instead of being removed, so later elements keep their indexes.
		// For example, deleting index 1 of 3 still leaves Count at 3, and SaveElements skips the
		// null slot.
		if (IsOpen() && (index >= 0) && (index < ((ArrayList)m_oMemElements).Count))
		{
			m_oMemElements[index] = null;	// virtual deletion
			return true;
		}
		return false;
	}

	#region Protected Element IO Methods

	protected bool LoadElements(XmlDocument oKmlDocument)
	{
		// Each load resets the elements, the fields and the extent, so nothing from a previous
		// load is carried over.
		m_oMemElements = new cElements();
		m_oFields = new cFieldsDef(ms_defaultTableDef);
		m_oExtent.Dummy3D();

		// This method trying to be "schema neutral" in the way to assume that the kml source
		// could contain an unknown number of attribute fields.

		XmlNamespaceManager oXmlNamespaceMgr = new XmlNamespaceManager(oKmlDocument.NameTable);
		// The namespace is the root element's own; every XPath query below uses the "kml" prefix
		// bound here.
		oXmlNamespaceMgr.AddNamespace("kml", oKmlDocument.DocumentElement.NamespaceURI);

		XPathNavigator oXPathNavigator = oKmlDocument.CreateNavigator();
		// Every Schema node in the document is visited. Only the one named TcGISElement (in any
		// letter case) replaces the field list, but finding any Schema at all turns off field
		// discovery in ParseAttributes.
		XPathNodeIterator oKmlSchemaNodes = oXPathNavigator.Select("//kml:Schema", oXmlNamespaceMgr);
		bool bSchemaFound = false;
		while (oKmlSchemaNodes.MoveNext())
		{
			XPathNavigator oKmlSchemaNode = oKmlSchemaNodes.Current;
			string sSchemaName = XmlUtils.GetNodeName(oKmlSchemaNode, oXmlNamespaceMgr);
			if (string.Compare(sSchemaName, SCHEMA_ITEM_NAME, true) == 0)
			{
				m_oFields = new cFieldsDef();
				// Only SimpleField children count as fields. A field without a name, or with a
				// type that ParseFieldType does not recognise, is skipped.
				XPathNodeIterator oSchemaFields = oKmlSchemaNode.Select("*", oXmlNamespaceMgr);
				while (oSchemaFields.MoveNext())
				{
					XPathNavigator oSchemaField = oSchemaFields.Current;
					if(string.Compare(oSchemaField.Name, "SimpleField", true) == 0)
					{
						string sFieldName = XmlUtils.GetNodeName(oSchemaField, oXmlNamespaceMgr);
						ePropertyTypes eFieldType = XmlUtils.ParseFieldType(oSchemaField, oXmlNamespaceMgr);                        
						if ((sFieldName != string.Empty) && (eFieldType != ePropertyTypes.Null))
							m_oFields.Add(new cFieldDef(sFieldName, eFieldType));
					}
				}
				// A schema that does not declare "shape" still gets it, because the loader sets
				// that property on every element.
				NormalizeTableDef(m_oFields);
			}
			bSchemaFound = true;
		}

		// Both the custom tag written by this class and standard Placemark nodes are read from
		// anywhere in the document, in document order.
		XPathNodeIterator oKmlPlacemarks = oXPathNavigator.Select("//kml:TcGISElement | //kml:Placemark", oXmlNamespaceMgr);
		while (oKmlPlacemarks.MoveNext())
		{
			XPathNavigator oKmlPlacemark = oKmlPlacemarks.Current;
			cElement oMemElement = XmlUtils.ParseGeometryElement(oKmlPlacemark, oXmlNamespaceMgr); // Geometry
			// Placemarks without recognised geometry, or without points, are dropped and get no
			// mslink.
			if(oMemElement != null && oMemElement.Geometry.NumPoints > 0)
			{
				// Without a schema, ParseAttributes may add fields to m_oFields for the placemarks
				// that follow.
				oMemElement.pProperties = XmlUtils.ParseAttributes(oKmlPlacemark, oXmlNamespaceMgr, m_oFields, bSchemaFound);
				// These override whatever the attribute parse produced. For example, the third
				// element kept gets mslink 2, and its name comes from the placemark's first name
				// child, or is empty when there is none.
				oMemElement.SetProperty("shape", oMemElement.Type);
				oMemElement.SetProperty("mslink", ((ArrayList)m_oMemElements).Count);
				oMemElement.SetProperty("name", XmlUtils.GetNodeName(oKmlPlacemark, oXmlNamespaceMgr));
				((ArrayList)m_oMemElements).Add(oMemElement);
				m_oExtent.Add(oMemElement.GetExtent());
			}
		}
		return true;
	}

	protected bool SaveElements(ref XmlDocument oKmlDocument)
	{
		// A read-only recordset, or one that was never opened, produces no document.
		if ((m_oMemElements == null) || m_bReadOnly)
			return false;

		if (oKmlDocument == null)
			oKmlDocument = new XmlDocument();

		oKmlDocument.AppendChild(oKmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null));
		XmlNode nodeKml = XmlUtils.AddNode(oKmlDocument, "kml");
		XmlUtils.AddAttribute(nodeKml, "xmlns", "http://earth.google.com/kml/2.0");
		XmlNode nodeDocument = XmlUtils.AddDocument(nodeKml, Path.GetFileNameWithoutExtension(m_sFileName));
		// The schema comes from GetTableDef, so a recordset with no fields and no elements is
		// written with the four default fields.
		XmlUtils.AddSchema(nodeDocument, GetTableDef());
		XmlUtils.AddStyles(nodeDocument);

		// First Grouping Pass
		Hashtable oFIDTable = new Hashtable();
		int idFeature;
		cElements oFIDElements;
		// First pass: null slots and elements flagged as virtually deleted are skipped, and the
		// rest are bucketed by idFeature while keeping their recordset order inside each bucket.
		foreach (cElement oElement in ((ArrayList)m_oMemElements))
		{
			if (oElement != null && (0 == (oElement.State & eGeometryStates.VirtualDeleted)))
			{
				idFeature = oElement.idFeature;
				oFIDElements = null;
				if (oFIDTable.ContainsKey(idFeature))
					oFIDElements = (cElements)oFIDTable[idFeature];
				else
					oFIDTable.Add(idFeature, (oFIDElements = new cElements()));
				((ArrayList)oFIDElements).Add(oElement);
			}
		}

		// Second Pass (Assume: The layer is single"feature" oriented "one by one" style, is the more common pattern)
		ArrayList oFeatureIDs = new ArrayList(oFIDTable.Keys);
		// Hashtable key order is unspecified, so the ids are sorted to write the folders in
		// ascending order, for example 2, 5, 7.
		oFeatureIDs.Sort();
		foreach (int id in oFeatureIDs)
			XmlUtils.AddFolder(nodeDocument, id, (cElements)oFIDTable[id], m_oFields);

		return true;
	}

	#endregion


	#region private class XmlUtils

	/// <summary>
	/// Static helpers: the first region builds the XML written by SaveElements, and the second
	/// reads a loaded document through XPath.
	/// </summary>
	private class XmlUtils
	{
		/// <summary>
		/// Gives the pattern "0.00000", so coordinates are written with five decimal places.
		/// </summary>
		private static string ms_sDoubleFormat = "0." + "".PadLeft(5, '0'); // 5 precision

		
		#region XML Document Serialization 

		private static XmlNode AddComment(XmlNode oParentNode, string text)
		{
			XmlDocument oDoc = GetDocument(oParentNode);
			XmlNode oCommentNode = oDoc.CreateComment(text);
			oParentNode.AppendChild(oCommentNode);
			return oCommentNode;
		}

		public static XmlAttribute AddAttribute(XmlNode oParentNode, string name, string value)
		{
			// GetDocument also handles a parent that is the XmlDocument itself, whose
			// OwnerDocument is null.
			XmlDocument doc = GetDocument(oParentNode);
			XmlAttribute attrib = doc.CreateAttribute(name);
			attrib.Value = value;
			oParentNode.Attributes.Append(attrib);
			return attrib;
		}
		
		/// <summary>
		/// Takes a single name or a backslash-separated path. With a single name, a new element is
		/// always appended, even next to a sibling with the same name, which is how the repeated
		/// Style and Placemark nodes arise. With a path, existing children along the way are reused
		/// and missing ones are created. For example, "a\b" reuses an existing "a" and adds "b"
		/// under it only if it is absent.
		/// </summary>
		public static XmlNode AddNode(XmlNode oParentNode, string nodeName)
		{
			XmlNode oNode = null;
			nodeName = nodeName.Trim('\\');	// trim slashes
			nodeName = nodeName.Replace("\\\\", "\\"); // remove double slashes
			XmlDocument doc = GetDocument(oParentNode);
			string[] arrNodes = nodeName.Split('\\');	// support slash separators (simple path)
			for (int i = 0; i < arrNodes.Length; i++)
			{
				string sNode = arrNodes[i];
				XmlNode node = oParentNode.SelectSingleNode("./"+sNode);
      			if ((node == null) || (arrNodes.Length == 1)) // multi-level slash separated case
				{
					// Elements are created with an empty namespace URI.
					node = doc.CreateNode(XmlNodeType.Element, sNode, string.Empty);
					oParentNode.AppendChild(node);
				}
				if (i < arrNodes.Length - 1)
					oParentNode = node;
				else
					oNode = node;
			}
			return oNode;
		}

		private static XmlNode AddNode(XmlNode oParentNode, string nodeName, string value)
		{
			XmlNode node = AddNode(oParentNode, nodeName);
			node.InnerText = value;
			return node;
		}

		public static XmlNode AddDocument(XmlNode oParentNode, string documentName)
		{
			XmlNode node = AddNode(oParentNode, "Document");
			AddName(node, documentName);
			return node;
		}

		public static XmlNode AddName(XmlNode oParentNode, string name)
		{
			XmlNode oNode = AddNode(oParentNode, "name");
			oNode.InnerText = name;
			return oNode;
		}
		
		public static XmlNode AddFolder(XmlNode oParentNode, string folderName)
		{
			XmlNode node = AddNode(oParentNode, "Folder");
			AddName(node, folderName);
			return node;
		}
		

		/// <summary>
		/// The folder name pads the id to four digits and the id attribute does not. For example,
		/// id 7 gives "Feature 0007" with id="7", and -9999 gives "Feature -9999".
		/// </summary>
		public static XmlNode AddFolder(XmlNode oParentNode, int idFeature, cElements oElements, cFieldsDef oTableDef)
		{
			string sFolderName = "Feature " + idFeature.ToString("0000");
			XmlNode oDocNode = AddFolder(oParentNode, sFolderName);
			AddAttribute(oDocNode, "id", idFeature.ToString());
			foreach (cElement oElement in ((ArrayList)oElements))
				AddElement(oDocNode, oElement, oTableDef);
			return oDocNode;
		}

		/// <summary>
		/// Only normal-type fields are declared. A normal type outside the five listed gets a
		/// SimpleField with no type, which ParseFieldType reads back as Null, so the loader drops
		/// it.
		/// </summary>
		public static XmlNode AddSchema(XmlNode oParentNode, cFieldsDef oTableDef)
		{
			AddComment(oParentNode, "TableDef Attributes Schema for GIS Elements");
			XmlNode oSchemaNode = AddNode(oParentNode, "Schema");
			AddName(oSchemaNode, SCHEMA_ITEM_NAME);
			AddNode(oSchemaNode, "parent", "Placemark");
			foreach (cFieldDef oField in oTableDef)
			{
				if (oField.IsNormalType())
				{
					XmlNode node = AddNode(oSchemaNode, "SimpleField");
					AddName(node, oField.Name);
					// Every normal type declares its KML type, Integer too (without one the reader drops the field).
					if (oField.Type == ePropertyTypes.Integer)
						AddNode(node, "type", "int");
					else if (oField.Type == ePropertyTypes.Boolean)
						AddNode(node, "type", "bool");
					else if (oField.Type == ePropertyTypes.UInteger)
						AddNode(node, "type", "uint");
					else if (oField.Type == ePropertyTypes.Float)
						AddNode(node, "type", "double");
					else if (oField.Type == ePropertyTypes.String)
						AddNode(node, "type", "string");
				}
			}
			return oSchemaNode;
		}

		/// <summary>
		/// Declares the two shared styles. Both use the same icon image at different x offsets. The
		/// point style hides its label with scale 0, and the text style shows the label at scale 1.
		/// </summary>
		public static void AddStyles(XmlNode oParentNode)
		{
			AddComment(oParentNode, "Common Styles");

			XmlNode oStyleNode = AddNode(oParentNode, "Style");
			AddAttribute(oStyleNode, "id", POINT_STYLE_NAME);
			XmlNode oIconStyle = AddNode(oStyleNode, "IconStyle");
			AddNode(oIconStyle, "scale", "0.5");
			XmlNode oIcon = AddNode(oIconStyle, "Icon");
			AddNode(oIcon, "href", "root://icons/palette-4.png");
			AddNode(oIcon, "x", "32");
			AddNode(oIcon, "y", "0");
			AddNode(oIcon, "w", "32");
			AddNode(oIcon, "h", "32");
			XmlNode oLabelStyle = AddNode(oStyleNode, "LabelStyle");
			AddNode(oLabelStyle, "scale", "0");

			oStyleNode = AddNode(oParentNode, "Style");
			AddAttribute(oStyleNode, "id", TEXT_STYLE_NAME);
			oIconStyle = AddNode(oStyleNode, "IconStyle");
			AddNode(oIconStyle, "scale", "0.5");
			oIcon = AddNode(oIconStyle, "Icon");
			AddNode(oIcon, "href", "root://icons/palette-4.png");
			AddNode(oIcon, "x", "96");
			AddNode(oIcon, "y", "0");
			AddNode(oIcon, "w", "32");
			AddNode(oIcon, "h", "32");
			oLabelStyle = AddNode(oStyleNode, "LabelStyle");
			AddNode(oLabelStyle, "scale", "1");
		}

		/// <summary>
		/// Under the writer's convention, outer rings are clockwise and holes counterclockwise, so
		/// a clockwise part after the first means a second polygon. For example, parts [cw, ccw]
		/// give false (one polygon with a hole), and [cw, cw] give true.
		/// </summary>
		private static bool cElement_Geometry_IsMultiPart(cElement oElement)
		{
			int numParts = oElement.Geometry.GetSafeNumParts();
			for (int i = 1; i < numParts; i++)
				if (!oElement.Geometry[i].IsCCW())
					return true;
			return false;
		}

		private static void AddElement(XmlNode oParentNode, cElement oElement, cFieldsDef oTableDef)
		{
			// Elements without a type or without a point array are not written at all, not even as
			// an empty placemark.
			if ((oElement.Type == eGeometryTypes.Null) || (oElement.Geometry.pPoints == null))
				return;
			
			// Placemarks are written under the TcGISElement tag, which the loader selects along
			// with Placemark.
			XmlNode oPlacemarkNode = AddNode(oParentNode, SCHEMA_ITEM_NAME); 
			// A named element gives the placemark its name, the first that a reload reads; others
			// take the geometry's tag name.
			cProperty oName = oElement.GetProperty("name");
			// Null when the property is missing, null, or renders as an empty string, so the
			// tag-name fallbacks below apply.
			string sName = (oName != null) && (oName.Value != null) && (oName.Value.ToString() != string.Empty) ? oName.Value.ToString() : null;
            
			// Process Geometry
			if (oElement.Type == eGeometryTypes.TcPoint2D)
			{
				// Is this a text-based placemark?
				if(((oElement.State & eGeometryStates.TextBased) != 0) && (oElement.GetProperty("text") != null))
				{                    
					// A text-based point shows its "text" property as the placemark name, and that
					// name is what the text style displays.
					AddName(oPlacemarkNode, oElement.GetProperty("text").SafeValue.ToString());
					AddNode(oPlacemarkNode, "styleUrl", "#" + TEXT_STYLE_NAME);
				}
				else
				{
					// A plain point gets a name and shows with the point style.
					AddName(oPlacemarkNode, sName ?? POINT_TAG_NAME); // required to invoke "default Icon" 
					AddNode(oPlacemarkNode, "styleUrl", "#" + POINT_STYLE_NAME);
				}
				XmlNode oPointNode = AddNode(oPlacemarkNode, POINT_TAG_NAME);
				// Only the first point of the geometry is written.
				AddCoordinate(oPointNode, oElement.Geometry.pPoints[0]);
			}
			else if (oElement.Type == eGeometryTypes.TcLine2D)
			{
				XmlNode oKMLParentNode = oPlacemarkNode;
				int numParts = oElement.Geometry.GetSafeNumParts();
				AddName(oPlacemarkNode, sName ?? LINE_TAG_NAME);
				// Several line parts are wrapped in one MultiGeometry with one LineString each,
				// and a single part is written directly under the placemark.
				if (numParts > 1)
				{
					XmlNode oMultiGeometryNode = AddNode(oPlacemarkNode, "MultiGeometry");
					oKMLParentNode = oMultiGeometryNode;
				}
				for (int i = 0; i < numParts; i++)
				{
					cPart part = oElement.Geometry[i];
					XmlNode oLineNode = AddNode(oKMLParentNode, "LineString");
					AddCoordinates(oLineNode, part.pElmPoints, part.StartIndex, part.NumPoints);
					oKMLParentNode.AppendChild(oLineNode);
				}
			}
			else if (oElement.Type == eGeometryTypes.TcPolygon2D)
			{
				XmlNode oKMLParentNode = oPlacemarkNode;
				int numParts = oElement.Geometry.GetSafeNumParts();
				AddName(oPlacemarkNode, sName ?? POLYGON_TAG_NAME);
				// A MultiGeometry is used only when a second clockwise part exists. Otherwise, one
				// Polygon holds the outer ring and its holes.
				if (cElement_Geometry_IsMultiPart(oElement))
				{
					XmlNode oMultiGeometryNode = AddNode(oPlacemarkNode, "MultiGeometry");
					oKMLParentNode = oMultiGeometryNode;
				}
				XmlNode oPlacemarkPolygonNode = null;
				XmlNode oPlacemarkPolygonOuterIsNode = null;
				for (int i = 0; i < numParts; i++)
				{
					cPart part = oElement.Geometry[i];
					// A clockwise part, or the first part whatever its turn, starts a new Polygon
					// with an outer boundary; each later counterclockwise part becomes a hole of
					// the most recent Polygon.
					if (!part.IsCCW() || oPlacemarkPolygonNode == null)
					{
						oPlacemarkPolygonNode = AddNode(oKMLParentNode, POLYGON_TAG_NAME);
						oPlacemarkPolygonOuterIsNode = AddNode(oPlacemarkPolygonNode, "outerBoundaryIs");
					}
					else
					{
						oPlacemarkPolygonOuterIsNode = AddNode(oPlacemarkPolygonNode, "innerBoundaryIs");
					}
					XmlNode oPolyNode = AddNode(oPlacemarkPolygonOuterIsNode, "LinearRing");
					AddCoordinates(oPolyNode, part.pElmPoints, part.StartIndex, part.NumPoints);
				}
			}
            
			// Process Attributes
			foreach (cFieldDef fd in oTableDef)
			{
				cProperty oProp = oElement.GetProperty(fd.Name);
				if ((oProp != null) && (oProp.Value != null))
					AddNode(oPlacemarkNode, fd.Name, oProp.Value.ToString());
			}
		}
		
		private static void AddCoordinate(XmlNode oParentNode, tPoint3D pt)
		{
			AddNode(oParentNode, "coordinates", GetCoordinateText(pt));
		}

		private static void AddCoordinates(XmlNode oParentNode, tPoint3D[] pPoints)
		{
			AddCoordinates(oParentNode, pPoints, 0, pPoints.Length);
		}

		/// <summary>
		/// Each tuple goes on its own line, followed by a trailing line break. For example, points
		/// (1,2,0) and (3,4,0) give "\n1,2,0\n3,4,0\n" using the platform newline.
		/// </summary>
		private static void AddCoordinates(XmlNode oParentNode, tPoint3D[] pPoints, int beginIndex, int length)
		{
			StringBuilder oStringBuf = new StringBuilder(1024);
			for(int i = 0; i < length; i++)
				oStringBuf.Append(System.Environment.NewLine + GetCoordinateText(pPoints[beginIndex + i]));
			oStringBuf.Append(System.Environment.NewLine);
			AddNode(oParentNode, "coordinates", oStringBuf.ToString());
		}

		private static string GetCoordinateText(tPoint3D pt)
		{
			return GetCoordinateComponentText(pt.x) + "," + GetCoordinateComponentText(pt.y) + "," + GetCoordinateComponentText(pt.z);	
		}

		private static string GetCoordinateComponentText(double coordinate)
		{
			// Zero is written as a bare "0" instead of "0.00000", so a flat point ends in ",0".
			if (coordinate == 0.0)
				return ("0");
			return LORVETEC.Utils.TextUtils.ConvertToString(coordinate, ms_sDoubleFormat, true);
		}
        
		#endregion


		#region XPath Document Parsing

		private static XPathNavigator GetChildNode(XPathNavigator oNode, string nodeName, XmlNamespaceManager oNamespaceMgr)
		{
			// Looks only at a direct child, and only in the namespace bound to the "kml" prefix.
			return oNode.SelectSingleNode("kml:" + nodeName, oNamespaceMgr);
		}

		private static string GetChildNodeValue(XPathNavigator oNode, string nodeName, XmlNamespaceManager oNamespaceMgr)
		{
			XPathNavigator oChildNode = GetChildNode(oNode, nodeName, oNamespaceMgr);
			// A missing child reads as an empty string instead of null, which callers test as "no
			// name" or "no type".
			if (oChildNode == null)
				return string.Empty;
			return oChildNode.Value;
		}

		public static string GetNodeName(XPathNavigator oNode, XmlNamespaceManager oNamespaceMgr)
		{
			return GetChildNodeValue(oNode, "name", oNamespaceMgr);
		}

		private static XmlDocument GetDocument(XmlNode oNode)
		{
			XmlDocument oDocument = oNode.OwnerDocument;
			if (oDocument != null)
				return oDocument;
			return (oNode as XmlDocument);
		}


		private static eGeometryTypes GetElementType(XPathNavigator oXmlElement, XmlNamespaceManager oNamespaceMgr)
		{
			// Descendants are checked in the order Point, LineString, Polygon. For example, a
			// MultiGeometry that holds both a Point and a Polygon is loaded as a point.
			if (oXmlElement.SelectSingleNode(".//kml:Point", oNamespaceMgr) != null)
				return eGeometryTypes.TcPoint2D;
			else if (oXmlElement.SelectSingleNode(".//kml:LineString", oNamespaceMgr) != null)
				return eGeometryTypes.TcLine2D;
			else if (oXmlElement.SelectSingleNode(".//kml:Polygon", oNamespaceMgr) != null)
				return eGeometryTypes.TcPolygon2D;
			else
				return eGeometryTypes.Null;
		}

		public static cElement ParseGeometryElement(XPathNavigator oXmlElement, XmlNamespaceManager oNamespaceMgr)
		{
			// A. Parse Element Geometry

			switch (GetElementType(oXmlElement, oNamespaceMgr))
			{
				case eGeometryTypes.TcPoint2D:
					return ParseGeometryPoint(oXmlElement, oNamespaceMgr);

				case eGeometryTypes.TcLine2D:
					return ParseGeometryLine(oXmlElement, oNamespaceMgr);

				case eGeometryTypes.TcPolygon2D:
					return ParseGeometryPolygon(oXmlElement, oNamespaceMgr);

				default:
					return null;
			}
		}

		private static cElement ParseGeometryPoint(XPathNavigator oXmlElement, XmlNamespaceManager oNamespaceMgr)
		{
			cElement oMemElement = new cElement();
			oMemElement.Type = eGeometryTypes.TcPoint2D;
			oMemElement.Geometry = new cParts();

			// Only the first Point is read, and every tuple in its coordinates goes into a single
			// part.
			XPathNavigator oPointElement = oXmlElement.SelectSingleNode(".//kml:Point", oNamespaceMgr);
			if (oPointElement != null)
			{
				tPoint3D[] oPoints = ParseCoordinates(oPointElement, oNamespaceMgr);
				if (oPoints != null && (oPoints.Length > 0))
					oMemElement.Geometry.Add(oPoints, true);
			}
			return oMemElement;
		}

		private static cElement ParseGeometryLine(XPathNavigator oXmlElement, XmlNamespaceManager oNamespaceMgr)
		{
			cElement oMemElement = new cElement();
			oMemElement.Type = eGeometryTypes.TcLine2D;
			oMemElement.Geometry = new cParts();

			// Each LineString becomes its own part, and a LineString with no usable tuples adds
			// nothing.
			XPathNodeIterator oKmlLines = oXmlElement.Select(".//kml:LineString", oNamespaceMgr);
			while (oKmlLines.MoveNext())
			{
				XPathNavigator oKmlLine = oKmlLines.Current;
				tPoint3D[] oPoints = ParseCoordinates(oKmlLine, oNamespaceMgr);
				if (oPoints != null && (oPoints.Length > 0))
					oMemElement.Geometry.Add(oPoints, true);
			}                        
			return oMemElement;
		}

		private static cElement ParseGeometryPolygon(XPathNavigator oXmlElement, XmlNamespaceManager oNamespaceMgr)
		{
			cElement oMemElement = new cElement();
			oMemElement.Type = eGeometryTypes.TcPolygon2D;
			oMemElement.Geometry = new cParts();

			XPathNodeIterator oPolygons = oXmlElement.Select(".//kml:Polygon", oNamespaceMgr);
			while (oPolygons.MoveNext())
			{
				XPathNavigator oPolygon = oPolygons.Current;
				// Only the Polygon's direct children are checked, with an exact-name match in any
				// letter case. Rings are re-oriented to the writer's convention, so a file written
				// here reloads with the same ring order and turn.
				XPathNodeIterator oBoundaries = oPolygon.Select("*", oNamespaceMgr);
				while (oBoundaries.MoveNext())
				{
					XPathNavigator oBoundary = oBoundaries.Current;
					if (string.Compare(oBoundary.Name, "outerBoundaryIs", true) == 0)
					{
						tPoint3D[] oPoints = ParseCoordinates(oBoundary, oNamespaceMgr);
						if (oPoints != null && (oPoints.Length > 0))
						{
							cPart part = new cPart(oPoints, 0, oPoints.Length);
							if (part.IsCCW())
								part.SwapPoints();// clockwise for external ring
							oMemElement.Geometry.Add(part.pElmPoints, true);
						}
					}
					else if (string.Compare(oBoundary.Name, "innerBoundaryIs", true) == 0)
					{
						tPoint3D[] oPoints = ParseCoordinates(oBoundary, oNamespaceMgr);
						if (oPoints != null && (oPoints.Length > 0))
						{
							cPart part = new cPart(oPoints, 0, oPoints.Length);
							if (!part.IsCCW())
								part.SwapPoints(); // counterclockwise for internal ring
							oMemElement.Geometry.Add(part.pElmPoints, true);
						}
					}
				}
			}
			return oMemElement;
		}

		/// <summary>
		/// Parser for 2D|3D simple coordinates. (Does not check for Linear, Multi or any other type of Geometry parts or arrays)
		/// </summary>
		/// <param name="oGeometryPart"></param>
		/// <param name="oNamespaceMgr"></param>
		/// <returns></returns>
		private static tPoint3D[] ParseCoordinates(XPathNavigator oGeometryPart, XmlNamespaceManager oNamespaceMgr)
		{
			tPoint3D[] oPoints = null;
			XPathNavigator oCoordinateNode = oGeometryPart;
			// The node can be the coordinates element itself, or any ancestor whose first
			// descendant coordinates element is then used. The result is null when none exists,
			// and an empty array when no tuple is usable, which is why callers check both.
			if (oCoordinateNode.Name.ToLower() != "coordinates")
				oCoordinateNode = oCoordinateNode.SelectSingleNode(".//kml:coordinates", oNamespaceMgr);
			if (oCoordinateNode != null)
			{
				// KML tuples are separated by white space (spaces, tabs or line breaks) and their numbers by
				// commas, "x,y" or "x,y,z", so each tuple says itself whether it has a z. Spaces around the
				// commas are tolerated.
				string sText = System.Text.RegularExpressions.Regex.Replace(oCoordinateNode.Value, @"\s*,\s*", ",");
				// For example, "1, 2 3,4,5" becomes "1,2 3,4,5" after the regex, and then the two
				// tuples "1,2" and "3,4,5".
				string[] oTuples = sText.Split(new char[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
				ArrayList oList = new ArrayList(oTuples.Length);
				foreach (string sTuple in oTuples)
				{
					// A tuple with fewer than two numbers is dropped.
					string[] oTextItems = sTuple.Split(',');
					if (oTextItems.Length < 2)
						continue;
					// A two-number tuple keeps the z it starts with from tPoint3D.Empty.
					tPoint3D oPoint = tPoint3D.Empty;
					oPoint.x = oTextItems[0].ToDouble();
					oPoint.y = oTextItems[1].ToDouble();
					if (oTextItems.Length > 2)
						oPoint.z = oTextItems[2].ToDouble();
					oList.Add(oPoint);
				}
				oPoints = (tPoint3D[])oList.ToArray(typeof(tPoint3D));
			}
			return oPoints;
		}

		/// <summary>
		/// Returns one property per field, filled from the placemark's direct children with the
		/// same names. Without a schema, the field list is first extended from this placemark's
		/// child tags. That list is the loader's shared m_oFields, so a field first seen here also
		/// applies to later placemarks.
		/// </summary>
		public static cProperty[] ParseAttributes(XPathNavigator oXmlElement, XmlNamespaceManager oNamespaceMgr, cFieldsDef oTableDef, bool bSchemaDefined)
		{
			if (!bSchemaDefined) // perform a schema neutral discovery  
			{
				// This moves the caller's navigator itself. MoveToParent afterwards returns it to
				// the placemark, so the lookups below and the loader's later name lookup stay
				// relative to the placemark.
				if (oXmlElement.MoveToFirstChild()) // schema undefined, then "discover" it by enumerating available fields from this element properties
				{
					do
					{
						if (oXmlElement.NodeType == XPathNodeType.Element)
						{
							string sFieldName = oXmlElement.LocalName;
							// Geometry child tags (KML's: Point, LineString, Polygon, MultiGeometry) are
							// excluded so they do not become attribute fields; other non-attribute tags
							// such as "name" or "styleUrl" are still added.
							if (oTableDef[sFieldName] == null && (string.Compare(sFieldName, POINT_TAG_NAME, true) != 0
								&& string.Compare(sFieldName, "LineString", true) != 0
								&& string.Compare(sFieldName, POLYGON_TAG_NAME, true) != 0
								&& string.Compare(sFieldName, "MultiGeometry", true) != 0))
								oTableDef.Add(new cFieldDef(sFieldName, cFieldDef.GetBasicType(oXmlElement.ValueType)));
						}
					}
					while (oXmlElement.MoveToNext());
					oXmlElement.MoveToParent();
				}
			}

			cProperty[] oProperties = oTableDef.ToProperties();
			foreach (cProperty oProperty in oProperties)
			{
				object oValue = null;
				// Each field is looked up as a direct child in the kml namespace, matching its
				// name exactly.
				XPathNavigator oXmlValue = oXmlElement.SelectSingleNode("./kml:" + oProperty.Name, oNamespaceMgr);
				if (oXmlValue != null)
				{
					switch (oProperty.Type)
					{
						case ePropertyTypes.String: 
						default:
							oValue = oXmlValue.Value; break;
						
						case ePropertyTypes.UInteger:
							// Convert.ToInt32 on a string throws FormatException for non-numeric
							// text, and this exception is not caught here.
							oValue = Convert.ToInt32(oXmlValue.Value); break;

						case ePropertyTypes.Integer:
							// "shape" is Integer too, and its text (the geometry type's name) reads as
							// 0 here; the loader sets it afterwards.
							oValue = oXmlValue.Value.ToInt32(); break;

						case ePropertyTypes.Float:
							oValue = oXmlValue.Value.ToDouble(); break;

						case ePropertyTypes.Boolean:
							// Convert.ToBoolean accepts "true" or "false" in any case and throws
							// FormatException for other text, such as "1".
							oValue = Convert.ToBoolean(oXmlValue.Value); break;
					}
				}
				else // Assume default type values when a missing property occurs
				{
					// A missing child gets a default: "feature" becomes -9999, "shape" becomes the
					// Null geometry type, and the other fields get the empty or zero value of
					// their type.
					if (string.Compare(oProperty.Name, "feature", true) == 0)
						oValue = -9999; 						
					else if (string.Compare(oProperty.Name, "shape", true) == 0)
						oValue = eGeometryTypes.Null;
					else // all other types
					{
						switch (oProperty.Type)
						{
							case ePropertyTypes.String: 
							default:
								oValue = string.Empty; break;
							
							case ePropertyTypes.Integer:
							case ePropertyTypes.UInteger:
								oValue = 0; break;

							case ePropertyTypes.Float:
								oValue = 0.0; break;

							case ePropertyTypes.Boolean:
								oValue = false; break;
						}
					}
				}
				oProperty.Value = oValue;
			}
			return oProperties;
		}

		public static ePropertyTypes ParseFieldType(XPathNavigator oNode, XmlNamespaceManager oNamespaceMgr)
		{
			// The match ignores letter case. A missing type reads as an empty string and falls
			// through to Null, which makes the loader skip that field.
			string sFType = GetChildNodeValue(oNode, "type", oNamespaceMgr);
			sFType = sFType.ToLower();
			if ((sFType == "int") || (sFType == "short"))
				return ePropertyTypes.Integer;
			else if ((sFType == "uint") || (sFType == "ushort"))
				return ePropertyTypes.UInteger;
			else if ((sFType == "float") || (sFType == "double"))
				return ePropertyTypes.Float;
			else if ((sFType == "string") || (sFType == "wstring"))
				return ePropertyTypes.String;
			else if (sFType == "bool")
				return ePropertyTypes.Boolean;
			return ePropertyTypes.Null;
		}
		#endregion
	}

	#endregion // Internal Type XmlUtils
}

} // GeomEngine namespace
