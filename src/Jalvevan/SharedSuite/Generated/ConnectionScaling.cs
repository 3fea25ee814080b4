/*
 * Wraps native connection-scaling settings made of an enabled flag, a factor and a connection cap.
 * They can be built from an optional property tree, from native defaults or from explicit values,
 * and afterwards each property reads or writes the native field directly. Only the tree-based
 * constructor checks for a pending native exception, so errors raised while reading the tree
 * surface there as managed exceptions.
 */
namespace Jalvevan.SharedSuite.Generated {
using System;
using System.Runtime.InteropServices;

public class ConnectionScaling : IDisposable {
  protected HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ConnectionScaling(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ConnectionScaling obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ConnectionScaling() {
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
          libooklasuitePINVOKE.delete_ConnectionScaling(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// The optional tree is passed by handle, so a null wrapper reaches native code as a null
  /// pointer.
  /// </summary>
  public ConnectionScaling(SWIGTYPE_p_boost__optionalT_boost__property_tree__ptree_R_t tree) : this(libooklasuitePINVOKE.new_ConnectionScaling__SWIG_0(SWIGTYPE_p_boost__optionalT_boost__property_tree__ptree_R_t.getCPtr(tree)), true) {
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The default values are chosen by native code and are not visible from this side.
  /// </summary>
  public ConnectionScaling() : this(libooklasuitePINVOKE.new_ConnectionScaling__SWIG_1(), true) {
  }

  /// <summary>
  /// maxConnections is a byte, so the cap can only be 0 to 255; a larger int needs an explicit cast
  /// that truncates, for example (byte)300 becomes 44.
  /// </summary>
  public ConnectionScaling(bool enabled, long scalingFactor, byte maxConnections) : this(libooklasuitePINVOKE.new_ConnectionScaling__SWIG_2(enabled, scalingFactor, maxConnections), true) {
  }

  public bool enabled {
    set {
      libooklasuitePINVOKE.ConnectionScaling_enabled_set(swigCPtr, value);
    } 
    get {
      return libooklasuitePINVOKE.ConnectionScaling_enabled_get(swigCPtr);
    } 
  }

  public long factor {
    set {
      libooklasuitePINVOKE.ConnectionScaling_factor_set(swigCPtr, value);
    } 
    get {
      return libooklasuitePINVOKE.ConnectionScaling_factor_get(swigCPtr);
    } 
  }

  /// <summary>
  /// The same 0 to 255 range applies when the cap is set later through this property.
  /// </summary>
  public byte maxConnections {
    set {
      libooklasuitePINVOKE.ConnectionScaling_maxConnections_set(swigCPtr, value);
    } 
    get {
      return libooklasuitePINVOKE.ConnectionScaling_maxConnections_get(swigCPtr);
    } 
  }

}

}
