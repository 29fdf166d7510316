using System;
using System.Collections;
using LORVETEC.Graphics.GeomEngine.GpcPrograms;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Las salidas de un paso de geoproceso: un cGpcOutputBuffer por cada resultado de entrada, todos en
	/// memoria o todos en archivo temporal según se creó el grupo. Dispatch entrega los resultados;
	/// Dispose los libera, así que los resultados sólo valen hasta entonces.
	/// </summary>
	public class cGpcOutputBufferGroup : IDisposable
	{
		private readonly cGeoProcessorCtrl m_oGpcContext;
		private readonly bool m_bBufferToFile;
		private ArrayList m_oBuffers = new ArrayList();

		public cGpcOutputBufferGroup(cGeoProcessorCtrl oGpcContext, bool bBufferToFile)
		{
			m_oGpcContext = oGpcContext;
			m_bBufferToFile = bBufferToFile;
		}

		/// <summary>El diagrama del paso; de él toman los buffers la configuración ECF.</summary>
		public cGeoProcessorCtrl GpcContext
		{
			get { return m_oGpcContext; }
		}

		/// <summary>Buffer para la salida de un resultado, con su misma estructura de tabla.</summary>
		public cGpcOutputBuffer CreateInstance(cGpcResult oSource)
		{
			return CreateInstance(oSource, oSource, 0);
		}

		/// <summary>
		/// Buffer para la salida de un resultado, con la estructura de tabla de oBrut. Con iFixedCount
		/// mayor que cero el buffer en memoria reserva ese número de elementos. Su id es su orden en el
		/// grupo.
		/// </summary>
		public cGpcOutputBuffer CreateInstance(cGpcResult oSource, cGpcResult oBrut, int iFixedCount)
		{
			cGpcOutputBuffer oBuffer = new cGpcOutputBuffer(this, m_oBuffers.Count, oSource, oBrut, m_bBufferToFile, iFixedCount);
			m_oBuffers.Add(oBuffer);
			return oBuffer;
		}

		/// <summary>Termina cada buffer y devuelve sus resultados, en el orden en que se crearon.</summary>
		public cGpcResult[] Dispatch()
		{
			cGpcResult[] pResults = new cGpcResult[m_oBuffers.Count];
			for (int i = 0; i < pResults.Length; i++)
				pResults[i] = ((cGpcOutputBuffer)m_oBuffers[i]).Dispatch();
			return pResults;
		}

		/// <summary>Libera cada buffer (y su archivo temporal); una segunda llamada no hace nada.</summary>
		public void Dispose()
		{
			foreach (cGpcOutputBuffer oBuffer in m_oBuffers)
			{
				oBuffer.Dispose();
				GC.SuppressFinalize(oBuffer);
			}
			m_oBuffers.Clear();
		}
	}
}
