/*
 * Name, type tag and value; because Value is typed object, XmlSerializer writes it with an
 * xsi:type naming its runtime type.
 */
namespace LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo
{
    using System;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [XmlType(Namespace="http://www.selrevel.es/")]
    public class cProperty
    {
        public string Name;
        public ePropertyTypes Type;
        public object Value;
    }
}
