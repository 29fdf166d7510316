using System;
using System.IO;
using System.Data;
using System.Text;
using System.Threading;
using System.Collections;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Runtime.InteropServices;
using LORVETEC.Data;
using LORVETEC.Graphics.Win32;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Summary description for cDbfFileIO.
	/// </summary>
	public class cDbfFileIO : IDisposable
	{
	
		#region Declare locals
		protected string m_sFileName=String.Empty;
		protected cFieldsDef m_oFields=new cFieldsDef();
		
		protected static char[] ms_pNullerBuffer=new char[]{' ','\0','\n'};

		protected FileStream m_oFstream=null;
		protected BinaryReader m_oFreader=null;
		protected BinaryWriter m_oFwriter=null;

		private FileStream m_oFstream_DBT=null;
		private BinaryReader m_oFreader_DBT=null;
		private BinaryWriter m_oFwriter_DBT=null;

		private int m_oFbksize_DBT=0;

		protected int 	m_iRecordCount;
		protected int 	m_iRecordIndex;
		protected int 	m_iRecordLength;
		protected int 	m_iHeaderLength;

		protected bool	m_bCurrentRecordModified;
		protected bool	m_bNoHeader;
		protected bool 	m_bUpdated;
		
		protected int[] m_pFieldsOffset;
		protected byte[] m_pRecordBuffer;
		protected byte[] m_pHeaderBuffer;

		internal struct _tDBFCodePage
		{
			public _tDBFCodePage(int iID,byte iBH)
			{
				ID=iID;
				BH=iBH;
			}
			public int ID;
			public byte BH;
		}
		/// <summary>
		/// Pairs a Windows code page with the marker byte stored at offset 29 of the DBF header.
		/// The final 0/0x00 entry maps an unset marker to 0.
		/// </summary>
		internal static _tDBFCodePage[] ms_tCodePages=new _tDBFCodePage[]
		{
			new _tDBFCodePage(437,0x01),
			new _tDBFCodePage(850,0x02),
			new _tDBFCodePage(1252,0x03),
			new _tDBFCodePage(10000,0x04),
			//-----------------------------------------
			new _tDBFCodePage(852,0x64),
			new _tDBFCodePage(866,0x65),
			new _tDBFCodePage(865,0x66),
			new _tDBFCodePage(861,0x67),
			new _tDBFCodePage(895,0x68),
			new _tDBFCodePage(620,0x69),
			new _tDBFCodePage(737,0x6A),
			new _tDBFCodePage(857,0x6B),
			new _tDBFCodePage(863,0x6C),
			new _tDBFCodePage(10007,0x96),
			new _tDBFCodePage(10029,0x97),
			new _tDBFCodePage(10006,0x98),
			//-----------------------------------------
			new _tDBFCodePage(1250,0xC8),
			new _tDBFCodePage(1251,0xC9),
			new _tDBFCodePage(1253,0xCB),
			new _tDBFCodePage(1254,0xCA),
			new _tDBFCodePage(1257,0xCC),
			//-----------------------------------------
			new _tDBFCodePage(0,0x00)
		};
		#endregion

		#region Constructor
		public cDbfFileIO()
		{
			InitHeader();
		}
		
		/// <summary>
		/// The finalizer closes the file, and closing can still write the header and record count.
		/// </summary>
		~cDbfFileIO()
		{
			Dispose();
		}

		public void Dispose()
		{
			if(IsOpen())
				Close();
		}
		
		#endregion

		#region ... internal helpers
		
		private void InitHeader()
		{
			m_iRecordIndex=m_iRecordCount=m_iRecordLength=m_iHeaderLength=-1;

			m_bCurrentRecordModified=m_bNoHeader=m_bUpdated=false;

			m_pFieldsOffset=null;
			m_pRecordBuffer=null;
			m_pHeaderBuffer=null;
		}

		private bool InitDbtConnection(string sSourceName,bool bReadOnly)
		{
			if(m_oFstream_DBT!=null)
				return true;

			string sdbt=Path.ChangeExtension(sSourceName,"dbt");
			if(File.Exists(sdbt))
			{
				m_oFstream_DBT=new FileStream(sdbt,FileMode.Open,
					(bReadOnly ? FileAccess.Read : FileAccess.ReadWrite));
				m_oFreader_DBT=new BinaryReader(m_oFstream_DBT);
				if(!bReadOnly)	m_oFwriter_DBT =new BinaryWriter(m_oFstream_DBT);
				// Block size is a big-endian 16-bit value at offset 6 of the DBT header. Every
				// block pointer is multiplied by it.
				m_oFstream_DBT.Position=6;
				m_oFbksize_DBT=ReadDbtInt16();
				m_oFstream_DBT.Position=0;
				return true;
			}

			return false;
		}
		
		private void CreateDbtConnection(string sSourceName)
		{
			if(!InitDbtConnection(sSourceName,false))
			{
				string sdbt=Path.ChangeExtension(sSourceName,"dbt");
				m_oFstream_DBT=new FileStream(sdbt,FileMode.Create,FileAccess.ReadWrite);
				m_oFreader_DBT =new BinaryReader(m_oFstream_DBT);
				m_oFwriter_DBT =new BinaryWriter(m_oFstream_DBT);
				//-----------------------
				byte[] pData=new byte[512];
				m_oFwriter_DBT.Write(pData);
				m_oFwriter_DBT.Flush();
				//-----------------------
				m_oFstream_DBT.Position=0;	//posicion 0: indice de siguiente bloque
				// DBT header integers are big-endian. The next free block starts at 8 because,
				// with 64-byte blocks, blocks 0..7 are the 512-byte header written above.
				WriteDbtInt32(8);			//(8 es el primer bloque valido ya que los 
				//					anteriores contienen la cabecera dbt)
				m_oFstream_DBT.Position+=2; //posicion 4..5: no usado
				WriteDbtInt16(64);			//longitud de un bloque
				m_oFbksize_DBT=64;
				m_oFwriter_DBT.Flush();
				m_oFstream_DBT.Position=0;
			}
		}
		/// <summary>
		/// Reverses the byte order to convert between the big-endian DBT header and native ints. On
		/// a little-endian machine, 8 becomes bytes 00 00 00 08 on disk.
		/// </summary>
		internal static int SwapDbtInt32(int ival)
		{
			byte[] iVarBytes=BitConverter.GetBytes(ival);

			byte btmp=iVarBytes[0];
			iVarBytes[0]=iVarBytes[3];
			iVarBytes[3]=btmp;

			btmp=iVarBytes[1];
			iVarBytes[1]=iVarBytes[2];
			iVarBytes[2]=btmp;

			return BitConverter.ToInt32(iVarBytes,0);
		}

		internal static short SwapDbtInt16(short sval)
		{
			byte[] iVarBytes=BitConverter.GetBytes(sval);

			byte btmp=iVarBytes[0];
			iVarBytes[0]=iVarBytes[1];
			iVarBytes[1]=btmp;

			return BitConverter.ToInt16(iVarBytes,0);
		}

		private int ReadDbtInt32()
		{
			if(m_oFstream_DBT!=null)
			{
				byte[] iVarBytes=m_oFreader_DBT.ReadBytes(4);

				byte btmp=iVarBytes[0];
				iVarBytes[0]=iVarBytes[3];
				iVarBytes[3]=btmp;

				btmp=iVarBytes[1];
				iVarBytes[1]=iVarBytes[2];
				iVarBytes[2]=btmp;

				return BitConverter.ToInt32(iVarBytes,0);
			}
			return -1;
		}

		private void WriteDbtInt32(int ival)
		{
			if(m_oFwriter_DBT!=null)
			{
				byte[] iVarBytes=BitConverter.GetBytes(ival);

				byte btmp=iVarBytes[0];
				iVarBytes[0]=iVarBytes[3];
				iVarBytes[3]=btmp;

				btmp=iVarBytes[1];
				iVarBytes[1]=iVarBytes[2];
				iVarBytes[2]=btmp;

				m_oFwriter_DBT.Write(iVarBytes);
			}
		}

		private short ReadDbtInt16()
		{
			if(m_oFstream_DBT!=null)
			{
				byte[] iVarBytes=m_oFreader_DBT.ReadBytes(2);

				byte btmp=iVarBytes[0];
				iVarBytes[0]=iVarBytes[1];
				iVarBytes[1]=btmp;

				return BitConverter.ToInt16(iVarBytes,0);
			}
			return -1;
		}

		private void WriteDbtInt16(short sval)
		{
			if(m_oFwriter_DBT!=null)
			{
				byte[] iVarBytes=BitConverter.GetBytes(sval);

				byte btmp=iVarBytes[0];
				iVarBytes[0]=iVarBytes[1];
				iVarBytes[1]=btmp;

				m_oFwriter_DBT.Write(iVarBytes);
			}
		}

		private bool SeekDbtBlock(int idbtip)
		{
			// Pointers are block numbers, not byte offsets: block 8 with 64-byte blocks is offset
			// 512. At least 8 bytes must remain past it for the type and length words read next.
			long lpos=(long)idbtip*m_oFbksize_DBT;
			if(lpos<0 || lpos>m_oFstream_DBT.Length-8)
				return false;
			m_oFstream_DBT.Position=lpos;
			return true;
		}

		private bool IsDbtLengthAvailable(int iBytes,int iElementSize)
		{
			// The length must be non-negative, a whole number of elements, and no longer than what
			// remains in the DBT after the block header.
			return iBytes>=0 && iBytes%iElementSize==0 &&
				iBytes<=m_oFstream_DBT.Length-m_oFstream_DBT.Position;
		}
		#endregion
		
		#region Open and Close file routines
		public string SourceName
		{
			get { return m_sFileName;}
		}

		public virtual bool Open(string sSourceName,bool bReadOnly)
		{//Abre un fichero
			// One table per instance: Close must be called before opening another.
			if(m_oFstream!=null)
				throw new Exception("Ya existe un fichero DBF abierto. Ciérrelo antes de abrir otro.");

			try
			{
				m_oFstream=new FileStream(sSourceName,FileMode.Open,(bReadOnly ? FileAccess.Read : FileAccess.ReadWrite));
				m_oFreader=new BinaryReader(m_oFstream);
				if(!bReadOnly)	m_oFwriter =new BinaryWriter(m_oFstream);
				
				m_sFileName=sSourceName;
			
				// The DBT is opened only if a file with the same name and a .dbt extension exists.
				// Without it, array fields read as their defaults.
				InitDbtConnection(sSourceName,bReadOnly);
				// InitHeader leaves the record index at -1, so no record is loaded until a Move
				// call.
				InitHeader();
			}
			catch(Exception e)
			{
				if(m_oFstream!=null)
				{
					m_oFstream.Close();
					m_oFstream=null;
				}
				m_oFreader=null;
				m_oFwriter=null;

				throw new Exception(String.Format("No ha sido posible abrir el fichero DBF ({0})\nError={1}",sSourceName,e.Message));
			}
			 
			if(m_oFstream!=null)
			{
				// GetTableDef reads the header from the current stream position, which is 0
				// straight after opening.
				GetTableDef();
				return true;
			}
			return false;
		}
		
		public virtual bool Create(string sSourceName)
		{//Crea un fichero
			if(m_oFstream!=null)
				throw new Exception("Ya existe un fichero DBF abierto. Ciérrelo antes de crear otro.");

			try
			{
				m_oFstream=new FileStream(sSourceName,FileMode.Create,FileAccess.ReadWrite);
				m_oFreader=new BinaryReader(m_oFstream);
				m_oFwriter =new BinaryWriter(m_oFstream);

				m_sFileName=sSourceName;

				m_iRecordCount=0;
				// A new table's record holds only the deletion flag byte. Its header is the
				// 32-byte prefix plus the 0x0D terminator, and AddField grows both.
				m_iRecordLength=1;			// 1
				m_iHeaderLength=33;
				m_bNoHeader=true;
				//-----------borrar dbt asociado-------
				string sdbt=Path.ChangeExtension(sSourceName,"dbt");
				if(File.Exists(sdbt))
					File.Delete(sdbt);

			}
			catch(Exception e)
			{
				if(m_oFstream!=null)
				{
					m_oFstream.Close();
					m_oFstream=null;
				}
				m_oFreader=null;
				m_oFwriter=null;

				throw new Exception(String.Format("No ha sido posible crear el fichero DBF ({0})\nError={1}",sSourceName,e.Message));
			}

			return (m_oFstream!=null);
		}
		
		public virtual void Close()
		{//Cierra el fichero
			if(!IsOpen())
				return;

			// A table with no records still gets its header written on close, and a pending record
			// count is rewritten.
			if(m_bNoHeader)	WriteHeader(false);
			if(m_bUpdated)	WriteRecordHeader();
			//-------------------
			if(m_oFreader!=null)	{ m_oFreader.Close();m_oFreader=null; }
			if(m_oFwriter!=null)	{ m_oFwriter.Close();m_oFwriter=null; }
			if(m_oFstream!=null)	{ m_oFstream.Close();m_oFstream=null; }

			m_pRecordBuffer=null;
			m_sFileName=String.Empty;
			// Clearing the fields makes the next Open reread them from the header. GetTableDef
			// returns the cached list while it is non-empty.
			m_oFields.Clear();
			//-------------------
			if(m_oFreader_DBT!=null)	{ m_oFreader_DBT.Close();m_oFreader_DBT=null; }
			if(m_oFwriter_DBT!=null)	{ m_oFwriter_DBT.Close();m_oFwriter_DBT=null; }
			if(m_oFstream_DBT!=null)	{ m_oFstream_DBT.Close();m_oFstream_DBT=null; }
			m_oFbksize_DBT=0;

			InitHeader();
		}
	
		public virtual bool IsOpen()
		{
			return (m_oFstream!=null && m_oFstream.CanRead && m_oFstream.SafeFileHandle!=null);
		}
		#endregion

		#region Obtener información
		/// <summary>
		/// Obtiene la ruta completa del  fichero DBF abierto actualmente.
		/// </summary>
		/// <returns></returns>
		public virtual string GetSourceName()
		{
			return m_sFileName;
		}
		
		/// <summary>
		/// Obtiene el nombre de la tabla DBF sin extensión ni ruta.
		/// </summary>
		/// <returns></returns>
		public virtual string GetTableName()
		{
			return Path.GetFileNameWithoutExtension(m_sFileName);
		}

		private string GetShortTableName()
		{//Si el nombre de la tabla tiene más de 8 caracteres, devuelve el atajo de Windows
			// Falls back to the long name when no short name is returned.
			string sShortName=Win32.Win32.GetShortPathName2(m_sFileName);
			if(sShortName==null ||  sShortName.Length<=0)
				sShortName=m_sFileName;
			return Path.GetFileNameWithoutExtension(sShortName);
		}

		/// <summary>
		/// Obtiene la estructura de la tabla DBF abierta actualmente.
		/// </summary>
		/// <returns></returns>
		public virtual cFieldsDef GetTableDef()
		{
			if(m_oFields!=null && m_oFields.Count>0)
				return m_oFields;

			byte[] pData=m_oFreader.ReadBytes(32);
			// Header bytes 4..7 hold the record count little-endian, 8..9 the header length and
			// 10..11 the record length.
			m_iRecordCount=pData[4]+(pData[5]*256)+(pData[6]*256*256)+(pData[7]*256*256*256);
			m_iHeaderLength=pData[8]+(pData[9]*256);
			m_iRecordLength=pData[10]+(pData[11]*256);

			// The header is 32 bytes, then one 32-byte descriptor per field, then a 0x0D
			// terminator. With 3 fields, a header length of 129 gives (129-32)/32 = 3.
			int ifields=(m_iHeaderLength-32)/32;

			if(m_pRecordBuffer==null)
			{	
				m_pRecordBuffer=new byte[m_iRecordLength];
				m_pRecordBuffer[0]=0x20;
			}

			m_oFstream.Seek(32,SeekOrigin.Begin);
			m_pHeaderBuffer=pData=m_oFreader.ReadBytes(Math.Max(m_iHeaderLength-32,0));
			ifields=Math.Max(0,Math.Min(ifields,pData.Length/32));
			m_pFieldsOffset=new int[ifields];

			for(int i=0;i<ifields;i++)
			{
				int iPos=i*32;
                cFieldDef oField = new cFieldDef();
                oField.Name = ClassHelper.ToString(pData, iPos);
				
				if(oField.Name.Length<=0 || oField.Name[0]=='\x0D')
					break;

				// For N, F, M and B, byte 16 is the width and byte 17 the decimals. Other types
				// use both bytes as a 16-bit width, so a C field of 300 is stored as 44, 1.
				if(pData[iPos+11]=='N' || pData[iPos+11]=='F' || pData[iPos+11]=='M' || pData[iPos+11]=='B')
				{
					oField.Width	=pData[iPos+16];
					oField.Decimals=pData[iPos+17];
				}
				else
				{
					oField.Width	=pData[iPos+16]+(pData[iPos+17]*256);
					oField.Decimals=0;
				}

				switch((char)pData[iPos+11])
				{
					case 'D':
					case 'F':
					case 'N':
						// Numeric columns with no decimals and a width under 12 are read as int.
						// Wider ones, or ones with decimals, are read as double.
						oField.Type=(oField.Decimals==0 && oField.Width<12 ? ePropertyTypes.ptInt : ePropertyTypes.ptDouble);
						break;

					case 'L':
						oField.Type=ePropertyTypes.ptBool;
						break;

					case 'C':
						oField.Type=ePropertyTypes.ptString;
						break;

					case 'M':
					case 'B':
						// For array fields the decimals byte gives the element type, matching what
						// AddField writes: 1 is int, 2 is double, and anything else is string.
						if(oField.Decimals==1)		oField.Type=ePropertyTypes.ptIntArray;
						else if(oField.Decimals==2)	oField.Type=ePropertyTypes.ptDoubleArray;
						else						oField.Type=ePropertyTypes.ptStringArray;						
						break;
				}

				// The first field starts at offset 1 because byte 0 of every record is the
				// deletion flag (0x20 live, 0x2A deleted).
				if(i==0)	m_pFieldsOffset[i]=1;
				else		m_pFieldsOffset[i]=m_pFieldsOffset[i-1]+m_oFields[i-1].Width;

				// A descriptor that would run past the record length ends the field list, as does
				// the 0x0D terminator checked above.
				if(m_pFieldsOffset[i]+oField.Width>m_pRecordBuffer.Length)
					break;
				
				m_oFields.Add(oField);
			}
			return m_oFields;
		}

		/// <summary>
		/// Obtiene del número de registros contenidos en el fichero DBF abierto actualmente.
		/// </summary>
		/// <returns></returns>
		public virtual int GetRecordCount()
		{
			return m_iRecordCount;
		}

		public virtual int GetFieldIndex(string name)
		{
			return m_oFields.Index(name);
		}

		/// <summary>
		/// Obtiene el valor de un campo
		/// </summary>
		/// <param name="index">Índice del campo.</param>
		/// <returns></returns>
		public virtual object GetFieldValue(int index)
		{
			cFieldDef oFdef=m_oFields[index];
			object retVal=null;

			// Array fields come from the DBT. For other types GetFieldValueDBT returns null, and
			// the value is parsed from the record text.
			if(m_oFstream_DBT!=null)
			{//obtiene información en el fichero DBT
				retVal=GetFieldValueDBT(index,oFdef.Type);
				if(retVal!=null)
					return retVal;
			}

			string val=ClassHelper.ToString(m_pRecordBuffer,m_pFieldsOffset[index],m_oFields[index].Width) ;
			// Spaces, NULs and LFs are trimmed from both ends, so NUL-filled fields written for
			// null values read as empty.
			val=val.Trim(ms_pNullerBuffer);

			try
			{
                ePropertyTypes t = oFdef.Type;
                
                if (t == ePropertyTypes.ptInt)
					retVal=(val.Length>0 && val[0]!='*' ? Convert.ToInt32(val) : 0);
				else if(t == ePropertyTypes.ptDouble)
					retVal=(val.Length>0 && val[0]!='*' ? Convert.ToDouble(val,ClassHelper.EngCultureInfo) : Convert.ToDouble(0));
				else if(t == ePropertyTypes.ptString || t == ePropertyTypes.ptStringArray)
					retVal=(val!=null ? val : String.Empty);
				else if(t == ePropertyTypes.ptBool)
					retVal=(val.Length>0 && val[0]=='T');
				else
					retVal=(val!=null ? val : String.Empty);
			}
			catch
			{
                // A parse failure returns a sentinel (-9999, -9999.0, "ERROR" or false) instead of
                // throwing.
                ePropertyTypes t = oFdef.Type;
                
                if (t == ePropertyTypes.ptInt)
					retVal=-9999;
				else if(t == ePropertyTypes.ptDouble)
					retVal=-9999.0;
				else if(t == ePropertyTypes.ptString || t == ePropertyTypes.ptStringArray)
					retVal="ERROR";
				else if(t == ePropertyTypes.ptBool)
					retVal=false;
				else
					retVal="ERROR";
			}
			return retVal;
		}
		
		private object GetFieldValueDBT(int index,ePropertyTypes eFieldType)
		{
			// A field's four record bytes hold the DBT block pointer. When all four are zero no
			// value was stored, and the defaults below are returned.
			bool bExitsDbtIp=(m_pFieldsOffset[index]+4<=m_pRecordBuffer.Length) &&
				((m_pRecordBuffer[m_pFieldsOffset[index]]+m_pRecordBuffer[m_pFieldsOffset[index]+1]+
				m_pRecordBuffer[m_pFieldsOffset[index]+2]+m_pRecordBuffer[m_pFieldsOffset[index]+3])!=0);

			switch(eFieldType)
			{
				case ePropertyTypes.ptIntArray:
				{
					if(bExitsDbtIp)
					{
						int idbtip=BitConverter.ToInt32(m_pRecordBuffer,m_pFieldsOffset[index]);
						
						if(SeekDbtBlock(idbtip))
						{
							int itype=ReadDbtInt32();
							// The stored length includes the 8-byte block header, so 8 is
							// subtracted to get the data size.
							int iRecords=ReadDbtInt32()-8;
					
							// 0x63 is the type word this class writes in front of every array
							// block. A block with any other type is not read as an array.
							if(itype==0x63 && IsDbtLengthAvailable(iRecords,4))
							{
								int[] ipArray=new int[iRecords/4];
								ClassHelper.Copy(m_oFreader_DBT.ReadBytes(iRecords),0,ipArray,0,iRecords);
								return ipArray;
							}
						}
					}
					return new int[1];
				}

				case ePropertyTypes.ptDoubleArray:
				{
					if(bExitsDbtIp)
					{
						int idbtip=BitConverter.ToInt32(m_pRecordBuffer,m_pFieldsOffset[index]);
						
						if(SeekDbtBlock(idbtip))
						{
							int itype=ReadDbtInt32();
							int iRecords=ReadDbtInt32()-8;

							if(itype==0x63 && IsDbtLengthAvailable(iRecords,8))
							{
								double[] ipArray=new double[iRecords/8];
								ClassHelper.Copy(m_oFreader_DBT.ReadBytes(iRecords),0,ipArray,0,iRecords);
								return ipArray;
							}
						}
					}
					return new double[1];
				}

				case ePropertyTypes.ptStringArray:
				{
					if(bExitsDbtIp)
					{
						int idbtip=BitConverter.ToInt32(m_pRecordBuffer,m_pFieldsOffset[index]);
						
						if(!SeekDbtBlock(idbtip))
							return new string[]{String.Empty};

						int itype=ReadDbtInt32();
						int iRecordsBytes=ReadDbtInt32()-8;

						string sRecords=(iRecordsBytes>0 && IsDbtLengthAvailable(iRecordsBytes,1) ? ClassHelper.ToString(m_oFreader_DBT.ReadBytes(iRecordsBytes)) : String.Empty);
						
						if(itype==0x63 && sRecords!=null && sRecords.Length>0)
						{//string[] fields are stored as LF separated strings
							// Empty entries are dropped, so the LF written after the last string
							// adds no extra element.
							string[] pNames=sRecords.Split(new Char[]{'\n'});
							if(pNames!=null && pNames.GetLength(0)>0)
							{
								ArrayList pIpArray=new ArrayList();
								for(int i=0,icount=pNames.GetLength(0);i<icount;i++)
									if(pNames[i]!=null && pNames[i].Length>0)
										pIpArray.Add(pNames[i]);

								return (string[])pIpArray.ToArray(typeof(string));
							}
						}
						
						return new string[]{sRecords};
					}
					return new string[]{String.Empty};
				}
			}

			return null;
		}

		/// <summary>
		/// Establece el valor de un campo.
		/// </summary>
		/// <param name="index">Índice del campo</param>
		/// <param name="oValue">Valor para el campo.</param>
		public virtual void SetFieldValue(int index, object oValue)
		{
			if(index<0)
				return;

			int i;
			byte[] pData;
			cFieldDef oFdef= m_oFields[index];

			m_bCurrentRecordModified=m_bUpdated=true;
			// A null value fills numeric fields with '0', logical fields with '?', and all others
			// with zero bytes. For array fields this zeroes the block pointer.
			if(oValue==null)
			{
                ePropertyTypes type = oFdef.Type;

                if (type == ePropertyTypes.ptInt || type == ePropertyTypes.ptDouble)
                    ClassHelper.Memset(m_pRecordBuffer, m_pFieldsOffset[index], oFdef.Width, (byte)'0');
                else if (type == ePropertyTypes.ptString)
                    ClassHelper.Memset(m_pRecordBuffer, m_pFieldsOffset[index], oFdef.Width, (byte)0);
                else if (type == ePropertyTypes.ptBool)
                    ClassHelper.Memset(m_pRecordBuffer, m_pFieldsOffset[index], oFdef.Width, (byte)'?');
                else if (type == ePropertyTypes.ptIntArray || type == ePropertyTypes.ptDoubleArray || type == ePropertyTypes.ptStringArray)
                    ClassHelper.Memset(m_pRecordBuffer, m_pFieldsOffset[index], oFdef.Width, (byte)0);
                else
                    ClassHelper.Memset(m_pRecordBuffer, m_pFieldsOffset[index], oFdef.Width, (byte)0);

                return;
			}
			//-------------------
			ClassHelper.Memset(m_pRecordBuffer,m_pFieldsOffset[index],oFdef.Width,0x20);
            switch (oFdef.Type)
            {
                case ePropertyTypes.ptInt:
                {
					// Values are right-aligned to the field width: 42 in a width-11 field becomes
					// nine spaces followed by "42".
					string sformat="{0,"+oFdef.Width.ToString()+"}";
					string sval=String.Format(sformat,Convert.ToInt32(oValue).ToString());
					ClassHelper.CopyString(sval,m_pRecordBuffer,m_pFieldsOffset[index],oFdef.Width);
					break;
				}

                case ePropertyTypes.ptDouble:
                {
					// Width 20 with 4 decimals gives "{0,20:##0.0000}", so 3.5 is written as
					// "3.5000" right-aligned in 20 characters.
					string sformat="{0,"+oFdef.Width.ToString()+":##0.";
					for(i=0;i<oFdef.Decimals;i++)
						sformat+="0";
					sformat+="}";

					string sval=String.Format(sformat,Convert.ToDouble(oValue));
					// Cultures with a decimal comma would produce "3,5000", but the stored number
					// needs a point.
					sval=sval.Replace(",",".");
					ClassHelper.CopyString(sval,m_pRecordBuffer,m_pFieldsOffset[index],oFdef.Width);
					break;
				}
                
                case ePropertyTypes.ptBool:
                {
					char chval=(Convert.ToBoolean(oValue)? 'T' : 'F');
					m_pRecordBuffer[m_pFieldsOffset[index]]=(byte)chval;
					// A width-1 field (the dBase norm) has no room for the terminator.
					if(oFdef.Width>1) m_pRecordBuffer[m_pFieldsOffset[index]+1]=0x00;
					break;
				}
				
				case ePropertyTypes.ptIntArray:
				case ePropertyTypes.ptDoubleArray:
				{
					if(m_oFstream_DBT!=null && 
						ClassHelper.IsDerivedOfType(oValue,typeof(System.Array)) && 
						((Array)oValue).GetLength(0)>0)
					{
						Array pArray=(Array)oValue;
						m_oFstream_DBT.Position=0;
						// The field pointer is the DBT's next free block, read from offset 0 of
						// the DBT header. It is stored in the record in native byte order, while
						// DBT header numbers are big-endian.
						int idbtip=ReadDbtInt32();
						byte[] pdbtip=BitConverter.GetBytes(idbtip);
						for(i=0;i<4;i++) m_pRecordBuffer[m_pFieldsOffset[index]+i]=pdbtip[i];

						// Element size comes from the type of the first element: 4 for int, 8 for
						// double.
						int ilength=(pArray.GetLength(0)*Marshal.SizeOf(pArray.GetValue(0).GetType()));
                        
                        int iLengthTotal = ilength + 8;
                        // A block holds the 8-byte block header plus the data, rounded up to whole
                        // blocks. With 64-byte blocks, 20 ints are 80 bytes, 88 with the header,
                        // giving 1+88/64 = 2 blocks (128 bytes). A total of exactly 128 still
                        // gives 1+128/64 = 3 blocks.
                        int iNumberOfBlocks=(iLengthTotal>m_oFbksize_DBT ? 1 + (iLengthTotal / m_oFbksize_DBT) : 1);
						int iLengthTotalRounded=m_oFbksize_DBT*iNumberOfBlocks;
						pData=ClassHelper.ToBytes(pArray,0,ilength);
						pData=(byte[])ClassHelper.Realloc(pData,ilength+8,true);
						pData=(byte[])ClassHelper.Realloc(pData,iLengthTotalRounded);
						//----------
                        byte[] pSizeInfo=BitConverter.GetBytes(SwapDbtInt32(0x63));
						// The block header is type 0x63 followed by the length including these 8
						// bytes, both big-endian.
						for(i=0;i<4;i++) pData[i]=pSizeInfo[i];

                        pSizeInfo = BitConverter.GetBytes(SwapDbtInt32(ilength + 8));
						for(i=0;i<4;i++) pData[i+4]=pSizeInfo[i];

						m_oFstream_DBT.Position=idbtip*m_oFbksize_DBT;
						m_oFwriter_DBT.Write(pData);
						
						m_oFstream_DBT.Position=0;
						// Advance the next-free-block counter past the blocks just written. Every
						// write takes fresh blocks at the end; blocks the field pointed at before
						// are not reused.
						WriteDbtInt32(idbtip+iNumberOfBlocks);
						m_oFwriter_DBT.Flush();
					}
					else ClassHelper.Memset(m_pRecordBuffer,m_pFieldsOffset[index],oFdef.Width,(byte)0);
					break;
				}
				
				case ePropertyTypes.ptStringArray:
				{
					if(m_oFstream_DBT!=null && 
						ClassHelper.IsDerivedOfType(oValue,typeof(System.Array)) && 
						((Array)oValue).GetLength(0)>0)
					{
						Array pArray=(Array)oValue;
						m_oFstream_DBT.Position=0;
						int idbtip=ReadDbtInt32();

						int iLengthTotal=0;
						int iLengthTotalRounded=0;
						int iNumberOfBlocks=0;
						int ioffset=0;
						byte[] pdbtip=BitConverter.GetBytes(idbtip);
						for(i=0;i<4;i++) m_pRecordBuffer[m_pFieldsOffset[index]+i]=pdbtip[i];

                        // Each string takes its length plus one LF separator. For {"ab","cde"}
                        // that is 3 + 4 = 7 bytes, 15 with the block header, which fits in one
                        // 64-byte block.
                        for (i = 0; i < pArray.GetLength(0); i++)
							iLengthTotal+=(((string)pArray.GetValue(i)).Length+1);
                        
                        iLengthTotal += 8;

						iNumberOfBlocks=(iLengthTotal>m_oFbksize_DBT ? 1 + (iLengthTotal / m_oFbksize_DBT) : 1);
						iLengthTotalRounded=m_oFbksize_DBT*iNumberOfBlocks;
						pData=new byte[iLengthTotal-8];
					
						string sval;
						for(i=0;i<pArray.GetLength(0);i++)
						{
							sval=(string)pArray.GetValue(i);
							ClassHelper.CopyString(sval,pData,ioffset,sval.Length);
							ioffset+=sval.Length;
							pData[ioffset++]=0x0A;
						}

						pData=(byte[])ClassHelper.Realloc(pData,iLengthTotal,true);
						pData=(byte[])ClassHelper.Realloc(pData,iLengthTotalRounded);
						//----------
						byte[] pSizeInfo=BitConverter.GetBytes(SwapDbtInt32(0x63));
						for(i=0;i<4;i++) pData[i]=pSizeInfo[i];

						pSizeInfo=BitConverter.GetBytes(SwapDbtInt32(iLengthTotal));
						for(i=0;i<4;i++) pData[i+4]=pSizeInfo[i];

						m_oFstream_DBT.Position=idbtip*m_oFbksize_DBT;
						m_oFwriter_DBT.Write(pData);
						
						m_oFstream_DBT.Position=0;
						WriteDbtInt32(idbtip+iNumberOfBlocks);
						m_oFwriter_DBT.Flush();
					}
					else ClassHelper.Memset(m_pRecordBuffer,m_pFieldsOffset[index],oFdef.Width,(byte)0);
					break;
				}

                default:
				{
					string val=Convert.ToString(oValue);
					ClassHelper.CopyString(val,m_pRecordBuffer,m_pFieldsOffset[index],oFdef.Width);
					break;
				} 
			}
		}

		/// <summary>
		/// Establece el valor de un campo.
		/// </summary>
		/// <param name="sName">Nombre del campo</param>
		/// <param name="oValue">Valor para el campo.</param>
		public virtual void SetFieldValue(string sName,object oValue)
		{
			SetFieldValue(m_oFields.Index(sName),oValue);
		}
		#endregion 

		#region Add, delete and edit table and records
		/// <summary>
		/// Añade una nueva estructura de campos al fichero abierto actualmente.
		/// </summary>
		/// <param name="oFields"></param>
		/// <returns></returns>
		public virtual int AddTable(cFieldsDef oFields)
		{
			for(int i=0,icount=oFields.Count;i<icount;i++)
				AddField(oFields[i]);

			return m_oFields.Count;
		}

		/// <summary>
		/// Añade un campo al fichero abierto
		/// </summary>
		/// <param name="sName">Nombre del campo</param>
		/// <param name="eType">Tipo de datos del campo</param>
		/// <param name="iWidth">Anchura del campo</param>
		/// <param name="iDecimals">Decimales</param>
		/// <returns></returns>
		public virtual int AddField(string sName,ePropertyTypes eType,int iWidth,int iDecimals)
		{
			int i;
			int offset;
			// Descriptor names are 10 bytes, so longer names are cut to their first 10 characters.
			string f=sName.Length<10 ? sName : sName.Substring(0,10);
			// Fields can be added only to a table that has no records and whose header has not
			// been written yet. Otherwise the method returns -1.
			if(m_iRecordCount>0 || m_bNoHeader==false)
				return -1;

            switch (eType)
            {
                case ePropertyTypes.ptInt:
                    if (iWidth <= 0) iWidth = 11;
					break;
                
                case ePropertyTypes.ptDouble:
                    if (iWidth <= 0) iWidth = 20;
                    if (iDecimals <= 0) iDecimals = 4;
					break;

                case ePropertyTypes.ptBool:
                    break;
                
                case ePropertyTypes.ptString:
                    if (iWidth <= 0) iWidth = 255;
					break;
				
				// Array fields take 4 record bytes, which hold the DBT block pointer. The decimals
				// value records the element type for GetTableDef.
				case ePropertyTypes.ptIntArray:
					iWidth=4;iDecimals=1;
					break;

				case ePropertyTypes.ptDoubleArray:
					iWidth=4;iDecimals=2;
					break;

				case ePropertyTypes.ptStringArray:
					iWidth=4;iDecimals=0;
					break;

				default:
					break;
			}

			if(iWidth<1)
				return -1;

			m_oFields.Add(new cFieldDef(f,eType,iWidth,iDecimals));
			if(m_pFieldsOffset==null)
				m_pFieldsOffset=new int[1] {0};
			else
				m_pFieldsOffset=(int[])ClassHelper.Realloc(m_pFieldsOffset,m_oFields.Count);

			m_pFieldsOffset[m_oFields.Count-1]=m_iRecordLength;
			m_iRecordLength+=iWidth;

			// The record buffer is recreated blank, so all fields must be added before any value
			// is set.
			m_pRecordBuffer=new byte[m_iRecordLength];
			m_pRecordBuffer[0]=0x20;
			//---------------------actualiza el registro de la cabecera----------
			offset=32*(m_oFields.Count-1);
			m_iHeaderLength+=32;
			// No record-count update is pending, since the header is not on disk yet. WriteHeader
			// writes it on the first CreateRecord or on Close.
			m_bUpdated=false;

			m_pHeaderBuffer=(byte[])ClassHelper.Realloc(m_pHeaderBuffer,m_oFields.Count*32);
			for(i=0;i<32;i++) m_pHeaderBuffer[offset+i]=0x00;

			ClassHelper.CopyString(f,m_pHeaderBuffer,offset,10);
			m_pHeaderBuffer[offset+11]=(byte)TypeToCharType(eType);
			if(eType==ePropertyTypes.ptString)
			{
				m_pHeaderBuffer[offset+16]=(byte)(iWidth%256);
				m_pHeaderBuffer[offset+17]=(byte)(iWidth/256);
			}
			else
			{
				m_pHeaderBuffer[offset+16]=(byte)iWidth;
				m_pHeaderBuffer[offset+17]=(byte)iDecimals;
			}

			return m_oFields.Count-1;
		}
		/// <summary>
		/// Añade un campo al fichero abierto
		/// </summary>
		/// <param name="oField">Definición del campo</param>
		/// <returns></returns>
		public virtual int AddField(cFieldDef oField)
		{
			return AddField(oField.Name,oField.Type,oField.Width,oField.Decimals);
		}

		/// <summary>
		/// Añade un conjunto de campos a la structura del fichero abierto actualmente.
		/// </summary>
		/// <param name="oFields"></param>
		/// <returns></returns>
		public virtual bool AppendField(cFieldsDef oTableDef)
		{//Añade campos a una tabla
			if(m_oFwriter==null)
				return false;

			cFieldDef oFdef=null;
			int i;
            int keptFieldCount = m_oFields.Count;
			int j;
			int irecordCount=GetRecordCount();
			int c;
			int icount=oTableDef.Count;
			string ssfname=m_sFileName;
			int iOldCurpos=m_iRecordIndex;
			
			// Only names absent from the table get a default value. A type with no default below,
			// such as ptBool, stays null and is not added.
			bool bNeedToTrigger=false;		//calcula si es necesario hacer la reestructuración de campos
			object[] pNullObjects=new object[oTableDef.Count];

			//Determina qué campos que se desea insertar ya existen y, en este caso, anula su definición
			for(c=0;c<icount;c++)
			{
				oFdef=oTableDef[c];
				if(m_oFields[oFdef.Name]==null)
				{
					switch(oFdef.Type)
					{
                        case ePropertyTypes.ptInt:
							pNullObjects[c]=new int();
							break;
                        
                        case ePropertyTypes.ptDouble:
                            pNullObjects[c]=new double();
							break;
                        
                        case ePropertyTypes.ptString:
                            pNullObjects[c]=String.Empty;
							break;
						
						case ePropertyTypes.ptIntArray:
							pNullObjects[c]=new int[1];
							break;

						case ePropertyTypes.ptDoubleArray:
							pNullObjects[c]=new double[1];
							break;

						case ePropertyTypes.ptStringArray:
							pNullObjects[c]=new string[]{String.Empty};
							break;

					}
					//------------------
					bNeedToTrigger|=(pNullObjects[c]!=null);
				}
			}
			
			if(!bNeedToTrigger)		return false;
			//---------------------Reestructura la tabla------------
			string sname=FileHelper.GetTempFileName(".dbf");
			string sdbt=Path.ChangeExtension(sname,".dbt");
			
			cDbfFileIO td=new cDbfFileIO();
			td.Create(sname);
			
			for(i=0;i<keptFieldCount;i++)			//recupera campos
				td.AddField(m_oFields[i]);
			
			for(c=0;c<icount;c++)					//añade campos
				if(pNullObjects[c]!=null)
					td.AddField(oTableDef[c]);

			for(j=0;j<irecordCount;j++)				//Recupera los datos, coloca el cursor en el registro (j)
			{
				MoveTo(j);				
				td.CreateRecord();

				for(i=0;i<keptFieldCount;i++)		//Recupera valores para el registro (j) en los campos que se mantienen
					td.SetFieldValue(m_oFields[i].Name,GetFieldValue(i));

				for(c=0;c<icount;c++)				//añade valores para el registro (j) en los nuevos campos
					if(pNullObjects[c]!=null)
						td.SetFieldValue(oTableDef[c].Name,pNullObjects[c]);

				td.SaveRecord();
				// A deleted record stays deleted in the rebuilt table.
				if(IsRecordDeleted())	td.DeleteRecord(j);
			}
			//-------------------
			td.CodePage = CodePage>0 ? CodePage : 1252;
			// The temporary table is closed before this one so both files are flushed and released
			// before they are swapped.
			td.Close();
			td.Dispose();		td=null;
			Close();

			// The .cdx index is deleted because it would not match the rebuilt file. The memo file
			// is replaced by the rebuilt one when one was created.
			File.Delete(ssfname);
			File.Delete(Path.ChangeExtension(ssfname,".cdx"));
			File.Delete(Path.ChangeExtension(ssfname,".dbt"));
			if(File.Exists(sname))		File.Move(sname,ssfname);
			if(File.Exists(sdbt))		File.Move(sdbt,Path.ChangeExtension(ssfname,".dbt"));
			
			Open(ssfname,false);
			// The cursor is restored by index. The index is still valid because the record count
			// and order are unchanged.
			if(iOldCurpos!=-1)		MoveTo(iOldCurpos);

			return true;
		}
		/// <summary>
		/// Añade un campo a la structura de la tabla del fichero abierto actualmente.
		/// </summary>
		/// <param name="sName">Nombre del campo</param>
		/// <param name="eType">Tipo de datos del campo</param>
		/// <param name="iWidth">Anchura del campo</param>
		/// <param name="iDecimals">Decimales</param>
		/// <returns></returns>
		public virtual bool AppendField(string sName, ePropertyTypes eType, int iWidth, int iDecimals)
		{
			return AppendField(new cFieldsDef(new cFieldDef(sName,eType,iWidth,iDecimals)));
		}
		/// <summary>
		/// Añade un campo a la structura de la tabla del fichero abierto actualmente.
		/// </summary>
		/// <param name="oField">Definición del campo</param>
		/// <returns></returns>
		public virtual bool AppendField(cFieldDef oField)
		{
            return AppendField(new cFieldsDef(oField));
        }

        /// <summary>
		/// Elimina un conjunto de campos de la estructura del fichero abierto actualmente.
		/// </summary>
		/// <param name="pFieldNames"></param>
		/// <returns></returns>
		public virtual bool DeleteField(string[] pFieldNames)
		{//Elimina campos de una tabla
			if(m_oFwriter==null ||  pFieldNames==null || pFieldNames.GetLength(0)<=0)
				return false;

			string ssfname=m_sFileName;
			int iOldCurpos=m_iRecordIndex;
			int i;
            int iKeptFieldsCount = m_oFields.Count;
			int j;
			int irecordCount=GetRecordCount();
			int c;
			int icount=pFieldNames.GetLength(0);
			
			bool bNeedToTrigger=false;		//calcula si es necesario hacer la reestructuración de campos
			int[] ipDeleteFlags=new int[icount];

			//Determina qué campos que se desean eliminar realmente
			for(c=0;c<icount;c++)
				bNeedToTrigger|=((ipDeleteFlags[c]=m_oFields.IndexOf(pFieldNames[c]))!=-1);
			
			if(!bNeedToTrigger)		return false;
			//---------------------Reestructura la tabla------------
			string sname=FileHelper.GetTempFileName(".dbf");
			string sdbt=Path.ChangeExtension(sname,".dbt");
			
			cDbfFileIO td=new cDbfFileIO();
			td.Create(sname);
			
			for(i=0;i<iKeptFieldsCount;i++)			//recupera campos
			{
				bNeedToTrigger=false;
				for(c=0;c<icount;c++)
					if(ipDeleteFlags[c]==i)
					{bNeedToTrigger=true;break;}
			
				if(!bNeedToTrigger)		//añade campo
					td.AddField(m_oFields[i]);
			}
			
			for(j=0;j<irecordCount;j++)				//Recupera los datos, coloca el cursor en el registro (j)
			{
				MoveTo(j);				
				td.CreateRecord();

				for(i=0;i<iKeptFieldsCount;i++)
				{	//Descarta los campos indicados
					bNeedToTrigger=false;
					for(c=0;c<icount;c++)
						if(ipDeleteFlags[c]==i)
						{bNeedToTrigger=true;break;}
			
					if(!bNeedToTrigger)		//recupera campo
						td.SetFieldValue(m_oFields[i].Name,GetFieldValue(i));
				}

				td.SaveRecord();
				if(IsRecordDeleted())	td.DeleteRecord(j);
			}
			//-------------------
			td.CodePage = CodePage;
			td.Close();
			td.Dispose();		td=null;
			Close();

			File.Delete(ssfname);
			File.Delete(Path.ChangeExtension(ssfname,".cdx"));
			File.Delete(Path.ChangeExtension(ssfname,".dbt"));
			//--------------------------
			if(File.Exists(sname))		File.Move(sname,ssfname);
			if(File.Exists(sdbt))		File.Move(sdbt,Path.ChangeExtension(ssfname,".dbt"));
			
			Open(ssfname,false);
			//--------------------------
			if(iOldCurpos!=-1)
				MoveTo(iOldCurpos);
			
			return true;
		}
		/// <summary>
		/// Elimina un conjunto de campos a la structura del fichero abierto actualmente.
		/// </summary>
		/// <param name="oTableDef">Definición de los campos.</param>
		/// <returns></returns>
		public virtual bool DeleteField(cFieldsDef oTableDef)
		{
			return DeleteField(oTableDef.GetFieldNames());
		}

		/// <summary>
		/// Elimina un campo a la structura del fichero abierto actualmente.
		/// </summary>
		/// <param name="sName">Nombre del campo a eliminar.</param>
		/// <returns></returns>
		public virtual bool DeleteField(string sName)
		{
			return DeleteField(new string[]{sName});
		}
		/// <summary>
		/// Elimina un campo a la structura del fichero abierto actualmente.
		/// </summary>
		/// <param name="oField">Definición del campo a eliminar..</param>
		/// <returns></returns>
		public virtual bool DeleteField(cFieldDef oField)
		{
			return DeleteField(new string[]{oField.Name});
		}
		
		/// <summary>
		/// Elimina el registro situado en la posición indicada (0..N)
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public virtual bool DeleteRecord(int index)
		{
			if(index>=0 && index<m_iRecordCount && m_oFwriter!=null)
			{
				long lpos=m_oFstream.Position;
				int ipos=m_iRecordLength*index+m_iHeaderLength;			

				m_oFstream.Seek(ipos,SeekOrigin.Begin);
				// Deletion only sets the flag byte to 0x2A. The record stays in the file, the
				// record count is unchanged, and the stream position is restored afterwards.
				m_oFwriter.Write((byte)0x2A);
				m_oFstream.Position=lpos;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Comprueba sl el registro situado en la posición actual del fichero es un registro marcado para borrar.
		/// </summary>
		/// <returns></returns>
		public bool IsRecordDeleted()
		{
			return (m_pRecordBuffer[0]==0x2A);
		}
		/// <summary>
		/// Comprueba sl el registro situado en la posición indicada del fichero es un registro marcado para borrar.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public bool IsRecordDeleted(int index)
		{
			if(index>=0 && index<m_iRecordCount && m_oFreader!=null)
			{
				long lpos=m_oFstream.Position;
				int ipos=m_iRecordLength*index+m_iHeaderLength;			

				m_oFstream.Seek(ipos,SeekOrigin.Begin);
				byte[] pBflags=new byte[1];
				m_oFreader.Read(pBflags,0,1);
				m_oFstream.Position=lpos;
				return (pBflags[0]==0x2A ? true : false);
			}
			return false;
		}


		private char TypeToCharType(ePropertyTypes eType)
		{
			switch(eType)
			{
                case ePropertyTypes.ptInt:
					return 'N';

                case ePropertyTypes.ptDouble:
					return 'F';

                case ePropertyTypes.ptString:
					return 'C';

                case ePropertyTypes.ptBool:
					return 'L';
				
				case ePropertyTypes.ptIntArray:
				case ePropertyTypes.ptDoubleArray:
				case ePropertyTypes.ptStringArray:
					return 'B';
			}
			return 'N';
		}

		/// <summary>
		/// Pone el fichero en modo de edición de registros
		/// </summary>
		/// <returns></returns>
		public bool EditRecord()
		{
			if(m_oFwriter==null)
				return false;
			
			// Editing starts at the first record, read in, when none is selected yet.
			if(m_iRecordIndex<0 && m_iRecordCount>0)
				MoveTo(0);

			return true;
		}
		/// <summary>
		/// Pone el fichero en modo de creación de registros
		/// </summary>
		/// <returns></returns>
		public bool CreateRecord()
		{
			if(m_oFwriter==null)
				return false;

			// The header must be on disk before the first record is written, since record
			// positions are computed from the header length.
			if(m_bNoHeader)
				WriteHeader(false);
			
			SaveRecord();
			// The current record is saved first. The index then points one past the last record,
			// so the next SaveRecord appends. The new record starts blank and live, not as a copy
			// of the record read last (its deletion flag included); array pointers start at zero.
			m_iRecordIndex=m_iRecordCount;
			ClassHelper.Memset(m_pRecordBuffer,0,m_iRecordLength,0x20);
			for(int i=0;i<m_oFields.Count;i++)
				if(m_oFields[i].Type==ePropertyTypes.ptIntArray || m_oFields[i].Type==ePropertyTypes.ptDoubleArray || m_oFields[i].Type==ePropertyTypes.ptStringArray)
					ClassHelper.Memset(m_pRecordBuffer,m_pFieldsOffset[i],m_oFields[i].Width,0);

			return true;
		}

		/// <summary>
		/// obtiene el índice del registro abierto actualmente (0..n)
		/// </summary>
		/// <returns></returns>
		public virtual int GetCurrentIpos()
		{
			return m_iRecordIndex;
		}

		internal virtual void SetCurrentIpos(int iRecordIndex)
		{
			m_iRecordIndex=iRecordIndex;
		}

		
		/// <summary>
		/// Mueve el fichero a un registro concreto.
		/// </summary>
		/// <param name="index"></param>
		public virtual void MoveTo(int index)
		{
			if(m_oFstream!=null && index>=0 && index<m_iRecordCount && index!=m_iRecordIndex)
			{
				// The current record is saved before its buffer is overwritten by the target
				// record. Moving to the current index does nothing.
				SaveRecord();
				m_iRecordIndex=index;
				ReadRecord();
			}
		}
		/// <summary>
		/// Mueve el cursor 
		/// </summary>
		public virtual void MoveFirst()
		{
			if(m_iRecordCount>0) MoveTo(0);
		}
		public virtual void MoveNext()
		{
			if(m_iRecordIndex<m_iRecordCount-1) MoveTo(m_iRecordIndex+1);
			else m_iRecordIndex++;
		}
		public virtual void MovePrevious()
		{
			if(m_iRecordIndex>0 && m_iRecordCount>0) MoveTo(m_iRecordIndex-1);
			else m_iRecordIndex--;
		}
		
		public virtual void MoveLast()
		{
			if(m_iRecordCount>0) MoveTo(m_iRecordCount-1);
		}
		
		public virtual bool IsEOF()
		{
			// An empty table counts as both BOF and EOF.
			return(m_iRecordCount==0 || m_iRecordIndex>m_iRecordCount-1);
		}
		
		public virtual bool IsBOF()
		{
			return(m_iRecordCount==0 || m_iRecordIndex<0);
		}
		
		private bool ReadRecord()
		{
			if(m_iRecordIndex>-1 && m_iRecordIndex<m_iRecordCount)
			{
				int ipos=m_iRecordLength*m_iRecordIndex+m_iHeaderLength;

				if(m_pRecordBuffer==null)
				{	
					m_pRecordBuffer=new byte[m_iRecordLength];
					m_pRecordBuffer[0]=0x20;
				}
				try
				{
					m_oFstream.Seek(ipos,SeekOrigin.Begin);
					m_oFreader.Read(m_pRecordBuffer,0,m_iRecordLength);
				}catch(IndexOutOfRangeException exp)
				{
                    String errInfo = exp.Message;
                    
                    bool goLoop = false;
					// Retries every 10 ms until a read completes without throwing, with no limit
					// on the number of retries.
					while(!goLoop)
					{
						Thread.Sleep(10);
						try
						{
							m_oFstream.Seek(ipos,SeekOrigin.Begin);
							m_oFreader.Read(m_pRecordBuffer,0,m_iRecordLength);
							goLoop=true;
						}
						catch{}
					}
				}
				return true;
			}
			return false;
		}
		
		public bool SaveRecord()
		{//Graba el registro actual
			if(m_bCurrentRecordModified && 
				m_iRecordIndex>-1 && 
				m_oFwriter!=null)
			{
				int ipos=m_iRecordLength*m_iRecordIndex+m_iHeaderLength;
				
				m_oFstream.Seek(ipos,SeekOrigin.Begin);
				m_oFwriter.Write(m_pRecordBuffer);
				m_bCurrentRecordModified=false;
				// Saving at the index equal to the record count appends a record and grows the
				// count, which is then written to the header.
				if(m_iRecordIndex==m_iRecordCount)
					m_iRecordCount++;
				WriteRecordHeader();

				return true;
			}
			return false;
		}

		private void WriteHeader(bool bForceUpdate)
		{
			if(!m_bNoHeader && !bForceUpdate) return; //se hizo con anterioridad
			//-----------------------------------------------
			//Al escribir la cabecera, comprueba si el fichero está realmente marcado como un dbase IV
			//y en este caso escribe el flag para aceptar campos multimedia.
			bool bIsDbaseIV=false;

			if(m_oFields!=null)
				foreach(cFieldDef field in m_oFields)
				{
					if(field.Type==ePropertyTypes.ptIntArray || field.Type==ePropertyTypes.ptDoubleArray || field.Type==ePropertyTypes.ptStringArray)
					{
						bIsDbaseIV=true;
						break;
					}
				}
			//-----------------------------------------------
			byte[] pData=new byte[32];
			// Version byte 0x83 marks a dBase file with a memo file. It is used whenever any field
			// is an array, and the DBT is then created below.
			pData[0x00]=(byte)(bIsDbaseIV ? 0x83 : 0x03);
			pData[8]=(byte)(m_iHeaderLength%256);
			pData[9]=(byte)(m_iHeaderLength/256);
			pData[10]=(byte)(m_iRecordLength%256);
			pData[11]=(byte)(m_iRecordLength/256);
			// Byte 29 is the code page marker, and 0x03 maps to code page 1252 in ms_tCodePages.
			// The array is freshly allocated, so this always sets it.
			if(pData[29]==0x00)
				pData[29]=(byte)0x03;

			m_oFstream.Seek(0,SeekOrigin.Begin);
			m_oFwriter.Write(pData);
			if(m_pHeaderBuffer!=null)
				m_oFwriter.Write(m_pHeaderBuffer);

			// The 0x0D terminator is written only when the header length leaves room for it after
			// the descriptors.
			if(m_iHeaderLength>(32*m_oFields.Count+32))
			{
				byte b=0x0D;	//END_HEADER_MARK
				m_oFwriter.Write(b);
			}
			m_bNoHeader=false;
			m_bUpdated=true;

			if(bIsDbaseIV)
				CreateDbtConnection(m_sFileName);
		}
		private void WriteRecordHeader()
		{
			if(m_bUpdated && m_oFwriter!=null)
			{
				long lpos=m_oFstream.Position;
				m_oFstream.Seek(0,SeekOrigin.Begin);
				byte[] pData=m_oFreader.ReadBytes(32);
				// Bytes 1..3 get fixed values only where they are zero, so values already present
				// are kept.
				if(pData[1]==0x00) pData[1]=(byte)0x5F;
				if(pData[2]==0x00) pData[2]=(byte)0x07;
				if(pData[3]==0x00) pData[3]=(byte)0x1A;
				// Record count, little-endian: 70000 is written as 0x70, 0x11, 0x01, 0x00.
				pData[4]=(byte)(m_iRecordCount%256);
				pData[5]=(byte)((m_iRecordCount/256)%256);
				pData[6]=(byte)((m_iRecordCount/65536)%256);
				pData[7]=(byte)((m_iRecordCount/16777216)%256);
				
				m_oFstream.Seek(0,SeekOrigin.Begin);
				m_oFwriter.Write(pData);
				m_oFstream.Position=lpos;
				m_bUpdated=false;
			}		
		}
		#endregion

		#region Realizar consultas SQL
		/// <summary>
		/// Runs sSQLdef against the folder holding the table. The returned connection must stay
		/// open while the reader is used; the caller owns it and must close it. Returns null when
		/// no file is open.
		/// </summary>
		public IDataReader ResolveQuerySQL(string sSQLdef,DataTable oLkTableDef,ref bool bNeedFixPageCode,out IDbConnection pDbConnection)
		{//Expects a SQL expression to get the query from DBF table
			pDbConnection=null;
			if(IsOpen())
			{
				IDataReader oRetVal=null;
				try
				{//Use Microsoft FoxPro Driver by default
					bNeedFixPageCode=false;
					// The Visual FoxPro ODBC driver is tried first. If it throws, its connection
					// is closed, Jet OLE DB is used instead, and bNeedFixPageCode is set to true
					// for the caller.
					oRetVal=ResolveAdoSQL_VFOXP(sSQLdef,oLkTableDef,out pDbConnection);
				}
				catch(Exception e)
				{//Use OLEDB as last option, with page code fixing
					if(pDbConnection!=null)
					{
                        pDbConnection.Close();
                        pDbConnection.Dispose();
                        pDbConnection = null;
					}
                    
                    String errInfo = e.Message;
					bNeedFixPageCode = true;
					oRetVal=ResolveAdoSQL_OLEDB(sSQLdef,oLkTableDef,out pDbConnection);
				}

				return oRetVal;
			}
			return null;
		}

		public IDataReader ResolveQuerySQL(string sSQLdef,DataTable oLkTableDef,out IDbConnection pDbConnection)
		{//Expects a SQL expression to get the query from DBF table
			bool b=false;
			return ResolveQuerySQL(sSQLdef,oLkTableDef,ref b,out pDbConnection);
		}

		private IDataReader ResolveAdoSQL_OLEDB(string sSQLdef,DataTable oLkTableDef,out IDbConnection pDbConnection)
		{//Expects a SQL expression to get the query from DBF table
		 //Use OleDbx with extended code page ( more restricted but handles extended page code)
			IDataReader oRetVal=null;
			// Jet treats the folder as the database and each DBF file in it as a table.
			string sConnStr="Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+Path.GetDirectoryName(m_sFileName)+";Extended Properties=DBASE IV;";
			pDbConnection=new OleDbConnection(sConnStr);
			pDbConnection.Open();
			
			try
			{
				oRetVal=AdoHelper.OpenRecordset(pDbConnection,sSQLdef,oLkTableDef);
			}
			catch(Exception e)
			{
                String errInfo = e.Message;
				
				//Si no resuelve el acceso al fichero puede ser que el nombre del archivo sea superior a 8 caracteres.
				//Así que acude al nombre corto del fichero y comprueba si la consulta puede resolverse de esta forma
				//Por ejemplo: "mi_bd_espacial" -> "MI_BD_ES~1"
				sSQLdef=sSQLdef.Replace(String.Format("[{0}]",GetTableName()),String.Format("[{0}]",GetShortTableName()));
				oRetVal=AdoHelper.OpenRecordset(pDbConnection,sSQLdef,oLkTableDef);
			}

			return oRetVal;
		}

		private IDataReader ResolveAdoSQL_VFOXP(string sSQLdef,DataTable oLkTableDef,out IDbConnection pDbConnection)
		{//Expects a SQL expression to get the query from DBF table
		 //Use Microsoft.VisualFoxPro driver ( more unrestricted but may not properly handle extended code pages )
		 //On Windows 2000 and XP, SourceType=DBF is equivalent to the driver Microsoft Visual FoxPro Driver

			IDataReader oRetVal=null;
			// The FoxPro driver uses UPPER and LOWER where the incoming SQL uses UCASE and LCASE.
			sSQLdef=sSQLdef.Replace("UCASE(","UPPER(");
			sSQLdef=sSQLdef.Replace("LCASE(","LOWER(");
			string sConnStr="Driver={Microsoft Visual FoxPro Driver};SourceType=DBF;SourceDB="+Path.GetDirectoryName(m_sFileName)+"\\;";
			
			pDbConnection=new OdbcConnection(sConnStr);
			pDbConnection.Open();
			
			try
			{
				oRetVal=AdoHelper.OpenRecordset(pDbConnection,sSQLdef,oLkTableDef);
			}
			catch(Exception e)
			{
                String errInfo = e.Message;
				
				//Si no resuelve el acceso al fichero puede ser que el nombre del archivo sea superior a 8 caracteres.
				//Así que acude al nombre corto del fichero y comprueba si la consulta puede resolverse de esta forma
				//Por ejemplo: "mi_bd_espacial" -> "MI_BD_ES~1"
				sSQLdef=sSQLdef.Replace(String.Format("[{0}]",GetTableName()),String.Format("[{0}]",GetShortTableName()));
				oRetVal=AdoHelper.OpenRecordset(pDbConnection,sSQLdef,oLkTableDef);
			}

			return oRetVal;
		}
		#endregion

		#region Code page management
		internal static byte ToByteFromCodePage(int iCode)
		{
			for(int i=0,icount=ms_tCodePages.GetLength(0);i<icount;i++)
				if(ms_tCodePages[i].ID==iCode)
					return ms_tCodePages[i].BH;

			// An unlisted code page is truncated to a byte and stored as is.
			return (byte)iCode;
		}

		internal static int ToCodeFromBytePage(byte iByte)
		{
			for(int i=0,icount=ms_tCodePages.GetLength(0);i<icount;i++)
				if(ms_tCodePages[i].BH==iByte)
					return ms_tCodePages[i].ID;

			// Marker bytes not in the table come back negated (0x05 gives -5), so callers can tell
			// them apart from real code pages. 0x00 maps to 0 through the last entry.
			return -Math.Abs((short)iByte);
		}

		public int CodePage
		{
			get
			{
				if(m_oFstream==null || m_oFreader==null)
					return -1;

				long lpos=m_oFstream.Position;
				m_oFstream.Position=0;
				byte[] pHeader=m_oFreader.ReadBytes(32);
				m_oFstream.Position=lpos;

				return ToCodeFromBytePage(pHeader[29]);
			}
			set
			{
				if(m_oFstream==null || m_oFwriter==null)
					return;
				// A table with no records yet has no header on disk to change.
				if(m_bNoHeader)	WriteHeader(false);

				long lpos=m_oFstream.Position;
				m_oFstream.Position=0;
				byte[] pHeader=m_oFreader.ReadBytes(32);
				m_oFstream.Position=0;
				// Only byte 29 changes. The rest of the 32-byte header is read and written back
				// unchanged, and the stream position is restored.
				pHeader[29]=ToByteFromCodePage(value);
				m_oFwriter.Write(pHeader);

				m_oFstream.Position=lpos;
			}
		}

		public bool HasCDX
		{
			get
			{
				if(m_oFstream==null || m_oFreader==null)
					return false;

				long lpos=m_oFstream.Position;
				m_oFstream.Position=0;
				byte[] pHeader=m_oFreader.ReadBytes(32);
				m_oFstream.Position=lpos;

				return ((pHeader[28]&0x01)!=0);
			}
			set
			{
				if(m_oFstream==null || m_oFwriter==null)
					return;

				long lpos=m_oFstream.Position;
				m_oFstream.Position=0;
				byte[] pHeader=m_oFreader.ReadBytes(32);
				m_oFstream.Position=0;
				
				// Bit 0 of header byte 28 is the index flag. Only that bit changes, and the other
				// bits are kept.
				if(value)	pHeader[28]|=0x01;
				else		pHeader[28]&=0xFE;

				m_oFwriter.Write(pHeader);

				m_oFstream.Position=lpos;
			}
		}
		#endregion
	}
}
