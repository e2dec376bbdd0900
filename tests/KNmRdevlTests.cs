using AppServer;
using KNmRdevlBD;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace Tests
{
    // Drives KNmRdevl as the Delphi client does, against the stand-in application server hosted in this process.
    public class KNmRdevlTests : IDisposable
    {
        /// <summary>
        /// Kept so that ReiniciarServidor can reopen the host on the same port the client already
        /// points at.
        /// </summary>
        private readonly int puerto;
        private ServiceHost host;
        private readonly KNmRdevl servidor = new KNmRdevl();

        public KNmRdevlTests()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped before the host opens,
            // so the host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KNmRdevlWCF.Iniciar(puerto);
            servidor.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            servidor.Dispose();
            // Abort closes the host without waiting for open sessions. It also does nothing
            // harmful when a test has already closed the host.
            host.Abort();
        }

        private void Login(string usuario)
        {
            object datosLogin;
            string error;
            Assert.Equal(0, servidor.ProgramLogin(new object[] { usuario }, out datosLogin, out error));
        }

        /// <summary>
        /// Closing the host ends the client's session and its login, while Paquetes and Comandos
        /// survive because they are static.
        /// </summary>
        private void ReiniciarServidor()
        {
            host.Close();
            host = KNmRdevlWCF.Iniciar(puerto);
        }

        [Fact]
        public void ProgramLogin_DevuelveLosDatosDelServidor_OElError()
        {
            object datosLogin;
            string error;
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ana" }, out datosLogin, out error));
            Assert.Equal(new object[] { "ana" }, datosLogin);

            Assert.Equal(1, servidor.ProgramLogin(new object[] { "" }, out datosLogin, out error));
            Assert.Equal("Falta el usuario", error);

            // With no server listening, the test expects a result of 1 and a non-empty error
            // rather than an exception.
            host.Close();
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "ana" }, out datosLogin, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void DatosMidas_PasanPorElServidor()
        {
            Midas.IAppServer midas = servidor;
            Login("ana");
            byte[] paquete = { 1, 2, 3 };
            object ownerData = null;
            int errores;
            // The stub returns null, and the client is expected to hand it on as DBNull.Value.
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("Midas", paquete, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);

            object parametros = DBNull.Value;
            int registros;
            Assert.Equal(paquete, midas.AS_GetRecords("Midas", -1, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal(1, registros);
            // DBNull.Value passed as params is expected to come back as an empty string.
            Assert.Equal("", parametros);

            Assert.Contains("Midas", ((string)midas.AS_GetProviderNames()).Split(','));
            Assert.Equal(paquete, midas.AS_RowRequest("Midas", 0, 0, ref ownerData));
            // The stub returns Data.Length, so a lone DBNull.Value must reach it as a one-element
            // array. The two-element array gives 2.
            Assert.Equal(1, midas.AS_DataRequest("Midas", DBNull.Value));
            Assert.Equal(2, midas.AS_DataRequest("Midas", new object[] { "a", "b" }));

            object parametrosExec = "";
            // AS_Execute records the command under the provider, and AS_GetParams reads it back.
            midas.AS_Execute("Midas", "UPDATE T SET C = 1", ref parametrosExec, ref ownerData);
            Assert.Equal("UPDATE T SET C = 1", midas.AS_GetParams("Midas", ref ownerData));
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            Midas.IAppServer midas = servidor;
            Login("ana");
            object parametros = "";
            object ownerData = null;
            // An empty command makes the stub throw a FaultException, whose text must survive
            // inside the COMException message.
            COMException ex = Assert.Throws<COMException>(() => midas.AS_Execute("Midas", "", ref parametros, ref ownerData));
            Assert.Contains("AS_Execute sin texto de comando para Midas", ex.Message);
        }

        [Fact]
        public void LlamadasKactus_PasanPorElServidor()
        {
            Login("ana");
            object datos;
            Assert.Equal(2, servidor.Generic(new object[] { "x", 7 }, out datos));
            Assert.Equal(new object[] { "x", 7 }, datos);
            // The stub echoes pDataIN, so DBNull.Value is expected to travel as the array { "" }.
            Assert.Equal(1, servidor.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);

            // The server sets the time, so the window allows one minute either way.
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            servidor.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "", "A", "ana", out datos);
            Assert.Equal(new object[] { "Programas/A/ana/NM01", "Programas/A/ana/NM02" }, datos);

            Assert.Equal(3, servidor.GenerarRMT(new object[] { 1, 2, 3 }));
            servidor.AsignaEmpresa(new object[] { "01" });
            servidor.ActualizarSalidas("NM01");

            string error;
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1" }, datos);
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }

        [Fact]
        public void SesionPerdida_SeReconectaYVuelveAIngresar()
        {
            Midas.IAppServer midas = servidor;
            Login("ana");
            byte[] paquete = { 4, 5 };
            object ownerData = null;
            int errores;
            midas.AS_ApplyUpdates("Reconexion", paquete, 0, out errores, ref ownerData);

            // After the restart the old session is gone. The call is expected to succeed anyway,
            // because the client reconnects and logs in again, and the packet is still in the
            // static dictionary.
            ReiniciarServidor();
            object parametros = DBNull.Value;
            int registros;
            Assert.Equal(paquete, midas.AS_GetRecords("Reconexion", -1, out registros, 0, null, ref parametros, ref ownerData));

            // A second restart checks the same recovery for a Kactus call rather than a Midas one.
            ReiniciarServidor();
            object datos;
            string error;
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT 2" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 2" }, datos);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login("ana");
            servidor.Dispose();
            // Once disposed, the client is expected to fail with COMException instead of reopening
            // the channel.
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
        }
    }
}
