// Stand-in for the native network test library: the opaque pointer types its SWIG wrappers name.
// An owning pointer frees its "native" object (a GCHandle) when the wrapper is finalized.
using System;
using System.Runtime.InteropServices;

namespace Jalvevan.SharedSuite.Generated
{
    public class SWIGTYPE_p_Ralretix__OpResultT_Ralretix__Config__Server_const_t
    {
        private readonly HandleRef swigCPtr;
        private readonly bool swigCMemOwn;

        /// <summary>
        /// In SWIG's own wrappers for opaque pointer types this second argument goes unused. Here
        /// it decides whether the finalizer frees the pointer.
        /// </summary>
        internal SWIGTYPE_p_Ralretix__OpResultT_Ralretix__Config__Server_const_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
            swigCMemOwn = cMemoryOwn;
        }

        /// <summary>
        /// SWIG's own wrappers for opaque pointer types have no finalizer and free nothing, so
        /// there the object pointed to is never released by its wrapper.
        /// </summary>
        ~SWIGTYPE_p_Ralretix__OpResultT_Ralretix__Config__Server_const_t()
        {
            if (swigCMemOwn)
            {
                libooklasuitePINVOKE.delete_pointer(swigCPtr.Handle);
            }
        }
    }

    public class SWIGTYPE_p_Ralretix__OpResultT_Ralretix__ServerConnection_t
    {
        private readonly HandleRef swigCPtr;
        private readonly bool swigCMemOwn;

        internal SWIGTYPE_p_Ralretix__OpResultT_Ralretix__ServerConnection_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
            swigCMemOwn = cMemoryOwn;
        }

        ~SWIGTYPE_p_Ralretix__OpResultT_Ralretix__ServerConnection_t()
        {
            if (swigCMemOwn)
            {
                libooklasuitePINVOKE.delete_pointer(swigCPtr.Handle);
            }
        }
    }

    public class SWIGTYPE_p_Ralretix__OpResultT_std__string_t
    {
        private readonly HandleRef swigCPtr;
        private readonly bool swigCMemOwn;

        internal SWIGTYPE_p_Ralretix__OpResultT_std__string_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
            swigCMemOwn = cMemoryOwn;
        }

        ~SWIGTYPE_p_Ralretix__OpResultT_std__string_t()
        {
            if (swigCMemOwn)
            {
                libooklasuitePINVOKE.delete_pointer(swigCPtr.Handle);
            }
        }
    }

    public class SWIGTYPE_p_boost__optionalT_Ralretix__Config__ConnectionStrategy__Scope_t
    {
        private readonly HandleRef swigCPtr;
        private readonly bool swigCMemOwn;

        internal SWIGTYPE_p_boost__optionalT_Ralretix__Config__ConnectionStrategy__Scope_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
            swigCMemOwn = cMemoryOwn;
        }

        ~SWIGTYPE_p_boost__optionalT_Ralretix__Config__ConnectionStrategy__Scope_t()
        {
            if (swigCMemOwn)
            {
                libooklasuitePINVOKE.delete_pointer(swigCPtr.Handle);
            }
        }
    }

    public class SWIGTYPE_p_boost__optionalT_boost__property_tree__ptree_R_t
    {
        private readonly HandleRef swigCPtr;

        /// <summary>
        /// This stub declares no constructor that takes a pointer, so any instance holds a zero
        /// handle and getCPtr gives IntPtr.Zero for it, just as for null. SWIG's opaque wrappers
        /// have an internal constructor that wraps a given pointer.
        /// </summary>
        internal static HandleRef getCPtr(SWIGTYPE_p_boost__optionalT_boost__property_tree__ptree_R_t obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
    }

    public class SWIGTYPE_p_boost__property_tree__ptree
    {
        private readonly HandleRef swigCPtr;
        private readonly bool swigCMemOwn;

        internal SWIGTYPE_p_boost__property_tree__ptree(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
            swigCMemOwn = cMemoryOwn;
        }

        ~SWIGTYPE_p_boost__property_tree__ptree()
        {
            if (swigCMemOwn)
            {
                libooklasuitePINVOKE.delete_pointer(swigCPtr.Handle);
            }
        }

        internal static HandleRef getCPtr(SWIGTYPE_p_boost__property_tree__ptree obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
    }

    public class SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStats_t
    {
        private readonly HandleRef swigCPtr;
        private readonly bool swigCMemOwn;

        internal SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStats_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
            swigCMemOwn = cMemoryOwn;
        }

        ~SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStats_t()
        {
            if (swigCMemOwn)
            {
                libooklasuitePINVOKE.delete_pointer(swigCPtr.Handle);
            }
        }

        internal static HandleRef getCPtr(SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStats_t obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
    }

    public class SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStrategy_t
    {
        private readonly HandleRef swigCPtr;

        /// <summary>
        /// As with the optional type above, nothing here can wrap a real pointer, so every instance
        /// yields a zero handle.
        /// </summary>
        internal static HandleRef getCPtr(SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStrategy_t obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
    }

    public class SWIGTYPE_p_boost__shared_ptrT_Ralretix__ILock_t
    {
        private readonly HandleRef swigCPtr;

        internal static HandleRef getCPtr(SWIGTYPE_p_boost__shared_ptrT_Ralretix__ILock_t obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
    }

    public class SWIGTYPE_p_boost__shared_ptrT_Ralretix__ResolverCache_t
    {
        private readonly HandleRef swigCPtr;

        internal static HandleRef getCPtr(SWIGTYPE_p_boost__shared_ptrT_Ralretix__ResolverCache_t obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
    }

    public class SWIGTYPE_p_std__dequeT_Ralretix__ConnectionSample_t
    {
        private readonly HandleRef swigCPtr;
        private readonly bool swigCMemOwn;

        internal SWIGTYPE_p_std__dequeT_Ralretix__ConnectionSample_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
            swigCMemOwn = cMemoryOwn;
        }

        ~SWIGTYPE_p_std__dequeT_Ralretix__ConnectionSample_t()
        {
            if (swigCMemOwn)
            {
                libooklasuitePINVOKE.delete_pointer(swigCPtr.Handle);
            }
        }
    }

    /// <summary>
    /// A copy of a stats list's entries; disposing it frees the copy.
    /// </summary>
    public class DequeConnectionStatsPtr : IDisposable
    {
        private HandleRef swigCPtr;
        private bool swigCMemOwn;

        internal DequeConnectionStatsPtr(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
            swigCMemOwn = cMemoryOwn;
        }

        ~DequeConnectionStatsPtr()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (swigCPtr.Handle != IntPtr.Zero && swigCMemOwn)
                {
                    swigCMemOwn = false;
                    libooklasuitePINVOKE.delete_DequeConnectionStatsPtr(swigCPtr);
                }
                swigCPtr = new HandleRef(null, IntPtr.Zero);
            }
        }
    }
}
