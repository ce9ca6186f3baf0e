using System;
using System.Runtime.InteropServices;
using BridgeServer;
using Xunit;

namespace KNmPasfeBD.Tests
{
    /// <summary>One test for each call of KNmPasfe, driven as a COM client drives it.</summary>
    public class CallTests : ServiceTest
    {
        private readonly KNmPasfe bridge;
        /// <summary>
        /// OwnerData for the provider calls; the tests never look at what comes back in it.
        /// </summary>
        private object owner;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own session, which
        /// starts in company "" until AsignaEmpresa changes it.
        /// </summary>
        public CallTests()
        {
            bridge = Connect();
        }

        private void Store(string provider, params object[] rows)
        {
            int errors;
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates(provider, rows, 0, out errors, ref owner));
            Assert.Equal(0, errors);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GenericSendsAnArrayAndDBNullAsEmptyString()
        {
            object dataOut;
            Assert.Equal(2, bridge.Generic(new object[] { "a", 2 }, out dataOut));
            Assert.Equal(new object[] { "a", 2 }, (object[])dataOut);
            Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        /// <summary>
        /// Exits is static and never cleared, so the test looks for its own entry with Contains and
        /// does not compare the whole list.
        /// </summary>
        [Fact]
        public void ActualizarSalidasRecordsTheExit()
        {
            bridge.ActualizarSalidas("NM001");
            Assert.Contains("ana:NM001", BridgeService.Exits);
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesAPathAProgram()
        {
            object dataOut;
            bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "programas/NM001.exe", "programas/NM002.exe" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMTCountsTheItems()
        {
            Assert.Equal(3, bridge.GenerarRMT(new object[] { "r1", "r2", "r3" }));
        }

        /// <summary>
        /// Providers are kept per company, so after the switch to E2 only empresa2 is listed,
        /// although empresa1 was stored in E1. No other test uses E1 or E2, so no earlier data
        /// shows up.
        /// </summary>
        [Fact]
        public void AsignaEmpresaChoosesWhichProvidersTheCallsSee()
        {
            bridge.AsignaEmpresa(new object[] { "E1" });
            Store("empresa1", new object[] { 1 }, new object[] { 2 });
            bridge.AsignaEmpresa(new object[] { "E2" });
            Store("empresa2", new object[] { 1 }, new object[] { 2 });
            Assert.Equal("empresa2", bridge.AS_GetProviderNames());
        }

        [Fact]
        public void EjecutarSQLSelectsRowsAndRefusesOtherStatements()
        {
            Store("sql", new object[] { 1, "uno" }, new object[] { 2, "dos" });
            object dataOut;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT * FROM sql" }, out dataOut, out error));
            Assert.Equal(new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } }, (object[])dataOut);
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "UPDATE sql SET a = 1" }, out dataOut, out error));
            Assert.Equal("Sentencia no soportada: UPDATE sql SET a = 1", error);
        }

        [Fact]
        public void AS_GetRecordsReadsTheStoredRowsByParams()
        {
            Store("registros", new object[] { "a", 1 }, new object[] { "b", 2 }, new object[] { "a", 3 });
            int recsOut;
            object all = DBNull.Value, one = "b", many = new object[] { "a" };
            Assert.Equal(3, ((object[])bridge.AS_GetRecords("registros", -1, out recsOut, 0, null, ref all, ref owner)).Length);
            Assert.Equal(3, recsOut);
            Assert.Equal(new object[] { new object[] { "b", 2 } }, (object[])bridge.AS_GetRecords("registros", -1, out recsOut, 0, null, ref one, ref owner));
            Assert.Equal(new object[] { new object[] { "a", 1 } }, (object[])bridge.AS_GetRecords("registros", 1, out recsOut, 0, null, ref many, ref owner));
            Assert.Equal("", many);
        }

        /// <summary>
        /// No other test uses company E3, so its list holds only p1 and p2, joined with a comma.
        /// </summary>
        [Fact]
        public void AS_GetProviderNamesListsTheProviders()
        {
            bridge.AsignaEmpresa(new object[] { "E3" });
            Store("p1", new object[] { 1 }, new object[] { 2 });
            Store("p2", new object[] { 3 }, new object[] { 4 });
            Assert.Equal("p1,p2", bridge.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParamsGivesTheRowCount()
        {
            Store("params", new object[] { 1 }, new object[] { 2 });
            Assert.Equal(2, bridge.AS_GetParams("params", ref owner));
        }

        [Fact]
        public void AS_RowRequestFindsARowByItsFirstValue()
        {
            Store("fila", new object[] { 7, "siete" }, new object[] { 8, "ocho" });
            Assert.Equal(new object[] { 8, "ocho" }, (object[])bridge.AS_RowRequest("fila", 8, 0, ref owner));
            Assert.Null(bridge.AS_RowRequest("fila", 9, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequestSendsAnArrayAndDBNull()
        {
            Assert.Equal(new object[] { "x", 1 }, (object[])bridge.AS_DataRequest("datos", new object[] { "x", 1 }));
            Assert.Equal(new object[] { "" }, (object[])bridge.AS_DataRequest("datos", DBNull.Value));
        }

        /// <summary>
        /// DELETE FROM empties the provider and puts the removed count, 2, into Params, after which
        /// AS_GetParams counts 0 rows.
        /// </summary>
        [Fact]
        public void AS_ExecuteGivesTheDeletedCountBackInParams()
        {
            Store("borrar", new object[] { 1 }, new object[] { 2 });
            object parameters = null;
            bridge.AS_Execute("borrar", "DELETE FROM borrar", ref parameters, ref owner);
            Assert.Equal(2, parameters);
            Assert.Equal(0, bridge.AS_GetParams("borrar", ref owner));
        }

        /// <summary>
        /// After Dispose, any further call is expected to fail with a COMException.
        /// </summary>
        [Fact]
        public void DisposeClosesTheConnection()
        {
            bridge.Dispose();
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }
    }
}
