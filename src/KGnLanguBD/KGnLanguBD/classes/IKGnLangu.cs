/*
 * Declares the COM-visible interface, under a fixed GUID, for the login, generic and helper calls
 * of KGnLangu. Arrays cross as plain object (a COM VARIANT), and KGnLangu casts them to object[]
 * before calling the WCF service.
 */
using System;
using System.Runtime.InteropServices;

namespace KGnLanguBD
{
    [ComVisible(true)]
    [Guid("CF7A3B5D-1564-4486-A2E5-30809184C185")]
    public interface IKGnLangu
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void     ActualizarSalidas(string pStCodProg);
        void     BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int      GenerarRMT(object pDataIN);
        void     AsignaEmpresa(object pDataIN);
        int      EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);  
        
    }
}
