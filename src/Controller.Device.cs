using System;
using System.Text;
using System.Diagnostics;  // StopWatch

namespace Pelsarix.Controller
{
    public partial class Controller : IDisposable
    {
        /// <summary>
        /// Returns array of newly created Items, initialized & ready to use.
        /// </summary>
        public static Item[] NewItemList(int i32ItemQuantity)
        {
            Item[] itemArray = new Item[i32ItemQuantity];
            // Each slot gets a new Item, so callers can call SetRead on an element right away
            // without a null check.
            for (int i = 0; i < itemArray.Length; i++)
                itemArray[i] = new Item();
            return itemArray;
        }

        /// <summary>
        /// Verifies the device and determines its capabilities.
        /// </summary>
        internal ErrorResponse ValidateDevice()
        {
            // The whole validation holds the lock, so nothing else can send commands between these
            // steps and mix up the responses.
            lock (objLock)
            {
                ErrorResponse errorResponse;

                // Clear powerup/reboot
                Item[] rsItemArray = NewItemList(1);
                rsItemArray[0].SetRead(Item.eItemTypes.powerupclear);
                errorResponse = ReadSingleItems(rsItemArray, 0, rsItemArray.Length);
                if (errorResponse != ErrorResponse.Success)
                    return errorResponse;

                // Get part number
                rsItemArray[0].SetRead(Item.eItemTypes.partnumber);
                errorResponse = ReadSingleItems(rsItemArray, 0, rsItemArray.Length);
                if (errorResponse != ErrorResponse.Success)
                    return errorResponse;

                // Check if the Controller uses fragmented transmits

                string sPartNumber = null;
                rsItemArray[0].GetData(out sPartNumber);

                int i32List = 0;
                for (i32List = 0; i32List < sarySegmentedTransmitControllers.Length; i32List++)
                {
                    if (sPartNumber == sarySegmentedTransmitControllers[i32List])
                        break;
                }
                // Set only when the part number exactly matches a list entry; a null part number
                // from GetData matches no entry, so fragmented transmissions stay off.
                bFragmentedTranmissions = (i32List != sarySegmentedTransmitControllers.Length) ? true : false;

                // Get firmware version
                rsItemArray[0].SetRead(Item.eItemTypes.firmwareversion);
                errorResponse = ReadSingleItems(rsItemArray, 0, rsItemArray.Length);
                if (errorResponse != ErrorResponse.Success)
                    return errorResponse;

                sFirmwareVersion = "";

                // If GetData fails, f64FirmwareVersion is left at whatever value it already held,
                // so any later test against it uses that older value.
                if (rsItemArray[0].GetData(out sFirmwareVersion) == true)
                    ConvertFirmwareVersionToDouble(sFirmwareVersion, out f64FirmwareVersion);

                // Determine if the controller has HOST.COUNTED
                if (Exists("HOST.COUNTED", out bHasHostCounted) == false)
                    return ErrorResponse.ItemFault;

                // Determine if the controller can use response tracking
                if (bHasHostCounted && (f64FirmwareVersion > 9.0202))   // if HOST.COUNTED exists and firmware is newer than 9.02.C, responses can be tracked
                {
                    ResponseTracking = true;
                }

                // Determine which fast data access command the controller supports
                bool bFastDataAccessVersion2Exists = false;
                // Only the presence of the v2 command is checked; the return value is ignored, so
                // a failed query falls back to Version1 in the same way as a missing command.
                Exists(saryFastDataAccessCommands[1], out bFastDataAccessVersion2Exists);
                if (bFastDataAccessVersion2Exists == true)
                    eFastDataAccessIndex = FastDataAccessEnumerations.Version2;
                else
                    eFastDataAccessIndex = FastDataAccessEnumerations.Version1;

                // Clear response buffer
                ResetResponseBuffer();

                // All done
                return ErrorResponse.Success;
            }
        }

        internal static bool ConvertFirmwareVersionToDouble(string sFirmwareVersion, out double f64FirmwareVersion)
        {
            // Set return value
            f64FirmwareVersion = 0.0;

            // Check for valid string
            if (sFirmwareVersion == null)
                return false;
            // Any string with at least 5 characters gets past this check, but the parsing below
            // still expects two dot-separated numbers; with fewer fields or non-digits, int.Parse
            // or the array index will throw instead of returning false.
            if (sFirmwareVersion.Length < 5)
                return false;

            // expected format is VX.XX.X or EX.XX.X or FX.XX.X - examples are "E9.01.A", "V7.6.D"

            // grab last character as disposition code (letter A-Z but typically code E or F or V)
            char cDisposition = char.ToUpper(sFirmwareVersion[sFirmwareVersion.Length - 1]);

            // strip the letter at the front
            sFirmwareVersion = sFirmwareVersion.Substring(1, sFirmwareVersion.Length - 1);

            // strip the letter at the end
            sFirmwareVersion = sFirmwareVersion.Substring(0, sFirmwareVersion.Length-1);

            // split the remaining string into two numeric parts
            String[] aryValues = sFirmwareVersion.Split('.');

            // Worked example: "E9.01.A" becomes "9.01" after both end letters are stripped, which
            // gives 9 + 0.01*1 + 0.0001*('A'-65 = 0) = 9.01; "V7.6.D" gives 7 + 0.06 + 0.0003 =
            // 7.0603. The middle field is worth hundredths, so "9.2" and "9.02" give the same
            // value.
            f64FirmwareVersion = int.Parse(aryValues[0]) +
                                   0.01 * int.Parse(aryValues[1]) +
                                   0.0001 * (Convert.ToByte(cDisposition) - 65);
            return true;
        }

        /// <summary>
        /// Checks if a command exists on controller.
        /// </summary>
        internal bool Exists(string sCommand, out bool bCommandExists)
        {
            lock (objLock)
            {
                bCommandExists = false;
                ResetCommandBuffer();
                // The return value is about whether the exchange worked; whether the command
                // exists comes back in bCommandExists, which stays false whenever the return is
                // false.
                AppendStringToCommand("' " + sCommand + " DROP");
                AppendCRToCommand();
                TransmitCommand();

                // Look for single stripped value
                Int16 i16;
                if (GetValue(out i16, eReceiveCountedMode.StripSize) == false)
                {
                    // Expected response not found, clean up and bail
                    ResetResponseBuffer();
                    return false;
                }
                // The controller returns a size of 0 when the name is found, so a zero means the
                // command exists and any other value means it does not.
                bCommandExists = (i16 == 0);   // if we got a size of 0, the command exists
                return true;
            }
        }

        /// <summary>
        /// Creates a string variable of the given length on the controller.
        /// </summary>
        internal bool CreateStringVariable(string sVariable, int i32Length)
        {
            lock (objLock)
            {
                ResetCommandBuffer();
                // The length is sent before "0 $VAR", so i32Length sets the size of the new string
                // variable.
                AppendStringToCommand(i32Length.ToString() + " 0 $VAR *" + sVariable + " DROP");
                AppendCRToCommand();
                TransmitCommand();

                // Strip response
                Int16 i16Discard;
                if (GetValue(out i16Discard, eReceiveCountedMode.StripSize) == false)
                {
                    // Expected response not found, clean up and bail
                    ResetResponseBuffer();
                    return false;
                }

                // Clear buffers
                ResetCommandBuffer();
                ResetResponseBuffer();
                return true;
            }
        }

        /// <summary>
        /// Retrieves attribute bitmask from string variable.
        /// </summary>
        internal bool ReadObjectAttributeBitmask(string sStringVariable, string sObjectName, out uint u32BitMask)
        {
            // Favor initialization with 0 when an expression has an error
            u32BitMask = 0;

            // The size responses are only stripped off, never used, so one Int16 is reused for all
            // of them.
            Int16 i16Discard = 0; // response from commands doesn't really matter except for sizing; leave in 16bit format


            lock (objLock)
            {
                try
                {

                    // Create ASCII encoder
                    ASCIIEncoding ae = new ASCIIEncoding();

                    // Clear buffers
                    ResetResponseBuffer();
                    ResetCommandBuffer();

                    // Encode object name into byte buffer
                    byte[] byaryObjectName = ae.GetBytes(sObjectName);
                    int i32Length = byaryObjectName.Length;

                    // Convert integer length into a 4 byte, reversed endian byte array for firmware input
                    int i32ElementIndex = 0;
                    byte[] u8aryPacketReversedLength = new byte[4];
                    // The firmware reads the name length as four bytes in reverse order, placed
                    // ahead of the raw name bytes that follow the $#IN line.
                    Endian.FromValue(i32Length, Endian.eByteOrdering.Internal, Endian.eByteOrdering.Reverse, ref u8aryPacketReversedLength, ref i32ElementIndex);

                    // Command 1: input string with 4-byte reversed size in front
                    // Name object in string variable
                    string sCmd1 = "*" + sStringVariable + " $#IN" + "\r";
                    AppendStringToCommand(sCmd1);
                    AppendBytesToCommand(u8aryPacketReversedLength, 4);
                    AppendBytesToCommand(byaryObjectName, byaryObjectName.Length);
                    TransmitCommand();
                    // Strip response

                    if (GetValue(out i16Discard, eReceiveCountedMode.StripSize) == false)
                    {
                        // Expected response not found, clean up and bail
                        ResetResponseBuffer();
                        return false;
                    }

                } catch (Exception)
                {
                    return false;
                }

                // Command 2: convert name on top of stack to type
                ResetCommandBuffer();
                // This runs against the string variable filled by Command 1, so the two commands
                // must go in this order and under the same lock.
                AppendStringToCommand("*" + sStringVariable + " NameToIntType EMITL86");
                AppendCRToCommand();
                TransmitCommand();

                // Strip response
                if (GetValue(out i16Discard, eReceiveCountedMode.StripSize) == false)
                {
                    // Expected response not found, clean up and bail
                    ResetResponseBuffer();
                    return false;
                }

                // Get response strip bitmask
                if (GetValue(out u32BitMask, eReceiveCountedMode.StripSize) == false)
                {
                    // Expected response not found, clean up and bail
                    ResetResponseBuffer();
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Retrieves an object name (tag) by index.
        /// </summary>
        internal ErrorResponse RetrieveObject(ObjectCategories eCategory, int i32Index, out string sTag)
        {
            lock (objLock)
            {
                // Initialize value
                sTag = "";

                // Clear communication buffers
                ResetCommandBuffer();
                ResetResponseBuffer();

                // Add command
                AppendStringToCommand("' " + saryObjectCategory[(int)eCategory] + " " + i32Index.ToString(globalControllerNumberFormat)  + " 4 * + @ Obj>Name DUP 2 + SWAP W@ $3f AND TYPE"); // drops header but leaves name
                AppendCRToCommand();
                TransmitCommand();

                // The first sleep gives the reply a moment to arrive before polling starts at 1 ms
                // steps, up to i32TimeoutMs.
                System.Threading.Thread.Sleep(1);       // Pause very short time for response to arrive

                // Declare and initialize timer object
                Stopwatch myTimer;

                myTimer = new Stopwatch();
                myTimer.Reset();
                myTimer.Start();

                // Wait for response
                while (Tcp.Available == 0 && myTimer.ElapsedMilliseconds < i32TimeoutMs)
                {
                    System.Threading.Thread.Sleep(1);
                }

                // Timer expired or no data; return failure
                if (Tcp.Available <= 0 || myTimer.ElapsedMilliseconds >= i32TimeoutMs)
                    return ErrorResponse.CommunicationFault;

                // Response received; retrieve from TCP socket: the status, then the name. A counted
                // reply is received whole by its length, even when it arrives in several segments.
                Int16 i16Status;
                byte[] byaryName;
                if (GetValue(out i16Status, eReceiveCountedMode.StripSize) == false || GetValue(out byaryName, RemainingResponseBytes, eReceiveCountedMode.StripSize) == false)
                    return ErrorResponse.CommunicationFault;

                // Convert bytes to ASCII
                try
                {
                    ASCIIEncoding ae = new ASCIIEncoding();

                    // A failed conversion returns ItemFault.
                    sTag = ae.GetString(byaryName);
                }
                catch (Exception)
                {
                    // Conversion failed, return failure
                    return ErrorResponse.ItemFault;
                }

                // Convert a symbol name of "nullIVAR" to empty string on return for conformity with ItemEnumerations()
                if (sTag == "nullIVAR")
                    sTag = "";

                return ErrorResponse.Success;
            }
        }

        /// <summary>
        /// Reads information about the object using OBJECTINFO command.
        /// </summary>
        public ErrorResponse ReadObjectInfo(string sTag, out int[] i32ary)
        {
            lock (objLock)
            {
                // Initialize return values
                i32ary = null;


                Item[] itemArray = NewItemList(1);
                itemArray[0].SetRead(sTag, Item.eItemTypes.getobjectinfo);

                ErrorResponse errorResponse = ReadSingleItems(itemArray, 0, itemArray.Length);
                if (errorResponse != ErrorResponse.Success)
                    return errorResponse;

                // Retrieve result if request succeeded
                if (itemArray[0].bSuccess == true)
                {
                    // Only a read that the device reports as successful fills i32ary; in every
                    // failure path it is left null.
                    itemArray[0].GetData(out i32ary);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            } // unlock thread
        }

        /// <summary>
        /// Converts object info type of integer to eItemType and bool.
        /// </summary>
        internal static void ConvertObjectInfoType(int i32ObjectInfoType, out Item.eItemTypes eItemType, out bool bIsTable)
        {
            eItemType = Item.eItemTypes.invalid;
            bIsTable = false;
            // Bit 0x10000 marks a table version of a type: 0x800002 for float32 becomes 0x810002
            // for float32table. Any code not listed here gives invalid and a non-table result.
            switch (i32ObjectInfoType)
            {
                case 0x800002:
                    eItemType = Item.eItemTypes.float32;
                    bIsTable = false;
                    break;
                case 0x800000:
                    eItemType = Item.eItemTypes.integer32;
                    bIsTable = false;
                    break;
                case 0x800001:
                    eItemType = Item.eItemTypes.integer64;
                    bIsTable = false;
                    break;
                case 0x1000000:
                    eItemType = Item.eItemTypes.stringvariablebinary;
                    bIsTable = false;
                    break;
                case 0x810002:
                    eItemType = Item.eItemTypes.float32table;
                    bIsTable = true;
                    break;
                case 0x810000:
                    eItemType = Item.eItemTypes.integer32table;
                    bIsTable = true;
                    break;
                case 0x810001:
                    eItemType = Item.eItemTypes.integer64table;
                    bIsTable = true;
                    break;
                case 0x1010000:
                    eItemType = Item.eItemTypes.stringtablebinary;
                    bIsTable = true;
                    break;
                case 0x800003:
                    eItemType = Item.eItemTypes.downtimer;
                    bIsTable = false;
                    break;
                case 0x800004:
                    eItemType = Item.eItemTypes.uptimer;
                    bIsTable = false;
                    break;
            }
            return;
        }

    }
}
