using System;
using System.Runtime.InteropServices;
using BridgeServer;
using Xunit;

namespace KNmPasfeBD.Tests
{
    /// <summary>The error paths that the jobs rest on: service faults and a dropped connection.</summary>
    public class ErrorTests : ServiceTest
    {
        private object owner;

        [Fact]
        public void AServiceFaultBecomesACOMExceptionWithItsReason()
        {
            KNmPasfe bridge = Connect();
            int recsOut;
            object parameters = DBNull.Value;
            COMException e = Assert.Throws<COMException>(() => bridge.AS_GetRecords("nada", -1, out recsOut, 0, "", ref parameters, ref owner));
            Assert.Equal("Proveedor desconocido: nada", e.Message);
        }

        [Fact]
        public void ADroppedConnectionIsRetriedOnlyWhereTheCodeSays()
        {
            KNmPasfe bridge = Connect();
            int errors, recsOut;
            bridge.AS_ApplyUpdates("reconexion", new object[] { new object[] { 1 } }, 0, out errors, ref owner);
            host.Abort();
            host = BridgeService.Start(Port);
            object parameters = DBNull.Value;
            Assert.Equal(new object[] { new object[] { 1 } }, (object[])bridge.AS_GetRecords("reconexion", -1, out recsOut, 0, "", ref parameters, ref owner));

            host.Abort();
            host = BridgeService.Start(Port);
            object dataOut;
            COMException e = Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out dataOut));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
            Assert.Throws<COMException>(() => bridge.AS_Execute("reconexion", "DELETE FROM reconexion", ref parameters, ref owner));
        }

        [Fact]
        public void ProgramLoginReportsAServiceThatHasGone()
        {
            KNmPasfe bridge = new KNmPasfe();
            bridge.Set_Appserver("localhost", Port);
            // Mono's listener crashes the process when it is aborted while it accepts the new connection.
            bridge.BuscarFechaServidor();
            host.Abort();
            object dataOut;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }
    }
}
