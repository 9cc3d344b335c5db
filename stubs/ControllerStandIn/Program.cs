// Stand-in for the controller device: starts the stand-in server until the process is stopped.
// Usage: ControllerStandIn [port, default 22001] [strategy file, default strategy.txt beside it]
using System;
using System.IO;
using System.Threading;

namespace ControllerStandIn
{
    internal static class Program
    {
        internal static void Main(string[] args)
        {
            int i32Port = (args.Length > 0) ? int.Parse(args[0]) : 22001;
            string sStrategyFile = (args.Length > 1) ? args[1] : Path.Combine(AppContext.BaseDirectory, "strategy.txt");
            StandInServer objServer = new StandInServer(sStrategyFile);
            i32Port = objServer.Start(i32Port);
            Console.WriteLine("Controller stand-in listening on 127.0.0.1:" + i32Port + " with strategy " + sStrategyFile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
