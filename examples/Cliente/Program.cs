// Ejemplo: hace la parte del cliente Delphi, que crea KBpPerte por COM y lo usa como su IAppServer.
// Uso: Cliente.exe servidor puerto usuario clave

using System;
using System.Text;

using KBpPerteBD;

namespace Cliente
{
    class Program
    {
        /// <summary>
        /// Expects four arguments in order: server, port, user and key; with fewer, indexing args
        /// throws before any call is made.
        /// </summary>
        static int Main(string[] args)
        {
            KBpPerte server = new KBpPerte();
            server.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            // User and key go in as a two-element array; a result of 1 means the login was
            // rejected, with the reason in error, and the program then exits with code 1.
            int codigo = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + codigo + " " + error);
            if (codigo == 1)
            {
                return 1;
            }

            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

            server.AsignaEmpresa(new object[] { "EMPRESA01" });
            Console.WriteLine("AsignaEmpresa: EMPRESA01");

            object ownerData = null;
            int errores;
            // ownerData is passed by ref and reused by AS_GetRecords below.
            server.AS_ApplyUpdates("dspEmpleados", Encoding.UTF8.GetBytes("paquete de datos"), -1, out errores, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");

            int registros;
            object parametros = DBNull.Value;
            byte[] paquete = (byte[])server.AS_GetRecords("dspEmpleados", -1, out registros, 0, null, ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + registros + " registro(s): " + Encoding.UTF8.GetString(paquete));

            codigo = server.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out dataOut, out error);
            // dataOut is read as an object array and joined with " | " for display.
            Console.WriteLine("EjecutarSQL: " + codigo + " " + string.Join(" | ", (object[])dataOut));

            server.ActualizarSalidas("KNmEmple");
            Console.WriteLine("ActualizarSalidas: KNmEmple");

            // The tests expect any call after Dispose to fail with a COMException.
            server.Dispose();
            Console.WriteLine("Dispose: canal cerrado");
            return 0;
        }
    }
}
