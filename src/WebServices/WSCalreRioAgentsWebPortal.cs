using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace CalreRio.Portals.WebServices.WSCalreRioAgentsWebPortal
{
    /// <summary>
    /// SOAP proxy (document/literal) of the agents portal codeunit WSCalreRioAgentsWebPortal; it
    /// calls whatever URL Url holds.
    /// </summary>
    [WebServiceBinding(Name = "WSCalreRioAgentsWebPortal_Binding", Namespace = WSCalreRioAgentsWebPortal.CodeunitNamespace)]
    public class WSCalreRioAgentsWebPortal : SoapHttpClientProtocol
    {
        internal const string CodeunitNamespace = "urn:microsoft-dynamics-schemas/codeunit/WSCalreRioAgentsWebPortal";

        /// <summary>
        /// Returns the Message, Text and Explanation of the message with the given ID, for the
        /// given source.
        /// </summary>
        [SoapDocumentMethod(CodeunitNamespace + ":FxGetMessageByID", RequestNamespace = CodeunitNamespace, ResponseElementName = "FxGetMessageByID_Result", ResponseNamespace = CodeunitNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return_value")]
        public string FxGetMessageByID(string ID, int source)
        {
            return (string)Invoke("FxGetMessageByID", new object[] { ID, source })[0];
        }
    }
}
