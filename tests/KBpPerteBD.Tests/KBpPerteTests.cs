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
        ServiceHost host;

        public KBpPerteTests()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServidorKBpPerte.Abrir(puerto);
        }

        public void Dispose()
        {
            host.Abort();
        }

        KBpPerte Conectar(string usuario = "usuario")
        {
            KBpPerte server = new KBpPerte();
            server.Set_Appserver("localhost", puerto.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { usuario, "clave" }, out dataOut, out error));
            return server;
        }

        [Fact]
        public void ProgramLogin_DevuelveCeroOUnoConElError()
        {
            KBpPerte server = new KBpPerte();
            server.Set_Appserver("localhost", puerto.ToString());
            object dataOut;
            string error;

            Assert.Equal(1, server.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario o clave no validos", error);

            Assert.Equal(0, server.ProgramLogin(new object[] { "usuario", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "usuario" }, (object[])dataOut);
        }
    }
}
