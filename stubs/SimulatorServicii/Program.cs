// Stand-in (stubs/): starts the simulated POS-terminal fiscal service (http://localhost:8080/) and
// the simulated Athlos register (http://127.0.0.1:<port>/, 8081 by default) until stopped.
using System;
using System.Threading;

namespace SimulatorServicii
{
    class Program
    {
        static void Main(string[] args)
        {
            int portAthlos = args.Length > 0 ? Convert.ToInt32(args[0]) : 8081;
            Simulator sim = new Simulator();
            sim.Porneste(portAthlos);
            Console.WriteLine("Serviciu POS: http://localhost:8080/  Casa Athlos: http://127.0.0.1:" + portAthlos + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
