/*
 * Holds one TCP session to a controller device: commands are built as ASCII text and raw bytes in
 * a fixed command buffer, sent by TransmitCommand, and the binary reply is read back through a
 * cursor over byaryResponse. OpenSession resets every session field, applies the clamped timeout,
 * opens the Tcp_Client and then requires ValidateDevice to pass, while CloseSession and Dispose
 * release the client. A command is appended, ended with AppendCRToCommand and transmitted before
 * its reply is read, because TransmitCommand empties the read cursor. Every GetValue overload
 * pulls fixed-width values through GetBytesFromResponse, which serves leftover bytes first and
 * otherwise receives more, either as raw chunks or, once ResponseTracking is on, as packets led by
 * a four-byte header carrying a length count. objLock serializes session changes, the tracking
 * switch and sequence numbering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

// ************************************************************************
namespace Pelsarix.Controller
{
    // *****************************************************************
    public partial class Controller : IDisposable
    {
        /// <summary>
        /// Serializes OpenSession, CloseSession, the ResponseTracking setter and
        /// NextTxObjsSequenceID; the Append, TransmitCommand and GetValue methods take no lock of
        /// their own, so a command and the reading of its reply are not protected here against
        /// another thread using the same instance.
        /// </summary>
        private Object objLock = new Object();

        /// <summary>
        /// Milliseconds passed to Tcp.Open and to every Tcp.Receive. It is written only through
        /// CommunicationTimeout, which raises anything below i32MinimumTimeoutMs, so a value of 0
        /// means Reset has run and no timeout has been applied since.
        /// </summary>
        internal int                                i32TimeoutMs                    = 0;
        /// <summary>
        /// Number of bytes already written into byaryCommand; each Append writes at this index and
        /// advances it, and ResetCommandBuffer and TransmitCommand set it back to 0.
        /// </summary>
        internal int                                i32CommandLength                = 0;
        internal const int                          i32InitialResponseBufferLength  = 4096;
        /// <summary>
        /// Size byaryResponse grows to when tracking is switched on: a packet count is a UInt16, so
        /// at most 65535 payload bytes, written from index 2 at the latest, end by index 65536,
        /// inside 66000.
        /// </summary>
        internal const int                          i32CountedResponseBufferLength  = 66000;
        /// <summary>
        /// Read cursor into byaryResponse; the bytes from here up to i32ResponseLength have been
        /// received but not yet handed out.
        /// </summary>
        internal int                                i32ResponseIndex                = 0;
        /// <summary>
        /// End of valid data in byaryResponse; GetBytesFromResponse only ever advances
        /// i32ResponseIndex by at most the bytes left, so the index never passes this length.
        /// </summary>
        internal int                                i32ResponseLength               = 0;
        internal int                                i32Port                         = 0;
        /// <summary>
        /// When true, GetBytesFromResponse reads each packet as a four-byte header plus a counted
        /// payload instead of taking raw receives; it only changes through the ResponseTracking
        /// setter or Reset.
        /// </summary>
        internal bool                               bResponseTracking               = false;
        /// <summary>
        /// The lowest communication timeout in milliseconds that
        /// CommunicationTimeout will accept.
        /// </summary>
        internal const int                          i32MinimumTimeoutMs             = 100;
        /// <summary>
        /// Inclusive range for the values NextTxObjsSequenceID hands out.
        /// </summary>
        internal const int                          i32TxObjsMinimumSequenceId      = 10;
        internal const int                          i32TxObjsMaximumSequenceId      = 99;
        /// <summary>
        /// Mirrors the result of Tcp.Open, where 0 means connected; CloseSession does nothing
        /// unless it is true, and OpenSession closes the existing client first when it is.
        /// </summary>
        internal bool                               bTcpConnectionOpen              = false;
        internal bool                               bHasHostCounted                 = false;
        internal double                             f64FirmwareVersion              = 0.0;

        /// <summary>
        /// Created with the instance; Dispose(true) sets it to null and OpenSession creates a fresh
        /// one when it finds null.
        /// </summary>
        internal Tcp_Client                         Tcp                             = new Tcp_Client();
        /// <summary>
        /// Outgoing command bytes; the text and byte Append methods stop two bytes short of the end
        /// so AppendCRToCommand can still add the carriage return after them, which caps a whole
        /// command at 1039 bytes.
        /// </summary>
        internal byte[]                             byaryCommand                    = new byte[1040];
        /// <summary>
        /// Starts at 4096 bytes and is replaced by a 66000-byte array the first time tracking is
        /// switched on; Reset and ResetResponseBuffer leave its size alone.
        /// </summary>
        internal byte[]                             byaryResponse                   = new byte[i32InitialResponseBufferLength];

        internal String                             sHost                           = "";
        /// <summary>
        /// Largest slice handed to Tcp.Send in one call while bFragmentedTranmissions is set.
        /// </summary>
        internal const int                          i32cTransmitLimit               = 600;
        /// <summary>
        /// Last sequence number handed out; because it starts at the minimum, the first
        /// NextTxObjsSequenceID call after construction or Reset returns 11.
        /// </summary>
        internal int                                i32TxObjsSequenceId             = i32TxObjsMinimumSequenceId;

        internal String[]                           sarySegmentedTransmitControllers =
                                                    {
                                                        "SNAP-PAC-R1",
                                                        "SNAP-PAC-R1-B",
                                                        "SNAP-PAC-R1-W",
                                                        "SNAP-PAC-R2",
                                                        "SNAP-PAC-R2-B",
                                                        "SNAP-PAC-R2-W",
                                                        "SNAP-PAC-S1",
                                                        "SNAP-PAC-S1-W",
                                                        "SNAP-PAC-S2",
                                                        "SNAP-PAC-S2-W",
                                                        "OPTOEMU-SNR-3V",
                                                        "OPTOEMU-SNR-DR1",
                                                        "OPTOEMU-SNR-DR2"
                                                    };
        /// <summary>
        /// True by default and again after Reset, making TransmitCommand send in slices of at most
        /// i32cTransmitLimit bytes.
        /// </summary>
        internal bool                               bFragmentedTranmissions         = true;
        internal String                             sFirmwareVersion                = "";
        internal float                              f32IoFreshnessSeconds           = 1.0F;

        internal String[]                           saryFastDataAccessCommands      =
                                                    {
                                                        "TX.OBJS",
                                                        "TX.TEMP.2"
                                                    };
        internal FastDataAccessEnumerations         eFastDataAccessIndex            = FastDataAccessEnumerations.NotSet;

        internal String[]                           saryObjectCategory              =
                                                    {
                                                        "V.ARRAY",
                                                        "TA.ARRAY",
                                                        "TI.ARRAY"
                                                    };

        /// <summary>
        /// Read-only views over the session fields; Reset sets f64FirmwareVersion back to 0.0 but
        /// does not touch sFirmwareVersion or eFastDataAccessIndex.
        /// </summary>
        public Double FirmwareVersionDouble
        {
            get { return f64FirmwareVersion; }
        }

        public String FirmwareVersionString
        {
            get { return sFirmwareVersion; }
        }

        public Boolean FragmentedTransmissions
        {
            get { return bFragmentedTranmissions; }
        }

        public FastDataAccessEnumerations DataAccessMethod
        {
            get { return eFastDataAccessIndex; }
        }

        /// <summary>
        /// Filled in by the constructor with fixed separators so number text does not depend on the
        /// machine's regional settings.
        /// </summary>
        internal NumberFormatInfo                   globalControllerNumberFormat;


        // ************************************************************************
        public Controller()
        {
            // Passing false for useUserOverride ignores any user customization of the en-US
            // settings on this computer.
            globalControllerNumberFormat = new CultureInfo("en-US", false).NumberFormat;
            // With '.' as decimal point and no group separator, a grouped format such as N1 writes
            // 1234.5 as 1234.5 rather than 1,234.5.
            globalControllerNumberFormat.NumberDecimalSeparator = ".";
            globalControllerNumberFormat.NumberGroupSeparator = "";
        }
        // ************************************************************************


        // ************************************************************************
        ~Controller()
        {
            // With false, Dispose only marks the object disposed and leaves Tcp as it is.
            Dispose(false);
        }
        // ************************************************************************


        // ************************************************************************
        internal void Reset()
        {
            // Returns the session fields to their starting values so OpenSession and CloseSession
            // leave no state from an earlier connection; the timeout drops to 0 until
            // CommunicationTimeout is set again, and tracking is off, so later reads use raw
            // receives even if byaryResponse is still the large array.
            i32TimeoutMs = 0;
            ResetCommandBuffer();
            ResetResponseBuffer();
            sHost = "";
            i32Port = 0;
            bResponseTracking = false;
            i32TxObjsSequenceId = i32TxObjsMinimumSequenceId;
            bTcpConnectionOpen = false;
            bFragmentedTranmissions = true;
            bHasHostCounted = false;
            f64FirmwareVersion = 0.0;
            f32IoFreshnessSeconds = 1.0F;
        }
        // ************************************************************************


        // ************************************************************************
        internal bool bDisposed  = false;

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            // Disposes Tcp, then stops the finalizer from running, since its Dispose(false) would
            // have nothing left to do.
            Dispose(true);
            GC.SuppressFinalize(this);           
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool bDisposing) 
        {
            // Makes repeated Dispose calls do nothing; OpenSession clears the flag again when it
            // builds a new client.
            if (bDisposed)
            {
                return;
            }
            
            if (bDisposing) 
            {
                // Setting Tcp to null is what lets OpenSession see that a new client has to be
                // created.
                if( Tcp != null )
                {
                    Tcp.Dispose();
                    Tcp = null;
                }
            }

            bDisposed = true;
        }
        // ************************************************************************


        // ************************************************************************
        ////////////////////////////////////////////////////////////////
        // SECTION: Session objects: methods and properties
        // %%%%%

        // ************************************************************
        public ErrorResponse OpenSession(String sHost, int i32Port, int i32CommunicationTimeoutMs)
        {
            // Runs entirely under objLock. The order matters: close any previous connection, Reset
            // (which zeroes the timeout), apply the clamped timeout, and only then call Tcp.Open
            // with it. Whether Success comes back depends on ValidateDevice, not on the Open
            // result by itself; a failed validation closes the client and returns
            // CommunicationFault.
            int  i32ResultConnect = 0;

            lock (objLock)
            {
                if (Tcp == null)
                {
                    Tcp = new Tcp_Client();
                    bDisposed = false;
                    bTcpConnectionOpen = false;
                }
                if (bTcpConnectionOpen)
                {
                    // An already open session is closed and disposed first; the same Tcp reference
                    // is then used for Open below.
                    Tcp.Close();
                    Tcp.Dispose();
                    bTcpConnectionOpen = false;
                }
                Reset();
                // Must come after Reset, which zeroes i32TimeoutMs; a requested 50 ms becomes 100,
                // while 3000 stays 3000.
                CommunicationTimeout = i32CommunicationTimeoutMs;
                this.sHost = sHost;
                this.i32Port = i32Port;

                // Open TCP connection. If successful, we have a connection.
                i32ResultConnect = Tcp.Open(sHost, i32Port, CommunicationTimeout);

                // Tracking is off after Reset, so replies during ValidateDevice and afterwards are
                // read by raw receive until ResponseTracking is set.
                bResponseTracking = false;
                bTcpConnectionOpen = i32ResultConnect == 0;
                ResetResponseBuffer();

                // Ping the controller before writing...
                if (ValidateDevice() != ErrorResponse.Success)
                {
                    // Validation failed: the connection is closed and the flag cleared, but Tcp
                    // stays allocated for the next OpenSession.
                    Tcp.Close();
                    bTcpConnectionOpen = false;
                    return ErrorResponse.CommunicationFault;
                }
            }

            return ErrorResponse.Success;
        }
        // ************************************************************
        public void CloseSession()
        {
            // Only an open session is acted on: the client is closed and disposed, the cursor
            // emptied, and Reset returns every session field, including bTcpConnectionOpen, to its
            // starting value.
            lock (objLock)
            {
                if (bTcpConnectionOpen)
                {
                    bResponseTracking = false;
                    Tcp.Close();
                    Tcp.Dispose();
                    ResetResponseBuffer();
                    Reset();
                }
            }
        }


        // ************************************************************
        public int CommunicationTimeout
        {
            get { return i32TimeoutMs; }
            // Clamps to at least i32MinimumTimeoutMs: 0 or -5 become 100, and 2500 stays 2500.
            set { i32TimeoutMs = Math.Max(value, i32MinimumTimeoutMs); }
        }


        // ************************************************************
        internal bool ResponseTracking
        {
            get { return bResponseTracking; }
            // Setting the property is a blocking round trip under objLock: it sends HOST.COUNTED
            // or HOST.NORMAL and changes the flag only when the first two reply bytes decode to
            // zero. Assigning the value already held sends nothing.
            set
            {
                lock (objLock)
                {
                    // Only update if the value is different from the existing CR setting.
                    if (bResponseTracking != value)
                    {
                        // Any exception from sending or receiving is caught here, which leaves
                        // bResponseTracking as it was.
                        try
                        {
                            // Both buffers are emptied so the mode command goes out alone and no
                            // bytes left from an earlier reply are taken as its answer.
                            ResetCommandBuffer();
                            ResetResponseBuffer();

                            if (value)
                            {
                                // HOST.COUNTED command indicates that 'COUNTED' responses (length as uint16 before response) should be sent and expected
                                AppendStringToCommand("HOST.COUNTED");
                                // HOST.COUNTED indicates that the controller will be sending back COUNTED responses.
                                // Therefore byaryResponse should be expanded to accommodate.
                                if (byaryResponse.Length == i32InitialResponseBufferLength)
                                {
                                    // Only a 4096-byte buffer is replaced, so switching tracking
                                    // on and off repeatedly allocates the large array once.
                                    byaryResponse = new byte[i32CountedResponseBufferLength];
                                }
                            }
                            else
                            {
                                // HOST.NORMAL command indicates that 'NORMAL' responses (no length as uint16 before response) should be sent and expected
                                AppendStringToCommand("HOST.NORMAL");
                            }
                            // The carriage return ends the command text before it is sent.
                            AppendCRToCommand();
                            TransmitCommand();

                            // The device's response to the HOST.COUNTED will be sent using normal mode (10 xxxx...).
                            // The device's response to the HOST.NORMAL will variable (HOST.COUNTED = 1F5A...., HOST.NORMAL = 0C 10 xxxx...). We should assume the host.counted was accepted and
                            // that the response will be in the new transmission mode.
                            short sTransmissionModeReceived;
                            // The read uses the mode in force before the change: when switching
                            // on, bResponseTracking is still false, so the reply arrives by raw
                            // receive and ReceiveMode has no effect; when switching off, tracking
                            // is still on and StripSize keeps header bytes 0 and 1 as the value
                            // compared below.
                            if (GetValue(out sTransmissionModeReceived, eReceiveCountedMode.StripSize) == false)
                            {
                                LogErrorInformation("ResponseTracking(); Updating property to " + bResponseTracking.ToString() + " failed.");
                            }
                            // ... Receiving 0x0000 indicates the that we received a normal response and should assume that the mode was set as expected...
                            else if (sTransmissionModeReceived == 0x0000)
                            {
                                // Since no exception occurred, assume that the response mode has been updated...
                                bResponseTracking = value;
                                // Drops whatever is left of the mode reply so the next command's
                                // reply is read from index 0. A nonzero value leaves the flag
                                // unchanged and logs nothing.
                                ResetResponseBuffer();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        // ************************************************************

        // ************************************************************************
        internal bool GetBytesFromResponse(int i32BytesRequested, out byte[] byaryBuffer, eReceiveCountedMode ReceiveMode)
        {
            // Returns a new array of exactly i32BytesRequested bytes, filled first from bytes
            // already buffered and then by receiving more; it returns false as soon as any receive
            // yields 0 or less, leaving the array partly filled. A request for 0 bytes returns
            // true without receiving. Example: 4 bytes asked with 3 left copies 3, receives a new
            // packet, and copies the last 1 on the next pass.
            int i32RemainingBytesToReturn = i32BytesRequested;
            int i32BufferIndex = 0;

            byaryBuffer = new byte[i32BytesRequested];
            while (true)
            {
                int i32BytesWritten;
                #region Existing Data Condition...
                // If previously retrieved data remains, use that before fetching new data.
                if (RemainingResponseBytes > 0)
                {
                    // Blow through and do the work of assembling byaryBuffer, then leave the function. Otherwise we evaluate the loop
                    // all over again and mistakenly fill byaryReceiveBuffer with newly fetched data when we still have old data left over.
                    int i32Bytes = Math.Min(RemainingResponseBytes, i32RemainingBytesToReturn);
                    // Each copy ends in one of two ways: the request is satisfied and the method
                    // returns, or the buffer is drained to RemainingResponseBytes 0; so the
                    // refills below never overwrite bytes that were not yet handed out.
                    Array.Copy(byaryResponse, i32ResponseIndex, byaryBuffer, i32BufferIndex, i32Bytes);
                    i32BufferIndex += i32Bytes;
                    i32ResponseIndex += i32Bytes;
                    i32RemainingBytesToReturn -= i32Bytes;
                }
                #endregion

                // If report of response requests less than what's remaining in the buffer is a valid request.
                if (i32RemainingBytesToReturn == 0)
                {
                    return true;
                }

                #region No Tracking Mode
                i32BytesWritten = 0;
                // If not in packet tracking mode, retrieve another response and start over.
                if (bResponseTracking == false)
                {
                    // Raw mode: whatever arrives, up to the whole buffer, replaces the buffer
                    // contents and the cursor restarts at 0; the loop then copies from it.
                    i32BytesWritten = Tcp.Receive(byaryResponse, 0, byaryResponse.Length, i32TimeoutMs);
                    if (i32BytesWritten > 0)
                    {
                        i32ResponseLength = i32BytesWritten;
                        i32ResponseIndex = 0;
                        continue;
                    }
                    else
                    {
                        // Error condition...
                        return false;
                    }
                }
                #endregion

                // In packet-tracking mode fetches response length which is then assumed for the remainder
                // of the transaction...

                // ***************************************************
                #region Tracking Mode

                // Read data from the controller and append to the receiving-buffer
                byte[] byaryLength = new byte[4];
                // Tcp.Receive may return fewer bytes than asked for, so this loop keeps reading
                // until all four header bytes are in, failing on any receive of 0 or less.
                int i32BytesReceived = 0;

                // Flexibly receive all four bytes of length data from the controller (if available)...                            
                while( i32BytesReceived < byaryLength.Length)
                {
                    i32BytesWritten = Tcp.Receive(byaryLength, i32BytesReceived, byaryLength.Length - i32BytesReceived, i32TimeoutMs);
                    if( i32BytesWritten <= 0 )
                    {
                        return false;
                    }
                    i32BytesReceived += i32BytesWritten;

                }

                // how many bytes to follow?
                UInt16 u16PacketReceived = 0;
                // Only header bytes 2 and 3 hold the count of bytes that follow; bytes 0 and 1 are
                // kept only in StripSize mode.
                int i32AryPtr = 2;
                // Endian.ToValue reads the count from index 2 with Reverse ordering into a UInt16,
                // so it ranges from 0 to 65535.
                Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal, byaryLength, ref i32AryPtr, out u16PacketReceived);
                int i32BytesRemainingToReceive = u16PacketReceived;

                int i32BufferWriteIndex = 2;
                switch (ReceiveMode)
                {
                    // StripSize: header bytes 0 and 1 become the first two readable bytes and the
                    // payload follows from index 2. Example: a count of 6 receives 6 bytes into
                    // indices 2 to 7 and leaves RemainingResponseBytes at 8; a count of 0 yields
                    // just the two header bytes.
                    case eReceiveCountedMode.StripSize:                    
                        // byaryResponse expands with HOST.COUNTED to the longest expected packet, but the response to HOST.COUNTED will always be a simple 0x00 0x00
                        byaryResponse[0] = byaryLength[0];
                        byaryResponse[1] = byaryLength[1];

                        i32BytesRemainingToReceive = u16PacketReceived;      // This additional specificity allows pp to communicate the desire for strip size...
                        i32BufferWriteIndex = 2;

                        i32ResponseIndex = 0;           // COUNTED responses will use byaryReponse[0] & [1]
                        i32ResponseLength = 2;
                        break;
                    // StripErrorSize: the whole header is dropped and the payload lands from index
                    // 0, so a count of 6 leaves exactly 6 readable bytes; a count of 0 leaves none
                    // and the outer loop fetches another packet.
                    case eReceiveCountedMode.StripErrorSize:
                        i32BytesRemainingToReceive = u16PacketReceived;      // This additional specificity allows pp to communicate the desire for strip size & error...
                        i32BufferWriteIndex = 0;
                        i32ResponseIndex = 0;
                        i32ResponseLength = 0;
                        break;
                }

                // Receives until exactly the counted bytes are in; each partial read advances both
                // the write index and the readable length, and then the outer loop copies from the
                // new packet.
                while (i32BytesRemainingToReceive > 0)
                {
                    // Receive the remainder of the requested data...
                    i32BytesWritten = Tcp.Receive(byaryResponse, i32BufferWriteIndex, i32BytesRemainingToReceive, i32TimeoutMs);
                    if (i32BytesWritten > 0)
                    {
                        i32BytesRemainingToReceive -= i32BytesWritten;
                        i32BufferWriteIndex += i32BytesWritten;
                        i32ResponseLength += i32BytesWritten;
                    }
                    else
                    {
                        return false;   // error condition
                    }
                }
                #endregion
                // Tracking Mode
                // ***************************************************
            }
        }
        // ************************************************************************
        internal int RemainingResponseBytes
        {
            // Bytes received but not yet handed out; 0 after ResetResponseBuffer, TransmitCommand,
            // or once every buffered byte has been consumed.
            get { return i32ResponseLength - i32ResponseIndex; }
        }

        // ************************************************************************
        internal bool GetValue(out byte u8Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byary = null;
            // Each GetValue overload asks GetBytesFromResponse for its type's fixed width, 1 byte
            // here, and leaves the out value at 0 when that fails.
            u8Value = 0;
            if (GetBytesFromResponse(1, out byary, ReceiveMode) == false)
            {
                return false;
            }
            u8Value = byary[0];
            return true;
        }
        // ************************************************************************
        internal bool GetValue(out short i16Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byary = null;
            i16Value = 0;
            // Both 16-bit overloads consume two bytes; picking an overload whose width differs
            // from the reply field shifts every value read after it.
            if (GetBytesFromResponse(2, out byary, ReceiveMode) == false)
            {
                return false;
            }
            int i32AryPtr = 0;
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal, byary, ref i32AryPtr, out i16Value);
            return true;
        }
        // ************************************************************************
        internal bool GetValue(out UInt16 u16Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byary = null;
            u16Value = 0;
            if (GetBytesFromResponse(2, out byary, ReceiveMode) == false)
            {
                return false;
            }
            int i32AryPtr = 0;
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal, byary, ref i32AryPtr, out u16Value);
            return true;
        }
        // ************************************************************************
        internal bool GetValue(out Int32 i32Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byary = null;
            i32Value = 0;
            // Four bytes, as for the UInt32 and float overloads.
            if (GetBytesFromResponse(4, out byary, ReceiveMode) == false)
            {
                return false;
            }
            int i32AryPtr = 0;
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal, byary, ref i32AryPtr, out i32Value);
            return true;
        }
        // ************************************************************************
        internal bool GetValue(out UInt32 u32Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byary = null;
            u32Value = 0;
            if (GetBytesFromResponse(4, out byary, ReceiveMode) == false)
            {
                return false;
            }
            int i32AryPtr = 0;
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal, byary, ref i32AryPtr, out u32Value);
            return true;
        }
        // ************************************************************************
        internal bool GetValue(out float f32Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byary = null;
            f32Value = 0;
            // The four bytes are converted into the float's binary value by Endian.ToValue, not
            // parsed from text.
            if (GetBytesFromResponse(4, out byary, ReceiveMode) == false)
            {
                return false;
            }
            int i32AryPtr = 0;
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal, byary, ref i32AryPtr, out f32Value);
            return true;
        }
        // ************************************************************************
        internal bool GetValue(out long i64Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byary = null;
            i64Value = 0;
            // Eight bytes, the widest fixed-size read.
            if (GetBytesFromResponse(8, out byary, ReceiveMode) == false)
            {
                return false;
            }
            int i32AryPtr = 0;
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal, byary, ref i32AryPtr, out i64Value);
            return true;
        }
        // ************************************************************************
        internal bool GetValue(out byte[] byary, int i32Length, eReceiveCountedMode ReceiveMode)
        {
            // On success the array holds exactly i32Length bytes; on failure byary still refers to
            // the partly filled array from GetBytesFromResponse, not null.
            byary = null;
            if (GetBytesFromResponse(i32Length, out byary, ReceiveMode) == false)
            {
                return false;
            }
            return true;
        }
        // ************************************************************************
        internal bool GetValue(out DataPointInformation pt)
        {
            // Reads the fields in the order the reply lays them out, each with StripErrorSize so a
            // packet header adds no bytes to the data; the field's declared type picks the
            // overload and so how many bytes it takes. The first failed read returns false with
            // later fields left at their defaults.
            pt = new DataPointInformation();
            if (GetValue(out pt.i16Error, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            if (GetValue(out pt.u16Bytes, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            if (GetValue(out pt.u8Enabled, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            if (GetValue(out pt.u8IntLatch, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            if (GetValue(out pt.u8ExtLatch, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            if (GetValue(out pt.u32IntFeature1, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            if (GetValue(out pt.u32ExtFeature1, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            if (GetValue(out pt.u32IntFeature2, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            if (GetValue(out pt.u32ExtFeature2, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            if (GetValue(out pt.u32IntFeature3, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            if (GetValue(out pt.u32ExtFeature3, eReceiveCountedMode.StripErrorSize) == false)
            {
                return false;
            }
            return true;
        }
        // ************************************************************************
        internal bool GetValue(out PacPid pid)
        {
            // Same pattern as the data point reader: each && chain stops at its first failed read,
            // so field order here has to match the reply byte order exactly.
            pid = new PacPid();
            if (!(GetValue(out pid.u32Object_Type, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.i16Error, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.u8Enabled, eReceiveCountedMode.StripErrorSize)))
            {
                return false;
            }

            // Ival is read in full before Xval; adding, removing or reordering any line shifts
            // every field read after it.
            if (!(GetValue(out pid.Ival.f32Pid_Input, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Setpoint, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Feed_Forward, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Output, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_P, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_I, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_D, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Feed_Forward_Gain, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Max_Out_Change, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Min_Out_Change, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Lo_Input, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Hi_Input, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Lo_Output, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Hi_Output, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Scantime, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Lo_Out_Forced, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Hi_Out_Forced, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Automan, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Cfg_Flags, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Cfg_Flags_On, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Cfg_Flags_Off, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Input_Now, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Setpt_Now, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_1, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_2, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_3, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_4, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_5, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Err, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_P_Contrib, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_I_Contrib, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_D_Contrib, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_CalcD, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Span, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Err1, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Pv_In1, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Pv_In2, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.f32Pid_Pv_Output1, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Scan_Counter, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Status_Flags, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Status_Flags_On, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Status_Flags_Off, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_A, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_B, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_C, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_D, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_E, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Ival.u32Pid_Reserved_F, eReceiveCountedMode.StripErrorSize)))
            {
                return false;
            }

            // Xval uses the same field list as Ival and follows it directly in the reply.
            if (!(GetValue(out pid.Xval.f32Pid_Input, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Setpoint, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Feed_Forward, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Output, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_P, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_I, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_D, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Feed_Forward_Gain, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Max_Out_Change, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Min_Out_Change, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Lo_Input, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Hi_Input, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Lo_Output, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Hi_Output, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Scantime, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Lo_Out_Forced, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Hi_Out_Forced, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Automan, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Cfg_Flags, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Cfg_Flags_On, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Cfg_Flags_Off, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Input_Now, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Setpt_Now, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_1, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_2, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_3, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_4, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_5, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Err, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_P_Contrib, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_I_Contrib, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_D_Contrib, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_CalcD, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Span, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Err1, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Pv_In1, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Pv_In2, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.f32Pid_Pv_Output1, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Scan_Counter, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Status_Flags, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Status_Flags_On, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Status_Flags_Off, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_A, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_B, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_C, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_D, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_E, eReceiveCountedMode.StripErrorSize) &&
                  GetValue(out pid.Xval.u32Pid_Reserved_F, eReceiveCountedMode.StripErrorSize)))
            {
                return false;
            }

            return true;
        }
        // ************************************************************
        ////////////////////////////////////////////////////////////////
        // SECTION:  Private data and methods
        // %%%%%

        // *****************************************************************
        // *****************************************************************
        // ***** thread-safe COMMAND BUFFER MANAGEMENT AND SERIES OF 'Append' METHODS
        #region Command Buffer Management...
        // *****************************************************************
        // ***** COMMAND BUFFER MANAGEMENT
        internal void ResetCommandBuffer()
        {
            // Only the length is reset; old bytes stay in byaryCommand until the next Append
            // overwrites them.
            i32CommandLength = 0;
        }
        // *****************************************************************
        // *****************************************************************
        // ***** RESPONSE BUFFER MANAGEMENT
        internal void ResetResponseBuffer()
        {
            // Marks the buffer empty without clearing its bytes; TransmitCommand is where they are
            // zeroed.
            i32ResponseIndex = 0;
            i32ResponseLength = 0;
        }
        // *****************************************************************
        // *****************************************************************
        // ***** APPEND METHODS
        // *****************************************************************
        internal bool AppendStringToCommand(string sString)
        {
            // The limit is one below the array size and the test uses >=, so text can fill at most
            // 1038 of the 1040 bytes, leaving room for AppendCRToCommand. On failure nothing is
            // copied and the length is unchanged.
            int i32MaxLength = byaryCommand.Length - 1;
            // ASCIIEncoding turns characters outside 7-bit ASCII into '?'.
            byte[] byary = new System.Text.ASCIIEncoding().GetBytes(sString);
            if (byary.Length + i32CommandLength >= i32MaxLength)
            {
                return false;
            }
            Array.Copy(byary, 0, byaryCommand, i32CommandLength, byary.Length);
            i32CommandLength += byary.Length;
            return true;
        }
        // *****************************************************************
        internal bool AppendBytesToCommand(byte[] byary, int i32Length)
        {
            int i32MaxLength = byaryCommand.Length - 1;
            // Rejects a length larger than the source array as well as one that would pass the
            // same 1038-byte limit; bytes are taken from index 0 of byary.
            if (byary.Length < i32Length || i32Length + i32CommandLength >= i32MaxLength)
            {
                return false;
            }
            Array.Copy(byary, 0, byaryCommand, i32CommandLength, i32Length);
            i32CommandLength += i32Length;
            return true;
        }
        // *****************************************************************
        internal bool AppendStringThenBytesToCommand(String sString, byte[] byaryBytes, int i32ArrayStartIndex, int i32ByteLength)
        {
            int i32MaxLength = byaryCommand.Length - 1;
            byte[] byary = new System.Text.ASCIIEncoding().GetBytes(sString);
            // The string and the bytes are checked together, so either both are appended or
            // neither is.
            if (byary.Length + i32ByteLength + i32CommandLength >= i32MaxLength)
            {
                return false;
            }

            // Copy the string bytes first
            Array.Copy(byary, 0, byaryCommand, i32CommandLength, byary.Length);
            i32CommandLength += byary.Length;

            // Then copy the byte bytes
            Array.Copy(byaryBytes, i32ArrayStartIndex, byaryCommand, i32CommandLength, i32ByteLength);
            i32CommandLength += i32ByteLength;

            return true;
        }
        // *****************************************************************
        internal bool AppendCRToCommand()
        {
            string sCR = "\r";
            byte[] byary = new System.Text.ASCIIEncoding().GetBytes(sCR);
            // This check is against the full array length, so the CR may use the slot the other
            // Append methods keep free, and a command ends at 1039 bytes at most.
            if (byary.Length + i32CommandLength >= byaryCommand.Length)
            {
                return false;
            }
            Array.Copy(byary, 0, byaryCommand, i32CommandLength, byary.Length);
            i32CommandLength += byary.Length;
            return true;
        }
        // *****************************************************************
        // *****************************************************************
        // ***** TRANSMITTER
        internal void TransmitCommand()
        {
            // Resetting the cursor before sending means any reply read afterwards belongs to this
            // command. Whatever the mode, i32CommandLength is 0 afterwards, ready for the next
            // command.
            i32ResponseIndex = 0;
            i32ResponseLength = 0;

            // Clear the buffer to know if a failed receive is getting back old data...
            Array.Clear(byaryResponse, 0, byaryResponse.Length);
            if (bFragmentedTranmissions)
            {
                int i32CommandTotalLength = i32CommandLength;
                int i32TransmissionIndex = 0;
                while (i32CommandTotalLength > 0)
                {
                    // Example: a 1039-byte command goes out as 600 and then 439 bytes, while one
                    // of 600 bytes or fewer goes out in a single Send.
                    int i32ChunkLength = Math.Min(i32cTransmitLimit, i32CommandTotalLength);
                    Tcp.Send(byaryCommand, i32TransmissionIndex, i32ChunkLength);

                    i32CommandTotalLength -= i32ChunkLength;
                    i32TransmissionIndex += i32ChunkLength;
                }
            }
            else
            {
                Tcp.Send(byaryCommand, 0, i32CommandLength);
            }
            i32CommandLength = 0;
        }
        // *****************************************************************
        #endregion
        // ***** thread-safe COMMAND BUFFER MANAGEMENT AND SERIES OF 'Append' METHODS


        // ************************************************************************
        // ************************************************************************
        ////////////////////////////////////////////////////////////////
        // %%%%%
        #region TX.OBJS support
        // ***** DEFINE VISIBLE

        // ************************************************************
        internal const int i32constInvalidTableIndex        = -12;
        internal const int i32constObjectNotFound           = -28;
        internal const int i32constNullPointer              = -69;


        // ************************************************************************
        internal void GetObjectEnum(String sLongTagName, int i32ObjectType, Int16 i16PointType,
            out Boolean bValidData, out Item.eItemTypes eType, out Boolean bIsTable, out Boolean bIsString, out Boolean bIsPointer)
        {
            // Maps a controller object type code to an Item.eItemTypes value and flags, picking
            // the p-prefixed variant when the tag name starts with PTR_; an unknown code leaves
            // eType invalid and both flags false.
            bValidData = true; // a known object type code is valid data; the default case clears it
            eType = Item.eItemTypes.invalid;
            bIsTable = false;
            bIsString = false;
            String sPointerToken = "PTR_";
            // Case-sensitive comparison of the first four characters: "PTR_Level" counts as a
            // pointer, while "ptr_Level" and "Level" do not.
            bIsPointer = String.Compare(sPointerToken, 0, sLongTagName, 0, Math.Min(sPointerToken.Length, sLongTagName.Length)) == 0;

            // Scalar codes set only eType; table codes also set bIsTable, string codes set
            // bIsString, and the string-table code sets both.
            switch (i32ObjectType)
            {
                case 8388608: // OT_G_INT_32                    
                    if (bIsPointer)
                        eType = Item.eItemTypes.pinteger32;
                    else
                        eType = Item.eItemTypes.integer32;
                    break;

                case 8388609: // OT_G_INT_64                    
                    if (bIsPointer)
                        eType = Item.eItemTypes.pinteger64;
                    else
                        eType = Item.eItemTypes.integer64;
                    break;

                case 8388610: // OT_G_FLOAT_32                    
                    if (bIsPointer)
                        eType = Item.eItemTypes.pfloat32;
                    else
                        eType = Item.eItemTypes.float32;
                    break;

                case 8388612: //OT_UPTIME_TIMER
                    if (bIsPointer)
                        eType = Item.eItemTypes.puptimer;
                    else
                        eType = Item.eItemTypes.uptimer;
                    break;

                case 8388611: //OT_DOWNTIME_TIMER
                    if (bIsPointer)
                        eType = Item.eItemTypes.pdowntimer;
                    else
                        eType = Item.eItemTypes.downtimer;
                    break;

                // ************************************************
                case 16777216: // OT_G_STRING, 
                    if (bIsPointer)
                        eType = Item.eItemTypes.pstringvariable;
                    else
                        eType = Item.eItemTypes.stringvariable;
                    bIsString = true;
                    break;                
                
                // ************************************************
                case 8454144: // OT_G_INT_32_TABLE,                    
                    if (bIsPointer)
                        eType = Item.eItemTypes.pinteger32table;
                    else
                        eType = Item.eItemTypes.integer32table;
                    bIsTable = true;
                    break;

                case 8454145: // OT_G_INT_64_TABLE,                    
                    if (bIsPointer)
                        eType = Item.eItemTypes.pinteger64table;
                    else
                        eType = Item.eItemTypes.integer64table;
                    bIsTable = true;
                    break;

                case 8454146: // OT_G_FLOAT_32_TABLE,
                    if (bIsPointer)
                        eType = Item.eItemTypes.pfloat32table;
                    else
                        eType = Item.eItemTypes.float32table;
                    bIsTable = true;
                    break;

                case 16842752: // OT_G_STRING_TABLE,                    
                    if (bIsPointer)
                        eType = Item.eItemTypes.pstringtable;
                    else
                        eType = Item.eItemTypes.stringtable;
                    bIsTable = true;
                    bIsString = true;
                    break;

                // ************************************************
                default:
                    // eType stays invalid, while bIsPointer is still reported from the name.
                    bValidData = false;                    
                    break;
            }
        }
        #endregion


        // ************************************************************************
        internal object objMessageLogLock = new object();
        internal List<String> listErrorLog = new List<String>();
        internal const int i32ErrorLogLimit = 50;


        // ************************************************************
        internal int NextTxObjsSequenceID() 
        {
            // Advances under objLock and wraps: after 99 comes 10, so values cycle through 10 to
            // 99, and the first call after Reset returns 11.
            lock (objLock)
            {               
                i32TxObjsSequenceId += 1;
                if (i32TxObjsSequenceId > i32TxObjsMaximumSequenceId)
                {
                    i32TxObjsSequenceId = i32TxObjsMinimumSequenceId;
                }
                return i32TxObjsSequenceId;
            }
        }
        // ************************************************************
    }
    // *****************************************************************
}
// ************************************************************************
