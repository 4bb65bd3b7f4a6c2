using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre un canal WCF del contrato T hacia el servidor de aplicaciones
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="valueA">Nombre del servidor</param>
        /// <param name="valueB">Puerto TCP del servidor</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
