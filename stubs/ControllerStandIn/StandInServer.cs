// Stand-in for the controller device: a TCP server on 127.0.0.1 that answers the text commands
// the Pelsarix.Controller library sends (../shared/PROTOCOL.md) from a StandInStrategy.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ControllerStandIn
{
    public class StandInServer
    {
        internal const short i16cUnknownWord = -1;
        internal const short i16cObjectNotFound = -28;
        internal const short i16cNullPointer = -69;
        internal const short i16cInvalidTableIndex = -12;

        internal StandInStrategy objStrategy;
        internal TcpListener objListener;
        internal List<TcpClient> listClients = new List<TcpClient>();
        internal DateTime dtStarted = DateTime.Now;
        internal TimeSpan tsClockOffset = TimeSpan.Zero;

        public StandInServer(string sStrategyFile)
        {
            objStrategy = StandInStrategy.Load(sStrategyFile);
        }

        /// <summary>
        /// Listens on 127.0.0.1; port 0 takes any free port. Returns the port listened on.
        /// </summary>
        public int Start(int i32Port)
        {
            objListener = new TcpListener(IPAddress.Loopback, i32Port);
            objListener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
            return ((IPEndPoint)objListener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            objListener.Stop();
            lock (listClients)
            {
                foreach (TcpClient objClient in listClients)
                    objClient.Close();
                listClients.Clear();
            }
        }

        internal void AcceptClients()
        {
            while (true)
            {
                TcpClient objClient;
                try
                {
                    objClient = objListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (listClients)
                    listClients.Add(objClient);
                new Thread(() => Serve(objClient)) { IsBackground = true }.Start();
            }
        }

        // One connection: starts in plain replies, switches on HOST.COUNTED and HOST.NORMAL.
        internal void Serve(TcpClient objClient)
        {
            bool bCounted = false;
            try
            {
                objClient.NoDelay = true;
                NetworkStream objStream = objClient.GetStream();
                string sLine;
                while ((sLine = ReadLine(objStream)) != null)
                {
                    byte[] byaryRaw = null;
                    string sSecondLine = null;
                    if (sLine.EndsWith("$#IN"))
                        byaryRaw = ReadExact(objStream, BitConverter.ToInt32(ReadExact(objStream, 4), 0));
                    else if (sLine.EndsWith("$INN") || sLine.EndsWith(" TX.OBJS") || sLine.EndsWith(" TX.TEMP.2"))
                        sSecondLine = ReadLine(objStream);

                    MemoryStream objData = new MemoryStream();
                    short i16Status;
                    lock (objStrategy)
                        i16Status = Answer(sLine, byaryRaw, sSecondLine, new BinaryWriter(objData));

                    // Each reply goes out in one write, or with split a counted reply in two: its
                    // header, then its data a moment later. The mode switch answers in the mode in
                    // force before it.
                    byte[] byaryData = objData.ToArray();
                    MemoryStream objReply = new MemoryStream();
                    BinaryWriter objReplyWriter = new BinaryWriter(objReply);
                    objReplyWriter.Write(i16Status);
                    if (bCounted)
                        objReplyWriter.Write((ushort)byaryData.Length);
                    objReplyWriter.Write(byaryData);
                    byte[] byaryReply = objReply.ToArray();
                    int i32FirstWrite = (bCounted && objStrategy.bSplitReplies) ? 4 : byaryReply.Length;
                    objStream.Write(byaryReply, 0, i32FirstWrite);
                    if (i32FirstWrite < byaryReply.Length)
                    {
                        Thread.Sleep(5);
                        objStream.Write(byaryReply, i32FirstWrite, byaryReply.Length - i32FirstWrite);
                    }

                    if (i16Status == 0 && (sLine == "HOST.COUNTED" || sLine == "HOST.NORMAL"))
                        bCounted = sLine == "HOST.COUNTED";
                }
            }
            catch (Exception)
            {
            }
            objClient.Close();
        }

        internal static string ReadLine(NetworkStream objStream)
        {
            StringBuilder sbLine = new StringBuilder();
            while (true)
            {
                int i32Byte = objStream.ReadByte();
                if (i32Byte < 0)
                    return null;
                if (i32Byte == '\r')
                    return sbLine.ToString();
                sbLine.Append((char)i32Byte);
            }
        }

        internal static byte[] ReadExact(NetworkStream objStream, int i32Length)
        {
            byte[] byary = new byte[i32Length];
            objStream.ReadExactly(byary, 0, i32Length);
            return byary;
        }

        internal static void WriteAscii(BinaryWriter objWriter, string s)
        {
            objWriter.Write(Encoding.ASCII.GetBytes(s));
        }

        internal DateTime Now
        {
            get { return DateTime.Now + tsClockOffset; }
        }

        // Carries out one command on the strategy; writes the reply's data and returns its status.
        internal short Answer(string sLine, byte[] byaryRaw, string sSecondLine, BinaryWriter objWriter)
        {
            StandInStrategy s = objStrategy;
            switch (sLine)
            {
                case "A":
                    return 0;
                case "$WhoAmI?":
                    WriteAscii(objWriter, s.sPartNumber);
                    return 0;
                case "Rev":
                    WriteAscii(objWriter, s.sFirmware);
                    return 0;
                case "HOST.COUNTED":
                case "HOST.NORMAL":
                    return s.setWords.Contains("HOST.COUNTED") ? (short)0 : i16cUnknownWord;
                case "DEPTH EMITL86":
                    objWriter.Write(s.i32aryMemory[0]);
                    return 0;
                case "AVAIL EMITL86":
                    objWriter.Write(s.i32aryMemory[1]);
                    return 0;
                case "PAVAIL EMITL86":
                    objWriter.Write(s.i32aryMemory[2]);
                    return 0;
                case "0 FileSpaceFree EMITL86":
                    objWriter.Write(s.i32aryMemory[3]);
                    return 0;
                case "GetSystemTime EMITL86":
                    objWriter.Write((int)(DateTime.Now - dtStarted).TotalSeconds);
                    return 0;
                case "AUTORUN@I EMITL86":
                    objWriter.Write(s.i32Autorun);
                    return 0;
                case "ERRORCOUNT@ EMITL86":
                    objWriter.Write(s.listMessages.Count);
                    return 0;
                case "ANY.TASKS?":
                    WriteAscii(objWriter, s.listObjects.Count(o => o.sKind == "chart" && o.i64aryValues[0] == 1).ToString(CultureInfo.InvariantCulture));
                    return 0;
                case "FILENAME":
                    WriteAscii(objWriter, s.sName);
                    return 0;
                case "TIMESTAMP":
                    WriteAscii(objWriter, s.sTimeStamp);
                    return 0;
                case "DATESTAMP":
                    WriteAscii(objWriter, s.sDateStamp);
                    return 0;
                case "PTIME .\"    \" PDATE":
                    WriteAscii(objWriter, Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + "    " + Now.ToString("MM/dd/yy", CultureInfo.InvariantCulture));
                    return 0;
                case "START.STRATEGY":
                case "STOP.STRATEGY":
                    foreach (StandInObject objChart in s.listObjects.Where(o => o.sKind == "chart"))
                        objChart.i64aryValues[0] = (sLine == "START.STRATEGY") ? 1 : 0;
                    return 0;
                case "CLEAR.MESSAGES":
                    s.listMessages.Clear();
                    return 0;
            }

            string[] saryWords = sLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (saryWords.Length == 0)
                return i16cUnknownWord;
            string sLast = saryWords[saryWords.Length - 1];
            StandInObject obj;

            // ' <word or name> DROP
            if (saryWords[0] == "'" && saryWords.Length == 3 && sLast == "DROP")
                return (s.setWords.Contains(saryWords[1]) || s.Find(saryWords[1]) != null) ? (short)0 : i16cUnknownWord;

            // ' V.ARRAY <i> 4 * + @ Obj>Name ... TYPE lists variables; TA.ARRAY lists tables
            if (saryWords[0] == "'" && sLast == "TYPE" && (saryWords[1] == "V.ARRAY" || saryWords[1] == "TA.ARRAY"))
            {
                List<StandInObject> listListed = s.listObjects.Where(o => o.IsTable == (saryWords[1] == "TA.ARRAY")).ToList();
                int i32Index = int.Parse(saryWords[2], CultureInfo.InvariantCulture);
                WriteAscii(objWriter, i32Index < listListed.Count ? listListed[i32Index].PrefixedName : "nullIVAR");
                return 0;
            }

            if (saryWords[0] == "GET.OBJ.INFO" && saryWords.Length == 2)
            {
                obj = s.Find(saryWords[1]);
                if (obj == null)
                    return i16cObjectNotFound;
                objWriter.Write(TypeCode(obj.sKind));
                objWriter.Write((short)0);
                objWriter.Write((short)0);
                objWriter.Write(obj.IsTable ? obj.TableLength : 0);
                objWriter.Write(obj.i32Width);
                return 0;
            }

            // <width> 0 $VAR *<name> DROP
            if (saryWords.Length == 5 && saryWords[2] == "$VAR" && sLast == "DROP" && saryWords[3].StartsWith("*"))
            {
                if (s.Find(saryWords[3]) == null)
                    s.listObjects.Add(new StandInObject { sKind = "string", sName = saryWords[3].Substring(1), i32Width = int.Parse(saryWords[0], CultureInfo.InvariantCulture), by2daryStrings = new byte[][] { new byte[0] } });
                return 0;
            }

            // *<strvar> NameToIntType EMITL86: the attribute bits of the object the string names
            if (saryWords.Length == 3 && saryWords[1] == "NameToIntType" && sLast == "EMITL86")
            {
                StandInObject objName = s.Find(saryWords[0]);
                obj = (objName == null) ? null : s.listObjects.FirstOrDefault(o => o.sName == Encoding.ASCII.GetString(objName.by2daryStrings[0]));
                if (obj == null)
                    return i16cObjectNotFound;
                objWriter.Write(obj.bBatteryBacked ? 0x40000000u : 0u);
                return 0;
            }

            if (sLast == "TX.OBJS" || sLast == "TX.TEMP.2")
            {
                if (!s.setWords.Contains(sLast) && sLast != "TX.OBJS")
                    return i16cUnknownWord;
                GroupRead(sLast, sSecondLine, objWriter);
                return 0;
            }

            // 0 <n> -1 MSG.READ: the count read, then per message a status, date, time, severity,
            // block, line, error code, I/O command, sub command, and three strings after int16
            // lengths: the strategy, the message and the subroutine
            if (sLast == "MSG.READ" && saryWords.Length == 4)
            {
                List<string> listRead = s.listMessages.Take(int.Parse(saryWords[1], CultureInfo.InvariantCulture)).ToList();
                objWriter.Write(listRead.Count);
                foreach (string sMessage in listRead)
                {
                    objWriter.Write((short)0);
                    WriteAscii(objWriter, dtStarted.ToString("MM/dd/yyHH:mm:ss", CultureInfo.InvariantCulture));
                    objWriter.Write(new byte[18]);
                    foreach (string sText in new[] { s.sName, sMessage, "" })
                    {
                        objWriter.Write((short)sText.Length);
                        WriteAscii(objWriter, sText);
                    }
                }
                return 0;
            }

            if (sLast == "SET.DATETIME" && saryWords.Length == 7)
            {
                int[] i32ary = saryWords.Take(6).Select(w => int.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                tsClockOffset = new DateTime(i32ary[0], i32ary[1], i32ary[2], i32ary[3], i32ary[4], i32ary[5]) - DateTime.Now;
                return 0;
            }

            return Write(saryWords, byaryRaw, sSecondLine);
        }

        // The write words: <v> tag @!, <v> <i> tag TABLE!, <v>.. <i> tag 2TABLE!, tag $INN,
        // <i> tag $TABLE@ $INN, tag $#IN, <i> tag $TABLE@ $#IN, tag START.CHART (and STOP,
        // SUSPEND, CONTINUE), <v> tag EU!, <0|1> tag STATE!.
        internal short Write(string[] saryWords, byte[] byaryRaw, string sText)
        {
            string sLast = saryWords[saryWords.Length - 1];
            bool bTable = saryWords.Length >= 3 && saryWords[saryWords.Length - 2] == "$TABLE@";
            string sTag;
            switch (sLast)
            {
                case "@!": case "EU!": case "STATE!": case "TABLE!": case "2TABLE!":
                    sTag = saryWords[saryWords.Length - 2];
                    break;
                case "$INN": case "$#IN":
                    sTag = saryWords[bTable ? 1 : 0];
                    break;
                case "START.CHART": case "STOP.CHART": case "SUSPEND.CHART": case "CONTINUE.CHART":
                    sTag = saryWords[0];
                    break;
                default:
                    return i16cUnknownWord;
            }

            bool bNullPointer;
            StandInObject obj = objStrategy.Resolve(sTag, out bNullPointer);
            if (obj == null)
                return bNullPointer ? i16cNullPointer : i16cObjectNotFound;

            string sValue = saryWords[0];
            int i32Index = (sLast == "TABLE!" || sLast == "2TABLE!") ? int.Parse(saryWords[1], CultureInfo.InvariantCulture) : (bTable ? int.Parse(saryWords[0], CultureInfo.InvariantCulture) : 0);
            if (i32Index < 0 || (obj.IsTable && i32Index >= obj.TableLength))
                return i16cInvalidTableIndex;

            switch (sLast)
            {
                case "@!":
                case "TABLE!":
                case "2TABLE!":
                    if (obj.sKind == "float" || obj.sKind == "uptimer" || obj.sKind == "downtimer" || obj.sKind == "floattable")
                        obj.f32aryValues[i32Index] = StandInStrategy.ParseFloat(sValue);
                    else if (obj.sKind == "int32" || obj.sKind == "int32table")
                        obj.i64aryValues[i32Index] = int.Parse(sValue, CultureInfo.InvariantCulture);
                    else if (obj.sKind == "int64" || obj.sKind == "int64table")
                        obj.i64aryValues[i32Index] = long.Parse(sValue.TrimEnd('.'), CultureInfo.InvariantCulture);
                    else
                        return i16cObjectNotFound;
                    return 0;
                case "$INN":
                case "$#IN":
                    if (obj.sKind != (bTable ? "stringtable" : "string"))
                        return i16cObjectNotFound;
                    byte[] byaryValue = byaryRaw ?? Encoding.ASCII.GetBytes(sText);
                    obj.by2daryStrings[i32Index] = byaryValue.Take(obj.i32Width).ToArray();
                    return 0;
                case "EU!":
                case "STATE!":
                    if (obj.sKind != (sLast == "EU!" ? "apoint" : "dpoint"))
                        return i16cObjectNotFound;
                    if (sLast == "EU!")
                        obj.f32aryValues[0] = StandInStrategy.ParseFloat(sValue);
                    else
                        obj.i64aryValues[0] = (sValue == "0") ? 0 : 1;
                    return 0;
                default:
                    if (obj.sKind != "chart")
                        return i16cObjectNotFound;
                    obj.i64aryValues[0] = (sLast == "STOP.CHART") ? 0 : ((sLast == "SUSPEND.CHART") ? 2 : 1);
                    return 0;
            }
        }

        // <seq> then per item " <name>", tables " <name> <start> <count>", TX.TEMP.2 points
        // " <name> " + attribute bytes + 0. Reply: <command><seq>, per item an int32 size and
        // its data, <command><seq>, int16 0.
        internal void GroupRead(string sCommand, string sItems, BinaryWriter objWriter)
        {
            int i32Pos = sItems.IndexOf(' ');
            if (i32Pos < 0)
                i32Pos = sItems.Length;
            string sSignature = sCommand + sItems.Substring(0, i32Pos);
            WriteAscii(objWriter, sSignature);
            while (i32Pos < sItems.Length && sItems[i32Pos] == ' ')
            {
                int i32NameEnd = sItems.IndexOf(' ', i32Pos + 1);
                if (i32NameEnd < 0)
                    i32NameEnd = sItems.Length;
                string sName = sItems.Substring(i32Pos + 1, i32NameEnd - i32Pos - 1);
                i32Pos = i32NameEnd;
                List<int> listAttributes = null;
                int i32Start = 0, i32Count = 0;
                bool bTableRequest = false;
                if (i32Pos + 1 < sItems.Length && sItems[i32Pos + 1] > 0 && sItems[i32Pos + 1] < ' ')
                {
                    listAttributes = new List<int>();
                    for (i32Pos++; sItems[i32Pos] != 0; i32Pos++)
                        listAttributes.Add(sItems[i32Pos]);
                    i32Pos++;
                }
                else if (i32Pos + 1 < sItems.Length && (char.IsDigit(sItems[i32Pos + 1]) || sItems[i32Pos + 1] == '-'))
                {
                    string[] saryRange = sItems.Substring(i32Pos + 1).Split(' ');
                    i32Start = int.Parse(saryRange[0], CultureInfo.InvariantCulture);
                    i32Count = int.Parse(saryRange[1], CultureInfo.InvariantCulture);
                    i32Pos += 2 + saryRange[0].Length + saryRange[1].Length;
                    bTableRequest = true;
                }
                WriteItem(sName, bTableRequest, i32Start, i32Count, listAttributes, objWriter);
            }
            WriteAscii(objWriter, sSignature);
            objWriter.Write((short)0);
        }

        internal void WriteItem(string sName, bool bTableRequest, int i32Start, int i32Count, List<int> listAttributes, BinaryWriter objWriter)
        {
            bool bNullPointer;
            StandInObject obj = objStrategy.Resolve(sName, out bNullPointer);
            bool bPoint = obj != null && (obj.sKind == "apoint" || obj.sKind == "dpoint");
            if (obj == null || obj.IsTable != bTableRequest || (listAttributes != null && !bPoint))
            {
                // Error sizes; a table is followed by two int32, a TX.TEMP.2 point by one.
                objWriter.Write(bNullPointer ? (int)i16cNullPointer : (int)i16cObjectNotFound);
                if (bTableRequest)
                    objWriter.Write(0L);
                else if (listAttributes != null)
                    objWriter.Write(0);
                return;
            }
            if (bTableRequest && (i32Start < 0 || i32Count < 0 || i32Start + i32Count > obj.TableLength))
            {
                objWriter.Write((int)i16cInvalidTableIndex);
                return;
            }

            switch (obj.sKind)
            {
                case "int32":
                case "chart":
                    objWriter.Write(4);
                    objWriter.Write((int)obj.i64aryValues[0]);
                    break;
                case "int64":
                    objWriter.Write(8);
                    objWriter.Write(obj.i64aryValues[0]);
                    break;
                case "float":
                case "uptimer":
                case "downtimer":
                    objWriter.Write(4);
                    objWriter.Write(obj.f32aryValues[0]);
                    break;
                case "string":
                    objWriter.Write(obj.by2daryStrings[0].Length);
                    objWriter.Write(obj.by2daryStrings[0]);
                    break;
                case "int32table":
                    objWriter.Write(4 * i32Count);
                    foreach (long i64Value in obj.i64aryValues.Skip(i32Start).Take(i32Count))
                        objWriter.Write((int)i64Value);
                    break;
                case "int64table":
                    objWriter.Write(8 * i32Count);
                    foreach (long i64Value in obj.i64aryValues.Skip(i32Start).Take(i32Count))
                        objWriter.Write(i64Value);
                    break;
                case "floattable":
                    objWriter.Write(4 * i32Count);
                    foreach (float f32Value in obj.f32aryValues.Skip(i32Start).Take(i32Count))
                        objWriter.Write(f32Value);
                    break;
                case "stringtable":
                    // The item size is the first string's length; each further string has its own.
                    if (i32Count == 0)
                        objWriter.Write(0);
                    foreach (byte[] byaryString in obj.by2daryStrings.Skip(i32Start).Take(i32Count))
                    {
                        objWriter.Write(byaryString.Length);
                        objWriter.Write(byaryString);
                    }
                    break;
                case "apoint":
                case "dpoint":
                    if (listAttributes == null)
                        WritePointRecord(obj, objWriter);
                    else
                    {
                        objWriter.Write(4 * listAttributes.Count);
                        foreach (int i32Attribute in listAttributes)
                            WritePointAttribute(obj, i32Attribute, objWriter);
                    }
                    break;
                case "pid":
                    WritePid(obj, objWriter);
                    break;
                default:
                    objWriter.Write((int)i16cObjectNotFound);
                    break;
            }
        }

        // TX.TEMP.2: analog eu 1, minimum 2, maximum 3 as floats; discrete state 1, onlatch 2,
        // offlatch 3, counter 4 as int32, pulse 5 .. tpo_percent 9 as float bits.
        internal static void WritePointAttribute(StandInObject obj, int i32Attribute, BinaryWriter objWriter)
        {
            if (obj.sKind == "apoint")
                objWriter.Write(i32Attribute >= 1 && i32Attribute <= 3 ? obj.f32aryValues[i32Attribute - 1] : 0F);
            else if (i32Attribute >= 1 && i32Attribute <= 4)
                objWriter.Write((int)obj.i64aryValues[i32Attribute - 1]);
            else
                objWriter.Write(i32Attribute >= 5 && i32Attribute <= 9 ? obj.f32aryValues[i32Attribute - 5] : 0F);
        }

        // TX.OBJS points: 31 bytes; int16 error, uint16 bytes, byte enabled, byte int latch, byte
        // ext latch, then internal and external feature 1 to 3 (eu, maximum, minimum or counter).
        internal static void WritePointRecord(StandInObject obj, BinaryWriter objWriter)
        {
            objWriter.Write(31);
            objWriter.Write((short)0);
            objWriter.Write((ushort)31);
            objWriter.Write((byte)3);
            uint[] u32aryFeatures;
            byte u8Latch = 0;
            if (obj.sKind == "apoint")
                u32aryFeatures = new uint[] { FloatBits(obj.f32aryValues[0]), FloatBits(obj.f32aryValues[2]), FloatBits(obj.f32aryValues[1]) };
            else
            {
                u8Latch = (byte)((obj.i64aryValues[0] != 0 ? 4 : 0) | (obj.i64aryValues[1] != 0 ? 1 : 0) | (obj.i64aryValues[2] != 0 ? 2 : 0));
                u32aryFeatures = new uint[] { (uint)obj.i64aryValues[3], 0, 0 };
            }
            objWriter.Write(u8Latch);
            objWriter.Write(u8Latch);
            foreach (uint u32Feature in u32aryFeatures)
            {
                objWriter.Write(u32Feature);
                objWriter.Write(u32Feature);
            }
        }

        // 391 bytes: uint32 type, int16 error, byte enabled, then the same 48-field block twice
        // (input 0, setpoint 1, output 3, P 4, I 5, D 6, scan time 14, auto/manual 17).
        internal static void WritePid(StandInObject obj, BinaryWriter objWriter)
        {
            objWriter.Write(391);
            objWriter.Write(0u);
            objWriter.Write((short)0);
            objWriter.Write((byte)3);
            uint[] u32aryBlock = new uint[48];
            int[] i32aryFields = { 0, 1, 3, 4, 5, 6, 14 };
            for (int i = 0; i < i32aryFields.Length; i++)
                u32aryBlock[i32aryFields[i]] = FloatBits(obj.f32aryValues[i]);
            u32aryBlock[17] = (uint)obj.i64aryValues[0];
            for (int i32Block = 0; i32Block < 2; i32Block++)
                foreach (uint u32Field in u32aryBlock)
                    objWriter.Write(u32Field);
        }

        internal static uint FloatBits(float f32)
        {
            return BitConverter.SingleToUInt32Bits(f32);
        }

        // GET.OBJ.INFO type codes; the library knows the variable and table ones.
        internal static int TypeCode(string sKind)
        {
            string[] saryKinds = { "int32", "int64", "float", "downtimer", "uptimer", "int32table", "int64table", "floattable", "string", "stringtable" };
            int[] i32aryCodes = { 0x800000, 0x800001, 0x800002, 0x800003, 0x800004, 0x810000, 0x810001, 0x810002, 0x1000000, 0x1010000 };
            int i32Index = Array.IndexOf(saryKinds, sKind);
            return i32Index >= 0 ? i32aryCodes[i32Index] : 0x2000000;
        }
    }
}
