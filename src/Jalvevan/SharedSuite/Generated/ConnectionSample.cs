/*
 * Wraps one native sample holding an elapsed value and a byte count. Both properties read and
 * write the native fields directly, and disposal deletes the native object only when this wrapper
 * owns it.
 */
namespace Jalvevan.SharedSuite.Generated {
using System;
using System.Runtime.InteropServices;

public class ConnectionSample : IDisposable {
  protected HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ConnectionSample(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ConnectionSample obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ConnectionSample() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          libooklasuitePINVOKE.delete_ConnectionSample(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each get or set crosses into native code, so read the value once into a local when it is
  /// needed repeatedly.
  /// </summary>
  public long elapsed {
    set {
      libooklasuitePINVOKE.ConnectionSample_elapsed_set(swigCPtr, value);
    } 
    get {
      return libooklasuitePINVOKE.ConnectionSample_elapsed_get(swigCPtr);
    } 
  }

  public long bytes {
    set {
      libooklasuitePINVOKE.ConnectionSample_bytes_set(swigCPtr, value);
    } 
    get {
      return libooklasuitePINVOKE.ConnectionSample_bytes_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Builds an owned native sample from the two longs; this constructor does not check for a
  /// pending native exception.
  /// </summary>
  public ConnectionSample(long time, long data) : this(libooklasuitePINVOKE.new_ConnectionSample(time, data), true) {
  }

}

}
