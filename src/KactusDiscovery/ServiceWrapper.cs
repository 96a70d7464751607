using System.ServiceModel;

namespace KactusDiscovery
{
    // Canal WCF hacia un servicio del servidor de aplicaciones Kactus: net.tcp://{valueA}/{valueB}
    public class ServiceWrapper<T>
    {
        // valueA: host[:puerto] del servidor de aplicaciones; valueB: nombre del servicio
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
