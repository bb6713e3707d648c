/*
 * Checks whether the installed version is older than the new one and, if so, updates the server in
 * the current directory. Only when a third argument names a cash-register directory does it also
 * check and update the clients there. Exit code 1 means too few arguments; otherwise it is 0.
 */
namespace Example
{
    using System;
    using System.IO;
    using X3000_ControlCenterUpdate;

    /// <summary>
    ///     Beispiel, wie ein X3000ControlCenter die Bibliothek aufruft. Läuft im Ordner des ControlCenters:
    ///     Example.exe &lt;installierte Version&gt; &lt;neue Version&gt; [&lt;Kassenverzeichnis&gt;]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Aufruf: Example.exe <installierte Version> <neue Version> [<Kassenverzeichnis>]");
                return 1;
            }

            // The server update takes no arguments and works on the process's current directory,
            // which is why the message prints it.
            if (UpdateCheck.ControlCenterServer(args[0], args[1]))
            {
                Update.ControlCenterServer();
                Console.WriteLine("ControlCenter-Server in " + Directory.GetCurrentDirectory() + " auf " + args[1] + " aktualisiert");
            }
            else
            {
                Console.WriteLine("ControlCenter-Server ist aktuell");
            }

            if (args.Length > 2)
            {
                if (UpdateCheck.ControlCenterClients(args[2], args[1]))
                {
                    Update.ControlCenterClients(args[2], args[1]);
                    Console.WriteLine("ControlCenter-Clients in " + args[2] + " auf " + args[1] + " aktualisiert");
                }
                else
                {
                    Console.WriteLine("ControlCenter-Clients in " + args[2] + " sind aktuell");
                }
            }

            return 0;
        }
    }
}
