/*
 * Client proxy for a SOAP feature service, built on SoapHttpClientProtocol. Each operation has a
 * blocking method that calls Invoke and casts the entries of the returned object array, plus a
 * Begin/End pair that makes the same call asynchronously and unpacks the same array layout. In
 * that array the first entry is the return value and any further entries fill the out parameters
 * in order. The overloads of Search and SearchDistinct are told apart by their MessageName and by
 * distinct request element and action names.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.Web.Services.Description;
namespace LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo {
    
    
    /// <summary>
    /// The debugger steps over these methods, the binding attribute names the SOAP binding and
    /// namespace all operations below use, and the XmlInclude lines register the cElement and
    /// cProperty array types with the XML serializer so values typed as object can hold them.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="featureServerSoap", Namespace="http://www.selrevel.es/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(cElement[]))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(cProperty[]))]
    public class featureServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Sets the default endpoint; Url is a writable property of the base protocol class, so a
        /// caller can point an instance elsewhere before the first call.
        /// </summary>
        public featureServer() {
            this.Url = "https://gis.example/webservices/WebFeatureService.asmx";
        }
        
        /// <summary>
        /// Document/literal, wrapped: request and response are single elements named after the
        /// operation, in the service namespace.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.selrevel.es/AvailableFeatures", RequestNamespace="http://www.selrevel.es/", ResponseNamespace="http://www.selrevel.es/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] AvailableFeatures() {
            // Sends no arguments; the reply is one base64-encoded byte array, handed back as is
            // without decoding.
            object[] results = this.Invoke("AvailableFeatures", new object[0]);
            return ((byte[])(results[0]));
        }
        
        /// <summary>
        /// The IAsyncResult returned here must be passed to EndAvailableFeatures to collect the
        /// reply.
        /// </summary>
        public System.IAsyncResult BeginAvailableFeatures(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AvailableFeatures", new object[0], callback, asyncState);
        }
        
        /// <summary>
        /// Unpacks the same one-entry result as the blocking call.
        /// </summary>
        public byte[] EndAvailableFeatures(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.selrevel.es/Search", RequestNamespace="http://www.selrevel.es/", ResponseNamespace="http://www.selrevel.es/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public cElement[] Search(string sSQLquery) {
            // This overload sends only the SQL text, with no feature name.
            object[] results = this.Invoke("Search", new object[] {
                        sSQLquery});
            return ((cElement[])(results[0]));
        }
        
        /// <summary>
        /// Asynchronous form of the SQL-only Search.
        /// </summary>
        public System.IAsyncResult BeginSearch(string sSQLquery, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Search", new object[] {
                        sSQLquery}, callback, asyncState);
        }
        
        public cElement[] EndSearch(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((cElement[])(results[0]));
        }
        
        /// <summary>
        /// This overload's message is named Search1 while its request element and action are
        /// Search2; Invoke receives the message name, not the element name, and the reply is read
        /// from the Search2Result array.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.selrevel.es/Search2", RequestElementName="Search2", RequestNamespace="http://www.selrevel.es/", ResponseElementName="Search2Response", ResponseNamespace="http://www.selrevel.es/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute("Search2Result")]
        [System.Web.Services.WebMethodAttribute(MessageName="Search1")]
        public cElement[] Search(string sFeatureName, cElement oSrcElement, int eSearchingMode, string sSQLWhere) {
            // The argument array follows the parameter order, which is how Invoke matches values
            // to parameters.
            object[] results = this.Invoke("Search1", new object[] {
                        sFeatureName,
                        oSrcElement,
                        eSearchingMode,
                        sSQLWhere});
            return ((cElement[])(results[0]));
        }
        
        /// <summary>
        /// Asynchronous form of the element overload, sharing its Search1 message name.
        /// </summary>
        public System.IAsyncResult BeginSearch1(string sFeatureName, cElement oSrcElement, int eSearchingMode, string sSQLWhere, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Search1", new object[] {
                        sFeatureName,
                        oSrcElement,
                        eSearchingMode,
                        sSQLWhere}, callback, asyncState);
        }
        
        public cElement[] EndSearch1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((cElement[])(results[0]));
        }
        
        /// <summary>
        /// Extent overload: message Search2, request element and action Search3. cWebFileIO calls
        /// it with a null extent for SQL-only searches.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.selrevel.es/Search3", RequestElementName="Search3", RequestNamespace="http://www.selrevel.es/", ResponseElementName="Search3Response", ResponseNamespace="http://www.selrevel.es/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute("Search3Result")]
        [System.Web.Services.WebMethodAttribute(MessageName="Search2")]
        public cElement[] Search(string sFeatureName, cExtent oSrcExtent, int eSearchingMode, string sSQLWhere) {
            object[] results = this.Invoke("Search2", new object[] {
                        sFeatureName,
                        oSrcExtent,
                        eSearchingMode,
                        sSQLWhere});
            return ((cElement[])(results[0]));
        }
        
        /// <summary>
        /// Asynchronous form of the extent overload, sharing its Search2 message name.
        /// </summary>
        public System.IAsyncResult BeginSearch2(string sFeatureName, cExtent oSrcExtent, int eSearchingMode, string sSQLWhere, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Search2", new object[] {
                        sFeatureName,
                        oSrcExtent,
                        eSearchingMode,
                        sSQLWhere}, callback, asyncState);
        }
        
        public cElement[] EndSearch2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((cElement[])(results[0]));
        }
        
        /// <summary>
        /// Returns values typed as object, so each entry can be any type the serializer knows,
        /// including the included array types.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.selrevel.es/SearchDistinct", RequestNamespace="http://www.selrevel.es/", ResponseNamespace="http://www.selrevel.es/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public object[] SearchDistinct(string sFeatureName, string sAttributeName, string sSQLFilter) {
            object[] results = this.Invoke("SearchDistinct", new object[] {
                        sFeatureName,
                        sAttributeName,
                        sSQLFilter});
            return ((object[])(results[0]));
        }
        
        /// <summary>
        /// Asynchronous form of the single-field SearchDistinct.
        /// </summary>
        public System.IAsyncResult BeginSearchDistinct(string sFeatureName, string sAttributeName, string sSQLFilter, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SearchDistinct", new object[] {
                        sFeatureName,
                        sAttributeName,
                        sSQLFilter}, callback, asyncState);
        }
        
        public object[] EndSearchDistinct(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((object[])(results[0]));
        }
        
        /// <summary>
        /// Multi-field overload: message SearchDistinct1, request element and action
        /// SearchDistinct2, reply read from the SearchDistinct2Result array.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.selrevel.es/SearchDistinct2", RequestElementName="SearchDistinct2", RequestNamespace="http://www.selrevel.es/", ResponseElementName="SearchDistinct2Response", ResponseNamespace="http://www.selrevel.es/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute("SearchDistinct2Result")]
        [System.Web.Services.WebMethodAttribute(MessageName="SearchDistinct1")]
        public object[] SearchDistinct(string sFeatureName, string[] pAttributeNames, string sSQLFilter) {
            object[] results = this.Invoke("SearchDistinct1", new object[] {
                        sFeatureName,
                        pAttributeNames,
                        sSQLFilter});
            return ((object[])(results[0]));
        }
        
        /// <summary>
        /// Asynchronous form of the multi-field overload, sharing its SearchDistinct1 message name.
        /// </summary>
        public System.IAsyncResult BeginSearchDistinct1(string sFeatureName, string[] pAttributeNames, string sSQLFilter, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SearchDistinct1", new object[] {
                        sFeatureName,
                        pAttributeNames,
                        sSQLFilter}, callback, asyncState);
        }
        
        public object[] EndSearchDistinct1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((object[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.selrevel.es/GetRecordsetDef", RequestNamespace="http://www.selrevel.es/", ResponseNamespace="http://www.selrevel.es/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetRecordsetDef(string sFeatureName, out int pFeatureType, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] pTableDef, out cExtent pRecordExtent, out int pRecordCount) {
            // One request, five values back: results[0] is the success flag, and entries 1 to 4
            // are type, table definition, extent and record count in parameter order. The out
            // parameters are set before the flag is returned, so they hold whatever the server
            // sent even when it answers false.
            object[] results = this.Invoke("GetRecordsetDef", new object[] {
                        sFeatureName});
            pFeatureType = ((int)(results[1]));
            // The table definition arrives base64-encoded; cWebFileIO hands these bytes to
            // cFieldsDef.
            pTableDef = ((byte[])(results[2]));
            pRecordExtent = ((cExtent)(results[3]));
            pRecordCount = ((int)(results[4]));
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginGetRecordsetDef(string sFeatureName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetRecordsetDef", new object[] {
                        sFeatureName}, callback, asyncState);
        }
        
        /// <summary>
        /// Same unpacking for the asynchronous form; BeginGetRecordsetDef sent only the feature
        /// name.
        /// </summary>
        public bool EndGetRecordsetDef(System.IAsyncResult asyncResult, out int pFeatureType, out byte[] pTableDef, out cExtent pRecordExtent, out int pRecordCount) {
            object[] results = this.EndInvoke(asyncResult);
            pFeatureType = ((int)(results[1]));
            pTableDef = ((byte[])(results[2]));
            pRecordExtent = ((cExtent)(results[3]));
            pRecordCount = ((int)(results[4]));
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.selrevel.es/GetElement", RequestNamespace="http://www.selrevel.es/", ResponseNamespace="http://www.selrevel.es/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public cElement GetElement(string sFeatureName, int index) {
            // cWebFileIO calls this once per record index on a cache miss; a reply with no element
            // casts to null.
            object[] results = this.Invoke("GetElement", new object[] {
                        sFeatureName,
                        index});
            return ((cElement)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous form of GetElement.
        /// </summary>
        public System.IAsyncResult BeginGetElement(string sFeatureName, int index, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetElement", new object[] {
                        sFeatureName,
                        index}, callback, asyncState);
        }
        
        public cElement EndGetElement(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((cElement)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.selrevel.es/GetElements", RequestNamespace="http://www.selrevel.es/", ResponseNamespace="http://www.selrevel.es/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public cElement[] GetElements(string sFeatureName, int[] indexes) {
            object[] results = this.Invoke("GetElements", new object[] {
                        sFeatureName,
                        indexes});
            return ((cElement[])(results[0]));
        }
        
        /// <summary>
        /// Asynchronous form of GetElements.
        /// </summary>
        public System.IAsyncResult BeginGetElements(string sFeatureName, int[] indexes, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetElements", new object[] {
                        sFeatureName,
                        indexes}, callback, asyncState);
        }
        
        /// <summary>
        /// As in every End method here, the cast throws InvalidCastException if the reply's first
        /// entry has another type.
        /// </summary>
        public cElement[] EndGetElements(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((cElement[])(results[0]));
        }
    }
}
