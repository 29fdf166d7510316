/*
 * Implements a one-to-many splitting node, drawn as a gray triangle pointing left. One incoming
 * link ends at its left connector and several outgoing links leave its right connector, each
 * paired by position with a filter string in Filters. Links are maintained like the grouper's with
 * the sides swapped: UpdateLinks works from geometry, and Serialize(XmlTextReader) followed by
 * UpdateLinksByID works from saved ids. MyProcess runs once per filter index. It reads every
 * element of the input results, keeps those that pass that filter and puts them in a new output
 * buffer group, which the node holds until Dispose. Two resource-defined filter words change this:
 * a "remain" filter keeps elements that no other filter accepts, and a "cloner" filter lets every
 * element through.
 */
using System;
using System.Data;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using System.Xml ;
using LORVETEC.Catalog.GeoModel;
using LORVETEC.Graphics.GeomEngine.GpcPrograms;

namespace LORVETEC.Graphics.GeomEngine.GeoProcessor
{
public class cGpcJunction : IGeoProcessorNode
{
	
	public cGpcLink LeftLink ;
	/// <summary>
	/// Filter strings, one per right link in the same order; Validate requires both counts to
	/// match.
	/// </summary>
	public ArrayList Filters = new ArrayList() ;
	public string Description = string.Empty ;
	
	/// <summary>
	/// Grows by one group on each MyProcess call and is released only by Dispose.
	/// </summary>
	private cGpcOutputBufferGroup[] m_pOutputBuffers ;
	/// <summary>
	/// Pending left-link id from XML; -9999 means nothing to resolve.
	/// </summary>
	private int m_iLeftID = -9999 ;
	
	public ArrayList RightLinks = new ArrayList() ;
	/// <summary>
	/// Right-link ids read from XML, consumed and cleared by UpdateLinksByID.
	/// </summary>
	private ArrayList m_oRightIDs = new ArrayList() ;
	
	internal cGpcJunction(cGeoProcessorCtrl oGpcContext) : base(oGpcContext)
	{
		Type = eGeoProcessorTypes.Junction ;
	}
	
	
	internal cGpcJunction(cGeoProcessorCtrl oGpcContext, Rectangle oClientRect) : base (oGpcContext, oClientRect)
	{
		Type = eGeoProcessorTypes.Junction ;
	}
	
	
	internal cGpcJunction(IGeoProcessorNode oGpcNode) : base(oGpcNode)
	{
	}
	
	
	/// <summary>
	/// Disposes every buffer group created by MyProcess and drops the array, so the next MyProcess
	/// starts a fresh one.
	/// </summary>
	public override void Dispose()
	{
		if (m_pOutputBuffers != null)
		{
			foreach (cGpcOutputBufferGroup it in m_pOutputBuffers)
				it.Dispose() ;
			
			m_pOutputBuffers = null ;
		}
	}
	
	
	internal override Point[] GetHotPoints()
	{
		Rectangle rect = ClientRectangle ;
		
		Point[] points = new Point[2];
		points[0] = m_oGpcContext.FixToGrid(rect.Left, rect.Top+rect.Height/2);
		points[1] = m_oGpcContext.FixToGrid(rect.Right, rect.Top+rect.Height/2);
		
		return points ;
	}
	
	
	private Point[] GetContourPoints()
	{
		Rectangle rect = ClientRectangle ;
		cGeoProcessorCtrl ctrl = (cGeoProcessorCtrl) m_oGpcContext ;
		Point[] points = new Point[4];
		
		// Triangle outline: middle-left, top-right, bottom-right, then middle-left again to close
		// the shape.
		points[0] = new Point(rect.Left, rect.Top+rect.Height/2) ;
		points[1] = new Point(rect.Right, rect.Top) ;
		points[2] = new Point(rect.Right, rect.Bottom) ;
		points[3] = new Point(rect.Left, rect.Top+rect.Height/2) ;
		
		return (ctrl.FixToGrid(points)) ;
	}
	
	
	
	internal override void Render(System.Drawing.Graphics g)
	{
		// draw inclusive areas
		Point[] points = GetContourPoints();
		
		g.FillPolygon(Brushes.LightGray, points) ;
		g.DrawLines(new Pen(Color.DarkBlue, 2f), points) ;
		
		// draw connectors
		Rectangle rect = ClientRectangle ;
		Point pt = m_oGpcContext.FixToGrid(rect.Left, rect.Top+rect.Height/2);
		
		g.FillEllipse((LeftLink == null ? System.Drawing.Brushes.Red
		                                : System.Drawing.Brushes.Green),
		              pt.X - 3, pt.Y - 3, 6, 6);
		
		g.DrawEllipse(System.Drawing.Pens.Black, pt.X - 3, pt.Y - 3, 6, 6) ;
		
		pt = m_oGpcContext.FixToGrid(rect.Right, rect.Top+rect.Height/2) ;
		
		g.FillEllipse((RightLinks.Count == 0 ? System.Drawing.Brushes.Red
		                                     : System.Drawing.Brushes.Green),
		              pt.X - 3, pt.Y - 3, 6, 6);
		
		g.DrawEllipse(System.Drawing.Pens.Black, pt.X - 3, pt.Y - 3, 6, 6) ;
		
		// draw text
		g.DrawString((Description.Length == 0 ? "---"
			                                  : Description), m_oGpcContext.Font,
		             System.Drawing.Brushes.Black, rect, ms_oDrawFormat) ;
		
		base.Render(g) ;
	}
	
	
	public override void Copy(IGeoProcessorNode oGpcNode)
	{
		base.Copy (oGpcNode) ;
		
		if (oGpcNode is cGpcJunction)
		{
			cGpcJunction pGpcJunction = (cGpcJunction) oGpcNode ;	
			
			// New lists, but the filter strings and link objects are shared with the source node.
			Filters = new ArrayList(pGpcJunction.Filters) ;
			Description = pGpcJunction.Description ;
			LeftLink = pGpcJunction.LeftLink ;
			RightLinks = new ArrayList(pGpcJunction.RightLinks) ;
		}
	}
	
	
	public override void Serialize(XmlTextWriter oXwriter, bool bCloseHdrElement)
	{
		// base class members
		base.Serialize (oXwriter, false) ;
		
		oXwriter.WriteAttributeString ("Description", Description) ;
		
		int i ;
		int n;
		
		string sFilters = string.Empty;
		n = Filters.Count;
		for(i = 0; i<n; i++){
			// Each filter is written with a ';' terminator, e.g. "A;B;"; reading splits on ';' and
			// drops empty pieces.
			sFilters += Filters[i] .ToString () + ";";
		}
		
		// The attribute name carries the node id, e.g. "Filters_12" for node 12, so the reader and
		// RedefineParameters must see the same id.
		oXwriter.WriteAttributeString ("Filters_"+id .ToString (), sFilters) ;
		
		if (LeftLink != null)
			oXwriter.WriteAttributeString ("LeftLink", LeftLink.id.ToString()) ;
		else
			oXwriter.WriteAttributeString ("LeftLink", ((int) -9999).ToString()) ;
		
		if (RightLinks != null && RightLinks.Count > 0)
		{
			string ids = string.Empty ;
			n = RightLinks.Count ;
			for (i = 0; i < n; i++)
			{
				ids += ((IGeoProcessorNode) RightLinks[i]).id.ToString() + ";";	
			}
			
			oXwriter.WriteAttributeString ("RightLinks", ids) ;
		}
		else
			oXwriter.WriteAttributeString ("RightLinks", ((int)-9999).ToString() + ";") ;
		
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
		// A missing attribute becomes 0 through Convert.ToInt32, not -9999.
		m_iLeftID = Convert.ToInt32 (oXreader.GetAttribute ("LeftLink")) ;
		
		
		Filters.Clear() ;
		
		// filters
		string szFilters = oXreader.GetAttribute ("Filters_"+id .ToString ()) ;
		int i ;
		int n;
		
		if (szFilters != null && szFilters.Length > 0)
		{
			string[] as_ = szFilters.Split (new char[]{';'}) ;
			for ( i = 0; i < as_.GetLength(0); i++)
			{
				if (as_[i] != null && as_[i] .Length > 0)
				{
					Filters.Add (as_[i]) ;
				}
			}
		}
		
		
		// links
		RightLinks.Clear() ; 
		
		m_oRightIDs.Clear() ;
		
		// group
		string ids = oXreader.GetAttribute ("RightLinks") ;
		if (ids != null && ids.Length > 0)
		{
			string[] aids = ids.Split (new char[]{';'}) ;
			n = aids.GetLength(0);
			for(i = 0; i<n; i++){
				if (aids[i] != null && aids[i] .Length > 0)
				{
					if (aids[i] != ((int)-9999).ToString ())
					{
					m_oRightIDs.Add (aids[i].ToInt32 ()) ;
				}
				}
			}
		}
	}
	
	
	internal void RedefineParameters(Hashtable oAttributes)
	{
		// Replaces the filters only when the table holds an ArrayList under this node's
		// "Filters_<id>" key; the list is taken as is, not copied.
		if ((oAttributes[("Filters_"+id .ToString ())]) != null && (object) (oAttributes[("Filters_"+id .ToString ())]) is ArrayList)
		{
			Filters = (ArrayList) oAttributes[("Filters_"+id .ToString ())] ;
		}
	}
	
	
	
	public override bool Validate(out string pErrMessage)
	{
		pErrMessage = string.Empty ;
		
		if (Filters .Count == 0) {
			pErrMessage += LORVETEC.Data.ResourceHelper.GetString ("GeoProcessor.PromptNullProgram") + Environment.NewLine;
		}
	
		if (LeftLink == null) {
			pErrMessage += LORVETEC.Data.ResourceHelper.GetString ("GeoProcessor.PromptNullLeftLK") + Environment.NewLine ;
		}
			
		if (RightLinks == null || RightLinks.Count <= 0) {
			pErrMessage += LORVETEC.Data.ResourceHelper.GetString ("GeoProcessor.PromptNullRightLK") + Environment.NewLine ;
		}
		
	
		// Every right link needs a filter: two branches with three filters fail with this message.
		if (RightLinks.Count != Filters .Count){
			pErrMessage += LORVETEC.Data.ResourceHelper.GetString ("GeoProcessor.PromptNullFilter") + Environment.NewLine ;
		}
		
		return (pErrMessage.Length == 0) ;
	}
	
	internal override bool IsValid()
	{
		// Looser than Validate: when a cloner filter is present, the counts of branches and
		// filters may differ.
		return (LeftLink != null && RightLinks .Count > 0 && (RightLinks.Count == Filters .Count || FilterClonerMode)) ;
	}
	
	
	internal override bool IsLinkedTo(IGeoProcessorNode oGpcNode)
	{
		if (this == oGpcNode){
			return true ;
		}
		
		if (RightLinks.Count > 0)
		{
			// The node is reached downstream if any outgoing branch leads to it.
			foreach (cGpcLink pLink in RightLinks)
			{
				// A branch still being drawn has no right end yet.
				if (pLink.RightLink != null && pLink.RightLink .IsLinkedTo (oGpcNode))
				{
					return true ;
				}
			}
		}
		
		return false ;
	}
	
	
	internal override void UpdateLinks()
	{
		LeftLink = null ;
		RightLinks.Clear() ;
		
		Rectangle rect = ClientRectangle ;
		Point pt = m_oGpcContext.FixToGrid(rect.Left, rect.Top+rect.Height/2);
		cGpcLink[] pLinks = m_oGpcContext.m_oProcessorNodes .GetLinksAt(pt, false) ;
		
		if (pLinks != null && pLinks .GetLength (0) > 0)
		{
			// Only the first link at the left connector is used, while every link at the right
			// connector becomes an outgoing branch.
			LeftLink = pLinks[0] ;
			pLinks[0] .RightLink = this ;
		}
		
		// right
		pt = m_oGpcContext.FixToGrid(rect.Right, rect.Top+rect.Height/2);
		pLinks = m_oGpcContext.m_oProcessorNodes .GetLinksAt(pt, true) ;
		
		if (pLinks != null && pLinks .GetLength (0) > 0)
		{
			for (int i = 0, n = pLinks.GetLength (0); i < n; i++)
			{
				RightLinks.Add (pLinks[i]) ;
				pLinks[i] .LeftLink = this ;
			}
		}
	}
	
	
	internal override void UpdateLinksByID()
	{
		LeftLink = null ;
		RightLinks.Clear() ;
		
		if (m_oRightIDs.Count > 0)
		{
			cGpcLink pLink ;
			for (int i = 0, n = m_oRightIDs.Count; i < n; i++)
			{
				pLink = m_oGpcContext.m_oProcessorNodes.GetLink ((int) m_oRightIDs[i]) ;
				
				if (pLink != null)
				{
					pLink .LeftLink = this ;
					RightLinks.Add (pLink) ;
				}
			}
			
			
			// After the ids are consumed, a second call leaves the node without right links until
			// another load or UpdateLinks.
			m_oRightIDs.Clear() ;
		}
		
		
		if (m_iLeftID != -9999)
		{
			LeftLink = m_oGpcContext .m_oProcessorNodes.GetLink (m_iLeftID) ;
			
			if (LeftLink != null){
				LeftLink .RightLink = this ;
			}
			
			m_iLeftID = -9999 ;
		}
	}
	
	
	

	/// <summary>
	/// indexFilter must be a valid index into Filters unless cloner mode is on, or the ArrayList
	/// indexer throws.
	/// </summary>
	internal cGpcResult[] MyProcess(cGpcResult[] pGpcResults, 
										   int indexFilter,
										   bool bBufferToFile, 
	                                       bool bMakeCopy,
	                                       cGpcProgressDlg oProgressDlg)
	{
		bool bCloner = FilterClonerMode ;
		
		string szFilterSQL = (bCloner ? string.Empty : Filters [indexFilter].ToString()) ;
		
		
		// A new group is appended on each call, so processing three branches leaves three groups
		// to be released by Dispose.
		cGpcOutputBufferGroup bufg = new cGpcOutputBufferGroup(m_oGpcContext, bBufferToFile) ;
		
		if (m_pOutputBuffers != null)
		{
			ArrayList obgs = new ArrayList(m_pOutputBuffers);
			obgs .Add (bufg) ;
			m_pOutputBuffers = (cGpcOutputBufferGroup[]) obgs.ToArray (typeof(cGpcOutputBufferGroup)) ;
		}
		else{
			m_pOutputBuffers = new cGpcOutputBufferGroup[]{bufg} ;
		}

		object validator = null ;
		object[] ovalidators = null;
		if (bCloner) {
			validator = null ;
			ovalidators = null;
		}
		else{
			string sRemain = LORVETEC.Data.ResourceHelper.GetString ("GeoProcessor.PromptRemainFilter").ToUpper();
			// The comparison ignores case because both sides are upper-cased.
			if (szFilterSQL.ToUpper() == sRemain){
				ArrayList ovals = new ArrayList();
				
				foreach(string s in this.Filters){
					if ( s.ToUpper() != sRemain ){
						// One validator per other filter; the "remain" entries themselves are left
						// out.
						ovals.Add(cGisFile.GetSQLValidator(s));
					}
				}
				
				ovalidators = (object[]) ovals.ToArray(typeof(object)) ;
			}
			else
			{
				validator = cGisFile.GetSQLValidator(szFilterSQL) ;
			}
		}
		
		int i, n, j, count;
		
		cGpcResult rset ;
		cFeatureCursor fc ;
		cElement element ;
		cGpcOutputBuffer obuffer ;
		
		// An output buffer is created for each input result, even one from which no element
		// passes.
		for (count = pGpcResults.GetLength(0), i = 0; i < count; i++)
		{
			rset = pGpcResults [i] ;
			
			fc = rset.GisFile.FeatureCursor ;
			
			obuffer = bufg.CreateInstance (rset) ;
			
			for (n = fc.NumElements, j = 0; j < n; j++)
			{
				// Elements that GetValidatedElement rejects are skipped before any filtering or
				// progress update.
				element = GetValidatedElement (fc, j, bBufferToFile, bMakeCopy) ;
				
				if (element != null)
				{
					if (bCloner){
						obuffer.Add (element) ;
					}
					else if (validator == null && ovalidators != null){
						// In remain mode an element is kept only if no validator accepts it: with
						// filters A, B and remain, an element that matches B is dropped and one
						// that matches neither is kept.
						bool brj = true;
						
						foreach(object o in ovalidators){
							if (cGisFile.ValidateSQL(o, element)){
								brj = false;
								break;
							}
						}
						
						if (brj){
							obuffer.Add (element) ;
						}
						
						
					}
					else if (cGisFile.ValidateSQL (validator, element))
					{
						obuffer.Add (element) ;
					}
					
					// update progress
					if (oProgressDlg != null && (j % 1000) == 0){
						oProgressDlg .PercentDone = (int) (j * 100.0 / n) ;
						oProgressDlg .Message = oProgressDlg.PercentDone .ToString() + " %" ;
					}
					
					// Every 5000th index, starting at 0, releases the buffer's source resources
					// and forces a full garbage collection to keep memory bounded.
					if (j % 5000 == 0){
						obuffer.DisposeSourceResources (false) ;
						GC.Collect() ;
						GC.WaitForPendingFinalizers() ;
					}
				}
			}
		}
		
		return (bufg.Dispatch () );
	}
	
	/// <summary>
	/// True when any filter equals the cloner word, ignoring case; it is recomputed, with a
	/// resource lookup, on every read.
	/// </summary>
	internal bool FilterClonerMode 
	{
		get
		{
			string scloner = LORVETEC.Data.ResourceHelper.GetString ("GeoProcessor.PromptRemainCloner").ToUpper() ;
			foreach (string s in Filters){
				if (s.ToUpper() == scloner){
					return true ;
				}
			}
			return false ;
		}
	}
	
	
	private cElement GetValidatedElement(cFeatureCursor oFeatureCursor,
	                                     int index, 
	                                     bool bBufferToFile, 
	                                     bool bMakeCopy,
	                                     bool bForceNonTransformed)
	{
		 // get element
		cElement element = oFeatureCursor .GetElement (index,true) ;
		
		// Elements with no points or flagged Deleted return null and are never buffered.
		if (element.Geometry.NumPoints <= 0 || element.Geometry .pPoints == null ||
		    ((element.State & eGeometryStates.Deleted) != 0)){
			return null ;                          			
		}
		
		// The transform is reset only when both the file and the element carry the Transformed
		// flag; the four-argument overload always passes false.
		if (bForceNonTransformed && oFeatureCursor.m_oGisFile != null)
		{
			if ( ((oFeatureCursor .m_oGisFile.State & eGeometryStates.Transformed) != 0) &&
			    ((element.State & eGeometryStates.Transformed) != 0)) {
				oFeatureCursor .m_oGisFile .ResetTransformToElement (element) ;
			}
		}
		
		cEcfConfiguration ecf = m_oGpcContext .EcfContext ;
		
		// buffer mode: reassign errors as normal ones
		if (ecf != null){
			// When buffering to file, this element's errors are reassigned as normal ones, keyed
			// by source name and index.
			if (bBufferToFile){
				ecf.ErrorsHandler.ReassignsErrorsAsNormal (element, oFeatureCursor.m_oGisFile .SourceName, index) ;
			}
		}
		
		// clone element if needed
		if (bMakeCopy){
			cElement copy = element.Clone () ;
			
			// carry the errors over to the copy
			if (ecf != null){
				// The copy takes over the errors recorded for the original element.
				ecf.ErrorsHandler.ReassignsErrors (copy, element) ;
			}
			
			// release source element
			if (!element.IsModified () && !oFeatureCursor.IsMemSession ()){
				oFeatureCursor .ReleaseElement (index) ;
			}
			
			return (copy) ;
		}
		else{
			return element ;
		}
	}
	
	private cElement GetValidatedElement(cFeatureCursor oFeatureCursor,
	                                     int index, 
	                                     bool bBufferToFile, 
	                                     bool bMakeCopy)
	{
		return GetValidatedElement (oFeatureCursor, index, bBufferToFile, bMakeCopy, false) ;
	}
	
	
	
#region IParametrizable Interface
	
	
	public override IPropertyPage[] GetPropertyPages()
	{
		IPropertyPage[] pPages = new IPropertyPage[1];
		// A single junction page bound to this node, where the filters are edited.
		pPages[0] = new cGpcJunctionPage(this) ;
		
		return (pPages);
	}
	
	

#endregion
}
}
