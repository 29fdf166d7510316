/*
 * Runs the geoprocessing pieces: junctions that split layers by filter, a plug-in program derived
 * from IGpcProgram, the XML form of program parameters and of whole diagrams, and the drawing of
 * the node control. Input builds in-memory point layers, and Names prints a result as id:nombre
 * pairs; most assertions compare those strings. cFilterProgram records the progress seen at each
 * element check and whether OnFinalize ran, so tests can follow how a diagram runs and frees its
 * programs. Diagram writes the XML of a full diagram, which Load reads into a cGeoProcessorCtrl.
 * The junction's right links are passed in, so one test can drop a branch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using LORVETEC.Catalog.GeoModel;
using LORVETEC.Data;
using LORVETEC.Graphics.GeomEngine;
using LORVETEC.Graphics.GeomEngine.GeoProcessor;
using LORVETEC.Graphics.GeomEngine.GpcPrograms;
using Xunit;

namespace LORVETEC.Tests
{
	public class GeoProcessingRunTests
	{
		#region Helpers

		/// <summary>
		/// Shared field definitions: tipo as an integer of width 9 and nombre as a string of width
		/// 20. Each element gets its own properties from ToProperties.
		/// </summary>
		private static readonly cFieldsDef ms_oDef = new cFieldsDef(new cFieldDef("tipo", ePropertyTypes.Integer, 9), new cFieldDef("nombre", ePropertyTypes.String, 20));

		/// <summary>A layer in memory: one point per "tipo", named e0, e1...; a null tipo is a deleted element.</summary>
		private static cGpcResult Input(params int?[] pTipos)
		{
			cElements oList = new cElements();
			for (int i = 0; i < pTipos.Length; i++)
			{
				cElement o = new cElement();
				o.Type = eGeometryTypes.Point;
				o.id = i;
				// Element i is the point (i, 10·i, 0), and its id is its place in the list.
				o.Geometry.Add(new[] { new tPoint3D(i, 10 * i, 0) }, true);
				o.pProperties = ms_oDef.ToProperties();
				// A null tipo is stored as 0, and the element is then marked deleted, so filters
				// never see it.
				o.SetProperty("tipo", pTipos[i] ?? 0);
				o.SetProperty("nombre", "e" + i);
				if (pTipos[i] == null)
					o.State |= eGeometryStates.Deleted;
				oList.Add(o);
			}
			// The result sends output to "/tmp/salida/" under the feature name "capa", which the
			// junction tests expect to carry through.
			return new cGpcResult(new cGisFile(oList, true, ms_oDef, false), "/tmp/salida/", "capa", null);
		}

		/// <summary>"id:nombre" of each element of the result.</summary>
		private static string Names(cGpcResult oResult)
		{
			cFeatureCursor fc = oResult.GisFile.FeatureCursor;
			// For example, Input(1, 2) prints "0:e0,1:e1"; an empty result prints "".
			return string.Join(",", Enumerable.Range(0, fc.NumElements).Select(i => fc.GetElement(i, true)).Select(o => o.id + ":" + o.GetProperty("nombre").Value));
		}

		private static cEcfConfiguration OpenEcf()
		{
			cEcfConfiguration oEcf = new cEcfConfiguration();
			// Open must succeed with this single configuration line before its ErrorsHandler can
			// record errors.
			Assert.True(oEcf.Open(1, new[] { "1;1;1;0;0;Calle" }));
			return oEcf;
		}

		private static int Errors(cEcfConfiguration oEcf, cGpcResult oResult, int index)
		{
			// Counts the error records held for the element at that index of the result.
			return oEcf.ErrorsHandler.GetErrors(oResult.GisFile.FeatureCursor.GetElement(index, true)).Length;
		}

		/// <summary>A plug-in's program: keeps the elements whose "tipo" is in Codigos and at least Minimo.</summary>
		private class cFilterProgram : IGpcProgram
		{
			/// <summary>
			/// Kept from DoProcess so that each element check can read the dialog's current
			/// percentage.
			/// </summary>
			public cGpcProgressDlg ProgressDlg;
			public List<int> Progress = new List<int>();
			public bool Finalized;

			public override string GetCategoryName() { return "Pruebas"; }
			public override string GetTitle() { return "Filtro"; }
			public override IPropertyPage[] GetPropertyPages() { return new IPropertyPage[0]; }
			public override void OnFinalize() { Finalized = true; }

			public override cFieldsDef GetParametersDef()
			{
				// Eight parameters, in this order. GetParameter(i) follows the same order, which
				// the XML test relies on when it reads the first seven back.
				return new cFieldsDef(new cFieldDef("Codigos", ePropertyTypes.NT_INTEGERS), new cFieldDef("Minimo", ePropertyTypes.NT_INTEGER),
					new cFieldDef("Factor", ePropertyTypes.NT_REAL), new cFieldDef("Campo", ePropertyTypes.NT_STRING), new cFieldDef("Activo", ePropertyTypes.NT_BOOLEAN),
					new cFieldDef("Capas", ePropertyTypes.NT_STRINGS), new cFieldDef("EcfObject", ePropertyTypes.NT_STRING), new cFieldDef("Fuente", ePropertyTypes.NT_INTEGER));
			}

			/// <summary>With a Fuente, the program works on that output node's results instead of its input.</summary>
			protected override bool OutputDataWorkingAsParameter(cGpcOutputData oGpcNode)
			{
				// An output node counts as this program's parameter when its id equals the Fuente
				// value; with no Fuente, no node matches.
				return oGpcNode.id.Equals(GetParameter("Fuente").Value);
			}

			public override void InitializeParameters()
			{
				// Campo starts as "tipo", which is why the XML test sees Campo=tipo without
				// setting it.
				GetParameter("Campo").Value = "tipo";
			}

			public override cGpcResult[] DoProcess(cGpcResult[] pGpcResults, cEcfConfiguration oEcfContext, cGpcProgressDlg oProgressDlg)
			{
				ProgressDlg = oProgressDlg;
				// With Fuente set, the results collected at that output node replace the inputs
				// passed in.
				if (GetParameter("Fuente").Value != null)
					pGpcResults = GetResultFromOutputDataWorkingAsParameter((int)GetParameter("Fuente").Value);
				// Codigos and Minimo reach CheckBruteElement as pParameters[0] and pParameters[1].
				return DoBruteProcess(pGpcResults, oEcfContext, oProgressDlg, new object[] { GetParameter("Codigos").Value, GetParameter("Minimo").Value }, true);
			}

			/// <summary>Without a Campo it has no check of its own, as a program that forgot it.</summary>
			protected override bool CheckBruteElement(cElement oElement, cGisFile oOwnerFile, object[] pParameters)
			{
				if (GetParameter("Campo").Value == null)
					return base.CheckBruteElement(oElement, oOwnerFile, pParameters);
				if (ProgressDlg != null)
					Progress.Add(ProgressDlg.PercentDone);
				int iTipo = (int)oElement.GetProperty((string)GetParameter("Campo").Value).Value;
				// For example, with Codigos {1, 3} and Minimo 0, tipo 3 is kept and tipo 2 is
				// dropped.
				bool bKept = ((int[])pParameters[0]).Contains(iTipo) && iTipo >= (int)pParameters[1];
				if (bKept)
					ReportMessage(ReportFromElement(oElement));
				return bKept;
			}
		}

		private static cFilterProgram NewProgram(cGeoProcessorCtrl oCtrl)
		{
			cFilterProgram oProgram = new cFilterProgram();
			// Binds the program to the controller before any parameter is read or set.
			oProgram.InitObject(oCtrl, null);
			return oProgram;
		}

		#endregion

		[Fact]
		public void Junction_SendsEachElementToTheBranchWhoseFilterItMeets_InMemory()
		{
			cGeoProcessorCtrl oCtrl = new cGeoProcessorCtrl();
			// An open configuration is needed so that errors can be attached to elements below.
			oCtrl.EcfContext = OpenEcf();
			cGpcJunction j = new cGpcJunction(oCtrl, new Rectangle(0, 0, 40, 40));
			j.Filters.AddRange(new[] { "tipo = 1", "tipo = 2", "[resto]" });
			// Two inputs, so every branch returns two results, one per input, in the same order.
			cGpcResult[] pIn = { Input(1, 2, 3, 1), Input(3, 2) };
			cElement oWithError = pIn[0].GisFile.FeatureCursor.GetElement(3, true);
			// Element 3 of the first input (tipo 1) carries an error, so its move into branch 0
			// can be followed.
			oCtrl.EcfContext.ErrorsHandler.AppendError(oWithError, 0, cEcfConfiguration.cErrorsHandler.eErrorStates.Normal);

			// One result per input, the "rest" with what no other filter takes; ids are each
			// element's place in its result, also for one that came from place 1 of the second input.
			string[][] pExpected = { new[] { "0:e0,1:e3", "" }, new[] { "0:e1", "0:e1" }, new[] { "0:e2", "0:e0" } };
			for (int f = 0; f < 3; f++)
			{
				cGpcResult[] r = j.MyProcess(pIn, f, false, false, null);
				// For example, branch 1 ("tipo = 2") takes e1 from both inputs, and each is
				// renumbered 0 in its own result. Branch 2, the rest, gets e2 from the first input
				// and e0 from the second.
				Assert.Equal(pExpected[f], r.Select(Names));
				Assert.Equal(new[] { "capa", "capa" }, r.Select(o => o.OutputFeature));
				// Each result remembers the source name of the input it came from.
				Assert.Equal(pIn.Select(o => o.GisFile.SourceName), r.Select(o => o.OriginalSourceName));
				if (f == 0)
				{
					// Renumbered as copies, with the error records moved to them.
					Assert.NotSame(oWithError, r[0].GisFile.FeatureCursor.GetElement(1, true));
					Assert.Equal(1, Errors(oCtrl.EcfContext, r[0], 1));
					// After the move, the original element has no errors left.
					Assert.Empty(oCtrl.EcfContext.ErrorsHandler.GetErrors(oWithError));
				}
			}
			j.Dispose();
		}

		[Fact]
		public void Junction_BuffersToATemporaryShapefile_ThatGoesWithTheJunction()
		{
			cGeoProcessorCtrl oCtrl = new cGeoProcessorCtrl();
			cEcfConfiguration oEcf = oCtrl.EcfContext = OpenEcf();
			cGpcJunction j = new cGpcJunction(oCtrl, new Rectangle(0, 0, 40, 40));
			j.Filters.AddRange(new[] { "tipo = 1", "nombre LIKE 'e%'" });
			cGpcResult[] pIn = { Input(1, 2, 3, 1) };
			oEcf.ErrorsHandler.AppendError(pIn[0].GisFile.FeatureCursor.GetElement(3, true), 0, cEcfConfiguration.cErrorsHandler.eErrorStates.Normal);

			// With the first flag set, the branch comes back in a temporary shapefile, as the .shp
			// extension shows.
			cGpcResult[] r = j.MyProcess(pIn, 0, true, true, null);
			string sTemp = r[0].GisFile.SourceName;
			Assert.Equal(".shp", Path.GetExtension(sTemp));
			Assert.Equal("0:e0,1:e3", Names(r[0]));
			cGisFile oRead = new cGisFile();
			Assert.True(oRead.Open(sTemp, true, false));
			// Read back, the file has a "shape" field ahead of the two layer fields.
			Assert.Equal(new[] { "shape", "tipo", "nombre" }, oRead.Recordset.GetTableDef().GetFieldNames());
			Assert.Equal("0:e0,1:e3", Names(new cGpcResult(oRead, (cGpcResult)null)));
			oRead.Close();

			// The errors wait under the temporary source until its elements take them back.
			Assert.Equal(0, Errors(oEcf, r[0], 1));
			// Until this call, element 1 shows no errors. After it, the single error from input
			// element 3 sits on element 1, its new place, and element 0 has none.
			oEcf.ErrorsHandler.ReassignsErrorsAsNormal(r[0].GisFile);
			Assert.Equal(new[] { 0, 1 }, new[] { Errors(oEcf, r[0], 0), Errors(oEcf, r[0], 1) });

			// The input is still whole for the next branch, which gets a file of its own.
			cGpcResult[] r2 = j.MyProcess(pIn, 1, true, false, null);
			Assert.Equal("0:e0,1:e1,2:e2,3:e3", Names(r2[0]));
			string sTemp2 = r2[0].GisFile.SourceName;
			// The second branch writes a new file, and the first branch's file is still there.
			Assert.True(sTemp2 != sTemp && File.Exists(sTemp) && File.Exists(sTemp2));

			j.Dispose();
			// Disposing the junction deletes every temporary file it made, including the .dbf
			// beside the .shp.
			Assert.False(File.Exists(sTemp) || File.Exists(Path.ChangeExtension(sTemp, ".dbf")) || File.Exists(sTemp2));
		}

		[Fact]
		public void Junction_ClonerGivesEveryBranchEveryElement_SaveDeletedAndEmptyOnes()
		{
			cGeoProcessorCtrl oCtrl = new cGeoProcessorCtrl();
			cGpcJunction j = new cGpcJunction(oCtrl, new Rectangle(0, 0, 40, 40));
			j.Filters.AddRange(new[] { "tipo = 1", "[Clonar]" });
			// e1 is deleted here, and e3 gets empty geometry on the next line, which leaves e0 and
			// e2, renumbered 0 and 1. e2 has tipo 2, yet it reaches branch 0, so the "tipo = 1"
			// filter is not applied once "[Clonar]" is present.
			cGpcResult oIn = Input(1, null, 2, 3);
			oIn.GisFile.FeatureCursor.GetElement(3, true).Geometry = new cParts();

			// Whatever the branch asked for.
			Assert.Equal("0:e0,1:e2", Names(j.MyProcess(new[] { oIn }, 0, false, false, null)[0]));
			// Branch 7 is beyond the two filters, yet it gets the same elements.
			Assert.Equal("0:e0,1:e2", Names(j.MyProcess(new[] { oIn }, 7, false, false, null)[0]));
			j.Dispose();
		}

		[Fact]
		public void Program_ParametersRoundTripAsGpcParametersXml()
		{
			cGeoProcessorCtrl oCtrl = new cGeoProcessorCtrl();
			cFilterProgram p = NewProgram(oCtrl);
			p.GetParameter("Codigos").Value = new[] { 2, 3 };
			p.GetParameter("Minimo").Value = 3;
			p.GetParameter("Factor").Value = 2.5;
			p.GetParameter("Capas").Value = new[] { "a b", "c;d" };
			// EcfObject is set only to show that it is not written; it reads back as null.
			p.GetParameter("EcfObject").Value = "no se guarda";

			// A complex value first in the list, indented, inside the element of its node.
			StringWriter oText = new StringWriter();
			using (XmlTextWriter w = new XmlTextWriter(oText))
			{
				w.Formatting = Formatting.Indented;
				w.WriteStartElement("GpcNode");
				// The true argument asks for the indented form, which the existing comment
				// describes.
				p.Serialize(w, true);
				// An element written after the parameters lets the reader test check that reading
				// stops at their end.
				w.WriteElementString("Siguiente", "x");
				w.WriteEndElement();
			}
			XmlElement oParams = (XmlElement)new XmlDocument { InnerXml = oText.ToString() }.SelectSingleNode("/GpcNode/GpcParameters");
			// Simple values become attributes, in parameter order. Parameters with no value
			// (Activo, Fuente) and EcfObject are left out.
			Assert.Equal("Minimo=3 Factor=2.5 Campo=tipo", string.Join(" ", oParams.Attributes.Cast<XmlAttribute>().Select(a => a.Name + "=" + a.Value)));
			// Array values are written as ObjectPersistency children, named after their
			// parameters.
			Assert.Equal(new[] { "Codigos", "Capas" }, oParams.SelectNodes("ObjectPersistency/@Name").Cast<XmlNode>().Select(a => a.Value));

			// Read from the node's element or from GpcParameters itself; it stops at its end.
			foreach (string sStart in new[] { "GpcNode", "GpcParameters" })
			{
				cFilterProgram q = NewProgram(oCtrl);
				// Campo is cleared so that the read, not InitializeParameters, has to bring back
				// "tipo".
				q.GetParameter("Campo").Value = null;
				XmlTextReader r = new XmlTextReader(new StringReader(oText.ToString()));
				r.ReadToFollowing(sStart);
				q.Serialize(r);
				Assert.Equal(new object[] { new[] { 2, 3 }, 3, 2.5, "tipo", null, new[] { "a b", "c;d" }, null },
					Enumerable.Range(0, 7).Select(i => q.GetParameter(i).Value));
				// The reader is left on the end tag of GpcParameters, so the caller can carry on
				// with the next element.
				Assert.True(r.NodeType == XmlNodeType.EndElement && r.Name == "GpcParameters");
			}
		}

		/// <summary>
		/// Programs 9 and 2 (tipo 1 and 3; tipo 2) from the input into a groupper, then a junction into the
		/// outputs "Tipo 1" (a parameter) and "Resto"; program 7, first in the file, works on "Tipo 1" and
		/// gives its results straight to "Copia".
		/// </summary>
		private static string Diagram(string sRightLinks)
		{
			// The placeholders are the id, the top of the rectangle, the right link, an extra
			// attribute and Codigos. Assembly and Class name cFilterProgram, so loading creates
			// this test's class.
			string sProgram = "<GpcNode Type='Program' id='{0}' Rect='0;{1};40;40' LeftLink='-9999' RightLink='{2}' Assembly='"
				+ typeof(cFilterProgram).Assembly.Location + "' Class='" + typeof(cFilterProgram).FullName + "'><GpcParameters Minimo='0' {3}>"
				+ "<ObjectPersistency Name='Codigos' Type='System.Int32[]'><ArrayOfInt>{4}</ArrayOfInt></ObjectPersistency></GpcParameters></GpcNode>";
			// Program 7 (Codigos 1, Fuente 5) links through 16 to output 8, "Copia". Program 9
			// (codes 1 and 3) and program 2 (code 2) feed the grouper through links 10 and 11. The
			// junction has two filters, so it needs two right links.
			return "<GeoProcessor GridSize='10'>" + string.Format(sProgram, 7, 200, 16, "Fuente='5'", "<int>1</int>")
				+ string.Format(sProgram, 9, 0, 10, "", "<int>1</int><int>3</int>") + string.Format(sProgram, 2, 60, 11, "", "<int>2</int>")
				+ "<GpcNode Type='Grouper' id='3' Rect='100;30;40;40' LeftLinks='10;11;' RightLink='12'/>"
				+ "<GpcNode Type='Junction' id='4' Rect='200;30;40;40' LeftLink='12' RightLinks='" + sRightLinks + "' Filters_4='tipo = 1;[resto];'/>"
				+ "<GpcNode Type='Output' id='5' Rect='300;0;60;40' LeftLink='13' Description='Tipo 1' WorkAsParameter='True'/>"
				+ "<GpcNode Type='Output' id='6' Rect='300;80;60;40' LeftLink='14' Description='Resto'/>"
				+ "<GpcNode Type='Output' id='8' Rect='100;200;60;40' LeftLink='16' Description='Copia'/>"
				+ "<GpcNode Type='Link' id='10' From='40;20' To='100;50'/><GpcNode Type='Link' id='11' From='40;80' To='100;50'/>"
				+ "<GpcNode Type='Link' id='12' From='140;50' To='200;50'/><GpcNode Type='Link' id='13' From='240;50' To='300;20'/>"
				+ "<GpcNode Type='Link' id='14' From='240;50' To='300;100'/><GpcNode Type='Link' id='16' From='40;220' To='100;220'/></GeoProcessor>";
		}

		private static cGeoProcessorCtrl Load(string sXml)
		{
			cGeoProcessorCtrl oCtrl = new cGeoProcessorCtrl();
			// The whole diagram, nodes and links alike, is read from the XML into a new
			// controller.
			oCtrl.Serialize(new XmlTextReader(new StringReader(sXml)));
			return oCtrl;
		}

		/// <summary>Each output's description and results, in the order of the outputs' descriptions.</summary>
		private static string Outputs(System.Collections.Hashtable oResults)
		{
			// Sorting by description gives the order Copia, Resto, Tipo 1. The results of one
			// output are joined with "|", so an empty result leaves a trailing "|".
			return string.Join(" ", oResults.Keys.Cast<cGpcOutputData>().OrderBy(o => o.Description)
				.Select(o => o.Description + "=" + string.Join("|", ((cGpcResult[])oResults[o]).Select(Names))));
		}

		[Fact]
		public void Diagram_RunsTheCallersProgramsOnAShapefile_ThroughGroupperAndJunctionToTheOutputs()
		{
			string sFolder = Path.Combine(Path.GetTempPath(), "gpc_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sFolder);
			string sPath = Path.Combine(sFolder, "puntos.shp");
			using (cShpFileIO oShp = new cShpFileIO())
			{
				Assert.True(oShp.Create(sPath, eShapeFileType.Point));
				oShp.AddField("tipo", ePropertyTypes.Integer, 9, 0);
				oShp.AddField("nombre", ePropertyTypes.String, 20, 0);
				// Traced through the diagram: program 9 keeps e0, e2, e3 and e4, and program 2
				// keeps e1 and e5. The grouper passes both results on, the junction's "tipo = 1"
				// branch gets e0 and e3 from the first result and nothing from the second, and the
				// rest branch gets the remainder of each.
				int[] pTipos = { 1, 2, 3, 1, 3, 2 };
				for (int i = 0; i < pTipos.Length; i++)
				{
					cElement o = new cElement();
					o.Type = eGeometryTypes.Point;
					o.Geometry.Add(new[] { new tPoint3D(i, 10 * i, 0) }, true);
					o.pProperties = new[] { new cProperty("tipo", ePropertyTypes.Integer, pTipos[i]), new cProperty("nombre", ePropertyTypes.String, "e" + i) };
					oShp.AppendElement(o, null);
				}
			}
			cGisFile oInput = new cGisFile();
			Assert.True(oInput.Open(sPath, true, false));

			cGeoProcessorCtrl oCtrl = Load(Diagram("13;14;"));
			// Copia matches Tipo 1 because program 7 keeps only tipo 1 from the "Tipo 1" results.
			string sExpected = "Copia=0:e0,1:e3| Resto=0:e2,1:e4|0:e1,1:e5 Tipo 1=0:e0,1:e3|";
			// Program 9's instance is kept so its progress log and finalization can be checked
			// after the runs.
			cFilterProgram p1 = (cFilterProgram)((cGpcProgramNode)oCtrl.m_oProcessorNodes.GetNode(9)).Program;
			using (cGpcProgressDlg oDlg = new cGpcProgressDlg(false, true))
			{
				oDlg.Show();
				Assert.Equal(sExpected, Outputs(oCtrl.DoProcess(new[] { new cGpcResult(oInput, sFolder, "salida", null) }, false, false, oDlg)));
				Assert.Equal(ResourceHelper.GetString("GeoProcessing.PromptFinalFinished"), oDlg.Message);
				// The dialog ends at 100 percent with the final message.
				Assert.Equal(100, oDlg.PercentDone);
			}
			// Program 7 waited for "Tipo 1"; the programs keep their buffers, and so the outputs' results, until the next run.
			Assert.Equal(new[] { "e0", "e2", "e3", "e4", "e1", "e5", "e0", "e3" }, oCtrl.Messages.Cast<string>().Select(s => s.Substring(s.IndexOf("nombre=") + 7).Trim()));
			// Six entries, one for each element of the six-point input that program 9 checks.
			Assert.Equal(new[] { 0, 0, 16, 33, 50, 66 }, p1.Progress);
			Assert.False(p1.Finalized);

			// Saved and read back, the diagram keeps its programs and their parameters; the same in file mode.
			StringWriter oText = new StringWriter();
			using (XmlTextWriter oWriter = new XmlTextWriter(oText))
				oCtrl.Serialize(oWriter);
			cGeoProcessorCtrl oCtrl2 = Load(oText.ToString());
			// The reloaded diagram gives the same outputs in file mode, with no dialog.
			Assert.Equal(sExpected, Outputs(oCtrl2.DoProcess(new[] { new cGpcResult(oInput, sFolder, "salida", null) }, true, false, null)));
			oCtrl2.Dispose();
			oCtrl.DoProcess(new[] { new cGpcResult(oInput, sFolder, "salida", null) }, false, false, null);
			// The next run on the same controller marks program 9's instance as finalized.
			Assert.True(p1.Finalized);

			// A junction that lost a branch is refused with the messages of its nodes.
			Exception e = Assert.Throws<Exception>(() => Load(Diagram("13;")).DoProcess(new[] { new cGpcResult(oInput, (cGpcResult)null) }, false, false, null));
			// The message is each node's message, each followed by a newline.
			Assert.Equal(ResourceHelper.GetString("GeoProcessor.PromptNullFilter") + Environment.NewLine + ResourceHelper.GetString("GeoProcessor.PromptNullLeftLK") + Environment.NewLine, e.Message);
			oInput.Close();
			oCtrl.Dispose();
			// The folder is removed with everything the runs wrote into it.
			Directory.Delete(sFolder, true);
		}

		[Fact]
		public void Program_RejectsAnEmptyInput_AndABruteRunWithoutItsCheck()
		{
			cFilterProgram p = NewProgram(new cGeoProcessorCtrl());
			p.GetParameter("Codigos").Value = new[] { 1 };
			p.GetParameter("Minimo").Value = 0;
			// An empty input array is refused before any processing.
			Exception e = Assert.Throws<Exception>(() => p.MyProcess(new cGpcResult[0], false, false, null, null));
			Assert.Equal(ResourceHelper.GetString("GeoProcessing.InvalidInput"), e.Message);

			// Without Campo, the check falls back to the base method, which refuses a brute run.
			p.GetParameter("Campo").Value = null;
			using (cGpcProgressDlg oDlg = new cGpcProgressDlg(false, false))
			{
				e = Assert.Throws<Exception>(() => p.MyProcess(new[] { Input(1) }, false, false, null, oDlg));
				Assert.Equal(ResourceHelper.GetString("GeoProcessing.PromptBruteElement"), e.Message);
				// Even after the failure, the dialog is left at 100 percent.
				Assert.Equal(100, oDlg.PercentDone);
			}
		}

		[Fact]
		public void Render_DrawsTheNodesReadWithoutDescription_AndTheCatalogueWhileItsEcfIsOpen()
		{
			cGeoProcessorCtrl oCtrl = new cGeoProcessorCtrl();
			oCtrl.EcfContext = OpenEcf();
			oCtrl.Serialize(new XmlTextReader(new StringReader("<GeoProcessor GridSize='10'>"
				+ "<GpcNode Type='Grouper' id='4' Rect='120;20;40;40' LeftLinks='-9999;' RightLink='6'/>"
				+ "<GpcNode Type='Junction' id='5' Rect='200;20;40;40' LeftLink='6' RightLinks='7;' Filters_5='tipo = 1;'/>"
				+ "<GpcNode Type='Link' id='6' From='160;40' To='200;40'/><GpcNode Type='Link' id='7' From='240;40' To='280;80'/>"
				+ "<GpcNode Type='Output' id='8' Rect='280;60;60;40' LeftLink='7' Description='Salida'/></GeoProcessor>")));
			// The control is sized to the bitmap, so every node falls inside the drawn area.
			oCtrl.Size = new Size(360, 120);
			using (Bitmap oBitmap = new Bitmap(360, 120))
			{
				oCtrl.DrawToBitmap(oBitmap, new Rectangle(0, 0, 360, 120));
				// Catalogue, groupper, junction, output; a free connector red, a linked one green.
				Assert.Equal(new[] { Color.LightPink, Color.LightBlue, Color.LightGray, Color.LightGreen, Color.Red, Color.Green }.Select(c => c.ToArgb()),
					new[] { new Point(35, 42), new Point(125, 30), new Point(232, 30), new Point(290, 70), new Point(120, 40), new Point(240, 40) }
					.Select(pt => oBitmap.GetPixel(pt.X, pt.Y).ToArgb()));

				// Closing the configuration removes the catalogue, so its spot draws white.
				oCtrl.EcfContext.Close();
				oCtrl.DrawToBitmap(oBitmap, new Rectangle(0, 0, 360, 120));
				Assert.Equal(Color.White.ToArgb(), oBitmap.GetPixel(35, 42).ToArgb());
			}
		}
	}
}
