/*
 * Creates a COM object on a named machine by calling CoCreateInstanceEx from ole32 directly,
 * asking for the IUnknown interface only. The result is returned as a plain object.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartSystemXmlTool
{
    public class ComHelpers
    {
        /// <summary>
        /// The two context flags are ORed in the call, so COM may use either a local-server or a
        /// remote-server activation.
        /// </summary>
        private const uint CLSCTX_LOCAL_SERVER = 0x4;
        private const uint CLSCTX_REMOTE_SERVER = 0x10;
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        [DllImport("ole32.dll", PreserveSig = false)]
        private static extern void CoCreateInstanceEx(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            [MarshalAs(UnmanagedType.IUnknown)] object punkOuter,
            uint dwClsCtx,
            [In] ref COSERVERINFO pServerInfo,
            uint cmq,
            [In, Out] MULTI_QI[] pResults
            );

        public static object CreateRemoteInstance(Guid clsid, string serverName)
        {
            COSERVERINFO info = new COSERVERINFO();
            info.pwszName = serverName;
            info.pAuthInfo = IntPtr.Zero;
            info.dwReserved1 = 0;
            info.dwReserved2 = 0;
            MULTI_QI[] results = new MULTI_QI[1];
            results[0] = new MULTI_QI();
            GCHandle iidHandle = new GCHandle();
            try
            {
                // The IID is pinned so that its address stays fixed while the native call reads
                // pIID. The finally block frees the handle even when the call throws.
                iidHandle = GCHandle.Alloc(IID_IUnknown, GCHandleType.Pinned);
                results[0].pIID = iidHandle.AddrOfPinnedObject();
                // With PreserveSig set to false, a failing HRESULT from activation is raised as an
                // exception.
                CoCreateInstanceEx(clsid, null, CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER, ref info, 1, results);
            }
            finally
            {
                if (iidHandle.IsAllocated)
                    iidHandle.Free();
            }
            return results[0].pItf;
        }
    }
}
