/*
 * Declares the COM-facing contract, under a fixed interface Guid, that KBpPerte implements. It
 * covers endpoint setup, login, a generic call, the server date and several program, company and
 * SQL operations. Weakly typed Object parameters let COM clients pass variants.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpPerteBD
{
    /// <summary>
    /// The Guid fixes the interface identity that COM clients bind to, so it must stay stable while
    /// callers compiled against it exist.
    /// </summary>
    [ComVisible(true)]
    [Guid("355E5D5C-04AC-48FF-BD9C-5007A26241FA")]
    public interface IKBpPerte
    {

        #region Propiedades
        /// <summary>
        /// Hace las iniciliazaciones necesarias para consumir el servicio wcf
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        #endregion

        #region Logeo

        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);

        #endregion

        #region Generico

        Int32 Generic(object pDataIN, out object pDataOUT);

        #endregion

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(String pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);

        Int32 GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
