/*
 * Holds a native time_t pointer without reading or freeing what it points at; getCPtr turns the
 * wrapper back into a HandleRef for native calls.
 */
using System;

namespace Unity.Services.Bellelia
{
    internal class SWIGTYPE_p_time_t {
        private global::System.Runtime.InteropServices.HandleRef swigCPtr;
        internal SWIGTYPE_p_time_t(nint cPtr, bool futureUse)
        {
            // HandleRef ties the pointer to this instance so it is not collected during a call.
            swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        protected SWIGTYPE_p_time_t() {
            swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero);
        }

        internal static global::System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_time_t obj) {
            return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero) : obj.swigCPtr;
        }
    }
}
