// Host stand-in (Dynamics 365 can't be had here): `dotnet run --project stubs/CrmHost -- scenario.json`
// runs the scenario's plug-in and prints the result as JSON; an exception of the plug-in is printed as its error and exits 1.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace CrmHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: CrmHost scenario.json");
                return 2;
            }
            var result = Host.Run(JObject.Parse(File.ReadAllText(args[0])));
            Console.WriteLine(result.ToJson());
            if (result.Error != null)
            {
                Console.Error.WriteLine(result.Error);
                return 1;
            }
            return 0;
        }
    }
}
