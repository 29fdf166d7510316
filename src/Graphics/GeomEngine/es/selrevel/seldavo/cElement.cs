/*
 * Plain data carrier for XML serialization in the type's namespace, where each public field
 * becomes an element holding geometry, properties, extents, centroid points, identifiers and user
 * data.
 */
namespace LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo
{
    using System;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [XmlType(Namespace="http://www.selrevel.es/")]
    public class cElement
    {
        public eGeometryTypes Type;
        public eGeometryStates State;
        public cProperty[] pProperties;
        public cExtent pExtent;
        /// <summary>
        /// With IsNullable=false, null entries in the centroid array are left out instead of
        /// written as nil elements.
        /// </summary>
        [XmlArrayItem(IsNullable=false)]
        public tPoint3D[] pCentroid;
        public object[] p_vUserData;
        public int id;
        public int idFeature;
        public string Name;
        public cParts Geometry;
        public cExtent Extent;
    }
}
