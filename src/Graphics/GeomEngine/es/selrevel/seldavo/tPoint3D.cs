/*
 * Carries three double coordinates, serialized as x, y and z elements in the type's XML namespace.
 */
namespace LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo
{
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [XmlType(Namespace="http://www.selrevel.es/")]
    public class tPoint3D
    {
        public double x;
        public double y;
        public double z;
    }
}
