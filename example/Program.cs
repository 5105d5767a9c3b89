// Plays the COM client's part: Example.exe HOST PORT USER PASSWORD
using System;
using KNmRcaenBD;

static class Program
{
    static void Main(string[] args)
    {
        var proxy = new KNmRcaen();
        // The host and port come from the first two command-line arguments.
        proxy.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        // The user and password go to the server as a two-item array; 0 means the login was
        // accepted.
        int result = proxy.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        var items = dataOut as object[];
        // An array result is joined for printing; any other value is printed as it is.
        Console.WriteLine("ProgramLogin: " + result + " [" + (items != null ? string.Join(", ", items) : dataOut) + "] " + error);
        // The other two calls run only after a successful login.
        if (result == 0)
        {
            Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
            Console.WriteLine("AS_GetProviderNames: " + proxy.AS_GetProviderNames());
        }
        proxy.Dispose();
    }
}
