using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of the service contract T to net.tcp://{host}:{port}/KNmPasfeWCF. The binding
    /// and the serializer behaviour are public so that a host of the service uses the same ones.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly T channel;

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(CreateBinding(), new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmPasfeWCF"));
            AddKnownTypes(factory.Endpoint);
            channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }

        /// <summary>
        /// TCP with a transport session (the contract requires one), no security, and quotas big
        /// enough for data packets.
        /// </summary>
        public static NetTcpBinding CreateBinding()
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = 64;
            return binding;
        }

        /// <summary>
        /// Mono hands an operation's ServiceKnownType types to its serializer only for asynchronous
        /// operations, so each operation gets a serializer behaviour that adds them itself.
        /// </summary>
        public static void AddKnownTypes(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }

        private class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription operation;

            public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
            {
                this.operation = operation;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                List<Type> types = new List<Type>(knownTypes);
                types.AddRange(operation.KnownTypes);
                return base.CreateSerializer(type, name, ns, types);
            }
        }
    }
}
