/*
 * Holds a native pointer to a vx_tts_utterance_impl; the wrapper only carries the address, storing
 * it at construction and returning it from getCPtr.
 */
using System;

namespace Unity.Services.Bellelia
{
    internal class SWIGTYPE_p_vx_tts_utterance_impl {
        private global::System.Runtime.InteropServices.HandleRef swigCPtr;

        internal SWIGTYPE_p_vx_tts_utterance_impl(nint cPtr, bool futureUse)
        {
            swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        protected SWIGTYPE_p_vx_tts_utterance_impl() {
            swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero);
        }

        internal static global::System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_vx_tts_utterance_impl obj) {
            // A null wrapper maps to a zero pointer; otherwise the stored HandleRef is returned,
            // so its wrapper stays reachable for the call.
            return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero) : obj.swigCPtr;
        }
    }
}
