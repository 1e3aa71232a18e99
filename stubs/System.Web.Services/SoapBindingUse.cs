// Stand-in for System.Web.Services.Description.SoapBindingUse (.NET Framework ASMX client), which net10 lacks.
namespace System.Web.Services.Description
{
    public enum SoapBindingUse
    {
        Literal
    }
}
