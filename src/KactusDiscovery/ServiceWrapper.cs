using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre un canal WCF del contrato T hacia el servidor de aplicaciones
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="servidor">Nombre del servidor</param>
        /// <param name="puerto">Puerto TCP del servidor</param>
        public ServiceWrapper(string servidor, string puerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
