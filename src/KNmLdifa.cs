/*
 * Passes COM calls on to a WCF service channel, turning COM-style arguments (object, DBNull, null)
 * into the object arrays the service contract takes. Failures come back to COM as COMException,
 * except where ProgramLogin returns them as values. Set_Appserver must run first: it stores the
 * server and service and opens the channel. ProgramLogin stores its input so that InicializaServer
 * can rebuild the channel and replay the login. AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest do that once after a communication error and
 * then repeat the call. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmLdifaBD.ServiceReference;

namespace KNmLdifaBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A82F24D2-A050-4A1C-B516-963ADE25D0DF")]
    [ProgId("KNmLdifaBD.KNmLdifa")]
    public class KNmLdifa : IKNmLdifa, Midas.IAppServer, IDisposable
    {
        #region "Variables COM"
        /// <summary>
        /// Inactivity notice shown to COM callers. Timeouts, and in most IKNmLdifa methods
        /// communication errors, rethrow it after the exception's type name instead of the
        /// exception's own message.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion
        /// <summary>
        /// Service channel. It stays null until Set_Appserver runs, so an earlier call dereferences
        /// null, and the general catch rethrows that as COMException.
        /// </summary>
        private IKNmLdifaWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call. InicializaServer replays it to log in again on a
        /// new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; the shown code never reads it.
        /// </summary>
        private object g_data_out;

        /// <summary>
        /// Error text of the replayed login. It becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        private String g_Txterror;
        /// <summary>
        /// Server and service are stored so that InicializaServer reconnects to the same endpoint
        /// that Set_Appserver was given.
        /// </summary>
        private String g_Servidor;
        private String g_Servicio;
        #region "Implementation of Application Server Interface"

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null service result goes back to COM as DBNull.Value, not as a null reference.
                return (ret == null) ? DBNull.Value : ret;
            }
            catch (FaultException fex)
            {
                // Service faults pass their message through unchanged, while most other failures
                // add the exception type name in front.
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException ce)
            {
                // AS_ApplyUpdates never retries, because the delta may already have been applied
                // on the server.
                throw new System.Runtime.InteropServices.COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                // The type name and the notice are joined with no separator, giving
                // "System.TimeoutException" followed directly by the text.
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The only method that also retries after a timeout. It reconnects and repeats the call
        /// once for both communication errors and timeouts.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string instead of a null command.
            if (CommandText == null) { CommandText = ""; }
            // DBNull becomes "", and the next step wraps it. So DBNull reaches the service as { ""
            // }, and a single value such as 5 arrives as { 5 }.
            if (Params is DBNull) { Params = ""; }
            object[] parametros;
            // An object[] is passed as is; anything else is wrapped in a one-element array,
            // because the contract expects object[].
            if (Params is object[]) { parametros = (object[])Params; }
            else { parametros = new object[1] { Params }; }
            try
            {
                // The array goes by ref, but the service's replacement is never copied back into
                // Params.
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // After every successful call the COM caller's Params is set to "".
                Params = "";
                return ret;
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // InicializaServer reconnects and logs in again before the single retry. If the
                // retry fails, its exception leaves this catch block without being wrapped in
                // COMException, because sibling catch clauses do not handle exceptions thrown from
                // a catch.
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                // Same reconnect-and-retry path as for communication errors; other methods rethrow
                // timeouts.
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // DBNull becomes { "" }. Any other value is cast to object[] before the try, so a
            // non-array value throws InvalidCastException unwrapped.
            object[] parametros = (!(Data is DBNull)) ? (object[])Data : new object[1] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once on communication errors only. A failure in the retry
                // propagates unwrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as AS_DataRequest; timeouts are rethrown without
                // a retry.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is handed to the service by ref, and the service's value comes back to
                // the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // The retry sends OwnerData as it stands after the failed first call.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Reconnects and retries once; an error in the retry is not converted to
                // COMException.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Params and OwnerData both go by ref, so the service's values reach the COM
                // caller directly.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException ce)
            {
                // Communication errors are rethrown with the bare message and no type prefix, and
                // there is no reconnect.
                throw new System.Runtime.InteropServices.COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region "Implementation of IKNmLdifa members"

        /// <summary>
        /// Returns the service's result code. Communication errors and timeouts come back as values
        /// instead of exceptions.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so InicializaServer replays whatever value
                // was passed last.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here. The general catch reports it
                // with only its message.
                object[] datos = (object[])p_data_in;

                object[] _out;

                int datret = com.ProgramLogin(datos, out _out, out p_txtError);

                p_data_out = _out;

                return datret;
            }

            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException ce)
            {
                // Neither error throws. The method returns 0, p_data_out holds the boxed integer 0
                // rather than an array, and p_txtError holds the exception text. InicializaServer
                // checks only for 1, so after such an error it goes on to the retry.
                p_data_out = 0;
                p_txtError = ce.Message;
                return (0);
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return (0);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datos;

            // DBNull becomes the one-element array { "" }. Other values are cast outside the try,
            // so a non-array throws InvalidCastException unwrapped.
            if (pDataIN is System.DBNull)
            {
                datos = new object[1];
                datos[0] = "";
            }
            else
            {
                datos = (object[])pDataIN;
            }

            try
            {
                object[] _out;
                // The return code and the output array both come straight from the service; the
                // array is handed to COM as an object.
                int datRet = com.Generic(datos, out _out);
                pDataOUT = _out;
                return datRet;
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException ce)
            {
                // The COM caller sees the type name plus the inactivity notice, not the
                // communication error's own text.
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the service's DateTime as is, with no local conversion.
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException ce)
            {
                // From here on, messages join the type name and the text with two spaces. For a
                // communication error: "System.ServiceModel.CommunicationException  " followed by
                // the notice.
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Takes a single string, so no argument shaping is needed before the call.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument reaches COM as a
                // COMException holding the InvalidCastException type and message.
                object[] datos = (object[])pArrPrograma;
                object[] _out;
                // The string arguments go to the service unchanged; only the program argument is
                // converted to object[].
                com.BuscarPathProgramaArreglo(datos, pStParams, pStTipUsua, pStCodUsua, out _out);

                pDataOUT = _out;
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {

            try
            {
                object[] datos = (object[])pDataIN;
                // Returns the service's integer result unchanged.
                return com.GenerarRMT(datos);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] datos = (object[])pDataIN;
                // No result; only failures reach the caller, each as a COMException.
                com.AsignaEmpresa(datos);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] datos = (object[])pDataIN;
                object[] _out;
                // Both the output array and the error text come from the service. The return code
                // passes through unchanged.
                int datRet = com.EjecutarSQL(datos, out _out, out pStError);
                pDataOUT = _out;
                return datRet;
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException ce)
            {
                // EjecutarSQL never retries, because the statement may already have run on the
                // server.
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the channel from the stored server and service, then replays the last login.
        /// Example: if the replayed ProgramLogin returns 1 with error text E, this throws
        /// COMException(E); a return of 0, including 0 from a caught communication error or
        /// timeout, lets the caller retry.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the current channel first, so the retry always runs on a new
            // channel.
            Set_Appserver(g_Servidor, g_Servicio);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_Servidor = pStServidor;
            g_Servicio = pStServicio;
            // Each call makes a new channel and aborts the one it replaces.
            var discoveryWrapper = new ServiceWrapper<ServiceReference.IKNmLdifaWCF>(pStServidor, pStServicio);
            // The cast assumes that the channel returned by the wrapper implements IClientChannel;
            // Dispose makes the same assumption.
            if (com != null) { ((IClientChannel)com).Abort(); }
            com = discoveryWrapper.Channel;
        }

        private void OnChannelFaulted( object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Calling Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
        /// com is not set to null afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
