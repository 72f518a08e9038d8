/*
 * Keeps a native response object alive behind a managed handle and forwards reads and writes of
 * its base_ field to native functions. The ownership flag set at construction decides whether
 * disposal deletes the native object.
 */
using System;
using System.Runtime.InteropServices;

namespace Unity.Services.Bellelia {

internal class vx_resp_aux_set_vad_properties_t : IDisposable {
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal vx_resp_aux_set_vad_properties_t(IntPtr cPtr, bool cMemoryOwn) {
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(vx_resp_aux_set_vad_properties_t obj) {
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	~vx_resp_aux_set_vad_properties_t() {
		Dispose(false);
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing) {
		lock(this) {
			// A zero handle means the object was already released or was built around a zero
			// pointer, and the whole release is skipped.
			if (swigCPtr.Handle != IntPtr.Zero) {
				if (swigCMemOwn) {
					swigCMemOwn = false;
					BelleliaCoreInstancePINVOKE.delete_vx_resp_aux_set_vad_properties_t(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public vx_resp_base_t base_ {
		set {
			BelleliaCoreInstancePINVOKE.vx_resp_aux_set_vad_properties_t_base__set(swigCPtr, vx_resp_base_t.getCPtr(value));
		}
		get {
			IntPtr cPtr = BelleliaCoreInstancePINVOKE.vx_resp_aux_set_vad_properties_t_base__get(swigCPtr);
			return (cPtr == IntPtr.Zero) ? null : new vx_resp_base_t(cPtr, false);
		} 
	}

	/// <summary>
	/// The native allocation runs before the chained constructor, and the true argument makes this
	/// wrapper its owner.
	/// </summary>
	public vx_resp_aux_set_vad_properties_t() : this(BelleliaCoreInstancePINVOKE.new_vx_resp_aux_set_vad_properties_t(), true) {
	}

}

}
