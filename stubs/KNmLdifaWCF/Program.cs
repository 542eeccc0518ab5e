// Stand-in for the application server, which is not to be had: it hosts Servicio and runs until stopped.
using System;
using System.ServiceModel;
using System.Threading;
using KNmLdifaBD.ServiceReference;

namespace KNmLdifaWCF
{
    public static class Program
    {
        /// <summary>
        /// Opens the service at net.tcp://localhost:PORT/KNmLdifaWCF, one instance a session.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(Servicio));
            string direccion = "net.tcp://localhost:" + puerto + "/KNmLdifaWCF";
            host.AddServiceEndpoint(typeof(IKNmLdifaWCF), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            Console.WriteLine("Escuchando en " + direccion);
            return host;
        }

        public static void Main(string[] args)
        {
            Abrir(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
