// Does the Delphi Kactus client's part: creates KNmRdevl and calls it as a COM client does.
// Arguments: host, port, user, text.
using KNmRdevlBD;
using System;
using System.Text;

namespace Example
{
    public class Example
    {
        public static void Main(string[] args)
        {
            KNmRdevl servidor = new KNmRdevl();
            // Both interfaces refer to the one servidor object, so the login made through kactus
            // also stands for the Midas calls below.
            IAppServerGateway kactus = servidor;
            Midas.IAppServer midas = servidor;
            try
            {
                kactus.Set_Appserver(args[0], args[1]);
                object datosLogin;
                string error;
                // The user is the only element of the login array. Any result other than 0 is a
                // failure, and the early return still passes through the finally block, which
                // disposes servidor.
                int resultado = kactus.ProgramLogin(new object[] { args[2] }, out datosLogin, out error);
                Console.WriteLine("ProgramLogin: " + resultado);
                if (resultado != 0)
                {
                    Console.WriteLine(error);
                    return;
                }

                object ownerData = null;
                int errores;
                // Stores the UTF-8 bytes of the text as the packet of provider Texto.
                // AS_GetRecords then asks for that packet with Count -1 and DBNull params, and the
                // cast to byte[] assumes a packet came back.
                midas.AS_ApplyUpdates("Texto", Encoding.UTF8.GetBytes(args[3]), 0, out errores, ref ownerData);
                object parametros = DBNull.Value;
                int registros;
                object paquete = midas.AS_GetRecords("Texto", -1, out registros, 0, null, ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])paquete));
                Console.WriteLine("AS_GetProviderNames: " + midas.AS_GetProviderNames());
                Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());
            }
            finally
            {
                servidor.Dispose();
            }
        }
    }
}
