/*
 * Reads and writes individual controller values by sending one text command line at a time and
 * parsing the values of each reply in order. ReadSingleItems and WriteSingleItems each work on a
 * slice of an Item array: they clear every item's flags, then build a command per item, transmit
 * it, and read back a 16-bit result code followed by any data, which is stored in the item's
 * aryVariantReadWriteData along with its success flag and negated error code. Both hold objLock
 * for the whole batch and share the command and response buffers, which are reset before each
 * exchange. BuildWriteCommand turns command text, plus optional raw bytes, into one wire line for
 * the writer. The public Write... helpers wrap one prepared item around WriteSingleItems and map
 * its outcome to Success, CommunicationFault or ItemFault.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Pelsarix.Controller
{
    public partial class Controller : IDisposable
    {
        /// <summary>
        /// Reads the items from i32ItemListStartIndex through start plus count minus one, one
        /// command and reply per item. It returns ArgumentFault for a null array or a slice past
        /// the end, ItemFault for a type with no read command, and CommunicationFault when stray
        /// data is found or a reply times out. Any of these stops the batch at once. Success means
        /// only that every exchange completed; whether each item itself succeeded is in its flags.
        /// A count of zero sends nothing and returns Success.
        /// </summary>
        internal ErrorResponse ReadSingleItems(Item[] Items, int i32ItemListStartIndex, int i32NumberOfItemsToRead) 
        {
            // ASCII decoding is used for every text field in the replies; any byte above 127
            // becomes '?'.
            Encoding Enc = Encoding.ASCII;
            int i32Temp;
            short i16Result;
            string s;
           
            // The null check comes before the lock, so a null array is rejected without waiting on
            // other callers.
            if (Items == null)
            {
                LogErrorInformation("ReadSlowItems(); User offered a null list");
                return ErrorResponse.ArgumentFault;
            }

            lock (objLock)
            {
                // Example: an array of length 10 with start 8 and count 3 needs index 10, since 8
                // + 3 = 11 > 10, so nothing is sent and no flag is touched.
                if (Items.Length < (i32ItemListStartIndex + i32NumberOfItemsToRead))
                {
                    LogErrorInformation("ReadSlowItems(); User offered a list of length " + Items.Length.ToString() + " with a start index of " + i32ItemListStartIndex.ToString() + " and the number of items as " + i32NumberOfItemsToRead.ToString());
                    return ErrorResponse.ArgumentFault;
                }

                // All flags in the slice are cleared before any item is sent. If the batch stops
                // partway, the items not yet reached then read as unsuccessful with code 0 rather
                // than showing an earlier call's outcome.
                for (int i = 0; i < i32NumberOfItemsToRead; i++)
                {
                    Items[i + i32ItemListStartIndex].SetFlags(false, 0);
                }

                for(int i = i32ItemListStartIndex; i < i32ItemListStartIndex + i32NumberOfItemsToRead; i++)
                {
                    //Clear buffers
                    ResetCommandBuffer();
                    ResetResponseBuffer();
                    Item.eItemTypes theType;
                    //clear out and fault any bytes still remaining from previous operations
                    i32Temp = this.RemainingResponseBytes;
                    // The response buffer has just been reset, so any count here means a previous
                    // reply was not fully consumed. Parsing a new reply on top of it would pair
                    // fields with the wrong values.
                    if (i32Temp > 0)
                    {
                        LogErrorInformation("ReadSlowItems(); Fault due to extraneous data remaining in the receive buffer " + i32Temp.ToString()); //Fault and return here since we are indeterminate anyways
                        return ErrorResponse.CommunicationFault;
                    }
                    // Unread bytes on the socket before anything is sent cannot belong to this
                    // item's reply, so the batch stops instead of reading them as one.
                    i32Temp = Tcp.Available;
                    if (i32Temp != 0) //The TCP layer is returning byte count of available bytes on the socket
                    {
                        LogErrorInformation("ReadSlowItems(); Fault due to extraneous data remaining on the TCP socket " + i32Temp.ToString() + " bytes remaining. Or, possibly, the socket was abuptly closed.");
                        return ErrorResponse.CommunicationFault;
                    }

                    //Command
                    theType = Items[i].GetItemType();
                    // Each readable type maps to a fixed command text. getobjectinfo adds the
                    // item's tag, and getmessagequeue adds a message count. Any other type goes to
                    // default and ends the batch with ItemFault; items already read keep their
                    // results, and the rest stay cleared.
                    switch (theType)
                    {
                        case Item.eItemTypes.powerupclear:
                            AppendStringToCommand("A");
                            break;
                        case Item.eItemTypes.firmwareversion:
                            AppendStringToCommand("Rev");
                            break;
                        case Item.eItemTypes.partnumber:
                            AppendStringToCommand("$WhoAmI?");
                            break;
                        case Item.eItemTypes.stackdepth:
                            AppendStringToCommand("DEPTH EMITL86");
                            break;
                        case Item.eItemTypes.volatilememory:
                            AppendStringToCommand("AVAIL EMITL86");
                            break;
                        case Item.eItemTypes.nonvolatilememory:
                            AppendStringToCommand("PAVAIL EMITL86");
                            break;
                        case Item.eItemTypes.filememory:
                            AppendStringToCommand("0 FileSpaceFree EMITL86");
                            break;
                        case Item.eItemTypes.uptimeseconds:
                            AppendStringToCommand("GetSystemTime EMITL86");
                            break;
                        case Item.eItemTypes.strategyname:
                            AppendStringToCommand("FILENAME");
                            break;
                        case Item.eItemTypes.strategytimestamp:
                            AppendStringToCommand("TIMESTAMP");
                            break;
                        case Item.eItemTypes.strategydatestamp:
                            AppendStringToCommand("DATESTAMP");
                            break;
                        case Item.eItemTypes.autorunstatus:
                            AppendStringToCommand("AUTORUN@I EMITL86");
                            break;
                        case Item.eItemTypes.timedate:
                            AppendStringToCommand("PTIME .\"    \" PDATE");
                            break;
                        case Item.eItemTypes.chartsrunningcount:
                            AppendStringToCommand("ANY.TASKS?");
                            break;
                        case Item.eItemTypes.getobjectinfo:
                            // The tag is appended after one space exactly as GetTag returns it.
                            AppendStringToCommand("GET.OBJ.INFO " + Items[i].GetTag());
                            break;
                        case Item.eItemTypes.getmessagequeuecount:
                            AppendStringToCommand("ERRORCOUNT@ EMITL86");
                            break;
                        case Item.eItemTypes.getmessagequeue:
                            // The requested message count is capped at 1000; a request of 5000
                            // sends "0 1000 -1 MSG.READ". The cap keeps the request within the
                            // range the reply count is checked against below.
                            i32Temp = Items[i].objVariantArgument.i32;
                            i32Temp = Math.Min(1000, i32Temp);
                            // The count is written with the shared controller number format, the
                            // same format used for numbers in WriteSingleItems.
                            s = "0 " + i32Temp.ToString(globalControllerNumberFormat) + " -1 MSG.READ";
                            AppendStringToCommand(s);
                            break;
                        default:
                            LogErrorInformation("Invalid single value read type encountered at index " + i.ToString() + " type " + Items[i].ToString());
                            return ErrorResponse.ItemFault;
                    }
                    // The line ends with a CR before sending. The reply is then read by the
                    // GetValue calls below, each consuming the next value in the order the case
                    // lists them.
                    AppendCRToCommand();
                    TransmitCommand();

                    //Response
                    theType = Items[i].GetItemType();
                    // Every reply starts with a 16-bit result code, and zero means the controller
                    // accepted the command. For most types a nonzero code flags the item and moves
                    // on to the next one. The three strategy text types instead record an empty
                    // string as success, and getmessagequeue ends the whole batch.
                    switch (theType)
                    {
                        case Item.eItemTypes.powerupclear:
                            if (!GetValue(out i16Result, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); Power-Up-Clear command did not reply with a response (timed out).");
                                return ErrorResponse.CommunicationFault;
                            }
                            // A zero result marks the item successful; a nonzero code is
                            // recorded negated, computed as int, so a result of -3 records 3.
                            // short.MinValue becomes 32768 without overflow.
                            Items[i].SetFlags(i16Result == 0, -i16Result);
                            break;
                        case Item.eItemTypes.firmwareversion:
                        case Item.eItemTypes.partnumber:
                        case Item.eItemTypes.timedate:
                            if (!GetValue(out i16Result, eReceiveCountedMode.StripSize))
                            {
                                s = "ReadSingleItems(); " + Items[i].GetItemType().ToString() + " failed without a response.";
                                LogErrorInformation(s);
                                return ErrorResponse.CommunicationFault;
                            }
                            // A refused command is recorded with its code negated, and continue
                            // skips the rest of this case. If the controller sent more bytes after
                            // the code, the stray-data check at the top of the next pass catches
                            // them and faults the batch.
                            if (i16Result != 0)
                            {
                                Items[i].SetFlags(false, -i16Result);
                                continue;
                            }

                            // The text is whatever remains of the reply, read as one block. For
                            // example, if 7 bytes are left after the code, all 7 are read and
                            // decoded to a 7-character string.
                            i32Temp = this.RemainingResponseBytes;
                            byte[] aryData = null;
                            if (!GetValue(out aryData, i32Temp, eReceiveCountedMode.StripSize))
                            {
                                return ErrorResponse.CommunicationFault;
                            }
                            s = Enc.GetString(aryData, 0, aryData.Length);
                            // A new one-element data array replaces whatever the item held before,
                            // so earlier data is not mixed with this read.
                            Items[i].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[i].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[i].aryVariantReadWriteData[0].s = s;
                            Items[i].SetFlags(true, 0);
                            break;
                        case Item.eItemTypes.strategyname:
                        case Item.eItemTypes.strategytimestamp:
                        case Item.eItemTypes.strategydatestamp:
                            if (!GetValue(out i16Result, eReceiveCountedMode.StripSize))
                            {
                                s = "ReadSingleItems(); " + Items[i].GetItemType().ToString() + " failed without a response.";
                                LogErrorInformation(s);
                                return ErrorResponse.CommunicationFault;
                            }
                            // For strategy name, time stamp and date stamp, a nonzero code is not
                            // treated as an error. The item is marked successful with an empty
                            // string, so callers see success with no text rather than an error
                            // code.
                            if (i16Result != 0)
                            {
                                s = "";
                                Items[i].aryVariantReadWriteData = new Item.VariantData[1];
                                Items[i].aryVariantReadWriteData[0] = new Item.VariantData();
                                Items[i].aryVariantReadWriteData[0].s = s;
                                Items[i].SetFlags(true, 0);
                                continue;
                            }

                            // As with the other text types, the whole remainder of the reply is
                            // taken as the text.
                            int i32Length = this.RemainingResponseBytes;
                            byte[] aryStrategyText = null;
                            if (!GetValue(out aryStrategyText, i32Length, eReceiveCountedMode.StripSize))
                            {
                                s = "ReadSingleItems(); " + Items[i].GetItemType().ToString() + " failed retrieving data.";
                                LogErrorInformation(s);
                                return ErrorResponse.CommunicationFault;
                            }
                            s = Enc.GetString(aryStrategyText, 0, aryStrategyText.Length);
                            Items[i].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[i].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[i].aryVariantReadWriteData[0].s = s;
                            Items[i].SetFlags(true, 0);
                            break;
                        // These types answer with the result code and then one 32-bit integer,
                        // which is stored in the i32 field.
                        case Item.eItemTypes.stackdepth:
                        case Item.eItemTypes.volatilememory:
                        case Item.eItemTypes.nonvolatilememory:
                        case Item.eItemTypes.filememory:
                        case Item.eItemTypes.uptimeseconds:
                        case Item.eItemTypes.autorunstatus:
                        case Item.eItemTypes.getmessagequeuecount:
                            if (!GetValue(out i16Result, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " failed without a response.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (i16Result != 0)
                            {
                                Items[i].SetFlags(false, -i16Result);
                                continue;
                            }
                            // This call uses the 32-bit overload, so the value is read at full
                            // width and not as a second 16-bit code.
                            if (!GetValue(out i32Temp, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " failed without a response.");
                                return ErrorResponse.CommunicationFault;
                            }
                            Items[i].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[i].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[i].aryVariantReadWriteData[0].i32 = i32Temp;
                            Items[i].SetFlags(true, 0);
                            break;
                        case Item.eItemTypes.chartsrunningcount:
                            if (!GetValue(out i16Result, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " failed without a response.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (i16Result != 0)
                            {
                                Items[i].SetFlags(false, -i16Result);
                                continue;
                            }
                         
                            // The running chart count arrives as ASCII digits rather than a binary
                            // integer, so the rest of the reply is decoded and parsed.
                            i32Temp = this.RemainingResponseBytes;
                            byte[] aryDigits = null;
                            if (!GetValue(out aryDigits, i32Temp, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " failed without a response.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // int.Parse uses the current culture and throws FormatException on
                            // empty or non-numeric text. Such an exception leaves this method, and
                            // the lock is released as the lock block exits. Example: the bytes "3"
                            // give 3.
                            int i32Value = int.Parse(Enc.GetString(aryDigits, 0, aryDigits.Length));
                            Items[i].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[i].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[i].aryVariantReadWriteData[0].i32 = i32Value;
                            Items[i].SetFlags(true, 0);
                            break;
                        case Item.eItemTypes.getobjectinfo:
                            int i32Info0 = int.MinValue;
                            short i16Info1 = short.MinValue;
                            short i16Info2 = short.MinValue;
                            int i32Info3 = int.MinValue;
                            int i32Info4 = int.MinValue;
                            // The object info reply carries, after its code, five values in this
                            // order: int32, int16, int16, int32, int32. Each is read with the
                            // overload that matches its type.
                            if (!GetValue(out i16Result, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // For object info, a nonzero result (no such object) flags this
                            // item and the batch goes on.
                            if (i16Result != 0)
                            {
                                Items[i].SetFlags(false, -i16Result);
                                continue;
                            }
                            if (!GetValue(out i32Info0, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (!GetValue(out i16Info1, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (!GetValue(out i16Info2, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (!GetValue(out i32Info3, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (!GetValue(out i32Info4, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // The five values are stored in reply order as one int array, and the
                            // 16-bit ones are sign-extended. For example, an i16Info1 of -2 is
                            // stored as -2 in element 1.
                            int[] aryInfo = new int[5];
                            aryInfo[0] = i32Info0;
                            aryInfo[1] = i16Info1;
                            aryInfo[2] = i16Info2;
                            aryInfo[3] = i32Info3;
                            aryInfo[4] = i32Info4;
                            Items[i].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[i].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[i].aryVariantReadWriteData[0].i32ary = aryInfo;
                            Items[i].SetFlags(true, 0);
                            break;
                        // The message queue reply holds the result code and a message count. Each
                        // message then has its own code, an 8-byte date, an 8-byte time, severity,
                        // block id, line number, error code, I/O command, subcommand, and three
                        // strings, each string preceded by a 16-bit length.
                        case Item.eItemTypes.getmessagequeue:
                            if (!GetValue(out i16Result, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // Unlike the other reads, a nonzero code here ends the whole batch
                            // rather than flagging only this item.
                            if (i16Result != 0)
                            {
                                LogErrorInformation("Controller responded with an invalid result code.");
                                return ErrorResponse.CommunicationFault;
                            }
                            int i32MessageCount;
                            if (!GetValue(out i32MessageCount, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // The count comes from the wire, so it is bounded to 0..1000 before it
                            // sizes the array. 1000 is the same cap applied to the request above.
                            if (i32MessageCount < 0 || i32MessageCount > 1000)
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // A count of 0 gives an empty array, and the item is still marked
                            // successful.
                            MessageEntry[] aryMessages = new MessageEntry[i32MessageCount];
                            byte[] aryText;
                            short i16Length;
                            for (int j = 0; j < aryMessages.Length; j++)
                            {
                                aryMessages[j] = new MessageEntry();
                                if (!GetValue(out i16Result, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                // A nonzero code on any single message ends the batch with no log
                                // entry, and no partial message list is stored.
                                if (i16Result != 0)
                                {
                                    return ErrorResponse.CommunicationFault;
                                }
                                // Date and time are fixed 8-byte fields, read at that width and
                                // decoded as they stand without trimming.
                                if (!GetValue(out aryText, 8, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                aryMessages[j].sDate = Enc.GetString(aryText, 0, aryText.Length);
                                if (!GetValue(out aryText, 8, eReceiveCountedMode.StripSize))
                                {
                                    return ErrorResponse.CommunicationFault;
                                }
                                aryMessages[j].sTime = Enc.GetString(aryText, 0, aryText.Length);
                                // GetValue writes straight into the entry's members through out,
                                // which the language allows only for fields, not properties.
                                if (!GetValue(out aryMessages[j].i32Severity, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryMessages[j].i32BlockId, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryMessages[j].i32LineNumber, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryMessages[j].i16ErrorCode, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryMessages[j].i16IoCommand, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryMessages[j].i16SubCommand, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                // Each string is read in two steps: its 16-bit length, then
                                // exactly that many bytes. For example, a length of 5 followed by
                                // five bytes gives a 5-character name.
                                if (!GetValue(out i16Length, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryText, i16Length, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                aryMessages[j].sTaskName = Enc.GetString(aryText, 0, aryText.Length);
                                if (!GetValue(out i16Length, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryText, i16Length, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                aryMessages[j].sObjectNameOrMessage = Enc.GetString(aryText, 0, aryText.Length);
                                if (!GetValue(out i16Length, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryText, i16Length, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[i].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                aryMessages[j].sSubroutineName = Enc.GetString(aryText, 0, aryText.Length);
                            }
                            // The messages are attached only after all of them have been read. If
                            // a read fails partway, this item gets nothing from the reply and
                            // stays flagged unsuccessful.
                            Items[i].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[i].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[i].aryVariantReadWriteData[0].aryMessages = aryMessages;
                            Items[i].SetFlags(true, 0);
                            break;
                        default:
                            break;
                    }
                }
                
            }
            // Reached only when every item in the slice finished its exchange. Items refused by
            // the controller still carry false flags and their negated codes.
            return ErrorResponse.Success;
        }

        /// <summary>
        /// Writes each item with its own command lines while holding objLock for the whole batch;
        /// every line is answered by one int16 status. A table sends one line per element. Success
        /// means every exchange completed; per-item outcome is in each item's flags, with
        /// controller error codes stored negated and counted in i32Errors.
        /// </summary>
        internal ErrorResponse WriteSingleItems(Item[] Items, int i32ItemListStartIndex, int i32NumberOfItemsToWrite, out int i32Errors)
        {
            // Assigned first so that every return reports a count: zero on an argument fault, or
            // the errors counted so far when a later fault stops the batch.
            i32Errors = 0;

            // As in ReadSingleItems, a null array is rejected before the lock is taken.
            if (Items == null)
            {
                LogErrorInformation("WriteSingleItems(); User offered a null list");
                return ErrorResponse.ArgumentFault;
            }

            lock (objLock)
            {
                // Example: an array of length 4 with start 2 and count 3 needs index 4, since 2 +
                // 3 = 5 > 4, so this returns ArgumentFault before any flag is cleared.
                if (Items.Length < (i32ItemListStartIndex + i32NumberOfItemsToWrite))
                {
                    LogErrorInformation("WriteSingleItems(); User offered a list of length " + Items.Length.ToString() + " with a start index of " + i32ItemListStartIndex.ToString() + " and the number of items as " + i32NumberOfItemsToWrite.ToString());
                    return ErrorResponse.ArgumentFault;
                }

                // Clearing all flags first means that if the batch stops partway, the items not
                // yet written read as unsuccessful with code 0.
                for (int i = 0; i < i32NumberOfItemsToWrite; i++)
                {
                    Items[i + i32ItemListStartIndex].SetFlags(false, 0);
                }

                for (int i = i32ItemListStartIndex; i < i32ItemListStartIndex + i32NumberOfItemsToWrite; i++)
                {
                    // Each item may need several command lines (one per table element), so every
                    // line is built before anything is sent.
                    List<byte[]> listCommands = new List<byte[]>();
                    // objData is null when the item has no data array. Types that need no value,
                    // such as chart control, strategy start and stop, message clearing and the
                    // local-time date write, never read it.
                    Item.VariantData objData = (Items[i].aryVariantReadWriteData == null) ? null : Items[i].aryVariantReadWriteData[0];
                    string sTag = Items[i].GetTag();
                    // The controller-side start index is used only by the table types, to address
                    // each element.
                    int i32Start = Items[i].GetStartIndex();

                    //Command: the words are the ones WriteDataToInitTxtFile writes; table elements
                    // are taken from index 0 of the array for the controller's start index onward.
                    switch (Items[i].GetItemType())
                    {
                        // Integers are sent as the number, the tag, and then @!, all separated by
                        // single spaces.
                        case Item.eItemTypes.integer32:
                        case Item.eItemTypes.pinteger32:
                            listCommands.Add(BuildWriteCommand(objData.i32.ToString(globalControllerNumberFormat) + " " + sTag + " @!", null));
                            break;
                        case Item.eItemTypes.integer64:
                        case Item.eItemTypes.pinteger64:
                            // A 64-bit value has ".." appended to the number, with no space,
                            // before the tag.
                            listCommands.Add(BuildWriteCommand(objData.i64.ToString(globalControllerNumberFormat) + ".. " + sTag + " @!", null));
                            break;
                        case Item.eItemTypes.float32:
                        case Item.eItemTypes.pfloat32:
                        case Item.eItemTypes.uptimer:
                        case Item.eItemTypes.puptimer:
                        case Item.eItemTypes.downtimer:
                        case Item.eItemTypes.pdowntimer:
                            // Floats and both kinds of timer use the "e8" format: scientific
                            // notation with eight digits after the decimal point. For example, 1.5
                            // becomes 1.50000000e+000 when the shared format uses '.' as its
                            // decimal separator.
                            listCommands.Add(BuildWriteCommand(objData.f32.ToString("e8", globalControllerNumberFormat) + " " + sTag + " @!", null));
                            break;
                        case Item.eItemTypes.stringvariable:
                        case Item.eItemTypes.pstringvariable:
                            // The text follows an embedded CR, and BuildWriteCommand adds the
                            // final one. For example, tag sName with value abc becomes "sName
                            // $INN\rabc\r".
                            listCommands.Add(BuildWriteCommand(sTag + " $INN\r" + objData.s, null));
                            break;
                        case Item.eItemTypes.stringvariablebinary:
                        case Item.eItemTypes.pstringvariablebinary:
                            // Only the first row of by2daryBinaryStrings is sent, as the
                            // length-prefixed raw bytes after the command line.
                            listCommands.Add(BuildWriteCommand(sTag + " $#IN", objData.by2daryBinaryStrings[0]));
                            break;
                        case Item.eItemTypes.integer32table:
                        case Item.eItemTypes.pinteger32table:
                            // Array element j goes to controller index i32Start + j. For example,
                            // with start 10 and 3 elements, lines address 10, 11 and 12 with array
                            // values 0, 1 and 2. A count of zero builds no lines.
                            for (int j = 0; j < Items[i].GetNumberofElements(); j++)
                                listCommands.Add(BuildWriteCommand(objData.i32ary[j].ToString(globalControllerNumberFormat) + " " + (i32Start + j).ToString(globalControllerNumberFormat) + " " + sTag + " TABLE!", null));
                            break;
                        case Item.eItemTypes.integer64table:
                        case Item.eItemTypes.pinteger64table:
                            for (int j = 0; j < Items[i].GetNumberofElements(); j++)
                                listCommands.Add(BuildWriteCommand(objData.i64ary[j].ToString(globalControllerNumberFormat) + ".. " + (i32Start + j).ToString(globalControllerNumberFormat) + " " + sTag + " 2TABLE!", null));
                            break;
                        case Item.eItemTypes.float32table:
                        case Item.eItemTypes.pfloat32table:
                            for (int j = 0; j < Items[i].GetNumberofElements(); j++)
                                listCommands.Add(BuildWriteCommand(objData.f32ary[j].ToString("e8", globalControllerNumberFormat) + " " + (i32Start + j).ToString(globalControllerNumberFormat) + " " + sTag + " TABLE!", null));
                            break;
                        case Item.eItemTypes.stringtable:
                        case Item.eItemTypes.pstringtable:
                            for (int j = 0; j < Items[i].GetNumberofElements(); j++)
                                listCommands.Add(BuildWriteCommand((i32Start + j).ToString(globalControllerNumberFormat) + " " + sTag + " $TABLE@ $INN\r" + objData.sary[j], null));
                            break;
                        case Item.eItemTypes.stringtablebinary:
                        case Item.eItemTypes.pstringtablebinary:
                            for (int j = 0; j < Items[i].GetNumberofElements(); j++)
                                listCommands.Add(BuildWriteCommand((i32Start + j).ToString(globalControllerNumberFormat) + " " + sTag + " $TABLE@ $#IN", objData.by2daryBinaryStrings[j]));
                            break;
                        case Item.eItemTypes.startchart:
                        case Item.eItemTypes.pstartchart:
                            listCommands.Add(BuildWriteCommand(sTag + " START.CHART", null));
                            break;
                        case Item.eItemTypes.stopchart:
                        case Item.eItemTypes.pstopchart:
                            listCommands.Add(BuildWriteCommand(sTag + " STOP.CHART", null));
                            break;
                        case Item.eItemTypes.suspendchart:
                        case Item.eItemTypes.psuspendchart:
                            listCommands.Add(BuildWriteCommand(sTag + " SUSPEND.CHART", null));
                            break;
                        case Item.eItemTypes.continuechart:
                        case Item.eItemTypes.pcontinuechart:
                            listCommands.Add(BuildWriteCommand(sTag + " CONTINUE.CHART", null));
                            break;
                        case Item.eItemTypes.apoint:
                        case Item.eItemTypes.papoint:
                            listCommands.Add(BuildWriteCommand(objData.f32.ToString("e8", globalControllerNumberFormat) + " " + sTag + " EU!", null));
                            break;
                        case Item.eItemTypes.dpoint:
                        case Item.eItemTypes.pdpoint:
                            // The discrete state is sent as 1 for true and 0 for false.
                            listCommands.Add(BuildWriteCommand((objData.b ? "1" : "0") + " " + sTag + " STATE!", null));
                            break;
                        case Item.eItemTypes.writedatetimefromuserdata:
                        case Item.eItemTypes.writedatetimefromlocalpctime:
                            // Year, month, day, hour, minute and second, in that order.
                            DateTime dtNow = DateTime.Now;
                            // User data must supply at least six integers, in the order given
                            // above. The local-time variant reads DateTime.Now at the moment the
                            // command is built.
                            int[] i32aryDateTime = (Items[i].GetItemType() == Item.eItemTypes.writedatetimefromuserdata) ? objData.i32ary : new int[] { dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, dtNow.Second };
                            // The parts are joined with single spaces using the shared number
                            // format, and SET.DATETIME follows them.
                            listCommands.Add(BuildWriteCommand(string.Join(" ", Array.ConvertAll(i32aryDateTime, i32Part => i32Part.ToString(globalControllerNumberFormat))) + " SET.DATETIME", null));
                            break;
                        case Item.eItemTypes.startstrategy:
                            listCommands.Add(BuildWriteCommand("START.STRATEGY", null));
                            break;
                        case Item.eItemTypes.stopstrategy:
                            listCommands.Add(BuildWriteCommand("STOP.STRATEGY", null));
                            break;
                        case Item.eItemTypes.clearallmessages:
                            listCommands.Add(BuildWriteCommand("CLEAR.MESSAGES", null));
                            break;
                        // An unknown type stops the batch before its command is sent. Items
                        // already written keep their results, and later ones stay cleared.
                        default:
                            LogErrorInformation("Invalid single value write type encountered at index " + i.ToString() + " type " + Items[i].GetItemType().ToString());
                            return ErrorResponse.ItemFault;
                    }

                    //Response: one status per line; the first refused line ends the item.
                    short i16Result = 0;
                    // Each line is a separate exchange with its own int16 status. For example, if
                    // the second of three table lines is refused, the third is never sent and the
                    // item records the second line's code.
                    foreach (byte[] byaryCommandLine in listCommands)
                    {
                        ResetCommandBuffer();
                        ResetResponseBuffer();
                        // If a line does not fit the command buffer, the batch stops with
                        // ItemFault, and nothing of that line is sent.
                        if (!AppendBytesToCommand(byaryCommandLine, byaryCommandLine.Length))
                        {
                            LogErrorInformation("WriteSingleItems(); The command for item " + i.ToString() + " does not fit in the command buffer.");
                            return ErrorResponse.ItemFault;
                        }
                        TransmitCommand();
                        // A missing status ends the whole batch. Items already written keep their
                        // flags, and the error count so far is still reported.
                        if (!GetValue(out i16Result, eReceiveCountedMode.StripSize))
                        {
                            LogErrorInformation("WriteSingleItems(); " + Items[i].GetItemType().ToString() + " failed without a response.");
                            return ErrorResponse.CommunicationFault;
                        }
                        if (i16Result != 0)
                        {
                            break;
                        }
                    }
                    // i16Result holds the last status read, so it is zero either when every line
                    // was accepted or when the item built no lines, as a zero-length table does.
                    // Both cases count as success.
                    if (i16Result != 0)
                    {
                        Items[i].SetFlags(false, -i16Result);
                        i32Errors++;
                    }
                    else
                    {
                        Items[i].SetFlags(true, 0);
                    }
                }
            }
            return ErrorResponse.Success;
        }

        /// <summary>
        /// One command line ending in CR. With raw bytes, the line is followed by their 4-byte
        /// reversed length and the bytes themselves, as ReadObjectAttributeBitmask sends a name.
        /// </summary>
        internal static byte[] BuildWriteCommand(string sCommand, byte[] byaryRaw)
        {
            // ASCII encoding turns any character above 127 into '?', so text needing other
            // characters has to go through the raw-byte path.
            byte[] byaryLine = Encoding.ASCII.GetBytes(sCommand + "\r");
            if (byaryRaw == null)
            {
                return byaryLine;
            }
            // The size is the line, plus 4 length bytes, plus the raw bytes. For example, a 6-byte
            // line with 10 raw bytes gives 20 bytes: the length sits at offsets 6 to 9 and the
            // data starts at 10.
            byte[] byaryCommandLine = new byte[byaryLine.Length + 4 + byaryRaw.Length];
            Array.Copy(byaryLine, byaryCommandLine, byaryLine.Length);
            int i32ElementIndex = byaryLine.Length;
            // The length is written in reversed byte order. The ref index is then used as the
            // start of the raw copy, so it must end just past the four length bytes.
            Endian.FromValue(byaryRaw.Length, Endian.eByteOrdering.Internal, Endian.eByteOrdering.Reverse, ref byaryCommandLine, ref i32ElementIndex);
            Array.Copy(byaryRaw, 0, byaryCommandLine, i32ElementIndex, byaryRaw.Length);
            return byaryCommandLine;
        }

        /// <summary>
        /// Sets the controller clock from this machine's local time using one
        /// writedatetimefromlocalpctime item. objLock is taken here and again inside
        /// WriteSingleItems, which C# lock allows on the same thread. Any non-success from
        /// WriteSingleItems is reported as CommunicationFault, and a refused command as ItemFault.
        /// </summary>
        public ErrorResponse WriteControllerDateTimeUsingPcLocalTime()
        {
            lock (objLock)
            {
                Item.eItemTypes theType = Item.eItemTypes.writedatetimefromlocalpctime;
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].eType = theType;
                int i32Errors;
                // The error count is not needed here because the single item's bSuccess already
                // carries the outcome.
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Sends STOP.STRATEGY as one item and maps the result in the same way as the date-time
        /// helper.
        /// </summary>
        public ErrorResponse WriteStopControllerStrategy()
        {
            lock (objLock)
            {
                Item.eItemTypes theType = Item.eItemTypes.stopstrategy;
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].eType = theType;
                int i32Errors;
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Sends START.STRATEGY as one item, with the same mapping of results.
        /// </summary>
        public ErrorResponse WriteStartControllerStrategy()
        {
            lock (objLock)
            {
                Item.eItemTypes theType = Item.eItemTypes.startstrategy;
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].eType = theType;
                int i32Errors;
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Sends CLEAR.MESSAGES as one item, with the same mapping of results.
        /// </summary>
        public ErrorResponse WriteClearControllerMessageQueue()
        {
            lock (objLock)
            {
                Item.eItemTypes theType = Item.eItemTypes.clearallmessages;
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].eType = theType;
                int i32Errors;
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes an analog point value. Only the eu attribute is accepted; any other returns
        /// ArgumentFault before anything is sent. The pointer flag picks papoint or apoint, and
        /// WriteSingleItems sends the value with EU!.
        /// </summary>
        public ErrorResponse WriteAnalogPointAttribute(string sTag, bool bTagIsPointer, Item.eAnalogPointAttributes eAnalogAttribute, float f32Value)
        {
            lock (objLock)
            {
                Item.eItemTypes theType = bTagIsPointer ? Item.eItemTypes.papoint : Item.eItemTypes.apoint;
                if (eAnalogAttribute != Item.eAnalogPointAttributes.eu)
                {
                    return ErrorResponse.ArgumentFault;
                }
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].sTag = Item.AddTagExtension(sTag, theType);
                Items[0].eType = theType;
                Items[0].earyAnalogAttributes = new Item.eAnalogPointAttributes[1];
                Items[0].earyAnalogAttributes[0] = eAnalogAttribute;
                // The value goes into element 0 of a new data array, which WriteSingleItems reads
                // as objData.
                Items[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                Items[0].aryVariantReadWriteData[0].f32 = f32Value;
                int i32Errors;
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes a discrete point's state. Only the state attribute is accepted, and any other
        /// returns ArgumentFault before any exchange.
        /// </summary>
        public ErrorResponse WriteDiscretePointAttribute(string sTag, bool bTagIsPointer, Item.eDiscretePointAttributes eDiscreteAttribute, bool bState)
        {
            lock (objLock)
            {
                if (eDiscreteAttribute != Item.eDiscretePointAttributes.state)
                {
                    return ErrorResponse.ArgumentFault;
                }
                Item.eItemTypes theType = bTagIsPointer ? Item.eItemTypes.pdpoint : Item.eItemTypes.dpoint;
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].sTag = Item.AddTagExtension(sTag, theType);
                Items[0].eType = theType;
                Items[0].earyDiscreteAttributes = new Item.eDiscretePointAttributes[1];
                Items[0].earyDiscreteAttributes[0] = eDiscreteAttribute;
                Items[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                Items[0].aryVariantReadWriteData[0].b = bState;
                int i32Errors;
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes an up timer as a float. This helper does not take objLock itself, so the item is
        /// built outside the lock and only the exchange inside WriteSingleItems is held under it.
        /// </summary>
        public ErrorResponse WriteUpTimerVariable(string sTag, bool bTagIsPointer, float f32Value)
        {
            Item.eItemTypes theType = bTagIsPointer ? Item.eItemTypes.puptimer : Item.eItemTypes.uptimer;
            Item[] Items = NewItemList(1);
            Items[0].Reset();
            Items[0].sTag = Item.AddTagExtension(sTag, theType);
            Items[0].eType = theType;
            Items[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
            Items[0].aryVariantReadWriteData[0].f32 = f32Value;
            int i32Errors;
            if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
            {
                return ErrorResponse.CommunicationFault;
            }
            if (Items[0].bSuccess)
            {
                return ErrorResponse.Success;
            }
            return ErrorResponse.ItemFault;
        }

        /// <summary>
        /// Writes a down timer as a float, under objLock, using the same "e8" float format.
        /// </summary>
        public ErrorResponse WriteDownTimerVariable(string sTag, bool bTagIsPointer, float f32Value)
        {
            lock (objLock)
            {
                Item.eItemTypes theType = bTagIsPointer ? Item.eItemTypes.pdowntimer : Item.eItemTypes.downtimer;
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].sTag = Item.AddTagExtension(sTag, theType);
                Items[0].eType = theType;
                Items[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                Items[0].aryVariantReadWriteData[0].f32 = f32Value;
                int i32Errors;
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes one 32-bit float variable or pointer target, depending on bTagIsPointer.
        /// </summary>
        public ErrorResponse Write32BitFloatVariable(string sTag, bool bTagIsPointer, float f32Value)
        {
            lock (objLock)
            {
                Item.eItemTypes theType = bTagIsPointer ? Item.eItemTypes.pfloat32 : Item.eItemTypes.float32;
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].sTag = Item.AddTagExtension(sTag, theType);
                Items[0].eType = theType;
                Items[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                Items[0].aryVariantReadWriteData[0].f32 = f32Value;
                int i32Errors;
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes i32WriteLength elements, taken from index 0 of f32aryValues, to the controller
        /// from i32ControllerStartIndex onward. For example, values {1, 2, 3} with start 5 and
        /// length 2 send 1 to index 5 and 2 to index 6.
        /// </summary>
        public ErrorResponse Write32BitFloatTable(string sTag, bool bTagIsPointer, float[] f32aryValues, int i32ControllerStartIndex, int i32WriteLength)
        {
            lock (objLock)
            {
                Item.eItemTypes theType = bTagIsPointer ? Item.eItemTypes.pfloat32table : Item.eItemTypes.float32table;
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].sTag = Item.AddTagExtension(sTag, theType);
                Items[0].eType = theType;
                Items[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                Items[0].aryVariantReadWriteData[0].f32ary = f32aryValues;
                // The element count and start index are placed on the item for WriteSingleItems to
                // read back when it builds one line per element.
                Items[0].i32Elements = i32WriteLength;
                Items[0].i32ControllerStartIndex = i32ControllerStartIndex;
                int i32Errors;
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes one 32-bit integer variable or pointer target as a single @! command.
        /// </summary>
        public ErrorResponse Write32BitIntegerVariable(string sTag, bool bTagIsPointer, int i32Value)
        {
            lock (objLock)
            {
                Item.eItemTypes theType = bTagIsPointer ? Item.eItemTypes.pinteger32 : Item.eItemTypes.integer32;
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].sTag = Item.AddTagExtension(sTag, theType);
                Items[0].eType = theType;
                Items[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                Items[0].aryVariantReadWriteData[0].i32 = i32Value;
                int i32Errors;
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Writes integers from index 0 of i32aryValues to controller indexes
        /// i32ControllerStartIndex through start plus i32WriteLength minus one, one TABLE! line
        /// each. If any line is refused, the lines after it are not sent.
        /// </summary>
        public ErrorResponse Write32BitIntegerTable(string sTag, bool bTagIsPointer, int[] i32aryValues, int i32ControllerStartIndex, int i32WriteLength)
        {
            lock (objLock)
            {
                Item.eItemTypes theType = bTagIsPointer ? Item.eItemTypes.pinteger32table : Item.eItemTypes.integer32table;
                Item[] Items = NewItemList(1);
                Items[0].Reset();
                Items[0].sTag = Item.AddTagExtension(sTag, theType);
                Items[0].eType = theType;
                Items[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
                Items[0].aryVariantReadWriteData[0].i32ary = i32aryValues;
                Items[0].i32Elements = i32WriteLength;
                Items[0].i32ControllerStartIndex = i32ControllerStartIndex;
                int i32Errors;
                if (WriteSingleItems(Items, 0, 1, out i32Errors) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (Items[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }
    }
}
