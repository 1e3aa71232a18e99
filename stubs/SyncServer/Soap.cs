// Stands in for the ASMX runtime behind the company's services: a SOAP 1.1 document/literal/
// wrapped endpoint per .asmx path. Each operation is read and answered through the app's own
// generated proxy (its method, parameter types, namespaces and DTOs), so the XML is the XML the
// proxy writes and reads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Http;

namespace SyncServer
{
    /// <summary>A SOAP fault; the app reads its message (CredentialFailureService looks for exception names in it).</summary>
    public class SoapFault(string message) : Exception(message);

    /// <summary>One operation call: its proxy method, the arguments read from the request and the request's own XML.</summary>
    public class Call
    {
        public MethodInfo Method;
        public object[] Args;
        public XElement Body;
        /// <summary>This server's address as the request reached it, ending with "/".</summary>
        public string Host;
        public string Operation => Body.Name.LocalName;
        public object Credentials => Args.FirstOrDefault(a => a?.GetType().Name == "Credentials");
        public T Arg<T>() => Args.OfType<T>().FirstOrDefault();
    }

    public static class Soap
    {
        const string Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly ConcurrentDictionary<(Type, string, string), XmlSerializer> Serializers = new ConcurrentDictionary<(Type, string, string), XmlSerializer>();
        static readonly Lazy<Type[]> Clients = new Lazy<Type[]>(() => ProxyTypes().Where(t => t.BaseType?.Name == "SoapHttpClientProtocol").ToArray());

        /// <summary>The tables the app downloads: those a GetModified operation answers with.</summary>
        public static readonly Lazy<HashSet<string>> Downloaded = new Lazy<HashSet<string>>(() => Clients.Value.SelectMany(t => t.GetMethods())
            .Where(m => m.Name.StartsWith("GetModified") && Store.MemberType(m.ReturnType, "Modified") != null)
            .Select(m => Store.MemberType(m.ReturnType, "Modified").GetElementType().Name).ToHashSet(StringComparer.OrdinalIgnoreCase));

        static Type[] ProxyTypes()
        {
            try
            {
                return Assembly.Load("NormeTix.Droid").GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        /// <summary>The proxy method of the service named by the .asmx file, found by operation name.</summary>
        static MethodInfo Find(string service, string operation) => Clients.Value
            .Where(t => string.Equals(t.Name, service, StringComparison.OrdinalIgnoreCase))
            .SelectMany(t => t.GetMethods())
            .FirstOrDefault(m => Attribute(m, "SoapDocumentMethodAttribute") is CustomAttributeData a
                && (m.Name == operation || ((string)a.ConstructorArguments.FirstOrDefault().Value)?.EndsWith("/" + operation) == true));

        static CustomAttributeData Attribute(MemberInfo member, string name) => member.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType.Name == name);

        static string Named(CustomAttributeData attribute, string name) => attribute?.NamedArguments.FirstOrDefault(a => a.MemberName == name).TypedValue.Value as string;

        public static async Task Handle(HttpContext context, string service, Func<Call, object> invoke)
        {
            var document = XDocument.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
            // The operation is taken from the first element inside the SOAP Body, and the
            // SOAPAction header is never read, unlike ASMX, which by default routes a request by
            // its SOAPAction header.
            var request = document.Root?.Element(XName.Get("Body", Envelope))?.Elements().FirstOrDefault();
            var method = request == null ? null : Find(service, request.Name.LocalName);
            if (method == null)
            {
                await Fault(context, $"{service}.asmx does not serve {request?.Name.LocalName}.");
                return;
            }
            var binding = Named(Attribute(method.DeclaringType, "WebServiceBindingAttribute"), "Namespace") ?? "http://tempuri.org/";
            var soapMethod = Attribute(method, "SoapDocumentMethodAttribute");
            var call = new Call
            {
                Method = method,
                Body = request,
                Host = $"{context.Request.Scheme}://{context.Request.Host}{context.Request.PathBase}/",
                Args = method.GetParameters().Select(p => Read(request, p)).ToArray()
            };
            object result;
            try
            {
                result = invoke(call);
            }
            catch (Exception e)
            {
                if (e is not SoapFault) Console.Error.WriteLine(e);
                await Fault(context, e is SoapFault ? e.Message : $"Server was unable to process request. ---> {e.Message}");
                return;
            }
            var response = new MemoryStream();
            using (var writer = XmlWriter.Create(response, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("soap", "Envelope", Envelope);
                writer.WriteStartElement("soap", "Body", Envelope);
                var ns = Named(soapMethod, "ResponseNamespace") ?? binding;
                writer.WriteStartElement(request.Name.LocalName + "Response", ns);
                result = method.ReturnType == typeof(void) ? null : Store.ConvertTo(result, method.ReturnType, out var ok) is var value && ok ? value : null;
                if (result != null)
                {
                    var name = method.ReturnParameter.GetCustomAttribute<XmlElementAttribute>()?.ElementName is string n && n != "" ? n : request.Name.LocalName + "Result";
                    Serializer(method.ReturnType, name, ns).Serialize(writer, result);
                }
                writer.WriteEndDocument();
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.Body.WriteAsync(response.ToArray());
        }

        /// <summary>A parameter is the child element named like it; a missing one is its type's default.</summary>
        static object Read(XElement request, ParameterInfo parameter)
        {
            var name = parameter.GetCustomAttribute<XmlElementAttribute>()?.ElementName is string n && n != "" ? n : parameter.Name;
            var element = request.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            if (element == null) return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
            // Read from the element's text: XElement's own reader can't read base64 (byte[]) content.
            using var reader = XmlReader.Create(new StringReader(element.ToString(SaveOptions.DisableFormatting)));
            return Serializer(parameter.ParameterType, name, element.Name.NamespaceName).Deserialize(reader);
        }

        static XmlSerializer Serializer(Type type, string name, string ns) =>
            Serializers.GetOrAdd((type, name, ns), key => new XmlSerializer(key.Item1, new XmlRootAttribute(key.Item2) { Namespace = key.Item3, IsNullable = !key.Item1.IsValueType || Nullable.GetUnderlyingType(key.Item1) != null }));

        static async Task Fault(HttpContext context, string message)
        {
            var fault = new XElement(XName.Get("Envelope", Envelope), new XAttribute(XNamespace.Xmlns + "soap", Envelope),
                new XElement(XName.Get("Body", Envelope),
                    new XElement(XName.Get("Fault", Envelope),
                        new XElement("faultcode", "soap:Server"),
                        new XElement("faultstring", message),
                        new XElement("detail"))));
            context.Response.StatusCode = StatusCodes.Status500InternalServerError;
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync(fault.ToString(SaveOptions.DisableFormatting));
        }
    }
}
