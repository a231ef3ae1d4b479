// Stand-in for the Kactus application server, which can't be had here: it serves the contract
// IKGnLanguWCF over net.tcp and keeps its data in memory. Start: KGnLanguServer.exe <port>
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KGnLanguBD.ServiceReference;

namespace KGnLanguServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class KGnLanguServicio : IKGnLanguWCF
    {
        private static readonly Dictionary<string, List<byte[]>> g_Proveedores = new Dictionary<string, List<byte[]>>();

        private string g_StUsuario;
        private string g_StEmpresa;

        public static void Main(string[] args)
        {
            ServiceHost lObjHost = Abrir(int.Parse(args[0]));
            Console.WriteLine("KGnLanguServer escucha en " + lObjHost.Description.Endpoints[0].Address);
            Console.ReadLine();
            lObjHost.Close();
        }

        public static ServiceHost Abrir(int pIntPuerto)
        {
            ServiceHost lObjHost = new ServiceHost(typeof(KGnLanguServicio));
            lObjHost.AddServiceEndpoint(typeof(IKGnLanguWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + pIntPuerto + "/IKGnLanguWCF");
            lObjHost.Open();
            return lObjHost;
        }

        private void ValidarSesion()
        {
            if (g_StUsuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        private void Agregar(string pStProveedor, byte[] pArrPaquete)
        {
            ValidarSesion();
            lock (g_Proveedores)
            {
                List<byte[]> lLstPaquetes;
                if (!g_Proveedores.TryGetValue(pStProveedor, out lLstPaquetes))
                    g_Proveedores[pStProveedor] = lLstPaquetes = new List<byte[]>();
                lLstPaquetes.Add(pArrPaquete);
            }
        }

        private byte[][] Paquetes(string pStProveedor)
        {
            ValidarSesion();
            lock (g_Proveedores)
            {
                List<byte[]> lLstPaquetes;
                return g_Proveedores.TryGetValue(pStProveedor, out lLstPaquetes) ? lLstPaquetes.ToArray() : new byte[0][];
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Agregar(ProviderName, (byte[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            byte[][] lArrPaquetes = Paquetes(ProviderName);
            if (lArrPaquetes.Length == 0)
                throw new FaultException("Proveedor " + ProviderName + " no existe");
            byte[][] lArrLeidos = Count == -1 ? lArrPaquetes : lArrPaquetes.Take(Count).ToArray();
            RecsOut = lArrLeidos.Length;
            return lArrLeidos.SelectMany(lArrPaquete => lArrPaquete).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (g_Proveedores)
            {
                return string.Join(",", g_Proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Paquetes(ProviderName).Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Paquetes(ProviderName)[(int)Row];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Agregar(ProviderName, Encoding.UTF8.GetBytes(CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string lStUsuario = Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            pStError = lStUsuario == "" ? "Falta el usuario" : Convert.ToString(pDataIN[1]) == "" ? "Falta la contraseña" : "";
            if (pStError != "")
                return 1;
            g_StUsuario = lStUsuario;
            pDataOUT = new object[] { lStUsuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN.Concat(new object[] { g_StUsuario }).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Console.WriteLine(g_StUsuario + " salió de " + pStCodProg);
            g_StUsuario = null;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(lObjPrograma => (object)(lObjPrograma + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            g_StEmpresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            string lStSentencia = Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            pStError = lStSentencia == "" ? "Sentencia SQL vacía" : "";
            if (pStError != "")
                return 1;
            pDataOUT = new object[] { g_StEmpresa, g_StUsuario, lStSentencia };
            return 0;
        }
    }
}
