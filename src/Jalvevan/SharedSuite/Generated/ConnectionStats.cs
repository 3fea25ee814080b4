/*
 * Wraps a native statistics record for one connection, built from a sampling frequency and a
 * shared lock object. Callers stamp the opening and closing times, attach the server and add
 * samples. They then read the samples back or export the whole record as a property tree. The
 * samples view stays owned by this record, while the server and the tree come back as wrappers
 * that own their native objects.
 */
namespace Jalvevan.SharedSuite.Generated {
using System;
using System.Runtime.InteropServices;

public class ConnectionStats : IDisposable {
  protected HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ConnectionStats(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ConnectionStats obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ConnectionStats() {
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
          libooklasuitePINVOKE.delete_ConnectionStats(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ConnectionStats(long samplingFrequency, SWIGTYPE_p_boost__shared_ptrT_Ralretix__ILock_t ralretix_lock) : this(libooklasuitePINVOKE.new_ConnectionStats(samplingFrequency, SWIGTYPE_p_boost__shared_ptrT_Ralretix__ILock_t.getCPtr(ralretix_lock)), true) {
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Times are raw longs passed straight through; nothing here checks that the closing time comes
  /// after the opening time.
  /// </summary>
  public void setOpenedAt(long openedAt) {
    libooklasuitePINVOKE.ConnectionStats_setOpenedAt(swigCPtr, openedAt);
  }

  public long getOpenedAt() {
    return libooklasuitePINVOKE.ConnectionStats_getOpenedAt(swigCPtr);
  }

  public void setClosedAt(long closedAt) {
    libooklasuitePINVOKE.ConnectionStats_setClosedAt(swigCPtr, closedAt);
  }

  public long getClosedAt() {
    return libooklasuitePINVOKE.ConnectionStats_getClosedAt(swigCPtr);
  }

  public void setServer(Server server) {
    libooklasuitePINVOKE.ConnectionStats_setServer(swigCPtr, Server.getCPtr(server));
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
  }

  public Server getServer() {
    // The returned Server wrapper owns its native object and must be disposed separately from this
    // record.
    return new Server(libooklasuitePINVOKE.ConnectionStats_getServer(swigCPtr), true);
  }

  public void addSample(ConnectionSample sample, bool forceSample) {
    // A null sample becomes a null pointer, and any error that native code raises for it is
    // rethrown by the check below.
    libooklasuitePINVOKE.ConnectionStats_addSample(swigCPtr, ConnectionSample.getCPtr(sample), forceSample);
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
  }

  public SWIGTYPE_p_std__dequeT_Ralretix__ConnectionSample_t getSamples() {
    // Created without ownership: disposing the returned wrapper leaves the deque alone, and since
    // the deque is memory this wrapper does not manage, it must not be used once this record has
    // been disposed.
    return new SWIGTYPE_p_std__dequeT_Ralretix__ConnectionSample_t(libooklasuitePINVOKE.ConnectionStats_getSamples(swigCPtr), false);
  }

  public SWIGTYPE_p_boost__property_tree__ptree toJsonTree() {
    // The tree wrapper owns its native object and deletes it on disposal.
    return new SWIGTYPE_p_boost__property_tree__ptree(libooklasuitePINVOKE.ConnectionStats_toJsonTree(swigCPtr), true);
  }

}

}
