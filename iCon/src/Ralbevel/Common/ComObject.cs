/*
 * Declares the COM interop pieces for getting a licensing class factory from ole32. The caller
 * passes a CLSID, a CLSCTX mask and an interface GUID to CoGetClassObject, and can then use the
 * returned object through IClassFactory2. Through that interface it can ask for a license key and
 * pass the key to CreateInstanceLic. Because PreserveSig is false, a failing HRESULT is thrown as
 * an exception instead of being returned.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralbevel.Common
{
    public class ComObject
    {
        /// <summary>
        /// PreserveSig = false turns the native out-pointer into the return value. LPStruct passes
        /// each Guid by reference, as REFCLSID/REFIID.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object CoGetClassObject(
            [In][MarshalAs(UnmanagedType.LPStruct)]Guid rclsid,
            CLSCTX dwClsContext,
            IntPtr pServerInfo,
            [In][MarshalAs(UnmanagedType.LPStruct)]Guid riid);

        [Flags]
        public enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            /// <summary>
            /// These are combined masks. For example, CLSCTX_SERVER is 0x1 | 0x4 | 0x10 = 0x15.
            /// </summary>
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }

        /// <summary>
        /// The methods must stay in the native vtable order (IClassFactory's, then
        /// IClassFactory2's), because calls are bound by slot, not by name.
        /// </summary>
        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In][MarshalAs(UnmanagedType.Interface)]object unused, [In][MarshalAs(UnmanagedType.LPStruct)]Guid iid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In][MarshalAs(UnmanagedType.U4)]int reserved);

            /// <summary>
            /// bstrKey is the license string, such as the one RequestLicKey returns. pUnkOuter is
            /// the controlling unknown for aggregation.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In][MarshalAs(UnmanagedType.Interface)]object pUnkOuter, [In][MarshalAs(UnmanagedType.Interface)]object pUnkReserved, [In][MarshalAs(UnmanagedType.LPStruct)]Guid iid, [In][MarshalAs(UnmanagedType.BStr)]string bstrKey);
        }
    }
}
