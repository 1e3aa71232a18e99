// Stand-in for System.Web.Services.Protocols.SoapHttpClientProtocol (.NET Framework ASMX client), which net10 lacks.
// It makes real SOAP 1.1 document/literal/wrapped calls: the request is built with XmlSerializer from the web
// method's SoapDocumentMethodAttribute and its parameters, POSTed over HttpClient to Url with the SOAPAction header,
// and the response is read back into the method's return value and out/ref parameters. A SOAP fault becomes a
// SoapException carrying the server's faultstring; a transport failure or timeout becomes a WebException.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace System.Web.Services.Protocols
{
    public class SoapHttpClientProtocol : Component
    {
        private const string EnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private static readonly ConcurrentDictionary<Type, Lazy<Dictionary<string, Operation>>> Operations = new ConcurrentDictionary<Type, Lazy<Dictionary<string, Operation>>>();
        private readonly Dictionary<object, CancellationTokenSource> _pending = new Dictionary<object, CancellationTokenSource>();

        public string Url { get; set; }

        /// <summary>Milliseconds a call may take.</summary>
        public int Timeout { get; set; } = 100000;

        protected object[] Invoke(string methodName, object[] parameters)
        {
            return Invoke(methodName, parameters, CancellationToken.None);
        }

        /// <summary>
        /// Runs the call on the pool and posts callback, with InvokeCompletedEventArgs, to the synchronisation context
        /// current at this call. A non-null userState must differ from every pending call's; it is the key CancelAsync uses.
        /// </summary>
        protected void InvokeAsync(string methodName, object[] parameters, SendOrPostCallback callback, object userState)
        {
            var cancel = new CancellationTokenSource();
            if (userState != null)
            {
                lock (_pending)
                {
                    if (_pending.ContainsKey(userState))
                    {
                        throw new ArgumentException("There are multiple asynchronous calls pending with the same userState.", nameof(userState));
                    }
                    _pending.Add(userState, cancel);
                }
            }
            var operation = AsyncOperationManager.CreateOperation(userState);
            Task.Run(() =>
            {
                object[] results = null;
                Exception error = null;
                try
                {
                    results = Invoke(methodName, parameters, cancel.Token);
                }
                catch (Exception e)
                {
                    error = e;
                }
                if (userState != null)
                {
                    lock (_pending)
                    {
                        _pending.Remove(userState);
                    }
                }
                operation.PostOperationCompleted(callback, new InvokeCompletedEventArgs(results, error, cancel.IsCancellationRequested, userState));
            });
        }

        protected void CancelAsync(object userState)
        {
            lock (_pending)
            {
                if (userState != null && _pending.TryGetValue(userState, out var cancel))
                {
                    cancel.Cancel();
                }
            }
        }

        private object[] Invoke(string methodName, object[] parameters, CancellationToken cancel)
        {
            var operation = Operations.GetOrAdd(GetType(), type => new Lazy<Dictionary<string, Operation>>(() => Operation.ReadAll(type))).Value[methodName];
            var request = new HttpRequestMessage(HttpMethod.Post, Url) { Content = new ByteArrayContent(operation.WriteRequest(parameters)) };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("text/xml") { CharSet = "utf-8" };
            request.Headers.TryAddWithoutValidation("SOAPAction", "\"" + operation.Action + "\"");
            HttpResponseMessage response;
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancel))
            {
                timeout.CancelAfter(Timeout);
                try
                {
                    response = Client.Send(request, HttpCompletionOption.ResponseContentRead, timeout.Token);
                }
                catch (OperationCanceledException e)
                {
                    throw cancel.IsCancellationRequested
                        ? new WebException("The request was aborted: The request was canceled.", e, WebExceptionStatus.RequestCanceled, null)
                        : new WebException("The operation has timed out", e, WebExceptionStatus.Timeout, null);
                }
                catch (HttpRequestException e)
                {
                    throw new WebException(e.Message, e, WebExceptionStatus.ConnectFailure, null);
                }
            }
            using (response)
            {
                var failed = new WebException($"The request failed with HTTP status {(int)response.StatusCode}: {response.ReasonPhrase}.", null, WebExceptionStatus.ProtocolError, null);
                if (!(response.Content.Headers.ContentType?.MediaType ?? "").Contains("xml"))
                {
                    throw failed;
                }
                var reader = XmlReader.Create(response.Content.ReadAsStream(), new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true });
                reader.MoveToContent();
                reader.ReadStartElement("Envelope", EnvelopeNamespace);
                // The response Header is skipped and no request ever carries one, while the
                // framework's client reads and writes the members its methods mark with
                // SoapHeaderAttribute.
                if (reader.IsStartElement("Header", EnvelopeNamespace))
                {
                    reader.Skip();
                }
                reader.ReadStartElement("Body", EnvelopeNamespace);
                if (reader.IsStartElement("Fault", EnvelopeNamespace))
                {
                    var fault = (XmlElement)new XmlDocument().ReadNode(reader);
                    // Only faultstring is kept here; the framework's SoapException also carries
                    // the fault's faultcode, faultactor and detail in its Code, Actor and Detail
                    // properties.
                    throw new SoapException(fault["faultstring"]?.InnerText);
                }
                if (!response.IsSuccessStatusCode)
                {
                    throw failed;
                }
                return (object[])operation.Response.Deserialize(reader);
            }
        }

        /// <summary>One web method: its SOAPAction and the serializers of its request and response wrappers.</summary>
        private sealed class Operation
        {
            public string Action;
            public XmlSerializer Request;
            public XmlSerializer Response;

            /// <summary>Reads every web method of the client type, with one serializer assembly for all of them.</summary>
            public static Dictionary<string, Operation> ReadAll(Type client)
            {
                var importer = new XmlReflectionImporter();
                importer.IncludeTypes(client);
                // Only methods with SoapDocumentMethodAttribute become operations here, while the
                // framework's client also calls methods marked with SoapRpcMethodAttribute.
                var methods = client.GetMethods().Where(m => m.IsDefined(typeof(SoapDocumentMethodAttribute))).ToList();
                var mappings = new List<XmlMapping>();
                foreach (var method in methods)
                {
                    var soap = method.GetCustomAttribute<SoapDocumentMethodAttribute>();
                    var parameters = method.GetParameters();
                    var inputs = parameters.Where(p => !p.IsOut).Select(p => Member(p.Name, p.ParameterType, p));
                    var outputs = parameters.Where(p => p.ParameterType.IsByRef).Select(p => Member(p.Name, p.ParameterType, p));
                    if (method.ReturnType != typeof(void))
                    {
                        outputs = outputs.Prepend(Member(method.Name + "Result", method.ReturnType, method.ReturnParameter));
                    }
                    // The true argument wraps every method's members in one element, and the
                    // attribute's ParameterStyle and Use are never read, while the framework's
                    // client also sends Bare parameters and encoded messages when they ask for it.
                    mappings.Add(importer.ImportMembersMapping(method.Name, soap.RequestNamespace, inputs.ToArray(), true));
                    mappings.Add(importer.ImportMembersMapping(method.Name + "Response", soap.ResponseNamespace, outputs.ToArray(), true));
                    // The serializer tells mappings apart by key, which by default comes from the member types only.
                    mappings[mappings.Count - 2].SetKey(method.Name);
                    mappings[mappings.Count - 1].SetKey(method.Name + "Response");
                }
                var serializers = XmlSerializer.FromMappings(mappings.ToArray(), client);
                return methods.Select((m, i) => (m, i)).ToDictionary(x => x.m.Name, x => new Operation
                {
                    Action = x.m.GetCustomAttribute<SoapDocumentMethodAttribute>().Action,
                    Request = serializers[2 * x.i],
                    Response = serializers[2 * x.i + 1]
                });
            }

            private static XmlReflectionMember Member(string name, Type type, ParameterInfo parameter)
            {
                return new XmlReflectionMember { MemberName = name, MemberType = type.IsByRef ? type.GetElementType() : type, XmlAttributes = new XmlAttributes(parameter) };
            }

            public byte[] WriteRequest(object[] parameters)
            {
                var stream = new MemoryStream();
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    writer.WriteStartElement("soap", "Envelope", EnvelopeNamespace);
                    writer.WriteAttributeString("xmlns", "xsi", null, XmlSchema.InstanceNamespace);
                    writer.WriteAttributeString("xmlns", "xsd", null, XmlSchema.Namespace);
                    writer.WriteStartElement("Body", EnvelopeNamespace);
                    Request.Serialize(writer, parameters);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                return stream.ToArray();
            }
        }
    }
}
