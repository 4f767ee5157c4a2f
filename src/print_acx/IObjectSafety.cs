/*
 * Declares COM IObjectSafety, through which a host reads and sets a control's safety options per
 * interface ID.
 */
using System;
using System.Runtime.InteropServices;

namespace print_acx
{
    /// <summary>
    /// 浏览器通过此接口询问控件是否可安全地脚本调用和初始化
    /// </summary>
    [ComImport]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        /// <summary>
        /// PreserveSig hands each HRESULT back as an int instead of throwing.
        /// </summary>
        [PreserveSig]
        int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions);

        [PreserveSig]
        int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions);
    }
}
