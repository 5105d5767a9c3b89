using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Xunit;

namespace KNmRcaenBD.Tests
{
    /// <summary>
    /// Each test runs KNmRcaen against the stand-in server, started in this process on a free
    /// loopback port.
    /// </summary>
    public class KNmRcaenTests : IDisposable
    {
        const string User = "admin", Password = "secreto";
        readonly int port = FreePort();
        ServiceHost host;
        readonly KNmRcaen proxy = new KNmRcaen();

        public KNmRcaenTests()
        {
            host = AppServer.AppServer.Start(port, User, Password);
            proxy.Set_Appserver("127.0.0.1", port.ToString());
        }

        public void Dispose()
        {
            proxy.Dispose();
            host.Abort();
        }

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
    }
}
