// Stand-in for the application server: hosts AppServerService on net.tcp under Mono.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using KNmPlPerBD.ServiceReference;

namespace AppServer
{
    class Program
    {
        /// <summary>
        /// args[0] is the address, for example net.tcp://127.0.0.1:8523/KNmPlPer. Runs until the
        /// standard input closes.
        /// </summary>
        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmPlPerWCF), new NetTcpBinding(SecurityMode.None), args[0]);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArraySerializerBehavior(operation));
            }
            endpoint.EndpointBehaviors.Add(new RelatesToBehavior());
            host.Open();
            Console.WriteLine("listening on " + args[0]);
            Console.In.ReadToEnd();
            host.Close();
        }
    }

    /// <summary>
    /// Mono drops ServiceKnownType on synchronous operations; an object[] inside an object part
    /// needs it as a known type.
    /// </summary>
    class ObjectArraySerializerBehavior : DataContractSerializerOperationBehavior
    {
        public ObjectArraySerializerBehavior(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, new[] { typeof(object[]) });
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, new[] { typeof(object[]) });
        }
    }

    /// <summary>
    /// Mono's fault reply has no RelatesTo header, so the client never matches it to its request.
    /// </summary>
    class RelatesToBehavior : IEndpointBehavior, IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.Headers.RelatesTo == null && correlationState != null)
                reply.Headers.RelatesTo = (UniqueId)correlationState;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
