using System;
using System.Collections;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Recordset de los juegos de ficheros FICC (.a, .p, .s, .t, .x). No se dispone de la
	/// descripción del formato: abrir o crear avisa, como el caso por defecto de
	/// IGisRecordset.RcstOfSource, de que el formato no está implementado, y el recordset responde
	/// como uno cerrado y vacío.
	/// </summary>
	public class cFICCFileIO : IGisRecordset
	{
		public override bool Open(string sSourceName, bool bReadOnly)
		{
			throw new Exception(string.Format("IO de formato CAD/GIS para {0} no implementado todavía", sSourceName));
		}

		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			throw new Exception(string.Format("IO de formato CAD/GIS para {0} no implementado todavía", sSourceName));
		}

		public override void Close()						{ }
		public override bool IsOpen()						{ return false; }
		public override string GetSourceName()				{ return string.Empty; }
		public override string GetTableName()				{ return string.Empty; }
		public override cFieldsDef GetTableDef()			{ return (m_oFields ?? (m_oFields = new cFieldsDef())); }
		public override int GetRecordCount()				{ return 0; }
		public override object GetFieldValue(int index)		{ return null; }
		public override void MoveTo(int index)				{ }
		public override eShapeFileType GetShapeType()		{ return eShapeFileType.NullShape; }
		public override bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory) { return false; }
		public override bool GetElementDef(int index, cElement oElement) { return false; }
		public override bool GetElement(int index, cElement oElement, bool bReadingProperties) { return false; }
		public override cExtent GetExtent()					{ return new cExtent(true); }
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties) { return -1; }
		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties) { return -1; }
		public override bool DeleteElement(int index)		{ return false; }
	}
}
