using System;

namespace Pelsarix.Controller
{
    public partial class Controller : IDisposable
    {
        internal partial class PacPid
        {
            //------------------------------------------------------------------
            // Neither C# nor .NET has anonymous structures (those are only in
            // C++), so fake it with a chain of inner classes that compose a 
            // type hierarchy -- in other words, they are each not only an 
            // independent named struct but they are also an element of the 
            // parent struct.
            //------------------------------------------------------------------
            internal class BasePid
            {
                //--------------------------------------
                // Base PID data
                //--------------------------------------
                internal float              f32Pid_Input;
                internal float              f32Pid_Setpoint;
                internal float              f32Pid_Feed_Forward;
                internal float              f32Pid_Output;
                internal float              f32Pid_P;
                internal float              f32Pid_I;
                internal float              f32Pid_D;
                internal float              f32Pid_Feed_Forward_Gain;
                internal float              f32Pid_Max_Out_Change;
                internal float              f32Pid_Min_Out_Change;
                internal float              f32Pid_Lo_Input;
                internal float              f32Pid_Hi_Input;
                internal float              f32Pid_Lo_Output;
                internal float              f32Pid_Hi_Output;
                internal float              f32Pid_Scantime;
                internal float              f32Pid_Lo_Out_Forced;
                internal float              f32Pid_Hi_Out_Forced;
                /// <summary>
                /// The automatic or manual mode is held as a 32-bit word, not as a bool.
                /// </summary>
                internal UInt32             u32Pid_Automan;
                internal UInt32             u32Pid_Cfg_Flags;
                internal UInt32             u32Pid_Cfg_Flags_On;
                internal UInt32             u32Pid_Cfg_Flags_Off;
                internal float              f32Pid_Input_Now;
                internal float              f32Pid_Setpt_Now;
                internal UInt32             u32Pid_Reserved_1;
                internal UInt32             u32Pid_Reserved_2;
                internal UInt32             u32Pid_Reserved_3;
                internal UInt32             u32Pid_Reserved_4;
                internal UInt32             u32Pid_Reserved_5;
                internal float              f32Pid_Err;
                internal float              f32Pid_P_Contrib;
                internal float              f32Pid_I_Contrib;
                internal float              f32Pid_D_Contrib;
                internal float              f32Pid_CalcD;
                internal float              f32Pid_Span;
                internal float              f32Pid_Err1;
                internal float              f32Pid_Pv_In1;
                internal float              f32Pid_Pv_In2;
                internal float              f32Pid_Pv_Output1;
                internal UInt32             u32Scan_Counter;
                internal UInt32             u32Pid_Status_Flags;
                internal UInt32             u32Pid_Status_Flags_On;
                internal UInt32             u32Pid_Status_Flags_Off;
                internal UInt32             u32Pid_Reserved_A;
                internal UInt32             u32Pid_Reserved_B;
                internal UInt32             u32Pid_Reserved_C;
                internal UInt32             u32Pid_Reserved_D;
                internal UInt32             u32Pid_Reserved_E;
                internal UInt32             u32Pid_Reserved_F;
            }
        }

        /// <summary>
        /// A growable byte buffer. i32DataLength bytes at the front are valid, and the array beyond
        /// that is spare capacity. Empty keeps the capacity and only resets the length.
        /// </summary>
        internal class ByteBucket
        {
            internal byte[]             byaryBucket;
            internal int                i32DataLength;

            /// <summary>
            /// An initial size of zero would never grow, because doubling zero stays at zero and
            /// the sizing loop would not end.
            /// </summary>
            internal ByteBucket(int i32InitialSize)
            {
                i32DataLength = 0;
                byaryBucket = new byte[i32InitialSize];
            }

            internal void Empty()
            {
                i32DataLength = 0;
            }

            internal void Fill(byte[] byarySource, int i32SourceStart, int i32Length)
            {
                // The check uses >=, so the buffer also grows when the new data would fill it
                // exactly.
                if (i32DataLength + i32Length >= byaryBucket.Length)
                {
                    int i32NewBucketSize;
                    byte[] byaryNewBucket;

                    // The capacity doubles until the data fits. Starting from 16 bytes with 40
                    // needed, it goes 16 to 32 to 64.
                    for (i32NewBucketSize = byaryBucket.Length; i32NewBucketSize < i32DataLength + i32Length; i32NewBucketSize += i32NewBucketSize)
                    {
                        //------------------------------------------------------
                        // Only multiply by 2 at a time, because this program 
                        // was written back when we could afford to use the 
                        // processor sparingly.  Now that processors run at 
                        // more than 1 GHz., and PCs run Windows rather than MS-
                        // DOS, there is no particular reason for this code and 
                        // the equivalent code in our other Communication Server 
                        // versions still works that way.
                        //------------------------------------------------------
                    }

                    byaryNewBucket = new byte[i32NewBucketSize];
                    // Only the valid prefix is copied into the new array.
                    Array.Copy(byaryBucket, 0, byaryNewBucket, 0, i32DataLength);
                    byaryBucket = byaryNewBucket;
                }

                Array.Copy(byarySource, i32SourceStart, byaryBucket, i32DataLength, i32Length);
                i32DataLength += i32Length;
            }

            /// <summary>
            /// Hands back a copy of the valid bytes, so later calls to Fill or Empty do not change
            /// the returned array.
            /// </summary>
            internal void Retrieve(out byte[] byary)
            {
                byary = new byte[i32DataLength];
                Array.Copy(byaryBucket, 0, byary, 0, i32DataLength);
            }
        }
    }
}
