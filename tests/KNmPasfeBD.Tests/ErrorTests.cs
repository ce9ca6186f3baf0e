using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using BridgeServer;
using KactusDiscovery;
using KNmPasfeBD.ServiceReference;
using Xunit;

namespace KNmPasfeBD.Tests
{
    /// <summary>The error paths that the calls rest on: service faults and a dropped connection.</summary>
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

        /// <summary>
        /// Start(Port) adds no users, but Users is static, so ana can still log in on the new host.
        /// A restarted host's sessions start with no user, so the first AS_GetRecords can return
        /// the stored row only if the bridge reconnects and logs in again. After the second
        /// restart, Generic and AS_Execute are expected to fail instead.
        /// </summary>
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

        /// <summary>Does what the stand-in does, then drops the connection before the reply, as a lost reply does.</summary>
        public class ReplyLostService : BridgeService, IBridgeService
        {
            /// <summary>
            /// Static because the service is created per session, and the test counts calls across
            /// two sessions.
            /// </summary>
            public static int Calls;

            /// <summary>
            /// Listing IBridgeService again on this class makes these new methods the interface's
            /// implementations, so the host dispatches calls to them and not to the base methods.
            /// </summary>
            public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                Calls++;
                object res = base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // The update is stored before the channel is aborted, so the work is done but the
                // client never receives the reply.
                OperationContext.Current.Channel.Abort();
                return res;
            }

            public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
            {
                Calls++;
                int res = base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
                OperationContext.Current.Channel.Abort();
                return res;
            }
        }

        /// <summary>
        /// The replacement host is opened with new ServiceHost, without FaultReasonHandler, and
        /// relies on the users that Start registered earlier. Calls reaching 1 and then 2 shows
        /// that neither call was sent a second time after its reply was lost. The second call goes
        /// through a newly connected bridge.
        /// </summary>
        [Fact]
        public void UpdatesAndSQLAreNotSentAgainWhenTheReplyIsLost()
        {
            host.Abort();
            host = new ServiceHost(typeof(ReplyLostService));
            ServiceWrapper<IBridgeService>.AddKnownTypes(host.AddServiceEndpoint(typeof(IBridgeService), ServiceWrapper<IBridgeService>.CreateBinding(), "net.tcp://localhost:" + Port + "/KNmPasfeWCF"));
            host.Open();
            KNmPasfe bridge = Connect();
            int errors;
            object dataOut;
            string error;
            ReplyLostService.Calls = 0;
            Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("una_vez", new object[] { new object[] { 1 } }, 0, out errors, ref owner));
            Assert.Equal(1, ReplyLostService.Calls);
            bridge = Connect();
            Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "DELETE FROM una_vez" }, out dataOut, out error));
            Assert.Equal(2, ReplyLostService.Calls);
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
