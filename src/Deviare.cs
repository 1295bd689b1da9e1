/*
 * Bridges COM connection-point events from four Deviare event sources to .NET delegates. Each
 * *_EventProvider wraps the source object as an IConnectionPointContainer. The first handler added
 * to any of its events looks up a single connection point. Every handler added after that gets its
 * own *_SinkHelper, registered through Advise and kept in a shared list with the cookie Advise
 * hands back. When the source calls a sink helper's interface methods, the helper forwards to the
 * one delegate it was made for. Removing a handler finds its helper by delegate equality and calls
 * Unadvise with its cookie. When the last helper goes, the connection point is released, so the
 * next add starts over.
 */
namespace Deviare
{
    using System;

    /// <summary>
    /// Sink object handed to the connection point by DHookEvents_EventProvider;
    /// ClassInterfaceType.None means COM sees only the DHookEvents interface it implements, and
    /// FHidden marks the type hidden in the type library. A provider sets exactly one of the three
    /// delegate fields on each instance, so the other two callbacks on that instance do nothing.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden), 
    System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class DHookEvents_SinkHelper : DHookEvents
    {
        
        /// <summary>
        /// Set by the provider's OnStateChanged add accessor after Advise; it stays null on helpers
        /// created for the other two events.
        /// </summary>
        public DHookEvents_OnStateChangedEventHandler m_OnStateChangedDelegate;
        
        /// <summary>
        /// Set only by the provider's OnFunctionCalled add accessor; the remove accessor compares
        /// against this field to find which helper to unadvise.
        /// </summary>
        public DHookEvents_OnFunctionCalledEventHandler m_OnFunctionCalledDelegate;
        
        /// <summary>
        /// Set only by the provider's OnRemove add accessor; null on all other helpers.
        /// </summary>
        public DHookEvents_OnRemoveEventHandler m_OnRemoveDelegate;
        
        /// <summary>
        /// Filled by IConnectionPoint.Advise through its out parameter and later passed to
        /// Unadvise; it stays 0 until Advise succeeds.
        /// </summary>
        public int m_dwCookie;
        
        #region DHookEvents Members

        /// <summary>
        /// Called by the event source on every advised sink. Because each helper holds a single
        /// handler, this runs the handler only on the helper created for OnStateChanged.
        /// </summary>
        public void OnStateChanged(DeviareTools.IProcess proc, DeviareCommonLib.HookState newState, DeviareCommonLib.HookState oldState)
        {
            // The null check makes the call a no-op on helpers registered for a different event,
            // and on a helper whose delegate has not been assigned yet, because the add accessor
            // assigns it after Advise.
            if (m_OnStateChangedDelegate != null)
            {
                m_OnStateChangedDelegate(proc, newState, oldState);
            }
        }

        /// <summary>
        /// Forwards the process, call info and remote-call object unchanged; only the helper
        /// created by the OnFunctionCalled add accessor has a non-null target.
        /// </summary>
        public void OnFunctionCalled(DeviareTools.IProcess proc, DeviareParams.ICallInfo ci, Deviare.IRemoteCall call)
        {
            if (m_OnFunctionCalledDelegate != null)
            {
                m_OnFunctionCalledDelegate(proc, ci, call);
            }
        }

        /// <summary>
        /// Carries no arguments, so a handler cannot tell from the call which source removed it.
        /// </summary>
        public void OnRemove()
        {
            if (m_OnRemoveDelegate != null)
            {
                m_OnRemoveDelegate();
            }
        }

        #endregion

        /// <summary>
        /// Internal so that only the providers in this assembly create helpers. Every field starts
        /// out empty, and the provider fills the cookie and one delegate right after construction.
        /// </summary>
        internal DHookEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnStateChangedDelegate = null;
            this.m_OnFunctionCalledDelegate = null;
            this.m_OnRemoveDelegate = null;
        }
    }
        
    internal sealed partial class DHookEvents_EventProvider : DHookEvents_Event, System.IDisposable
    {
        /// <summary>
        /// Source object cast in the constructor; it is kept for the provider's lifetime so that
        /// Init can look the connection point up again after a full release.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Shared by all three events of this provider and holds one helper per added handler. It
        /// is null before the first add and again after the last remove.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means not connected. Each add accessor tests this field to decide whether to run
        /// Init, and the remove accessors set it back to null when the final helper is removed.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Runs under the caller's lock, only when m_ConnectionPoint is null. It fetches the
        /// connection point and creates an empty helper list together, so both fields become
        /// non-null in the same step.
        /// </summary>
        private void Init()
        {
            // Connection-point interface id, built from a 16-byte array in the byte order of the
            // Guid(byte[]) constructor and handed by reference to FindConnectionPoint.
            System.Guid g = new System.Guid(new byte[] {
                        245,
                        49,
                        31,
                        253,
                        58,
                        17,
                        50,
                        72,
                        145,
                        2,
                        0,
                        0,
                        0,
                        0,
                        0,
                        23});
            // The ComTypes signature returns void, so a failing HRESULT surfaces as an exception.
            // In that case the list below is never created, m_ConnectionPoint stays null, and the
            // next add tries Init again.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out this.m_ConnectionPoint);
            // Created only after the lookup succeeds, so a non-null list implies a live connection
            // point.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Each subscription creates a separate COM advise. Subscribing three handlers yields three
        /// helpers with three cookies on the same connection point.
        /// </summary>
        public event Deviare.DHookEvents_OnStateChangedEventHandler OnStateChanged
        {
            add
            {
                // A single lock on the provider covers all three events, since they share the
                // connection point and the helper list; this keeps Init and the release on last
                // remove from interleaving.
                lock (this)
                {
                    // The connection is made lazily on first subscription to any event, so a
                    // provider that never gets a handler never queries the container.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DHookEvents_SinkHelper sinkHelper = new Deviare.DHookEvents_SinkHelper();
                    // Advise hands the helper to the source and writes the cookie straight into
                    // the helper's field. If Advise throws, the helper is never added to the list,
                    // so no stale cookie remains.
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    // Assigned after Advise; a callback arriving in between is dropped by the
                    // helper's null check.
                    sinkHelper.m_OnStateChangedDelegate = value;
                    // Added after a successful Advise only, so every listed helper has a valid
                    // cookie for Unadvise.
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            // Removes at most one helper per call. A handler added twice needs two removals, and
            // removing a handler that was never added simply returns.
            remove
            {
                lock (this)
                {
                    // Null when nothing is connected, for example before any add or after the last
                    // removal; removing then does nothing.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        // Counted before removal across helpers of all three events. Example: with
                        // one OnStateChanged and one OnRemove helper, len is 2, so removing the
                        // OnStateChanged handler keeps the connection point.
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DHookEvents_SinkHelper sinkHelper = ((Deviare.DHookEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // Delegate Equals compares target and method, so passing the same
                            // method on the same object matches even through a new delegate
                            // instance. Helpers for other events have a null field here and are
                            // skipped.
                            if (((sinkHelper.m_OnStateChangedDelegate != null) 
                                        && (sinkHelper.m_OnStateChangedDelegate.Equals(value) == true)))
                            {
                                // The list entry is removed before Unadvise; if Unadvise throws,
                                // the helper is already gone from the list.
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                // The cookie recorded by Advise identifies this helper to the
                                // source. Without this call the source would keep calling a helper
                                // the provider no longer tracks.
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // len is the count before RemoveAt, so len of 1 means the list is
                                // now empty. Example: helpers A, B, C; removing B (len 3) keeps
                                // the connection, and removing the last survivor (len 1) releases
                                // it.
                                if ((len <= 1))
                                {
                                    // Drops the runtime callable wrapper's reference to the
                                    // connection point, as no sink remains advised on it.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    // Both fields go back to null together, which the add
                                    // accessors read as not connected and which makes later
                                    // removes no-ops until Init runs again.
                                    this.m_aEventSinkHelpers = null;
                                }
                                // Returning right after the first match keeps the loop from
                                // reading past the shortened list and limits each remove to one
                                // helper.
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }
        
        /// <summary>
        /// Same add and remove scheme as OnStateChanged, with the helper's OnFunctionCalled
        /// delegate filled and used as the match key.
        /// </summary>
        public event Deviare.DHookEvents_OnFunctionCalledEventHandler OnFunctionCalled
        {
            add
            {
                lock (this)
                {
                    // A first subscription here also connects the provider for the other two
                    // events, since all three share one connection point.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DHookEvents_SinkHelper sinkHelper = new Deviare.DHookEvents_SinkHelper();
                    // The helper gets its cookie from Advise before its delegate is set.
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnFunctionCalledDelegate = value;
                    // Shares the list with the other two events' helpers, which matters for the
                    // len count in the remove accessors.
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            // Matches only helpers whose OnFunctionCalled delegate equals value; helpers added for
            // other events are skipped by the null test.
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DHookEvents_SinkHelper sinkHelper = ((Deviare.DHookEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnFunctionCalledDelegate != null) 
                                        && (sinkHelper.m_OnFunctionCalledDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // len counts helpers of every event on this provider, so the
                                // release happens only when this removal empties the whole list.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }
        
        /// <summary>
        /// Same scheme again, keyed on the helper's OnRemove delegate.
        /// </summary>
        public event Deviare.DHookEvents_OnRemoveEventHandler OnRemove
        {
            add
            {
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DHookEvents_SinkHelper sinkHelper = new Deviare.DHookEvents_SinkHelper();
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    // Only this field is set, so this helper ignores state-change and
                    // function-call callbacks.
                    sinkHelper.m_OnRemoveDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DHookEvents_SinkHelper sinkHelper = ((Deviare.DHookEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // An OnRemove handler is matched by Equals, so removing a different
                            // delegate leaves this helper advised.
                            if (((sinkHelper.m_OnRemoveDelegate != null) 
                                        && (sinkHelper.m_OnRemoveDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // Releasing here disconnects the provider for all three events,
                                // which is only reached when no helper of any event remains.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }
        
        /// <summary>
        /// Only stores the container and does not connect; the connection point is requested on the
        /// first add.
        /// </summary>
        public DHookEvents_EventProvider(object container)
        {
            // Explicit interface cast; for a COM object it queries for IConnectionPointContainer
            // and throws InvalidCastException if the source does not support it.
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Runs the finalization logic at once and then tells the runtime to skip it at collection
        /// time.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            // Called after Finalize so the garbage collector does not run the finalizer again for
            // this provider.
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Sink for DHooksEvents, the same pattern as DHookEvents_SinkHelper, except that each callback
    /// also receives the Hook it concerns and passes it through first. The provider sets exactly
    /// one delegate per instance.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None), 
    System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class DHooksEvents_SinkHelper : DHooksEvents
    {
        /// <summary>
        /// Receives the hook, process and both states; it is filled by the OnStateChanged add
        /// accessor of DHooksEvents_EventProvider.
        /// </summary>
        public DHooksEvents_OnStateChangedEventHandler m_OnStateChangedDelegate;
        
        /// <summary>
        /// Filled only by the OnFunctionCalled add accessor and used there as the key for removal.
        /// </summary>
        public DHooksEvents_OnFunctionCalledEventHandler m_OnFunctionCalledDelegate;
        
        /// <summary>
        /// Filled only by the OnRemove add accessor.
        /// </summary>
        public DHooksEvents_OnRemoveEventHandler m_OnRemoveDelegate;
        
        /// <summary>
        /// Written by Advise and read back by Unadvise when this helper's handler is removed.
        /// </summary>
        public int m_dwCookie;

        #region DHooksEvents Members

        /// <summary>
        /// Forwards all four arguments in order; it is a no-op on helpers created for other events.
        /// </summary>
        public void OnStateChanged(Deviare.Hook hook, DeviareTools.IProcess proc, DeviareCommonLib.HookState newState, DeviareCommonLib.HookState oldState)
        {
            if (m_OnStateChangedDelegate != null)
            {
                m_OnStateChangedDelegate(hook, proc, newState, oldState);
            }
        }

        /// <summary>
        /// The hook argument lets one handler serve several hooks from the same source.
        /// </summary>
        public void OnFunctionCalled(Deviare.Hook hook, DeviareTools.IProcess proc, DeviareParams.ICallInfo ci, Deviare.IRemoteCall call)
        {
            if (m_OnFunctionCalledDelegate != null)
            {
                m_OnFunctionCalledDelegate(hook, proc, ci, call);
            }
        }

        /// <summary>
        /// Unlike the DHookEvents version, the removed hook is passed on, so a handler can tell
        /// which one went away.
        /// </summary>
        public void OnRemove(Deviare.Hook hook)
        {
            if (m_OnRemoveDelegate != null)
            {
                m_OnRemoveDelegate(hook);
            }
        }

        #endregion
        /// <summary>
        /// Starts with no delegate and a zero cookie; the provider assigns both right after
        /// construction.
        /// </summary>
        internal DHooksEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnStateChangedDelegate = null;
            this.m_OnFunctionCalledDelegate = null;
            this.m_OnRemoveDelegate = null;
        }
    }
        
    internal sealed partial class DHooksEvents_EventProvider : DHooksEvents_Event, System.IDisposable
    {
        /// <summary>
        /// Cast from the constructor argument and reused by every Init call.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One entry per added handler across all three events. It is null whenever the connection
        /// point is null.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Non-null from the first successful Init until the last helper is removed.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Same lookup as DHookEvents_EventProvider.Init, with this source's own 16-byte id.
        /// </summary>
        private void Init()
        {
            System.Guid g = new System.Guid(new byte[] {
                        245,
                        49,
                        31,
                        253,
                        58,
                        17,
                        50,
                        72,
                        145,
                        2,
                        0,
                        0,
                        0,
                        0,
                        0,
                        25});
            // Throws on failure, leaving both fields null so a later add retries.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out this.m_ConnectionPoint);
            // Created after the lookup so that the two fields become non-null together.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Each add creates and advises a new helper under the provider lock; remove unadvises the
        /// first helper whose OnStateChanged delegate equals value.
        /// </summary>
        public event Deviare.DHooksEvents_OnStateChangedEventHandler OnStateChanged
        {
            add
            {
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DHooksEvents_SinkHelper sinkHelper = new Deviare.DHooksEvents_SinkHelper();
                    // The cookie is written into the helper before the helper is listed.
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnStateChangedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        // The count before removal decides, a few steps later, whether the
                        // connection point is released.
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DHooksEvents_SinkHelper sinkHelper = ((Deviare.DHooksEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnStateChangedDelegate != null) 
                                        && (sinkHelper.m_OnStateChangedDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // True only when the helper just removed was the last one of any
                                // event on this provider.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }
        
        /// <summary>
        /// Same scheme, keyed on the OnFunctionCalled delegate.
        /// </summary>
        public event Deviare.DHooksEvents_OnFunctionCalledEventHandler OnFunctionCalled
        {
            add
            {
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DHooksEvents_SinkHelper sinkHelper = new Deviare.DHooksEvents_SinkHelper();
                    // Advise comes first, so a failed Advise leaves the list unchanged.
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnFunctionCalledDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DHooksEvents_SinkHelper sinkHelper = ((Deviare.DHooksEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // Equals on delegates compares target and method; a lambda written
                            // twice produces two delegates that do not compare equal.
                            if (((sinkHelper.m_OnFunctionCalledDelegate != null) 
                                        && (sinkHelper.m_OnFunctionCalledDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // Example: one OnFunctionCalled and one OnRemove helper give len
                                // 2, so the connection point stays for the OnRemove handler.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }
        
        /// <summary>
        /// Same scheme, keyed on the OnRemove delegate.
        /// </summary>
        public event Deviare.DHooksEvents_OnRemoveEventHandler OnRemove
        {
            add
            {
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DHooksEvents_SinkHelper sinkHelper = new Deviare.DHooksEvents_SinkHelper();
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    // Only this field is set, so the helper's other two callbacks do nothing.
                    sinkHelper.m_OnRemoveDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DHooksEvents_SinkHelper sinkHelper = ((Deviare.DHooksEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnRemoveDelegate != null) 
                                        && (sinkHelper.m_OnRemoveDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // Releasing here also ends delivery to the other events, which is
                                // only reached when no helper of any event remains.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }
        
        /// <summary>
        /// Stores the source; no COM call is made until the first handler is added.
        /// </summary>
        public DHooksEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Runs finalization at once and then suppresses the runtime's own call.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Sink for DObjLoaderEvents. Its callbacks carry only integer ids plus an int hr for errors,
    /// and each is forwarded unchanged to the single delegate the provider set.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden), 
    System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class DObjLoaderEvents_SinkHelper : DObjLoaderEvents
    {
        
        /// <summary>
        /// Filled by the OnObjectStarted add accessor; null on helpers made for the other two
        /// events.
        /// </summary>
        public DObjLoaderEvents_OnObjectStartedEventHandler m_OnObjectStartedDelegate;
        
        /// <summary>
        /// Receives the object id and the hr value as plain ints.
        /// </summary>
        public DObjLoaderEvents_OnObjectErrorEventHandler m_OnObjectErrorDelegate;
        
        /// <summary>
        /// Filled only by the OnObjectTerminated add accessor.
        /// </summary>
        public DObjLoaderEvents_OnObjectTerminatedEventHandler m_OnObjectTerminatedDelegate;
        
        /// <summary>
        /// Holds the Advise cookie; it stays 0 until Advise returns.
        /// </summary>
        public int m_dwCookie;

        #region DObjLoaderEvents Members

        /// <summary>
        /// Forwards returnObjID as received; it runs the handler only on the helper created for
        /// OnObjectStarted.
        /// </summary>
        public void OnObjectStarted(int returnObjID)
        {
            if (m_OnObjectStartedDelegate != null)
            {
                m_OnObjectStartedDelegate(returnObjID);
            }
        }

        /// <summary>
        /// The hr argument is passed through untouched, so interpreting it is left to the handler.
        /// </summary>
        public void OnObjectError(int errorObjID, int hr)
        {
            if (m_OnObjectErrorDelegate != null) 
            {
                m_OnObjectErrorDelegate(errorObjID, hr);
            }
        }

        /// <summary>
        /// It is a no-op unless this helper was made by the OnObjectTerminated add accessor.
        /// </summary>
        public void OnObjectTerminated(int terminatedObjID)
        {
            if (m_OnObjectTerminatedDelegate != null)
            {
                m_OnObjectTerminatedDelegate(terminatedObjID);
            }
        }

        #endregion

        /// <summary>
        /// The provider fills the cookie through Advise and then sets one delegate.
        /// </summary>
        internal DObjLoaderEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnObjectStartedDelegate = null;
            this.m_OnObjectErrorDelegate = null;
            this.m_OnObjectTerminatedDelegate = null;
        }
    }
        
    internal sealed partial class DObjLoaderEvents_EventProvider : DObjLoaderEvents_Event, System.IDisposable
    {
        /// <summary>
        /// Queried again by Init whenever the provider reconnects after a full release.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Shared by the three events and null while disconnected.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Tested by every add accessor to decide whether Init must run first.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Looks up this source's connection point and starts a fresh helper list; it is only
        /// called under the lock while disconnected.
        /// </summary>
        private void Init()
        {
            System.Guid g = new System.Guid(new byte[] {
                        245,
                        49,
                        31,
                        253,
                        58,
                        17,
                        50,
                        72,
                        145,
                        2,
                        0,
                        0,
                        0,
                        0,
                        0,
                        13});
            // A failing lookup throws here, before the list exists, so the provider stays
            // disconnected.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out this.m_ConnectionPoint);
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// One helper and one advise per subscription; remove unadvises the first helper whose
        /// OnObjectStarted delegate equals value.
        /// </summary>
        public event Deviare.DObjLoaderEvents_OnObjectStartedEventHandler OnObjectStarted
        {
            add
            {
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DObjLoaderEvents_SinkHelper sinkHelper = new Deviare.DObjLoaderEvents_SinkHelper();
                    // Advise must succeed before the helper is kept, so every listed helper
                    // carries a usable cookie.
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnObjectStartedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        // Counts helpers of all three events, not just this one.
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DObjLoaderEvents_SinkHelper sinkHelper = ((Deviare.DObjLoaderEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnObjectStartedDelegate != null) 
                                        && (sinkHelper.m_OnObjectStartedDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // len is the count before RemoveAt, so 1 means the list has just
                                // become empty.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Same scheme, keyed on the OnObjectError delegate.
        /// </summary>
        public event Deviare.DObjLoaderEvents_OnObjectErrorEventHandler OnObjectError
        {
            add
            {
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DObjLoaderEvents_SinkHelper sinkHelper = new Deviare.DObjLoaderEvents_SinkHelper();
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    // Set after Advise; an error callback arriving before this line is dropped by
                    // the helper's null check.
                    sinkHelper.m_OnObjectErrorDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DObjLoaderEvents_SinkHelper sinkHelper = ((Deviare.DObjLoaderEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnObjectErrorDelegate != null) 
                                        && (sinkHelper.m_OnObjectErrorDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // The connection point is released only when this removal empties
                                // the shared list.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Same scheme, keyed on the OnObjectTerminated delegate.
        /// </summary>
        public event Deviare.DObjLoaderEvents_OnObjectTerminatedEventHandler OnObjectTerminated
        {
            add
            {
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DObjLoaderEvents_SinkHelper sinkHelper = new Deviare.DObjLoaderEvents_SinkHelper();
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnObjectTerminatedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DObjLoaderEvents_SinkHelper sinkHelper = ((Deviare.DObjLoaderEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // A helper whose field is null belongs to another event and is
                            // skipped.
                            if (((sinkHelper.m_OnObjectTerminatedDelegate != null) 
                                        && (sinkHelper.m_OnObjectTerminatedDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // Example: after two adds and one remove, len is 1 on the next
                                // matching remove, so the connection point is released and both
                                // fields go back to null.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }
        
        /// <summary>
        /// Stores the source; the connection point lookup waits for the first add.
        /// </summary>
        public DObjLoaderEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Same disposal sequence as the other providers: Finalize now, then suppress the runtime's
        /// later call.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Sink for DComputerProcessesEvents; it forwards process start, termination and monitor-match
    /// callbacks, each to the single delegate the provider set on this instance.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden), 
    System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class DComputerProcessesEvents_SinkHelper : DComputerProcessesEvents
    {

        /// <summary>
        /// Receives the ReportMethod value and the process; filled only by the OnProcessStarted add
        /// accessor.
        /// </summary>
        public DComputerProcessesEvents_OnProcessStartedEventHandler m_OnProcessStartedDelegate;

        /// <summary>
        /// Filled only by the OnProcessTerminated add accessor.
        /// </summary>
        public DComputerProcessesEvents_OnProcessTerminatedEventHandler m_OnProcessTerminatedDelegate;

        /// <summary>
        /// Receives the process, a module name string and the call info; filled only by the
        /// OnProcessMonitorMatch add accessor.
        /// </summary>
        public DComputerProcessesEvents_OnProcessMonitorMatchEventHandler m_OnProcessMonitorMatchDelegate;

        /// <summary>
        /// Advise output and Unadvise input for this helper.
        /// </summary>
        public int m_dwCookie;

        #region DComputerProcessesEvents Members
        /// <summary>
        /// Forwards type and proc in the order received; it is a no-op on helpers made for other
        /// events.
        /// </summary>
        public void OnProcessStarted(DeviareCommonLib.ReportMethod type, DeviareTools.IProcess proc)
        {
            if (m_OnProcessStartedDelegate != null)
            {
                m_OnProcessStartedDelegate(type, proc);
            }
        }

        /// <summary>
        /// Runs the handler only on the helper created for OnProcessTerminated.
        /// </summary>
        public void OnProcessTerminated(DeviareCommonLib.ReportMethod type, DeviareTools.IProcess proc)
        {
            if (m_OnProcessTerminatedDelegate != null) 
            {
                m_OnProcessTerminatedDelegate(type, proc);
            }
        }

        /// <summary>
        /// moduleName is passed through as received, so the handler must handle a null string
        /// itself.
        /// </summary>
        public void OnProcessMonitorMatch(DeviareTools.IProcess proc, string moduleName, DeviareParams.ICallInfo pCallInfo)
        {
            if (m_OnProcessMonitorMatchDelegate != null)
            {
                m_OnProcessMonitorMatchDelegate(proc, moduleName, pCallInfo);
            }
        }

        #endregion

        /// <summary>
        /// All delegates start null, and the provider assigns one after Advise.
        /// </summary>
        internal DComputerProcessesEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnProcessStartedDelegate = null;
            this.m_OnProcessTerminatedDelegate = null;
            this.m_OnProcessMonitorMatchDelegate = null;
        }
    }
        
    internal sealed partial class DComputerProcessesEvents_EventProvider : DComputerProcessesEvents_Event, System.IDisposable
    {
        /// <summary>
        /// Kept for the provider's lifetime so that the connection can be set up again after a full
        /// release.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One helper per added handler across the three process events.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null until the first add and again after the last remove.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        private void Init()
        {
            // Must be the IID of the interface that DComputerProcessesEvents_SinkHelper
            // implements. It differs from the other providers' only in the last byte.
            System.Guid g = new System.Guid(new byte[] {
                        245,
                        49,
                        31,
                        253,
                        58,
                        17,
                        50,
                        72,
                        145,
                        2,
                        0,
                        0,
                        0,
                        0,
                        0,
                        27});
            // Throws on failure, leaving the provider disconnected so the next add retries Init.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out this.m_ConnectionPoint);
            // A fresh, empty list on every (re)connection.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// One advise per subscription; remove unadvises the first helper whose OnProcessStarted
        /// delegate equals value and releases the connection point when none remain.
        /// </summary>
        public event Deviare.DComputerProcessesEvents_OnProcessStartedEventHandler OnProcessStarted
        {
            add
            {
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DComputerProcessesEvents_SinkHelper sinkHelper = new Deviare.DComputerProcessesEvents_SinkHelper();
                    // The cookie written here is the only handle later used to unadvise this
                    // helper.
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnProcessStartedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        // Taken before RemoveAt, so it includes the helper about to be removed.
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DComputerProcessesEvents_SinkHelper sinkHelper = ((Deviare.DComputerProcessesEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnProcessStartedDelegate != null) 
                                        && (sinkHelper.m_OnProcessStartedDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // Example: three helpers of different events give len 3, so the
                                // connection stays; only the removal that empties the list
                                // releases it.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Same scheme as OnProcessStarted, keyed on the OnProcessTerminated delegate.
        /// </summary>
        public event Deviare.DComputerProcessesEvents_OnProcessTerminatedEventHandler OnProcessTerminated
        {
            // Connects on first use under the shared lock, then advises a new helper that carries
            // only the OnProcessTerminated delegate.
            add
            {
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DComputerProcessesEvents_SinkHelper sinkHelper = new Deviare.DComputerProcessesEvents_SinkHelper();
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnProcessTerminatedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            // The loop stops at the first match, so duplicate subscriptions are removed one per
            // call.
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DComputerProcessesEvents_SinkHelper sinkHelper = ((Deviare.DComputerProcessesEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnProcessTerminatedDelegate != null) 
                                        && (sinkHelper.m_OnProcessTerminatedDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // Releasing here also stops the other two process events, which
                                // only happens once their helpers are gone too.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Same scheme as OnProcessStarted, keyed on the OnProcessMonitorMatch delegate.
        /// </summary>
        public event Deviare.DComputerProcessesEvents_OnProcessMonitorMatchEventHandler OnProcessMonitorMatch
        {
            // Adds a helper that forwards only OnProcessMonitorMatch callbacks.
            add
            {
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    Deviare.DComputerProcessesEvents_SinkHelper sinkHelper = new Deviare.DComputerProcessesEvents_SinkHelper();
                    this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnProcessMonitorMatchDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            // Removing a handler that was never added, or removing while disconnected, returns
            // without any COM call.
            remove
            {
                lock (this)
                {
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int len = this.m_aEventSinkHelpers.Count;
                        int i = 0;
                        for (; (i < len); i++)
                        {
                            Deviare.DComputerProcessesEvents_SinkHelper sinkHelper = ((Deviare.DComputerProcessesEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((sinkHelper.m_OnProcessMonitorMatchDelegate != null) 
                                        && (sinkHelper.m_OnProcessMonitorMatchDelegate.Equals(value) == true)))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // Frees the connection point and nulls both fields so the next add
                                // starts again from Init.
                                if ((len <= 1))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }
        
        /// <summary>
        /// Casts the source to IConnectionPointContainer; an unsupported object fails here rather
        /// than at the first add.
        /// </summary>
        public DComputerProcessesEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Runs finalization at once, then keeps the garbage collector from running the finalizer
        /// again.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
