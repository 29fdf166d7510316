// SKELETON
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using LORVETEC.Graphics.GeomEngine;
using LORVETEC.Catalog.GeoSQL;
using LORVETEC.Catalog.GeoModel;
using LORVETEC.Graphics.GeomEngine.GpcPrograms;
using LORVETEC.Graphics.GeomEngine.GeoProcessor;
using System.Reflection;

namespace LORVETEC.Graphics.GeomEngine
{
	public abstract class IGeoProcessorNode : IPropertyPageFactory, IDisposable
	{
		public enum eGeoProcessorTypes { Catalog, Grouper, Junction, Link, Output, Program }
		protected cGeoProcessorCtrl m_oGpcContext;
		protected static StringFormat ms_oDrawFormat;
		public IGeoProcessorNode.eGeoProcessorTypes Type;
		public int id;
		public Rectangle ClientRectangle;
		public Rectangle SafeRectangle;
		protected IGeoProcessorNode(cGeoProcessorCtrl oGpcContext) {  }
		protected IGeoProcessorNode(IGeoProcessorNode oGpcNode) {  }
		protected IGeoProcessorNode(cGeoProcessorCtrl oGpcContext, Rectangle r) {  }
		public static string[] GetContextSourceNames(cGeoProcessorCtrl oGpcContext, bool b, object oUnknown, IGpcProgram oProgram) {  throw new NotImplementedException(); }
		public virtual bool Crosses(Point pt) {  throw new NotImplementedException(); }
		public virtual bool Crosses(Rectangle rect) {  throw new NotImplementedException(); }
		internal virtual Point[] GetHotPoints() {  throw new NotImplementedException(); }
		internal virtual void Render(System.Drawing.Graphics g) {  throw new NotImplementedException(); }
		public virtual void Copy(IGeoProcessorNode oGpcNode) {  throw new NotImplementedException(); }
		public virtual void Serialize(XmlTextWriter oXwriter, bool bCloseHdrElement) {  throw new NotImplementedException(); }
		public virtual void Serialize(XmlTextReader oXreader) {  throw new NotImplementedException(); }
		public virtual bool Validate(out string pErrMessage) { pErrMessage = default; throw new NotImplementedException(); }
		internal virtual bool IsValid() {  throw new NotImplementedException(); }
		internal virtual bool IsLinkedTo(IGeoProcessorNode oGpcNode) {  throw new NotImplementedException(); }
		internal virtual void UpdateLinks() {  throw new NotImplementedException(); }
		internal virtual void UpdateLinksByID() {  throw new NotImplementedException(); }
		internal virtual void NotifyInitiatingProcess() {  throw new NotImplementedException(); }
		internal virtual void NotifyFinalizingProcess() {  throw new NotImplementedException(); }
		public virtual IPropertyPage[] GetPropertyPages() {  throw new NotImplementedException(); }
		public virtual void Dispose() {  throw new NotImplementedException(); }
	}
}
