/*
 * Presents up to four companion shapefiles as one recordset: points, lines, polygons and text,
 * each named by adding a suffix to the source's base name. Open fills a Hashtable that maps a
 * global record number to a pair of record index and owning file, file by file in suffix order,
 * and merges each file's extent. Reads go through SetCurrentFpos, which caches the current pair
 * and moves the owning file to that record, so field reads and writes then act on that file.
 * Create makes the kind files that the shape type selects, plus a text file, and writes an empty
 * file at the source path. AppendElement routes each element to a kind file by its geometry and
 * text state, creates that file if it is missing, and extends the index.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Collections;
using System.Web.Services.Configuration;
using LORVETEC.Graphics.Win32;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Summary description for cDvsFileIO.
	/// </summary>
	internal class cDvsFileIO : IGisRecordset,IDisposable {
		//======================================
		private cExtent m_oExtent = new cExtent(true);
		/// <summary>
		/// Base path from which every kind-file name is derived; AppendElement builds missing file
		/// names from it, so Open or Create must set it first.
		/// </summary>
		private string m_sFileName = "";
		/// <summary>
		/// Slots follow the order of m_pShpSuffixes; a null array means closed, and a null slot
		/// means that kind has no file.
		/// </summary>
		private cShpFileIO[] m_pShpFiles;
		//======================================
		private class _cItemIpos {
			/// <summary>
			/// Record position inside FileIO, not the global record number.
			/// </summary>
			public int index;
			public cShpFileIO FileIO;
			public _cItemIpos(int index, cShpFileIO oFileIO)  {
				this.index = index;
				this.FileIO = oFileIO;
			}
		};
		//======================================
		private Hashtable m_mElmsIpos = new Hashtable();
		/// <summary>
		/// The suffix order fixes what each slot means: 0 points, 1 lines, 2 polygons, 3 text.
		/// GetFileIndex and the feature codes rely on this order. Example: source "C:\d\map.dvs"
		/// gives "C:\d\mapln.shp" for slot 1.
		/// </summary>
		private static string[] m_pShpSuffixes = new String[] {"pt", "ln", "rc", "tx"};
		/// <summary>
		/// Entry for m_iRecordIndex; GetFieldValue and SetFieldValue act on its file.
		/// </summary>
		private _cItemIpos m_oItemIpos = null;
		//======================================
		public cDvsFileIO() {
			this.m_oExtent = new cExtent(true);
		}
		~cDvsFileIO() {
			this.Dispose();
		}
		public void Dispose() {
			if (IsOpen()) Close();
		}
		//======================================
		public override bool Open(String sSourceName, bool bReadOnly) {
			// Closing first discards any earlier index, fields and files, so keys restart at 0.
			Close();
			int iRecordCount = 0;
			bool bOpenSomeFile = false;

			//-------------------------------------
			//abrir ficheros
			m_pShpFiles = new cShpFileIO[4];
			// Example: "C:\d\map.dvs" becomes "C:\d\map", and the suffix plus ".shp" is appended
			// to that.
			String sFullName = Path.Combine(Path.GetDirectoryName(sSourceName), Path.GetFileNameWithoutExtension(sSourceName));
			for (int i = 0, kindCount = m_pShpFiles.GetLength(0); i < kindCount; i++) {
				if (File.Exists(sFullName + m_pShpSuffixes[i] + ".shp")) {
					int iShape, shapeCount;
					// A kind file takes its place only once it is open.
					cShpFileIO oFileIO = new cShpFileIO();
					// A kind file that fails to open is skipped, and the other kinds still load.
					if (oFileIO.Open(sFullName + m_pShpSuffixes[i] + ".shp", bReadOnly) == false) {
						continue;
					}
					m_pShpFiles[i] = oFileIO;
					//formar indice informacion sobre los objetos de todos los ficheros
					for (iShape = 0, shapeCount = oFileIO.GetRecordCount(); iShape < shapeCount; iShape++) {
						m_mElmsIpos.Add(iRecordCount++, new _cItemIpos(iShape, oFileIO));
					}
					//formar extension global
					m_oExtent.Add(oFileIO.GetExtent());
					bOpenSomeFile = true;
				}
			}
			// This fails only when no kind file opened, and leaves the source closed. Opened files
			// with zero records still succeed, but no current record is set.
			if (bOpenSomeFile == false) { m_pShpFiles = null; return false; }

			// The count is also the key the next appended element takes in the index.
			m_iRecordCount = iRecordCount;
			if (iRecordCount > 0) {
				// Positions on the first record, so field reads work right after opening.
				SetCurrentFpos(0);
			}
			m_sFileName = sSourceName;
			// Built only after the files are open, because it merges their fields; Close cleared
			// the cached definition, so it is rebuilt here.
			GetTableDef();
			return true;
		}
		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters) {
			// Without a seed recordset the request falls back to MultiPatch, the same type
			// GetShapeType reports.
			return this.Create(sSourceName, (oSeedRecordset != null) ? oSeedRecordset.GetShapeType() : eShapeFileType.MultiPatch );
		}
		virtual public bool Create(String sSourceName, eShapeFileType eShapeType) {
			if (eShapeType == eShapeFileType.Null) {
				throw new Exception("No es posible crear un tipo de shape nulo");
			}

			Close();

			m_pShpFiles = new cShpFileIO[4];
			bool bHas3D = IGisRecordset.Is3D(eShapeType);
			// The text kind always holds points, with Z when the requested type is 3D.
			eShapeFileType eShapeTextType = bHas3D ? eShapeFileType.PointZ : eShapeFileType.Point;
			string sFullName = Path.Combine(Path.GetDirectoryName(sSourceName), Path.GetFileNameWithoutExtension(sSourceName));
			if (IGisRecordset.IsPointType(eShapeType)) {
				m_pShpFiles[0] = this.CreateFile(sFullName + m_pShpSuffixes[0] + ".shp", eShapeType);
				m_pShpFiles[3] = this.CreateFile(sFullName + m_pShpSuffixes[3] + ".shp", eShapeTextType, true);
			}
			else if (IGisRecordset.IsLineType(eShapeType)) {
				m_pShpFiles[1] = this.CreateFile(sFullName + m_pShpSuffixes[1] + ".shp", eShapeType);
				m_pShpFiles[3] = this.CreateFile(sFullName + m_pShpSuffixes[3] + ".shp", eShapeTextType, true);
			}
			else if (IGisRecordset.IsPolygonType(eShapeType)) {
				m_pShpFiles[2] = this.CreateFile(sFullName + m_pShpSuffixes[2] + ".shp", eShapeType);
				m_pShpFiles[3] = this.CreateFile(sFullName + m_pShpSuffixes[3] + ".shp", eShapeTextType, true);
			}
			else if (IGisRecordset.IsMulPartType(eShapeType)) {
				// A multi-part type gets all three geometry kinds, each 2D or 3D to match the
				// request.
				m_pShpFiles[0] = this.CreateFile(sFullName + m_pShpSuffixes[0] + ".shp", bHas3D ? eShapeFileType.PointZ : eShapeFileType.Point);
				m_pShpFiles[1] = this.CreateFile(sFullName + m_pShpSuffixes[1] + ".shp", bHas3D ? eShapeFileType.PolyLineZ : eShapeFileType.PolyLine);
				m_pShpFiles[2] = this.CreateFile(sFullName + m_pShpSuffixes[2] + ".shp", bHas3D ? eShapeFileType.PolygonZ : eShapeFileType.Polygon);
				m_pShpFiles[3] = this.CreateFile(sFullName + m_pShpSuffixes[3] + ".shp", eShapeTextType, true);
			}
			else {
				// Returns before the source file is written and before m_sFileName is set.
				return false;
			}
			// Truncates or creates an empty file at the source path; the shapes themselves live in
			// the suffixed files.
			TextWriter oTW = new StreamWriter(sSourceName, false, Encoding.ASCII);
			oTW.Close();
			m_sFileName = sSourceName;

			GetTableDef();
			return true;
		}
		public override void Close() {
			//finalizar la definicion de la tabla interna
			if (m_oFields != null) {
				m_oFields.Clear();
				m_oFields = null;
			}
			//cerrar ficheros
			if (m_pShpFiles != null) {
				for (int i = 0, shapeKindCount = m_pShpFiles.GetLength(0); i < shapeKindCount; i++) {
					if (m_pShpFiles[i] != null) {
						m_pShpFiles[i].Close();
						// Each file is closed and then disposed.
						m_pShpFiles[i].Dispose();
					}
				}
				m_pShpFiles = null;
			}
			//liberacion de campos internos
			m_mElmsIpos.Clear();
			m_iRecordCount = 0;
			m_iRecordIndex = -1;
			m_oItemIpos = null;
			m_sFileName = "";
			m_oExtent.Dummy();
		}
		//======================================
		public override bool IsOpen() {
			return (m_pShpFiles != null);
		}
		public override string GetSourceName() {
			return m_sFileName;
		}
		public override string GetTableName() {
			return System.IO.Path.GetFileNameWithoutExtension(m_sFileName);
		}
		private string GetShortTableName() {
			string sShortName = Win32.Win32.GetShortPathName2(m_sFileName);
			// Falls back to the full name when the short-path lookup gives null or an empty
			// string.
			if (sShortName == null || sShortName.Length <= 0) sShortName = m_sFileName;
			return Path.GetFileNameWithoutExtension( sShortName );
		}
		public override cFieldsDef GetTableDef() {
			// The definition is cached until Close clears it.
			if (m_oFields != null) return m_oFields;

			m_oFields = new cFieldsDef();
			// "shape" is a synthetic first field, so merged indices differ from each file's own
			// field indices. GetFieldValue and SetFieldValue therefore translate by name.
			m_oFields.Add(new cFieldDef("shape", ePropertyTypes.PropertyTypeUInt64, 0, 0));

			//buscar los campos de usuario únicamente
			if (m_pShpFiles != null) {
				for (int i = 0, kindCount = m_pShpFiles.GetLength(0); i < kindCount; i++) {
					if (m_pShpFiles[i] != null) {
						foreach (cFieldDef oFld in m_pShpFiles[i].GetTableDef()) {
							// On a duplicate name, the field from the lowest slot is kept.
							if (m_oFields[oFld.Name] == null) {
								m_oFields.Add(oFld);
							}
						}
					}
				}
			}
			return m_oFields;
		}
		public override double[] GetRangeMD() {
			double min = double.NaN;
			double max = double.NaN;
			if (m_pShpFiles != null) {
				for (int i = 0, kindCount = m_pShpFiles.GetLength(0); i < kindCount; i++) {
					if (m_pShpFiles[i] != null) {
						double[] minmax = m_pShpFiles[i].GetRangeMD();
						// NaN bounds are skipped. Example: ranges {NaN,NaN} and {2,5} give {2,5};
						// if every bound is NaN, NaN is returned.
						if (!double.IsNaN(minmax[0]) && (double.IsNaN(min) || minmax[0] < min)) min = minmax[0];
						if (!double.IsNaN(minmax[1]) && (double.IsNaN(max) || minmax[1] > max)) max = minmax[1];
					}
				}
			}
			double[] range = { min, max };
			return range;
		}

		//======================================
		public override int GetRecordCount() {
			// Recomputed from the index each call and stored, so appends are counted.
			return  m_iRecordCount = m_mElmsIpos.Count;
		}
		//======================================
		public override object GetFieldValue(int index) {
			if (m_oItemIpos != null && index != -1) {
				cFieldsDef oFlds = m_oItemIpos.FileIO.GetTableDef();
				// Translates the merged index into the owning file's index by name. A field that
				// this record's file lacks returns null.
				int indexOfFld = oFlds.IndexOf(m_oFields[index].Name);
				if (indexOfFld == -1) return null;
				object oRet = m_oItemIpos.FileIO.GetFieldValue(indexOfFld);
				// A stored feature of -9999 is reported as a code for its kind: 9997 points, 9998
				// lines, 9999 polygons, 9996 text. FixElemProperties turns any value of 9996 or
				// more back into -9999 on write.
				if (String.Compare(oFlds[indexOfFld].Name, "feature", true) == 0 && Convert.ToInt32(oRet) == -9999) {
					//avtivar proteccion con un feature de noread
					int iFile = this.GetFileIndex(m_oItemIpos.FileIO);
					if (iFile == 1) {		//lineas
						oRet = 9998;
					}
					else if (iFile == 2) {	//poligonas
						oRet = 9999;
					}
					else if (iFile == 3) {	//texto
						oRet = 9996;
					}
					else if (iFile == 0) {	//puntos
						oRet = 9997;
					}
				}
				return oRet;
			}
			return null;
		}
		//======================================
		public void SetFieldValue(int index, object oValue) {
			if (m_oItemIpos != null && index != -1) {
				// Translated by name like GetFieldValue; a field missing from the owning file is
				// ignored.
				index = m_oItemIpos.FileIO.GetTableDef().IndexOf(m_oFields[index].Name);
				if (index != -1) m_oItemIpos.FileIO.SetFieldValue(index, oValue);
			}
		}
		public override void MoveTo(int index) {
			this.SetCurrentFpos(index);
		}
		//======================================
		public override eShapeFileType GetShapeType() {
			return eShapeFileType.MultiPatch;
		}
		public override bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory) {
			if (m_pShpFiles != null) {
				// The total comes from the index and includes every appended record.
				int iTotRecordCount = this.GetRecordCount();
				int iRecordCount = 0;
				int iCopiedRecordCount = 0;

				if (bAssignMemory) ppFposArray = new int[iTotRecordCount];

				// Per-file arrays are concatenated in slot order, the same order Open used for
				// keys.
				for (int i = 0, kindCount = m_pShpFiles.GetLength(0); i < kindCount; i++) {
					if (m_pShpFiles[i] != null) {
						int[] tmpFpos = new int[iRecordCount = m_pShpFiles[i].GetRecordCount()];
						m_pShpFiles[i].LoadFposArray(ref tmpFpos, false);
						// BlockCopy offsets are in bytes, hence sizeof(int). Example: after 3
						// records, the next file starts at byte offset 12.
						Buffer.BlockCopy(tmpFpos, 0, ppFposArray, iCopiedRecordCount * sizeof(int), iRecordCount * sizeof(int));
						iCopiedRecordCount += iRecordCount;
					}
				}
				return (iTotRecordCount > 0);
			}
			return false;
		}
		//======================================
		public override cExtent GetExtent() {
			return m_oExtent;
		}
		//======================================
		public override bool GetElementDef(int index, cElement oElement) {
			if (SetCurrentFpos(index) == false) return false;

			//obtener los puntos del objeto
			if (m_oItemIpos.FileIO.GetElementDef(m_oItemIpos.index, oElement) == false) return false;

			//anotar el thematic mapping como flags
			int iTable = GetFileIndex(m_oItemIpos.FileIO);
			// Text-slot elements get StateText, so GetFileIndex(cElement) sends them back to slot
			// 3 when appended.
			if (iTable == 3) {
				oElement.State |= eGeometryStates.StateText;
			}
			return true;
		}
		//======================================
		public override bool GetElement(int index, cElement oElement, bool bReadingProperties) {
			if (SetCurrentFpos(index) == false) return false;
			//obtener el punto
			bool ok = m_oItemIpos.FileIO.GetElement(m_oItemIpos.index, oElement, bReadingProperties);
			if (ok) {
				//esto nos ayuda a proteger las geometrias NoRead que no esten
				//dentro de la tabla de propiedades de punto
				cProperty oElmAction = oElement.GetProperty("action");
				// An action value of 2 marks the element not to be drawn.
				if (oElmAction != null && Convert.ToInt32(oElmAction.Value) == 2) {
					oElement.State |= eGeometryStates.StateNoDraw;
				}
			}
			return ok;
		}
		//======================================
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties) {
			// Example: a polygon goes to slot 2 whatever its state; a point flagged as text goes
			// to slot 3.
			int iFile = this.GetFileIndex(oElement);
			cShpFileIO oFile = m_pShpFiles[iFile];
			if (oFile == null) {
				string sFullName = Path.Combine(Path.GetDirectoryName(m_sFileName), Path.GetFileNameWithoutExtension(m_sFileName));
				// A missing kind file is created on demand, typed from the element's geometry and
				// extent.
				oFile = m_pShpFiles[iFile] = this.CreateFile(sFullName + m_pShpSuffixes[iFile] + ".shp", oElement);
			}

			if (oFile != null) {
				oUseProperties = FixElemProperties(oFile, oElement, oUseProperties);
				int iRet = oFile.AppendElement(oElement, oUseProperties);
				// The new global key is the running count, mapped to the file's last record, which
				// is the one just appended.
				m_mElmsIpos.Add(m_iRecordCount++, new _cItemIpos(oFile.GetRecordCount() - 1, oFile));
				return iRet;
			}
			return -1;
		}
		//======================================
		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties) {
			//obtener info
			_cItemIpos oItemIpos = this.GetCurrentFpos(index);
			if (oItemIpos != null) {
				oUseProperties = FixElemProperties(oItemIpos.FileIO, oElement, oUseProperties);
				// Updated in place, so the index mapping stays unchanged.
				return oItemIpos.FileIO.UpdateElement(oItemIpos.index, oElement, oUseProperties);
			}
			return -1;
		}
		//======================================
		public override bool DeleteElement(int index) {
			//obtener info
			_cItemIpos oItemIpos = GetCurrentFpos(index);
			if (oItemIpos == null) return false;
			
			//borrar el punto
			if (oItemIpos.FileIO.DeleteElement(oItemIpos.index) == false) return false;
			return true;
		}

		//******************************************************
		//********** Funciones internas de SHAPEFILE ***********
		// Aqui debajo se codifican funciones locales
		//           (Uso interno)
		//******************************************************
		private bool SetCurrentFpos(int index) {
			// A repeated index skips the lookup; Close sets m_iRecordIndex to -1, so the first
			// call after it always looks up.
			if (index == m_iRecordIndex && m_mElmsIpos != null) return true;

			m_oItemIpos = GetCurrentFpos(index);
			if (m_oItemIpos != null) {
				m_oItemIpos.FileIO.MoveTo(m_oItemIpos.index);
				m_iRecordIndex = index;
				return true;
			}
			return false;
		}
		//======================================
		private _cItemIpos GetCurrentFpos(int index) {
			// A Hashtable returns null for a missing key, so an unknown index yields null.
			object cont = m_mElmsIpos[index];
			if (cont == null) return null;
			else return (_cItemIpos)cont;
		}
		//======================================
		private int GetFileIndex(cElement oElement) {
			// Geometry is checked before text state, so a polyline flagged as text still goes to
			// slot 1; any other type without the flag defaults to points.
			int iFile = 0;
			if (oElement.Type == eGeometryTypes.GeoPolyline) {
				iFile = 1;
			}
			else if (oElement.Type == eGeometryTypes.GeoPolygon) {
				iFile = 2;
			}
			else if ((oElement.State & eGeometryStates.StateText) != 0) {
				iFile = 3;
			}
			return iFile;
		}
		//======================================
		//returns file index
		private int GetFileIndex(cShpFileIO oFileIO) {
			if (m_pShpFiles != null) {
				for (int i = 0, fileCount = m_pShpFiles.GetLength(0); i < fileCount; i++) {
					if (m_pShpFiles[i] != null && m_pShpFiles[i] == oFileIO) return i;
				}
			}
			// Not found also returns 0, which cannot be told apart from the points slot.
			return 0;
		}
		//======================================
		//filtrara algunas geometrias que son texto renderizado
		private static cProperty[] FixElemProperties(cShpFileIO oFileIO, cElement oElement, cProperty[] oUseProperties) {
			// Falls back to the element's own properties.
			if (oUseProperties == null) oUseProperties = oElement.pProperties;
			if (oUseProperties == null) return null;

			cProperty oProp = null;
			cFieldsDef oFlds = oFileIO.GetTableDef();
			ArrayList oUsePropList = new ArrayList(oUseProperties.GetLength(0));
			for (int i = 0, iPropCount = oUseProperties.GetLength(0); i < iPropCount; i++) {
				oProp = oUseProperties[i];
				// Properties with no column in the target file are dropped.
				if (oFlds.IndexOf(oProp.Name) == -1) {
					//no existe, obviarlo
					continue;
				}
				else {
					//existe ahora comprobar NoRead
					if (string.Compare(oProp.Name, "feature", true) == 0) {
						int oFtr = Convert.ToInt32(oProp.Value);

						// Any feature of 9996 or more is written as -9999 through a new property,
						// leaving the caller's object unchanged. Example: 9998 is stored as -9999.
						if (oFtr >= 9996) {
							oProp = new cProperty(oProp.Name, oProp.Type, -9999);
						}
					}
					oUsePropList.Add(oProp);
				}
			}
			return (cProperty[])oUsePropList.ToArray(typeof(cProperty));
		}
		//======================================
		private cShpFileIO CreateFile(string sSourceName, eShapeFileType eShapeType, bool bIsTextType) {
			cShpFileIO oFile = new cShpFileIO();
			//crear el fichero .shp
			if (oFile.Create(sSourceName, eShapeType) == false) {
				// On failure the slot receives null, and AppendElement then returns -1.
				return null;
			}
			//campos adicionales
			oFile.AddField("Object", ePropertyTypes.PropertyTypeInt32, 11,0);
			oFile.AddField("Feature", ePropertyTypes.PropertyTypeInt32, 11,0);
			oFile.AddField("Action", ePropertyTypes.PropertyTypeInt32, 11,0);
			//campos adicionales para texto
			if (bIsTextType) {
				oFile.AddField("Text",ePropertyTypes.PropertyTypeText,100,0);
				oFile.AddField("Font", ePropertyTypes.PropertyTypeInt32, 11,0);
				oFile.AddField("Rotation", ePropertyTypes.PropertyTypeDouble, 20,5);
				oFile.AddField("Size", ePropertyTypes.PropertyTypeDouble, 20,5);
				oFile.AddField("Just", ePropertyTypes.PropertyTypeInt32, 11,0);
				oFile.AddField("FontName", ePropertyTypes.PropertyTypeText, 32,0);
				oFile.AddField("Color", ePropertyTypes.PropertyTypeInt32, 11,0);
				oFile.AddField("Bold", ePropertyTypes.PropertyTypeBoolean, 1,0);
				oFile.AddField("Italic", ePropertyTypes.PropertyTypeBoolean, 1,0);
				oFile.AddField("Underline", ePropertyTypes.PropertyTypeBoolean, 1,0);
				oFile.AddField("StrikeOut", ePropertyTypes.PropertyTypeBoolean, 1,0);
				oFile.AddField("Dynamic", ePropertyTypes.PropertyTypeInt32, 11,0);
			}
			return oFile;
		}
		//======================================
		private cShpFileIO CreateFile(string sSourceName, eShapeFileType eShapeType) {
			return CreateFile(sSourceName, eShapeType, false);
		}
		//======================================
		private cShpFileIO CreateFile(string sSourceName, cElement oElement) {
			//inicializar el tipo de fichero
			eShapeFileType eShpType = eShapeFileType.Point;
			switch (oElement.Type) {
				case eGeometryTypes.GeoPolygon:
					eShpType = oElement.GetExtent().Is3D() ? eShapeFileType.PolygonZ : eShapeFileType.Polygon;
					break;
				case eGeometryTypes.GeoPolyline:
					eShpType = oElement.GetExtent().Is3D() ? eShapeFileType.PolyLineZ : eShapeFileType.PolyLine;
					break;
				default:
					// Points and all other types fall here; Z is chosen when the element's extent
					// is 3D.
					eShpType = oElement.GetExtent().Is3D() ? eShapeFileType.PointZ : eShapeFileType.Point;
					break;
			}
			// The element's text flag decides whether the label columns are added.
			return CreateFile(sSourceName, eShpType, /* bIsTextType = */ ((oElement.State & eGeometryStates.StateText) != 0) );
		}
	}
}
