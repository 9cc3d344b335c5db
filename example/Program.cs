// Example: opens a session, prints the firmware and part number, writes the integer variable
// Count and reads it back, then saves the controller's tags and values to an XML manifest.
// Usage: dotnet run --project example -- [host, default 127.0.0.1] [port, default 22001] [output file, default manifest.xml]
using System;
using Jalvinix22ArchivePacControllerTags;
using Pelsarix.Controller;

namespace Example
{
    internal static class Program
    {
        internal static int Main(string[] args)
        {
            string sHost = (args.Length > 0) ? args[0] : "127.0.0.1";
            int i32Port = (args.Length > 1) ? int.Parse(args[1]) : 22001;
            string sFile = (args.Length > 2) ? args[2] : "manifest.xml";

            Controller objController = new Controller();
            Controller.ErrorResponse eResponse = objController.OpenSession(sHost, i32Port, 2000);
            if (eResponse != Controller.ErrorResponse.Success)
            {
                Console.WriteLine("OpenSession: " + eResponse);
                return 1;
            }

            string sPartNumber;
            objController.ReadItem(Controller.Item.eItemTypes.partnumber, out sPartNumber);
            Console.WriteLine("Firmware " + objController.FirmwareVersionString + ", part number " + sPartNumber);

            int i32Count;
            Console.WriteLine("Write Count = 1234: " + objController.Write32BitIntegerVariable("Count", false, 1234));
            Console.WriteLine("Read Count: " + objController.Read32BitIntegerVariable("Count", false, out i32Count) + ", " + i32Count);
            objController.CloseSession();

            // The archive opens its own sessions.
            ArchivePacControllerTags objArchive = new ArchivePacControllerTags();
            ArchivePacControllerTags.ResultTypes eResult = objArchive.ReadManifestFromController(sHost, i32Port, 2000, null, null, false);
            if (eResult == ArchivePacControllerTags.ResultTypes.Success)
                eResult = objArchive.ReadManifestDataFromController(sHost, i32Port, 2000);
            if (eResult == ArchivePacControllerTags.ResultTypes.Success)
                eResult = objArchive.WriteDataToXmlManifestFile(sFile, null);
            Console.WriteLine("Save tags to " + sFile + ": " + eResult);
            return (eResult == ArchivePacControllerTags.ResultTypes.Success) ? 0 : 1;
        }
    }
}
