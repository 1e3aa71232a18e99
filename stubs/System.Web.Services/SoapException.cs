// Stand-in for System.Web.Services.Protocols.SoapException (.NET Framework ASMX client), which net10 lacks.
// Its Message is the faultstring the server sent.
namespace System.Web.Services.Protocols
{
    public class SoapException : SystemException
    {
        public SoapException(string message) : base(message)
        {
        }
    }
}
