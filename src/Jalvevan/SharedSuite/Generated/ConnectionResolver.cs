/*
 * Wraps a native connection resolver that the public constructor builds from a resolver cache,
 * suite and stage settings, a socket factory and a connection strategy, and which this object then
 * owns. Callers give it servers through either setServers overload, then ask it for the current IP
 * address or to open a TCP or UDP connection. Each of those answers comes back as a result wrapper
 * that owns its own native object. Every call goes through the handle in swigCPtr, so none may be
 * made after Dispose has zeroed it.
 */
namespace Jalvevan.SharedSuite.Generated {
using System;
using System.Runtime.InteropServices;

public class ConnectionResolver : IDisposable {
  /// <summary>
  /// Native pointer held in a HandleRef, so this wrapper stays reachable until a native call that
  /// uses it has returned.
  /// </summary>
  protected HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object on disposal, false when it only borrows
  /// the pointer.
  /// </summary>
  protected bool swigCMemOwn;

  internal ConnectionResolver(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ConnectionResolver obj) {
    // A null wrapper becomes a zero handle, which reaches the native side as a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ConnectionResolver() {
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
          // The flag is cleared before the delete, so a later Dispose or the finalizer cannot
          // delete the same object twice.
          swigCMemOwn = false;
          libooklasuitePINVOKE.delete_ConnectionResolver(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ConnectionResolver(SWIGTYPE_p_boost__shared_ptrT_Ralretix__ResolverCache_t resolverCache, SuiteConfig suiteConfig, StageConfig stageConfig, ISocketFactory socketFactory, SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStrategy_t connectionStrategy) : this(libooklasuitePINVOKE.new_ConnectionResolver(SWIGTYPE_p_boost__shared_ptrT_Ralretix__ResolverCache_t.getCPtr(resolverCache), SuiteConfig.getCPtr(suiteConfig), StageConfig.getCPtr(stageConfig), ISocketFactory.getCPtr(socketFactory), SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStrategy_t.getCPtr(connectionStrategy)), true) {
    // Errors raised in native code are stored as pending and rethrown here, after the call has
    // returned.
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
  }

  public void setServers(Server server) {
    libooklasuitePINVOKE.ConnectionResolver_setServers__SWIG_0(swigCPtr, Server.getCPtr(server));
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
  }

  public void setServers(VectorServerConfig servers) {
    libooklasuitePINVOKE.ConnectionResolver_setServers__SWIG_1(swigCPtr, VectorServerConfig.getCPtr(servers));
    if (libooklasuitePINVOKE.SWIGPendingException.Pending) throw libooklasuitePINVOKE.SWIGPendingException.Retrieve();
  }

  public SWIGTYPE_p_Ralretix__OpResultT_std__string_t currentIpAddress() {
    // Unlike the setters, these calls do not check for a pending native exception; the returned
    // wrapper owns its native result and deletes it on disposal.
    return new SWIGTYPE_p_Ralretix__OpResultT_std__string_t(libooklasuitePINVOKE.ConnectionResolver_currentIpAddress(swigCPtr), true);
  }

  public SWIGTYPE_p_Ralretix__OpResultT_Ralretix__ServerConnection_t openTcpConnection() {
    return new SWIGTYPE_p_Ralretix__OpResultT_Ralretix__ServerConnection_t(libooklasuitePINVOKE.ConnectionResolver_openTcpConnection(swigCPtr), true);
  }

  public SWIGTYPE_p_Ralretix__OpResultT_Ralretix__ServerConnection_t openUdpConnection() {
    return new SWIGTYPE_p_Ralretix__OpResultT_Ralretix__ServerConnection_t(libooklasuitePINVOKE.ConnectionResolver_openUdpConnection(swigCPtr), true);
  }

}

}
