/*
 * Exposes a session-based WCF service to COM clients. Each service method forwards its arguments
 * to the channel held in com, turning COM values such as DBNull or boxed arrays into the object[]
 * shapes the contract expects and passing results back through return values and out parameters.
 * Set_Appserver must run first to create the channel and remember the endpoint. ProgramLogin must
 * succeed before InicializaServer is used, because that helper replays the stored endpoint and
 * login data to rebuild the session. Failures become COMException, except in some methods, where a
 * CommunicationException or TimeoutException instead triggers one reconnect, a new login and a
 * single repeat of the call.
 */
using KactusDiscovery;
using KNmRdevlBD.ServiceReference;
using System;
using System.Runtime.InteropServices;

namespace KNmRdevlBD
{
    /// <summary>
    /// COM-visible contract with a fixed GUID, so COM clients bind to a stable interface identity;
    /// it lists the non-AS_ operations the class forwards to the service.
    /// </summary>
    [ComVisible(true)]
    [Guid("784EF676-5FC7-4C4B-BF67-7D4A432BA74D")]
    public interface IAppServerGateway
    {
        /// <summary>
        /// Must be called before any other member, since it creates the channel every other call
        /// uses.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the service's result code; the class treats 1 as failure, including when the
        /// channel cannot be reached.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// The AutoDual class interface and the ProgId let COM clients create the object by name and
    /// call it late- or early-bound; one channel serves both the gateway interface and
    /// Midas.IAppServer.
    /// </summary>
    [ComVisible(true)]
    [Guid("6A908B66-F904-4F98-8B7E-F8AFDC007A67"), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmRdevlBD.KNmRdevl")]
    public class KNmRdevl : IAppServerGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so a call made earlier throws NullReferenceException
        /// inside the try, and the generic catch turns it into a COMException.
        /// </summary>
        private IKNmRdevlWCF com;
        /// <summary>
        /// Text appended after the exception type name when a timeout or lost connection is
        /// reported to COM; it says the inactivity time was exceeded and asks the user to log in
        /// again.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Raw login arguments captured by ProgramLogin and replayed by InicializaServer to log in
        /// again on a fresh channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the error text of the replayed login, which becomes the COMException message
        /// when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver so InicializaServer can build a new channel after a
        /// communication failure.
        /// </summary>
        private String g_host;
        private String g_port;

        //BEGIN IAppServerAPI
        public object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException is caught before CommunicationException because it derives from it;
            // reversing the order would send server faults into the reconnect path.
            try
            {
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, which COM interop marshals as a Null
                // variant, so the caller gets Null rather than an empty variant.
                return Result == null ? System.DBNull.Value : Result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel, logs in again with the stored data, then repeats the call
                // once; this repeated call sits outside the try, so an exception it throws reaches
                // the COM caller without going through this method's catch blocks.
                InicializaServer();
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return Result == null ? System.DBNull.Value : Result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return Result == null ? System.DBNull.Value : Result;
            }
            catch (Exception ex)
            {
                // The message is the full type name followed directly by the original message,
                // with no separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull Params becomes "" and is wrapped below, so the service receives a
            // one-element array holding an empty string.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] pArrParams;
            // An array from the caller is passed through as it is; any other single value is
            // wrapped, for example Params = 5 gives pArrParams = { 5 }.
            if (Params is System.Object[])
            {
                pArrParams = (object[])Params;
            }
            else
            {
                pArrParams = new object[] { Params };
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
                // Params is set to "" after the call, so the values the service writes back into
                // pArrParams are not returned to the caller.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_DataRequest(String ProviderName, object Data)
        {
            object[] pArrData;
            // The cast happens before the try, so a value that is neither DBNull nor an array
            // raises InvalidCastException directly rather than COMException; null passes the test
            // and is sent as a null array.
            if (!(Data is System.DBNull))
            {
                pArrData = (object[])Data;
            }
            else
            {
                pArrData = new object[] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pArrData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After a lost connection the session is rebuilt and the request repeated once; a
                // timeout, unlike in AS_GetRecords, is reported immediately with the inactivity
                // message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pArrData);
            }
            catch (TimeoutException ex)
            {
                // Type name and Message are joined with no separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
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
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // OwnerData is forwarded by reference, so the value the service returns reaches
                // the COM caller through the same parameter, on the retry path as well.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded untouched, unlike Data in AS_DataRequest, which is converted to
                // an array first.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Unlike the other AS_ methods that handle a lost connection, this one does not
                // retry; the failure is reported at once with the communication error text.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //END IAppServerAPI
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The untyped argument is stored before the cast so that InicializaServer can
                // replay exactly what the caller sent.
                g_data_in = p_data_in;
                // A non-array argument throws InvalidCastException here, which the final catch
                // turns into a COMException.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int Result = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return Result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection problems are returned as result 1, with the error text and a boxed 0
                // as output, instead of being thrown; InicializaServer relies on this to detect a
                // failed re-login.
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pArrData;
            // DBNull input is sent as { "" }; the cast for any other value sits outside the try,
            // as in AS_DataRequest.
            if (pDataIN is System.DBNull)
            {
                pArrData = new object[] { "" };
            }
            else
            {
                pArrData = (object[])pDataIN;
            }

            try
            {
                object[] pArrDataOUT;
                int Result = com.Generic(pArrData, out pArrDataOUT);
                pDataOUT = pArrDataOUT;
                return Result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection and a timeout are both reported with the inactivity message,
                // and no reconnect is attempted.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the date and time supplied by the service, not the local clock.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // In this method and those after it, the type name and message are separated by
                // two spaces.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void ActualizarSalidas(String pStCodProg)
        {

            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua,
            out object pDataOUT)
        {

            try
            {
                // The cast is inside the try, so a non-array argument surfaces as a COMException
                // carrying the InvalidCastException type name.
                object[] pArrProgramaIn = (object[])pArrPrograma;
                object[] pArrProgramaOut;
                com.BuscarPathProgramaArreglo(pArrProgramaIn, pStParams, pStTipUsua, pStCodUsua, out pArrProgramaOut);
                // Assigned only on success; every failure path throws, so the caller never sees an
                // unassigned out value.
                pDataOUT = pArrProgramaOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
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
                // Casting inside the try makes a wrong argument type come back as a COMException
                // rather than a raw cast error.
                object[] pArrDataIN = (object[])pDataIN;
                return com.GenerarRMT(pArrDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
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
                object[] pArrData = (object[])pDataIN;
                com.AsignaEmpresa(pArrData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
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
                object[] pArrDataIN = (object[])pDataIN;
                object[] pArrDataOUT;
                int response = com.EjecutarSQL(pArrDataIN, out pArrDataOUT, out pStError);
                pDataOUT = pArrDataOUT;
                return response;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The cast and call are repeated after the reconnect because variables declared in
                // the try block are out of scope in the catch.
                InicializaServer();
                object[] pArrDataIN = (object[])pDataIN;
                object[] pArrDataOUT;
                int response = com.EjecutarSQL(pArrDataIN, out pArrDataOUT, out pStError);
                pDataOUT = pArrDataOUT;
                return response;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pArrDataIN = (object[])pDataIN;
                object[] pArrDataOUT;
                int response = com.EjecutarSQL(pArrDataIN, out pArrDataOUT, out pStError);
                pDataOUT = pArrDataOUT;
                return response;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Requires an earlier Set_Appserver and ProgramLogin: it rebuilds the channel from g_host
        /// and g_port, then replays the stored login, which also writes the same value back into
        /// g_data_in.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // If the replayed login hits a communication error, ProgramLogin returns 1 instead of
            // throwing, so this check is what stops the caller from repeating its request on a
            // channel that failed to log in.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores host and port for later reconnects, then replaces com with the channel
        /// ServiceWrapper builds for that endpoint.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<IKNmRdevlWCF>(host, port).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws;
                // otherwise Close ends the session normally. The cast works because WCF channel
                // proxies implement IClientChannel.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
    }
}
