// Stand-in for the hooking engine, a Windows COM server that is not rebuilt here. It serves the
// connection points of the sink interfaces it is given, raises their notifications on every sink
// advised, and does the runtime's part of binding an event interface to its provider.
namespace Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    public sealed class HookingEngine : IConnectionPointContainer
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly Dictionary<Guid, ConnectionPoint> points = new Dictionary<Guid, ConnectionPoint>();

        public HookingEngine(params Type[] sinkInterfaces)
        {
            foreach (Type sinkInterface in sinkInterfaces)
            {
                this.points.Add(sinkInterface.GUID, new ConnectionPoint());
            }
        }

        /// <summary>
        /// The runtime's part: reads ComEventInterface on the event interface and creates its
        /// provider with this engine as the container.
        /// </summary>
        public T Bind<T>()
        {
            var binding = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ComEventInterfaceAttribute));
            return (T)Activator.CreateInstance(binding.EventProvider, this);
        }

        /// <summary>Calls notify on every sink advised for TSink, in advise order.</summary>
        public void Raise<TSink>(Action<TSink> notify)
        {
            foreach (object sink in this.points[typeof(TSink).GUID].Sinks())
            {
                notify((TSink)sink);
            }
        }

        /// <summary>How many sinks are advised on all connection points.</summary>
        public int SinkCount
        {
            get
            {
                int count = 0;
                foreach (ConnectionPoint point in this.points.Values)
                {
                    count += point.Sinks().Count;
                }
                return count;
            }
        }

        /// <summary>The COM reference count of TSink's connection point.</summary>
        public int References<TSink>()
        {
            return this.points[typeof(TSink).GUID].References;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ConnectionPoint point;
            if (!this.points.TryGetValue(riid, out point))
            {
                throw new COMException("No such connection point.", CONNECT_E_NOCONNECTION);
            }
            ppCP = (IConnectionPoint)Marshal.GetObjectForIUnknown(point.Native);
        }

        /// <summary>
        /// One connection point with a native IUnknown face: a block whose first word points at a
        /// table of function pointers in IConnectionPoint's slot order.
        /// </summary>
        private sealed class ConnectionPoint
        {
            private const int S_OK = 0;
            private const int E_NOINTERFACE = unchecked((int)0x80004002);
            private const int E_NOTIMPL = unchecked((int)0x80004001);
            private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
            private static readonly Guid IID_IConnectionPoint = typeof(IConnectionPoint).GUID;

            private delegate int QueryInterfaceMethod(IntPtr self, ref Guid iid, out IntPtr ppv);
            private delegate int CountMethod(IntPtr self);
            private delegate int AdviseMethod(IntPtr self, IntPtr sink, out int cookie);
            private delegate int UnadviseMethod(IntPtr self, int cookie);
            private delegate int NotImplementedMethod(IntPtr self, IntPtr arg);

            // The runtime may call Release from its finalizer after the engine is gone, so every
            // connection point and its function pointers live as long as the process.
            private static readonly List<ConnectionPoint> Alive = new List<ConnectionPoint>();

            private readonly Delegate[] methods;
            private readonly List<KeyValuePair<int, object>> sinks = new List<KeyValuePair<int, object>>();
            private int lastCookie;

            public ConnectionPoint()
            {
                NotImplementedMethod notImplemented = (self, arg) => E_NOTIMPL;
                this.methods = new Delegate[]
                {
                    new QueryInterfaceMethod(this.QueryInterface),
                    new CountMethod(self => ++this.References),
                    new CountMethod(self => --this.References),
                    notImplemented,
                    notImplemented,
                    new AdviseMethod(this.Advise),
                    new UnadviseMethod(this.Unadvise),
                    notImplemented,
                };
                IntPtr table = Marshal.AllocHGlobal(IntPtr.Size * this.methods.Length);
                for (int i = 0; i < this.methods.Length; i++)
                {
                    Marshal.WriteIntPtr(table, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(this.methods[i]));
                }
                this.Native = Marshal.AllocHGlobal(IntPtr.Size);
                Marshal.WriteIntPtr(this.Native, table);
                lock (Alive)
                {
                    Alive.Add(this);
                }
            }

            public IntPtr Native { get; private set; }

            public int References { get; private set; }

            public List<object> Sinks()
            {
                lock (this.sinks)
                {
                    return this.sinks.ConvertAll(pair => pair.Value);
                }
            }

            private int QueryInterface(IntPtr self, ref Guid iid, out IntPtr ppv)
            {
                if (iid != IID_IUnknown && iid != IID_IConnectionPoint)
                {
                    ppv = IntPtr.Zero;
                    return E_NOINTERFACE;
                }
                ppv = self;
                this.References++;
                return S_OK;
            }

            private int Advise(IntPtr self, IntPtr sink, out int cookie)
            {
                lock (this.sinks)
                {
                    cookie = ++this.lastCookie;
                    this.sinks.Add(new KeyValuePair<int, object>(cookie, Marshal.GetObjectForIUnknown(sink)));
                }
                return S_OK;
            }

            private int Unadvise(IntPtr self, int cookie)
            {
                lock (this.sinks)
                {
                    return this.sinks.RemoveAll(pair => pair.Key == cookie) == 1 ? S_OK : CONNECT_E_NOCONNECTION;
                }
            }
        }
    }

    /// <summary>
    /// Stand-in for the engine's objects that the events pass through: a hook, a process, a
    /// call's details and a remote call, told apart by name.
    /// </summary>
    public sealed class EngineObject : Deviare.Hook, Deviare.IRemoteCall, DeviareTools.IProcess, DeviareParams.ICallInfo
    {
        private readonly string name;

        public EngineObject(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
