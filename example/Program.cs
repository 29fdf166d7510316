/*
 * Reads the GIS source named by the first command-line argument and prints its header, its field
 * definitions, and then every element with its points and properties. The exit code is 2 when no
 * argument is given, 1 when the source won't open or anything throws, and 0 on success. The
 * finally block closes the file on every path, including the early return after a failed open.
 */
using System;
using System.Globalization;
using LORVETEC.Graphics.GeomEngine;

namespace LORVETEC.Example
{
	/// <summary>
	/// Abre el origen indicado en la línea de órdenes con cGisFile y muestra su tipo, número de registros,
	/// extensión y campos, y después el tipo, los puntos y las propiedades de cada elemento.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] pArgs)
		{
			if (pArgs.Length < 1)
			{
				Console.Error.WriteLine("Uso: lorvetec-info <origen>");
				return 2;
			}

			// Invariant culture makes the coordinates and extent print with a decimal point
			// whatever the system locale is.
			CultureInfo oCulture = CultureInfo.InvariantCulture;
			cGisFile oFile = new cGisFile();
			try
			{
				if (!oFile.Open(pArgs[0], true, false))
				{
					Console.Error.WriteLine("No se pudo abrir " + pArgs[0]);
					return 1;
				}

				IGisRecordset oRecordset = oFile.Recordset;
				cExtent oExtent = oRecordset.GetExtent();
				Console.WriteLine("Origen: {0}", oFile.SourceName);
				Console.WriteLine("Tipo: {0} (tipo shape {1})", oFile.SourceType, (int)oRecordset.GetShapeType());
				Console.WriteLine("Registros: {0}", oRecordset.GetRecordCount());
				if (oExtent != null)
					Console.WriteLine(string.Format(oCulture, "Extensión: {0} {1} {2} - {3} {4} {5}", oExtent.xLow, oExtent.yLow, oExtent.zLow, oExtent.xHigh, oExtent.yHigh, oExtent.zHigh));
				foreach (cFieldDef oField in oFile.GetTableDef())
					Console.WriteLine("Campo: {0} {1} {2}.{3}", oField.Name, cFieldDef.GetObjectType(oField.Type).Name, oField.Width, oField.Decimals);

				// The element count is read once, before the first iteration.
				for (int i = 0, n = oFile.FeatureCursor.NumElements; i < n; i++)
				{
					cElement oElement = oFile.FeatureCursor.GetElement(i, true);
					// The state flags are cast to int and printed in hexadecimal, so combined
					// flags appear as a single number.
					Console.WriteLine("[{0}] {1} estado=0x{2:X} puntos={3} partes={4}", i, TypeName(oElement.Type), (int)oElement.State, oElement.Geometry.NumPoints, oElement.Geometry.GetSafeNumParts());
					for (int j = 0; j < oElement.Geometry.NumPoints; j++)
					{
						tPoint3D oPoint = oElement.Geometry.pPoints[j];
						Console.WriteLine(string.Format(oCulture, "    {0} {1} {2}", oPoint.x, oPoint.y, oPoint.z));
					}
					// When an element has no property list, only its points are printed.
					if (oElement.pProperties != null)
						foreach (cProperty oProperty in oElement.pProperties)
							Console.WriteLine("    {0} = {1}", oProperty.Name, cFieldDef.ToStringValue(oProperty.Value, ";"));
				}
				return 0;
			}
			catch (Exception oError)
			{
				Console.Error.WriteLine("Error: " + oError.Message);
				return 1;
			}
			finally
			{
				// Close also runs when Open returned false.
				oFile.Close();
			}
		}

		private static string TypeName(eGeometryTypes eType)
		{
			switch (eType)
			{
				case eGeometryTypes.Point: return "Punto";
				case eGeometryTypes.Line: return "Línea";
				case eGeometryTypes.Polygon: return "Polígono";
				// Any geometry type other than point, line or polygon is shown as "Nulo".
				default: return "Nulo";
			}
		}
	}
}
