/*
 * Checks the four event providers against HookingEngine. Each test binds an event interface, adds
 * handlers, raises notifications through the engine, and asserts what the handlers received. Some
 * tests then remove handlers or dispose the binding and check the engine's sink count and the
 * connection point's reference count. Raise is synchronous, so each received list can be compared
 * right after raising. The last two tests cover a container without the needed connection point
 * and an object that is no container at all.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Deviare;
using DeviareCommonLib;
using Stubs;
using Xunit;

public class EventProviderTests
{
    /// <summary>
    /// EngineObject does not override Equals, so the Assert.Equal checks below match these shared
    /// instances by reference.
    /// </summary>
    private static readonly EngineObject Process = new EngineObject("process");
    private static readonly EngineObject CallInfo = new EngineObject("call info");
    private static readonly EngineObject RemoteCall = new EngineObject("remote call");
    private static readonly EngineObject HookObject = new EngineObject("hook");

    [Fact]
    public void HookEventsReachTheirHandlersAndTheLastRemoveReleasesTheConnectionPoint()
    {
        // Each test builds its own engine, so SinkCount and References start at 0 and no state
        // leaks between tests.
        var engine = new HookingEngine(typeof(DHookEvents));
        var events = engine.Bind<DHookEvents_Event>();
        var received = new List<object[]>();
        DHookEvents_OnStateChangedEventHandler onStateChanged = (proc, newState, oldState) => received.Add(new object[] { proc, newState, oldState });
        DHookEvents_OnFunctionCalledEventHandler onFunctionCalled = (proc, ci, call) => received.Add(new object[] { proc, ci, call });
        DHookEvents_OnRemoveEventHandler onRemove = () => received.Add(new object[0]);
        events.OnStateChanged += onStateChanged;
        events.OnFunctionCalled += onFunctionCalled;
        events.OnRemove += onRemove;

        // Using 2 and 1 rather than equal states makes the assertion fail if newState and oldState
        // were swapped on the way through.
        engine.Raise<DHookEvents>(sink => sink.OnStateChanged(Process, (HookState)2, (HookState)1));
        engine.Raise<DHookEvents>(sink => sink.OnFunctionCalled(Process, CallInfo, RemoteCall));
        engine.Raise<DHookEvents>(sink => sink.OnRemove());

        // The expected rows follow raise order, because each handler appends synchronously while
        // Raise runs.
        Assert.Equal(new[] { new object[] { Process, (HookState)2, (HookState)1 }, new object[] { Process, CallInfo, RemoteCall }, new object[0] }, received);
        events.OnStateChanged -= onStateChanged;
        events.OnFunctionCalled -= onFunctionCalled;
        // Removing two of the three handlers leaves one sink. The connection point is still
        // referenced because the provider still needs it for OnRemove.
        Assert.Equal(1, engine.SinkCount);
        Assert.NotEqual(0, engine.References<DHookEvents>());
        events.OnRemove -= onRemove;
        Assert.Equal(0, engine.SinkCount);
        // The last remove takes the final sink, and the test expects the provider to release the
        // connection point, bringing its reference count back to 0.
        Assert.Equal(0, engine.References<DHookEvents>());
    }

    [Fact]
    public void HooksEventsPassTheHookThrough()
    {
        var engine = new HookingEngine(typeof(DHooksEvents));
        var events = engine.Bind<DHooksEvents_Event>();
        var received = new List<object[]>();
        DHooksEvents_OnStateChangedEventHandler onStateChanged = (hook, proc, newState, oldState) => received.Add(new object[] { hook, proc, newState, oldState });
        DHooksEvents_OnFunctionCalledEventHandler onFunctionCalled = (hook, proc, ci, call) => received.Add(new object[] { hook, proc, ci, call });
        DHooksEvents_OnRemoveEventHandler onRemove = hook => received.Add(new object[] { hook });
        events.OnStateChanged += onStateChanged;
        events.OnFunctionCalled += onFunctionCalled;
        events.OnRemove += onRemove;

        engine.Raise<DHooksEvents>(sink => sink.OnStateChanged(HookObject, Process, (HookState)2, (HookState)1));
        engine.Raise<DHooksEvents>(sink => sink.OnFunctionCalled(HookObject, Process, CallInfo, RemoteCall));
        engine.Raise<DHooksEvents>(sink => sink.OnRemove(HookObject));

        // The hook object comes first in every row, which shows it is passed through alongside the
        // process, states, call info and remote call.
        Assert.Equal(new[] { new object[] { HookObject, Process, (HookState)2, (HookState)1 }, new object[] { HookObject, Process, CallInfo, RemoteCall }, new object[] { HookObject } }, received);
        events.OnStateChanged -= onStateChanged;
        events.OnFunctionCalled -= onFunctionCalled;
        events.OnRemove -= onRemove;
        Assert.Equal(0, engine.SinkCount);
        Assert.Equal(0, engine.References<DHooksEvents>());
    }

    [Fact]
    public void ObjLoaderEventsPassObjectIdsAndHrUnchanged()
    {
        var engine = new HookingEngine(typeof(DObjLoaderEvents));
        var events = engine.Bind<DObjLoaderEvents_Event>();
        var received = new List<string>();
        events.OnObjectStarted += id => received.Add("started " + id);
        events.OnObjectError += (id, hr) => received.Add("error " + id + " " + hr);
        events.OnObjectTerminated += id => received.Add("terminated " + id);

        engine.Raise<DObjLoaderEvents>(sink => sink.OnObjectStarted(7));
        // The values -3, int.MaxValue and a negative HRESULT check that ids and hr reach handlers
        // unchanged at the edges of int.
        engine.Raise<DObjLoaderEvents>(sink => sink.OnObjectError(-3, unchecked((int)0x80070005)));
        engine.Raise<DObjLoaderEvents>(sink => sink.OnObjectTerminated(int.MaxValue));

        // The hr is compared as the decimal text of the negative int, because string concatenation
        // formats it that way.
        Assert.Equal(new[] { "started 7", "error -3 " + unchecked((int)0x80070005), "terminated " + int.MaxValue }, received);
    }

    [Fact]
    public void ProcessEventsPassTheReportMethodProcessModuleNameAndCallInfoThrough()
    {
        var engine = new HookingEngine(typeof(DComputerProcessesEvents));
        var events = engine.Bind<DComputerProcessesEvents_Event>();
        var received = new List<object[]>();
        events.OnProcessStarted += (type, proc) => received.Add(new object[] { "started", type, proc });
        events.OnProcessTerminated += (type, proc) => received.Add(new object[] { "terminated", type, proc });
        // The "started" and "terminated" tags tell the two events apart, since both have the same
        // signature.
        events.OnProcessMonitorMatch += (proc, moduleName, ci) => received.Add(new object[] { proc, moduleName, ci });

        engine.Raise<DComputerProcessesEvents>(sink => sink.OnProcessStarted((ReportMethod)1, Process));
        engine.Raise<DComputerProcessesEvents>(sink => sink.OnProcessTerminated((ReportMethod)2, Process));
        engine.Raise<DComputerProcessesEvents>(sink => sink.OnProcessMonitorMatch(Process, "kernel32.dll", CallInfo));

        Assert.Equal(new[] { new object[] { "started", (ReportMethod)1, Process }, new object[] { "terminated", (ReportMethod)2, Process }, new object[] { Process, "kernel32.dll", CallInfo } }, received);
    }

    [Fact]
    public void DisposeUnadvisesEveryHelperAndReleasesTheConnectionPoint()
    {
        var engine = new HookingEngine(typeof(DHookEvents));
        var events = engine.Bind<DHookEvents_Event>();
        int calls = 0;
        // These three handlers make three sinks, all of which Dispose must unadvise.
        events.OnRemove += () => calls++;
        events.OnRemove += () => calls++;
        events.OnStateChanged += (proc, newState, oldState) => calls++;

        ((IDisposable)events).Dispose();

        Assert.Equal(0, engine.SinkCount);
        Assert.Equal(0, engine.References<DHookEvents>());
        // After Dispose no sink is left on the connection point, so Raise calls nothing and calls
        // stays 0.
        engine.Raise<DHookEvents>(sink => sink.OnRemove());
        Assert.Equal(0, calls);
    }

    [Fact]
    public void AHandlerAddedTwiceIsCalledTwiceAndOneRemoveTakesOneConnection()
    {
        var engine = new HookingEngine(typeof(DHookEvents));
        var events = engine.Bind<DHookEvents_Event>();
        int calls = 0;
        DHookEvents_OnRemoveEventHandler onRemove = () => calls++;
        // Adding the same delegate twice makes two connections. The first raise counts 2, and
        // after one remove a further raise adds only 1, giving 3.
        events.OnRemove += onRemove;
        events.OnRemove += onRemove;

        engine.Raise<DHookEvents>(sink => sink.OnRemove());
        Assert.Equal(2, calls);

        events.OnRemove -= onRemove;
        engine.Raise<DHookEvents>(sink => sink.OnRemove());
        Assert.Equal(3, calls);
        Assert.Equal(1, engine.SinkCount);
        Assert.NotEqual(0, engine.References<DHookEvents>());
    }

    [Fact]
    public void RemovingAHandlerNeverAddedChangesNothing()
    {
        var engine = new HookingEngine(typeof(DHookEvents));
        var events = engine.Bind<DHookEvents_Event>();
        DHookEvents_OnRemoveEventHandler added = () => { };
        DHookEvents_OnRemoveEventHandler neverAdded = () => { };

        // Removing a delegate before anything was added, while the provider has no connection
        // point yet, must not throw.
        events.OnRemove -= neverAdded;
        events.OnRemove += added;
        // The reference count is captured after one add, so the removes below can be checked to
        // leave it unchanged.
        int references = engine.References<DHookEvents>();
        events.OnRemove -= neverAdded;
        // A freshly written lambda never equals an added handler, so this remove matches nothing.
        events.OnStateChanged -= (proc, newState, oldState) => { };

        Assert.Equal(1, engine.SinkCount);
        Assert.Equal(references, engine.References<DHookEvents>());
    }

    [Fact]
    public void AContainerWithoutTheConnectionPointMakesTheAddThrowAndLeavesTheProviderUnconnected()
    {
        // The engine serves only DHooksEvents, so looking up DHookEvents' connection point fails
        // with CONNECT_E_NOCONNECTION, 0x80040200.
        var engine = new HookingEngine(typeof(DHooksEvents));
        var events = engine.Bind<DHookEvents_Event>();
        DHookEvents_OnRemoveEventHandler onRemove = () => { };

        var error = Assert.Throws<COMException>(() => events.OnRemove += onRemove);
        Assert.Equal(unchecked((int)0x80040200), error.ErrorCode);
        // A second add throws as well, so the first failure leaves nothing behind that would let
        // later adds succeed.
        Assert.Throws<COMException>(() => events.OnRemove += onRemove);

        // Remove and Dispose on a provider that never connected must not throw. Finalize does
        // nothing while m_ConnectionPoint is null, so SinkCount stays 0.
        events.OnRemove -= onRemove;
        ((IDisposable)events).Dispose();
        Assert.Equal(0, engine.SinkCount);
    }

    [Fact]
    public void AContainerThatIsNoConnectionPointContainerFailsAtConstruction()
    {
        // The provider is created directly, as Bind would do, but with a plain object as its
        // container.
        var binding = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(DHookEvents_Event), typeof(ComEventInterfaceAttribute));

        // Activator wraps the constructor's exception in TargetInvocationException. The inner
        // InvalidCastException shows that the constructor rejects an object that does not
        // implement IConnectionPointContainer.
        var error = Assert.Throws<System.Reflection.TargetInvocationException>(() => Activator.CreateInstance(binding.EventProvider, new object()));

        Assert.IsType<InvalidCastException>(error.InnerException);
    }
}
