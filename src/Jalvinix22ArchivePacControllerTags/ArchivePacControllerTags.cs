/*
 * Keeps one list of controller tags with their types, table lengths, string widths and values. The
 * list is filled from a controller scan, from an XML file (plain or AES-encrypted) or from a
 * simple delimited text file, and it is written back to a controller or out to XML, init-style
 * text, script and simple-list files. Each read method first clears objManifest, eManifestSource
 * and bVerified and sets them again only when it succeeds, so a failed read leaves nothing usable.
 * The usual order is a read, then VerifyManifest against the target controller, then
 * ReadManifestDataFromController or WriteManifestDataToController, which both refuse an unverified
 * manifest; a successful controller scan counts as verified already. Entries are keyed 0, 1, 2 and
 * so on without gaps, and every loop walks them by index up to the count, while each method that
 * talks to a controller opens its own session and closes it before returning.
 */
using System;
using System.Collections.Generic;
using System.Text; // for ASCIIEncoding
using System.Xml; // read or write XML manifests

using System.IO; // for the fancy XML writes and reads
using System.Security.Cryptography; // for crypoto stream used on both write and read

using System.Globalization;

namespace Jalvinix22ArchivePacControllerTags
{
    /// <summary>
    /// Holds a single manifest at a time; every read method replaces it, and the export, verify and
    /// transfer methods all work on whatever is held. IDisposable only records a flag, because no
    /// controller session outlives a single method call.
    /// </summary>
    public class ArchivePacControllerTags :IDisposable
    {
        /// <summary>
        /// Read and changed only through ObjectDisposed, whose setter can turn it on but never back
        /// off.
        /// </summary>
        internal bool bObjectDisposed = false;
        /// <summary>
        /// Starts as an empty Manifest while eManifestSource is none. The read methods set it to
        /// null at their start and assign the new manifest only on success, so whenever
        /// eManifestSource is not none this is non-null.
        /// </summary>
        internal Manifest objManifest = new Manifest();
        /// <summary>
        /// Public log that the main operations clear and then fill with readable reasons; the
        /// returned ResultTypes value carries the outcome itself.
        /// </summary>
        public MessageLog Messages = new MessageLog();

        internal enum ManifestSource
        {
            /// <summary>
            /// Set by every read method before it starts, so a read that fails part way leaves this
            /// value.
            /// </summary>
            none, // no manifest was loaded from a file or controller yet
            controller, // a manifest was loaded from a controller
            fileXml, // this is a manifest from file formatted for xml
            /// <summary>
            /// Set by ReadXMLManifestFromFile when a non-empty password was given and the file
            /// decrypted.
            /// </summary>
            fileObfuscated, // this manifest is from file is in encoded and encrypted binary xml using a password
            /// <summary>
            /// Entries from this source carry names and types only; VerifyManifest copies the table
            /// lengths and string widths from the controller and sizes the data arrays.
            /// </summary>
            fileSimple // simple format from an external bit of software, the delimiter is ',' and types are fully spelled out like 'integerarray' or 'integer32array'
        }

        /// <summary>
        /// Changed together with objManifest by the read methods, and checked by VerifyManifest,
        /// the exports and the transfer methods.
        /// </summary>
        internal ManifestSource eManifestSource = ManifestSource.none;
        /// <summary>
        /// Set true by VerifyManifest and by a successful ReadManifestFromController;
        /// ReadManifestDataFromController and WriteManifestDataToController return
        /// ManifestNotVerified while it is false.
        /// </summary>
        internal bool bVerified = false;

        // strategies tags
        internal const string scInternalUploadTagVariableName = "A201602605122354UploadingTagData"; // do not persist, this tag will be created and destroyed at will, so it is temporary
        /// <summary>
        /// IsTagHidden compares scanned names against each entry exactly, so these tags never enter
        /// a manifest. Entry 0 is the permission tag looked up by UploadTagExists. Entry 1 is the
        /// temporary string whose existence the scan checks; its leading '*' matches the prefix the
        /// scan sees on string variable names, the same prefix AppendTagPrefix gives string
        /// variables.
        /// </summary>
        internal string[] saryMagicTags = {
            "^AllowTagUploadsForThisStrategy",
            "*" + scInternalUploadTagVariableName,
            "*_HSV_SEMA",
            "*_HSV_TEMP"
        };
        /// <summary>
        /// ReadSimpleManifest splits each line on any one of these characters. For example
        /// "Speed;integer32" and "Speed\tinteger32" both give two fields, but a name that itself
        /// contains '.' or ':' gives three fields and fails the line.
        /// </summary>
        internal char[] charyCsvDelimiters = { ',', '.', ';', '\t', ':' };
        /// <summary>
        /// StripTagPrefix tries these in this order and removes only the first one that matches,
        /// for example "^Speed" becomes "Speed" and "PTR_Speed" becomes "Speed".
        /// </summary>
        internal string[] saryTagPrefixesToStrip = {"^", "*", "}", "{", "&", "~", "|", "PTR_"};
        /// <summary>
        /// When true, UploadTagExists reports the permission tag as present without asking the
        /// controller.
        /// </summary>
        internal bool bOverrideTagUploadLock = false; // manually override in case the tag '^AllowTagUploadsForThisStrategy' is not readable

        // filename manifests
        // binary reading and writing of password protected file manifests
        internal byte[] byarySalt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Both the encrypting write and the decrypting read derive the AES key and IV from this
        /// phrase and byarySalt rather than from the caller's password. Changing either value
        /// therefore makes every previously written encrypted file unreadable.
        /// </summary>
        internal string sObfuscatedPassword = "REPLACE_WITH_OBFUSCATION_PASSPHRASE";

        //  .NET uses a culture to determine how to format such items as numbers and dates when converting such items into strings
        // this global values are in case the client app changes the thread culture
        internal CultureInfo cInternalCulture = new CultureInfo("en-US"); // en-US culture

        /// <summary>
        /// Outcome codes of the public operations. The first four mirror controller responses
        /// through ConvertControllerResultType, and every other controller response becomes
        /// ControllerError.
        /// </summary>
        public enum ResultTypes
        {
            Success,
            ArgumentFault,
            ItemFault,
            CommunicationFault,
            ControllerError,
            /// <summary>
            /// Returned by ReadManifestFromController when the permission tag is missing and
            /// TagUploadLock is not set.
            /// </summary>
            TagUploadBlocked,
            FileError,
            Disposed,
            /// <summary>
            /// Returned by WriteDataToXmlManifestFile for a non-empty password shorter than six
            /// characters.
            /// </summary>
            PasswordTooShort,
            /// <summary>
            /// Returned by the text exporters when objManifest is null, and by VerifyManifest and
            /// ReadManifestDataFromController when no source is recorded.
            /// </summary>
            ManifestNotRead,
            FileFormatError,
            /// <summary>
            /// Returned by ReadXMLManifestFromFile when decrypting the file throws.
            /// </summary>
            PasswordError,
            InvalidTypeInManifest,
            ManifestNotVerified,
            /// <summary>
            /// Returned by ReadXMLManifestFromFile when the file decrypts but its stored password
            /// attribute differs from the one given.
            /// </summary>
            UserPasswordError,
            InvalidManifestOption,
            /// <summary>
            /// Returned by ReadXMLManifestFromFile when a later row of a table gives a larger
            /// tablelength than the row that created the entry.
            /// </summary>
            TableLengthChanged,
            /// <summary>
            /// Returned by ReadXMLManifestFromFile for a string table whose later row gives a wider
            /// width than its first row, and also for a later row whose index is out of range.
            /// </summary>
            StringWidthChanged
        }

        /// <summary>
        /// An ordered tag list; the key is the position, so the readers add keys 0, 1, 2 and so on,
        /// and consumers index it from 0 up to Count minus one.
        /// </summary>
        internal class Manifest
        {
            /// <summary>
            /// Keys must stay dense from 0, because every loop reads dictManifest[i] for i below
            /// Count and a gap would throw KeyNotFoundException.
            /// </summary>
            internal Dictionary<int, TagDetails> dictManifest = new Dictionary<int, TagDetails>();

            /// <summary>
            /// Metadata and value of one tag. A table is a single entry whose arrays hold every
            /// element, not one entry per element.
            /// </summary>
            internal class TagDetails
            {
                /// <summary>
                /// Holds the name exactly as it was obtained: a controller scan stores the prefixed
                /// form such as "^Speed", while the file readers store the bare form. Users pass it
                /// through StripTagPrefix or AppendTagPrefix before use.
                /// </summary>
                internal string sTag;                                 
                /// <summary>
                /// The value invalid makes WriteManifestDataToController skip the entry and the
                /// file writers emit nothing for it; VerifyManifest sets it when the controller's
                /// type differs.
                /// </summary>
                internal Pelsarix.Controller.Controller.Item.eItemTypes eType; 
                /// <summary>
                /// Chooses the ranged form of the read request in ReadManifestDataFromController.
                /// </summary>
                internal bool bIsTable;                               
                /// <summary>
                /// Element count of a table and the loop bound of every table export and table
                /// write; it stays 0 for scalars.
                /// </summary>
                internal int i32TableLength;                          
                /// <summary>
                /// Characters per string, used only by the string types; VerifyManifest may narrow
                /// it to the controller's width.
                /// </summary>
                internal int i32StringWidth;                          
                /// <summary>
                /// Filled only when the scan filters on battery backing; bit 0x40000000 is the one
                /// tested there.
                /// </summary>
                internal uint u32AttributeBitmask;                    
                /// <summary>
                /// Only the member that matches eType carries meaning for a given entry.
                /// </summary>
                internal Data objData;                               

                /// <summary>
                /// Defaults describe an unusable entry (empty name, invalid type, empty data) until
                /// a reader fills it in.
                /// </summary>
                internal TagDetails()
                {
                    sTag = ""; // a place to store the tag
                    eType = Pelsarix.Controller.Controller.Item.eItemTypes.invalid;  // type enumeration
                    bIsTable = false;
                    i32StringWidth = 0; // if string type then store width
                    i32TableLength = 0;
                    u32AttributeBitmask = 0;
                    objData = new Data();        // put this data here
                }

                /// <summary>
                /// Puts the entry back to the same state as the constructor, and gives the data new
                /// empty arrays rather than nulls.
                /// </summary>
                internal void Reset()
                {
                    sTag = "";
                    eType = Pelsarix.Controller.Controller.Item.eItemTypes.invalid;
                    bIsTable = false;
                    i32StringWidth = 0;
                    i32TableLength = 0;
                    u32AttributeBitmask = 0;
                    objData.Reset();
                }

                /// <summary>
                /// Value storage for every supported type. A scalar string lives in
                /// byary2dString[0], and a string table has one byte row per element.
                /// </summary>
                internal class Data
                {
                    internal int i32;
                    internal long i64;
                    internal float f32;
                    /// <summary>
                    /// Empty instead of null, so Length checks and Array.Resize in VerifyManifest
                    /// work before any data has been read.
                    /// </summary>
                    internal int[] i32ary = new int[0];
                    internal long[] i64ary = new long[0];
                    internal float[] f32ary = new float[0];
                    /// <summary>
                    /// Jagged array: the outer length is the element count (1 for a scalar string)
                    /// and each inner array holds the raw bytes of one string.
                    /// </summary>
                    internal byte[][] byary2dString = new byte[0][];

                    /// <summary>
                    /// Delegates to Reset so construction and reuse start from the same state.
                    /// </summary>
                    internal Data()
                    {
                        Reset();
                    }

                    /// <summary>
                    /// Replaces the arrays instead of clearing them, so arrays handed out earlier
                    /// keep their contents.
                    /// </summary>
                    internal void Reset()
                    {
                        i32 = 0;
                        i64 = 0;
                        f32 = 0F;
                        i32ary = new int[0];
                        i64ary = new long[0];
                        f32ary = new float[0];
                        byary2dString = new byte[0][];
                    }
                }
            }
        }

        /// <summary>
        /// Bounded first-in first-out log: once the limit is reached, each new message pushes out
        /// the oldest one.
        /// </summary>
        public class MessageLog
        {
            internal List<string> listMessages = new List<string>();
            /// <summary>
            /// Entries kept before the oldest is dropped; LogLimit cannot set it below 256.
            /// </summary>
            internal int i32Limit = 2048; // approximately a message a second for half an hour

            /// <summary>
            /// A new list starts empty already, so the Clear call has no further effect.
            /// </summary>
            public MessageLog()
            {
                listMessages.Clear();
            }

            /// <summary>
            /// Internal so that only the operations of the outer class can empty the log between
            /// runs.
            /// </summary>
            internal void Clear()
            {
                listMessages.Clear();
            }

            public int Count
            {
                get { return listMessages.Count; }
            }

            /// <summary>
            /// Write-only property used as Messages.Add = text. At or above the limit it removes
            /// index 0 before appending, so with a limit of 256 the 257th message removes the first
            /// and Count stays 256. After LogLimit is lowered below Count, each later Add removes
            /// one and adds one, so Count does not fall.
            /// </summary>
            internal string Add
            {
                set
                {
                    if( listMessages.Count >= i32Limit )
                        listMessages.RemoveAt(0);
                    listMessages.Add(value);
                }
            }


            /// <summary>
            /// The setter clamps to at least 256: setting 100 stores 256, while setting 5000 stores
            /// 5000.
            /// </summary>
            public int LogLimit
            {
                get { return i32Limit; }
                set { i32Limit = Math.Max(value, 256); }
            }


            /// <summary>
            /// Index 0 is the oldest kept message; any index outside 0 to Count minus one returns
            /// null instead of throwing.
            /// </summary>
            public string GetEntry( int i32Index )
            {
                if( ( i32Index >= 0 ) && ( i32Index < listMessages.Count) )
                    return listMessages[i32Index];
                return null;
            }
        }



        /// <summary>
        /// Maps the four controller responses that share a name here; everything else, whatever its
        /// kind, falls through to ControllerError.
        /// </summary>
        internal static ResultTypes ConvertControllerResultType( Pelsarix.Controller.Controller.ErrorResponse eControllerResponse )
        {
            switch (eControllerResponse)
            {
                case Pelsarix.Controller.Controller.ErrorResponse.Success: return ResultTypes.Success;
                case Pelsarix.Controller.Controller.ErrorResponse.ArgumentFault: return ResultTypes.ArgumentFault;
                case Pelsarix.Controller.Controller.ErrorResponse.ItemFault: return ResultTypes.ItemFault;
                case Pelsarix.Controller.Controller.ErrorResponse.CommunicationFault: return ResultTypes.CommunicationFault;
            }
            return ResultTypes.ControllerError;
        }

        /// <summary>
        /// Internal access point to the disposed flag; because the setter uses OR, assigning false
        /// has no effect once true has been stored.
        /// </summary>
        internal bool ObjectDisposed
        {
            get { return bObjectDisposed; }
            set { bObjectDisposed |= value; }
        }

        /// <summary>
        /// Standard dispose pattern: the real work is in Dispose(bool), and the finalizer call is
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call returns at once; the only work is setting the flag, because each operation
        /// closes and disposes its controller itself.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if( this.ObjectDisposed )
                return;

            this.ObjectDisposed = true;         // set this flag
        }

        /// <summary>
        /// The getter reports whether the manifest may be used for controller reads and writes.
        /// </summary>
        public bool Verified
        {
            get { return bVerified; }
            set { bVerified = false; }
        }



        // Use this method to read the tags from the controller.  The manifest of tag names and types is stored in this object
        // Please refer to the Manifest class for details of what is read

        // the parameter aryExcludedItems allows the client to specify tag types to skip such as tables.  If saryAllowTagPhrases is null then all tags are allowed
        // or if it is supplied then the tag's name must include one or more supplied phrases.  If bBatteryMaintainedOnly is true then only battery backed tags are considered
        
        public ResultTypes ReadManifestFromController( string sIpAddress, int i32Port, int i32TimeoutMs, Pelsarix.Controller.Controller.Item.eItemTypes[] aryExcludedItems, string[] saryAllowTagPhrases, bool bBatteryMaintainedOnly )
        {
            // Clearing state first means that a scan which fails, even part way through, leaves no
            // manifest, the none source and no verification, and the earlier manifest is lost.
            eManifestSource = ManifestSource.none;
            objManifest = null;
            bVerified = false;
            Messages.Clear();

            // An empty phrase list turns the phrase filter off, because both passes test only when
            // Length is not 0.
            if (saryAllowTagPhrases == null)
                saryAllowTagPhrases = new string[0]; // just count the length to zero

            // An empty exclusion list lets every valid type through.
            if (aryExcludedItems == null)
                aryExcludedItems = new Pelsarix.Controller.Controller.Item.eItemTypes[0];

            // The scan builds into this separate manifest and swaps it in only on full success.
            Manifest objNewManifest = new Manifest();
            // The session opened below is closed and disposed at the end of the method on every
            // path, since this method has no early return.
            Pelsarix.Controller.Controller objController = new Pelsarix.Controller.Controller();
            ResultTypes tResult = ResultTypes.Success;

            bVerified = false;

            // The connection result is converted first, so a failed open skips the whole scan and
            // keeps its mapped code.
            Pelsarix.Controller.Controller.ErrorResponse eControllerResponse = objController.OpenSession( sIpAddress, i32Port, i32TimeoutMs );
            tResult = ConvertControllerResultType(eControllerResponse);

            if( tResult != ResultTypes.Success )
            {
                Messages.Add = "Trying to connect to the controller failed";
            }
            else
            {
                bool bExists = false;

                // test if the temporary upload string tag exists on the controller

                if (!objController.Exists(saryMagicTags[1], out bExists))
                {
                    // Exists returning false is a failed request rather than an answer about the
                    // tag, so it is reported as a communication fault.
                    Messages.Add = "Communication error occurred with the controller.";
                    tResult = ResultTypes.CommunicationFault;
                }
                else if (bBatteryMaintainedOnly && (!bExists) && (!objController.CreateStringVariable(scInternalUploadTagVariableName, 80)))
                {
                    // the temporary variable is needed to read the attribute bitmasks of the tags
                    Messages.Add = "Trying to create temporary controller variable failed.";
                    // The temporary 80-character string is created only when the battery filter is
                    // requested and the tag is not already there, because only then is it passed
                    // as the first argument of ReadObjectAttributeBitmask.
                    tResult = ResultTypes.CommunicationFault;
                }
                else
                {
                    // this strategy variable must exist in the strategy which is being monitored in order to allow tag upload
                    bool bIsTagUploadForSentryAllowed = false;
                    // Checks the permission tag unless TagUploadLock is set; a missing tag comes
                    // back as TagUploadBlocked, which the first branch below then reports.
                    tResult = UploadTagExists(objController, out bIsTagUploadForSentryAllowed);

                    if (tResult != ResultTypes.Success)
                    {
                        Messages.Add = "Communication with the controller returned fault " + tResult.ToString() + ".";
                    }
                    else if (!bIsTagUploadForSentryAllowed)
                    {
                        Messages.Add = "Uploading of tags from this controller is blocked.";
                        tResult = ResultTypes.TagUploadBlocked;
                    }
                    else
                    {
                        // at this point scanning for tags has begun...

                        int i32Index = 0;
                        // Kept apart from i32Index because skipped tags get no key; this keeps the
                        // manifest keys dense from 0 across both passes.
                        int i32ManifestListKey = 0;

                        string sTag = "";
                        // Set only when listing a variable fails; the table pass below runs only
                        // while it is false.
                        bool bVariableRetrieveFailed = false;

                        // Walks the controller's variables by position; the controller signals the
                        // end with an empty name.
                        while (true)
                        {
                            eControllerResponse = objController.RetrieveObject(Pelsarix.Controller.Controller.ObjectCategories.Variables, i32Index, out sTag);
                            // A failed listing ends the variable pass; eControllerResponse keeps
                            // the failure so that the check after both passes discards the
                            // manifest.
                            if (eControllerResponse != Pelsarix.Controller.Controller.ErrorResponse.Success)
                            {
                                Messages.Add = "Retrieving manifest information failed with " + eControllerResponse.ToString();
                                bVariableRetrieveFailed = true;
                                break;
                            }

                            // End of the list; the response was Success, so this counts as a
                            // complete pass.
                            if (sTag == "")
                                break;

                            // Hidden tags still advance the index, otherwise the loop would fetch
                            // the same tag forever.
                            if (IsTagHidden(sTag))    // if internal use tag then ignore it
                            {
                                i32Index++;
                                continue;
                            }

                            // Stays 0 when the battery filter is off, so scanned entries then
                            // record a zero mask.
                            uint u32AttributeBitmask = 0; // by default wipe out this parameter
                            if (bBatteryMaintainedOnly)
                            {
                                // The name is passed without its prefix; bit 0x40000000 of the
                                // returned mask is taken as the battery-backed flag, and a tag
                                // whose mask lacks it, including a mask left at 0, is skipped.
                                objController.ReadObjectAttributeBitmask(scInternalUploadTagVariableName, StripTagPrefix(sTag), out u32AttributeBitmask);
                                if (bBatteryMaintainedOnly && ((u32AttributeBitmask & 0x40000000u) == 0)) // skip it if this variable isn't battery backed
                                {
                                    i32Index++;
                                    continue;
                                }
                            }

                            int[] i32aryTagAttributes;
                            // Reading the object's attribute array ends the pass on any failure;
                            // element 0 gives the type and elements 3 and 4 give the table length
                            // and string width.
                            eControllerResponse = objController.ReadObjectInfo(sTag, out i32aryTagAttributes);
                            if (eControllerResponse != Pelsarix.Controller.Controller.ErrorResponse.Success)
                                break; // looks like the communication to the controller was lost

                            Pelsarix.Controller.Controller.Item.eItemTypes eItemType;
                            bool bIsTable;
                            // Decodes the type code into the item type and the table flag; a code
                            // it cannot map gives invalid, and such tags are dropped silently
                            // below.
                            Pelsarix.Controller.Controller.ConvertObjectInfoType(i32aryTagAttributes[0], out eItemType, out bIsTable);

                            if (eItemType != Pelsarix.Controller.Controller.Item.eItemTypes.invalid)
                            {
                                // Starts as included, and each filter below may exclude the tag.
                                bool bExcludeTag = false; // test all the exclusionary checks by default include the item

                                // once ExcludeTag is set then test is short circuited
                                for (int i32ExcludedTypeIndex = 0; i32ExcludedTypeIndex < aryExcludedItems.Length; i32ExcludedTypeIndex++)
                                {
                                    if (eItemType == aryExcludedItems[i32ExcludedTypeIndex])
                                    {
                                        bExcludeTag = true;
                                        break;
                                    }
                                }

                                // The phrase test runs only for tags that survived the type
                                // filter. String.Contains is ordinal and case-sensitive, and the
                                // name still carries its prefix, so with phrases {"Pump","Tank"}
                                // "^PumpSpeed" is kept and "^pumpSpeed" is excluded.
                                if ((bExcludeTag == false) && (saryAllowTagPhrases.Length != 0))
                                {
                                    int i32TagPhraseIndex = 0;
                                    for (i32TagPhraseIndex = 0; i32TagPhraseIndex < saryAllowTagPhrases.Length; i32TagPhraseIndex++)
                                    {
                                        if (sTag.Contains(saryAllowTagPhrases[i32TagPhraseIndex]))
                                            break;
                                    }

                                    // The loop ends with the index equal to Length only when no
                                    // phrase matched, which excludes the tag.
                                    bExcludeTag = (i32TagPhraseIndex == saryAllowTagPhrases.Length);
                                }

                                if (!bExcludeTag)  // perform the final checks and then add it to the collection and then return
                                {
                                    // A fresh entry holds empty data, since the scan records shape
                                    // only and values come from ReadManifestDataFromController.
                                    Manifest.TagDetails newTag = new Manifest.TagDetails();

                                    newTag.sTag = sTag;
                                    newTag.eType = eItemType;
                                    newTag.bIsTable = bIsTable;
                                    // Attribute element 3 is stored for every type, so it is
                                    // copied as is for scalars too.
                                    newTag.i32TableLength = i32aryTagAttributes[3];       // number of elements in the table
                                    newTag.i32StringWidth = i32aryTagAttributes[4]; // for string variables and string table only
                                    newTag.u32AttributeBitmask = u32AttributeBitmask; // always record this, but only filter on it if the caller asked to pre-filter by this value

                                    // Post-increment hands out 0, 1, 2 and so on, keeping keys
                                    // dense.
                                    objNewManifest.dictManifest.Add(i32ManifestListKey++, newTag);
                                }
                            }

                            i32Index++;     // move onto the next variable
                        }

                        // now that the controller has returned all variables this method must now list the tables

                        i32Index = 0;

                        // Second pass over the controller's tables with the same hidden, battery,
                        // type and phrase filters. Keys carry on from the variable pass, so tables
                        // always follow variables in the manifest.
                        while (!bVariableRetrieveFailed)
                        {
                            eControllerResponse = objController.RetrieveObject(Pelsarix.Controller.Controller.ObjectCategories.Tables, i32Index, out sTag);

                            // A failed table listing stops this pass; eControllerResponse keeps
                            // the failure, which makes the final result non-success.
                            if (eControllerResponse != Pelsarix.Controller.Controller.ErrorResponse.Success)
                            {
                                break;
                            }

                            // An empty name with Success ends the pass normally.
                            if (sTag == "")
                                break; // no more tables to find

                            // Hidden tables are skipped without a key.
                            if (IsTagHidden(sTag))
                            {
                                i32Index++;
                                continue;
                            }

                            uint u32AttributeBitmask = 0;
                            if (bBatteryMaintainedOnly)
                            {
                                // Same battery-backed test as for variables, using the same
                                // temporary string.
                                objController.ReadObjectAttributeBitmask(scInternalUploadTagVariableName, StripTagPrefix(sTag), out u32AttributeBitmask);
                                if (bBatteryMaintainedOnly && ((u32AttributeBitmask & 0x40000000u) == 0)) // skip it if this variable isn't battery backed
                                {
                                    i32Index++;
                                    continue;
                                }
                            }

                            int[] i32aryTagAttributes;
                            // Any failure stops the pass, and the failure response is kept for the
                            // final check.
                            eControllerResponse = objController.ReadObjectInfo(sTag, out i32aryTagAttributes);
                            if (eControllerResponse != Pelsarix.Controller.Controller.ErrorResponse.Success)
                                break;

                            Pelsarix.Controller.Controller.Item.eItemTypes eItemType;
                            bool bIsTable;
                            // Declared before the type test here, unlike the variable pass, but it
                            // is used the same way.
                            bool bExcludeTag = false; // test all the exclusionary checks by default include the item

                            Pelsarix.Controller.Controller.ConvertObjectInfoType(i32aryTagAttributes[0], out eItemType, out bIsTable);

                            if (eItemType != Pelsarix.Controller.Controller.Item.eItemTypes.invalid)
                            {
                                // once ExcludeTag is set then test is short circuited
                                for (int i32ExcludedTypeIndex = 0; i32ExcludedTypeIndex < aryExcludedItems.Length; i32ExcludedTypeIndex++)
                                {
                                    if (eItemType == aryExcludedItems[i32ExcludedTypeIndex])
                                    {
                                        bExcludeTag = true;
                                        break;
                                    }
                                }

                                // Same case-sensitive substring test against the prefixed table
                                // name.
                                if ((bExcludeTag == false) && (saryAllowTagPhrases.Length != 0))
                                {
                                    int i32TagPhraseIndex = 0;
                                    for (i32TagPhraseIndex = 0; i32TagPhraseIndex < saryAllowTagPhrases.Length; i32TagPhraseIndex++)
                                    {
                                        if (sTag.Contains(saryAllowTagPhrases[i32TagPhraseIndex]))
                                            break;
                                    }

                                    // No phrase matched when the loop ran to its end.
                                    bExcludeTag = (i32TagPhraseIndex == saryAllowTagPhrases.Length);
                                }

                                if (!bExcludeTag)  // perform the final checks and then add it to the collection and then return
                                {
                                    Manifest.TagDetails newTag = new Manifest.TagDetails();

                                    newTag.sTag = sTag;
                                    newTag.eType = eItemType;
                                    newTag.bIsTable = bIsTable;
                                    newTag.i32TableLength = i32aryTagAttributes[3];       // number of elements in the table
                                    newTag.i32StringWidth = i32aryTagAttributes[4]; // for string variables and string table only
                                    newTag.u32AttributeBitmask = u32AttributeBitmask;

                                    // Shares the key counter with the variable pass.
                                    objNewManifest.dictManifest.Add(i32ManifestListKey++, newTag);
                                }
                            }

                            i32Index++;     // move onto the next table
                        }
                    }
                }
            }

            // a failed scan is reported, and only a complete manifest is kept
            if( tResult == ResultTypes.Success )
                tResult = ConvertControllerResultType(eControllerResponse);

            // Only a complete scan is committed. A manifest read straight from a controller counts
            // as verified, so its data can be read or written back without VerifyManifest.
            if( tResult == ResultTypes.Success )
            {
                eManifestSource = ManifestSource.controller;
                objManifest = objNewManifest;
                bVerified = true;
            }

            // Reached from every path, so the session is always closed before returning.
            objController.CloseSession();
            objController.Dispose();
            return tResult; // if this function succeed then all the variables are located in the objNewManifest instance above
        }

        // the following method saves the manifest to a file
        // the password option is used to 'obfuscate' the manifest

        public ResultTypes WriteDataToXmlManifestFile( string sFile, string sPassword )
        {
            // Used to turn printable string bytes into the ascii attribute.
            ASCIIEncoding objAsciiEnc = new ASCIIEncoding();
            System.IO.MemoryStream objMemoryStream = null;
            XmlWriter objManifestFileXmlWriter = null;

            // A fixed '.' decimal separator with no grouping makes the numbers independent of the
            // thread culture; ReadXMLManifestFromFile parses with the same settings so values read
            // back unchanged.
            NumberFormatInfo objNumberFormatInfoReal = new CultureInfo("en-US", false).NumberFormat;
            objNumberFormatInfoReal.NumberDecimalSeparator = ".";
            objNumberFormatInfoReal.NumberGroupSeparator = "";


            // The checks below leave their reasons here.
            Messages.Clear();

            // Every source except none is accepted; because a source is recorded only together
            // with a manifest, objManifest is non-null past this switch.
            switch (eManifestSource)
            {
                default:
                    Messages.Add = "Manifest source is from " + eManifestSource.ToString() + " is not valid.";
                    return ResultTypes.InvalidManifestOption;

                case ManifestSource.controller:
                case ManifestSource.fileXml:
                case ManifestSource.fileObfuscated:
                case ManifestSource.fileSimple:
                    break;
            }

            // An empty password is treated exactly like no password, so the file is written
            // unencrypted.
            if (sPassword == "")
                sPassword = null;

            // For example "abc12" is rejected with PasswordTooShort and "abc123" is accepted.
            if ((sPassword != null) && (sPassword.Length < 6))
            {
                Messages.Add = "Supplied password is too short, must be at least 6 characters long.";
                return ResultTypes.PasswordTooShort;
            }



            // XML writer API serializes stream objects to TextWriter and XmlWriter.
            try
            {
                // The XML is built in memory first so that it can then be copied to the file
                // either plainly or through the encrypting stream.
                objMemoryStream = new MemoryStream();
                objManifestFileXmlWriter = XmlWriter.Create(objMemoryStream);
            } catch
            {
                Messages.Add = "File " + sFile + " could not be created.";
                return ResultTypes.FileError;
            }

            // Comments come before the root element, and the reader skips them with
            // ReadToFollowing.
            objManifestFileXmlWriter.WriteComment( "Controller Manifest" );

            // StandardName is reported even during daylight time; the date itself uses the thread
            // culture, unlike the numeric values.
            TimeZone localZone = System.TimeZone.CurrentTimeZone;
            String sFileCreateTimeAndDate = "File created: " + System.DateTime.Now.ToString() + "; " + localZone.StandardName;
            objManifestFileXmlWriter.WriteComment( sFileCreateTimeAndDate );
            // Root element that ReadXMLManifestFromFile looks for first; the optional password
            // attribute sits on it.
            objManifestFileXmlWriter.WriteStartElement("data");

            // leave the password on a data level item in case user want to strip it off
            if (sPassword != null)
                objManifestFileXmlWriter.WriteAttributeString("password", sPassword);
   
            // Relies on dense keys from 0; each entry becomes one or more object elements.
            for (int i32ManifestIndex = 0; i32ManifestIndex < objManifest.dictManifest.Count; i32ManifestIndex++)
            {
                Pelsarix.Controller.Controller.Item.eItemTypes eItemType = objManifest.dictManifest[i32ManifestIndex].eType;

                // Types without a case here, such as invalid, stringvariable or stringtable, write
                // nothing, so an entry marked invalid by VerifyManifest drops out of the file.
                switch( eItemType )
                {
                    // A scalar row holds tag, type and value; the tag is written bare, so a
                    // scanned "^Count" appears as tag="Count".
                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer32:
                        objManifestFileXmlWriter.WriteStartElement("object");
                        objManifestFileXmlWriter.WriteAttributeString("tag", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag));
                        // The enum name is written so that the reader's Enum.Parse maps it back.
                        objManifestFileXmlWriter.WriteAttributeString("type", objManifest.dictManifest[i32ManifestIndex].eType.ToString());
                        objManifestFileXmlWriter.WriteAttributeString("value", objManifest.dictManifest[i32ManifestIndex].objData.i32.ToString(objNumberFormatInfoReal));
                        objManifestFileXmlWriter.WriteEndElement();
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer64:
                        objManifestFileXmlWriter.WriteStartElement("object");
                        objManifestFileXmlWriter.WriteAttributeString("tag", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag));
                        objManifestFileXmlWriter.WriteAttributeString("type", objManifest.dictManifest[i32ManifestIndex].eType.ToString());
                        objManifestFileXmlWriter.WriteAttributeString("value", objManifest.dictManifest[i32ManifestIndex].objData.i64.ToString(objNumberFormatInfoReal));
                        objManifestFileXmlWriter.WriteEndElement();
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.float32:
                        objManifestFileXmlWriter.WriteStartElement("object");
                        objManifestFileXmlWriter.WriteAttributeString("tag", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag));
                        objManifestFileXmlWriter.WriteAttributeString("type", objManifest.dictManifest[i32ManifestIndex].eType.ToString());
                        // Format "e8" gives nine significant digits, for example 1.5f becomes
                        // "1.50000000e+000", and the reader's NumberStyles.Float accepts this
                        // exponent form.
                        objManifestFileXmlWriter.WriteAttributeString("value", objManifest.dictManifest[i32ManifestIndex].objData.f32.ToString("e8", objNumberFormatInfoReal));
                        objManifestFileXmlWriter.WriteEndElement();
                        break;

                    // Scalar strings store their bytes in byary2dString[0].
                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary:
                        objManifestFileXmlWriter.WriteStartElement("object");
                        objManifestFileXmlWriter.WriteAttributeString("tag", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag));
                        // The shorter name is written; the reader accepts both names and stores
                        // both as stringvariablebinary.
                        objManifestFileXmlWriter.WriteAttributeString("type", "stringvariable"); // brevity in the file format type description so when read back in 
                        objManifestFileXmlWriter.WriteAttributeString("width", objManifest.dictManifest[i32ManifestIndex].i32StringWidth.ToString(objNumberFormatInfoReal));

                        // write out ASCII value if it is all printable
                        byte[] byaryStringData = objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[0];
                        // Printable bytes go into an ascii attribute and anything else into binhx,
                        // for example the bytes 0x41, 0x0A become binhx="410A".
                        if (IsByteArrayPrintable(byaryStringData))
                        {
                            string sTemp = objAsciiEnc.GetString(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[0]);
                            objManifestFileXmlWriter.WriteAttributeString("ascii", sTemp);
                        }
                        else
                        {
                            // BitConverter gives "41-0A"; removing the dashes gives the two-digit
                            // pairs that ConvertBinHexStringToByteArray expects.
                            string stemp = BitConverter.ToString(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[0]).Replace("-", string.Empty);
                            objManifestFileXmlWriter.WriteAttributeString("binhx", stemp);
                        }
                        objManifestFileXmlWriter.WriteEndElement();
                        break;

                    // Tables are written one object per element, and each row repeats the tag,
                    // type and table length so that the reader can create the entry from any row.
                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer32table:
                        {
                            // Digit count used to right-align the index: a length of 100 gives 2,
                            // so index 7 is written " 7", while 101 gives 3 and 10 gives 1.
                            int i32TableMaxIndex = (int)Math.Ceiling(Math.Log10(objManifest.dictManifest[i32ManifestIndex].i32TableLength));

                            for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                            {
                                objManifestFileXmlWriter.WriteStartElement("object");

                                objManifestFileXmlWriter.WriteAttributeString("tag", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag));
                                objManifestFileXmlWriter.WriteAttributeString("type", objManifest.dictManifest[i32ManifestIndex].eType.ToString());
                                objManifestFileXmlWriter.WriteAttributeString("tablelength", objManifest.dictManifest[i32ManifestIndex].i32TableLength.ToString(objNumberFormatInfoReal));
                                // The padding spaces are harmless, because the reader parses with
                                // NumberStyles.Integer, which allows leading white space.
                                objManifestFileXmlWriter.WriteAttributeString("index", i32ArrayIndex.ToString(objNumberFormatInfoReal).PadLeft(i32TableMaxIndex, ' '));
                                // Loops up to i32TableLength, so the value array must hold at
                                // least that many elements.
                                objManifestFileXmlWriter.WriteAttributeString("value", objManifest.dictManifest[i32ManifestIndex].objData.i32ary[i32ArrayIndex].ToString(objNumberFormatInfoReal)); // just write out the value

                                objManifestFileXmlWriter.WriteEndElement();
                            }
                        }
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer64table:
                        {
                            // Same alignment rule as the 32-bit table.
                            int i32TableMaxIndex = (int)Math.Ceiling(Math.Log10(objManifest.dictManifest[i32ManifestIndex].i32TableLength));

                            for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                            {
                                objManifestFileXmlWriter.WriteStartElement("object");

                                objManifestFileXmlWriter.WriteAttributeString("tag", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag));
                                objManifestFileXmlWriter.WriteAttributeString("type", objManifest.dictManifest[i32ManifestIndex].eType.ToString());
                                objManifestFileXmlWriter.WriteAttributeString("tablelength", objManifest.dictManifest[i32ManifestIndex].i32TableLength.ToString(objNumberFormatInfoReal));
                                objManifestFileXmlWriter.WriteAttributeString("index", i32ArrayIndex.ToString(objNumberFormatInfoReal).PadLeft(i32TableMaxIndex, ' '));
                                objManifestFileXmlWriter.WriteAttributeString("value", objManifest.dictManifest[i32ManifestIndex].objData.i64ary[i32ArrayIndex].ToString(objNumberFormatInfoReal)); // just write out the value

                                objManifestFileXmlWriter.WriteEndElement();
                            }
                        }
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.float32table:
                        {
                            // Same alignment rule; values use the same "e8" format as scalar
                            // floats.
                            int i32TableMaxIndex = (int)Math.Ceiling(Math.Log10(objManifest.dictManifest[i32ManifestIndex].i32TableLength));

                            for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                            {
                                objManifestFileXmlWriter.WriteStartElement("object");

                                objManifestFileXmlWriter.WriteAttributeString("tag", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag));
                                objManifestFileXmlWriter.WriteAttributeString("type", objManifest.dictManifest[i32ManifestIndex].eType.ToString());
                                objManifestFileXmlWriter.WriteAttributeString("tablelength", objManifest.dictManifest[i32ManifestIndex].i32TableLength.ToString(objNumberFormatInfoReal));
                                objManifestFileXmlWriter.WriteAttributeString("index", i32ArrayIndex.ToString(objNumberFormatInfoReal).PadLeft(i32TableMaxIndex, ' '));
                                objManifestFileXmlWriter.WriteAttributeString("value", objManifest.dictManifest[i32ManifestIndex].objData.f32ary[i32ArrayIndex].ToString("e8", objNumberFormatInfoReal)); // just write out the value

                                objManifestFileXmlWriter.WriteEndElement();
                            }
                        }
                        break;
                    
                    // String table rows also carry the width; the reader compares each later row's
                    // width and length with its first row.
                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary:
                        {
                            // Same index alignment as the numeric tables.
                            int i32TableMaxIndex = (int)Math.Ceiling(Math.Log10(objManifest.dictManifest[i32ManifestIndex].i32TableLength));

                            for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                            {
                                objManifestFileXmlWriter.WriteStartElement("object");

                                objManifestFileXmlWriter.WriteAttributeString("tag", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag));
                                objManifestFileXmlWriter.WriteAttributeString("type", "stringtable");
                                objManifestFileXmlWriter.WriteAttributeString("width", objManifest.dictManifest[i32ManifestIndex].i32StringWidth.ToString(objNumberFormatInfoReal));
                                objManifestFileXmlWriter.WriteAttributeString("tablelength", objManifest.dictManifest[i32ManifestIndex].i32TableLength.ToString(objNumberFormatInfoReal));
                                objManifestFileXmlWriter.WriteAttributeString("index", i32ArrayIndex.ToString(objNumberFormatInfoReal).PadLeft(i32TableMaxIndex, ' '));

                                // write out ASCII value if it is all printable
                                byte[] byaryStringTableData = objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[i32ArrayIndex];
                                // Each element chooses its own attribute, so one table may mix
                                // ascii and binhx rows.
                                if ( IsByteArrayPrintable( byaryStringTableData ) )
                                {
                                    string stemp = objAsciiEnc.GetString(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[i32ArrayIndex]);
                                    objManifestFileXmlWriter.WriteAttributeString("ascii", stemp);
                                }
                                else
                                {
                                    string stemp = BitConverter.ToString(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[i32ArrayIndex]).Replace("-", string.Empty);
                                    objManifestFileXmlWriter.WriteAttributeString("binhx", stemp);
                                }

                                objManifestFileXmlWriter.WriteEndElement();
                            }
                        }
                        break;
                }

                
            }


            // Closing the data element and the document before Close completes the XML in the
            // memory stream.
            objManifestFileXmlWriter.WriteEndElement(); // don't forget to end the manifit
            objManifestFileXmlWriter.WriteEndDocument(); // or this
            // With default settings the XmlWriter does not close its output, so the memory stream
            // stays open and can be rewound below.
            objManifestFileXmlWriter.Close();


            
            // CopyTo reads from the current position, which sits at the end after writing.
            objMemoryStream.Position = 0; // move to beginning of memory stream


            // FileMode.Create replaces an existing file. This call is outside any try block, so a
            // bad path raises an exception to the caller instead of returning FileError.
            System.IO.FileStream objFileStream = new FileStream(sFile, FileMode.Create);
          
            // now check if encryption is used
            if (sPassword != null)
            {
                CryptoStream objCryptoStream = null;

                Rfc2898DeriveBytes rfc2898Key = null;
                Aes aesKeyHolder = null;

                // Key derivation uses the fixed phrase and salt with default iterations; the
                // reader must repeat it exactly.
                rfc2898Key = new System.Security.Cryptography.Rfc2898DeriveBytes(sObfuscatedPassword, byarySalt);
                aesKeyHolder = new System.Security.Cryptography.AesManaged();
                // Key bytes are taken first and IV bytes next from the same derivation, and the
                // reader takes them in the same order; swapping the two calls would change both
                // values.
                aesKeyHolder.Key = rfc2898Key.GetBytes(aesKeyHolder.KeySize / 8 );
                aesKeyHolder.IV = rfc2898Key.GetBytes(aesKeyHolder.BlockSize / 8);
                objCryptoStream = new CryptoStream(objFileStream, aesKeyHolder.CreateEncryptor(), CryptoStreamMode.Write);
                // Encrypts the whole XML document in one pass.
                objMemoryStream.CopyTo(objCryptoStream);
                objMemoryStream.Close();
                // Closing the crypto stream writes the final padded block; closing the file before
                // it would leave the file without it.
                objCryptoStream.Close();
                objFileStream.Close();
                // Clearing zeroes the key material held by the AES object before it is disposed.
                aesKeyHolder.Clear(); // prevents snooping in memory, but 'all bets are off' if there is open access to the local machine
                aesKeyHolder.Dispose();
                rfc2898Key.Dispose();
            }
            else
            {
                // Without a password the XML bytes go to the file unchanged.
                objMemoryStream.CopyTo(objFileStream);
                objMemoryStream.Close();
                objFileStream.Close();
            }

            return ResultTypes.Success;
        }


        /// <summary>
        /// Writes the held values as an init-style text file with one load line per scalar or table
        /// element; it reads nothing from a controller.
        /// </summary>
        public ResultTypes WriteDataToInitTxtFile(string sFile)
        {
            ASCIIEncoding objAsciiEnc = new ASCIIEncoding();

            StreamWriter swInitTxtFile;

            // Same culture-independent number format as the XML writer.
            NumberFormatInfo objNumberFormatInfoReal = new CultureInfo("en-US", false).NumberFormat;
            objNumberFormatInfoReal.NumberDecimalSeparator = ".";
            objNumberFormatInfoReal.NumberGroupSeparator = "";

            TimeZone localZone = System.TimeZone.CurrentTimeZone;

            Messages.Clear();

            // A failed read leaves objManifest null, so this returns before the source switch.
            if (objManifest == null)
            {
                Messages.Add = "Manifest has not been read.";
                return ResultTypes.ManifestNotRead;
            }

            switch (eManifestSource)
            {
                default:
                    Messages.Add = "Manifest source is from " + eManifestSource.ToString() + " is not valid.";
                    return ResultTypes.InvalidManifestOption;

                case ManifestSource.controller:
                case ManifestSource.fileXml:
                case ManifestSource.fileObfuscated:
                case ManifestSource.fileSimple:
                    break;
            }

            // the controller is not checked, the manifest held by this object is written

            // the file is overwritten if it exists
            try
            {
                // CreateText replaces an existing file; a failure is reported with the exception
                // text.
                swInitTxtFile = File.CreateText(sFile);
            }
            catch (Exception exFileCreate)
            {
                Messages.Add = "Trying to open init.txt file " + sFile + " for writing reported exception [" + exFileCreate.Message + "]";
                return ResultTypes.FileError;
            }

            // comment lines in init.txt begin with a backslash
            swInitTxtFile.WriteLine("\\ computer generated init.txt file for PAC Controllers");
            // Lines starting with a backslash are comments in this format.
            swInitTxtFile.WriteLine("\\ file created {0}; {1}", DateTime.Now, localZone.StandardName);
            swInitTxtFile.WriteLine("\\ \"\"DOWNLOAD_COMPRESSION_OFF");

            // Relies on dense keys from 0, like the other exports.
            for (int i32ManifestIndex = 0; i32ManifestIndex < objManifest.dictManifest.Count; i32ManifestIndex++)
            {
                Pelsarix.Controller.Controller.Item.eItemTypes eItemType = objManifest.dictManifest[i32ManifestIndex].eType;
                // a manifest read from a file holds bare names; init.txt needs the prefixed ones
                string sPrefixedTag = AppendTagPrefix(StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), eItemType);

                switch (eItemType)
                {
                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer32:
                        // For example a value of 42 on tag "Count" writes "42 ^Count @!", where
                        // the prefixed name comes from AppendTagPrefix.
                        swInitTxtFile.WriteLine( "{0} {1} @!", objManifest.dictManifest[i32ManifestIndex].objData.i32.ToString(objNumberFormatInfoReal), sPrefixedTag);
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer64:
                        // Suffix ".." marks the value as 64-bit, for example "42.. ^Total @!".
                        swInitTxtFile.WriteLine("{0}.. {1} @!", objManifest.dictManifest[i32ManifestIndex].objData.i64.ToString(objNumberFormatInfoReal), sPrefixedTag);
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.float32:
                        // Floats use the "e8" exponent form, like the XML file.
                        swInitTxtFile.WriteLine("{0} {1} @!", objManifest.dictManifest[i32ManifestIndex].objData.f32.ToString("e8", objNumberFormatInfoReal), sPrefixedTag);
                        break;

                    // Strings are written as a command line followed by the raw text on the next
                    // line, so control characters and '"' are rejected by the printable test.
                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary:
                        
                        // write out ASCII value if it is all printable
                        if( IsByteArrayPrintableJalvinixScript(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[0] ) ) 
                        {
                            // Converted only after every byte has passed the range 0x20 to 0x7E,
                            // so no ASCII substitution occurs.
                            string stemp = objAsciiEnc.GetString(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[0]);
                            swInitTxtFile.WriteLine("{0} $INN", sPrefixedTag);
                            swInitTxtFile.WriteLine(stemp);
                        }
                        else
                        {
                            // Non-printable strings become only a comment that names the bare tag,
                            // so their value is not in the file.
                            swInitTxtFile.WriteLine("\\ tag {0} has an invalid character", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag));
                        }
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer32table:
  
                        // Each element gets one line, for example value 5 at index 2 of "Levels"
                        // writes "5 2 }Levels TABLE!".
                        for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                        {
                            swInitTxtFile.WriteLine("{0} {1} {2} TABLE!", objManifest.dictManifest[i32ManifestIndex].objData.i32ary[i32ArrayIndex].ToString(objNumberFormatInfoReal), i32ArrayIndex.ToString(objNumberFormatInfoReal), sPrefixedTag);
                        }

                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer64table:

                        for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                        {
                            // 64-bit tables use the ".." value suffix and the 2TABLE! word instead
                            // of TABLE!.
                            swInitTxtFile.WriteLine("{0}.. {1} {2} 2TABLE!", objManifest.dictManifest[i32ManifestIndex].objData.i64ary[i32ArrayIndex].ToString(objNumberFormatInfoReal), i32ArrayIndex.ToString(objNumberFormatInfoReal), sPrefixedTag);
                        }

                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.float32table:

                        for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                        {
                            swInitTxtFile.WriteLine("{0} {1} {2} TABLE!", objManifest.dictManifest[i32ManifestIndex].objData.f32ary[i32ArrayIndex].ToString("e8", objNumberFormatInfoReal), i32ArrayIndex.ToString(objNumberFormatInfoReal), sPrefixedTag);
                        }

                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary:
                        // Each printable element writes an index and a command line, then its
                        // text; a non-printable element writes only a comment.
                        for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                        {
                            if (IsByteArrayPrintableJalvinixScript(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[i32ArrayIndex]))
                            {
                                string stemp = objAsciiEnc.GetString(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[i32ArrayIndex]);
                                // The text line that follows this command holds the string for the
                                // given index.
                                swInitTxtFile.WriteLine("{0} {1} $TABLE@ $INN", i32ArrayIndex.ToString(objNumberFormatInfoReal), sPrefixedTag);
                                swInitTxtFile.WriteLine(stemp);
                            }
                            else
                            {
                                swInitTxtFile.WriteLine("\\ string table {0}[{1}]  has an invalid character", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), i32ArrayIndex);
                            }
                        }
                        break;
                }
            }

            // Flush and Close write out any buffered text; without them the end of the file could
            // be missing.
            swInitTxtFile.Flush();
            swInitTxtFile.Close();

            return ResultTypes.Success;
        }

        // write out the tag names and types of the manifest read from the controller or a file
        // obfuscated manifests are not written in this format
        public ResultTypes WriteSimpleManifest(string sFile, string sDelimiter)
        {
            StreamWriter swSimpleManifestFile;
            TimeZone localZone = System.TimeZone.CurrentTimeZone;
            DateTime localDate = DateTime.Now;

            Messages.Clear();

            switch (eManifestSource)
            {
                case ManifestSource.controller:
                case ManifestSource.fileXml:
                case ManifestSource.fileSimple:
                    break;

                default:
                    Messages.Add = "Manifest source is from " + eManifestSource.ToString() + " is not valid.";
                    return ResultTypes.InvalidManifestOption;
            }

            // the file is overwritten if it exists
            try
            {
                swSimpleManifestFile = File.CreateText(sFile);
            }
            catch (Exception objException)
            {
                Messages.Add = "Trying to open init.txt file " + sFile + " for writing reported exception [" + objException.Message + "]";
                return ResultTypes.FileError;
            }

            // Header lines start with an apostrophe, which ReadSimpleManifest skips.
            swSimpleManifestFile.WriteLine("' computer generated simple manifest {0}... format is object name[delimiter]object type... like i32,integer32", sFile);
            swSimpleManifestFile.WriteLine("' file created {0}; {1}", localDate, localZone.StandardName);

            for (int i32ManifestIndex = 0; i32ManifestIndex < objManifest.dictManifest.Count; i32ManifestIndex++)
            {
                // Writes bare name, delimiter and enum name, for example "Speed,float32". The
                // delimiter should be one of charyCsvDelimiters, or the reader will not split the
                // line. An entry marked invalid writes "invalid", which ReadSimpleManifest parses
                // but then rejects as an unsupported type.
                swSimpleManifestFile.WriteLine("{0}{1}{2}", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), sDelimiter, objManifest.dictManifest[i32ManifestIndex].eType);
            }

            swSimpleManifestFile.Flush();
            swSimpleManifestFile.Close();
            swSimpleManifestFile.Dispose();

            return ResultTypes.Success;
        }

        /// <summary>
        /// Writes the held values as script assignment statements with bare tag names; it reads
        /// nothing from a controller.
        /// </summary>
        public ResultTypes WriteDataToOptoscript(string sFile)
        {
            ASCIIEncoding objAsciiEnc = new ASCIIEncoding();
            StreamWriter swScriptFile;

            // Same culture-independent number format as the other exports.
            NumberFormatInfo objNumberFormatInfoReal = new CultureInfo("en-US", false).NumberFormat;
            objNumberFormatInfoReal.NumberDecimalSeparator = ".";
            objNumberFormatInfoReal.NumberGroupSeparator = "";

            TimeZone localZone = System.TimeZone.CurrentTimeZone;

            Messages.Clear();

            // Guards against a manifest left null by a failed read.
            if (objManifest == null)
            {
                Messages.Add = "Manifest has not been read.";
                return ResultTypes.ManifestNotRead;
            }

            // Accepts every source except none, including encrypted files.
            switch (eManifestSource)
            {
                default:
                    Messages.Add = "Manifest source is from " + eManifestSource.ToString() + " is not valid.";
                    return ResultTypes.InvalidManifestOption;

                case ManifestSource.controller:
                case ManifestSource.fileXml:
                case ManifestSource.fileObfuscated:
                case ManifestSource.fileSimple:
                    break;
            }

            // the controller is not checked, the manifest held by this object is written

            // the file is overwritten if it exists
            try
            {
                // CreateText replaces any existing script file.
                swScriptFile = File.CreateText(sFile);
            }
            catch (Exception exFileCreate)
            {
                Messages.Add = "Trying to open optoscript file " + sFile + " for writing reported exception [" + exFileCreate.Message + "]";
                return ResultTypes.FileError;
            }

            // Header lines use the script's "//" comment form, which the generated assignments
            // below do not depend on.
            swScriptFile.WriteLine("// computer generated optoscript file for PAC Controllers");
            swScriptFile.WriteLine("// file created {0}; {1}", DateTime.Now, localZone.StandardName);


            for (int i32ManifestIndex = 0; i32ManifestIndex < objManifest.dictManifest.Count; i32ManifestIndex++)
            {
                Pelsarix.Controller.Controller.Item.eItemTypes eItemType = objManifest.dictManifest[i32ManifestIndex].eType;

                switch (eItemType)
                {
                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer32:
                        // For example "Count = 42;".
                        swScriptFile.WriteLine("{0} = {1};", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), objManifest.dictManifest[i32ManifestIndex].objData.i32.ToString(objNumberFormatInfoReal));
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer64:
                        // 64-bit values get the I64 suffix, for example "Total = 42I64;".
                        swScriptFile.WriteLine("{0} = {1}I64;", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), objManifest.dictManifest[i32ManifestIndex].objData.i64.ToString(objNumberFormatInfoReal));
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.float32:
                        // Floats are written in the "e8" exponent form, such as "Gain =
                        // 1.50000000e+000;".
                        swScriptFile.WriteLine("{0} = {1};", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), objManifest.dictManifest[i32ManifestIndex].objData.f32.ToString("e8", objNumberFormatInfoReal));
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary:
                        // The value goes inside double quotes, so bytes equal to '"' or outside
                        // 0x20 to 0x7E fail the test and only a comment is written.
                        if (IsByteArrayPrintableJalvinixScript(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[0]))
                        {
                            string stemp = objAsciiEnc.GetString(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[0]);
                            swScriptFile.WriteLine("{0} = \"{1}\";", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), stemp);
                        }
                        else
                        {
                            swScriptFile.WriteLine("// string variable {0} is binary and is not printed", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag));
                        }
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer32table:

                        for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                        {
                            // One statement per element, for example "Levels[2] = 5;".
                            swScriptFile.WriteLine("{0}[{1}] = {2};", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), i32ArrayIndex.ToString(objNumberFormatInfoReal), objManifest.dictManifest[i32ManifestIndex].objData.i32ary[i32ArrayIndex].ToString(objNumberFormatInfoReal));
                        }

                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer64table:

                        for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                        {
                            // Table elements get the same I64 suffix as scalar 64-bit values.
                            swScriptFile.WriteLine("{0}[{1}] = {2}I64;", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), i32ArrayIndex.ToString(objNumberFormatInfoReal), objManifest.dictManifest[i32ManifestIndex].objData.i64ary[i32ArrayIndex].ToString(objNumberFormatInfoReal));
                        }

                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.float32table:

                        for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                        {
                            swScriptFile.WriteLine("{0}[{1}] = {2};", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), i32ArrayIndex.ToString(objNumberFormatInfoReal), objManifest.dictManifest[i32ManifestIndex].objData.f32ary[i32ArrayIndex].ToString("e8", objNumberFormatInfoReal));
                        }

                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary:
                        for (int i32ArrayIndex = 0; i32ArrayIndex < objManifest.dictManifest[i32ManifestIndex].i32TableLength; i32ArrayIndex++)
                        {
                            // Each element is tested on its own, so one table may give a mix of
                            // assignments and comments.
                            if (IsByteArrayPrintableJalvinixScript(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[i32ArrayIndex]))
                            {
                                string stemp = objAsciiEnc.GetString(objManifest.dictManifest[i32ManifestIndex].objData.byary2dString[i32ArrayIndex]);
                                swScriptFile.WriteLine("{0}[{1}] = \"{2}\";", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), i32ArrayIndex.ToString(objNumberFormatInfoReal), stemp);
                            }
                            else
                            {
                                swScriptFile.WriteLine("// string table {0} element {1} is binary and is not printed", StripTagPrefix(objManifest.dictManifest[i32ManifestIndex].sTag), i32ArrayIndex);
                            }
                        }
                        break;
                }
            }

            // Flush before Close makes sure buffered statements reach the file.
            swScriptFile.Flush();
            swScriptFile.Close();
            swScriptFile.Dispose();

            return ResultTypes.Success;
        }

        // As opposed to 'load manifest from file'.  This method reads a textfile with delimited object names and types and then
        // populates the manifest.  Use this method, then 'VerifyManifest' and then 'WriteManifestDataToController' in that sequence.
        // This method reads the file exported by 'WriteSimpleManifest'
        public ResultTypes ReadSimpleManifest(string sFile)
        {
            // The only types a line may name; both the older and the binary string names are
            // accepted and stored as the binary forms.
            Pelsarix.Controller.Controller.Item.eItemTypes[] aryMultifileFormatTypes = 
            {
                Pelsarix.Controller.Controller.Item.eItemTypes.integer32,
                Pelsarix.Controller.Controller.Item.eItemTypes.integer64,
                Pelsarix.Controller.Controller.Item.eItemTypes.float32,
                Pelsarix.Controller.Controller.Item.eItemTypes.stringvariable,
                Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary,
                Pelsarix.Controller.Controller.Item.eItemTypes.integer32table,
                Pelsarix.Controller.Controller.Item.eItemTypes.integer64table,
                Pelsarix.Controller.Controller.Item.eItemTypes.float32table,
                Pelsarix.Controller.Controller.Item.eItemTypes.stringtable,
                Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary
            };
            // Built apart from objManifest and swapped in only after the whole file has been read.
            Manifest objNewManifest = new Manifest();
            TextReader filTextFile = null;
            int i32ManifestIndex = 0;
            string sLine;

            // Cleared first, so any error return leaves no manifest and the none source.
            eManifestSource = ManifestSource.none;
            objManifest = null;
            bVerified = false;

            Messages.Clear();
            
            try
            {
                // OpenText throws for a missing file or a bad path; that case is reported as
                // FileError.
                filTextFile = File.OpenText(sFile);
            }
            catch (Exception objException1)
            {
                Messages.Add = "User manifest file " + sFile + " could not be opened; message: " + objException1.Message;
                if (filTextFile != null)
                    filTextFile.Close();
                return ResultTypes.FileError;
            }

            sLine = filTextFile.ReadLine();

            // ReadLine returns null at the end of the file, which ends the loop.
            while (sLine != null)
            {
                sLine = sLine.Trim();

                // Blank and whitespace-only lines are skipped.
                if( sLine.Length == 0 )
                {
                    sLine = filTextFile.ReadLine();
                    continue;
                }


                // Lines starting with an apostrophe are comments, as written by
                // WriteSimpleManifest.
                if (sLine.StartsWith("'"))
                {
                    sLine = filTextFile.ReadLine();
                    continue;
                }

                // Splits on any single delimiter character, for example "Speed, float32" gives
                // "Speed" and " float32", which are trimmed below, while "Speed,,float32" gives
                // three fields and fails.
                string[] sWords = sLine.Split(charyCsvDelimiters);

                if (sWords.Length == 0)
                {
                    sLine = filTextFile.ReadLine();
                    continue;
                }

                // Any field count other than two stops the whole read with FileFormatError, and
                // nothing is kept.
                if (sWords.Length != 2)
                {
                    Messages.Add = "reading user manifest did not find two elements on this line [" + sLine + "]";
                    filTextFile.Close();
                    return ResultTypes.FileFormatError;
                }

                Manifest.TagDetails objNewTag = new Manifest.TagDetails();
                string sTagName = sWords[0].Trim();
                string sTagType = sWords[1].Trim();

                // Enum.TryParse here is case-sensitive, so "Integer32" fails; a numeric string may
                // parse, but it must still equal one of the listed types below.
                if (!Enum.TryParse<Pelsarix.Controller.Controller.Item.eItemTypes>(sTagType, out objNewTag.eType))
                {
                    Messages.Add = "reading user manifest found invalid type " + sWords[1] + " on this line [" + sLine + "]";
                    filTextFile.Close();
                    filTextFile.Dispose();
                    return ResultTypes.FileError;
                }


                // A linear search through the allowed types; ending at Length means no match.
                int i32TypeIndex = 0;
                for( ; i32TypeIndex < aryMultifileFormatTypes.Length; i32TypeIndex++ )
                {
                    if (objNewTag.eType == aryMultifileFormatTypes[i32TypeIndex])
                        break;
                }

                // Valid enum names outside the list, such as invalid, are rejected here.
                if( i32TypeIndex == aryMultifileFormatTypes.Length )
                {
                    Messages.Add = "invalid item type found " + sWords[0] + " on this line [" + sLine + "]";
                    filTextFile.Close();
                    filTextFile.Dispose();
                    return ResultTypes.FileError;
                }

                // change 'string' type to 'stringbinary' here just for consistency for the next code
                if (objNewTag.eType == Pelsarix.Controller.Controller.Item.eItemTypes.stringvariable)
                    objNewTag.eType = Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary;
                // The older table name is stored as the binary table type, like the scalar
                // conversion just above.
                if (objNewTag.eType == Pelsarix.Controller.Controller.Item.eItemTypes.stringtable)
                    objNewTag.eType = Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary;

                // Names are taken as given, with no duplicate check, and no values, lengths or
                // widths are set; VerifyManifest supplies the shape later.
                objNewTag.sTag = sTagName;

                // The counter keeps keys dense in line order.
                objNewManifest.dictManifest.Add(i32ManifestIndex, objNewTag);
                i32ManifestIndex++;

                sLine = filTextFile.ReadLine();
            }



            // The source is recorded but bVerified stays false, so VerifyManifest must run before
            // any controller transfer.
            eManifestSource = ManifestSource.fileSimple;
            objManifest = objNewManifest;

            filTextFile.Close();
            filTextFile.Dispose();

            return ResultTypes.Success;
        }

        /// <summary>
        /// Parses a file written by WriteDataToXmlManifestFile into a new manifest, decrypting
        /// first when a password is given; any bad object rejects the whole file.
        /// </summary>
        public ResultTypes ReadXMLManifestFromFile( string sFile, string sPassword )
        {
            // Cleared first, so every error return leaves no manifest and the none source.
            eManifestSource = ManifestSource.none;
            objManifest = null;
            bVerified = false;

            Manifest objNewManifest = new Manifest();
            // Assigned on each successful path through the try block below, and committed only at
            // the end.
            ManifestSource eNewManifestSource; // set with the manifest once the whole file is read


            ASCIIEncoding objAscii = new ASCIIEncoding();
            int i32ManifestIndex = 0;
            // Maps a tag name to its manifest key, so that later rows of a table find their entry;
            // for scalars a repeated name is an error.
            Dictionary<string, int> dictDuplicateChecker = new Dictionary<string, int>();

            // Set by a bad object; it ends the loop, and the check after the loop then rejects the
            // whole file.
            bool bIsInitValueInvalid = false;


            XmlReader objManifestFileXmlReader = null;
            FileStream objFileStream = null;
            // The whole file is decrypted or copied into memory before the XML reader sees it.
            MemoryStream objMemoryStream = new MemoryStream();

            // Must match the writer's settings so that values parse back unchanged.
            NumberFormatInfo objNumberFormatInfoReal = new CultureInfo("en-US", false).NumberFormat;
            objNumberFormatInfoReal.NumberDecimalSeparator = ".";
            objNumberFormatInfoReal.NumberGroupSeparator = "";


            Messages.Clear();

            // An empty password means a plain XML file, as in the writer.
            if (sPassword == "")
                sPassword = null;


            // While true, messages leave out tag names and most values; it is cleared below only
            // when no password was given.
            bool bObfusticateAttributes = true; // with a password the tag names are kept out of the messages

            try
            {
                // FileMode.Open throws for a missing file, which the outer catch reports as
                // FileError.
                objFileStream = new FileStream(sFile, FileMode.Open);
                if (sPassword != null)
                {
                    CryptoStream objCryptoStream = null;

                    Rfc2898DeriveBytes rfc2898Key = null;
                    Aes aesKeyHolder = null;

                    // Must repeat the writer's derivation exactly: same phrase, same salt, key
                    // bytes first and IV bytes second.
                    rfc2898Key = new System.Security.Cryptography.Rfc2898DeriveBytes(sObfuscatedPassword, byarySalt);
                    aesKeyHolder = new System.Security.Cryptography.AesManaged();
                    aesKeyHolder.Key = rfc2898Key.GetBytes(aesKeyHolder.KeySize / 8);
                    aesKeyHolder.IV = rfc2898Key.GetBytes(aesKeyHolder.BlockSize / 8);
                    
                    try
                    {
                        objCryptoStream = new CryptoStream(objFileStream, aesKeyHolder.CreateDecryptor(), CryptoStreamMode.Read);
                        // Decrypting data that does not match, such as a file written without
                        // encryption, usually throws on the final padding here and is reported as
                        // a password mismatch.
                        objCryptoStream.CopyTo(objMemoryStream);
                    } catch
                    {
                        // Closing the stream releases the file handle before the early return.
                        objFileStream.Close(); // releases the file
                        aesKeyHolder.Clear(); // prevents snooping in memory, but 'all bets are off' if there is open access to the local machine
                        aesKeyHolder.Dispose();
                        Messages.Add = "Password for file " + sFile + " does not match.";
                        return ResultTypes.PasswordError;
                    }

                    if (objFileStream != null)
                    {
                        objFileStream.Close();
                    }

                    // Rewinds so that the XML reader starts at the first decrypted byte.
                    objMemoryStream.Position = 0;
                    objCryptoStream.Close();
                    aesKeyHolder.Clear(); // prevents snooping in memory, but 'all bets are off' if there is open access to the local machine
                    rfc2898Key.Dispose();

                    // Recorded as encrypted, which later keeps tag names out of VerifyManifest
                    // messages.
                    eNewManifestSource = ManifestSource.fileObfuscated;
                }
                else
                {
                    // Without a password the bytes are copied as they are.
                    objFileStream.CopyTo(objMemoryStream);
                    objMemoryStream.Position = 0;

                    objFileStream.Close();

                    eNewManifestSource = ManifestSource.fileXml;
                }

                // XmlReader.Create does not parse yet, so malformed XML shows up later as an
                // exception from the ReadToFollowing calls, not in this catch.
                objManifestFileXmlReader = XmlReader.Create(objMemoryStream);
            }
            catch (Exception)
            {
                if (objManifestFileXmlReader != null)
                    objManifestFileXmlReader.Close();

                Messages.Add = "File " + sFile + " could not be created." ;
                return ResultTypes.FileError;
            }


            // Moves to the root element; a file without it is rejected before any object is read.
            if (objManifestFileXmlReader.ReadToFollowing("data") == false)
            {
                Messages.Add = "<data> element missing in input file ";
                return ResultTypes.FileFormatError;
            }

            // read this value, it should exist for a file written by this module
            string sExpectedPassword = objManifestFileXmlReader.GetAttribute("password");

            // With a password, the file's password attribute must match exactly, and a missing
            // attribute (null) never matches.
            if (sPassword != null)
            {
                if (sPassword != sExpectedPassword)     // alert operator if the file uses a different password
                {
                    Messages.Add = "User password for file " + sFile + " does not match.";
                    return ResultTypes.UserPasswordError;
                }
            }
            else
            {
                // Without a password the attribute is ignored and messages may include tag names.
                bObfusticateAttributes = false;
            }

            // Each pass takes one object element; the loop ends at the end of the file, when no
            // object is left or when an object was bad.
            while (true)
            {
                if ((objManifestFileXmlReader.EOF) || (bIsInitValueInvalid == true))
                    break;

                // Moves to the next object element anywhere after the current position.
                if (objManifestFileXmlReader.ReadToFollowing("object") == false)
                    break;     // no more objects in the file

                // GetAttribute returns null for a missing attribute, so each value is checked
                // before it is used.
                string sAttributeTag = objManifestFileXmlReader.GetAttribute("tag");
                string sAttributeType = objManifestFileXmlReader.GetAttribute("type");

                string sAttributeTableLength = objManifestFileXmlReader.GetAttribute("tablelength");
                string sAttributeIndex = objManifestFileXmlReader.GetAttribute("index");
                string sAttributeValue = objManifestFileXmlReader.GetAttribute("value");
                string sAttributeWidth = objManifestFileXmlReader.GetAttribute("width");

                string sAttributeAscii = objManifestFileXmlReader.GetAttribute("ascii");
                string sAttributeBinHex = objManifestFileXmlReader.GetAttribute("binhx");

                // A missing tag stops reading at once.
                if( sAttributeTag == null )
                {
                    Messages.Add = "tag missing in input";
                    bIsInitValueInvalid = true;
                    break;
                }

                if( sAttributeType == null )
                {
                    if( !bObfusticateAttributes )
                        Messages.Add = "type missing in input for tag " + sAttributeTag;
                    else
                        Messages.Add = "type missing in input";
                    bIsInitValueInvalid = true;
                    break;
                }

                // A missing table length stays 0, so a table row without one later fails the index
                // check.
                int i32AttributeTableLength = 0;
                if (sAttributeTableLength != null)
                {
                    // NumberStyles.Integer allows a sign and surrounding white space, so the
                    // writer's padded index values parse.
                    if (Int32.TryParse(sAttributeTableLength, NumberStyles.Integer, objNumberFormatInfoReal, out i32AttributeTableLength) == false)
                    {
                        if (!bObfusticateAttributes)
                            Messages.Add = "invalid table length supplied " + sAttributeValue + " for tag " + sAttributeTag;
                        else
                            Messages.Add = "invalid table length supplied";
                        bIsInitValueInvalid = true;
                        break;
                    }
                }

                // A missing index defaults to element 0.
                int i32AttributeIndex = 0;
                if (sAttributeIndex != null)
                {
                    if (Int32.TryParse(sAttributeIndex, NumberStyles.Integer, objNumberFormatInfoReal, out i32AttributeIndex) == false)
                    {
                        if (!bObfusticateAttributes)
                            Messages.Add = "table index " + sAttributeValue + " for tag " + sAttributeTag + " is invalid";
                        else
                            Messages.Add = "table index " + sAttributeValue + " is invalid";
                        bIsInitValueInvalid = true;
                        break;
                    }
                }


                // A missing width stays 0 for string entries.
                int i32AttributeWidth = 0;
                if (sAttributeWidth != null)
                {
                    if (Int32.TryParse(sAttributeWidth, NumberStyles.Integer, objNumberFormatInfoReal, out i32AttributeWidth) == false)
                    {
                        if (!bObfusticateAttributes)
                            Messages.Add = "string variable or table width " + sAttributeValue + " for tag " + sAttributeTag + " is invalid";
                        else
                            Messages.Add = "string variable or table width " + sAttributeValue + " is invalid";
                        bIsInitValueInvalid = true;
                        break;
                    }
                }

                Pelsarix.Controller.Controller.Item.eItemTypes eItemType = Pelsarix.Controller.Controller.Item.eItemTypes.invalid;
                try
                {
                    // Enum.Parse is case-sensitive and throws for an unknown name; that ends the
                    // read at once with FileFormatError.
                    eItemType = (Pelsarix.Controller.Controller.Item.eItemTypes)Enum.Parse(typeof(Pelsarix.Controller.Controller.Item.eItemTypes), sAttributeType);
                }
                catch (Exception exEnumParse)
                {
                    Messages.Add = "An invalid item type was found in file [" + sAttributeType + "] with exception [" + exEnumParse.Message + "].";
                    objManifestFileXmlReader.Close();
                    objMemoryStream.Close();

                    return ResultTypes.FileFormatError;
                }

                // Types without a case here, for example invalid, are passed over silently and the
                // loop moves on.
                switch (eItemType)
                {
                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer32:
                        // The duplicate test comes first, so a repeated scalar is reported as a
                        // duplicate even when its value is bad.
                        if (dictDuplicateChecker.ContainsKey(sAttributeTag) == false)
                        {
                            int i32Value;
                            // TryParse fails for a null value, so a missing value attribute counts
                            // as invalid.
                            if (Int32.TryParse(sAttributeValue, NumberStyles.Integer, objNumberFormatInfoReal, out i32Value) == false)
                            {
                                if (!bObfusticateAttributes)
                                    Messages.Add = "32-bit integer variable value " + sAttributeValue + " for tag " + sAttributeTag + " is invalid";
                                else
                                    Messages.Add = "32-bit integer variable value " + sAttributeValue + " is invalid";
                                bIsInitValueInvalid = true;
                            }
                            else
                            {
                                // Scalars get no length or width; only the type and the value are
                                // stored.
                                Manifest.TagDetails objNewTag = new Manifest.TagDetails();

                                objNewTag.sTag = sAttributeTag;
                                objNewTag.eType = eItemType;
                                objNewTag.objData.i32 = i32Value;

                                objNewManifest.dictManifest.Add(i32ManifestIndex, objNewTag);

                                // Records the key so that a second row with this name is caught as
                                // a duplicate.
                                dictDuplicateChecker.Add(sAttributeTag, i32ManifestIndex);

                                i32ManifestIndex++;
                            }
                        }
                        else
                        {
                            if (!bObfusticateAttributes)
                                Messages.Add = "32-bit integer variable tag " + sAttributeTag + " is duplicated";
                            else
                                Messages.Add = "32-bit integer variable tag is duplicated";
                            bIsInitValueInvalid = true;
                        }
                        break;


                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer64:
                        if (dictDuplicateChecker.ContainsKey(sAttributeTag) == false)
                        {
                            long i64Value;
                            if (Int64.TryParse(sAttributeValue, NumberStyles.Integer, objNumberFormatInfoReal, out i64Value) == false)
                            {
                                if (!bObfusticateAttributes)
                                    Messages.Add = "64-bit integer variable value " + sAttributeValue + " for tag " + sAttributeTag + " is invalid";
                                else
                                    Messages.Add = "64-bit integer variable value " + sAttributeValue + " is invalid";
                                bIsInitValueInvalid = true;                             
                            }
                            else
                            {
                                Manifest.TagDetails objNewTag = new Manifest.TagDetails();

                                objNewTag.sTag = sAttributeTag;
                                objNewTag.eType = eItemType;
                                objNewTag.objData.i64 = i64Value;

                                objNewManifest.dictManifest.Add(i32ManifestIndex, objNewTag);

                                dictDuplicateChecker.Add(sAttributeTag, i32ManifestIndex);

                                i32ManifestIndex++;
                            }
                        }
                        else
                        {
                            if (!bObfusticateAttributes)
                                Messages.Add = "64-bit integer variable tag " + sAttributeTag + " is duplicated";
                            else
                                Messages.Add = "64-bit integer variable tag is duplicated";
                            bIsInitValueInvalid = true;
                        }
                        break;


                    // NumberStyles.Float accepts the writer's exponent form, for example
                    // "1.50000000e+000".
                    case Pelsarix.Controller.Controller.Item.eItemTypes.float32:
                        if (dictDuplicateChecker.ContainsKey(sAttributeTag) == false)
                        {
                            Single f32Value;
                            if (float.TryParse(sAttributeValue, NumberStyles.Float, objNumberFormatInfoReal, out f32Value) == false)
                            {
                                if (!bObfusticateAttributes)
                                    Messages.Add = "32-bit float variable value " + sAttributeValue + " for tag " + sAttributeTag + " is invalid";
                                else
                                    Messages.Add = "32-bit float variable value " + sAttributeValue + " is invalid";
                                bIsInitValueInvalid = true;
                            }
                            else
                            {
                                Manifest.TagDetails objNewTag = new Manifest.TagDetails();

                                objNewTag.sTag = sAttributeTag;
                                objNewTag.eType = eItemType;
                                objNewTag.objData.f32 = f32Value;

                                objNewManifest.dictManifest.Add(i32ManifestIndex, objNewTag);

                                dictDuplicateChecker.Add(sAttributeTag, i32ManifestIndex);

                                i32ManifestIndex++;
                            }
                        }
                        else
                        {
                            if (!bObfusticateAttributes)
                                Messages.Add = "32-bit float variable tag " + sAttributeTag + " is duplicated";
                            else
                                Messages.Add = "32-bit float variable tag is duplicated";
                            bIsInitValueInvalid = true;
                        }
                        break;

                    // Both string names are stored below as the binary type.
                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringvariable: // old and obsolete string type
                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary:
                        // Exactly one of binhx and ascii must be present; having both is rejected
                        // the same way as having neither.
                        if ((sAttributeBinHex == null && sAttributeAscii == null) || (sAttributeBinHex != null && sAttributeAscii != null))
                        {
                            if (!bObfusticateAttributes)
                                Messages.Add = "string variable value (binhx= or ascii=) is missing for tag " + sAttributeTag;
                            else
                            Messages.Add = "string variable value (binhx= or ascii=) is missing";
                            bIsInitValueInvalid = true;
                        }
                        else if (dictDuplicateChecker.ContainsKey(sAttributeTag) == false)
                        {
                            byte[] byaryValue;

                            if (sAttributeBinHex != null)
                            {
                                // Odd length or non-hex digits fail, for example "410" or "4G".
                                if (ConvertBinHexStringToByteArray(sAttributeBinHex, out byaryValue) == false)
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "string variable value " + sAttributeBinHex + " for tag " + sAttributeTag + " is invalid";
                                    else
                                        Messages.Add = "string variable value " + sAttributeBinHex + " is invalid";
                                    bIsInitValueInvalid = true;
                                    // This break leaves only the switch; the flag set just above
                                    // then ends the loop.
                                    break;
                                }

                            }
                            else
                            {
                                try
                                {
                                    // ASCIIEncoding replaces characters outside ASCII with '?'
                                    // instead of throwing, so such text is stored with '?' bytes.
                                    byaryValue = objAscii.GetBytes(sAttributeAscii);
                                }
                                catch
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "string variable value " + sAttributeAscii + " for tag " + sAttributeTag + " is invalid";
                                    else
                                        Messages.Add = "string variable value " + sAttributeAscii + " is invalid";
                                    bIsInitValueInvalid = true;
                                    break;
                                }

                            }

                            Manifest.TagDetails objNewTag = new Manifest.TagDetails();

                            objNewTag.sTag = sAttributeTag;
                            objNewTag.eType = Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary;
                            objNewTag.i32StringWidth = i32AttributeWidth;
                            // One outer element, because a scalar string keeps its bytes in row 0.
                            objNewTag.objData.byary2dString = new byte[1][];
                            objNewTag.objData.byary2dString[0] = byaryValue;

                            objNewManifest.dictManifest.Add(i32ManifestIndex, objNewTag);

                            dictDuplicateChecker.Add(sAttributeTag, i32ManifestIndex);

                            i32ManifestIndex++;
                        }
                        else
                        {
                            Messages.Add = "string variable tag " + sAttributeTag + " is duplicated";
                            bIsInitValueInvalid = true;
                        }
                        break;

                    // The first row for a name creates the entry, sized by that row's table
                    // length, and later rows fill in their elements; a length of 3 with rows at
                    // index 0, 1 and 2 fills the whole table.
                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer32table:
                        {
                            int i32Value;
                            // The value is checked before the duplicate lookup, so a bad value
                            // fails even on a later row.
                            if (Int32.TryParse(sAttributeValue, NumberStyles.Integer, objNumberFormatInfoReal, out i32Value) == false)
                            {
                                if (!bObfusticateAttributes)
                                    Messages.Add = "32-bit integer table value " + sAttributeValue + " for tag " + sAttributeTag + " is invalid";
                                else
                                    Messages.Add = "32-bit integer table value " + sAttributeValue + " is invalid";
                                bIsInitValueInvalid = true;
                                break;
                            }

                            if (dictDuplicateChecker.ContainsKey(sAttributeTag) == false)
                            {
                                Manifest.TagDetails objNewTag = new Manifest.TagDetails();

                                objNewTag.sTag = sAttributeTag;
                                objNewTag.eType = eItemType;

                                // Sized from this first row; a row without a tablelength gives
                                // length 0, so any index is then too large.
                                objNewTag.objData.i32ary = new Int32[i32AttributeTableLength];

                                // For example a length of 3 with index 3 is rejected, while
                                // indexes 0 to 2 are accepted.
                                if (i32AttributeIndex >= objNewTag.objData.i32ary.Length)
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "32-bit integer table index " + i32AttributeIndex + " for tag " + sAttributeTag + " is too large";
                                    else
                                        Messages.Add = "32-bit integer table index " + i32AttributeIndex + " is too large";
                                    bIsInitValueInvalid = true;
                                }
                                else
                                {
                                    objNewTag.objData.i32ary[i32AttributeIndex] = i32Value;
                                    objNewTag.i32TableLength = i32AttributeTableLength;
                                    // The table flag is set from the row type, which
                                    // ReadManifestDataFromController uses to pick the ranged read.
                                    objNewTag.bIsTable = true;

                                    objNewManifest.dictManifest.Add(i32ManifestIndex, objNewTag);

                                    dictDuplicateChecker.Add(sAttributeTag, i32ManifestIndex);

                                    i32ManifestIndex++;
                                }
                            }
                            else
                            {
                                // A later row reuses the entry created by the first row with this
                                // name.
                                int i32TableFoundIndex = dictDuplicateChecker[sAttributeTag];
                                Manifest.TagDetails objPreexistingTag = objNewManifest.dictManifest[i32TableFoundIndex];

                                // The index is checked against the first row's array before the
                                // lengths are compared: with a first length of 3, a later row with
                                // length 5 and index 4 is flagged as too large rather than
                                // returning TableLengthChanged.
                                if (i32AttributeIndex >= objPreexistingTag.objData.i32ary.Length)
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "32-bit integer table index " + i32AttributeIndex + " for tag " + sAttributeTag + " is too large";
                                    else
                                        Messages.Add = "32-bit integer table index " + i32AttributeIndex + " is too large";
                                    bIsInitValueInvalid = true;
                                }
                                else
                                {
                                    // A later row claiming a larger length than the first ends the
                                    // read at once; an equal or smaller length is accepted.
                                    if (objPreexistingTag.i32TableLength < i32AttributeTableLength)
                                    {
                                        if (!bObfusticateAttributes)
                                            Messages.Add = "32-bit integer table index " + i32AttributeIndex + " for tag " + sAttributeTag + " changed in the manifest.";
                                        else
                                            Messages.Add = "32-bit integer table index changed in the manifest.";

                                        objManifestFileXmlReader.Close();
                                        objMemoryStream.Close();

                                        return ResultTypes.TableLengthChanged;
                                    }
                                    objPreexistingTag.objData.i32ary[i32AttributeIndex] = i32Value;
                                }
                            }

                        }
                        break;

                    // Same first-row and later-row rules as the 32-bit table, using the 64-bit
                    // array.
                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer64table:
                        {
                            long i64Value;
                            if (Int64.TryParse(sAttributeValue, NumberStyles.Integer, objNumberFormatInfoReal, out i64Value) == false)
                            {
                                if (!bObfusticateAttributes)
                                    Messages.Add = "64-bit integer table value " + sAttributeValue + " for tag " + sAttributeTag + " is invalid";
                                else
                                    Messages.Add = "64-bit integer table value " + sAttributeValue + " is invalid";
                                bIsInitValueInvalid = true;
                                break;
                            }

                            // The first row with this name creates the entry and sizes the array.
                            if( dictDuplicateChecker.ContainsKey(sAttributeTag) == false )
                            {
                                Manifest.TagDetails objNewTag = new Manifest.TagDetails();

                                objNewTag.sTag = sAttributeTag;
                                objNewTag.eType = eItemType;

                                objNewTag.objData.i64ary = new Int64[i32AttributeTableLength];

                                if( i32AttributeIndex >= objNewTag.objData.i64ary.Length )
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "64-bit integer table index " + i32AttributeIndex + " for tag " + sAttributeTag + " is too large";
                                    else
                                        Messages.Add = "64-bit integer table index " + i32AttributeIndex + " is too large";
                                    bIsInitValueInvalid = true;
                                }
                                else
                                {

                                    objNewTag.objData.i64ary[i32AttributeIndex] = i64Value;
                                    objNewTag.i32TableLength = i32AttributeTableLength;
                                    objNewTag.bIsTable = true;

                                    objNewManifest.dictManifest.Add(i32ManifestIndex, objNewTag);

                                    dictDuplicateChecker.Add(sAttributeTag, i32ManifestIndex );

                                    i32ManifestIndex++;
                                }
                            }
                            else
                            {

                                // A later row updates the existing entry after the index and
                                // length checks.
                                int i32TableFoundIndex = dictDuplicateChecker[sAttributeTag];
                                Manifest.TagDetails objPreexistingTag = objNewManifest.dictManifest[i32TableFoundIndex];

                                if (i32AttributeIndex >= objPreexistingTag.objData.i64ary.Length)
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "64-bit integer table index " + i32AttributeIndex + " for tag " + sAttributeTag + " is too large";
                                    else
                                        Messages.Add = "64-bit integer table index " + i32AttributeIndex + " is too large";

                                    bIsInitValueInvalid = true;
                                }
                                else
                                {
                                    if (objPreexistingTag.i32TableLength < i32AttributeTableLength)
                                    {
                                        if (!bObfusticateAttributes)
                                            Messages.Add = "64-bit integer table index " + i32AttributeIndex + " for tag " + sAttributeTag + " changed in the manifest.";
                                        else
                                            Messages.Add = "64-bit integer table index changed in the manifest.";
                                        objManifestFileXmlReader.Close();
                                        objMemoryStream.Close();
                                        return ResultTypes.TableLengthChanged;
                                    }
                                    objPreexistingTag.objData.i64ary[i32AttributeIndex] = i64Value;
                                }
                            }
                        }
                        break;

                    // Same first-row and later-row rules, with values parsed using
                    // NumberStyles.Float.
                    case Pelsarix.Controller.Controller.Item.eItemTypes.float32table:
                        {
                            float f32Value;
                            if (Single.TryParse(sAttributeValue, NumberStyles.Float, objNumberFormatInfoReal, out f32Value) == false)
                            {
                                if (!bObfusticateAttributes)
                                    Messages.Add = "32-bit float table value " + sAttributeValue + " for tag " + sAttributeTag + " is invalid";
                                else
                                    Messages.Add = "32-bit float table value " + sAttributeValue + " is invalid";
                                bIsInitValueInvalid = true;
                                break;
                            }

                            // The first occurrence creates a float table entry.
                            if (dictDuplicateChecker.ContainsKey(sAttributeTag) == false)
                            {
                                Manifest.TagDetails objNewTag = new Manifest.TagDetails();

                                objNewTag.sTag = sAttributeTag;
                                objNewTag.eType = eItemType;

                                objNewTag.objData.f32ary = new Single[i32AttributeTableLength];

                                if( i32AttributeIndex >= objNewTag.objData.f32ary.Length )
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "32-bit float table index " + i32AttributeIndex + " for tag " + sAttributeTag + " is too large";
                                    else
                                        Messages.Add = "32-bit float table index " + i32AttributeIndex + " is too large";

                                    bIsInitValueInvalid = true;
                                }
                                else
                                {
                                    objNewTag.objData.f32ary[i32AttributeIndex] = f32Value;
                                    objNewTag.i32TableLength = i32AttributeTableLength;
                                    objNewTag.bIsTable = true;

                                    objNewManifest.dictManifest.Add(i32ManifestIndex, objNewTag);

                                    dictDuplicateChecker.Add(sAttributeTag, i32ManifestIndex);

                                    i32ManifestIndex++;
                                }
                            }
                            else
                            {
                                // Later rows reuse the entry found through the duplicate map.
                                int i32TableFoundIndex = dictDuplicateChecker[sAttributeTag];
                                Manifest.TagDetails objPreexistingTag = objNewManifest.dictManifest[i32TableFoundIndex];

                                if (i32AttributeIndex >= objPreexistingTag.objData.f32ary.Length)
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "32-bit float table index " + i32AttributeIndex + " for tag " + sAttributeTag + " is too large";
                                    else
                                        Messages.Add = "32-bit float table index " + i32AttributeIndex + " is too large";

                                    bIsInitValueInvalid = true;
                                }
                                else
                                {
                                    if (objPreexistingTag.i32TableLength < i32AttributeTableLength)
                                    {
                                        if (!bObfusticateAttributes)
                                            Messages.Add = "float integer table index " + i32AttributeIndex + " for tag " + sAttributeTag + " changed in the manifest.";
                                        else
                                            Messages.Add = "float table index changed in the manifest.";
                                        objManifestFileXmlReader.Close();
                                        objMemoryStream.Close();
                                        return ResultTypes.TableLengthChanged;
                                    }
                                    objPreexistingTag.objData.f32ary[i32AttributeIndex] = f32Value;
                                }
                            }
                        }
                        break;

                    // Both table names are stored as the binary string table type.
                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringtable: // old and obsolete string type
                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary:

                        // Each row must carry exactly one of binhx and ascii.
                        if ((sAttributeBinHex == null && sAttributeAscii == null) || (sAttributeBinHex != null && sAttributeAscii != null))
                        {
                            if (!bObfusticateAttributes)
                                Messages.Add = "string table value (binhx= or ascii=) is missing for tag " + sAttributeTag;
                            else
                                Messages.Add = "string table value (binhx= or ascii=) is missing";
                            bIsInitValueInvalid = true;
                        }
                        else
                        {

                            byte[] byaryValue;

                            // The value is decoded before the duplicate lookup, so a bad value
                            // fails on any row.
                            if (sAttributeBinHex != null)
                            {
                                if (ConvertBinHexStringToByteArray(sAttributeBinHex, out byaryValue) == false)
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "string variable value " + sAttributeBinHex + " for tag " + sAttributeTag + " is invalid";
                                    else
                                        Messages.Add = "string variable value " + sAttributeBinHex + " is invalid";
                                    bIsInitValueInvalid = true;
                                    break;
                                }

                            }
                            else
                            {
                                try
                                {
                                    byaryValue = objAscii.GetBytes(sAttributeAscii);
                                }
                                catch
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "string variable value " + sAttributeAscii + " for tag " + sAttributeTag + " is invalid";
                                    else
                                        Messages.Add = "string variable value " + sAttributeAscii + " is invalid";
                                    bIsInitValueInvalid = true;
                                    break;
                                }

                            }

                            if (dictDuplicateChecker.ContainsKey(sAttributeTag) == false)
                            {
                                Manifest.TagDetails objNewTag = new Manifest.TagDetails();

                                objNewTag.sTag = sAttributeTag;
                                objNewTag.eType = Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary; // translate the 'old' string type to the 'new type'

                                // Sized from the first row; elements that no row supplies stay
                                // null.
                                objNewTag.objData.byary2dString = new byte[i32AttributeTableLength][];

                                if( i32AttributeIndex >= objNewTag.objData.byary2dString.Length )
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "string table index " + i32AttributeIndex + " for tag " + sAttributeTag + " is too large";
                                    else
                                        Messages.Add = "string table index " + i32AttributeIndex + " is too large";
                                    bIsInitValueInvalid = true;
                                }
                                else
                                {
                                    objNewTag.objData.byary2dString[i32AttributeIndex] = byaryValue;
                                    objNewTag.i32TableLength = i32AttributeTableLength;
                                    objNewTag.bIsTable = true;
                                    // The width comes from the first row, and later rows may not
                                    // exceed it.
                                    objNewTag.i32StringWidth = i32AttributeWidth;

                                    objNewManifest.dictManifest.Add(i32ManifestIndex, objNewTag);

                                    dictDuplicateChecker.Add(sAttributeTag, i32ManifestIndex );

                                    i32ManifestIndex++;
                                }
                            }
                            else
                            {
                                

                                int i32TableFoundIndex = dictDuplicateChecker[sAttributeTag];
                                // Later rows update the entry made by the first row.
                                Manifest.TagDetails objPreexistingTag = objNewManifest.dictManifest[i32TableFoundIndex];

                                // An out-of-range index on a later row ends the read at once.
                                if (i32AttributeIndex >= objPreexistingTag.objData.byary2dString.Length)
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "string table index " + i32AttributeIndex + " for tag " + sAttributeTag + " is too large";
                                    else
                                        Messages.Add = "string table index " + i32AttributeIndex + " is too large";
                                    bIsInitValueInvalid = true;
                                    objManifestFileXmlReader.Close();
                                    objMemoryStream.Close();
                                    return ResultTypes.StringWidthChanged;
                                }

                                // A larger table length on a later row ends the read.
                                if (objPreexistingTag.i32TableLength < i32AttributeTableLength)
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "string table index " + i32AttributeIndex + " for tag " + sAttributeTag + " changed in the manifest.";
                                    else
                                        Messages.Add = "string table index changed in the manifest.";
                                    objManifestFileXmlReader.Close();
                                    objMemoryStream.Close();
                                    return ResultTypes.TableLengthChanged;
                                }

                                // A wider width on a later row ends the read with
                                // StringWidthChanged; narrower or equal widths are accepted.
                                if (objPreexistingTag.i32StringWidth < i32AttributeWidth)
                                {
                                    if (!bObfusticateAttributes)
                                        Messages.Add = "string table width " + i32AttributeIndex + " for tag " + sAttributeTag + " changed in the manifest.";
                                    else
                                        Messages.Add = "string table width changed in the manifest.";
                                    objManifestFileXmlReader.Close();
                                    objMemoryStream.Close();
                                    return ResultTypes.StringWidthChanged;
                                }

                                objPreexistingTag.objData.byary2dString[i32AttributeIndex] = byaryValue;
                            }
                        }
                        //end of stringtable case statement
                        break;
                }
            }

            // A file with any bad object is rejected whole, so no partial manifest is kept.
            if (bIsInitValueInvalid)
            {
                // a file with a bad object is not taken in part
                objManifestFileXmlReader.Close();
                objMemoryStream.Close();
                return ResultTypes.FileFormatError;
            }

            // The source and manifest are set together, so a source other than none always comes
            // with a manifest; bVerified stays false until VerifyManifest runs.
            eManifestSource = eNewManifestSource;
            objManifest = objNewManifest;


            objManifestFileXmlReader.Close();
            objMemoryStream.Close();

            return ResultTypes.Success;
        }



        // This method may be invoked multiple times on the same controller.  The manifest is
        // checked against the tags on the controller, such as their type, table lengths and string widths
        public ResultTypes VerifyManifest(string sIpAddress, int i32Port, int i32TimeoutMs, bool bTrimParameters )
        {
            // The controller object is created before the source check, so even the early return
            // closes and disposes it.
            Pelsarix.Controller.Controller objController = new Pelsarix.Controller.Controller();
            Pelsarix.Controller.Controller.ErrorResponse objItemResponse = Pelsarix.Controller.Controller.ErrorResponse.ArgumentFault;
            bool bChangesFound = false;


            Messages.Clear();

            // Cleared at the start, so any early return leaves the manifest unverified.
            bVerified = false;

            // No manifest has been read, so there is nothing to compare.
            if( eManifestSource == ManifestSource.none )
            {
                Messages.Add = "A manifest has not been read from file or controller yet or a prior method terminated with an exception.";
                objController.CloseSession();
                objController.Dispose();
                return ResultTypes.ManifestNotRead;     
            }


            // open the session and then start verifying items

            Pelsarix.Controller.Controller.ErrorResponse tControllerResult = objController.OpenSession(sIpAddress, i32Port, i32TimeoutMs);

            // A failed connection returns CommunicationFault, whatever the mapped code.
            if (ConvertControllerResultType(tControllerResult) != ResultTypes.Success)
            {
                Messages.Add = "Connecting to controller failed";
                objController.CloseSession();
                objController.Dispose();
                return ResultTypes.CommunicationFault;
            }


            // Checks each entry against the controller in key order, and may adjust lengths,
            // widths and types in place.
            for (int i32ManifestIndex = 0; i32ManifestIndex < objManifest.dictManifest.Count; i32ManifestIndex++)
            {
                Manifest.TagDetails objTempTag = objManifest.dictManifest[i32ManifestIndex];
                // Starts with the invalid type, which stays when the controller has no matching
                // tag.
                Manifest.TagDetails objTestVariable = new Manifest.TagDetails();

                int[] i32aryTagAttributes;

                // Looks the tag up by its prefixed name built from the manifest type, for example
                // a float32 tag "Gain" is looked up as "^Gain".
                objItemResponse = objController.ReadObjectInfo(AppendTagPrefix(objTempTag.sTag, objTempTag.eType), out i32aryTagAttributes);

                if (objItemResponse == Pelsarix.Controller.Controller.ErrorResponse.Success)
                {
                    Pelsarix.Controller.Controller.Item.eItemTypes eResultType;
                    bool bResultIsTable;

                    // The attribute layout is the same as in the scan: element 0 holds the type,
                    // element 3 the table length and element 4 the string width.
                    Pelsarix.Controller.Controller.ConvertObjectInfoType(i32aryTagAttributes[0], out eResultType, out bResultIsTable);

                    if (eResultType != Pelsarix.Controller.Controller.Item.eItemTypes.invalid)
                    {
                        objTestVariable.eType = eResultType;
                        objTestVariable.bIsTable = bResultIsTable;
                        objTestVariable.i32TableLength = i32aryTagAttributes[3];
                        objTestVariable.i32StringWidth = i32aryTagAttributes[4];
                    }
                }
                else
                {
                    // ItemFault means the tag was not found and is treated as missing; any other
                    // failure stops verification with CommunicationFault and leaves bVerified
                    // false.
                    if (objItemResponse == Pelsarix.Controller.Controller.ErrorResponse.ItemFault)
                    {
                        objTestVariable.eType = Pelsarix.Controller.Controller.Item.eItemTypes.invalid;
                    }
                    else
                    {
                        objController.CloseSession();
                        objController.Dispose();
                        return ResultTypes.CommunicationFault;
                    }
                }



                // A manifest entry of invalid type ends the whole check with
                // InvalidTypeInManifest, closing the session first.
                if (objTempTag.eType == Pelsarix.Controller.Controller.Item.eItemTypes.invalid)
                {
                    Messages.Add = "An invalid type tag exists in the" + eManifestSource.ToString() + " manifest. This is a severe error.";
                    objController.CloseSession();
                    objController.Dispose();
                    return ResultTypes.InvalidTypeInManifest;
                }
                else if (objTestVariable.eType == Pelsarix.Controller.Controller.Item.eItemTypes.invalid)
                {
                    // The tag name is reported only when the manifest did not come from an
                    // encrypted file.
                    if( eManifestSource != ManifestSource.fileObfuscated )
                        Messages.Add = "Tag " + StripTagPrefix(objTempTag.sTag) + " Type " + objTempTag.eType + " Doesn't Exist on Controller";

                    // A missing tag is counted as a change, and its entry is left as it is.
                    bChangesFound = true;
                    continue;
                }
                else if (objTestVariable.eType != objTempTag.eType)
                {
                    Messages.Add = "Manifest tag changed on the controller strategy.";
                    bChangesFound = true;
                    // Marking the type invalid makes WriteManifestDataToController and the file
                    // writers skip this entry.
                    objTempTag.eType = Pelsarix.Controller.Controller.Item.eItemTypes.invalid;
                    continue; // the tag is left out of writes, the others are still checked
                }
                else
                {
                    // A simple manifest takes the controller's shape; for example an
                    // integer32table of length 5 gets i32ary of five zeros, and every other array
                    // is resized to 5 too.
                    if (eManifestSource == ManifestSource.fileSimple)
                    {
                        objTempTag.bIsTable = objTestVariable.bIsTable;
                        objTempTag.i32TableLength = objTestVariable.i32TableLength;
                        objTempTag.i32StringWidth = objTestVariable.i32StringWidth;

                        // a simple manifest holds no values until they are read: the data takes the controller's lengths, padded with zeros and empty strings
                        Array.Resize(ref objTempTag.objData.i32ary, objTempTag.i32TableLength);
                        Array.Resize(ref objTempTag.objData.i64ary, objTempTag.i32TableLength);
                        Array.Resize(ref objTempTag.objData.f32ary, objTempTag.i32TableLength);
                        // At least one row, so a scalar string (length 0) still has
                        // byary2dString[0]; the next line turns null rows into empty arrays.
                        Array.Resize(ref objTempTag.objData.byary2dString, Math.Max(objTempTag.i32TableLength, 1));
                        objTempTag.objData.byary2dString = Array.ConvertAll(objTempTag.objData.byary2dString, byary => byary ?? new byte[0]);
                    }
                    else if ((objTestVariable.bIsTable == true) && (objTestVariable.i32TableLength != objTempTag.i32TableLength))
                    {
                        if (eManifestSource != ManifestSource.fileObfuscated)
                        {
                            // A longer controller table only adds a message; a shorter one trims
                            // the manifest, for example from 10 to 8, so later writes send
                            // elements 0 to 7. For an encrypted source neither happens, and only
                            // the change flag is set.
                            if (objTestVariable.i32TableLength > objTempTag.i32TableLength)
                                Messages.Add = "Tag " + StripTagPrefix(objTempTag.sTag) + " type " + objTempTag.eType + " controller table is longer than the manifest.";
                            else
                            {
                                Messages.Add = "Tag " + StripTagPrefix(objTempTag.sTag) + " type " + objTempTag.eType + " controller table is shorter than the manifest.";
                                objTempTag.i32TableLength = objTestVariable.i32TableLength; // trunc the table length to the controller's
                            }
                        }
                        bChangesFound = true;
                    }
                    else if (objTestVariable.eType == Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary ||
                             objTestVariable.eType == Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary)
                    {
                        // String widths are compared only when the table lengths matched, because
                        // this is the last branch of the else-if chain.
                        if (objTestVariable.i32StringWidth != objTempTag.i32StringWidth)
                        {
                            if (eManifestSource != ManifestSource.fileObfuscated)
                            {
                                // A narrower controller width trims the manifest width; a wider
                                // one only adds a message.
                                if (objTestVariable.i32StringWidth < objTempTag.i32StringWidth)
                                {
                                    Messages.Add = "Tag " + StripTagPrefix(objTempTag.sTag) + " type " + objTempTag.eType + " controller string width is narrower than the manifest.";
                                    objTempTag.i32StringWidth = objTestVariable.i32StringWidth;
                                }
                                else
                                    Messages.Add = "Tag " + StripTagPrefix(objTempTag.sTag) + " Type " + objTempTag.eType + " controller string width is wider than the manifest.";
                            }
                            bChangesFound = true;
                            
                        }
                    }
                }
            }

            // The manifest counts as verified even when changes were found; the differences are
            // reported only through Messages.
            bVerified = true;


            if( bChangesFound == true )
                Messages.Add = "There were tag changes in the target controller.";


            if (objController != null)
            {
                objController.CloseSession();
                objController.Dispose();
            }

            // Returns Success whether or not differences were reported.
            return ResultTypes.Success;
        }

        
        /// <summary>
        /// Fills the verified manifest's values from the controller in one group read; the entries'
        /// names, types and lengths are used as they stand.
        /// </summary>
        public ResultTypes ReadManifestDataFromController(string sIpAddress, int i32Port, int i32TimeoutMs)
        {
            Messages.Clear();

            // There is no manifest to fill.
            if (eManifestSource == ManifestSource.none)
            {
                Messages.Add = "The manifest of tags has not been read from a controller or from a file.";        
                return ResultTypes.ManifestNotRead;
            }

            // Reading values into an unverified manifest is refused.
            if (bVerified == false )
            {
                Messages.Add = "The manifest of tags has not been verified.";        
                return ResultTypes.ManifestNotVerified;
            }

            Pelsarix.Controller.Controller.ErrorResponse tControllerResult = Pelsarix.Controller.Controller.ErrorResponse.Success;

            Pelsarix.Controller.Controller objController = new Pelsarix.Controller.Controller();

            tControllerResult = objController.OpenSession(sIpAddress, i32Port, i32TimeoutMs);

            // Returns the mapped code of the connection failure rather than a fixed one.
            if (ConvertControllerResultType(tControllerResult) != ResultTypes.Success)
            {
                Messages.Add = "Connecting to controller failed";
                objController.CloseSession();
                objController.Dispose();
                return ConvertControllerResultType(tControllerResult);
            }
            objController.eFastDataAccessIndex = Pelsarix.Controller.Controller.FastDataAccessEnumerations.Version1;


            // One item per manifest entry, at the same position as its key.
            Pelsarix.Controller.Controller.Item[] aryItems = Pelsarix.Controller.Controller.NewItemList(objManifest.dictManifest.Count);

            for( int i32ManifestIndex = 0; i32ManifestIndex < objManifest.dictManifest.Count; i32ManifestIndex++ )
            {
                Manifest.TagDetails objTagItem = objManifest.dictManifest[i32ManifestIndex];

                // Scalars are requested by name and type; tables by name, type, start 0 and their
                // full length.
                if (objTagItem.bIsTable == false)
                {
                    // The name is sent without its prefix, so scanned "^Speed" is requested as
                    // "Speed".
                    aryItems[i32ManifestIndex].SetRead(StripTagPrefix(objTagItem.sTag), objTagItem.eType);
                }
                else
                {
                    aryItems[i32ManifestIndex].SetRead(StripTagPrefix(objTagItem.sTag), objTagItem.eType, 0, objTagItem.i32TableLength);
                }
            }

            // read everything in one group request

            ResultTypes tResultType = RetrieveABlockOfTagData(objController, aryItems, 0, aryItems.Length );

            // Any failure of the group read ends the method after closing the session.
            if (tResultType != ResultTypes.Success)
            {
                Messages.Add = "Reading items failed with error " + tControllerResult;
                objController.CloseSession();
                objController.Dispose();
                return tResultType;
            }

            objController.CloseSession();
            objController.Dispose();
            return ResultTypes.Success;
        }

        /// <summary>
        /// Writes every usable entry's value to the controller, carrying on past failures and
        /// returning the code of the last failure.
        /// </summary>
        public ResultTypes WriteManifestDataToController(string sIpAddress, int i32Port, int i32TimeoutMs)
        {
            bool bChangesFound = true;
            ResultTypes tResult = ResultTypes.Success;
            Pelsarix.Controller.Controller.ErrorResponse tControllerResult = Pelsarix.Controller.Controller.ErrorResponse.Success;

            Messages.Clear();

            // Every source except none may be written.
            switch (eManifestSource)
            {
                default:
                    Messages.Add = "Manifest source is from " + eManifestSource.ToString() + " is not valid.";
                    return ResultTypes.InvalidManifestOption;

                case ManifestSource.controller:
                case ManifestSource.fileXml:
                case ManifestSource.fileObfuscated:
                case ManifestSource.fileSimple:
                    break;
            }

            // Writing requires a verified manifest.
            if (!Verified)
            {
                Messages.Add = "The manifest has not been verified.";
                return ResultTypes.ManifestNotVerified;
            }

            Pelsarix.Controller.Controller objController = new Pelsarix.Controller.Controller();

            tControllerResult = objController.OpenSession(sIpAddress, i32Port, i32TimeoutMs);


            // A failed connection returns CommunicationFault after the session is closed.
            if (ConvertControllerResultType(tControllerResult) != ResultTypes.Success)
            {
                Messages.Add = "Failed To Connect To Controller";
                objController.CloseSession();
                objController.Dispose();
                return ResultTypes.CommunicationFault;
            }

            objController.eFastDataAccessIndex = Pelsarix.Controller.Controller.FastDataAccessEnumerations.Version1;

            // Reused as an error flag for the loop below.
            bChangesFound = false;
            // Entries are written one call at a time, in key order.
            for ( int i32ManifestIndex = 0; i32ManifestIndex < objManifest.dictManifest.Count; i32ManifestIndex++ )
            {
                Manifest.TagDetails objTempTag = objManifest.dictManifest[i32ManifestIndex];

                switch (objTempTag.eType)
                {
                    // Entries marked invalid by VerifyManifest are skipped without a controller
                    // call.
                    case Pelsarix.Controller.Controller.Item.eItemTypes.invalid:
                        continue;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer32:
                        tControllerResult = objController.Write32BitIntegerVariable( StripTagPrefix(objTempTag.sTag), false, objTempTag.objData.i32);
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer64:
                        tControllerResult = objController.Write64BitIntegerVariable(StripTagPrefix(objTempTag.sTag), false, objTempTag.objData.i64);
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.float32:
                        tControllerResult = objController.Write32BitFloatVariable( StripTagPrefix(objTempTag.sTag), false, objTempTag.objData.f32);
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary:
                        // A scalar string sends its bytes from row 0.
                        tControllerResult = objController.WriteStringVariableBinary( StripTagPrefix(objTempTag.sTag), false, objTempTag.objData.byary2dString[0]);
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer32table:
                        // Tables send elements 0 up to the stored length, so the arrays must hold
                        // at least that many values.
                        tControllerResult = objController.Write32BitIntegerTable( StripTagPrefix(objTempTag.sTag), false, objTempTag.objData.i32ary, 0, objTempTag.i32TableLength);
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.integer64table:
                        tControllerResult = objController.Write64BitIntegerTable( StripTagPrefix(objTempTag.sTag), false, objTempTag.objData.i64ary, 0, objTempTag.i32TableLength);
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.float32table:
                        tControllerResult = objController.Write32BitFloatTable( StripTagPrefix(objTempTag.sTag), false, objTempTag.objData.f32ary, 0, objTempTag.i32TableLength);
                        break;

                    case Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary:

                        // Sends rows 0 up to the stored length of the string table.
                        tControllerResult = objController.WriteStringTableBinary( StripTagPrefix(objTempTag.sTag), false, objTempTag.objData.byary2dString, 0, objTempTag.i32TableLength);
                        break;

                    default:
                        break;

                }

                // Writing continues after a failure; only the code of the last failure is
                // returned, for example ItemFault on one entry then CommunicationFault on a later
                // one returns CommunicationFault.
                if (ConvertControllerResultType(tControllerResult) != ResultTypes.Success)
                {
                    bChangesFound |= true;
                    tResult = ConvertControllerResultType(tControllerResult);
                }
            }

            // A single summary line, without the names of the failed tags.
            if (bChangesFound == true)
                Messages.Add = "There were errors writing data to the controller.";

            objController.CloseSession();
            objController.Dispose();

            return tResult;
        }

        /// <summary>
        /// Runs one group read and then copies each successful item's data into the manifest entry
        /// at the same position. ReadManifestDataFromController passes start 0 and the full length,
        /// so item positions and manifest keys line up.
        /// </summary>
        internal ResultTypes RetrieveABlockOfTagData( Pelsarix.Controller.Controller objController, Pelsarix.Controller.Controller.Item[] aryItems, int i32StartIndex, int i32ItemLength)
        {
            Pelsarix.Controller.Controller.ErrorResponse tResult = objController.ReadGroupItems(aryItems, i32StartIndex, i32ItemLength);

            // Any failure of the group request becomes CommunicationFault, whatever its kind, and
            // no values are copied.
            if (ConvertControllerResultType(tResult) != ResultTypes.Success)
            {
                return ResultTypes.CommunicationFault;
            }

            for (int i32ArrayIndex = 0; i32ArrayIndex < i32ItemLength; i32ArrayIndex++)
            {
                int i32ReadIndex = i32StartIndex + i32ArrayIndex;
                Manifest.TagDetails objTagItem = objManifest.dictManifest[i32ReadIndex];

                // Items that did not succeed leave the manifest's earlier value in place, and the
                // method still returns Success.
                if (aryItems[i32ArrayIndex].bSuccess == true)
                {
                    // Copies into the field that matches the item type; both string types fill
                    // byary2dString, a scalar string in row 0.
                    switch (aryItems[i32ReadIndex].eType)
                    {
                        case Pelsarix.Controller.Controller.Item.eItemTypes.integer32:
                            aryItems[i32ReadIndex].GetData(out objTagItem.objData.i32);
                            break;

                        case Pelsarix.Controller.Controller.Item.eItemTypes.integer64:
                            aryItems[i32ReadIndex].GetData(out objTagItem.objData.i64);
                            break;

                        case Pelsarix.Controller.Controller.Item.eItemTypes.float32:
                            aryItems[i32ReadIndex].GetData(out objTagItem.objData.f32);
                            break;

                        case Pelsarix.Controller.Controller.Item.eItemTypes.integer32table:
                            aryItems[i32ReadIndex].GetData(out objTagItem.objData.i32ary);
                            break;

                        case Pelsarix.Controller.Controller.Item.eItemTypes.integer64table:
                            aryItems[i32ReadIndex].GetData(out objTagItem.objData.i64ary);
                            break;

                        case Pelsarix.Controller.Controller.Item.eItemTypes.float32table:
                            aryItems[i32ReadIndex].GetData(out objTagItem.objData.f32ary);
                            break;

                        case Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary:
                            aryItems[i32ReadIndex].GetDataBinaryString(out objTagItem.objData.byary2dString);
                            break;

                        case Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary:
                            aryItems[i32ReadIndex].GetDataBinaryString(out objTagItem.objData.byary2dString);
                            break;
                    }
                }
            }

            return ResultTypes.Success;
        }



        /// <summary>
        /// True only when every byte lies in 0x20 to 0x7E, so an empty array counts as printable;
        /// for example "Hi" passes and "H" followed by a tab fails.
        /// </summary>
        internal bool IsByteArrayPrintable(byte[] byary)
        {
            for( int i32Index = 0; i32Index < byary.Length; i32Index++ )
            {
                // look for any control characters
                if ((byary[i32Index] <= 0x1f) || (byary[i32Index] >= 0x7f))
                {   
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Same range test as IsByteArrayPrintable, but also rejects '"' (34) because the script
        /// export wraps values in double quotes; the init-file export uses it too.
        /// </summary>
        internal bool IsByteArrayPrintableJalvinixScript( byte[] byary )
        {
            for (int i32Index = 0; i32Index < byary.Length; i32Index++)
            {
                byte cTestChar = byary[i32Index];
                // look for any control characters and '"'
                if ((cTestChar <= 0x1f) || (cTestChar >= 0x7f) || ( cTestChar == 34 ))
                {   
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Decodes pairs of hex digits, for example "410A" gives {0x41, 0x0A} and "" gives an empty
        /// array with true. An odd length returns false at once with a zero-filled array, and a
        /// pair that is not hex, such as "4G", returns false.
        /// </summary>
        internal bool ConvertBinHexStringToByteArray(string s, out byte[] byary)
        {
            int i32NumberOfBytes = s.Length / 2;
            byary = new byte[i32NumberOfBytes];
            if (s.Length % 2 != 0)
            {
                return false;
            }

            for (int i = 0; i < i32NumberOfBytes; i++)
            {
                string sByteValue = s.Substring(i * 2, 2);

                try
                {
                    // Base 16 accepts both upper-case and lower-case digits.
                    byary[i] = Convert.ToByte(sByteValue, 16);
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }




        /// <summary>
        /// Exact, case-sensitive comparison against saryMagicTags; the leading '*' or '^' is a
        /// literal character, not a wildcard.
        /// </summary>
        internal bool IsTagHidden(string sTagToTest)
        {
            for (int i32HiddenTagIndex = 0; i32HiddenTagIndex < saryMagicTags.Length; i32HiddenTagIndex++)
            {
                if (sTagToTest == saryMagicTags[i32HiddenTagIndex])
                    return true;
            }
            return false;
        }

        // the controller reports tag names with a type prefix such as '^' or '*', this removes the first matching prefix
        internal string StripTagPrefix(string sTag)
        {
            // Tried in list order; the first prefix that matches is removed and the rest of the
            // name is kept, so "^*X" becomes "*X". A bare name that happens to start with one of
            // the prefixes also loses it, for example "~Temp" becomes "Temp".
            for( int i32StripCharIndex = 0; i32StripCharIndex < saryTagPrefixesToStrip.Length; i32StripCharIndex++ )
            {
                if (sTag.StartsWith(saryTagPrefixesToStrip[i32StripCharIndex]))
                    return sTag.Substring(saryTagPrefixesToStrip[i32StripCharIndex].Length);
            }

            return sTag;
        }

        // inverts the StripTagPrefix method
        internal string AppendTagPrefix(string sTag, Pelsarix.Controller.Controller.Item.eItemTypes eItemType)
        {
            // Chooses the prefix from the type: '^' for scalar numbers, '*' for strings, '}' for
            // numeric tables and '{' for string tables. For example ("Gain", float32) gives
            // "^Gain", and StripTagPrefix turns that back into "Gain".
            switch (eItemType)
            {
                case Pelsarix.Controller.Controller.Item.eItemTypes.integer32:
                case Pelsarix.Controller.Controller.Item.eItemTypes.integer64:
                case Pelsarix.Controller.Controller.Item.eItemTypes.float32:
                    return "^" + sTag;

                case Pelsarix.Controller.Controller.Item.eItemTypes.stringvariable:
                case Pelsarix.Controller.Controller.Item.eItemTypes.stringvariablebinary:
                    return "*" + sTag;

                case Pelsarix.Controller.Controller.Item.eItemTypes.integer32table:
                case Pelsarix.Controller.Controller.Item.eItemTypes.integer64table:
                case Pelsarix.Controller.Controller.Item.eItemTypes.float32table:
                    return "}" + sTag;

                case Pelsarix.Controller.Controller.Item.eItemTypes.stringtable:
                case Pelsarix.Controller.Controller.Item.eItemTypes.stringtablebinary:
                    return "{" + sTag;

                default:
                    // Types without a prefix, including invalid, return the name unchanged.
                    return sTag;
            }
        }

        /// <summary>
        /// Exposes the override flag read by UploadTagExists.
        /// </summary>
        internal bool TagUploadLock
        {
            get { return  bOverrideTagUploadLock; }
            set { bOverrideTagUploadLock = value; }
        }

        // tests whether the tag allowing uploads exists on the controller, unless the lock is overridden

        internal ResultTypes UploadTagExists( Pelsarix.Controller.Controller objController, out bool bExists)
        {
            // Starts as not allowed, so every exit path returns a defined value.
            bExists = false;
            // With the override set, the controller is not asked at all.
            if (this.TagUploadLock)
            {
                bExists = true;
                return ResultTypes.Success;
            }

            // Looks up the permission tag, saryMagicTags[0]; a false return from Exists means the
            // request failed, not that the tag is missing.
            if (objController.Exists(saryMagicTags[0], out bExists))
            {
                // The tag is absent, so uploads are blocked.
                if(bExists == false)
                    return ResultTypes.TagUploadBlocked;

                return ResultTypes.Success;
            }
            else
            {
                bExists = false;
                return ResultTypes.CommunicationFault;
            }
        }
    }
}
