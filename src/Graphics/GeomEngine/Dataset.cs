using System;
using System.Data;
using System.Globalization;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Datos que edita cGisFileFactoryDlg: la tabla de atributos de la capa a crear (cFieldDef) y
	/// los parámetros de usuario del formato (cParameterDef).
	/// </summary>
	[Serializable]
	public class Dataset : DataSet
	{
		/// <summary>
		/// Los atributos de la capa, con las columnas Name, Type ((int)ePropertyTypes) y Width en ese
		/// orden. Una fila nueva es de tipo texto mientras no se elija otro.
		/// </summary>
		[Serializable]
		public class cFieldDefDataTable : DataTable
		{
			public cFieldDefDataTable() : base("cFieldDef")
			{
				this.Columns.Add("Name", typeof(string));
				this.Columns.Add("Type", typeof(int)).DefaultValue = (int)ePropertyTypes.Text;
				this.Columns.Add("Width", typeof(int));
			}
		}

		/// <summary>
		/// Los parámetros de usuario del formato, pares Name y Value de texto ("Precision", "1000").
		/// </summary>
		[Serializable]
		public class cParameterDefDataTable : DataTable
		{
			public cParameterDefDataTable() : base("cParameterDef")
			{
				this.Columns.Add("Name", typeof(string));
				this.Columns.Add("Value", typeof(string));
			}
		}

		private cFieldDefDataTable m_oFieldDef;
		private cParameterDefDataTable m_oParameterDef;

		public Dataset()
		{
			this.DataSetName = "Dataset";
			this.Locale = CultureInfo.InvariantCulture;
			this.Tables.Add(m_oFieldDef = new cFieldDefDataTable());
			this.Tables.Add(m_oParameterDef = new cParameterDefDataTable());
		}

		public Dataset.cFieldDefDataTable cFieldDef
		{
			get { return m_oFieldDef; }
		}

		public Dataset.cParameterDefDataTable cParameterDef
		{
			get { return m_oParameterDef; }
		}
	}
}
