using System;

namespace Pelsarix.Controller
{
    public partial class Controller :  IDisposable
    {
        #region DateTime support

        /// <summary>
        /// Writes a DateTime tag on the controller.
        /// </summary>
        /// <param name="i32aryValues">
        /// A 6-element long array that specifies <b>year, month, day, hour, minute</b> and <b>second</b>.
        /// </param>
        /// <returns>The ErrorResponse indicating success or failure.</returns>
        public ErrorResponse WriteDateTimeFromUser(int[] i32aryValues)
        {
            // Calls are serialized on objLock, so only one write request is built and sent at a
            // time on this connection.
            lock (objLock)
            {
                Item.eItemTypes eType = Item.eItemTypes.writedatetimefromuserdata;
                // Only the element count is checked here; the six values are passed on without any
                // range check on month, day, hour, minute or second. A null array throws here
                // rather than returning ArgumentFault.
                if (i32aryValues.Length != 6)
                    return ErrorResponse.ArgumentFault;
                Item[] aryItems = NewItemList(1);
                // Reset is called before any field is set, so nothing from an earlier use of the
                // item carries over into this request.
                aryItems[0].Reset();
                aryItems[0].eType = eType;
                aryItems[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                aryItems[0].aryVariantReadWriteData[0].i32ary = i32aryValues;
                // The element count comes from the array itself, so it is always 6 once the length
                // check passes.
                aryItems[0].i32Elements = i32aryValues.Length;
                int i32Errors;
                // Any result other than Success from the transport is reported as
                // CommunicationFault, even if the transport gave a more specific code. The error
                // count in i32Errors is not used by this method.
                if (WriteSingleItems(aryItems, 0, 1, out i32Errors) != ErrorResponse.Success)
                    return ErrorResponse.CommunicationFault;
                // The transport can succeed while the controller still rejects the item; bSuccess
                // tells those cases apart and the rejection is reported as ItemFault.
                if (aryItems[0].bSuccess)
                    return ErrorResponse.Success;
                return ErrorResponse.ItemFault;
            }
        }
        #endregion

        #region 64-bit integer support

        /// <summary>
        /// Writes a 64-bit integer to a tag on the controller. Tag can be a variable or an atom.
        /// </summary>
        /// <param name="sTag">The name of the tag. This function does <b>not</b> modify the name.</param>
        /// <param name="bTagIsPointer">
        /// Set this to <b>true</b> if <b>sTag</b> refers to a tag containing the name of another tag,
        /// and you want to write to the tag that is referred to by this tag. See <b>eIecTagTypes</b> in the Groov Controller API Reference Guide.
        /// </param>
        /// <param name="i64Value">A 64-bit integer value.</param>
        /// <returns>The ErrorResponse indicating success or failure.</returns>
        public ErrorResponse Write64BitIntegerVariable(string sTag, bool bTagIsPointer, Int64 i64Value)
        {
            lock (objLock)
            {
                Item.eItemTypes eType;
                // The pointer flag only chooses the item type. The same type is then used both to
                // add the tag extension and as the item's type, so the two always agree.
                if (bTagIsPointer)
                    eType = Item.eItemTypes.pinteger64;
                else
                    eType = Item.eItemTypes.integer64;
                Item[] aryItems = NewItemList(1);
                aryItems[0].Reset();
                // The caller's string is not changed; the tag sent is a new value with the
                // extension for this item type added.
                aryItems[0].sTag = Item.AddTagExtension(sTag, eType);
                aryItems[0].eType = eType;
                aryItems[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                // A single 64-bit value goes in the scalar slot; i32Elements and the start index
                // keep the values Reset gave them.
                aryItems[0].aryVariantReadWriteData[0].i64 = i64Value;
                int i32Errors;
                if (WriteSingleItems(aryItems, 0, 1, out i32Errors) != ErrorResponse.Success)
                    return ErrorResponse.CommunicationFault;
                if (aryItems[0].bSuccess)
                    return ErrorResponse.Success;
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes a 64-bit integer or a uint64 table to a variable table on the controller.
        /// </summary>
        /// <param name="sTag">The name of the tag. This function does <b>not</b> modify the name.</param>
        /// <param name="bTagIsPointer">
        /// Set this to <b>true</b> if <b>sTag</b> refers to a tag containing the name of another tag,
        /// and you want to write to the tag that is referred to by this tag. See <b>eIecTagTypes</b> in the Groov Controller API Reference Guide.
        /// </param>
        /// <param name="i64aryValues">The table of 64-bit integers. Start with element 0 in this table and work upwards.</param>
        /// <param name="i32ControllerStartIndex">The starting index on the controller.</param>
        /// <param name="i32WriteLength">The number of elements to write.</param>
        /// <returns>The ErrorResponse indicating success or failure.</returns>
        public ErrorResponse Write64BitIntegerTable(string sTag, bool bTagIsPointer, Int64[] i64aryValues, int i32ControllerStartIndex, int i32WriteLength)
        {
            // The table variant shares the same lock, so table writes and scalar writes never
            // interleave on the connection.
            lock (objLock)
            {
                Item.eItemTypes eType;
                if (bTagIsPointer)
                    eType = Item.eItemTypes.pinteger64table;
                else
                    eType = Item.eItemTypes.integer64table;
                Item[] aryItems = NewItemList(1);
                aryItems[0].Reset();
                aryItems[0].sTag = Item.AddTagExtension(sTag, eType);
                aryItems[0].eType = eType;
                aryItems[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                // The array is stored as given, with no check against i32WriteLength or
                // i32ControllerStartIndex; their consistency is left to the write path and the
                // controller. For example, 10 values with start index 5 and length 3 describe
                // controller elements 5 to 7.
                aryItems[0].aryVariantReadWriteData[0].i64ary = i64aryValues;
                // The write length, not the array length, sets the element count, so a caller can
                // send a prefix of a larger array.
                aryItems[0].i32Elements = i32WriteLength;
                aryItems[0].i32ControllerStartIndex = i32ControllerStartIndex;
                int i32Errors;
                if (WriteSingleItems(aryItems, 0, 1, out i32Errors) != ErrorResponse.Success)
                    return ErrorResponse.CommunicationFault;
                if (aryItems[0].bSuccess)
                    return ErrorResponse.Success;
                return ErrorResponse.ItemFault;
            }
        }
        #endregion

        #region Chart control support

        /// <summary>
        /// Writes a startchart, stopchart, suspendchart, continuechart, pstartchart, pstopchart, psuspendchart or pcontinuechart to a string tag on the controller (eacc or mstr).
        /// </summary>
        /// <param name="sTag">The name of the tag. This function does <b>not</b> modify the name.</param>
        /// <param name="eType">Must be one of the following values: <b>startchart, stopchart, suspendchart, continuechart, pstartchart, pstopchart, psuspendchart or pcontinuechart </b>. This determines the type of action the controller will execute upon evaluating the tag. Of course, the tag is still being written to the controller, but controllers also <i>execute</i> the request at this time.</param>
        /// <returns>The ErrorResponse indicating success or failure.</returns>
        public ErrorResponse WriteChartStatus(string sTag, Item.eItemTypes eType)
        {
            lock (objLock)
            {
                bool bIsPointer = false;
                // The p-prefixed chart actions are the pointer forms; this switch both checks
                // eType and decides which tag extension is used.
                switch (eType)
                {
                    case Item.eItemTypes.pstartchart:
                    case Item.eItemTypes.pstopchart:
                    case Item.eItemTypes.psuspendchart:
                    case Item.eItemTypes.pcontinuechart:
                        bIsPointer = true;
                        break;
                    case Item.eItemTypes.startchart:
                    case Item.eItemTypes.stopchart:
                    case Item.eItemTypes.suspendchart:
                    case Item.eItemTypes.continuechart:
                        break;
                    // Any item type that is not one of the eight chart actions is rejected before
                    // anything is sent.
                    default:
                        return ErrorResponse.ArgumentFault;
                }

                Item[] aryItems = NewItemList(1);
                aryItems[0].Reset();
                // Unlike the other writers, the tag extension here comes from the chart-control
                // tag types, while the item type stays the requested action. This means one
                // extension covers all four actions of each form.
                aryItems[0].sTag = Item.AddTagExtension(sTag, bIsPointer ? Item.eItemTypes.pchart : Item.eItemTypes.chart);
                // No data array is attached; the action itself is carried by the item type.
                aryItems[0].eType = eType;
                int i32Errors;
                if (WriteSingleItems(aryItems, 0, 1, out i32Errors) != ErrorResponse.Success)
                    return ErrorResponse.CommunicationFault;
                if (aryItems[0].bSuccess)
                    return ErrorResponse.Success;
                return ErrorResponse.ItemFault;
            }
        }
        #endregion


        #region String variable and table support

        /// <summary>
        /// Writes a string to a tag on the controller. Tag can be a variable or an atom. String size limit: 255 bytes.
        /// </summary>
        /// <param name="sTag">The name of the tag. This function does <b>not</b> modify the name.</param>
        /// <param name="bTagIsPointer">
        /// Set this to <b>true</b> if <b>sTag</b> refers to a tag containing the name of another tag,
        /// and you want to write to the tag that is referred to by this tag. See <b>eIecTagTypes</b> in the Groov Controller API Reference Guide.
        /// </param>
        /// <param name="sValue">The string to write from the SCADA host to the controller.</param>
        /// <returns>The ErrorResponse indicating success or failure.</returns>
        public ErrorResponse WriteStringVariable(string sTag, bool bTagIsPointer, string sValue)
        {
            lock (objLock)
            {
                Item.eItemTypes eType;
                if (bTagIsPointer)
                    eType = Item.eItemTypes.pstringvariable;
                else
                    eType = Item.eItemTypes.stringvariable;
                Item[] aryItems = NewItemList(1);
                aryItems[0].Reset();
                aryItems[0].sTag = Item.AddTagExtension(sTag, eType);
                aryItems[0].eType = eType;
                aryItems[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                // The string is passed as given. The 255-byte limit in the summary is not checked
                // here, and a null value is not turned into an empty string.
                aryItems[0].aryVariantReadWriteData[0].s = sValue;
                int i32Errors;
                if (WriteSingleItems(aryItems, 0, 1, out i32Errors) != ErrorResponse.Success)
                    return ErrorResponse.CommunicationFault;
                if (aryItems[0].bSuccess)
                    return ErrorResponse.Success;
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes a byte array to a tag on the controller. Tag can be a variable or an atom. Data size should be small enough to fit in one communication packet (1 KB).
        /// </summary>
        /// <param name="sTag">The name of the tag. This function does <b>not</b> modify the name.</param>
        /// <param name="bTagIsPointer">
        /// Set this to <b>true</b> if <b>sTag</b> refers to a tag containing the name of another tag,
        /// and you want to write to the tag that is referred to by this tag. See <b>eIecTagTypes</b> in the Groov Controller API Reference Guide.
        /// </param>
        /// <param name="byaryData">The array of bytes to write from the SCADA host to the controller.</param>
        /// <returns>The ErrorResponse indicating success or failure.</returns>
        public ErrorResponse WriteStringVariableBinary(string sTag, bool bTagIsPointer, byte[] byaryData)
        {
            lock (objLock)
            {
                Item.eItemTypes eType;
                if (bTagIsPointer)
                    eType = Item.eItemTypes.pstringvariablebinary;
                else
                    eType = Item.eItemTypes.stringvariablebinary;
                Item[] aryItems = NewItemList(1);
                aryItems[0].Reset();
                aryItems[0].sTag = Item.AddTagExtension(sTag, eType);
                aryItems[0].eType = eType;
                aryItems[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                // A single binary string is sent as a one-row jagged array, the same shape the
                // binary table write uses, so both can go through one data field.
                aryItems[0].aryVariantReadWriteData[0].by2daryBinaryStrings = new byte[1][];
                // The caller's array is stored by reference and not copied; a change to it before
                // the write finishes would change what is sent.
                aryItems[0].aryVariantReadWriteData[0].by2daryBinaryStrings[0] = byaryData;
                int i32Errors;
                if (WriteSingleItems(aryItems, 0, 1, out i32Errors) != ErrorResponse.Success)
                    return ErrorResponse.CommunicationFault;
                if (aryItems[0].bSuccess)
                    return ErrorResponse.Success;
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes a string table to a tag on the controller. Tag can be a variable table, a block of memory tags or a point list.
        /// </summary>
        /// <param name="sTag">The name of the tag. This function does <b>not</b> modify the name.</param>
        /// <param name="bTagIsPointer">
        /// Set this to <b>true</b> if <b>sTag</b> refers to a tag containing the name of another tag,
        /// and you want to write to the tag that is referred to by this tag. See <b>eIecTagTypes</b> in the Groov Controller API Reference Guide.
        /// </param>
        /// <param name="sary">The string table</param>
        /// <param name="i32ControllerStartIndex">The starting index on the controller.</param>
        /// <param name="i32WriteLength">The number of elements to write.</param>
        /// <returns>The ErrorResponse indicating success or failure.</returns>
        public ErrorResponse WriteStringTable(string sTag, bool bTagIsPointer, string[] sary, int i32ControllerStartIndex, int i32WriteLength)
        {
            lock (objLock)
            {
                Item.eItemTypes eType;
                if (bTagIsPointer)
                    eType = Item.eItemTypes.pstringtable;
                else
                    eType = Item.eItemTypes.stringtable;
                Item[] aryItems = NewItemList(1);
                aryItems[0].Reset();
                aryItems[0].sTag = Item.AddTagExtension(sTag, eType);
                aryItems[0].eType = eType;
                aryItems[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                aryItems[0].aryVariantReadWriteData[0].sary = sary;
                // As with the 64-bit table, i32WriteLength sets the element count on its own; sary
                // is not checked to hold at least that many strings.
                aryItems[0].i32Elements = i32WriteLength;
                // The start index is the position on the controller, not in sary; elements are
                // taken from sary starting at index 0.
                aryItems[0].i32ControllerStartIndex = i32ControllerStartIndex;
                int i32Errors;
                if (WriteSingleItems(aryItems, 0, 1, out i32Errors) != ErrorResponse.Success)
                    return ErrorResponse.CommunicationFault;
                if (aryItems[0].bSuccess)
                    return ErrorResponse.Success;
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes a binary string table to a tag on the controller. 
        /// </summary>
        /// The byte arrays in the table must be small enough that the entire table will fit in
        /// one communication packet (1 KB).
        /// <param name="sTag">The name of the tag. This function does <b>not</b> modify the name.</param>
        /// <param name="bTagIsPointer">
        /// Set this to <b>true</b> if <b>sTag</b> refers to a tag containing the name of another tag,
        /// and you want to write to the tag that is referred to by this tag. See <b>eIecTagTypes</b> in the Groov Controller API Reference Guide.
        /// </param>
        /// <param name="by2daryData">The array of byte arrays.</param>
        /// <param name="i32ControllerStartIndex">The starting index on the controller.</param>
        /// <param name="i32WriteLength">The number of elements to write.</param>
        /// <returns>The ErrorResponse indicating success or failure.</returns>
        public ErrorResponse WriteStringTableBinary(string sTag, bool bTagIsPointer, byte[][] by2daryData, int i32ControllerStartIndex, int i32WriteLength)
        {
            lock (objLock)
            {
                Item.eItemTypes eType;
                if (bTagIsPointer)
                    eType = Item.eItemTypes.pstringtablebinary;
                else
                    eType = Item.eItemTypes.stringtablebinary;
                Item[] aryItems = NewItemList(1);
                aryItems[0].Reset();
                aryItems[0].sTag = Item.AddTagExtension(sTag, eType);
                aryItems[0].eType = eType;
                aryItems[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                // The outer array is stored as given. Neither the packet-size limit nor any null
                // rows are checked here.
                aryItems[0].aryVariantReadWriteData[0].by2daryBinaryStrings = by2daryData;
                // The element count comes from i32WriteLength, not from the outer array's length.
                aryItems[0].i32Elements = i32WriteLength;
                aryItems[0].i32ControllerStartIndex = i32ControllerStartIndex;
                int i32Errors;
                if (WriteSingleItems(aryItems, 0, 1, out i32Errors) != ErrorResponse.Success)
                    return ErrorResponse.CommunicationFault;
                if (aryItems[0].bSuccess)
                    return ErrorResponse.Success;
                return ErrorResponse.ItemFault;
            }
        }
        #endregion
    }
}
