using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace CalreRio.Portals.WebServices.WSCalreRioWebPortal
{
    /// <summary>
    /// SOAP proxy (document/literal) of the customer portal codeunit WSCalreRioWebPortal; it calls
    /// whatever URL Url holds.
    /// </summary>
    [WebServiceBinding(Name = "WSCalreRioWebPortal_Binding", Namespace = WSCalreRioWebPortal.CodeunitNamespace)]
    public class WSCalreRioWebPortal : SoapHttpClientProtocol
    {
        internal const string CodeunitNamespace = "urn:microsoft-dynamics-schemas/codeunit/WSCalreRioWebPortal";

        /// <summary>
        /// Returns the Message, Text and Explanation of the message with the given ID.
        /// </summary>
        [SoapDocumentMethod(CodeunitNamespace + ":FxGetMessageByID", RequestNamespace = CodeunitNamespace, ResponseElementName = "FxGetMessageByID_Result", ResponseNamespace = CodeunitNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return_value")]
        public string FxGetMessageByID(int ID)
        {
            return (string)Invoke("FxGetMessageByID", new object[] { ID })[0];
        }
    }
}
