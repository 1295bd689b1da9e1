namespace Deviare
{
    internal sealed partial class DHookEvents_EventProvider
    {
        /// <summary>
        /// Cleanup that Dispose runs: unadvises every helper still held and releases the
        /// connection point. A plain private method, not a destructor.
        /// </summary>
        private void Finalize()
        {
            lock (this)
            {
                if ((this.m_ConnectionPoint != null))
                {
                    int len = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    for (; (i < len); i++)
                    {
                        Deviare.DHookEvents_SinkHelper sinkHelper = ((Deviare.DHookEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
        }
    }

    internal sealed partial class DHooksEvents_EventProvider
    {
        /// <summary>
        /// Cleanup that Dispose runs: unadvises every helper still held and releases the
        /// connection point. A plain private method, not a destructor.
        /// </summary>
        private void Finalize()
        {
            lock (this)
            {
                if ((this.m_ConnectionPoint != null))
                {
                    int len = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    for (; (i < len); i++)
                    {
                        Deviare.DHooksEvents_SinkHelper sinkHelper = ((Deviare.DHooksEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
        }
    }

    internal sealed partial class DObjLoaderEvents_EventProvider
    {
        /// <summary>
        /// Cleanup that Dispose runs: unadvises every helper still held and releases the
        /// connection point. A plain private method, not a destructor.
        /// </summary>
        private void Finalize()
        {
            lock (this)
            {
                if ((this.m_ConnectionPoint != null))
                {
                    int len = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    for (; (i < len); i++)
                    {
                        Deviare.DObjLoaderEvents_SinkHelper sinkHelper = ((Deviare.DObjLoaderEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
        }
    }

    internal sealed partial class DComputerProcessesEvents_EventProvider
    {
        /// <summary>
        /// Cleanup that Dispose runs: unadvises every helper still held and releases the
        /// connection point. A plain private method, not a destructor.
        /// </summary>
        private void Finalize()
        {
            lock (this)
            {
                if ((this.m_ConnectionPoint != null))
                {
                    int len = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    for (; (i < len); i++)
                    {
                        Deviare.DComputerProcessesEvents_SinkHelper sinkHelper = ((Deviare.DComputerProcessesEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
        }
    }
}
