using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Data.OleDb;

using LORVETEC.Data;
using LORVETEC.Graphics.GeomEngine;
using LORVETEC.Catalog.GeoModel;

namespace LORVETEC.Graphics.GeomEngine.GpcPrograms 
{
	#region			Classes cGpcResult
	
	public class cGpcResult 
	{
		/// <summary>
		/// Uses only internal ....
		/// </summary>
		internal cGpcResult(cGisFile oGisFile, string sRelativeOutputPath) : this(oGisFile, sRelativeOutputPath, string.Empty, null) {}

		/// <summary>
		/// Creates an instance that represents the process result of applyng a processing tool to a source feature file
		/// </summary>
		/// <param name="oGisFile">Process output as gis file</param>
		/// <param name="oSrcResult">Source result whose output settings are copied</param>
		public cGpcResult(cGisFile oGisFile, cGpcResult oSrcResult)
		{
			// The output file takes the source's transforms, and its SRS too when it has none of
			// its own.
			this.GisFile = oGisFile;			// This represents OutputResult, but it is a copy of its
			if(oSrcResult != null)
			{
				this.UserData = oSrcResult.UserData;						// user data: more of the same....
				this.OutputPath = oSrcResult.OutputPath;					// path to generate the output file
				this.OutputFeature = oSrcResult.OutputFeature;				// final feature name for the output file
				this.OriginalSourceName = oSrcResult.OriginalSourceName;	// sourceName to the original file whose result it has to
				if(oSrcResult.GisFile != null)
				{
					this.GisFile.AssignTransformers(oSrcResult.GisFile);
					if(this.GisFile.SRS == 0) 
						this.GisFile.SRS = oSrcResult.GisFile.SRS;
				}
			}
			else
			{
				this.OutputPath = this.OutputFeature = string.Empty;
				// With no source result there is no output location, and the origin is the output
				// file itself.
				this.OriginalSourceName = oGisFile.SourceName;	// sourceName to the original file whose result it has to
			}
		}

		/// <summary>
		/// Creates an instance that represents the process result of applyng a processing tool to a source feature file
		/// </summary>
		/// <param name="oGisFile">Process output as gis file</param>
		/// <param name="sOutputPath">Process output path</param>
		/// <param name="sOutputFeature">Process output feature name</param>
		/// <param name="pUserData">User content to fill with the result</param>
		public cGpcResult(cGisFile oGisFile, string sOutputPath, string sOutputFeature, object[] pUserData) 
		{
			this.GisFile = oGisFile;			// This represents OutputResult
			this.UserData = pUserData;			// user data
			this.OutputPath = FileHelper.UnnormalizeDirectory(sOutputPath);		// path to generate the output file
			this.OutputFeature = sOutputFeature;	// final feature name for the output file
			this.OriginalSourceName = oGisFile.SourceName;	// sourceName to the original file whose result it has to
		}

		#region			Public Properties

		/// <summary>
		/// Represents a pair of files as a reference for supporting the possibility of a partial output
		/// </summary>
		public cGisFile GisFile;
		/// <summary>
		/// Represents an string directory path where to write new file content width result about a processing tool
		/// </summary>
		public string OutputPath;
		/// <summary>
		/// Represents a new output file name
		/// </summary>
		public string OutputFeature;
		/// <summary>
		/// Represents a array list with process specific data
		/// </summary>
		public object[] UserData;
		/// <summary>
		/// SourceName of the original reference ectended feature
		/// </summary>
		public readonly string OriginalSourceName;


		internal eReservedFlags Reserved = eReservedFlags.None;
		#endregion

		#region			Internal Types

		[Flags] internal enum eReservedFlags
		{
			None			= 0x0000,
			Grouppered		= 0x0001,
		}

		#endregion
	}
	#endregion

	/// <summary>
	/// Represents an output buffer for a processing gtool output.
	/// Initially, manages a buffer on memory, later it is able to switch to a temporal buffer file if buffering count is very higher
	/// </summary>
	public class cGpcOutputBuffer : IDisposable
	{
		#region			Constructor and destructor methods

		internal cGpcOutputBuffer(cGpcOutputBufferGroup OwnerBuffer, int id, cGpcResult oSourceData, cGpcResult oTemplateData, bool bBufferToFile, int iNumMemResults)
		{
			this.m_oOwnerBuffer = OwnerBuffer;
			this.m_id = id;

			this.m_bBufferToFile = bBufferToFile;
			this.m_iMemTotCount = iNumMemResults;
			this.m_oSourceData = oSourceData;

			if(this.m_bBufferToFile) 
			{
				this.m_oTemprsData = new cGpcResult(new cGisFile(), oSourceData);

				// Basically we are going to create a new Shape for output results
				this.m_oTemprsData.GisFile.Create(FileHelper.GetTempFileName("shp"), oTemplateData.GisFile.Recordset, (Hashtable)null);
				// The temporary file is given its own transforms.
				this.m_oTemprsData.GisFile.AssignTransformers(this.m_oTemprsData.GisFile);
				this.m_oTemprsData.GisFile.State |= eGeometryStates.stateAPPLY_CAST;
				this.m_oTemprsName = this.m_oTemprsData.GisFile.SourceName;

				// The temporary shape file must accept appends element by element, so its geometry
				// state is switched on.
				if((int)this.m_oTemprsData.GisFile.SourceType == (int)eSourceTypes.ShapeFile) 
				{
					/// In this special case (a nonGpc source), this class has to assume own shape responsabilitys
					/// I.e.: addEntities has to be able to write in this resource in increment mode
					cShpFileIO oShpIO = (cShpFileIO)this.m_oTemprsData.GisFile.Recordset;
					oShpIO.HasGeometryState = true;	
				}

				// Looking for callback events to assume destructive atributes....
				this.m_oSourceData.GisFile.OnLoadedElement += new cGisFile.LoadedElementEventHandler(MyFile_OnLoadedElement);
				this.m_oMemElements = new cElements(256);
			}
			else if(this.m_iMemTotCount > 0)
				this.m_oMemElements = new cElements(new cElement[this.m_iMemTotCount]);
			else
				this.m_oMemElements = new cElements();

			if(oTemplateData != null && oTemplateData.GisFile != null)
				this.m_oRsltTableDef = oTemplateData.GisFile.Recordset.GetTableDef();
		}

		/// <summary>
		/// The finalizer runs the full Dispose, which also deletes the temporary file.
		/// </summary>
		~cGpcOutputBuffer()
		{
			Dispose();
		}

		public virtual void Dispose()
		{
			if(m_oMemElements != null)
			{
				m_oMemElements.Clear();
				m_oMemElements = null;
			}
			if(m_oTemprsData != null) 
			{
				m_oTemprsData.GisFile.Close();
				m_oTemprsData.GisFile.Dispose();
				m_oTemprsData.GisFile = null;
				m_oTemprsData = null;
			}
			// The temporary source is deleted even after its file object is released.
			if(m_oTemprsName != null && m_oTemprsName.Length > 0) 
				cGisFile.DeleteSource(m_oTemprsName);
		}

		#endregion

		#region			Public Properties

		public int id
		{
			get { return this.m_id; }
		}
		#endregion

		#region			Adding Resulting Elments methods

		public void Add(cElement oElement)
		{
			// Adding the shape type as first property ....
			if(oElement.pProperties != null && cProperty.IndexOfProperty("shape", oElement.pProperties) == -1)
			{
				ArrayList pNewProperties = new ArrayList(oElement.pProperties.Length + 1);
				pNewProperties.Add(new cProperty("shape", ePropertyTypes.ptEXTRA, oElement.Type));
				pNewProperties.AddRange(oElement.pProperties);
				oElement.pProperties = (cProperty[])pNewProperties.ToArray(typeof(cProperty));
			}

			// The first added element fixes the result table layout when no template gave one.
			if(this.m_oRsltTableDef == null) 
			{
				this.m_oRsltTableDef = new cFieldsDef();
				if(oElement.pProperties != null) 
				{
					for(int i = 0, iLen = oElement.pProperties.GetLength(0); i < iLen ; i++) 
						this.m_oRsltTableDef.Add(cFieldDef.ToFieldDef(oElement.pProperties[i]));
				}
				else
					this.m_oRsltTableDef.Add(new cFieldDef("shape", ePropertyTypes.ptEXTRA, -1, 0));
			}

			if(this.m_bBufferToFile) 
			{
				// Elements not yet cast are transformed to match a file already in cast state.
				if((this.m_oTemprsData.GisFile.State & eGeometryStates.stateALLREADY_CAST) != 0 && (oElement.State & eGeometryStates.stateALLREADY_CAST) == 0)
					this.m_oTemprsData.GisFile.ApplyTransformToElement(oElement);

				cEcfConfiguration oEcfContext;
				if((oEcfContext = this.m_oOwnerBuffer.GpcContext.EcfContext) != null)
					oEcfContext.ErrorsHandler.ReassignsErrorsAsTemporal(oElement, this.m_oTemprsData.GisFile.SourceName, this.m_iElmCount);

				m_oTemprsData.GisFile.AppendElement(oElement, true);

				/// Memory usage: for buffer to file management mode, we try to free written elements ...
				m_oTemprsData.GisFile.FeatureCursor.ReleaseElement(this.m_iElmCount);

				// Every 5000 elements, including the first at count 0, unmodified source elements
				// are unloaded and a collection is forced.
				if(this.m_iElmCount%5000 == 0)
				{
					// Free memory resources due to a huge unsaved state during recordset writing 
					DisposeSourceResources(false);
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
				// This array list can now be controlled only by garbage collector
			}
			else // Using memory buffer....
			{
				// In fixed-count mode slots are overwritten in order; extra elements are appended
				// and the expected count raised.
				if(this.m_iMemTotCount > 0 && this.m_iElmCount < this.m_oMemElements.Count)	// We are in a fixed elm num context and the element still not exists in heap....
					this.m_oMemElements[this.m_iElmCount] = oElement;	// have to overwrite
				else if(this.m_iMemTotCount > 0)								// That's an error because the original count was wrong
				{
					this.m_oMemElements.Add(oElement);
					this.m_iMemTotCount++;
				}
				else															// There is not original defined count, simply we add to buffer
					this.m_oMemElements.Add(oElement);
			}
			this.m_iElmCount++;
			return;
		}

		public void Add(cElements oElements) // assume identifiers correct...
		{
			if(oElements == null)
				return;

			cElement oElement;
			for(int i = 0, iLen = oElements.Count; i < iLen ; i++) 
			{
				oElement = oElements[i];
				this.Add(oElement);
			}
		}

		public void Add(cElement[] pElements) // assume identifiers correct...
		{
			if(pElements == null)
				return;

			cElement oElement;
			for(int i = 0, iLen = pElements.GetLength(0); i < iLen ; i++) 
			{
				oElement = pElements[i];
				this.Add(oElement);
			}
		}

		/// <summary>
		/// Produces a result which revolves around a new file containing the elements of the internal bufer
		/// </summary>
		/// <returns>Return a cGpcResult object for this buffer</returns>
		public cGpcResult Dispatch()
		{
			cGpcResult oResult = this.m_oSourceData;

			/// Besides in cGpcOutputBufferGroup pseudoDestructor, Dispose has to release soure resources 
			DisposeSourceResources(true);
			if(!this.m_bBufferToFile) 
			{
				// Removing empty slots of the buffer ....
				bool bHasEmptySlots = false;
				int i, iLen = this.m_oMemElements.Count;
				for(i = 0; i < iLen ; i++)
				{
					if(this.m_oMemElements[i] == null)
					{
						bHasEmptySlots = true;
						break;
					}
				}

				// Slots left unfilled in fixed-count mode are removed before building the result
				// file.
				if(bHasEmptySlots)
				{
					cElements oCompacted = new cElements(this.m_oMemElements.Count);
					for(i = 0; i < iLen ; i++)
					{
						if(this.m_oMemElements[i] != null)
							oCompacted.Add(this.m_oMemElements[i]);
					}
					this.m_oMemElements.Clear();
					this.m_oMemElements = oCompacted;
				}

				// Reassigning element identifiers ....
				bool bReassignIds = false;
				iLen = this.m_oMemElements.Count;
				for(i = 0; i < iLen ; i++)
				{
					// Ids are rewritten as 0..n-1 on copies when any element's id is not its place
					// in the buffer, and their error records move with them.
					if(this.m_oMemElements[i].id != i)
					{
						bReassignIds = true;
						break;
					}
				}

				if(bReassignIds)
				{
					cEcfConfiguration oEcfContext = this.m_oOwnerBuffer.GpcContext.EcfContext;
					for(i = 0; i < iLen ; i++)
					{
						cElement oSrcElement = this.m_oMemElements[i];
						cElement oNewElement = oSrcElement.Clone(eAssignDataModes.assignCOPY, eAssignDataModes.assignCOPY);
						oNewElement.id = i;
						if(oEcfContext != null)
							oEcfContext.ErrorsHandler.ReassignsErrors(oNewElement, oSrcElement);
						this.m_oMemElements[i] = oNewElement;
					}
				}

				return new cGpcResult(new cGisFile(this.m_oMemElements, false, this.m_oRsltTableDef, false), oResult);
			}
			else
				return this.m_oTemprsData;
		}

		private void MyFile_OnLoadedElement(cGisFile oGisFile, cElement oElement)
		{
			if(this.m_bBufferToFile && this.m_oSourceData != null && this.m_oMemElements != null)
				this.m_oMemElements.Add(oElement);
		}

		internal void DisposeSourceResources(bool bDisposeFinally)
		{
			if(this.m_bBufferToFile && this.m_oSourceData != null && this.m_oMemElements != null) 
			{
				// Locked because the load callback may add to the same list.
				lock(this.m_oMemElements.SyncRoot)
				{
					cElement oElement;
					for(int i = 0, iLen = this.m_oMemElements.Count; i < iLen ; i++) 
					{
						oElement =  m_oMemElements[i];
						// Modified source elements stay loaded so their changes are not lost.
						if(!oElement.IsModified())
							m_oSourceData.GisFile.UnloadElement(oElement, true);
					}
					this.m_oMemElements.Clear();								// Erase all containers
				}
			}

			if(bDisposeFinally)
				this.m_oSourceData = null;
		}
		#endregion

		#region			Internals

		private int m_id;
		private int m_iElmCount;
		private cFieldsDef m_oRsltTableDef;
		private cElements m_oMemElements;

		private int m_iMemTotCount;
		private cGpcResult m_oTemprsData;
		private string m_oTemprsName;
		private bool m_bBufferToFile;
		private cGpcResult m_oSourceData;
		private cGpcOutputBufferGroup m_oOwnerBuffer;

		#endregion
    }
}
