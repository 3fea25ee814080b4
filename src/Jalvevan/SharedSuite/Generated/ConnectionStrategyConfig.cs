/*
 * Wraps a native connection-strategy setting whose one property, type, picks the kind of strategy,
 * and adds static helpers that turn a Scope into a string and back. Enums cross into native code
 * as plain ints, so the order of the Type and Scope members has to match the native enums. Its
 * ownership flag is named swigCMemOwnBase but follows the same delete-once rule as the other
 * wrappers.
 */
namespace Jalvevan.SharedSuite.Generated {
using System;
using System.Runtime.InteropServices;

public class ConnectionStrategyConfig : IDisposable {
  protected HandleRef swigCPtr;
  protected bool swigCMemOwnBase;

  internal ConnectionStrategyConfig(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ConnectionStrategyConfig obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ConnectionStrategyConfig() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          libooklasuitePINVOKE.delete_ConnectionStrategyConfig(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public Type type {
    set {
      // The enum is cast to its ordinal, for example TypeRoundRobin goes over as 2 and
      // TypeSameServer as 3.
      libooklasuitePINVOKE.ConnectionStrategyConfig_type_set(swigCPtr, (int)value);
      if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      // An int with no matching member still casts without error, so the result can lie outside
      // the four declared members.
      Type ret = (Type)libooklasuitePINVOKE.ConnectionStrategyConfig_type_get(swigCPtr);
      if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public ConnectionStrategyConfig(Type type) : this(libooklasuitePINVOKE.new_ConnectionStrategyConfig((int)type), true) {
  }

  public static string scopeToStr(Scope scope) {
    // The Scope is passed as its ordinal, for example ScopeScaled as 1, and the returned string
    // comes from native code.
    return libooklasuitePINVOKE.ConnectionStrategyConfig_scopeToStr((int)scope);
  }

  public static SWIGTYPE_p_boost__optionalT_Ralretix__Config__ConnectionStrategy__Scope_t scopeFromStr(string str) {
    // The result wraps a native optional scope that must be tested for a value before use, and the
    // wrapper owns it.
    SWIGTYPE_p_boost__optionalT_Ralretix__Config__ConnectionStrategy__Scope_t ret = new SWIGTYPE_p_boost__optionalT_Ralretix__Config__ConnectionStrategy__Scope_t(libooklasuitePINVOKE.ConnectionStrategyConfig_scopeFromStr(str), true);
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Member order fixes the ints 0 to 3 sent to native code, so inserting or reordering members
  /// changes what native code receives.
  /// </summary>
  public enum Type {
    TypeLookup,
    TypeSingleServer,
    TypeRoundRobin,
    TypeSameServer
  }

  public enum Scope {
    ScopeInitial,
    ScopeScaled,
    ScopeReconnect
  }

}

}
