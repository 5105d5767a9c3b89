// Stand-in for the application server that KNmRcaen reaches over net.tcp; the real one is a large
// business server that is not rebuilt here. Its providers are one in-memory table of text records,
// shared by all sessions; a data packet is a provider's records joined by "\n", as UTF-8 bytes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmRcaenBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmRcaenWCF
    {
        static readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();
        static string User, Password;

        /// <summary>What the last ActualizarSalidas and GenerarRMT calls received.</summary>
        public static string LastSalidas;
        public static object[] LastRMT;

        /// <summary>When set, the next AS_ApplyUpdates (after applying) or EjecutarSQL waits for it before it replies.</summary>
        public static ManualResetEvent ReplyGate;

        bool loggedIn;
        string company;

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("AppServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(int port, string user, string password)
        {
            User = user;
            Password = password;
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmRcaenWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/IKNmRcaenWCF");
            host.Open();
            return host;
        }

        void Call(string name, object argument, bool needsLogin = true)
        {
            Console.WriteLine(name + " " + argument);
            if (needsLogin && !loggedIn)
                throw new FaultException("Sesión no iniciada");
        }

        static List<string> Provider(string name)
        {
            List<string> records;
            if (!Providers.TryGetValue(name, out records))
                throw new FaultException("El proveedor " + name + " no existe");
            return records;
        }

        static byte[] Packet(IEnumerable<string> records)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", records));
        }

        static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", pDataIN[0], false);
            loggedIn = pDataIN.Length == 2 && User.Equals(pDataIN[0]) && Password.Equals(pDataIN[1]);
            pDataOUT = loggedIn ? new object[] { User } : new object[0];
            pStError = loggedIn ? "" : "Usuario o clave no válidos";
            return loggedIn ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName);
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                    Providers[ProviderName] = new List<string>();
                Providers[ProviderName].AddRange(Text(Delta).Split('\n'));
            }
            Interlocked.Exchange(ref ReplyGate, null)?.WaitOne();
            ErrorCount = 0;
            return null;
        }

        /// <summary>The records of the provider that contain the text of Params[0] and CommandText.</summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName);
            string filter = Convert.ToString(Params[0]);
            lock (Providers)
            {
                var matching = Provider(ProviderName).Where(r => r.Contains(filter) && r.Contains(CommandText));
                var records = (Count >= 0 ? matching.Take(Count) : matching).ToList();
                RecsOut = records.Count;
                return Packet(records);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName);
            lock (Providers)
                Provider(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames", "");
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            lock (Providers)
                return Provider(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName);
            string start = Text(Row);
            lock (Providers)
                return Packet(Provider(ProviderName).Where(r => r.StartsWith(start)).Take(1));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName);
            lock (Providers)
                Params = Provider(ProviderName).RemoveAll(r => r.Contains(CommandText));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN[0]);
            company = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN.Length);
            pDataOUT = new object[] { company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor", "");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            LastSalidas = pStCodProg;
        }

        /// <summary>Each program code of pArrPrograma becomes the path "CODE.exe".</summary>
        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma.Length);
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN.Length);
            LastRMT = pDataIN;
            return pDataIN.Length;
        }

        /// <summary>Returns the item count and echoes the items.</summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN[0]);
            Interlocked.Exchange(ref ReplyGate, null)?.WaitOne();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        /// <summary>Returns the item count and one line: the items joined by ",".</summary>
        public int Reporte(object[] p_Entrada, out object[] p_Salida, ref string pTxterror)
        {
            Call("Reporte", p_Entrada[0]);
            p_Salida = new object[] { string.Join(",", p_Entrada) };
            return p_Entrada.Length;
        }
    }
}
