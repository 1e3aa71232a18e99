// Stand-in for System.Web.Services.WebServiceBindingAttribute (.NET Framework ASMX client), which net10 lacks.
namespace System.Web.Services
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class WebServiceBindingAttribute : Attribute
    {
        public string Name { get; set; }
        public string Namespace { get; set; }
    }
}
