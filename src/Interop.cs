namespace Deviare
{
    /// <summary>
    /// Outgoing interface of one hook. The IID is the one DHookEvents_EventProvider.Init asks for.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("FD1F31F5-113A-4832-9102-000000000017")]
    public interface DHookEvents
    {
        void OnStateChanged(DeviareTools.IProcess proc, DeviareCommonLib.HookState newState, DeviareCommonLib.HookState oldState);

        void OnFunctionCalled(DeviareTools.IProcess proc, DeviareParams.ICallInfo ci, Deviare.IRemoteCall call);

        void OnRemove();
    }

    /// <summary>
    /// Outgoing interface of a hook collection. The IID is the one DHooksEvents_EventProvider.Init
    /// asks for.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("FD1F31F5-113A-4832-9102-000000000019")]
    public interface DHooksEvents
    {
        void OnStateChanged(Deviare.Hook hook, DeviareTools.IProcess proc, DeviareCommonLib.HookState newState, DeviareCommonLib.HookState oldState);

        void OnFunctionCalled(Deviare.Hook hook, DeviareTools.IProcess proc, DeviareParams.ICallInfo ci, Deviare.IRemoteCall call);

        void OnRemove(Deviare.Hook hook);
    }

    /// <summary>
    /// Outgoing interface of the object loader. The IID is the one DObjLoaderEvents_EventProvider.Init
    /// asks for.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("FD1F31F5-113A-4832-9102-00000000000D")]
    public interface DObjLoaderEvents
    {
        void OnObjectStarted(int returnObjID);

        void OnObjectError(int errorObjID, int hr);

        void OnObjectTerminated(int terminatedObjID);
    }

    /// <summary>
    /// Outgoing interface of the computer's process monitor. The IID is the one
    /// DComputerProcessesEvents_EventProvider.Init asks for.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("FD1F31F5-113A-4832-9102-00000000001B")]
    public interface DComputerProcessesEvents
    {
        void OnProcessStarted(DeviareCommonLib.ReportMethod type, DeviareTools.IProcess proc);

        void OnProcessTerminated(DeviareCommonLib.ReportMethod type, DeviareTools.IProcess proc);

        void OnProcessMonitorMatch(DeviareTools.IProcess proc, string moduleName, DeviareParams.ICallInfo pCallInfo);
    }

    /// <summary>
    /// Events of one hook. The runtime reads ComEventInterface to create the provider with the COM
    /// object as its container.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(DHookEvents), typeof(DHookEvents_EventProvider))]
    public interface DHookEvents_Event
    {
        event DHookEvents_OnStateChangedEventHandler OnStateChanged;

        event DHookEvents_OnFunctionCalledEventHandler OnFunctionCalled;

        event DHookEvents_OnRemoveEventHandler OnRemove;
    }

    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(DHooksEvents), typeof(DHooksEvents_EventProvider))]
    public interface DHooksEvents_Event
    {
        event DHooksEvents_OnStateChangedEventHandler OnStateChanged;

        event DHooksEvents_OnFunctionCalledEventHandler OnFunctionCalled;

        event DHooksEvents_OnRemoveEventHandler OnRemove;
    }

    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(DObjLoaderEvents), typeof(DObjLoaderEvents_EventProvider))]
    public interface DObjLoaderEvents_Event
    {
        event DObjLoaderEvents_OnObjectStartedEventHandler OnObjectStarted;

        event DObjLoaderEvents_OnObjectErrorEventHandler OnObjectError;

        event DObjLoaderEvents_OnObjectTerminatedEventHandler OnObjectTerminated;
    }

    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(DComputerProcessesEvents), typeof(DComputerProcessesEvents_EventProvider))]
    public interface DComputerProcessesEvents_Event
    {
        event DComputerProcessesEvents_OnProcessStartedEventHandler OnProcessStarted;

        event DComputerProcessesEvents_OnProcessTerminatedEventHandler OnProcessTerminated;

        event DComputerProcessesEvents_OnProcessMonitorMatchEventHandler OnProcessMonitorMatch;
    }

    public delegate void DHookEvents_OnStateChangedEventHandler(DeviareTools.IProcess proc, DeviareCommonLib.HookState newState, DeviareCommonLib.HookState oldState);

    public delegate void DHookEvents_OnFunctionCalledEventHandler(DeviareTools.IProcess proc, DeviareParams.ICallInfo ci, Deviare.IRemoteCall call);

    public delegate void DHookEvents_OnRemoveEventHandler();

    public delegate void DHooksEvents_OnStateChangedEventHandler(Deviare.Hook hook, DeviareTools.IProcess proc, DeviareCommonLib.HookState newState, DeviareCommonLib.HookState oldState);

    public delegate void DHooksEvents_OnFunctionCalledEventHandler(Deviare.Hook hook, DeviareTools.IProcess proc, DeviareParams.ICallInfo ci, Deviare.IRemoteCall call);

    public delegate void DHooksEvents_OnRemoveEventHandler(Deviare.Hook hook);

    public delegate void DObjLoaderEvents_OnObjectStartedEventHandler(int returnObjID);

    public delegate void DObjLoaderEvents_OnObjectErrorEventHandler(int errorObjID, int hr);

    public delegate void DObjLoaderEvents_OnObjectTerminatedEventHandler(int terminatedObjID);

    public delegate void DComputerProcessesEvents_OnProcessStartedEventHandler(DeviareCommonLib.ReportMethod type, DeviareTools.IProcess proc);

    public delegate void DComputerProcessesEvents_OnProcessTerminatedEventHandler(DeviareCommonLib.ReportMethod type, DeviareTools.IProcess proc);

    public delegate void DComputerProcessesEvents_OnProcessMonitorMatchEventHandler(DeviareTools.IProcess proc, string moduleName, DeviareParams.ICallInfo pCallInfo);

    /// <summary>
    /// A hook of the engine. This library only passes it through.
    /// </summary>
    public interface Hook
    {
    }

    /// <summary>
    /// A call into the hooked process. This library only passes it through.
    /// </summary>
    public interface IRemoteCall
    {
    }
}

namespace DeviareTools
{
    /// <summary>
    /// A process seen by the engine. This library only passes it through.
    /// </summary>
    public interface IProcess
    {
    }
}

namespace DeviareParams
{
    /// <summary>
    /// The details of one hooked call. This library only passes it through.
    /// </summary>
    public interface ICallInfo
    {
    }
}

namespace DeviareCommonLib
{
    /// <summary>
    /// A hook's state. This library only passes it through.
    /// </summary>
    public enum HookState
    {
    }

    /// <summary>
    /// How a process event was reported. This library only passes it through.
    /// </summary>
    public enum ReportMethod
    {
    }
}
