// Stand-in for the back-end WCF service, a server that can't be had here. It does what each operation
// of IBridgeService names on data kept in memory: users given at start, and providers (named tables
// of rows, each row an object[]) kept apart for each company.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text.RegularExpressions;
using KactusDiscovery;
using KNmPasfeBD.ServiceReference;

namespace BridgeServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class BridgeService : IBridgeService
    {
        private static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        private static readonly Dictionary<string, Dictionary<string, List<object[]>>> Companies = new Dictionary<string, Dictionary<string, List<object[]>>>();

        /// <summary>Each program exit recorded by ActualizarSalidas, as "user:code".</summary>
        public static readonly List<string> Exits = new List<string>();

        private string user;
        private string company = "";

        public static void Main(string[] args)
        {
            ServiceHost host = Start(args.Length > 0 ? args[0] : "8523", args.Skip(1).ToArray());
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address.Uri);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>Hosts the service on net.tcp://localhost:{port}/KNmPasfeWCF for the users given as "user=password".</summary>
        public static ServiceHost Start(string port, params string[] users)
        {
            lock (Users)
                foreach (string pair in users)
                    Users[pair.Split('=')[0]] = pair.Substring(pair.IndexOf('=') + 1);
            ServiceHost host = new ServiceHost(typeof(BridgeService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IBridgeService), ServiceWrapper<IBridgeService>.CreateBinding(), "net.tcp://localhost:" + port + "/KNmPasfeWCF");
            ServiceWrapper<IBridgeService>.AddKnownTypes(endpoint);
            host.Description.Behaviors.Add(new FaultReasonHandler());
            host.Open();
            return host;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string password;
            lock (Users)
                if (pDataIN.Length == 2 && Users.TryGetValue(pDataIN[0] as string ?? "", out password) && password.Equals(pDataIN[1]))
                {
                    user = (string)pDataIN[0];
                    pDataOUT = new object[] { user };
                    pStError = "";
                    return 0;
                }
            pDataOUT = new object[0];
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            lock (Exits) Exits.Add(user + ":" + pStCodProg);
            Console.WriteLine(user + " left " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(code => (object)("programas/" + code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            try
            {
                object result = Execute((string)pDataIN[0]);
                pDataOUT = result as object[] ?? new object[] { result };
                pStError = "";
                return 0;
            }
            catch (FaultException f)
            {
                pDataOUT = new object[0];
                pStError = f.Message;
                return 1;
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            ErrorCount = 0;
            lock (Companies)
            {
                Dictionary<string, List<object[]>> providers = Providers();
                if (!providers.ContainsKey(ProviderName)) providers[ProviderName] = new List<object[]>();
                foreach (object item in (object[])Delta)
                    if (item is object[]) providers[ProviderName].Add((object[])item);
                    else ErrorCount++;
            }
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object key = Params[0];
            IEnumerable<object[]> rows = Rows(ProviderName).Where(row => "".Equals(key) || Equals(row[0], key));
            object[] records = (Count == -1 ? rows : rows.Take(Count)).ToArray<object>();
            RecsOut = records.Length;
            return records;
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            lock (Companies) return string.Join(",", Providers().Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Rows(ProviderName).Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Rows(ProviderName).FirstOrDefault(row => Equals(row[0], Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            Params = Execute(CommandText);
        }

        /// <summary>SELECT * FROM provider gives its rows; DELETE FROM provider empties it and gives how many rows went.</summary>
        private object Execute(string sql)
        {
            Match m = Regex.Match(sql, @"^\s*(SELECT \* FROM|DELETE FROM)\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new FaultException("Sentencia no soportada: " + sql);
            object[] rows = Rows(m.Groups[2].Value).ToArray<object>();
            if (m.Groups[1].Value.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)) return rows;
            lock (Companies) Providers()[m.Groups[2].Value].Clear();
            return rows.Length;
        }

        /// <summary>A copy of the rows of the session's company's provider; faults on an unknown one.</summary>
        private object[][] Rows(string providerName)
        {
            LoggedIn();
            List<object[]> rows;
            lock (Companies)
                if (Providers().TryGetValue(providerName, out rows)) return rows.ToArray();
            throw new FaultException("Proveedor desconocido: " + providerName);
        }

        private Dictionary<string, List<object[]>> Providers()
        {
            if (!Companies.ContainsKey(company)) Companies[company] = new Dictionary<string, List<object[]>>();
            return Companies[company];
        }

        private void LoggedIn()
        {
            if (user == null) throw new FaultException("no session: ProgramLogin first");
        }

        /// <summary>Mono's host sends a generic fault for a thrown FaultException; this passes its reason on.</summary>
        private class FaultReasonHandler : IErrorHandler, IServiceBehavior
        {
            public bool HandleError(Exception error) { return error is FaultException; }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                FaultException f = error as FaultException;
                if (f != null)
                    fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), f.Reason), f.Action);
            }

            public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
            {
                foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers) dispatcher.ErrorHandlers.Add(this);
            }

            public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

            public void Validate(ServiceDescription description, ServiceHostBase host) { }
        }
    }
}
