/*
 * Builds a typed net.tcp channel with transport security to host:port/KNmPauvrWCF.
 * TiposConocidosBehavior replaces every operation's serializer behavior before CreateChannel,
 * while the factory can still take that change.
 */
using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        #region "Conexion al servidor de aplicaciones"

        public ServiceWrapper(String pStServidor, String pStPuerto)
        {
            var mFabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress(String.Format("net.tcp://{0}:{1}/KNmPauvrWCF", pStServidor, pStPuerto)));
            TiposConocidosBehavior.Aplicar(mFabrica.Endpoint);
            Channel = mFabrica.CreateChannel();
        }

        #endregion
    }
}
