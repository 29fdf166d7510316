/*
 * Keeps one slot per feature of a GIS source and fills the slots lazily, creating elements on
 * request and loading their geometry and properties from the backing file when asked.
 * BuildQuadTree visits every index, loads what it needs, appends the extent to a new quadtree and
 * then releases the element, so memory stays bounded during the build. A successful build
 * publishes QuadTree and, optionally, the feature-id array that later GetElement calls copy ids
 * from. InitInfo must run before element access, because the slot list is null until then.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Serialization;

using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
	#region cFeatureCursor Class

	[XmlInclude(typeof(cElement[]))]
	[XmlInclude(typeof(cElement))]
	public class cFeatureCursor : IDisposable, IEnumerable
	{
		internal	cGisFile            m_oGisFile;
		internal	cElements			m_oElements;
		/// <summary>
		/// Feature id per index, filled only by a successful BuildQuadTree asked to build it;
		/// GetElement unboxes from it when creating elements.
		/// </summary>
		internal	ArrayList	        m_oIdFtElements;

		public		cQuadRoot	        QuadTree;       // the quadtree index
		internal	cTempTree	        TempTree;
		/// <summary>
		/// When true, GetElement stores the elements it creates in their slots; when false, each
		/// call on an empty slot yields a fresh instance.
		/// </summary>
		internal	bool m_bBufferingData = true;

		#region Constructor / Destructor

		internal cFeatureCursor()
		{
		}

		#endregion

		#region Properties

		public int NumElements
		{
			get
			{
				// Zero before InitInfo and after Dispose.
				return (m_oElements == null ? 0 : m_oElements.Count);
			}
		}

		public cElement this[int index]
		{
			get
			{
				return GetElement(index);
			}
			set
			{
				// Writes the slot directly; assigning null has the same effect as ReleaseElement.
				m_oElements[index]	= value;
			}
		}

		/// <summary>
		/// True only if the slot holds an element, loaded or not.
		/// </summary>
		public	bool HasElement(int index)
		{
			return (m_oElements[index] != null);
		}
	
		/// <summary>
		/// Never returns null: an empty slot yields a new element with id set to the index, and
		/// idFeature copied from the id array if one was built.
		/// </summary>
		public cElement GetElement(int index)
		{
			cElement oElement = m_oElements[index];
			if (oElement == null)
			{
				oElement = new cElement();
				 oElement.id = index;
				if (m_bBufferingData)
					m_oElements[index] = oElement;
				if (m_oIdFtElements != null)
					oElement.idFeature = (int) m_oIdFtElements[index];
			}

			return oElement;
		}

		#endregion

		#region Access Methods

        /// <summary>
        /// Loads from the file only when properties or points are missing; a slot that was empty
        /// before the call is emptied again when buffering is off, but the returned element keeps
        /// its loaded data.
        /// </summary>
        public cElement GetElement(int index, bool bLoadingDataIfNeeded)
{
	bool bWasBuffered = (m_oElements[index]!=null);
	cElement	oElement = GetElement(index);

	if (bLoadingDataIfNeeded && m_oGisFile != null)
	{
		if (oElement.pProperties == null || oElement.Geometry.pPoints == null)
		{
			m_oGisFile.LoadElement(oElement, index, true);
			if (!bWasBuffered && m_bBufferingData==false)
			{
				m_oElements[index]=null;
			}
				
		}
	}

	return oElement;
}

/// <summary>
/// The next GetElement for this index builds a new, unloaded element.
/// </summary>
public void ReleaseElement(int index)
{
	m_oElements[index]	= null;
}

public void ReleaseElements()
{
	for (int i=0,iNum=m_oElements.Count;i<iNum;i++)
	{
		m_oElements[i]	= null;
	}
}

		public bool BufferingData
		{
			get
			{
				return m_bBufferingData;
			}
			set
			{
				m_bBufferingData = value;
			}
		}

		/// <summary>
		/// Counts only slots whose element has both properties and points loaded.
		/// </summary>
		internal int CountElementsLoaded()
		{
			int iResult = 0;

			for (int i = 0, iSize = m_oElements.Count; i < iSize; ++i)
			{
				cElement oElement = (cElement) m_oElements[i];

				if (oElement != null && oElement.pProperties != null && oElement.Geometry.pPoints != null)
					iResult++;
			}

			return iResult;
		}

		public bool IsMemSession()
		{
			// A memory session has no file to read, so the build methods skip every load call for
			// it.
			return (this.m_oGisFile != null && this.m_oGisFile.m_sSourceName == "__memory__");
		}

		#endregion

		#region Build/Operate/Destroy Cursor

		internal void InitInfo(cGisFile oGisFile, int iNumElements)
		{
			// Re-initialising with the same non-zero count keeps the existing slots, trees and
			// file; for example, a cursor of 100 elements given 100 again returns here.
			if (NumElements > 0 && NumElements == iNumElements)
				return;

			// Drops the old trees and id array so they cannot refer to the new slot list.
			Dispose();

			m_oGisFile   = oGisFile;
			if (iNumElements > 0)
				m_oElements = new cElements(new cElement[iNumElements]);
			else
				m_oElements = new cElements();
		}

		internal void InitInfo(cGisFile oGisFile, cElements oElements)
		{
			Dispose();

			m_oGisFile   = oGisFile;
			m_oElements   = oElements;
		}

		/// <summary>
		/// Leaves BufferingData unchanged, so the cursor can be re-initialised with InitInfo
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			if (QuadTree != null)
			{
				QuadTree.Dispose();
				QuadTree = null;
			}

			if (TempTree != null)
			{
				TempTree.Dispose();
				TempTree = null;
			}

			if (m_oElements != null)
			{
				m_oElements.Clear();
				m_oElements = null;
			}

			if (m_oIdFtElements != null)
			{
				m_oIdFtElements.Clear();
				m_oIdFtElements = null;
			}
            
			m_oGisFile = null;
		}

		public void PurgeEmptyQuads()
		{
			if (QuadTree != null)
				QuadTree.PurgeEmptyQuads();
		}

		public bool BuildQuadTree(cExtent oFullExtent, int iTreeDepth, bool bBuildIdFeaturesArray, bool bShowProgressDlg)
		{
			string sUnit = m_oGisFile != null ? " [" + m_oGisFile.Recordset.GetTableName() + "] " : " ";

			// Create the progress message window
			cGpcProgressDlg oProgressDlg = null;
			bool bUserInteractive = System.Environment.UserInteractive;

			// The dialog appears only in an interactive session with at least 5000 elements.
			if (bShowProgressDlg)
			{
				if (bUserInteractive && m_oElements.Count >= 5000)
				{
					ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
					oProgressDlg = new cGpcProgressDlg(true, true);
					oProgressDlg.Message = ResourceHelper.GetString("GeoProcessor.PromptSpatialWorking") + sUnit;
					oProgressDlg.PercentDone = 0;
					oProgressDlg.Show();
				}
			}

			// Rebuild the quad-tree
			QuadTree = null;
			// The tree is built in a local variable and is published only on success; QuadTree
			// stays null meanwhile.
			cQuadRoot oQuadTree = new cQuadRoot(this, oFullExtent, iTreeDepth, true);

			// Rebuild the feature index array
			int[] aIdFeatures = bBuildIdFeaturesArray ? new int[m_oElements.Count] : null;

			try
			{
				for (int i = 0, iNumElements = m_oElements.Count; i < iNumElements; i++)
				{
					// Load the element info
					cElement oElement = GetElement(i);

					// Only missing extents are read from the file.
					if (oElement.pExtent == null && !IsMemSession())
						m_oGisFile.LoadExtent(oElement, i);

					// Only elements whose idFeature still holds -9999 are fully loaded to read
					// their id; a known id is taken as it is.
					if (bBuildIdFeaturesArray)
					{
						if (oElement.idFeature == -9999 && !IsMemSession())
							m_oGisFile.LoadElement(oElement, i, true);
						aIdFeatures[i] = oElement.idFeature;
					}

					// Append the element to the quad tree
					oQuadTree.AppendElement(oElement.Extent, i, true);

					// Clear element memory
					ReleaseElement(i);

					// Garbage collection
					if (i % 10000 == 0)
					{
						GC.Collect();
						GC.WaitForPendingFinalizers();

						if (bUserInteractive)
						{
							try
							{
								Application.DoEvents();
							}
							catch
							{
							}
						}
					}

					if (oProgressDlg != null && i % 1000 == 0)
					{
						// For example, i = 2000 of 5000 elements gives 40.
						int iPercentage = (int) ((i * 100.0)/iNumElements);
						oProgressDlg.PercentDone = iPercentage;
						oProgressDlg.Message = ResourceHelper.GetString("GeoProcessor.PromptSpatialWorking") + sUnit + iPercentage.ToString() + "%";
					}
				}
			}
			catch (Exception e)
			{
				// Any exception is swallowed; the caller sees only the false result.
				string sError = e.Message;
				// A failed build returns false and leaves QuadTree null, as the overload below does.
				oQuadTree = null;
			}

			if (oProgressDlg != null)
			{
				oProgressDlg.Dispose();
				oProgressDlg = null;
			}

			// Purge empty quads and return
			if (oQuadTree != null)
			{
				oQuadTree.PurgeEmptyQuads();

				// The id array replaces the previous one only when the build succeeded.
				if (aIdFeatures != null)
					m_oIdFtElements = new ArrayList(aIdFeatures);
        
				QuadTree = oQuadTree;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Runs the same build without a dialog and also reports which element sets a new maximum.
		/// Example: element 0 with 10 points and 1 part gives 10, 1 and 0; element 1 with 5 points
		/// and 2 parts raises the parts, so the results become 10, 2 and 1, although element 1 has
		/// fewer points. pMaxGeometry stays -1 when no element has any points or parts.
		/// </summary>
		public bool BuildQuadTree(cExtent oFullExtent, int iTreeDepth, bool bBuildIdFeaturesArray, out int pMaxGeometry, out int pMaxNumPoints, out int pMaxNumParts)
		{
			pMaxGeometry  = -1;
			pMaxNumPoints = pMaxNumParts = 0;

			// no dialog in Batch mode
			bool bUserInteractive = System.Environment.UserInteractive;

			
			// Rebuild the quad-tree
			QuadTree = null;
			cQuadRoot oQuadTree = new cQuadRoot(this, oFullExtent, iTreeDepth, true);

			// Rebuild the feature index array
			int[] aIdFeatures = bBuildIdFeaturesArray ? new int[m_oElements.Count] : null;

			int		iNext = 10;

			try
			{
				for (int i = 0, iNumElements = m_oElements.Count; i < iNumElements; i++)
				{
					// Load the element info
					cElement oElement = GetElement(i);

					if (oElement.pExtent == null && !IsMemSession())
						m_oGisFile.LoadExtent(oElement, i);

					if (bBuildIdFeaturesArray)
					{
						if (oElement.idFeature == -9999 && !IsMemSession())
							m_oGisFile.LoadElement(oElement, i, true);
						aIdFeatures[i] = oElement.idFeature;
					}

					// Append the element to the quad tree
					oQuadTree.AppendElement(oElement.Extent, i, true);

					// get max number of vertex per geometry
					if (oElement.Geometry.NumPoints > pMaxNumPoints || oElement.Geometry.NumParts > pMaxNumParts)
					{
						pMaxNumPoints = Math.Max(pMaxNumPoints, oElement.Geometry.NumPoints);
						pMaxNumParts  = Math.Max(pMaxNumParts, oElement.Geometry.NumParts);
						pMaxGeometry  = i;
					}

					// Dots
					if (i > 0 && iNumElements > 20)
					{
						if (i % (NumElements / 20) == 0)
							Console.Write(".");
						else if (i % (NumElements / 10) == 0)
						{
							Console.Write(String.Format("{0}%", iNext));
							iNext += 10;
						}
					}
					// Clear element memory
					m_oGisFile.ClearExtent(oElement);
					ReleaseElement(i);

					// Garbage collection
					if (i % 10000 == 0)
					{
						GC.Collect();
						GC.WaitForPendingFinalizers();

						if (bUserInteractive)
						{
							try
							{
								Application.DoEvents();
							}
							catch
							{
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				string sError = e.Message;
				oQuadTree = null;
			}

			// Purge empty quads and return
			if (oQuadTree != null)
			{
				oQuadTree.PurgeEmptyQuads();

				if (aIdFeatures != null)
					m_oIdFtElements = new ArrayList(aIdFeatures);
        
				QuadTree = oQuadTree;
				return true;
			}

			return false;
		}

		/// <summary>
		/// The temporary tree takes precedence and is converted anew on every call; with no tree at
		/// all the result is false.
		/// </summary>
		public bool Operation(cQuad.ApplyDelegateQuad pf_UsrFunction, bool bStopppingThisFalse, bool bStopppingChildFalse, params object[] pParams)
		{
			if (TempTree != null)
			{
				cQuadRoot oTempQuadTree = TempTree.ToQuadTree();
				return oTempQuadTree.Operation(pf_UsrFunction, bStopppingThisFalse, bStopppingChildFalse, pParams);
			}

			if (QuadTree != null)
				return QuadTree.Operation(pf_UsrFunction, bStopppingThisFalse, bStopppingChildFalse, pParams);

			return false;
		}

		/// <summary>
		/// Visits every index through the indexer, which creates elements but does not load them.
		/// The result is the OR of all item results: for true then false, it is false when stopping
		/// on false and true otherwise.
		/// </summary>
		public bool Operation(cQuad.ApplyDelegateElement pf_UsrFunction, bool bStopppingFalse, params object[] pParams)
		{
			bool bResult = false;

			for (int i = 0, iNumElements = NumElements; i < iNumElements; ++i)
			{
				bool bResultItem = pf_UsrFunction(this[i], bStopppingFalse, pParams);

				if (bResultItem == false)
				{
					if (bStopppingFalse == true)
						return false;
				}
 
				bResult |= bResultItem;
			}

			return bResult;
		}

		#endregion

		#region Implementation of IEnumerable

		public IEnumerator GetEnumerator()
		{
			// The plain enumerator releases each element once the enumeration has moved past it.
			return (IEnumerator) new _IEnumerator(this, true);;
		}

		public IEnumerator GetEnumerator(bool bReleaseMemory)
		{
			return (IEnumerator) new _IEnumerator(this, bReleaseMemory);
		}

		private class _IEnumerator : IEnumerator
		{
			private	cFeatureCursor m_oFeatureCursor;
			private int  m_iCurrentPos;
			private bool m_bReleaseMemory;

			public _IEnumerator(cFeatureCursor oFeatureCursor, bool bReleaseMemory)
			{
				m_oFeatureCursor    = oFeatureCursor;
				m_bReleaseMemory    = bReleaseMemory;
				m_iCurrentPos       = -1;
			}
			
			public object Current
			{
				get
				{
					if (m_iCurrentPos <= -1)
						return null;

					// Each access loads the element's data if it is missing.
					return m_oFeatureCursor.GetElement(m_iCurrentPos, true);
				}
			}
			
			public bool MoveNext()
			{
				// release memory for previous elements used
				if (m_iCurrentPos > -1)
				{
					cElement oElement = m_oFeatureCursor.m_oElements[m_iCurrentPos];

					// An element is released only if its points are loaded and it lacks the
					// ccBound state.
					if (m_bReleaseMemory && oElement != null && oElement.Geometry.pPoints != null && ((oElement.State & eGeometryStates.ccBound) == 0))
							m_oFeatureCursor.ReleaseElement(m_iCurrentPos);
					
					// Collection also runs at position 0, once the first element has been passed.
					if (m_iCurrentPos % 1000 == 0)
					{
						GC.Collect();
						GC.WaitForPendingFinalizers();
					}
				}
				
				return (++m_iCurrentPos < m_oFeatureCursor.NumElements);
			}
			
			public void Reset()
			{
				m_iCurrentPos = -1;
			}
		}

		#endregion
	}
	#endregion
}
