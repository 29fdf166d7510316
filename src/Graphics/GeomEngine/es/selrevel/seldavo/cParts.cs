/*
 * Carries XML-serialized geometry as a flat point array and an integer index array; the class does
 * not keep the count fields in step with the array lengths.
 */
namespace LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo
{
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [XmlType(Namespace="http://www.selrevel.es/")]
    public class cParts
    {
        public int NumPoints;
        public int NumParts;
        [XmlArrayItem(IsNullable=false)]
        public tPoint3D[] pPoints;
        public int[] pIxParts;
    }
}
