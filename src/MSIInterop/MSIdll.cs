using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MSIInterop
{
    public class MSIdll
    {
        /// <summary>
        /// The high byte of a message type handed to the external UI handler holds the
        /// INSTALLMESSAGE kind, and the lower bits carry flags. ANDing with this mask leaves only
        /// the kind. The literal does not fit in int, so it is declared long.
        /// </summary>
        public const long MESSAGETYPEMASK = 0xff000000;

        /// <summary>
        /// The ApplicationType of a registered package: a setup-only module, a generic
        /// application, or an update-only package.
        /// </summary>
        public enum ARCTYPE
        {
            SETUP_ONLY = 1,
            GENERIC = 10,
            UPDATE_ONLY = 12,
        }

        public enum INSTALLERRORCODE
        {
            ERROR_INSTALL_ALREADY_RUNNING = 1618
        }

        public enum INSTALLLOGATTRIBUTES
        {
            /// <summary>
            /// The values are separate bits and can be combined, e.g. APPEND | FLUSHEACHLINE = 3.
            /// </summary>
            APPEND = 1,
            FLUSHEACHLINE = 2,
        }

        // 
        // INSTALLLOGMODE
        //
        public enum INSTALLLOGMODE
        {
            /// <summary>
            /// Each mode bit is 1 shifted by the high byte of its message kind, e.g. ERROR
            /// 0x01000000 &gt;&gt; 24 = 1 gives 2, and INSTALLEND 0x1B000000 &gt;&gt; 24 = 27 gives
            /// 0x08000000. An int shift count wraps at 32, so a kind of 0x20000000 would collide
            /// with FATALEXIT.
            /// </summary>
            FATALEXIT = (1 << ((int)INSTALLMESSAGE.FATALEXIT >> 24)),
            ERROR = (1 << ((int)INSTALLMESSAGE.ERROR >> 24)),
            WARNING = (1 << ((int)INSTALLMESSAGE.WARNING >> 24)),
            USER = (1 << ((int)INSTALLMESSAGE.USER >> 24)),
            INFO = (1 << ((int)INSTALLMESSAGE.INFO >> 24)),
            FILESINUSE = (1 << ((int)INSTALLMESSAGE.FILESINUSE >> 24)),
            RESOLVESOURCE = (1 << ((int)INSTALLMESSAGE.RESOLVESOURCE >> 24)),
            OUTOFDISKSPACE = (1 << ((int)INSTALLMESSAGE.OUTOFDISKSPACE >> 24)),
            ACTIONSTART = (1 << ((int)INSTALLMESSAGE.ACTIONSTART >> 24)),
            ACTIONDATA = (1 << ((int)INSTALLMESSAGE.ACTIONDATA >> 24)),
            PROGRESS = (1 << ((int)INSTALLMESSAGE.PROGRESS >> 24)),
            COMMONDATA = (1 << ((int)INSTALLMESSAGE.COMMONDATA >> 24)),
            INITIALIZE = (1 << ((int)INSTALLMESSAGE.INITIALIZE >> 24)),
            TERMINATE = (1 << ((int)INSTALLMESSAGE.TERMINATE >> 24)),
            SHOWDIALOG = (1 << ((int)INSTALLMESSAGE.SHOWDIALOG >> 24)),
            LOGPERFORMANCE = (1 << ((int)INSTALLMESSAGE.PERFORMANCE >> 24)),
            RMFILESINUSE = (1 << ((int)INSTALLMESSAGE.RMFILESINUSE >> 24)),
            INSTALLSTART = (1 << ((int)INSTALLMESSAGE.INSTALLSTART >> 24)),
            INSTALLEND = (1 << ((int)INSTALLMESSAGE.INSTALLEND >> 24)),
            /// <summary>
            /// These fixed bits equal the PROGRESS, INITIALIZE, TERMINATE and SHOWDIALOG bits
            /// (0x400 = 1 &lt;&lt; 10), so a mode that holds one of them also holds its partner.
            /// </summary>
            PROPERTYDUMP = 0x00000400,
            VERBOSE = 0x00001000,
            EXTRADEBUG = 0x00002000,
            LOGONLYONERROR = 0x00004000,
        }

        //
        // INSTALLMESSAGE
        //
        public enum INSTALLMESSAGE : long
        {
            FATALEXIT = 0x00000000,
            ERROR = 0x01000000,
            WARNING = 0x02000000,
            USER = 0x03000000,
            INFO = 0x04000000,
            FILESINUSE = 0x05000000,
            RESOLVESOURCE = 0x06000000,
            OUTOFDISKSPACE = 0x07000000,
            ACTIONSTART = 0x08000000,
            ACTIONDATA = 0x09000000,
            PROGRESS = 0x0A000000,
            COMMONDATA = 0x0B000000,
            INITIALIZE = 0x0C000000,
            TERMINATE = 0x0D000000,
            SHOWDIALOG = 0x0E000000,
            PERFORMANCE = 0x0F000000,
            RMFILESINUSE = 0x19000000,
            INSTALLSTART = 0x1A000000,
            INSTALLEND = 0x1B000000,
        }

        /// <summary>
        /// Negative values are status results rather than states. ADVERTISED and REMOVED are both
        /// 1, so a switch cannot use both as case labels.
        /// </summary>
        public enum INSTALLSTATE
        {
            NOTUSED = -7,  // component disabled
            BADCONFIG = -6,  // configuration data corrupt
            INCOMPLETE = -5,  // installation suspended or in progress
            SOURCEABSENT = -4,  // run from source, source is unavailable
            MOREDATA = -3,  // return buffer overflow
            INVALIDARG = -2,  // invalid function argument
            UNKNOWN = -1,  // unrecognized product or feature
            BROKEN = 0,  // broken
            ADVERTISED = 1,  // advertised feature
            REMOVED = 1,  // component being removed (action state, not settable)
            ABSENT = 2,  // uninstalled (or action state absent but clients remain)
            LOCAL = 3,  // installed on local drive
            SOURCE = 4,  // run from source, CD or net
            DEFAULT = 5,  // use default, local or source
        }

        /// <summary>
        /// Values 0 to 5 are a level. The higher values are flags ORed onto a level, e.g. BASIC |
        /// HIDECANCEL = 0x23.
        /// </summary>
        public enum INSTALLUILEVEL
        {
            NOCHANGE = 0,  // unchanged
            DEFAULT = 1,  // default
            NONE = 2,  // completely silent
            BASIC = 3,  // simple progress only
            REDUCED = 4,  // authored UI, wizard dialogs suppressed
            FULL = 5,  // authored UI with wizards, progress, errors
            ENDDIALOG = 0x0080, // show success, or failure dialog
            PROGRESSONLY = 0x0040, // show wizard pages, no dialogs
            HIDECANCEL = 0x0020, // don't show cancel button
            SOURCERESONLY = 0x0100, // force display of source resolution even if quiet
        }

        /// <summary>
        /// Native code keeps this pointer after MsiSetExternalUI returns. The delegate instance
        /// must stay referenced while it is installed, or the garbage collector may free it under
        /// the installer.
        /// </summary>
        public delegate int InstallUIHandler(IntPtr context, uint messageType,
            [MarshalAs(UnmanagedType.LPTStr)] string message);


        /// <summary>
        /// The MsiSetExternalUI function directs all user-interface requests for all subsequent user interaction by the calling thread to the specified external handler.
        /// </summary>
        /// <param name="hui">Address of the external user interface callback function. To disable the external user interface handler for the calling thread, set this parameter to NULL.</param>
        /// <param name="messageFilter">Requested message types.</param>
        /// <param name="context">Parameter to pass to the external user-interface handler as its first parameter.</param>
        /// <returns>If the function succeeds, the return value is the address of the previously installed handler.</returns>                                 
        [DllImport("msi", CharSet = CharSet.Auto)]
        public static extern InstallUIHandler MsiSetExternalUI(
                InstallUIHandler hui,
                int messageFilter,
                IntPtr context);

        /// <summary>
        /// MsiSetInternalUI, described below, suppresses the built-in user interface at the specified level of uilevel parameter.
        /// </summary>
        /// <param name="uilevel">Value for the uilevel parameter, which specifies the level of user interface.</param>
        /// <param name="hwnd">Value for the hwnd parameter, which is optional and represents a handle to the owner window for modal messages and errors.</param>
        [DllImport("msi", CharSet = CharSet.Auto)]
        public static extern INSTALLUILEVEL MsiSetInternalUI(INSTALLUILEVEL uilevel, ref IntPtr hwnd);
        /// <summary>
        /// MsiConfigureProduct installs, reinstalls, advertises, or configures an installed product. It can also uninstall a product.
        /// </summary>
        /// <param name="productCode">product GUID</param>
        /// <param name="installLevel">install level</param>
        /// <param name="installState">install state</param>
        [DllImport("msi", CharSet = CharSet.Auto)]
        public static extern int MsiConfigureProduct(
            [In] [MarshalAs(UnmanagedType.LPTStr)] string productCode,
            int installLevel,
            INSTALLSTATE installState);

        /// <summary>
        /// Returns a Windows error code, where 0 is success and 1618 means another installation is
        /// already running.
        /// </summary>
        [DllImport("msi", CharSet = CharSet.Auto)]
        public static extern int MsiInstallProduct(
            [In][MarshalAs(UnmanagedType.LPTStr)] string productPath,
            [In][MarshalAs(UnmanagedType.LPTStr)] string commandLine);

        [DllImport("msi", CharSet = CharSet.Auto)]
        public static extern int MsiConfigureProductEx(
            [In] [MarshalAs(UnmanagedType.LPTStr)] string productCode,
            int installLevel,
            INSTALLSTATE installState,
            [In] [MarshalAs(UnmanagedType.LPTStr)] string cmdLine);

        /// <summary>
        /// On input, len holds the buffer capacity in characters, and on output it holds the value
        /// length. If the buffer is too small, grow it to len + 1 and call again.
        /// </summary>
        [DllImport("msi", CharSet = CharSet.Auto)]
        public static extern int MsiGetProductInfo(
            [In] [MarshalAs(UnmanagedType.LPTStr)] string productCode,
            [In] [MarshalAs(UnmanagedType.LPTStr)] string property, 
            StringBuilder buf,
            ref uint len);

        /// <summary>
        /// Enumerate with FeatureIndex from 0 upward until the call returns non-zero.
        /// </summary>
        [DllImport("msi", CharSet = CharSet.Auto)]
        public static extern int MsiEnumFeatures(
            [In] [MarshalAs(UnmanagedType.LPTStr)] string productCode,
            int FeatureIndex,
            StringBuilder feature,
            StringBuilder parentFeature);

        [DllImport("msi", CharSet = CharSet.Auto)]
        public static extern INSTALLSTATE MsiQueryFeatureState(
            [In] [MarshalAs(UnmanagedType.LPTStr)] string productCode,
            [In] [MarshalAs(UnmanagedType.LPTStr)] string feature);

        [DllImport("msi", CharSet = CharSet.Auto)]
        public static extern INSTALLSTATE MsiQueryProductState(
            [In] [MarshalAs(UnmanagedType.LPTStr)] string productCode);

        /// <summary>
        /// logMode combines INSTALLLOGMODE bits and logAttr combines INSTALLLOGATTRIBUTES bits. The
        /// setting applies to installations started later in this process. Returns a Windows error
        /// code, where 0 is success.
        /// </summary>
        [DllImport("msi", CharSet = CharSet.Auto)]
        public static extern int MsiEnableLog(
            int logMode,
            [In] [MarshalAs(UnmanagedType.LPTStr)] string logFile,
            int logAttr);
    }
}
