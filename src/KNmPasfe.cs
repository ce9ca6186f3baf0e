/*
 * Adapts COM calls to a WCF session: members of IKNmPasfe and IAppServer forward to the
 * IBridgeService channel held in com, reshape DBNull or single values into the object[] arrays the
 * contract expects, and rethrow most failures as COMException. Set_Appserver must run first to
 * build the channel. ProgramLogin records its input so that InicializaServer can rebuild the
 * channel to the same endpoint and log in again. AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest retry once after such a reconnect, while
 * most other members report a lost connection with the inactivity text in Message. Dispose closes
 * the channel, or aborts it when it is faulted.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmPasfeBD
{
    [Guid("5EC0D315-7391-4EC0-BFC6-A497A391CCDB"),
    ComVisible(true),
    ProgId("KNmPasfeBD.KNmPasfe"),
    ClassInterface(ClassInterfaceType.AutoDual)
    ]
    public class KNmPasfe : IKNmPasfe, IAppServer, IDisposable
    {
        /// <summary>
        /// The channel proxy, which is null until Set_Appserver runs and is replaced on each later
        /// call to it, including the reconnect in InicializaServer.
        /// </summary>
        private KNmPasfeBD.ServiceReference.IBridgeService com;

        /// <summary>
        /// Login input kept by ProgramLogin so that a reconnect can repeat the same login;
        /// g_data_out and g_Txterror receive the results of that repeated login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// The two Set_Appserver arguments, kept so that InicializaServer can rebuild the channel
        /// to the same endpoint.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Appended to the exception type name when a lost connection or a timeout is reported to
        /// COM; in Spanish, it tells the user that the idle time was exceeded and asks them to log
        /// in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// A FaultException is caught before CommunicationException because it derives from it; in
        /// the other order service faults would trigger a reconnect. Never retried, because a dropped
        /// connection may already have applied the updates on the server; where a method retries,
        /// a failure on the retry reaches the COM caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a null VARIANT
                // rather than an empty one.
                if (res == null) { return System.DBNull.Value; }
                return res;
            }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException c) { throw new COMException(c.GetType().FullName + Message); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }

            // Params is wrapped for the contract's object[] parameter: DBNull becomes {""}, an
            // array passes through unchanged, and any other value v becomes {v}; for example, 5 is
            // sent as {5}.
            if (Params is DBNull) { Params = ""; }
            object[] pr;
            if (Params is object[])
                pr = (object[])Params;
            else
            {
                pr = new object[1];
                pr[0] = Params;
            }
            // Params is reset to an empty string after the call, so the server's changes to pr
            // never return to the caller. On a CommunicationException or TimeoutException,
            // InicializaServer reconnects and the same call is repeated once with the same pr.
            try { object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pr, ref OwnerData); Params = ""; return res; }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException) { InicializaServer(); object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pr, ref OwnerData); Params = ""; return res; }
            catch (TimeoutException) { InicializaServer(); object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pr, ref OwnerData); Params = ""; return res; }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] d;
            // Any Data that is not DBNull must already be an object[]; otherwise the cast fails
            // before the try, so the catch blocks below do not wrap the error.
            if (!(Data is DBNull))
                d = (object[])Data;
            else
            {
                d = new object[1];
                d[0] = "";
            }
            // Only a CommunicationException triggers a reconnect and one repeat of the request; a
            // timeout is reported without a retry.
            try { return com.AS_DataRequest(ProviderName, d); }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_DataRequest(ProviderName, d); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_GetProviderNames()
        {
            // As in AS_DataRequest, only a CommunicationException is retried once after a
            // reconnect.
            try { return com.AS_GetProviderNames(); }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_GetProviderNames(); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            // Same single retry on CommunicationException; the repeated call receives the same
            // OwnerData reference.
            try { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            // Same single retry on CommunicationException as the other read operations.
            try { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            // Never retried. A CommunicationException is passed on with its own message only,
            // without the type name or the inactivity text.
            try { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException c) { throw new COMException(c.Message); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then repeats the login with the
        /// stored input. A login result of 1 raises the stored error text as a COMException, so the
        /// caller's retry never runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A connection or timeout failure inside ProgramLogin returns 0 instead of throwing,
            // so the caller's retry still goes ahead on the new channel.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Leaves the channel unset; COM creation needs a public parameterless constructor, and
        /// Set_Appserver supplies the endpoint later.
        /// </summary>
        public KNmPasfe()
        {
        }

        /// <summary>
        /// Aborts the previous channel, which a reconnect finds dropped, replaces it, and stores both
        /// arguments for a later reconnect.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;

            // The proxy is cast to IClientChannel to reach Abort, which drops the old session
            // without waiting for the server.
            if (com != null) ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<KNmPasfeBD.ServiceReference.IBridgeService>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so InicializaServer repeats this login even when this
                // attempt fails.
                g_data_in = p_data_in;

                object[] dOut;
                // p_data_in must be an object[]; any other type fails the cast, and the final
                // catch wraps that in a COMException.
                int iden = com.ProgramLogin((object[])p_data_in, out dOut, out p_txtError);
                p_data_out = dOut;
                return iden;

            }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException c) { p_data_out = 0; p_txtError = c.Message; return 0; }
            catch (TimeoutException t) { p_data_out = 0; p_txtError = t.Message; return 0; }
            catch (Exception e) { throw new COMException(e.Message); }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataWCFIN;
            // DBNull input is sent as a one-element array holding an empty string; any other input
            // must be an object[], and a failed cast here happens outside the try.
            if (pDataIN is DBNull)
            {
                pDataWCFIN = new object[1];
                pDataWCFIN[0] = "";
            }
            else
            {
                pDataWCFIN = (object[])pDataIN;
            }
            try
            {
                object[] dataWCFOut;
                int iden = com.Generic(pDataWCFIN, out dataWCFOut);
                // pDataOUT is set only when the call succeeds; every failure path throws instead.
                pDataOUT = dataWCFOut;
                return iden;
            }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException c) { throw new COMException(c.GetType().FullName + Message); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date and time. Failures put two spaces between the
                // exception type name and the text, as do the members that follow.
                return com.BuscarFechaServidor();
            }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException c) { throw new COMException(c.GetType().FullName + "  " + Message); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwarded unchanged and never retried after a lost connection.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException c) { throw new COMException(c.GetType().FullName + "  " + Message); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataWCFOut;
                // The cast is inside the try, so a pArrPrograma that is not an object[] reaches
                // the caller as a COMException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataWCFOut);
                pDataOUT = dataWCFOut;
            }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException c) { throw new COMException(c.GetType().FullName + "  " + Message); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's integer result unchanged; a pDataIN that is not an array
                // fails the cast and is reported as a COMException.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException c) { throw new COMException(c.GetType().FullName + "  " + Message); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Not retried, like the other members below AS_Execute.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException c) { throw new COMException(c.GetType().FullName + "  " + Message); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, never retried, because a dropped connection may already have executed
        /// the statement on the server.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataWCFOut;
                // pStError and pDataOUT are set only when the call completes; any failure throws a
                // COMException instead.
                int retornoEjecucion = com.EjecutarSQL((object[])pDataIN, out dataWCFOut, out pStError);
                pDataOUT = dataWCFOut;
                return retornoEjecucion;
            }
            catch (FaultException p) { throw new COMException(p.Message); }
            catch (CommunicationException c) { throw new COMException(c.GetType().FullName + "  " + Message); }
            catch (TimeoutException t) { throw new COMException(t.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void Dispose()
        {
            // Does nothing if Set_Appserver never ran.
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A faulted channel cannot be closed cleanly, because Close would throw, so it is
                // aborted instead.
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
}
