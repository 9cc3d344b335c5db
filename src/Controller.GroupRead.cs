using System;
using System.Text;

namespace Pelsarix.Controller
{
  public partial class Controller : IDisposable
  {
    /// <summary>
    /// Reads items aryItems[start .. start+count-1] in one or more request/response exchanges, each
    /// holding as many items as fit in the command buffer. Returns ArgumentFault if the range runs
    /// past the array end, CommunicationFault on a closed socket, bad header, size mismatch or
    /// leftover bytes, and ItemFault for an item type or access version it cannot encode. An item
    /// read by an exchange that completed keeps its data and bSuccess even when a later exchange
    /// fails.
    /// </summary>
    public ErrorResponse ReadGroupItems(Item[] aryItems, int i32ItemListStartIndex, int i32NumberOfItemsToRead)  // Task complex types I,F,S,B synchronously via <GREAD>
    {
      // Starts true so the first pass through the inner loop clears both buffers and writes the
      // request header before any item is appended.
      bool bResetControllerCommandAndResponseBuffers = true;   // indicates that a command buffer has been sent or a response buffer has been received and its contents need to be removed and unprocessed to prepare for a subsequent command or response.
      int i32CurrentItemsIndex = i32ItemListStartIndex;
      // Counts the items already placed in a command, rising from 0 up to
      // i32NumberOfItemsToRead; the outer loop ends when it reaches that count.
      int i32NumberofItemsPlaced = 0;
      string sHeader = null;
      ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
      byte[] requestSignature = null;
      byte[] reponseSignature = null;
      // The whole exchange runs under objLock so that no other call can put bytes on the socket
      // between a request and the end of its response.
      lock (objLock)
      {
        if (!bTcpConnectionOpen)  //true in the constructor, the if a TCP exception occurs and its closed in the TCP receive and transmit functions.
        {
          LogErrorInformation("TCP connection to the controller is closed.");
          return ErrorResponse.CommunicationFault;
        }
        // With start 5 and count 10 the array needs at least 15 entries. A count of 0 passes this
        // check and skips both loops, so Success is returned without any traffic.
        if (aryItems.Length < i32ItemListStartIndex + i32NumberOfItemsToRead)
        {
          return ErrorResponse.ArgumentFault;
        }
        // Every requested item is marked unread before any traffic, so an early return leaves
        // items from unsent chunks with bSuccess false rather than holding older values.
        for (int i32Idx = 0; i32Idx < i32NumberOfItemsToRead; ++i32Idx)  // execute this once, sets all the items to indicate they where not processed in a <GREAD>
        {
          aryItems[i32Idx + i32ItemListStartIndex].SetFlags(false, 0);
        }
        // Each pass of this loop is one full request/response exchange. Passes repeat until every
        // requested item has been placed in a command that was sent.
        while (i32NumberofItemsPlaced < i32NumberOfItemsToRead)  // loop doesnt repeat for multiple useful data groups <GREAD> responses for one <GREAD> request or vise versa
        {
          int i32InitialItemsIndex = i32CurrentItemsIndex;
          bool bMaxCommandSizeNotReached = true;
          string sElementObjsResponseSignature = null;  // the complete signature response after the size field.
          // Items are appended until the command buffer reports it is full or until no items are
          // left.
          while (bMaxCommandSizeNotReached && i32NumberofItemsPlaced < i32NumberOfItemsToRead)
          {
            // Runs at the start of each chunk. It clears the buffers, makes sure the socket is
            // empty, and writes the header and sequence signature.
            if (bResetControllerCommandAndResponseBuffers)
            {
              ResetResponseBuffer();
              ResetCommandBuffer();
              // Bytes still waiting on the socket before a new request would be read as part of
              // this response, so any leftover data is treated as a fault.
              int i32DebugRemainingBytes = Tcp.Available;  // 20150213: Tested by spiking rcv side
              if (i32DebugRemainingBytes != 0)
              {
                LogErrorInformation("Fault due to extraneous data remaining on the TCP socket " + i32DebugRemainingBytes.ToString() + " bytes remaining. Or, possibly, the socket was abuptly closed.");
                return ErrorResponse.CommunicationFault;  // 20150213: Tested by spiking rcv side
              }
              // A new sequence ID for each chunk lets a late response from an earlier request be
              // told apart by its signature.
              int next = NextTxObjsSequenceID();
              sElementObjsResponseSignature = next.ToString(globalControllerNumberFormat);   // the tx portion of the response echo signature.  They dont specify a TX signature seperate from that used in the ox portion of teh <OXLIST> but if they did this should be for tx only.
              // The header holds the I/O freshness in seconds with three decimals, the access
              // command and a CR, then the signature the controller echoes back.
              string sElementObjsCommandSignature = f32IoFreshnessSeconds.ToString("N3", globalControllerNumberFormat) + " " + saryFastDataAccessCommands[(int)eFastDataAccessIndex] + "\r" + sElementObjsResponseSignature;
              // The expected echo is the command text followed directly by the sequence ID, with
              // no CR between them. It is compared byte for byte at both ends of the response.
              requestSignature = ascii.GetBytes(saryFastDataAccessCommands[(int)eFastDataAccessIndex] + sElementObjsResponseSignature);
              bMaxCommandSizeNotReached = AppendStringToCommand(sElementObjsCommandSignature);
              bResetControllerCommandAndResponseBuffers = false;
            }
            // Clears the flags again for the item about to be added. This matters for an item that
            // did not fit in the previous chunk and is now being added again.
            aryItems[i32CurrentItemsIndex].SetFlags(false, 0);  // initially sets all items flags to false to indicate they havent been processed.
            // Records on the item which access version was used, so later code knows the format of
            // its stored data.
            aryItems[i32CurrentItemsIndex].eDataAccessMethod = eFastDataAccessIndex;
            switch (aryItems[i32CurrentItemsIndex].GetItemType())
            {
              // 20120405: The documentation didn't say whether control charts are supposed to be "downloadable" so I assumed that they are not. Control charts tested OK.
              case Item.eItemTypes.integer32:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER
              case Item.eItemTypes.pinteger32:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER
              case Item.eItemTypes.integer64:
              case Item.eItemTypes.pinteger64:
              case Item.eItemTypes.float32:  // eCodeDataTypes.eFloatingPoint32:  // eITEM_FLOAT
              case Item.eItemTypes.pfloat32:  // eCodeDataTypes.eFloatingPoint32:  // eITEM_FLOAT
              case Item.eItemTypes.uptimer:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER
              case Item.eItemTypes.puptimer:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER
              case Item.eItemTypes.downtimer:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER
              case Item.eItemTypes.pdowntimer:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER
              case Item.eItemTypes.stringvariable:  // eCodeDataTypes.eString:  // eITEM_STRING
              case Item.eItemTypes.pstringvariable:  // eCodeDataTypes.eString:  // eITEM_STRING
              case Item.eItemTypes.chart:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER  : the docs don't say whether control charts are downloadable but I believe they must be or I wouldn't be able to download them individually with the <GET> message
              case Item.eItemTypes.pchart:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER
              case Item.eItemTypes.pid:  // eCodeDataTypes.eStructure:  // eITEM_PID
              case Item.eItemTypes.ppid:  // eCodeDataTypes.eStructure:  // eITEM_PID
              case Item.eItemTypes.stringvariablebinary:  // eCodeDataTypes.eArrayUint8:  // eITEM_STRING
              case Item.eItemTypes.pstringvariablebinary:  // eCodeDataTypes.eArrayUint8:  // eITEM_STRING
                // Scalar, string, timer, chart and PID items need only the tag, with a leading
                // space as separator.
                sHeader = " " + aryItems[i32CurrentItemsIndex].GetTag();
                bMaxCommandSizeNotReached = AppendStringToCommand(sHeader);
                break;
              // pending: "It might be helpful to see a Aout request in the Ethernet Packet so that we can approve it." which has not been done since the only protocol available with type struct Aout data is the XML protocol.
              case Item.eItemTypes.apoint:  // eCodeDataTypes.eArrayFloat32:  // eITEM_APOINT_ALL_FIELDS  requires entire dim=0 to be in a single request header, cant be more than 32 total for Ain's and 16 for Aout's and 32 indexes for Ain's.
              case Item.eItemTypes.papoint:  // eCodeDataTypes.eArrayFloat32:  // eITEM_APOINT_ALL_FIELDS
              {
                switch (eFastDataAccessIndex)
                {
                  case FastDataAccessEnumerations.Version1:  // v1.0 item header signature format
                    sHeader = " " + aryItems[i32CurrentItemsIndex].GetTag();
                    bMaxCommandSizeNotReached = AppendStringToCommand(sHeader);
                    break;
                  case FastDataAccessEnumerations.Version2:  // v2.0 item header signature format
                    // In version 2 the tag is followed by one byte per requested point attribute
                    // and a 0 terminator. For 3 attributes, 4 bytes go after the tag.
                    sHeader = " " + aryItems[i32CurrentItemsIndex].GetTag() + " ";  // space chars here are part of the command format.
                    byte[] byaryItemHeader = new byte[aryItems[i32CurrentItemsIndex].earyAnalogAttributes.Length + 1];
                    for (int i32AttributeIdx = 0; i32AttributeIdx < aryItems[i32CurrentItemsIndex].earyAnalogAttributes.Length; ++i32AttributeIdx)
                    {
                      byaryItemHeader[i32AttributeIdx] = (byte)aryItems[i32CurrentItemsIndex].earyAnalogAttributes[i32AttributeIdx];
                    }
                    byaryItemHeader[aryItems[i32CurrentItemsIndex].earyAnalogAttributes.Length] = 0;  // one more with 0 termination after all the attributes.
                    // The attribute bytes are appended as raw bytes, not as text, so that no
                    // character encoding changes them.
                    bMaxCommandSizeNotReached = AppendStringThenBytesToCommand(sHeader, byaryItemHeader, 0, aryItems[i32CurrentItemsIndex].earyAnalogAttributes.Length + 1);
                    break;
                  default:
                    return ErrorResponse.ItemFault;
                }
                break;
              }
              // vendor support: "You can set up another header \007DPOINT." revealing firmware bug. 5.33, pac control 9.01u
              case Item.eItemTypes.dpoint:  // eCodeDataTypes.eArrayInteger32:  // eITEM_DPOINT_ALL_FIELDS  requires entire dim=0 to be in a single request header, cant be more than 32 total for Ain's and 16 for Aout's and 32 indexes for Ain's.
              case Item.eItemTypes.pdpoint:  // eCodeDataTypes.eArrayInteger32:  // eITEM_PDPOINT_ALL_FIELDS
              {
                switch (eFastDataAccessIndex)
                {
                  case FastDataAccessEnumerations.Version1:  // v1.0 item header signature format
                    sHeader = " " + aryItems[i32CurrentItemsIndex].GetTag();
                    bMaxCommandSizeNotReached = AppendStringToCommand(sHeader);
                    break;
                  case FastDataAccessEnumerations.Version2:  // v2.0 item header signature format
                    sHeader = " " + aryItems[i32CurrentItemsIndex].GetTag() + " ";  // space chars here are part of the command format.
                    byte[] byaryItemHeader = new byte[aryItems[i32CurrentItemsIndex].earyDiscreteAttributes.Length + 1];
                    for (int i32AttributeIdx = 0; i32AttributeIdx < aryItems[i32CurrentItemsIndex].earyDiscreteAttributes.Length; ++i32AttributeIdx)
                    {
                      byaryItemHeader[i32AttributeIdx] = (byte)aryItems[i32CurrentItemsIndex].earyDiscreteAttributes[i32AttributeIdx];
                    }
                    byaryItemHeader[aryItems[i32CurrentItemsIndex].earyDiscreteAttributes.Length] = 0;  // one more with 0 termination after all the attributes.
                    bMaxCommandSizeNotReached = AppendStringThenBytesToCommand(sHeader, byaryItemHeader, 0, aryItems[i32CurrentItemsIndex].earyDiscreteAttributes.Length + 1);
                    break;
                  default:
                    return ErrorResponse.ItemFault;
                }
                break;
              }
              case Item.eItemTypes.integer32table:  // eCodeDataTypes.eArrayInteger32:  // eITEM_TABLE1
              case Item.eItemTypes.pinteger32table:  // eCodeDataTypes.eArrayInteger32:  // eITEM_TABLE1
              case Item.eItemTypes.integer64table:
              case Item.eItemTypes.pinteger64table:
              case Item.eItemTypes.float32table:  // eCodeDataTypes.eArrayFloat32:  // eITEM_TABLE2
              case Item.eItemTypes.pfloat32table:  // eCodeDataTypes.eArrayFloat32:  // eITEM_TABLE2
              case Item.eItemTypes.stringtable:  // eCodeDataTypes.eArrayOfCount:  // eITEM_TABLE3  .  background==> even though there are three table types Integer, Float and Strings each string has only a 1024 byte limit since there is a count field in front of each string followed by the string data so this is a single type.
              case Item.eItemTypes.pstringtable:  // eCodeDataTypes.eArrayOfCount:  // eITEM_TABLE3
              case Item.eItemTypes.stringtablebinary:  // eCodeDataTypes.eTableOfArrayUint8:  // eITEM_TABLE3
              case Item.eItemTypes.pstringtablebinary:  // eCodeDataTypes.eTableOfArrayUint8:  // eITEM_TABLE3
                // A table request is tag, start index and element count, each separated by a space
                // and formatted with the controller number format.
                sHeader = " " + aryItems[i32CurrentItemsIndex].GetTag() + " " + aryItems[i32CurrentItemsIndex].GetStartIndex().ToString(globalControllerNumberFormat) + " " + aryItems[i32CurrentItemsIndex].GetNumberofElements().ToString(globalControllerNumberFormat);  // space chars here are part of the command format.
                bMaxCommandSizeNotReached = AppendStringToCommand(sHeader);
                break;
              default:
                LogErrorInformation("Invalid group read item requested, index " + i32CurrentItemsIndex.ToString() + " item type " + aryItems[i32CurrentItemsIndex].GetItemType());
                return ErrorResponse.ItemFault;
            }
            // When the append reports the buffer full, the item is not counted, so the next chunk
            // starts again from that same index.
            if (!bMaxCommandSizeNotReached)  // that was the last one that fit so exit and send it now
            {
              break;  // exit the while loop that was adding items to the command.  This one didnt fit and will be the last item added to the next command message when it gets sent.
            }
            // Counting happens only after an item is accepted into the command, so
            // i32CurrentItemsIndex - i32InitialItemsIndex equals the number of items in this
            // request.
            ++i32NumberofItemsPlaced;  // otherwise keep adding commands
            ++i32CurrentItemsIndex;
          }
          // subtransaction = command/response tx/rcv
          int i32NumberofItemsSuccessfullyAdded = i32CurrentItemsIndex - i32InitialItemsIndex;
          // The closing CR ends the command and is added only after the last item has been
          // appended.
          AppendCRToCommand();
          TransmitCommand();  // 20150213 Tested Ok out of order by spiking recieve side.
          // Set right after sending so that the next chunk, if there is one, starts with clean
          // buffers and a new signature.
          bResetControllerCommandAndResponseBuffers = true;  // at this point the command and response buffers have been sent and received and thus they need to be emptied when the next invocation of this function occurs.
          short i16TransactionResponse;
          // The first value in the response is the transaction status. Any value other than 0
          // fails the whole call.
          if (false == GetValue(out i16TransactionResponse, eReceiveCountedMode.StripSize))  // parse <OXLFAIL> here
          {
            LogErrorInformation("Communication fault, like a timeout waiting for response data or a socket reset.");
            return ErrorResponse.CommunicationFault;
          }
          if (i16TransactionResponse != 0)
          {
            LogErrorInformation("Communication fault, i16Response " + i16TransactionResponse.ToString());
            return ErrorResponse.CommunicationFault;
          }
          reponseSignature = null;
          // The response repeats the request signature. A mismatch means the reply belongs to some
          // other request.
          if (false == GetValue(out reponseSignature, requestSignature.Length, eReceiveCountedMode.StripErrorSize))  // read and verify the header signature matches as per spec.
          {
            LogErrorInformation("Short Data Response, Timed out waiting for more data.");
            return ErrorResponse.CommunicationFault;
          }
          // Bytes are compared one by one, so a CR or any other byte in the signature is matched
          // exactly.
          for (int i = 0; i < requestSignature.Length; ++i)  // This was originally a string comparison but would fail if the header contained a |\r| character and display might also suffer.
          {
            if (reponseSignature[i] != requestSignature[i])
            {
              LogErrorInformation("Response Signature Mismatch.");
              return ErrorResponse.CommunicationFault;
            }
          }
          // parse <OX1> thru </OXLIST> here
          // exit if can't parse valid primatives from the response in the response while loop below.
          int i32ObjectSize;
          int i32DiscardedResponse;
          // Responses come back in the same order as the items in the request, and each one starts
          // with a size field. Error codes arrive in that same size field.
          for (int i = 0; i < i32NumberofItemsSuccessfullyAdded; ++i)
          {
            // The size value is either a real byte count or one of the error markers checked
            // below.
            if (false == GetValue(out i32ObjectSize, eReceiveCountedMode.StripErrorSize))  // read object size.
            {
              LogErrorInformation("Communication timeout or socket error waiting for object size data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
              return ErrorResponse.CommunicationFault;
            }
            switch (aryItems[i32InitialItemsIndex + i].GetItemType())
            {
              case Item.eItemTypes.integer32:  // bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.pinteger32:  // bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.chart:  // bNATIVE_TYPE_INTEGER:  // control chart ID is transmitted as an integer.
              case Item.eItemTypes.pchart:  // bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.integer64:
              case Item.eItemTypes.pinteger64:
              case Item.eItemTypes.float32:  // bNATIVE_TYPE_FLOAT:
              case Item.eItemTypes.pfloat32:  // bNATIVE_TYPE_FLOAT:
              case Item.eItemTypes.uptimer:  // bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.puptimer:  // bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.downtimer:  // bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.pdowntimer:  // bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.stringvariable:  // bNATIVE_TYPE_STRING:
              case Item.eItemTypes.pstringvariable:  // bNATIVE_TYPE_STRING:
              case Item.eItemTypes.pid:  // bNATIVE_TYPE_STRUCT:
              case Item.eItemTypes.ppid:  // bNATIVE_TYPE_STRUCT:
              case Item.eItemTypes.stringvariablebinary:  // bNATTYPED_ARR_UINT8
              case Item.eItemTypes.pstringvariablebinary:  // bNATTYPED_ARR_UINT8
                // If the size is not an error marker, the code breaks out to the second switch to
                // read the data. If it is, the item stays failed with the code stored and no data
                // is read.
                if (i32constObjectNotFound != i32ObjectSize
                  && i32constNullPointer != i32ObjectSize)  // response was not an error response, read the data below.
                {
                  break;
                }
                aryItems[i32InitialItemsIndex + i].SetFlags(false, i32ObjectSize);
                continue;  // don't read data.
              case Item.eItemTypes.apoint:  // bNATIVE_TYPE_FLOAT:  // 32 point-fields
              case Item.eItemTypes.papoint:  // bNATIVE_TYPE_FLOAT:  // 32 point-fields
              case Item.eItemTypes.dpoint:  // bNATIVE_TYPE_INTEGER:  // 32 point-fields
              case Item.eItemTypes.pdpoint:  // bNATIVE_TYPE_INTEGER: // 32 point-field
                // This chooses on DataAccessMethod, while the request was built from
                // eFastDataAccessIndex.
                switch (DataAccessMethod)
                {
                  case FastDataAccessEnumerations.Version1:  // Version 1.0 response item object is an array of up to 32 integers.
                    if (i32constObjectNotFound != i32ObjectSize  // response was not an error response.
                      && i32constNullPointer != i32ObjectSize)  // response was not an error response.
                    {
                      break;
                    }
                    aryItems[i32InitialItemsIndex + i].SetFlags(false, i32ObjectSize);
                    continue;  // read one response item.         
                  case FastDataAccessEnumerations.Version2:  // Version 2.0 response item object is an array of an undefined and potentially variable number of integers.
                    if (i32constObjectNotFound != i32ObjectSize  // response was not an error response.
                      && i32constNullPointer != i32ObjectSize)  // response was not an error response.
                    {
                      break;
                    }
                    else
                    {
                      // In version 2 a failed point reply still carries one value after the error
                      // size. That value is read and discarded so that the next item starts at the
                      // right place in the stream.
                      if (false == GetValue(out i32DiscardedResponse, eReceiveCountedMode.StripErrorSize))  // read the faulted object response.
                      {
                        LogErrorInformation("Communication timeout or socket error waiting for faulted table point object, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                        return ErrorResponse.CommunicationFault;
                      }
                      aryItems[i32InitialItemsIndex + i].SetFlags(false, i32ObjectSize);
                      continue;  // read one response item.         
                    }
                }
                break;
              case Item.eItemTypes.integer32table:  // bNATIVE_TYPE_INTEGER32  // tables
              case Item.eItemTypes.pinteger32table:  // bNATIVE_TYPE_INTEGER32  // tables
              case Item.eItemTypes.integer64table:
              case Item.eItemTypes.pinteger64table:
              case Item.eItemTypes.float32table:  // bNATIVE_TYPE_FLOAT  // tables
              case Item.eItemTypes.pfloat32table:  // bNATIVE_TYPE_FLOAT  // tables
              case Item.eItemTypes.stringtable:  // bNATIVE_TYPE_STRING  // tables
              case Item.eItemTypes.pstringtable:
              case Item.eItemTypes.stringtablebinary:  // bNATIVE_TYPE_STRING  // tables
              case Item.eItemTypes.pstringtablebinary:  // bNATIVE_TYPE_STRING  // tables
              {
                // For tables, a bad index, a missing object or a null pointer all mean no table
                // data follows.
                if (i32constInvalidTableIndex != i32ObjectSize  // response was not an error code response since an error code is transmitted this size.
                  && i32constObjectNotFound != i32ObjectSize  // controller error response object size.
                  && i32constNullPointer != i32ObjectSize  // controller error response object size.
                  )
                {
                  break;
                }
                aryItems[i32InitialItemsIndex + i].SetFlags(false, i32ObjectSize);
                // For a missing object or null pointer, two more values follow and both are
                // discarded. An invalid table index is followed by no extra values.
                if ((i32constObjectNotFound == i32ObjectSize  // controller error response object size.
                  || i32constNullPointer == i32ObjectSize // controller error response object size.
                  ) && (false == GetValue(out i32DiscardedResponse, eReceiveCountedMode.StripErrorSize)  // read object size.
                  || false == GetValue(out i32DiscardedResponse, eReceiveCountedMode.StripErrorSize)))  // read object size.
                {
                  LogErrorInformation("Communication timeout or socket error waiting for faulted table object response, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                  return ErrorResponse.CommunicationFault;
                }
                continue;
              }
              // An unknown type in this switch skips only that item. Nothing for it is read from
              // the stream, and the item stays unsuccessful.
              default:
                // option==exit ===> the entire transaction fails if any items reference an unsupported item
                continue;  // option==continue ==> ignore a read error on an individual item, leave the transaction close intact with valid data and leave it to developer to determine what errors they would like to detect and how.
            }  // first switch - type attribute discrimination and unsupported type handling.
            // This point is reached only with a good size. Each case checks that the size fits the
            // type before it reads any bytes.
            switch (aryItems[i32InitialItemsIndex + i].GetItemType())
            {
              case Item.eItemTypes.integer32:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.pinteger32:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.chart:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER bNATIVE_TYPE_INTEGER:  // control chart ID is transmitted as an integer.
              case Item.eItemTypes.pchart:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER bNATIVE_TYPE_INTEGER:
              {
                // A 32-bit integer, or a chart ID sent as an integer, must report 4 bytes.
                if (4 != i32ObjectSize)  // controller object size mismatch.
                {
                  LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                  return ErrorResponse.CommunicationFault;
                }
                int i32ResponseData;
                if (false == GetValue(out i32ResponseData, eReceiveCountedMode.StripErrorSize))
                {
                  LogErrorInformation("Communication timeout or socket error while retrieving object size data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                  return Controller.ErrorResponse.CommunicationFault;
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].i32 = i32ResponseData;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              case Item.eItemTypes.integer64:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.pinteger64:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER bNATIVE_TYPE_INTEGER:
              {
                if (8 != i32ObjectSize)  // controller object size mismatch.
                {
                  LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                  return ErrorResponse.CommunicationFault;
                }
                long i64ResponseData;
                if (false == GetValue(out i64ResponseData, eReceiveCountedMode.StripErrorSize))
                {
                  LogErrorInformation("Communication timeout or socket error while retrieving object data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                  return Controller.ErrorResponse.CommunicationFault;
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].i64 = i64ResponseData;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              case Item.eItemTypes.float32:  // eCodeDataTypes.eFloatingPoint32:  // eITEM_FLOAT bNATIVE_TYPE_FLOAT:
              case Item.eItemTypes.pfloat32:  // eCodeDataTypes.eFloatingPoint32:  // eITEM_FLOAT bNATIVE_TYPE_FLOAT:
              // Timer items are read as 32-bit floats here, even though they were grouped with the
              // integers in the size switch.
              case Item.eItemTypes.uptimer:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.puptimer:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.downtimer:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER bNATIVE_TYPE_INTEGER:
              case Item.eItemTypes.pdowntimer:  // eCodeDataTypes.eInteger32:  // eITEM_INTEGER bNATIVE_TYPE_INTEGER:
              {
                if (4 != i32ObjectSize)  // controller object size mismatch.
                {
                  LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                  return ErrorResponse.CommunicationFault;
                }
                float f32ResponseData;
                if (false == GetValue(out f32ResponseData, eReceiveCountedMode.StripErrorSize))
                {
                  LogErrorInformation("Communication timeout or socket error while retrieving object data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                  return Controller.ErrorResponse.CommunicationFault;
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].f32 = f32ResponseData;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              case Item.eItemTypes.apoint:  // eCodeDataTypes.eArrayFloat32:  // eITEM_APOINT_ALL_FIELDS bNATIVE_TYPE_FLOAT  // 32 point-fields
              case Item.eItemTypes.papoint:  // eCodeDataTypes.eArrayFloat32:  // eITEM_APOINT_ALL_FIELDS bNATIVE_TYPE_FLOAT  // 32 point-fields
                switch (eFastDataAccessIndex)
                {
                  case FastDataAccessEnumerations.Version2:  // received an array of unspecified fields.
                    // In version 2 a point reply is 4 bytes per requested attribute. For 3
                    // attributes the size must be 12.
                    if (4 * (aryItems[i32InitialItemsIndex + i].earyAnalogAttributes.Length) != i32ObjectSize)  // controller object size mismatch.  These are floats not ints.
                    {
                      LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                      return ErrorResponse.CommunicationFault;
                    }
                    float[] f32aryResponseData = new float[aryItems[i32InitialItemsIndex + i].earyAnalogAttributes.Length];
                    for (int attributeIdx = 0; attributeIdx < f32aryResponseData.Length; ++attributeIdx)
                    {
                      float f32ResponseData;
                      if (false == GetValue(out f32ResponseData, eReceiveCountedMode.StripErrorSize))
                      {
                        LogErrorInformation("Communication timeout or socket error while retrieving object data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                        return Controller.ErrorResponse.CommunicationFault;
                      }
                      f32aryResponseData[attributeIdx] = f32ResponseData;
                    }
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].f32ary = f32aryResponseData;
                    aryItems[i32InitialItemsIndex + i].bSuccess = true;
                    break;
                  case FastDataAccessEnumerations.Version1:  // received the fields of a table.   THIS IS OBSOLETE and should never have been implemented because you cant address the fields generically like the newer version implements.
                  {
                    // A version 1 point reply must report a size of exactly 31, which is then read
                    // as a whole DataPointInformation.
                    if (DataPointInformation.ThisObjectSize != i32ObjectSize)  // controller object size mismatch.
                    {
                      LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                      return ErrorResponse.CommunicationFault;
                    }
                    DataPointInformation apobj;
                    if (false == GetValue(out apobj))
                    {
                      LogErrorInformation("Communication timeout or socket error while retrieving object data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                      return Controller.ErrorResponse.CommunicationFault;
                    }
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].apoint = apobj;
                    aryItems[i32InitialItemsIndex + i].bSuccess = true;
                    break;
                  }
                  default:
                    return ErrorResponse.ItemFault;
                }
                break;  // this separation isn't intentional. I just need to work out the atomic operations needed and implement the others on top of these.
              case Item.eItemTypes.dpoint:  // eCodeDataTypes.eArrayInteger32:  // eITEM_DPOINT_ALL_FIELDS bNATIVE_TYPE_INTEGER:  // 32 point-fields
              case Item.eItemTypes.pdpoint:  // eCodeDataTypes.eArrayInteger32:  // eITEM_PDPOINT_ALL_FIELDS bNATIVE_TYPE_INTEGER:  // 32 point-field
                switch (eFastDataAccessIndex)
                {
                  case FastDataAccessEnumerations.Version2:  // received an array of unspecified fields.
                    if (4 * (aryItems[i32InitialItemsIndex + i].earyDiscreteAttributes.Length) != i32ObjectSize)  // controller object size mismatch.
                    {
                      LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                      return ErrorResponse.CommunicationFault;
                    }
                    int[] i32aryResponseData = new int[aryItems[i32InitialItemsIndex + i].earyDiscreteAttributes.Length];
                    for (int attributeIdx = 0; attributeIdx < i32aryResponseData.Length; ++attributeIdx)
                    {
                      int i32ResponseData;
                      if (false == GetValue(out i32ResponseData, eReceiveCountedMode.StripErrorSize))
                      {
                        LogErrorInformation("Communication timeout or socket error while retrieving object data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                        return Controller.ErrorResponse.CommunicationFault;
                      }
                      i32aryResponseData[attributeIdx] = i32ResponseData;
                    }
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].i32ary = i32aryResponseData;
                    aryItems[i32InitialItemsIndex + i].bSuccess = true;
                    break;
                  case FastDataAccessEnumerations.Version1:  // received the fields of a table.   THIS IS OBSOLETE and should never have been implemented because you cant address the fields generically like the newer version implements.
                  {
                    if (DataPointInformation.ThisObjectSize != i32ObjectSize)  // controller object size mismatch.
                    {
                      LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                      return ErrorResponse.CommunicationFault;
                    }
                    DataPointInformation dpobj;
                    if (false == GetValue(out dpobj))
                    {
                      LogErrorInformation("Communication timeout or socket error while retrieving object data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                      return Controller.ErrorResponse.CommunicationFault;
                    }
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                    aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].dpoint = dpobj;
                    aryItems[i32InitialItemsIndex + i].bSuccess = true;
                    break;
                  }
                  default:
                    LogErrorInformation("Invalid item issued to ReadGroupItems() " + aryItems[i32InitialItemsIndex + i].eType.ToString());
                    return ErrorResponse.ItemFault;
                }
                break;  // this separation isn't intentional. I just need to work out the atomic operations needed and implement the others on top of these.
              case Item.eItemTypes.pid:  // eCodeDataTypes.eStructure:  // eITEM_PID bNATIVE_TYPE_STRUCT:
              case Item.eItemTypes.ppid:  // eCodeDataTypes.eStructure:  // eITEM_PID bNATIVE_TYPE_STRUCT:
              {
                // A PID reply must match PacPid.ThisObjectSize exactly before the structure is
                // read.
                if (PacPid.ThisObjectSize != i32ObjectSize)  // controller object size mismatch.
                {
                  LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                  return ErrorResponse.CommunicationFault;
                }
                PacPid pidobj;
                if (false == GetValue(out pidobj))
                {
                  LogErrorInformation("Communication timeout or socket error while retrieving object data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                  return Controller.ErrorResponse.CommunicationFault;
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].pid = pidobj;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              case Item.eItemTypes.stringvariable:  // eCodeDataTypes.eString:  // eITEM_STRING:  // strings
              case Item.eItemTypes.pstringvariable:  // eCodeDataTypes.eString:  // eITEM_STRING:  // strings
              {
                // Strings up to 1024 bytes are read in full. The check does not reject a negative
                // size.
                if (1024 < i32ObjectSize)  // controller object size mismatch.
                {
                  LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                  return ErrorResponse.CommunicationFault;
                }
                byte[] byaryResponseAscii = null;  // allocate full object size response and convert back down to ascii.
                if (false == GetValue(out byaryResponseAscii, i32ObjectSize, eReceiveCountedMode.StripErrorSize))
                {
                  LogErrorInformation("Communication timeout or socket error while retrieving object data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                  return Controller.ErrorResponse.CommunicationFault;
                }
                string sResponseData;
                // A failed conversion stores an empty string and still marks the item as
                // successful, so one bad string does not abort the batch.
                try
                {
                  sResponseData = ascii.GetString(byaryResponseAscii, 0, byaryResponseAscii.Length);
                }
                catch
                {
                  sResponseData = "";
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].s = sResponseData;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              case Item.eItemTypes.stringvariablebinary:  // eCodeDataTypes.eArrayUint8:  // eITEM_STRING:  // strings
              case Item.eItemTypes.pstringvariablebinary:  // eCodeDataTypes.eArrayUint8:  // eITEM_STRING:  // strings
              {
                if (1024 < i32ObjectSize)  // controller object size mismatch.
                {
                  LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                  return ErrorResponse.CommunicationFault;
                }
                // A binary string is stored as a one-row jagged array so that it shares the
                // storage form of binary string tables.
                byte[][] by2daryResponseBinary = new byte[1][];  // allocate full object size response.
                if (false == GetValue(out by2daryResponseBinary[0], i32ObjectSize, eReceiveCountedMode.StripErrorSize))  // actual length of the received array.
                {
                  LogErrorInformation("Communication timeout or socket error while retrieving object data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                  return Controller.ErrorResponse.CommunicationFault;
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].by2daryBinaryStrings = by2daryResponseBinary;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              case Item.eItemTypes.integer32table:  // eCodeDataTypes.eArrayInteger32:  // eITEM_TABLE1 bNATIVE_TYPE_INTEGER32:  // tables
              case Item.eItemTypes.pinteger32table:  // eCodeDataTypes.eArrayInteger32:  // eITEM_TABLE1 bNATIVE_TYPE_INTEGER32:  // tables
              {
                // An integer table reply must be 4 bytes for each requested element. For 10
                // elements the size must be 40.
                if (4 * aryItems[i32InitialItemsIndex + i].GetNumberofElements() != i32ObjectSize)  // controller object size mismatch.
                {
                  LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                  return ErrorResponse.CommunicationFault;
                }
                int[] i32aryResponseData = new int[aryItems[i32InitialItemsIndex + i].GetNumberofElements()];
                for (int j = 0; j < i32aryResponseData.Length; ++j)
                {
                  int i32ResponseData;
                  if (false == GetValue(out i32ResponseData, eReceiveCountedMode.StripErrorSize))
                  {
                    LogErrorInformation("Communication timeout or socket error while retrieving data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                    return Controller.ErrorResponse.CommunicationFault;
                  }
                  i32aryResponseData[j] = i32ResponseData;
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].i32ary = i32aryResponseData;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              case Item.eItemTypes.integer64table:  // eCodeDataTypes.eArrayInteger32:  // eITEM_TABLE1 bNATIVE_TYPE_INTEGER32:  // tables
              case Item.eItemTypes.pinteger64table:  // eCodeDataTypes.eArrayInteger32:  // eITEM_TABLE1 bNATIVE_TYPE_INTEGER32:  // tables
              {
                // A 64-bit table uses 8 bytes per element. For 10 elements the size must be 80.
                if (8 * aryItems[i32InitialItemsIndex + i].GetNumberofElements() != i32ObjectSize)  // controller object size mismatch.
                {
                  LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                  return ErrorResponse.CommunicationFault;
                }
                long[] i64aryResponseData = new long[aryItems[i32InitialItemsIndex + i].GetNumberofElements()];
                for (int j = 0; j < i64aryResponseData.Length; ++j)
                {
                  long i64ResponseData;
                  if (false == GetValue(out i64ResponseData, eReceiveCountedMode.StripErrorSize))
                  {
                    LogErrorInformation("Communication timeout or socket error while retrieving data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                    return Controller.ErrorResponse.CommunicationFault;
                  }
                  i64aryResponseData[j] = i64ResponseData;
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].i64ary = i64aryResponseData;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              case Item.eItemTypes.float32table:  // eCodeDataTypes.eArrayFloat32:  // eITEM_TABLE2 bNATIVE_TYPE_FLOAT:  // tables
              case Item.eItemTypes.pfloat32table:  // eCodeDataTypes.eArrayFloat32:  // eITEM_TABLE2 bNATIVE_TYPE_FLOAT:  // tables
              {
                if (4 * aryItems[i32InitialItemsIndex + i].GetNumberofElements() != i32ObjectSize)  // controller object size mismatch.
                {
                  LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                  return ErrorResponse.CommunicationFault;
                }
                float[] f32aryResponseData = new float[aryItems[i32InitialItemsIndex + i].GetNumberofElements()];
                for (int j = 0; j < f32aryResponseData.Length; ++j)
                {
                  float f32ResponseData;
                  if (false == GetValue(out f32ResponseData, eReceiveCountedMode.StripErrorSize))
                  {
                    LogErrorInformation("Communication timeout or socket error while retrieving data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                    return Controller.ErrorResponse.CommunicationFault;
                  }
                  f32aryResponseData[j] = f32ResponseData;
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].f32ary = f32aryResponseData;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              case Item.eItemTypes.stringtable:  // eCodeDataTypes.eArrayOfCount:  // eITEM_TABLE3 bNATIVE_TYPE_STRING:  // tables.  The string tables don't have a total size field before the interated size fields so are a special case.  but character data is otherwiase treated as a table.
              case Item.eItemTypes.pstringtable:  // eCodeDataTypes.eArrayOfCount:  // eITEM_TABLE3 bNATIVE_TYPE_STRING:  // tables.  The string tables don't have a total size field before the interated size fields so are a special case.  but character data is otherwiase treated as a table.
              {
                // String tables have no total size. The size already read is the length of the
                // first string, and each later string carries its own size field.
                bool bFirstIteration = true;
                string[] saryResponseData = new string[aryItems[i32InitialItemsIndex + i].GetNumberofElements()];
                for (int j = 0; j < saryResponseData.Length; ++j)
                {
                  if (false == bFirstIteration)
                  {
                    if (false == GetValue(out i32ObjectSize, eReceiveCountedMode.StripErrorSize))  // read object size as part of the data stream selectively in the iteration operation -- each string read is preceeded by its its size.
                    {
                      LogErrorInformation("Communication timeout or socket error while retrieving object data size, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                      return ErrorResponse.CommunicationFault;
                    }
                  }
                  bFirstIteration = false;
                  // Each string must be between 0 and 1024 bytes. Any other size aborts the whole
                  // call, because the stream position can no longer be trusted.
                  if (0 <= i32ObjectSize && 1024 >= i32ObjectSize)  // each string is limited to 1024 characters.
                  {
                    byte[] byaryResponseAscii = null;  // allocate full object size response and convert back down to ascii.
                    if (false == GetValue(out byaryResponseAscii, i32ObjectSize, eReceiveCountedMode.StripErrorSize))
                    {
                      LogErrorInformation("Communication timeout or socket error while retrieving data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                      return Controller.ErrorResponse.CommunicationFault;
                    }
                    try
                    {
                      saryResponseData[j] = ascii.GetString(byaryResponseAscii, 0, byaryResponseAscii.Length);
                    }
                    catch
                    {
                      saryResponseData[j] = "";  // this shouldnt happen but this logic is intended to prevent faulted transactions as a result of broken string conversion so leave the data intact and set the data value to something valid.
                    }
                    continue;
                  }
                  else
                  {
                    LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                    return ErrorResponse.CommunicationFault;  // controller object size mismatch.
                  }
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].sary = saryResponseData;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              case Item.eItemTypes.stringtablebinary:  // eCodeDataTypes.eTableOfArrayUint8:  // eITEM_TABLE3 bNATIVE_TYPE_STRING:  // tables.  The string tables don't have a total size field before the interated size fields so are a special case.  but character data is otherwiase treated as a table.
              case Item.eItemTypes.pstringtablebinary:  // eCodeDataTypes.eTableOfArrayUint8:  // eITEM_TABLE3 bNATIVE_TYPE_STRING:  // tables.  The string tables don't have a total size field before the interated size fields so are a special case.  but character data is otherwiase treated as a table.
              {
                bool bFirstIteration = true;
                // Uses the same layout as string tables, but each row is kept as raw bytes and not
                // converted to ASCII.
                byte[][] by2daryResponseData = new byte[aryItems[i32InitialItemsIndex + i].GetNumberofElements()][];
                for (int j = 0; j < by2daryResponseData.Length; ++j)
                {
                  if (false == bFirstIteration)
                  {
                    if (false == GetValue(out i32ObjectSize, eReceiveCountedMode.StripErrorSize))  // read object size as part of the data stream selectively in the iteration operation -- each string read is preceeded by its its size.
                    {
                      LogErrorInformation("Communication timeout or socket error while retrieving object data size, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                      return ErrorResponse.CommunicationFault;
                    }
                  }
                  bFirstIteration = false;
                  if (0 <= i32ObjectSize && 1024 >= i32ObjectSize)  // each string is limited to 1024 characters.
                  {
                    if (false == GetValue(out by2daryResponseData[j], i32ObjectSize, eReceiveCountedMode.StripErrorSize))
                    {
                      LogErrorInformation("Communication timeout or socket error while retrieving data, item " + aryItems[i32InitialItemsIndex + i].sTag + ";" + aryItems[i32InitialItemsIndex + i].eType.ToString());
                      return Controller.ErrorResponse.CommunicationFault;
                    }
                    continue;
                  }
                  else
                  {
                    LogErrorInformation("Response size mismatch type expected " + aryItems[i32InitialItemsIndex + i].GetItemType() + " size reported is " + i32ObjectSize);
                    return ErrorResponse.CommunicationFault;  // controller object size mismatch.
                  }
                }
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                aryItems[i32InitialItemsIndex + i].aryVariantReadWriteData[0].by2daryBinaryStrings = by2daryResponseData;
                aryItems[i32InitialItemsIndex + i].bSuccess = true;
                break;
              }
              default:
                return ErrorResponse.ItemFault;  // when is this ever reached, the first switch would have resulted in a subsequent exit.
            }
          }
          // After the last item the controller repeats the request signature, which marks the end
          // of the object list.
          if (false == GetValue(out reponseSignature, requestSignature.Length, eReceiveCountedMode.StripErrorSize))  // read and verify the <OXLIST> header matches as per spec.
          {
            LogErrorInformation("Communication timeout or socket error while retrieving closing response header");
            return Controller.ErrorResponse.CommunicationFault;
          }
          for (int i = 0; i < requestSignature.Length; ++i)  // This was originally a string comparison but would fail if the header contained a |\r| character and display might also suffer.
          {
            if (reponseSignature[i] != requestSignature[i])
            {
              LogErrorInformation("Communication timeout or socket error while comparinng closing response header");
              return ErrorResponse.CommunicationFault;
            }
          }
          // this accounts for the </OXLIST> that is sent before the transaction closing response is sent.
          if (false == GetValue(out i16TransactionResponse, eReceiveCountedMode.StripSize))
          {
            LogErrorInformation("Communication timeout or socket error while retrieving closing response value.");
            return Controller.ErrorResponse.CommunicationFault;
          }
          if (i16TransactionResponse != 0)
          {
            LogErrorInformation("Communication response error in the closing control controller message.");
            return ErrorResponse.CommunicationFault;
          }
          // Any bytes left in the response buffer mean the reply held more than was parsed, so the
          // data may be out of line and the call fails.
          if (0 != RemainingResponseBytes)
          {
            LogErrorInformation("Remaining data buffered after a Transmit Object request.");
            return ErrorResponse.CommunicationFault;
          }
        }  // while tagsCount + 1 < aryItems.Length     // loop repeats if all the items cant fit in a single <OXLIST> construct.  a.k.a.  it literally scroll scrolls through the provided tags list in chunks
      }  // lock
      return ErrorResponse.Success;
    }
  }
}
