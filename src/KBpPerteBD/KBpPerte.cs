/*
 * Exposes a COM-visible object that forwards each service call to a WCF proxy held in one field,
 * turning .NET errors into COMException for COM clients. Callers first call Set_Appserver to build
 * the channel and then ProgramLogin, whose input is kept so the session can be rebuilt. On
 * CommunicationException or TimeoutException, some methods call InicializaServer to rebuild the
 * channel, replay the stored login and retry the call once, while others only rethrow. DBNull
 * inputs are usually sent as one-element arrays holding an empty string, and Dispose closes or
 * aborts the channel.
 */
using System;

using System.ServiceModel;

using System.Runtime.InteropServices;

using Midas;

namespace KBpPerteBD
{
    /// <summary>
    /// The fixed Guid and ProgId identify the class in COM registration. AutoDual also generates a
    /// class interface from all public members, so changing their order or signatures changes what
    /// early-bound COM clients see.
    /// </summary>
    [ComVisible(true)]
    [Guid("770EB072-78E8-45BF-B38B-B8C935A7C888")]
    [ProgId("KBpPerteBD.KBpPerte")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBpPerte: IKBpPerte, IAppServer, IDisposable
    {
        #region Constructores

        /// <summary>
        /// Service proxy used by every forwarding method. It stays null until Set_Appserver runs,
        /// so calling a method earlier fails inside its try block and reaches the caller as a
        /// COMException naming NullReferenceException.
        /// </summary>
        KBpPerteBD.ServiceReference.IKBpPerteWCF com;
            
        /// <summary>
        /// Last login input and its results. InicializaServer replays g_data_in and overwrites
        /// g_data_out and g_Txterror on each reconnect.
        /// </summary>
        Object g_data_in;
        Object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver so that InicializaServer can rebuild the channel without
        /// input from the caller.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Fixed user-facing text asking the user to log in again after inactivity. It replaces the
        /// .NET message when a call fails with a communication or timeout error and is not retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KBpPerte()
        {
        }

        /// <summary>
        /// Rebuilds the proxy from the saved endpoint and replays the saved login, so Set_Appserver
        /// and ProgramLogin must both have run before. A login result of 1 is raised as a
        /// COMException carrying the server's error text. ProgramLogin returns 0 on communication
        /// and timeout failures, so such failures during re-login do not throw here and the
        /// caller's retry goes ahead.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // Only the wrapper's Channel is kept, and each call replaces the proxy that every
            // other method uses.
            com = new KactusDiscovery.ServiceWrapper<KBpPerteBD.ServiceReference.IKBpPerteWCF>(servidor, puerto).Channel;
        }
        void OnChannelFaulted(Object sender, EventArgs e)
        {
        }
        #endregion

        #region Propiedades

        #endregion

        #region IAppserver (Remoting)

        /// <summary>
        /// Forwards a delta for the named provider and returns the service result. A null result
        /// becomes DBNull.Value, so the COM caller gets a Null variant rather than an Empty one.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Object Resultado;

            try
            {
                Resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return Resultado;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the next one; otherwise service faults would trigger a reconnect
                // instead of being reported.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once. An exception from the retry is thrown inside this
                // handler, so the later catch clauses do not see it and it reaches the caller
                // unwrapped.
                InicializaServer();
                Resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return Resultado;
                }
            }
            catch (TimeoutException)
            {
                // TimeoutException is not a CommunicationException, so it needs its own retry
                // branch.
                InicializaServer();
                Resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return Resultado;
                }
            }
            catch (Exception ex)
            {
                // The full type name is prefixed to the message with no separator between them.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull params become an empty string, which the next step wraps as a one-element
            // array holding "".
            if (Params is DBNull)
            {
                Params = "";
            }

            Object[] Result;

            // Arrays pass through unchanged and any other value is wrapped. For example, Params =
            // 5 is sent as {5}.
            if (Params is Object[] && !(Params is DBNull))
            {
                Result = (Object[])Params;
            }
            else
            {
                Result = new Object[1];
                Result[0] = Params;
            }

            Object Resultado;

            try
            {
                // Result and OwnerData go by reference, and OwnerData changes made by the service
                // reach the COM caller.
                Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Result, ref OwnerData);
                // The array returned by reference is not copied back, so after a successful call
                // the caller always finds an empty string in Params.
                Params = "";
                return Resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Result, ref OwnerData);
                Params = "";
                return Resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Result, ref OwnerData);
                Params = "";
                return Resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object array. The cast sits outside the try block, so any
        /// other type throws InvalidCastException unwrapped.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            Object[] Result;
            if (!(Data is DBNull))
            {
                Result = (Object[])Data;
            }
            else
            {
                Result = new Object[1];
                Result[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Result);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Result);
            }
            catch (TimeoutException ex)
            {
                // Timeouts are not retried here. The caller gets the type name followed directly
                // by the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one retry after reconnecting on a
        /// communication failure, and no retry on timeout.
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
        /// OwnerData is passed to the service by reference, so its changes reach the COM caller,
        /// including on the retry path.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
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
        /// Row and RequestType are forwarded untouched, with no DBNull handling.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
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
        /// Unlike the other IAppServer members, no failure here triggers a reconnect. Communication
        /// errors keep their own message, while timeouts get the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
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

        #region Logeo

        /// <summary>
        /// Returns the service's status code, which InicializaServer treats as a failure when it is
        /// 1. Communication and timeout failures do not throw: they return 0, set p_data_out to a
        /// boxed 0 and put the exception text in p_txtError.
        /// </summary>
        public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so a later reconnect replays this same input
                // even if this login fails.
                g_data_in = p_data_in;
                Object[] par = (Object[])p_data_in;
                Object[] pdataout;
                Int32 Resultado = com.ProgramLogin(par, out pdataout, out p_txtError);                
                p_data_out = pdataout;
                return Resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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
                // Also covers an InvalidCastException when p_data_in is not an object array.
                throw new COMException(ex.Message);
            }
        }
        #endregion

        #region Generico

        /// <summary>
        /// A DBNull input is sent as a one-element array holding "". Any other input must be an
        /// object array, and that cast happens before the try block, so a failure there is not
        /// wrapped. No failure is retried.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            Object[] par;

            if (pDataIN is DBNull)
            {
                par = new Object[1];
                par[0] = "";
            }
            else
            {
                par = (Object[])pDataIN;
            }

            try
            {
                Object[] pdataout;
                Int32 Data = com.Generic(par, out pdataout);
                pDataOUT = pdataout;
                return Data;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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
        #endregion

        /// <summary>
        /// This method and the four after it never reconnect. Their communication and timeout
        /// failures report the type name, two spaces and the inactivity text.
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

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a non-array argument is reported as a
                // COMException naming InvalidCastException.
                Object[] Par = (Object[])pArrPrograma;
                Object[] pdataout;
                com.BuscarPathProgramaArreglo(Par, pStParams, pStTipUsua, pStCodUsua, out pdataout);
                pDataOUT = pdataout;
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

        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] par = (Object[])pDataIN;
                return com.GenerarRMT(par);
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

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] par = (Object[])pDataIN;
                com.AsignaEmpresa(par);                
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
        /// Retries once after reconnecting on a communication or timeout failure. The cast of
        /// pDataIN is repeated in each branch because the first local is scoped to the try block.
        /// </summary>
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                Object[] par = (Object[])pDataIN;
                Object[] pdataout;
                Int32 Data = com.EjecutarSQL(par, out pdataout, out pStError);
                pDataOUT = pdataout;
                return Data;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object[] par = (Object[])pDataIN;
                Object[] pdataout;
                Int32 Data = com.EjecutarSQL(par, out pdataout, out pStError);
                pDataOUT = pdataout;
                return Data;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object[] par = (Object[])pDataIN;
                Object[] pdataout;
                Int32 Data = com.EjecutarSQL(par, out pdataout, out pStError);
                pDataOUT = pdataout;
                return Data;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// A faulted channel is aborted because calling Close on a faulted WCF channel throws. The
        /// casts rely on the proxy also implementing IClientChannel, as WCF channel proxies do.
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
    }
}
