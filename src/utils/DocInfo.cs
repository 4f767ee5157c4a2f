using System;
using System.Runtime.InteropServices;

namespace Zalvorio.utils
{
    #region DOCINFO1

    /// <summary>
    /// Sequential layout keeps the fields in declaration order for marshalling. LPStr marshals each
    /// string as ANSI whatever the CharSet says.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class DocInfo
    {
        /// <summary>
        /// An optional null-terminated string that contains the name of the document.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String DocName;
        /// <summary>
        /// An optional null-terminated ASCII string that contains the name of the output file
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String OutputFile;
        /// <summary>
        /// An optional null-terminated ASCII string that specifies the type of data used to record print jobs.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String DataType;
    }
    #endregion
}
