/*
 * Drives Controller reads against a StandIn in both reply layouts: single values, pointers,
 * tables, chart status and large mixed lists of Item objects built by NewItemList. Single reads
 * return an ErrorResponse and an out value. ReadGroupItems returns Success for the call as a whole
 * and leaves per-item faults in each Item's ErrorResult, which single reads report as ItemFault.
 * The mixed-list test checks that each requested attribute lands in the right Item.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;
using static Pelsarix.Controller.Controller;

namespace Pelsarix.Controller.Tests
{
    /// <summary>
    /// Reads through ReadGroupItems: TX.TEMP.2 in counted replies, TX.OBJS in plain replies.
    /// </summary>
    public class GroupReadTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void VariablesReadByNameAndThroughPointers(bool bCounted)
        {
            // The appended lines declare pointers for five variables; PCount, used below, is not
            // among them, so it comes from the StandIn's own strategy text.
            using (StandIn objStandIn = new StandIn(bCounted, s => s + "pointer PBig ^Big\npointer PLevel ^Level\npointer PUp ^Up\npointer PDown ^Down\npointer PGreeting *Greeting\n"))
            {
                Controller objController = objStandIn.Open();
                // Each read runs once by name and once through a pointer, and both must give the
                // same value.
                foreach (bool bPointer in new[] { false, true })
                {
                    int i32Value;
                    Assert.Equal(ErrorResponse.Success, objController.Read32BitIntegerVariable(bPointer ? "PCount" : "Count", bPointer, out i32Value));
                    Assert.Equal(42, i32Value);
                    long i64Value;
                    Assert.Equal(ErrorResponse.Success, objController.Read64BitIntegerVariable(bPointer ? "PBig" : "Big", bPointer, out i64Value));
                    Assert.Equal(1234567890123L, i64Value);
                    float f32Value;
                    Assert.Equal(ErrorResponse.Success, objController.Read32BitFloatVariable(bPointer ? "PLevel" : "Level", bPointer, out f32Value));
                    Assert.Equal(3.5F, f32Value);
                    Assert.Equal(ErrorResponse.Success, objController.ReadUpTimerVariable(bPointer ? "PUp" : "Up", bPointer, out f32Value));
                    Assert.Equal(1.5F, f32Value);
                    Assert.Equal(ErrorResponse.Success, objController.ReadDownTimerVariable(bPointer ? "PDown" : "Down", bPointer, out f32Value));
                    Assert.Equal(10F, f32Value);
                    string sValue;
                    Assert.Equal(ErrorResponse.Success, objController.ReadStringVariable(bPointer ? "PGreeting" : "Greeting", bPointer, out sValue));
                    Assert.Equal("Hello world", sValue);
                    byte[] byaryValue;
                    // The binary read of the same string returns its ASCII bytes.
                    Assert.Equal(ErrorResponse.Success, objController.ReadStringVariableBinary(bPointer ? "PGreeting" : "Greeting", bPointer, out byaryValue));
                    Assert.Equal(Encoding.ASCII.GetBytes("Hello world"), byaryValue);
                }

                // Two faulty items in one group: the unknown name gives -28 and PNull gives -69,
                // each recorded on its own item while the group call itself succeeds.
                Item[] aryItems = NewItemList(2);
                aryItems[0].SetRead("Missing", Item.eItemTypes.integer32);
                aryItems[1].SetRead("PNull", Item.eItemTypes.pinteger32);
                Assert.Equal(ErrorResponse.Success, objController.ReadGroupItems(aryItems, 0, 2));
                Assert.Equal(-28, aryItems[0].ErrorResult);
                Assert.Equal(-69, aryItems[1].ErrorResult);
                int i32Missing;
                // Single reads report either per-item fault as ItemFault.
                Assert.Equal(ErrorResponse.ItemFault, objController.Read32BitIntegerVariable("Missing", false, out i32Missing));
                Assert.Equal(ErrorResponse.ItemFault, objController.Read32BitIntegerVariable("PNull", true, out i32Missing));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TablesReadInsideTheirRange(bool bCounted)
        {
            // Adds a pointer to Reals so a table can be read through one; PNames, used below, is
            // not added here.
            using (StandIn objStandIn = new StandIn(bCounted, s => s + "pointer PReals }Reals\n"))
            {
                Controller objController = objStandIn.Open();
                int[] i32ary;
                // Start 1 with count 3 returns elements 1 to 3 of the five-entry Ints.
                Assert.Equal(ErrorResponse.Success, objController.Read32BitIntegerTable("Ints", false, 1, 3, out i32ary));
                Assert.Equal(new[] { 2, 3, 4 }, i32ary);
                long[] i64ary;
                Assert.Equal(ErrorResponse.Success, objController.Read64BitIntegerTable("Longs", false, 0, 3, out i64ary));
                Assert.Equal(new long[] { 10, 20, 30 }, i64ary);
                float[] f32ary;
                // Start 2 with count 1 returns only the last of the three Reals.
                Assert.Equal(ErrorResponse.Success, objController.Read32BitFloatTable("PReals", true, 2, 1, out f32ary));
                Assert.Equal(new[] { 3.5F }, f32ary);
                string[] sary;
                Assert.Equal(ErrorResponse.Success, objController.ReadStringTable("PNames", true, 1, 2, out sary));
                Assert.Equal(new[] { "beta", "gamma" }, sary);
                byte[][] by2dary;
                Assert.Equal(ErrorResponse.Success, objController.ReadStringTableBinary("Names", false, 0, 2, out by2dary));
                Assert.Equal(Encoding.ASCII.GetBytes("beta"), by2dary[1]);

                // Start 4 with count 2 runs past the 5-entry Ints and gives -12 for that item
                // alone, the missing table gives -28, and the Count read after them still
                // succeeds.
                Item[] aryItems = NewItemList(3);
                aryItems[0].SetRead("Ints", Item.eItemTypes.integer32table, 4, 2);
                aryItems[1].SetRead("Missing", Item.eItemTypes.stringtable, 0, 1);
                aryItems[2].SetRead("Count", Item.eItemTypes.integer32);
                Assert.Equal(ErrorResponse.Success, objController.ReadGroupItems(aryItems, 0, 3));
                Assert.Equal(-12, aryItems[0].ErrorResult);
                Assert.Equal(-28, aryItems[1].ErrorResult);
                Assert.True(aryItems[2].SuccessfulRead);
                // A single out-of-range read (3 + 3 exceeds the 5 entries) reports ItemFault and
                // leaves the out array null.
                Assert.Equal(ErrorResponse.ItemFault, objController.Read32BitIntegerTable("Ints", false, 3, 3, out i32ary));
                Assert.Null(i32ary);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChartStatusFollowsTheStrategy(bool bCounted)
        {
            // Alarm is reached through a pointer, so all three chart statuses are read both by
            // name and through a pointer.
            using (StandIn objStandIn = new StandIn(bCounted, s => s + "pointer PAlarm &Alarm\n"))
            {
                Controller objController = objStandIn.Open();
                eChartStatus eStatus;
                Assert.Equal(ErrorResponse.Success, objController.ReadChartStatus("Powerup", false, out eStatus));
                Assert.Equal(eChartStatus.Running, eStatus);
                Assert.Equal(ErrorResponse.Success, objController.ReadChartStatus("Logger", false, out eStatus));
                Assert.Equal(eChartStatus.Stopped, eStatus);
                Assert.Equal(ErrorResponse.Success, objController.ReadChartStatus("PAlarm", true, out eStatus));
                Assert.Equal(eChartStatus.Suspended, eStatus);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MixedItemListComesBackRight(bool bCounted)
        {
            using (StandIn objStandIn = new StandIn(bCounted))
            {
                Controller objController = objStandIn.Open();
                // Enough items that the 1040-byte command is sent in several exchanges.
                Item[] aryItems = NewItemList(206);
                // Attribute lists are given out of enum order, each followed by its length (3 and
                // 5); values are later fetched by attribute, not by position.
                aryItems[0].SetAnalogRead("Temp", Item.eItemTypes.apoint, new[] { Item.eAnalogPointAttributes.maximum, Item.eAnalogPointAttributes.eu, Item.eAnalogPointAttributes.minimum }, 3);
                aryItems[1].SetDiscreteRead("Switch", Item.eItemTypes.dpoint, new[] { Item.eDiscretePointAttributes.counter, Item.eDiscretePointAttributes.state, Item.eDiscretePointAttributes.onlatch, Item.eDiscretePointAttributes.offlatch, Item.eDiscretePointAttributes.frequency }, 5);
                // Asks for every PID attribute; the count 8 goes with the full array.
                aryItems[2].SetPidRead("Loop", Item.eItemTypes.pid, (Item.ePidAttributes[])Enum.GetValues(typeof(Item.ePidAttributes)), 8);
                aryItems[3].SetRead("Reals", Item.eItemTypes.float32table, 0, 2);
                aryItems[4].SetRead("Greeting", Item.eItemTypes.stringvariable);
                aryItems[5].SetRead("Logger", Item.eItemTypes.chart);
                // Items 6 to 205 alternate: Count on even indexes, Big on odd.
                for (int i = 6; i < aryItems.Length; i++)
                    aryItems[i].SetRead((i % 2 == 0) ? "Count" : "Big", (i % 2 == 0) ? Item.eItemTypes.integer32 : Item.eItemTypes.integer64);
                // Start 200 with count 7 would reach index 206, one past the end of the 206-item
                // array, so the call is refused as ArgumentFault.
                Assert.Equal(ErrorResponse.ArgumentFault, objController.ReadGroupItems(aryItems, 200, 7));
                Assert.Equal(ErrorResponse.Success, objController.ReadGroupItems(aryItems, 0, aryItems.Length));

                float f32Value;
                Assert.True(aryItems[0].GetAnalogData(Item.eAnalogPointAttributes.eu, out f32Value));
                Assert.Equal(21.5F, f32Value);
                Assert.True(aryItems[0].GetAnalogData(Item.eAnalogPointAttributes.minimum, out f32Value));
                Assert.Equal(0F, f32Value);
                Assert.True(aryItems[0].GetAnalogData(Item.eAnalogPointAttributes.maximum, out f32Value));
                Assert.Equal(100F, f32Value);

                bool bValue;
                int i32Value;
                Assert.True(aryItems[1].GetDiscreteData(Item.eDiscretePointAttributes.state, out bValue) && bValue);
                Assert.True(aryItems[1].GetDiscreteData(Item.eDiscretePointAttributes.onlatch, out bValue) && bValue);
                Assert.True(aryItems[1].GetDiscreteData(Item.eDiscretePointAttributes.offlatch, out bValue) && !bValue);
                Assert.True(aryItems[1].GetDiscreteData(Item.eDiscretePointAttributes.counter, out i32Value));
                Assert.Equal(7, i32Value);
                // Float attributes exist only in the TX.TEMP.2 layout.
                Assert.Equal(bCounted, aryItems[1].GetDiscreteData(Item.eDiscretePointAttributes.frequency, out f32Value));
                Assert.Equal(bCounted ? 2F : 0F, f32Value);

                // Expected values for the first seven PID attributes; the cast from i assumes
                // those attributes hold the values 0 to 6.
                float[] f32aryExpected = { 50F, 55F, 60F, 1.5F, 0.2F, 0.1F, 1F };
                for (int i = 0; i < f32aryExpected.Length; i++)
                {
                    Assert.True(aryItems[2].GetPidData((Item.ePidAttributes)i, out f32Value));
                    Assert.Equal(f32aryExpected[i], f32Value);
                }
                // automanual is fetched as a bool rather than a float.
                Assert.True(aryItems[2].GetPidData(Item.ePidAttributes.automanual, out bValue) && bValue);

                float[] f32ary;
                Assert.True(aryItems[3].GetData(out f32ary));
                Assert.Equal(new[] { 1.5F, 2.5F }, f32ary);
                string sValue;
                Assert.True(aryItems[4].GetData(out sValue));
                Assert.Equal("Hello world", sValue);
                eChartStatus eStatus;
                Assert.True(aryItems[5].GetData(out eStatus));
                Assert.Equal(eChartStatus.Stopped, eStatus);
                long i64Value;
                // Item 205, the last, has an odd index and so holds Big's 64-bit value.
                Assert.True(aryItems[205].GetData(out i64Value));
                Assert.Equal(1234567890123L, i64Value);
                // All 200 repeated scalar reads must succeed, so no item is lost when the list is
                // split across exchanges.
                Assert.All(aryItems.Skip(6), objItem => Assert.True(objItem.SuccessfulRead));
            }
        }
    }
}
