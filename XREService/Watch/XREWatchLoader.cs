/*
 * P/Invoke bindings into XREWatch.dll: one returns an interface object through an out parameter,
 * the other exchanges a BSTR by reference; both return an Int32.
 */
using System;
using System.Runtime.InteropServices;

namespace XREService.Watch
{
    public static class XREWatchLoader
    {
        [DllImport("XREWatch.dll", EntryPoint = "CreateXREWatch")]
        public static extern Int32 CreateXREWatch([MarshalAs(UnmanagedType.Interface)] out Object objXREWatch);

        [DllImport("XREWatch.dll", EntryPoint = "Ping")]
        public static extern Int32 Ping([MarshalAs(UnmanagedType.BStr)] ref String errorInfoJson);
    }
}
