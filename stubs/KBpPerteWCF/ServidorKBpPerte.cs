// Stand-in del servidor de aplicaciones de Kactus (el back end WCF sobre su propia base de datos,
// que no se puede tener aquí): atiende IKBpPerteWCF por net.tcp con respuestas calculadas de la
// entrada de cada llamada o de lo que guardaron las anteriores. No es el servidor real.

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using KBpPerteBD.ServiceReference;

namespace KBpPerteWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKBpPerte : IKBpPerteWCF
    {
        // Datos de todo el servidor: paquetes y parametros de cada proveedor, salidas registradas
        static readonly Dictionary<string, object> Paquetes = new Dictionary<string, object>();
        static readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();
        public static readonly List<string> Salidas = new List<string>();

        // Datos de la sesion
        string usuario;
        string empresa;

        /// <summary>
        /// Abre el servidor en net.tcp://localhost:{puerto}/IKBpPerteWCF
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKBpPerte));
            host.AddServiceEndpoint(typeof(IKBpPerteWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + puerto + "/" + typeof(IKBpPerteWCF).Name);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            ServiceHost host = Abrir(puerto);
            Console.WriteLine("Servidor escuchando en " + host.Description.Endpoints[0].Address + " (Enter para terminar)");
            Console.ReadLine();
            host.Close();
        }

        void ValidarSesion()
        {
            if (usuario == null)
            {
                throw new FaultException("Sesion no iniciada");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            lock (Paquetes) Paquetes[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object paquete;
            lock (Paquetes)
            {
                if (!Paquetes.TryGetValue(ProviderName, out paquete))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
            }
            RecsOut = 1;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (Paquetes) return string.Join(",", Paquetes.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            object parametros;
            lock (Parametros) Parametros.TryGetValue(ProviderName, out parametros);
            return parametros;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            lock (Parametros) Parametros[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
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
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("Programa no valido");
            }
            lock (Salidas) Salidas.Add(usuario + ":" + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            string sentencia = Convert.ToString(pDataIN[0]);
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacia";
                return 1;
            }
            pDataOUT = new object[] { empresa, sentencia };
            pStError = "";
            return 0;
        }
    }
}
