/*
 * Declares the enumerations shared across the partial Controller class: chart run states,
 * counted-receive modes, object categories, per-call error results and the fast data access
 * versions.
 */
using System;

namespace Pelsarix.Controller
{
    public partial class Controller : IDisposable
    {
        public enum eChartStatus
        {
            Stopped,
            Running,
            Suspended
        }

        internal enum eReceiveCountedMode
        {
            StripSize,
            StripErrorSize
        }

        internal enum ObjectCategories
        {
            Variables = 0, //^ prefix
            Tables = 1,    //} prefix
            Timers = 2     //^ prefix
        }

        public enum ErrorResponse
        {
            Success = 0,
            ArgumentFault,
            ItemFault,
            CommunicationFault
        }

        public enum FastDataAccessEnumerations
        {
            /// <summary>
            /// NotSet is read the same way as Version2 by the Item attribute getters.
            /// </summary>
            NotSet = -1,
            Version1 = 0,
            Version2 = 1
        }
    }
}
