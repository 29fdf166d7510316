using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using LORVETEC.Graphics.GeomEngine;
using System.Web;

namespace LORVETEC.Graphics.GeomEngine
{
	internal class cXyzFileIO : IGisRecordset, IDisposable
	{
		#region Members

		private string				m_sFileName = String.Empty;
		private bool				m_bReadOnly = true;
		private bool				m_bNeedFlushing = false;
		private cExtent				m_oExtent;
		private tPoint3D			m_oOrgToUOR = tPoint3D.Empty;
		private double				m_dDivToUOR = 1.0;

		private System.Collections.ArrayList	m_oVtxPoints = null;
		private bool							m_bHasGIDs = false;

		#endregion Members

		#region Types

		//	Estructura de datos de cada vertice del fichero
		public struct tVertex4D
		{
			public tVertex4D( string gid, double dx, double dy, double dz )
			{
				x = dx;
				y = dy;
				z = dz;
				id = gid;
			}
			public double		x;
			public double		y;
			public double		z;
			public string		id;
		}

		#endregion Types

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="cXyzFileIO"/> class.
		/// </summary>
		public cXyzFileIO() : base()
		{
			m_oExtent = new cExtent(true);
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~cXyzFileIO()
		{
			// The finalizer also flushes pending changes through Close.
			Dispose();
		}

		public void Dispose()
		{
			if(IsOpen())
			{
				Close();
			}
		}

		#endregion Constructors

		#region Private members

		/// <summary>
		/// Establece la fila activa
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		private bool SetCurrentFpos( int index )
		{
			// No range check is made, so this always succeeds.
			m_iRecordIndex = index;
			return true;
		}
		
		/// <summary>
		/// Escribe los vertices en el fichero de texto
		/// </summary>
		/// <param name="sOutputName"></param>
		/// <param name="oVtxPoints"></param>
		private void SaveVerticesToFile( string sOutputName, System.Collections.ArrayList oVtxPoints )
		{
			using( StreamWriter swOutput = new StreamWriter(sOutputName) )
			{
				tPoint3D oPoint = tPoint3D.Empty;

				//	>> 05-10-2012 - BUGFix: Ignorar la parte decimal de las coordenadas del XYZ, 
				//				pues los valores demasiado grandes provocan error. Con 3 decimales se garantiza una precision de 1mm para cualquier escala.
				if( m_bHasGIDs )
				{
					for (int i = 0, iEnd = oVtxPoints != null ? oVtxPoints.Count : 0; i < iEnd; i++ )
					{
						tVertex4D oVertex = (tVertex4D) oVtxPoints[i];
						oPoint.x = oVertex.x;
						oPoint.y = oVertex.y;
						oPoint.z = oVertex.z;
						// Deleted points hold dummy coordinates and are dropped here, so a flush
						// compacts the file and shifts later record indices on reopen.
						if( !oPoint.IsDummy() )
						{
							// Spaces are removed because space is the column separator on read.
							// Empty ids are written as -9999 so every line keeps four columns.
							string sId = oVertex.id!=null && oVertex.id.Trim().Length>0 ? oVertex.id.Trim().Replace(" ","") : "-9999";
							// The id is written first ({3}), so a reopened file matches the layout
							// test in ReadVerticesFromFile. This is the inverse of reading: file =
							// div * (world - org), so 1002.5 with origin 1000 and divisor 100 is
							// written as 250.
							// The numbers go to the format as numbers (as strings it would not apply), with a
							// decimal point: 3 decimals, never an exponent.
							swOutput.WriteLine(String.Format(System.ClassHelper.EngCultureInfo, " {3} {0:##0.000} {1:##0.000} {2:##0.000}",
								m_dDivToUOR * (oPoint.x - m_oOrgToUOR.x),
								m_dDivToUOR * (oPoint.y - m_oOrgToUOR.y),
								m_dDivToUOR * (oPoint.z - m_oOrgToUOR.z),
								sId ));
						}
					}
				}
				else
				{
					for (int i = 0, iEnd = oVtxPoints != null ? oVtxPoints.Count : 0; i < iEnd; i++ )
					{
						tVertex4D oVertex = (tVertex4D) oVtxPoints[i];
						oPoint.x = oVertex.x;
						oPoint.y = oVertex.y;
						oPoint.z = oVertex.z;
						if( !oPoint.IsDummy() )
						{
							swOutput.WriteLine(String.Format(System.ClassHelper.EngCultureInfo, " {0:##0.000} {1:##0.000} {2:##0.000}",
								m_dDivToUOR * (oPoint.x - m_oOrgToUOR.x),
								m_dDivToUOR * (oPoint.y - m_oOrgToUOR.y),
								m_dDivToUOR * (oPoint.z - m_oOrgToUOR.z) ));
						}
					}
				}
				//	<<
			}
		}

		/// <summary>
		/// Devuelve un array de vertices leido desde el fichero XYZ que viene como parametro
		/// </summary>
		/// <param name="sSourceName"></param>
		/// <returns></returns>
		private System.Collections.ArrayList ReadVerticesFromFile( string sSourceName, out bool bHasGIDs )
		{
			System.Collections.ArrayList oVtxPoints = new ArrayList();
			bHasGIDs = false;
			
			using( StreamReader srInput = new StreamReader(sSourceName) )
			{
				double[] aCoords = new double[3];
				// Coordinates in the file are stored as world = file / m_dDivToUOR + origin. For
				// example, with origin x 1000 and divisor 100, a file value of 250 reads as
				// 1002.5. A divisor of zero makes every coordinate infinite.
				double dInvDivToUOR = 1.0 / m_dDivToUOR;
				bool bIsFirstLine = true;
				string[] aTextCoords;
				//	>> 05-10-2012
				char[] aSplitChars = new char[2] { ' ', '\t' };
				string sLine, sOid;
				int iCounter, iCoord;
				//	<<

				while ((sLine = srInput.ReadLine()) != null) 
				{
					if( sLine.Length > 0 )
					{
						// z is reset so a line with only x and y gets z = 0 instead of the
						// previous line's z.
						aCoords[2] = 0;
						sOid = null;

						aTextCoords = sLine.Trim().Split(aSplitChars);
						if( bIsFirstLine )
						{
							int iReaden, iTotal;

							for( iReaden = iCounter = 0, iTotal = aTextCoords.GetLength(0); iCounter < iTotal; iCounter++ )
							{
								if( aTextCoords[iCounter].Length>0 )
									iReaden++;
							}
							// Only the first non-empty line decides the layout: exactly four
							// non-empty tokens means every line starts with an id. A file whose
							// first line has three tokens is read entirely without ids.
							bHasGIDs = iReaden==4;
							bIsFirstLine = false;
						}
						
						for( iCounter = iCoord = 0; iCounter < aTextCoords.GetLength(0); iCounter++ )
						{
							if( aTextCoords[iCounter].Length>0 )
							{
								// In id layout, the first non-empty token is the id and the
								// remaining tokens are coordinates.
								if( bHasGIDs && sOid==null )
								{
									sOid = aTextCoords[iCounter].Trim();
								}
								else
								{
									// Commas are turned into dots so both decimal separators parse
									// under the English culture. Tokens after the third coordinate
									// are ignored.
									aCoords[iCoord++] = Convert.ToDouble(aTextCoords[iCounter].Replace(',','.'), System.ClassHelper.EngCultureInfo);
									if( iCoord>2 )
										break;
								}
							}
						}
						// Lines with fewer than two numbers are skipped, so record indices need
						// not match file line numbers.
						if( iCoord>1 )
							oVtxPoints.Add( new tVertex4D( sOid, (aCoords[0] * dInvDivToUOR) + m_oOrgToUOR.x, (aCoords[1] * dInvDivToUOR) + m_oOrgToUOR.y, (aCoords[2] * dInvDivToUOR) + m_oOrgToUOR.z ) );
					}
				}
			}
			return oVtxPoints;
		}

		/// <summary>
		/// Lee los elementos y escribe el fichero de salida
		/// </summary>
		/// <param name="sOutputSourceName"></param>
		private bool Rewrite( string sOutputSourceName )
		{
			// Without pending changes the file on disk is left untouched.
			if( m_oVtxPoints==null || !m_bNeedFlushing )
				return false;

			SaveVerticesToFile( sOutputSourceName, m_oVtxPoints );

			//	Guardar org en disco si es no es el neutro
			string sOrgName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(sOutputSourceName),
				System.IO.Path.GetFileNameWithoutExtension(sOutputSourceName) + ".xyzorg");
			if( !m_oOrgToUOR.IsEmpty() || m_dDivToUOR!=1 )
			{
				// The name is built the same way as in Open: the name without extension plus
				// ".xyzorg".
				using( StreamWriter swOutput = new StreamWriter(sOrgName) )
				{
					swOutput.WriteLine(Convert.ToString(m_oOrgToUOR.x, System.ClassHelper.EngCultureInfo));
					swOutput.WriteLine(Convert.ToString(m_oOrgToUOR.y, System.ClassHelper.EngCultureInfo));
					swOutput.WriteLine(Convert.ToString(m_oOrgToUOR.z, System.ClassHelper.EngCultureInfo));
					swOutput.WriteLine(Convert.ToString(m_dDivToUOR, System.ClassHelper.EngCultureInfo));
				}
			}
			else
			{
				if(System.IO.File.Exists(sOrgName) )
					System.IO.File.Delete(sOrgName);
			}

			return true;
		}

		#endregion Private members

		#region Public members

		/// <summary>
		/// Open
		/// </summary>
		/// <param name="sSourceName"></param>
		/// <param name="bReadOnly"></param>
		/// <returns></returns>
		public override bool Open( string sSourceName, bool bReadOnly )
		{
			// One file per instance; Close must run before opening another.
			if( m_oVtxPoints!=null )
				throw new Exception( "Ya existe un fichero XYZ abierto. Ciérrelo antes de abrir otro." );

			//	Abrir el fichero org
			string sOrgName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(sSourceName),
				System.IO.Path.GetFileNameWithoutExtension(sSourceName) + ".xyzorg");
			// The origin and divisor must be loaded before the vertices, because
			// ReadVerticesFromFile applies them while parsing.
			if( System.IO.File.Exists(sOrgName) )
			{
				try
				{
					StreamReader sr = new StreamReader(sOrgName);
					m_oOrgToUOR.x	= Convert.ToDouble(sr.ReadLine(), System.ClassHelper.EngCultureInfo );
					m_oOrgToUOR.y	= Convert.ToDouble(sr.ReadLine(), System.ClassHelper.EngCultureInfo );
					m_oOrgToUOR.z	= Convert.ToDouble(sr.ReadLine(), System.ClassHelper.EngCultureInfo );
					m_dDivToUOR		= Convert.ToDouble(sr.ReadLine(), System.ClassHelper.EngCultureInfo );
					sr.Close();
				}
				catch( Exception )
				{
				}
			}
			//	Lee los vertices
			try
			{
				m_oVtxPoints = ReadVerticesFromFile( sSourceName, out m_bHasGIDs );

				m_bReadOnly = bReadOnly;
				m_sFileName = sSourceName;

				// Fills the record count and the extent.
				GetRecordCount();
				SetCurrentFpos( 0 );
			}
			catch( Exception e )
			{
				throw new Exception( String.Format("No ha sido posible abrir el fichero XYZ ({0})\nError={1}", sSourceName, e.Message) );
			}
			if( m_oVtxPoints!=null )
			{
				GetTableDef();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Create
		/// </summary>
		/// <param name="sSourceName"></param>
		/// <param name="oSeedRecordset"></param>
		/// <returns></returns>
		public override bool Create( string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters )
		{
			// An empty file cannot reveal its layout. The id column is therefore decided from the
			// seed's fields after opening; without a seed there is none.
			SaveVerticesToFile( sSourceName, new System.Collections.ArrayList() );

			//	>> 05-10-2012
			if( Open( sSourceName, false ) )
			{
				m_bHasGIDs = false;
				foreach( cFieldDef oField in (oSeedRecordset != null ? oSeedRecordset.GetTableDef() : new cFieldsDef()) )
				{
					if( oField.IsNormalType() && String.Compare(oField.Name, "Feature", true)!=0 && String.Compare(oField.Name, "mslink", true)!=0 )
					{
						m_bHasGIDs = true;
						break;
					}
				}
				if( oUserParameters!=null && oUserParameters.ContainsKey("IgnoreXYZID") )
				{
					string sFlag = oUserParameters["IgnoreXYZID"].ToString().ToLower();
					// Any IgnoreXYZID value other than "0" or "false" turns ids off.
					if( sFlag!="0" && sFlag != "false" )
						m_bHasGIDs = false;
				}
				return true;
			}
			//	<<

			return false;
		}

		/// <summary>
		/// Close
		/// </summary>
		public override void Close()
		{
			// Pending changes are flushed before the list and transform are cleared, since Rewrite
			// needs both.
			if( m_bNeedFlushing )
				Rewrite( m_sFileName );

			//	Lo último
			if( m_oFields!=null )
			{
				m_oFields.Clear();
				m_oFields = null;
			}
			if( m_oVtxPoints!=null )
			{
				m_oVtxPoints.Clear();
				m_oVtxPoints = null;
			}
			m_bNeedFlushing = false;
			m_bReadOnly = true;
			m_oOrgToUOR = tPoint3D.Empty;
			m_dDivToUOR = 1.0;
			m_bHasGIDs = false;

			m_sFileName = String.Empty;
			m_iRecordCount = m_iRecordIndex = 0;
			m_oExtent.Dummy();
		}

		/// <summary>
		/// Is open?
		/// </summary>
		/// <returns>Returns true if it has been successfully opened</returns>
		public override bool IsOpen() { return m_oVtxPoints != null; }

		/// <summary>
		/// Gets the source name of the Recordset
		/// </summary>
		/// <returns>Returns the source name of the Recordset (the name of the file or database)</returns>
		public override string GetSourceName() { return m_sFileName; }

		/// <summary>
		/// Gets the table name of the Recordset
		/// </summary>
		/// <returns>Returns the table name of the Recordset (the name of the table, or shq layer)</returns>
		public override string GetTableName()
		{ 
			return System.IO.Path.GetFileNameWithoutExtension(m_sFileName);
		}

		/// <summary>
		/// Get the Table Definition (structure of the table fields).
		/// </summary>
		/// <returns>Returns the fields definition as a cFieldsDef object</returns>
		public override cFieldsDef GetTableDef()
		{
			if( m_oFields == null && m_oVtxPoints != null )
			{
				m_oFields = new cFieldsDef();
				m_oFields.Add( new cFieldDef( "shape", ePropertyTypes.eShape, -1, 0 ) );
				m_oFields.Add( new cFieldDef( "feature", ePropertyTypes.eLong, -1, 0 ) );
				m_oFields.Add( new cFieldDef( "mslink", ePropertyTypes.eLong, -1, 0 ) );
				
				//	>> 05-10-2012
				m_oFields.Add( new cFieldDef( "id", ePropertyTypes.eText, 32, 0 ) );
				//	<<
			}
			return m_oFields;
		}

		/// <summary>
		/// Number of rows found in the Recordset
		/// </summary>
		/// <returns>Returns number of rows found in the Recordset, -1 on error</returns>
		public override int GetRecordCount()
		{
			// A count of zero is not cached, so an empty recordset rescans on every call.
			if( m_oVtxPoints==null || m_iRecordCount>0 )
				return m_iRecordCount;

			m_oExtent.Dummy3D();
			m_iRecordCount = m_oVtxPoints.Count;
			for( int i=0; i<m_iRecordCount; i++ )
			{
				tVertex4D oVertex = (tVertex4D) m_oVtxPoints[i];
				m_oExtent.Add( oVertex.x, oVertex.y, oVertex.z );
			}

			return m_iRecordCount;
		}

		/// <summary>
		/// Get a field value in the current active row.
		/// </summary>
		/// <param name="index">Index of the field position.</param>
		/// <returns>Returns the object value (class)</returns>
		/// <example>
		/// object o = Reco.GetFieldValue(2);
		/// </example>
		public override object GetFieldValue( int index )
		{
			switch( index )
			{
			case 0:
				return null;
			case 1:
				return 9997;
			case 2:
				// The row index is exposed as the mslink value.
				return m_iRecordIndex;
			case 3:
				//	>> 05-10-2012
				string sId = ((tVertex4D) m_oVtxPoints[m_iRecordIndex]).id;
				return sId==null ? String.Empty : sId;
				//	<<
			default:
				return null;
			}
		}

		/// <summary>
		/// Set the currect active row to be read.
		/// </summary>
		/// <param name="index">Index of the row to be active.</param>
		public override void MoveTo( int index )
		{
			SetCurrentFpos( index );
		}
	
		/// <summary>
		/// Gets the shape file type of the geometry in the Recordset
		/// </summary>
		/// <returns></returns>
		public override eShapeFileType GetShapeType()
		{ 
			return eShapeFileType.PointZ;
		}

		/// <summary>
		/// Loads the array of fposition/index for each row.
		/// <para>Not all Reocordset could implement this function, so this function could always return FALSE</para>
		/// </summary>
		/// <param name="ppFposArray">Array of IFpos objects</param>
		/// <param name="bAssignMemory">If TRUE, assigns the memory for the ArrayList otherwise do not.</param>
		/// <returns></returns>
		public override bool LoadFposArray( ref int[] ppFposArray, bool bAssignMemory )
		{
			if( m_oVtxPoints==null || m_iRecordCount<=0 )
				return false;

			try
			{
				if( bAssignMemory )
					ppFposArray = new int[m_iRecordCount];

				tPoint3D oPoint = tPoint3D.Empty;
				for( int i=0; i<m_iRecordCount; i++ )
				{
					tVertex4D oVertex = (tVertex4D) m_oVtxPoints[i];
					oPoint.x = oVertex.x;
					oPoint.y = oVertex.y;
					oPoint.z = oVertex.z;
					// Deleted rows map to -1. Without bAssignMemory, the caller's array must hold
					// at least the record count.
					ppFposArray[i] = !oPoint.IsDummy() ? i : -1;
				}
				return true;
			}
			catch( Exception e )
			{
				string s = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Gets the Recordset extension
		/// </summary>
		/// <returns></returns>
		public override cExtent GetExtent()
		{
			this.GetRecordCount();
			return m_oExtent;
		}

		/// <summary>
		/// Reads the Element information of the current active row. 
		/// This function doe not read the feature properties.
		/// </summary>
		/// <param name="index">Index of the geometry item in the file to be readen</param>
		/// <param name="oElement">Object where to store the geometry data</param>
		public override bool GetElementDef( int index, cElement oElement )
		{
			if( m_oVtxPoints==null )
				return false;
			if( !SetCurrentFpos( index ) )
				return false;

			oElement.Type = eGeometryTypes.ePoint;
			oElement.Geometry.NumPoints = 1;

			// Only the extent is filled; the point coordinates are left to GetElement.
			tVertex4D oVertex = (tVertex4D) m_oVtxPoints[index];
			if( oElement.pExtent!=null )
			{
				oElement.pExtent.Dummy3D();
				oElement.pExtent.Add( oVertex.x, oVertex.y, oVertex.z );
			}
			return oElement.Type != eGeometryTypes.eUnknow;
		}

		/// <summary>
		/// Reads the Element information of the current active row.
		/// </summary>
		/// <param name="index">Index of the geometry item in the file to be readen</param>
		/// <param name="oElement">Object where to store the geometry data</param>
		/// <param name="bReadingProperties">If TRUE, the properties are also read.</param>
		public override bool GetElement( int index, cElement oElement, bool bReadingProperties )
		{
			if( m_oVtxPoints==null )
				return false;
			if( !SetCurrentFpos( index ) )
				return false;

			tVertex4D oVertex = (tVertex4D) m_oVtxPoints[index];
			// An existing points array is reused, and only its first point is overwritten.
			if( oElement.Geometry.pPoints==null )
				oElement.Geometry.pPoints = new tPoint3D[1];
			oElement.Geometry.pPoints[0].x = oVertex.x;
			oElement.Geometry.pPoints[0].y = oVertex.y;
			oElement.Geometry.pPoints[0].z = oVertex.z;

			if( !bReadingProperties )
				return true;

			return GetElementProps( index, oElement );
		}

		/// <summary>
		/// Appends(writes) geometry data at the end of the file.
		/// </summary>
		/// <param name="oElement">Element whose geometry is appended</param>
		/// <param name="oUseProperties">Item properties</param>
		/// <returns>Returns the index (0 base) of the recently appended item. -1 on error</returns>
		public override int AppendElement( cElement oElement, cProperty[] oUseProperties )
		{
			if( m_oVtxPoints!=null && !m_bReadOnly )
			{
				cProperty[] aProperties = oUseProperties==null ? oElement.pProperties : oUseProperties;
				
				string sId = null;
				// The id is the first normal-typed property other than Feature and mslink (a null
				// value is an empty id). aProperties must not be null.
				foreach( cProperty p in aProperties )
				{
					if( cFieldDef.IsNormalType(p.Type) && String.Compare(p.Name, "Feature", true)!=0 && String.Compare(p.Name, "mslink", true)!=0 )
					{
						sId = Convert.ToString(p.Value);
						break;
					}
				}

				tPoint3D oPoint = oElement.Geometry.pPoints[0];

				//	>> 05-10-2012
				m_oVtxPoints.Add( new tVertex4D(sId, oPoint.x, oPoint.y, oPoint.z ) );
				//	<<

				m_oExtent.Add( oPoint );
				m_iRecordCount++;
				m_bNeedFlushing = true;
				// Records are only ever appended, so the new index is the last position.
				return m_oVtxPoints.Count - 1;
			}
			return -1;
		}

		/// <summary>
		/// Updates the current active node in the file with new geometry data.
		/// </summary>
		/// <param name="index">Index of the item</param>
		/// <param name="oElement">Element whose geometry is written</param>
		/// <param name="oUseProperties">Item properties</param>
		/// <returns>Returns the index (0 based) of the updated item. -1 on error</returns>
		public override int UpdateElement( int index, cElement oElement, cProperty[] oUseProperties )
		{
			if( index>=0 && index<m_iRecordCount && m_oVtxPoints!=null && !m_bReadOnly )
			{
				cProperty[] aProperties = oUseProperties==null ? oElement.pProperties : oUseProperties;
				
				string sId = null;
				foreach( cProperty p in aProperties )
				{
					if( cFieldDef.IsNormalType(p.Type) && String.Compare(p.Name, "Feature", true)!=0 && String.Compare(p.Name, "mslink", true)!=0 )
					{
						sId = Convert.ToString(p.Value);
						break;
					}
				}

				tPoint3D oPoint = oElement.Geometry.pPoints[0];

				//	>> 05-10-2012
				m_oVtxPoints[index] = new tVertex4D( sId, oPoint.x, oPoint.y, oPoint.z );
				//	<<

				m_oExtent.Add( oPoint );
				m_bNeedFlushing = true;
				return index;
			}
			return -1;
		}

		/// <summary>
		/// Deletes the item at the specified position.
		/// </summary>
		/// <param name="index">0 Base index of the item</param>
		/// <returns>Returns TRUE if the item has been deleted( or marked as deleted)</returns>
		public override bool DeleteElement( int index )
		{
			if( index>=0 && index<m_iRecordCount && m_oVtxPoints!=null && !m_bReadOnly )
			{
				// The slot is overwritten with a dummy instead of removed, so other indices and
				// the record count stay valid until the next flush.
				tPoint3D oDummy = new tPoint3D(true);
				m_oVtxPoints[index] = new tVertex4D( null, oDummy.x, oDummy.y, oDummy.z );
				m_bNeedFlushing = true;
				return true;
			}
			return false;
		}
		#endregion Public members

		#region Recordset tools

		//	Prepara el identificador de la entity.
		//	La cadena generada sirve como identificador permanente único y geográfico de la entity
		internal override void PrepareFeatureID( cElement oElement, cGisFile oOwnerFile )
		{
			base.PrepareFeatureID( oElement, oOwnerFile );

			//	Guardar mslink en las properties
			if( oElement.pProperties!=null && oElement.Geometry.pPoints!=null && oOwnerFile!=null )
			{
				int iIndex;
				cProperty[] oProperties = oElement.pProperties;
				if( (iIndex=oElement.IndexOfProperty("mslink"))!=-1 )
				{
					int iMslink = System.ClassHelper.ToInt32( oProperties[iIndex].Value );
					
					//	si todavía no ha sido incorporado, asignarle el número de elements
					if( iMslink<oOwnerFile.FeatureCursor.NumElements )
						iMslink = oOwnerFile.FeatureCursor.NumElements;

					oElement.pProperties[iIndex].Value = iMslink + 1;
				}
			}
		}


		#endregion
	}
}
