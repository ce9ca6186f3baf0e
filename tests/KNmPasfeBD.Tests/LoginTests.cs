using System;
using System.ServiceModel;
using BridgeServer;
using KNmPasfeBD;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmPasfeBD.Tests
{
    /// <summary>Hosts the stand-in service on a test port for each test, as a COM client's service.</summary>
    public class ServiceTest : IDisposable
    {
        protected const string Port = "18523";
        /// <summary>
        /// Runs for each test instance before the derived constructor, so Connect in CallTests'
        /// constructor finds a listening host. Every instance binds this one port, which works only
        /// because the assembly turns off parallel test runs.
        /// </summary>
        protected ServiceHost host = BridgeService.Start(Port, "ana=secreta");

        /// <summary>A KNmPasfe connected and logged in as a COM client does it.</summary>
        protected static KNmPasfe Connect()
        {
            KNmPasfe bridge = new KNmPasfe();
            bridge.Set_Appserver("localhost", Port);
            object dataOut;
            string error;
            // A refused login fails this assert, so a test never gets a bridge that is not logged
            // in.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
            return bridge;
        }

        public void Dispose()
        {
            // Abort closes the host at once, without waiting for open sessions, which frees the
            // port for the next test.
            host.Abort();
        }
    }

    public class LoginTests : ServiceTest
    {
        [Fact]
        public void ProgramLoginAcceptsAKnownPairAndRefusesAWrongPassword()
        {
            KNmPasfe bridge = new KNmPasfe();
            bridge.Set_Appserver("localhost", Port);
            object dataOut;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }
    }
}
