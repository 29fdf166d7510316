/*
 * Carries low and high x, y and z doubles for XML serialization, and the field order sets the
 * element order, with z after x and y.
 */
namespace LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo
{
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [XmlType(Namespace="http://www.selrevel.es/")]
    public class cExtent
    {
        public double xLow;
        public double yLow;
        public double xHigh;
        public double yHigh;
        public double zLow;
        public double zHigh;
    }
}
