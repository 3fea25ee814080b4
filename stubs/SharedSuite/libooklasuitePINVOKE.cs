// Stand-in for the native network test library: the "native" side of the generated SWIG
// wrappers (src/Jalvevan/SharedSuite/Generated). Native objects are managed objects behind GCHandle
// pointers; delete_X frees the handle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;

namespace Jalvevan.SharedSuite.Generated
{
    /// <summary>
    /// Each entry point runs its body in managed code, whereas SWIG generates this class with
    /// static extern methods marked DllImport that call into the native library.
    /// </summary>
    internal class libooklasuitePINVOKE
    {
        /// <summary>
        /// An error raised inside a "native" call, kept per thread until the wrapper rethrows it.
        /// </summary>
        public class SWIGPendingException
        {
            [ThreadStatic]
            private static Exception pending;

            public static bool Pending
            {
                get { return pending != null; }
            }

            internal static void Set(Exception e)
            {
                // A second Set before Retrieve silently replaces the earlier exception, so only
                // the last one is rethrown; the SWIGPendingException that SWIG generates instead
                // throws an ApplicationException at that point, reporting the earlier exception as
                // missed.
                pending = e;
            }

            public static Exception Retrieve()
            {
                Exception e = pending;
                pending = null;
                return e;
            }
        }

        private class NativeScaling
        {
            public bool enabled;
            public long factor;
            public byte maxConnections;
        }

        private class NativeSample
        {
            public long elapsed;
            public long bytes;
        }

        private class NativeStats
        {
            public long samplingFrequency;
            public long openedAt;
            public long closedAt;
            public Server server;
            public readonly List<NativeSample> samples = new List<NativeSample>();
            public IntPtr samplesPtr;
        }

        private class NativeStatsList
        {
            public readonly List<NativeStats> stats = new List<NativeStats>();
        }

        private class NativeStrategy
        {
            public List<Server> servers = new List<Server>();
            public int next;
        }

        private class NativeStrategyConfig
        {
            public int type;
        }

        private class NativeResolver
        {
            public SuiteConfig suiteConfig;
            public StageConfig stageConfig;
            public NativeStrategy strategy;
            public List<Server> servers = new List<Server>();
        }

        /// <summary>
        /// An OpResult: a value, or the error that kept it from being made.
        /// </summary>
        private class NativeOpResult
        {
            public object value;
            public Error error;
        }

        private class NativeOptional
        {
            public bool hasValue;
            public object value;
        }

        #region handles

        private sealed class WeakPointer
        {
            internal readonly IntPtr ptr;

            internal WeakPointer(object target)
            {
                ptr = GCHandle.ToIntPtr(GCHandle.Alloc(target, GCHandleType.Weak));
            }

            ~WeakPointer()
            {
                GCHandle.FromIntPtr(ptr).Free();
            }
        }

        private static readonly ConditionalWeakTable<object, WeakPointer> pointers = new ConditionalWeakTable<object, WeakPointer>();

        /// <summary>
        /// The pointer of a plain managed object (Server, SuiteConfig …): a weak handle that lives
        /// as long as the object.
        /// </summary>
        internal static HandleRef Ref(object obj)
        {
            if (obj == null)
            {
                return new HandleRef(null, IntPtr.Zero);
            }
            return new HandleRef(obj, pointers.GetValue(obj, o => new WeakPointer(o)).ptr);
        }

        private static IntPtr Alloc(object obj)
        {
            return obj == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(obj));
        }

        private static T Get<T>(IntPtr ptr) where T : class
        {
            return ptr == IntPtr.Zero ? null : GCHandle.FromIntPtr(ptr).Target as T;
        }

        private static T Get<T>(HandleRef h) where T : class
        {
            return Get<T>(h.Handle);
        }

        /// <summary>
        /// The native object behind h; a null pointer sets a pending exception.
        /// </summary>
        private static T Require<T>(HandleRef h, string what) where T : class
        {
            T obj = Get<T>(h);
            if (obj == null)
            {
                SWIGPendingException.Set(new ArgumentNullException(what, "null " + what));
            }
            return obj;
        }

        private static void Free(HandleRef h)
        {
            if (h.Handle != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(h.Handle).Free();
            }
        }

        /// <summary>
        /// Frees the pointer an owning SWIGTYPE_p_* wrapper was given.
        /// </summary>
        internal static void delete_pointer(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(ptr).Free();
            }
        }

        /// <summary>
        /// The Server behind a pointer; an owned pointer is freed.
        /// </summary>
        internal static Server ServerFromPtr(IntPtr ptr, bool own)
        {
            Server server = Get<Server>(ptr);
            if (own && ptr != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(ptr).Free();
            }
            return server;
        }

        /// <summary>
        /// The JSON text of a property tree (stand-in only; the suite reads its stats with it).
        /// </summary>
        internal static string ptree_toJson(HandleRef tree)
        {
            JsonNode node = Get<JsonNode>(tree);
            return node == null ? "" : node.ToJsonString();
        }

        private static Server CopyServer(Server s)
        {
            if (s == null)
            {
                return null;
            }
            Server copy = new Server(s.url, s.host, s.port);
            copy.id = s.id;
            copy.resolveEndpointDisableAAAA = s.resolveEndpointDisableAAAA;
            copy.resolveEndpointMode = s.resolveEndpointMode;
            return copy;
        }

        private static JsonObject ServerJson(Server s)
        {
            return new JsonObject { ["id"] = s.id, ["url"] = s.url, ["host"] = s.host, ["port"] = s.port };
        }

        private static bool SameServer(Server a, Server b)
        {
            return a.id == b.id && a.host == b.host && a.port == b.port;
        }

        #endregion

        #region ConnectionResolver

        public static IntPtr new_ConnectionResolver(HandleRef resolverCache, HandleRef suiteConfig, HandleRef stageConfig, HandleRef socketFactory, HandleRef connectionStrategy)
        {
            NativeResolver resolver = new NativeResolver();
            resolver.suiteConfig = Require<SuiteConfig>(suiteConfig, "suiteConfig");
            resolver.stageConfig = resolver.suiteConfig == null ? null : Require<StageConfig>(stageConfig, "stageConfig");
            if (resolver.stageConfig == null)
            {
                return IntPtr.Zero;
            }
            resolver.strategy = Get<NativeStrategy>(connectionStrategy);
            return Alloc(resolver);
        }

        public static void ConnectionResolver_setServers__SWIG_0(HandleRef self, HandleRef server)
        {
            Server s = Require<Server>(server, "server");
            if (s != null)
            {
                SetResolverServers(Get<NativeResolver>(self), new List<Server> { CopyServer(s) });
            }
        }

        public static void ConnectionResolver_setServers__SWIG_1(HandleRef self, HandleRef servers)
        {
            VectorServerConfig v = Require<VectorServerConfig>(servers, "servers");
            if (v != null)
            {
                SetResolverServers(Get<NativeResolver>(self), v.Select(CopyServer).ToList());
            }
        }

        private static void SetResolverServers(NativeResolver resolver, List<Server> servers)
        {
            resolver.servers = servers;
            if (resolver.strategy != null)
            {
                resolver.strategy.servers = servers;
            }
        }

        /// <summary>
        /// The server the next connection goes to: the strategy's choice, else the first server.
        /// </summary>
        private static Server ResolverServer(NativeResolver resolver, out Error error)
        {
            error = null;
            if (resolver.strategy != null)
            {
                NativeOpResult next = NextServer(resolver.strategy, null);
                error = next.error;
                return next.value as Server;
            }
            if (resolver.servers.Count == 0)
            {
                error = new Error(-1, "no servers");
                return null;
            }
            return resolver.servers[0];
        }

        private static IPEndPoint Resolve(Server server)
        {
            IEnumerable<IPAddress> addresses = Dns.GetHostAddresses(server.host);
            if (server.resolveEndpointDisableAAAA)
            {
                addresses = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            IPAddress address = addresses.OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).FirstOrDefault();
            if (address == null)
            {
                throw new SocketException((int)SocketError.HostNotFound);
            }
            return new IPEndPoint(address, server.port);
        }

        /// <summary>
        /// Opens a socket to the resolver's server; an OpResult with the socket or the error.
        /// </summary>
        private static IntPtr OpenConnection(HandleRef self, SocketType socketType, ProtocolType protocol)
        {
            NativeOpResult result = new NativeOpResult();
            Server server = ResolverServer(Get<NativeResolver>(self), out result.error);
            if (server != null)
            {
                try
                {
                    IPEndPoint endPoint = Resolve(server);
                    Socket socket = new Socket(endPoint.AddressFamily, socketType, protocol);
                    try
                    {
                        socket.Connect(endPoint);
                    }
                    catch
                    {
                        socket.Dispose();
                        throw;
                    }
                    result.value = socket;
                }
                catch (Exception e)
                {
                    result.error = new Error(-1, e.Message);
                }
            }
            return Alloc(result);
        }

        public static IntPtr ConnectionResolver_currentIpAddress(HandleRef self)
        {
            IntPtr ptr = OpenConnection(self, SocketType.Dgram, ProtocolType.Udp);
            NativeOpResult result = Get<NativeOpResult>(ptr);
            Socket socket = result.value as Socket;
            if (socket != null)
            {
                result.value = ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
                socket.Dispose();
            }
            return ptr;
        }

        public static IntPtr ConnectionResolver_openTcpConnection(HandleRef self)
        {
            return OpenConnection(self, SocketType.Stream, ProtocolType.Tcp);
        }

        public static IntPtr ConnectionResolver_openUdpConnection(HandleRef self)
        {
            return OpenConnection(self, SocketType.Dgram, ProtocolType.Udp);
        }

        public static void delete_ConnectionResolver(HandleRef self)
        {
            Free(self);
        }

        #endregion

        #region ConnectionSample

        public static IntPtr new_ConnectionSample(long time, long data)
        {
            return Alloc(new NativeSample { elapsed = time, bytes = data });
        }

        public static void ConnectionSample_elapsed_set(HandleRef self, long value)
        {
            Get<NativeSample>(self).elapsed = value;
        }

        public static long ConnectionSample_elapsed_get(HandleRef self)
        {
            return Get<NativeSample>(self).elapsed;
        }

        public static void ConnectionSample_bytes_set(HandleRef self, long value)
        {
            Get<NativeSample>(self).bytes = value;
        }

        public static long ConnectionSample_bytes_get(HandleRef self)
        {
            return Get<NativeSample>(self).bytes;
        }

        public static void delete_ConnectionSample(HandleRef self)
        {
            Free(self);
        }

        #endregion

        #region ConnectionScaling

        /// <summary>
        /// Reads "enabled", "factor" and "maxConnections" from the tree; an empty optional gives
        /// the defaults.
        /// </summary>
        public static IntPtr new_ConnectionScaling__SWIG_0(HandleRef tree)
        {
            NativeScaling scaling = new NativeScaling();
            JsonObject node = Get<JsonNode>(tree) as JsonObject;
            if (node != null)
            {
                try
                {
                    scaling.enabled = node["enabled"] != null && node["enabled"].GetValue<bool>();
                    scaling.factor = node["factor"] == null ? 0 : node["factor"].GetValue<long>();
                    scaling.maxConnections = node["maxConnections"] == null ? (byte)0 : checked((byte)node["maxConnections"].GetValue<long>());
                }
                catch (Exception e)
                {
                    SWIGPendingException.Set(new ArgumentException("bad connection scaling: " + e.Message, e));
                    return IntPtr.Zero;
                }
            }
            return Alloc(scaling);
        }

        public static IntPtr new_ConnectionScaling__SWIG_1()
        {
            return Alloc(new NativeScaling());
        }

        public static IntPtr new_ConnectionScaling__SWIG_2(bool enabled, long scalingFactor, byte maxConnections)
        {
            return Alloc(new NativeScaling { enabled = enabled, factor = scalingFactor, maxConnections = maxConnections });
        }

        public static void ConnectionScaling_enabled_set(HandleRef self, bool value)
        {
            Get<NativeScaling>(self).enabled = value;
        }

        public static bool ConnectionScaling_enabled_get(HandleRef self)
        {
            return Get<NativeScaling>(self).enabled;
        }

        public static void ConnectionScaling_factor_set(HandleRef self, long value)
        {
            Get<NativeScaling>(self).factor = value;
        }

        public static long ConnectionScaling_factor_get(HandleRef self)
        {
            return Get<NativeScaling>(self).factor;
        }

        public static void ConnectionScaling_maxConnections_set(HandleRef self, byte value)
        {
            Get<NativeScaling>(self).maxConnections = value;
        }

        public static byte ConnectionScaling_maxConnections_get(HandleRef self)
        {
            return Get<NativeScaling>(self).maxConnections;
        }

        public static void delete_ConnectionScaling(HandleRef self)
        {
            Free(self);
        }

        #endregion

        #region ConnectionStats

        /// <summary>
        /// The lock is optional: the stand-in locks the stats object itself.
        /// </summary>
        public static IntPtr new_ConnectionStats(long samplingFrequency, HandleRef ralretix_lock)
        {
            if (samplingFrequency < 0)
            {
                SWIGPendingException.Set(new ArgumentOutOfRangeException("samplingFrequency"));
                return IntPtr.Zero;
            }
            return Alloc(new NativeStats { samplingFrequency = samplingFrequency });
        }

        public static void ConnectionStats_setOpenedAt(HandleRef self, long openedAt)
        {
            Get<NativeStats>(self).openedAt = openedAt;
        }

        public static long ConnectionStats_getOpenedAt(HandleRef self)
        {
            return Get<NativeStats>(self).openedAt;
        }

        public static void ConnectionStats_setClosedAt(HandleRef self, long closedAt)
        {
            Get<NativeStats>(self).closedAt = closedAt;
        }

        public static long ConnectionStats_getClosedAt(HandleRef self)
        {
            return Get<NativeStats>(self).closedAt;
        }

        public static void ConnectionStats_setServer(HandleRef self, HandleRef server)
        {
            Server s = Require<Server>(server, "server");
            if (s != null)
            {
                Get<NativeStats>(self).server = CopyServer(s);
            }
        }

        public static IntPtr ConnectionStats_getServer(HandleRef self)
        {
            return Alloc(CopyServer(Get<NativeStats>(self).server));
        }

        /// <summary>
        /// Keeps a copy of the sample when it is forced, the first, or at least samplingFrequency
        /// after the last kept one.
        /// </summary>
        public static void ConnectionStats_addSample(HandleRef self, HandleRef sample, bool forceSample)
        {
            NativeSample s = Require<NativeSample>(sample, "sample");
            if (s == null)
            {
                return;
            }
            NativeStats stats = Get<NativeStats>(self);
            lock (stats)
            {
                NativeSample last = stats.samples.LastOrDefault();
                if (forceSample || last == null || s.elapsed - last.elapsed >= stats.samplingFrequency)
                {
                    stats.samples.Add(new NativeSample { elapsed = s.elapsed, bytes = s.bytes });
                }
            }
        }

        /// <summary>
        /// One pointer per stats object, freed with it.
        /// </summary>
        public static IntPtr ConnectionStats_getSamples(HandleRef self)
        {
            NativeStats stats = Get<NativeStats>(self);
            lock (stats)
            {
                if (stats.samplesPtr == IntPtr.Zero)
                {
                    stats.samplesPtr = Alloc(stats.samples);
                }
                return stats.samplesPtr;
            }
        }

        private static JsonObject StatsJson(NativeStats stats)
        {
            lock (stats)
            {
                JsonObject json = new JsonObject { ["openedAt"] = stats.openedAt, ["closedAt"] = stats.closedAt };
                if (stats.server != null)
                {
                    json["server"] = ServerJson(stats.server);
                }
                JsonArray samples = new JsonArray();
                foreach (NativeSample s in stats.samples)
                {
                    samples.Add(new JsonObject { ["elapsed"] = s.elapsed, ["bytes"] = s.bytes });
                }
                json["samples"] = samples;
                return json;
            }
        }

        public static IntPtr ConnectionStats_toJsonTree(HandleRef self)
        {
            return Alloc(StatsJson(Get<NativeStats>(self)));
        }

        public static void delete_ConnectionStats(HandleRef self)
        {
            NativeStats stats = Get<NativeStats>(self);
            if (stats != null && stats.samplesPtr != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(stats.samplesPtr).Free();
                stats.samplesPtr = IntPtr.Zero;
            }
            Free(self);
        }

        #endregion

        #region ConnectionStatsList

        public static IntPtr new_ConnectionStatsList()
        {
            return Alloc(new NativeStatsList());
        }

        public static bool ConnectionStatsList_empty(HandleRef self)
        {
            return Get<NativeStatsList>(self).stats.Count == 0;
        }

        /// <summary>
        /// The shared pointer points at the stats object itself; the list keeps that object.
        /// </summary>
        public static void ConnectionStatsList_push_back(HandleRef self, HandleRef stats)
        {
            NativeStats s = Require<NativeStats>(stats, "stats");
            if (s != null)
            {
                Get<NativeStatsList>(self).stats.Add(s);
            }
        }

        public static IntPtr ConnectionStatsList_getStatsList(HandleRef self)
        {
            return Alloc(new List<NativeStats>(Get<NativeStatsList>(self).stats));
        }

        /// <summary>
        /// {"connections": [one object per stats entry]}.
        /// </summary>
        public static IntPtr ConnectionStatsList_toJsonTree(HandleRef self)
        {
            JsonArray connections = new JsonArray();
            foreach (NativeStats stats in Get<NativeStatsList>(self).stats)
            {
                connections.Add(StatsJson(stats));
            }
            return Alloc(new JsonObject { ["connections"] = connections });
        }

        private static List<Server> DistinctServers(NativeStatsList list)
        {
            List<Server> servers = new List<Server>();
            foreach (NativeStats stats in list.stats)
            {
                if (stats.server != null && !servers.Any(s => SameServer(s, stats.server)))
                {
                    servers.Add(stats.server);
                }
            }
            return servers;
        }

        public static IntPtr ConnectionStatsList_getServer(HandleRef self, int index)
        {
            return Alloc(CopyServer(DistinctServers(Get<NativeStatsList>(self))[index]));
        }

        public static int ConnectionStatsList_getServerCount(HandleRef self)
        {
            return DistinctServers(Get<NativeStatsList>(self)).Count;
        }

        public static void delete_ConnectionStatsList(HandleRef self)
        {
            Free(self);
        }

        public static void delete_DequeConnectionStatsPtr(HandleRef self)
        {
            Free(self);
        }

        #endregion

        #region ConnectionStrategy

        public static void ConnectionStrategy_setServers__SWIG_0(HandleRef self, HandleRef server)
        {
            Server s = Require<Server>(server, "server");
            if (s != null)
            {
                NativeStrategy strategy = Get<NativeStrategy>(self);
                strategy.servers = new List<Server> { CopyServer(s) };
                strategy.next = 0;
            }
        }

        public static void ConnectionStrategy_setServers__SWIG_1(HandleRef self, HandleRef servers)
        {
            VectorServerConfig v = Require<VectorServerConfig>(servers, "servers");
            if (v != null)
            {
                NativeStrategy strategy = Get<NativeStrategy>(self);
                strategy.servers = v.Select(CopyServer).ToList();
                strategy.next = 0;
            }
        }

        /// <summary>
        /// Round robin; with a current server, the one after it.
        /// </summary>
        private static NativeOpResult NextServer(NativeStrategy strategy, Server current)
        {
            lock (strategy)
            {
                if (strategy.servers.Count == 0)
                {
                    return new NativeOpResult { error = new Error(-1, "no servers") };
                }
                if (current != null)
                {
                    strategy.next = strategy.servers.FindIndex(s => SameServer(s, current)) + 1;
                }
                Server server = strategy.servers[strategy.next % strategy.servers.Count];
                strategy.next = (strategy.next + 1) % strategy.servers.Count;
                return new NativeOpResult { value = CopyServer(server) };
            }
        }

        public static IntPtr ConnectionStrategy_nextServer__SWIG_0(HandleRef self)
        {
            return Alloc(NextServer(Get<NativeStrategy>(self), null));
        }

        public static IntPtr ConnectionStrategy_nextServer__SWIG_1(HandleRef self, HandleRef server)
        {
            Server s = Require<Server>(server, "server");
            return s == null ? IntPtr.Zero : Alloc(NextServer(Get<NativeStrategy>(self), s));
        }

        public static void delete_ConnectionStrategy(HandleRef self)
        {
            Free(self);
        }

        #endregion

        #region ConnectionStrategyConfig

        private static readonly string[] scopeNames = { "initial", "scaled", "reconnect" };

        public static IntPtr new_ConnectionStrategyConfig(int type)
        {
            return Alloc(new NativeStrategyConfig { type = type });
        }

        public static void ConnectionStrategyConfig_type_set(HandleRef self, int value)
        {
            if (!Enum.IsDefined(typeof(ConnectionStrategyConfig.Type), value))
            {
                SWIGPendingException.Set(new ArgumentOutOfRangeException("type", value, "unknown connection strategy type"));
                return;
            }
            Get<NativeStrategyConfig>(self).type = value;
        }

        public static int ConnectionStrategyConfig_type_get(HandleRef self)
        {
            return Get<NativeStrategyConfig>(self).type;
        }

        public static string ConnectionStrategyConfig_scopeToStr(int scope)
        {
            return scope >= 0 && scope < scopeNames.Length ? scopeNames[scope] : "";
        }

        /// <summary>
        /// An optional scope: empty when the name is unknown.
        /// </summary>
        public static IntPtr ConnectionStrategyConfig_scopeFromStr(string str)
        {
            if (str == null)
            {
                SWIGPendingException.Set(new ArgumentNullException("str"));
                return IntPtr.Zero;
            }
            int index = Array.IndexOf(scopeNames, str);
            return Alloc(new NativeOptional { hasValue = index >= 0, value = index >= 0 ? (object)(ConnectionStrategyConfig.Scope)index : null });
        }

        public static void delete_ConnectionStrategyConfig(HandleRef self)
        {
            Free(self);
        }

        #endregion
    }
}
