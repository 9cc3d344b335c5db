/*
 * Describes one read request against the controller and holds its result. A caller sets up an Item
 * through one of the SetRead, SetAnalogRead, SetDiscreteRead or SetPidRead methods; each first
 * calls Reset, then stores the prefixed tag, the item type and, for points and PIDs, the ordered
 * list of wanted attributes. The result lands in the first VariantData slot, and SetFlags records
 * whether the read succeeded. The typed getters return false until that flag is true, and the
 * attribute getters use an attribute's position in the stored list to pick its value from the
 * result.
 */
using System;

namespace Pelsarix.Controller
{
    public partial class Controller : IDisposable
    {
        public class Item
        {
            /// <summary>
            /// Many entries come in pairs such as float32 and pfloat32; AddTagExtension gives the p
            /// form a PTR_ prefix instead of the symbol used for the plain form, and types it does
            /// not name, such as timedate, keep their tag unchanged.
            /// </summary>
            public enum eItemTypes
            {
                invalid,
                integer32,
                pinteger32,
                integer64,
                pinteger64,
                float32,
                pfloat32,
                uptimer,
                puptimer,
                downtimer,
                pdowntimer,
                stringvariable,
                pstringvariable,
                integer32table,
                pinteger32table,
                integer64table,
                pinteger64table,
                float32table,
                pfloat32table,
                stringtable,
                pstringtable,
                chart,
                pchart,
                powerupclear,
                firmwareversion,
                partnumber,
                stackdepth,
                volatilememory,
                nonvolatilememory,
                filememory,
                uptimeseconds,
                strategyname,
                strategytimestamp,
                strategydatestamp,
                autorunstatus,
                timedate,
                startchart,
                pstartchart,
                stopchart,
                pstopchart,
                suspendchart,
                psuspendchart,
                continuechart,
                pcontinuechart,
                chartsrunningcount,
                writedatetimefromlocalpctime,
                writedatetimefromuserdata,
                getobjectinfo,
                getmessagequeuecount,
                getmessagequeue,
                clearallmessages,
                apoint,
                papoint,
                dpoint,
                pdpoint,
                startstrategy,
                stopstrategy,
                pid,
                ppid,
                stringvariablebinary,
                pstringvariablebinary,
                stringtablebinary,
                pstringtablebinary
            }

            /// <summary>
            /// invalid is never matched by GetAnalogData's switches, so asking for it returns false
            /// even if it was put in the request list.
            /// </summary>
            public enum eAnalogPointAttributes
            {
                invalid,
                eu,
                minimum,
                maximum
            }

            /// <summary>
            /// The attributes are split across three GetDiscreteData overloads by result type:
            /// state, onlatch and offlatch as bool, counter as int, and pulse, frequency, period,
            /// tpo_period and tpo_percent as float.
            /// </summary>
            public enum eDiscretePointAttributes
            {
                invalid,
                state,
                onlatch,
                offlatch,
                counter,
                pulse,
                frequency,
                period,
                tpo_period,
                tpo_percent
            }

            /// <summary>
            /// There is no invalid member, so default(ePidAttributes) is input; automanual is read
            /// only through the bool overload of GetPidData and every other attribute through the
            /// float overload.
            /// </summary>
            public enum ePidAttributes
            {
                input,
                setpoint,
                output,
                gain,
                integral,
                derivative,
                scanrate,
                automanual
            }

            internal const int i32cSubAttributeMax = 256;
            internal const int i32cSubAttributeMaxM1 = 255;

            /// <summary>
            /// The Set methods store the tag with its type prefix from AddTagExtension already
            /// added, so GetTag returns the prefixed form, for example "^Temp" rather than "Temp".
            /// </summary>
            internal string                 sTag;
            internal eItemTypes             eType;
            /// <summary>
            /// int.MinValue marks the start index and element count as not set; Reset puts it back,
            /// and the four-argument SetRead is the one method here that assigns real values.
            /// </summary>
            internal int                    i32ControllerStartIndex = int.MinValue;
            internal int                    i32Elements = int.MinValue;
            /// <summary>
            /// Every getter checks this first and returns false while it is false; Reset clears it
            /// and SetFlags sets it.
            /// </summary>
            internal bool                   bSuccess;
            internal int                    i32LastError;
            /// <summary>
            /// Because Version1 is 0, a new Item holds Version1 here, not NotSet. Reset does not
            /// touch this field, so the access method carries over when an Item is reused for
            /// another read.
            /// </summary>
            internal FastDataAccessEnumerations eDataAccessMethod;
            /// <summary>
            /// Getters read element 0 of this array. Reset sets it to null, so a new read needs a
            /// fresh array before any getter runs.
            /// </summary>
            internal VariantData[]          aryVariantReadWriteData;
            internal VariantData            objVariantArgument;
            /// <summary>
            /// The attribute lists start empty rather than null, so the lookup loops in the getters
            /// run zero times and return false for an item set up without attributes.
            /// </summary>
            internal eAnalogPointAttributes[]   earyAnalogAttributes = new eAnalogPointAttributes[0];
            internal eDiscretePointAttributes[] earyDiscreteAttributes = new eDiscretePointAttributes[0];
            internal ePidAttributes[]       earyPidAttributes = new ePidAttributes[0];

            public Item()
            {
            }

            /// <summary>
            /// Puts a new VariantData in every slot, so each one starts with the sentinel values
            /// from VariantData.Reset and can be written without a null check. A size of 0 gives an
            /// empty array; a negative size makes the array allocation throw OverflowException.
            /// </summary>
            internal static VariantData[] NewVariantDataArray(int i32Size)
            {
                VariantData[] aryRetVal = new VariantData[i32Size];

                for (int i32 = 0; i32 < i32Size; i32++)
                {
                    aryRetVal[i32] = new VariantData();
                }

                return aryRetVal;
            }

            /// <summary>
            /// Holds one slot for every shape a result can take; which field is meaningful depends
            /// on the item type, and each getter reads only the field that matches its out type.
            /// </summary>
            internal class VariantData
            {
                internal bool               b;
                internal int                i32;
                internal Int64              i64;
                internal float              f32;
                internal string             s;
                internal int[]              i32ary;
                internal Int64[]            i64ary;
                internal float[]            f32ary;
                internal string[]           sary;
                internal DataPointInformation apoint;
                internal DataPointInformation dpoint;
                internal PacPid             pid;
                internal byte[][]           by2daryBinaryStrings;
                internal MessageEntry[]     aryMessages;

                internal VariantData()
                {
                    Reset();
                }

                /// <summary>
                /// Scalars get their type's minimum value as a "not filled" marker, so i32 becomes
                /// -2147483648 and f32 becomes float.MinValue. The string gets "" rather than null,
                /// while arrays and objects get null.
                /// </summary>
                internal void Reset()
                {
                    b = false;
                    i32 = int.MinValue;
                    i64 = long.MinValue;
                    f32 = float.MinValue;
                    s = "";
                    i32ary = null;
                    i64ary = null;
                    f32ary = null;
                    sary = null;
                    apoint = null;
                    dpoint = null;
                    pid = null;
                    by2daryBinaryStrings = null;
                    aryMessages = null;
                }
            }

            /// <summary>
            /// Clears the request and its result, but leaves eDataAccessMethod and
            /// objVariantArgument as they were. Every public Set method calls this first, so a
            /// rejected setup leaves the item blank with eType invalid.
            /// </summary>
            public void Reset()
            {
                sTag = "";
                eType = eItemTypes.invalid;
                aryVariantReadWriteData = null;
                i32ControllerStartIndex = int.MinValue;
                i32Elements = int.MinValue;
                bSuccess = false;
                i32LastError = 0;
                earyAnalogAttributes = new eAnalogPointAttributes[0];
                earyDiscreteAttributes = new eDiscretePointAttributes[0];
                earyPidAttributes = new ePidAttributes[0];
            }

            public string GetTag()
            {
                return (sTag);
            }

            public eItemTypes GetItemType()
            {
                return (eType);
            }

            public int GetStartIndex()
            {
                return (i32ControllerStartIndex);
            }

            public int GetNumberofElements()
            {
                return (i32Elements);
            }

            /// <summary>
            /// The out value is set to its default before the check, so callers get false, 0 or
            /// null when the read failed. On success the value is copied from slot 0 without
            /// checking eType; the same pattern holds for each GetData overload below.
            /// </summary>
            public bool GetData(out bool bValue)
            {
                bValue = false;
                if (bSuccess == false)
                {
                    return (false);
                }

                bValue = aryVariantReadWriteData[0].b;

                return (true);
            }

            public bool GetData(out int i32)
            {
                i32 = 0;
                if (bSuccess == false)
                {
                    return (false);
                }

                // A successful item whose slot was never written returns int.MinValue from
                // VariantData.Reset here, not 0.
                i32 = aryVariantReadWriteData[0].i32;

                return (true);
            }

            public bool GetData(out Int64 i64)
            {
                i64 = 0;
                if (bSuccess == false)
                {
                    return (false);
                }

                i64 = aryVariantReadWriteData[0].i64;

                return (true);
            }

            public bool GetData(out float f32)
            {
                f32 = 0;
                if (bSuccess == false)
                {
                    return (false);
                }

                // An unwritten slot yields float.MinValue rather than 0.
                f32 = aryVariantReadWriteData[0].f32;

                return (true);
            }

            public bool GetData(out string s)
            {
                s = null;
                if (bSuccess == false)
                {
                    return (false);
                }

                // An unwritten slot yields "", not null, because VariantData.Reset stores an empty
                // string.
                s = aryVariantReadWriteData[0].s;

                return (true);
            }

            public bool GetData(out int[] i32ary)
            {
                i32ary = null;
                if (bSuccess == false)
                {
                    return (false);
                }

                // Returns the item's own array reference rather than a copy, so changes the caller
                // makes to its elements show up in the item.
                i32ary = aryVariantReadWriteData[0].i32ary;

                return (true);
            }

            public bool GetData(out Int64[] i64ary)
            {
                i64ary = null;
                if (bSuccess == false)
                {
                    return (false);
                }

                i64ary = aryVariantReadWriteData[0].i64ary;

                return (true);
            }

            public bool GetData(out float[] f32ary)
            {
                f32ary = null;
                if (bSuccess == false)
                {
                    return (false);
                }

                f32ary = aryVariantReadWriteData[0].f32ary;

                return (true);
            }

            public bool GetData(out string[] sary)
            {
                sary = null;
                if (bSuccess == false)
                {
                    return (false);
                }

                sary = aryVariantReadWriteData[0].sary;

                return (true);
            }

            /// <summary>
            /// Returns one byte array per string, exactly as stored, with no text conversion; this
            /// overload is named separately from GetData.
            /// </summary>
            public bool GetDataBinaryString(out byte[][] by2dary)
            {
                by2dary = null;
                if (bSuccess == false)
                {
                    return (false);
                }

                by2dary = aryVariantReadWriteData[0].by2daryBinaryStrings;

                return (true);
            }

            /// <summary>
            /// Besides needing a successful read, this accepts only chart and pchart items and
            /// returns false for any other type.
            /// </summary>
            public bool GetData(out eChartStatus ChartStatus)
            {
                int i32Status = 0;

                ChartStatus = eChartStatus.Stopped;
                if ((bSuccess == false || (eType != eItemTypes.chart && eType != eItemTypes.pchart)))
                {
                    return (false);
                }

                i32Status = aryVariantReadWriteData[0].i32;
                // Only the lowest two bits decide the state: 0 is stopped, 1 running, 2 or 3
                // suspended. For example 6 (binary 110) masks to 2 and gives Suspended, and 5
                // masks to 1 and gives Running.
                switch (i32Status & 0x0003)
                {
                    case 0:
                        ChartStatus = eChartStatus.Stopped;
                        break;

                    case 1:
                        ChartStatus = eChartStatus.Running;
                        break;

                    case 2:
                    case 3:
                        ChartStatus = eChartStatus.Suspended;
                        break;
                }

                return (true);
            }

            /// <summary>
            /// Finds where the wanted attribute sits in the list given to SetAnalogRead. For
            /// Version2 or NotSet it returns f32ary at that same position, so the results must come
            /// back in request order; for a request of maximum then eu, eu reads f32ary[1]. For
            /// Version1 it reads the matching property of the apoint object and ignores the
            /// position.
            /// </summary>
            public bool GetAnalogData(eAnalogPointAttributes AnalogAttribute, out float f32Value)
            {
                int i32 = 0;

                f32Value = 0;
                if ((bSuccess == false || (eType != eItemTypes.apoint && eType != eItemTypes.papoint)))
                {
                    return (false);
                }

                //--------------------------------------------------------------
                // If I did not request this attribute, then I cannot give it to
                // you, so just return false.  Also note the attribute index for
                // easy subscripting of the attribute array further down.
                //--------------------------------------------------------------
                for (i32 = 0; i32 < earyAnalogAttributes.Length; i32++)
                {
                    if (earyAnalogAttributes[i32] == AnalogAttribute)
                    {
                        break;
                    }
                }

                // When the loop ends without a match, i32 equals the list length, which marks the
                // attribute as not requested; an empty list always ends up here.
                if (i32 == earyAnalogAttributes.Length)
                {
                    return (false);
                }

                // Version2 and NotSet share the positional array layout, while Version1 reads
                // named properties from a DataPointInformation object.
                switch (eDataAccessMethod)
                {
                    case FastDataAccessEnumerations.NotSet:
                    case FastDataAccessEnumerations.Version2:
                        switch (AnalogAttribute)
                        {
                            case eAnalogPointAttributes.eu:
                            case eAnalogPointAttributes.minimum:
                            case eAnalogPointAttributes.maximum:
                                // An array that is missing or too short means the attribute was
                                // not returned; for example position 2 in a two-element array
                                // returns false.
                                if (aryVariantReadWriteData[0].f32ary == null || aryVariantReadWriteData[0].f32ary.Length <= i32)
                                {
                                    return (false);
                                }

                                f32Value = aryVariantReadWriteData[0].f32ary[i32];
                                return (true);

                            default:
                                return (false);
                        }

                    case FastDataAccessEnumerations.Version1:
                        switch (AnalogAttribute)
                        {
                            case eAnalogPointAttributes.eu:
                                // In Version1 the engineering-unit value comes from the point's
                                // GetAnalogState property.
                                f32Value = aryVariantReadWriteData[0].apoint.GetAnalogState;
                                break;

                            case eAnalogPointAttributes.maximum:
                                f32Value = aryVariantReadWriteData[0].apoint.GetAnalogMaximum;
                                break;

                            case eAnalogPointAttributes.minimum:
                                f32Value = aryVariantReadWriteData[0].apoint.GetAnalogMinimum;
                                break;

                            default:
                                return (false);
                        }
                        break;

                    default:
                        return (false);
                }

                return (true);
            }


            /// <summary>
            /// Handles only state, onlatch and offlatch. For Version2 or NotSet, any nonzero entry
            /// at the attribute's position counts as true; with a request of state then onlatch and
            /// i32ary {0, -1}, state is false and onlatch is true. Version1 reads the matching
            /// property of the dpoint object.
            /// </summary>
            public bool GetDiscreteData(eDiscretePointAttributes DiscreteAttribute, out bool bValue)
            {
                int i32 = 0;

                bValue = false;
                if ((bSuccess == false || (eType != eItemTypes.dpoint && eType != eItemTypes.pdpoint)))
                {
                    return (false);
                }

                //--------------------------------------------------------------
                // If I did not request this attribute, then I cannot give it to
                // you, so just return false.  Also note the attribute index for
                // easy subscripting of the attribute array further down.
                //--------------------------------------------------------------
                for (i32 = 0; i32 < earyDiscreteAttributes.Length; i32++)
                {
                    if (earyDiscreteAttributes[i32] == DiscreteAttribute)
                    {
                        break;
                    }
                }

                if (i32 == earyDiscreteAttributes.Length)
                {
                    return (false);
                }

                switch (eDataAccessMethod)
                {
                    case FastDataAccessEnumerations.NotSet:
                    case FastDataAccessEnumerations.Version2:
                        switch (DiscreteAttribute)
                        {
                            case eDiscretePointAttributes.state:
                            case eDiscretePointAttributes.onlatch:
                            case eDiscretePointAttributes.offlatch:
                                if (aryVariantReadWriteData[0].i32ary == null || aryVariantReadWriteData[0].i32ary.Length <= i32)
                                {
                                    return (false);
                                }

                                // The comparison with zero treats any set bit as on, not just 1.
                                bValue = aryVariantReadWriteData[0].i32ary[i32] != 0;
                                return (true);

                            default:
                                return (false);
                        }

                    case FastDataAccessEnumerations.Version1:
                        switch (DiscreteAttribute)
                        {
                            case eDiscretePointAttributes.state:
                                bValue = aryVariantReadWriteData[0].dpoint.GetDiscreteState;
                                break;

                            case eDiscretePointAttributes.onlatch:
                                bValue = aryVariantReadWriteData[0].dpoint.GetDiscreteOnLatch;
                                break;

                            case eDiscretePointAttributes.offlatch:
                                bValue = aryVariantReadWriteData[0].dpoint.GetDiscreteOffLatch;
                                break;

                            default:
                                return (false);
                        }
                        break;

                    default:
                        return (false);
                }

                return (true);
            }

            /// <summary>
            /// Handles only counter and returns the raw integer; every other attribute, even if
            /// requested, returns false.
            /// </summary>
            public bool GetDiscreteData(eDiscretePointAttributes DiscreteAttribute, out int i32Value)
            {
                int i32 = 0;

                i32Value = 0;
                if ((bSuccess == false || (eType != eItemTypes.dpoint && eType != eItemTypes.pdpoint)))
                {
                    return (false);
                }

                //--------------------------------------------------------------
                // If I did not request this attribute, then I cannot give it to
                // you, so just return false.  Also note the attribute index for
                // easy subscripting of the attribute array further down.
                //--------------------------------------------------------------
                for (i32 = 0; i32 < earyDiscreteAttributes.Length; i32++)
                {
                    if (earyDiscreteAttributes[i32] == DiscreteAttribute)
                    {
                        break;
                    }
                }

                if (i32 == earyDiscreteAttributes.Length)
                {
                    return (false);
                }

                switch (eDataAccessMethod)
                {
                    case FastDataAccessEnumerations.NotSet:
                    case FastDataAccessEnumerations.Version2:
                        switch (DiscreteAttribute)
                        {
                            case eDiscretePointAttributes.counter:
                                if (aryVariantReadWriteData[0].i32ary == null || aryVariantReadWriteData[0].i32ary.Length <= i32)
                                {
                                    return (false);
                                }

                                i32Value = aryVariantReadWriteData[0].i32ary[i32];
                                return (true);

                            default:
                                return (false);
                        }

                    case FastDataAccessEnumerations.Version1:
                        switch (DiscreteAttribute)
                        {
                            case eDiscretePointAttributes.counter:
                                i32Value = aryVariantReadWriteData[0].dpoint.GetDiscreteCounter;
                                break;

                            default:
                                return (false);
                        }
                        break;

                    default:
                        return (false);
                }

                return (true);
            }

            /// <summary>
            /// Handles the pulse, frequency, period and TPO attributes, and only for Version2 or
            /// NotSet; under Version1 a requested attribute still reaches the outer default and
            /// returns false.
            /// </summary>
            public bool GetDiscreteData(eDiscretePointAttributes DiscreteAttribute, out float f32Value)
            {
                int i32 = 0;

                f32Value = 0;
                if ((bSuccess == false || (eType != eItemTypes.dpoint && eType != eItemTypes.pdpoint)))
                {
                    return (false);
                }

                //--------------------------------------------------------------
                // If I did not request this attribute, then I cannot give it to
                // you, so just return false.  Also note the attribute index for
                // easy subscripting of the attribute array further down.
                //--------------------------------------------------------------
                for (i32 = 0; i32 < earyDiscreteAttributes.Length; i32++)
                {
                    if (earyDiscreteAttributes[i32] == DiscreteAttribute)
                    {
                        break;
                    }
                }

                if (i32 == earyDiscreteAttributes.Length)
                {
                    return (false);
                }

                switch (eDataAccessMethod)
                {
                    case FastDataAccessEnumerations.NotSet:
                    case FastDataAccessEnumerations.Version2:
                        switch (DiscreteAttribute)
                        {
                            case eDiscretePointAttributes.pulse:
                            case eDiscretePointAttributes.frequency:
                            case eDiscretePointAttributes.period:
                            case eDiscretePointAttributes.tpo_period:
                            case eDiscretePointAttributes.tpo_percent:
                                if (aryVariantReadWriteData[0].i32ary == null || aryVariantReadWriteData[0].i32ary.Length <= i32)
                                {
                                    return (false);
                                }

                                // The float travels as the raw 32 bits of an int, so the bits are
                                // reinterpreted rather than converted; 1065353216 (0x3F800000)
                                // gives 1.0f, not 1065353216.0f. GetBytes and ToSingle use the
                                // same byte order, so the pattern comes through unchanged.
                                f32Value = BitConverter.ToSingle(BitConverter.GetBytes(aryVariantReadWriteData[0].i32ary[i32]), 0);
                                return (true);

                            default:
                                return (false);
                        }

                    // Covers Version1, so only the positional layout can supply these float
                    // attributes.
                    default:
                        return (false);
                }
            }


            public bool GetPidData(ePidAttributes PidAttribute, out float f32Value)
            {
                int i32 = 0;

                f32Value = 0;
                if ((bSuccess == false || (eType != eItemTypes.pid && eType != eItemTypes.ppid)))
                {
                    return (false);
                }

                //--------------------------------------------------------------
                // If I did not request this attribute, then I cannot give it to
                // you, so just return false.  Also note the attribute index for
                // easy subscripting of the attribute array further down.
                //--------------------------------------------------------------
                for (i32 = 0; i32 < earyPidAttributes.Length; i32++)
                {
                    if (earyPidAttributes[i32] == PidAttribute)
                    {
                        break;
                    }
                }

                if (i32 == earyPidAttributes.Length)
                {
                    return (false);
                }

                switch (PidAttribute)
                {
                    case ePidAttributes.input:
                        f32Value = aryVariantReadWriteData[0].pid.GetPidInput;
                        break;

                    case ePidAttributes.setpoint:
                        f32Value = aryVariantReadWriteData[0].pid.GetPidSetpoint;
                        break;

                    case ePidAttributes.output:
                        f32Value = aryVariantReadWriteData[0].pid.GetPidOutput;
                        break;

                    case ePidAttributes.gain:
                        f32Value = aryVariantReadWriteData[0].pid.GetPidPTerm;
                        break;

                    case ePidAttributes.integral:
                        f32Value = aryVariantReadWriteData[0].pid.GetPidITerm;
                        break;

                    case ePidAttributes.derivative:
                        f32Value = aryVariantReadWriteData[0].pid.GetPidDTerm;
                        break;

                    case ePidAttributes.scanrate:
                        f32Value = aryVariantReadWriteData[0].pid.GetPidScanTime;
                        break;

                    default:
                        return (false);
                }

                return (true);
            }


            /// <summary>
            /// Only automanual is answered here, from the pid object's automatic-mode flag; every
            /// other attribute returns false.
            /// </summary>
            public bool GetPidData(ePidAttributes PidAttribute, out bool bValue)
            {
                int i32 = 0;

                bValue = false;
                if ((bSuccess == false || (eType != eItemTypes.pid && eType != eItemTypes.ppid)))
                {
                    return (false);
                }

                //--------------------------------------------------------------
                // If I did not request this attribute, then I cannot give it to
                // you, so just return false.  Also note the attribute index for
                // easy subscripting of the attribute array further down.
                //--------------------------------------------------------------
                for (i32 = 0; i32 < earyPidAttributes.Length; i32++)
                {
                    if (earyPidAttributes[i32] == PidAttribute)
                    {
                        break;
                    }
                }

                if (i32 == earyPidAttributes.Length)
                {
                    return (false);
                }

                switch (PidAttribute)
                {
                    case ePidAttributes.automanual:
                        bValue = aryVariantReadWriteData[0].pid.GetPidIsAutomaticMode;
                        break;

                    default:
                        return (false);
                }

                return (true);
            }

            /// <summary>
            /// Prepends the prefix for the item type: "Temp" as float32 becomes "^Temp", as
            /// stringtable "{Temp", and as pfloat32 "PTR_Temp". Types with no case, such as
            /// timedate, come back unchanged. The prefix is added unconditionally, so a tag that
            /// already carries one gets a second.
            /// </summary>
            internal static string AddTagExtension(string sTag, eItemTypes eType)
            {
                switch (eType)
                {
                    case eItemTypes.integer32:
                    case eItemTypes.integer64:
                    case eItemTypes.float32:
                    case eItemTypes.uptimer:
                    case eItemTypes.downtimer:
                        sTag = "^" + sTag;
                        break;

                    case eItemTypes.stringvariable:
                    case eItemTypes.stringvariablebinary:
                        sTag = "*" + sTag;
                        break;

                    case eItemTypes.integer32table:
                    case eItemTypes.integer64table:
                    case eItemTypes.float32table:
                        sTag = "}" + sTag;
                        break;

                    case eItemTypes.stringtable:
                    case eItemTypes.stringtablebinary:
                        sTag = "{" + sTag;
                        break;

                    case eItemTypes.chart:
                        sTag = "&" + sTag;
                        break;

                    case eItemTypes.apoint:
                    case eItemTypes.dpoint:
                        sTag = "~" + sTag;
                        break;

                    case eItemTypes.pid:
                        sTag = "|" + sTag;
                        break;

                    case eItemTypes.pinteger32:
                    case eItemTypes.pinteger64:
                    case eItemTypes.pfloat32:
                    case eItemTypes.puptimer:
                    case eItemTypes.pdowntimer:
                    case eItemTypes.pstringvariable:
                    case eItemTypes.pinteger32table:
                    case eItemTypes.pinteger64table:
                    case eItemTypes.pfloat32table:
                    case eItemTypes.pstringtable:
                    case eItemTypes.pchart:
                    case eItemTypes.papoint:
                    case eItemTypes.pdpoint:
                    case eItemTypes.ppid:
                    case eItemTypes.pstringvariablebinary:
                    case eItemTypes.pstringtablebinary:
                        sTag = "PTR_" + sTag;
                        break;
                }

                return (sTag);
            }

            /// <summary>
            /// Sets up a read with no tag: Reset leaves sTag as "", and only invalid is rejected.
            /// </summary>
            internal bool SetRead(eItemTypes eType)
            {
                Reset();

                if (eType == eItemTypes.invalid)
                {
                    return (false);
                }

                this.eType = eType;

                return (true);
            }

            /// <summary>
            /// Rejects null and "", then trims in place through ref. A tag of only spaces passes
            /// the first check and comes back as "", so it is still accepted.
            /// </summary>
            internal bool ValidateTag(ref string sTag)
            {
                if (string.IsNullOrEmpty(sTag) != false)
                {
                    return (false);
                }

                sTag = sTag.Trim();
                return (true);
            }

            /// <summary>
            /// Reset runs first, so any rejection leaves a cleared item. i32AttributeLength lets a
            /// caller pass a larger array and use only its first entries; with a three-entry array
            /// and a length of 2, the first two are copied. A length of 0 or one above the array
            /// length fails, and a null array throws at the Length check.
            /// </summary>
            public bool SetAnalogRead(string sNewTag, eItemTypes eNewType, eAnalogPointAttributes[] earyNewAnalogAttributes, int i32AttributeLength)
            {
                Reset();
                if (ValidateTag(ref sNewTag) == false)
                {
                    return (false);
                }

                if (eNewType != eItemTypes.apoint && eNewType != eItemTypes.papoint)
                {
                    return (false);
                }

                //--------------------------------------------------------------
                // Validate arguments.  If ok, copy the analog point attributes
                // that we want, add the tag prefix, and return success.
                //--------------------------------------------------------------
                if (earyNewAnalogAttributes.Length < i32AttributeLength || i32AttributeLength <= 0)
                {
                    return (false);
                }

                // The list is copied, so later changes to the caller's array do not alter the
                // request; the order of the copy fixes the result positions that GetAnalogData
                // reads.
                this.eType = eNewType;
                this.sTag = AddTagExtension(sNewTag, eNewType);
                earyAnalogAttributes = new eAnalogPointAttributes[i32AttributeLength];
                Array.Copy(earyNewAnalogAttributes, earyAnalogAttributes, i32AttributeLength);

                return (true);
            }


            /// <summary>
            /// Follows the same steps as SetAnalogRead, accepting only dpoint or pdpoint, and the
            /// order of the copied list fixes the positions the GetDiscreteData overloads read.
            /// </summary>
            public bool SetDiscreteRead(string sNewTag, eItemTypes eNewType, eDiscretePointAttributes[] earyNewDiscreteAttributes, int i32AttributeLength)
            {
                Reset();
                if (ValidateTag(ref sNewTag) == false)
                {
                    return (false);
                }

                if (eNewType != eItemTypes.dpoint && eNewType != eItemTypes.pdpoint)
                {
                    return (false);
                }

                //--------------------------------------------------------------
                // Validate arguments.  If ok, copy the dpoint attributes that we
                // want, add the tag prefix, and return success.
                //--------------------------------------------------------------
                if (earyNewDiscreteAttributes.Length < i32AttributeLength || i32AttributeLength <= 0)
                {
                    return (false);
                }

                eType = eNewType;
                sTag = AddTagExtension(sNewTag, eNewType);
                earyDiscreteAttributes = new eDiscretePointAttributes[i32AttributeLength];
                Array.Copy(earyNewDiscreteAttributes, earyDiscreteAttributes, i32AttributeLength);

                return (true);
            }


            /// <summary>
            /// Follows the same steps as SetAnalogRead for pid or ppid; the GetPidData overloads
            /// check only that an attribute is in this list, not where it sits.
            /// </summary>
            public bool SetPidRead(string sNewTag, eItemTypes eNewType, ePidAttributes[] earyNewAttributes, int i32AttributeLength)
            {
                Reset();

                if (ValidateTag(ref sNewTag) == false)
                {
                    return (false);
                }

                if (eNewType != eItemTypes.pid && eNewType != eItemTypes.ppid)
                {
                    return (false);
                }

                //--------------------------------------------------------------
                // Validate arguments.  If ok, copy the PID attributes that we
                // want, add the tag prefix, and return success.
                //--------------------------------------------------------------
                if (earyNewAttributes.Length < i32AttributeLength || i32AttributeLength <= 0)
                {
                    return (false);
                }

                eType = eNewType;
                sTag = AddTagExtension(sNewTag, eNewType);
                earyPidAttributes = new ePidAttributes[i32AttributeLength];
                Array.Copy(earyNewAttributes, earyPidAttributes, i32AttributeLength);

                return (true);
            }


            /// <summary>
            /// Does not call ValidateTag, so the tag is neither trimmed nor checked, and invalid is
            /// accepted as a type. Point and PID types pass with empty attribute lists, so their
            /// attribute getters later return false.
            /// </summary>
            public bool SetRead(string sNewTag, eItemTypes eNewType)
            {
                Reset();

                switch (eNewType)
                {
                    //----------------------------------------------------------
                    // Tables need a start index and an element count, so they
                    // cannot be set up for reading here.
                    //----------------------------------------------------------
                    case eItemTypes.integer32table:
                    case eItemTypes.pinteger32table:
                    case eItemTypes.integer64table:
                    case eItemTypes.pinteger64table:
                    case eItemTypes.float32table:
                    case eItemTypes.pfloat32table:
                    case eItemTypes.stringtable:
                    case eItemTypes.pstringtable:
                    case eItemTypes.stringtablebinary:
                    case eItemTypes.pstringtablebinary:
                        return (false);

                    default:
                        // A null tag with a prefixed type yields just the prefix, for example "^"
                        // for integer32, because concatenation treats null as empty.
                        sTag = AddTagExtension(sNewTag, eNewType);
                        eType = eNewType;
                        break;
                }

                return (true);
            }

            /// <summary>
            /// Accepts any tag, type, start index and element count without checks, and is the one
            /// overload that stores the start index and element count used for tables.
            /// </summary>
            public bool SetRead(string sTag, eItemTypes eType, int i32StartIndex, int i32Elements)
            {
                Reset();

                this.sTag = AddTagExtension(sTag, eType);
                this.eType = eType;
                i32ControllerStartIndex = i32StartIndex;
                this.i32Elements = i32Elements;

                return (true);
            }

            public bool SuccessfulRead
            {
                get { return (bSuccess); }
            }

            /// <summary>
            /// Holds 0 after Reset; any other value comes from SetFlags.
            /// </summary>
            public int ErrorResult
            {
                get { return (i32LastError); }
            }

            /// <summary>
            /// Stores the read's outcome: the getters return data only after bSuccess is true here,
            /// and i32LastError is what ErrorResult reports.
            /// </summary>
            internal void SetFlags(bool bSuccess, int i32LastError)
            {
                this.i32LastError = i32LastError;
                this.bSuccess = bSuccess;
            }
        }
    }
}
