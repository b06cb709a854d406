/*
 * COM contract for the login, generic-call, SQL and program-path operations that KNmPlPer forwards
 * over WCF alongside the Midas provider calls.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPlPerBD
{
	/// <summary>
	/// The Guid is the interface's COM IID; changing it or reordering members breaks clients built
	/// against the old layout.
	/// </summary>
	[ComVisible(true)]
	[Guid("28B603E3-B848-4493-B607-06BB03C8FD6E")]
	public interface IComServerClient
	{
		void Set_Appserver(string valueA, string valueB);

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
