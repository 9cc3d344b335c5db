/*
 * Checks session setup and device-item reads of Controller against an in-process StandIn server,
 * with most tests run once in counted mode and once in plain mode. Each such test builds a
 * StandIn, which rewrites strategy.txt for the mode and starts a server on a free port. It then
 * opens a loopback session through StandIn.Open and judges results by the returned ErrorResponse
 * and the values read back. Two tests use no server and provoke refused or stalled connections to
 * check fault codes, timing and the message log. Disposing the StandIn at the end of each using
 * block stops its server.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;
using static Pelsarix.Controller.Controller;

namespace Pelsarix.Controller.Tests
{
    /// <summary>
    /// Session and device-item jobs through the stand-in, in counted and in plain replies.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// Each InlineData runs the test once per mode, so every assertion must hold for both
        /// counted and plain replies.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpenSessionShowsTheDeviceAndReopens(bool bCounted)
        {
            using (StandIn objStandIn = new StandIn(bCounted))
            {
                Controller objController = objStandIn.Open();
                Assert.Equal("R9.05.A", objController.FirmwareVersionString);
                Assert.Equal(9.05, objController.FirmwareVersionDouble, 6);
                // Fragmented transmissions, fast data access and response tracking all follow the
                // mode: counted gives Version2 with the other two on, plain gives Version1 with
                // both off.
                Assert.Equal(bCounted, objController.FragmentedTransmissions);
                Assert.Equal(bCounted ? FastDataAccessEnumerations.Version2 : FastDataAccessEnumerations.Version1, objController.DataAccessMethod);
                Assert.Equal(bCounted, objController.ResponseTracking);

                // The same Controller object must accept OpenSession again both after CloseSession
                // and after Dispose, so neither call leaves it unusable.
                objController.CloseSession();
                Assert.Equal(ErrorResponse.Success, objController.OpenSession("127.0.0.1", objStandIn.i32Port, 2000));
                objController.Dispose();
                // A 30 ms timeout request is stored as 100 ms, so a too-short value is raised, and
                // ReadItemPuc must still succeed on that session.
                Assert.Equal(ErrorResponse.Success, objController.OpenSession("127.0.0.1", objStandIn.i32Port, 30));
                Assert.Equal(100, objController.CommunicationTimeout);
                Assert.Equal(ErrorResponse.Success, objController.ReadItemPuc());
                objController.CloseSession();
            }
        }

        [Fact]
        public void OldFirmwareStaysInPlainReplies()
        {
            // The edit function runs after StandIn's counted edits, so the device keeps
            // HOST.COUNTED and TX.TEMP.2 and only the firmware line changes.
            using (StandIn objStandIn = new StandIn(true, s => s.Replace("firmware R9.05.A", "firmware R9.02.A")))
            {
                Controller objController = objStandIn.Open();
                // With firmware R9.02.A response tracking stays off while Version2 access remains,
                // so tracking depends on more than the counted words.
                Assert.False(objController.ResponseTracking);
                Assert.Equal(FastDataAccessEnumerations.Version2, objController.DataAccessMethod);
            }
        }

        [Fact]
        public void NoListenerGivesCommunicationFaultWithinTheTimeoutAndLogsNewestFirst()
        {
            // Port 0 lets the system pick a free port; stopping the listener at once leaves
            // nothing listening there, so the connect below is refused.
            TcpListener objFree = new TcpListener(IPAddress.Loopback, 0);
            objFree.Start();
            int i32Port = ((IPEndPoint)objFree.LocalEndpoint).Port;
            objFree.Stop();

            Controller objController = new Controller();
            Stopwatch objTimer = Stopwatch.StartNew();
            // The 1500 ms ceiling checks that a refused connect ends with CommunicationFault
            // instead of hanging well past the 500 ms timeout.
            Assert.Equal(ErrorResponse.CommunicationFault, objController.OpenSession("127.0.0.1", i32Port, 500));
            Assert.InRange(objTimer.ElapsedMilliseconds, 0, 1500);
            // A group read without an open session fails the same way and adds a second log entry.
            Assert.Equal(ErrorResponse.CommunicationFault, objController.ReadGroupItems(NewItemList(1), 0, 1));

            // The log pops newest first: the first pop gives the "connection is closed" message,
            // the second the open failure, which carries the port and timeout as ":port;500:", and
            // each pop lowers MessageLogCount by one.
            Assert.Equal(2, objController.MessageLogCount);
            string sMessage;
            Assert.True(objController.PopMessageLogged(out sMessage));
            Assert.EndsWith("TCP connection to the controller is closed.", sMessage);
            Assert.Equal(1, objController.MessageLogCount);
            Assert.True(objController.PopMessageLogged(out sMessage));
            Assert.Contains(":" + i32Port + ";500:", sMessage);
            // Popping an empty log returns false and sets the out string to "", not null.
            Assert.False(objController.PopMessageLogged(out sMessage));
            Assert.Equal("", sMessage);
        }

        [Fact]
        public void Open6GivesUpAfterItsTimeout()
        {
            // With its one queue place taken, the listener leaves a further connect waiting.
            using (Socket objListener = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp))
            {
                objListener.Bind(new IPEndPoint(IPAddress.IPv6Loopback, 0));
                objListener.Listen(0);
                int i32Port = ((IPEndPoint)objListener.LocalEndPoint).Port;
                // The first Open6 succeeds and takes the single queue place, since the listener
                // never accepts.
                Assert.Equal(0, new Tcp_Client().Open6("::1", i32Port, 100));

                // The second Open6 must return -1 after at least about 450 ms and by 1000 ms, so
                // it waits out its 500 ms timeout rather than failing at once.
                Stopwatch objTimer = Stopwatch.StartNew();
                Assert.Equal(-1, new Tcp_Client().Open6("::1", i32Port, 500));
                Assert.InRange(objTimer.ElapsedMilliseconds, 450, 1000);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReadItemGivesTheDeviceItems(bool bCounted)
        {
            using (StandIn objStandIn = new StandIn(bCounted))
            {
                Controller objController = objStandIn.Open();
                Assert.Equal(ErrorResponse.Success, objController.ReadItemPuc());

                int i32Value;
                // The two arrays pair by index: item i of earyIntegers must read as
                // i32aryExpected[i], for example stackdepth as 8 and getmessagequeuecount as 2.
                Item.eItemTypes[] earyIntegers = { Item.eItemTypes.stackdepth, Item.eItemTypes.volatilememory, Item.eItemTypes.nonvolatilememory, Item.eItemTypes.filememory, Item.eItemTypes.autorunstatus, Item.eItemTypes.chartsrunningcount, Item.eItemTypes.getmessagequeuecount };
                int[] i32aryExpected = { 8, 1048576, 2097152, 4194304, 1, 1, 2 };
                for (int i = 0; i < earyIntegers.Length; i++)
                {
                    Assert.Equal(ErrorResponse.Success, objController.ReadItem(earyIntegers[i], out i32Value));
                    Assert.Equal(i32aryExpected[i], i32Value);
                }
                // Uptime counts from when the server started, so only a range is checked.
                Assert.Equal(ErrorResponse.Success, objController.ReadItem(Item.eItemTypes.uptimeseconds, out i32Value));
                Assert.InRange(i32Value, 0, 60);
                // partnumber is a string item, so reading it as an integer gives ArgumentFault;
                // stackdepth read as a string below fails the same way.
                Assert.Equal(ErrorResponse.ArgumentFault, objController.ReadItem(Item.eItemTypes.partnumber, out i32Value));

                // getmessagequeue is read through ReadSingleItems with an integer argument of 5 in
                // objVariantArgument, and both queued messages come back in order in the first
                // data slot.
                Item[] aryQueue = NewItemList(1);
                aryQueue[0].SetRead(Item.eItemTypes.getmessagequeue);
                aryQueue[0].objVariantArgument = new Item.VariantData { i32 = 5 };
                Assert.Equal(ErrorResponse.Success, objController.ReadSingleItems(aryQueue, 0, 1));
                Assert.True(aryQueue[0].SuccessfulRead);
                Assert.Equal(new[] { "Power up", "Strategy started" }, Array.ConvertAll(aryQueue[0].aryVariantReadWriteData[0].aryMessages, objEntry => objEntry.sObjectNameOrMessage));

                string sValue;
                Item.eItemTypes[] earyStrings = { Item.eItemTypes.firmwareversion, Item.eItemTypes.partnumber, Item.eItemTypes.strategyname, Item.eItemTypes.strategytimestamp, Item.eItemTypes.strategydatestamp };
                // Only the part number differs by mode, because StandIn rewrites it to PLAIN-1 for
                // plain replies.
                string[] saryExpected = { "R9.05.A", bCounted ? "SNAP-PAC-S1" : "PLAIN-1", "Demo.idb", "10:15:00", "12/01/26" };
                for (int i = 0; i < earyStrings.Length; i++)
                {
                    Assert.Equal(ErrorResponse.Success, objController.ReadItem(earyStrings[i], out sValue));
                    Assert.Equal(saryExpected[i], sValue);
                }
                // The timedate string holds the time first and the date from index 12: in
                // "04:05:06    02/03/31" eight time characters and four spaces come before the
                // date.
                Assert.Equal(ErrorResponse.Success, objController.ReadItem(Item.eItemTypes.timedate, out sValue));
                Assert.Equal(DateTime.Now.ToString("MM/dd/yy"), sValue.Substring(12));
                Assert.Equal(ErrorResponse.ArgumentFault, objController.ReadItem(Item.eItemTypes.stackdepth, out sValue));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReadObjectInfoGivesTypeLengthAndWidth(bool bCounted)
        {
            using (StandIn objStandIn = new StandIn(bCounted))
            {
                Controller objController = objStandIn.Open();
                // The first character of the tag picks the object kind: ^ numeric variables and
                // timers, * a string variable, } numeric tables and { a string table, as the
                // matching earyTypes entries show.
                string[] saryTags = { "^Count", "^Big", "^Level", "^Up", "^Down", "*Greeting", "}Ints", "}Longs", "}Reals", "{Names" };
                Item.eItemTypes[] earyTypes = { Item.eItemTypes.integer32, Item.eItemTypes.integer64, Item.eItemTypes.float32, Item.eItemTypes.uptimer, Item.eItemTypes.downtimer, Item.eItemTypes.stringvariablebinary, Item.eItemTypes.integer32table, Item.eItemTypes.integer64table, Item.eItemTypes.float32table, Item.eItemTypes.stringtablebinary };
                // Info slot 3 is the table length and slot 4 the string width, each 0 where it
                // does not apply: "}Ints" has length 5, "*Greeting" width 32, and "{Names" length
                // 3 with width 16.
                int[] i32aryLengths = { 0, 0, 0, 0, 0, 0, 5, 3, 3, 3 };
                int[] i32aryWidths = { 0, 0, 0, 0, 0, 32, 0, 0, 0, 16 };
                for (int i = 0; i < saryTags.Length; i++)
                {
                    int[] i32aryInfo;
                    Assert.Equal(ErrorResponse.Success, objController.ReadObjectInfo(saryTags[i], out i32aryInfo));
                    Item.eItemTypes eType;
                    bool bIsTable;
                    // ConvertObjectInfoType turns the type code in slot 0 into an item type and a
                    // table flag.
                    ConvertObjectInfoType(i32aryInfo[0], out eType, out bIsTable);
                    Assert.Equal(earyTypes[i], eType);
                    Assert.Equal(i32aryLengths[i], i32aryInfo[3]);
                    Assert.Equal(i32aryWidths[i], i32aryInfo[4]);
                    bool bValidData, bIsString, bIsPointer;
                    // GetObjectEnum gets the same tag and type code and must report the data
                    // valid; its other outputs are not checked here.
                    objController.GetObjectEnum(saryTags[i], i32aryInfo[0], 0, out bValidData, out eType, out bIsTable, out bIsString, out bIsPointer);
                    Assert.True(bValidData);
                }

                int[] i32aryMissing;
                // An unknown tag gives ItemFault with a null info array, and the next lookup of
                // ^Count still succeeds on the same session.
                Assert.Equal(ErrorResponse.ItemFault, objController.ReadObjectInfo("^Missing", out i32aryMissing));
                Assert.Null(i32aryMissing);
                Assert.Equal(ErrorResponse.Success, objController.ReadObjectInfo("^Count", out i32aryMissing));
            }
        }
    }
}
