// The library's example: it does the part of the COM client that loads KNmPasfe, and no more.
// Example.exe [host] [port] [user] [password] logs in, reads the server's date, stores two rows in a
// provider, reads the provider names and the rows back, and closes the connection.
using System;
using System.Linq;
using KNmPasfeBD;

public static class Example
{
    public static int Main(string[] args)
    {
        string host = args.Length > 0 ? args[0] : "localhost", port = args.Length > 1 ? args[1] : "8523";
        KNmPasfe bridge = new KNmPasfe();
        bridge.Set_Appserver(host, port);
        object dataOut, owner = null;
        string error;
        int login = bridge.ProgramLogin(args.Skip(2).Take(2).ToArray<object>(), out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + error);
        if (login != 0) return 1;
        Console.WriteLine("Server date: " + bridge.BuscarFechaServidor());
        int errors, records;
        bridge.AS_ApplyUpdates("clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errors, ref owner);
        Console.WriteLine("Providers: " + bridge.AS_GetProviderNames());
        object parameters = DBNull.Value;
        foreach (object[] row in (object[])bridge.AS_GetRecords("clientes", -1, out records, 0, "", ref parameters, ref owner))
            Console.WriteLine("Row: " + string.Join(", ", row));
        bridge.Dispose();
        return 0;
    }
}
