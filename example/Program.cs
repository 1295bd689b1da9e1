// The library's start: binds the event interfaces on a stand-in engine, raises a few
// notifications, removes a handler, raises again and disposes.
using System;
using Deviare;
using DeviareCommonLib;
using Stubs;

class Program
{
    /// <summary>
    /// Runs each notification of the four event interfaces through one engine, then removes a
    /// handler and disposes the bindings to show the sink count falling.
    /// </summary>
    static void Main()
    {
        // The engine creates one connection point for each sink interface passed here, keyed by
        // its GUID. Binding an event interface whose sink interface is not in this list would make
        // the first add throw a COMException.
        var engine = new HookingEngine(typeof(DHookEvents), typeof(DHooksEvents), typeof(DObjLoaderEvents), typeof(DComputerProcessesEvents));
        // EngineObject only carries a name and ToString returns it, so the handlers below print
        // these names in place of real engine objects.
        var process = new EngineObject("notepad.exe");
        var hookObject = new EngineObject("CreateFileW hook");
        var callInfo = new EngineObject("CreateFileW call");
        var remoteCall = new EngineObject("remote call");

        // Bind reads ComEventInterface on DHookEvents_Event and creates DHookEvents_EventProvider
        // with the engine as its connection point container.
        var hook = engine.Bind<DHookEvents_Event>();
        hook.OnStateChanged += (proc, newState, oldState) => Console.WriteLine("hook: {0} state {1} -> {2}", proc, oldState, newState);
        hook.OnFunctionCalled += (proc, ci, call) => Console.WriteLine("hook: {0} in {1} through {2}", ci, proc, call);
        // The delegate is kept in a variable so that the same instance can be removed later. A
        // lambda written out again would be a different delegate, and removing it would detach
        // nothing.
        DHookEvents_OnRemoveEventHandler onRemove = () => Console.WriteLine("hook: removed");
        hook.OnRemove += onRemove;

        var hooks = engine.Bind<DHooksEvents_Event>();
        hooks.OnStateChanged += (h, proc, newState, oldState) => Console.WriteLine("hooks: {0} in {1} state {2} -> {3}", h, proc, oldState, newState);
        hooks.OnFunctionCalled += (h, proc, ci, call) => Console.WriteLine("hooks: {0} saw {1} in {2} through {3}", h, ci, proc, call);
        hooks.OnRemove += h => Console.WriteLine("hooks: {0} removed", h);

        var loader = engine.Bind<DObjLoaderEvents_Event>();
        loader.OnObjectStarted += id => Console.WriteLine("loader: object {0} started", id);
        loader.OnObjectError += (id, hr) => Console.WriteLine("loader: object {0} failed with 0x{1:X8}", id, hr);
        loader.OnObjectTerminated += id => Console.WriteLine("loader: object {0} terminated", id);

        var processes = engine.Bind<DComputerProcessesEvents_Event>();
        processes.OnProcessStarted += (type, proc) => Console.WriteLine("processes: {0} started, reported by {1}", proc, type);
        processes.OnProcessTerminated += (type, proc) => Console.WriteLine("processes: {0} terminated, reported by {1}", proc, type);
        processes.OnProcessMonitorMatch += (proc, moduleName, ci) => Console.WriteLine("processes: {0} matched {1} with {2}", proc, moduleName, ci);

        // Raise calls the lambda once for each sink advised on DHookEvents' connection point, in
        // advise order. HookState has no named members, so states are plain casts.
        engine.Raise<DHookEvents>(sink => sink.OnStateChanged(process, (HookState)1, (HookState)0));
        engine.Raise<DHookEvents>(sink => sink.OnFunctionCalled(process, callInfo, remoteCall));
        engine.Raise<DHookEvents>(sink => sink.OnRemove());
        engine.Raise<DHooksEvents>(sink => sink.OnStateChanged(hookObject, process, (HookState)1, (HookState)0));
        engine.Raise<DHooksEvents>(sink => sink.OnFunctionCalled(hookObject, process, callInfo, remoteCall));
        engine.Raise<DHooksEvents>(sink => sink.OnRemove(hookObject));
        engine.Raise<DObjLoaderEvents>(sink => sink.OnObjectStarted(7));
        // The unchecked cast is needed because 0x80070005 is above int.MaxValue. The handler's X8
        // format prints the negative int as 80070005 again.
        engine.Raise<DObjLoaderEvents>(sink => sink.OnObjectError(8, unchecked((int)0x80070005)));
        engine.Raise<DObjLoaderEvents>(sink => sink.OnObjectTerminated(7));

        engine.Raise<DComputerProcessesEvents>(sink => sink.OnProcessStarted((ReportMethod)1, process));
        engine.Raise<DComputerProcessesEvents>(sink => sink.OnProcessMonitorMatch(process, "kernel32.dll", callInfo));
        engine.Raise<DComputerProcessesEvents>(sink => sink.OnProcessTerminated((ReportMethod)2, process));

        // Each added handler counts as one advised sink, so the engine held 3+3+3+3 = 12 sinks
        // before this line and 11 after it.
        hook.OnRemove -= onRemove;
        Console.WriteLine("after removing the hook's OnRemove handler, {0} sinks; raising it again:", engine.SinkCount);
        // Only the sinks still advised on DHookEvents receive this call, and the removed handler
        // is no longer among them.
        engine.Raise<DHookEvents>(sink => sink.OnRemove());

        ((IDisposable)hook).Dispose();
        ((IDisposable)hooks).Dispose();
        ((IDisposable)loader).Dispose();
        ((IDisposable)processes).Dispose();
        // Dispose runs each provider's Finalize cleanup, which unadvises every helper it still
        // holds, so this prints 0.
        Console.WriteLine("after Dispose the engine holds {0} sinks", engine.SinkCount);
    }
}
