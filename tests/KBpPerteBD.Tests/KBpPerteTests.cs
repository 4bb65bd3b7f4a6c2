using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;

using KBpPerteBD;
using KBpPerteWCF;
using Xunit;

namespace KBpPerteBD.Tests
{
    // Cada prueba usa KBpPerte como su cliente, contra el stand-in del servidor abierto en un puerto libre
    public class KBpPerteTests : IDisposable
    {
        readonly int puerto;
        /// <summary>
        /// Not readonly, because Reabrir replaces it with a fresh host on the same port.
        /// </summary>
        ServiceHost host;

        public KBpPerteTests()
        {
            // Port 0 makes the system choose a free port, and the listener is stopped at once so
            // the host can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServidorKBpPerte.Abrir(puerto);
        }

        public void Dispose()
        {
            // Abort drops the host and any open sessions at once instead of closing them
            // gracefully.
            host.Abort();
        }

        KBpPerte Crear()
        {
            KBpPerte server = new KBpPerte();
            server.Set_Appserver("localhost", puerto.ToString());
            return server;
        }

        KBpPerte Conectar(string usuario = "usuario")
        {
            KBpPerte server = Crear();
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { usuario, "clave" }, out dataOut, out error));
            return server;
        }

        [Fact]
        public void ProgramLogin_DevuelveCeroOUnoConElError()
        {
            KBpPerte server = Crear();
            object dataOut;
            string error;

            Assert.Equal(1, server.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario o clave no validos", error);

            Assert.Equal(0, server.ProgramLogin(new object[] { "usuario", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "usuario" }, (object[])dataOut);
        }

        [Fact]
        public void AS_DatosDelProveedor()
        {
            KBpPerte server = Conectar();
            object ownerData = null;
            int errores;
            byte[] paquete = { 1, 2, 3 };

            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("dspPrueba", paquete, -1, out errores, ref ownerData));
            Assert.Equal(0, errores);

            int registros;
            object parametros = DBNull.Value;
            Assert.Equal(paquete, server.AS_GetRecords("dspPrueba", -1, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal(1, registros);
            // Params comes back as an empty string whether it went in as DBNull or, below, as an
            // array.
            Assert.Equal("", parametros);
            parametros = new object[] { "P1" };
            Assert.Equal(paquete, server.AS_GetRecords("dspPrueba", -1, out registros, 0, "", ref parametros, ref ownerData));
            Assert.Equal("", parametros);
            // Contains, not Equal, because Paquetes is static and keeps providers stored by
            // earlier tests in the process.
            Assert.Contains("dspPrueba", ((string)server.AS_GetProviderNames()).Split(','));

            object enviados = "P1=5";
            server.AS_Execute("dspPrueba", "UPDATE", ref enviados, ref ownerData);
            Assert.Equal("P1=5", server.AS_GetParams("dspPrueba", ref ownerData));

            Assert.Equal("fila", server.AS_RowRequest("dspPrueba", "fila", 0, ref ownerData));
            Assert.Equal("", server.AS_DataRequest("dspPrueba", DBNull.Value));
            Assert.Equal("a,b", server.AS_DataRequest("dspPrueba", new object[] { "a", "b" }));
        }

        [Fact]
        public void Generic_EnviaDBNullComoVacio()
        {
            KBpPerte server = Conectar();
            object dataOut;

            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.Equal(2, server.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_GuardaLaSalidaDelUsuario()
        {
            KBpPerte server = Conectar("salida");
            server.ActualizarSalidas("KNmEmple");
            // Entries read "user:program", and the distinct user name keeps this one apart from
            // other tests' entries in the static list.
            Assert.Contains("salida:KNmEmple", ServidorKBpPerte.Salidas);

            COMException ex = Assert.Throws<COMException>(() => server.ActualizarSalidas(""));
            Assert.Equal("Programa no valido", ex.Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnPathPorPrograma()
        {
            object dataOut;
            Conectar().BuscarPathProgramaArreglo(new object[] { "KNmEmple", "KNmNomin" }, "", "A", "usuario", out dataOut);
            Assert.Equal(new object[] { "KNmEmple.exe", "KNmNomin.exe" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_DevuelveElConteoDelServidor()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_ConLaEmpresaAsignada()
        {
            KBpPerte server = Conectar();
            object dataOut;
            string error;
            server.AsignaEmpresa(new object[] { "EMP01" });

            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // The company set by AsignaEmpresa stays in the per-session instance and is echoed
            // ahead of the statement.
            Assert.Equal(new object[] { "EMP01", "SELECT 1" }, (object[])dataOut);

            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia vacia", error);
        }

        [Fact]
        public void SesionPerdida_ReconectaYVuelveAIniciarSesion()
        {
            KBpPerte server = Conectar();
            object ownerData = null;
            int errores;
            server.AS_ApplyUpdates("dspSesion", new byte[] { 9 }, -1, out errores, ref ownerData);

            Reabrir();
            int registros;
            object parametros = DBNull.Value;
            // A new host means a new session with no user, so this call only succeeds if the
            // client logs in again; the packet survives because Paquetes is static.
            Assert.Equal(new byte[] { 9 }, server.AS_GetRecords("dspSesion", -1, out registros, 0, "", ref parametros, ref ownerData));

            Reabrir();
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));

            Reabrir();
            // After a third reopen, the test expects the call to fail with the inactivity message
            // instead.
            COMException ex = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        void Reabrir()
        {
            host.Close();
            host = ServidorKBpPerte.Abrir(puerto);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // Dispose on a client that was never given a server must not throw.
            new KBpPerte().Dispose();

            KBpPerte server = Conectar();
            server.Dispose();
            COMException ex = Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "a" }));
            // Calls after Dispose are expected to fail with a message naming
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", ex.Message);
        }

        [Fact]
        public void SinLogin_ElServidorRechazaLaLlamada()
        {
            KBpPerte server = Crear();
            COMException ex = Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "a" }));
            Assert.Equal("Sesion no iniciada", ex.Message);
        }
    }
}
