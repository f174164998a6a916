using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Envoltura para obtener el canal de sesion hacia un servicio del appserver
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T>
    {

        #region "Variables"

        private readonly T g_channel;
        #endregion

        #region "Metodos"

        /// <summary>
        /// Crea el canal hacia el servicio
        /// </summary>
        /// <param name="valueA">Direccion base del appserver</param>
        /// <param name="valueB">Nombre del servicio</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> vFactory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress(valueA + "/" + valueB));
            g_channel = vFactory.CreateChannel();
        }

        /// <summary>
        /// Canal hacia el servicio
        /// </summary>
        public T Channel
        {
            get { return g_channel; }
        }

        #endregion
    }
}
