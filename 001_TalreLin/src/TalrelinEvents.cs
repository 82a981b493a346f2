namespace TalreLin
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The coclass interface: `new TaldaNixCOM()` creates a TaldaNixCOMClass.
    /// </summary>
    [ComImport, CoClass(typeof(TaldaNixCOMClass)), Guid("DA6FC405-EF2A-46E6-B5E0-A176547D4A53")]
    public interface TaldaNixCOM : ITaldaNixCOM, _ITaldaNixCOMEvents_Event
    {
    }

    /// <summary>
    /// The dispatch-only source interface; the engine raises no events that the sink handles.
    /// </summary>
    [ComImport, Guid("A23E7226-ADAA-4B97-8620-572581EB2259"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _ITaldaNixCOMEvents
    {
    }

    [ComVisible(false), ComEventInterface(typeof(_ITaldaNixCOMEvents), typeof(_ITaldaNixCOMEvents_EventProvider)), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _ITaldaNixCOMEvents_Event
    {
    }

    internal sealed partial class _ITaldaNixCOMEvents_EventProvider
    {
#pragma warning disable CS0465 // A plain method that Dispose calls: C# can't call a destructor.
        /// <summary>
        /// Unadvises every sink and releases the connection point; does nothing when Init never
        /// ran.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    return;
                }
                foreach (_ITaldaNixCOMEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                {
                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                }
                this.m_aEventSinkHelpers.Clear();
                Marshal.ReleaseComObject(this.m_ConnectionPoint);
            }
        }
#pragma warning restore CS0465
    }
}
