/*
 * Loads a feature catalogue from a semicolon-delimited text source and builds an id-keyed feature
 * table, a name-keyed program table and id-to-name tables for themes, groups, objects and GIS
 * tables. A companion XML file can add more class names to the features. Once loaded, the
 * catalogue maps graphic elements to features by symbology, layer, owner table name or stored
 * feature id, and rewrites element properties to match the chosen feature. Each feature
 * constructor writes into its owner's tables and running checksum, so features must be parsed
 * through the owner's Serialize methods. The nested errors handler keeps validation errors per
 * element, checks each error code against the catalogue, and can write the errors to an error
 * shape file and read them back.
 */
namespace LORVETEC.Catalog.GeoModel
{
	using System;
	using System.Windows.Forms;
	using System.Data;
	using System.Collections;
	using System.Text;
	using System.IO;
	using System.Xml;
	using Microsoft.Win32;
	using System.Reflection;
	using System.ComponentModel;

	/// <summary>
	/// Holds one loaded catalogue at a time. Close empties every table, so the same instance can be
	/// opened again. As a property page factory it returns a single page bound to this instance.
	/// </summary>
	public class cEcfConfiguration : LORVETEC.Graphics.GeomEngine.IPropertyPageFactory, IDisposable
	{
		/// <summary>
		/// Runs once, before the first instance or static member is used, so the resource helper is
		/// initialised before any GetString call in this class.
		/// </summary>
		static cEcfConfiguration()
		{
			LORVETEC.Data.ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
		}

		/// <summary>
		/// Running checksum. It starts at 123, and each version-0 feature line adds to it or
		/// subtracts from it while it is parsed. Close puts it back to 123. Serialize(TextReader)
		/// compares it with the value read from the file.
		/// </summary>
		private double					m_dMagicNumber = 123;
		/// <summary>
		/// Features keyed by their int id. The field is null while closed, and IsOpen needs at
		/// least one entry.
		/// </summary>
		private _cFeatures				m_oFeatures;
		/// <summary>
		/// Programs keyed by their upper-cased key name. The field is null while closed, and IsOpen
		/// needs at least one entry.
		/// </summary>
		private _cPrograms				m_oPrograms;
		/// <summary>
		/// Column layout of the feature lines. It is 0 when the header lacks the ECF_RS_ prefix and
		/// otherwise holds the number after that prefix. cFeature's constructor and
		/// GetFeature(element) branch on it.
		/// </summary>
		private int						m_iVersion;
		/// <summary>
		/// Expected checksum, taken from a body line that starts with '|'. It stays 0 when the file
		/// has no such line, and 0 turns the check off.
		/// </summary>
		private double					m_dMagicNumberECF;
		/// <summary>
		/// Taken from an "escala=" line as an integer and exposed through Scale.
		/// </summary>
		private double					m_dScale;
		/// <summary>
		/// Id-to-name tables filled by cFeature's constructor through AddTheme, AddGroup, AddObject
		/// and AddTableName. The first name seen for an id is kept. Append merges another
		/// instance's tables into these.
		/// </summary>
		protected System.Collections.Hashtable	m_oThemes = new Hashtable(128);
		protected System.Collections.Hashtable	m_oGroups = new Hashtable(128);
		protected System.Collections.Hashtable	m_oObjects = new Hashtable(128);
		protected System.Collections.Hashtable	m_oTableNames = new Hashtable(128);
		/// <summary>
		/// Path of the first loaded source, followed by ";name" for each appended source. It is
		/// "__memory__" after Open(version, lines) and empty when closed.
		/// </summary>
		protected string				m_sEcfSourceName;
		private string					m_sColorPaletteFile = string.Empty;
		/// <summary>
		/// Holds 256 packed colours when ColorPaletteFile names an existing file, and null
		/// otherwise. NormalizeProperties reads it to fill "rgbcolor".
		/// </summary>
		private int[]					m_pColorPalette;
		/// <summary>
		/// Created once per instance. Close clears it but does not replace it, so event
		/// subscriptions on it survive reopening.
		/// </summary>
		private cErrorsHandler			m_oErrorsHandler = new cErrorsHandler();

		public cEcfConfiguration()
		{
		}

		/// <summary>
		/// The result of Open is discarded here, so callers must check IsOpen to know whether
		/// anything was loaded.
		/// </summary>
		public cEcfConfiguration(string sEcfSourceName)
		{
			this.Open(sEcfSourceName);
		}

		/// <summary>
		/// The chained constructor opens the catalogue first, and only then is the palette loaded.
		/// The palette does not depend on the catalogue.
		/// </summary>
		public cEcfConfiguration(string sEcfSourceName, string sColorPaletteFile):this(sEcfSourceName)
		{
			this.ColorPaletteFile = sColorPaletteFile;
		}

		/// <summary>
		/// The names are joined with ';' by Open(string[]), so the first becomes the base catalogue
		/// and the rest are appended.
		/// </summary>
		public cEcfConfiguration(string[] pEcfSourceNames)
		{
			this.Open(pEcfSourceNames);
		}

		public cEcfConfiguration(string[] pEcfSourceNames, string sColorPaletteFile):this(pEcfSourceNames)
		{
			this.ColorPaletteFile = sColorPaletteFile;
		}

		/// <summary>
		/// Only empties the catalogue through Close. The palette and the errors handler remain, and
		/// Open can be called again afterwards.
		/// </summary>
		public void Dispose()
		{
			this.Close();
		}

		public double Scale
		{
			get{return m_dScale;}
		}

		/// <summary>
		/// Never returns null, so callers can format or compare it directly.
		/// </summary>
		public string SourceName
		{
			get
			{
				if(m_sEcfSourceName == null)
					return string.Empty;
				return m_sEcfSourceName;
			}
		}

		/// <summary>
		/// Closes the current catalogue and then loads one source, chosen by its extension. A
		/// ';'-separated list loads its first name and appends the others in the finally block. The
		/// return value reports IsOpen right after the first name is loaded, before the others are
		/// appended.
		/// </summary>
		public bool Open(string sEcfSourceName)
		{
			this.Close();

			string[] pEcfMultipleSourceNames = null;
			// Splits a list into the first name and the rest. For example, "a.ecf;b.ecf;c.ecf"
			// loads "a.ecf" and later appends "b.ecf" and "c.ecf". A trailing ';' gives an empty
			// name, which fails File.Exists inside Append and is not merged.
			if(sEcfSourceName.IndexOf(';') != -1)
			{
				string[] pTmpStrings = sEcfSourceName.Split(new char[]{';'});
				int iTmp, iTmpsCount = pTmpStrings.GetLength(0);
				if(pTmpStrings != null && iTmpsCount > 0)
				{
					sEcfSourceName = pTmpStrings[0];
					pEcfMultipleSourceNames = new string[iTmpsCount - 1];
					for(iTmp = 1; iTmp < iTmpsCount; iTmp++)
						pEcfMultipleSourceNames[iTmp - 1] = pTmpStrings[iTmp];
				}
			}
            		
			// Returning here still runs the finally block. Append on a closed instance falls back
			// to Open, so the first later name that loads becomes the base catalogue.
			if(!File.Exists(sEcfSourceName))
				return false;

			string sExt = Path.GetExtension(sEcfSourceName).ToLower();
			// The current cursor is saved so the finally block can restore it on every exit path,
			// including exceptions thrown by the parsers.
			Cursor oCursor = Cursor.Current;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// The text catalogue must be parsed before its companion file: SerializeEx only
				// adds classes to features already in m_oFeatures. The companion name is the same
				// path with "x" appended, so "cat.ecf" pairs with "cat.ecfx".
				if(sExt.Equals(".ecf") == true)
				{
					TextReader oReader = new StreamReader(sEcfSourceName, System.Text.Encoding.UTF7);
					this.Serialize(oReader);
					string sExtSourceName = sEcfSourceName + "x";
					if(File.Exists(sExtSourceName) == true)
					{
						XmlTextReader oXreader = new XmlTextReader(sExtSourceName);
						this.SerializeEx(oXreader);
						oXreader.Close();
						oXreader = null;
					}
					oReader.Close();
					oReader = null;
					// IsOpen needs a non-empty source name, so the name is stored before returning
					// IsOpen.
					m_sEcfSourceName = sEcfSourceName;
					return this.IsOpen();
				}
				if(sExt.Equals(".xml") == true)
				{
					XmlTextReader oXreader = new XmlTextReader(sEcfSourceName);
					this.Serialize(oXreader);
					oXreader.Close();
					oXreader = null;
					m_sEcfSourceName = sEcfSourceName;
					return this.IsOpen();
				}
				if(sExt.Equals(".mdb") == true)
				{
					string sConnection = string.Format("PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE={0};", sEcfSourceName);
					IDbConnection oConnection = LORVETEC.Data.AdoHelper.OpenConnection(sConnection);
					this.Serialize(oConnection);
					oConnection.Close();
					oConnection.Dispose();
					oConnection = null;
					m_sEcfSourceName = sEcfSourceName;
					return this.IsOpen();
				}
				// Any other extension returns false with nothing loaded, although the listed names
				// are still appended in the finally block.
				return false;
			}
			finally
			{
				// Runs even when the first source failed or a parser threw. Each name goes through
				// Append, which merges into an open catalogue or opens a closed one.
				if(pEcfMultipleSourceNames != null && pEcfMultipleSourceNames.GetLength(0) > 0)
					foreach(string sValue in pEcfMultipleSourceNames)
						this.Append(sValue);
				Cursor.Current = oCursor;
			}
		}

		/// <summary>
		/// Joins the names into one ';'-separated string for Open(string). For example,
		/// {"a.ecf","b.ecf"} gives "a.ecf;b.ecf", and a leading empty entry is dropped because
		/// nothing precedes the next name.
		/// </summary>
		public bool Open(string[] pEcfSourceNames)
		{
			string sEcfSourceName = string.Empty;
			foreach(string sValue in pEcfSourceNames)
				sEcfSourceName += sEcfSourceName.Length <= 0 ? sValue : ";" + sValue;
			return this.Open(sEcfSourceName);
		}

		/// <summary>
		/// Builds a catalogue from lines in memory that follow the given column layout. There is no
		/// header line, and only the template program is created. A negative version or a null
		/// array returns false after the catalogue has already been closed.
		/// </summary>
		public bool Open(int eEcfVersion, string[] pEcfFilelines)
		{
			this.Close();
			if(eEcfVersion < 0 || pEcfFilelines == null)
				return false;
			this.Serialize(eEcfVersion, pEcfFilelines);
			m_sEcfSourceName = "__memory__";
			return this.IsOpen();
		}

		/// <summary>
		/// Nulls the feature and program tables, which makes IsOpen false. The other tables are
		/// cleared but kept. The layout version, both checksum values and the source name are
		/// reset. The palette file, palette and scale are left as they are.
		/// </summary>
		public void Close()
		{
			if(m_oFeatures != null)
			{
				m_oFeatures.Clear();
				m_oFeatures = null;
			}
			if(m_oPrograms != null)
			{
				m_oPrograms.Clear();
				m_oPrograms = null;
			}
			if(m_oThemes != null)
				m_oThemes.Clear();
			if(m_oGroups != null)
				m_oGroups.Clear();
			if(m_oObjects != null)
				m_oObjects.Clear();
			if(m_oTableNames != null)
				m_oTableNames.Clear();
			if(m_oErrorsHandler != null)
				m_oErrorsHandler.Clear();

			m_iVersion = 0;
			m_dMagicNumber = 123;
			m_dMagicNumberECF = 0;
			m_sEcfSourceName = string.Empty;
		}

		/// <summary>
		/// All three conditions are needed. A source with only a header and no feature lines
		/// therefore never counts as open, even though an ECF_RS_ header always adds the template
		/// program.
		/// </summary>
		public bool IsOpen()
		{
			return m_sEcfSourceName != null && m_sEcfSourceName.Length > 0 
					&& m_oPrograms != null && m_oPrograms.Count > 0
					&& m_oFeatures != null && m_oFeatures.Count > 0;
		}

		/// <summary>
		/// On an open catalogue, loads the other source into a temporary instance and merges its
		/// six tables into this one. Entries already present keep this catalogue's version. On a
		/// closed catalogue this is just Open, which also splits ';' lists. The merge returns false
		/// when the other source cannot be opened.
		/// </summary>
		public bool Append(string sEcfSourceName)
		{
			if(this.IsOpen() == true)
			{
				cEcfConfiguration oEcfNewConfiguration = new cEcfConfiguration(sEcfSourceName);
				if(oEcfNewConfiguration.IsOpen() == false)
					return false;
			    //
				// Groups
				// Themes
				// Features
				// Programs
                // TableNames
				// 
				int type;
				IDictionaryEnumerator oEnumerator;
				// The six passes are independent, so their order does not matter. Each pass copies
				// only the keys that are missing here. For programs, pass 4, a key in both also
				// merges the per-feature codes.
				for(type = 0; type < 6; ++type)
				{
					Hashtable pAppendableHtb = null;
					Hashtable pDestinyHtb = null;
					switch(type)
					{
						case 0:	pAppendableHtb = oEcfNewConfiguration.m_oGroups; pDestinyHtb = this.m_oGroups; break;
						case 1:	pAppendableHtb = oEcfNewConfiguration.m_oThemes; pDestinyHtb = this.m_oThemes; break;
						case 2:	pAppendableHtb = oEcfNewConfiguration.m_oObjects; pDestinyHtb = this.m_oObjects; break;
						case 3:	pAppendableHtb = oEcfNewConfiguration.m_oFeatures; pDestinyHtb = this.m_oFeatures; break;
						case 4:	pAppendableHtb = oEcfNewConfiguration.m_oPrograms; pDestinyHtb = this.m_oPrograms; break;
						case 5:	pAppendableHtb = oEcfNewConfiguration.m_oTableNames; pDestinyHtb = this.m_oTableNames; break;
					}

					oEnumerator = pAppendableHtb.GetEnumerator();
					while(oEnumerator.MoveNext() == true)
						if(pDestinyHtb.ContainsKey(oEnumerator.Key) == false)
							pDestinyHtb.Add(oEnumerator.Key, oEnumerator.Value);
						else if(type == 4)
							// A program both define keeps this definition and takes the codes of
							// the new catalogue's features, which the new program holds.
							((cProgram)pDestinyHtb[oEnumerator.Key]).AddProgramCodes((cProgram)oEnumerator.Value);
				}
				// Records the merged source, so "a.ecf" becomes "a.ecf;b.ecf". Passing SourceName
				// back to Open reloads both sources.
				m_sEcfSourceName += ";" + sEcfSourceName;
				// Disposing clears only the temporary instance's own hashtables. This catalogue's
				// tables hold their own references to the moved entries, so the entries stay.
				oEcfNewConfiguration.Dispose();
				return true;
			}
			return this.Open(sEcfSourceName);
		}

		/// <summary>
		/// The program is looked up case-insensitively through the _cPrograms indexer. Returns null
		/// when the catalogue is closed, the program is unknown or the program has no code for the
		/// feature. A code is an Integer property named "Code".
		/// </summary>
		public LORVETEC.Graphics.GeomEngine.cProperty GetProgramCode(string sProgramName, int IdFeature)
		{
			if(this.IsOpen() == false)
				return null;
			cProgram oEcfProgram = m_oPrograms[sProgramName];
			if(oEcfProgram == null)
				return null;
			return oEcfProgram.GetProgramCode(IdFeature);
		}

		public LORVETEC.Graphics.GeomEngine.cProperty GetProgramCode(string sProgramName, cFeature oFeature)
		{
			return this.GetProgramCode(sProgramName, oFeature.id);
		}

		/// <summary>
		/// Returns null when the catalogue is closed or no feature has the id. The typed indexer
		/// returns null for a missing key.
		/// </summary>
		public cFeature GetFeature(int IdFeature)
		{
			if(this.IsOpen() == false)
				return null;
			return m_oFeatures[IdFeature];
		}

		/// <summary>
		/// Scans every feature and records, for each GIS type letter B, R and C, the id of a
		/// feature carrying this IDCR. -9999 marks a type that was not found. If several features
		/// share a type, the last one in hashtable order wins. For example, feature 10 (IDCR 5,
		/// "B") and feature 11 (IDCR 5, "C") give B=10, C=11 and R=-9999, and the method returns
		/// true.
		/// </summary>
		public bool GetFeatureByIDCR(int IDCR, out int pIdFeatureR, out int pIdFeatureC, out int pIdFeatureB)
		{
			pIdFeatureR = pIdFeatureC = pIdFeatureB = -9999;
			if(this.IsOpen() == false)
				return false;

			foreach(cFeature oEcfFeature in m_oFeatures.Values)
				if(oEcfFeature.IDCR == IDCR)
				{
					if(oEcfFeature.m_sTypeGIS == "B")
						pIdFeatureB = oEcfFeature.id;
					else if(oEcfFeature.m_sTypeGIS == "R")
						pIdFeatureR = oEcfFeature.id;
					else if(oEcfFeature.m_sTypeGIS == "C")
						pIdFeatureC = oEcfFeature.id;
				}
			return pIdFeatureR != -9999 || pIdFeatureC != -9999 || pIdFeatureB != -9999;
		}

		/// <summary>
		/// Also lists every feature whose composer list contains the IDCR. When there is none, the
		/// array holds only the B id, which may be -9999. On failure the array is null.
		/// </summary>
		public bool GetFeatureByIDCR(int IDCR, out int pIdFeatureR, out int pIdFeatureC, out int pIdFeatureB, out int[] pIdFeatureBComposers)
		{
			if(this.GetFeatureByIDCR(IDCR, out pIdFeatureR, out pIdFeatureC, out pIdFeatureB))
			{
				System.Collections.ArrayList oFeatureIDs = new System.Collections.ArrayList();
				foreach(cFeature oEcfFeature in m_oFeatures.Values)
					if(oEcfFeature.m_oCompComplexID.IndexOf(IDCR) != -1)
						oFeatureIDs.Add(oEcfFeature.id);

				pIdFeatureBComposers = oFeatureIDs.Count <= 0 ? new int[]{pIdFeatureB} : (int[])oFeatureIDs.ToArray(typeof(int));
				return true;
			}
			pIdFeatureBComposers = null;
			return false;
		}
		
		/// <summary>
		/// Collects the elements that belong to the B or C feature of an IDCR, either directly by
		/// idFeature or through feature ids decoded from their "attributes" property. The R feature
		/// is not used. An unknown IDCR gives an empty collection.
		/// </summary>
		public LORVETEC.Graphics.GeomEngine.cElements GetElementsByIDCR(int IDCR, LORVETEC.Graphics.GeomEngine.cElements oElements)
		{
			LORVETEC.Graphics.GeomEngine.cElements oFoundElements = new LORVETEC.Graphics.GeomEngine.cElements();
			int iFeatureR, iFeatureC, iFeatureB;
			if(this.GetFeatureByIDCR(IDCR, out iFeatureR, out iFeatureC, out iFeatureB))
			{
				LORVETEC.Graphics.GeomEngine.cProperty oEcfAttrs = null;
				foreach(LORVETEC.Graphics.GeomEngine.cElement oElement in oElements)
				{
					// The direct feature test comes first, and the attribute loop breaks on its
					// first match, so an element is added at most once.
					if(oElement.idFeature == iFeatureB || oElement.idFeature == iFeatureC)
						oFoundElements.Add(oElement);
					else if((oEcfAttrs = oElement.GetProperty("attributes")) != null)
						foreach(int idFeature in GetFeaturesFromAttributes((int[])oEcfAttrs.Value))
							if(idFeature == iFeatureB || idFeature == iFeatureC)
							{
								oFoundElements.Add(oElement);
								break;
							}
				}
			}
			return oFoundElements;
		}

		/// <summary>
		/// Sorts matching elements into line elements (B feature, and B composers when bUseIdcomp)
		/// and text elements (C feature). Decoded attributes are tried last when bUseAttributes is
		/// set. Both outputs are always new collections, so callers get empty ones when the IDCR
		/// has no feature and the method returns false.
		/// </summary>
		public bool GetElementsByIDCR(int IDCR, LORVETEC.Graphics.GeomEngine.cElements oElements, bool bUseIdcomp, bool bUseAttributes, out LORVETEC.Graphics.GeomEngine.cElements oLnsElements, out LORVETEC.Graphics.GeomEngine.cElements oTxtElements, out int iFeatureR)
		{
			oLnsElements = new LORVETEC.Graphics.GeomEngine.cElements();
			oTxtElements = new LORVETEC.Graphics.GeomEngine.cElements();
			int iFeatureC, iFeatureB;
			iFeatureR = 0;

			int[] pIdFeatureBComposers;
			if(this.GetFeatureByIDCR(IDCR, out iFeatureR, out iFeatureC, out iFeatureB, out pIdFeatureBComposers))
			{
				LORVETEC.Graphics.GeomEngine.cProperty oEcfAttrs = null;
				foreach(LORVETEC.Graphics.GeomEngine.cElement oElement in oElements)
				{
					// The first test that matches decides the list, in this order: B id, C id,
					// composer, attributes. An element whose id is both B and a composer goes to
					// the lines once.
					if(oElement.idFeature == iFeatureB)
						oLnsElements.Add(oElement);
					else if(oElement.idFeature == iFeatureC)
						oTxtElements.Add(oElement);
					else if(bUseIdcomp == true && cFeature.MatchsFeature(oElement.idFeature, pIdFeatureBComposers) == true)
						oLnsElements.Add(oElement);
					else if(bUseAttributes == true)
					{
						int idFeature;
						if((oEcfAttrs = oElement.GetProperty("attributes")) != null)
							foreach(int tmpidFeature in GetFeaturesFromAttributes((int[])oEcfAttrs.Value))
							{
								idFeature = tmpidFeature;
								if(idFeature == iFeatureB)
								{
									oLnsElements.Add(oElement);
									break;
								}
								else if(idFeature == iFeatureC)
								{
									oTxtElements.Add(oElement);
									break;
								}
							}
					}
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Same as the overload above, with the R feature id dropped.
		/// </summary>
		public bool GetElementsByIDCR(int IDCR, LORVETEC.Graphics.GeomEngine.cElements oElements, bool bUseIdcomp, bool bUseAttributes, out LORVETEC.Graphics.GeomEngine.cElements oLnsElements, out LORVETEC.Graphics.GeomEngine.cElements oTxtElements)
		{
			int iFeatureR;
			return this.GetElementsByIDCR(IDCR, oElements, bUseIdcomp, bUseAttributes, out oLnsElements, out oTxtElements, out iFeatureR);
		}

		/// <summary>
		/// Matches an element's symbology against every feature and returns the first match in
		/// hashtable order. When several features overlap, which one wins is not defined. Lines and
		/// polygons use the basic test. Shapes use the cell test, the text test or the basic test
		/// according to their state flags. Any other geometry type gives null. The element must
		/// carry color, style and weight properties, because their values are cast without a null
		/// check.
		/// </summary>
		private cFeature GetFeatureMS(LORVETEC.Graphics.GeomEngine.cElement oElement, string sOptionalLayer)
		{
			// An element with a layer and no level (a DXF one) takes level -1, in no level set.
			LORVETEC.Graphics.GeomEngine.cProperty oEcfLevel = oElement.GetProperty("level") ?? new LORVETEC.Graphics.GeomEngine.cProperty("level", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer, -1);
			LORVETEC.Graphics.GeomEngine.cProperty oEcfColor = oElement.GetProperty("color");
			LORVETEC.Graphics.GeomEngine.cProperty oEcfStyle = oElement.GetProperty("style");
			LORVETEC.Graphics.GeomEngine.cProperty oEcfWeight = oElement.GetProperty("weight");

			switch(oElement.Type)
			{
				case LORVETEC.Graphics.GeomEngine.eGeometryTypes.LineString:
				case LORVETEC.Graphics.GeomEngine.eGeometryTypes.Polygon:
					foreach(cFeature oEcfSymbolFeature in m_oFeatures.Values)
						if(oEcfSymbolFeature.IsValidSymbologyMS(oElement, sOptionalLayer, (int)oEcfLevel.Value, (int)oEcfColor.Value, (int)oEcfStyle.Value, (int)oEcfWeight.Value))
							return oEcfSymbolFeature;
					break;
				case LORVETEC.Graphics.GeomEngine.eGeometryTypes.Shape:
					// The cell flag is tested before the text flag, so an element with both flags
					// is matched as a cell.
					if((oElement.State & LORVETEC.Graphics.GeomEngine.eGeometryStates.SymbologyAsCell) != 0)
					{
						LORVETEC.Graphics.GeomEngine.cProperty oEcfCell = oElement.GetProperty("symbol");
						foreach(cFeature oEcfSymbolFeature in m_oFeatures.Values)
							if(oEcfSymbolFeature.IsValidCellSymbologyMS(sOptionalLayer, oEcfCell.Value.ToString()))
								return oEcfSymbolFeature;
					}
					else if((oElement.State & LORVETEC.Graphics.GeomEngine.eGeometryStates.SymbologyAsText) != 0)
					{
						// Text matching also needs height, idfont and justification properties,
						// which the element must carry.
						LORVETEC.Graphics.GeomEngine.cProperty oEcfHeight = oElement.GetProperty("height");
						LORVETEC.Graphics.GeomEngine.cProperty oEcfIdFont = oElement.GetProperty("idfont");
						LORVETEC.Graphics.GeomEngine.cProperty oEcfJust = oElement.GetProperty("justification");
						foreach(cFeature oEcfSymbolFeature in m_oFeatures.Values)
							if(oEcfSymbolFeature.IsValidTextSymbologyMS(sOptionalLayer, (int)oEcfLevel.Value, (int)oEcfColor.Value, (int)oEcfStyle.Value, (int)oEcfWeight.Value, (double)oEcfHeight.Value, (int)oEcfIdFont.Value, (int)oEcfJust.Value))
								return oEcfSymbolFeature;
                        
					}
					else
					{
						foreach(cFeature oEcfSymbolFeature in m_oFeatures.Values)
							if(oEcfSymbolFeature.IsValidSymbologyMS(oElement, sOptionalLayer, (int)oEcfLevel.Value, (int)oEcfColor.Value, (int)oEcfStyle.Value, (int)oEcfWeight.Value))
								return oEcfSymbolFeature;
					}
					break;
				default:return null;
			}
			return null;
		}

		/// <summary>
		/// Resolves an element's feature in this order: symbology by level, symbology by layer, a
		/// feature class matching the owner file's table name, and finally the element's stored
		/// idFeature. The stored id is used only when m_iVersion is 0 or above 2. When a feature is
		/// found, its id is written back into the element and the element may get a name.
		/// </summary>
		public cFeature GetFeature(LORVETEC.Graphics.GeomEngine.cElement oElement, LORVETEC.Graphics.GeomEngine.cGisFile oOwnerFile)
		{
			if(this.IsOpen() == false)
				return null;

			cFeature pEcfFeature = null;
			if(oElement.pProperties != null)
			{
				LORVETEC.Graphics.GeomEngine.cProperty oEcfProp;

				if((oEcfProp = oElement.GetProperty("level")) != null)
					pEcfFeature = this.GetFeatureMS(oElement, null);
				// Runs only when the level attempt failed. The first attempt passes no layer, so
				// an element with both level and layer gets its layer considered only here.
				if(pEcfFeature == null && (oEcfProp = oElement.GetProperty("layer")) != null)
					pEcfFeature = this.GetFeatureMS(oElement, oEcfProp.Value.ToString());
				// The owner file must be open because its recordset supplies the table name, which
				// is compared with class names by GetFeature(string).
				if(pEcfFeature == null && oOwnerFile != null && oOwnerFile.IsOpen() == true)
					pEcfFeature = this.GetFeature(oOwnerFile.Recordset.GetTableName());
			}

			// For versions 1 and 2, feature ids are line positions set in cFeature's constructor.
			// The stored id is then neither used for lookup nor overwritten below.
			if(pEcfFeature == null && oElement.idFeature != -9999)
				if(m_iVersion == 0 || m_iVersion > 2)
					pEcfFeature = this.GetFeature(oElement.idFeature);

			if(pEcfFeature != null) 
			{
				if(pEcfFeature.id != oElement.idFeature) 
				{
					if(m_iVersion == 0 || m_iVersion > 2) 
					{
						// Keeps the element's idFeature and its "feature" property in step with
						// the matched feature, when the element has that property.
						oElement.idFeature = pEcfFeature.id;
						LORVETEC.Graphics.GeomEngine.cProperty oFeature = oElement.GetProperty("feature");
						if(oFeature != null) 
							oFeature.Value = pEcfFeature.id;
					}
				}
				if(oElement.Name == null && pEcfFeature.FeatureClasses != null) 
				{
					// Constructed class arrays always have at least one entry, so index 0 exists
					// whenever the array is non-null.
					oElement.Name = pEcfFeature.FeatureClasses[0];
				}
			}
			return pEcfFeature;
		}

		public cFeature GetFeature(LORVETEC.Graphics.GeomEngine.cElement oElement)
		{
			return this.GetFeature(oElement, null);
		}

		/// <summary>
		/// Returns the first feature, in hashtable order, with a class equal to the name after both
		/// are normalised and compared ignoring case. For example, "Línea Eléctrica" matches a
		/// class "linea_electrica". Unlike the id lookup, this does not check IsOpen, so it needs
		/// m_oFeatures set and a non-null name.
		/// </summary>
		public cFeature GetFeature(string sFeatureClass)
		{
			sFeatureClass = GetNormalizedString(sFeatureClass);
			foreach(cFeature pEcfFeature in m_oFeatures.Values)
				if(pEcfFeature.m_pFeatureClasses != null)
					foreach(string sTmp in pEcfFeature.m_pFeatureClasses)
						if(string.Compare(sFeatureClass, GetNormalizedString(sTmp), true) == 0)
							return pEcfFeature;
			return null;
		}

		/// <summary>
		/// Scans an int array for records that yield feature ids. A record starts at a word with
		/// bit 4096 set, followed by one of five listed values and then 0xf81. Its id is (low 16
		/// bits of word+5) * 65536 + word+4, and it is kept only when word+3 equals 2. For example,
		/// word+4 = 5 and word+5 = 1 give 65541. Every other position advances by one.
		/// </summary>
		public static int[] GetFeaturesFromAttributes(int[] pAttributes)
		{
			System.Collections.ArrayList pFeatures = new System.Collections.ArrayList();

			int iAttr, iAttrsCount;
			for(iAttr = 0, iAttrsCount = pAttributes == null ? 0 : pAttributes.GetLength(0); iAttr < iAttrsCount; iAttr++)
			{
				// The scan stops once fewer than six entries remain from iAttr, since a record
				// reads up to iAttr+5. A null array gives an empty result.
				if(iAttr + 5 >= pAttributes.GetLength(0))
					break;
				if((pAttributes[iAttr] & 4096) != 0)
				{
					if(pAttributes[iAttr + 1] == 24721 
						|| pAttributes[iAttr + 1] == 6513 
						|| pAttributes[iAttr + 1] == 14664 
						|| pAttributes[iAttr + 1] == 29171 
						|| pAttributes[iAttr + 1] == 24162)
						if(pAttributes[iAttr + 2] == 0xf81)
						{
							int idTmp = pAttributes[iAttr + 5] & 0xffff;
							idTmp = idTmp * 65536 + pAttributes[iAttr + 4];
							if(pAttributes[iAttr + 3] == 2)
								pFeatures.Add(idTmp);
							// Together with the loop increment, this moves the scan 8 words past a
							// recognised record start, whether or not its id was kept.
							iAttr += 7;
						}
				}
			}
			return (int[])pFeatures.ToArray(typeof(int));
		}

		/// <summary>
		/// When the recordset, or the linked geo-database info, has a "Feature" field, returns its
		/// distinct values as ints. Otherwise returns the one feature whose class matches the table
		/// name. Returns null for a null recordset and an empty array when nothing is found. The ||
		/// and &amp;&amp; bind as A || (B &amp;&amp; C).
		/// </summary>
		public int[] AvailableFeatures(LORVETEC.Graphics.GeomEngine.IGisRecordset oRecordset, LORVETEC.Graphics.GeomEngine.cRelGeoDBInfo oGeoLkInfo)
		{
			if(oRecordset == null)
				return null;

			int iTmp, iTmps;
			if(oRecordset.GetTableDef()["Feature"] != null || oGeoLkInfo != null && oGeoLkInfo.GetTableDef()["Feature"] != null)
			{
				ArrayList pFeatures = oRecordset.GetDistinctFieldValues("Feature", oGeoLkInfo);
				if(pFeatures != null && pFeatures.Count > 0)
				{
					int[] aFeatures = new int[pFeatures.Count];
					for(iTmp = 0, iTmps = pFeatures.Count; iTmp < iTmps; iTmp++)
						aFeatures[iTmp] = Convert.ToInt32(pFeatures[iTmp]);
					return aFeatures;
				}
				return new int[0];
			}
			else
			{
				cFeature oCfgFeature = this.GetFeature(oRecordset.GetTableName());
				if(oCfgFeature == null)
					return new int[0];
				
				return new int[]{oCfgFeature.id};
			}
		}

		/// <summary>
		/// Collects the distinct idFeature values of the records. For example, ids 3, 3 and 7 give
		/// {3, 7}, in hashtable order rather than record order. Returns null for a null recordset
		/// and an empty array for an empty one.
		/// </summary>
		public static int[] AvailableFeatures(LORVETEC.Graphics.GeomEngine.IMemRecordset oRecordset)
		{
			if(oRecordset == null)
				return null;

			int iTmp, iTmps = oRecordset.GetRecordCount();
			if(iTmps > 0)
			{
				int iFeature;
				LORVETEC.Graphics.GeomEngine.cElement oElement;
				Hashtable pFeatures = new Hashtable(iTmps);
				for(iTmp = 0; iTmp < iTmps; iTmp++)
				{
					oElement = oRecordset.GetElement(iTmp);
					iFeature = oElement.idFeature;
					if(pFeatures.ContainsKey(iFeature) == false)
						pFeatures.Add(iFeature, iFeature);
				}
				iTmp = 0;
				int[] aFeatures = new int[pFeatures.Count];
				foreach(int iTmppFeature in pFeatures.Values)
					aFeatures[iTmp++] = iTmppFeature;
				return aFeatures;
			}
			else
				return new int[0];
		}

		public int[] AvailableFeatures(LORVETEC.Graphics.GeomEngine.IGisRecordset oRecordset)
		{
			if(oRecordset == null)
				return null;
			return this.AvailableFeatures(oRecordset, null);
		}

		/// <summary>
		/// Wraps the elements in a memory recordset so the static scan above can be reused.
		/// </summary>
		public int[] AvailableFeatures(LORVETEC.Graphics.GeomEngine.cElements oElements)
		{
			if(oElements == null)
				return null;
			return AvailableFeatures(new LORVETEC.Graphics.GeomEngine.IMemRecordset(oElements, true, (LORVETEC.Graphics.GeomEngine.cFieldsDef)null));
		}

		public int[] AvailableFeatures(LORVETEC.Graphics.GeomEngine.cGisFile oGisFile, LORVETEC.Graphics.GeomEngine.cRelGeoDBInfo oGeoLkInfo)
		{
			if(oGisFile == null || oGisFile.IsOpen() == false)
				return null;
			return this.AvailableFeatures(oGisFile.Recordset, oGeoLkInfo);
		}

		/// <summary>
		/// Uses the file's own geo-database link info, unlike the overload that takes it as a
		/// parameter.
		/// </summary>
		public int[] AvailableFeatures(LORVETEC.Graphics.GeomEngine.cGisFile oGisFile)
		{
			if(oGisFile == null || oGisFile.IsOpen() == false)
				return null;
			return this.AvailableFeatures(oGisFile.Recordset, oGisFile.RelGeoDBInfo);
		}
		
		/// <summary>
		/// Returns the distinct IDCRs above zero, in hashtable order. A feature with IDCR 0 or
		/// below has none. Returns null when the catalogue is closed.
		/// </summary>
		public int[] AvailableIDCRs()
		{
			if(m_oFeatures != null)
			{
				Hashtable pFeatures = new Hashtable();
				foreach(cFeature oEcfFeature in m_oFeatures.Values)
					if(oEcfFeature.IDCR > 0 && pFeatures.ContainsKey(oEcfFeature.IDCR) == false)
						pFeatures.Add(oEcfFeature.IDCR, oEcfFeature);
				int iTmp = 0;
				int[] aFeatures = new int[pFeatures.Count];
				foreach(int iTmpIDCR in pFeatures.Keys)
					aFeatures[iTmp++] = iTmpIDCR;
				pFeatures.Clear();
				return aFeatures;
			}
			return null;
		}

		/// <summary>
		/// Copies all loaded features into an array in hashtable order. Returns null when the
		/// catalogue is closed.
		/// </summary>
		public cFeature[] AvailableEcfFeatures()
		{
			if(m_oFeatures != null)
			{
				ArrayList pEcfFeatures = new ArrayList();
				foreach(cFeature oEcfFeature in m_oFeatures.Values)
					pEcfFeatures.Add(oEcfFeature);
				return (cFeature[])pEcfFeatures.ToArray(typeof(cFeature));
			}
			return null;
		}

		/// <summary>
		/// Feature lines repeat the same theme id, so only the first name for each id is stored and
		/// later names are ignored. The group, object and table name helpers below follow the same
		/// rule.
		/// </summary>
		private void AddTheme(int IdTheme, string sThemeName)
		{
			if(m_oThemes.ContainsKey(IdTheme) == false)
				m_oThemes.Add(IdTheme, sThemeName);
		}

		private void AddGroup(int IdGroup, string sGroupName)
		{
			if(m_oGroups.ContainsKey(IdGroup) == false)
				m_oGroups.Add(IdGroup, sGroupName);
		}

		private void AddObject(int IdObject, string sObjectName)
		{
			if(m_oObjects.ContainsKey(IdObject) == false)
				m_oObjects.Add(IdObject, sObjectName);
		}

		private void AddTableName(int IdTable, string sTableName)
		{
			if(m_oTableNames.ContainsKey(IdTable) == false)
				m_oTableNames.Add(IdTable, sTableName);
		}

		/// <summary>
		/// Lowers case, turns spaces into underscores and strips acute accents and the diaeresis
		/// from vowels. Upper-case accented vowels are lowered first and then replaced. Other
		/// letters, such as ñ, stay as they are. For example, "Vía Férrea" becomes "via_ferrea".
		/// </summary>
		private static string GetNormalizedString(string sString)
		{
			sString = sString.ToLower();
			sString = sString.Replace(' ', '_');
			sString = sString.Replace('á', 'a');
			sString = sString.Replace('é', 'e');
			sString = sString.Replace('í', 'i');
			sString = sString.Replace('ó', 'o');
			sString = sString.Replace('ú', 'u');
			sString = sString.Replace('ü', 'u');
			return sString;
		}

		/// <summary>
		/// Reads the companion XML. The root must be ExtensionECF, otherwise the method throws. For
		/// each Feature element, the first FeatureClass child's Name is added to that feature's
		/// classes, unless the feature already has it, compared ignoring case. Features not in the
		/// catalogue are skipped.
		/// </summary>
		protected void SerializeEx(System.Xml.XmlTextReader oXreader)
		{
			// With no resolver, the reader does not fetch external resources such as DTDs or
			// external entities. Whitespace nodes are dropped so the element checks below see only
			// real nodes.
			oXreader.XmlResolver = null;
			oXreader.WhitespaceHandling = WhitespaceHandling.None;
			oXreader.MoveToContent();
			if(oXreader.Name != "ExtensionECF")
				throw new Exception(LORVETEC.Data.ResourceHelper.GetString("EcfHandler.PromptInvalidFormat"));
			while(oXreader.Read())
				if(oXreader.NodeType == XmlNodeType.Element && string.Compare(oXreader.LocalName, "Feature", true) == 0)
				{
					// Convert.ToInt32 of a null string returns 0, so a Feature without IdFeature
					// is applied to feature 0.
					int iFeature = Convert.ToInt32(oXreader.GetAttribute("IdFeature"));
					// Only start tags open a Feature. An empty <Feature/> has no class, and reading on
					// from it would give it the next Feature's class.
					if(oXreader.IsEmptyElement)
						continue;
					// Stops at the first end tag it meets. That tag is the Feature's own only when
					// the children before FeatureClass are empty elements.
					while(oXreader.Read() && oXreader.NodeType != XmlNodeType.EndElement)
					{
						if(string.Compare(oXreader.LocalName, "FeatureClass", true) == 0)
						{
							// An unknown feature id ends the inner loop. The outer loop then reads
							// on past the rest of this Feature, looking only for the next Feature
							// start tag.
							if(m_oFeatures.ContainsKey(iFeature) == false)
								break;
							string sClassName = oXreader.GetAttribute("Name");
							cFeature pFeature = m_oFeatures[iFeature];
                            //
                            // Classes
                            //
							if(pFeature.m_pFeatureClasses != null)
							{
								bool bSkipClassName = false;
								foreach(string sClassTmp in pFeature.m_pFeatureClasses)
									if(string.Compare(sClassTmp, sClassName, true) == 0)
									{
										bSkipClassName = true;
										break;
									}
								if(bSkipClassName == false)
								{
									// The new name is appended at the end, so FeatureClasses[0],
									// which names elements and matches table names, stays the
									// class from the catalogue line.
									ArrayList oTmpClasses = new ArrayList(pFeature.m_pFeatureClasses);
									oTmpClasses.Add(sClassName);
									pFeature.m_pFeatureClasses = (string[])oTmpClasses.ToArray(typeof(string));
								}
							}
							else
								pFeature.m_pFeatureClasses = new string[]{sClassName};
							break;
						}
					}
				}
		}
		/// <summary>
		/// Reads the text catalogue line by line, skipping empty lines and "//" comments. The first
		/// remaining line is the header and sets the layout version and the programs. A later line
		/// is a checksum ('|'), a nivelmarca= setting, a scale or a feature. After reading, a
		/// non-zero checksum that differs from the accumulated one throws.
		/// </summary>
		protected void Serialize(System.IO.TextReader oFreader)
		{
			int iTmp, iTmpsCount, iLine = 0;
			string sLine;
			cProgram[] pPrograms = null;
			while((sLine = oFreader.ReadLine()) != null)
			{
				if(sLine.Length > 0)
				{
					if(sLine.Length < 2 || sLine[0] != '/' || sLine[1] != '/')
					{
						if(iLine == 0)
						{
							m_oFeatures = new _cFeatures();
							m_oPrograms = new _cPrograms();
							ArrayList pTmpPrograms = new ArrayList();
							///
							/// Unificación de la definición de programas en la cabecera del archivo.
							///
							if(string.Compare(sLine.Substring(0, 7), "ECF_RS_", true) == 0)
							{
								m_iVersion = Convert.ToInt32(sLine.Substring(7));
								{ // Asignación del programa predeterminado
									cProgram pEmptyProgram = new cProgram("_TEMPLATE_", "Programa plantilla soporte");
									pTmpPrograms.Add(pEmptyProgram);
									m_oPrograms.Add(pEmptyProgram);
								}
							}
							else
							{
								m_iVersion = 0;
								// A version-0 header lists its programs after the first field that
								// starts with '|'. That field, stripped of the '|', is itself a
								// program, and every later non-empty field not starting with '_'
								// is one too. Fields before the '|' are ignored. For example,
								// "x;|P1*First;P2*Second;_Z" gives programs P1 and P2.
								string[] pLines = sLine.Split(';');
								bool bSkipPrograms = false;
								for(iTmp = 0, iTmpsCount = pLines.GetLength(0); iTmp < iTmpsCount; iTmp++)
								{
									sLine = pLines[iTmp];
									if(sLine.Length == 0)
										continue;
									if(sLine[0] == '|' && bSkipPrograms == false)
									{
										bSkipPrograms = true; 
										sLine = sLine.Substring(1);
									}
									if(bSkipPrograms == true && pLines[iTmp][0] != '_')
									{
										cProgram pTmp = new cProgram(sLine);
										pTmpPrograms.Add(pTmp);
										m_oPrograms.Add(pTmp);
									}
								}
							}
							// The array keeps header order. Version-0 feature lines carry one code
							// column per program position, so cFeature relies on this order.
							pPrograms = new cProgram[pTmpPrograms.Count];
							pTmpPrograms.CopyTo(0, pPrograms, 0, pTmpPrograms.Count);
							pTmpPrograms.Clear();
						}
						else
						{
							if(sLine[0] == '|')
								m_dMagicNumberECF = Convert.ToInt32(sLine.Substring(1));
							else if(sLine.Length > 11 && sLine.Substring(0, 11).ToLower() == "nivelmarca=")
								sLine = sLine.Substring(11);
							else if(sLine.Length > 7 && sLine.Substring(0, 7).ToLower() == "escala=")
								m_dScale = Convert.ToInt32(sLine.Substring(7));
							else
								m_oFeatures.Add(new cFeature(this, pPrograms, sLine, iLine - 1));
						}
						iLine++;
					}
				}
			}
			// Runs after all lines are read, because each feature line changes m_dMagicNumber
			// while it is parsed.
			if(m_dMagicNumberECF != 0 && m_dMagicNumberECF != m_dMagicNumber)
				throw new Exception(LORVETEC.Data.ResourceHelper.GetString("EcfHandler.PromptInvalidMagicNumber"));
		}
		/// <summary>
		/// Treats every non-empty line that does not start with "//" as a feature, using the given
		/// layout and the template program only. The index counts feature lines alone, so comment
		/// lines do not shift it.
		/// </summary>
		protected void Serialize(int eEcfVersion, string[] pEcfFilelines)
		{
			int iEcfFLine = 0;
			m_oFeatures = new _cFeatures();
			m_oPrograms = new _cPrograms();
			cProgram[] pPrograms = new cProgram[]{new cProgram("_TEMPLATE_", "Programa plantilla soporte")};
			this.m_iVersion = eEcfVersion;
			m_oPrograms.Add(pPrograms[0]);
			foreach(string sLine in pEcfFilelines)
				if(sLine.Length > 0)
				{
					if(sLine.Length < 2 || sLine[0] != '/' || sLine[1] != '/')
					{
						m_oFeatures.Add(new cFeature(this, pPrograms, sLine, iEcfFLine));
						iEcfFLine++;
					}
				}
		}
		protected void Serialize(System.Xml.XmlTextReader oXreader)
		{
			throw new Exception("Falta implementar: cEcfConfiguration::Serialize(XmlTextReader)");
		}
		protected void Serialize(System.Data.IDbConnection oConnection)
		{
			throw new Exception("Falta implementar: cEcfConfiguration::Serialize(IDbConnection)");
		}

		/// <summary>
		/// Returns a single page built around this catalogue instance.
		/// </summary>
		public virtual LORVETEC.Graphics.GeomEngine.IPropertyPage[] GetPropertyPages()
		{
			return new LORVETEC.Graphics.GeomEngine.IPropertyPage[]{new cEcfConfigurationPage(this)};
		}

		/// <summary>
		/// A null name is treated as empty, and setting the current name again does nothing. An
		/// existing file is read as 256 RGB byte triplets, and any other name clears the palette.
		/// The file must hold at least 768 bytes, because ReadBytes returns fewer bytes at end of
		/// file and the indexing below would pass the end.
		/// </summary>
		public string ColorPaletteFile 
		{
			get {return m_sColorPaletteFile;}
			set 
            {
				if(value == null)
					value = string.Empty;
				if(m_sColorPaletteFile == value)
					return;
				if(File.Exists(value))
				{
					using(FileStream oStream = new FileStream(value, FileMode.Open, FileAccess.Read))
					{
						using(BinaryReader oBinStream = new BinaryReader(oStream))
						{
							byte[] pColorPalette = oBinStream.ReadBytes(768); // 256 * 3
							this.m_pColorPalette = new int[256];
							// Entry i is built from bytes 3i, 3i+1 and 3i+2. For example, entry 10
							// uses bytes 30 to 32.
							for(int iDesBuff = 0, iSrcBuff = 0; iDesBuff < 256; iDesBuff++, iSrcBuff += 3)
								this.m_pColorPalette[iDesBuff] = System.ClassHelper.ToRGB(pColorPalette[iSrcBuff + 0], pColorPalette[iSrcBuff + 1], pColorPalette[iSrcBuff + 2]);
							oBinStream.Close();
							oStream.Close();
						}
					}
				}
				else
					this.m_pColorPalette = null;
				this.m_sColorPaletteFile = value;
			}
		}

		public int[] ColorPalette 
		{
			get {return m_pColorPalette;}
		}

		/// <summary>
		/// Each read points the handler back at this catalogue. The handler's context is null until
		/// the first read, and AppendError needs it, so callers should reach the handler only
		/// through this property.
		/// </summary>
		public cErrorsHandler ErrorsHandler
		{
			get
			{
				m_oErrorsHandler.m_oEcfContext = this;
				return m_oErrorsHandler;
			}
		}

		#region cEcfConfiguration::cProgram

		/// <summary>
		/// A named program with an optional list of parameter definitions and a table of
		/// per-feature codes. Version-0 feature lines fill the codes, and Append merges them.
		/// </summary>
		public class cProgram
		{
			public string							KeyName;
			public string							Description;
			public LORVETEC.Graphics.GeomEngine.cProperty[]				pParameters;

			/// <summary>
			/// Feature id to "Code" property. The first code stored for an id is kept.
			/// </summary>
			private Hashtable						m_oCodes = new Hashtable(128);

			public cProgram(string sKeyName, string sDescription)
			{
				KeyName		= sKeyName;
				Description = sDescription;
			}

			/// <summary>
			/// Parses a line such as "KEY*Text#1Name#2Count@5". That line gives KeyName "KEY",
			/// Description "Text", a String parameter "Name" and an Integer parameter "Count" with
			/// value 5. The line must contain '*', or pFields[1] is out of range. Empty '#' parts
			/// are skipped.
			/// </summary>
			public cProgram(string sFileLine)
			{
				string[] pFields = sFileLine.Split(new char[]{'*'});
				KeyName = pFields[0];
				Description = pFields[1];

				pFields = Description.Split(new char[]{'#'});
				if(pFields != null && pFields.GetLength(0) > 1)
				{
					Description = pFields[0];
					ArrayList pProperties = null;
					for(int iTmp = 1, iTmps = pFields.GetLength(0); iTmp < iTmps; iTmp++)
						if(pFields[iTmp].Length > 0)
						{
							if(pProperties == null)
								pProperties = new ArrayList();

							pProperties.Add(ToPropertyDef(pFields[iTmp]));
						}
					if(pProperties != null && pProperties.Count > 0)
					{
						pParameters = new LORVETEC.Graphics.GeomEngine.cProperty[pProperties.Count];
						pProperties.CopyTo(0, pParameters, 0, pProperties.Count); 
					}
				}
			}

			/// <summary>
			/// The first character picks the type: 1 for String, 2 for Integer and 4 for Double.
			/// Any other character leaves the property's default type. The rest is the name,
			/// optionally followed by '@' and a default value that cFieldDef converts to that type.
			/// </summary>
			private static LORVETEC.Graphics.GeomEngine.cProperty ToPropertyDef(string sFileLine)
			{
				LORVETEC.Graphics.GeomEngine.cProperty oProperty = new LORVETEC.Graphics.GeomEngine.cProperty();

				oProperty.Name = sFileLine.Substring(1);
				switch(sFileLine[0])
				{
					case '1':oProperty.Type = LORVETEC.Graphics.GeomEngine.ePropertyTypes.String;
						break;
					case '2':oProperty.Type = LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer;
						break;
					case '4':oProperty.Type = LORVETEC.Graphics.GeomEngine.ePropertyTypes.Double;
						break;
				}

				string[] pValues = oProperty.Name.Split(new char[]{'@'});
				if(pValues != null && pValues.GetLength(0) > 1)
				{
					oProperty.Name = pValues[0];
					oProperty.Value = LORVETEC.Graphics.GeomEngine.cFieldDef.ToPropertyValue(oProperty.Type, pValues[1]);
				}

				return oProperty;
			}

			internal void AddProgramCode(int IdFeature, LORVETEC.Graphics.GeomEngine.cProperty oProgramCode)
			{
				if(m_oCodes.ContainsKey(IdFeature) == false)
					m_oCodes.Add(IdFeature, oProgramCode);
			}

			/// <summary>
			/// Copies the other program's codes through AddProgramCode, so ids already present keep
			/// this program's code.
			/// </summary>
			internal void AddProgramCodes(cProgram oProgram)
			{
				foreach(DictionaryEntry oCode in oProgram.m_oCodes)
					this.AddProgramCode((int)oCode.Key, (LORVETEC.Graphics.GeomEngine.cProperty)oCode.Value);
			}

			/// <summary>
			/// The hashtable returns null for an id with no code, so callers get null instead of an
			/// exception.
			/// </summary>
			public LORVETEC.Graphics.GeomEngine.cProperty GetProgramCode(int IdFeature)
			{
				return (LORVETEC.Graphics.GeomEngine.cProperty)m_oCodes[IdFeature];
			}
		}


		/// <summary>
		/// Program table keyed by the upper-cased KeyName, the way the indexer looks keys up, so
		/// program names are found whatever their case.
		/// </summary>
		private class _cPrograms:System.Collections.Hashtable
		{
			/// <summary>
			/// The constructors only pass capacity to the hashtable. Program entries go in through
			/// Add, which applies the key rule.
			/// </summary>
			public _cPrograms():base(){}
			public _cPrograms(int capacity):base(capacity){}
			public _cPrograms(cProgram oProgram):base(1)
			{
				this.Add(oProgram);
			}

			/// <summary>
			/// A second program whose key differs only in case, such as "p1" after "P1", is
			/// ignored.
			/// </summary>
			public void Add(cProgram oProgram)
			{
				string sKey = oProgram.KeyName.ToUpper();
				if(this.ContainsKey(sKey) == false)
					base.Add(sKey, oProgram);
			}

			public cProgram this[string sProgramKey]
			{
				get{return sProgramKey == null ? null : (cProgram)base[sProgramKey.ToUpper()];}
			}
		}

		#endregion

		#region cEcfConfiguration::cFeature

		/// <summary>
		/// One catalogue line. Each symbology set is a byte array of flags, where index i is 1 when
		/// value i is allowed. The constructor writes into the owner's tables and checksum, and the
		/// match, type and normalisation methods read the flags.
		/// </summary>
		public class cFeature
		{
			private cEcfConfiguration				m_oEcfOwnerContext;
			public readonly int						id;
			public readonly string					Description;
			internal string[]						m_pFeatureClasses;
			// Tipo en Z de la coordenada. 0->Calculada por CAD, 4 -> Asignado por catálogo (EcfDatos.mdb<Feature.Tipo3D>)
			private eZCoordTypes					m_eZCoordType;
			/// <summary>
			/// Ids whose names live in the owner's theme and group tables.
			/// </summary>
			private int								m_iThemeID;
			private int								m_iGroupID;
			public readonly int						IC;					//Identificador de clase
			public readonly int						IO;					//Identificador de objeto
			public readonly int						IAO;					//Identificador de atributo asociado
			private string							m_sCGCCT;
			private bool							m_bIsAvailable;
			internal string							m_sTypeGIS;
			private int								m_iIDCR;
			private ArrayList						m_oCNContinuities;
			private double							m_dCNOpenLine;
			private double							m_dCNExtension;
			private double							m_dCNDangle;
			private string							m_sDWLayer;
			private double							m_dMSWidth;
			private double							m_dMSHeight;
			private byte							m_eMSComplexType;
			private byte							m_iMSComplexHead;
			private string							m_sMSLineStyle;
			private string							m_sMSFillPattern;
			private int								m_iMSFillColor;
			private int								m_iGGTableID;
			private int								m_iGGPriority;
			private int								m_iGGViewOrder;
			private readonly string					m_sGraphicAttribute = string.Empty;
			/// <summary>
			/// Flags for the main enumeration. GetContinuityType reads only indexes 0 to 63.
			/// </summary>
			private byte[]							m_pMainEnumID = new byte[256];
			public readonly string					MainEnumTEXT = string.Empty;
			private byte[]							m_pSecondaryEnumID = new byte[256];
			public readonly string					SecondaryEnumTEXT = string.Empty;
			/// <summary>
			/// Indexes flagged in the version-0 composer field, matched against IDCRs by
			/// GetFeatureByIDCR.
			/// </summary>
			internal System.Collections.ArrayList	m_oCompComplexID = new System.Collections.ArrayList();
			/// <summary>
			/// Geometry type flags. The Is*Type and IsValid* methods name the indexes they read.
			/// </summary>
			private byte[]							m_pMSType				= new byte[48];
			// DGN V7 levels run to 63 and V8 level codes beyond it; DGN weights run from 0 to 31.
			private byte[]							m_pMSLevel				= new byte[1024];
			private byte[]							m_pMSColor				= new byte[256];
			private byte[]							m_pMSStyle				= new byte[8];
			private byte[]							m_pMSWeight				= new byte[32];
			private string							m_sMSCell = string.Empty;
			private byte[]							m_pMSFont				= new byte[256];
			private byte[]							m_pMSJust				= new byte[16];
			private byte[]							m_pMSComplexID			= new byte[255];
			/// <summary>
			/// Scratch flags shared by every feature, cleared before each use. Each non-zero index
			/// is copied into m_oCompComplexID, so "3,5-6" yields 3, 5 and 6.
			/// </summary>
			private static byte[]					ms_pTmpBuffer			= new byte[4096];

			/// <summary>
			/// One continuity rule from "type*IO*enum". For example, "2*40*17" means Analytical2D
			/// towards features with IO 40 and main enumeration 17.
			/// </summary>
			private class _cContinuity
			{
				internal cFeature.eContinuityTypes	m_eContinuityType;
				internal int						m_iIO;
				internal int						m_iMainEnumID;

				public _cContinuity(string sContinuity)
				{
					string[] pFields = sContinuity.Split(new char[]{'*'});
					this.m_eContinuityType	= (cFeature.eContinuityTypes)System.Convert.ToInt32(pFields[0]);
					this.m_iIO				= System.Convert.ToInt32(pFields[1]);
					this.m_iMainEnumID		= System.Convert.ToInt32(pFields[2]);
				}
			}

			/// <summary>
			/// Parses one line using the layout given by the owner's m_iVersion. Version 0 uses
			/// fixed columns and updates the owner's checksum, program codes and name tables.
			/// Versions 1 to 3 read symbology and description. Any other version only numbers the
			/// feature. The classes are then derived from the description.
			/// </summary>
			internal cFeature(cEcfConfiguration oEcfContext, cProgram[] pProgramDefs, string sFileLine, int iLine)
			{
				int iTmp;
				m_oEcfOwnerContext = oEcfContext;
				int field = 0;
				string[] pFields = sFileLine.Split(new char[]{';'});
				switch(oEcfContext.m_iVersion)
				{
					case 0:
						// Read from column 123 directly, independent of the running field index.
						id = Convert.ToInt32(pFields[123]);
						Description = pFields[field++];
						try
						{
							// Adds the character code of the field's first character. For example,
							// '5' adds 53, and the later fields add that code times the line
							// index. An empty field throws inside the try, so it adds nothing.
							oEcfContext.m_dMagicNumber += Convert.ToInt32(pFields[field][0]);
						}
						catch{}
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSLevel);
						try
						{
							oEcfContext.m_dMagicNumber += iLine * Convert.ToInt32(pFields[field][0]);
						}
						catch{}
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSColor);
						try
						{
							oEcfContext.m_dMagicNumber += iLine * Convert.ToInt32(pFields[field][0]);
						}
						catch{}
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSStyle);
						try
						{
							oEcfContext.m_dMagicNumber += iLine * Convert.ToInt32(pFields[field][0]);
						}
						catch{}
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSWeight);
						m_sMSCell = pFields[field++].ToUpper();
						// "0" and "-" both mean no cell.
						if(m_sMSCell == "0" || m_sMSCell == "-")
							m_sMSCell = string.Empty;
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSFont);
						// Parsed with the number format of ClassHelper.EngCultureInfo rather than
						// the machine's culture.
						m_dMSWidth = Convert.ToDouble(pFields[field++], System.ClassHelper.EngCultureInfo.NumberFormat);
						m_dMSHeight = Convert.ToDouble(pFields[field++], System.ClassHelper.EngCultureInfo.NumberFormat);
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSJust);
						// field++ is evaluated before the conversion, so the index advances even
						// when parsing fails. A failed parse leaves Calculated, the enum's zero
						// value.
						try{m_eZCoordType = (eZCoordTypes)Convert.ToByte(pFields[field++]);}catch{}
						try
						{
							oEcfContext.m_dMagicNumber += iLine * Convert.ToInt32(pFields[field][0]);
						}
						catch{}
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSType);
						m_eMSComplexType = Convert.ToByte(pFields[field++]);
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSComplexID);
						m_iMSComplexHead = Convert.ToByte(pFields[field++]);
						// Always consumes 100 code columns. Column i is read only when program i
						// exists with a non-empty key. A code below 15000 adds code*(i+1) to the
						// checksum, otherwise it subtracts. For example, 120 at index 1 adds 240.
						for(int iProgram = 0; iProgram < 100; iProgram++)
							if(iProgram >= pProgramDefs.GetLength(0) || pProgramDefs[iProgram].KeyName.Length == 0)
								field++;
							else
							{
								int iValue = Convert.ToInt32(pFields[field++]);
								LORVETEC.Graphics.GeomEngine.cProperty oPropertyCode = new LORVETEC.Graphics.GeomEngine.cProperty("Code", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer, iValue);
								pProgramDefs[iProgram].AddProgramCode(id, oPropertyCode);
								if(iValue < 15000)
									oEcfContext.m_dMagicNumber += iValue * (iProgram + 1);
								else
									oEcfContext.m_dMagicNumber -= iValue * (iProgram + 1);
							}
						m_iThemeID = Convert.ToInt32(pFields[field++]);
						oEcfContext.AddTheme(m_iThemeID, pFields[field++]);
						m_iGroupID = Convert.ToInt32(pFields[field++]);
						oEcfContext.AddGroup(m_iGroupID, pFields[field++]);
						m_sCGCCT = pFields[field++];
						m_iMSFillColor = Convert.ToInt32(pFields[field++]);
						IAO = Convert.ToInt32(pFields[field++]);
						IC = Convert.ToInt32(pFields[field++]);
						// This column is not read.
						field++;
						IO = Convert.ToInt32(pFields[field++]);
						oEcfContext.AddObject(IO, pFields[field++]);
						m_sGraphicAttribute = pFields[field++].ToUpper();
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMainEnumID);
						MainEnumTEXT = pFields[field++];
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pSecondaryEnumID);
						SecondaryEnumTEXT = pFields[field++];
						// Only "0" marks the feature unavailable. Any other text, including empty,
						// counts as available.
						m_bIsAvailable = pFields[field++].Equals("0") ? false : true;
						m_iGGTableID = Convert.ToInt32(pFields[field++]);
						m_sTypeGIS = pFields[field++];
						m_iIDCR = Convert.ToInt32(pFields[field++]);
						// The shared buffer still holds the previous feature's flags, so it must
						// be cleared before parsing.
						for(iTmp = 0; iTmp < ms_pTmpBuffer.GetLength(0); iTmp++)
							ms_pTmpBuffer[iTmp] = 0;
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', ms_pTmpBuffer);
						for(iTmp = 0; iTmp < ms_pTmpBuffer.GetLength(0); iTmp++)
							if(ms_pTmpBuffer[iTmp] != 0)
								m_oCompComplexID.Add(iTmp);
						// Continuity field, such as "2-1*40*0-3*41*17", parsed by AddContinuity.
						AddContinuity(pFields[field++]);
						m_dCNOpenLine = Convert.ToDouble(pFields[field++], System.ClassHelper.EngCultureInfo.NumberFormat);
						m_dCNExtension = Convert.ToDouble(pFields[field++], System.ClassHelper.EngCultureInfo.NumberFormat);
						m_dCNDangle = Convert.ToDouble(pFields[field++], System.ClassHelper.EngCultureInfo.NumberFormat);
						m_iGGPriority = Convert.ToInt32(pFields[field++]);
						m_iGGViewOrder = Convert.ToInt32(pFields[field++]);
						// The table name goes into the owner's table keyed by this feature's GG
						// table id.
						oEcfContext.AddTableName(m_iGGTableID, pFields[field++]);
						m_sMSLineStyle = pFields[field++];
						m_sMSFillPattern = pFields[field++];
						break;
					case 1:
					case 2:
					case 3:
						// For versions 1 to 3 the id is the line index, so inserting a line
						// renumbers every later feature.
						id = iLine;
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSType);
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSLevel);
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSColor);
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSStyle);
						cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSWeight);
						if(oEcfContext.m_iVersion > 1)
						{
							m_sMSCell = pFields[field++];
							cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSFont);
							m_dMSWidth = Convert.ToDouble(pFields[field++], System.ClassHelper.EngCultureInfo.NumberFormat);
							m_dMSHeight = Convert.ToDouble(pFields[field++], System.ClassHelper.EngCultureInfo.NumberFormat);
							cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMSJust);
						}
						if(oEcfContext.m_iVersion > 2)
						{
							// For version 3 the id becomes the larger of the line index and the
							// column value, and IAO takes the same value. For example, index 4
							// with column 2 gives id 4.
							id = IAO = Math.Max(id, Convert.ToInt32(pFields[field++]));
							IO = Convert.ToInt32(pFields[field++]);
							cEcfConfiguration.cFeature.ParseStringToArray(pFields[field++], false, ',', m_pMainEnumID);
						}
						Description = pFields[field++];
						break;
					default:
						// Any other version numbers features by how many are already loaded, so
						// the third becomes 2. No symbology is parsed, so all flags stay 0 and
						// symbology matching finds nothing.
						id = oEcfContext.m_oFeatures.Count;
						Description = "Feature_" + id.ToString();
						break;
				}
				// Derives the classes from the description in one of four forms. With '#', the
				// fourth part is the class and the first is the description, so "Road#a#b#ROADS"
				// gives class "ROADS", and fewer than four parts throws. With "@@@", the text
				// before it becomes both class and description, and a LAYER=value item sets the
				// layer. Otherwise the last path segment, or the whole text, is the class.
				if(Description != null)
				{
					if((field = Description.IndexOf('#')) != -1)
					{
						pFields = Description.Split('#');
						Description = pFields[0];
						m_pFeatureClasses = new string[]{pFields[3]};
					}
					else if((field = Description.IndexOf("@@@")) != -1)
					{
						pFields = Description.Substring(field + 3).Split(new char[]{';'});
						foreach(string sTmpField in pFields)
							if(sTmpField != null && sTmpField.Length > 0)
							{
								string[] pMetadata = sTmpField.Split(new char[]{'='});
								if(pMetadata != null && pMetadata.GetLength(0) == 2 && pMetadata[0].Length > 0 && pMetadata[1].Length > 0)
									switch(pMetadata[0] = pMetadata[0].ToUpper())
									{
										case "LAYER":m_sDWLayer = pMetadata[1];break;
									}
							}
						m_pFeatureClasses = new string[]{Description.Substring(0, field)};
						this.Description = m_pFeatureClasses[0];
					}
					else if((field = Description.LastIndexOf('/')) != -1 || (field = Description.LastIndexOf('\\')) != -1)
						m_pFeatureClasses = new string[]{Description.Substring(field + 1)};
					else
						m_pFeatureClasses = new string[]{Description};
				}
			}

			/// <summary>
			/// First gates on geometry type: elements flagged Attributes need flag 16, flagged
			/// PointZ need flag 17, and others are checked by element type. Then color, style and
			/// weight must be in their sets, plus either the level or a matching layer. For
			/// example, level 5, color 3, style 0 and weight 0 pass when those four flags are set.
			/// </summary>
			internal bool IsValidSymbologyMS(LORVETEC.Graphics.GeomEngine.cElement oElement, string sOptionalLayer, int iLevel, int iColor, int iStyle, int iWeight)
			{
				// Para Shapefiles de tipo MultiPoint, no tiene sentido usar "IsPointType()" para "Attributes".
				if((oElement.State & LORVETEC.Graphics.GeomEngine.eGeometryStates.Attributes) != 0)
				{
					if(this.m_pMSType[16] == 0) // @index = 16, Multipoint
						return false;
				}
				// Para Shapefiles de tipo PointZ...
				else if((oElement.State & LORVETEC.Graphics.GeomEngine.eGeometryStates.ShapeAsPointZ) != 0)
				{
					if(this.m_pMSType[17] == 0) // @index = 17, PointZ
						return false;
				}
				else
					switch(oElement.Type)
					{
						// A type not listed in this switch skips the gate and goes straight to the
						// set tests.
						case LORVETEC.Graphics.GeomEngine.eGeometryTypes.Shape:if(this.m_pMSType[3] == 0)return false;break;// SHPT_POINT : @index =  3, TextPoint
						case LORVETEC.Graphics.GeomEngine.eGeometryTypes.LineString:if(this.m_pMSType[3] == 0 && this.m_pMSType[4] == 0 && this.m_pMSType[11] == 0 && this.m_pMSType[12] == 0 && this.m_pMSType[21] == 0)return false;break;// SHPT_ARC : @index = 11, LineString; @index =  3, TextPoint; @index =  4, CurveKnot; @index = 12, LineStringZ; @index = 21, Distance
						case LORVETEC.Graphics.GeomEngine.eGeometryTypes.Polygon:if(this.m_pMSType[6] == 0 && this.m_pMSType[14] == 0)return false;break;// SHPT_POLYGON : @index =  6, Polygon; @index = 14, PolygonZ
					}
				
				// A value outside its set's size (1024 levels, 256 colors, 8 styles, 32 weights) is
				// not in the set.
				if((IsInSet(this.m_pMSLevel, iLevel) || this.IsValidLayer(sOptionalLayer)) && IsInSet(this.m_pMSColor, iColor) && IsInSet(this.m_pMSStyle, iStyle) && IsInSet(this.m_pMSWeight, iWeight))
					return true;
				return false;
			}

			/// <summary>
			/// A feature without a layer accepts any layer. One with a layer rejects a different
			/// one, compared ignoring case. The cell name is also compared ignoring case.
			/// </summary>
			internal bool IsValidCellSymbologyMS(string sOptionalLayer, string sCellName)
			{
				if(sOptionalLayer != null && m_sDWLayer != null && this.IsValidLayer(sOptionalLayer) == false)
					return false;
				return (this.m_pMSType[2] != 0 || this.m_pMSType[34] != 0 || this.m_pMSType[35] != 0) && string.Compare(m_sMSCell, sCellName, true) == 0; // @index =  2, Cell; @index = 34, CellTransformed; @index = 35, CellTransformedZ;
			}
			
			/// <summary>
			/// Needs text flag 7 or 17, then the same level/layer, color, style and weight test as
			/// shapes. A height of -1 accepts any height, otherwise the height must be within
			/// 0.001, so 2.5 accepts 2.5004 but not 2.502. The font and justification must also be
			/// in their sets.
			/// </summary>
			internal bool IsValidTextSymbologyMS(string sOptionalLayer, int iLevel, int iColor, int iStyle, int iWeight, double dHeight, int iFontID, int eJustification)
			{
				if(this.m_pMSType[7] == 0 && this.m_pMSType[17] == 0) // @index = 7, Text; @index = 17, PointZ
					return false;
				if((IsInSet(this.m_pMSLevel, iLevel) || this.IsValidLayer(sOptionalLayer)) && IsInSet(this.m_pMSColor, iColor) && IsInSet(this.m_pMSStyle, iStyle) && IsInSet(this.m_pMSWeight, iWeight))
					if(m_dMSHeight == -1 || Math.Abs(m_dMSHeight - dHeight) < 0.001)
						if(IsInSet(this.m_pMSFont, iFontID))
							if(IsInSet(this.m_pMSJust, eJustification))
								return true;
				return false;
			}

			/// <summary>
			/// Only a flag equal to 1 counts. ParseStringToArray writes only 1, so every set flag
			/// qualifies.
			/// </summary>
			private static bool IsInSet(byte[] pSet, int iValue)
			{
				return iValue >= 0 && iValue < pSet.Length && pSet[iValue] == 1;
			}

			/// <summary>
			/// Gives the lowest allowed value of a set, or -1 when the set is empty. It is used to
			/// pick one concrete symbology value.
			/// </summary>
			private static int GetFirstNonullByte(byte[] pBuffer)
			{
				int iBuffer, iBuffersCount;
				for(iBuffer = 0, iBuffersCount = pBuffer.GetLength(0); iBuffer < iBuffersCount; iBuffer++)
					if(pBuffer[iBuffer] != 0)
						return iBuffer;
				return -1;
			}

			/// <summary>
			/// A null on either side means no match, so a feature without a layer never matches
			/// here.
			/// </summary>
			private bool IsValidLayer(string sOptionalLayer)
			{
				return sOptionalLayer != null && m_sDWLayer != null && string.Compare(sOptionalLayer, m_sDWLayer, true) == 0;
			}

			public string[] FeatureClasses
			{
				get{return m_pFeatureClasses;}
			}

			public eZCoordTypes Type3D
			{
				get{return m_eZCoordType;}
			}

			public int IDCR
			{
				get{return m_iIDCR;}
			}

			public double CNOpenLine
			{
				get{return m_dCNOpenLine;}
			}

			public double CNExtension
			{
				get{return m_dCNExtension;}
			}

			/// <summary>
			/// Goes through the continuity rules in list order and returns the type of the first
			/// rule whose IO equals the other feature's IO. A rule with enumeration 0 matches any
			/// enumeration. Otherwise the other feature must flag that enumeration among indexes 0
			/// to 63. For example, enum 17 needs m_pMainEnumID[17] set. With no rule, or none
			/// matching, the result is None.
			/// </summary>
			public eContinuityTypes GetContinuityType(cFeature oFeature)
			{
				if(this.m_oCNContinuities == null)
					return eContinuityTypes.None;
				foreach(_cContinuity oContinuity in this.m_oCNContinuities)
					if(oContinuity.m_iIO == oFeature.IO)
					{
						if(oContinuity.m_iMainEnumID != 0)
						{
							for(int iMainEnumTableId = 0; iMainEnumTableId < 4; ++iMainEnumTableId)
							{
								for(int iMainEnumRecordId = 0; iMainEnumRecordId < 16; ++iMainEnumRecordId)
									if(oFeature.m_pMainEnumID[iMainEnumTableId * 16 + iMainEnumRecordId] != 0 && oContinuity.m_iMainEnumID == iMainEnumTableId * 16 + iMainEnumRecordId)
										return oContinuity.m_eContinuityType;
							}
						}
						else
							return oContinuity.m_eContinuityType;
					}
				return eContinuityTypes.None;
			}

			public enum eZCoordTypes
			{
				Calculated,
				_3D,
				_3DT,
				MDT,
				None
			}

			public enum eContinuityTypes
			{
				None,
				Analytical3D,
				Analytical2D,
				Single2D,
				Union2D
			}

			/// <summary>
			/// Sets flags from a list. Empty text or "Sin Enumerado" sets nothing, "T" sets only
			/// index 0, "-1" sets all, and items are numbers or inclusive ranges. For example,
			/// "1,3-5" sets 1, 3, 4 and 5 and returns 4. "300" into a 256-entry array fails as a
			/// number, is then split as a range into one part, and throws the invalid-parameter
			/// error.
			/// </summary>
			private static int ParseStringToArray(string sInput, bool bInitializeArray, char cSeparator, byte[] pArray)
			{
				int iTmp, iArrayCount, iArrayCount2, iValue, iValue2, iCountReads = 0;
				if(bInitializeArray == true)
					for(iTmp = 0, iArrayCount = pArray.GetLength(0); iTmp < iArrayCount; iTmp++)
						pArray[iTmp] = 0;
				if(sInput.Length <= 0)
					return 0;
				else if(string.Compare(sInput, "Sin Enumerado", true) == 0)
					return 0;
				else if(string.Compare(sInput, "T", true) == 0 || string.Compare(sInput, "t", true) == 0)
				{
					pArray[0] = 1;
					return 1;
				}

				string[] pValues = sInput.Split(cSeparator);
				for(iTmp = 0, iArrayCount = pValues.GetLength(0); iTmp < iArrayCount; iTmp++)
				{
					if(string.Compare(pValues[iTmp], "-1", true) == 0)
					{
						// "-1" returns at once with the array length, so any items after it are
						// ignored.
						for(iArrayCount2 = 0, iArrayCount = pArray.GetLength(0); iArrayCount2 < iArrayCount; iArrayCount2++)
							pArray[iArrayCount2] = 1;
						return iArrayCount;
					}

					try
					{
						pArray[Convert.ToInt32(pValues[iTmp])] = 1;
						iCountReads++;
						continue;
					}
					catch(Exception e){string sMessage = e.Message;}

					// A negative number such as "-5" also lands here. It splits into "" and "5",
					// and the empty bound makes the conversion fail.
					string[] pRanges = pValues[iTmp].Split('-');
					if(pRanges.Length != 2)
						throw new Exception(string.Format(LORVETEC.Data.ResourceHelper.GetString("EcfHandler.PromptInvalidParameter"), sInput, pRanges));

					try
					{
						iValue = Convert.ToInt32(pRanges[0]);
						iValue2 = Convert.ToInt32(pRanges[1]);
						for(; iValue <= iValue2; iValue++)
						{
							pArray[iValue] = 1;
							iCountReads++;
						}
					}
					catch(Exception)
					{
						throw new Exception(string.Format(LORVETEC.Data.ResourceHelper.GetString("EcfHandler.PromptInvalidConversion"), sInput, pRanges));
					}
				}
				return iCountReads;
			}

			/// <summary>
			/// The first '-' part is the count of continuity items that follow. "2-1*40*0-3*41*17"
			/// stores two rules, while a count of 0 stores none. The count must not exceed the
			/// items present, or indexing fails.
			/// </summary>
			private void AddContinuity(string sContinuity)
			{
				if(sContinuity.Length <= 0)
					return;
				string[] pFields = sContinuity.Split('-');
				if(System.Convert.ToInt32(pFields[0]) == 0				)
					return;
				int iTmp = 0, iFieldsCount = System.Convert.ToInt32(pFields[0]);
				this.m_oCNContinuities = new ArrayList(iFieldsCount);
				for(iTmp = 0; iTmp < iFieldsCount; iTmp++)
					this.m_oCNContinuities.Add(new _cContinuity(pFields[iTmp + 1]));
			}

			/// <summary>
			/// Anything not polygon, line, text or cell counts as a point. Indexes 3, 16 and 17
			/// also count as line or text, so these tests overlap.
			/// </summary>
			public bool IsPointType()
			{
				return !this.IsPolygonType() && !this.IsLineType() && !this.IsTextType() && !this.IsCellType();
			}

			/// <summary>
			/// Needs a cell name as well as a cell type flag.
			/// </summary>
			public bool IsCellType()
			{
				return (this.m_pMSType[2] != 0 || this.m_pMSType[34] != 0 || this.m_pMSType[35] != 0) && this.m_sMSCell != null && this.m_sMSCell.Length > 0; // @index =  2, Cell; @index = 34, CellTransformed; @index = 35, CellTransformedZ
			}

			public bool IsTextType()
			{
				return this.m_pMSType[7] != 0 || this.m_pMSType[17] != 0 || this.m_pMSType[37] != 0; // @index =  7, Text; @index = 17, PointZ; @index = 37, TextZ
			}

			public bool IsLineType()
			{
				return this.m_pMSType[3] != 0 || this.m_pMSType[4] != 0 || this.m_pMSType[11] != 0 || this.m_pMSType[12] != 0 || this.m_pMSType[16] != 0 || this.m_pMSType[21] != 0 || this.m_pMSType[36] != 0; // SHPT_POINT : @index =  3, TextPoint; SHPT_ARC : @index =  4, CurveKnot; @index = 11, LineString; @index = 12, LineStringZ; @index = 16, MultiPoint; @index = 21, Distance; @index = 36, Point3Ds;
			}

			public bool IsPolygonType()
			{
				return this.m_pMSType[6] != 0 || this.m_pMSType[14] != 0 || this.m_pMSType[15] != 0; // @index =  6, Polygon; @index = 14, PolygonZ; @index = 15, Ellipse
			}
					
			public bool IsEllipseType()
			{
				return this.m_pMSType[15] != 0; // @index = 15, Ellipse
			}

			private string GetGroupName()
			{
				if(this.m_oEcfOwnerContext == null || this.m_oEcfOwnerContext.m_oGroups.ContainsKey(this.m_iGroupID) == false)
					return string.Empty;
				return this.m_oEcfOwnerContext.m_oGroups[this.m_iGroupID].ToString();
			}

			/// <summary>
			/// Rewrites the element's properties to this feature's symbology. It creates them from
			/// the table definition when missing and sets shape and Feature. Level, Color, Style
			/// and Weight take the lowest allowed value, and a property whose set is empty is left
			/// as it was. The symbol or the text settings follow the element's state, then the
			/// layer is set, and "rgbcolor" is taken from the owner's palette.
			/// </summary>
			public bool NormalizeProperties(LORVETEC.Graphics.GeomEngine.cElement oElement, LORVETEC.Graphics.GeomEngine.cFieldsDef oTableDef)
			{
				if(oElement.pProperties == null)
					oElement.pProperties = oTableDef.ToProperties();
				int iProp, iByte;
				LORVETEC.Graphics.GeomEngine.cProperty[] pProperties = oElement.pProperties;
				// Translating "shape"
				if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("shape", pProperties)) != -1)
					pProperties[iProp].Value = oElement.Type;
				// Translating "Feature"
				if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("Feature", pProperties)) != -1)
					pProperties[iProp].Value = this.id;
				// Translating "Level"
				if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("Level", pProperties)) != -1)
					if((iByte = cFeature.GetFirstNonullByte(this.m_pMSLevel)) != -1)
						pProperties[iProp].Value = iByte;
				// Translating "Color"
				if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("Color", pProperties)) != -1)
					if((iByte = cFeature.GetFirstNonullByte(m_pMSColor)) != -1)
						pProperties[iProp].Value = iByte;
				// Translating "Style"
				if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("Style", pProperties)) != -1)
					if((iByte = cFeature.GetFirstNonullByte(m_pMSStyle)) != -1)
						pProperties[iProp].Value = iByte;
				// Translating "Weight"
				if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("Weight", pProperties)) != -1)
					if((iByte = cFeature.GetFirstNonullByte(m_pMSWeight)) != -1)
						pProperties[iProp].Value = iByte;
					
				if((oElement.State & LORVETEC.Graphics.GeomEngine.eGeometryStates.SymbologyAsCell) != 0)
				{
					// Translating "Symbol" cell name
					if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("Symbol", pProperties)) != -1)
						pProperties[iProp].Value = m_sMSCell;
				}
				else if((oElement.State & LORVETEC.Graphics.GeomEngine.eGeometryStates.SymbologyAsText) != 0)
				{
					// Translating text symbology
					int iidfontProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("font", pProperties);
					// Only a font property of String type is overwritten by name. The numeric font
					// goes in idfont below.
					if(iidfontProp != -1 && pProperties[iidfontProp].Type == LORVETEC.Graphics.GeomEngine.ePropertyTypes.String)
						pProperties[iidfontProp].Value = "Arial";
					if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("idfont", pProperties)) != -1)
						if((iByte = cFeature.GetFirstNonullByte(this.m_pMSFont)) != -1)
							pProperties[iProp].Value = iByte;
					if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("justification", pProperties)) != -1)
						if((iByte = cFeature.GetFirstNonullByte(m_pMSJust)) != -1)
							pProperties[iProp].Value = iByte;
					// Only a positive height is written, so the -1 wildcard never reaches the
					// element.
					if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("height", pProperties)) != -1)
						if(m_dMSHeight > 0)
							pProperties[iProp].Value = m_dMSHeight;
				}
				// Translating "Layer" implicit cell layer
				if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("Layer", pProperties)) != -1)
					if(m_sDWLayer != null)
						pProperties[iProp].Value = m_sDWLayer;
                //
                // ColorPalette rgbvalues
                //
				if(m_oEcfOwnerContext.m_pColorPalette != null)
				{
					// Reads the Color value that was normalised above. For example, colours {4, 9}
					// give Color 4 and rgbcolor palette[4]. A colour outside the palette leaves
					// rgbcolor as it was.
					if((iProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("rgbcolor", pProperties)) != -1)
					{
						int iColorProp = LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty("Color", pProperties);
						if(iColorProp != -1)
						{
							iColorProp = Convert.ToInt32(pProperties[iColorProp].Value);
							if(iColorProp >= 0 && iColorProp < m_oEcfOwnerContext.m_pColorPalette.GetLength(0))
								pProperties[iProp].Value = m_oEcfOwnerContext.m_pColorPalette[iColorProp];
						}
					}
				}

				return pProperties != null;
			}

			public bool NormalizeProperties(LORVETEC.Graphics.GeomEngine.cElement oElement, LORVETEC.Graphics.GeomEngine.IGisRecordset oRecordset)
			{
				// Stamps the element with this feature's id before normalising, so the later
				// Feature property and idFeature agree.
				oElement.idFeature = this.id;
				return this.NormalizeProperties(oElement, oRecordset.GetTableDef());
			}

			public bool NormalizeProperties(LORVETEC.Graphics.GeomEngine.cElement oElement, LORVETEC.Graphics.GeomEngine.cGisFile oGisFile)
			{
				oElement.idFeature = this.id;
				return this.NormalizeProperties(oElement, oGisFile.GetTableDef());
			}

			/// <summary>
			/// Returns the lowest allowed level, colour, style and weight. Empty sets default to
			/// level 1 and 0 for the others, and the return value is false. When asked, a positive
			/// style on a line or polygon feature is remapped: 1 becomes 2, 2, 3 and 5 become 1, 4
			/// and 7 become 3, and 6 becomes 4. For example, style 5 gives 1.
			/// </summary>
			public bool GetBasicSymbology(bool bConvertDGNstyleToMAPstyle, out int pLevel, out int pColor, out int pStyle, out int pWeight)
			{
				int iTmp;
				bool bPkConvertion = true;
				if((iTmp = cFeature.GetFirstNonullByte(m_pMSLevel)) != -1)
					pLevel = iTmp;
				else
				{
					pLevel = 1;
					bPkConvertion = false;
				}
				if((iTmp = cFeature.GetFirstNonullByte(m_pMSColor)) != -1)
					pColor = iTmp;
				else
				{
					pColor = 0;
					bPkConvertion = false;
				}
				if((iTmp = cFeature.GetFirstNonullByte(m_pMSStyle)) != -1)
					pStyle = iTmp;
				else
				{
					pStyle = 0;
					bPkConvertion = false;
				}
				if((iTmp = cFeature.GetFirstNonullByte(m_pMSWeight)) != -1)
					pWeight = iTmp;
				else
				{
					pWeight = 0;
					bPkConvertion = false;
				}
				if(bConvertDGNstyleToMAPstyle == true && pStyle > 0 && (this.IsLineType() || this.IsPolygonType()))
				{
					switch(pStyle)
					{
						case 1:pStyle = 2;break;
						case 2:case 3:case 5:pStyle = 1;break;
						case 4:case 7:pStyle = 3;break;
						case 6:pStyle = 4;break;
					}
					// After the remap, a value outside 0 to 4 becomes 0.
					if(pStyle < 0 || pStyle > 4)
						pStyle = 0;
				}
				return bPkConvertion;
			}

			public bool GetBasicSymbology(out int pLevel, out int pColor, out int pStyle, out int pWeight)
			{
				return this.GetBasicSymbology(false, out pLevel, out pColor, out pStyle, out pWeight);
			}

			/// <summary>
			/// Linear search. The array must not be null.
			/// </summary>
			public static bool MatchsFeature(int idFeature, int[] pIdFeatures)
			{
				int i, length;
				for(i = 0, length = pIdFeatures.GetLength(0); i < length; ++i)
					if(idFeature == pIdFeatures[i])
						return true;
				return false;
			}

			public bool MatchsFeature(int[] pIdFeatures)
			{
				return cFeature.MatchsFeature(this.id, pIdFeatures);
			}
		}


		/// <summary>
		/// Features keyed by id. A later line with an id already loaded is ignored, and the indexer
		/// returns null for an unknown id.
		/// </summary>
		private class _cFeatures:System.Collections.Hashtable
		{
			public _cFeatures():base(){}
			public _cFeatures(int capacity):base(capacity){}
			public void Add(cFeature oFeature)
			{
				if(this.ContainsKey(oFeature.id) == false)
					base.Add(oFeature.id, oFeature);
			}

			public cFeature this[int idFeature]
			{
				get{return (cFeature)base[idFeature];}
			}
		}

		#endregion

		#region cErrorsHandler
		
		/// <summary>
		/// Keeps each element's error list, keyed by element instance, plus a temporary list keyed
		/// "source-&gt;index" used while elements are being saved. Adding events can cancel an
		/// error, and added events report each accepted one. A running count is kept. The context
		/// catalogue supplies the feature that each error code must name.
		/// </summary>
		public class cErrorsHandler
		{
			[FlagsAttribute]
			public enum eErrorStates 
			{
				Normal				= 0x0000,	 // Error que viene del código extendido de usuario
				Fictitious			= 0x0001,	 // Error generado por el cliente a través de la interfaz base
				Resolved			= 0x0002,
				Warning				= 0x0004
			}

			public enum eFigureTypes {Point, Ellipse, Envelope}

			/// <summary>
			/// Picks the output name in CompoundsErrorOutputName. AllToOne writes every source to
			/// "global". SkipSaving makes SaveAs do nothing and makes the name lookup prefer a file
			/// that already exists.
			/// </summary>
			public enum eSerializingModes
			{
				SkipSaving			= -1,
				OneToOne			= 0,
				AllToOne			= 1
			}

			public delegate void	AddedErrorEventHandler(cEcfConfiguration oEcfContext, LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, cEcfConfiguration.cErrorsHandler.eErrorStates eErrorState, LORVETEC.Graphics.GeomEngine.tPoint3D oLocation, LORVETEC.Graphics.GeomEngine.cElement oErrorFigure);
			public delegate void	AddingErrorEventHandler(cEcfConfiguration oEcfContext, LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, cEcfConfiguration.cErrorsHandler.eErrorStates eErrorState, LORVETEC.Graphics.GeomEngine.tPoint3D oLocation, LORVETEC.Graphics.GeomEngine.cElement oErrorFigure, CancelEventArgs e);
			
			/// <summary>Obtiene el tamaño por defecto (en milímetros de papel) del error representado como punto. Valor predeterminado: 2.0</summary>
			public float					PointFigureSize		= 2f;
			/// <summary>Obtiene el máximo número de errores que el handle puede almacenar simultáneamente. Valor predeterminado: 20,000</summary>
			public int						MaxErrorsCount		= 20000;

			/// <summary>
			/// Set by cEcfConfiguration.ErrorsHandler. It is null until that property is read.
			/// </summary>
			internal cEcfConfiguration		m_oEcfContext;
			private Hashtable				m_hErrorsList			= new Hashtable();
			/// <summary>
			/// Key format: the lower-cased source name, "-&gt;", then the element index.
			/// </summary>
			private Hashtable				m_hErrorsTemporalList	= new Hashtable();
			/// <summary>
			/// Goes up with each accepted append and down with each removed item. Clear resets it
			/// to zero, and reassigning errors leaves it unchanged.
			/// </summary>
			private int						m_iTotalErrorsCount;
			private AddedErrorEventHandler	m_oAddedErrorHandler;
			private AddingErrorEventHandler	m_oAddingErrorHandler;

			public int TotalErrorsCount
			{
				get{return m_iTotalErrorsCount;}
			}

			/// <summary>
			/// Moves a list to another element and updates the list's element back-reference. The
			/// target must not already have a list, because Hashtable.Add throws on a duplicate
			/// key.
			/// </summary>
			internal void ReassignsErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, LORVETEC.Graphics.GeomEngine.cElement oSrcElement)
			{
				cErrorElementList oTmpErrors = (cErrorElementList)m_hErrorsList[oSrcElement];
				if(oTmpErrors != null)
				{
					m_hErrorsList.Remove(oSrcElement);
					m_hErrorsList.Add(oTmpErrors.m_oElement = oElement, oTmpErrors);
				}
			}

			/// <summary>
			/// Parks an element's errors under "source-&gt;index", for example "roads.shp-&gt;12",
			/// until the saved element can be matched again. The key must not already be present.
			/// </summary>
			internal void ReassignsErrorsAsTemporal(LORVETEC.Graphics.GeomEngine.cElement oElement, string sSourceName, int idElement)
			{
				// Buscando lista de errores
				cErrorElementList oTmpPoints = (cErrorElementList)m_hErrorsList[oElement];
				if(oTmpPoints != null)
				{
					string sTmpKeyName = sSourceName.ToLower() + "->" + idElement;		// Índice temporal
					m_hErrorsTemporalList.Add(sTmpKeyName, oTmpPoints);					// Añadiendo...
					m_hErrorsList.Remove(oElement);										// Nullificando parámetro idErrors para sí poder reasignar estos errores con la asignación id del elemento guardado
				}
			}

			internal void ReassignsErrorsAsNormal(LORVETEC.Graphics.GeomEngine.cElement oElement, string sSourceName, int idElement)
			{
				string sTmpKeyName = sSourceName.ToLower() + "->" + idElement;	// Índice temporal
				cErrorElementList oTmpPoints = (cErrorElementList)m_hErrorsTemporalList[sTmpKeyName];
				if(oTmpPoints != null)
				{
					m_hErrorsTemporalList.Remove(sTmpKeyName);					// Dando "Release" para luego reasignar con el "idElement"
					m_hErrorsList.Add(oTmpPoints.m_oElement = oElement, oTmpPoints);		// Reasignando ahora si, los errores temporales al elemento respectivo de la capa de salida
				}
			}

			/// <summary>
			/// Binds every parked list whose source part equals the file's SourceName, ignoring
			/// case, to the element at that index. The key is split at its first "-&gt;". The whole
			/// temporary list is then cleared, including entries for other sources.
			/// </summary>
			internal void ReassignsErrorsAsNormal(LORVETEC.Graphics.GeomEngine.cGisFile oOwnerFile)
			{
				LORVETEC.Graphics.GeomEngine.cElement oElement = null;
				cErrorElementList oCollection = null;
				string sTmpByName;
				string sTmpByTable = oOwnerFile.SourceName;
				string sTmpKeyName;
				int iFirstTokenIndex, idElement = -1;

				IDictionaryEnumerator enumerator = m_hErrorsTemporalList.GetEnumerator();
				while(enumerator.MoveNext())
				{
					sTmpKeyName = (string)enumerator.Key;
					iFirstTokenIndex	= sTmpKeyName.IndexOf("->");
					sTmpByName			= sTmpKeyName.Substring(0, iFirstTokenIndex);
					idElement			= System.Convert.ToInt32(sTmpKeyName.Substring(iFirstTokenIndex + 2));

					if(string.Compare(sTmpByName, sTmpByTable, true) == 0)
					{
						oElement	= oOwnerFile.FeatureCursor.GetElement(idElement, true);
						oCollection	= (cErrorElementList)enumerator.Value;
						m_hErrorsList.Add(oCollection.m_oElement = oElement, oCollection);
					}
				}
				m_hErrorsTemporalList.Clear();
			}

			/// <summary>
			/// Builds a closed square of side dPointFigureSize around pt, ending back at the
			/// centre. For example, (10,20) with size 2 gives (9,19), (9,21), (11,21), (11,19),
			/// (9,19) and (10,20).
			/// </summary>
			private static LORVETEC.Graphics.GeomEngine.cElement MakeErrorFigure(LORVETEC.Graphics.GeomEngine.tPoint3D pt, double dPointFigureSize)
			{
				double d2 = 0.5 * dPointFigureSize;
				LORVETEC.Graphics.GeomEngine.cElement oErrorFigure = new LORVETEC.Graphics.GeomEngine.cElement();
				oErrorFigure.Type = LORVETEC.Graphics.GeomEngine.eGeometryTypes.LineString;
				oErrorFigure.Geometry.NumPoints = 6;

				LORVETEC.Graphics.GeomEngine.cParts oParts = oErrorFigure.Geometry;
				LORVETEC.Graphics.GeomEngine.tPoint3D[] aPoints = new LORVETEC.Graphics.GeomEngine.tPoint3D[6];

				aPoints[0] = new LORVETEC.Graphics.GeomEngine.tPoint3D(pt.x - d2, pt.y - d2, pt.z);
				aPoints[1] = new LORVETEC.Graphics.GeomEngine.tPoint3D(pt.x - d2, pt.y + d2, pt.z);
				aPoints[2] = new LORVETEC.Graphics.GeomEngine.tPoint3D(pt.x + d2, pt.y + d2, pt.z);
				aPoints[3] = new LORVETEC.Graphics.GeomEngine.tPoint3D(pt.x + d2, pt.y - d2, pt.z);
				aPoints[4] = new LORVETEC.Graphics.GeomEngine.tPoint3D(pt.x - d2, pt.y - d2, pt.z);
				aPoints[5] = new LORVETEC.Graphics.GeomEngine.tPoint3D(pt.x, pt.y, pt.z);

				oParts.pPoints = aPoints;
				return oErrorFigure;
			}

			/// <summary>
			/// Adds the base properties with defaults, then lets the feature normalise them. Level,
			/// Color, Style and Weight therefore end up as the feature's lowest allowed values
			/// whenever its sets are not empty.
			/// </summary>
			private static void MakeErrorFigureProperties(LORVETEC.Graphics.GeomEngine.cElement oErrorFigure, cFeature oEcfFeature)
			{
				ArrayList oProperties = oErrorFigure.pProperties != null ? new ArrayList(oErrorFigure.pProperties) : new ArrayList();
				EnsurePropertyExist(oProperties, "shape", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Point, oErrorFigure.Type);
				EnsurePropertyExist(oProperties, "Feature", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer, oEcfFeature.id);
				EnsurePropertyExist(oProperties, "Level", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer, 1);
				EnsurePropertyExist(oProperties, "Color", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer, 0);
				EnsurePropertyExist(oProperties, "Style", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer, 0);
				EnsurePropertyExist(oProperties, "Weight", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer, 0);
				EnsurePropertyExist(oProperties, "Layer", LORVETEC.Graphics.GeomEngine.ePropertyTypes.String, System.String.Empty);
				oErrorFigure.pProperties = (LORVETEC.Graphics.GeomEngine.cProperty[])oProperties.ToArray(typeof(LORVETEC.Graphics.GeomEngine.cProperty));
				oEcfFeature.NormalizeProperties(oErrorFigure, new LORVETEC.Graphics.GeomEngine.cFieldsDef(oErrorFigure.pProperties));
			}

			/// <summary>
			/// Leaves an existing property and its value untouched.
			/// </summary>
			private static void EnsurePropertyExist(ArrayList oProperties, string sPropertyName, LORVETEC.Graphics.GeomEngine.ePropertyTypes ePropertyType, object value)
			{
				if(LORVETEC.Graphics.GeomEngine.cProperty.IndexOfProperty(sPropertyName, oProperties) == -1)
					oProperties.Add(new LORVETEC.Graphics.GeomEngine.cProperty(sPropertyName, ePropertyType, value));
			}

			/// <summary>
			/// The adding event may cancel first. The error code must be a catalogue feature, or
			/// this throws, and a figure without points is not stored. A polygon element is retyped
			/// as a line string. For other elements, a shape or one-point figure is replaced by a
			/// square at the location or the centroid. The figure is then normalised and stored
			/// unless an identical error exists.
			/// </summary>
			public bool AppendError(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, eErrorStates eErrorState, LORVETEC.Graphics.GeomEngine.tPoint3D oLocation, LORVETEC.Graphics.GeomEngine.cElement oErrorFigure)
			{
				if(m_oAddingErrorHandler != null) 
				{
					CancelEventArgs e = new CancelEventArgs(false);
					m_oAddingErrorHandler(m_oEcfContext, oElement, iErrorCode, eErrorState, oLocation, oErrorFigure, e);
					if(e.Cancel == true)
						return false;
				}

				// Buscando tipo de error definido por el programa en el archivo de configuración
				cFeature oSymbologyError = m_oEcfContext.GetFeature(iErrorCode);
				if(oSymbologyError == null)
					throw new Exception(string.Format(LORVETEC.Data.ResourceHelper.GetString("EcfConfiguration.PromptInvalidErrorID"), iErrorCode, m_oEcfContext.SourceName));

				// Si no se determino la figura de error, NO se guarda el error.
				if(oErrorFigure == null || oErrorFigure.Geometry.NumPoints <= 0)
					return false;
				// Asignación "feature" atributo base...
				oErrorFigure.idFeature = iErrorCode;
				if((oElement.State & LORVETEC.Graphics.GeomEngine.eGeometryStates.IsFlagElement) != 0)
					oErrorFigure.State |= LORVETEC.Graphics.GeomEngine.eGeometryStates.IsFlagElement;

                LORVETEC.Graphics.GeomEngine.cElement oTmpPrefigure;
				if(oElement.Type == LORVETEC.Graphics.GeomEngine.eGeometryTypes.Polygon)
					oElement.Type = LORVETEC.Graphics.GeomEngine.eGeometryTypes.LineString; // Cambiamos el tipo original para poder ver la figura del "flag".
				else if(oErrorFigure.Type == LORVETEC.Graphics.GeomEngine.eGeometryTypes.Shape || oErrorFigure.Geometry.NumPoints == 1)
				{
					oTmpPrefigure = oErrorFigure;
					oErrorFigure = MakeErrorFigure((oLocation.IsDummy() ? oElement.GetCentroid(LORVETEC.Graphics.GeomEngine.eCentroidSearchingModes.ShapeCloseRings) : oLocation), PointFigureSize);
					oErrorFigure.pProperties = oTmpPrefigure.pProperties;
				}
				MakeErrorFigureProperties(oErrorFigure, oSymbologyError);

				// Duplicates are checked only among this element's errors: same code, location
				// within tolerance and equal geometry. A duplicate returns false, raises no event
				// and does not change the count.
				cErrorElementList oErrorCollection = (cErrorElementList)m_hErrorsList[oElement];
				if(oErrorCollection == null)
				{
					oErrorCollection = new cErrorElementList(oElement, iErrorCode, eErrorState, oLocation, oErrorFigure);
					m_hErrorsList.Add(oElement, oErrorCollection);
				}
				else
				{
					bool bAlreadyExist;
					oErrorCollection.AppendError(iErrorCode, eErrorState, oLocation, oErrorFigure, out bAlreadyExist);
					if(bAlreadyExist == true)
						return false;
				}

				if(m_oAddedErrorHandler != null) 
					m_oAddedErrorHandler(m_oEcfContext, oElement, iErrorCode, eErrorState, oLocation, oErrorFigure);

				this.m_iTotalErrorsCount++;
				return true;
			}

			/// <summary>
			/// Builds the figure: a square for Point, a circle of radius half the point size for
			/// Ellipse, and the element's extent as a line string for Envelope. The point and
			/// circle fall back to the centroid when no location is given, while the envelope
			/// passes the location on unchanged.
			/// </summary>
			public bool AppendError(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, eErrorStates eErrorState, LORVETEC.Graphics.GeomEngine.tPoint3D oLocation, eFigureTypes eErrorFigure)
			{
				switch(eErrorFigure)
				{
					case eFigureTypes.Point:
						if(oLocation.IsDummy() == true)
							oLocation = oElement.GetCentroid(LORVETEC.Graphics.GeomEngine.eCentroidSearchingModes.ShapeCloseRings);
						return AppendError(oElement, iErrorCode, eErrorState, oLocation, MakeErrorFigure(oLocation, PointFigureSize));

					case eFigureTypes.Ellipse:
						if(oLocation.IsDummy() == true)
							oLocation = oElement.GetCentroid(LORVETEC.Graphics.GeomEngine.eCentroidSearchingModes.ShapeCloseRings);
						return AppendError(oElement, iErrorCode, eErrorState, oLocation, LORVETEC.Graphics.GeomEngine.cEllipse.CreateCircle(oLocation, 0.5 * PointFigureSize, true));

					case eFigureTypes.Envelope:
						LORVETEC.Graphics.GeomEngine.cElement oErrorEnvelope = oElement.GetExtent().ToElement();
						oErrorEnvelope.Type = LORVETEC.Graphics.GeomEngine.eGeometryTypes.LineString;
						return AppendError(oElement, iErrorCode, eErrorState, oLocation, oErrorEnvelope);

					default:
						return false;
				}
			}

			public bool AppendError(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, eErrorStates eErrorState, LORVETEC.Graphics.GeomEngine.cElement oErrorFigure)
			{
				// Passes tPoint3D(true) as the location. Later code that tests IsDummy replaces it
				// with the element's centroid.
				return AppendError(oElement, iErrorCode, eErrorState, new LORVETEC.Graphics.GeomEngine.tPoint3D(true), oErrorFigure);
			}

			public bool AppendError(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, eErrorStates eErrorState, eFigureTypes eErrorFigure)
			{
				return AppendError(oElement, iErrorCode, eErrorState, new LORVETEC.Graphics.GeomEngine.tPoint3D(true), eErrorFigure);
			}

			/// <summary>
			/// The figure follows the error feature's type. Point and line features get a square,
			/// ellipse features a circle, and everything else, such as polygon, text or cell
			/// features, the element's envelope. An unknown error code throws before any figure is
			/// made.
			/// </summary>
			public bool AppendError(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, eErrorStates eErrorState, LORVETEC.Graphics.GeomEngine.tPoint3D oLocation)
			{
				cFeature pTypedErrorPoint = m_oEcfContext.GetFeature(iErrorCode);
				if(pTypedErrorPoint == null)
					throw new Exception(string.Format(LORVETEC.Data.ResourceHelper.GetString("EcfConfiguration.PromptInvalidErrorID"), iErrorCode.ToString(), m_oEcfContext.SourceName));
				
				if(pTypedErrorPoint.IsPointType() == true || pTypedErrorPoint.IsLineType() == true)
					return AppendError(oElement, iErrorCode, eErrorState, oLocation, eFigureTypes.Point);
				
				else if(pTypedErrorPoint.IsEllipseType() == true)
					return AppendError(oElement, iErrorCode, eErrorState, oLocation, eFigureTypes.Ellipse);

				return AppendError(oElement, iErrorCode, eErrorState, oLocation, eFigureTypes.Envelope);
			}

			public bool AppendError(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, eErrorStates eErrorState)
			{
				return AppendError(oElement, iErrorCode, eErrorState, new LORVETEC.Graphics.GeomEngine.tPoint3D(true));
			}

			/// <summary>
			/// The non-short-circuit |= lets every element be processed. The result is true when at
			/// least one error was added.
			/// </summary>
			public bool AppendError(LORVETEC.Graphics.GeomEngine.cElements oElements, int iErrorCode, eErrorStates eErrorState)
			{
				bool bRet = false;
				foreach(LORVETEC.Graphics.GeomEngine.cElement oElement in oElements)
					bRet |= AppendError(oElement, iErrorCode, eErrorState);
				return bRet;
			}

			public event cErrorsHandler.AddedErrorEventHandler OnAddedError
			{
				add
				{
					m_oAddedErrorHandler += value;
				}
				remove
				{
					m_oAddedErrorHandler -= value;
				}
			}

			public event cErrorsHandler.AddingErrorEventHandler OnAddingError
			{
				add
				{
					m_oAddingErrorHandler += value;
				}
				remove
				{
					m_oAddingErrorHandler -= value;
				}
			}

			/// <summary>
			/// Snapshot of the elements that have errors, in hashtable order. Later appends do not
			/// change it.
			/// </summary>
			public LORVETEC.Graphics.GeomEngine.cElement[] AvaliableElementsWithErrors()
			{
				int index = 0;
				LORVETEC.Graphics.GeomEngine.cElement[] pElements = new LORVETEC.Graphics.GeomEngine.cElement[m_hErrorsList.Count];
				foreach(LORVETEC.Graphics.GeomEngine.cElement oElement in m_hErrorsList.Keys)
					pElements[index++] = oElement;
				return pElements;
			}

			/// <summary>
			/// A null code list returns every error. An element without errors gives an empty
			/// array, not null.
			/// </summary>
			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, int[] pErrorCodes)
			{
				cErrorElementList oErrorCollection = (cErrorElementList)m_hErrorsList[oElement];
				if(oErrorCollection != null)
				{
					ArrayList oErrorsSubset = new ArrayList();
					foreach(cErrorItem oErrorItem in oErrorCollection.ErrorList)
						if(pErrorCodes == null || oErrorItem.IsAsErrorCode(pErrorCodes))
							oErrorsSubset.Add(oErrorItem);
					return (cErrorItem[])oErrorsSubset.ToArray(typeof(cErrorItem));
				}
				return new cErrorItem[0];
			}

			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode)
			{
				return GetErrors(oElement, new int[]{iErrorCode});
			}

			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElement oElement)
			{
				return GetErrors(oElement, null);
			}

			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, int[] pErrorCodes, eErrorStates eErrorState)
			{
				cErrorElementList oErrorCollection = (cErrorElementList)m_hErrorsList[oElement];
				if(oErrorCollection != null)
				{
					ArrayList oErrorsSubset = new ArrayList();
					foreach(cErrorItem oErrorItem in oErrorCollection.ErrorList)
						if(oErrorItem.IsAsErrorCode(pErrorCodes, eErrorState) == true)
							oErrorsSubset.Add(oErrorItem);
					return (cErrorItem[])oErrorsSubset.ToArray(typeof(cErrorItem));
				}
				return new cErrorItem[0];
			}

			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, eErrorStates eErrorState)
			{
				return GetErrors(oElement, new int[]{iErrorCode}, eErrorState);
			}

			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, eErrorStates eErrorState)
			{
				return GetErrors(oElement, null, eErrorState);
			}

			/// <summary>
			/// Concatenates each element's matches in the collection's order.
			/// </summary>
			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElements oElements, int[] pErrorCodes)
			{
				ArrayList pErrors = new ArrayList();
				cErrorItem[] pElementErrors;
				foreach(LORVETEC.Graphics.GeomEngine.cElement oElement in oElements)
					if((pElementErrors = this.GetErrors(oElement, pErrorCodes)) != null && pElementErrors.GetLength(0) > 0)
						pErrors.AddRange(pElementErrors);
				return (cErrorItem[])pErrors.ToArray(typeof(cErrorItem));
			}

			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElements oElements, int iErrorCode)
			{
				return GetErrors(oElements, new int[]{iErrorCode});
			}

			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElements oElements)
			{
				return GetErrors(oElements, null);
			}

			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElements oElements, int[] pErrorCodes, eErrorStates eErrorState)
			{
				ArrayList pErrors = new ArrayList();
				cErrorItem[] pElementErrors;
				foreach(LORVETEC.Graphics.GeomEngine.cElement oElement in oElements)
					if((pElementErrors = this.GetErrors(oElement, pErrorCodes, eErrorState)) != null && pElementErrors.GetLength(0) > 0)
						pErrors.AddRange(pElementErrors);
				return (cErrorItem[])pErrors.ToArray(typeof(cErrorItem));
			}

			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElements oElements, int iErrorCode, eErrorStates eErrorState)
			{
				return GetErrors(oElements, new int[]{iErrorCode}, eErrorState);
			}

			public cErrorItem[] GetErrors(LORVETEC.Graphics.GeomEngine.cElements oElements, eErrorStates eErrorState)
			{
				return GetErrors(oElements, null, eErrorState);
			}

			/// <summary>
			/// Walks backwards so RemoveAt does not shift items not yet visited. The count drops
			/// once per removed item, and an element left with no errors is removed from the table.
			/// </summary>
			public bool RemoveErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, int[] pErrorCodes)
			{
				bool bRemoved = false;
				cErrorElementList oErrorCollection = (cErrorElementList)m_hErrorsList[oElement];
				if(oErrorCollection != null)
				{
					ArrayList oErrors = oErrorCollection.ErrorList;
					for(int i = oErrors.Count - 1; i >= 0; --i)
					{
						cErrorItem oErrorItem = (cErrorItem)oErrors[i];
						if(pErrorCodes == null || oErrorItem.IsAsErrorCode(pErrorCodes) == true)
						{
							this.m_iTotalErrorsCount--;
							oErrors.RemoveAt(i);
							bRemoved = true;
						}
					}
					if(oErrors.Count == 0)
						m_hErrorsList.Remove(oElement);
				}
				return bRemoved;
			}

			public bool RemoveErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode)
			{
				return RemoveErrors(oElement, new int[]{iErrorCode});
			}

			public bool RemoveErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, int[] pErrorCodes, eErrorStates eErrorState)
			{
				bool bRemoved = false;
				cErrorElementList oErrorCollection = (cErrorElementList)m_hErrorsList[oElement];
				if(oErrorCollection != null)
				{
					ArrayList oErrors = oErrorCollection.ErrorList;
					for(int i = oErrors.Count - 1; i >= 0; --i)
					{
						cErrorItem oErrorItem = (cErrorItem)oErrors[i];
						if(oErrorItem.IsAsErrorCode(pErrorCodes, eErrorState) == true)
						{
							this.m_iTotalErrorsCount--;
							oErrors.RemoveAt(i);
							bRemoved = true;
						}
					}
					if(oErrors.Count == 0)
						m_hErrorsList.Remove(oElement);
				}
				return bRemoved;
			}

			public bool RemoveErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, eErrorStates eErrorState)
			{
				return RemoveErrors(oElement, new int[]{iErrorCode}, eErrorState);
			}

			public bool RemoveErrors(LORVETEC.Graphics.GeomEngine.cElement oElement, eErrorStates eErrorState)
			{
				return RemoveErrors(oElement, null, eErrorState);
			}

			/// <summary>
			/// Drops all of an element's errors at once and subtracts their number from the total.
			/// </summary>
			public bool RemoveErrors(LORVETEC.Graphics.GeomEngine.cElement oElement)
			{
				cErrorElementList oErrorCollection = (cErrorElementList)m_hErrorsList[oElement];
				if(oErrorCollection != null)
				{
					this.m_iTotalErrorsCount -= oErrorCollection.ErrorList.Count;
					m_hErrorsList.Remove(oElement);
					return true;
				}
				return false;
			}

			public void Clear()
			{
				this.m_iTotalErrorsCount = 0;
				m_hErrorsList.Clear();
				m_hErrorsTemporalList.Clear();
			}

			/// <summary>
			/// When empty, the output directory comes from the source file or the output name, and
			/// otherwise from the temporary folder.
			/// </summary>
			public string	SerializingDirectory = string.Empty;
			public	eSerializingModes	SerializingMode;

			/// <summary>
			/// Builds the error file path as directory + table name + ".error.shp". The directory
			/// comes from SerializingDirectory, else from the source file, overridden by the output
			/// name's directory, and falls back to the temporary path. The table name is "global"
			/// for AllToOne, else taken from the source, overridden by the output name. For
			/// SkipSaving, an existing file in the source's own directory is preferred.
			/// </summary>
			private string CompoundsErrorOutputName(LORVETEC.Graphics.GeomEngine.cGisFile oSourceFile, string sOutputName, eSerializingModes eSerializingMode)
			{
				if(sOutputName == null)
					sOutputName = string.Empty;
				
				string sDirName = SerializingDirectory;
				string sTableName = "global";
				if(sDirName.Length <= 0)
				{
					if(oSourceFile != null && LORVETEC.Graphics.GeomEngine.IGisRecordset.IsKindOfSourceFile(oSourceFile.SourceType) == true)
						sDirName = Path.GetDirectoryName(oSourceFile.SourceName);
					if(sOutputName.Length > 0)
						sDirName = Path.GetDirectoryName(sOutputName);
				}
				sDirName = System.FileHelper.NormalizeDirectory(sDirName.Length > 0 ? sDirName : Path.GetTempPath());

				if(eSerializingMode != eSerializingModes.AllToOne)
				{
					if(oSourceFile != null)
						sTableName = LORVETEC.Graphics.GeomEngine.IGisRecordset.ExtractTableName(oSourceFile.SourceName);
					if(sOutputName.Length > 0)
						sTableName = LORVETEC.Graphics.GeomEngine.IGisRecordset.ExtractTableName(sOutputName);
				}

				if(eSerializingMode == eSerializingModes.SkipSaving)
				{
					string psPath1 = sDirName + sTableName + ".error.shp";
					if(File.Exists(psPath1) == false && oSourceFile != null && LORVETEC.Graphics.GeomEngine.IGisRecordset.IsKindOfSourceFile(oSourceFile.SourceType) == true)
						psPath1 = System.FileHelper.NormalizeDirectory(Path.GetDirectoryName(oSourceFile.SourceName)) + sTableName + ".error.shp";
					if(File.Exists(psPath1) == true)
						return psPath1;
				}

				return (sDirName + sTableName + ".error.shp");
			}

			/// <summary>
			/// Writes unresolved errors to a fresh line file with six fields, one row per error.
			/// The file is fed from the source file's elements, the parked lists or the element
			/// lists. Rows record the source name, the element's position, the state and the
			/// location text. Returns false without writing for SkipSaving or when no errors are
			/// held, and deletes the file again if no row was written.
			/// </summary>
			internal bool SaveAs(LORVETEC.Graphics.GeomEngine.cGisFile oSourceFile, string sOutputName, eSerializingModes eSerializingMode, bool bCreateSpatialIndexes, AddedErrorEventHandler OnSavedErrorEvent)
			{
				if(eSerializingMode == eSerializingModes.SkipSaving || (m_hErrorsList.Count <= 0 && m_hErrorsTemporalList.Count <= 0))
					return false;

				bool bTemporalSourceAccessable = oSourceFile != null && (oSourceFile.State & LORVETEC.Graphics.GeomEngine.eGeometryStates.IsTemporalSource) != 0;
				string sSourceName = sOutputName;
				// Rows store the output name unless the source is a real file, meaning not a
				// temporary source and not an in-memory session.
				if(oSourceFile != null && bTemporalSourceAccessable == false && oSourceFile.FeatureCursor.IsMemSession() == false)
					sSourceName = oSourceFile.SourceName;
				if(sSourceName == null)
					sSourceName = string.Empty;

				sOutputName = CompoundsErrorOutputName(oSourceFile, sOutputName, eSerializingMode);
				LORVETEC.Graphics.GeomEngine.IGisRecordset.DeleteSource(sOutputName);
				LORVETEC.Graphics.GeomEngine.cFieldDef[] pTableFields = {new LORVETEC.Graphics.GeomEngine.cFieldDef("shape", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Point), new LORVETEC.Graphics.GeomEngine.cFieldDef("Feature", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer, 11, 0), new LORVETEC.Graphics.GeomEngine.cFieldDef("source", LORVETEC.Graphics.GeomEngine.ePropertyTypes.String, 255, 0), new LORVETEC.Graphics.GeomEngine.cFieldDef("elerecord", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer, 11, 0), new LORVETEC.Graphics.GeomEngine.cFieldDef("state", LORVETEC.Graphics.GeomEngine.ePropertyTypes.Integer, 11, 0), new LORVETEC.Graphics.GeomEngine.cFieldDef("location", LORVETEC.Graphics.GeomEngine.ePropertyTypes.String, 64, 0)};
				LORVETEC.Graphics.GeomEngine.cFieldsDef oErrorTableFields = new LORVETEC.Graphics.GeomEngine.cFieldsDef(pTableFields);
				cErrorElementList oTmpCollection = null;
				LORVETEC.Graphics.GeomEngine.cElement oTmpException = null;
				bool bSaved = false;
				int idTmpException = -1;

				LORVETEC.Graphics.GeomEngine.cGisFile oOutputFile = new LORVETEC.Graphics.GeomEngine.cGisFile();
				if(oSourceFile != null)
					oOutputFile.AssignTransformers(oSourceFile);
				oOutputFile.Create(sOutputName, LORVETEC.Graphics.GeomEngine.eShapeFileType.LineZ, oErrorTableFields, (Hashtable)null);
				// With a source file, its elements are walked in order. Without one, the parked
				// keys are used when any exist, otherwise the element keys.
				IEnumerator oEnum = oSourceFile != null ? (IEnumerator)oSourceFile.FeatureCursor.GetEnumerator(false) : (m_hErrorsTemporalList.Count > 0 ? m_hErrorsTemporalList.Keys.GetEnumerator() : m_hErrorsList.Keys.GetEnumerator());
				while(oEnum.MoveNext())
				{
					if(oEnum.Current is string)
					{
						oTmpCollection = (cErrorElementList)m_hErrorsTemporalList[oEnum.Current];
						oTmpException = oTmpCollection.m_oElement;
					}
					else
					{
						oTmpCollection = null;
						oTmpException = oEnum.Current as LORVETEC.Graphics.GeomEngine.cElement;
					}

					// Deleted elements are skipped without advancing the index. For example, live,
					// deleted, live give elerecord 0 and 1, the numbering LoadFromFile rebuilds.
					if((oTmpException.State & LORVETEC.Graphics.GeomEngine.eGeometryStates.Deleted) == 0)
					{
						// Serializar los errores de un archivo temporal.
						idTmpException = oSourceFile == null ? oTmpException.id : (idTmpException + 1);
						// Trae la lista de errores si se proviene de un archivo temporal.
						if(oTmpCollection == null && bTemporalSourceAccessable == true)
						{
							// A temporary source finds its errors under the key built from the
							// source name and the position.
							string sTmpKeyName = oSourceFile.SourceName.ToLower() + "->" + idTmpException;
							oTmpCollection = (cErrorElementList)m_hErrorsTemporalList[sTmpKeyName];
						}
						else if(oTmpCollection == null)
							oTmpCollection = (cErrorElementList)m_hErrorsList[oTmpException];

						if(oTmpCollection != null)
							foreach(cErrorItem oError in oTmpCollection.ErrorList)
								if((oError.State & cErrorsHandler.eErrorStates.Resolved) == 0)
								{
									// Written as "x, y, z" with the EngCultureInfo format, or
									// empty for a dummy location. LoadFromFile parses this text
									// back into a point.
									string sLocation = oError.Location.IsDummy() ? System.String.Empty : string.Format(System.ClassHelper.EngCultureInfo, "{0}, {1}, {2}", oError.Location.x, oError.Location.y, oError.Location.z);
									LORVETEC.Graphics.GeomEngine.cElement oTmpCloned = oError.Figure.Clone(LORVETEC.Graphics.GeomEngine.eAssignDataModes.Clone, LORVETEC.Graphics.GeomEngine.eAssignDataModes.ObjectReference);
									oTmpCloned.pProperties = oErrorTableFields.ToProperties(oError.Figure.pProperties);
									oTmpCloned.SetProperty("source", sSourceName);
									oTmpCloned.SetProperty("elerecord", idTmpException);
									oTmpCloned.SetProperty("state", (int)oError.State);
									oTmpCloned.SetProperty("location", sLocation);
									oTmpCloned = oOutputFile.AppendElement(oTmpCloned, true);
									oOutputFile.FeatureCursor.ReleaseElement(oTmpCloned.id);
									
									if(OnSavedErrorEvent != null) 
										OnSavedErrorEvent(this.m_oEcfContext, oTmpException, oError.Code, oError.State, oError.Location, oError.Figure);

									bSaved = true;
								}
					}
				}
				oOutputFile.Close();
				oOutputFile.Dispose();
				oOutputFile = null;

				// The output is deleted when no row was written, so no empty error file is left
				// behind.
				if(bSaved == false)
					LORVETEC.Graphics.GeomEngine.IGisRecordset.DeleteSource(sOutputName);
				return bSaved;
			}

			/// <summary>
			/// With no source file, rows take elerecord from each element's own id and every error
			/// goes to "global".
			/// </summary>
			public bool SaveAs(string sOutputName, bool bCreateSpatialIndexes, AddedErrorEventHandler OnSavedErrorEvent)
			{
				return SaveAs(null, sOutputName, eSerializingModes.AllToOne, bCreateSpatialIndexes, OnSavedErrorEvent);
			}

			public bool SaveAs(LORVETEC.Graphics.GeomEngine.cGisFile oSourceFile, bool bCreateSpatialIndexes, AddedErrorEventHandler OnSavedErrorEvent)
			{
				return SaveAs(oSourceFile, null, this.SerializingMode, bCreateSpatialIndexes, OnSavedErrorEvent);
			}

			/// <summary>
			/// Rebuilds errors only for rows whose source matches this file, ignoring case. The
			/// element is the elerecord-th one that is not deleted, as SaveAs numbers them, and rows
			/// whose feature is not in the catalogue are skipped.
			/// </summary>
			public bool LoadFromFile(LORVETEC.Graphics.GeomEngine.cGisFile oSourceFile, LORVETEC.Graphics.GeomEngine.cGisFile.AddedElementEventHandler OnAddedElementEvent)
			{
				// Builds the path with the current SerializingMode, which must be the mode used
				// when saving for the same file to be found.
				string sPath = CompoundsErrorOutputName(oSourceFile, null, this.SerializingMode);
				bool bRet = false;
				if(oSourceFile != null && File.Exists(sPath))
				{
					LORVETEC.Graphics.GeomEngine.cGisFile oExceptionfile = new LORVETEC.Graphics.GeomEngine.cGisFile();
					oExceptionfile.AssignTransformers(oSourceFile);
					oExceptionfile.Open(sPath, true, false);
					// Deleted elements keep their slot in an open source until it is saved and
					// opened again, so elerecord is mapped over the slots that are not deleted.
					ArrayList oRecords = new ArrayList();
					// Slots that are null count as live, the same as SaveAs.
					LORVETEC.Graphics.GeomEngine.cElements oSlots = oSourceFile.FeatureCursor.m_oElements;
					for(int iSlot = 0, iSlots = oSourceFile.FeatureCursor.NumElements; iSlot < iSlots; iSlot++)
						if(oSlots[iSlot] == null || (oSlots[iSlot].State & LORVETEC.Graphics.GeomEngine.eGeometryStates.Deleted) == 0)
							oRecords.Add(iSlot);
					foreach(LORVETEC.Graphics.GeomEngine.cElement oTmp in oExceptionfile.FeatureCursor)
					{
						string sName = oTmp.GetProperty("source").Value.ToString();
						if(string.Compare(sName, oSourceFile.SourceName, true) == 0)
						{
							int idFeature = (int)oTmp.GetProperty("Feature").Value;
							int idTmpException = (int)oTmp.GetProperty("elerecord").Value;
							cFeature oSymbologyError = m_oEcfContext.GetFeature(idFeature);
							if(oSymbologyError != null)
							{
								LORVETEC.Graphics.GeomEngine.cElement oFigureError, oCloned;
								LORVETEC.Graphics.GeomEngine.tPoint3D oLocation;
								// An elerecord outside the live slots leaves the row unused.
								oFigureError = idTmpException >= 0 && idTmpException < oRecords.Count ? oSourceFile.FeatureCursor.GetElement((int)oRecords[idTmpException], true) : null;
								if(oFigureError != null)
								{
									// Busca la localización del error.
									string sLocation = oTmp.GetProperty("location").Value.ToString();
									oLocation = sLocation.Length > 0 ? new LORVETEC.Graphics.GeomEngine.tPoint3D(sLocation) : new LORVETEC.Graphics.GeomEngine.tPoint3D(true);
									oCloned = oTmp.Clone(LORVETEC.Graphics.GeomEngine.eAssignDataModes.Clone, LORVETEC.Graphics.GeomEngine.eAssignDataModes.ObjectReference);
									MakeErrorFigureProperties(oCloned, oSymbologyError);
									oCloned.idFeature = idFeature;
									if((oFigureError.State & LORVETEC.Graphics.GeomEngine.eGeometryStates.IsFlagElement) != 0)
										oCloned.State |= LORVETEC.Graphics.GeomEngine.eGeometryStates.IsFlagElement;
									// Goes through the full append, so the adding event, the
									// duplicate check and the count apply as for new errors.
									AppendError(oFigureError, idFeature, (eErrorStates)System.ClassHelper.ToInt32(oTmp.GetProperty("state").Value), oLocation, oCloned);
									bRet = true;
								}
							}
						}
					}
					oExceptionfile.Close();
					oExceptionfile.Dispose();
				}
				return bRet;
			}
		}

		#endregion

		#region cErrorList
		/// <summary>
		/// ArrayList with a typed indexer over error items.
		/// </summary>
		public class cErrorList: System.Collections.ArrayList
		{
			public cErrorItem this[int index]
			{
				get{return (cErrorItem) base[index];}
				set{base[index] = value;}
			}

			public cErrorList(): base(){}
		}
		#endregion

		#region cErrorItem
		
		/// <summary>
		/// One error on an element. Only State can change after construction, for example to mark
		/// it Resolved, which SaveAs then skips.
		/// </summary>
		public class cErrorItem
		{
			public readonly cErrorElementList OwnerList;
			public readonly int Code;
			public readonly LORVETEC.Graphics.GeomEngine.tPoint3D	Location;
			public readonly LORVETEC.Graphics.GeomEngine.cElement	Figure;
			public cErrorsHandler.eErrorStates State;

			private cErrorItem(){}

			internal cErrorItem(cErrorElementList oOwnerList, int iErrorCode, cErrorsHandler.eErrorStates eErrorState, LORVETEC.Graphics.GeomEngine.tPoint3D oLocation, LORVETEC.Graphics.GeomEngine.cElement oErrorFigure)
			{
				OwnerList	= oOwnerList;
				Code		= iErrorCode;
				State		= eErrorState;
				Figure		= oErrorFigure;
				Location	= oLocation;
			}

			/// <summary>
			/// Every bit in eErrorState must be set on the item, so Normal (0) matches any state. A
			/// null code list matches any code, so the state still filters when no codes are given.
			/// </summary>
			internal bool IsAsErrorCode(int[] pErrorCodes, cErrorsHandler.eErrorStates eErrorState)
			{
				if((this.State & eErrorState) != eErrorState)
					return false;
				if(pErrorCodes == null)
					return true;
				foreach(int iErrorCode in pErrorCodes)
					if(iErrorCode == this.Code)
						return true;
				return false;
			}

			/// <summary>
			/// Every bit of the given state must be set, so Normal (0) matches any item.
			/// </summary>
			internal bool IsAsErrorCode(cErrorsHandler.eErrorStates eErrorState)
			{
				return ((this.State & eErrorState) == eErrorState);
			}

			/// <summary>
			/// Callers test pErrorCodes for null first, because this loop needs an array.
			/// </summary>
			internal bool IsAsErrorCode(int[] pErrorCodes)
			{
				foreach(int iErrorCode in pErrorCodes)
					if(iErrorCode == this.Code)
						return true;
				return false;
			}
		}


		/// <summary>
		/// An element's errors. m_oElement is rewritten when the list is moved to another element.
		/// </summary>
		public class cErrorElementList
		{
			internal LORVETEC.Graphics.GeomEngine.cElement	m_oElement;
			public readonly cErrorList		ErrorList = new cErrorList();

			private cErrorElementList(){}

			internal cErrorElementList(LORVETEC.Graphics.GeomEngine.cElement oElement)
			{
				this.m_oElement = oElement;
			}

			/// <summary>
			/// Creates the list with its first error.
			/// </summary>
			internal cErrorElementList(LORVETEC.Graphics.GeomEngine.cElement oElement, int iErrorCode, cErrorsHandler.eErrorStates eErrorState, LORVETEC.Graphics.GeomEngine.tPoint3D oLocation, LORVETEC.Graphics.GeomEngine.cElement oErrorFigure) : this(oElement)
			{
				bool bAlreadyExist;
				this.AppendError(iErrorCode, eErrorState, oLocation, oErrorFigure, out bAlreadyExist);
			}

			public LORVETEC.Graphics.GeomEngine.cElement Element
			{
				get{return m_oElement;}
			}

			/// <summary>
			/// Returns the existing item and sets bAlreadyExist when one has the same code, a
			/// location within tolerance and equal geometry. The existing item keeps its state.
			/// Otherwise a new item is added at the end.
			/// </summary>
			internal cErrorItem AppendError(int iErrorCode, cErrorsHandler.eErrorStates eErrorState, LORVETEC.Graphics.GeomEngine.tPoint3D oLocation, LORVETEC.Graphics.GeomEngine.cElement oErrorFigure, out bool bAlreadyExist)
			{
				bAlreadyExist = false;
				foreach(cErrorItem oErrorItem in this.ErrorList)
					if(oErrorItem.Code == iErrorCode && LORVETEC.Graphics.GeomEngine.tPoint3D.CmpDp3dTol(oErrorItem.Location, oLocation) && oErrorItem.Figure.Geometry.AreEquals(oErrorFigure.Geometry))
					{
						bAlreadyExist = true;
						return oErrorItem;
					}
				cErrorItem oNewItem = new cErrorItem(this, iErrorCode, eErrorState, oLocation, oErrorFigure);
				this.ErrorList.Add(oNewItem);
				return oNewItem;
			}

			/// <summary>
			/// A null code list returns every error, as in the handler's GetErrors.
			/// </summary>
			public cErrorItem[] GetErrors(int[] pErrorCodes)
			{
				ArrayList oErrorsSubset = new ArrayList();
				foreach(cErrorItem oErrorItem in ErrorList)
					if(pErrorCodes == null || oErrorItem.IsAsErrorCode(pErrorCodes) == true)
						oErrorsSubset.Add(oErrorItem);
				return (cErrorItem[])oErrorsSubset.ToArray(typeof(cErrorItem));
			}

			public cErrorItem[] GetErrors(int iErrorCode)
			{
				return GetErrors(new int[]{iErrorCode});
			}

			public cErrorItem[] GetErrors()
			{
				return GetErrors(null);
			}

			public cErrorItem[] GetErrors(int[] pErrorCodes, cErrorsHandler.eErrorStates eErrorState)
			{
				ArrayList oErrorsSubset = new ArrayList();
				foreach(cErrorItem oErrorItem in ErrorList)
					if(oErrorItem.IsAsErrorCode(pErrorCodes, eErrorState) == true)
						oErrorsSubset.Add(oErrorItem);
				return (cErrorItem[])oErrorsSubset.ToArray(typeof(cErrorItem));
			}

			public cErrorItem[] GetErrors(int iErrorCode, cErrorsHandler.eErrorStates eErrorState)
			{
				return GetErrors(new int[]{iErrorCode}, eErrorState);
			}

			public cErrorItem[] GetErrors(cErrorsHandler.eErrorStates eErrorState)
			{
				return GetErrors(null, eErrorState);
			}
		}

		#endregion
	}
}
