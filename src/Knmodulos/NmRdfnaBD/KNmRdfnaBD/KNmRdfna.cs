/*
 * Exposes a COM-callable object that forwards the Midas IAppServer provider calls and the gateway
 * calls to a sessionful WCF service, through a channel that Set_Appserver builds. Each method
 * converts COM-style arguments, such as DBNull or a bare variant, into the object arrays the
 * service contract expects, and turns service errors into COMException. Set_Appserver must run
 * before the forwarding methods, because they all use the channel field. Set_Appserver also saves
 * the endpoint values, and ProgramLogin saves its input, so that InicializaServer can rebuild the
 * channel and log in again. Some methods do this when they hit a CommunicationException or
 * TimeoutException, and then retry the call once.
 */
using System.Runtime.InteropServices;
using KactusDiscovery;
using Midas;
using System;
using System.ServiceModel;

namespace KNmRdfnaBD
{
    [ComVisible(true)]
    [Guid("0720CF90-AB36-4A5F-B85C-B3DD14EEA4D4")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmRdfnaBD.KNmRdfna")]
    public class KNmRdfna : IDataGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception type name when a timeout or communication failure is reported
        /// rather than retried. It tells the user the inactivity time was exceeded and to log in
        /// again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Typed proxy to the WCF service. It is null until Set_Appserver runs and is replaced each
        /// time InicializaServer reconnects.
        /// </summary>
        private ServiceReference.IKNmRdfnaWCF com;
        /// <summary>
        /// Last login input, saved by ProgramLogin so that InicializaServer can replay the same
        /// login on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login. g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint arguments saved by Set_Appserver so the channel can be rebuilt with the same
        /// values.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        public KNmRdfna()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the saved endpoint values and replays the saved login. Only a
        /// return of 1 is treated as failure. A return of 0, which ProgramLogin also produces when
        /// the new channel fails to communicate or times out, lets the caller go on to its retry.
        /// </summary>
        private void InicializaServer( )
        {
             
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        // Metodos Publicos  

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Builds the service channel from the two values through ServiceWrapper and keeps its
            // Channel for all later calls.
            this.com = new KactusDiscovery.ServiceWrapper<KNmRdfnaBD.ServiceReference.IKNmRdfnaWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel has to be aborted, because Close on a faulted channel throws.
        /// Otherwise the channel is closed normally. Nothing happens if Set_Appserver never ran.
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
        /// <summary>
        /// Sends a delta to the named provider. A null result is mapped to DBNull so that COM
        /// callers receive a Null variant. A CommunicationException or TimeoutException triggers
        /// one reconnect and login through InicializaServer, then a single retry. Exceptions raised
        /// inside a catch clause, including those of the retry, are not caught by the sibling
        /// clauses and reach the caller as they are.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultado = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                    return System.DBNull.Value;
                else
                    return (resultado);
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the CommunicationException one; otherwise server-side errors would
                // trigger a reconnect and retry.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect, log in again and repeat the call once with the same arguments.
                // ErrorCount and OwnerData are then set by this second call.
                InicializaServer();
                object resultado = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                    return System.DBNull.Value;
                else
                    return (resultado);
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object resultado = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                    return System.DBNull.Value;
                else
                    return (resultado);
            }
            catch (Exception ex)
            {
                // The type name and the message are joined with no separator, for example the full
                // type name followed directly by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches records from the named provider. Params comes from COM as a variant and is
        /// normalised to the object[] the contract needs: DBNull becomes an empty string, an array
        /// passes through, and any other value is wrapped in a one-element array. Example: Params =
        /// DBNull gives vParms = { "" }, and Params = 5 gives vParms = { 5 }.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            if (Params is System.DBNull) { Params = ""; }
            object[] vParms;
            if ((Params is object[]) && !(Params is System.DBNull))
            {
                vParms = (object[])Params;
            }
            else
            {
                vParms = new object[1] { Params };
            }
            try
            {
                object rs = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParms, ref OwnerData);
                // Params is reset to an empty string after the call. Whatever the service writes
                // back into vParms is therefore not returned to the COM caller.
                Params = "";
                return (rs);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect and retry once with the same vParms and OwnerData.
                InicializaServer();
                object rs = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParms, ref OwnerData);
                Params = "";
                return (rs);
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object rs = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParms, ref OwnerData);
                Params = "";
                return (rs);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data is cast straight to object[] unless it is DBNull, in which case { "" } is sent. The
        /// cast runs before the try block, so a value that is neither an array nor DBNull raises an
        /// InvalidCastException that is not wrapped in a COMException. Only a
        /// CommunicationException is retried here; a timeout is reported with the inactivity
        /// message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Parms;
            if (!(Data is System.DBNull))
            {
                Parms = (object[])Data;
            }
            else
            {
                Parms = new object[1] { "" };
            }
            try
            {
                return (this.com.AS_DataRequest(ProviderName, Parms));
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return (this.com.AS_DataRequest(ProviderName, Parms));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same error handling as AS_DataRequest: one reconnect and retry on a
        /// communication failure, and the inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return (this.com.AS_GetProviderNames());
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return (this.com.AS_GetProviderNames());
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// OwnerData is passed by reference in both the first call and the retry, so the caller
        /// sees the value left by whichever call succeeded.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return (this.com.AS_GetParams(ProviderName, ref OwnerData));
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return (this.com.AS_GetParams(ProviderName, ref OwnerData));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Row is forwarded unchanged. The contract marks object[] as a known type, so array rows
        /// can be serialised.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return (this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData));
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return (this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        /// <summary>
        /// Unlike the other provider calls, a communication failure is not retried here. It is
        /// reported with its own message, while a timeout gets the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The input is saved before the call so that InicializaServer can replay it, even if this
        /// call fails. p_data_in is cast to object[] inside the try, so a wrong type becomes a
        /// COMException. Communication failures and timeouts are not thrown: they return 0, put the
        /// exception message in p_txtError, and put the integer 0 in p_data_out instead of an
        /// array.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataOUT;
                // There is no reconnect here: InicializaServer itself calls ProgramLogin, so
                // retrying through it from this method could recurse.
                int retVal = this.com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return retVal;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is replaced by { "" }. Any other input must be an object[], and that cast
        /// runs before the try block. A communication failure or a timeout is not retried; both are
        /// reported with the inactivity message.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {

            object[] pDataIN1;
            if (pDataIN is System.DBNull)
            {
                pDataIN1 = new object[1] { "" };
            }
            else
            {
                pDataIN1 = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUTInternal;
                int retval = com.Generic(pDataIN1, out pDataOUTInternal);
                pDataOUT = pDataOUTInternal;
                return retval;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Returns the server's date from the service, with no reconnect on any failure. In this
        /// method and the gateway methods below it, the type name and the message are separated by
        /// two spaces.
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
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the program code, with no retry. Errors become COMException in the same way as
        /// in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma is cast to object[] inside the try, so a wrong type becomes a COMException
        /// with the type name. The array the service returns is handed back through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                object[] pDataOUTinternal;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTinternal);
                pDataOUT = pDataOUTinternal;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. The input must be an object[]; a failed
        /// cast is reported as a COMException.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the company data as an object[], with no retry and nothing returned. Failures
        /// surface only as a COMException.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service code, the result array and the error text. Like AS_ApplyUpdates, it
        /// reconnects and retries once on a communication failure or timeout. An
        /// InvalidCastException from the first cast reaches the last clause, not the retry path.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            object[] pDataInternalOUT;
            int retval;
            try
            {
                retval = com.EjecutarSQL((object[])pDataIN, out pDataInternalOUT, out pStError);
                pDataOUT = pDataInternalOUT;
                return retval;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry casts pDataIN again and overwrites pStError and pDataOUT with the
                // second call's values.
                retval = com.EjecutarSQL((object[])pDataIN, out pDataInternalOUT, out pStError);
                pDataOUT = pDataInternalOUT;
                return retval;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                retval = com.EjecutarSQL((object[])pDataIN, out pDataInternalOUT, out pStError);
                pDataOUT = pDataInternalOUT;
                return retval;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
    }
}
