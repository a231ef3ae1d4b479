// Example that plays the Delphi DataSnap client's part: it calls KGnLangu through the interfaces
// that a COM client sees, IKGnLangu and Midas.IAppServer.
// Start: KGnLanguCliente.exe <host> <port> <user> <password> <company> <provider> <text>...
using System;
using System.Text;
using KGnLanguBD;

namespace KGnLanguCliente
{
    public class Program
    {
        public static int Main(string[] args)
        {
            KGnLangu lObjKGnLangu = new KGnLangu();
            // One KGnLangu object is used through both interfaces it implements, as a COM client
            // would reach it.
            IKGnLangu lObjLangu = lObjKGnLangu;
            Midas.IAppServer lObjAppServer = lObjKGnLangu;
            string lStProveedor = args[5];
            object lObjDatos;
            // Params starts as DBNull.Value; the tests expect KGnLangu to send DBNull as empty
            // text and hand back "" through this ref.
            object lObjParams = DBNull.Value;
            object lObjOwnerData = null;
            string lStError;
            int lIntCantidad;

            // Host and port are set before login, as the tests also do.
            lObjLangu.Set_Appserver(args[0], args[1]);
            // ProgramLogin returns 1 on failure with the reason in lStError, and the program then
            // ends with exit code 1.
            if (lObjLangu.ProgramLogin(new object[] { args[2], args[3] }, out lObjDatos, out lStError) == 1)
            {
                Console.WriteLine("ProgramLogin: " + lStError);
                return 1;
            }
            lObjLangu.AsignaEmpresa(new object[] { args[4] });
            // Each text from args[6] on is sent as its own UTF-8 packet, so texts "a" "b" give the
            // provider two updates.
            for (int i = 6; i < args.Length; i++)
            {
                lObjAppServer.AS_ApplyUpdates(lStProveedor, Encoding.UTF8.GetBytes(args[i]), 0, out lIntCantidad, ref lObjOwnerData);
            }
            // Count -1 asks for every record; the result is a byte array that Texto decodes.
            Console.WriteLine("AS_GetRecords: " + Texto(lObjAppServer.AS_GetRecords(lStProveedor, -1, out lIntCantidad, 0, "", ref lObjParams, ref lObjOwnerData)));
            Console.WriteLine("AS_GetProviderNames: " + Texto(lObjAppServer.AS_GetProviderNames()));
            Console.WriteLine("BuscarFechaServidor: " + lObjLangu.BuscarFechaServidor());
            lObjLangu.EjecutarSQL(new object[] { "SELECT * FROM " + lStProveedor }, out lObjDatos, out lStError);
            Console.WriteLine("EjecutarSQL: " + Texto(lObjDatos));
            // ActualizarSalidas ends the server session before Dispose closes the channel.
            lObjLangu.ActualizarSalidas("KGNLANGU");
            lObjKGnLangu.Dispose();
            return 0;
        }

        /// <summary>
        /// Bytes are decoded as UTF-8, arrays joined with spaces, and anything else goes through
        /// Convert.ToString, which gives "" for null.
        /// </summary>
        private static string Texto(object pObjValor)
        {
            if (pObjValor is byte[])
                return Encoding.UTF8.GetString((byte[])pObjValor);
            if (pObjValor is object[])
                return string.Join(" ", (object[])pObjValor);
            return Convert.ToString(pObjValor);
        }
    }
}
