using System;
using System.Collections;
using LORVETEC.Graphics.GeomEngine;

namespace LORVETEC.Catalog.GeoSQL
{
	/// <summary>
	/// Filtra elementos con una condición WHERE (GeoSQLHandler.ResolveSQLWhere): los de una lista, los de un cGisFile o
	/// los registros de un IGisRecordset. Devuelve los que cumplen todas las sentencias de la condición (una condición
	/// vacía las cumple todas); los elementos borrados no se devuelven nunca. Un error de sintaxis se lanza tal cual.
	/// mConvAttrToFdNames (puede ser null) traduce los nombres de atributo de la condición a nombres de campo.
	/// </summary>
	public static class GeoSQLFilter
	{
		/// <summary>Avance del filtrado: tras cada elemento, (elementos recorridos, total).</summary>
		public static event cGpcProgressDlg.PercentDoneEventHandler OnPercentDone;

		internal static void RaisePercentDone(int iIndex, int iCount)
		{
			cGpcProgressDlg.PercentDoneEventHandler fn = OnPercentDone;
			if (fn != null) fn(iIndex, iCount);
		}

		/// <summary>
		/// Los registros del recordset que cumplen la condición, como elementos con su tipo, sus propiedades (y las de la
		/// tabla enlazada oGeoLkInfo, si se da) y su índice en id, pero sin la geometría. El registro actual no cambia.
		/// </summary>
		public static cElements EvalSQL(string sSQL, IGisRecordset oRecordset, cRelGeoDBInfo oGeoLkInfo)
		{
			GeoSQLHandler oHandler = GeoSQLHandler.ResolveSQLWhere(sSQL);
			cElements oResult = new cElements();
			int iCurrent = oRecordset.GetCurrentIpos();
			for (int i = 0, c = oRecordset.GetRecordCount(); i < c; )
			{
				cElement oElement = new cElement();
				oElement.id = i;
				oElement.pExtent = new cExtent();
				oRecordset.GetElementDef(i, oElement);
				oRecordset.GetElementProps(i, oElement);
				if (oGeoLkInfo != null) oGeoLkInfo.LoadLkElementProps(oElement);
				if (Matches(oHandler, oElement, null)) oResult.Add(oElement);
				RaisePercentDone(++i, c);
			}
			if (iCurrent >= 0 && iCurrent < oRecordset.GetRecordCount()) oRecordset.MoveTo(iCurrent);
			return oResult;
		}

		/// <summary>
		/// Los elementos del archivo que cumplen la condición, cargados con sus propiedades (el archivo añade las de sus
		/// tablas enlazadas; si no tiene, se añaden las de oGeoLkInfo, si se da).
		/// </summary>
		public static cElements EvalSQL(string sSQL, cGisFile oGisFile, cRelGeoDBInfo oGeoLkInfo, Hashtable mConvAttrToFdNames)
		{
			GeoSQLHandler oHandler = GeoSQLHandler.ResolveSQLWhere(sSQL);
			cElements oResult = new cElements();
			cFeatureCursor oCursor = oGisFile.FeatureCursor;
			bool bLoadLk = (oGeoLkInfo != null && !oGisFile.HasLkHandlers());
			for (int i = 0, c = oCursor.NumElements; i < c; )
			{
				cElement oElement = oCursor.GetElement(i, true);
				if (bLoadLk) oGeoLkInfo.LoadLkElementProps(oElement);
				if (Matches(oHandler, oElement, mConvAttrToFdNames)) oResult.Add(oElement);
				RaisePercentDone(++i, c);
			}
			return oResult;
		}

		/// <summary>Los elementos de la lista que cumplen la condición (las posiciones null se saltan).</summary>
		public static cElements EvalSQL(string sSQL, cElements oElements, Hashtable mConvAttrToFdNames)
		{
			GeoSQLHandler oHandler = GeoSQLHandler.ResolveSQLWhere(sSQL);
			cElements oResult = new cElements();
			for (int i = 0, c = oElements.Count; i < c; )
			{
				cElement oElement = oElements[i];
				if (oElement != null && Matches(oHandler, oElement, mConvAttrToFdNames)) oResult.Add(oElement);
				RaisePercentDone(++i, c);
			}
			return oResult;
		}

		private static bool Matches(GeoSQLHandler oHandler, cElement oElement, Hashtable mConvAttrToFdNames)
		{
			if ((oElement.State & eGeometryStates.Deleted) != 0) return false;
			foreach (GeoSQLDef oDef in oHandler.SQLDefs)
				if (!oDef.EvalSQL(oElement, mConvAttrToFdNames)) return false;
			return true;
		}
	}
}
