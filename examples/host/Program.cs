// Does the browser's part for the print_acx control: creates print_server, asks it through
// IObjectSafety whether it is safe for scripting, then makes the one call the command line names.
using System;
using System.IO;
using System.Threading;
using print_acx;

namespace host
{
    class Program
    {
        const string Usage = "usage: host.exe getstr | zpl <printer> <file> | login <user> <password>";

        static int Main(string[] args)
        {
            print_server control = new print_server();
            Guid iidDispatch = new Guid("00020400-0000-0000-C000-000000000046");
            // INTERFACESAFE_FOR_UNTRUSTED_CALLER, as the browser asks before scripting a control.
            if (((IObjectSafety)control).SetInterfaceSafetyOptions(ref iidDispatch, 1, 1) != 0)
            {
                Console.WriteLine("print_server is not safe for scripting; not calling it");
                return 1;
            }

            string call = args.Length > 0 ? args[0] : string.Empty;
            if (call == "getstr" && args.Length == 1)
            {
                Console.WriteLine(control.GetStr());
            }
            else if (call == "zpl" && args.Length == 3)
            {
                Console.WriteLine(control.zpl_print(args[1], File.ReadAllText(args[2])));
            }
            else if (call == "login" && args.Length == 3)
            {
                control.login(args[1], args[2]);
                if (print_server.ticket_setting_list == null)
                {
                    Console.WriteLine("login refused");
                    return 1;
                }
                Console.WriteLine("logged in; printing the jobs the platform pushes until Ctrl+C");
                Thread.Sleep(Timeout.Infinite);
            }
            else
            {
                Console.WriteLine(Usage);
                return 2;
            }
            return 0;
        }
    }
}
