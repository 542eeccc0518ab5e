/*
 * Connects to an application server at the host:port and service given on the command line, then
 * logs in with the user and password. If the login gives an error, it prints the error and stops.
 * Otherwise it prints the login's code and data, stores two records in the "Empleados" provider,
 * reads up to two back, and prints them with the server's date.
 */
using System;
using System.Text;
using KNmLdifaBD;

namespace Example
{
    /// <summary>
    /// Does a COM client's part: Example host:port service user password.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // No COM registry here: the client's CreateObject("KNmLdifaBD.KNmLdifa") becomes new.
            using (var cliente = new KNmLdifa())
            {
                cliente.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // User and password travel as one object array, and a non-empty error means the
                // login failed, so datos is printed only when the login succeeded.
                int login = cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                if (!string.IsNullOrEmpty(error))
                {
                    Console.WriteLine(error);
                    return;
                }
                Console.WriteLine("ProgramLogin: " + login + " " + string.Join(" ", (object[])datos));

                int errores, registros;
                object owner = "";
                object parametros = DBNull.Value;
                cliente.AS_ApplyUpdates("Empleados", Encoding.UTF8.GetBytes("1001;Ana Gómez\n1002;Luis Pérez"), -1, out errores, ref owner);
                Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
                // Count 2 limits the answer to two records, and the result is cast to byte[], the
                // packet form the records come back in here.
                var paquete = (byte[])cliente.AS_GetRecords("Empleados", 2, out registros, 0, null, ref parametros, ref owner);
                Console.WriteLine("AS_GetRecords: " + registros + " registros");
                Console.WriteLine(Encoding.UTF8.GetString(paquete));
                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
            }
        }
    }
}
