/*
 * Declares the COM-visible contract for the calls that are not data-provider calls: choosing the
 * service endpoint, logging in, generic requests, server date, program paths, company assignment
 * and SQL execution. KNmRdfna implements it by forwarding each call to a WCF channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRdfnaBD
{
    [ComVisible(true)]
    [Guid("9F3B0B5B-EC4B-47F5-B8C6-5BB259E207D2")]
    public interface IDataGateway
    {
        // Metodos Publicos
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
