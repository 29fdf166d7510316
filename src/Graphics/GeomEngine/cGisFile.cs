/*
 * Wraps one CAD/GIS data source (file, database, web or in-memory) in a handle that pairs an
 * IGisRecordset, which reads and writes records, with a cFeatureCursor whose slots hold the loaded
 * elements. Open or Create must come first, and Close resets the handle for reuse. An edit is
 * either written at once or only flagged in eGeometryStates, on the element and on the file, until
 * Save writes it. Optional OnApplyTransform and OnResetTransform handlers turn source coordinates
 * into display coordinates on load and back again before each write. A quadtree kept in an index
 * file beside the source serves the spatial Search overloads for as long as it still matches the
 * source.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;

using LORVETEC.Graphics.GeomEngine;

using LORVETEC.Catalog.GeoSQL;
using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Element slots in m_oFeatureCursor are indexed like the records in m_oRecordset, and each
	/// element's id is its slot index. The cursor's spatial trees and feature-id list are kept
	/// parallel to those slots by the append, update and delete methods and by Save.
	/// </summary>
	public class cGisFile : IDisposable
	{
		/// <summary>
		/// Empty while nothing is open. Open and Create take their result from its length, Close
		/// empties it again, and the in-memory Open sets it to "__memory__". GetIndexFileName falls
		/// back on it when the recordset's own name yields no index name.
		/// </summary>
		internal String m_sSourceName = String.Empty;
		/// <summary>
		/// File-level flags. GEOMSTATE_TRAFOS is set while transform handlers exist;
		/// GEOMSTATE_MODIFIED and GEOMSTATE_FLUSHABLE are set while edits wait. NeedFlushing may
		/// raise FLUSHABLE from the elements, Save and CancelFlushing clear it, and Close resets
		/// everything to GEOMSTATE_NONE.
		/// </summary>
		public eGeometryStates State = 0;

		/// <summary>
		/// Default source of linked attributes. Whenever OnGettingLkHandler is missing or returns
		/// null for an element's feature, this one loads, writes or deletes the element's linked
		/// properties, and GetTableDef appends its fields. Close sets it back to null.
		/// </summary>
		public cRelGeoDBInfo RelGeoDBInfo = null;

		/// <summary>
		/// Spatial reference code read from the recordset on Open and Create. The SRS overloads of
		/// AppendElement and UpdateElement treat 0, on either side, as unknown and then skip
		/// reprojection.
		/// </summary>
		public int SRS;
		
		protected IGisRecordset m_oRecordset;
		protected cFeatureCursor m_oFeatureCursor;
		protected eSourceTypes m_eSourceType;
		protected cExtent m_oBounds;
		/// <summary>
		/// Starts true, so a handle that was never opened reports read-only and NeedFlushing stays
		/// false; Create sets it to false.
		/// </summary>
		private bool m_bReadOnly = true;
		/// <summary>The index file was written in this session (see Close).</summary>
		private bool m_bSavedIndex = false;
		/// <summary>
		/// Filter dialogs keyed by feature id, created lazily by GetFilterDlg. Close disposes and
		/// clears them but keeps the table; Dispose also drops the table.
		/// </summary>
		protected Hashtable m_oFilterDLGs = null;
	

		/// <summary>
		/// Leaves the handle closed; Open or Create must be called before the element and search
		/// methods use the recordset.
		/// </summary>
		public cGisFile()
		{
			m_oFeatureCursor = new cFeatureCursor();
		}

		/// <summary>
		/// Registers both handlers before anything is loaded, so a later Open can already transform
		/// extents and elements. Either handler alone is enough to raise GEOMSTATE_TRAFOS.
		/// </summary>
		public cGisFile(tPoint3D.ApplyTransformEventHandler fnApplyTransform, tPoint3D.ApplyTransformEventHandler fnResetTransform)
		{
			m_oFeatureCursor = new cFeatureCursor();
			this.OnApplyTransform += fnApplyTransform;
			this.OnResetTransform += fnResetTransform;
			if (fnApplyTransform != null || fnResetTransform != null) State |= eGeometryStates.GEOMSTATE_TRAFOS;
		}

		public cGisFile(cElements oElements, bool bReadOnly, cFieldsDef oTableDef, bool bOpeningSpatialIndex)
		{
			m_oFeatureCursor = new cFeatureCursor();
			this.Open(oElements, bReadOnly, oTableDef, bOpeningSpatialIndex);
		}

		/// <summary>
		/// The handlers are added before Open, so the in-memory source starts with GEOMSTATE_TRAFOS
		/// whenever a handler is given, not only when one of its elements carries that flag.
		/// </summary>
		public cGisFile(cElements oElements, bool bReadOnly, cFieldsDef oTableDef, bool bOpeningSpatialIndex, tPoint3D.ApplyTransformEventHandler fnApplyTransform, tPoint3D.ApplyTransformEventHandler fnResetTransform)
		{
			m_oFeatureCursor = new cFeatureCursor();
			this.OnApplyTransform += fnApplyTransform;
			this.OnResetTransform += fnResetTransform;
			if (fnApplyTransform != null || fnResetTransform != null) State |= eGeometryStates.GEOMSTATE_TRAFOS;
			this.Open(oElements, bReadOnly, oTableDef, bOpeningSpatialIndex);
		}

		~cGisFile()
		{
			// A file never closed is closed here; its recordset's own streams may be finalized
			// already, and an exception must not escape the finalizer thread.
			try { this.Dispose(); } catch { }
			m_oFeatureCursor = null;
		}

		/// <summary>
		/// Releases the dialogs, the recordset and the cursor's contents without the extra work
		/// Close does: no OnClosed event, no refresh of the index file's date, and no reset of
		/// State or of the source name.
		/// </summary>
		public void Dispose()
		{
			if (m_oFilterDLGs != null)
			{
				foreach (cGeoSQLFilterDlg oFilterDlg in m_oFilterDLGs.Values)
					oFilterDlg.Dispose();
				m_oFilterDLGs.Clear();
				m_oFilterDLGs = null;
			}
			if (m_oRecordset != null)
			{
				// Only an open recordset is closed, but the reference is dropped either way, so
				// IsOpen reports false afterwards.
				if (m_oRecordset.IsOpen()) m_oRecordset.Close();
				m_oRecordset = null;
			}
			if (m_oFeatureCursor != null) m_oFeatureCursor.Dispose();
		}

		/// <summary>
		/// Both connection-string helpers only forward to the static versions in cElement.
		/// </summary>
		public static String DecodeConnectionString(String sSourceName)
		{
			return cElement.DecodeConnectionString(sSourceName);
		}

		public static String EncodeConnectionString(String sSourceName)
		{
			return cElement.EncodeConnectionString(sSourceName);
		}

		public String SourceName
		{
			get
			{
				return m_sSourceName;
			}
		}

		public eSourceTypes SourceType 
		{
			get
			{
				return m_eSourceType;
			}
		}

		/// <summary>
		/// Returns the live extent object, not a copy. AppendElement and UpdateElement widen it,
		/// Translate shifts it and Close calls Dummy on it, so callers holding it see those
		/// changes.
		/// </summary>
		public cExtent pBounds
		{
			get
			{
				return m_oBounds;
			}
		}

		public IGisRecordset Recordset
		{
			get
			{
				return m_oRecordset;
			}
		}

		public cFeatureCursor FeatureCursor
		{
			get
			{
				return m_oFeatureCursor;
			}
		}

		/// <summary>
		/// Builds the field list from the recordset's table definition, followed by the linked
		/// fields of RelGeoDBInfo. It returns null when there is no recordset, so the Make methods
		/// need an opened handle.
		/// </summary>
		public cFieldsDef GetTableDef()
		{
			cFieldsDef oFieldsDef = null;
			if (m_oRecordset != null)
			{
				oFieldsDef = new cFieldsDef(m_oRecordset.GetTableDef());
				if (RelGeoDBInfo != null) oFieldsDef.AddRange(RelGeoDBInfo.GetTableDef());
			}
			return oFieldsDef;
		}

		/// <summary>
		/// Opens a list of elements as an in-memory source: an IMemRecordset wraps them, the cursor
		/// is initialised with the same list, and GEOMSTATE_TRAFOS is raised when any element
		/// already carries it. Unlike the file Open, this one reads no SRS and does not transform
		/// the bounds.
		/// </summary>
		public virtual bool Open(cElements oElements, bool bReadOnly, cFieldsDef oTableDef, bool bOpeningSpatialIndex)
		{
			// Close resets State and the source name, so the flags set below describe the new
			// source alone.
			if (this.IsOpen()) this.Close();

			m_oRecordset = new IMemRecordset(oElements, bReadOnly, oTableDef);
			

			m_sSourceName = "__memory__";
			m_bReadOnly = bReadOnly;
			m_oBounds = new cExtent(m_oRecordset.GetExtent());
			m_eSourceType = eSourceTypes.GisDocument;

			for (int i = 0 ; i < oElements.Count ; i++)
			{
				if ((oElements[i].State & eGeometryStates.GEOMSTATE_TRAFOS) != 0)
				{
					State |= eGeometryStates.GEOMSTATE_TRAFOS;
					break;
				}
			}
			m_oFeatureCursor.InitInfo(this, oElements);
			
			// Passing false keeps the progress dialog hidden while the index is loaded or built.
			if (bOpeningSpatialIndex) this.LoadQuadTree(false);

			// The fixed name above is never empty, so this overload reports success whenever no
			// exception is thrown.
			return (m_sSourceName.Length > 0);
		}

		/// <summary>
		/// Opens a file or a connection. The recordset class is chosen from the name, or from the
		/// name with sUseExtension in place of its extension, and an unrecognised format throws. If
		/// the recordset fails to open, the source name stays empty and false is returned. On
		/// success the bounds are transformed for display, the cursor is sized to the record count,
		/// the spatial index is loaded or built with progress shown, and the SRS is read.
		/// </summary>
		public virtual bool Open(String sSourceName, String sUseExtension, bool bReadOnly, bool bOpeningSpatialIndex)
		{
			if (this.IsOpen()) this.Close();

			// The changed name only chooses the class; the recordset is still opened under the
			// real name. Example: sSourceName "roads.dat" with sUseExtension "shp" picks the
			// reader for "roads.shp" and then opens "roads.dat".
			m_oRecordset = IGisRecordset.RcstOfSource((sUseExtension != null && sUseExtension.Length > 0) ? Path.ChangeExtension(sSourceName, sUseExtension) : sSourceName);
			if (m_oRecordset == null)
				throw new Exception(String.Format("Formato de fichero CAD/GIS no reconocido {0}", sSourceName));

			if (m_oRecordset.Open(sSourceName, bReadOnly))
			{
				m_sSourceName = sSourceName;
				m_bReadOnly = bReadOnly;
				m_oBounds = new cExtent(m_oRecordset.GetExtent());
				m_eSourceType = IGisRecordset.TypeOfSource(sSourceName);
				// The extent is converted in place, so m_oBounds is in display coordinates, like
				// every element loaded later.
				if (OnApplyTransform != null) OnApplyTransform(m_oBounds);
				if (OnApplyTransform != null) State |= eGeometryStates.GEOMSTATE_TRAFOS;
				m_oFeatureCursor.InitInfo(this, m_oRecordset.GetRecordCount());
				// The index comes after InitInfo because it is loaded or built through the cursor
				// initialised just above.
				if (bOpeningSpatialIndex) this.LoadQuadTree(true);

				SRS = m_oRecordset.GetSRS(sSourceName);
			}
			return (m_sSourceName.Length > 0);
		}

		public virtual bool Open(String sSourceName, bool bReadOnly, bool bOpeningSpatialIndex)
		{
			return this.Open(sSourceName, (String)null, bReadOnly, bOpeningSpatialIndex);
		}

		public virtual bool Open(String sSourceName, cRelGeoDBInfo oRelInfo, bool bReadOnly, bool bOpeningSpatialIndex)
		{
			this.RelGeoDBInfo = oRelInfo;
			return this.Open(sSourceName, (String)null, bReadOnly, bOpeningSpatialIndex);
		}

		public virtual bool Open(String sSourceName, String sUseExtension, cRelGeoDBInfo oRelInfo, bool bReadOnly, bool bOpeningSpatialIndex)
		{
			this.RelGeoDBInfo = oRelInfo;
			return this.Open(sSourceName, sUseExtension, bReadOnly, bOpeningSpatialIndex);
		}

		/// <summary>
		/// Creates a new source and leaves it open for writing. For DGN, DXF and DWG targets, a
		/// version key in oUserParameters picks the writer: the first key found, in the listed
		/// order, adds its suffix to the name passed to RcstOfSource only. So "plan.dxf" with
		/// "dxfv12" looks up "plan.dxfv12", while the file is still created as "plan.dxf". Without
		/// a matching key, or for other types, the plain name picks the writer.
		/// </summary>
		public virtual bool Create(String sSourceName, cRelGeoDBInfo oRelInfo, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			if (this.IsOpen()) this.Close();

			if (oUserParameters != null && IGisRecordset.TypeOfSource(sSourceName) == eSourceTypes.DgnsFile)
			{
				String sSrcName = sSourceName;
				if (oUserParameters["dgnv8"] != null) sSrcName += "v8";
				else if (oUserParameters["dgnv95"] != null) sSrcName += "v95";
				m_oRecordset = IGisRecordset.RcstOfSource(sSrcName);
			}
			else if (oUserParameters != null && IGisRecordset.TypeOfSource(sSourceName) == eSourceTypes.DxfsFile)
			{
				String sSrcName = sSourceName;
				if (oUserParameters["dxfv10"] != null) sSrcName += "v10";
				else if (oUserParameters["dxfv12"] != null) sSrcName += "v12";
				else if (oUserParameters["dxfv13"] != null) sSrcName += "v13";
				else if (oUserParameters["dxfv14"] != null) sSrcName += "v14";
				else if (oUserParameters["dxfv2000"] != null) sSrcName += "v2000";
				else if (oUserParameters["dxfv2002"] != null) sSrcName += "v2002";
				else if (oUserParameters["dxfv2004"] != null) sSrcName += "v2004";
				else if (oUserParameters["dxfv2005"] != null) sSrcName += "v2005";
				else if (oUserParameters["dxfv2006"] != null) sSrcName += "v2006";
				m_oRecordset = IGisRecordset.RcstOfSource(sSrcName);
			}
			else if (oUserParameters != null && IGisRecordset.TypeOfSource(sSourceName) == eSourceTypes.DwgsFile)
			{
				String sSrcName = sSourceName;
				if (oUserParameters["dwgv10"] != null) sSrcName += "v10";
				else if (oUserParameters["dwgv12"] != null) sSrcName += "v12";
				else if (oUserParameters["dwgv13"] != null) sSrcName += "v13";
				else if (oUserParameters["dwgv14"] != null) sSrcName += "v14";
				else if (oUserParameters["dwgv2000"] != null) sSrcName += "v2000";
				else if (oUserParameters["dwgv2002"] != null) sSrcName += "v2002";
				else if (oUserParameters["dwgv2004"] != null) sSrcName += "v2004";
				else if (oUserParameters["dwgv2005"] != null) sSrcName += "v2005";
				else if (oUserParameters["dwgv2006"] != null) sSrcName += "v2006";
				m_oRecordset = IGisRecordset.RcstOfSource(sSrcName);
			}
			else
				m_oRecordset = IGisRecordset.RcstOfSource(sSourceName);

			// This throws before any folder is created, so an unknown name leaves nothing behind
			// on disk.
			if (m_oRecordset == null)
				throw new Exception(String.Format("Formato de fichero CAD/GIS no reconocido {0}", sSourceName));
			
			eSourceTypes eSourceType = IGisRecordset.TypeOfSource(sSourceName);
			// Only file-based sources get a missing folder created. A bare file name gives an
			// empty folder name, and then nothing is created.
			if (IGisRecordset.IsKindOfSourceFile(eSourceType))
			{
				String sDir = Path.GetDirectoryName(sSourceName);
				if (sDir.Length > 0 && !Directory.Exists(sDir))
					Directory.CreateDirectory(sDir);
			}

			// On failure the name stays empty and false is returned, yet the linked connection
			// below is still created when oRelInfo is given.
			if (m_oRecordset.Create(sSourceName, oSeedRecordset, oUserParameters))
			{
				m_sSourceName = sSourceName;
				m_bReadOnly = false;
				m_oBounds = new cExtent(m_oRecordset.GetExtent());
				m_eSourceType = eSourceType;
				m_oFeatureCursor.InitInfo(this, m_oRecordset.GetRecordCount());
				SRS = m_oRecordset.GetSRS(sSourceName);
				// A TempTree starts empty and collects the extent of each appended element. Save
				// or SaveAs turns it into the QuadTree and writes the index file, so a new source
				// gets its index without a separate build.
				if (this.CanGetIndexFileName()) m_oFeatureCursor.TempTree = new cTempTree(m_oFeatureCursor);
			}

			// The assignment inside the call stores oRelInfo as RelGeoDBInfo and opens its link
			// connection in one step.
			if (oRelInfo != null) cRelGeoDBInfo.CreateLkConnection((this.RelGeoDBInfo = oRelInfo));

			return (m_sSourceName.Length > 0);
		}

		public virtual bool Create(String sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			return this.Create(sSourceName, null, oSeedRecordset, oUserParameters);
		}

		/// <summary>
		/// Creates a source from a shape type and a field list. It builds an in-memory seed holding
		/// element definitions of the requested kind and hands it to the seed overload of Create.
		/// Point, line and polygon types are first normalised to their plain or Z variant according
		/// to bMustbe3D; any other type gets both polygon and polyline definitions in the seed.
		/// </summary>
		public virtual bool Create(String sSourceName, eShapeFileType eShapeType, bool bMustbe3D, cFieldsDef oTableDef, Hashtable oUserParameters)
		{
			// Example: any point type with bMustbe3D true becomes SFT_POINT_Z, and with false it
			// becomes SFT_POINT, whatever point variant came in.
			if(IGisRecordset.IsPointType(eShapeType))
				eShapeType = bMustbe3D ? eShapeFileType.SFT_POINT_Z : eShapeFileType.SFT_POINT;
			else if(IGisRecordset.IsLineType(eShapeType))
				eShapeType = bMustbe3D ? eShapeFileType.SFT_ARC_Z : eShapeFileType.SFT_ARC;
			else if(IGisRecordset.IsPolygonType(eShapeType))
				eShapeType = bMustbe3D ? eShapeFileType.SFT_POLYGON_Z : eShapeFileType.SFT_POLYGON;

			cElements oElements = new cElements();
			cElement oElementDef = cGisFileFactoryDlg.CreateElementDef(oTableDef, bMustbe3D);
			if(IGisRecordset.IsPointType(eShapeType))
			{
				oElementDef.Type = eGeometryTypes.GEOM_POINT;
				// A point definition keeps one point of the sample, or it would read as a multipoint.
				oElementDef.Geometry.NumPoints = 1;
			}
			else if(IGisRecordset.IsLineType(eShapeType))
			{
				oElementDef.Type = eGeometryTypes.GEOM_POLYLINE;
			}
			else if(IGisRecordset.IsPolygonType(eShapeType))
			{
				oElementDef.Type = eGeometryTypes.GEOM_POLYGON;
			}
			else
			{
				oElementDef.Type = eGeometryTypes.GEOM_POLYGON;
				oElements.Add(oElementDef);
				oElementDef = cGisFileFactoryDlg.CreateElementDef(oTableDef, bMustbe3D);
				oElementDef.Type = eGeometryTypes.GEOM_POLYLINE;
				oElements.Add(oElementDef);
			}
			oElements.Add(oElementDef);
			return this.Create(sSourceName, new IMemRecordset(oElements, false, oTableDef), oUserParameters);
		}

		/// <summary>
		/// Whether the source is 3D is read from the shape type instead of being passed in.
		/// </summary>
		public virtual bool Create(String sSourceName, eShapeFileType eShapeType, cFieldsDef oTableDef, Hashtable oUserParameters)
		{
			return this.Create(sSourceName, eShapeType, IGisRecordset.Is3D(eShapeType), oTableDef, oUserParameters);
		}

		public virtual void Close()
		{
			// Closing a file source may write it after Save wrote its index. An index saved in this
			// session that still matches the elements is dated after that write, so the next Open
			// loads it instead of taking it for older than the source.
			String sIxFileName = null;
			// Read before the recordset closes, because GetIndexFileName yields an empty name once
			// the recordset is no longer open. The date is refreshed only for an index written
			// this session that is still valid, unmodified and not superseded by a pending
			// TempTree.
			cQuadRoot oQuadTree = (m_oFeatureCursor != null) ? m_oFeatureCursor.QuadTree : null;
			if (m_bSavedIndex && oQuadTree != null && !oQuadTree.Invalid && !oQuadTree.Modified && m_oFeatureCursor.TempTree == null && this.CanGetIndexFileName())
				sIxFileName = this.GetIndexFileName();
			// Cleared here so the next source opened through this handle starts without a saved
			// index.
			m_bSavedIndex = false;
			if (m_oRecordset != null) {
				m_oRecordset.Close();
				m_oRecordset = null;
			}
			if (sIxFileName != null && sIxFileName.Length > 0 && File.Exists(sIxFileName))
				try { File.SetLastWriteTime(sIxFileName, DateTime.Now); } catch { }
			// The cursor is disposed but kept; the next Open or Create initialises it again
			// through InitInfo.
			if (m_oFeatureCursor != null) m_oFeatureCursor.Dispose();
			if (m_oFilterDLGs != null)
			{
				foreach (cGeoSQLFilterDlg oFilterDlg in m_oFilterDLGs.Values)
					oFilterDlg.Dispose();
				m_oFilterDLGs.Clear();
			}
			// Raised before the name is cleared, so handlers can still read SourceName, and only
			// when a source was actually open.
			if (this.OnClosed != null && m_sSourceName != null && m_sSourceName.Length > 0)
				this.OnClosed(this, EventArgs.Empty);

			// The extent object is reused rather than replaced, so any holder of pBounds sees it
			// marked dummy too.
			if (m_oBounds != null)
				m_oBounds.Dummy();

			m_eSourceType = eSourceTypes.Unknown;
			m_sSourceName = String.Empty;
			State = eGeometryStates.GEOMSTATE_NONE;
			RelGeoDBInfo = null;
		}

		public event System.EventHandler OnClosed = null;

		/// <summary>
		/// Writes pending edits and keeps the spatial index file current. Flushable elements are
		/// loaded if needed, then appended, updated or deleted in the source according to their
		/// flags. Slots of elements created and deleted before any write are removed, and the
		/// file's FLUSHABLE flag is cleared. The index is then rewritten when a TempTree or a
		/// modified QuadTree exists; otherwise it is written only if no index file exists yet.
		/// Returns true, and raises OnSaved, only when edits were pending.
		/// </summary>
		public bool Save()
		{
			if (!this.IsOpen()) return false;

			bool bResult = false;
			bool bExecuteTreeChanged = false;

			if (this.NeedFlushing)
			{
				if (this.OnSaving != null) this.OnSaving(this, EventArgs.Empty);

				cElement oElement;
				bool bLoadedElementProps = false;
				ArrayList oDeletedIndexes = new ArrayList();
				for (int i = 0 , c = m_oFeatureCursor.m_oElements.Count ; i < c ; i++)
				{
					oElement = m_oFeatureCursor.m_oElements[i];
					// Unloaded slots are null and cannot hold edits, so they are skipped.
					if (oElement == null) continue;
					// This is tested before the FLUSHABLE check, because a deletion already
					// written to the source still means the index must be saved with its entries
					// compacted.
					if ((oElement.State & eGeometryStates.GEOMSTATE_DELETED) != 0)
						bExecuteTreeChanged = true;
					if ((oElement.State & eGeometryStates.GEOMSTATE_FLUSHABLE) != 0)
					{
						// Writing needs full data. bLoadedElementProps records whether the caller
						// already had it, so data loaded only for this write is cleared again
						// afterwards. An element that fails to load keeps its FLUSHABLE flag, and
						// NeedFlushing finds it again on the next Save, even though the file flag
						// is cleared below.
						if (oElement.Geometry.pPoints == null)
						{
							if (!this.LoadElement(oElement, i, true)) continue;
							bLoadedElementProps = false;
						}
						else if (oElement.pProperties == null)
						{
							if (!m_oRecordset.GetElementProps(i, oElement))	continue;
							bLoadedElementProps = false;
						}
						else
							bLoadedElementProps = true;

						// Such an element has no record in the source, so nothing is sent to the
						// recordset; its slot is queued for removal below.
						if ((oElement.HasFlagState(eGeometryStates.GEOMSTATE_DELETED | eGeometryStates.GEOMSTATE_CREATED)))
						{
							/* Elemento Borrado, y Creado */
							oDeletedIndexes.Add(i);
							oElement.State &= (~eGeometryStates.GEOMSTATE_FLUSHABLE);
						}
						else if ((oElement.State & eGeometryStates.GEOMSTATE_DELETED) != 0)
							/* Elemento Borrado */
							this.MyFlushDeleteElement(i, oElement, true);
						else if ((oElement.State & eGeometryStates.GEOMSTATE_UPDATED) != 0)
						{
							// UPDATED alone writes nothing: a created element is appended, and a
							// modified one is rewritten in place.
							if ((oElement.State & eGeometryStates.GEOMSTATE_CREATED) != 0)
								/* Elemento Creado */
								this.MyFlushAppendElement(i, oElement, true);
							else if ((oElement.State & eGeometryStates.GEOMSTATE_MODIFIED) != 0)
								/* Elemento Modificado */
								this.MyFlushUpdateElement(i, oElement, true);
						}
						else if ((oElement.State & eGeometryStates.GEOMSTATE_MODIFIED) != 0)
							/* Elemento Modificado */
							this.MyFlushUpdateElement(i, oElement, true);
						if (!bLoadedElementProps) this.ClearElement(oElement);
					}
				}

				if (oDeletedIndexes.Count > 0)
				{
					// Slots are removed from the highest index down, because oDeletedIndexes is in
					// ascending order and each removal shifts the later slots. Example: deleting
					// slots 1 and 3 of five removes 3, then 1, and leaves the old slots 0, 2 and
					// 4. Removing 1 first would shift the old slot 4 into slot 3, and that element
					// would be removed instead.
					int i, f = oDeletedIndexes.Count - 1, j;
					cElements oElements = m_oFeatureCursor.m_oElements;
					ArrayList oIdFtElements = m_oFeatureCursor.m_oIdFtElements;
					// The feature-id list, when present, runs parallel to the slots and loses the
					// same entries.
					if (m_oFeatureCursor.m_oIdFtElements != null)
					{
						for (i = f ; i >= 0 ; i--)
						{
							j = (int)oDeletedIndexes[i];
							oElements.RemoveAt(j);
							oIdFtElements.RemoveAt(j);
						}
					}
					else
					{
						for (i = f ; i >= 0 ; i--)
							oElements.RemoveAt((int)oDeletedIndexes[i]);
					}
					// The spatial indexes follow the removed slots, so later elements keep their ids there.
					int[] pRemoved = (int[])oDeletedIndexes.ToArray(typeof(int));
					if (m_oFeatureCursor.TempTree != null) m_oFeatureCursor.TempTree.RedefineIndexes(pRemoved, pRemoved.Length);
					if (m_oFeatureCursor.QuadTree != null) m_oFeatureCursor.QuadTree.RedefineIndexes(pRemoved, pRemoved.Length);
				}

				State &= (~eGeometryStates.GEOMSTATE_FLUSHABLE);
				bResult = true;
			}
			
			// A valid TempTree replaces the QuadTree outright. The old index file is deleted
			// first, because MySaveQuadTree refuses to overwrite an existing one.
			if (m_oFeatureCursor.TempTree != null && !m_oFeatureCursor.TempTree.Invalid)
			{
				m_oFeatureCursor.QuadTree = m_oFeatureCursor.TempTree.ToQuadTree();
				m_oFeatureCursor.QuadTree.Modified = false;
				this.DeleteQuadTree();
				this.MySaveQuadTree(bExecuteTreeChanged);
				m_oFeatureCursor.TempTree = null;
			}
			else if (m_oFeatureCursor.QuadTree != null && !m_oFeatureCursor.QuadTree.Invalid && m_oFeatureCursor.QuadTree.Modified)
			{
				// A modified QuadTree has its empty quads pruned, and the old file is deleted the
				// same way, before the tree is written again.
				m_oFeatureCursor.QuadTree.PurgeEmptyQuads();
				m_oFeatureCursor.QuadTree.Modified = false;
				this.DeleteQuadTree();
				this.MySaveQuadTree(bExecuteTreeChanged);
			}
			else
				this.MySaveQuadTree(false);
				
			if (this.OnSaved != null)
			{
				if (bResult) this.OnSaved(this, EventArgs.Empty);
			}
			return bResult;
		}

		public event System.EventHandler OnSaving = null;

		public event System.EventHandler OnSaved = null;

		/// <summary>
		/// Copies every element not flagged deleted into a new source named sOutputName. Each copy
		/// is appended and written at once in this file's SRS, reported through
		/// OnSavedElementEvent, and then released from the output's cursor, so the output does not
		/// keep the copies loaded. Elements loaded only for copying are unloaded again. The output
		/// gets a spatial index when one is asked for, or when its Create started a TempTree.
		/// </summary>
		public void SaveAs(String sOutputName, Hashtable oUserParameters, bool bCreateSpatialIndexes, AddedElementEventHandler OnSavedElementEvent)
		{
			cGisFile oOutputFile = new cGisFile();
			if (!oOutputFile.Create(sOutputName, this.m_oRecordset, oUserParameters))
				throw new Exception(String.Format("No ha sido posible crear el origen de datos {0}", sOutputName));
			// An old index file with the output's name would otherwise be reused by LoadQuadTree,
			// or block the index written at the end.
			oOutputFile.DeleteQuadTree();
			// Window messages are pumped only in an interactive process.
			bool b = System.Environment.UserInteractive;
			// The output gets this file's handlers, so both files read coordinates the same way
			// while elements pass from one to the other.
			oOutputFile.AssignTransformers(this);
			if (this.OnSaving != null) this.OnSaving(this, EventArgs.Empty);
			int iSRS = this.SRS;
			bool bLoadedElementProps = false;
			cElement oElement, oClone;
			for (int i = 0 , c = m_oFeatureCursor.m_oElements.Count, c2 = 0 ; i < c ; i++)
			{
				oElement = this.m_oFeatureCursor.GetElement(i);
				if (oElement.pProperties == null || oElement.Geometry.pPoints == null)
				{
					this.LoadElement(oElement, i, true);
					bLoadedElementProps = false;
				}
				else
					bLoadedElementProps = true;
				if ((oElement.State & eGeometryStates.GEOMSTATE_DELETED) == 0)
				{
					oClone = oElement.Clone(eAssignDataModes.COPY_REFS_DATA, eAssignDataModes.COPY_REFS_DATA);
					// Passing this file's SRS makes AppendElement reproject the clone when the
					// output's SRS differs and both are known.
					oClone = oOutputFile.AppendElement(oClone, iSRS, true);
					if (OnSavedElementEvent != null) OnSavedElementEvent(oClone, c2, c);
					// c2 counts the written elements and is also the clone's slot in the output,
					// so that slot is freed right after the write.
					oOutputFile.m_oFeatureCursor.ReleaseElement(c2++);				
				}
				
				if (!bLoadedElementProps) this.UnloadElement(oElement, true);
				// Every 10,000 input elements, starting with the first, memory is collected and
				// pending UI messages are processed, so released copies can be reclaimed and the
				// window keeps responding.
				if ((i % 10000) == 0)
				{
					System.GC.Collect();
					System.GC.WaitForPendingFinalizers();
					if (b)
						try { Application.DoEvents(); } catch { }
				}
			}

			if (bCreateSpatialIndexes || oOutputFile.m_oFeatureCursor.TempTree != null)
			{
				// A TempTree filled by the appends becomes the index directly. Otherwise
				// LoadQuadTree finds no index file, since it was deleted above, and builds one at
				// depth 10 without a progress dialog.
				if (oOutputFile.m_oFeatureCursor.TempTree != null)
				{
					oOutputFile.m_oFeatureCursor.QuadTree = oOutputFile.m_oFeatureCursor.TempTree.ToQuadTree();
					oOutputFile.SaveQuadTree();
				}
				else
				{
					oOutputFile.LoadQuadTree(false, 10);
					oOutputFile.SaveQuadTree();
				}
			}

			if (this.OnSaved != null) this.OnSaved(this, EventArgs.Empty);

			oOutputFile.OnApplyTransform = null;
			oOutputFile.OnResetTransform = null;
			oOutputFile.Close();
			oOutputFile.Dispose();
			oOutputFile = null;
		}

		public void SaveAs(String sOutputName, Hashtable oUserParameters, bool bCreateSpatialIndexes)
		{
			this.SaveAs(sOutputName, oUserParameters, bCreateSpatialIndexes, null);
		}

		
		public virtual bool IsOpen()
		{
			return (m_oRecordset != null && m_oRecordset.IsOpen());
		}

		public virtual bool IsReadOnly()
		{
			return m_bReadOnly;
		}

		/// <summary>
		/// A getter with a side effect. When the file flag is clear, it scans the loaded elements
		/// and raises the file's FLUSHABLE flag at the first flushable one, so later calls answer
		/// from the flag alone. Read-only and closed handles always answer false.
		/// </summary>
		public virtual bool NeedFlushing 
		{
			get
			{
				if (m_bReadOnly || !this.IsOpen()) return false;
				if ((State & eGeometryStates.GEOMSTATE_FLUSHABLE) == 0)
				{
					cElement oChild;
					for (int i = 0 , c = m_oFeatureCursor.m_oElements.Count ; i < c ; i++)
					{
						oChild = m_oFeatureCursor.m_oElements[i];
						if (oChild != null && (oChild.State & eGeometryStates.GEOMSTATE_FLUSHABLE) != 0)
						{
							State |= eGeometryStates.GEOMSTATE_FLUSHABLE;
							break;
						}
					}
				}
				return (State & eGeometryStates.GEOMSTATE_FLUSHABLE) != 0;
			}
		}

		/// <summary>
		/// Drops every pending edit flag without restoring any data, so elements keep their edited
		/// values in memory. Spatial indexes that already took those edits are marked invalid,
		/// which keeps Save and MySaveQuadTree from writing them; a QuadTree is invalidated only if
		/// it was modified.
		/// </summary>
		public virtual void CancelFlushing()
		{
			if (m_bReadOnly || !this.IsOpen()) return;

			bool bThereisFlushed = (State & eGeometryStates.GEOMSTATE_FLUSHABLE) != 0;
			cElement oElement;
			for (int i = 0 , c = m_oFeatureCursor.m_oElements.Count ; i < c ; i++)
			{
				oElement = m_oFeatureCursor.m_oElements[i];
				if (oElement != null && (oElement.State & eGeometryStates.GEOMSTATE_FLUSHABLE) != 0)
				{
					oElement.State &= ~eGeometryStates.GEOMSTATE_FLUSHABLE;
					bThereisFlushed = true;
				}
			}
			if (m_oFeatureCursor.TempTree != null)
				m_oFeatureCursor.TempTree.Invalid |= bThereisFlushed;

			if (m_oFeatureCursor.QuadTree != null)
			{
				m_oFeatureCursor.QuadTree.Invalid |= (bThereisFlushed && m_oFeatureCursor.QuadTree.Modified);
				m_oFeatureCursor.QuadTree.Modified = false;
			}
			State &= (~eGeometryStates.GEOMSTATE_FLUSHABLE);
		}

		private bool IsKindOfSourceFile()
		{
			return IGisRecordset.IsKindOfSourceFile(m_sSourceName);
		}

		private bool CanGetIndexFileName()
		{
			return IGisRecordset.CanGetIndexFileName(m_sSourceName);
		}

		/// <summary>
		/// Collects the elements of one feature, or of all features when idFeature is -9999. With
		/// bSkipNoLoaded only slots already loaded are considered; otherwise every slot is fetched
		/// through GetElement(i, true) before its feature id can be compared. Elements flagged
		/// deleted are not filtered out.
		/// </summary>
		public cElements ToElements(int idFeature, bool bSkipNoLoaded)
		{
			cElements oElements = new cElements();
			if (!this.IsOpen()) return oElements;

			cElement oElement;
			if (idFeature == -9999)
			{
				for (int i = 0 , c = m_oFeatureCursor.NumElements ; i < c ; i++)
				{
					if (!bSkipNoLoaded || m_oFeatureCursor.m_oElements[i] != null)
					{
						oElement = m_oFeatureCursor.GetElement(i, true);
						oElements.Add(oElement);
					}
				}
			}
			else
			{
				for (int i = 0 , c = m_oFeatureCursor.NumElements ; i < c ; i++)
				{
					if (!bSkipNoLoaded || m_oFeatureCursor.m_oElements[i] != null)
					{
						oElement = m_oFeatureCursor.GetElement(i, true);
						if (oElement.idFeature == idFeature)
							oElements.Add(oElement);
					}
				}
			}
			return oElements;
		}

		/// <summary>
		/// Fetches every slot so that none is left null, then wraps the slot list. Deleted elements
		/// are included.
		/// </summary>
		public cElements ToElements()
		{
			if (!this.IsOpen()) return new cElements();
			for (int i = 0 , c = m_oFeatureCursor.m_oElements.Count ; i < c ; i++)
				m_oFeatureCursor.GetElement(i, true);
			return new cElements(m_oFeatureCursor.m_oElements);
		}

		/// <summary>
		/// Uses the recordset's own table definition, so the linked fields of RelGeoDBInfo are not
		/// part of it, unlike in GetTableDef.
		/// </summary>
		public IMemRecordset ToMemRecordset()
		{
			return new IMemRecordset(this.ToElements(), m_bReadOnly, m_oRecordset.GetTableDef());
		}

		public IMemRecordset ToMemRecordset(int idFeature)
		{
			return new IMemRecordset(this.ToElements(idFeature, false), m_bReadOnly, m_oRecordset.GetTableDef());
		}

		/// <summary>
		/// Gives elements returned by a remote search the same treatment LoadElement gives local
		/// ones: transform to display coordinates, linked properties from the per-feature handler
		/// or from RelGeoDBInfo, and OnLoadedElement.
		/// </summary>
		private void FixRemoteElements(cElements oElements)
		{
			if (oElements == null) return;
			cElement oElement;
			cRelGeoDBInfo oRelInfo;
			for (int i = 0 , c = oElements.Count ; i < c ; i++)
			{
				oElement = oElements[i];
				if (this.OnApplyTransform != null)
					ExecuteTransformToElement(oElement, this.OnApplyTransform);
				
				oRelInfo = null;
				if (OnGettingLkHandler != null)
					oRelInfo = this.OnGettingLkHandler(oElement.idFeature);
				if (oRelInfo == null)
					oRelInfo = this.RelGeoDBInfo;
				if (oRelInfo != null)
					oRelInfo.LoadLkElementProps(oElement);
				if (this.OnLoadedElement != null)
					this.OnLoadedElement(this, oElement);

			}
		}

		/// <summary>
		/// Loads only the element's definition from record index: its extent and the point and part
		/// counts that LoadElement sizes its arrays from. A non-dummy extent means this is already
		/// done. Otherwise a new extent is set before reading, so the element counts as loaded, and
		/// it is then converted to display coordinates. Without a recordset the extent is left
		/// dummy and true is returned; a failed read returns false.
		/// </summary>
		public bool LoadExtent(cElement oElement, int index)
		{
			if (oElement.pExtent != null && !oElement.pExtent.IsDummy()) return true;
			oElement.pExtent = new cExtent();		/* Marcar Como Cargado */
			if (m_oRecordset != null)
			{
				// The recordset serves as the lock shared by the load, unload and spatial SQL
				// methods, so reads from several threads do not interleave on the same source.
				lock (m_oRecordset)
				{
					if (!m_oRecordset.GetElementDef(index, oElement))
						return false;
					if (this.OnApplyTransform != null) this.OnApplyTransform(oElement.pExtent);
				}
			}
			else
				oElement.pExtent.Dummy();
			return true;
		}

		/// <summary>
		/// Loads the geometry of the record at index into oElement, and its properties too when
		/// bReadingProperties is set. The extent is loaded first if it is missing, the arrays are
		/// sized from its counts, the recordset fills them, a -9999 feature id is resolved and
		/// linked properties are added. The display transform and OnLoadedElement then run outside
		/// the lock. An element that has points returns at once unless properties are wanted and
		/// missing, so a loaded element is not read again.
		/// </summary>
		public bool LoadElement(cElement oElement, int index, bool bReadingProperties)
		{
			if (m_oRecordset == null || ((oElement.pExtent == null || oElement.pExtent.IsDummy()) && !this.LoadExtent(oElement, index)))
				return false;
			
			if (oElement.Geometry.pPoints != null)
			{
				if (!bReadingProperties || oElement.pProperties != null)
					return true;
			}

			bool bResult = true;
			lock (m_oRecordset)
			{
				// The arrays are sized from the counts LoadExtent read; part indexes are allocated
				// only when there is more than one part.
				if (oElement.Geometry.pPoints == null && oElement.Geometry.NumPoints > 0)
				{
					oElement.Geometry.pPoints = new tPoint3D[oElement.Geometry.NumPoints];
					if (oElement.Geometry.pPoints == null) return false;
				}
				
				if (oElement.Geometry.pIxParts == null && oElement.Geometry.NumParts > 1)
				{
					oElement.Geometry.pIxParts = new int[oElement.Geometry.NumParts];
					if (oElement.Geometry.pIxParts == null) return false;
				}
			
				// Properties are requested only if they are asked for and not yet present, so a
				// reload for geometry keeps the existing properties.
				m_oRecordset.GetElement(index, oElement, (bReadingProperties && oElement.pProperties == null));

				// -9999 marks an element without a feature id, and the recordset supplies one.
				if (oElement.idFeature == -9999)
					m_oRecordset.PrepareBaseFeatureID(oElement, this);

				cRelGeoDBInfo oRelInfo = null;			
				if (this.OnGettingLkHandler != null)
					oRelInfo = this.OnGettingLkHandler(oElement.idFeature);
				if (oRelInfo == null)
					oRelInfo = this.RelGeoDBInfo;
				if (oRelInfo != null)
					oRelInfo.LoadLkElementProps(oElement);				
			}

			/* Transformaciones */
			if (this.OnApplyTransform != null)
			{
				// Applied after the lock is released, so handlers run without holding the
				// recordset.
				this.OnApplyTransform(oElement);
			}

			if (this.OnLoadedElement != null)
				this.OnLoadedElement(this, oElement);
			
			return bResult;
		}

		/// <summary>
		/// Clears the properties as well, so LoadExtent and LoadElement read both again on the next
		/// access.
		/// </summary>
		internal void ClearExtent(cElement oElement)
		{
			oElement.pExtent = null;
			oElement.pProperties = null;
		}

		/// <summary>
		/// Forgets the loaded data of oElement. OnUnloadedElement sees the data before it is
		/// cleared, the modification flags are dropped with it, and with bReleaseElement the slot
		/// at oElement.id is emptied so the cursor no longer holds the element. It locks
		/// m_oRecordset, so a recordset must exist, since lock on null throws.
		/// </summary>
		public void UnloadElement(cElement oElement, bool bReleaseElement)
		{
			lock(m_oRecordset)
			{ 
				if (this.OnUnloadedElement != null)
					this.OnUnloadedElement(this, oElement);
				ClearExtent(oElement);
				ClearElement(oElement);
				oElement.ClearModified();
				if (bReleaseElement)
				{
					// An id outside the slot list is ignored instead of failing the unload.
					try { m_oFeatureCursor.m_oElements[oElement.id] = null; }
					catch { }
				}
			}
		}

		/// <summary>
		/// Keeps the extent and the point and part counts, so LoadElement can allocate and fill the
		/// arrays again.
		/// </summary>
		public void ClearElement(cElement oElement)
		{
			oElement.Geometry.pPoints = null;
			oElement.Geometry.pIxParts = null;
			oElement.pProperties = null;
		}

		/// <summary>
		/// Adds oElement as the new last slot and returns it, or returns null when OnAddingElement
		/// cancels. The element is completed first (type, rounded coordinates, feature id, and 2D
		/// when the source is 2D). It is then placed, transformed to display coordinates unless it
		/// is flagged as already there, and either written now or flagged for Save. The bounds, the
		/// feature-id list and the spatial index are updated afterwards.
		/// </summary>
		public cElement AppendElement(cElement oElement, bool bFlushToDisk)
		{
			if (this.OnAddingElement != null)
			{
				System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs(false);
				int i = m_oFeatureCursor.m_oElements.Count;
				this.OnAddingElement(oElement, i, i+1, e);
				if (e.Cancel) return null;
			}

			if (oElement.Geometry.pPoints == null || oElement.Geometry.NumPoints <= 0)
				throw new Exception("ERROR: El elemento especificado no tiene asignada los puntos de la geometría");

			// A missing type is inferred: one point makes a point, a closed first part makes a
			// polygon, and anything else makes a polyline.
			if (oElement.Type == eGeometryTypes.GEOM_UNSUPPORTED)
			{
				if (oElement.Geometry.NumPoints == 1)
					oElement.Type = eGeometryTypes.GEOM_POINT;
				else
					oElement.Type = (new cPart(oElement.Geometry, 0).IsClosed()) ? eGeometryTypes.GEOM_POLYGON : eGeometryTypes.GEOM_POLYLINE;
			}

			// Only deferred writes are rounded here. A direct write is rounded, if at all, by
			// MyTemporalTransform when it takes the element back to source coordinates.
			if (!bFlushToDisk) MyFixCoordinatePrecision(oElement);	/* Reducir la Precisión de las Coordenadas a la del tipo de Datos */
			
			m_oRecordset.PrepareFeatureID(oElement, this);

			// This changes the caller's element itself, unlike the temporary copy MyFixElement2D
			// makes at write time.
			if (!IGisRecordset.Is3D(m_oRecordset.GetShapeType()) && oElement.Is3D())
				oElement.MakeTo2D();

			int index = m_oFeatureCursor.m_oElements.Add(oElement);
			oElement.id = index;	/* Asignar el Índice en el Vector de Elementos */
			/* Tranformaciones */
			if (this.OnApplyTransform != null && (this.State & eGeometryStates.GEOMSTATE_TRAFOS) != 0 && (oElement.State & eGeometryStates.GEOMSTATE_TRAFOS) == 0)
			{
				// Elements flagged GEOMSTATE_TRAFOS, such as those made by MakePoint on a
				// transformed file, are already in display coordinates and are not transformed
				// again.
				ExecuteTransformToElement(oElement, this.OnApplyTransform);
			}
	
			if (bFlushToDisk)
			{
				// A write the source refuses takes its slot back, so the cursor keeps one slot a record.
				try { this.MyFlushAppendElement(index, oElement, false); }
				catch { m_oFeatureCursor.m_oElements.RemoveAt(index); throw; }
				// A direct write leaves GEOMSTATE_UPDATED set but not FLUSHABLE, so Save does not
				// write the element again.
				oElement.State |= eGeometryStates.GEOMSTATE_UPDATED;
				State |= eGeometryStates.GEOMSTATE_MODIFIED;
			}
			else
			{
				// Deferred: CREATED together with UPDATED tells Save to append, and FLUSHABLE on
				// both the element and the file makes NeedFlushing true.
				oElement.State |= (eGeometryStates.GEOMSTATE_CREATED | eGeometryStates.GEOMSTATE_UPDATED | eGeometryStates.GEOMSTATE_FLUSHABLE);
				State |= (eGeometryStates.GEOMSTATE_MODIFIED | eGeometryStates.GEOMSTATE_FLUSHABLE);
			}

			if (this.OnAddedElement != null)
				this.OnAddedElement(oElement, index, m_oFeatureCursor.m_oElements.Count);

			// The first element replaces the bounds instead of widening them. Example: when an
			// empty file receives its first element, NumElements is now 1, so the bounds are reset
			// and then hold only that element's extent.
			if (m_oFeatureCursor.NumElements <= 1)
				m_oBounds.Dummy();
			m_oBounds.Add(oElement.GetExtent());

			if (m_oFeatureCursor.m_oIdFtElements != null)
				m_oFeatureCursor.m_oIdFtElements.Add(oElement.idFeature);

			// While a TempTree exists it collects extents in append order; otherwise the QuadTree
			// receives the entry under the new slot index.
			if (m_oFeatureCursor.TempTree != null)
				m_oFeatureCursor.TempTree.AppendElement(oElement.Extent);
			else if (m_oFeatureCursor.QuadTree != null)
				m_oFeatureCursor.QuadTree.AppendElement(oElement.Extent, index, true);

			return oElement;
		}

		/// <summary>
		/// When both the input SRS and the file SRS are known and differ, the element is
		/// reprojected into the file's SRS for the append and back again afterwards, so the
		/// caller's object ends in the SRS it came in. Example: eInputSRS 10 with file SRS 20
		/// transforms from 10 to 20, appends, then transforms from 20 to 10; eInputSRS 0 skips both
		/// steps.
		/// </summary>
		public cElement AppendElement(cElement oElement, int eInputSRS, bool bFlushToDisk)
		{
			bool bResetTrafo = (eInputSRS != 0) && (this.SRS != 0) && (eInputSRS != this.SRS);
			if (bResetTrafo && oElement != null)
				SystemConverter.TransformSRS(eInputSRS, this.SRS, oElement);
			oElement = AppendElement(oElement, bFlushToDisk);
			if (bResetTrafo && oElement != null)
				SystemConverter.TransformSRS(this.SRS, eInputSRS, oElement);
			return oElement;
		}

		/// <summary>
		/// Applies to recordsets owned by this file: each record is appended and replaced by the
		/// returned element, and true is returned if any append went through. A recordset with no
		/// owner only has its elements flagged UPDATED and FLUSHABLE, and one owned by another file
		/// is left untouched; both cases return false.
		/// </summary>
		public bool AppendElements(IMemRecordset oRecordset, int eInputSRS, bool bFlushToDisk)
		{
			if (oRecordset.OwnerFile != null && oRecordset.OwnerFile == this)
			{
				bool bResult = false;
				cElement oElementDef = null;
				for (int i = 0 , c = oRecordset.GetRecordCount() ; i < c ; i++)
				{
					oElementDef = oRecordset[i];
					oElementDef = AppendElement(oElementDef, eInputSRS, bFlushToDisk);
					if (oElementDef != null)
					{
						oRecordset[i] = oElementDef;
						bResult = true;
					}
				}
				return bResult;
			}
			else if (oRecordset.OwnerFile == null)
			{
				ChangeGeometryState(oRecordset, (eGeometryStates.GEOMSTATE_UPDATED | eGeometryStates.GEOMSTATE_FLUSHABLE));
			}
			return false;
		}

		public bool AppendElements(IMemRecordset oRecordset, bool bFlushToDisk)
		{
			return this.AppendElements(oRecordset, 0, bFlushToDisk);
		}

		public delegate void AddedElementEventHandler(cElement oElement, int index, int itotCount);

		public delegate void AddingElementEventHandler(cElement oElement, int index, int itotCount, System.ComponentModel.CancelEventArgs e);

		public event AddedElementEventHandler OnAddedElement = null;

		public event AddingElementEventHandler OnAddingElement = null;

		/// <summary>
		/// Puts oElement into the slot at index, replacing what was there, and returns it, or
		/// returns null when OnUpdatingElement cancels. Coordinates are rounded for deferred
		/// writes, and the element is written now or flagged for Save. Polygons are marked
		/// TREECHANGED, and the bounds, the feature-id list and the spatial index follow the new
		/// extent.
		/// </summary>
		public cElement UpdateElement(int index, cElement oElement, bool bFlushToDisk)
		{
			// In a memory session, index is taken as an element id. When it is past the end, or
			// the given element's id differs from it, the slot whose element has that id is used
			// instead; if none matches, index stays as given.
			if (m_oFeatureCursor.IsMemSession())
			{
				if (index >= m_oFeatureCursor.m_oElements.Count || oElement.id != index)
				{
					cElements oElements = m_oFeatureCursor.m_oElements;
					int i, c;
					for (i = 0 , c = oElements.Count ; i < c ; i++)
						if (oElements[i].id == index)
						{
							index = i;
							break;
						}
				}
			}

			if (this.OnUpdatingElement != null)
			{
				System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs(false);
				this.OnUpdatingElement(oElement, index, m_oFeatureCursor.m_oElements.Count, e);
				if (e.Cancel) return null;
			}

			if (!bFlushToDisk) MyFixCoordinatePrecision(oElement);	/* Reducir la Precisión de las Coordenadas a la del tipo de Datos */

			m_oRecordset.PrepareFeatureID(oElement, this);

			// A replaced element that was created and not yet written passes that state on, so the
			// new one is appended (by Save or here) instead of updating a record that does not exist.
			cElement oReplaced = m_oFeatureCursor.m_oElements[index];
			if (oReplaced != null && oReplaced != oElement)
				oElement.State |= (oReplaced.State & (eGeometryStates.GEOMSTATE_CREATED | eGeometryStates.GEOMSTATE_UPDATED));
			m_oFeatureCursor.m_oElements[index] = oElement;
			oElement.id = index;	/* Asignar el Índice en el Vector de Elementos */

			// A direct write appends when the element still carries CREATED, because its record
			// was never written, and updates otherwise.
			if (bFlushToDisk)
			{
				if ((oElement.State & eGeometryStates.GEOMSTATE_CREATED) != 0)
					this.MyFlushAppendElement(index, oElement, false);
				else
					this.MyFlushUpdateElement(index, oElement, false);
				oElement.State |= (eGeometryStates.GEOMSTATE_MODIFIED);
				State |= eGeometryStates.GEOMSTATE_MODIFIED;
			}
			else
			{
				oElement.State |= (eGeometryStates.GEOMSTATE_MODIFIED | eGeometryStates.GEOMSTATE_FLUSHABLE);
				State |= (eGeometryStates.GEOMSTATE_MODIFIED | eGeometryStates.GEOMSTATE_FLUSHABLE);
			}
			if (oElement.Type == eGeometryTypes.GEOM_POLYGON)
				oElement.State |= eGeometryStates.GEOMSTATE_TREECHANGED;

			if (this.OnUpdatedElement != null)
				this.OnUpdatedElement(oElement, index, m_oFeatureCursor.m_oElements.Count);

			// The bounds only grow: an update that shrinks or moves an element leaves its old
			// extent inside them.
			if (m_oFeatureCursor.NumElements <= 1)
				m_oBounds.Dummy();
			m_oBounds.Add(oElement.GetExtent());

			if (m_oFeatureCursor.m_oIdFtElements != null)
				m_oFeatureCursor.m_oIdFtElements[index] = oElement.idFeature;

			if (m_oFeatureCursor.TempTree != null)
				m_oFeatureCursor.TempTree.UpdateElement(oElement.Extent, index);
			else if (m_oFeatureCursor.QuadTree != null)
				m_oFeatureCursor.QuadTree.UpdateElement(oElement.Extent, index);

			return oElement;
		}

		/// <summary>
		/// The same SRS round trip as in the SRS overload of AppendElement.
		/// </summary>
		public cElement UpdateElement(int index, cElement oElement, int eInputSRS, bool bFlushToDisk)
		{
			bool bResetTrafo = (eInputSRS != 0) && (this.SRS != 0) && (eInputSRS != this.SRS);
			if (bResetTrafo && oElement != null)
				SystemConverter.TransformSRS(eInputSRS, this.SRS, oElement);
			oElement = UpdateElement(index, oElement, bFlushToDisk);
			if (bResetTrafo && oElement != null)
				SystemConverter.TransformSRS(this.SRS, eInputSRS, oElement);
			return oElement;
		}

		/// <summary>
		/// Each record is written to the slot named by its own id. Ownership rules and the return
		/// value are the same as in AppendElements.
		/// </summary>
		public bool UpdateElements(IMemRecordset oRecordset, int eInputSRS, bool bFlushToDisk)
		{
			if (oRecordset.OwnerFile != null && oRecordset.OwnerFile == this)
			{
				bool bResult = false;
				cElement oElementDef = null;
				for (int i = 0 , c = oRecordset.GetRecordCount() ; i < c ; i++)
				{
					oElementDef = oRecordset[i];
					oElementDef = UpdateElement(oElementDef.id, oElementDef, eInputSRS, bFlushToDisk);
					if (oElementDef != null)
					{
						oRecordset[i] = oElementDef;
						bResult = true;
					}
				}
				return bResult;
			}
			else if (oRecordset.OwnerFile == null)
			{
				ChangeGeometryState(oRecordset, (eGeometryStates.GEOMSTATE_MODIFIED | eGeometryStates.GEOMSTATE_FLUSHABLE));
			}
			return false;
		}

		public bool UpdateElements(IMemRecordset oRecordset, bool bFlushToDisk)
		{
			return this.UpdateElements(oRecordset, 0, bFlushToDisk);
		}

		public delegate void UpdatedElementEventHandler(cElement oElement, int index, int itotCount);

		public delegate void UpdatingElementEventHandler(cElement oElement, int index, int itotCount, System.ComponentModel.CancelEventArgs e);

		public event UpdatedElementEventHandler OnUpdatedElement = null;

		public event UpdatingElementEventHandler OnUpdatingElement = null;
		
		public event UpdatedElementEventHandler OnUpdatedElementAttribute = null;

		/// <summary>
		/// Marks the element at index deleted and returns true, or returns false if it cannot be
		/// loaded or OnDeletingElement cancels. The slot stays in place; Save removes slots only
		/// for elements created and deleted before any write. Full data is loaded first, so the
		/// deleting handlers and the linked-property deletion see it.
		/// </summary>
		public bool DeleteElement(int index, bool bFlushToDisk)
		{
			// As in UpdateElement, a memory session treats index as an element id, but here the id
			// compared is that of the element already in the slot.
			if (m_oFeatureCursor.IsMemSession())
			{
				if (index >= m_oFeatureCursor.m_oElements.Count || (m_oFeatureCursor.m_oElements[index] != null && m_oFeatureCursor.m_oElements[index].id != index))
				{
					cElements oElements = m_oFeatureCursor.m_oElements;
					int i, c;
					for (i = 0 , c = oElements.Count ; i < c ; i++)
						if (oElements[i].id == index)
						{
							index = i;
							break;
						}
				}
			}
			// A slot that was never loaded is fetched from the cursor first.
			cElement oElement = m_oFeatureCursor.m_oElements[index];
			if (oElement == null)
				oElement = m_oFeatureCursor.GetElement(index);

			if (oElement.Geometry.pPoints == null || oElement.pProperties == null)
				if (!this.LoadElement(oElement, index, true)) return false;

			if (this.OnDeletingElement != null)
			{
				System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs(false);
				this.OnDeletingElement(oElement, index, m_oFeatureCursor.m_oElements.Count, e);
				if (e.Cancel) return false;
			}

			if (bFlushToDisk)
			{
				// An element still flagged CREATED has no record in the source, so only its flags
				// change.
				if ((oElement.State & eGeometryStates.GEOMSTATE_CREATED) == 0)
				/* Solo, si no fué borrado después de ser creado */
					MyFlushDeleteElement(index, oElement, false);
				oElement.State |= (eGeometryStates.GEOMSTATE_DELETED);
				State |= (eGeometryStates.GEOMSTATE_MODIFIED);
			}
			else
			{
				oElement.State |= (eGeometryStates.GEOMSTATE_DELETED | eGeometryStates.GEOMSTATE_FLUSHABLE);
				State |= (eGeometryStates.GEOMSTATE_MODIFIED | eGeometryStates.GEOMSTATE_FLUSHABLE);
			}
			if (oElement.Type == eGeometryTypes.GEOM_POLYGON)
				oElement.State |= eGeometryStates.GEOMSTATE_TREECHANGED;

			if (this.OnDeletedElement != null)
				this.OnDeletedElement(oElement, index, m_oFeatureCursor.m_oElements.Count);
		
			// -9999 in the feature-id list marks the slot as having no feature.
			if (m_oFeatureCursor.m_oIdFtElements != null)
				m_oFeatureCursor.m_oIdFtElements[index] = -9999;

			// The spatial entry is removed now, whether or not the write is deferred.
			if (m_oFeatureCursor.TempTree != null)
				m_oFeatureCursor.TempTree.DeleteElement(index);
			else if (m_oFeatureCursor.QuadTree != null)
				m_oFeatureCursor.QuadTree.DeleteElement(oElement.Extent, index);
			return true;
		}

		/// <summary>
		/// Deletes each owned record by its id and returns true when any delete succeeded. Unowned
		/// recordsets are only flagged DELETED and FLUSHABLE.
		/// </summary>
		public bool DeleteElements(IMemRecordset oRecordset, bool bFlushToDisk)
		{
			if (oRecordset.OwnerFile != null && oRecordset.OwnerFile == this)
			{
				bool bResult = false;
				for (int i = 0 , c = oRecordset.GetRecordCount() ; i < c ; i++)
				{
					bResult |= this.DeleteElement(oRecordset[i].id, bFlushToDisk);
				}
				return bResult;
			}
			else if (oRecordset.OwnerFile == null)
			{
				ChangeGeometryState(oRecordset, (eGeometryStates.GEOMSTATE_DELETED | eGeometryStates.GEOMSTATE_FLUSHABLE));
			}
			return false;
		}

		public delegate void DeletedElementEventHandler(cElement oElement, int index, int itotCount);

		public delegate void DeletingElementEventHandler(cElement oElement, int index, int itotCount, System.ComponentModel.CancelEventArgs e);

		public event DeletedElementEventHandler OnDeletedElement = null;

		public event DeletingElementEventHandler OnDeletingElement = null;

		/* Volcado de Elementos al Origen de Datos */

		private bool MyFixElement2D(cElement oElement, out tPoint3D[] pPoints, out cExtent pExtent, out tPoint3D[] pCentroid)
		{
			// Prepares oElement for a 2D source and hands back its original arrays for the caller
			// to restore after the write. Extent z limits within 1e-3 of zero are set to exactly 0
			// on the original extent. When the source is 2D and the element is 3D, the element
			// gets cloned points, extent and centroid before it is flattened, so the caller's
			// arrays keep their z; the true result tells the caller to restore them.
			pPoints = oElement.Geometry.pPoints;
			pExtent = oElement.pExtent;
			pCentroid = oElement.pCentroid;
			if (pExtent != null && Math.Abs(pExtent.zLow) <= 1e-3)
				pExtent.zLow = 0;
			if (pExtent != null && Math.Abs(pExtent.zHigh) <= 1e-3)
				pExtent.zHigh = 0;
			if (!IGisRecordset.Is3D(m_oRecordset.GetShapeType()) && oElement.Is3D())
			{
				oElement.Geometry.pPoints = tPoint3D.Clone(oElement.Geometry.pPoints);
				if (oElement.pExtent != null)
					oElement.pExtent = oElement.pExtent.Clone();
				oElement.pCentroid = tPoint3D.Clone(oElement.pCentroid);
				oElement.MakeTo2D();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rounds the element's coordinates to the precision the source stores, working in source
		/// coordinates: an element flagged GEOMSTATE_TRAFOS is reset first and transformed back
		/// afterwards. Double.MaxValue, zero or a negative value means no limit.
		/// </summary>
		private void MyFixCoordinatePrecision(cElement oElement)
		{
			double dPrecision = m_oRecordset.GetCoordinatesPrecision();
			if (oElement.Geometry.pPoints != null && dPrecision != Double.MaxValue && dPrecision > 0)
			{
				bool bTransformed = (oElement.State & eGeometryStates.GEOMSTATE_TRAFOS) != 0 && MyTemporalTransform(oElement, false, false);
				tPoint3D[] pPoints = oElement.Geometry.pPoints;
				// The decimals count is the truncated base-10 logarithm. Example: 1000 gives 3,
				// 100 gives 2, and 500 also gives 2, since log10(500), about 2.7, is truncated.
				int iDecimals = (int)Math.Log10(dPrecision);
				for (int i = 0 , c = oElement.Geometry.NumPoints ; i < c ; i++)
				{
					pPoints[i].x = Math2.Round(pPoints[i].x, iDecimals);
					pPoints[i].y = Math2.Round(pPoints[i].y, iDecimals);
					pPoints[i].z = Math2.Round(pPoints[i].z, iDecimals);
				}
				if (oElement.pExtent != null)
					oElement.GetExtent(true);
				if (bTransformed)
					MyTemporalTransform(oElement, true, false);
			}
		}

		/// <summary>
		/// Writes one element as a new record. Called from Save, bNotifyChangingEvents raises the
		/// adding events; AppendElement and UpdateElement pass false because they raise their own.
		/// The element is made 2D if needed and taken back to source coordinates (and rounded when
		/// a reset happens) for the write. It is then returned to display coordinates, its linked
		/// properties are written as new, its original arrays are restored, and CREATED and
		/// FLUSHABLE are cleared. Returns the recordset's result, or -1 when cancelled.
		/// </summary>
		internal int MyFlushAppendElement(int index, cElement oElement, bool bNotifyChangingEvents)
		{
			if (bNotifyChangingEvents && this.OnAddingElement != null)
			{
				System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs(false);
				this.OnAddingElement(oElement, index, m_oFeatureCursor.m_oElements.Count, e);
				if (e.Cancel) return -1;
			}

			tPoint3D[] pPoints, pCentroid;
			cExtent pExtent;
			bool bFixed2D = MyFixElement2D(oElement, out pPoints, out pExtent, out pCentroid);
			// Runs after the 2D fix, so when a copy was made only the copy is reset and
			// transformed back, and the caller's arrays never leave display coordinates.
			bool bTransformed = MyTemporalTransform(oElement, false, true);
			int iResult = m_oRecordset.AppendElement(oElement, null);
			if (bTransformed)
				MyTemporalTransform(oElement, true, false);

			cRelGeoDBInfo oRelInfo = null;
			if (this.OnGettingLkHandler != null)
				oRelInfo = this.OnGettingLkHandler(oElement.idFeature);
			if (oRelInfo == null)
				oRelInfo = this.RelGeoDBInfo;
			if (oRelInfo != null)
				oRelInfo.UpdateElementProps(oElement, m_oRecordset, true);

			if (bFixed2D)
			{
				oElement.Geometry.pPoints = pPoints;
				oElement.pExtent = pExtent;
				oElement.pCentroid = pCentroid;
			}
			oElement.State &= ~(eGeometryStates.GEOMSTATE_CREATED | eGeometryStates.GEOMSTATE_FLUSHABLE);

			if (bNotifyChangingEvents && this.OnAddedElement != null)
				this.OnAddedElement(oElement, index, m_oFeatureCursor.m_oElements.Count);
			return iResult;
		}

		/// <summary>
		/// The same steps as MyFlushAppendElement, except that the record at index is rewritten and
		/// the linked properties are updated with false instead of true.
		/// </summary>
		internal int MyFlushUpdateElement(int index, cElement oElement, bool bNotifyChangingEvents)
		{
			if (bNotifyChangingEvents && this.OnUpdatingElement != null)
			{
				System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs(false);
				this.OnUpdatingElement(oElement, index, m_oFeatureCursor.m_oElements.Count, e);
				if (e.Cancel) return -1;
			}

			tPoint3D[] pPoints, pCentroid;
			cExtent pExtent;
			bool bFixed2D = MyFixElement2D(oElement, out pPoints, out pExtent, out pCentroid);
			bool bTransformed = MyTemporalTransform(oElement, false, true);
			int iResult = m_oRecordset.UpdateElement(index, oElement, null);
			if (bTransformed)
				MyTemporalTransform(oElement, true, false);

			cRelGeoDBInfo oRelInfo = null;
			if (this.OnGettingLkHandler != null)
				oRelInfo = this.OnGettingLkHandler(oElement.idFeature);
			if (oRelInfo == null)
				oRelInfo = this.RelGeoDBInfo;
			if (oRelInfo != null)
				oRelInfo.UpdateElementProps(oElement, m_oRecordset, false);

			if (bFixed2D)
			{
				oElement.Geometry.pPoints = pPoints;
				oElement.pExtent = pExtent;
				oElement.pCentroid = pCentroid;
			}
			oElement.State &= ~(eGeometryStates.GEOMSTATE_CREATED | eGeometryStates.GEOMSTATE_FLUSHABLE);

			if (bNotifyChangingEvents && this.OnUpdatedElement != null)
				this.OnUpdatedElement(oElement, index, m_oFeatureCursor.m_oElements.Count);
			return iResult;
		}

		/// <summary>
		/// Deletes record index and the element's linked properties, then clears CREATED and
		/// FLUSHABLE; callers set GEOMSTATE_DELETED themselves. Returns the recordset's result, or
		/// false when cancelled.
		/// </summary>
		internal bool MyFlushDeleteElement(int index, cElement oElement, bool bNotifyChangingEvents)
		{
			if (bNotifyChangingEvents && this.OnDeletingElement != null)
			{
				System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs(false);
				this.OnDeletingElement(oElement, index, m_oFeatureCursor.m_oElements.Count, e);
				if (e.Cancel) return false;
			}

			bool bResult = m_oRecordset.DeleteElement(index);

			cRelGeoDBInfo oRelInfo = null;
			if (this.OnGettingLkHandler != null)
				oRelInfo = this.OnGettingLkHandler(oElement.idFeature);
			if (oRelInfo == null)
				oRelInfo = this.RelGeoDBInfo;
			if (oRelInfo != null)
				oRelInfo.DeleteLkElementProps(oElement);

			oElement.State &= ~(eGeometryStates.GEOMSTATE_CREATED | eGeometryStates.GEOMSTATE_FLUSHABLE);

			if (bNotifyChangingEvents && this.OnDeletedElement != null)
				this.OnDeletedElement(oElement, index, m_oFeatureCursor.m_oElements.Count);
			return bResult;
		}

		/* Tranformaciones */
		public event tPoint3D.ApplyTransformEventHandler OnApplyTransform = null;

		/// <summary>
		/// The counterpart of OnApplyTransform: it takes display coordinates back to the source's
		/// before writes, spatial SQL and index saving.
		/// </summary>
		public event tPoint3D.ApplyTransformEventHandler OnResetTransform = null;

		/// <summary>
		/// Adds the handlers unless either method is already registered, and returns whether they
		/// were added. Only method identity is compared, not the target object, and the check runs
		/// only when both events already have handlers; the new handlers must then be non-null,
		/// since their Method is read. GEOMSTATE_TRAFOS then follows whether any handler is set.
		/// </summary>
		public bool AssignTransformers(tPoint3D.ApplyTransformEventHandler fnApplyTransform, tPoint3D.ApplyTransformEventHandler fnResetTransform)
		{
			bool b1 = false, b2 = false;
			tPoint3D.ApplyTransformEventHandler fnOldApply = this.OnApplyTransform;
			tPoint3D.ApplyTransformEventHandler fnOldReset = this.OnResetTransform;
			if (fnOldApply != null && fnOldReset != null)
			{
				foreach (Delegate oDelegate in fnOldApply.GetInvocationList())
					if (oDelegate.Method == fnApplyTransform.Method) { b1 = true; break; }
				foreach (Delegate oDelegate in fnOldReset.GetInvocationList())
					if (oDelegate.Method == fnResetTransform.Method) { b2 = true; break; }
			}

			if (!(b1 || b2))
			{
				this.OnApplyTransform += fnApplyTransform;
				this.OnResetTransform += fnResetTransform;
				if (this.OnApplyTransform != null || this.OnResetTransform != null)
					this.State |= eGeometryStates.GEOMSTATE_TRAFOS;
				else if (this.OnApplyTransform == null && this.OnResetTransform == null)
					this.State &= (~eGeometryStates.GEOMSTATE_TRAFOS);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Shares oSourceFile's handler chains, so both files apply the same conversions.
		/// </summary>
		public bool AssignTransformers(cGisFile oSourceFile)
		{
			return this.AssignTransformers(oSourceFile.OnApplyTransform, oSourceFile.OnResetTransform);
		}

		/// <summary>
		/// Returns delegates for the current chains. Later additions to this file's events do not
		/// reach them, because a delegate's invocation list cannot change.
		/// </summary>
		public bool CloneTransformers(out tPoint3D.ApplyTransformEventHandler fnApplyTransform,
			out tPoint3D.ApplyTransformEventHandler fnResetTransform)
		{
			fnApplyTransform = (this.OnApplyTransform != null) 
				? new tPoint3D.ApplyTransformEventHandler(this.OnApplyTransform) 
				: null;
			fnResetTransform = (this.OnResetTransform != null) 
				? new tPoint3D.ApplyTransformEventHandler(this.OnResetTransform) 
				: null;
			return (fnApplyTransform != null || fnResetTransform != null);
		}

		/// <summary>
		/// Returns null when there is no handler, unlike ResetTransform, which returns the object
		/// unchanged; callers must expect that.
		/// </summary>
		internal IGorgObject ApplyTransform(IGorgObject oObject)
		{
			if (this.OnApplyTransform == null) return null;
			return this.OnApplyTransform(oObject);		
		}

		internal void ApplyTransformToElement(cElement oElement)
		{
			if (this.OnApplyTransform != null)
				ExecuteTransformToElement(oElement, this.OnApplyTransform);
		}

		internal IGorgObject ResetTransform(IGorgObject oObject)
		{
			// Without a handler the coordinates are already the source's: the object is returned as is.
			if (this.OnResetTransform == null) return oObject;
			return this.OnResetTransform(oObject);
		}

		internal void ResetTransformToElement(cElement oElement)
		{
			if (this.OnResetTransform != null)
				ExecuteTransformToElement(oElement, this.OnResetTransform);
		}

		/// <summary>
		/// Transforms the centroid, the extent and the geometry, in that order, with one handler.
		/// Only the centroid's result is stored back; the results for the extent and the element
		/// are ignored, so the handler must change those in place.
		/// </summary>
		internal void ExecuteTransformToElement(cElement oElement, tPoint3D.ApplyTransformEventHandler fnExecuteTransform)
		{
			if (oElement.pCentroid != null) oElement.pCentroid[0] = (tPoint3D)fnExecuteTransform(oElement.pCentroid[0]);
			if (oElement.pExtent != null) fnExecuteTransform(oElement.pExtent);
			fnExecuteTransform(oElement);
		}

		/// <summary>
		/// Applies or resets the display transform on oElement and tells the caller whether it did,
		/// so the caller knows whether to undo it. Applying needs only a handler; resetting also
		/// needs the element to carry GEOMSTATE_TRAFOS. With bCheckCoordinatePrecision, the reset
		/// is followed by rounding in source coordinates. MyFixCoordinatePrecision passes false
		/// here, which keeps the two methods from calling each other without end.
		/// </summary>
		internal bool MyTemporalTransform(cElement oElement, bool bApplyTransform, bool bCheckCoordinatePrecision)
		{
			if (bApplyTransform && this.OnApplyTransform != null)
			{
				this.ExecuteTransformToElement(oElement, this.OnApplyTransform);
				return true;
			}
			else if (!bApplyTransform && (oElement.State & eGeometryStates.GEOMSTATE_TRAFOS) != 0 && this.OnResetTransform != null)
			{
				this.ExecuteTransformToElement(oElement, this.OnResetTransform);
				if(bCheckCoordinatePrecision)
					MyFixCoordinatePrecision(oElement);
				return true;
			}
			return false;
		}

		public delegate cRelGeoDBInfo GettingLkHandlerEventHandler(int idFeature);

		/// <summary>
		/// Lets the owner choose the linked-attribute source for each feature id; a null answer
		/// falls back to RelGeoDBInfo.
		/// </summary>
		public event GettingLkHandlerEventHandler OnGettingLkHandler = null;

		/// <summary>
		/// Probes the handler with -9999, the id this code uses for no particular feature.
		/// </summary>
		internal bool HasLkHandlers()
		{
			if (this.RelGeoDBInfo != null) return true;
			if (this.OnGettingLkHandler != null) return (this.OnGettingLkHandler(-9999) != null);
			return false;
		}

		/// <summary>
		/// Lets a source that resolves spatial queries itself do the coarse search. A clone of the
		/// query extent is taken back to source coordinates, the recordset returns candidates by
		/// extent, and the exact test runs against the original geometry in display coordinates. A
		/// null result from the recordset is passed on.
		/// </summary>
		private cElements MyResolveSpatialSQL(cElement oSrcGeometry, eSearchingModes eSearchingMode)
		{
			cElements oElements;
			lock (m_oRecordset)
			{
				cExtent oCurrExtent = (cExtent)this.ResetTransform(oSrcGeometry.GetExtent().Clone());
				oElements = m_oRecordset.ResolveSpatialSQL(m_oFeatureCursor, oCurrExtent, null);
				return (oElements != null ? oElements.CheckSpatial(oSrcGeometry, eSearchingMode) : null);
			}
		}

		/// <summary>
		/// The same as the element version, for a rectangle.
		/// </summary>
		private cElements MyResolveSpatialSQL(cExtent oSrcGeometry, eSearchingModes eSearchingMode)
		{
			cElements oElements;
			lock (m_oRecordset)
			{
				cExtent oCurrExtent = (cExtent)this.ResetTransform(oSrcGeometry.Clone());
				oElements = m_oRecordset.ResolveSpatialSQL(m_oFeatureCursor, oCurrExtent, null);
				return (oElements != null ? oElements.CheckSpatial(oSrcGeometry, eSearchingMode) : null);
			}
		}

		public delegate void LoadedElementEventHandler(cGisFile oGisFile, cElement oElement);
	
		public event LoadedElementEventHandler OnLoadedElement = null;

		public event LoadedElementEventHandler OnUnloadedElement = null;

		/* Métodos para cambiar el Identificador de Elemento Base */
		
		public bool ChangeFeature(cElement oElement, int idFeature)
		{
			// Moves oElement to another feature. It sets idFeature and the "feature" property when
			// present, and updates the cursor's feature-id list when the element sits in its own
			// slot. If the stored id changed, the QuadTree is marked modified, so Save rewrites
			// the index file with the new ids. Returns false when the handle is closed or the id
			// is unchanged.
			if (!this.IsOpen() || oElement.idFeature == idFeature) return false;
			int nProp, index;
			ArrayList oIdFtElements = this.m_oFeatureCursor.m_oIdFtElements;
			oElement.idFeature = idFeature;
			/* Cambiar Datos del Elemento */
			if ((nProp = oElement.IndexOfProperty("feature")) != -1)
				oElement.pProperties[nProp].Value = idFeature;
			/* Cambiar Índice Temporal */
			index = oElement.id;
			if (oIdFtElements != null && oIdFtElements.Count > index && this.m_oFeatureCursor.m_oElements[index] == oElement)
			{
				if (m_oFeatureCursor.QuadTree != null)
					m_oFeatureCursor.QuadTree.Modified |= ((int)oIdFtElements[index] != idFeature);
				oIdFtElements[index] = idFeature;
			}
			if (this.OnFeatureChanged != null) this.OnFeatureChanged(oElement, idFeature);
			return true;
		}

		public delegate void FeatureChangedEventHandler(cElement oElement, int idFeature);
		
		public event FeatureChangedEventHandler OnFeatureChanged = null;

		/// <summary>
		/// Adds eGeometryState to an element and passes it on to the owner file. Polygons that are
		/// modified or deleted also get TREECHANGED, a writable owner becomes MODIFIED (and
		/// FLUSHABLE when that flag was passed), and OnUpdatedElementAttribute is raised. Either
		/// argument may be null, and each step runs only for what is present.
		/// </summary>
		public static void ChangeGeometryState(cElement oElement, cGisFile oOwnerFile, eGeometryStates eGeometryState)
		{
			if (oElement != null)
			{
				oElement.State |= eGeometryState;
				if (oElement.Type == eGeometryTypes.GEOM_POLYGON && ((eGeometryState & (eGeometryStates.GEOMSTATE_MODIFIED | eGeometryStates.GEOMSTATE_DELETED)) != 0)) oElement.State |= eGeometryStates.GEOMSTATE_TREECHANGED;
			}

			if (oOwnerFile != null && !oOwnerFile.m_bReadOnly)
			{
				oOwnerFile.State |= eGeometryStates.GEOMSTATE_MODIFIED;
				if ((eGeometryState & eGeometryStates.GEOMSTATE_FLUSHABLE) != 0) oOwnerFile.State |= eGeometryStates.GEOMSTATE_FLUSHABLE;
			}

			if (oElement != null && oOwnerFile != null && oOwnerFile.OnUpdatedElementAttribute != null)
				oOwnerFile.OnUpdatedElementAttribute(oElement, oElement.id, oOwnerFile.FeatureCursor.NumElements);
		}

		/// <summary>
		/// Applies the state to every record, with the recordset's owner as the file. The owner may
		/// be null, and then only the elements change.
		/// </summary>
		public static void ChangeGeometryState(IMemRecordset oRecordset, eGeometryStates eGeometryState)
		{
			for (int i = 0 , c = oRecordset.GetRecordCount() ; i < c ; i++)
				ChangeGeometryState(oRecordset[i], oRecordset.OwnerFile, eGeometryState);
		}

		public void ChangeGeometryState(cElement oElement, eGeometryStates eGeometryState)
		{
			ChangeGeometryState(oElement, this, eGeometryState);
		}

		/*************************************************************************************

		   Gestión de Índice espacial QuadTree -> Mapa de Indices

		*************************************************************************************/

		public virtual bool LoadQuadTree(bool bShowProgressDlg, int iTreeDepth)
		{
			// Uses the index file beside the source when it still matches, and otherwise deletes
			// it and builds a new tree from the bounds at iTreeDepth. The file starts with a
			// 128-byte header: eight Int32 values (record count, MaxIndent, mapping offset,
			// feature-id offset, then four zeros), six doubles that are not used, and the saved
			// extent as xLow, xHigh, yLow, yHigh, zLow, zHigh. The serialized tree follows the
			// header, and the feature-id block sits at its recorded offset.
			if (m_oRecordset == null) return false;

			String sIxFileName = String.Empty;
			Stream oStream = null;
			if (!this.CanGetIndexFileName())
				return false;
			sIxFileName = GetIndexFileName();
			// Without an index file, the tree is built at the end of the method.
			if(File.Exists(sIxFileName))
				oStream = new FileStream(sIxFileName, FileMode.Open, FileAccess.Read);
			if (oStream != null)
			{
				BinaryReader oReader = new BinaryReader(oStream);
				double[] pExt = new double[6];
				int iCount, iMaxIndent;

				String sSourceName = m_oRecordset.GetSourceName();
				bool bOldFile = false;
				// Only file sources have a date to compare; other sources are judged by record
				// count and extent alone.
				if (IGisRecordset.IsKindOfSourceFile(sSourceName))
				{
					DateTime t1, t2;
					t1 = System.IO.File.GetLastWriteTime(sIxFileName);
					t2 = System.IO.File.GetLastWriteTime(sSourceName);
					bOldFile = t1 < t2;
				}

				iCount = oReader.ReadInt32();
				iMaxIndent = oReader.ReadInt32();
				oReader.ReadInt32();
				int iFposFtElements = oReader.ReadInt32();
				oReader.ReadInt32();
				oReader.ReadInt32();
				oReader.ReadInt32();
				oReader.ReadInt32();
				oReader.ReadDouble();
				oReader.ReadDouble();
				oReader.ReadDouble();
				oReader.ReadDouble();
				oReader.ReadDouble();
				oReader.ReadDouble();
				pExt[0] = oReader.ReadDouble(); 
				pExt[1] = oReader.ReadDouble(); 
				pExt[2] = oReader.ReadDouble(); 
				pExt[3] = oReader.ReadDouble(); 
				pExt[4] = oReader.ReadDouble(); 
				pExt[5] = oReader.ReadDouble();
				// Both extents are brought to display coordinates before they are compared. Only x
				// and y are compared, within 1e-3, so a file whose z range differs still counts as
				// current.
				cExtent oExtent = m_oRecordset.GetExtent().Clone();
				if (this.OnApplyTransform != null) this.OnApplyTransform(oExtent);
				cExtent oFileExtent = new cExtent();
				oFileExtent.xLow = pExt[0] ; oFileExtent.yLow = pExt[2] ; oFileExtent.zLow = pExt[4] ;
				oFileExtent.xHigh = pExt[1] ; oFileExtent.yHigh = pExt[3] ; oFileExtent.zHigh = pExt[5] ;
				if (this.OnApplyTransform != null) this.OnApplyTransform(oFileExtent);
				/* Verificar si el archivo de indexación está actualizado */
				if (bOldFile || 				/* Los Datos son más recientes que el Archivo de Indexación */
					iCount != m_oRecordset.GetRecordCount() ||		/* El archivo cargado tiene un tamaño diferente al actual */
					Math.Abs(oFileExtent.xLow - oExtent.xLow) > 1e-3 ||		/* Pero sus datos se han modificado */
					Math.Abs(oFileExtent.xHigh - oExtent.xHigh) > 1e-3 ||
					Math.Abs(oFileExtent.yLow - oExtent.yLow) > 1e-3 ||
					Math.Abs(oFileExtent.yHigh - oExtent.yHigh) > 1e-3)
				{
					oReader.Close();
					oStream.Close();
					oReader = null;
					oStream = null;
					// A stale index is deleted so the rebuilt tree can be saved later, since
					// MySaveQuadTree will not overwrite an existing file.
					if (sIxFileName.Length > 0)
						try { File.Delete(sIxFileName); } catch { }
					return m_oFeatureCursor.BuildQuadTree(m_oBounds, iTreeDepth, true, bShowProgressDlg);
				}
				
				// The reader is positioned right after the header, where the serialized tree
				// starts.
				cQuadRoot oQuadRoot = new cQuadRoot(m_oFeatureCursor, oStream as FileStream, oReader, iMaxIndent);
				m_oFeatureCursor.QuadTree = oQuadRoot;
				if (this.OnApplyTransform != null)
					this.OnApplyTransform(m_oFeatureCursor.QuadTree);
				/* Cargar IdFeatures */
				
				if (iFposFtElements > 0)
				{
					// iCount ids of four bytes each are read from the recorded offset. Example:
					// 1,000 records give a 4,000-byte block.
					oStream.Position = iFposFtElements;
					int[] pFtElements = new int[iCount];
					int iNumBytesFtElements = iCount * sizeof(int);
					IGisRecordset.ReadBufferedBytes(oReader, iNumBytesFtElements, pFtElements);
					m_oFeatureCursor.m_oIdFtElements = new ArrayList(pFtElements);
				}
				oReader.Close();
				oStream.Close();
				oReader = null;
				oStream = null;
				return true;
			}
			return m_oFeatureCursor.BuildQuadTree(m_oBounds, iTreeDepth, true, bShowProgressDlg);
		}
		
		/// <summary>
		/// Uses the default depth of 10, the same depth SaveAs builds with.
		/// </summary>
		public virtual bool LoadQuadTree(bool bShowProgressDlg)
		{
			return LoadQuadTree(bShowProgressDlg, 10);
		}
		
		/// <summary>
		/// Writes the QuadTree to a new index file and returns true. It returns false when there is
		/// nothing to write, when an index file already exists, when the source wrote a different
		/// number of records than the cursor holds, or when access is denied. With bThereisDeleted,
		/// the record mapping is compacted: entries of -1 are dropped together with their feature
		/// ids, and a clone of the tree has its indexes redefined to match, so the live tree keeps
		/// its numbering. Other errors are shown in a message box.
		/// </summary>
		internal bool MySaveQuadTree(bool bThereisDeleted)
		{
			if (m_oRecordset == null || !this.IsOpen() || !CanGetIndexFileName())
				return false;

			String sIxFileName = this.GetIndexFileName();
			if (sIxFileName == null || sIxFileName.Length <= 0)
				return false;

			if (m_oFeatureCursor.QuadTree == null || m_oFeatureCursor.QuadTree.Invalid || m_oFeatureCursor.NumElements <= 0 || File.Exists(sIxFileName))
				return false;
			
			cQuadRoot oQuadRoot = bThereisDeleted ? m_oFeatureCursor.QuadTree.Clone() : m_oFeatureCursor.QuadTree;
			try
			{
				int[] pOldMapping = null;
				// pOldMapping gets one entry per record of the source; entries of -1 are treated
				// below as deleted records.
				if (!m_oRecordset.LoadFposArray(ref pOldMapping, true))
					throw new Exception(String.Format("Error de carga de índices Fpos de Elementos de '{0}'", m_sSourceName));
				// A source that wrote more records than the cursor has elements (DIGI writes one record
				// a part) gets no index, so that it is read whole when it is opened again.
				if (pOldMapping.GetLength(0) != m_oFeatureCursor.NumElements)
					return false;
				FileStream oStream = new FileStream(sIxFileName, FileMode.Create, FileAccess.ReadWrite);
				BinaryWriter oWriter = new BinaryWriter(oStream);

				int[] pIdFtElements = null;
				if(m_oFeatureCursor.m_oIdFtElements != null)
					pIdFtElements = (int[])m_oFeatureCursor.m_oIdFtElements.ToArray(typeof(int));

				int iCount = m_oFeatureCursor.NumElements;
				// Example: mapping [100, -1, 300, 400] becomes [100, 300, 400], slot 1 is passed
				// to RedefineIndexes as deleted, and iCount becomes 3.
				if (bThereisDeleted)
				{
					ArrayList oListMapping = new ArrayList(pOldMapping.GetLength(0));
					ArrayList oListFtElems = (pIdFtElements != null) ? new ArrayList(pIdFtElements.GetLength(0)) : null;
					ArrayList oListDeletes = new ArrayList();
					
					if (pIdFtElements != null)
					{
						for (int i = 0, c = pOldMapping.GetLength(0) ; i < c ; i++)
						{
							if (pOldMapping[i] != -1)
							{
								oListMapping.Add(pOldMapping[i]);
								oListFtElems.Add(pIdFtElements[i]);
							}
							else
								oListDeletes.Add(i);
						}
						pOldMapping = (int[])oListMapping.ToArray(typeof(int));
						pIdFtElements = (int[])oListFtElems.ToArray(typeof(int));
					}
					else
					{
						for (int i = 0, c = pOldMapping.GetLength(0) ; i < c ; i++)
						{
							if (pOldMapping[i] != -1)
								oListMapping.Add(pOldMapping[i]);
							else
								oListDeletes.Add(i);
						}
						pOldMapping = (int[])oListMapping.ToArray(typeof(int));
					}
					
					iCount = oListMapping.Count;
					if (oListDeletes.Count > 0)
						oQuadRoot.RedefineIndexes((int[])oListDeletes.ToArray(typeof(int)), oListDeletes.Count);
				}

				// Bounds and tree are stored in source coordinates; LoadQuadTree converts them
				// with its own handlers before comparing.
				cExtent oBounds = m_oBounds;
				if ((this.State & eGeometryStates.GEOMSTATE_TRAFOS) != 0 && this.OnResetTransform != null)
					oBounds = (cExtent)this.OnResetTransform(oBounds.Clone()); 

				// The header layout must match what LoadQuadTree reads. The two offset slots are
				// written as zero here and patched below, once the positions of the blocks are
				// known.
				oWriter.Write(iCount);
				oWriter.Write(oQuadRoot.MaxIndent);
				oWriter.Write(0);
				oWriter.Write(0);
				oWriter.Write(0);
				oWriter.Write(0);
				oWriter.Write(0);
				oWriter.Write(0);
				oWriter.Write((double)0);
				oWriter.Write((double)0);
				oWriter.Write((double)0);
				oWriter.Write((double)0);
				oWriter.Write((double)0);
				oWriter.Write((double)0);
				oWriter.Write((double)oBounds.xLow);
				oWriter.Write((double)oBounds.xHigh);
				oWriter.Write((double)oBounds.yLow);
				oWriter.Write((double)oBounds.yHigh);
				// z limits are stored only for 3D bounds; for 2D bounds the file holds zeros.
				bool bIs3D = m_oBounds.Is3D();
				oWriter.Write((double)(bIs3D ? oBounds.zLow : 0f));
				oWriter.Write((double)(bIs3D ? oBounds.zHigh : 0f));
				if ((this.State & eGeometryStates.GEOMSTATE_TRAFOS) != 0 && this.OnResetTransform != null)
					oQuadRoot.Serialize(oWriter, this.OnResetTransform);
				else
					oQuadRoot.Serialize(oWriter, null);

				long lFposMapping = 0, lFposFtElements = 0;
				/* Escribir el Índice de Mapeo Actualizado */
				if (iCount > 0 && pOldMapping != null)
				{
					// Flushed so that Position counts every byte written so far.
					oWriter.Flush();
					lFposMapping = oStream.Position;
					byte[] pbMapping = new byte[iCount * sizeof(int)];
					System.Buffer.BlockCopy(pOldMapping, 0, pbMapping, 0, pbMapping.GetLength(0));
					oWriter.Write(pbMapping);
				}

				/* Escribir el Índice de Identificadores de Elementos Actualizado */
				if (iCount > 0 && pIdFtElements != null)
				{
					oWriter.Flush();
					lFposFtElements = oStream.Position;
					byte[] pbFtElements = new byte[iCount * sizeof(int)];
					System.Buffer.BlockCopy(pIdFtElements, 0, pbFtElements, 0, pbFtElements.GetLength(0));
					oWriter.Write(pbFtElements);
				}

				// Actualizar el contenido de los offset Mapping & FtElements
				if (lFposMapping > 0)
				{
					// The offset slots are the third and fourth Int32 values, at bytes 8 and 12 of
					// the header.
					oStream.Seek(2*Marshal.SizeOf(typeof(int)), SeekOrigin.Begin);
					oWriter.Write((int)lFposMapping);
				}

				if (lFposFtElements > 0)
				{
					oStream.Seek(3*Marshal.SizeOf(typeof(int)), SeekOrigin.Begin);
					oWriter.Write((int)lFposFtElements);
				}
			
				// Only the clone made for deletions is disposed; the live tree stays with the
				// cursor.
				if (bThereisDeleted)
				{
					oQuadRoot.Dispose();
					oQuadRoot = null;
				}

				oWriter.Close();
				oStream.Close();
				oWriter = null;
				oStream = null;
				// Close reads this flag to keep the index file dated after the source.
				m_bSavedIndex = true;
				return true;
			}
			catch (UnauthorizedAccessException) {
				// A folder without write permission silently leaves the source without an index.
				return false;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return false;
			}
		}

		public virtual bool SaveQuadTree()
		{
			return this.MySaveQuadTree(false);
		}

		/// <summary>
		/// Exceptions from the recordset become false.
		/// </summary>
		public static bool DeleteSource(String sSourceName)
		{
			try {
				return IGisRecordset.DeleteSource(sSourceName);				
			}
			catch(Exception) { return false; }
		}

		/// <summary>
		/// A missing index file counts as deleted; only a failed delete returns false.
		/// </summary>
		public static bool DeleteQuadTree(String sSourceName)
		{
			String sIxFileName = IGisRecordset.GetIndexFileName(sSourceName);
			try
			{
				if (File.Exists(sIxFileName)) File.Delete(sIxFileName);
				return true;
			}
			catch (Exception) { return false; }
		}

		public virtual bool DeleteQuadTree()
		{
			if (!this.CanGetIndexFileName()) return false;
			return DeleteQuadTree(this.GetIndexFileName());
		}

		/// <summary>
		/// Empty while the recordset is closed, which is why Close reads it beforehand. The name is
		/// derived from the recordset's source name and falls back on m_sSourceName when that gives
		/// none.
		/// </summary>
		private String GetIndexFileName()
		{
			String sIxFileName = String.Empty;
			if (m_oRecordset != null && m_oRecordset.IsOpen())
			{
				sIxFileName = IGisRecordset.GetIndexFileName(m_oRecordset.GetSourceName());
				if (sIxFileName == null || sIxFileName.Length <= 0 &&
					m_sSourceName != null && m_sSourceName.Length > 0)
					sIxFileName = IGisRecordset.GetIndexFileName(m_sSourceName);
			}
			return sIxFileName;
		}

		/*************************************************************************************

		    Métodos de Contrucción de Constraint de Datos y Búsqueda de Identificadores

		*************************************************************************************/

		public cGeoSQLFilterDlg GetFilterDlg(int idFeature, cRelGeoDBInfo oGeoLkInfo, 
			cGeoSQLFilterDlg.SearchedElementsEventHandler fnSearchedEventHandler)
		{
			// Returns the filter dialog for idFeature, creating and caching one per feature id on
			// first use. Later calls refresh the cached dialog with oGeoLkInfo, null included,
			// instead of creating another. A new dialog uses oGeoLkInfo, or RelGeoDBInfo when that
			// is null. Throws when nothing is open.
			if (!this.IsOpen()) throw new Exception("Es necesario cargar el objeto para llamar a este método");
			if (m_oFilterDLGs == null) m_oFilterDLGs = new Hashtable();
			
			cGeoSQLFilterDlg oGeoSqlFilterDlg = (m_oFilterDLGs.Contains(idFeature) ? (cGeoSQLFilterDlg)m_oFilterDLGs[idFeature] : null);
			if (oGeoSqlFilterDlg == null)
			{
				oGeoSqlFilterDlg = new cGeoSQLFilterDlg(
					Versioning.SingleTableName(m_oRecordset.GetTableName()), 
					this, idFeature, (oGeoLkInfo != null ? oGeoLkInfo : RelGeoDBInfo), 
					fnSearchedEventHandler);
				m_oFilterDLGs.Add(idFeature, oGeoSqlFilterDlg);
			}
			else
				oGeoSqlFilterDlg.UpdateInterface(oGeoLkInfo);
			return oGeoSqlFilterDlg;
		}

		public cGeoSQLFilterDlg GetFilterDlg(int idFeature, cRelGeoDBInfo oGeoLkInfo)
		{
			return this.GetFilterDlg(idFeature, oGeoLkInfo, null);
		}

		public cGeoSQLFilterDlg GetFilterDlg(int idFeature, cGeoSQLFilterDlg.SearchedElementsEventHandler fnSearchedEventHandler)
		{
			return this.GetFilterDlg(idFeature, null, fnSearchedEventHandler);
		}

		public cGeoSQLFilterDlg GetFilterDlg(int idFeature)
		{
			return this.GetFilterDlg(idFeature ,null, null);
		}

		/// <summary>
		/// -9999 asks for the dialog that covers every feature.
		/// </summary>
		public cGeoSQLFilterDlg GetFilterDlg() 
		{
			return this.GetFilterDlg(-9999, null, null);
		}
		
		/// <summary>
		/// True when any cached dialog has a window and is showing.
		/// </summary>
		public bool HasVisibleFilterDlg()
		{
			if (m_oFilterDLGs != null)
			{
				cGeoSQLFilterDlg oFilterDlg;
				foreach (Object oInfo in m_oFilterDLGs.Values)
				{
					oFilterDlg = (cGeoSQLFilterDlg)oInfo;
					if (oFilterDlg != null && oFilterDlg.IsHandleCreated && oFilterDlg.Visible) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A dialog counts only once its window handle exists.
		/// </summary>
		public bool HasFilterDlg(int idFeature)
		{
			cGeoSQLFilterDlg oFilterDlg = (m_oFilterDLGs != null && m_oFilterDLGs.Contains(idFeature) 
				? (cGeoSQLFilterDlg)m_oFilterDLGs[idFeature] : null);
			return (oFilterDlg != null && oFilterDlg.IsHandleCreated);
		}

		public bool HasFilterDlg()
		{
			if (m_oFilterDLGs != null)
			{
				cGeoSQLFilterDlg oFilterDlg;
				foreach (Object oInfo in m_oFilterDLGs.Values)
				{
					oFilterDlg = (cGeoSQLFilterDlg)oInfo;
					if (oFilterDlg != null && oFilterDlg.IsHandleCreated) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Shows the connection dialog and returns whether a source name was chosen. On cancel the
		/// outputs are empty or null, and OK with an empty name also returns false.
		/// </summary>
		public static bool GetConnectionFactory(String sSeedSourceName, IGisRecordset oSeedRecordsetDef, 
			Hashtable oSeedUserParameters, bool bHideRecordsetUI, out String pSourceName, out IGisRecordset pRecordsetDef, out Hashtable pUserParameters)
		{
			cGisFileFactoryDlg oFactoryDlg = new cGisFileFactoryDlg(sSeedSourceName, oSeedRecordsetDef, oSeedUserParameters, bHideRecordsetUI);
			if (oFactoryDlg.ShowDialog() == DialogResult.OK)
			{
				pSourceName = oFactoryDlg.OutputSourceName;
				pRecordsetDef = oFactoryDlg.OutputRecordsetDef;
				pUserParameters = oFactoryDlg.OutputUserParameters;
			}
			else
			{
				pSourceName = String.Empty;
				pRecordsetDef = null;
				pUserParameters = null;
			}
			return (pSourceName != null && pSourceName.Length > 0);
		}

		public static bool GetConnectionFactory(out String pSourceName, out IGisRecordset pRecordsetDef, out Hashtable pUserParameters)
		{
			return cGisFile.GetConnectionFactory(String.Empty, null, null, false, out pSourceName, out pRecordsetDef, out pUserParameters);
		}

		/*************************************************************************************

		    Métodos de GENERACION DE Agregados de Datos con Ancestros (Bases de Datos DBMS)

		*************************************************************************************/

		public static bool GetVersioningFactory(cGisFile oBaseFile, out cGisFile oVersionedFile)
		{
			// Starts a new version of a database table. It checks that the base can be versioned,
			// proposes a version name from the table name and the current date, and lets the user
			// edit it until the name is not already taken under the base table or the dialog is
			// cancelled. It then saves pending edits of a writable base and creates the version as
			// a child table, seeded from the base's recordset and link info and given the base's
			// transform handlers.
			oVersionedFile = null;
			if (oBaseFile == null || !oBaseFile.IsOpen() || !oBaseFile.Recordset.CanVersioning())
			{
				MessageBox.Show(ResourceHelper.GetString("Versioning.PromptNotSupported"), ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			String sBaseSourceName = oBaseFile.SourceName;
			String sBaseTableName = oBaseFile.Recordset.GetTableName();
			String sBaseSingleTableName = Versioning.SingleTableName(sBaseTableName);
			// The proposed name is the single table name, then "_v", then the short date with its
			// '/' separators removed.
			cDbmsVersionInfo oDbmsVersionInfo = 
				new cDbmsVersionInfo(sBaseSingleTableName + "_v" + DateTime.Now.ToShortDateString().Replace("/", ""), String.Empty);
			oDbmsVersionInfo.Description = String.Format(ResourceHelper.GetString("Versioning.PromptVersionDescription"),
				sBaseSingleTableName, System.ApplicationHelper.UserDomainName, DateTime.Now.ToShortDateString());
			
			// The features list is never shown; it only serves to look names up in the loop below.
			String[] pFeatures = AvailableFeatures(oBaseFile);
			LORVETEC.Forms.ListItemsDlg oFeaturesDlg = new LORVETEC.Forms.ListItemsDlg();
			oFeaturesDlg.AddItems(pFeatures, true);
			DialogResult eDialogResult = DialogResult.OK;

			IPropertyPage[] pPropertyPages = new IPropertyPage[1] {
				new cDbmsVersionPage(oDbmsVersionInfo)
			};
			while (true)
			{
				cPropertySheet.ShowDialog(pPropertyPages, String.Empty, out eDialogResult);
				if (eDialogResult != DialogResult.OK) return false;
				// The key tested is "base/version", the same path the new table is created under.
				if (oFeaturesDlg.GetTreeNode(sBaseTableName + "/" + oDbmsVersionInfo.TableName) == null)
					break;
				MessageBox.Show(ResourceHelper.GetString("Versioning.PromptInvalidKeyName"), ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			Hashtable oUserParameters = new Hashtable();
			oUserParameters.Add("Description", oDbmsVersionInfo.Description);
			// Pending edits are written first, so the version is seeded from the saved base.
			if (!oBaseFile.m_bReadOnly) oBaseFile.Save();
			oVersionedFile = new cGisFile();
			if (!oVersionedFile.Create(
				IGisRecordset.ReplaceTableName(sBaseSourceName, 
					sBaseTableName + "/" + oDbmsVersionInfo.TableName), 
				oBaseFile.RelGeoDBInfo, oBaseFile.Recordset, oUserParameters)) 
			{ oVersionedFile = null; return false; }

			oVersionedFile.AssignTransformers(oBaseFile);
			return true;
		}

		/// <summary>
		/// Merges a version into its parent table and reports the parent's source name. Only
		/// versioned sources (cGvrsFileIO) can merge; any other source returns false. The parent is
		/// taken to be the last support file, and the handle is closed and disposed whether or not
		/// the merge worked.
		/// </summary>
		public static bool CombineVersioningWithParent(String sSourceName, bool bDeleteFeatureDef, out String sParentSourceName)
		{
			sParentSourceName = null;
			cGisFile oFile = new cGisFile();
			bool bResult = false;
			if (oFile.Open(sSourceName, false, true) && oFile.m_oRecordset is cGvrsFileIO)
			{
				cGvrsFileIO oGvrsFileIO = (cGvrsFileIO)oFile.m_oRecordset;
				if ((bResult = oGvrsFileIO.CombineVersioningWithParent(bDeleteFeatureDef)))
				{
					String sParentTableName = oGvrsFileIO.GetTableName(oGvrsFileIO.NumSupportFiles - 1);
					sParentSourceName = IGisRecordset.ReplaceTableName(sSourceName, sParentTableName);
				}
			}
			oFile.Close();
			oFile.Dispose();
			return bResult;
		}

		public static bool CombineVersioningWithParent(String sSourceName, bool bDeleteFeatureDef)
		{
			String sParentSourceName;
			return CombineVersioningWithParent(sSourceName, bDeleteFeatureDef, out sParentSourceName);
		}

		/*************************************************************************************

		    Métodos de Contrucción de Constraint de Datos y Búsqueda de Identificadores

		*************************************************************************************/

		internal static String[] AvailableFeatures(cGisFile oGisFile)
		{
			// Lists feature names for the three source types that keep them; other types, or a
			// closed file, give an empty array. For a versioned source, the first support file is
			// queried.
			String[] pSet = null;
			if (oGisFile == null || !oGisFile.IsOpen()) return new String[0];
			IGisRecordset oRecordset = oGisFile.Recordset;
			if (ClassHelper.IsDerivedOfType(oRecordset, typeof(cGvrsFileIO)))
				oRecordset = ((cGvrsFileIO)oRecordset).SupportFiles[0];
			
			switch (oGisFile.SourceType)
			{
				case eSourceTypes.GmdbFile :
					pSet = ((cGmdbFileIO)oRecordset).AvailableFeatures();
					break; 
				case eSourceTypes.GpntFile :
					pSet = ((cGpntFileIO)oRecordset).AvailableFeatures();
					break; 
				case eSourceTypes.DbmsFile :
					pSet = ((cDbmsFileIO)oRecordset).AvailableFeatures();
					break; 
			}
			if (pSet == null) pSet = new String[0];
			return pSet;
		}

		/// <summary>
		/// Static, so a single subscriber hears the progress of searches in every file.
		/// </summary>
		public static event cGpcProgressDlg.PercentDoneEventHandler OnSearchPercentDone = null;

		/// <summary>
		/// Search strings that start with one of these tokens are handled specially instead of as
		/// SQL.
		/// </summary>
		private static String[] ms_pSpecialSearchTokens = new String[] {
			"quadtree_get_mapping"
		};

		/* Estructura para Estadísticas de Búsqueda */

		private class _cSearchStatistics
		{
			/// <summary>
			/// Progress counter passed to the quad callbacks: Index counts the elements tested, and
			/// Count is the cursor's element total.
			/// </summary>
			public int Index;
			public int Count;

			public _cSearchStatistics(int iMaxCount)
			{
				Index = 0; Count = iMaxCount;
			}
		}

		/* Métodos para Buscar por Criterio del QuadTree */

		private bool SearchSpatialQUAD_ELM(
			cQuad pQuad, bool bStopppingThisFalse, bool bStopppingChildFalse, params object[] pParams)
		{
			// Callback for each quad visited by the cursor's Operation. pParams holds, in this
			// order, the result list, the set of ids already tested, the source element, the
			// search mode and the statistics. A quad whose box misses the source extent in 2D
			// returns false. Elements referenced by several quads are tested once thanks to the id
			// set. Elements that fail to load or are flagged deleted are skipped without being
			// recorded, so they are looked at again in each quad that holds them.
			cElements oElements = (cElements)pParams[0];
			Hashtable mElements = (Hashtable)pParams[1];
			cElement oSrcElement = (cElement)pParams[2];
			eSearchingModes eSearchingMode = (eSearchingModes)pParams[3];
			_cSearchStatistics oStats = (_cSearchStatistics)pParams[4];
			cElement oCurrElement = null;

			/* Elemento, Extensión y Geometrías */

			if (!pQuad.GetExtent().Overlaps2D(oSrcElement.GetExtent()))
				return false;

			/* Comprobar dentro del QuadTree */
			int id;
			for (int i = 0 , c = pQuad.RefsElements.Count ; i < c ; i++)
			{
				id = (int)pQuad.RefsElements[i];
				if (!mElements.Contains(id))
				{
					oCurrElement = (cElement)m_oFeatureCursor.GetElement(id);
					if (oCurrElement.Geometry.pPoints == null)
						if (!this.LoadElement(oCurrElement, id, true))
							continue;
					if ((oCurrElement.State & eGeometryStates.GEOMSTATE_DELETED) == 0)
					{
						if (oSrcElement.CheckSpatial(eSearchingMode, oCurrElement))
							oElements.Add(oCurrElement);
						if (OnSearchPercentDone != null)
							OnSearchPercentDone(++oStats.Index, oStats.Count);
						mElements.Add(id, id);
					}
				}
			}
			return true;
		}

		private bool SearchSpatialQUAD_RNG(
			cQuad pQuad, bool bStopppingThisFalse, bool bStopppingChildFalse, params object[] pParams)
		{
			// The same as SearchSpatialQUAD_ELM, with a rectangle as the source.
			cElements oElements = (cElements)pParams[0];
			Hashtable mElements = (Hashtable)pParams[1];
			cExtent oSrcGeometry = (cExtent)pParams[2];
			eSearchingModes eSearchingMode = (eSearchingModes)pParams[3];
			_cSearchStatistics oStats = (_cSearchStatistics)pParams[4];
			cElement oCurrElement = null;
	
			/* Elemento, Extensión y Geometrías */
			
			if (!pQuad.GetExtent().Overlaps2D(oSrcGeometry)) return false;
			
			/* Comprobar dentro del QuadTree */
			int id;
			for (int i = 0 , c = pQuad.RefsElements.Count ; i < c ; i++)
			{
				id = (int)pQuad.RefsElements[i];
				if (!mElements.Contains(id))
				{
					oCurrElement = (cElement)m_oFeatureCursor.GetElement(id);
					if (oCurrElement.Geometry.pPoints == null)
						if (!this.LoadElement(oCurrElement, id, true))
							continue;
					if ((oCurrElement.State & eGeometryStates.GEOMSTATE_DELETED) == 0)
					{
						if (oSrcGeometry.CheckSpatial(eSearchingMode, oCurrElement))
							oElements.Add(oCurrElement);
						if (OnSearchPercentDone != null)
							OnSearchPercentDone(++oStats.Index, oStats.Count);
						mElements.Add(id, id);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The same as SearchSpatialQUAD_ELM with an ellipse: quads are pruned by the ellipse's box
		/// and elements are tested against the exact shape.
		/// </summary>
		private bool SearchSpatialQUAD_CRC(cQuad pQuad, bool bStopppingThisFalse, bool bStopppingChildFalse, params object[] pParams)
		{
			cElements oElements = (cElements)pParams[0];
			Hashtable mElements = (Hashtable)pParams[1];
			cEllipse oSrcGeometry = (cEllipse)pParams[2];
			eSearchingModes eSearchingMode = (eSearchingModes)pParams[3];
			_cSearchStatistics oStats = (_cSearchStatistics)pParams[4];
			cElement oCurrElement = null;

			/* Elemento, Extensión y Geometrías */

			if (!pQuad.GetExtent().Overlaps2D(oSrcGeometry.GetExtent()))
				return false;

			/* Comprobar dentro del QuadTree */
			int id;
			for (int i = 0 , c = pQuad.RefsElements.Count ; i < c ; i++)
			{
				id = (int)pQuad.RefsElements[i];
				if (!mElements.Contains(id))
				{
					oCurrElement = (cElement)m_oFeatureCursor.GetElement(id);
					if (oCurrElement.Geometry.pPoints == null)
						if (!this.LoadElement(oCurrElement, id, true))
							continue;
					if ((oCurrElement.State & eGeometryStates.GEOMSTATE_DELETED) == 0)
					{
						if (oSrcGeometry.CheckSpatial(eSearchingMode, oCurrElement))
							oElements.Add(oCurrElement);
						if (OnSearchPercentDone != null)
							OnSearchPercentDone(++oStats.Index, oStats.Count);
						mElements.Add(id, id);
					}
				}
			}

			return true;
		}

		public cElements Search(String sSQLWhere, Hashtable mConvAttrToFdNames)
		{
			return this.Search(sSQLWhere, mConvAttrToFdNames, null);
		}

		public cElements Search(String sSQLWhere)
		{
			return this.Search(sSQLWhere, null, null);
		}

		/// <summary>
		/// Attribute search. An empty condition loads every slot and returns all of them, deleted
		/// ones included, and a web source runs the query remotely. A condition starting with
		/// "quadtree_get_mapping" returns one element built from the bounds, with the index
		/// statistics as a binary property. Anything else goes to the link info's index-aware
		/// evaluator when a spatial index exists and the link can resolve it, and to GeoSQLFilter
		/// otherwise.
		/// </summary>
		public cElements Search(String sSQLWhere, Hashtable mConvAttrToFdNames, cRelGeoDBInfo oGeoLkInfo)
		{
			String sSpecToken;
			bool bSpecialSearch = cGisFile_IsSpecToken(sSQLWhere, out sSpecToken);
			int i, c;

			if (sSQLWhere == null || sSQLWhere.Length <= 0)
			{
				for (i = 0 , c = m_oFeatureCursor.NumElements ; i < c ; i++)
				{
					m_oFeatureCursor.GetElement(i, true);
					if (OnSearchPercentDone != null) OnSearchPercentDone(i + 1, c);
				}
				return new cElements(m_oFeatureCursor.m_oElements);
			}
			else if (ClassHelper.IsDerivedOfType(m_oRecordset, typeof(cWebFileIO)))
			{
				cWebFileIO oWebRecordset = (cWebFileIO)m_oRecordset;
				cElements oRemoteDefs = oWebRecordset.SearchRemote(sSQLWhere);
				this.FixRemoteElements(oRemoteDefs);
				return oRemoteDefs;
			}
			else if (bSpecialSearch && String.Compare(sSpecToken, "quadtree_get_mapping", true) == 0)
			{
				byte[] oData = null;
				// A pending TempTree is converted only to read its statistics; the converted tree
				// is not kept.
				if (m_oFeatureCursor.TempTree != null)
					m_oFeatureCursor.TempTree.ToQuadTree().BuildMappingStatistics(out oData);
				else if (m_oFeatureCursor.QuadTree != null)
					m_oFeatureCursor.QuadTree.BuildMappingStatistics(out oData);
				cElement oElement = m_oBounds.ToElement();
				oElement.pProperties = new cProperty[1] {
					new cProperty(sSpecToken, ePropertyTypes.OBJECT_BINARY, oData)
				};
				return new cElements(oElement);
			}
			else
			{
				cElements oElements;
				// GeoSQLFilter's progress is forwarded to OnSearchPercentDone only for this call,
				// and the finally block unsubscribes even when evaluation throws.
				if (OnSearchPercentDone != null) GeoSQLFilter.OnPercentDone += new cGpcProgressDlg.PercentDoneEventHandler(OnSearchPercentDone);
				try
				{
					if ((m_oFeatureCursor.QuadTree != null || m_oFeatureCursor.TempTree != null)
						&& oGeoLkInfo != null && oGeoLkInfo.CanResolveIxSQLs())
						oElements = oGeoLkInfo.EvalIxSQL(sSQLWhere, this, mConvAttrToFdNames);
					else
						oElements = GeoSQLFilter.EvalSQL(sSQLWhere, this, oGeoLkInfo, mConvAttrToFdNames);
				}
				finally { if (OnSearchPercentDone != null) GeoSQLFilter.OnPercentDone -= new cGpcProgressDlg.PercentDoneEventHandler(OnSearchPercentDone); };
				return oElements;
			}
		}
		
		public cElements Search(String sSQLWhere, cRelGeoDBInfo oLkInfo)
		{
			return this.Search(sSQLWhere, null, oLkInfo);
		}

		/// <summary>
		/// Spatial search with an element, followed by an optional attribute filter over the hits.
		/// A shape outside the file bounds returns nothing at once. The hits come from the web
		/// source, from the recordset's own spatial SQL when no in-memory index exists, from the
		/// quadtree walk, or from a scan of every slot that loads elements as needed. The walk and
		/// the scan skip deleted elements.
		/// </summary>
		public cElements Search(cElement oSrcElement, eSearchingModes eSearchingMode, String sSQLWhere, Hashtable mConvAttrToFdNames)
		{
			if (oSrcElement == null) return Search(sSQLWhere, mConvAttrToFdNames);
			// A point flagged as an ellipse (MakeCircle, MakeEllipse) is searched as the shape its
			// "xscale" and "yscale" (or "radius") and "rotation" give: a circle, or the outline of the
			// ellipse. Without a size, it returns nothing.
			if (oSrcElement.Type == eGeometryTypes.GEOM_POINT && (oSrcElement.State & eGeometryStates.GEOMSTATE_ELLIPSE) != 0)
			{
				tPoint3D c;
				double a, b, s, e;
				cEllipse.GetArcDef(oSrcElement, null, out c, out a, out b, out s, out e);
				if (a <= 0 || oSrcElement.Geometry.NumPoints <= 0)
					return new cElements();
				// Axes equal within a relative 1e-9 are searched as a circle. Example: a = 5 and b
				// = 5.000000004 differ by 4e-9, which is under 5e-9, so a circle of radius 5 is
				// used.
				if (Math.Abs(a - b) <= 1e-9 * a)
					return Search(new cEllipse(c, a), eSearchingMode, sSQLWhere, mConvAttrToFdNames);
				cProperty oRotation = oSrcElement.GetProperty("rotation");
				// The stored rotation is read as degrees.
				double dRotation = Math2.ToRadians(oRotation != null ? ClassHelper.ToDouble(oRotation.Value) : 0);
				oSrcElement = cEllipse.CreateCurve(c, a, b, dRotation, 0, 2 * Math.PI, eGeometryTypes.GEOM_POLYGON);
				// The last vertex is set to the first so the polygon ring closes exactly.
				oSrcElement.Geometry.pPoints[oSrcElement.Geometry.NumPoints - 1] = oSrcElement.Geometry.pPoints[0];
			}
			if (!m_oBounds.Overlaps2D(oSrcElement.GetExtent()))
				return new cElements();
			
			cElements oElements = new cElements();
			if (ClassHelper.IsDerivedOfType(m_oRecordset, typeof(cWebFileIO)))
			{
				cWebFileIO oWebRecordset = (cWebFileIO)m_oRecordset;
				// A copy goes back to the source's coordinates, its cached extent too; the caller's stays.
				cElement oRemoteElement = oSrcElement.Clone();
				this.ResetTransformToElement(oRemoteElement);
				oElements = oWebRecordset.SearchRemote(oRemoteElement, eSearchingMode, sSQLWhere);
				this.FixRemoteElements(oElements);
			}
			else if (m_oFeatureCursor.QuadTree == null && m_oFeatureCursor.TempTree == null && m_oRecordset.CanResolveSpatialSQLs())
				oElements = MyResolveSpatialSQL(oSrcElement, eSearchingMode);
			else
			{
				if(m_oFeatureCursor.QuadTree != null || m_oFeatureCursor.TempTree != null)
				{
					/* Indexación Espacial */
					Hashtable mElements = new Hashtable(128);
					m_oFeatureCursor.Operation(new cQuad.ApplyDelegateQuad(SearchSpatialQUAD_ELM), true, false, oElements, mElements, 
						oSrcElement, eSearchingMode, new _cSearchStatistics(m_oFeatureCursor.NumElements));
				}
				else
				{
					/* Secuencial */
					cElement oSearchedEl = null;
					// Without any index, each slot is visited in order and loaded if it is not
					// loaded yet; progress counts only elements not flagged deleted.
					for (int i = 0 , c = m_oFeatureCursor.NumElements ; i < c ; i++)
					{
						oSearchedEl = m_oFeatureCursor.GetElement(i);
						if (oSearchedEl.Geometry.pPoints != null || this.LoadElement(oSearchedEl, i, true))
						{
							if ((oSearchedEl.State & eGeometryStates.GEOMSTATE_DELETED) == 0)
							{
								if (oSrcElement.CheckSpatial(eSearchingMode, oSearchedEl))
									oElements.Add(oSearchedEl);
								if (OnSearchPercentDone != null) OnSearchPercentDone(i+1, c);
							}
						}
					}
				}
			}
			// The attribute filter runs only over the spatial hits.
			if (sSQLWhere == null || sSQLWhere.Length <= 0) 
				return oElements;
			return GeoSQLFilter.EvalSQL(sSQLWhere, oElements, mConvAttrToFdNames);
		}

		public cElements Search(cElement oSrcElement, eSearchingModes eSearchingMode, String sSQLWhere)
		{
			return this.Search(oSrcElement, eSearchingMode, sSQLWhere, null);
		}

		/// <summary>
		/// A point becomes a one-point element and follows the element path.
		/// </summary>
		public cElements Search(tPoint3D oSrcPoint, eSearchingModes eSearchingMode, String sSQLWhere, Hashtable mConvAttrToFdNames)
		{
			cElement oSrcElement = oSrcPoint.ToElement();
			return Search(oSrcElement, eSearchingMode, sSQLWhere, mConvAttrToFdNames);
		}

		public cElements Search(tPoint3D oSrcPoint, eSearchingModes eSearchingMode, String sSQLWhere)
		{
			cElement oSrcElement = oSrcPoint.ToElement();
			return this.Search(oSrcElement, eSearchingMode, sSQLWhere, null);
		}

		/// <summary>
		/// The same sequence as the element search, with a rectangle and without the ellipse
		/// handling.
		/// </summary>
		public cElements Search(cExtent oSrcExtent, eSearchingModes eSearchingMode, String sSQLWhere, Hashtable mConvAttrToFdNames)
		{
			if (oSrcExtent == null) return Search(sSQLWhere, mConvAttrToFdNames);
			if (!m_oBounds.Overlaps2D(oSrcExtent)) return new cElements();
			cElements oElements = new cElements();
			if (ClassHelper.IsDerivedOfType(m_oRecordset, typeof(cWebFileIO)))
			{
				cWebFileIO oWebRecordset = (cWebFileIO)m_oRecordset;
				// A clone of the rectangle is taken back to source coordinates, so the caller's
				// extent stays in display coordinates.
				oElements = oWebRecordset.SearchRemote((cExtent)ResetTransform(oSrcExtent.Clone()), eSearchingMode, sSQLWhere);
				this.FixRemoteElements(oElements);
			}
			else if (m_oFeatureCursor.QuadTree == null && m_oFeatureCursor.TempTree == null && m_oRecordset.CanResolveSpatialSQLs())
				oElements = MyResolveSpatialSQL(oSrcExtent, eSearchingMode);
			else
			{
				if (m_oFeatureCursor.QuadTree != null || m_oFeatureCursor.TempTree != null)
				{
					/* Indexación Espacial */
					Hashtable mElements = new Hashtable(128);
					m_oFeatureCursor.Operation(new cQuad.ApplyDelegateQuad(SearchSpatialQUAD_RNG), true, false, oElements, mElements, 
						oSrcExtent, eSearchingMode, new _cSearchStatistics(m_oFeatureCursor.NumElements));
				}
				else
				{
					/* Secuencial */
					cElement oSearchedEl = null;
					for (int i = 0 , c = m_oFeatureCursor.NumElements ; i < c ; i++)
					{
						oSearchedEl = m_oFeatureCursor.GetElement(i);
						if (oSearchedEl.Geometry.pPoints != null || this.LoadElement(oSearchedEl, i, true))
						{
							if ((oSearchedEl.State & eGeometryStates.GEOMSTATE_DELETED) == 0)
							{
								if (oSrcExtent.CheckSpatial(eSearchingMode, oSearchedEl))
									oElements.Add(oSearchedEl);
								if (OnSearchPercentDone != null) OnSearchPercentDone(i+1, c);
							}
						}
					}
				}
			}
			if (sSQLWhere == null || sSQLWhere.Length <= 0) 
				return oElements;
			return GeoSQLFilter.EvalSQL(sSQLWhere, oElements, mConvAttrToFdNames);
		}

		public cElements Search(cExtent oSrcExtent, eSearchingModes eSearchingMode, String sSQLWhere)
		{
			return this.Search(oSrcExtent, eSearchingMode, sSQLWhere, null);
		}

		/// <summary>
		/// The same sequence for a circle or an ellipse. The web and database paths can only query
		/// by the box, so their candidates are narrowed afterwards with the exact shape test; the
		/// quadtree walk and the scan test the shape directly.
		/// </summary>
		public cElements Search(cEllipse oSrcCircle, eSearchingModes eSearchingMode, String sSQLWhere, Hashtable mConvAttrToFdNames)
		{
			if (oSrcCircle == null) return Search(sSQLWhere, mConvAttrToFdNames);
			if (!m_oBounds.Overlaps2D(oSrcCircle.GetExtent()))
				return new cElements();
			
			cElements oElements = new cElements();
			if (ClassHelper.IsDerivedOfType(m_oRecordset, typeof(cWebFileIO)))
			{
				cWebFileIO oWebRecordset = (cWebFileIO)m_oRecordset;
				oElements = oWebRecordset.SearchRemote((cExtent)ResetTransform(oSrcCircle.GetExtent()), eSearchingMode, sSQLWhere);
				this.FixRemoteElements(oElements);
				if (oElements != null && oElements.Count > 0)
					oElements = oElements.CheckSpatial(oSrcCircle, eSearchingMode);
			}
			else if (m_oFeatureCursor.QuadTree == null && m_oFeatureCursor.TempTree == null && m_oRecordset.CanResolveSpatialSQLs())
			{
				oElements = MyResolveSpatialSQL(oSrcCircle.GetExtent() ,eSearchingMode);
				if (oElements != null && oElements.Count > 0)
					oElements = oElements.CheckSpatial(oSrcCircle, eSearchingMode);
			}
			else
			{
				if (m_oFeatureCursor.QuadTree != null || m_oFeatureCursor.TempTree != null)
				{
					/* Indexación Espacial */
					Hashtable mElements = new Hashtable(128);
					m_oFeatureCursor.Operation(new cQuad.ApplyDelegateQuad(SearchSpatialQUAD_CRC), true, false, oElements, mElements, 
						oSrcCircle, eSearchingMode, new _cSearchStatistics(m_oFeatureCursor.NumElements));
				}
				else
				{
					/* Secuencial */
					cElement oSearchedEl = null;
					for (int i = 0 , c = m_oFeatureCursor.NumElements ; i < c ; i++)
					{
						oSearchedEl = m_oFeatureCursor.GetElement(i);
						if (oSearchedEl.Geometry.pPoints != null || this.LoadElement(oSearchedEl, i, true))
						{
							if ((oSearchedEl.State & eGeometryStates.GEOMSTATE_DELETED) == 0)
							{
								if (oSrcCircle.CheckSpatial(eSearchingMode, oSearchedEl))
									oElements.Add(oSearchedEl);
								if (OnSearchPercentDone != null) OnSearchPercentDone(i+1, c);
							}
						}
					}
				}
			}
			if (sSQLWhere == null || sSQLWhere.Length <= 0) 
				return oElements;
			return GeoSQLFilter.EvalSQL(sSQLWhere, oElements, mConvAttrToFdNames);
		}

		public cElements Search(cEllipse oSrcCircle, eSearchingModes eSearchingMode, String sSQLWhere)
		{
			return this.Search(oSrcCircle, eSearchingMode, sSQLWhere, null);
		}

		/* Especiales por sus tokens de búsqueda */

		private static bool cGisFile_IsSpecToken(String sSQLWhere, out String pSpecToken)
		{
			// Prefix match that ignores case. Example: "QUADTREE_GET_MAPPING" and
			// "quadtree_get_mapping x" both match. The empty token comes back when nothing
			// matches.
			if (sSQLWhere != null && sSQLWhere.Length > 0)
			{
				lock (ms_pSpecialSearchTokens)
				{
					foreach (String sSpecToken in ms_pSpecialSearchTokens)
					{
						if (sSQLWhere.Length >= sSpecToken.Length &&
							String.Compare(sSQLWhere.Substring(0, sSpecToken.Length), sSpecToken, true) == 0)
						{
							pSpecToken = sSpecToken;
							return true;
						}
					}
				}
			}
			pSpecToken = String.Empty;
			return false;
		}

		private static bool cGisFile_IsSpecToken(String sSQLWhere)
		{
			String sSpecToken;
			return cGisFile_IsSpecToken(sSQLWhere, out sSpecToken);
		}

		public static Object GetSQLValidator(String sSQLWhere)
		{
			// Parses the condition once; passing the result to ValidateSQL for each element avoids
			// parsing it again.
			return GeoSQLHandler.ResolveSQLWhere(sSQLWhere);
		}

		/// <summary>
		/// Evaluates only the first parsed definition. Returns false for null, for an object that
		/// is not a handler, and for a handler with no definitions.
		/// </summary>
		public static bool ValidateSQL(Object oSQLValidator, cElement oElement)
		{
			if (oSQLValidator != null && ClassHelper.IsDerivedOfType(oSQLValidator, typeof(GeoSQLHandler)))
			{
				GeoSQLHandler ioGeoSQLHandler = (GeoSQLHandler)oSQLValidator;
				if (ioGeoSQLHandler.SQLDefs.Count <= 0) return false;
				return ioGeoSQLHandler.SQLDef(0).EvalSQL(oElement, null);
			}
			return false;
		}

		/* Evaluación de Expresiones */

		public static Object GetExprValidator(String sExpression)
		{
			return GeoSQLHandler.ResolveExpression(sExpression);
		}

		/// <summary>
		/// Evaluates the first definition of a parsed expression against oElement. A null element
		/// is replaced by a blank one with an empty property array, so expressions without fields
		/// still resolve. An object that is not a handler, or a handler with no definitions, gives
		/// an empty string.
		/// </summary>
		public static String ResolveExpr(Object oExprValidator, cElement oElement, tPoint3D.ApplyFunctionEventHandler pfFunction)
		{
			if (ClassHelper.IsDerivedOfType(oExprValidator, typeof(GeoSQLHandler)))
			{
				if (oElement == null) oElement = new cElement();
				if (oElement.pProperties == null) oElement.pProperties = new cProperty[0];
				GeoSQLHandler ioGeoSQLHandler = (GeoSQLHandler)oExprValidator;
				if (ioGeoSQLHandler.SQLDefs.Count <= 0) return String.Empty;
				return ioGeoSQLHandler.SQLDef(0).ResolveSQL(oElement, pfFunction, null);
			}
			return String.Empty;
		}

		public static String ResolveExpr(Object oExprValidator, cElement oElement)
		{
			return ResolveExpr(oExprValidator, oElement, (tPoint3D.ApplyFunctionEventHandler)null);
		}

		public static String ResolveExpr(String sExpression, cElement oElement, tPoint3D.ApplyFunctionEventHandler pfFunction)
		{
			GeoSQLHandler oExprValidator = GeoSQLHandler.ResolveExpression(sExpression);
			return ResolveExpr((Object)oExprValidator, oElement, pfFunction);
		}

		public static String ResolveExpr(String sExpression, cElement oElement)
		{
			return ResolveExpr(sExpression, oElement, (tPoint3D.ApplyFunctionEventHandler)null);
		}

		public static String ResolveExpr(String sExpression, tPoint3D.ApplyFunctionEventHandler pfFunction)
		{
			return ResolveExpr(sExpression, (cElement)null, pfFunction);
		}

		public static String ResolveExpr(String sExpression)
		{
			return ResolveExpr(sExpression, (cElement)null, (tPoint3D.ApplyFunctionEventHandler)null);
		}

		public static double ResolveExprAsDouble(Object oExprValidator, cElement oElement, tPoint3D.ApplyFunctionEventHandler pfFunction)
		{
			return ClassHelper.ToDouble(ResolveExpr(oExprValidator, oElement, pfFunction));
		}

		public static double ResolveExprAsDouble(Object oExprValidator, cElement oElement)
		{
			return ClassHelper.ToDouble(ResolveExpr(oExprValidator, oElement, (tPoint3D.ApplyFunctionEventHandler)null));
		}

		public static double ResolveExprAsDouble(String sExpression, cElement oElement, tPoint3D.ApplyFunctionEventHandler pfFunction)
		{
			return ClassHelper.ToDouble(ResolveExpr(sExpression, oElement, pfFunction));
		}

		public static double ResolveExprAsDouble(String sExpression, cElement oElement)
		{
			return ClassHelper.ToDouble(ResolveExpr(sExpression, oElement, (tPoint3D.ApplyFunctionEventHandler)null));
		}

		public static double ResolveExprAsDouble(String sExpression, tPoint3D.ApplyFunctionEventHandler pfFunction)
		{
			return ClassHelper.ToDouble(ResolveExpr(sExpression, (cElement)null, pfFunction));
		}

		public static double ResolveExprAsDouble(String sExpression)
		{
			return ClassHelper.ToDouble(ResolveExpr(sExpression, (cElement)null, (tPoint3D.ApplyFunctionEventHandler)null));
		}

		/// <summary>
		/// The value comes from ClassHelper.ToInt32 but is returned as a double, as in each
		/// overload below.
		/// </summary>
		public static double ResolveExprAsInt32(Object oExprValidator, cElement oElement, tPoint3D.ApplyFunctionEventHandler pfFunction)
		{
			return ClassHelper.ToInt32(ResolveExpr(oExprValidator, oElement, pfFunction));
		}

		public static double ResolveExprAsInt32(Object oExprValidator, cElement oElement)
		{
			return ClassHelper.ToInt32(ResolveExpr(oExprValidator, oElement, (tPoint3D.ApplyFunctionEventHandler)null));
		}

		public static double ResolveExprAsInt32(String sExpression, cElement oElement, tPoint3D.ApplyFunctionEventHandler pfFunction)
		{
			return ClassHelper.ToInt32(ResolveExpr(sExpression, oElement, pfFunction));
		}

		public static double ResolveExprAsInt32(String sExpression, cElement oElement)
		{
			return ClassHelper.ToInt32(ResolveExpr(sExpression, oElement, (tPoint3D.ApplyFunctionEventHandler)null));
		}

		public static double ResolveExprAsInt32(String sExpression, tPoint3D.ApplyFunctionEventHandler pfFunction)
		{
			return ClassHelper.ToInt32(ResolveExpr(sExpression, (cElement)null, pfFunction));
		}

		public static double ResolveExprAsInt32(String sExpression)
		{
			return ClassHelper.ToInt32(ResolveExpr(sExpression, (cElement)null, (tPoint3D.ApplyFunctionEventHandler)null));
		}

		/* Métodos Avanzados */

		public bool SearchMdtZ(double x, double y, out double z)
		{
			// Finds the height at (x, y) from the first polygon in the search result that contains
			// the point, projecting z onto it. When no polygon contains the point, z stays -9999
			// and false is returned.
			z = -9999;
			if (m_oRecordset == null || !m_oRecordset.IsOpen()) return false;
			tPoint3D oPoint = new tPoint3D(x, y, 0);
			cElements oElements = this.Search(oPoint.ToElement(), eSearchingModes.INTERSECTS, String.Empty);
			cElement oElement;
			for (int i = 0 , c = oElements.Count ; i < c ; i++)
			{
				oElement = oElements[i];
				if (oElement.Type == eGeometryTypes.GEOM_POLYGON && oElement.IsPointContained(oPoint))
				{
					z = oElement.GetZproject(oPoint);
					return true;
				}
			}
			return false;
		}

		public bool SearchMdtZ(tPoint3D pt, out double z)
		{
			return SearchMdtZ(pt.x, pt.y, out z);
		}

		/// <summary>
		/// Gets heights for every vertex of oElement from a single extent search. It also returns
		/// false when nothing intersects the extent at all.
		/// </summary>
		public bool SearchMdtZ(cElement oElement, out double[] zCoords)
		{
			zCoords = null;
			if (m_oRecordset == null || !m_oRecordset.IsOpen()) return false;
			zCoords = new double[oElement.Geometry.NumPoints];
			tPoint3D oPoint;
			cElement oIntersectEl;
			cElements oElements = this.Search(oElement.GetExtent(), eSearchingModes.INTERSECTS, String.Empty);
			if (oElements.Count <= 0) return false;
			bool bAllPoints = true;
			for (int i = 0, c = oElement.Geometry.NumPoints ; i < c ; i++)
			{	
				// A point with no containing polygon keeps z = 0 in the array and makes the call
				// fail; the other points still get their heights.
				bool bFound = false;
				oPoint = oElement.Geometry.pPoints[i];
				for (int j = 0, d = oElements.Count ; j < d ; j++)
				{
					oIntersectEl = oElements[j];
					if (oIntersectEl.Type == eGeometryTypes.GEOM_POLYGON && oIntersectEl.IsPointContained(oPoint))
					{
						zCoords[i] = oIntersectEl.GetZproject(oPoint);
						bFound = true;
						break;
					}
				}
				bAllPoints &= bFound;
			}
			return bAllPoints;
		}

		/// <summary>
		/// Like the overload above, except that fnApplyTransform first carries the element's extent
		/// and each vertex into this file's coordinates.
		/// </summary>
		public bool SearchMdtZ(cElement oElement, tPoint3D.ApplyTransformEventHandler fnApplyTransform, out double[] zCoords)
		{
			zCoords = null;
			if (m_oRecordset == null || !m_oRecordset.IsOpen()) return false;
			zCoords = new double[oElement.Geometry.NumPoints];
			// A copy is transformed, so the element keeps its own extent.
			cExtent oSearchExtent = (cExtent)fnApplyTransform(oElement.GetExtent().Clone());
			tPoint3D oPoint;
			cElement oIntersectEl;
			cElements oElements = this.Search(oSearchExtent, eSearchingModes.INTERSECTS, String.Empty);
			if (oElements.Count <= 0) return false;
			bool bAllPoints = true;
			for (int i = 0 , c = oElement.Geometry.NumPoints ; i < c ; i++)
			{
				bool bFound = false;
				oPoint = (tPoint3D)fnApplyTransform(oElement.Geometry.pPoints[i]);
				for (int j = 0 , d = oElements.Count ; j < d ; j++)
				{
					oIntersectEl = oElements[j];
					if (oIntersectEl.Type == eGeometryTypes.GEOM_POLYGON && oIntersectEl.IsPointContained(oPoint))
					{
						zCoords[i] = oIntersectEl.GetZproject(oPoint);
						bFound = true;
						break;
					}
				}
				bAllPoints &= bFound;
			}
			return bAllPoints;
		}


		/// <summary>
		/// Shifts the file bounds and the boxes of the in-memory spatial indexes by oOffset;
		/// element coordinates are not touched here.
		/// </summary>
		public void Translate(tPoint3D oOffset)
		{
			m_oBounds.Translate(oOffset);
			if (m_oFeatureCursor.TempTree != null)
				m_oFeatureCursor.TempTree.ResetGorgTransform(0, 0, oOffset);
			if (m_oFeatureCursor.QuadTree != null)
				m_oFeatureCursor.QuadTree.ResetGorgTransform(0, 0, oOffset);
		}

		public void Translate(double dx, double dy, double dz)
		{
			this.Translate(new tPoint3D(dx, dy, dz));
		}

		public void Translate(double dx, double dy)
		{
			this.Translate(new tPoint3D(dx, dy));
		}

		/* Construcción de Elementos */

		public cElement MakeEllipse(tPoint3D pt, double dRotation, double dRadiusX, double dRadiusY)
		{
			// Builds a point element flagged GEOMSTATE_ELLIPSE, with its scales and rotation as
			// properties. This is the form that Search(cElement, ...) expands into a circle or an
			// ellipse outline. Nothing is added to the file.
			cElement oElement = MakePoint(pt);
			oElement.State |= eGeometryStates.GEOMSTATE_ELLIPSE;
			oElement.SetProperty("xscale", dRadiusX);
			oElement.SetProperty("yscale", dRadiusY);
			oElement.SetProperty("rotation", dRotation);
			return oElement;
		}

		/// <summary>
		/// The "radius" property is set as well, alongside the equal scales.
		/// </summary>
		public cElement MakeCircle(tPoint3D pt, double dRadius)
		{
			cElement oElement = MakePoint(pt);
			oElement.State |= eGeometryStates.GEOMSTATE_ELLIPSE;
			oElement.SetProperty("xscale", dRadius);
			oElement.SetProperty("yscale", dRadius);
			oElement.SetProperty("radius", dRadius);
			return oElement;
		}

		/// <summary>
		/// A point flagged GEOMSTATE_CELL that names its symbol and carries scales and rotation as
		/// properties.
		/// </summary>
		public cElement MakeCell(String sCellName, tPoint3D pt, double dRotation, double dScaleX, double dScaleY)
		{
			cElement oElement = MakePoint(pt);
			oElement.State |= eGeometryStates.GEOMSTATE_CELL;
			oElement.SetProperty("symbol", sCellName);
			oElement.SetProperty("xscale", dScaleX);
			oElement.SetProperty("yscale", dScaleY);
			oElement.SetProperty("rotation", dRotation);
			return oElement;
		}

		/// <summary>
		/// A point flagged GEOMSTATE_TEXT that carries text, height, rotation and justification as
		/// properties.
		/// </summary>
		public cElement MakeText(String sText, tPoint3D pt, double dRotation, double dTextHeight, int eJustification)
		{
			cElement oElement = MakePoint(pt);
			oElement.State |= eGeometryStates.GEOMSTATE_TEXT;
			oElement.SetProperty("text", sText);
			oElement.SetProperty("height", dTextHeight);
			oElement.SetProperty("rotation", dRotation);
			oElement.SetProperty("justification", eJustification);
			return oElement;
		}

		public cElement MakeText(String sText, tPoint3D pt, double dRotation, double dTextHeight, int eJustification, int iFontID)
		{
			cElement oElement = MakeText(sText, pt, dRotation, dTextHeight, eJustification);
			oElement.SetProperty("idfont", iFontID);
			return oElement;
		}

		public cElement MakeText(String sText, tPoint3D pt, double dTextHeight)
		{
			return MakeText(sText, pt, 0, dTextHeight, 7);
		}

		/// <summary>
		/// Starts from every field of GetTableDef, so it needs an open source. Copying the file's
		/// GEOMSTATE_TRAFOS flag marks the coordinates as display coordinates, so AppendElement
		/// does not transform them again.
		/// </summary>
		public cElement MakePoint(tPoint3D pt)
		{
			cElement oElement = new cElement();
			oElement.Type = eGeometryTypes.GEOM_POINT;
			oElement.pProperties = GetTableDef().ToProperties();
			oElement.SetProperty("shape", oElement.Type);
			oElement.Geometry.NumPoints = 1;
			oElement.Geometry.pPoints = new tPoint3D[1] { pt };
			if ((State & eGeometryStates.GEOMSTATE_TRAFOS) != 0)
				oElement.State |= eGeometryStates.GEOMSTATE_TRAFOS;
			return oElement;
		}

		public cElement MakeLine(tPoint3D pt1, tPoint3D pt2)
		{
			cElement oElement = new cElement();
			oElement.Type = eGeometryTypes.GEOM_POLYLINE;
			oElement.pProperties = GetTableDef().ToProperties();
			oElement.SetProperty("shape", oElement.Type);
			oElement.Geometry.NumPoints = 2;
			oElement.Geometry.pPoints = new tPoint3D[2] { pt1, pt2 };
			if ((State & eGeometryStates.GEOMSTATE_TRAFOS) != 0)
				oElement.State |= eGeometryStates.GEOMSTATE_TRAFOS;
			return oElement;
		}

		/// <summary>
		/// The array is used as given, without a copy. Null gives zero points, which AppendElement
		/// rejects.
		/// </summary>
		public cElement MakeLine(tPoint3D[] pts)
		{
			cElement oElement = new cElement();
			oElement.Type = eGeometryTypes.GEOM_POLYLINE;
			oElement.pProperties = GetTableDef().ToProperties();
			oElement.SetProperty("shape", oElement.Type);
			oElement.Geometry.NumPoints = (pts != null) ? pts.GetLength(0) : 0;
			oElement.Geometry.pPoints = pts;
			if ((State & eGeometryStates.GEOMSTATE_TRAFOS) != 0)
				oElement.State |= eGeometryStates.GEOMSTATE_TRAFOS;
			return oElement;
		}

		/// <summary>
		/// Works like MakeLine(tPoint3D[]) but is typed as a polygon; the ring is not closed here.
		/// </summary>
		public cElement MakePolygon(tPoint3D[] pts)
		{
			cElement oElement = new cElement();
			oElement.Type = eGeometryTypes.GEOM_POLYGON;
			oElement.pProperties = GetTableDef().ToProperties();
			oElement.SetProperty("shape", oElement.Type);
			oElement.Geometry.NumPoints = (pts != null) ? pts.GetLength(0) : 0;
			oElement.Geometry.pPoints = pts;
			if ((State & eGeometryStates.GEOMSTATE_TRAFOS) != 0)
				oElement.State |= eGeometryStates.GEOMSTATE_TRAFOS;
			return oElement;
		}

		/// <summary>
		/// Owning the recordset is what lets AppendElements, UpdateElements and DeleteElements
		/// write its records into this file.
		/// </summary>
		public IMemRecordset MakeRecordset(cElements oElements)
		{
			IMemRecordset oRecordset = new IMemRecordset(oElements, false, GetTableDef());
			oRecordset.OwnerFile = this;
			return oRecordset;
		}

	}
}
