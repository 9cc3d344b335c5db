using System;
using System.IO;
using ControllerStandIn;
using Pelsarix.Controller;
using Xunit;

namespace Pelsarix.Controller.Tests
{
    /// <summary>
    /// Runs the controller stand-in in-process on a free port with the shipped strategy. Counted
    /// is the shipped device (HOST.COUNTED, TX.TEMP.2); plain has neither word, so the session runs
    /// in plain replies with TX.OBJS.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        internal readonly StandInServer objServer;
        internal readonly int i32Port;

        internal StandIn(bool bCounted, Func<string, string> fnEditStrategy = null)
        {
            string sStrategy = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "strategy.txt"));
            if (!bCounted)
                sStrategy = sStrategy.Replace("partnumber SNAP-PAC-S1", "partnumber PLAIN-1").Replace("words HOST.COUNTED TX.TEMP.2", "words");
            if (fnEditStrategy != null)
                sStrategy = fnEditStrategy(sStrategy);
            string sFile = Path.GetTempFileName();
            File.WriteAllText(sFile, sStrategy);
            objServer = new StandInServer(sFile);
            File.Delete(sFile);
            i32Port = objServer.Start(0);
        }

        internal Controller Open()
        {
            Controller objController = new Controller();
            Assert.Equal(Controller.ErrorResponse.Success, objController.OpenSession("127.0.0.1", i32Port, 2000));
            return objController;
        }

        public void Dispose()
        {
            objServer.Stop();
        }
    }
}
