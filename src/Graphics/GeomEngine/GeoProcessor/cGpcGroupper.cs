/*
 * Implements a many-to-one node, drawn as a light-blue triangle pointing right: several incoming
 * links end at its left connector and at most one outgoing link leaves its right connector. Links
 * are rebuilt in two ways. UpdateLinks asks the controller's node list for links at the
 * grid-snapped connector points. After loading, UpdateLinksByID resolves the ids that
 * Serialize(XmlTextReader) stored. Both set the back-reference on each link, so node and link
 * point at each other. In the XML, -9999 marks a missing link.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml ;
using System.Configuration.Assemblies;

namespace LORVETEC.Graphics.GeomEngine.GeoProcessor
{
public class cGpcGroupper : IGeoProcessorNode
{
	public string Description = string.Empty ;
	
	/// <summary>
	/// Incoming links, held as cGpcLink objects; Render colours the left connector green only when
	/// this list is non-empty.
	/// </summary>
	public ArrayList LeftLinks = new ArrayList() ;
	/// <summary>
	/// Left-link ids read from XML, kept only until UpdateLinksByID turns them into link objects
	/// and clears the list.
	/// </summary>
	private ArrayList m_oLeftIDs = new ArrayList() ;
	/// <summary>
	/// Set to int.MinValue by NotifyInitiatingProcess and back to 0 by NotifyFinalizingProcess.
	/// </summary>
	public int UnresolvedLeftLinks ;
	
	public cGpcLink RightLink ;
	/// <summary>
	/// Pending right-link id from XML; -9999 means there is nothing to resolve.
	/// </summary>
	private int m_iRightID = -9999 ;
	
	// solution for synchronisms
	public ArrayList ResolvedBuffer = new ArrayList() ;
	
	
		
	internal cGpcGroupper(cGeoProcessorCtrl oGpcContext) : base(oGpcContext)
	{
		Type = eGeoProcessorTypes.Grouper ;
	}
	
	
	internal cGpcGroupper(cGeoProcessorCtrl oGpcContext, Rectangle oClientRect) : base (oGpcContext, oClientRect)
	{
		Type = eGeoProcessorTypes.Grouper ;
	}
	
	
	internal cGpcGroupper(IGeoProcessorNode oGpcNode) : base(oGpcNode)
	{
	}
	
	
	
	/// <summary>
	/// The middle of the left and right edges, snapped to the grid; these are the same points
	/// Render marks as connectors and UpdateLinks queries.
	/// </summary>
	internal override Point[] GetHotPoints()
	{
		Rectangle rect = ClientRectangle ;
		
		Point[] points = new Point[2];
		points[0] = m_oGpcContext.FixToGrid(rect.Left, rect.Top+rect.Height/2);
		points[1] = m_oGpcContext.FixToGrid(rect.Right, rect.Top+rect.Height/2);
		
		return points ;
	}
	
	
	/// <summary>
	/// Triangle outline: top-left, middle-right, bottom-left, then top-left again so that DrawLines
	/// closes the shape.
	/// </summary>
	private Point[] GetContourPoints()
	{
		Rectangle rect = ClientRectangle ;
		cGeoProcessorCtrl ctrl = (cGeoProcessorCtrl) m_oGpcContext ;
		Point[] points = new Point[4];
		
		points[0] = new Point(rect.Left, rect.Top) ;
		points[1] = new Point(rect.Right, rect.Top+rect.Height/2) ;
		points[2] = new Point(rect.Left, rect.Bottom) ;
		points[3] = new Point(rect.Left, rect.Top) ;
		
		return (ctrl.FixToGrid(points)) ;
	}
	
	
	
	internal override void Render(System.Drawing.Graphics g)
	{
		// draw inclusive areas
		Point[] points = GetContourPoints();
		
		g.FillPolygon(System.Drawing.Brushes.LightBlue, points) ;
		g.DrawLines(new Pen(Color.DarkBlue, 2f), points) ;
		
		// draw connectors
		Rectangle rect = ClientRectangle ;
		Point pt = m_oGpcContext.FixToGrid(rect.Left, rect.Top+rect.Height/2);
		
		// Red marks a connector with no link attached, green one with a link.
		g.FillEllipse((LeftLinks.Count == 0 ? System.Drawing.Brushes.Red
		                                     : System.Drawing.Brushes.Green),
		              pt.X - 3, pt.Y - 3, 6, 6);
		
		g.DrawEllipse(System.Drawing.Pens.Black, pt.X - 3, pt.Y - 3, 6, 6) ;
		
		pt = m_oGpcContext.FixToGrid(rect.Right, rect.Top+rect.Height/2) ;
		
		g.FillEllipse((RightLink == null ? System.Drawing.Brushes.Red
		                                : System.Drawing.Brushes.Green),
		              pt.X - 3, pt.Y - 3, 6, 6);
		
		g.DrawEllipse(System.Drawing.Pens.Black, pt.X - 3, pt.Y - 3, 6, 6) ;
		
		// An empty description draws no text.
		g.DrawString((Description.Length == 0 ? ""
			                                  : Description), m_oGpcContext.Font,
		             System.Drawing.Brushes.Black, rect, ms_oDrawFormat) ;
		
		base.Render(g) ;
	}
	
	
	public override void Copy(IGeoProcessorNode oGpcNode)
	{
		base.Copy (oGpcNode) ; 
		
		if (oGpcNode is cGpcGroupper)
		{
			cGpcGroupper pGpcGroupper = (cGpcGroupper) oGpcNode ;	
			
			Description = pGpcGroupper.Description ;
			// The list is new but the link objects in it, like RightLink, are shared with the
			// source node.
			LeftLinks = new ArrayList(pGpcGroupper.LeftLinks) ;
			RightLink = pGpcGroupper.RightLink ;
		}
	}
	
	
	public override void Serialize(XmlTextWriter oXwriter, bool bCloseHdrElement)
	{
		// base class members
		base.Serialize (oXwriter, false) ;
		
		oXwriter.WriteAttributeString ("Description", Description) ;
		
		// Ids are written semicolon-terminated: links 4 and 7 give "4;7;", and no links gives
		// "-9999;".
		if (LeftLinks != null && LeftLinks.Count > 0)
		{
			string ids = string.Empty ;
			for (int i = 0, n = LeftLinks.Count; i < n; i++)
			{
				ids += ((IGeoProcessorNode) LeftLinks[i]).id.ToString() + ";";	
			}
			
			oXwriter.WriteAttributeString ("LeftLinks", ids) ;
		}
		else
			oXwriter.WriteAttributeString ("LeftLinks", ((int)-9999).ToString() + ";") ;
		
		if (RightLink != null)
			oXwriter.WriteAttributeString ("RightLink", RightLink.id.ToString() ) ;
		else
			oXwriter.WriteAttributeString ("RightLink", ((int) -9999) .ToString() ) ;
		
		
		if (bCloseHdrElement)
		{
			oXwriter.WriteEndElement() ;
		}
	}
	
	
	public override void Serialize(XmlTextReader oXreader)
	{
		// base
		base.Serialize (oXreader) ;
		
		
		Description = oXreader.GetAttribute ("Description") ?? string.Empty ;
		// Convert.ToInt32 turns a missing attribute into 0, not -9999, so UpdateLinksByID will
		// then look up id 0.
		m_iRightID = Convert.ToInt32 (oXreader.GetAttribute ("RightLink")) ;
		
		// links
		LeftLinks.Clear() ; 
		
		m_oLeftIDs.Clear() ;
		
		// group
		string ids = oXreader.GetAttribute ("LeftLinks") ;
		if (ids != null && ids.Length > 0)
		{
			// Splitting "4;7;" yields "4", "7" and an empty piece; empty pieces and the -9999
			// marker are skipped, leaving ids 4 and 7.
			string[] aids = ids.Split (new char[]{';'}) ;
			for(int i = 0, n = aids.GetLength(0); i<n; i++){
				if (aids[i] != null && aids[i] .Length > 0)
				{
					if (aids[i] != ((int)-9999).ToString ())
					{
						m_oLeftIDs.Add (aids[i].ToInt32 ()) ;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Collects one message for each missing side and succeeds only when none was added.
	/// </summary>
	public override bool Validate(out string pErrMessage)
	{
		pErrMessage = string.Empty ;
			
		if (LeftLinks == null || LeftLinks.Count <= 0) {
			pErrMessage += LORVETEC.Data.ResourceHelper.GetString ("GeoProcessor.PromptNullLeftLK") + Environment.NewLine ;
		}
		
		if (RightLink == null) {
			pErrMessage += LORVETEC.Data.ResourceHelper.GetString ("GeoProcessor.PromptNullRightLK") + Environment.NewLine ;
		}
		
		return (pErrMessage.Length == 0) ;
	}
	
	internal override bool IsValid()
	{
		// Same conditions as Validate, without building messages.
		return (RightLink != null && LeftLinks .Count > 0) ;
	}
	
	
	/// <summary>
	/// Follows only the downstream chain through the right link; a node always counts as linked to
	/// itself.
	/// </summary>
	internal override bool IsLinkedTo(IGeoProcessorNode oGpcNode)
	{
		if (this == oGpcNode){
			return true ;
		}
		
		if (RightLink == null){
			return false ;
		}
		
		return RightLink .IsLinkedTo (oGpcNode) ;
	}
	
	
	internal override void UpdateLinks()
	{
		// Cleared first so links no longer touching a connector are not kept.
		LeftLinks.Clear() ;
		RightLink = null ;
		
		Rectangle rect = ClientRectangle ;
		Point pt = m_oGpcContext.FixToGrid(rect.Left, rect.Top+rect.Height/2);
		cGpcLink[] pLinks = m_oGpcContext.m_oProcessorNodes .GetLinksAt(pt, false) ;
		
		if (pLinks != null && pLinks .GetLength (0) > 0)
		{
			// Every link found at the left connector becomes incoming and gets this node as its
			// right end.
			for (int i = 0, n = pLinks.GetLength (0); i < n; i++)
			{
				LeftLinks.Add (pLinks[i]) ;
				pLinks[i] .RightLink = this ;
			}
		}
		
		// right
		pt = m_oGpcContext.FixToGrid(rect.Right, rect.Top+rect.Height/2);
		pLinks = m_oGpcContext.m_oProcessorNodes .GetLinksAt(pt, true) ;
		
		if (pLinks != null && pLinks .GetLength (0) > 0)
		{
			// Only the first link found at the right connector is used; any others there are not
			// attached.
			RightLink = pLinks[0] ;
			pLinks[0] .LeftLink = this ; 
		}
	}
	
	
	internal override void UpdateLinksByID()
	{
		LeftLinks.Clear() ;
		RightLink = null ;
		
		if (m_oLeftIDs.Count > 0)
		{
			cGpcLink pLink ;
			for (int i = 0, n = m_oLeftIDs.Count; i < n; i++)
			{
				pLink = m_oGpcContext.m_oProcessorNodes.GetLink ((int) m_oLeftIDs[i]) ;
				
				// Ids with no matching link are dropped without notice.
				if (pLink != null)
				{
					pLink .RightLink = this ;
					LeftLinks.Add (pLink) ;
				}
			}
			
			
			// With the ids consumed, a second call leaves the node unlinked until another load or
			// UpdateLinks.
			m_oLeftIDs.Clear() ;
		}
		
		
		if (m_iRightID != -9999)
		{
			RightLink = m_oGpcContext .m_oProcessorNodes.GetLink (m_iRightID) ;
			
			if (RightLink != null){
				RightLink .LeftLink = this ;
			}
			
			m_iRightID = -9999 ;
		}
	}
	
	
	internal override void NotifyInitiatingProcess()
	{
		UnresolvedLeftLinks = int.MinValue ;
	}
	
	
	internal override void NotifyFinalizingProcess()
	{
		UnresolvedLeftLinks = 0 ;
	}
	
	
#region IParametrizable Interface
	public override IPropertyPage[] GetPropertyPages()
	{
		// This node has no editable parameters.
		return (new IPropertyPage[0]);
	}
#endregion
}
}
