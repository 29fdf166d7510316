using System;
using System.Collections;
using System.Windows.Forms;
using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Recordset de archivos AutoCAD DWG (y DXF) a través de un componente DWG externo. Ninguno se
	/// conoce en esta versión: CheckComponentHandler responde false, y quien lo llama sigue por su
	/// camino sin componente (DXF con cDxfFileIO, ningún lector para DWG). Sin componente el
	/// recordset no abre ni crea nada y responde como uno cerrado y vacío.
	/// </summary>
	public class cDwgFileIO : IGisRecordset
	{
		/// <summary>
		/// Si ya se avisó al usuario de que falta el componente; se avisa una vez por sesión, no en
		/// cada DXF que se abre.
		/// </summary>
		private static bool ms_bPrompted = false;

		/// <summary>
		/// Indica si está instalado el componente DWG. Con bPrompt, si falta se avisa al usuario (sólo
		/// en una sesión interactiva, para no bloquear procesos sin escritorio).
		/// </summary>
		public static bool CheckComponentHandler(bool bPrompt)
		{
			if (bPrompt && !ms_bPrompted && Environment.UserInteractive)
			{
				ms_bPrompted = true;
				MessageBox.Show(ResourceHelper.GetString("Documents.PromptDwgNotInstalled"), ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			return false;
		}

		public override bool Open(string sSourceName, bool bReadOnly)
		{
			throw new Exception(ResourceHelper.GetString("Documents.PromptDwgNotInstalled"));
		}

		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			throw new Exception(ResourceHelper.GetString("Documents.PromptDwgNotInstalled"));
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
