using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Recordset sobre modelos digitales del terreno MDTop DIGI (MDT): el formato binario DIGI de
	/// cDigiFileIO con el terreno como triángulos 3D, cada uno un anillo cerrado de 4 puntos con la
	/// cota en cada vértice (el último repite el primero, como los escribe cMesh). El origen y el
	/// divisor van, como en DIGI, al fichero del mismo nombre terminado en "org" ("a.mdtorg").
	/// </summary>
	internal class cMdtFileIO : cDigiFileIO
	{
		public override eShapeFileType GetShapeType()
		{
			return eShapeFileType.PolygonZ;
		}

		/// <summary>
		/// Añade un registro DIGI por triángulo del elemento; cualquier otra geometría se rechaza.
		/// </summary>
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
		{
			CheckTriangles(oElement);
			return base.AppendElement(oElement, oUseProperties);
		}

		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
		{
			// Checked before the base marks the old record deleted, so a rejected element leaves
			// the file as it was.
			CheckTriangles(oElement);
			return base.UpdateElement(index, oElement, oUseProperties);
		}

		/// <summary>
		/// Comprueba que el elemento es un polígono cuyas partes son todas triángulos: anillos
		/// cerrados de 4 puntos.
		/// </summary>
		private void CheckTriangles(cElement oElement)
		{
			bool bValid = (oElement.Type == eGeometryTypes.Polygon && oElement.Geometry.NumPoints > 0);
			for (int i = 0, n = oElement.Geometry.GetSafeNumParts(); bValid && i < n; ++i)
			{
				cPart oPart = new cPart(oElement, i);
				bValid = (oPart.NumPoints == 4 && oPart.IsClosed());
			}
			if (!bValid)
				throw new Exception(string.Format("El MDT '{0}' sólo admite triángulos 3D (anillos cerrados de 4 puntos)", GetSourceName()));
		}
	}
}
