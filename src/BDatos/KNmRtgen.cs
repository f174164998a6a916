/*
 * A COM-visible adapter that forwards each call to a session-based WCF service contract and
 * converts the arguments, results and failures into forms a COM client can use. A client must
 * first call Set_Appserver, which builds the channel, and then ProgramLogin, whose input is saved.
 * On a communication or timeout failure, AS_ApplyUpdates, AS_GetRecords and EjecutarSQL call
 * InicializaServer, which rebuilds the channel from the saved values and replays the saved login
 * before retrying the call once; AS_DataRequest, AS_GetProviderNames, AS_GetParams and
 * AS_RowRequest do this only for communication failures. Variant inputs are cast to object[] or
 * wrapped in one, and service faults and other errors are rethrown as COMException. Dispose closes
 * or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Security.Principal;
using System.ServiceModel.Configuration;
using Midas;
using KactusDiscovery;

namespace KNmRtgenBD
{
    /// <summary>
    /// COM clients can create this class through the ProgId "KNmRtgenBD.KNmRtgen"; AutoDual exposes
    /// its public methods for both late-bound and early-bound COM callers.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), GuidAttribute("1AEE5EAD-02D1-44F2-8F88-2C1305E45A2C"), ProgId("KNmRtgenBD.KNmRtgen")]
    public class KNmRtgen : IKNmRtgen, IAppServer, IDisposable
    {

        #region "Variables"

        /// <summary>
        /// The proxy channel that every method calls. It stays null until Set_Appserver runs, so an
        /// earlier call throws NullReferenceException, and the general catch reports that as a
        /// COMException starting with "System.NullReferenceException".
        /// </summary>
        KNmRtgenBD.ServiceReference.IKNmRtgenWCF com;
        /// <summary>
        /// g_data_in holds the last login input, kept so that InicializaServer can replay it.
        /// g_data_out only receives the output of that replayed login.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// Receives the error text from a replayed login. InicializaServer throws it when that
        /// login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// g_valueA and g_valueB keep the arguments of the last Set_Appserver call, so the channel
        /// can be rebuilt with the same values after a failure.
        /// </summary>
        string g_valueA;
        string g_valueB;
        #endregion

        #region "Metodos Upload"

        /// <summary>
        /// Atendido por iAppServer
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Delta"></param>
        /// <param name="MaxErrors"></param>
        /// <param name="ErrorCount"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object tempObject;
            try
            {
                // A null result becomes DBNull.Value, which COM interop passes to the client as a
                // null variant rather than an empty one.
                tempObject = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (tempObject == null) ? DBNull.Value : tempObject;
            }
            catch (FaultException fe)
            {
                // FaultException derives from CommunicationException, so this catch has to come
                // first. Errors reported by the service itself are passed on as COMException and
                // do not trigger a reconnect.
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again, then retries exactly once. The retry
                // sits outside the try, so a second failure reaches the caller as it was thrown.
                InicializaServer();
                tempObject = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (tempObject == null) ? DBNull.Value : tempObject;
            }
            catch (TimeoutException)
            {
                // TimeoutException does not derive from CommunicationException, so it needs its
                // own catch, which takes the same reconnect-and-retry path.
                InicializaServer();
                tempObject = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (tempObject == null) ? DBNull.Value : tempObject;
            }
            catch (Exception e)
            {
                // The full type name is joined to the message with no separator, for example
                // "System.InvalidCastException" followed directly by the message text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Atendido por iAppServer
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Count"></param>
        /// <param name="RecsOut"></param>
        /// <param name="Options"></param>
        /// <param name="CommandText"></param>
        /// <param name="Params"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref object OwnerData)
        {
            object[] vParameters;

            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull is first turned into "" and then wrapped below, so the service receives { ""
            // }.
            if (Params is DBNull)
            {
                Params = "";
            }

            // An array is passed through unchanged, and any other value is wrapped in a
            // one-element array. For example, Params = 5 becomes { 5 }, while { a, b } stays { a,
            // b }.
            if ((Params is object[]) && !(Params is DBNull))
            {
                vParameters = (object[])Params;    
            }
            else
            {
                vParameters = new object[1];
                vParameters[0] = Params;
            }        

            try
            {
                object tempObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParameters, ref OwnerData);
                // The caller's ref Params is set to "" after the call. Whatever the service put
                // back into vParameters is not returned to the COM client.
                Params = "";
                return tempObject;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retry sends the same vParameters, CommandText and OwnerData as the failed
                // attempt.
                object tempObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParameters, ref OwnerData);
                Params = "";
                return tempObject;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object tempObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParameters, ref OwnerData);
                Params = "";
                return tempObject;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Atendido por iAppServer
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public object AS_DataRequest(string ProviderName, Object Data)
        {
            object[] vParameters;

            // DBNull becomes { "" }. Any other value must already be an object[]: the cast below
            // runs before the try, so a wrong type throws InvalidCastException straight to the
            // caller.
            if ((Data is DBNull))
            {
                vParameters = new object[] { "" };
            }
            else
            {
                vParameters = (object[])Data;
            }
            try
            {
                return com.AS_DataRequest(ProviderName, vParameters);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Communication failures are reconnected and retried once, outside the try.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vParameters);
            }
            catch (TimeoutException te)
            {
                // Timeouts here are not retried. The message is the type name followed directly by
                // the inactivity text.
                throw new COMException(te.GetType().FullName + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// Atendido por iAppServer
        /// </summary>
        /// <returns></returns>
        public object AS_GetProviderNames()
        {
            try
            {
                // The call takes no arguments, so the retry below simply repeats it after
                // InicializaServer.
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }        
        }


        /// <summary>
        /// Atendido por iAppServer
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData goes to the service by ref and whatever the service returns in it goes
                // back to the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Atendido por iAppServer
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Row"></param>
        /// <param name="RequestType"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is sent as received, with no DBNull or array conversion, unlike
                // AS_GetRecords and AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Atendido por iAppServer
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="CommandText"></param>
        /// <param name="Params"></param>
        /// <param name="OwnerData"></param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);                
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Unlike the other IAppServer methods, this one does not reconnect: a
                // communication failure becomes a COMException carrying its own message.
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region "Metodos de la aplicacion"

        /// <summary>
        /// Field initializers run at construction, so this text is ready before any method that
        /// reports a timeout runs.
        /// </summary>
        private string g_MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        


        /// <summary>
        /// Metodo para inicializar la conexion con el servidor
        /// </summary>
        private void InicializaServer()
        {
            // Requires that Set_Appserver and ProgramLogin were called earlier, because it
            // rebuilds the channel from their saved values and replays the saved login input.
            Set_Appserver(g_valueA, g_valueB);
            // Only a return of 1 is treated as a failed login. ProgramLogin returns 0 when it
            // catches a communication or timeout error, so in that case no exception is thrown and
            // the caller goes on to retry on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Each call replaces com, so every later call, and every retry after InicializaServer,
            // uses the newest channel.
            com = new ServiceWrapper<KNmRtgenBD.ServiceReference.IKNmRtgenWCF>(valueA, valueB).Channel;
            ((ICommunicationObject)com).Faulted += OnChannelFaulted;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Metodo para el login al programa
        /// </summary>
        /// <param name="p_data_in"></param>
        /// <param name="p_data_out"></param>
        /// <param name="p_txtError"></param>
        /// <returns></returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast, so InicializaServer replays whatever was
                // last passed here, even if the cast then fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException. It reaches the last catch, which
                // keeps only the message and omits the type name that other methods add.
                object[] vData_in = (object[])p_data_in;
                object[] vData_out;
                int programLoginRes = com.ProgramLogin(vData_in, out vData_out, out p_txtError);
                p_data_out = vData_out;
                return programLoginRes; 
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Communication and timeout failures are not thrown. The method returns 0 with
                // p_data_out set to a boxed 0 and the exception message as the error text.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// Metodo para la ejecucion de consultas sql dinamicas
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <returns></returns>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull becomes { "" }. The cast runs outside the try, so a value that is neither
            // DBNull nor object[] throws InvalidCastException directly.
            object[] vIn = (pDataIN is DBNull) ? new object[] { "" } : (object[])pDataIN;  
            try
            {
                object[] vOut;
                Int32 retorno = com.Generic(vIn, out vOut);
                pDataOUT = vOut;

                return retorno;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                // There is no reconnect here: communication failures and timeouts both become a
                // COMException whose text is the type name followed by the inactivity message.
                throw new COMException(ce.GetType().FullName + g_MensajeInactividad);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }         

        }



        /// <summary>
        /// Metodo para obtener la fecha del servidor
        /// </summary>
        /// <returns></returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                // From here on the messages put two spaces between the type name and the text, for
                // example "System.ServiceModel.CommunicationException  El tiempo de
                // inactividad...".
                throw new COMException(ce.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Metodo para actualizar el pdb de salidas
        /// </summary>
        /// <param name="pStCodProg"></param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The service returns nothing, so the only result a caller sees is success or a
                // COMException.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Metodo para obtener el path del programa
        /// </summary>
        /// <param name="pArrPrograma"></param>
        /// <param name="pStParams"></param>
        /// <param name="pStTipUsua"></param>
        /// <param name="pStCodUsua"></param>
        /// <param name="pDataOUT"></param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument becomes a COMException
                // through the general catch.
                object[] vArrPrograma = (object[])pArrPrograma;
                object[] vDataOut;

                com.BuscarPathProgramaArreglo(vArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vDataOut);
                pDataOUT = vDataOut;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Metodo para generar el archivo rtmod
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <returns></returns>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Like the other array inputs, a DBNull argument fails this cast and is reported
                // as "System.InvalidCastException" plus its message.
                object[] vDataIN = (object[])pDataIN;
                
                return com.GenerarRMT(vDataIN);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Metodo para asignar la empresa
        /// </summary>
        /// <param name="pDataIN"></param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vDataIN = (object[])pDataIN;

                // The array is forwarded unchanged, and nothing comes back from the service.
                com.AsignaEmpresa(vDataIN);
               
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }      
        }


        /// <summary>
        /// Para ejecutar un sql por medio del pdb
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <param name="pStError"></param>
        /// <returns></returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] vDataIN = (object[])pDataIN;
                object[] vDataOut;
                // The service fills pStError. Both retry paths below assign it again, so the out
                // parameters are always set before a normal return.
                int vResInt = com.EjecutarSQL(vDataIN, out vDataOut, out pStError);
                pDataOUT = vDataOut;               
                return vResInt;             
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // The array is cast again because the variables declared in the try block are out
                // of scope here. After reconnecting, the call is retried once.
                InicializaServer();                
                object[] vDataIN = (object[])pDataIN;
                object[] vDataOut;
                int vResInt = com.EjecutarSQL(vDataIN, out vDataOut, out pStError);
                pDataOUT = vDataOut;
                return vResInt;                
            }
            catch (TimeoutException)
            {
                // Timeouts follow the same reconnect-and-retry path as communication failures.
                InicializaServer();
                object[] vDataIN = (object[])pDataIN;
                object[] vDataOut;
                int vResInt = com.EjecutarSQL(vDataIN, out vDataOut, out pStError);
                pDataOUT = vDataOut;
                return vResInt;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

       

        #endregion

        #region KNmRtgen's Members

        public void Dispose()
        {
            if (com != null)
            {
                // The proxy channel also implements IClientChannel, which exposes State, Close and
                // Abort.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    // WCF does not allow Close on a faulted channel and throws, so a faulted
                    // channel is aborted instead.
                    channel.Abort();                                 
                }
                else
                {

                    // Close shuts the session down in an orderly way and can block until pending
                    // work completes or the channel's close timeout expires.
                    channel.Close();
                }
               
            }
        }

        #endregion
     
    }

}
