/*
 * Exposes the app server to COM clients by forwarding each IComServerClient and Midas.IAppServer
 * call to a WCF session proxy held in com. Set_Appserver has to run first to build that proxy;
 * until then calls hit a null com, and the catch-all blocks report the NullReferenceException as a
 * COMException. Set_Appserver and ProgramLogin record their arguments in fields so
 * InicializaServer can rebuild the channel and log in again with the same values. Each wrapped
 * call turns server faults into COMException. On communication errors or timeouts some methods
 * reconnect and retry once, two reconnect and then throw, ProgramLogin returns 1, and the rest
 * only throw.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using KNmPlPerBD.ServiceReference;
using KactusDiscovery;

namespace KNmPlPerBD
{
    /// <summary>
    /// The ProgId and Guid are what COM registration and clients use to find and create this class,
    /// so changing either breaks existing callers; AutoDual exposes the public members through a
    /// dual class interface for early- and late-bound clients.
    /// </summary>
    [ProgId("KNmPlPerBD.KNmPlPer")]
    [Guid("59290F13-7E39-4C43-AB95-C6C6D46D268F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmPlPer : IComServerClient, Midas.IAppServer, IDisposable
    {
        #region Definiciones
        /// <summary>
        /// Current session proxy, cast to IClientChannel when it has to be aborted or closed; null
        /// until Set_Appserver runs and replaced on every reconnect.
        /// </summary>
        private IKNmPlPerWCF com;
        /// <summary>
        /// g_data_in keeps the last login input so InicializaServer can repeat the login;
        /// g_data_out only receives that repeated login's output.
        /// </summary>
        private Object g_data_in, g_data_out;
        /// <summary>
        /// The last Set_Appserver arguments, reused by InicializaServer, plus the error text of a
        /// repeated login, which becomes the COMException message when that login returns 1.
        /// </summary>
        private string g_Txterror, g_valueA, g_valueB;
        /// <summary>
        /// Appended to the exception type name when a communication error or timeout is reported;
        /// in the AS_ methods and Generic there is no separator, so the type name runs straight
        /// into the text, while the later methods put two spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion Definiciones

        #region Constructor
        /// <summary>
        /// COM activation calls this public parameterless constructor; it creates no channel, so
        /// Set_Appserver must be called before any other member.
        /// </summary>
        public KNmPlPer()
        {

        }
        #endregion Constructor
        #region metodos Proxy
        /// <summary>
        /// Rebuilds the channel and repeats the login. It throws only when ProgramLogin returns 1,
        /// as it does on a communication error. Any other return lets the caller retry on the new
        /// channel.
        /// </summary>
        private void InicializaServer()
        {
            // Este método se ejecuta cuando se inicializa un nuevo channel o se necesita iniciar un nuevo channel
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the wrapper is built, so InicializaServer reconnects with these same
            // two values even if building the channel here throws.
            g_valueA = valueA;
            g_valueB = valueB;
            ServiceWrapper<IKNmPlPerWCF> servicio = new ServiceWrapper<IKNmPlPerWCF>(valueA, valueB);
            // A new proxy replaces the old one, which is aborted. The contract requires a
            // session, so server session state does not carry over to the new channel.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = servicio.Channel;
        }

        /// <summary>
        /// A communication error or timeout triggers one reconnect, but the Delta is not sent again,
        /// because the server may have applied it before the connection failed. A null result is
        /// returned as DBNull because COM callers expect a Variant rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                    return DBNull.Value;
                else
                    return Result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so its catch has to come
                // before that one; a server fault is passed on with its message only and no
                // reconnect is tried.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // If the repeated login inside InicializaServer returns 1, its COMException with
                // the login error is thrown instead of this one.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Anything else, such as a NullReferenceException when Set_Appserver was never
                // called, is reported as its type name followed by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalizes COM inputs before the call: a null CommandText becomes empty, DBNull
            // Params becomes an empty string, and any non-array Params is wrapped in a one-element
            // array, e.g. DBNull gives {""}, 5 gives {5}, and an existing object[] is sent as is.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] lParams;
            if (Params is object[])
                lParams = (object[])Params;
            else
            {
                lParams = new object[1];
                lParams[0] = Params;
            }
            try
            {
                // The server may replace lParams through the ref argument, but that array is not
                // handed back; the caller's Params is set to an empty string after a successful
                // call.
                var Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and sends the same request once more, with RecsOut and OwnerData
                // taken from that second call; if it fails too, its exception leaves this method
                // unwrapped, because sibling catch blocks do not handle exceptions thrown inside a
                // catch.
                InicializaServer();
                var Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (TimeoutException)
            {
                // A timeout is handled the same way here, unlike the other AS_ read methods, which
                // only reconnect after a CommunicationException.
                InicializaServer();
                var Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lData;
            // This cast runs before the try, so a Data value that is neither DBNull nor an
            // object[] throws InvalidCastException straight to the caller rather than a
            // COMException.
            if (!(Data is DBNull))
                lData = (object[])Data;
            else
            {
                lData = new object[1];    //xq si no me los pasa, no entiende lData como un object[]
                lData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, lData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and retry, as in AS_GetRecords, and a second failure propagates as
                // is; timeouts are not retried here.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lData);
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

        public object AS_GetProviderNames()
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
                // Same single reconnect-and-retry on CommunicationException as AS_DataRequest; a
                // timeout only throws.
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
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
                // Same one-time reconnect and retry; a failed retry or an error from
                // InicializaServer reaches the caller as thrown.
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

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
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
                // Same pattern once more: only a CommunicationException leads to a reconnect and a
                // second call.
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
            catch (CommunicationException ex)
            {
                // Unlike the read methods, a CommunicationException here is neither retried nor
                // followed by a reconnect, and only its own message is passed on, without the type
                // name or the inactivity text.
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
        #endregion metodoProxy

        #region Metodos Publicos
        /// <summary>
        /// Login del programa en el Appserver, retorna los datos de salida del login
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so InicializaServer repeats
                // the latest attempt even if that attempt failed.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the catch-all turns into a
                // COMException carrying only the message.
                object[] prm = (object[])p_data_in;

                object[] dataout;
                // The server's return code is passed through unchanged; the only value checked in
                // this class is 1, in InicializaServer.
                int ret = com.ProgramLogin(prm, out dataout, out p_txtError);
                p_data_out = dataout;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures and timeouts return 1 with the error text and do not
                // throw. InicializaServer treats this result as a failure.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arr;

            // DBNull becomes {""} so the contract gets an array; any other non-array value throws
            // InvalidCastException before the try and is not turned into a COMException.
            if (pDataIN is DBNull)
            {
                arr = new object[1];
                arr[0] = "";
            }
            else
                arr = (object[])pDataIN;

            try
            {
                object[] dataout;
                int ret = com.Generic(arr, out dataout);
                pDataOUT = dataout;

                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic and the four methods after it never reconnect; the current channel is
                // kept and the caller gets the type name plus the inactivity text.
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

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array input comes back as a COMException
                // naming InvalidCastException; a null input casts to null and is sent.
                object[] arr = (object[])pArrPrograma;
                object[] dataout;
                com.BuscarPathProgramaArreglo(arr, pStParams, pStTipUsua, pStCodUsua, out dataout);
                pDataOUT = dataout;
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
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // As in BuscarPathProgramaArreglo, a bad cast is reported through the catch-all;
                // the server's return value is passed through.
                object[] arr = (object[])pDataIN;
                return com.GenerarRMT(arr);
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
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast-inside-try handling; nothing is returned, so success is known only
                // from the absence of an exception.
                object[] arr = (object[])pDataIN;
                com.AsignaEmpresa(arr);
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
        /// Reconnects once on a communication error or timeout, but does not run the statement
        /// again, because the server may have run it before the connection failed.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The helper's cast and call both throw into these catches, so an invalid input is
                // reported through the catch-all like any other error.
                return ExecutarSQL(pDataIN, out pDataOUT, out pStError);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The reconnect leaves a fresh, logged-in channel for the caller's next call; if
                // that login returns 1, its error is thrown instead.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Holds the single call that EjecutarSQL makes.
        /// </summary>
        private int ExecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // pDataOUT and pStError are set only when the call returns; on an exception the
            // caller's catches throw before either is read.
            object[] arr = (object[])pDataIN;
            object[] dataout;
            int ret = com.EjecutarSQL(arr, out dataout, out pStError);
            pDataOUT = dataout;
            return ret;
        }

        /// <summary>
        /// A faulted channel must be aborted, because Close on a faulted channel throws; so is a
        /// channel whose Close fails. Proxies replaced by reconnects were aborted then.
        /// </summary>
        public void Dispose()
        {
            // There is nothing to release if Set_Appserver was never called. com is not cleared
            // afterwards, so a later call would reach the closed or aborted channel.
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (CommunicationException)
                    {
                        channel.Abort();
                    }
                    catch (TimeoutException)
                    {
                        channel.Abort();
                    }
                }
            }
        }
        #endregion Metodos Publicos

        #region Metodos / Funciones Privadas


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion Metodos / Funciones Privadas
    }
}
