using System;
using KNmRtgenBD;

namespace Cliente
{
    /// <summary>
    /// Ejemplo de cliente de KNmRtgen, como lo usa el programa de escritorio
    /// </summary>
    public class Programa
    {
        /// <summary>
        /// Argumentos: direccion base del appserver, servicio, usuario, clave y consulta sql
        /// </summary>
        public static int Main(string[] args)
        {
            // Disposing closes the channel, and later calls throw COMException.
            using (KNmRtgen vKNmRtgen = new KNmRtgen())
            {
                object vDataOut;
                string vStError;
                vKNmRtgen.Set_Appserver(args[0], args[1]);
                // Only 1 means the server rejected the login, with its message in vStError.
                if (vKNmRtgen.ProgramLogin(new object[] { args[2], args[3] }, out vDataOut, out vStError) == 1)
                {
                    Console.WriteLine(vStError);
                    return 1;
                }
                Console.WriteLine("Fecha del servidor: " + vKNmRtgen.BuscarFechaServidor());
                vKNmRtgen.Generic(new object[] { args[4] }, out vDataOut);
                // Each element of vDataOut is one row, itself an object[] of column values.
                foreach (object[] vFila in (object[])vDataOut)
                {
                    Console.WriteLine(string.Join(" | ", vFila));
                }
            }
            return 0;
        }
    }
}
