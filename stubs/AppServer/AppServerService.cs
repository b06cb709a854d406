// Stand-in for the application server: answers each call from its input and the session's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmPlPerBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmPlPerWCF
    {
        private bool loggedIn;
        /// <summary>
        /// The rows applied to each provider in this session.
        /// </summary>
        private Dictionary<string, List<object>> providers = new Dictionary<string, List<object>>();

        /// <summary>
        /// Prints the call and refuses it until the session has logged in.
        /// </summary>
        private void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Text)) + ")");
            if (!loggedIn)
                throw new FaultException(operation + ": the session has not logged in");
        }

        private static string Text(object value)
        {
            object[] items = value as object[];
            if (items != null)
                return "{" + string.Join(", ", items.Select(Text)) + "}";
            if (value is string)
                return "\"" + value + "\"";
            return value == null ? "null" : value.ToString();
        }

        private List<object> Rows(string ProviderName)
        {
            List<object> rows;
            if (!providers.TryGetValue(ProviderName, out rows))
                providers[ProviderName] = rows = new List<object>();
            return rows;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string password = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            Console.WriteLine("ProgramLogin(" + Text(user) + ")");
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                pDataOUT = null;
                pStError = "User and password are required";
                return 1;
            }
            loggedIn = true;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            object[] rows = Delta as object[];
            Rows(ProviderName).AddRange(rows ?? new[] { Delta });
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            List<object> rows = Rows(ProviderName);
            object[] records = (Count < 0 ? rows : rows.Take(Count)).ToArray();
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            return new object[] { ProviderName, Rows(ProviderName).Count };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)("/programas/" + program + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        /// <summary>
        /// Runs no SQL: it hands the input back.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
