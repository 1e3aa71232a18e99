// Stand-in for System.Web.Services.Protocols.SoapDocumentMethodAttribute (.NET Framework ASMX client), which net10 lacks.
// SoapHttpClientProtocol reads the action and the namespaces from it.
using System.Web.Services.Description;

namespace System.Web.Services.Protocols
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SoapDocumentMethodAttribute : Attribute
    {
        public SoapDocumentMethodAttribute(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public string RequestNamespace { get; set; }
        public string ResponseNamespace { get; set; }
        public SoapBindingUse Use { get; set; }
        public SoapParameterStyle ParameterStyle { get; set; }
    }
}
