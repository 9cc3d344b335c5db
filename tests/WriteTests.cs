/*
 * Writes each kind of value through Controller against an in-process StandIn server and checks it
 * by reading it back, in both counted and plain modes. Pointer cases add pointer lines to the
 * strategy text through StandIn's edit function and write through the pointer name with bPointer
 * true. They then read the target by its own name, so a matching read-back shows the write reached
 * the target. Table tests also check that elements outside the written range keep their values,
 * and the rest cover chart actions, point attributes, the clock, strategy start and stop, and the
 * message queue.
 */
using System;
using System.Text;
using Xunit;
using static Pelsarix.Controller.Controller;

namespace Pelsarix.Controller.Tests
{
    /// <summary>
    /// Every Write* method through the stand-in, checked by reading the value back.
    /// </summary>
    public class WriteTests
    {
        /// <summary>
        /// Each line "pointer Name target" adds a pointer named Name to a prefixed tag: ^
        /// variables, * the string, &amp; the chart and ~ the points. PCount, PNames and PNull,
        /// used below, are not added here.
        /// </summary>
        internal const string sPointers = "pointer PBig ^Big\npointer PLevel ^Level\npointer PUp ^Up\npointer PDown ^Down\npointer PGreeting *Greeting\npointer PPowerup &Powerup\npointer PTemp ~Temp\npointer PSwitch ~Switch\n";

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void VariableWritesReadBack(bool bCounted)
        {
            using (StandIn objStandIn = new StandIn(bCounted, s => s + sPointers))
            {
                Controller objController = objStandIn.Open();
                // The passes differ through i32Offset, 0 written directly and 1 through a pointer,
                // so the second read-back proves the pointer write replaced the first pass's
                // value: Count goes -7 then -8.
                foreach (bool bPointer in new[] { false, true })
                {
                    int i32Offset = bPointer ? 1 : 0;
                    Assert.Equal(ErrorResponse.Success, objController.Write32BitIntegerVariable(bPointer ? "PCount" : "Count", bPointer, -7 - i32Offset));
                    // -9876543210 lies outside the 32-bit range, so it reads back intact only if
                    // all 64 bits are carried.
                    Assert.Equal(ErrorResponse.Success, objController.Write64BitIntegerVariable(bPointer ? "PBig" : "Big", bPointer, -9876543210L - i32Offset));
                    Assert.Equal(ErrorResponse.Success, objController.Write32BitFloatVariable(bPointer ? "PLevel" : "Level", bPointer, 1.25E-3F + i32Offset));
                    Assert.Equal(ErrorResponse.Success, objController.WriteUpTimerVariable(bPointer ? "PUp" : "Up", bPointer, 60.5F + i32Offset));
                    Assert.Equal(ErrorResponse.Success, objController.WriteDownTimerVariable(bPointer ? "PDown" : "Down", bPointer, 30.25F + i32Offset));
                    Assert.Equal(ErrorResponse.Success, objController.WriteStringVariable(bPointer ? "PGreeting" : "Greeting", bPointer, "new text " + i32Offset));

                    // Reads always use the plain name with bPointer false, whichever way the value
                    // was written.
                    int i32Value;
                    Assert.Equal(ErrorResponse.Success, objController.Read32BitIntegerVariable("Count", false, out i32Value));
                    Assert.Equal(-7 - i32Offset, i32Value);
                    long i64Value;
                    Assert.Equal(ErrorResponse.Success, objController.Read64BitIntegerVariable("Big", false, out i64Value));
                    Assert.Equal(-9876543210L - i32Offset, i64Value);
                    float f32Value;
                    Assert.Equal(ErrorResponse.Success, objController.Read32BitFloatVariable("Level", false, out f32Value));
                    // Floats are compared exactly, so the 32-bit value has to round-trip without
                    // any change.
                    Assert.Equal(1.25E-3F + i32Offset, f32Value);
                    Assert.Equal(ErrorResponse.Success, objController.ReadUpTimerVariable("Up", false, out f32Value));
                    Assert.Equal(60.5F + i32Offset, f32Value);
                    Assert.Equal(ErrorResponse.Success, objController.ReadDownTimerVariable("Down", false, out f32Value));
                    Assert.Equal(30.25F + i32Offset, f32Value);
                    string sValue;
                    Assert.Equal(ErrorResponse.Success, objController.ReadStringVariable("Greeting", false, out sValue));
                    Assert.Equal("new text " + i32Offset, sValue);

                    // The bytes include 0, 13 (carriage return) and 255 plus the pass offset, and
                    // must come back unchanged and at full length.
                    byte[] byaryData = { 0, 13, 255, (byte)i32Offset };
                    Assert.Equal(ErrorResponse.Success, objController.WriteStringVariableBinary(bPointer ? "PGreeting" : "Greeting", bPointer, byaryData));
                    byte[] byaryValue;
                    Assert.Equal(ErrorResponse.Success, objController.ReadStringVariableBinary("Greeting", false, out byaryValue));
                    Assert.Equal(byaryData, byaryValue);
                }

                // An unknown name gives ItemFault, and so does a string write through PNull as a
                // pointer.
                Assert.Equal(ErrorResponse.ItemFault, objController.Write32BitIntegerVariable("Missing", false, 1));
                Assert.Equal(ErrorResponse.ItemFault, objController.WriteStringVariable("PNull", true, "x"));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TableWritesChangeExactlyTheirElements(bool bCounted)
        {
            using (StandIn objStandIn = new StandIn(bCounted, s => s + "pointer PInts }Ints\n"))
            {
                Controller objController = objStandIn.Open();
                // Table writes take a source array, a start index and a count: {20, 30, 99} from
                // index 1 with count 2 writes only 20 and 30 into elements 1 and 2, so Ints reads
                // back as {1, 20, 30, 4, 5}.
                Assert.Equal(ErrorResponse.Success, objController.Write32BitIntegerTable("PInts", true, new[] { 20, 30, 99 }, 1, 2));
                Assert.Equal(ErrorResponse.Success, objController.Write64BitIntegerTable("Longs", false, new[] { -5L }, 2, 1));
                Assert.Equal(ErrorResponse.Success, objController.Write32BitFloatTable("Reals", false, new[] { 0.125F, 7F }, 0, 2));
                // "one two" goes into element 2 of Names through PNames with its space kept, while
                // element 1 keeps "beta".
                Assert.Equal(ErrorResponse.Success, objController.WriteStringTable("PNames", true, new[] { "one two" }, 2, 1));
                Assert.Equal(ErrorResponse.Success, objController.WriteStringTableBinary("Names", false, new[] { new byte[] { 1, 13 } }, 0, 1));

                int[] i32ary;
                // The read results are not checked; each array is compared whole, so any element
                // changed outside its write would show up.
                objController.Read32BitIntegerTable("Ints", false, 0, 5, out i32ary);
                Assert.Equal(new[] { 1, 20, 30, 4, 5 }, i32ary);
                long[] i64ary;
                objController.Read64BitIntegerTable("Longs", false, 0, 3, out i64ary);
                Assert.Equal(new[] { 10L, 20L, -5L }, i64ary);
                float[] f32ary;
                objController.Read32BitFloatTable("Reals", false, 0, 3, out f32ary);
                Assert.Equal(new[] { 0.125F, 7F, 3.5F }, f32ary);
                byte[][] by2dary;
                objController.ReadStringTableBinary("Names", false, 0, 3, out by2dary);
                Assert.Equal(new byte[] { 1, 13 }, by2dary[0]);
                Assert.Equal("beta", Encoding.ASCII.GetString(by2dary[1]));
                Assert.Equal("one two", Encoding.ASCII.GetString(by2dary[2]));

                // Two elements from index 4 of the five-element Ints would reach index 5, past the
                // end, so the write gives ItemFault.
                Assert.Equal(ErrorResponse.ItemFault, objController.Write32BitIntegerTable("Ints", false, new[] { 1, 2 }, 4, 2));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChartActionsChangeTheChartStatus(bool bCounted)
        {
            using (StandIn objStandIn = new StandIn(bCounted, s => s + sPointers))
            {
                Controller objController = objStandIn.Open();
                // Actions 0 to 3 act on Powerup by name and 4 to 7 are the p-variants through
                // PPowerup; i % 4 reuses the expected list, so psuspendchart at i = 6 must give
                // Suspended like suspendchart at i = 2.
                Item.eItemTypes[] earyActions = { Item.eItemTypes.stopchart, Item.eItemTypes.startchart, Item.eItemTypes.suspendchart, Item.eItemTypes.continuechart,
                                                  Item.eItemTypes.pstopchart, Item.eItemTypes.pstartchart, Item.eItemTypes.psuspendchart, Item.eItemTypes.pcontinuechart };
                eChartStatus[] earyExpected = { eChartStatus.Stopped, eChartStatus.Running, eChartStatus.Suspended, eChartStatus.Running };
                for (int i = 0; i < earyActions.Length; i++)
                {
                    Assert.Equal(ErrorResponse.Success, objController.WriteChartStatus(i < 4 ? "Powerup" : "PPowerup", earyActions[i]));
                    eChartStatus eStatus;
                    // Status is always read by the chart's own name, so pointer actions are judged
                    // by their effect on Powerup.
                    Assert.Equal(ErrorResponse.Success, objController.ReadChartStatus("Powerup", false, out eStatus));
                    Assert.Equal(earyExpected[i % 4], eStatus);
                }
                // chart is not an action, so WriteChartStatus rejects it with ArgumentFault.
                Assert.Equal(ErrorResponse.ArgumentFault, objController.WriteChartStatus("Powerup", Item.eItemTypes.chart));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PointWritesShowInThePointData(bool bCounted)
        {
            using (StandIn objStandIn = new StandIn(bCounted, s => s + sPointers))
            {
                Controller objController = objStandIn.Open();
                // The eu write goes through PTemp to ~Temp and the state write to Switch by name;
                // the group read below checks both.
                Assert.Equal(ErrorResponse.Success, objController.WriteAnalogPointAttribute("PTemp", true, Item.eAnalogPointAttributes.eu, 42.25F));
                Assert.Equal(ErrorResponse.Success, objController.WriteDiscretePointAttribute("Switch", false, Item.eDiscretePointAttributes.state, false));
                // Writing the maximum analog attribute or the counter discrete attribute gives
                // ArgumentFault.
                Assert.Equal(ErrorResponse.ArgumentFault, objController.WriteAnalogPointAttribute("Temp", false, Item.eAnalogPointAttributes.maximum, 1F));
                Assert.Equal(ErrorResponse.ArgumentFault, objController.WriteDiscretePointAttribute("Switch", false, Item.eDiscretePointAttributes.counter, true));

                Item[] aryItems = NewItemList(2);
                // One ReadGroupItems call reads Temp by name as apoint and Switch through PSwitch
                // as pdpoint, one attribute each.
                aryItems[0].SetAnalogRead("Temp", Item.eItemTypes.apoint, new[] { Item.eAnalogPointAttributes.eu }, 1);
                aryItems[1].SetDiscreteRead("PSwitch", Item.eItemTypes.pdpoint, new[] { Item.eDiscretePointAttributes.state }, 1);
                Assert.Equal(ErrorResponse.Success, objController.ReadGroupItems(aryItems, 0, 2));
                float f32Value;
                // Each getter must return true for its requested attribute and give the written
                // values, 42.25 and false.
                Assert.True(aryItems[0].GetAnalogData(Item.eAnalogPointAttributes.eu, out f32Value));
                Assert.Equal(42.25F, f32Value);
                bool bState;
                Assert.True(aryItems[1].GetDiscreteData(Item.eDiscretePointAttributes.state, out bState));
                Assert.False(bState);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StrategyClockAndMessageWrites(bool bCounted)
        {
            using (StandIn objStandIn = new StandIn(bCounted))
            {
                Controller objController = objStandIn.Open();
                string sTimeDate;
                // The array is year, month, day, hour, minute, second, so 2031-02-03 04:05:06
                // reads back as "04:05:0x    02/03/31"; only "04:05:0" is checked because the
                // clock runs on between write and read.
                Assert.Equal(ErrorResponse.Success, objController.WriteDateTimeFromUser(new[] { 2031, 2, 3, 4, 5, 6 }));
                objController.ReadItem(Item.eItemTypes.timedate, out sTimeDate);
                Assert.StartsWith("04:05:0", sTimeDate);
                Assert.EndsWith("    02/03/31", sTimeDate);
                // A three-element array without the time part gives ArgumentFault.
                Assert.Equal(ErrorResponse.ArgumentFault, objController.WriteDateTimeFromUser(new[] { 2031, 2, 3 }));
                // Setting from PC local time makes the controller date today's date in MM/dd/yy
                // form.
                Assert.Equal(ErrorResponse.Success, objController.WriteControllerDateTimeUsingPcLocalTime());
                objController.ReadItem(Item.eItemTypes.timedate, out sTimeDate);
                Assert.EndsWith(DateTime.Now.ToString("MM/dd/yy"), sTimeDate);

                int i32Count;
                eChartStatus eStatus;
                // Stopping the strategy leaves 0 charts running; starting it gives 3 with Logger
                // among them, against the single running chart read at session start in
                // ReadItemGivesTheDeviceItems.
                Assert.Equal(ErrorResponse.Success, objController.WriteStopControllerStrategy());
                objController.ReadItem(Item.eItemTypes.chartsrunningcount, out i32Count);
                Assert.Equal(0, i32Count);
                Assert.Equal(ErrorResponse.Success, objController.WriteStartControllerStrategy());
                objController.ReadItem(Item.eItemTypes.chartsrunningcount, out i32Count);
                Assert.Equal(3, i32Count);
                objController.ReadChartStatus("Logger", false, out eStatus);
                Assert.Equal(eChartStatus.Running, eStatus);

                // The queue held two messages at session start, and clearing it brings the count
                // to 0.
                Assert.Equal(ErrorResponse.Success, objController.WriteClearControllerMessageQueue());
                objController.ReadItem(Item.eItemTypes.getmessagequeuecount, out i32Count);
                Assert.Equal(0, i32Count);
            }
        }
    }
}
