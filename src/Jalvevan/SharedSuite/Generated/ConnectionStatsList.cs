/*
 * Wraps a native list of shared statistics records. Records are appended with push_back and tested
 * with empty, and the list is read back as a deque of pointers or as a property tree. getServer
 * and getServerCount give indexed access to the servers behind the records and, being virtual, can
 * be overridden in a subclass.
 */
namespace Jalvevan.SharedSuite.Generated {
using System;
using System.Runtime.InteropServices;

public class ConnectionStatsList : IDisposable {
  protected HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ConnectionStatsList(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ConnectionStatsList obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ConnectionStatsList() {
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
          libooklasuitePINVOKE.delete_ConnectionStatsList(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public bool empty() {
    return libooklasuitePINVOKE.ConnectionStatsList_empty(swigCPtr);
  }

  public void push_back(SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStats_t stats) {
    // The record is passed as a shared pointer handle, and any native error is rethrown by the
    // check that follows.
    libooklasuitePINVOKE.ConnectionStatsList_push_back(swigCPtr, SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStats_t.getCPtr(stats));
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
  }

  public DequeConnectionStatsPtr getStatsList() {
    // Returned with ownership, unlike ConnectionStats.getSamples, so disposing this wrapper
    // deletes the native deque it holds.
    return new DequeConnectionStatsPtr(libooklasuitePINVOKE.ConnectionStatsList_getStatsList(swigCPtr), true);
  }

  public SWIGTYPE_p_boost__property_tree__ptree toJsonTree() {
    return new SWIGTYPE_p_boost__property_tree__ptree(libooklasuitePINVOKE.ConnectionStatsList_toJsonTree(swigCPtr), true);
  }

  /// <summary>
  /// The index is not checked here, so keep it below getServerCount(), for example 0 to 2 when the
  /// count is 3. Each call returns a new owning Server wrapper that must be disposed.
  /// </summary>
  public virtual Server getServer(int index) {
    return new Server(libooklasuitePINVOKE.ConnectionStatsList_getServer(swigCPtr, index), true);
  }

  public virtual int getServerCount() {
    return libooklasuitePINVOKE.ConnectionStatsList_getServerCount(swigCPtr);
  }

  public ConnectionStatsList() : this(libooklasuitePINVOKE.new_ConnectionStatsList(), true) {
  }

}

}
