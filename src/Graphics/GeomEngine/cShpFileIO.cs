using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Shapefile de ESRI (.shp con su índice .shx y la tabla .dbf), el formato por defecto de la librería.
	/// Los registros se leen por el .shx; los borrados (fila .dbf marcada o forma nula) no cuentan al abrir,
	/// así que el índice de un registro es su orden entre los vivos y LoadFposArray da su posición en el .shp.
	/// Los atributos van por cDbfFileIO: el campo 0 de la tabla es "shape" (el tipo de geometría del registro)
	/// y los demás son los de la .dbf, que se casan con las propiedades de los elementos por nombre.
	/// </summary>
	public class cShpFileIO : IGisRecordset, IDisposable
	{
		#region Members

		private const int ms_iFileCode = 9994;
		private const int ms_iVersion = 1000;
		private const int ms_iHeaderSize = 100;

		private string m_sFileName = String.Empty;
		private bool m_bReadOnly = true;
		private bool m_bModified = false;
		private bool m_bHasGeometryState = false;
		private eShapeFileType m_eShapeType = eShapeFileType.NullShape;
		private cExtent m_oExtent = new cExtent(true, true);

		private FileStream m_oShp = null;
		private BinaryReader m_oReader = null;
		private BinaryWriter m_oWriter = null;
		private cDbfFileIO m_oDbf = null;
		/// <summary>Campos de la .dbf (la lista viva de m_oDbf), o null si no tiene ninguno.</summary>
		private cFieldsDef m_oDbfFields = null;

		/// <summary>Por registro físico (número de registro - 1, que es también su fila .dbf): posición y bytes del contenido.</summary>
		private List<int> m_pOffsets = new List<int>();
		private List<int> m_pLengths = new List<int>();
		/// <summary>Por índice de registro: su registro físico, o -1 si se ha borrado en esta sesión.</summary>
		private List<int> m_pIndex = new List<int>();

		#endregion

		#region Constructors

		public cShpFileIO()
		{
		}

		public void Dispose()
		{
			if (IsOpen())
				Close();
		}

		#endregion

		#region Open, Create and Close

		public override bool Open(string sSourceName, bool bReadOnly)
		{
			Close();
			string sShp = Path.ChangeExtension(sSourceName, ".shp");
			try
			{
				m_oShp = new FileStream(sShp, FileMode.Open, bReadOnly ? FileAccess.Read : FileAccess.ReadWrite, FileShare.Read);
				m_oReader = new BinaryReader(m_oShp);
				if (!bReadOnly)
					m_oWriter = new BinaryWriter(m_oShp);
				byte[] pHeader = m_oReader.ReadBytes(ms_iHeaderSize);
				if (pHeader.Length < ms_iHeaderSize || ReadBigEndian(pHeader, 0) != ms_iFileCode)
					throw new Exception("cabecera de shapefile no válida");
				m_eShapeType = (eShapeFileType)BitConverter.ToInt32(pHeader, 32);
				m_oExtent = new cExtent(BitConverter.ToDouble(pHeader, 36), BitConverter.ToDouble(pHeader, 44),
					BitConverter.ToDouble(pHeader, 52), BitConverter.ToDouble(pHeader, 60),
					BitConverter.ToDouble(pHeader, 68), BitConverter.ToDouble(pHeader, 76));

				// The .shx gives every record's offset and length. Without it the .shp is walked
				// record by record.
				string sShx = Path.ChangeExtension(sShp, ".shx");
				if (File.Exists(sShx))
				{
					byte[] pIndex = File.ReadAllBytes(sShx);
					for (int i = ms_iHeaderSize; i + 8 <= pIndex.Length; i += 8)
						AddPhysical(2 * ReadBigEndian(pIndex, i), 2 * ReadBigEndian(pIndex, i + 4));
				}
				else
				{
					for (long lPos = ms_iHeaderSize, lLength; lPos + 8 <= m_oShp.Length; lPos += 8 + lLength)
					{
						m_oShp.Position = lPos + 4;
						if ((lLength = 2L * ReadBigEndian(m_oReader.ReadBytes(4), 0)) < 0)
							break;
						AddPhysical((int)lPos, (int)lLength);
					}
				}

				string sDbf = Path.ChangeExtension(sShp, ".dbf");
				if (File.Exists(sDbf))
				{
					// cDbfFileIO rereads its header from the current position whenever its field
					// list is empty, so a table with no fields must never be asked for it again.
					int iDbfFields = GetDbfFieldCount(sDbf);
					m_oDbf = new cDbfFileIO();
					m_oDbf.Open(sDbf, bReadOnly);
					if (iDbfFields > 0)
						m_oDbfFields = m_oDbf.GetTableDef();
				}

				// Deleted records (a null shape, or a .dbf row marked deleted) take no index.
				for (int i = 0; i < m_pOffsets.Count; i++)
				{
					if (ReadShapeCode(i) == (int)eShapeFileType.NullShape)
						continue;
					if (m_oDbf != null && i < m_oDbf.GetRecordCount() && m_oDbf.IsRecordDeleted(i))
						continue;
					m_pIndex.Add(i);
				}
			}
			catch (Exception e)
			{
				Close();
				throw new Exception(String.Format("No ha sido posible abrir el shapefile ({0})\nError={1}", sShp, e.Message));
			}

			m_iRecordCount = m_pIndex.Count;
			if (m_pOffsets.Count == 0)
				m_oExtent.Dummy3D();
			m_sFileName = sShp;
			m_bReadOnly = bReadOnly;
			GetTableDef();
			return true;
		}

		/// <summary>
		/// Crea el shapefile con el tipo de geometría del recordset semilla (o el del parámetro de usuario
		/// "ShapeType": un eShapeFileType, su nombre o su código) y los campos de su tabla que caben en una .dbf.
		/// Sin semilla ni tipo, el tipo queda abierto hasta el primer elemento.
		/// </summary>
		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			eShapeFileType eShapeType = (oSeedRecordset != null) ? oSeedRecordset.GetShapeType() : eShapeFileType.MultiPatch;
			if (oUserParameters != null && oUserParameters["ShapeType"] != null)
				eShapeType = (eShapeFileType)Enum.Parse(typeof(eShapeFileType), oUserParameters["ShapeType"].ToString(), true);
			if (!Create(sSourceName, eShapeType))
				return false;

			cFieldsDef oSeedFields = (oSeedRecordset != null) ? oSeedRecordset.GetTableDef() : null;
			if (oSeedFields != null)
			{
				foreach (cFieldDef oField in oSeedFields)
				{
					// Names longer than 10 characters are cut by the .dbf, so two of them can
					// collide; the first one wins.
					string sName = oField.Name.Length > 10 ? oField.Name.Substring(0, 10) : oField.Name;
					if ((oField.IsNormalType() || oField.IsArrayType()) && GetTableDef().IndexOf(sName) == -1)
						AddField(oField.Name, oField.Type, oField.Width, oField.Decimals);
				}
			}
			return true;
		}

		/// <summary>
		/// Crea un shapefile vacío del tipo dado (sus campos se añaden luego con AddField). NullShape o
		/// MultiPatch dejan el tipo abierto: lo fija el primer elemento añadido.
		/// </summary>
		public bool Create(string sSourceName, eShapeFileType eShapeType)
		{
			Close();
			string sShp = Path.ChangeExtension(sSourceName, ".shp");
			try
			{
				// A spatial index left by other tools would describe the old content.
				foreach (string sExtension in new string[] { ".sbn", ".sbx" })
					if (File.Exists(Path.ChangeExtension(sShp, sExtension)))
						File.Delete(Path.ChangeExtension(sShp, sExtension));
				m_eShapeType = eShapeType;
				m_oShp = new FileStream(sShp, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
				m_oReader = new BinaryReader(m_oShp);
				m_oWriter = new BinaryWriter(m_oShp);
				m_oWriter.Write(GetHeader(ms_iHeaderSize));
				m_oDbf = new cDbfFileIO();
				m_oDbf.Create(Path.ChangeExtension(sShp, ".dbf"));
			}
			catch (Exception e)
			{
				Close();
				throw new Exception(String.Format("No ha sido posible crear el shapefile ({0})\nError={1}", sShp, e.Message));
			}
			m_sFileName = sShp;
			m_bReadOnly = false;
			m_bModified = true;
			m_iRecordCount = 0;
			GetTableDef();
			return true;
		}

		/// <summary>Cierra los ficheros; si hubo cambios, antes reescribe las cabeceras del .shp y el .shx completo.</summary>
		public override void Close()
		{
			if (m_oShp != null)
			{
				if (m_oWriter != null && m_bModified)
				{
					m_oShp.Position = 0;
					m_oWriter.Write(GetHeader((int)m_oShp.Length));
					m_oWriter.Flush();
					using (BinaryWriter oShx = new BinaryWriter(new FileStream(Path.ChangeExtension(m_sFileName, ".shx"), FileMode.Create, FileAccess.Write)))
					{
						oShx.Write(GetHeader(ms_iHeaderSize + 8 * m_pOffsets.Count));
						for (int i = 0; i < m_pOffsets.Count; i++)
						{
							WriteBigEndian(oShx, m_pOffsets[i] / 2);
							WriteBigEndian(oShx, m_pLengths[i] / 2);
						}
					}
				}
				m_oShp.Close();
			}
			if (m_oDbf != null)
			{
				if (!m_bReadOnly)
					MyEnsureDbfField();
				m_oDbf.Close();
			}
			m_oShp = null;
			m_oReader = null;
			m_oWriter = null;
			m_oDbf = null;
			m_oDbfFields = null;
			m_oFields = null;
			m_pOffsets.Clear();
			m_pLengths.Clear();
			m_pIndex.Clear();
			m_sFileName = String.Empty;
			m_bReadOnly = true;
			m_bModified = false;
			m_iRecordCount = 0;
			m_iRecordIndex = -1;
			m_oExtent.Dummy3D();
		}

		#endregion

		#region Table and records

		public override bool IsOpen()
		{
			return m_oShp != null;
		}

		/// <summary>La ruta del .shp.</summary>
		public override string GetSourceName()
		{
			return m_sFileName;
		}

		public override string GetTableName()
		{
			return Path.GetFileNameWithoutExtension(m_sFileName);
		}

		/// <summary>"shape" (campo de sistema) seguido de los campos de la .dbf.</summary>
		public override cFieldsDef GetTableDef()
		{
			if (m_oFields == null && IsOpen())
			{
				m_oFields = new cFieldsDef();
				m_oFields.Add(new cFieldDef("shape", ePropertyTypes.System, -1, 0));
				if (m_oDbfFields != null)
					foreach (cFieldDef oField in m_oDbfFields)
						m_oFields.Add(new cFieldDef(oField));
			}
			return m_oFields;
		}

		/// <summary>
		/// Añade un campo a la .dbf. Solo es posible antes del primer registro; los nombres se cortan a 10
		/// caracteres y los lógicos ocupan 1.
		/// </summary>
		public void AddField(string sName, ePropertyTypes eType, int iWidth, int iDecimals)
		{
			if (eType == ePropertyTypes.Boolean)
				iWidth = 1;
			else if (eType == ePropertyTypes.String && (iWidth <= 0 || iWidth > 254))
				iWidth = 254;
			if (m_oDbf == null || m_bReadOnly || m_oDbf.AddField(sName, eType, iWidth, iDecimals) == -1)
				throw new Exception(String.Format("No es posible añadir el campo {0} al shapefile {1}", sName, m_sFileName));
			m_oDbfFields = m_oDbf.GetTableDef();
			m_oFields = null;
		}

		public override int GetRecordCount()
		{
			return m_iRecordCount;
		}

		/// <summary>Hace actual el registro; las lecturas de campos de un registro borrado dan null.</summary>
		public override void MoveTo(int index)
		{
			m_iRecordIndex = index;
		}

		/// <summary>El campo del registro actual: el 0 es su tipo de geometría (eGeometryTypes), los demás vienen de la .dbf.</summary>
		public override object GetFieldValue(int index)
		{
			int iPhys = MyGetPhysical(m_iRecordIndex);
			if (iPhys < 0)
				return null;
			if (index == 0)
				return GetGeometryType((eShapeFileType)ReadShapeCode(iPhys));
			if (!MyMoveDbf(iPhys) || index < 0 || index > m_oDbfFields.Count)
				return null;
			return m_oDbf.GetFieldValue(index - 1);
		}

		/// <summary>Da valor a un campo de la .dbf en el registro actual y lo guarda.</summary>
		public void SetFieldValue(int index, object oValue)
		{
			if (index < 1 || m_bReadOnly || !MyMoveDbf(MyGetPhysical(m_iRecordIndex)) || index > m_oDbfFields.Count)
				return;
			m_oDbf.SetFieldValue(index - 1, oValue);
			m_oDbf.SaveRecord();
		}

		/// <summary>
		/// El tipo del fichero. MultiPatch mientras no lo ha fijado el primer elemento, y también con
		/// HasGeometryState, cuyos registros son de tipos distintos.
		/// </summary>
		public override eShapeFileType GetShapeType()
		{
			return (MyIsTypeOpen() || m_bHasGeometryState) ? eShapeFileType.MultiPatch : m_eShapeType;
		}

		/// <summary>
		/// Con true, cada registro guarda la familia de geometría (punto, multipunto, línea o polígono) de su
		/// elemento aunque no sea la del fichero: así recibe uno a uno elementos de cualquier tipo (el fichero
		/// temporal de una salida de geoproceso).
		/// </summary>
		public bool HasGeometryState
		{
			get { return m_bHasGeometryState; }
			set { m_bHasGeometryState = value; }
		}

		/// <summary>La posición en el .shp de cada registro, -1 para los borrados.</summary>
		public override bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory)
		{
			if (!IsOpen())
				return false;
			if (bAssignMemory)
				ppFposArray = new int[m_pIndex.Count];
			for (int i = 0; i < m_pIndex.Count; i++)
				ppFposArray[i] = m_pIndex[i] < 0 ? -1 : m_pOffsets[m_pIndex[i]];
			return true;
		}

		public override cExtent GetExtent()
		{
			return m_oExtent;
		}

		#endregion

		#region Elements

		/// <summary>Tipo, número de puntos y partes, y extensión del registro (sin leer los puntos).</summary>
		public override bool GetElementDef(int index, cElement oElement)
		{
			byte[] pContent = MyReadContent(index);
			return pContent != null && ReadGeometryFromBytes(pContent, oElement, false, true);
		}

		/// <summary>La geometría del registro (y sus propiedades si se piden). La extensión solo se pone si falta.</summary>
		public override bool GetElement(int index, cElement oElement, bool bReadingProperties)
		{
			byte[] pContent = MyReadContent(index);
			if (pContent == null || !ReadGeometryFromBytes(pContent, oElement, true, oElement.pExtent == null))
				return false;
			return !bReadingProperties || GetElementProps(index, oElement);
		}

		/// <summary>
		/// Añade el elemento al final, con sus propiedades (oUseProperties, o las del elemento) en los campos
		/// del mismo nombre. Devuelve su índice, o -1 si el fichero es de solo lectura o el elemento no tiene
		/// puntos o no cabe en el tipo del fichero.
		/// </summary>
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
		{
			eShapeFileType eType = (m_oWriter != null) ? MyGetRecordType(oElement) : eShapeFileType.NullShape;
			if (eType == eShapeFileType.NullShape)
				return -1;
			int iPhys = m_pOffsets.Count;
			byte[] pContent = WriteGeometryToBytes(eType, oElement);
			m_pOffsets.Add((int)m_oShp.Length);
			m_pLengths.Add(pContent.Length);
			MyWriteRecord(iPhys, pContent);

			if (m_oDbf != null)
			{
				MyEnsureDbfField();
				m_oDbf.CreateRecord();
				MyWriteProperties(oUseProperties != null ? oUseProperties : oElement.pProperties, true);
				m_oDbf.SaveRecord();
			}
			m_pIndex.Add(iPhys);
			m_iRecordCount = m_pIndex.Count;
			return m_iRecordIndex = m_iRecordCount - 1;
		}

		/// <summary>
		/// Reescribe el registro en su sitio si cabe; si crece, va al final del .shp y su hueco queda como
		/// forma nula. Solo cambian los campos que tienen propiedad del mismo nombre.
		/// </summary>
		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
		{
			int iPhys = MyGetPhysical(index);
			eShapeFileType eType = (m_oWriter != null && iPhys >= 0) ? MyGetRecordType(oElement) : eShapeFileType.NullShape;
			if (eType == eShapeFileType.NullShape)
				return -1;
			byte[] pContent = WriteGeometryToBytes(eType, oElement);
			if (pContent.Length > m_pLengths[iPhys])
			{
				m_oShp.Position = m_pOffsets[iPhys] + 8;
				m_oWriter.Write((int)eShapeFileType.NullShape);
				m_pOffsets[iPhys] = (int)m_oShp.Length;
				m_pLengths[iPhys] = pContent.Length;
			}
			else
				// A shorter shape keeps the slot's length, so the records after it stay where the
				// .shx says; the tail is zeros.
				Array.Resize(ref pContent, m_pLengths[iPhys]);
			MyWriteRecord(iPhys, pContent);

			cProperty[] pProperties = (oUseProperties != null) ? oUseProperties : oElement.pProperties;
			if (pProperties != null && MyMoveDbf(iPhys))
			{
				MyWriteProperties(pProperties, false);
				m_oDbf.SaveRecord();
			}
			m_iRecordIndex = index;
			return index;
		}

		/// <summary>Marca el registro como forma nula y su fila .dbf como borrada; al reabrir ya no cuenta.</summary>
		public override bool DeleteElement(int index)
		{
			int iPhys = MyGetPhysical(index);
			if (m_oWriter == null || iPhys < 0)
				return false;
			m_oShp.Position = m_pOffsets[iPhys] + 8;
			m_oWriter.Write((int)eShapeFileType.NullShape);
			if (m_oDbf != null)
				m_oDbf.DeleteRecord(iPhys);
			m_pIndex[index] = -1;
			m_bModified = true;
			return true;
		}

		#endregion

		#region Shape records

		/// <summary>
		/// El contenido de un registro de forma tal como va en el .shp, sin su cabecera de 8 bytes: el tipo y
		/// la geometría del elemento en la disposición de ese tipo. Un punto lleva el primer punto; un polígono
		/// cierra sus anillos y los orienta (exteriores horarios, huecos antihorarios); los tipos M llevan
		/// medidas 0. Sin puntos, o con un tipo no soportado, es una forma nula.
		/// </summary>
		public static byte[] WriteGeometryToBytes(eShapeFileType eShapeType, cElement oElement)
		{
			int iBase = GetBaseCode(eShapeType), iDim = (int)eShapeType / 10;
			cParts oGeometry = oElement.Geometry;
			if (iBase == 0 || oGeometry.NumPoints <= 0 || oGeometry.pPoints == null)
				return BitConverter.GetBytes((int)eShapeFileType.NullShape);
			if (iBase == 5)
			{
				oGeometry = new cParts(oGeometry, eAssignDataModes.assignCOPY);
				oGeometry.CloseRings();
				oGeometry.FixCounterClockwiseRings();
			}
			cPart[] pParts = (iBase == 1 || iBase == 8)
				? new cPart[] { new cPart(oGeometry.pPoints, 0, iBase == 1 ? 1 : oGeometry.NumPoints) }
				: oGeometry.ToArray();

			cExtent oExtent = new cExtent(true, true);
			int iPoints = 0;
			foreach (cPart oPart in pParts)
			{
				for (int i = 0; i < oPart.NumPoints; i++)
					oExtent.Add(oPart.pElmPoints[oPart.StartIndex + i]);
				iPoints += oPart.NumPoints;
			}
			if (iDim != 1)
				oExtent.zLow = oExtent.zHigh = 0;

			MemoryStream oStream = new MemoryStream();
			BinaryWriter oWriter = new BinaryWriter(oStream);
			oWriter.Write((int)eShapeType);
			if (iBase != 1)
			{
				oWriter.Write(oExtent.xLow);
				oWriter.Write(oExtent.yLow);
				oWriter.Write(oExtent.xHigh);
				oWriter.Write(oExtent.yHigh);
				if (iBase != 8)
					oWriter.Write(pParts.Length);
				oWriter.Write(iPoints);
				// Shapefiles store where each part starts; the model keeps where it ends.
				for (int i = 0, iStart = 0; iBase != 8 && i < pParts.Length; iStart += pParts[i++].NumPoints)
					oWriter.Write(iStart);
			}
			foreach (cPart oPart in pParts)
				for (int i = 0; i < oPart.NumPoints; i++)
				{
					oWriter.Write(oPart.pElmPoints[oPart.StartIndex + i].x);
					oWriter.Write(oPart.pElmPoints[oPart.StartIndex + i].y);
				}
			// Z types carry the z range and values, a PointZ also its measure. M types carry a
			// zero measure range and values.
			if (iDim == 1)
			{
				if (iBase != 1)
				{
					oWriter.Write(oExtent.zLow);
					oWriter.Write(oExtent.zHigh);
				}
				foreach (cPart oPart in pParts)
					for (int i = 0; i < oPart.NumPoints; i++)
						oWriter.Write(oPart.pElmPoints[oPart.StartIndex + i].z);
			}
			if (iDim == 2 || (iDim == 1 && iBase == 1))
				for (int i = (iBase == 1) ? 2 : 0; i < iPoints + 2; i++)
					oWriter.Write(0.0);
			oWriter.Flush();
			return oStream.ToArray();
		}

		/// <summary>
		/// Lee el contenido de un registro de forma en el elemento: tipo, números de puntos y partes, la
		/// extensión con bExtent y los puntos (con z en los tipos Z) con bPoints. Falso para una forma nula,
		/// un tipo no soportado o un contenido corto.
		/// </summary>
		private static bool ReadGeometryFromBytes(byte[] p, cElement oElement, bool bPoints, bool bExtent)
		{
			eShapeFileType eType = (eShapeFileType)(p.Length >= 4 ? BitConverter.ToInt32(p, 0) : 0);
			int iBase = GetBaseCode(eType), iParts = 0, iPoints = 1, iXY = 4;
			oElement.Type = GetGeometryType(eType);
			if (iBase == 0)
				return false;
			if (iBase != 1)
			{
				if (p.Length < ((iBase == 8) ? 40 : 44))
					return false;
				iParts = (iBase == 8) ? 0 : BitConverter.ToInt32(p, 36);
				iPoints = BitConverter.ToInt32(p, (iBase == 8) ? 36 : 40);
				iXY = (iBase == 8) ? 40 : 44 + 4 * iParts;
			}
			bool bZ = (int)eType / 10 == 1;
			long lZ = iXY + 16L * iPoints + ((iBase == 1) ? 0 : 16);
			if (iParts < 0 || iPoints <= 0 || iXY + 16L * iPoints > p.Length || (bZ && lZ + 8L * iPoints > p.Length))
				return false;

			oElement.Geometry.NumPoints = iPoints;
			oElement.Geometry.NumParts = iParts;
			if (bExtent)
			{
				if (oElement.pExtent == null)
					oElement.pExtent = new cExtent();
				if (iBase == 1)
					oElement.pExtent.Copy(new tPoint3D(BitConverter.ToDouble(p, 4), BitConverter.ToDouble(p, 12), bZ ? BitConverter.ToDouble(p, 20) : 0));
				else
					oElement.pExtent.Copy(new cExtent(BitConverter.ToDouble(p, 4), BitConverter.ToDouble(p, 12), BitConverter.ToDouble(p, 20),
						BitConverter.ToDouble(p, 28), bZ ? BitConverter.ToDouble(p, (int)lZ - 16) : 0, bZ ? BitConverter.ToDouble(p, (int)lZ - 8) : 0));
			}
			if (!bPoints)
				return true;

			cParts oGeometry = oElement.Geometry;
			if (oGeometry.pPoints == null || oGeometry.pPoints.Length < iPoints)
				oGeometry.pPoints = new tPoint3D[iPoints];
			for (int i = 0; i < iPoints; i++)
			{
				oGeometry.pPoints[i].x = BitConverter.ToDouble(p, iXY + 16 * i);
				oGeometry.pPoints[i].y = BitConverter.ToDouble(p, iXY + 16 * i + 8);
				oGeometry.pPoints[i].z = bZ ? BitConverter.ToDouble(p, (int)lZ + 8 * i) : 0;
			}
			oGeometry.pIxParts = null;
			if (iParts > 1)
			{
				oGeometry.pIxParts = new int[iParts];
				for (int i = 0; i < iParts; i++)
					oGeometry.pIxParts[i] = (i + 1 < iParts) ? BitConverter.ToInt32(p, 44 + 4 * (i + 1)) : iPoints;
			}
			return true;
		}

		/// <summary>1 punto, 3 línea, 5 polígono, 8 multipunto (en sus formas Z y M); 0 para los demás.</summary>
		private static int GetBaseCode(eShapeFileType eType)
		{
			int iCode = (int)eType;
			return (iCode > 0 && iCode < 30 && (iCode % 10 == 1 || iCode % 10 == 3 || iCode % 10 == 5 || iCode % 10 == 8)) ? iCode % 10 : 0;
		}

		private static eGeometryTypes GetGeometryType(eShapeFileType eType)
		{
			switch (GetBaseCode(eType))
			{
				case 1:
				case 8: return eGeometryTypes.Point;
				case 3: return eGeometryTypes.Line;
				case 5: return eGeometryTypes.Polygon;
				default: return eGeometryTypes.Null;
			}
		}

		/// <summary>
		/// El tipo con que se guarda el elemento, o NullShape si no cabe. El primer elemento fija un tipo
		/// abierto (Z si el elemento es 3D); con HasGeometryState vale la familia del elemento en la dimensión
		/// del fichero; si no, el tipo del fichero, y líneas y polígonos se aceptan entre sí.
		/// </summary>
		private eShapeFileType MyGetRecordType(cElement oElement)
		{
			int iFamily = (oElement.Geometry.NumPoints <= 0) ? 0 : (oElement.Type == eGeometryTypes.Point) ? (oElement.Geometry.NumPoints > 1 ? 8 : 1)
				: (oElement.Type == eGeometryTypes.Line) ? 3 : (oElement.Type == eGeometryTypes.Polygon) ? 5 : 0;
			if (iFamily == 0)
				return eShapeFileType.NullShape;
			if (MyIsTypeOpen())
				m_eShapeType = (eShapeFileType)(iFamily + (oElement.Is3D() ? 10 : 0));
			int iBase = GetBaseCode(m_eShapeType);
			if (m_bHasGeometryState)
				return (eShapeFileType)(iFamily + (int)m_eShapeType - iBase);
			bool bPointFile = (iBase == 1 || iBase == 8);
			if (bPointFile != (iFamily == 1 || iFamily == 8) || (iBase == 1 && iFamily == 8))
				return eShapeFileType.NullShape;
			return m_eShapeType;
		}

		private bool MyIsTypeOpen()
		{
			return GetBaseCode(m_eShapeType) == 0;
		}

		/// <summary>Escribe el registro físico (cabecera y contenido) en su posición y amplía la extensión del fichero.</summary>
		private void MyWriteRecord(int iPhys, byte[] pContent)
		{
			m_oShp.Position = m_pOffsets[iPhys];
			WriteBigEndian(m_oWriter, iPhys + 1);
			WriteBigEndian(m_oWriter, m_pLengths[iPhys] / 2);
			m_oWriter.Write(pContent);
			cElement oShape = new cElement();
			if (ReadGeometryFromBytes(pContent, oShape, false, true))
				m_oExtent.Add(oShape.pExtent);
			m_bModified = true;
		}

		/// <summary>El contenido del registro del índice dado (y lo hace actual), o null si no existe o está borrado.</summary>
		private byte[] MyReadContent(int index)
		{
			int iPhys = MyGetPhysical(index);
			if (iPhys < 0)
				return null;
			m_iRecordIndex = index;
			m_oShp.Position = m_pOffsets[iPhys] + 8;
			return m_oReader.ReadBytes(m_pLengths[iPhys]);
		}

		private int ReadShapeCode(int iPhys)
		{
			if (m_pLengths[iPhys] < 4 || m_pOffsets[iPhys] + 12L > m_oShp.Length)
				return 0;
			m_oShp.Position = m_pOffsets[iPhys] + 8;
			return m_oReader.ReadInt32();
		}

		private int MyGetPhysical(int index)
		{
			return (index >= 0 && index < m_pIndex.Count) ? m_pIndex[index] : -1;
		}

		private void AddPhysical(int iOffset, int iLength)
		{
			m_pOffsets.Add(iOffset);
			m_pLengths.Add(iLength);
		}

		/// <summary>La cabecera de 100 bytes de .shp y .shx para un fichero de esa longitud en bytes.</summary>
		private byte[] GetHeader(int iFileLength)
		{
			MemoryStream oStream = new MemoryStream(ms_iHeaderSize);
			BinaryWriter oWriter = new BinaryWriter(oStream);
			WriteBigEndian(oWriter, ms_iFileCode);
			oWriter.Write(new byte[20]);
			WriteBigEndian(oWriter, iFileLength / 2);
			oWriter.Write(ms_iVersion);
			oWriter.Write(MyIsTypeOpen() ? 0 : (int)m_eShapeType);
			bool bEmpty = m_oExtent.IsDummy(), bZ = !bEmpty && m_oExtent.zLow <= m_oExtent.zHigh;
			oWriter.Write(bEmpty ? 0 : m_oExtent.xLow);
			oWriter.Write(bEmpty ? 0 : m_oExtent.yLow);
			oWriter.Write(bEmpty ? 0 : m_oExtent.xHigh);
			oWriter.Write(bEmpty ? 0 : m_oExtent.yHigh);
			oWriter.Write(bZ ? m_oExtent.zLow : 0);
			oWriter.Write(bZ ? m_oExtent.zHigh : 0);
			oWriter.Write(0.0);
			oWriter.Write(0.0);
			oWriter.Flush();
			return oStream.ToArray();
		}

		private static int ReadBigEndian(byte[] p, int i)
		{
			return (p[i] << 24) | (p[i + 1] << 16) | (p[i + 2] << 8) | p[i + 3];
		}

		private static void WriteBigEndian(BinaryWriter oWriter, int iValue)
		{
			oWriter.Write(new byte[] { (byte)(iValue >> 24), (byte)(iValue >> 16), (byte)(iValue >> 8), (byte)iValue });
		}

		#endregion

		#region Attributes

		/// <summary>Sitúa la .dbf en la fila del registro físico; falso si no hay .dbf, campos o fila.</summary>
		private bool MyMoveDbf(int iPhys)
		{
			if (iPhys < 0 || m_oDbf == null || m_oDbfFields == null || iPhys >= m_oDbf.GetRecordCount())
				return false;
			m_oDbf.MoveTo(iPhys);
			return true;
		}

		/// <summary>
		/// Pasa las propiedades a los campos de la fila actual de la .dbf, casándolas por nombre (también por
		/// sus 10 primeros caracteres, que es lo que guarda la .dbf). Con bAll los campos sin propiedad quedan
		/// vacíos; un valor que el campo no admite también.
		/// </summary>
		private void MyWriteProperties(cProperty[] pProperties, bool bAll)
		{
			if (m_oDbfFields == null)
				return;
			for (int i = 0; i < m_oDbfFields.Count; i++)
			{
				string sName = m_oDbfFields[i].Name;
				cProperty oProperty = cProperty.GetProperty(sName, pProperties);
				for (int j = 0; oProperty == null && pProperties != null && j < pProperties.Length; j++)
					if (pProperties[j] != null && pProperties[j].Name != null && pProperties[j].Name.Length > 10 && String.Compare(pProperties[j].Name.Substring(0, 10), sName, true) == 0)
						oProperty = pProperties[j];
				if (oProperty == null && !bAll)
					continue;
				try { m_oDbf.SetFieldValue(i, oProperty != null ? oProperty.Value : null); }
				catch (Exception) { m_oDbf.SetFieldValue(i, null); }
			}
		}

		/// <summary>
		/// Una .dbf sin campos no guarda filas, así que a una nueva se le da el campo "Id" antes de su primer
		/// registro (como hacen otras herramientas).
		/// </summary>
		private void MyEnsureDbfField()
		{
			if (m_oDbfFields == null && m_oDbf.AddField("Id", ePropertyTypes.Integer, 11, 0) != -1)
			{
				m_oDbfFields = m_oDbf.GetTableDef();
				m_oFields = null;
			}
		}

		private static int GetDbfFieldCount(string sDbf)
		{
			byte[] p = new byte[12];
			using (FileStream oStream = File.OpenRead(sDbf))
				if (oStream.Read(p, 0, 12) < 12)
					return 0;
			return Math.Max(0, (p[8] + 256 * p[9] - 32) / 32);
		}

		#endregion
	}
}
