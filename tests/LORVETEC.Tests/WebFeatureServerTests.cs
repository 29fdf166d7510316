/*
 * Tests cWebFileIO, reached through cGisFile, against a separate server process. The constructor
 * writes a shapefile of three 10 by 10 squares at x 0, 20 and 40, with Codigo 1 to 3, Nombre
 * "norte", "norte", "sur" and Valor 0.5, 1.5, 2.5. It then finds the server executable by walking
 * up from the test assembly's folder, starts it on a free loopback port and waits for its first
 * output line. Dispose closes the server's input, kills it if it has not exited within ten
 * seconds, and deletes the folder. The tests compare remote reads with the local shapefile, check
 * searches answered by the server, list the served features, and check open failures.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LORVETEC.Graphics.GeomEngine;
using Xunit;

namespace LORVETEC.Tests
{
	/// <summary>
	/// cWebFileIO through cGisFile against the feature server stand-in (stubs/FeatureServer), started
	/// for each test on a free port and serving a polygon shapefile of three squares as "parcelas".
	/// </summary>
	public class WebFeatureServerTests : IDisposable
	{
		/// <summary>
		/// The path is only chosen here; the constructor creates the folder.
		/// </summary>
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "web_" + Guid.NewGuid().ToString("N"));
		private readonly string m_sShapefile;
		private readonly Process m_oServer;
		private readonly int m_iPort;

		public WebFeatureServerTests()
		{
			Directory.CreateDirectory(m_sFolder);
			m_sShapefile = Path.Combine(m_sFolder, "parcelas.shp");
			using (cShpFileIO oShp = new cShpFileIO())
			{
				Assert.True(oShp.Create(m_sShapefile, eShapeFileType.Polygon));
				oShp.AddField("Codigo", ePropertyTypes.Integer, 9, 0);
				oShp.AddField("Nombre", ePropertyTypes.String, 20, 0);
				oShp.AddField("Valor", ePropertyTypes.Double, 12, 3);
				for (int i = 0; i < 3; i++)
				{
					cElement oSquare = new cElement();
					oSquare.Type = eGeometryTypes.Polygon;
					double x = 20 * i;
					// Each ring closes on its first point, giving five points; square i spans x
					// 20i to 20i+10 and y 0 to 10.
					oSquare.Geometry.Add(new[] { new tPoint3D(x, 0, 0), new tPoint3D(x, 10, 0), new tPoint3D(x + 10, 10, 0), new tPoint3D(x + 10, 0, 0), new tPoint3D(x, 0, 0) }, true);
					oSquare.pProperties = new[] { new cProperty("Codigo", ePropertyTypes.Integer, i + 1),
						new cProperty("Nombre", ePropertyTypes.String, i < 2 ? "norte" : "sur"), new cProperty("Valor", ePropertyTypes.Double, i + 0.5) };
					// AppendElement returns the new record's index, so the squares take records 0,
					// 1 and 2 in order.
					Assert.Equal(i, oShp.AppendElement(oSquare, null));
				}
			}

			// The stand-in, built by test.sh in its own folder above the tests' output.
			const string sExe = "stubs/FeatureServer/bin/Release/net48/FeatureServer.exe";
			string sRoot = Path.GetDirectoryName(typeof(WebFeatureServerTests).Assembly.Location);
			// Each pass moves one folder up until the relative executable path resolves.
			while (!File.Exists(Path.Combine(sRoot, sExe)))
				sRoot = Path.GetDirectoryName(sRoot);
			m_iPort = FreePort();
			// The arguments are the executable path, the port and the shapefile path, with both
			// paths quoted.
			ProcessStartInfo oStart = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(sRoot, sExe), m_iPort, m_sShapefile));
			oStart.UseShellExecute = false;
			// Input is redirected so Dispose can end the server by closing it, and output so the
			// constructor can read the readiness line.
			oStart.RedirectStandardInput = oStart.RedirectStandardOutput = true;
			m_oServer = Process.Start(oStart);
			// Its first line says it is listening.
			Assert.StartsWith("Sirviendo", m_oServer.StandardOutput.ReadLine());
		}

		public void Dispose()
		{
			// Closing its input ends the server.
			m_oServer.StandardInput.Close();
			// The server is given up to ten seconds to exit.
			if (!m_oServer.WaitForExit(10000))
				m_oServer.Kill();
			m_oServer.Dispose();
			Directory.Delete(m_sFolder, true);
		}

		/// <summary>A port the system hands out, released again at once.</summary>
		private static int FreePort()
		{
			// Port 0 lets the system pick a free port; stopping the listener releases it for the
			// server to bind.
			TcpListener oProbe = new TcpListener(IPAddress.Loopback, 0);
			oProbe.Start();
			int iPort = ((IPEndPoint)oProbe.LocalEndpoint).Port;
			oProbe.Stop();
			return iPort;
		}

		private string Source(string sFeatureName)
		{
			return Source(m_iPort, sFeatureName);
		}

		private static string Source(int iPort, string sFeatureName)
		{
			// The source is a semicolon-separated list of key=value pairs naming the server type,
			// the service URL and the feature.
			return string.Format("FeatureServerType=WebService;Url=http://127.0.0.1:{0}/WebFeatureService.asmx;FeatureName={1}", iPort, sFeatureName);
		}

		private static int[] Codes(cElements oElements)
		{
			// The cast requires Codigo to come back as an int, and the sort makes the result
			// order-independent.
			return oElements.Cast<cElement>().Select(o => (int)o.GetProperty("Codigo").Value).OrderBy(i => i).ToArray();
		}

		[Fact]
		public void Open_ReadsEveryElementWithItsPropertiesAsTheServedSource()
		{
			cGisFile oLocal = new cGisFile(), oRemote = new cGisFile();
			try
			{
				Assert.True(oLocal.Open(m_sShapefile, true, false));
				Assert.True(oRemote.Open(Source("parcelas"), true, false));
				Assert.Equal(eSourceTypes.WebFile, oRemote.SourceType);
				Assert.IsType<cWebFileIO>(oRemote.Recordset);
				Assert.Equal(oLocal.Recordset.GetShapeType(), oRemote.Recordset.GetShapeType());
				Assert.Equal(oLocal.pBounds.ToString(), oRemote.pBounds.ToString());
				Assert.Equal(oLocal.GetTableDef().GetFieldNames(), oRemote.GetTableDef().GetFieldNames());
				Assert.Equal(oLocal.GetTableDef().Cast<cFieldDef>().Select(o => o.Type), oRemote.GetTableDef().Cast<cFieldDef>().Select(o => o.Type));
				Assert.Equal(3, oRemote.FeatureCursor.NumElements);
				for (int i = 0; i < 3; i++)
				{
					cElement oExpected = oLocal.FeatureCursor.GetElement(i, true), oRead = oRemote.FeatureCursor.GetElement(i, true);
					Assert.Equal(oExpected.Type, oRead.Type);
					Assert.True(oExpected.Geometry.AreEquals(oRead.Geometry));
					Assert.Equal(oExpected.GetExtent().ToString(), oRead.GetExtent().ToString());
					// The table's fields; the system field "shape" has no web property type.
					foreach (cFieldDef oField in oLocal.GetTableDef().Cast<cFieldDef>().Where(o => o.IsNormalType()))
					{
						object oValue = oRead.GetProperty(oField.Name).Value;
						Assert.Equal(oExpected.GetProperty(oField.Name).Value, oValue);
						// Comparing types as well as values checks that Integer fields stay int
						// and Double fields stay double after the round trip.
						Assert.Equal(oExpected.GetProperty(oField.Name).Value.GetType(), oValue.GetType());
					}
				}
			}
			finally { oLocal.Close(); oRemote.Close(); }
		}

		[Fact]
		public void Search_ByExtentElementAndSqlAndDistinctValues_AreAnsweredByTheServer()
		{
			cGisFile oRemote = new cGisFile();
			try
			{
				Assert.True(oRemote.Open(Source("parcelas"), true, false));
				cElements oFound = oRemote.Search("Nombre = 'norte'");
				// Squares 1 and 2 carry "norte".
				Assert.Equal(new[] { 1, 2 }, Codes(oFound));
				// Each square's closed ring has five points.
				Assert.Equal(5, oFound[0].Geometry.NumPoints);

				IGisRecordset oRecordset = oRemote.Recordset;
				Assert.Equal(new[] { "norte", "sur" }, oRecordset.GetDistinctFieldValues("Nombre", null, null).Cast<string>().OrderBy(s => s));
				// Valor above 1 holds for 1.5 and 2.5, so Codigo 2 and 3.
				Assert.Equal(new[] { 2, 3 }, oRecordset.GetDistinctFieldValues("Codigo", "Valor > 1", null).Cast<int>().OrderBy(i => i));
				ArrayList pPairs = oRecordset.GetDistinctFieldValues(new[] { "Nombre", "Codigo" }, "Codigo < 3", null);
				// Each entry is an object array holding the values in the order the fields were
				// asked for.
				Assert.Equal(new[] { "norte|1", "norte|2" }, pPairs.Cast<object[]>().Select(p => p[0] + "|" + p[1]).OrderBy(s => s));

				// By extent, and by element: a line across the third square only, sent with its
				// geometry and no properties.
				Assert.Equal(new[] { 1, 2 }, Codes(oRemote.Search(new cExtent(5, 5, 25, 25, 0, 0), eSearchingModes.INTERSECTS, null)));
				Assert.Equal(new[] { 2 }, Codes(oRemote.Search(new cExtent(5, 5, 25, 25, 0, 0), eSearchingModes.INTERSECTS, "Codigo > 1")));
				cElement oLine = new cElement();
				oLine.Type = eGeometryTypes.Line;
				oLine.Geometry.Add(new[] { new tPoint3D(45, -5, 0), new tPoint3D(45, 15, 0) }, true);
				// The vertical line at x 45 from y -5 to 15 crosses square 3 only.
				Assert.Equal(new[] { 3 }, Codes(oRemote.Search(oLine, eSearchingModes.INTERSECTS, null)));
			}
			finally { oRemote.Close(); }
		}

		[Fact]
		public void Search_InLocalCoordinates_SendsTheSourcesAndLeavesTheCallersExtentAndElementAsTheyWere()
		{
			tPoint3D oOrigin = new tPoint3D(1000, 2000, 0);
			// The first delegate applies the transform with oOrigin and the second resets it; here
			// a source coordinate equals the local one plus the origin.
			cGisFile oRemote = new cGisFile(o => { o.ApplyGorgTransform(0, 0, oOrigin); return o; }, o => { o.ResetGorgTransform(0, 0, oOrigin); return o; });
			try
			{
				Assert.True(oRemote.Open(Source("parcelas"), true, false));
				cExtent oExtent = new cExtent(-995, -1995, -975, -1975, 0, 0);
				// Local -995..-975 by -1995..-1975 plus the origin (1000,2000) is 5..25 by 5..25
				// at the source, the same box as in the previous test.
				Assert.Equal(new[] { 1, 2 }, Codes(oRemote.Search(oExtent, eSearchingModes.INTERSECTS, null)));
				Assert.Equal(new[] { -995.0, -1995, -975, -1975 }, new[] { oExtent.xLow, oExtent.yLow, oExtent.xHigh, oExtent.yHigh });
				cElement oLine = new cElement();
				oLine.Type = eGeometryTypes.Line;
				// Local x -955 is x 45 at the source, crossing square 3 only.
				oLine.Geometry.Add(new[] { new tPoint3D(-955, -2005, 0), new tPoint3D(-955, -1985, 0) }, true);
				Assert.Equal(new[] { 3 }, Codes(oRemote.Search(oLine, eSearchingModes.INTERSECTS, null)));
				Assert.Equal(new tPoint3D(-955, -2005, 0), oLine.Geometry.pPoints[0]);
			}
			finally { oRemote.Close(); }
		}

		[Fact]
		public void AvailableWebFeatures_ListsTheServedFeature()
		{
			byte[] pNames = cWebFileIO.AvailableWebFeatures(string.Empty, string.Empty, string.Format("http://127.0.0.1:{0}/WebFeatureService.asmx", m_iPort));
			Assert.Equal("parcelas", System.ClassHelper.ToString(pNames, 0));
			// The result is the single name plus one byte beyond it.
			Assert.Equal("parcelas".Length + 1, pNames.Length);
		}

		[Fact]
		public void Open_FailsForAMissingServerAndAnUnknownFeature()
		{
			cGisFile oRemote = new cGisFile();
			// FreePort returns a port with nothing listening on it, so the connection fails and
			// the file stays closed.
			Exception oError = Assert.Throws<Exception>(() => oRemote.Open(Source(FreePort(), "parcelas"), true, false));
			Assert.StartsWith("No ha sido posible abrir el fichero RMT", oError.Message);
			Assert.False(oRemote.IsOpen());

			// The server's fault comes back in the message, and the recordset stays free to open another feature.
			IGisRecordset oRecordset = IGisRecordset.RcstOfSource(Source("caminos"));
			oError = Assert.Throws<Exception>(() => oRecordset.Open(Source("caminos"), true));
			Assert.StartsWith("No ha sido posible abrir el fichero RMT", oError.Message);
			Assert.Contains("La entidad caminos no se sirve", oError.Message);
			// After the failure, the same recordset object opens the served feature.
			Assert.True(oRecordset.Open(Source("parcelas"), true));
			Assert.Equal(3, oRecordset.GetRecordCount());
			oRecordset.Close();
		}
	}
}
