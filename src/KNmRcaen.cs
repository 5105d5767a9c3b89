/*
 * Exposes a COM-visible object that forwards its data calls to a WCF service channel and turns the
 * channel's failures into COMException for COM callers. Set_Appserver has to run first: it stores
 * the host and port and builds the channel held in com. ProgramLogin then records its input in
 * g_data_in. When some calls catch a CommunicationException, InicializaServer uses the stored
 * host, port and login input to build a new channel and log in again, and the call is retried
 * once. COM variants arrive as object, so the methods cast or wrap them into object[] for the
 * contract and return object[] results as object.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel.Channels;
using KactusDiscovery;

namespace KNmRcaenBD
{
    /// <summary>
    /// COM-visible contract for the operations outside the AS_ group. Parameters are typed object
    /// so COM variants holding arrays can be passed in and handed back.
    /// </summary>
    [ComVisible(true), Guid("F52BCE54-4A85-4D45-8976-B781CFF7314D")]
    public interface IAppServerProxy
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Reporte(object p_Entrada, out object p_Salida, ref string pTxterror);
    }

    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can reach the AS_ methods from
    /// IAppServer as well as the proxy methods through the class itself.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("9D255D98-158D-453D-A333-4805BF2DE04F"), ProgIdAttribute("KNmRcaenBD.KNmRcaen")]
    public class KNmRcaen : IAppServerProxy, IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A call made earlier throws NullReferenceException
        /// inside its try block, and the general catch reports it as a COMException that carries
        /// that type name.
        /// </summary>
        private ServiceReference.IKNmRcaenWCF com;

        /// <summary>
        /// Holds the input of the last ProgramLogin so InicializaServer can replay it. The next two
        /// fields only receive the outputs of that replay.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Kept so that InicializaServer can rebuild the channel with the same endpoint.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// User-facing text that says the idle time was exceeded and asks the user to sign in
        /// again. Several catch blocks append it to an exception type name instead of using the
        /// exception's own message.
        /// </summary>
        string Message="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        /// <summary>
        /// A null result comes back as DBNull.Value, which marshals to COM as a null variant rather
        /// than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object Result;
            try
            {
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Result == null)
                {
                    return DBNull.Value;
                }
                return Result;
            }
            catch (FaultException faultEx)
            {
                // Service faults pass on only their message. The other catch blocks prefix the
                // exception's full type name.
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt and the user logged in again, then the call is repeated
                // once. Exceptions thrown by this retry are not caught here and reach the caller
                // unconverted.
                InicializaServer();
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Result == null)
                {
                    return DBNull.Value;
                }
                return Result;
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string, so the service always receives a string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes "" and is wrapped below. For example, DBNull gives { "" }, 5 gives {
            // 5 }, and an object[] { a, b } is passed through unchanged.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] objs;
            if (Params is object[] && !(Params is DBNull))
                objs = (object[])Params;
            else
            {
                objs = new object[1];
                objs[0] = Params;
            }
            object result;
            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objs, ref OwnerData);
                // Params is reset to "" after the call, so values the service writes back into
                // objs never reach the caller.
                Params = "";
                return result;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objs, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objs, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objs;
            // DBNull becomes { "" }. Any other value must be an object[]. That cast runs before
            // the try, so a value of the wrong type reaches the caller as InvalidCastException,
            // not as COMException.
            if (Data is DBNull)
            {
                objs = new object[1];
                objs[0] = "";
            }
            else
            {
                objs = (object[])Data;
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objs);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objs);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        
        /// <summary>
        /// Follows the same pattern: a CommunicationException triggers a reconnect and one retry,
        /// and every other failure becomes a COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref, so the service's changes to it reach the caller, including
        /// after the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Row goes to the service as it arrives, with no DBNull or array conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Unlike the other AS_ methods, a CommunicationException here is not retried. It is
        /// reported with only its message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.Message);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so InicializaServer can replay it even when
                // this login attempt fails.
                g_data_in = p_data_in;

                object[] LaDataOut;

                // p_data_in must be an object[]. A cast failure is caught below and turned into a
                // COMException.
                int LiParam = com.ProgramLogin((object[])p_data_in, out LaDataOut, out p_txtError);
                p_data_out = LaDataOut;

                return LiParam;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cE)
            {
                // Communication failures and timeouts do not throw here. They return 0, set
                // p_data_out to 0 and put the exception text in p_txtError. InicializaServer only
                // throws when the result is 1, so a replayed login that fails this way lets the
                // caller go on to its retry.
                p_data_out = 0;
                p_txtError = cE.Message;
                return 0;
            }
            catch (TimeoutException tE)
            {
                p_data_out = 0;
                p_txtError = tE.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objs;
            // Same input rule as AS_DataRequest. DBNull becomes { "" } and anything else is cast
            // to object[], but here the cast happens before the try.
            if (pDataIN is DBNull)
            {
                objs = new object[1];
                objs[0] = "";
            }
            else
            {
                objs = (object[])pDataIN;
            }
            try
            {
                object[] LaDataOut;
                int LiParam = com.Generic(objs, out LaDataOut);
                pDataOUT = LaDataOut;
                return LiParam;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cE)
            {
                // No retry here: communication failures and timeouts both become a COMException
                // made of the type name followed directly by Message.
                throw new COMException(cE.GetType().FullName + Message);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // From this method on, two spaces separate the type name from the text in the
                // COMException messages.
                return com.BuscarFechaServidor();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] LaDataOut;
                // The cast sits inside the try, so a pArrPrograma that is not an object[] arrives
                // as a COMException with the InvalidCastException name in front.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out LaDataOut);
                pDataOUT = LaDataOut;

            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The integer status from the service is returned unchanged.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]. A value of the wrong type is reported through the
                // general catch.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] LaDataIn, LaDataOut;
            int LiParam;
            try
            {
                // The cast sits inside the try. A wrong input type goes to the general catch, not
                // to the retry path.
                LaDataIn = (object[])pDataIN;

                LiParam = com.EjecutarSQL(LaDataIn, out LaDataOut, out pStError);
                pDataOUT = LaDataOut;

                return LiParam;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // After the reconnect the input is cast again and the call is repeated once. The
                // out parameters get their values from this second call.
                InicializaServer();
                LaDataIn = (object[])pDataIN;

                LiParam = com.EjecutarSQL(LaDataIn, out LaDataOut, out pStError);
                pDataOUT = LaDataOut;

                return LiParam;
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int Reporte(object p_Entrada, out object p_Salida, ref string pTxterror)
        {
            try
            {
                object[] LaDataOut;
                
                // pTxterror is passed by ref, so the service can read the caller's error text and
                // replace it.
                int LiParam = com.Reporte((object[])p_Entrada, out LaDataOut, ref pTxterror);
                p_Salida = LaDataOut;
                
                return LiParam;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tE)
            {
                throw new COMException(tE.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A new channel starts a new session, because the service contract requires sessions, so
        /// the stored login is replayed on it. If that login returns 1, the server's error text is
        /// thrown as a COMException and the caller's retry does not run.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel and creates the new one before the login is
            // sent.
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Aborts the previous channel, which may be faulted, before replacing it. Every
            // reconnect through InicializaServer goes through here.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The channel comes from ServiceWrapper, built from the same host and port that were
            // stored above. The next reconnect will reuse those values.
            com = new ServiceWrapper<ServiceReference.IKNmRcaenWCF>(host, port).Channel;
        }

        /// <summary>
        /// A faulted channel must be aborted, because Close on it throws. Channels replaced earlier
        /// were aborted by Set_Appserver.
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
