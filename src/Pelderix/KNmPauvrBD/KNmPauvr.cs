/*
 * Exposes a remote WCF service to COM clients. Each call takes COM-friendly Object arguments,
 * converts them to the object[] shapes the IKNmPauvrWCF contract expects, forwards them over the
 * channel in com, and turns failures into COMException. Set_Appserver must run first because it
 * creates the channel and records the endpoint. ProgramLogin saves its input so that
 * InicializaServer can rebuild the channel and replay the login after a communication or timeout
 * failure. Some methods then retry the call once. Dispose closes the channel, or aborts it if it
 * has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmPauvrBD.ServiceReference;

namespace KNmPauvrBD
{
    /// <summary>
    /// COM-facing contract for the service calls. Arguments are typed Object so that COM callers
    /// can pass variants; the implementing class casts them to object[] before they reach the
    /// service contract.
    /// </summary>
    [ComVisible(true)]
    [Guid("B4B9A9DF-A817-499C-81CD-40BBA4954981")]
    public interface IKNmPauvr
    {
        /// <summary>
        /// Must be called before any other member: until then there is no channel to forward calls
        /// to.
        /// </summary>
        void Set_Appserver(String pStServidor, String pStPuerto);

        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);

        int Generic(Object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(String pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);

        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);

    }
    /// <summary>
    /// Implements both the COM contract and Midas.IAppServer, whose AS_ methods are forwarded to
    /// the service operations of the same names. AutoDual exposes the class members directly to
    /// late- and early-bound COM clients.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("CE496219-82AB-4F95-BE9D-ACC2FC743C61")]
    [ProgId("KNmPauvrBD.KNmPauvr")]
    public class KNmPauvr : IKNmPauvr, Midas.IAppServer, IDisposable 
    {
        /// <summary>
        /// Service channel proxy. It is null until Set_Appserver runs and is replaced each time
        /// InicializaServer reconnects.
        /// </summary>
        private IKNmPauvrWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, kept so that InicializaServer can replay the login on
        /// a new channel.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; nothing here reads it afterwards.
        /// </summary>
        private Object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when the replay
        /// returns 1.
        /// </summary>
        private String g_Txterror;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused by InicializaServer to reconnect.
        /// </summary>
        private String g_Servidor;
        private String g_Puerto;
        /// <summary>
        /// User-facing Spanish text saying the inactivity time was exceeded and the user must log
        /// in again. It is appended to the exception type name when a call fails with a timeout or
        /// communication error and no retry follows.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region "Metodo AppServer"
        #region "Metodos de la Interface IAppServer"


        /// <summary>
        /// The service result is passed through, except that null becomes DBNull.Value, which COM
        /// interop marshals as a Null variant rather than Empty.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            try
            {
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;

            }
            catch (FaultException ex)
            {
                // Service-side faults keep only the fault message, without the exception type
                // name.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, logs in again, then repeats the call once. An exception
                // from this repeated call leaves the method as it is, because it is raised inside
                // the catch block.
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (Exception ex)
            {
                // The type name is joined to the message with no separator, for example
                // "System.InvalidOperationException" followed directly by the text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }


        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract receives an empty string instead of null command text.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A COM Null in Params becomes "", which the else branch then wraps, so the service
            // receives the one-element array {""}.
            if (Params is DBNull)
            {
                Params = "";

            }
            object[] parameters;
            // An array is passed through as-is; any other single value v is sent as {v}.
            if (Params is object[])
            {
                parameters = (object[])Params;
            }
            else
            {
                parameters = new object[1];
                parameters[0] = Params;
            }

            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // Params is reset to "" on return, so whatever the service writes back into
                // parameters is not handed back to the caller.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once; the same parameters array is sent again.
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                // Timeouts are retried exactly like communication errors in this method.
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return resultado;

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        /// <summary>
        /// Anything other than DBNull is cast to object[]. The cast runs before the try block, so
        /// an InvalidCastException reaches the caller without the COMException wrapping.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, Object Data)
        {

            object[] parameters;
            if (!(Data is DBNull))
            {
                parameters = (object[])Data;
            }
            else
            {
                parameters = new object[1];
                parameters[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only communication errors are retried here; a timeout is reported with the
                // inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parameters);

            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        /// <summary>
        /// Retries once after reconnecting on a communication error; a timeout is reported with the
        /// inactivity message.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        /// <summary>
        /// OwnerData is passed by reference both ways, so values the service writes into it reach
        /// the COM caller.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Same handling as AS_GetParams: one retry after a communication error, and timeouts
        /// reported with the inactivity message.
        /// </summary>
        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one does no reconnect or retry; a communication error
        /// keeps only its own message.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }



        #endregion
        #endregion
        #region "Metodo SERVICIO"

        /// <summary>
        /// Unlike the other methods, communication and timeout failures here do not throw. They
        /// return 0, set p_data_out to the integer 0, and put the exception text in p_txtError.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so the input is kept for InicializaServer even if the
                // service call fails.
                g_data_in = p_data_in;
                object[] mDataInArray = (object[])p_data_in;
                object[] mDataOutArray;
                int mResultado= com.ProgramLogin(mDataInArray, out mDataOutArray, out p_txtError);
                p_data_out = mDataOutArray;

                return mResultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Because InicializaServer treats only a return of 1 as failure, a replayed login
                // that fails this way returns 0 and the retry that follows still goes ahead.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;

            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Other exceptions keep only their message; the type name is dropped, unlike in
                // most other methods.
                throw new COMException(ex.Message);
            }

        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] pDataInArray;

            // A COM Null input is sent as {""}. A non-array value makes the cast below throw
            // before the try block.
            if (pDataIN is DBNull)
            {
                pDataInArray = new object[1];
                pDataInArray[0] = "";
            }
            else
            {
                pDataInArray = (object[])pDataIN;
            }


            try
            {
                object[] mDataOutArray;

                int mResultado = com.Generic(pDataInArray, out mDataOutArray);

                pDataOUT = mDataOutArray;
                return mResultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect or retry here; both communication errors and timeouts are reported
                // with the inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Returns the date and time as the service reports them. Failures put two spaces between
        /// the type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }


        }

        /// <summary>
        /// Plain forward of the code string. Every failure is converted to COMException, with no
        /// retry.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// The program array is cast inside the try block, so a non-array argument surfaces as a
        /// COMException carrying the InvalidCastException type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                object[] mArrayProg = (object[])pArrPrograma;
                object[] mDataOutArray;
                com.BuscarPathProgramaArreglo(mArrayProg, pStParams, pStTipUsua, pStCodUsua, out mDataOutArray);

                pDataOUT = mDataOutArray;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; errors are handled as in
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] mArrayData = (object[])pDataIN;
                return com.GenerarRMT(mArrayData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Forwards the array with no result; errors are handled as in GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] mArrayData = (object[])pDataIN;

                com.AsignaEmpresa(mArrayData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after reconnecting on either a communication error or a timeout. pStError
        /// and pDataOUT come from whichever call finishes.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                object[] mDataINArray = (object[])pDataIN;
                object[] mDataOutArray;
                int mResultado = com.EjecutarSQL(mDataINArray, out mDataOutArray, out pStError);
                pDataOUT = mDataOutArray;
                return mResultado;
            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // pDataIN is cast again because the variables from the try block are out of scope
                // in the catch.
                InicializaServer();
                object[] mDataINArray = (object[])pDataIN;
                object[] mDataOutArray;
                int mResultado = com.EjecutarSQL(mDataINArray, out mDataOutArray, out pStError);
                pDataOUT = mDataOutArray;
                return mResultado;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] mDataINArray = (object[])pDataIN;
                object[] mDataOutArray;
                int mResultado = com.EjecutarSQL(mDataINArray, out mDataOutArray, out pStError);
                pDataOUT = mDataOutArray;
                return mResultado;}
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion
        #region "Inicializacion del WCF Service"

        /// <summary>
        /// The order matters: the channel must be rebuilt before ProgramLogin runs, since that
        /// login goes through com. A login result of 1 raises a COMException carrying the server's
        /// error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);

            }

        }

        #region "Conexion a WCF-Service"

        /// <summary>
        /// Records the endpoint for later reconnects, then takes the Channel of a new
        /// ServiceWrapper as the proxy for all later calls.
        /// </summary>
        public void Set_Appserver(String pStServidor, String pStPuerto)
        {
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;

            com = new ServiceWrapper<IKNmPauvrWCF>(pStServidor, pStPuerto).Channel;
        }


        #region "Eventos de conexion del WCF-Service"

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion
        #region "IDisposable Members"

        /// <summary>
        /// Casts the proxy to IClientChannel to reach its state. Close on a faulted WCF channel
        /// throws, so a faulted channel is aborted instead.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }

}
