using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        #region "Conexion al servidor de aplicaciones"

        // valueA: host del servidor de aplicaciones, valueB: su puerto.
        public ServiceWrapper(String valueA, String valueB)
        {
            var mFabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress(String.Format("net.tcp://{0}:{1}/KNmPauvrWCF", valueA, valueB)));
            TiposConocidosBehavior.Aplicar(mFabrica.Endpoint);
            Channel = mFabrica.CreateChannel();
        }

        #endregion
    }
}
