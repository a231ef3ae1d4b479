/*
 * Runs xUnit tests of KGnLangu against KGnLanguServicio hosted in the same process on a free
 * loopback port. xUnit builds a new class instance for each test, so each test opens its own host
 * in the constructor and aborts it in Dispose, while the server's provider dictionary is static
 * and shared by all of them. Nuevo points a client at that port without logging in; Conectar also
 * logs in, which the server needs for every call except ProgramLogin. The tests trace results
 * through the server and check that faults and closed channels surface as COMException, that
 * DBNull is handled, and that the client reconnects after the host restarts.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using KGnLanguBD;
using KGnLanguServer;
using Xunit;

namespace KGnLanguBD.Tests
{
    public class KGnLanguTests : IDisposable
    {
        /// <summary>
        /// Kept so that the reconnection test can reopen the host on the same address.
        /// </summary>
        private readonly int g_IntPuerto;
        private ServiceHost g_ObjHost;

        public KGnLanguTests()
        {
            // Port 0 makes the system pick a free loopback port; the listener is stopped right
            // away so that the ServiceHost can bind to that port.
            TcpListener lObjLibre = new TcpListener(IPAddress.Loopback, 0);
            lObjLibre.Start();
            g_IntPuerto = ((IPEndPoint)lObjLibre.LocalEndpoint).Port;
            lObjLibre.Stop();
            g_ObjHost = KGnLanguServicio.Abrir(g_IntPuerto);
        }

        public void Dispose()
        {
            // Abort shuts the host down at once instead of closing gracefully, so open client
            // sessions don't hold it up.
            g_ObjHost.Abort();
        }

        /// <summary>
        /// The client is not logged in, so server calls other than ProgramLogin fault.
        /// </summary>
        private KGnLangu Nuevo()
        {
            KGnLangu lObjLangu = new KGnLangu();
            lObjLangu.Set_Appserver("localhost", g_IntPuerto.ToString());
            return lObjLangu;
        }

        /// <summary>
        /// Logs in as ana; the server keeps that user for the session and adds it to the results of
        /// Generic and EjecutarSQL.
        /// </summary>
        private KGnLangu Conectar()
        {
            KGnLangu lObjLangu = Nuevo();
            object lObjDatos;
            string lStError;
            Assert.Equal(0, lObjLangu.ProgramLogin(new object[] { "ana", "secreto" }, out lObjDatos, out lStError));
            return lObjLangu;
        }

        private static string Texto(object pObjValor)
        {
            return Encoding.UTF8.GetString((byte[])pObjValor);
        }

        [Fact]
        public void ProgramLogin_AceptaYRechazaSinClave()
        {
            KGnLangu lObjLangu = Nuevo();
            object lObjDatos;
            string lStError;

            // An empty password fails with 1 and the server's message; a non-empty one succeeds,
            // and the server returns the user name in a one-element array.
            Assert.Equal(1, lObjLangu.ProgramLogin(new object[] { "ana", "" }, out lObjDatos, out lStError));
            Assert.Equal("Falta la contraseña", lStError);
            Assert.Equal(0, lObjLangu.ProgramLogin(new object[] { "ana", "secreto" }, out lObjDatos, out lStError));
            Assert.Equal(new object[] { "ana" }, (object[])lObjDatos);
        }

        [Fact]
        public void Proveedor_EscribeYLee()
        {
            KGnLangu lObjLangu = Conectar();
            object lObjOwnerData = null;
            object lObjParams = "";
            int lIntErrores;
            int lIntLeidos;

            lObjLangu.AS_ApplyUpdates("ESCRITO", Encoding.UTF8.GetBytes("uno;"), 0, out lIntErrores, ref lObjOwnerData);
            lObjLangu.AS_ApplyUpdates("ESCRITO", Encoding.UTF8.GetBytes("dos;"), 0, out lIntErrores, ref lObjOwnerData);
            lObjLangu.AS_Execute("ESCRITO", "tres;", ref lObjParams, ref lObjOwnerData);

            Assert.Equal(0, lIntErrores);
            // Count 2 takes the first two packets in arrival order and joins their bytes, "uno;" +
            // "dos;", so the "tres;" from AS_Execute stays out.
            Assert.Equal("uno;dos;", Texto(lObjLangu.AS_GetRecords("ESCRITO", 2, out lIntLeidos, 0, null, ref lObjParams, ref lObjOwnerData)));
            Assert.Equal(2, lIntLeidos);
            // AS_GetParams counts the packets: two from AS_ApplyUpdates and one from AS_Execute
            // give 3, and row 2 is the zero-based third, "tres;".
            Assert.Equal(3, lObjLangu.AS_GetParams("ESCRITO", ref lObjOwnerData));
            Assert.Equal("tres;", Texto(lObjLangu.AS_RowRequest("ESCRITO", 2, 0, ref lObjOwnerData)));
            // Names come comma-joined from a dictionary that is shared with the other tests, so
            // only presence is checked.
            Assert.Contains("ESCRITO", ((string)lObjLangu.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_DataRequest_UneLosDatos()
        {
            Assert.Equal("a,b", Conectar().AS_DataRequest("DATOS", new object[] { "a", "b" }));
        }

        [Fact]
        public void Generic_DevuelveLosDatosConElUsuario()
        {
            object lObjDatos;
            // Generic returns the input length, 2, and echoes the input with the session user
            // appended.
            Assert.Equal(2, Conectar().Generic(new object[] { "a", 7 }, out lObjDatos));
            Assert.Equal(new object[] { "a", 7, "ana" }, (object[])lObjDatos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            DateTime lDtAntes = DateTime.Now;
            DateTime lDtFecha = Conectar().BuscarFechaServidor();
            // The server runs in this process on the same clock, so its time lies between the two
            // local readings.
            Assert.InRange(lDtFecha, lDtAntes, DateTime.Now);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveCadaPrograma()
        {
            object lObjDatos;
            Conectar().BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, "-p", "A", "ana", out lObjDatos);
            Assert.Equal(new object[] { "NOM.exe -p", "CON.exe -p" }, (object[])lObjDatos);
        }

        [Fact]
        public void GenerarRMT_CuentaLosDatos()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_UsaLaEmpresaYRechazaLaSentenciaVacia()
        {
            KGnLangu lObjLangu = Conectar();
            object lObjDatos;
            string lStError;
            // EjecutarSQL echoes this company first, then the user and the statement; an empty
            // statement returns 1 with a message instead.
            lObjLangu.AsignaEmpresa(new object[] { "ACME" });

            Assert.Equal(0, lObjLangu.EjecutarSQL(new object[] { "SELECT 1" }, out lObjDatos, out lStError));
            Assert.Equal(new object[] { "ACME", "ana", "SELECT 1" }, (object[])lObjDatos);
            Assert.Equal(1, lObjLangu.EjecutarSQL(new object[] { "" }, out lObjDatos, out lStError));
            Assert.Equal("Sentencia SQL vacía", lStError);
        }

        [Fact]
        public void ActualizarSalidas_TerminaLaSesion()
        {
            KGnLangu lObjLangu = Conectar();
            lObjLangu.ActualizarSalidas("KGNLANGU");
            // ActualizarSalidas clears the server's user, so the next call faults, and the fault
            // text arrives as the COMException message.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => lObjLangu.GenerarRMT(new object[] { "a" })).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KGnLangu lObjLangu = Conectar();
            lObjLangu.Dispose();
            // After Dispose the channel is closed, and the call fails as a COMException.
            Assert.Throws<COMException>(() => lObjLangu.BuscarFechaServidor());
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            KGnLangu lObjLangu = Conectar();
            object lObjOwnerData = null;
            object lObjParams = "";
            int lIntLeidos;

            // A new client has its own server session, so lObjLangu's login doesn't count for it;
            // a provider with no packets faults in AS_GetRecords.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => Nuevo().GenerarRMT(new object[] { "a" })).Message);
            Assert.Equal("Proveedor VACIO no existe", Assert.Throws<COMException>(() => lObjLangu.AS_GetRecords("VACIO", -1, out lIntLeidos, 0, "", ref lObjParams, ref lObjOwnerData)).Message);
        }

        [Fact]
        public void DBNull_SeEnviaComoTextoVacio()
        {
            KGnLangu lObjLangu = Conectar();
            object lObjOwnerData = null;
            object lObjParams = DBNull.Value;
            object lObjDatos;
            int lIntCantidad;

            // The server returns null for AS_ApplyUpdates, and that null comes back to the caller
            // as DBNull.Value.
            Assert.Equal(DBNull.Value, lObjLangu.AS_ApplyUpdates("NULOS", Encoding.UTF8.GetBytes("uno;"), 0, out lIntCantidad, ref lObjOwnerData));
            Assert.Equal("uno;", Texto(lObjLangu.AS_GetRecords("NULOS", -1, out lIntCantidad, 0, "", ref lObjParams, ref lObjOwnerData)));
            // The DBNull passed by ref comes back as "".
            Assert.Equal("", lObjParams);
            // The server joins the array's single empty element, which gives "".
            Assert.Equal("", lObjLangu.AS_DataRequest("NULOS", DBNull.Value));
            // DBNull arrives as a one-element array holding "", so Generic returns its length, 1,
            // and echoes it with the user appended.
            Assert.Equal(1, lObjLangu.Generic(DBNull.Value, out lObjDatos));
            Assert.Equal(new object[] { "", "ana" }, (object[])lObjDatos);
        }

        [Fact]
        public void ConexionCaida_SeReconectaYRepiteLaLlamada()
        {
            KGnLangu lObjLangu = Conectar();
            object lObjOwnerData = null;
            object lObjParams = "";
            object lObjDatos;
            string lStError;
            int lIntCantidad;

            // Restarting the host breaks the client's channel and starts a server session with no
            // user, so the call succeeding shows that the client reconnected and logged in again
            // before repeating it.
            g_ObjHost.Close();
            g_ObjHost = KGnLanguServicio.Abrir(g_IntPuerto);
            lObjLangu.AS_ApplyUpdates("CAIDA", Encoding.UTF8.GetBytes("uno;"), 0, out lIntCantidad, ref lObjOwnerData);

            g_ObjHost.Close();
            g_ObjHost = KGnLanguServicio.Abrir(g_IntPuerto);
            // The packet survives the restart because the server's dictionary is static.
            Assert.Equal("uno;", Texto(lObjLangu.AS_GetRecords("CAIDA", -1, out lIntCantidad, 0, "", ref lObjParams, ref lObjOwnerData)));

            g_ObjHost.Close();
            g_ObjHost = KGnLanguServicio.Abrir(g_IntPuerto);
            Assert.Equal(0, lObjLangu.EjecutarSQL(new object[] { "SELECT 1" }, out lObjDatos, out lStError));
            Assert.Equal("SELECT 1", ((object[])lObjDatos)[2]);

            // Un AS_ApplyUpdates que vence su tiempo no se envía otra vez: el servidor ya puede haberlo aplicado
            object lObjCanal = typeof(KGnLangu).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lObjLangu);
            ((IContextChannel)lObjCanal).OperationTimeout = TimeSpan.FromSeconds(1);
            // The server's static dictionary is read by reflection so that the test can hold its
            // lock, the same lock that Agregar takes.
            object lObjProveedores = typeof(KGnLanguServicio).GetField("g_Proveedores", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ManualResetEventSlim lObjTomado = new ManualResetEventSlim();
            // The lock is held for 3 seconds, longer than the 1-second client timeout, so the
            // server call blocks until the client gives up.
            Task lObjOcupado = Task.Run(() => { lock (lObjProveedores) { lObjTomado.Set(); Thread.Sleep(3000); } });
            // Without this wait the call could get through before the lock is taken.
            lObjTomado.Wait();
            Assert.Throws<COMException>(() => lObjLangu.AS_ApplyUpdates("LENTO", Encoding.UTF8.GetBytes("uno;"), 0, out lIntCantidad, ref lObjOwnerData));
            lObjOcupado.Wait();
            // Once the lock is freed, the blocked call stores its packet; a single "uno;" shows
            // that the call was not sent again, which would give "uno;uno;".
            Assert.Equal("uno;", Texto(Conectar().AS_GetRecords("LENTO", -1, out lIntCantidad, 0, "", ref lObjParams, ref lObjOwnerData)));
        }
    }
}
