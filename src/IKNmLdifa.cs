/*
 * The COM contract that KNmLdifa implements. It covers choosing the server and service, a program
 * login, generic data calls, reading the server date, and running SQL. Arguments are object, out
 * and string values that COM callers can pass.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmLdifaBD
{
    [ComVisible(true)]
    [GuidAttribute("2F4F150B-ADEE-4131-8684-2A1921173780")]
    public interface IKNmLdifa
    {
        /// <summary>
        /// In KNmLdifa this builds the channel, so it must run before any other member.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStServicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
