/*
 * Hosts Service1 as a JSON web service under Mono's WCF. Main opens a WebServiceHost at the first
 * argument or a localhost default, adds an IService1 endpoint that carries MonoWebHttpBehavior,
 * and then blocks forever. The behavior gives each operation a WrappedJsonRequestFormatter, which
 * fills parameters by name from the JSON request object. It also registers itself as the
 * endpoint's error handler, so a failure is answered as HTTP 400 with the exception message as a
 * JSON string.
 */
using System;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Threading;
using System.Xml;

namespace BrineDex
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string BaseAddress = args.Length > 0 ? args[0] : "http://localhost:8080/Service1.svc";
            WebServiceHost objHost = new WebServiceHost(typeof(Service1), new Uri(BaseAddress));
            ServiceEndpoint objEndpoint = objHost.AddServiceEndpoint(typeof(IService1), new WebHttpBinding(), "");
            objEndpoint.Behaviors.Add(new MonoWebHttpBehavior());
            objHost.Open();
            Console.WriteLine("BrineDex listening at {0}", BaseAddress);
            // The host serves on its own threads, so Main must not return; returning would end the
            // process.
            Thread.Sleep(Timeout.Infinite);
        }
    }

    // What Mono's webHttp lacks: it ignores the [WebInvoke] on Service1's methods, cannot read a
    // wrapped body of more than one member, and dies writing a fault.
    public class MonoWebHttpBehavior : WebHttpBehavior, IErrorHandler
    {
        public MonoWebHttpBehavior()
        {
            // Wrapped means each parameter travels as a named member of one JSON object, for
            // example {"Sid":"A"}.
            DefaultBodyStyle = WebMessageBodyStyle.Wrapped;
            DefaultOutgoingResponseFormat = WebMessageFormat.Json;
        }

        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new WrappedJsonRequestFormatter(operationDescription);
        }

        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // The behavior registers itself, so HandleError and ProvideFault below run for faults
            // on this endpoint.
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(this);
        }

        public bool HandleError(Exception error)
        {
            // Returning true marks the error as handled, so WCF does not abort the session over
            // it.
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // The body is error.Message written as a JSON string; a message Bad Sid becomes the
            // body "Bad Sid".
            fault = Message.CreateMessage(version, null, error.Message, new DataContractJsonSerializer(typeof(string)));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            HttpResponseMessageProperty objResponse = new HttpResponseMessageProperty();
            // Every exception gets 400, including ones thrown inside an operation.
            objResponse.StatusCode = HttpStatusCode.BadRequest;
            objResponse.Headers[HttpResponseHeader.ContentType] = "application/json";
            fault.Properties.Add(HttpResponseMessageProperty.Name, objResponse);
        }
    }

    public class WrappedJsonRequestFormatter : IDispatchMessageFormatter
    {
        private OperationDescription objOperation;

        public WrappedJsonRequestFormatter(OperationDescription Operation)
        {
            objOperation = Operation;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            // A request with no body leaves every parameter at whatever the dispatcher put there.
            if (message.IsEmpty)
            {
                return;
            }
            try
            {
                XmlDictionaryReader objReader = message.GetReaderAtBodyContents();
                // WCF's JSON reader presents the top-level object as an element named root, with
                // one child element per member.
                objReader.ReadStartElement("root");
                while (objReader.IsStartElement())
                {
                    MessagePartDescription objPart = null;
                    // Matches on the member's name, not its position. Without a break, the last
                    // part with that name wins.
                    foreach (MessagePartDescription objBodyPart in objOperation.Messages[0].Body.Parts)
                    {
                        if (objBodyPart.Name == objReader.LocalName)
                        {
                            objPart = objBodyPart;
                        }
                    }
                    if (objPart == null)
                    {
                        // Unknown members are skipped so the reader reaches the next sibling.
                        // Parameters never named stay unset.
                        objReader.Skip();
                        continue;
                    }
                    // ReadObject consumes the whole element, so the loop moves on. With
                    // verifyObjectName false, the element name is not checked again.
                    parameters[objPart.Index] = new DataContractJsonSerializer(objPart.Type, objPart.Name).ReadObject(objReader, false);
                }
            }
            catch (Exception ex)
            {
                // Mono hands only an operation's own exceptions to the error handlers
                throw new TargetInvocationException(ex);
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            // This formatter only reads requests; any attempt to write a reply through it throws.
            throw new NotSupportedException();
        }
    }
}
