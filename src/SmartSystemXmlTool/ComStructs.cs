/*
 * Mirrors native COM structures with sequential layout, so the marshaller lays out the fields in
 * the order the native call expects.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartSystemXmlTool
{
    // Structures passed to ole32's CoCreateInstanceEx by ComHelpers.CreateRemoteInstance
    [StructLayout(LayoutKind.Sequential)]
    internal struct COSERVERINFO
    {
        public uint dwReserved1;
        /// <summary>
        /// The name is marshalled as a pointer to a null-terminated UTF-16 string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwszName;
        public IntPtr pAuthInfo;
        public uint dwReserved2;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MULTI_QI
    {
        public IntPtr pIID;
        [MarshalAs(UnmanagedType.Interface)]
        public object pItf;
        public int hr;
    }
}
