/*
 * Drives KNmPlPer from the command line: it points the object at an application server, logs in,
 * then makes the seven Midas.IAppServer calls and a set of IComServerClient calls once each,
 * printing every result. Login must come first. A nonzero login code prints the server's error and
 * exits with 1; otherwise the object is disposed and the program exits with 0.
 */
using System;
using KNmPlPerBD;

namespace Example
{
    /// <summary>
    /// Does the COM client's part: creates KNmPlPer and calls each member once.
    /// Arguments: server (host:port), service, user, password.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            KNmPlPer server = new KNmPlPer();
            IComServerClient client = server;
            Midas.IAppServer midas = server;
            // The four arguments are read without checks, so running with fewer than four throws
            // IndexOutOfRangeException here or at ProgramLogin.
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // The other calls depend on this login, so a nonzero code stops the run before any of
            // them is made.
            int code = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            if (code != 0)
            {
                Console.WriteLine("ProgramLogin: " + code + " " + error);
                return 1;
            }
            Console.WriteLine("ProgramLogin: " + Text(dataOut));

            // ownerData and param are passed by ref, so each later call receives whatever value
            // the previous call left in them.
            object ownerData = "";
            object param = "";
            int count;
            Console.WriteLine("AS_ApplyUpdates: " + Text(midas.AS_ApplyUpdates("clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out count, ref ownerData)) + ", errors " + count);
            Console.WriteLine("AS_GetRecords: " + Text(midas.AS_GetRecords("clientes", -1, out count, 0, null, ref param, ref ownerData)) + ", records " + count);
            Console.WriteLine("AS_GetProviderNames: " + Text(midas.AS_GetProviderNames()));
            Console.WriteLine("AS_GetParams: " + Text(midas.AS_GetParams("clientes", ref ownerData)));
            Console.WriteLine("AS_DataRequest: " + Text(midas.AS_DataRequest("clientes", new object[] { "dato" })));
            Console.WriteLine("AS_RowRequest: " + Text(midas.AS_RowRequest("clientes", new object[] { 1, "Ana" }, 0, ref ownerData)));
            // param is replaced by a one-element array before AS_Execute, so it carries the
            // statement's argument 5.
            param = new object[] { 5 };
            midas.AS_Execute("clientes", "DELETE FROM clientes WHERE id = :id", ref param, ref ownerData);
            Console.WriteLine("AS_Execute: done");

            Console.WriteLine("Generic: " + client.Generic(new object[] { "a", "b" }, out dataOut) + " " + Text(dataOut));
            Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
            client.ActualizarSalidas("NOM001");
            Console.WriteLine("ActualizarSalidas: done");
            client.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "U", args[2], out dataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Text(dataOut));
            Console.WriteLine("GenerarRMT: " + client.GenerarRMT(new object[] { "2026", "12" }));
            client.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("AsignaEmpresa: done");
            Console.WriteLine("EjecutarSQL: " + client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error) + " " + Text(dataOut) + " '" + error + "'");
            server.Dispose();
            return 0;
        }

        /// <summary>
        /// Formats a result for printing. Arrays are printed recursively inside braces and null
        /// prints as the word null, so an array holding new object[] { 1, "Ana" } prints as {{1,
        /// Ana}}.
        /// </summary>
        static string Text(object value)
        {
            object[] items = value as object[];
            if (items != null)
                return "{" + string.Join(", ", Array.ConvertAll(items, Text)) + "}";
            return value == null ? "null" : value.ToString();
        }
    }
}
