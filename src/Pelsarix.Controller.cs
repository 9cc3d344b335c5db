using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;


namespace Pelsarix.Controller
{
    /// <summary>
    /// For projects that support the PAC Control text strategy client/server connectin, this class gives you access to 
    /// digital input points, digital output points, analog input points, analog output points and string register points.
    /// </summary>
    public partial class Controller : IDisposable
    {
        //
        //  BEGIN LOGGING ROUTINES
        //

        //
        //  Main Method to Log Error Information.
        //
        internal void LogErrorInformation(string sMessageToLog)
        {
            // Logging takes the same lock as PopMessageLogged, so the trim and the insert cannot
            // interleave with a pop. Any failure here is swallowed so that logging never throws to
            // the caller.
            lock (objMessageLogLock)
            {
                try
                {
                    // An entry reads as "[time]IPv4:host:port;timeout:message". The connection
                    // settings are recorded with each message.
                    string sLogMessage = "[" + DateTime.Now.ToString() + "]IPv4:" + sHost + ":" + i32Port.ToString() + ";" + i32TimeoutMs.ToString() + ":" + sMessageToLog;
                    // The newest entry sits at index 0 and the oldest are trimmed from the end, so
                    // the log keeps the most recent i32ErrorLogLimit messages. With a limit of
                    // zero or less, RemoveAt(-1) throws into the catch below and nothing is
                    // logged.
                    while (listErrorLog.Count >= i32ErrorLogLimit)
                        listErrorLog.RemoveAt(listErrorLog.Count - 1);
                    listErrorLog.Insert(0, sLogMessage);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// called to obtain the error message in human readable form.  call until it returns false.
        /// </summary>
        /// <param name="sMessage">the next error message</param>
        /// <returns>True if another message is available or false otherwise</returns>
        public bool PopMessageLogged(out string sMessage)
        {
            // sMessage is set before the lock so it is an empty string, never null, when false is
            // returned.
            sMessage = "";
            lock (objMessageLogLock)
            {
                if (listErrorLog.Count == 0)
                    return false;
                // Because entries are inserted at index 0, pops return the newest message first
                // and the oldest last.
                sMessage = listErrorLog[0];
                listErrorLog.RemoveAt(0);
            }
            return true;
        }

        /// <summary>
        /// returns the number of message entries in the public pop queue... you must call PopMessageLogged to
        /// transfer them from the internal log to the public pop queue.
        /// </summary>
        public int MessageLogCount
        {
            // This counts the same list that PopMessageLogged drains, so it drops by one for each
            // successful pop.
            get { return listErrorLog.Count; }
        }

        #region Network Endian Routines

        //.net doesn't provide a converter for Int32 to/from Single when you specify the endian.
        internal static class Endian
        {
            /// <summary>
            /// Network is big-endian and Reverse is the opposite order. Internal is never compared
            /// directly; each conversion first maps it to the host's actual order.
            /// </summary>
            public enum eByteOrdering { Network, Reverse, Internal }

            public static Single Int32ToSingle(Int32 i32)
            {
                // The bits are reinterpreted, not converted numerically. For example, 0x3F800000
                // becomes 1.0f, not 1065353216.0f. GetBytes and ToSingle use the same host order,
                // so no byte swap is involved.
                return BitConverter.ToSingle(BitConverter.GetBytes(i32), 0);
            }

            public static Int32 SingleToInt32(Single f32)
            {
                return BitConverter.ToInt32(BitConverter.GetBytes(f32), 0);
            }


            public static Single UInt32ToSingle(UInt32 u32)
            {
                return BitConverter.ToSingle(BitConverter.GetBytes(u32), 0);
            }

            public static UInt32 SingleToUInt32(Single f32)
            {
                return BitConverter.ToUInt32(BitConverter.GetBytes(f32), 0);
            }


            public static Double Int64ToDouble(Int64 i64)
            {
                // This is a bit-for-bit reinterpretation, so 0x3FF0000000000000 becomes 1.0.
                // Round-tripping through DoubleToInt64 returns the same bits.
                return BitConverter.ToDouble(BitConverter.GetBytes(i64), 0);
            }

            public static Int64 DoubleToInt64(Double f64)
            {
                return BitConverter.ToInt64(BitConverter.GetBytes(f64), 0);
            }


            public static Double UInt64ToDouble(UInt64 u64)
            {
                return BitConverter.ToDouble(BitConverter.GetBytes(u64), 0);
            }

            public static UInt64 DoubleToUInt64(Double f64)
            {
                return BitConverter.ToUInt64(BitConverter.GetBytes(f64), 0);
            }

            //what's the byte order internally
            public static eByteOrdering InternalByteOrder
            {
                // On a little-endian host this returns Reverse, on a big-endian host Network. It
                // never returns Internal, which is what stops the resolution in the conversion
                // routines from looping.
                get { return !BitConverter.IsLittleEndian ? eByteOrdering.Network : eByteOrdering.Reverse; }
            }

            //convert from a byte array to a value
            public static void ToValue(eByteOrdering eInputOrder, eByteOrdering eOutputOrder, byte[] byaryData, ref int i32StartIndex, out Int16 i16Value)
            {
                // Internal is resolved to the host's concrete order first, so that Internal and
                // Network (or Internal and Reverse) compare as equal on a matching host and no
                // swap happens.
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                if (eInputOrder == eOutputOrder)
                    i16Value = BitConverter.ToInt16(byaryData, i32StartIndex);
                else
                {
                    // The swap is done in place on the caller's buffer, so the two source bytes
                    // stay reversed afterwards. Decoding the same span a second time with the same
                    // orders returns the byte-swapped value, so decode each span once.
                    Array.Reverse(byaryData, i32StartIndex, 2);
                    i16Value = BitConverter.ToInt16(byaryData, i32StartIndex);
                }
                // The index advances by the value's width, so consecutive ToValue calls walk a
                // packed block field by field. The caller owns the bounds: at least 2 bytes must
                // remain from i32StartIndex.
                i32StartIndex = i32StartIndex + 2;
            }
            //convert from a byte array to a value
            public static void ToValue(eByteOrdering eInputOrder, eByteOrdering eOutputOrder, byte[] byaryData, ref int i32StartIndex, out UInt16 u16Value)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                if (eInputOrder == eOutputOrder)
                    u16Value = BitConverter.ToUInt16(byaryData, i32StartIndex);
                else
                {
                    Array.Reverse(byaryData, i32StartIndex, 2);
                    u16Value = BitConverter.ToUInt16(byaryData, i32StartIndex);
                }
                i32StartIndex = i32StartIndex + 2;
            }
            //convert from a byte array to a value
            public static void ToValue(eByteOrdering eInputOrder, eByteOrdering eOutputOrder, byte[] byaryData, ref int i32StartIndex, out Int32 i32Value)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                if (eInputOrder == eOutputOrder)
                    i32Value = BitConverter.ToInt32(byaryData, i32StartIndex);
                else
                {
                    // The reversal stays in byaryData. For example, big-endian bytes 00 00 01 00
                    // read as Network into Internal on a little-endian host become 00 01 00 00 in
                    // the buffer and yield 256.
                    Array.Reverse(byaryData, i32StartIndex, 4);
                    i32Value = BitConverter.ToInt32(byaryData, i32StartIndex);
                }
                i32StartIndex = i32StartIndex + 4;
            }
            //convert from a byte array to a value
            public static void ToValue(eByteOrdering eInputOrder, eByteOrdering eOutputOrder, byte[] byaryData, ref int i32StartIndex, out UInt32 u32Value)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                if (eInputOrder == eOutputOrder)
                    u32Value = BitConverter.ToUInt32(byaryData, i32StartIndex);
                else
                {
                    Array.Reverse(byaryData, i32StartIndex, 4);
                    u32Value = BitConverter.ToUInt32(byaryData, i32StartIndex);
                }
                i32StartIndex = i32StartIndex + 4;
            }
            //convert from a byte array to a value
            public static void ToValue(eByteOrdering eInputOrder, eByteOrdering eOutputOrder, byte[] byaryData, ref int i32StartIndex, out Int64 i64Value)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                if (eInputOrder == eOutputOrder)
                    i64Value = BitConverter.ToInt64(byaryData, i32StartIndex);
                else
                {
                    // This is the same in-place reversal as the narrower overloads. Eight bytes
                    // from i32StartIndex must exist or Array.Reverse throws before anything is
                    // read.
                    Array.Reverse(byaryData, i32StartIndex, 8);
                    i64Value = BitConverter.ToInt64(byaryData, i32StartIndex);
                }
                i32StartIndex = i32StartIndex + 8;
            }
            //convert from a byte array to a value
            public static void ToValue(eByteOrdering eInputOrder, eByteOrdering eOutputOrder, byte[] byaryData, ref int i32StartIndex, out UInt64 u64Value)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                if (eInputOrder == eOutputOrder)
                    u64Value = BitConverter.ToUInt64(byaryData, i32StartIndex);
                else
                {
                    Array.Reverse(byaryData, i32StartIndex, 8);
                    u64Value = BitConverter.ToUInt64(byaryData, i32StartIndex);
                }
                i32StartIndex = i32StartIndex + 8;
            }
            //convert from a byte array to a value
            public static void ToValue(eByteOrdering eInputOrder, eByteOrdering eOutputOrder, byte[] byaryData, ref int i32StartIndex, out Single f32Value)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                if (eInputOrder == eOutputOrder)
                    f32Value = BitConverter.ToSingle(byaryData, i32StartIndex);
                else
                {
                    // The float bits are reversed in the caller's buffer before being
                    // reinterpreted, so the buffer no longer holds the wire order.
                    Array.Reverse(byaryData, i32StartIndex, 4);
                    f32Value = BitConverter.ToSingle(byaryData, i32StartIndex);
                }
                i32StartIndex = i32StartIndex + 4;
            }
            //convert from a byte array to a value
            public static void ToValue(eByteOrdering eInputOrder, eByteOrdering eOutputOrder, byte[] byaryData, ref int i32StartIndex, out Double f64Value)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                if (eInputOrder == eOutputOrder)
                    f64Value = BitConverter.ToDouble(byaryData, i32StartIndex);
                else
                {
                    // The reversal again changes byaryData itself. A later pass over the same
                    // block must not assume the original wire order.
                    Array.Reverse(byaryData, i32StartIndex, 8);
                    f64Value = BitConverter.ToDouble(byaryData, i32StartIndex);
                }
                i32StartIndex = i32StartIndex + 8;
            }

            //convert from a value to a byte array
            public static void FromValue(Int16 i16Value, eByteOrdering eInputOrder, eByteOrdering eOutputOrder, ref byte[] byaryData, ref int i32StartIndex)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;


                // GetBytes always yields host order, so eInputOrder is only meaningful as Internal
                // or the host's resolved order. Any other input order makes the reverse decision
                // wrong.
                byte[] byaryTemp = BitConverter.GetBytes(i16Value);
                if (eInputOrder != eOutputOrder)
                    Array.Reverse(byaryTemp);

                // The target array is not grown, so it must already hold byaryTemp.Length bytes
                // from i32StartIndex or Array.Copy throws. The ref on byaryData is never
                // reassigned.
                Array.Copy(byaryTemp, 0, byaryData, i32StartIndex, byaryTemp.Length);

                i32StartIndex = i32StartIndex + 2;
            }

            //convert from a value to a byte array
            public static void FromValue(UInt16 u16Value, eByteOrdering eInputOrder, eByteOrdering eOutputOrder, ref byte[] byaryData, ref int i32StartIndex)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                byte[] byaryTemp = BitConverter.GetBytes(u16Value);
                if (eInputOrder != eOutputOrder)
                    Array.Reverse(byaryTemp);

                Array.Copy(byaryTemp, 0, byaryData, i32StartIndex, byaryTemp.Length);

                i32StartIndex = i32StartIndex + 2;
            }

            //convert from a value to a byte array
            public static void FromValue(Int32 i32Value, eByteOrdering eInputOrder, eByteOrdering eOutputOrder, ref byte[] byaryData, ref int i32StartIndex)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                byte[] byaryTemp = BitConverter.GetBytes(i32Value);
                if (eInputOrder != eOutputOrder)
                    Array.Reverse(byaryTemp);

                Array.Copy(byaryTemp, 0, byaryData, i32StartIndex, byaryTemp.Length);

                i32StartIndex = i32StartIndex + 4;
            }

            //convert from a value to a byte array
            public static void FromValue(UInt32 u32Value, eByteOrdering eInputOrder, eByteOrdering eOutputOrder, ref byte[] byaryData, ref int i32StartIndex)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                byte[] byaryTemp = BitConverter.GetBytes(u32Value);
                if (eInputOrder != eOutputOrder)
                    Array.Reverse(byaryTemp);

                Array.Copy(byaryTemp, 0, byaryData, i32StartIndex, byaryTemp.Length);

                i32StartIndex = i32StartIndex + 4;
            }

            //convert from a value to a byte array
            public static void FromValue(Int64 i64Value, eByteOrdering eInputOrder, eByteOrdering eOutputOrder, ref byte[] byaryData, ref int i32StartIndex)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                byte[] byaryTemp = BitConverter.GetBytes(i64Value);
                if (eInputOrder != eOutputOrder)
                    Array.Reverse(byaryTemp);

                Array.Copy(byaryTemp, 0, byaryData, i32StartIndex, byaryTemp.Length);

                i32StartIndex = i32StartIndex + 8;
            }

            //convert from a value to a byte array
            public static void FromValue(UInt64 u64Value, eByteOrdering eInputOrder, eByteOrdering eOutputOrder, ref byte[] byaryData, ref int i32StartIndex)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                byte[] byaryTemp = BitConverter.GetBytes(u64Value);
                if (eInputOrder != eOutputOrder)
                    Array.Reverse(byaryTemp);

                Array.Copy(byaryTemp, 0, byaryData, i32StartIndex, byaryTemp.Length);

                i32StartIndex = i32StartIndex + 8;
            }

            //convert from a value to a byte array
            public static void FromValue(Single f32Value, eByteOrdering eInputOrder, eByteOrdering eOutputOrder, ref byte[] byaryData, ref int i32StartIndex)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                byte[] byaryTemp = BitConverter.GetBytes(f32Value);
                if (eInputOrder != eOutputOrder)
                    Array.Reverse(byaryTemp);

                Array.Copy(byaryTemp, 0, byaryData, i32StartIndex, byaryTemp.Length);

                i32StartIndex = i32StartIndex + 4;
            }

            //convert from a value to a byte array
            public static void FromValue(Double f64Value, eByteOrdering eInputOrder, eByteOrdering eOutputOrder, ref byte[] byaryData, ref int i32StartIndex)
            {
                if (eInputOrder == eByteOrdering.Internal)
                    eInputOrder = InternalByteOrder;
                if (eOutputOrder == eByteOrdering.Internal)
                    eOutputOrder = InternalByteOrder;

                byte[] byaryTemp = BitConverter.GetBytes(f64Value);
                if (eInputOrder != eOutputOrder)
                    Array.Reverse(byaryTemp);

                Array.Copy(byaryTemp, 0, byaryData, i32StartIndex, byaryTemp.Length);

                i32StartIndex = i32StartIndex + 8;
            }

        }
        #endregion

        #region Helper Classes

        //primary use internally is to pop all encountered errors from string file.
        public class MessageEntry
        {
            public string sDate;                            //date this error occurred
            public string sTime;                            //time this error occurred
            public int i32Severity;                         //severity of this error
            public int i32BlockId;                          //entering block id of this command
            public int i32LineNumber;                       //entering line number of this command
            public short i16ErrorCode;                      //any error associated with this command
            public short i16IoCommand;                      //entering I/O command that generated error
            public short i16SubCommand;                     //subcommand that generated the error
            public string sTaskName;                        //strategy name in which this error occurred
            public string sObjectNameOrMessage;              //object name or message
            public string sSubroutineName;                  //subroutine name

            /// <summary>
            /// The string fields start as empty strings, never null, so callers can format or
            /// compare them before they are filled. The numeric fields default to zero.
            /// </summary>
            public MessageEntry()
            {
                sDate = ""; sTime = ""; sTaskName = "";
                sObjectNameOrMessage = ""; sSubroutineName = "";
            }
        };


        //this class implements all that is required for setting up and using a 
        //TCP socket
        internal class Tcp_Client : IDisposable
        {
            /// <summary>
            /// This wraps one TCP socket. Every public method reports failure as -1 with text in
            /// strError and never throws to the caller.
            /// </summary>
            internal Socket ClientSocket;
            private bool bDisposed = false;

            /// <summary>
            /// a string explaining any error messages to a socket related function.  this is typically set
            /// when an error is returned
            /// </summary>
            public String strError = "";

            //constructor
            public Tcp_Client()
            {
            }

            //destructor
            ~Tcp_Client()
            {
                // The finalizer closes the socket directly, because Dispose(false) never touches
                // managed objects and only marks the instance as disposed.
                if (ClientSocket != null)
                {
                    ClientSocket.Close();
                    ClientSocket = null;
                }
                Dispose(false);
            }

            /// <summary>
            /// opens a new ipv6 socket
            /// </summary>
            /// <param name="sHost">destination host (either NIC name or IP address)</param>
            /// <param name="i32Port">destination NIC port</param>
            /// <param name="i32TimeoutMs">connection timeout in milliseconds</param>
            /// <returns>
            /// zero or greater for no error, negative one for an error.  use strError string for
            /// additional details about any error encountered.
            /// </returns>
            public int Open6(string sHost, int i32Port, int i32TimeoutMs)
            {
                // Any earlier socket is released before a new one is made, so calling Open or
                // Open6 again replaces the connection rather than leaking it.
                if (ClientSocket != null)
                {
                    ClientSocket.Close();
                    ClientSocket.Dispose();
                    ClientSocket = null;
                }

                ClientSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.IP);
                // The disposed flag is reset, so a client that was disposed can be reopened and a
                // later Dispose releases the new socket.
                bDisposed = false;

                try
                {
                    //set the socket options
                    ClientSocket.ReceiveBufferSize = 256 * 1024;
                    ClientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    ClientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                    ClientSocket.Blocking = true;
                    ClientSocket.NoDelay = true;
                }
                catch (Exception err)
                {
                    strError = "Setting socket options";
                    strError += err.Message;
                    ClientSocket = null;
                    return -1;
                }

                try
                {
                    // Connect runs non-blocking here so the wait below can enforce i32TimeoutMs.
                    // Blocking is not switched back afterwards.
                    ClientSocket.Blocking = false;

                    try
                    {
                        ClientSocket.Connect(sHost, i32Port);
                    }
                    catch (Exception exConnect)
                    {
                        SocketException SocketExceptionObj = exConnect as SocketException;
                        if (SocketExceptionObj == null || SocketExceptionObj.SocketErrorCode != SocketError.WouldBlock)  //WSAEWOULDBLOCK ERROR, NORMAL IF CALLED FROM NON-BLOCKING
                        {
                            Thread.Sleep(i32MinimumTimeoutMs);
                            strError = exConnect.ToString();
                            return -1;
                        }
                    }

                    //WAIT UNTIL SOCKET IS CONNECTED TO HOST
                    int i32Counter = i32TimeoutMs / 25;
                    while (i32Counter > 0)
                    {
                        // Each pass sleeps 25 ms before polling. The socket counts as connected
                        // only when it is writable and shows no error, because a refused connect
                        // can also report ready.
                        Thread.Sleep(25);
                        if ((ClientSocket.Poll(0, SelectMode.SelectError) == false) &&
                            (ClientSocket.Poll(0, SelectMode.SelectWrite) == true))
                            break;
                        i32Counter--;
                    }

                    // The counter reaches zero only when every poll failed. A break leaves it
                    // positive, which is the success path.
                    if (i32Counter == 0)//SOCKET DIDN'T CONNECT BEFORE TIME OUT VALUE
                    {
                        strError = "Timeout connecting to host";
                        ClientSocket.Close();
                        ClientSocket = null;
                        return -1;
                    }
                }
                catch (Exception exObj)
                {
                    strError = string.Format("Failed Attempting to Connect {0}", exObj.Message);
                    ClientSocket = null;
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// opens a new ipv4 socket
            /// </summary>
            /// <param name="sHost">destination host (either NIC name or IP address)</param>
            /// <param name="i32Port">destination NIC port</param>
            /// <param name="i32TimeoutMs">connection timeout in milliseconds</param>
            /// <returns>
            /// zero or greater for no error, negative one for an error.  use strError string for
            /// additional details about any error encountered.
            /// </returns>
            public int Open(string sHost, int i32Port, int i32TimeoutMs)
            {
                if (ClientSocket != null)
                {
                    ClientSocket.Close();
                    ClientSocket.Dispose();
                    ClientSocket = null;
                }

                ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                bDisposed = false;

                try
                {
                    //set the socket options
                    ClientSocket.ReceiveBufferSize = 256 * 1024;
                    ClientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    ClientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                    ClientSocket.Blocking = true;
                    ClientSocket.NoDelay = true;
                }
                catch(Exception err)
                {
                    strError = "Setting socket options";
                    strError += err.Message;
                    ClientSocket = null;
                    return -1;
                }

                try
                {
                    // The socket is left non-blocking after a successful open, so Send and Receive
                    // run on a non-blocking socket. Receive waits through Select rather than by
                    // blocking.
                    ClientSocket.Blocking = false;

                    try
                    {
                        ClientSocket.Connect(sHost, i32Port);
                    }
                    catch (Exception exConnect)
                    {
                        SocketException SocketExceptionObj = exConnect as SocketException;
                        if (SocketExceptionObj == null || SocketExceptionObj.SocketErrorCode != SocketError.WouldBlock)  //WSAEWOULDBLOCK ERROR, NORMAL IF CALLED FROM NON-BLOCKING
                        {
                            strError = exConnect.ToString();
                            return -1;
                        }
                    }

                    //WAIT UNTIL SOCKET IS CONNECTED TO HOST
                    int i32Counter = i32TimeoutMs / 25;
                    while (i32Counter > 0)
                    {
                        Thread.Sleep(25);
                        if ((ClientSocket.Poll(0, SelectMode.SelectError) == false) &&
                            (ClientSocket.Poll(0, SelectMode.SelectWrite) == true))
                            break;
                        i32Counter--;
                    }

                    if (i32Counter == 0)//SOCKET DIDN'T CONNECT BEFORE TIME OUT VALUE
                    {
                        strError = "Timeout connecting to host";
                        ClientSocket.Close();
                        ClientSocket.Dispose();
                        ClientSocket = null;
                        return -1;
                    }
                }
                catch (Exception exObj)
                {
                    strError = string.Format("Failed Attempting to Connect {0}", exObj.Message);
                    ClientSocket = null;
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// closes a socket and sends a shutdown command to the controller
            /// </summary>
            /// <returns>
            /// zero or greater for no error, negative one for an error.  use strError string for
            /// additional details about any error encountered.
            /// </returns>
            public int Close()
            {
                int i32Ret = 0;

                // Closing twice is reported as an error (-1), not ignored.
                if (ClientSocket == null)
                {
                    strError = "Socket already closed.";
                    return -1;
                }

                if (ClientSocket.Connected)
                {
                    try
                    {
                        // Shutdown comes before Close so both directions are ended on the
                        // connection. If it throws, the socket is disposed at once and -1 is
                        // returned.
                        ClientSocket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception exObj)
                    {
                        ClientSocket.Close();
                        ClientSocket.Dispose();
                        ClientSocket = null;
                        strError = exObj.Message;
                        i32Ret = -1;
                    }
                }

                if (ClientSocket != null)
                    ClientSocket.Close();
                ClientSocket = null;

                return i32Ret;
            }

            /// <summary>
            /// receives a specified number of bytes into a specific byte array
            /// </summary>
            /// <returns>
            /// zero or greater for no error, negative one for an error.  use strError string for
            /// additional details about any error encountered.
            /// </returns>
            public int Receive(Byte[] byary, Int32 iOffset, Int32 iMaxSize, int i32TimeoutMs)
            {
                int i32Ret;

                // Clearing ClientSocket here makes every later call fail fast until Open or Open6
                // creates a new socket.
                if (ClientSocket == null || !ClientSocket.Connected)
                {
                    ClientSocket = null;
                    strError = "TCP/IP Socket is not connected.";
                    return -1;
                }

                //initialize the wait for incoming transmission socket list
                ArrayList SocketRecvWaitList = new ArrayList();
                SocketRecvWaitList.Add(ClientSocket);

                //initialize the wait for socket exception list
                ArrayList SocketExceptionList = new ArrayList();
                SocketExceptionList.Add(ClientSocket);

                //wait to see if an incoming packet has arrived or if any modem/remote connection exceptions occurred
                Socket.Select(SocketRecvWaitList, null, SocketExceptionList, i32TimeoutMs * 1000);

                //if we encountered an exception, bail right here
                if (SocketExceptionList.Count > 0)
                {
                    strError = "An exception occurred on the TCP/IP socket";
                    return -1;
                }

                //check for data in the socket, if there is read it
                if (SocketRecvWaitList.Count > 0)
                {
                    try
                    {
                        // One call can return fewer than iMaxSize bytes. Callers that need a full
                        // block must loop, adding the returned count to iOffset.
                        i32Ret = ClientSocket.Receive(byary, iOffset, iMaxSize, SocketFlags.None);
                        // A zero-byte read after Select reported readable is the peer's orderly
                        // close. It is turned into -1 so that a return of 0 keeps meaning no data
                        // yet.
                        if (i32Ret == 0)
                        {
                            SocketRecvWaitList = null;
                            SocketExceptionList = null;
                            strError = "It appears the remote host has closed the TCP/IP session.";
                            return -1;
                        }
                    }
                    catch (Exception exObj)
                    {
                        strError = exObj.Message;
                        i32Ret = -1;
                    }
                }

                //if there was no socket recv, and the socket is no longer connected, exit with a comm error
                else if ((SocketRecvWaitList.Count == 0) && (ClientSocket == null || !ClientSocket.Connected))
                {
                    strError = "It appears the remote host has closed the TCP/IP session.";
                    SocketRecvWaitList = null;
                    SocketExceptionList = null;
                    return -1;
                }
                else
                {
                    // Zero here means Select timed out with nothing to read while the socket is
                    // still connected, so callers should retry rather than treat it as end of
                    // stream.
                    i32Ret = 0;
                }

                //clean up memory and return to caller
                SocketRecvWaitList = null;
                SocketExceptionList = null;

                return i32Ret;
            }

            /// <summary>
            /// sends a specified number of bytes from a specific byte array
            /// </summary>
            /// <returns>
            /// zero or greater for no error, negative one for an error.  use strError string for
            /// additional details about any error encountered.
            /// </returns>
            public int Send(Byte[] byary, Int32 i32Offset, Int32 i32TxLength)
            {
                if (ClientSocket == null || !ClientSocket.Connected)
                {
                    ClientSocket = null;
                    strError = "TCP/IP socket is closed.";
                    return -1;
                }

                try
                {
                    // The count returned by Socket.Send is not passed on. Success is reported as
                    // 0, never as a byte count.
                    ClientSocket.Send(byary, i32Offset, i32TxLength, SocketFlags.None);
                }
                catch (Exception exObj)
                {
                    strError = exObj.Message;
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// gets the number of bytes available to receive on this socket
            /// </summary>
            /// <returns>
            /// Zero or greater for the number of bytes available, or negative one for an error.  use strError string for
            /// additional details for negative one error values.
            /// </returns>
            public int Available
            {
                get
                {
                    // This returns -1 once the socket is gone, so callers must check for a
                    // negative result before treating it as a byte count.
                    if (ClientSocket == null || !ClientSocket.Connected)
                    {
                        ClientSocket = null;
                        strError = "TCP/IP socket is closed.";
                        return -1;
                    }

                    try
                    {
                        return ClientSocket.Available;
                    }
                    catch (Exception exObj)
                    {
                        strError = exObj.Message;
                        return -1;
                    }
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool bDisposing)
            {
                // Repeated Dispose calls return here, so the socket is disposed at most once per
                // Open.
                if (bDisposed)
                    return;

                if (bDisposing)
                {
                    if (ClientSocket != null)
                    {
                        ClientSocket.Dispose();
                        ClientSocket = null;
                    }

                }

                bDisposed = true;
            }
        }

        //common helper class for every object stored in a datablock.  these objects all have this in common
        //associated with them.  the UseXVal boolean is set to true if the data is in extended mode and there is no
        //error and is false otherwise.  internalling, every locate, digital, analog, *_all, etc object here has
        //this information - so we can pass these between routines in a generic way.
        internal class DataPointInformation
        {
            /// <summary>
            /// This is 2 + 2 + 1 (error, bytes, enabled), plus 1 + 1 (latches), plus 6 * 4
            /// (features), which makes 31 bytes for the fields below.
            /// </summary>
            internal const int ThisObjectSize = 31;

            //common header information for all objects
            internal Int16 i16Error;                        //error associated with this point id
            internal UInt16 u16Bytes;                       //bytes consumed in this block
            internal Byte u8Enabled;                        //enabled flag

            //based on the type of point, these values actually contain different things
            internal Byte u8IntLatch;                       //interal latch mask
            internal Byte u8ExtLatch;                       //external point latch mask
            internal UInt32 u32IntFeature1;                 //internal point feature variable one
            internal UInt32 u32ExtFeature1;                 //external point feature variable one
            internal UInt32 u32IntFeature2;                 //internal point feature variable two
            internal UInt32 u32ExtFeature2;                 //external point feature variable two
            internal UInt32 u32IntFeature3;                 //internal point feature variable three
            internal UInt32 u32ExtFeature3;                 //external point feature variable thre

            internal DataPointInformation()
            {
            }

            //to be used when deciding what fields to use for a specific point
            internal bool UseXVal
            {
                // Both low bits of u8Enabled must be set and the error must be zero. So 3 or 7
                // selects the Ext fields, while 1 or 2 falls back to the Int fields.
                get { return ((u8Enabled & 3) == 3) && (i16Error == 0) ? true : false; }
            }
            //returns a single-precision value of the active analog state
            internal float GetAnalogState
            {
                // The feature words hold float bits, not numbers. They are reinterpreted, so
                // 0x3F800000 reads as 1.0.
                get { return UseXVal == true ? Endian.UInt32ToSingle(u32ExtFeature1) : Endian.UInt32ToSingle(u32IntFeature1); }
            }
            //gets the maximum of the active analog state
            internal float GetAnalogMaximum
            {
                get { return UseXVal == true ? Endian.UInt32ToSingle(u32ExtFeature2) : Endian.UInt32ToSingle(u32IntFeature2); }
            }
            //gets the minimum of the active analog state
            internal float GetAnalogMinimum
            {
                get { return UseXVal == true ? Endian.UInt32ToSingle(u32ExtFeature3) : Endian.UInt32ToSingle(u32IntFeature3); }
            }
            //returns true if discrete is on, false otherwise
            internal bool GetDiscreteState
            {
                // Bit 2 (mask 4) is the discrete state. Bit 0 (mask 1) is the on latch and bit 1
                // (mask 2) is the off latch, in both the Int and Ext latch bytes.
                get { return UseXVal == true ? (((u8ExtLatch & 4) != 0) ? true : false) : (((u8IntLatch & 4) != 0) ? true : false); }
            }
            //returns the state of the discrete on latch
            internal bool GetDiscreteOnLatch
            {
                get { return UseXVal == true ? (((u8ExtLatch & 1) != 0) ? true : false) : (((u8IntLatch & 1) != 0) ? true : false); }
            }
            //returns the state of the discrete off latch
            internal bool GetDiscreteOffLatch
            {
                get { return UseXVal == true ? (((u8ExtLatch & 2) != 0) ? true : false) : (((u8IntLatch & 2) != 0) ? true : false); }
            }
            //returns the discrete counter
            internal int GetDiscreteCounter
            {
                // The unsigned counter is cast to int, so values above int.MaxValue come out
                // negative; 0xFFFFFFFF reads as -1.
                get { return UseXVal == true ? (int)u32ExtFeature1 : (int)u32IntFeature1; }
            }
        }

        //pid specific structure and object
        internal partial class PacPid
        {
            /// <summary>
            /// Every getter below picks Xval or Ival through UseXVal, so the two copies are never
            /// mixed within one read.
            /// </summary>
            internal UInt32 u32Object_Type;
            internal short i16Error;
            internal byte u8Enabled;

            public PacPid()
            {
            }
            internal static int ThisObjectSize { get { return 391; } }

            internal BasePid Ival = new BasePid();
            internal BasePid Xval = new BasePid();


            //to be used when deciding what fields to use for a specific point
            internal bool UseXVal
            {
                // This uses the same rule as DataPointInformation: both enable bits must be set
                // and there must be no error before the Xval copy is used.
                get { return ((u8Enabled & 3) == 3) && (i16Error == 0) ? true : false; }
            }
            internal bool GetPidIsAutomaticMode
            {
                // An Automan value of zero means automatic. Any non-zero value reads as manual.
                get { return (UseXVal == true) ? ((Xval.u32Pid_Automan == 0) ? true : false) : ((Ival.u32Pid_Automan == 0) ? true : false); }
            }
            internal float GetPidInput
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Input : Ival.f32Pid_Input; }
            }
            internal float GetPidSetpoint
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Setpoint : Ival.f32Pid_Setpoint; }
            }
            internal float GetPidFeedForwardValue
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Feed_Forward : Ival.f32Pid_Feed_Forward; }
            }
            internal float GetPidOutput
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Output : Ival.f32Pid_Output; }
            }
            internal float GetPidPTerm
            {
                get { return (UseXVal == true) ? Xval.f32Pid_P : Ival.f32Pid_P; }
            }
            internal float GetPidITerm
            {
                get { return (UseXVal == true) ? Xval.f32Pid_I : Ival.f32Pid_I; }
            }
            internal float GetPidDTerm
            {
                get { return (UseXVal == true) ? Xval.f32Pid_D : Ival.f32Pid_D; }
            }
            internal float GetPidFeedForwardGain
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Feed_Forward_Gain : Ival.f32Pid_Feed_Forward_Gain; }
            }
            internal float GetPidMaxOutputChange
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Max_Out_Change : Ival.f32Pid_Max_Out_Change; }
            }
            internal float GetPidMinOutputChange
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Min_Out_Change : Ival.f32Pid_Min_Out_Change; }
            }
            internal float GetPidLoInputLimit
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Lo_Input : Ival.f32Pid_Lo_Input; }
            }
            internal float GetPidHiInputLimit
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Hi_Input : Ival.f32Pid_Hi_Input; }
            }
            internal float GetPidLowOutputLimit
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Lo_Output : Ival.f32Pid_Lo_Output; }
            }
            internal float GetPidHighOutputLimit
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Hi_Output : Ival.f32Pid_Hi_Output; }
            }
            internal float GetPidScanTime
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Scantime : Ival.f32Pid_Scantime; }
            }
            internal float GetPidLowOutputForcedValue
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Lo_Out_Forced : Ival.f32Pid_Lo_Out_Forced; }
            }
            internal float GetPidHighOutputForcedValue
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Hi_Out_Forced : Ival.f32Pid_Hi_Out_Forced; }
            }
            internal float GetPidCurrentInputValue
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Input_Now : Ival.f32Pid_Input_Now; }
            }
            internal float GetPidCurrentSetpoint
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Setpt_Now : Ival.f32Pid_Setpt_Now; }
            }
            internal float GetPidCurrentError
            {
                get { return (UseXVal == true) ? Xval.f32Pid_Err : Ival.f32Pid_Err; }
            }
            internal uint GetPidScanCounter
            {
                get { return (UseXVal == true) ? Xval.u32Scan_Counter : Ival.u32Scan_Counter; }
            }
        };

        #endregion  
    }
}
