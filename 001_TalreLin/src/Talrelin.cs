/*
 * Declares managed bindings for a COM component and its event source: a creatable class and a dual
 * interface whose methods have no managed bodies, so each call goes through COM, plus helper types
 * for attaching event sinks. The class and interface share the same signatures and DispIds.
 * Results come back as BSTR out-parameters or integer return values. An event provider wraps the
 * object's connection-point container, finds the event connection point, and keeps a list for sink
 * helpers.
 */
namespace TalreLin
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// The DispId values here must stay identical to those on ITaldaNixCOM, because late-bound
    /// callers reach each method by that number.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("ED359201-1969-4DA4-89EE-4E1A14426282"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("TalreLin._ITaldaNixCOMEvents\0\0")]
    public class TaldaNixCOMClass : ITaldaNixCOM, TaldaNixCOM, _ITaldaNixCOMEvents_Event
    {
        /// <summary>
        /// InternalCall with extern means the runtime forwards the call to the COM object. The
        /// delimiter is an sbyte, so only values from -128 to 127 fit; a char must be cast down
        /// before passing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern void Add([In] int a_lType, [In, MarshalAs(UnmanagedType.BStr)] string a_bstrData, [In] sbyte a_cDelimitChar);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern void Calculate([In, MarshalAs(UnmanagedType.BStr)] string bstrEqu, [In] sbyte cDelimiter);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern void GetJSon([In] int nType, [MarshalAs(UnmanagedType.BStr)] out string strJSon);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern int GetErrorCode();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern void GetErrorDescription([In] int nError, [MarshalAs(UnmanagedType.BStr)] out string bstrError);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern int GetResponseType();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        public virtual extern int GetLogicType();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        public virtual extern int GetFlagType();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        public virtual extern int GetProblemType();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        public virtual extern int JSON_SCORE_TYPE();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        public virtual extern int JSON_FLAG_TYPE();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        public virtual extern int JSON_PROB_TYPE();
    }

    /// <summary>
    /// FDual exposes both vtable and IDispatch binding; for a ComImport interface the order of
    /// declared members sets the vtable slots, so members must not be reordered.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("DA6FC405-EF2A-46E6-B5E0-A176547D4A53")]
    public interface ITaldaNixCOM
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void Add([In] int a_lType, [In, MarshalAs(UnmanagedType.BStr)] string a_bstrData, [In] sbyte a_cDelimitChar);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void Calculate([In, MarshalAs(UnmanagedType.BStr)] string bstrEqu, [In] sbyte cDelimiter);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void GetJSon([In] int nType, [MarshalAs(UnmanagedType.BStr)] out string strJSon);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        int GetErrorCode();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void GetErrorDescription([In] int nError, [MarshalAs(UnmanagedType.BStr)] out string bstrError);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        int GetResponseType();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        int GetLogicType();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        int GetFlagType();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        int GetProblemType();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        int JSON_SCORE_TYPE();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        int JSON_FLAG_TYPE();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        int JSON_PROB_TYPE();
    }

    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class _ITaldaNixCOMEvents_SinkHelper : _ITaldaNixCOMEvents
    {
        /// <summary>
        /// Public so code outside the class can set it; the constructor starts it at zero.
        /// </summary>
        public int m_dwCookie;

        internal _ITaldaNixCOMEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
        }
    }

    internal sealed partial class _ITaldaNixCOMEvents_EventProvider : _ITaldaNixCOMEvents_Event, IDisposable
    {
        /// <summary>
        /// Stays null until Init runs.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Starts empty in Init.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Uses the container set by the constructor, so it can only run after construction.
        /// </summary>
        private void Init()
        {
            IConnectionPoint ppCP = null;
            // FindConnectionPoint matches on this interface ID; any change to these bytes makes
            // the lookup target a different interface.
            Guid riid = new Guid(new byte[] { 
                0x26, 0x72, 0x3e, 0xa2, 0xaa, 0xad, 0x97, 0x4b, 0x86, 0x20, 0x57, 0x25, 0x81, 0xeb, 0x22, 0x59
             });
            // This signature returns no HRESULT, so an unsupported interface surfaces as an
            // exception and m_ConnectionPoint keeps its null.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out ppCP);
            this.m_ConnectionPoint = ppCP;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// The cast throws InvalidCastException if obj does not implement
        /// IConnectionPointContainer. Init is not called here, so the connection point is not
        /// looked up yet.
        /// </summary>
        public _ITaldaNixCOMEvents_EventProvider(object obj)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer) obj;
        }

        public void Dispose()
        {
            // Finalization cleanup runs here, and the next line suppresses the finalizer so that
            // cleanup does not run a second time when the object is collected.
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
