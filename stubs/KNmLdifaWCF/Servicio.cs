// Stand-in for the application server, which is not to be had: plain answers made from each call's
// input and from what earlier calls stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmLdifaBD.ServiceReference;

namespace KNmLdifaWCF
{
    /// <summary>
    /// One instance a session, which keeps the session's user. A provider is a named list of records
    /// kept while the server runs; a data packet is UTF-8 text, one record a line.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmLdifaWCF
    {
        private static Dictionary<string, List<string>> proveedores = new Dictionary<string, List<string>>();
        private string usuario;

        private static string Texto(object valor)
        {
            if (valor is byte[]) { return Encoding.UTF8.GetString((byte[])valor); }
            if (valor is object[]) { return "{" + string.Join(", ", ((object[])valor).Select(Texto)) + "}"; }
            return valor == null ? "null" : valor.ToString();
        }

        /// <summary>
        /// Prints the call with its arguments and refuses it until the session has logged in.
        /// </summary>
        private void Registrar(string llamada, params object[] argumentos)
        {
            Console.WriteLine(llamada + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (usuario == null) { throw new FaultException("Sesión no iniciada"); }
        }

        private static List<string> Proveedor(string nombre)
        {
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(nombre)) { throw new FaultException("Proveedor desconocido: " + nombre); }
                return proveedores[nombre];
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Texto(pDataIN) + ")");
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave inválidos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pStError = "";
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName)) { proveedores[ProviderName] = new List<string>(); }
                proveedores[ProviderName].AddRange(Texto(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            List<string> registros;
            lock (proveedores) { registros = Proveedor(ProviderName).Take(Count == -1 ? int.MaxValue : Count).ToList(); }
            RecsOut = registros.Count;
            return Encoding.UTF8.GetBytes(string.Join("\n", registros));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            Proveedor(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (proveedores) { return string.Join("\n", proveedores.Keys); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName, OwnerData);
            lock (proveedores) { return Proveedor(ProviderName).Count; }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            Proveedor(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Proveedor(ProviderName);
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(codigo => (object)Path.Combine(Environment.CurrentDirectory, codigo + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN);
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pStError = "";
            pDataOUT = new object[] { pDataIN[0], usuario };
            return 0;
        }
    }
}
