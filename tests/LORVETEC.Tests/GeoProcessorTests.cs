/*
 * The tests check the geoprocessor diagram on a shared fixture, cGraph, that places a groupper, a
 * junction and an output with two links between them, all drawn slightly off the 10 px grid. The
 * tests then check grid snapping, the link references on both ends, lookups by id and point,
 * downstream reachability, per-node validation messages, painting, and an XML round trip that must
 * rebuild links from ids. cComObject is checked last, creating cCounter by its ProgId and also
 * wrapping an existing instance.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using LORVETEC.Data;
using LORVETEC.Graphics.GeomEngine;
using LORVETEC.Graphics.GeomEngine.GeoProcessor;
using Xunit;

namespace LORVETEC.Tests
{
	/// <summary>
	/// The ProgId lets cComObject create this class by name, and the test shows the name matches
	/// regardless of case.
	/// </summary>
	[ProgId("LORVETEC.Tests.Contador")]
	public class cCounter
	{
		public int Total { get; set; }
		/// <summary>
		/// Returns the running total after adding, so with Total set to 2, Add(5) returns 7.
		/// </summary>
		public int Add(int n) { return Total += n; }
	}

	public class GeoProcessorTests
	{
		/// <summary>Groupper -> l1 -> junction -> l2 -> output, drawn with points off the 10 px grid.</summary>
		private class cGraph
		{
			/// <summary>
			/// Each fixture owns a fresh control, so ids and node lists are never shared between
			/// tests.
			/// </summary>
			public cGeoProcessorCtrl Ctrl = new cGeoProcessorCtrl();
			public cGpcGroupper G;
			public cGpcJunction J;
			public cGpcOutputData O;
			public cGpcLink L1, L2;

			public cGraph()
			{
				// Snaps to (20, 40, 40, 40), putting the right edge at x = 60, where L1's left end
				// snaps.
				G = new cGpcGroupper(Ctrl, new Rectangle(21, 38, 39, 44));
				J = new cGpcJunction(Ctrl, new Rectangle(120, 40, 40, 40));
				O = new cGpcOutputData(Ctrl, new Rectangle(220, 40, 60, 40));
				// (62,58) snaps to (60,60) and (119,61) to (120,60), the groupper's right edge and
				// the junction's left edge.
				L1 = new cGpcLink(Ctrl, new Point(62, 58), new Point(119, 61));
				L2 = new cGpcLink(Ctrl, new Point(160, 60), new Point(220, 60));
				// UpdateLinks runs only after the nodes are in the collection, and the tests then
				// expect each link joined to the nodes at its ends.
				Ctrl.m_oProcessorNodes.AddRange(new IGeoProcessorNode[] { G, J, O, L1, L2 });
				L1.UpdateLinks();
				L2.UpdateLinks();
			}
		}

		[Fact]
		public void Diagram_LinksSnappedNodesThroughTheirConnectorsAndPaintsThem()
		{
			cGraph x = new cGraph();
			cGpcNodes oNodes = x.Ctrl.m_oProcessorNodes;

			Assert.Equal(new Rectangle(20, 40, 40, 40), x.G.ClientRectangle);
			Assert.Equal(new Point(60, 60), x.L1.LeftPoint);
			Assert.Equal(new Point(120, 60), x.L1.RightPoint);
			// The control's collection holds one node more than the five the fixture adds, and no
			// two ids are equal.
			Assert.Equal(6, oNodes.Cast<IGeoProcessorNode>().Select(n => n.id).Distinct().Count());

			Assert.Same(x.L1, x.G.RightLink);
			Assert.Same(x.G, x.L1.LeftLink);
			Assert.Same(x.J, x.L1.RightLink);
			Assert.Same(x.L1, x.J.LeftLink);
			// A junction keeps a list of right links, unlike the single RightLink of other nodes.
			Assert.Equal(new object[] { x.L2 }, x.J.RightLinks.ToArray());
			Assert.Same(x.O, x.L2.RightLink);
			Assert.Same(x.L2, x.O.LeftLink);

			// (160,60) is L2's left end and no link's right end, so only the true flag finds
			// anything there.
			Assert.Equal(new[] { x.L2 }, oNodes.GetLinksAt(new Point(160, 60), true));
			Assert.Empty(oNodes.GetLinksAt(new Point(160, 60), false));
			Assert.Same(x.L1, oNodes.GetLink(x.L1.id));
			// GetLink gives null for the id of a node that is not a link, while GetNode finds any
			// node.
			Assert.Null(oNodes.GetLink(x.J.id));
			Assert.Same(x.J, oNodes.GetNode(x.J.id));

			// Reachability runs downstream only: G reaches O through L1, J and L2, but O does not
			// reach back.
			Assert.True(x.G.IsLinkedTo(x.O));
			Assert.False(x.O.IsLinkedTo(x.G));

			// Links under the nodes: the groupper's fill and the line of a linked link.
			x.Ctrl.Size = new Size(300, 120);
			using (Bitmap oBitmap = new Bitmap(300, 120))
			{
				x.Ctrl.DrawToBitmap(oBitmap, new Rectangle(0, 0, 300, 120));
				// (30,60) lies inside the groupper's fill, and (90,60) lies on L1's line between x
				// = 60 and 120.
				Assert.Equal(Color.LightBlue.ToArgb(), oBitmap.GetPixel(30, 60).ToArgb());
				Assert.Equal(Color.DarkBlue.ToArgb(), oBitmap.GetPixel(90, 60).ToArgb());
			}
		}

		[Fact]
		public void Validate_ReportsEachMissingLinkAndCyclesSkipUnfinishedBranches()
		{
			cGraph x = new cGraph();
			// Validation messages are these resource strings, each ending in a newline.
			string sLeft = ResourceHelper.GetString("GeoProcessor.PromptNullLeftLK") + Environment.NewLine;
			string sRight = ResourceHelper.GetString("GeoProcessor.PromptNullRightLK") + Environment.NewLine;
			string sMessage;

			// The groupper has nothing on its left, so it fails with the left-link message.
			Assert.False(x.G.Validate(out sMessage));
			Assert.Equal(sLeft, sMessage);
			Assert.True(x.L1.Validate(out sMessage) && x.O.Validate(out sMessage) && x.O.IsValid());

			// A branch leaving the junction towards nothing, and an output nobody reaches.
			cGpcOutputData oLonely = new cGpcOutputData(x.Ctrl, new Rectangle(220, 100, 60, 40));
			// Starts on the junction's right connector at (160,60) and ends at (200,30), where
			// there is no node.
			cGpcLink oDangling = new cGpcLink(x.Ctrl, new Point(160, 60), new Point(200, 30));
			x.Ctrl.m_oProcessorNodes.AddRange(new IGeoProcessorNode[] { oLonely, oDangling });
			oDangling.UpdateLinks();

			Assert.Same(x.J, oDangling.LeftLink);
			Assert.False(oDangling.Validate(out sMessage));
			Assert.Equal(sRight, sMessage);
			Assert.False(oDangling.IsValid());
			Assert.False(oLonely.Validate(out sMessage));
			Assert.Equal(sLeft, sMessage);
			Assert.False(oLonely.IsValid());
			// The dangling branch does not stop the junction from reaching O through L2.
			Assert.False(x.J.IsLinkedTo(oLonely));
			Assert.True(x.J.IsLinkedTo(x.O));
		}

		[Fact]
		public void Serialize_RoundTripsNodesAndRestoresLinksById()
		{
			cGraph x = new cGraph();
			// Filters, description and the parameter flag are set here so the round trip can be
			// checked for them.
			x.J.Filters.Add("TIPO = 1");
			x.O.Description = "Salida";
			x.O.WorkAsParameter = true;
			// Nodes made and dropped leave the last id above what the reader will hand out.
			for (int i = 0; i < 10; i++)
				new cGpcLink(x.Ctrl).Dispose();
			// This output stays unlinked, so it must come back without links.
			x.Ctrl.m_oProcessorNodes.Add(new cGpcOutputData(x.Ctrl, new Rectangle(220, 100, 60, 40)));

			StringWriter oText = new StringWriter();
			using (XmlTextWriter oWriter = new XmlTextWriter(oText))
				x.Ctrl.Serialize(oWriter);

			cGeoProcessorCtrl oCtrl = new cGeoProcessorCtrl();
			// The same Serialize name, given a reader, rebuilds the nodes into an empty control.
			oCtrl.Serialize(new XmlTextReader(new StringReader(oText.ToString())));
			cGpcNodes oNodes = oCtrl.m_oProcessorNodes;

			// Seven nodes: the six of the fixture's collection plus the added output, and none of
			// the disposed links.
			Assert.Equal(7, oNodes.Count);
			// Catalog nodes are left out of the type and rectangle comparison.
			foreach (IGeoProcessorNode oOld in x.Ctrl.m_oProcessorNodes.Cast<IGeoProcessorNode>().Where(n => !(n is cGpcCatalog)))
			{
				IGeoProcessorNode oNew = oNodes.GetNode(oOld.id);
				Assert.Equal(oOld.GetType(), oNew.GetType());
				Assert.Equal(oOld.ClientRectangle, oNew.ClientRectangle);
			}

			cGpcGroupper g = (cGpcGroupper)oNodes.GetNode(x.G.id);
			cGpcJunction j = (cGpcJunction)oNodes.GetNode(x.J.id);
			cGpcOutputData o = (cGpcOutputData)oNodes.GetNode(x.O.id);
			// Links are found under their old ids, and the asserts below check that both ends
			// point at the rebuilt nodes.
			cGpcLink l1 = oNodes.GetLink(x.L1.id), l2 = oNodes.GetLink(x.L2.id);
			Assert.Same(l1, g.RightLink);
			Assert.Same(g, l1.LeftLink);
			Assert.Same(j, l1.RightLink);
			Assert.Same(l1, j.LeftLink);
			Assert.Same(l2, j.RightLinks[0]);
			Assert.Same(o, l2.RightLink);
			Assert.Same(l2, o.LeftLink);
			Assert.Equal(x.L2.LeftPoint, l2.LeftPoint);
			Assert.Equal(new object[] { "TIPO = 1" }, j.Filters.ToArray());
			Assert.True(o.WorkAsParameter);

			// Ids read are reserved: a new node does not reuse them.
			Assert.True(new cGpcGroupper(oCtrl).id > oNodes.Cast<IGeoProcessorNode>().Max(n => n.id));

			// The output is offered to programs as a source while it works as a parameter.
			Assert.Equal(new[] { o.id + ":Salida" }, IGeoProcessorNode.GetContextSourceNames(oCtrl, true, null, null));
			o.WorkAsParameter = false;
			Assert.Empty(IGeoProcessorNode.GetContextSourceNames(oCtrl, true, null, null));
			// With the first argument false and the output passed in, the output is listed even
			// though it no longer works as a parameter.
			Assert.Single(IGeoProcessorNode.GetContextSourceNames(oCtrl, false, o, null));
		}

		[Fact]
		public void ComObject_CreatesByProgIdAndInvokesByName()
		{
			// Lower and upper case differ from the ProgId, yet creation succeeds.
			using (cComObject oCom = new cComObject("lorvetec.tests.CONTADOR"))
			{
				oCom.InvokeMember("Total", BindingFlags.SetProperty, new object[] { 2 });
				// Total was set to 2, so Add(5) returns 7.
				Assert.Equal(7, oCom.InvokeMember("Add", BindingFlags.InvokeMethod, new object[] { 5 }));
				Assert.Equal(7, oCom.InvokeMember("Total", BindingFlags.GetProperty));
			}

			cCounter oCounter = new cCounter();
			// Calls on a wrapped instance reach that instance, so its Total becomes 3.
			using (cComObject oCom = new cComObject(oCounter))
				oCom.InvokeMember("Add", BindingFlags.InvokeMethod, new object[] { 3 });
			Assert.Equal(3, oCounter.Total);

			// An unknown ProgId fails with COMException.
			Assert.Throws<COMException>(() => new cComObject("LORVETEC.Tests.NoExiste"));
		}
	}
}
