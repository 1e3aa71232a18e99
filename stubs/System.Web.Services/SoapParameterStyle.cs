// Stand-in for System.Web.Services.Protocols.SoapParameterStyle (.NET Framework ASMX client), which net10 lacks.
namespace System.Web.Services.Protocols
{
    public enum SoapParameterStyle
    {
        Wrapped
    }
}
