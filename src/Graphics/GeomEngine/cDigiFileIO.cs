using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;
using LORVETEC.Graphics;
using LORVETEC.Graphics.GeomEngine;
using LORVETEC.Graphics.GeomEngine.Digi;
using Math = System.Math;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Recordset sobre ficheros binarios DIGI (BIN).
	/// </summary>
	internal class cDigiFileIO : IGisRecordset, IDisposable
	{
		// Member variables
		//
		private string m_sFileName   = string.Empty;
		private FileStream m_oFstream    = null;
        private BinaryReader m_oFreader  = null;
        private BinaryWriter m_oFwriter  = null;
		private ArrayList  m_mElmsIpos   = null;
		private cExtent    m_oExtent     = null;
		private tPoint3D   m_oOrgToUOR   = tPoint3D.Empty;
        private double     m_dDivToUOR   = 0;
		/// <summary>
		/// Each attribute row is a 2-byte key, a 4-byte int and a 6-byte value: 2+4+6 = 12.
		/// </summary>
		private static int ATTRIBUTE_ROWSIZE = 12;
		/// <summary>
		/// This buffer is static, so every instance shares it.
		/// </summary>
		private static LPOINT3D[] ms_pCoorsBuffer = new LPOINT3D[15640];
                private TIPO_DAT m_oHdrElement;
                private TIPO_MAX m_oHdrExtent;

		public cDigiFileIO( ): base()
		{
			m_oExtent   = new cExtent( true );
			m_oOrgToUOR = new tPoint3D( 0.0, 0.0, 0.0 );
			// With divisor 1000, a coordinate of 12.345 is stored as 12345.
			m_dDivToUOR = 1000; /* DEFAULT_DIVTOUOR */

			m_oHdrElement.Initialize();
			m_oHdrExtent.Initialize();
			// -1 in entry 0 means the palette is not loaded. Close resets it so the next file
			// loads its own.
			mc_iRdrColors[ 0 ] = -1;
		}

		~cDigiFileIO( )
		{
            Dispose();
        }

		public void Dispose( )
		{
            if ( IsOpen() )
            {
			    Close();
            }
		}

		// Implementation of IGisRecordset
		//
		public override bool Open( string sSourceName, bool bReadOnly )
		{
			// Each instance holds one file at a time.
			if ( m_oFstream != null )
				throw new Exception( "Ya existe un fichero BIN abierto. Ciérrelo antes de abrir otro." );

			// Leer fichero info geográfica. 
		   
			// The sidecar holds the x, y and z origin and the divisor, one per line. It is the name
			// Close writes, the file name with "org" appended: "a.bin" gives "a.binorg", and the
			// MDT subclass's "a.mdt" gives "a.mdtorg".
			string orgFile = sSourceName + "org";
			if ( File.Exists( orgFile ) )
			{
				// A missing or malformed sidecar keeps the defaults, but values parsed before the
				// failing line keep their new values.
				try 
				{
					var sr = new System.IO.StreamReader( orgFile );
					m_oOrgToUOR.x =           Convert.ToDouble( sr.ReadLine(), ClassHelper.EngCultureInfo );
					m_oOrgToUOR.y =           Convert.ToDouble( sr.ReadLine(), ClassHelper.EngCultureInfo );
					m_oOrgToUOR.z =           Convert.ToDouble( sr.ReadLine(), ClassHelper.EngCultureInfo );
					m_dDivToUOR   =           Convert.ToDouble( sr.ReadLine(), ClassHelper.EngCultureInfo );
					sr.Close();
				}
                catch ( Exception ) {}
			}

			// Abrir fichero BIN
			try
			{
				m_oFstream    = new FileStream( sSourceName, FileMode.Open, ( bReadOnly ? FileAccess.Read : FileAccess.ReadWrite ) );
				// With ASCII encoding, BinaryWriter.Write(char) emits exactly one byte. The record
				// layout depends on this, because the type letter, the status byte and the
				// attribute row count are all written as chars.
				m_oFreader    = new BinaryReader( m_oFstream, System.Text.Encoding.ASCII );
                if ( !bReadOnly )
				    m_oFwriter = new BinaryWriter( m_oFstream, System.Text.Encoding.ASCII );
				m_sFileName   = sSourceName;

				// The offset index must exist before positioning. Record 0's header is loaded when
				// there is at least one live record.
				int iRecs = GetRecordCount();
				if ( iRecs > 0 )
					SetCurrentFpos( 0 );
			}
			catch( Exception e )
			{
                // Whatever was opened before the failure is released, then the error is rethrown
                // with the file name.
                if ( m_oFwriter != null ) 
				{
					m_oFwriter.Close();
					m_oFwriter = null;
				}
				if ( m_oFreader != null ) 
				{
					m_oFreader.Close();
					m_oFreader = null;
				}
				if ( m_oFstream != null ) 
				{
					m_oFstream.Close();
					m_oFstream = null;
				}
				throw new Exception( string.Format( "No ha sido posible abrir el fichero BIN ({0})\nError={1}", sSourceName, e.Message ) );
			}

		   if ( m_oFstream == null )
				return false;
		   else 
		   {
				GetTableDef();
				return true;
		   }
		}

        public override bool Create( string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters )
		{
			if ( m_oFstream != null )
				throw new Exception( "Ya existe un fichero BIN abierto. Ciérrelo antes de crear otro." );

			// Crear el fichero DIGI.
			try
			{
				m_oFstream     = new FileStream( sSourceName, FileMode.Create, FileAccess.ReadWrite );
				m_oFreader     = new BinaryReader( m_oFstream, System.Text.Encoding.ASCII );
				m_oFwriter     = new BinaryWriter( m_oFstream, System.Text.Encoding.ASCII );
				m_sFileName    = sSourceName;
				m_iRecordIndex = m_iRecordCount = 0;
				m_mElmsIpos    = new ArrayList();
			}
			catch( Exception e )
			{
                if ( m_oFwriter != null ) 
				{
					m_oFwriter.Close();
					m_oFwriter = null;
				}
				if ( m_oFreader != null ) 
				{
					m_oFreader.Close();
					m_oFreader = null;
				}
				if ( m_oFstream != null ) 
				{
					m_oFstream.Close();
					m_oFstream = null;
				}
				throw new Exception( string.Format( "No ha sido posible crear el fichero BIN ({0})\nError={1}",sSourceName, e.Message ) );
			}

			if( oUserParameters != null) 
			{
				m_oOrgToUOR = oUserParameters.ContainsKey( "Origin" )    ? new tPoint3D( oUserParameters["Origin"] ) : tPoint3D.Empty;
				m_dDivToUOR = oUserParameters.ContainsKey( "Precision" ) ? ClassHelper.ToDouble( oUserParameters["Precision"] )  : 1000.0;
			}
			else 
			{
				m_oOrgToUOR = tPoint3D.Empty;
				m_dDivToUOR = 1000.0;
			}

            if ( m_oFstream == null )
				return false;
		   else 
		   {
				GetTableDef();
				return true;
		   }
        }

		public override void Close( )
		{
			// Flush y cerrar
			m_oHdrElement.Initialize();
			// Close clears the header, the palette flag and all streams. The sidecar is written
			// only when the file was open for writing, and before the writer is closed.
			m_oHdrExtent.Initialize();
			mc_iRdrColors[ 0 ] = -1;
            
            if ( m_oFwriter != null  )
            {
                using ( var sr = new StreamWriter( m_sFileName+"org" ) )
                {
                    sr.WriteLine( Convert.ToString( m_oOrgToUOR.x, ClassHelper.EngCultureInfo ) );
                    sr.WriteLine( Convert.ToString( m_oOrgToUOR.y, ClassHelper.EngCultureInfo ) );
                    sr.WriteLine( Convert.ToString( m_oOrgToUOR.z, ClassHelper.EngCultureInfo ) );
                    sr.WriteLine( Convert.ToString( m_dDivToUOR, ClassHelper.EngCultureInfo ) );
                }
            }
            
            // Clear vars
			//
			if ( m_mElmsIpos != null )
			{
				m_mElmsIpos.Clear();
				m_mElmsIpos = null;
			}
			if ( m_oFields != null )
			{
				m_oFields.Clear();
				m_oFields = null;
			}
			if ( m_oFwriter != null ) 
			{
				m_oFwriter.Close();
				m_oFwriter = null;
			}
			if ( m_oFreader != null ) 
			{
				m_oFreader.Close();
				m_oFreader = null;
			}
			if ( m_oFstream != null ) 
			{
				m_oFstream.Close();
				m_oFstream = null;
			}
			m_sFileName    = string.Empty;
			m_iRecordCount = m_iRecordIndex = 0;
			m_oExtent.Dummy( );
		}

		public override bool IsOpen( )
		{
			return ( m_oFstream != null && m_oFstream.CanRead && m_oFstream.SafeFileHandle != null );
		}

		public override string GetSourceName( )
		{
			return m_sFileName;
		}

		public override string GetTableName( )
		{
			return Path.GetFileNameWithoutExtension( m_sFileName );
		}

		public override cFieldsDef GetTableDef( )
		{
			// Construir los campos alfanuméricos por defecto que siempre tendrán los recordsets de líneas, polígonos y puntos.
			// Esta tabla de atributos será en realidad una Vista sobre el propio RecordSet de símbolos/tipos para calcular
			// sus propiedades gráficas a partir de ambas fuentes de datos.

			if ( m_oFields == null && m_oFstream != null )
			{
				m_oFields = new cFieldsDef();
				m_oFields.Add( new cFieldDef( "shape",         ePropertyTypes.gisSHAPE,  -1, 0 ) );
				m_oFields.Add( new cFieldDef( "fpos",          ePropertyTypes.gisLong,   -1, 0 ) );
				m_oFields.Add( new cFieldDef( "feature",       ePropertyTypes.gisLong,   -1, 0 ) );
				m_oFields.Add( new cFieldDef( "mslink",        ePropertyTypes.gisLong,   -1, 0 ) );
				m_oFields.Add( new cFieldDef( "attributes",    ePropertyTypes.gisUnknown, -1, 0 ) );
				
                m_oFields.Add( new cFieldDef( "level",         ePropertyTypes.gisLong,   -1, 0 ) );
				m_oFields.Add( new cFieldDef( "color",         ePropertyTypes.gisLong,   -1, 0 ) );
				m_oFields.Add( new cFieldDef( "style",         ePropertyTypes.gisLong,   -1, 0 ) );
				m_oFields.Add( new cFieldDef( "weight",        ePropertyTypes.gisLong,   -1, 0 ) );
				m_oFields.Add( new cFieldDef( "text",          ePropertyTypes.gisString,255, 0 ) );
				m_oFields.Add( new cFieldDef( "height",        ePropertyTypes.gisDouble, -1, 0 ) );
				m_oFields.Add( new cFieldDef( "font",          ePropertyTypes.gisString,255, 0 ) );
				m_oFields.Add( new cFieldDef( "rotation",      ePropertyTypes.gisDouble, -1, 0 ) );
				m_oFields.Add( new cFieldDef( "justification", ePropertyTypes.gisLong,   -1, 0 ) );

				m_oFields.Add( new cFieldDef( "rgbcolor",      ePropertyTypes.gisLong,   -1, 0 ) );
			}
			return m_oFields;
		}

		public override int GetRecordCount()
		{
			// A count above zero is cached. A file with no live records is rescanned on every
			// call.
			if ( m_oFstream == null || m_iRecordCount > 0 )	return m_iRecordCount;

			// Buscar un fichero .binidx con la cabecera del QuadTree
			//
			int[] oFposBuffer = null;
			// The .binidx header is used only when it yields both offsets and a positive count.
			// Otherwise the extent is reset and the file is scanned.
			if ( ReadQuadTreeHeader( m_sFileName, ref m_oExtent, ref m_iRecordCount, ref oFposBuffer ) )
			{
				if ( oFposBuffer != null && m_iRecordCount > 0 )
				{	// Cargar el buffer de Elmpos y retornar el numero de records.
					m_mElmsIpos = new ArrayList( m_iRecordCount );
					m_mElmsIpos.AddRange( oFposBuffer );
					oFposBuffer = null;
					return m_iRecordCount;
				}
				else
				{
					m_iRecordCount = 0;
					m_oExtent.Dummy();
				}
			}
			
			if ( m_mElmsIpos == null )
				m_mElmsIpos = new ArrayList();

			// This check uses the current position. An empty file, or a stream left at its end,
			// returns 0 without scanning.
			if ( m_oFstream.Position >= m_oFstream.Length ) // Fin de fichero
				return 0;

			// Si es un fichero DmDigiX o CmDigiX (mapabase), leer la cabecera y ... calcular
			// el extent en UORs (el que está en memoria está acumulado, no válido).
			//
			long iPos_ = m_oFstream.Position;
			m_oFstream.Seek( 0, SeekOrigin.Begin );
			long iLong_ = m_oFstream.Length;
			if ( iLong_ > 0 )
			{
				TIPO_DAT sHdr_;
				sHdr_ = new TIPO_DAT();
				
				TIPO_MAX sExt_;
				sExt_ = new TIPO_MAX();

				TIPO_MAX sExt2_;
				sExt2_ = new TIPO_MAX();
				// The accumulator starts from the opposite Int32 extremes so the first live record
				// replaces them. If every record is deleted, the extent is computed from these
				// starting values.
				sExt2_.xmin = sExt2_.ymin = sExt2_.zmin = int.MaxValue;
				sExt2_.xmax = sExt2_.ymax = sExt2_.zmax = int.MinValue;

				m_mElmsIpos = new ArrayList();
				bool bBreak_ = false;
				while ( !bBreak_ )
				{
					if ( m_oFstream.Position >= iLong_ )
					{
						bBreak_ = true;
						break;
					}

					// Leer información de la cabecera.
					sHdr_.Serialize( m_oFreader );
					if ( sHdr_.tipo[0] != 'T' && sHdr_.tipo[0] != 'C' ) // Error!
						throw new Exception( string.Format( "Formato de fichero BIN '{0}' incorrecto", m_sFileName ) );

					// The second type byte is the status. '=' marks a live record, and
					// DeleteElement overwrites it with a space (byte 32).
					if ( sHdr_.tipo[1] != '=' )
					{	// Saltar. Record eliminado
						// A deleted record is skipped without being indexed. Its TIPO_DAT header
						// is already consumed, so only the TIPO_MAX block, npuntos points and atr
						// rows of ATTRIBUTE_ROWSIZE bytes remain to jump over.
						m_oFstream.Position += ( TIPO_MAX.SizeOf() + sHdr_.npuntos*LPOINT3D.SizeOf() + sHdr_.atr*ATTRIBUTE_ROWSIZE );
						continue;
					}

					// This is the offset of the record start, taken after the header has been
					// read.
					int iOffset_ = (int)m_oFstream.Position - TIPO_DAT.SizeOf();
					
					m_mElmsIpos.Add(iOffset_);
					m_iRecordCount++;

					// Leer campos adicionales de cabecera
					sExt_.Serialize( m_oFreader );
					// saltar datos geométricos y de atributos.
					int iSize_ = sHdr_.npuntos*LPOINT3D.SizeOf() + sHdr_.atr*ATTRIBUTE_ROWSIZE;
					m_oFstream.Position += iSize_;

					// Acumular extents
					if ( sExt_.xmin < sExt2_.xmin )	sExt2_.xmin = sExt_.xmin;
					if ( sExt_.ymin < sExt2_.ymin )	sExt2_.ymin = sExt_.ymin;
					if ( sExt_.zmin < sExt2_.zmin )	sExt2_.zmin = sExt_.zmin;
					if ( sExt_.xmax > sExt2_.xmax )	sExt2_.xmax = sExt_.xmax;
					if ( sExt_.ymax > sExt2_.ymax )	sExt2_.ymax = sExt_.ymax;
					if ( sExt_.zmax > sExt2_.zmax )	sExt2_.zmax = sExt_.zmax;
				}

				// Recalcular Extent en UORs.
				double dUORs_ = 1 / m_dDivToUOR;
				m_oExtent.xLow  = m_oOrgToUOR.x + sExt2_.xmin * dUORs_;
				m_oExtent.yLow  = m_oOrgToUOR.y + sExt2_.ymin * dUORs_;
				m_oExtent.zLow  = m_oOrgToUOR.z + sExt2_.zmin * dUORs_;
				m_oExtent.xHigh = m_oOrgToUOR.x + sExt2_.xmax * dUORs_;
				m_oExtent.yHigh = m_oOrgToUOR.y + sExt2_.ymax * dUORs_;
				m_oExtent.zHigh = m_oOrgToUOR.z + sExt2_.zmax * dUORs_;
			}

			// The caller's position is restored so the scan leaves the cursor where it was.
			m_oFstream.Seek( iPos_, SeekOrigin.Begin );

			return m_iRecordCount;
		}

		public override object GetFieldValue( int index )
		{
			// The palette and symbols load lazily on the first field read. Entry 0 at -1 marks the
			// palette as not loaded.
			if ( mc_iRdrColors[0] == -1 ) // read colors and styles if they comes with a file
			{
				ReadRdrColorsFile( "" );
				ReadRdrSymbolFile( "" );
			}

			int cod = Convert.ToInt32(m_oHdrElement.cod);
			switch ( index )
			{
				case 0:	// shape:geometry
					// Geometry is not returned as a field value; GetElement supplies it.
					return -1*1; // ao_GEOM_INVALID_ID
				case 1:	// fpos
					return m_mElmsIpos == null ? -1 : (int) m_mElmsIpos[ m_iRecordIndex ];
				case 2: // feature
					return cod;
				case 3: // mslink
					int iMsLink_ = 9999;
					if ( m_oHdrElement.atr > 0 )
					{
						// Posicionar la posición del stream en el primer record de atributos
						long iMyPos_ = m_oFstream.Position;
						long lOffset_ = TIPO_DAT.SizeOf() + TIPO_MAX.SizeOf() + LPOINT3D.SizeOf() * m_oHdrElement.npuntos;
						m_oFstream.Position = ((int) m_mElmsIpos[ m_iRecordIndex ]) + lOffset_;

						// Sólo interesan los atributos que NO sean ELEMENTNO_ATTRIBUTE_ID (valor=1).
						for ( int i=0 ; i < m_oHdrElement.atr ; ++i )
						{
							// The first row whose key is not 1 supplies the mslink. Without such a
							// row, 9999 is returned.
							short iKey_ = m_oFreader.ReadInt16();
							int iMSLink_ = m_oFreader.ReadInt32();
							m_oFreader.ReadBytes(6); // Skip
							if ( iKey_ != 1 ) // !ELEMENTNO_ATTRIBUTE_ID
							{
								iMsLink_ = iMSLink_;
								break;
							}
						}

						// Restaurar la posición al primer record
						m_oFstream.Position = iMyPos_;
					}
					return iMsLink_;
				case 4: // attributes
					int[] oReturn_ = null;
					if ( m_oHdrElement.atr > 0 )
					{
						// Posicionar la posición del stream en el primer record de atributos
						long lOffset_ = TIPO_DAT.SizeOf() + TIPO_MAX.SizeOf() + LPOINT3D.SizeOf() * m_oHdrElement.npuntos;
						m_oFstream.Position = ((int) m_mElmsIpos[ m_iRecordIndex ]) + lOffset_;

						// Devolver un array de dos enteros, el primero es el TABLE_NO y el segundo el MSLINK.
						oReturn_ = new int[ m_oHdrElement.atr*2 ];
						for ( int i=0, j=0 ; i < m_oHdrElement.atr*2; i+=2, j+=1 )
						{
							short iKey_    = m_oFreader.ReadInt16();
							int   iMSLink_ = m_oFreader.ReadInt32();
							byte[] oValue  = m_oFreader.ReadBytes(6);
							oReturn_[i] = iKey_;
							// Key 1 rows carry their value in the 6-byte field; other keys carry
							// it in the int.
							if ( iKey_ == 1 )
								oReturn_[i+1] = TIPO_DAT.ReadBinInt32( oValue );	// Mslink en área
							else
								oReturn_[i+1] = iMSLink_;		// Entero en bytes
						}

						m_oFstream.Position += lOffset_;
					}
					else
						oReturn_ = new int[]{ 9999, 9999 };
					return oReturn_;
				case 5: // level
					return 1;
				case 6: // color
					_T_RdrSymbol? oRdrSymbol_ = (_T_RdrSymbol?) m_mRdrSymbols[ cod ];
					return oRdrSymbol_ == null ? 0 : oRdrSymbol_.Value.Color;
				case 14: // rgb-color: Recuperar el color del símbolo y convertirlo a RGB.
					oRdrSymbol_ = (_T_RdrSymbol?) m_mRdrSymbols[ cod ];
					// Symbol colours are palette indices. A code without a symbol gets a fixed
					// fallback colour.
					int iColor_ = oRdrSymbol_ == null ? 9539985 : mc_iRdrColors[ oRdrSymbol_.Value.Color ];
					// Colours at or above the 251,251,251 value are returned as 0.
					return iColor_ < ms_iFalseBkColor ? iColor_ : 0;
				case 7: // style
					oRdrSymbol_ = (_T_RdrSymbol?) m_mRdrSymbols[ cod ];
					return oRdrSymbol_ == null ? 0 : oRdrSymbol_.Value.Style;
				case 8: // weight
					oRdrSymbol_ = (_T_RdrSymbol?) m_mRdrSymbols[ cod ];
					return oRdrSymbol_ == null ? 0 : oRdrSymbol_.Value.Width;
				//
				//////////// Utilizados por los símbolos DIGI para aplicados por DrawPoint() /////////
				//
				case 9: // text
					if ( m_oHdrElement.tipo[0] == 'T' )
					{
						long iMyPos = m_oFstream.Position;
						m_oFstream.Position = ((int) m_mElmsIpos[ m_iRecordIndex ]) + TIPO_DAT.SizeOf() + TIPO_MAX.SizeOf();
						// The first point-sized block is the anchor point. The string starts right
						// after it, in the blocks that AppendElement padded.
						byte[] oBytes = IGisRecordset.ReadBufferedBytes( m_oFreader, m_oHdrElement.npuntos*LPOINT3D.SizeOf() );
						string sText = ClassHelper.ToString( oBytes, LPOINT3D.SizeOf() );
						m_oFstream.Position = iMyPos;
						return sText;
					}
					return "";

				case 10: // height
					// The three values written after the extent in AppendElement come back as
					// xlib, ylib and zlib. They are the height scaled by the divisor (xlib 2500
					// with divisor 1000 gives 2.5), the justification code, and the rotation in
					// hundredths (zlib 4500 gives 45.0).
					return m_oHdrElement.tipo[0] == 'T' ? m_oHdrExtent.xlib/((double)m_dDivToUOR) : 0.0;

				case 13: // justification
					return m_oHdrElement.tipo[0] == 'T' ? ConvertDigijustToAlignment(m_oHdrExtent.ylib) : (int)eAlignmentTypes.CC;

				case 12: // rotation
					return m_oHdrElement.tipo[0] == 'T' ? 0.01 * m_oHdrExtent.zlib : 0.0;

				case 11: // font
					return m_oHdrElement.tipo[0] == 'T' ? "Arial" : "";
			}
			return 0;
		}

		public override void MoveTo( int index )
		{
			SetCurrentFpos( index );
		}

		public override double GetCoordinatesPrecision()
		{
			return m_dDivToUOR;
		}

		public override eShapeFileType GetShapeType()
		{
			return eShapeFileType.MultiPatch;
		}

		public override bool LoadFposArray( ref int[] ppFposArray, bool bAssignMemory )
		{
			GetRecordCount();
			if ( m_oFstream == null || m_iRecordCount <= 0 )
				return false;
				
			try
			{
				if ( bAssignMemory )
					ppFposArray = new int[ m_iRecordCount ];
				// A caller-supplied array shorter than the record count makes CopyTo throw, and
				// false is returned.
				m_mElmsIpos.CopyTo( 0, ppFposArray, 0, m_iRecordCount );
				return true;
			}
			catch( Exception ) 
			{ 
				return false;
			}
		}
						
		public override cExtent GetExtent()
		{
			GetRecordCount(); // Para que los calcule in-place.
			return m_oExtent;
		}

		// ElementRead / Write
		//
		public override bool GetElementDef( int index, cElement oElement )
		{
			// Posicionar el recordset en el elemento indicado y,
			// tan solo sobrescribir la geometría del elemento que se pasa como argumento. 
			// NOTA: Esta función solo es llamada por el método tSELECT::Find_By_Region(), para conocer el tipo y extensión de los
			// shapes. Si se va a cambiar este método, tener en cuenta el cambio que este afecta.

			if ( m_oFstream == null )
				return false;

			///////////////////////////////////////////////////////////////////////
			// Posicionar el registro al que aluden las variables internas.
			///////////////////////////////////////////////////////////////////////
			if ( !SetCurrentFpos( index ) )	// (error en ReadFid_for_Open)
				return false;

			////////////////////////////////////////////////////////////////////////////////////////
			// A partir de este punto, el recordset de la mapabase apunta a la feature deseada.
			// La variable m_oHdrElement.cod contiene el código de la feature (aunque en 
			// la mapabase sea un identificador erróneo). El resto de valores de m_oHdrElement, 
			// y los valores de m_oHdrExtent también son los de la feature seleccionada.
			////////////////////////////////////////////////////////////////////////////////////////
			m_oHdrElement = new TIPO_DAT();
			m_oHdrExtent = new TIPO_MAX();
			m_oHdrElement.Serialize( m_oFreader );
			m_oHdrExtent.Serialize( m_oFreader );

			if ( m_oHdrElement.tipo[1] == ' ' )
				oElement.State |= eGeometryStates.gisDELETED;

			LPOINT3D[] lpPoints_ = null;
			if (m_oHdrElement.tipo[0]=='T')
			{
				oElement.Type = eGeometryTypes.gisPOINT;
				oElement.State |= eGeometryStates.gisTEXT;

				oElement.Geometry.NumPoints = 1;
			}
			///////////////////////////////////////////////////////////////////////
			else if ( m_oHdrElement.tipo[0]=='C' )
			{
				// With more than two points, only the first and last are read to decide between a
				// closed ring and a line; with 5 points, the middle 3 are skipped. Fewer than 2
				// points is treated as a point, and exactly 2 as a line.
				if ( m_oHdrElement.npuntos < 2 ) // error
				{
					oElement.Type = eGeometryTypes.gisPOINT;
					oElement.Geometry.NumPoints = 1;
				}
				else if ( m_oHdrElement.npuntos > 2 ) // leer solo el primer y el último punto
				{
					lpPoints_ = new LPOINT3D[2];
					lpPoints_[0].Serialize( m_oFreader );
					m_oFstream.Position += (m_oHdrElement.npuntos-2)*LPOINT3D.SizeOf();
					lpPoints_[1].Serialize( m_oFreader );
					if ( lpPoints_[0].x == lpPoints_[1].x && lpPoints_[0].y == lpPoints_[1].y && lpPoints_[0].z == lpPoints_[1].z )
					{
						oElement.State |= eGeometryStates.gisRING;
						oElement.Type = eGeometryTypes.gisPOLYGON;
					}
					else
						oElement.Type = eGeometryTypes.gisLINESTRING;

					oElement.Geometry.NumPoints = m_oHdrElement.npuntos;
				}
				else // Normalmente = 2
				{
					oElement.Type = eGeometryTypes.gisLINESTRING;
					oElement.Geometry.NumPoints = m_oHdrElement.npuntos;
				}
			}

			///////////////////////////////////////////////////////////////////////
			// Calcular el Bounding BOX: x,y,cota en min/max.
			oElement.Geometry.NumParts = 0;
            double dUORs = 1 / m_dDivToUOR;
			oElement.pExtent.xLow  = m_oOrgToUOR.x + m_oHdrExtent.xmin * dUORs;
			oElement.pExtent.yLow  = m_oOrgToUOR.y + m_oHdrExtent.ymin * dUORs;
			oElement.pExtent.zLow  = m_oOrgToUOR.z + m_oHdrExtent.zmin * dUORs;
			oElement.pExtent.xHigh = m_oOrgToUOR.x + m_oHdrExtent.xmax * dUORs;
			oElement.pExtent.yHigh = m_oOrgToUOR.y + m_oHdrExtent.ymax * dUORs;
			oElement.pExtent.zHigh = m_oOrgToUOR.z + m_oHdrExtent.zmax * dUORs;

			return !(oElement.Type == eGeometryTypes.gisNONE);
		}

		public override bool GetElement( int index, cElement oElement, bool bReadingProperties )
		{
			if ( m_oFstream == null )
				return false;

			bool bReturn_ = true;
			if ( !SetCurrentFpos( index ) )	// (error en ReadFid_for_Open)
				return false;

			////////////////////////////////////////////////////////////////////////////////////////
			// A partir de este punto, el recordset de la mapabase apunta al elemento deseado.
			// La variable m_oHdrElement.cod contiene el código de la feature (aunque en 
			// la mapabase sea un identificador erróneo). El resto de valores de m_oHdrElement, 
			// y los valores de m_oHdrExtent también son los de la feature seleccionada.
			////////////////////////////////////////////////////////////////////////////////////////
			///////////////////////////////////////////////////////////////////////
			if ( oElement.Geometry.NumPoints > 0 && oElement.Geometry.pPoints != null )	
			{
				try 
				{
					///////////////////////////////////////////////////////////////////////
					// Rellenar el buffer de la geometría con los puntos del fichero digi.
					long iMyPos_ = m_oFstream.Position;
					long iOffset_ = TIPO_DAT.SizeOf() + TIPO_MAX.SizeOf();
					m_oFstream.Position += iOffset_;

					// NumPoints comes from the caller's element, as set by GetElementDef, and
					// pPoints must hold that many. The shared buffer holds 15640 points; a larger
					// count throws, the exception is swallowed below, and the points are left
					// unfilled.
					IGisRecordset.ReadBufferedBytes( m_oFreader, oElement.Geometry.NumPoints*LPOINT3D.SizeOf(), ms_pCoorsBuffer );
					// The stream returns to the record start so later property reads find the
					// cursor where SetCurrentFpos left it.
					m_oFstream.Position = iMyPos_;
					double DivisorUORs = 1/m_dDivToUOR;
					tPoint3D[] pPoints = oElement.Geometry.pPoints;
					for ( int i=0, j=oElement.Geometry.NumPoints ; i < j ; ++i )
					{
						pPoints[i].x = m_oOrgToUOR.x + ms_pCoorsBuffer[i].x*DivisorUORs;
						pPoints[i].y = m_oOrgToUOR.y + ms_pCoorsBuffer[i].y*DivisorUORs;
						pPoints[i].z = m_oOrgToUOR.z + ms_pCoorsBuffer[i].z*DivisorUORs;
					}

					if ( oElement.Type == eGeometryTypes.gisPOLYGON )
					{
						cPart oPart_ = new cPart( oElement.Geometry, 0 );
						// Polygons are returned clockwise; counter-clockwise rings are reversed.
						if (oPart_.IsCCW())	oPart_.SwapPoints();
					}
				} 
				catch ( Exception e ) 
				{ 
					// Buffer (overflow)
					string sErr = e.Message;
					bReturn_ = false;
				}	
			}
			
			// Propiedades cada shape
			if ( bReadingProperties )
				bReturn_ = GetElementProps( index, oElement );

			// Without bReadingProperties the result tells whether the points were read.
			return bReturn_;
		}

		public override int AppendElement( cElement oElement, cProperty[] oUseProperties )
		{
			// Solo se generan registros DIGI aqui. No propiedades DDB (se guardan en PRO).
			cProperty[] oProps = oUseProperties != null ? oUseProperties : oElement.pProperties;
			if ( m_oFwriter == null || oProps == null )
				return -1;

			int iMyPos_ = (int)m_oFstream.Position;
			// The first appended part starts at the old end of file, and that offset is returned.
			int iRet_    = (int) (m_oFstream.Position = m_oFstream.Length);
			int iNumPoints_;
			///////////////////////////////////////////////////////////////////////
			// Actualizar la cabecera, el extent y exportar los atributos.
			cExtent oExtent = oElement.GetExtent();
			
			// Obtener el valor de m_oOrgToUOR para el mínimo actual.
			if ( m_iRecordCount == 0 )	// No hay registros leidos todavia (se ha hecho explícitamente desde fuera?).
			{
				m_oExtent.Dummy3D();
				
				// Asegurar que la coordenada en UORs del menor valor actual cabe en un entero de 32 bits.
				// en caso contrario, modificar el offset para ello.
				try {	Convert.ToInt32( m_dDivToUOR * (oExtent.xLow - m_oOrgToUOR.x) ); }
				catch { m_oOrgToUOR.x = FixCoordinateLimitINT32( oExtent.xLow, m_dDivToUOR, m_oOrgToUOR.x ); }

				try {	Convert.ToInt32( m_dDivToUOR * (oExtent.yLow - m_oOrgToUOR.y) ); }
				catch { m_oOrgToUOR.y = FixCoordinateLimitINT32( oExtent.yLow, m_dDivToUOR, m_oOrgToUOR.y ); }

				try {	Convert.ToInt32( m_dDivToUOR * (oExtent.zLow - m_oOrgToUOR.z) ); }
				catch { m_oOrgToUOR.z = FixCoordinateLimitINT32( oExtent.zLow, m_dDivToUOR, m_oOrgToUOR.z ); }
			}
			
			m_oExtent.Add( oExtent );

			int i, j = oElement.Geometry.GetSafeNumParts();
			int iNumDataRows_;
			int iTableNo_ = -9999;
			int iMsLink_  = 999;
			
			// The mslink or ObjectID value goes to iTableNo_, and mstable goes to iMsLink_. The
			// extra row then writes mstable as its key and that value as its int. With the
			// defaults, the row is added whenever mslink or ObjectID is present.
			if ( (i = cProperty.IndexOfProperty( "mslink", oProps )) != -1 || 
				 (i = cProperty.IndexOfProperty( "ObjectID", oProps )) != -1 )
				 iTableNo_ = Convert.ToInt32( oProps[i].Value );

			if ( (i = cProperty.IndexOfProperty( "mstable", oProps )) != -1 )
				iMsLink_ = Convert.ToInt32( oProps[i].Value );

			ArrayList oDimFields_ = new ArrayList();
			// The first dimension row always carries idFeature. Each further property whose name
			// starts with "feature_" and is longer than 8 characters adds one more row.
			oDimFields_.Add( oElement.idFeature );
			foreach ( cProperty oTmp_ in oProps )
			{
				if ( oTmp_.Name.Length > 8 && string.Compare( oTmp_.Name.Substring( 0, 8 ), "feature_", true ) == 0 )
					oDimFields_.Add( ClassHelper.ToInt32( oTmp_.Value ) );
			}
			iNumDataRows_ = oDimFields_.Count;

			if ( iTableNo_ != -9999 && iMsLink_ != -9999 )
				iNumDataRows_++;

			// Generar un record DIGI para cada parte del elemento original.
			int s_digi_multiplicador_coordenadar_ = (int)Math.Log10( m_dDivToUOR );
			// TEXT selects the "Text" property; LABEL alone selects "Symbol".
			bool bText_    = oElement.Type == eGeometryTypes.gisPOINT && ((eGeometryStates.gisTEXT | eGeometryStates.gisLABEL)&oElement.State) != 0;
			cProperty oHeightProp_     = bText_ ? cProperty.GetProperty( "Height", oProps )		  : null;
			cProperty oJustificProp_   = bText_ ? cProperty.GetProperty( "Justification", oProps )	  : null;
			cProperty oRotationProp_   = bText_ ? cProperty.GetProperty( "Rotation", oProps )		  : null;
			cProperty oTextOrSymbolProp_ = bText_ ? cProperty.GetProperty( (oElement.State & eGeometryStates.gisTEXT) != 0 ? "Text" : "Symbol", oProps ) : null;

			for ( i=0 ; i < j ; ++i )
			{
				cPart oPart = new cPart( oElement, i );
				oExtent = oPart.GetExtent();
				
				iNumPoints_ = oPart.NumPoints;
				// Writes always go to the end, so the current length is this part's offset.
				int iOffset_ = (int) m_oFstream.Length;

				byte[] oTextBuff_ = null;
				if ( bText_ && oTextOrSymbolProp_ != null )
				{
					string sText_ = oTextOrSymbolProp_.Value.ToString();
					if ( sText_ == null )
						sText_ = "texto";
					int iTextLen_ = sText_.Length;
					// Text is stored after the anchor point in point-sized blocks. With 12-byte
					// points and a 20-character text, 1+20/12 = 2 blocks are added and the buffer
					// is 24 bytes. The buffer is always at least one byte longer than the text, so
					// a zero byte follows it. The point count only matches what is written when
					// the part has a single point.
					iNumPoints_ +=1 + iTextLen_/LPOINT3D.SizeOf();
					iTextLen_ = LPOINT3D.SizeOf()*(1+iTextLen_/LPOINT3D.SizeOf());
					oTextBuff_ = new byte[ iTextLen_ ];
					ClassHelper.CopyString( sText_, oTextBuff_, 0 );

				}

				// Guardar como un trozo poligonal o de texto (en el caso de 
				// que el flag de éste último estuviese habilitado, y
				// además existiese un campo llamado "Text" ).
				m_oFwriter.Write( bText_ ? 'T' : 'C' );
				m_oFwriter.Write( '=' );
				TIPO_DAT.WriteBinInt32( m_oFwriter, oElement.idFeature, 6 );
				m_oFwriter.Write( (byte) 0 );
				
				// One byte, written as a byte: as an ASCII char a count of 128 or more would turn into
				// '?' (63). The row count must stay within 0..255.
				m_oFwriter.Write( (byte) iNumDataRows_ );
				// This is written as a short, so a part can hold at most 32767 points, text blocks
				// included.
				m_oFwriter.Write( (short) iNumPoints_ );
				m_oFwriter.Write( (int) Math2.Round((oExtent.xLow  - m_oOrgToUOR.x) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
				m_oFwriter.Write( (int) Math2.Round((oExtent.yLow  - m_oOrgToUOR.y) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
				m_oFwriter.Write( (int) Math2.Round((oExtent.zLow  - m_oOrgToUOR.z) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
				m_oFwriter.Write( (int) Math2.Round((oExtent.xHigh - m_oOrgToUOR.x) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
				m_oFwriter.Write( (int) Math2.Round((oExtent.yHigh - m_oOrgToUOR.y) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
				m_oFwriter.Write( (int) Math2.Round((oExtent.zHigh - m_oOrgToUOR.z) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
				if (bText_)
				{
							m_oFwriter.Write( oHeightProp_!=null ? Convert.ToInt32( Convert.ToDouble( oHeightProp_.Value ) * m_dDivToUOR ) : 0 );
					// Alineación del texto mediante la propiedad "Justification".
					// Un texto este definido tambien por una rotacion.

					m_oFwriter.Write( oJustificProp_!=null ? ConvertAlignmentToDigijust( Convert.ToInt32( oJustificProp_.Value ) ) : 0 );
					m_oFwriter.Write( oRotationProp_!=null ? Convert.ToInt32( Convert.ToDouble( oRotationProp_.Value )*100 ) : 0 );
				}
				else
				{
					m_oFwriter.Write( 0 );
					m_oFwriter.Write( 0 );
					m_oFwriter.Write( 0 );
				}

				// Escribir los puntos
				if( bText_)
				{	// Escribir un punto y el texto del mismo
					tPoint3D oPoint_ = oPart.pElmPoints[oPart.StartIndex];
					m_oFwriter.Write( (int) Math2.Round((oPoint_.x - m_oOrgToUOR.x) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
					m_oFwriter.Write( (int) Math2.Round((oPoint_.y - m_oOrgToUOR.y) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
					m_oFwriter.Write( (int) Math2.Round((oPoint_.z - m_oOrgToUOR.z) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
					m_oFwriter.Write( oTextBuff_ );
				}
				else 
				{
					for ( int k=0 ; k < iNumPoints_ ; ++k )
					{
						tPoint3D oPoint_ = oPart.pElmPoints[oPart.StartIndex+k];
						m_oFwriter.Write( (int) Math2.Round((oPoint_.x - m_oOrgToUOR.x) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
						m_oFwriter.Write( (int) Math2.Round((oPoint_.y - m_oOrgToUOR.y) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
						m_oFwriter.Write( (int) Math2.Round((oPoint_.z - m_oOrgToUOR.z) * m_dDivToUOR, s_digi_multiplicador_coordenadar_ ) );
					}
				}

				// Opcional, si está habilitado.
				for ( int k=0 ; k < oDimFields_.Count ; ++k )
				{
					// Each row is key 1, int 0 and the feature id in the 6-byte value. The key-1
					// branch of GetFieldValue reads it back.
					m_oFwriter.Write( (short)1 );
					m_oFwriter.Write( 0 );
					TIPO_DAT.WriteBinInt32( m_oFwriter, (int)oDimFields_[k], 6 );
				}
				
				if ( iTableNo_ != -9999 && iMsLink_ != -9999 )
				{	// Table_No y ms_link
					m_oFwriter.Write( (short)iMsLink_ );
					m_oFwriter.Write( iTableNo_ );
					TIPO_DAT.WriteBinInt32( m_oFwriter, int.MinValue, 6 );
				}

				// Guardar los records añadidos
				m_mElmsIpos.Add( iOffset_ );
				m_iRecordCount++;
			}

			// restaurar
			m_oFstream.Position = (long)iMyPos_;
			
			return iRet_;
		}

		public override int UpdateElement( int index, cElement oElement, cProperty[] oUseProperties )
		{
			// 1- Buscar las partes del elemento en el DIGI (v. GetElementsCount) y eliminarlas: escribir el byte de estado a 0x20.
			// 2- Guardar el elemento al final del fichero DiGi (v. AppendElement).
			// NOTA: Es muy importante que el elemento actualizado tenga el mismo índice que el que ha sido editado, por lo que
			// se debería guardar en la posición en la que se encuentra el elemento a actualizar (en vez de al final) para que 
			// así el elemento actualizado conserve el mismo índice. La mejora de velocidad al editar numerosos registros seguidos
			// es considerable si se hace de este modo. En realidad lo que sucede es que se lía la espacial pues no instancia
			// en el DBD los regs que vienen al final, los que se habrán añadido al final del fichero. O bien se provoca un abort.
			//
			int iFilePos_ = -1;
			// DeleteElement marks the old record, and AppendElement adds the new parts at the end.
			// Every appended entry is then dropped from the index, and the old slot points to the
			// first new offset. The index keeps its size, but parts after the first are only
			// reached by a rescan.
			int iRecords_ = m_iRecordCount;
			int iIdx_, iCnt_;

			// Borrar el elemento en la posición indicada.
			if ( (oUseProperties != null || oElement.pProperties != null) && DeleteElement( index ) )
			{
				// Guaradar partes del elemento a actualizar al final del fichero.
				if ( (iFilePos_=AppendElement( oElement, oUseProperties )) != -1 )
				{
					// Eliminar los registros añadidos
					for ( iIdx_=0, iCnt_=m_iRecordCount-iRecords_ ; iIdx_ < iCnt_ ; ++iIdx_ )
					{
						m_mElmsIpos.RemoveAt( m_mElmsIpos.Count-1 );
						m_iRecordCount--;
					}
						
					// Actualizar el índice al recién insertado
					m_mElmsIpos[ index ] = iFilePos_;
					
					return iFilePos_;
				}
			}

			return -1;
		}

		public override bool DeleteElement( int index )
		{
			if ( m_oFwriter == null )
				return false;
				
			bool bReturn = true;
			long iOffset_ = m_oFstream.Position;
			int iFp_    = (int) m_mElmsIpos[ index ];
			// The record is already deleted.
			if ( iFp_ == -1 )
				return false;
				
			try 
			{
				// Mover el cursor
				m_oFstream.Position = iFp_ + 1; // Sobrescribir el byte de estado
				m_oFwriter.Write( (byte)32 );
				m_mElmsIpos[ index ] = -1;
			}
			catch (Exception) { bReturn = false; }

			m_oFstream.Position = iOffset_;

			return bReturn;
		}
		
		////////////////////////// Private auxiliar functions /////////////////////////
		/// <summary>
		/// Mover el cursor de lectura del fichero a la posición indicada y leer su cabecera.
		/// </summary>
		/// <param name="index">índice de posición</param>
		/// <returns></returns>
		private bool SetCurrentFpos( int index )
		{
			if ( m_oFreader != null ) 
			{
				int iFp_ = (int) m_mElmsIpos[ index ];
				// Deleted entries hold -1 in the offset index and cannot become current.
				if ( iFp_ == -1 )	return false;

				// The header is loaded into the members, then the stream is rewound to the record
				// start. GetElement and GetElementDef both read from that start.
				m_oFstream.Position = iFp_;
				m_oHdrElement     = new TIPO_DAT();
				m_oHdrExtent      = new TIPO_MAX();
				m_oHdrElement.Serialize( m_oFreader );
				m_oHdrExtent.Serialize( m_oFreader );
				m_oFstream.Position = iFp_;

				m_iRecordIndex = index;
				return true;
			}
			return false;
		}
		
		#region Color palette
		public override bool HasColorPalette()
		{
			return mc_iRdrColors != null && mc_iRdrColors.GetLength( 0 ) > 0 && mc_iRdrColors[0] != -1;
		}

		/// <summary>
		/// Retorna la paleta de colores usados por los elementos del recordset DIGI.
		/// </summary>
		/// <returns>El color almacenado en la posición correspondiente</returns>
		public override int[] GetColorPalette()
		{
			if ( !this.HasColorPalette() )
				return null;
			return mc_iRdrColors;
		}
		#endregion

		#region Color & Symbol readers
		private int[] mc_iRdrColors = new int[256];

		// Espera un nombre de fichero con los datos de la paleta de colores DIGI; así
		// los colores de la vista pueden diferir de los de por defecto.
		private bool ReadRdrColorsFile( string sRdrColorsFile )
		{
			string orgFile;
			if ( sRdrColorsFile.Length <= 0 )
			{
				// This tries <name>.pal, then digi.pal in the same directory. Each line is "R G B"
				// separated by single spaces. At most 256 lines are read, and a malformed line
				// throws.
				orgFile = Path.Combine( Path.GetDirectoryName( m_sFileName ), Path.GetFileNameWithoutExtension( m_sFileName ) + ".pal" );
				if ( !File.Exists( orgFile ) )
					orgFile = Path.Combine( Path.GetDirectoryName( m_sFileName ), "digi.pal" );
			}
			else
				orgFile = sRdrColorsFile;

			if ( File.Exists( orgFile ) )
			{
				int i =0;
				System.IO.TextReader tr = new System.IO.StreamReader( orgFile );
				string sLine;
				// A file with fewer lines leaves the remaining entries unchanged. An empty file
				// leaves entry 0 at -1, so loading repeats on the next read.
				while ( (sLine=tr.ReadLine()) != null && i < 256 )
				{
					string[] pData =  sLine.Split( ' ' );
					byte R = Convert.ToByte(pData[0]);
					byte G = Convert.ToByte(pData[1]);
					byte B = Convert.ToByte(pData[2]);
					mc_iRdrColors[i++] = ClassHelper.ToRGB( R, G, B );
				}
				tr.Close();
				tr = null;
				return true;
			}
			else
			{
				// Without a palette file the colours are random, so they differ on every load.
				Random rnd = new Random();
			
				// Paleta de colores fácilmente diferenciables.
				for ( int i=0 ; i < 256 ; ++i )
					mc_iRdrColors[i] = ClassHelper.ToRGB( (byte)(255.0*rnd.NextDouble()), (byte)(255.0*rnd.NextDouble()), (byte)(255.0*rnd.NextDouble()) );
			}
			return false;
		}
		
		private struct _T_RdrSymbol
		{
			public int Code;
			public byte Type;
			public byte Color;
			public byte Style;
			public byte Width;
			public byte ixFont;
			public byte ixSymbol;

            public void Initialize()
            {
                Code = 0;
                Type = Color = Style = Width = ixFont = ixSymbol = 0;
            }
		}

		// Espera un nombre de fichero con los datos de los símbolos DIGI; así
		// los colores de la vista pueden diferir de los de por defecto.
		private Hashtable m_mRdrSymbols = null;
		private bool ReadRdrSymbolFile( string sRdrSymbolFile )
		{
			m_mRdrSymbols = new Hashtable();
			string orgFile;
			if ( sRdrSymbolFile.Length <= 0 )
			{
				// This tries <name>.tab, then digi.tab. Fields are separated by single spaces or
				// quotes. Doubled separators give empty fields, the conversion fails and the line
				// is dropped. For a duplicate code, the first entry wins.
				orgFile = Path.Combine( Path.GetDirectoryName( m_sFileName ), Path.GetFileNameWithoutExtension( m_sFileName ) + ".tab" );
				if ( !File.Exists( orgFile ) )
					orgFile = Path.Combine( Path.GetDirectoryName( m_sFileName ), "digi.tab" );
			}
			else
				orgFile = sRdrSymbolFile;

			if ( File.Exists( orgFile ) )
			{
				System.IO.TextReader tr = new System.IO.StreamReader( orgFile );
				string sLine;
				while ( (sLine=tr.ReadLine()) != null )
				{
					try
					{
						// Ignorar líneas cortas y comentarios
						if ( sLine.Length <= 2 || ( sLine[0] == '/' && sLine[1] == '/' ) )
							continue;
						string[] pData =  sLine.Split( new char[]{ ' ', '"' } );
						_T_RdrSymbol sSym = new _T_RdrSymbol();
						sSym.Code     = Convert.ToInt32(pData[0]);
						if ( m_mRdrSymbols.ContainsKey( sSym.Code ) )
							continue; // duplicados
						sSym.Type     = (byte)Convert.ToInt32(pData[1]);
						sSym.Color    = (byte)Convert.ToInt32(pData[2]);
						sSym.Style    = (byte)Convert.ToInt32(pData[3]);
						sSym.Width    = (byte)Convert.ToInt32(pData[4]);
						sSym.ixFont   = (byte)Convert.ToInt32(pData[5]);
						sSym.ixSymbol = (byte)Convert.ToInt32(pData[6]);
						m_mRdrSymbols.Add( sSym.Code, sSym ); // Ignore flags..
					}
					catch ( Exception ) {}
				}
				tr.Close();
				tr = null;
				return true;
			}
			return false;
		}
		private static int ms_iFalseBkColor = ClassHelper.ToRGB( 251, 251, 251 );
		#endregion

		#region util functions
		/// <summary>
		/// Modifica el parámetro dOrgToUOR, el offset, según el valor en UORs que tenga la coordenada
		/// pasada como parámetro y la división de precisión. Garantiza que la conversión de UORs a coordenadas 
		/// no desborde un entero de 32 bits.
		/// </summary>
		private static double FixCoordinateLimitINT32( double value, double dDivToUOR, double dOrgToUOR )
		{
			double LIMITE_INT32 = Convert.ToDouble( Int32.MaxValue ); 
			// The origin is shifted up in whole steps until the scaled offset fits. With divisor
			// 1000, value 4,500,000 and origin 0, the scaled value 4.5e9 exceeds Int32.MaxValue.
			// The origin becomes 4,000,000, and the remaining 500,000 scales to 5e8, which fits.
			// The loop only runs while the scaled value is above Int32.MaxValue.
			while ( dDivToUOR * (value - dOrgToUOR) > LIMITE_INT32 )
			{
				double offset;
				if ( value >= 5000000.0 )	  offset = 5000000;
				else if ( value >= 4000000.0 ) offset = 4000000;
				else if ( value >= 3000000.0 ) offset = 3000000;
				else if ( value >= 2000000.0 ) offset = 2000000;
				else offset = 1000000;
				dOrgToUOR += offset;
				value     -= offset;
			}
			return dOrgToUOR;
		}

		private static int ConvertDigijustToAlignment( int eJustification )
		{
			// This mapping must stay the inverse of ConvertAlignmentToDigijust. Unknown codes map
			// to CC, which maps back to 8.
			switch ( eJustification )
			{
				case 2: return (int) eAlignmentTypes.LB;
				case 1: return (int) eAlignmentTypes.LC;
				case 0: return (int) eAlignmentTypes.LT;
				case 3: return (int) eAlignmentTypes.CB;
				case 8: return (int) eAlignmentTypes.CC;
				case 7: return (int) eAlignmentTypes.CT;
				case 4: return (int) eAlignmentTypes.BL;
				case 5: return (int) eAlignmentTypes.BC;
				case 6: return (int) eAlignmentTypes.BT;
				default: return (int) eAlignmentTypes.CC;
			}
		}

		// Conversión de centrados horizontales (pag.126) a nuestros centrados (pag.127).
		private static int ConvertAlignmentToDigijust( eAlignmentTypes eAlignmentType  )
		{
			switch ( eAlignmentType )
			{
				case eAlignmentTypes.LB: return 2;
				case eAlignmentTypes.LC: return 1;
				case eAlignmentTypes.LT: return 0;
				case eAlignmentTypes.CB: return 3;
				case eAlignmentTypes.CC: return 8;
				case eAlignmentTypes.CT: return 7;
				case eAlignmentTypes.BL: return 4;
				case eAlignmentTypes.BC: return 5;
				case eAlignmentTypes.BT: return 6;
				default: return 8; 
			}
		}
		/// <summary>
		/// This overload takes integer values read from properties.
		/// </summary>
		private static int ConvertAlignmentToDigijust( int eAlignmentType )
		{
			return ConvertAlignmentToDigijust( (eAlignmentTypes)eAlignmentType );

		}
		#endregion
	} // End of CLASS
} // End of NAMESPACE
