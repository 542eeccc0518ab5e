using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of the contract T to the service pStServicio of the application
    /// server at pStServidor (host:port), over net.tcp without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string pStServidor, string pStServicio)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + pStServidor + "/" + pStServicio));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The channel to the service; under Mono it is connected when it is created.
        /// </summary>
        public T Channel { get; private set; }
    }
}
