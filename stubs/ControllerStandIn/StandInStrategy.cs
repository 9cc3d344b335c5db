// Stand-in for the controller device: the in-memory strategy that the stand-in server answers
// from, loaded from a plain text file (see strategy.txt for its lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ControllerStandIn
{
    internal class StandInObject
    {
        internal string sKind;
        internal string sName;
        internal bool bBatteryBacked;
        internal int i32Width;
        internal long[] i64aryValues = new long[0];
        internal float[] f32aryValues = new float[0];
        internal byte[][] by2daryStrings = new byte[0][];
        internal string sTarget;

        // The name the library sends: the kind's symbol in front of the bare name.
        internal string PrefixedName
        {
            get { return StandInStrategy.Prefix(sKind) + sName; }
        }

        internal bool IsTable
        {
            get { return sKind.EndsWith("table"); }
        }

        internal int TableLength
        {
            get { return sKind == "stringtable" ? by2daryStrings.Length : (sKind == "floattable" ? f32aryValues.Length : i64aryValues.Length); }
        }
    }

    public class StandInStrategy
    {
        internal string sPartNumber = "";
        internal string sFirmware = "";
        internal HashSet<string> setWords = new HashSet<string>();
        internal string sName = "";
        internal string sTimeStamp = "";
        internal string sDateStamp = "";
        internal int i32Autorun;
        internal int[] i32aryMemory = new int[4];
        internal List<string> listMessages = new List<string>();
        internal bool bSplitReplies;
        internal List<StandInObject> listObjects = new List<StandInObject>();

        internal static string Prefix(string sKind)
        {
            switch (sKind)
            {
                case "string": return "*";
                case "int32table": case "int64table": case "floattable": return "}";
                case "stringtable": return "{";
                case "chart": return "&";
                case "apoint": case "dpoint": return "~";
                case "pid": return "|";
                case "pointer": return "PTR_";
                default: return "^";
            }
        }

        public static StandInStrategy Load(string sFile)
        {
            StandInStrategy objStrategy = new StandInStrategy();
            foreach (string sRawLine in File.ReadAllLines(sFile))
            {
                string sLine = sRawLine.Trim();
                if (sLine.Length == 0 || sLine.StartsWith("#"))
                    continue;
                string[] sarySplit = sLine.Split(' ', 2);
                string sRest = sarySplit.Length > 1 ? sarySplit[1] : "";
                string[] saryWords = sRest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (sarySplit[0])
                {
                    case "partnumber": objStrategy.sPartNumber = sRest; break;
                    case "firmware": objStrategy.sFirmware = sRest; break;
                    case "words": objStrategy.setWords.UnionWith(saryWords); break;
                    case "strategy":
                        objStrategy.sName = saryWords[0];
                        objStrategy.sTimeStamp = saryWords[1];
                        objStrategy.sDateStamp = saryWords[2];
                        break;
                    case "autorun": objStrategy.i32Autorun = int.Parse(sRest); break;
                    case "memory": objStrategy.i32aryMemory = saryWords.Select(int.Parse).ToArray(); break;
                    case "message": objStrategy.listMessages.Add(sRest); break;
                    case "split": objStrategy.bSplitReplies = true; break;
                    case "battery":
                        foreach (string sTag in saryWords)
                            objStrategy.listObjects.First(o => o.PrefixedName == sTag).bBatteryBacked = true;
                        break;
                    default:
                        objStrategy.listObjects.Add(ParseObject(sarySplit[0], sRest, saryWords));
                        break;
                }
            }
            return objStrategy;
        }

        internal static StandInObject ParseObject(string sKind, string sRest, string[] saryWords)
        {
            StandInObject obj = new StandInObject();
            obj.sKind = sKind;
            obj.sName = saryWords[0];
            string[] saryValues = saryWords.Skip(1).ToArray();
            switch (sKind)
            {
                case "int32": case "int64": case "int32table": case "int64table": case "chart":
                    obj.i64aryValues = saryValues.Select(long.Parse).ToArray();
                    break;
                case "float": case "uptimer": case "downtimer": case "floattable": case "apoint":
                    obj.f32aryValues = saryValues.Select(ParseFloat).ToArray();
                    break;
                case "string": case "stringtable":
                    obj.i32Width = int.Parse(saryValues[0]);
                    string[] saryNameWidthText = sRest.Split(' ', 3);
                    string sText = (saryNameWidthText.Length > 2) ? saryNameWidthText[2] : "";
                    obj.by2daryStrings = (sKind == "string" ? new string[] { sText } : sText.Split('|')).Select(s => Encoding.ASCII.GetBytes(s)).ToArray();
                    break;
                case "pointer":
                    obj.sTarget = saryValues[0] == "-" ? null : saryValues[0];
                    break;
                case "dpoint":
                    obj.i64aryValues = saryValues.Take(4).Select(long.Parse).ToArray();
                    obj.f32aryValues = saryValues.Skip(4).Select(ParseFloat).ToArray();
                    break;
                case "pid":
                    obj.f32aryValues = saryValues.Take(7).Select(ParseFloat).ToArray();
                    obj.i64aryValues = new long[] { long.Parse(saryValues[7]) };
                    break;
                default:
                    throw new FormatException("Unknown strategy line kind " + sKind);
            }
            return obj;
        }

        internal static float ParseFloat(string s)
        {
            return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // Finds an object by the name the library sends; a PTR_ name is followed to its target.
        // bNullPointer is set when the pointer exists but names nothing.
        internal StandInObject Resolve(string sPrefixedName, out bool bNullPointer)
        {
            bNullPointer = false;
            StandInObject obj = Find(sPrefixedName);
            if (obj != null && obj.sKind == "pointer")
            {
                bNullPointer = obj.sTarget == null;
                return bNullPointer ? null : Find(obj.sTarget);
            }
            return obj;
        }

        internal StandInObject Find(string sPrefixedName)
        {
            return listObjects.FirstOrDefault(o => o.PrefixedName == sPrefixedName);
        }
    }
}
