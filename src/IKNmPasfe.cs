/*
 * Declares the COM-visible contract that unmanaged clients call to pick an appserver, log in, make
 * generic and business calls and read the server date. Object parameters are marshaled as VARIANTs
 * and strings as BSTRs; KNmPasfe implements it.
 */
using System;

using System.Runtime.InteropServices;

namespace KNmPasfeBD
{
    /// <summary>
    /// This fixed GUID is the interface identity that registered COM clients bind to, so changing
    /// it breaks them.
    /// </summary>
    [Guid("34AA11DF-6440-48F4-A011-F6D7F3766C5E"),
    ComVisible(true)]
    public interface IKNmPasfe
    {
        /// <summary>
        /// Call this first: it builds the channel that every other member needs to reach the
        /// server.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(
            [MarshalAs(UnmanagedType.Struct)] object p_data_in
            , [MarshalAs(UnmanagedType.Struct)] out object p_data_out
            , [MarshalAs(UnmanagedType.BStr)] out string p_txtError);

        int Generic(
            [MarshalAs(UnmanagedType.Struct)] object pDataIN,
            [MarshalAs(UnmanagedType.Struct)] out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas([MarshalAs(UnmanagedType.BStr)]   string pStCodProg);

        void BuscarPathProgramaArreglo(
            [MarshalAs(UnmanagedType.Struct)] object pArrPrograma
            , [MarshalAs(UnmanagedType.BStr)] string pStParams
            , [MarshalAs(UnmanagedType.BStr)] string pStTipUsua
            , [MarshalAs(UnmanagedType.BStr)] string pStCodUsua
            , [MarshalAs(UnmanagedType.Struct)] out object pDataOUT);

        int GenerarRMT(
            [MarshalAs(UnmanagedType.Struct)] object pDataIN);

        void AsignaEmpresa([MarshalAs(UnmanagedType.Struct)] object pDataIN);

        int EjecutarSQL(
          [MarshalAs(UnmanagedType.Struct)] object pDataIN
          , [MarshalAs(UnmanagedType.Struct)] out object pDataOUT
          , [MarshalAs(UnmanagedType.BStr)] out string pStError);
    }
}
