using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Xunit;

namespace KNmRcaenBD.Tests
{
    /// <summary>
    /// Each test runs KNmRcaen against the stand-in server, started in this process on a free
    /// loopback port.
    /// </summary>
    public class KNmRcaenTests : IDisposable
    {
        /// <summary>
        /// Start gives the server these credentials; RestartServer can swap in another password so
        /// that logging in again with these ones is refused.
        /// </summary>
        const string User = "admin", Password = "secreto";
        readonly int port = FreePort();
        ServiceHost host;
        readonly KNmRcaen proxy = new KNmRcaen();
        /// <summary>
        /// Starts unset; HoldNextReply hands it to the server as ReplyGate, and Dispose sets it so
        /// that any server call waiting on it can finish.
        /// </summary>
        readonly ManualResetEvent heldReply = new ManualResetEvent(false);
        readonly string provider;
        /// <summary>
        /// owner is passed by ref to the data calls; count receives ErrorCount from Write or
        /// RecsOut from Read, whichever ran last.
        /// </summary>
        object owner;
        int count;

        public KNmRcaenTests()
        {
            host = AppServer.AppServer.Start(port, User, Password);
            proxy.Set_Appserver("127.0.0.1", port.ToString());
            provider = "P" + port;
        }

        /// <summary>
        /// The held reply is released before the host is aborted, so a server thread still waiting
        /// in ReplyGate is not left blocked.
        /// </summary>
        public void Dispose()
        {
            heldReply.Set();
            proxy.Dispose();
            host.Abort();
        }

        /// <summary>
        /// Binding to port 0 lets the system choose a free port, which is read back and released
        /// for the host to open.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        int Login(string password, out object data, out string error)
        {
            return proxy.ProgramLogin(new object[] { User, password }, out data, out error);
        }

        void Login()
        {
            object data;
            string error;
            Assert.Equal(0, Login(Password, out data, out error));
        }

        /// <summary>Aborts the host and opens a new one on the same port: the session is lost.</summary>
        void RestartServer(string password)
        {
            host.Abort();
            host = AppServer.AppServer.Start(port, User, password);
        }

        /// <summary>
        /// Records go as one UTF-8 string joined by "\n", the packet form the stub splits back into
        /// records.
        /// </summary>
        object Write(string records)
        {
            return proxy.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(records), -1, out count, ref owner);
        }

        /// <summary>
        /// maxCount -1 reads without limit, because the stub applies Take only when Count is 0 or
        /// more.
        /// </summary>
        string Read(string commandText, ref object parameters, int maxCount = -1)
        {
            return Encoding.UTF8.GetString((byte[])proxy.AS_GetRecords(provider, maxCount, out count, 0, commandText, ref parameters, ref owner));
        }

        [Fact]
        public void ProgramLogin_AcceptsTheServersUserAndRefusesAWrongPassword()
        {
            object data;
            string error;
            Assert.Equal(0, Login(Password, out data, out error));
            Assert.Equal(new object[] { User }, data);
            Assert.Equal("", error);

            Assert.Equal(1, Login("mala", out data, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }
    
        [Fact]
        public void ProviderData_IsReadBack()
        {
            Login();
            Write("beto 1\nana 2\nana 3");
            object parameters = new object[] { "ana" };
            // Trace: "ana 2" and "ana 3" both contain "ana" and the empty command text, and a
            // Count of 1 keeps only the first, so count is 1.
            Assert.Equal("ana 2", Read("", ref parameters, 1));
            Assert.Equal(1, count);
            Assert.Contains(provider, ((string)proxy.AS_GetProviderNames()).Split(','));
            // The stub answers AS_GetParams with the provider's record count, here 3.
            Assert.Equal(3, proxy.AS_GetParams(provider, ref owner));
            Assert.Equal("ana 3", Encoding.UTF8.GetString((byte[])proxy.AS_RowRequest(provider, Encoding.UTF8.GetBytes("ana 3"), 0, ref owner)));
            Assert.Equal("x,7", proxy.AS_DataRequest(provider, new object[] { "x", 7 }));
        }

        [Fact]
        public void ProviderData_IsWrittenAndRemoved()
        {
            Login();
            count = -1;
            // The stub returns null from AS_ApplyUpdates, but the test expects the proxy to give
            // back DBNull.Value, and count to change from -1 to the server's ErrorCount of 0.
            Assert.Same(DBNull.Value, Write("a 1\nb 2\na 3"));
            Assert.Equal(0, count);
            object removed = null;
            // Both "a 1" and "a 3" contain "a", so 2 records are removed and only "b 2" remains.
            proxy.AS_Execute(provider, "a", ref removed, ref owner);
            Assert.Equal(2, removed);
            Assert.Equal(1, proxy.AS_GetParams(provider, ref owner));
        }

        [Fact]
        public void SessionCalls_ReachTheServerAndReturnItsAnswer()
        {
            Login();
            object output;
            string error;
            proxy.AsignaEmpresa(new object[] { "ACME" });
            // Generic puts the company set by AsignaEmpresa ahead of the items, so the output is
            // "ACME", "x", 7, and it returns the item count, 2.
            Assert.Equal(2, proxy.Generic(new object[] { "x", 7 }, out output));
            Assert.Equal(new object[] { "ACME", "x", 7 }, output);
            // The margin of one minute either way allows for the gap between the server's clock
            // read and the test's own.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            proxy.ActualizarSalidas("NM001");
            Assert.Equal("NM001", AppServer.AppServer.LastSalidas);
            Assert.Equal(2, proxy.GenerarRMT(new object[] { "rmt", 7 }));
            Assert.Equal(new object[] { "rmt", 7 }, AppServer.AppServer.LastRMT);
            proxy.BuscarPathProgramaArreglo(new object[] { "NM001" }, "", "A", User, out output);
            Assert.Equal(new object[] { "NM001.exe" }, output);
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "SELECT 1" }, out output, out error));
            Assert.Equal(new object[] { "SELECT 1" }, output);
            // error is passed by ref, so it must hold a value before the call.
            error = "";
            Assert.Equal(2, proxy.Reporte(new object[] { "a", "b" }, out output, ref error));
            Assert.Equal(new object[] { "a,b" }, output);
        }

        [Fact]
        public void LostSession_ReconnectsAndLogsInAgain()
        {
            Login();
            Write("a 1");
            // Aborting the host loses the session, but Providers is static, so "a 1" is still
            // stored when the new host opens.
            RestartServer(Password);
            object parameters = "";
            // The test expects the read to succeed without an explicit Login, so the proxy has to
            // reconnect and log in again by itself.
            Assert.Equal("a 1", Read("", ref parameters));
        }

        /// <summary>
        /// The server holds its next reply, of AS_ApplyUpdates or EjecutarSQL, past a one-second client
        /// timeout. Held replies go out only at Dispose: under Mono, a reply to an aborted channel sent
        /// while a new channel opens stalls the listener.
        /// </summary>
        void HoldNextReply()
        {
            AppServer.AppServer.ReplyGate = heldReply;
            // The test relies on KNmRcaen keeping its channel in a private field named com, and it
            // shortens that channel's timeout to one second.
            var channel = (IContextChannel)typeof(KNmRcaen).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
        }

        void LoginAgain()
        {
            // Called again after a timeout so that the proxy opens a new channel before logging
            // in.
            proxy.Set_Appserver("127.0.0.1", port.ToString());
            Login();
        }

        [Fact]
        public void TimedOutWrites_AreNotSentAgain()
        {
            Login();
            HoldNextReply();
            // The stub stores the record before it waits on the gate, so the client times out
            // while "a 1" is already on the server.
            Assert.Matches("^System.TimeoutExceptionEl tiempo de inactividad", Assert.Throws<COMException>(() => Write("a 1")).Message);
            LoginAgain();
            HoldNextReply();
            object output;
            string error;
            Assert.Matches("^System.TimeoutException  El tiempo de inactividad",
                Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "DELETE" }, out output, out error)).Message);
            LoginAgain();
            object parameters = "";
            // Exactly one record comes back; had the timed-out write been sent again, "a 1" would
            // be stored twice.
            Assert.Equal("a 1", Read("", ref parameters));
        }

        [Fact]
        public void Dispose_ReleasesTheChannel()
        {
            Login();
            proxy.Dispose();
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
        }

        [Fact]
        public void ServerFaults_ReachTheCallerWithTheServersMessage()
        {
            // Before login, the stub's Call throws "Sesión no iniciada", and the test expects that
            // same text as the COMException message.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => proxy.AS_GetProviderNames()).Message);
            Login();
            Assert.Contains("nadie", Assert.Throws<COMException>(() => proxy.AS_GetParams("nadie", ref owner)).Message);
        }

        [Fact]
        public void LostSession_FailsWithTheInactivityMessageOrTheRefusedLogin()
        {
            Login();
            RestartServer("otra");
            object parameters = "";
            // With the password changed on the server, the new login is refused, and the read
            // fails with the login error instead of the data.
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => Read("", ref parameters)).Message);
            RestartServer(Password);
            // Even with the right password back, the test expects this call to fail with the
            // inactivity message rather than log in again.
            Assert.Matches(@"^System\.[\w.]+Exception  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente$",
                Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ArgumentRules_OfGetRecordsAndDataRequest()
        {
            Login();
            Write("a 1\nb 2");
            object parameters = DBNull.Value;
            // A DBNull filter and a null command text match every record, and the test expects
            // parameters to come back as an empty string.
            Assert.Equal("a 1\nb 2", Read(null, ref parameters));
            Assert.Equal("", parameters);
            parameters = "b";
            // A plain string works as the filter as well: only "b 2" contains "b".
            Assert.Equal("b 2", Read("", ref parameters));
            Assert.Equal("", parameters);
            // A DBNull Data is expected to give an empty string, the same result as joining no
            // items.
            Assert.Equal("", proxy.AS_DataRequest(provider, DBNull.Value));
        }
    }
}
