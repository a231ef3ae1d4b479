/*
 * Exposes a session-based WCF service to COM clients: the service-calling methods unwrap COM
 * variants into object arrays, call the same operation on the channel held in com, and turn most
 * WCF exceptions into COMException. Set_Appserver opens the channel and ProgramLogin must follow
 * it. InicializaServer rebuilds the channel from the saved server, port and login input, then
 * replays the login before some methods retry a failed call once. The retry policy differs by
 * method: AS_ApplyUpdates and EjecutarSQL retry on communication errors and on early timeouts;
 * AS_GetRecords retries on both without an elapsed-time check; four other AS_ methods retry only
 * on communication errors; the remaining calls never retry.
 */
using System;
using KGnLanguBD.ServiceReference;
using System.ServiceModel;
using System.Runtime.InteropServices;

using KactusDiscovery;

namespace KGnLanguBD
{
    /// <summary>
    /// AutoDual generates a class interface over every public member, so COM clients can call the
    /// AS_ methods of Midas.IAppServer and Dispose as well as the IKGnLangu methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KGnLanguBD.KGnLangu")]
    [Guid("116128D5-CA06-41E0-8769-68A05B82A567")]
    public class KGnLangu : IKGnLangu, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service, replaced by Set_Appserver and by each InicializaServer. It is
        /// null until Set_Appserver runs, so a call made earlier throws a NullReferenceException,
        /// which most methods wrap in a COMException whose text starts with
        /// "System.NullReferenceException".
        /// </summary>
        private IKGnLanguWCF com;
        /// <summary>
        /// Session-expired text added after the exception type name in the timeout and
        /// communication COMException messages.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Input of the last ProgramLogin call, which InicializaServer replays to log in again on a
        /// new channel; g_data_out and g_Txterror only receive the outputs of that replay.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Server and port saved by Set_Appserver so that InicializaServer can rebuild the channel.
        /// </summary>
        private string g_StServidor;
        private string g_StPuerto;


        public KGnLangu()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the saved input. The contract requires a
        /// session, so a new channel needs its own login before any call is retried on it.
        /// Set_Appserver and ProgramLogin must both have run first.
        /// </summary>
        private void InicializaServer()
        {
            
            Set_Appserver(g_StServidor,g_StPuerto);
            // A result of 1 counts as a failed login, and its error text becomes the COMException.
            // ProgramLogin returns 0 with the error text when the login call itself hits a
            // communication error or a timeout, so that case does not throw here, and the caller's
            // retry then runs on the new channel.
            if (ProgramLogin(g_data_in, out  g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Sends the delta and returns the server's result, using DBNull.Value in place of null so
        /// that COM receives an empty variant. A communication error or an early timeout triggers
        /// one reconnection and one retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object lobjRetorno;
            DateTime lDtInicio = DateTime.Now;
            try
	        {
                lobjRetorno = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
		        if(lobjRetorno == null)
			        return DBNull.Value;
		        else
			        return lobjRetorno;
	        }
            catch (FaultException faultException)
            {
                // Server-side faults are reported with their own message only, and no reconnection
                // is attempted.
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                // The retry runs inside the catch block, so if it fails too, its exception leaves
                // the method as it is, not as a COMException.
                InicializaServer();
                lobjRetorno = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
               if(lobjRetorno == null)
                    return DBNull.Value;
               else
                    return lobjRetorno;
            }
            catch (TimeoutException timeOutException)
            {
                // Con todo su tiempo agotado, el servidor pudo ejecutar la llamada: no se repite
                if (DateTime.Now - lDtInicio >= ((IContextChannel)this.com).OperationTimeout)
                    throw new COMException(timeOutException.GetType().FullName + Message);
                // Reached only when the timeout came before OperationTimeout had elapsed. For
                // example, with a one-minute OperationTimeout, a TimeoutException after 5 seconds
                // leads to a reconnection and a retry, while one after 60 seconds throws above.
                InicializaServer();
                lobjRetorno = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lobjRetorno == null)
                    return DBNull.Value;
                else
                    return lobjRetorno;
            }
            catch (System.Exception generalException)
            {
                // Any other exception is wrapped with its type name joined directly to its
                // message, with no separator.
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            } 
        }

        /// <summary>
        /// Normalizes Params into the object[] the contract needs, calls the server, and on each
        /// successful return hands "" back in Params. Communication errors and timeouts both
        /// reconnect and retry once, with no elapsed-time check.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref  object Params, ref object OwnerData)
        {
            Object[] lObjParamAux;

            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes "", which the next branch wraps, so a null variant reaches the server
            // as the one-element array [""]. A single non-array value v is sent as [v], and an
            // object[] is sent as it is.
            if (Params is DBNull)
                Params = "";
            if (Params is Object[] && !(Params is DBNull))
                lObjParamAux = (Object[]) Params;
            else
            {
                lObjParamAux = new Object[1];
                lObjParamAux[0] = Params;
            }

            Object lobjRetorno;
            try
	        {
                lobjRetorno = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lObjParamAux, ref OwnerData);
                // The server may change the array through ref, but the caller receives "" instead
                // of that array.
                Params = "";
		        return lobjRetorno;
	        }
            
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                InicializaServer();
                lobjRetorno = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lObjParamAux, ref OwnerData);
                Params = "";
                return lobjRetorno;
            }
            catch (TimeoutException timeOutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here always reconnects and retries, whatever
                // time has elapsed.
                InicializaServer();
                lobjRetorno = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lObjParamAux, ref OwnerData);
                Params = "";
                return lobjRetorno;
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            } 
        }

        /// <summary>
        /// Sends the data array to the provider and returns the server's answer. Only communication
        /// errors reconnect and retry; timeouts are reported at once.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] lObjAux;

            // DBNull is sent as [""]. Any other non-array value fails the cast before the try
            // block, so the InvalidCastException reaches the caller without COMException wrapping;
            // null passes through as a null array.
            if (Data is DBNull)
            {
                lObjAux = new Object[1]; 
                lObjAux[0] = "";
            }
            else 
                lObjAux = (Object[]) Data;

            try
	        {
		        return this.com.AS_DataRequest(ProviderName, lObjAux);
	        }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, lObjAux);
            }
            catch (TimeoutException timeOutException)
            {
                // Timeouts are not retried here; the message is the exception type name followed
                // directly by Message.
                throw new COMException(timeOutException.GetType().FullName + Message);
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            } 
        }

        /// <summary>
        /// Returns the server's provider names; a communication error reconnects and retries once,
        /// and other errors become COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
	        {
		        return this.com.AS_GetProviderNames();
	        }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException timeOutException)
            {
                throw new COMException(timeOutException.GetType().FullName + Message);
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            } 
        }

        /// <summary>
        /// Passes OwnerData by ref so that the server's value returns to the caller; the retry
        /// rules match AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
             try
	        {
		        return this.com.AS_GetParams(ProviderName, ref OwnerData);
	        }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeOutException)
            {
                throw new COMException(timeOutException.GetType().FullName + Message);
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            } 
        }

        /// <summary>
        /// Forwards Row and RequestType unchanged, with the same single retry on communication
        /// errors.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
	        {
                return this.com.AS_RowRequest(ProviderName, Row,RequestType, ref OwnerData);
	        }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeOutException)
            {
                throw new COMException(timeOutException.GetType().FullName + Message);
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            } 
        }

        /// <summary>
        /// Executes the command without any retry: communication errors and timeouts both become
        /// COMException, the former with its plain message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
	        {
		        this.com.AS_Execute(ProviderName,CommandText, ref Params, ref OwnerData);
	        }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(communicationException.Message);
            }
           catch (TimeoutException timeOutException)
           {
               throw new COMException(timeOutException.GetType().FullName + Message);
           }
           catch (System.Exception generalException)
           {
               throw new COMException(generalException.GetType().FullName + generalException.Message);
           } 
        }

        /// <summary>
        /// Must be called first: it stores the server and port for InicializaServer and creates a
        /// new channel from them, replacing any channel already in com.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
        
            g_StServidor = pStServidor;
            g_StPuerto = pStPuerto;
            this.com = new ServiceWrapper<IKGnLanguWCF>(pStServidor, pStPuerto).Channel;
        }
        
        /// <summary>
        /// Saves the input for later replays, calls the server login and returns its code, which
        /// InicializaServer treats as a failure when it is 1. Communication errors and timeouts do
        /// not throw; instead the method returns 0, with a boxed 0 in p_data_out and the exception
        /// text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
          
            try
            {
                
                // Saved before the cast and the call, so InicializaServer still has the input even
                // if this login fails.
                this.g_data_in  = p_data_in;

                Object[] lObjParamInAux;
                Object[] lObjParamOutAux;


                // A non-array input fails this cast and reaches the general catch, which reports
                // only the message, without the type name.
                lObjParamInAux = (Object[])p_data_in;
                int liRetorno = this.com.ProgramLogin(lObjParamInAux, out lObjParamOutAux, out p_txtError);

                p_data_out = lObjParamOutAux;

                return liRetorno;

            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                p_data_out = 0;
                p_txtError = communicationException.Message;
                return 0;
            }
            catch (TimeoutException timeOutException)
            {
                p_data_out = 0;
                p_txtError = timeOutException.Message;
                return 0;
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.Message);
            }

        }

        /// <summary>
        /// Applies the same DBNull-to-[""] conversion as AS_DataRequest, again outside the try
        /// block. No error is retried, and communication errors and timeouts both report the
        /// session-expired text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] lObjAux;
            Object[] lObjParam2Aux;
            if (pDataIN is DBNull)
            {
                lObjAux = new Object[1];
                lObjAux[0] = "";
            }
            else
                lObjAux = (Object[])pDataIN;



            try
            {

                int liRetorno = this.com.Generic(lObjAux, out lObjParam2Aux);
                pDataOUT = lObjParam2Aux;

                return liRetorno;
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + Message);
            }
            catch (TimeoutException timeOutException)
            {
                throw new COMException(timeOutException.GetType().FullName + Message);
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + generalException.Message);
            }
        }

        private void OnChannelFaulted(System.Object sender, System.EventArgs e)
        {

        }
        /// <summary>
        /// Aborts the channel when it is faulted, since Close is not allowed on a faulted channel,
        /// and closes it otherwise; does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose() 
        {
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }

        /// <summary>
        /// This method and the four after it share one pattern: no retry, and every message except
        /// a fault's puts two spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeOutException)
            {
                throw new COMException(timeOutException.GetType().FullName + "  " + Message);
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }

        }

        /// <summary>
        /// Sends the program code to the server; it returns nothing, so errors are the only
        /// feedback.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeOutException)
            {
                throw new COMException(timeOutException.GetType().FullName + "  " + Message);
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }

        /// <summary>
        /// Casts the program array inside the try block, so a non-array input becomes a
        /// COMException naming InvalidCastException; the server's output array returns through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                Object[] lObjArrProgramaAux = (Object[])pArrPrograma;

                Object[] lObjParam3Aux;
                this.com.BuscarPathProgramaArreglo(lObjArrProgramaAux, pStParams, pStTipUsua, pStCodUsua, out lObjParam3Aux);
                pDataOUT = lObjParam3Aux;

            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeOutException)
            {
                throw new COMException(timeOutException.GetType().FullName + "  " + Message);
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }

        /// <summary>
        /// Casts pDataIN the same way and returns the server's integer code unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] lObjarrAux = (Object[])pDataIN;
                return this.com.GenerarRMT(lObjarrAux);
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeOutException)
            {
                throw new COMException(timeOutException.GetType().FullName + "  " + Message);
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }

        /// <summary>
        /// Casts pDataIN to object[] and sends it; nothing is returned.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] lObjarrAux = (Object[])pDataIN;
                this.com.AsignaEmpresa(lObjarrAux);
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeOutException)
            {
                throw new COMException(timeOutException.GetType().FullName + "  " + Message);
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }
        /// <summary>
        /// Runs the request described by pDataIN and returns the server's code, output array and
        /// error text. The retry rules match AS_ApplyUpdates, and lDtInicio times the first attempt
        /// for the timeout check.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
           
            Object[] lobjParam1Aux;
            Object[] lobjParam2Aux;
            int lInt32Retorno;
            DateTime lDtInicio = DateTime.Now;

            try
            {
                lobjParam1Aux = (Object[])pDataIN;
                lInt32Retorno = this.com.EjecutarSQL(lobjParam1Aux, out lobjParam2Aux, out pStError);
                pDataOUT = lobjParam2Aux;
      
                    return lInt32Retorno;
      
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                InicializaServer();

                // The cast is repeated because a variable assigned in the try block is not
                // definitely assigned inside a catch block.
                lobjParam1Aux = (Object[])pDataIN;
                lInt32Retorno = this.com.EjecutarSQL(lobjParam1Aux, out lobjParam2Aux, out pStError);
                pDataOUT = lobjParam2Aux;

                return lInt32Retorno;
            }
            catch (TimeoutException timeOutException)
            {
                // Con todo su tiempo agotado, el servidor pudo ejecutar la llamada: no se repite
                if (DateTime.Now - lDtInicio >= ((IContextChannel)this.com).OperationTimeout)
                    throw new COMException(timeOutException.GetType().FullName + "  " + Message);
                // Runs only for a timeout that came before OperationTimeout had elapsed; after
                // reconnecting, the same SQL request is sent once more.
                InicializaServer();
                lobjParam1Aux = (Object[])pDataIN;
                lInt32Retorno = this.com.EjecutarSQL(lobjParam1Aux, out lobjParam2Aux, out pStError);
                pDataOUT = lobjParam2Aux;

                return lInt32Retorno;
            }
            catch (System.Exception generalException)
            {
                throw new COMException(generalException.GetType().FullName + "  " + generalException.Message);
            }
        }      



    }
}
