using System;
using System.Runtime.InteropServices;


namespace KNmRtgenBD
{
    /// <summary>
    /// Interfaz para la exposicion de metodos Ms-Com
    /// </summary>
    [ComVisible(true), GuidAttribute("BC9159CE-DCCC-49EE-9110-39A08F2B5B0C")]
    public interface IKNmRtgen
    {

        /// <summary>
        /// Metodo para colocar el path del appserver dinamico
        /// </summary>
        /// <param name="valueA"></param>
        /// <param name="valueB"></param>
        void Set_Appserver(string valueA, string valueB);


        /// <summary>
        /// Metodo para obtener el login al programa
        /// </summary>
        /// <param name="p_data_in"></param>
        /// <param name="p_data_out"></param>
        /// <param name="p_txtError"></param>
        /// <returns></returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

                                                                       
        /// <summary>
        /// Metodo dinamico para la ejecucion de consultas sql
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <returns></returns>
        Int32 Generic(object pDataIN, out object pDataOUT);


        /// <summary>
        /// Metodo para obtener la fecha del servidor
        /// </summary>
        /// <returns></returns>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Metodo para actualizar el pdb de salidas
        /// </summary>
        /// <param name="pStCodProg"></param>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Metodo para obtener el path del programa
        /// </summary>
        /// <param name="pArrPrograma"></param>
        /// <param name="pStParams"></param>
        /// <param name="pStTipUsua"></param>
        /// <param name="pStCodUsua"></param>
        /// <param name="pDataOUT"></param>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);


        /// <summary>
        /// Metodo para generar el archivo rtmod
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <returns></returns>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Metodo para asignar la empresa
        /// </summary>
        /// <param name="pDataIN"></param>
        void AsignaEmpresa(object pDataIN);


        /// <summary>
        /// Para ejecutar un sql por medio del pdb
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <param name="pStError"></param>
        /// <returns></returns>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
