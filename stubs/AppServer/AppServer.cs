// Stand-in for the Kactus WCF application server: serves the contract IKNmRdevlWCF on this machine,
// keeps everything in memory and answers from what the client sent.
using KNmRdevlBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRdevlWCF : IKNmRdevlWCF
    {
        // provider name to data packet, and to the last command executed, for all sessions
        private static readonly Dictionary<String, byte[]> Paquetes = new Dictionary<String, byte[]>();
        private static readonly Dictionary<String, object> Comandos = new Dictionary<String, object>();
        private bool logueado;
        private String codProg;
        private object[] empresa;

        public static ServiceHost Iniciar(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmRdevlWCF));
            host.AddServiceEndpoint(typeof(IKNmRdevlWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + port + "/IKNmRdevlWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        private void VerificarSesion()
        {
            if (!logueado)
            {
                throw new FaultException("La sesión no ha iniciado sesión (ProgramLogin)");
            }
        }

        private static byte[] Paquete(String ProviderName)
        {
            lock (Paquetes)
            {
                byte[] paquete;
                return Paquetes.TryGetValue(ProviderName, out paquete) ? paquete : null;
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            VerificarSesion();
            lock (Paquetes)
            {
                Paquetes[ProviderName] = (byte[])Delta;
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            VerificarSesion();
            byte[] paquete = Paquete(ProviderName);
            RecsOut = paquete == null ? 0 : 1;
            return paquete;
        }

        public object AS_DataRequest(String ProviderName, object[] Data)
        {
            VerificarSesion();
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            VerificarSesion();
            lock (Paquetes)
            {
                return String.Join(",", Paquetes.Keys);
            }
        }

        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            VerificarSesion();
            lock (Paquetes)
            {
                object comando;
                return Comandos.TryGetValue(ProviderName, out comando) ? comando : null;
            }
        }

        public object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            VerificarSesion();
            return Paquete(ProviderName);
        }

        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            VerificarSesion();
            if (String.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("AS_Execute sin texto de comando para " + ProviderName);
            }
            lock (Paquetes)
            {
                Comandos[ProviderName] = CommandText;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            String usuario = pDataIN == null || pDataIN.Length == 0 ? null : pDataIN[0] as String;
            pDataOUT = null;
            pStError = "";
            if (String.IsNullOrEmpty(usuario))
            {
                pStError = "Falta el usuario";
                return 1;
            }
            pDataOUT = new object[] { usuario };
            logueado = true;
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            VerificarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            VerificarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            VerificarSesion();
            codProg = pStCodProg;
            Console.WriteLine("Salida del programa " + codProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object[] pDataOUT)
        {
            VerificarSesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                pDataOUT[i] = "Programas/" + pStTipUsua + "/" + pStCodUsua + "/" + pArrPrograma[i];
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            VerificarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            VerificarSesion();
            empresa = pDataIN;
            Console.WriteLine("Empresa asignada: " + String.Join(",", empresa));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            VerificarSesion();
            String sentencia = pDataIN == null || pDataIN.Length == 0 ? null : pDataIN[0] as String;
            pDataOUT = null;
            pStError = "";
            if (String.IsNullOrEmpty(sentencia))
            {
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = new object[] { sentencia };
            return 0;
        }
    }
}
