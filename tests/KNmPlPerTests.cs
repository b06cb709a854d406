using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmPlPerBD.Tests
{
    /// <summary>
    /// Each test joins KNmPlPer as a COM client does: Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class KNmPlPerTests : IClassFixture<AppServerFixture>
    {
        private readonly AppServerFixture server;

        public KNmPlPerTests(AppServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Returns a client logged in as ana; the server echoes the user name back, which the
        /// second assertion checks. The caller owns the client and must dispose it.
        /// </summary>
        private KNmPlPer Connect()
        {
            KNmPlPer client = new KNmPlPer();
            client.Set_Appserver(server.Server, AppServerFixture.Service);
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            return client;
        }

        [Fact]
        public void LoginSucceedsAndAnEmptyPasswordReturnsTheServerError()
        {
            // A first client logs in and is disposed. A fresh client with an empty password then
            // gets code 1, with the server's own message as the error text.
            Connect().Dispose();
            using KNmPlPer client = new KNmPlPer();
            client.Set_Appserver(server.Server, AppServerFixture.Service);
            object dataOut;
            string error;
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("User and password are required", error);
        }

        [Fact]
        public void ProviderDataGoesThroughTheMidasCalls()
        {
            using KNmPlPer client = Connect();
            // All of these calls run in one session: two rows are applied, Count 1 returns only
            // the first row, and AS_GetParams reports the provider name together with its row
            // count of 2.
            Midas.IAppServer midas = client;
            object ownerData = "";
            object param = "";
            int count;
            midas.AS_ApplyUpdates("clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out count, ref ownerData);
            Assert.Equal(0, count);
            object records = midas.AS_GetRecords("clientes", 1, out count, 0, "", ref param, ref ownerData);
            Assert.Equal(1, count);
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, (object[])records);
            // The result is the comma-joined list of providers this session has touched, which
            // here is only clientes.
            Assert.Equal("clientes", midas.AS_GetProviderNames());
            Assert.Equal(new object[] { "clientes", 2 }, (object[])midas.AS_GetParams("clientes", ref ownerData));
            Assert.Equal(new object[] { "dato" }, (object[])midas.AS_DataRequest("clientes", new object[] { "dato" }));
            Assert.Equal(new object[] { 2, "Luis" }, (object[])midas.AS_RowRequest("clientes", new object[] { 2, "Luis" }, 0, ref ownerData));
            param = new object[] { 5 };
            midas.AS_Execute("clientes", "borrar", ref param, ref ownerData);
            // AS_Execute returns nothing, so the test checks the line the server printed, where
            // param's one-element array appears as {5}.
            Assert.True(server.Printed("AS_Execute(\"clientes\", \"borrar\", {5})"));
        }

        [Fact]
        public void OwnCallsReturnWhatTheServerComputed()
        {
            using KNmPlPer knmplper = Connect();
            IComServerClient client = knmplper;
            object dataOut;
            string error;
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, (object[])dataOut);
            // The server's clock is read between two local readings; this check relies on both
            // processes running on this machine.
            DateTime before = DateTime.Now;
            DateTime date = client.BuscarFechaServidor();
            Assert.InRange(date, before, DateTime.Now);
            client.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "/programas/NOM001.exe" }, (object[])dataOut);
            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            Assert.Equal("", error);
            client.ActualizarSalidas("SAL-7");
            client.AsignaEmpresa(new object[] { "EMP-7" });
            // The void calls are confirmed through the server's output; Printed waits because
            // those lines arrive asynchronously.
            Assert.True(server.Printed("ActualizarSalidas(\"SAL-7\")"));
            Assert.True(server.Printed("AsignaEmpresa({\"EMP-7\"})"));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmPlPer client = Connect();
            client.Dispose();
            object dataOut;
            // After Dispose the channel is closed, and the call fails with COMException.
            Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out dataOut));
        }

        [Fact]
        public void ArgumentsAreAdaptedForTheContract()
        {
            using KNmPlPer client = Connect();
            object ownerData = "";
            // DBNull for Params and null for CommandText arrive at the server as {""} and ""
            // respectively, and param comes back as "".
            object param = DBNull.Value;
            int count;
            client.AS_GetRecords("adapt1", -1, out count, 0, null, ref param, ref ownerData);
            Assert.Equal("", param);
            Assert.True(server.Printed("AS_GetRecords(\"adapt1\", -1, 0, \"\", {\"\"})"));
            // A scalar param is wrapped into a one-element array for the server, and param still
            // comes back as "".
            param = "x";
            client.AS_GetRecords("adapt2", -1, out count, 0, "c", ref param, ref ownerData);
            Assert.Equal("", param);
            Assert.True(server.Printed("AS_GetRecords(\"adapt2\", -1, 0, \"c\", {\"x\"})"));
            // The server's null result for AS_ApplyUpdates reaches the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("adapt1", new object[] { 1 }, 0, out count, ref ownerData));
            // DBNull data becomes a one-element array holding "" on the server, which echoes it
            // back. Generic treats DBNull the same way, so the count it returns is 1.
            Assert.Equal(new object[] { "" }, (object[])client.AS_DataRequest("adapt1", DBNull.Value));
            object dataOut;
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void AServerFaultReachesTheCallerAsCOMException()
        {
            using KNmPlPer client = new KNmPlPer();
            client.Set_Appserver(server.Server, AppServerFixture.Service);
            COMException error = Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { "a" }));
            Assert.Equal("GenerarRMT: the session has not logged in", error.Message);
        }

        [Fact]
        public void AfterARestartSomeCallsReconnectAndLogInAgain()
        {
            // Six sessions log in before the restart, so each channel is dead by the time its
            // first call runs.
            KNmPlPer getRecords = Connect(), applyUpdates = Connect(), dataRequest = Connect(), ejecutarSQL = Connect(), execute = Connect(), generic = Connect();
            server.Restart();
            object ownerData = "";
            object param = "";
            object dataOut;
            string error;
            int count;
            // An update or a statement is not sent again, as the server may have applied it; the
            // reconnect still logs in again, so the next call works.
            Assert.Throws<COMException>(() => applyUpdates.AS_ApplyUpdates("nuevo", new object[] { 1 }, 0, out count, ref ownerData));
            // The second attempt runs in the session opened by the reconnect and succeeds, and the
            // null result shows as DBNull.
            Assert.Equal(DBNull.Value, applyUpdates.AS_ApplyUpdates("nuevo", new object[] { 1 }, 0, out count, ref ownerData));
            // A read is sent again after reconnecting and finds the provider empty, since the new
            // server process holds no rows.
            getRecords.AS_GetRecords("nuevo", -1, out count, 0, "", ref param, ref ownerData);
            Assert.Equal(0, count);
            // AS_DataRequest is also sent again and returns its echoed data.
            Assert.Equal(new object[] { "d" }, (object[])dataRequest.AS_DataRequest("nuevo", new object[] { "d" }));
            Assert.Throws<COMException>(() => ejecutarSQL.EjecutarSQL(new object[] { "q" }, out dataOut, out error));
            Assert.Equal(1, ejecutarSQL.EjecutarSQL(new object[] { "q" }, out dataOut, out error));
            param = "";
            // Like AS_ApplyUpdates and EjecutarSQL, AS_Execute is not sent again after the
            // restart.
            Assert.Throws<COMException>(() => execute.AS_Execute("nuevo", "c", ref param, ref ownerData));
            // Generic fails without being sent again, and its message contains the text checked on
            // the next line.
            COMException lost = Assert.Throws<COMException>(() => generic.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", lost.Message);
            // These clients were not created with using, so they are disposed here.
            foreach (KNmPlPer client in new[] { getRecords, applyUpdates, dataRequest, ejecutarSQL, execute, generic })
                client.Dispose();
        }
    }
}
