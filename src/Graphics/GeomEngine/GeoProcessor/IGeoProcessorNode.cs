using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Base de los nodos del diagrama de geoproceso (cGeoProcessorCtrl). Cada nodo tiene un id único en
	/// su control, con el que las uniones se resuelven tras leer el XML (UpdateLinksByID), y un
	/// rectángulo ajustado a la rejilla. Una unión (cGpcLink) va del conector derecho de un nodo al
	/// izquierdo de otro; los conectores son los puntos de GetHotPoints.
	/// </summary>
	public abstract class IGeoProcessorNode : IPropertyPageFactory, IDisposable
	{
		/// <summary>
		/// Tipos de nodo; el XML los guarda por su nombre. El catálogo usa 9999, fuera de la lista.
		/// </summary>
		public enum eGeoProcessorTypes
		{
			Grouper = 1,
			Junction = 2,
			Link = 3,
			Output = 4,
			Program = 5,
		}

		/// <summary>Nombre del elemento XML de cada nodo.</summary>
		internal const string ks_sXmlElement = "GpcNode";

		/// <summary>Id que marca en el XML una unión que no existe.</summary>
		internal const int ki_NoLink = -9999;

		/// <summary>Radio con que se dibujan los conectores; SafeRectangle lo incluye.</summary>
		internal const int ki_HotRadius = 3;

		protected cGeoProcessorCtrl m_oGpcContext;

		/// <summary>Formato de los rótulos: centrados en el rectángulo del nodo.</summary>
		protected static StringFormat ms_oDrawFormat;

		public eGeoProcessorTypes Type;
		public int id;
		/// <summary>Límites del nodo, ajustados a la rejilla.</summary>
		public Rectangle ClientRectangle;
		/// <summary>Nodo seleccionado en el diagrama: Render lo enmarca.</summary>
		public bool Selected;

		static IGeoProcessorNode()
		{
			ms_oDrawFormat = new StringFormat();
			ms_oDrawFormat.Alignment = StringAlignment.Center;
			ms_oDrawFormat.LineAlignment = StringAlignment.Center;
		}

		/// <summary>Nodo nuevo del control, con el siguiente id libre.</summary>
		protected IGeoProcessorNode(cGeoProcessorCtrl oGpcContext)
		{
			m_oGpcContext = oGpcContext;
			id = oGpcContext.NewNodeId();
		}

		/// <summary>Nodo nuevo en ese rectángulo, ajustado a la rejilla (al menos una celda de lado).</summary>
		protected IGeoProcessorNode(cGeoProcessorCtrl oGpcContext, Rectangle r) : this(oGpcContext)
		{
			Point[] p = oGpcContext.FixToGrid(new Point[] { r.Location, new Point(r.Right, r.Bottom) });
			int sz = oGpcContext.GridSize;
			ClientRectangle = Rectangle.FromLTRB(p[0].X, p[0].Y, Math.Max(p[1].X, p[0].X + sz), Math.Max(p[1].Y, p[0].Y + sz));
		}

		/// <summary>Copia de un nodo en su mismo control, con id propio (ver Copy).</summary>
		protected IGeoProcessorNode(IGeoProcessorNode oGpcNode) : this(oGpcNode.m_oGpcContext)
		{
			Copy(oGpcNode);
		}

		/// <summary>El rectángulo de selección: ClientRectangle más los conectores de sus bordes.</summary>
		public Rectangle SafeRectangle
		{
			get
			{
				Rectangle r = ClientRectangle;
				r.Inflate(ki_HotRadius + 1, ki_HotRadius + 1);
				return r;
			}
		}

		/// <summary>
		/// Fuentes que el diagrama ofrece a un programa: los nodos de datos de salida, como
		/// "id:Descripción", para que el programa los pida por id
		/// (IGpcProgram.GetResultFromOutputDataWorkingAsParameter). Con bOnlyParameters, sólo los que
		/// trabajan como parámetro. Se omiten oExcluded (un nodo o null) y los nodos a los que llega el
		/// nodo del programa, porque tomarlos como entrada cerraría un ciclo.
		/// </summary>
		public static string[] GetContextSourceNames(cGeoProcessorCtrl oGpcContext, bool bOnlyParameters, object oExcluded, IGpcProgram oProgram)
		{
			ArrayList oNames = new ArrayList();
			IGeoProcessorNode oProgramNode = (oProgram == null ? null : oProgram.GpcNode);
			if (oGpcContext != null)
			{
				foreach (IGeoProcessorNode oNode in oGpcContext.m_oProcessorNodes)
				{
					cGpcOutputData oOutput = oNode as cGpcOutputData;
					if (oOutput == null || oNode == oExcluded || (bOnlyParameters && !oOutput.WorkAsParameter))
						continue;
					if (oProgramNode != null && oProgramNode.IsLinkedTo(oNode))
						continue;
					oNames.Add(oOutput.id.ToString() + ":" + oOutput.Description);
				}
			}
			return (string[])oNames.ToArray(typeof(string));
		}

		public virtual bool Crosses(Point pt)
		{
			return SafeRectangle.Contains(pt);
		}

		public virtual bool Crosses(Rectangle rect)
		{
			return SafeRectangle.IntersectsWith(rect);
		}

		/// <summary>Los conectores, ajustados a la rejilla: las uniones acaban en ellos.</summary>
		internal abstract Point[] GetHotPoints();

		/// <summary>Lo común a todos los nodos: el marco de selección. Las subclases lo llaman al final.</summary>
		internal virtual void Render(System.Drawing.Graphics g)
		{
			if (Selected)
			{
				using (Pen oPen = new Pen(Color.Black))
				{
					oPen.DashStyle = DashStyle.Dot;
					g.DrawRectangle(oPen, SafeRectangle);
				}
			}
		}

		/// <summary>Copia el tipo y la posición; el id y el control no cambian.</summary>
		public virtual void Copy(IGeoProcessorNode oGpcNode)
		{
			Type = oGpcNode.Type;
			ClientRectangle = oGpcNode.ClientRectangle;
		}

		/// <summary>
		/// Abre el elemento del nodo con los atributos comunes (tipo, id y rectángulo "x;y;ancho;alto").
		/// Sólo lo cierra con bCloseHdrElement, para que las subclases añadan sus atributos.
		/// </summary>
		public virtual void Serialize(XmlTextWriter oXwriter, bool bCloseHdrElement)
		{
			Rectangle r = ClientRectangle;
			oXwriter.WriteStartElement(ks_sXmlElement);
			oXwriter.WriteAttributeString("Type", Type.ToString());
			oXwriter.WriteAttributeString("id", id.ToString());
			oXwriter.WriteAttributeString("Rect", string.Format("{0};{1};{2};{3}", r.X, r.Y, r.Width, r.Height));
			if (bCloseHdrElement)
				oXwriter.WriteEndElement();
		}

		/// <summary>
		/// Lee los atributos comunes del elemento en que está el lector. El id leído queda reservado en
		/// el control, así que los nodos nuevos no lo repiten.
		/// </summary>
		public virtual void Serialize(XmlTextReader oXreader)
		{
			Type = (eGeoProcessorTypes)Enum.Parse(typeof(eGeoProcessorTypes), oXreader.GetAttribute("Type"));
			id = oXreader.GetAttribute("id").ToInt32();
			m_oGpcContext.ReserveNodeId(id);
			string[] pRect = (oXreader.GetAttribute("Rect") ?? string.Empty).Split(';');
			if (pRect.Length == 4)
				ClientRectangle = new Rectangle(pRect[0].ToInt32(), pRect[1].ToInt32(), pRect[2].ToInt32(), pRect[3].ToInt32());
		}

		/// <summary>Indica si el nodo está completo; pErrMessage dice, una línea cada una, qué le falta.</summary>
		public abstract bool Validate(out string pErrMessage);

		internal abstract bool IsValid();

		/// <summary>Si el nodo es éste o se llega a él siguiendo las uniones hacia la derecha.</summary>
		internal abstract bool IsLinkedTo(IGeoProcessorNode oGpcNode);

		/// <summary>Rehace las uniones con las que acaban en los conectores del nodo.</summary>
		internal abstract void UpdateLinks();

		/// <summary>Rehace las uniones por los ids leídos del XML, con todos los nodos ya leídos.</summary>
		internal abstract void UpdateLinksByID();

		internal virtual void NotifyInitiatingProcess()
		{
		}

		internal virtual void NotifyFinalizingProcess()
		{
		}

		public abstract IPropertyPage[] GetPropertyPages();

		/// <summary>La base no guarda recursos; los nodos que los tienen lo sobrescriben.</summary>
		public virtual void Dispose()
		{
		}
	}
}
