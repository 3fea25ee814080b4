/*
 * Wraps a native server-selection strategy. Servers are supplied through the single-server or the
 * vector overload of setServers. nextServer, called with no argument or with a server, then gives
 * the next choice as an owned result wrapper. There is no public constructor, so instances only
 * come from native pointers through the internal constructor.
 */
namespace Jalvevan.SharedSuite.Generated {
using System;
using System.Runtime.InteropServices;

public class ConnectionStrategy : IDisposable {
  protected HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ConnectionStrategy(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ConnectionStrategy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ConnectionStrategy() {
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
          libooklasuitePINVOKE.delete_ConnectionStrategy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public void setServers(Server server) {
    libooklasuitePINVOKE.ConnectionStrategy_setServers__SWIG_0(swigCPtr, Server.getCPtr(server));
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
  }

  public void setServers(VectorServerConfig servers) {
    libooklasuitePINVOKE.ConnectionStrategy_setServers__SWIG_1(swigCPtr, VectorServerConfig.getCPtr(servers));
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// This overload does not check for a pending native exception, but the overload that takes a
  /// server does.
  /// </summary>
  public virtual SWIGTYPE_p_Ralretix__OpResultT_Ralretix__Config__Server_const_t nextServer() {
    return new SWIGTYPE_p_Ralretix__OpResultT_Ralretix__Config__Server_const_t(libooklasuitePINVOKE.ConnectionStrategy_nextServer__SWIG_0(swigCPtr), true);
  }

  public virtual SWIGTYPE_p_Ralretix__OpResultT_Ralretix__Config__Server_const_t nextServer(Server server) {
    // The result is wrapped before the check, so if the check throws, the owning wrapper is left
    // for its finalizer to delete.
    SWIGTYPE_p_Ralretix__OpResultT_Ralretix__Config__Server_const_t ret = new SWIGTYPE_p_Ralretix__OpResultT_Ralretix__Config__Server_const_t(libooklasuitePINVOKE.ConnectionStrategy_nextServer__SWIG_1(swigCPtr, Server.getCPtr(server)), true);
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
