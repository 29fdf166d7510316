/*
 * Draws a node that stands for the open catalog configuration, as a pink ellipse captioned with a
 * title and the source table name. It only draws and answers hit tests while the controller's
 * EcfContext exists and reports IsOpen. It has no connector points and no links, it always
 * validates, and it edits the configuration through a single property page.
 */
using System;
using System.Data;
using System.Text;
using System.Drawing;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Drawing.Design ;
using LORVETEC.Catalog.GeoModel;

namespace LORVETEC.Graphics.GeomEngine.GeoProcessor
{
	internal class cGpcCatalog : IGeoProcessorNode
	{	
		
		internal cGpcCatalog(cGeoProcessorCtrl oGpcContext) : base(oGpcContext)
		{
			Type = (eGeoProcessorTypes) 9999 ;
			
			int sz = oGpcContext.GridSize ;
			// Position and size are whole grid cells: with GridSize 10 the node sits at (20,20)
			// and measures 80 by 60.
			ClientRectangle = new Rectangle(sz * 2, sz * 2, sz * 8, sz * 6) ;
		}
		
		
		/// <summary>
		/// Reads and writes the controller's configuration, so a new value set here is also what
		/// Crosses, Render and GetPropertyPages see through m_oGpcContext.
		/// </summary>
		internal cEcfConfiguration EcfContext
		{
			get{ return m_oGpcContext.EcfContext; }
			set{ m_oGpcContext.EcfContext = value; }
		}
		
		public override bool Crosses(Point pt)
		{
			// While no configuration is open the node cannot be hit, matching Render, which then
			// draws nothing.
			if (m_oGpcContext.EcfContext == null || !m_oGpcContext.EcfContext.IsOpen())
			{
				return false ;
			}
			
			return SafeRectangle.Contains (pt) ;
		}
		
		
		public override bool Crosses(Rectangle rect)
		{
			if (m_oGpcContext.EcfContext == null || !m_oGpcContext.EcfContext.IsOpen())
			{
				return false ;
			}
			
			return SafeRectangle .IntersectsWith (rect) ;
		}
		
		
		internal override Point[] GetHotPoints()
		{
			// An empty array: this node exposes no connector points.
			return (new Point[0]) ;
		}
		
		
		internal override void Render(System.Drawing.Graphics g)
		{
			
			if (m_oGpcContext.EcfContext != null && m_oGpcContext.EcfContext.IsOpen()){
				// draw inclusive areas
				Rectangle rect = this.ClientRectangle ;
				
			// draw emblems
				g.FillEllipse(Brushes.LightPink, rect) ;
				g.DrawEllipse(Pens.Black, rect) ;
				
				// The caption has two lines: the resource title, then the table name taken from
				// the configuration's source name, in angle brackets.
				String sCaption = string.Format("{0}\r\n<{1}>", LORVETEC.Data.ResourceHelper.GetString ("EcfHandler.PromptTitle"),
				     IGisRecordset.ExtractTableName(m_oGpcContext.EcfContext .SourceName));
			
			// caption
				g.DrawString(sCaption,
				             m_oGpcContext.Font, 
				             Brushes.Black, rect, ms_oDrawFormat) ;
				
				
				// The base drawing is done only inside the open-configuration branch, so a closed
				// configuration leaves nothing on screen.
				base.Render (g) ;
			}	
		}
		
		




#region IParametrizable Interface

	
	

	
	public override bool Validate(out string pErrMessage)
	{
		pErrMessage = string.Empty ;
		return true;
	}
	
	
	internal override bool IsValid()
	{
		return (true);
	}
	
	
	
	internal override bool IsLinkedTo(IGeoProcessorNode oGpcNode)
	{
		return (false);
	}
	
	internal override void UpdateLinks()
	{
	}
	
	internal override void UpdateLinksByID()
	{
	}
	
	


	
	
	public override IPropertyPage[] GetPropertyPages()
	{
		IPropertyPage[] pPages = new IPropertyPage[1];
		pPages[0] = new cEcfConfigurationPage(m_oGpcContext.EcfContext) ;
		
		return (pPages);
	}

#endregion
		
	}
}
