/*
 * Collects product, version, language and data-type choices for the setup window, and reacts to
 * installer messages while an install runs. Package and version lists come from a start-dialog XML
 * file and from registry keys. Each list is rebuilt, then rebound to its combo box by clearing and
 * resetting DataContext. SetApplicationDataXml fills the shared product list, selected product,
 * language lists and data-type list from the selected package's setup.xml and each listed
 * subdirectory's setup.xml, while SetApplicationDataReg fills the same shared lists from
 * installed-product data. _OnExternalUI masks each message type, updates the shared progress state
 * and the install page, logs, and returns a code per message.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Management;
using System.Diagnostics;
using System.IO;
using Quadato.Installer.XmlData;
using System.ComponentModel;
using Microsoft.Win32;
using Quadato.SetupXml;
using Quadato.Controls;

namespace Quadato.SetupManager
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs Configurator.exe from root\subdir with an /exit: argument that names host.log in
        /// the TEMP folder, and blocks until that process exits. It then returns the log's text
        /// without trailing NUL and newline characters and deletes the log. An empty string is
        /// returned when the executable or the log is absent, when the process could not be
        /// started, or when any step throws.
        /// </summary>
        private string GetLicenseHostId(string root, string subdir)
        {
            string host = "";
            try
            {
                string pPath = Path.Combine(root, subdir, "Configurator.exe");
                // If TEMP is unset, Path.Combine receives null and throws ArgumentNullException,
                // which the catch below turns into an empty result.
                string log = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "host.log");
                if (File.Exists(pPath))
                {
                    ProcessStartInfo psi = new ProcessStartInfo(pPath, "/exit:" + log);
                    Process p = Process.Start(psi);
                    if (p != null)
                    {
                        // WaitForExit has no timeout, so the calling thread stays blocked for as
                        // long as the configurator runs.
                        p.WaitForExit();
                        p.Close();
                        if (File.Exists(log))
                        {
                            host = File.ReadAllText(log);
                            // Only NUL and line-feed characters are removed from the end; for text
                            // "XYZ\n\0" the result is "XYZ", while other trailing whitespace
                            // stays.
                            host = host.TrimEnd(new char[] { '\0', '\n' });
                            File.Delete(log);
                        }
                    }

                }
            }
            catch
            {
                host = "";
            }
            return host;
        }
        /// <summary>
        /// Strips leading and trailing semicolons and returns the first ';'-separated entry, so
        /// ";a;b;" gives "a". Null input returns null and an empty string returns an empty string.
        /// </summary>
        private string GetMeasurement(string msm)
        {
            string s = null;
            if (msm != null)
            {
                string s1 = msm.Trim(new char[] { ';' });
                string[] strArray = s1.Split(new char[] { ';' });
                s = strArray[0];
            }
            return s;
        }
        /// <summary>
        /// Extracts up to three values from text made of digit-colon-word tokens, each followed by
        /// whitespace: "1:abc 2:def 3:ghi " yields abc, def and ghi. Slots with no match stay null,
        /// and a fourth match makes the method return null.
        /// </summary>
        private string[] _ParseCommonData(string s)
        {
            string[] retS = new string[3];
            // No space may stand between the colon and the word, and a token counts only when
            // whitespace follows it, so a token at the very end of the string is not captured.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"\d:\w+\s");

            int iCnt = 0;
            foreach (System.Text.RegularExpressions.Match m in re.Matches(s))
            {
                if (iCnt >= 3) return null;

                retS[iCnt++] = m.Value.Substring((m.Value.IndexOf(":") + 1)).Trim();
            }
            return retS;
        }
        /// <summary>
        /// Extracts up to four numbers from progress text where each field is a digit, a colon, one
        /// whitespace character, digits and whitespace: "1: 0 2: 1500 3: 0 4: 1 " gives 0, 1500, 0
        /// and 1. Missing fields stay null, and more than four matches returns null, which
        /// _OnExternalUI treats like unparsable text.
        /// </summary>
        private string[] _ParseProgressString(string s)
        {
            string[] retS = new string[4];
            // Only digits are accepted after the colon, so a field such as "2: -5 " does not
            // match, and the fields after it move one slot forward.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"\d:\s\d+\s");

            int iCnt = 0;
            foreach (System.Text.RegularExpressions.Match m in re.Matches(s))
            {
                if (iCnt >= 4) return null;

                // Skipping two characters past the colon drops the colon and the single whitespace
                // character; Trim then removes the trailing whitespace.
                retS[iCnt++] = m.Value.Substring((m.Value.IndexOf(":") + 2)).Trim();
            }
            return retS;
        }
        /// <summary>
        /// Handles one installer message. It picks the message kind from the top byte of
        /// messageType and logs it, then either shows a message box, forwards to a DoEvent handler
        /// or updates m_ProgressInfo. Unknown kinds and any exception fall through to DoEvents and
        /// return 0. A message box returns the chosen MessageBoxResult cast to int, which is 1 for
        /// OK.
        /// </summary>
        private int _OnExternalUI(IntPtr context, uint messageType, string message)
        {
            // Only the top byte is kept: for messageType 0x0B000004 the switch sees 0xB000000, and
            // the low bits are not used here.
            long uiMessageType = 0xFF000000L & messageType;

            m_LogSettings.LogFileWriteLineMsiMsg("[OnExternalUI] MessageType: " + Convert.ToString(uiMessageType) +
                                              " Message: " + message);

            try
            {
                switch (uiMessageType)
                {
                    case 0x0L:
                        m_LogSettings.LogFileWriteLine("[InstallerMsg] FATALEXIT: " + message);
                        m_LogSettings.LogFileFlush();

                        // The entry is flushed to the log before the modal box opens, so it is
                        // written even if the process ends while the box is shown.
                        return (int)MessageBox.Show(message, "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                    case 0x1000000L:
                        m_LogSettings.LogFileWriteLine("[InstallerMsg] ERROR: " + message + " (" + uiMessageType.ToString() + ")");
                        m_LogSettings.LogFileFlush();
                        
                        return (int)MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    case 0x2000000L:
                        m_LogSettings.LogFileWriteLine("[InstallerMsg] WARNING: " + message);
                        m_LogSettings.LogFileFlush();

                        return (int)MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    case 0x3000000L:
                        // The question is not shown to the user; DoEventUser answers it with a
                        // fixed code.
                        return DoEventUser(message);

                    case 0x4000000L:
                        return DoEvents(message);

                    case 0x5000000L:
                        m_LogSettings.LogFileWriteLine("[InstallerMsg] FILESINUSE: " + message);
                        m_LogSettings.LogFileFlush();

                        // The handler's result is ignored for this kind and 0 is returned.
                        DoEvents(message);
                        return 0;

                    case 0x6000000L:
                        DoEvents(message);
                        return 0;

                    case 0x7000000L:
                        return DoEventOutOfDiskSpace(message);

                    case 0x8000000L:
                        return DoEventActionStart(message);

                    case 0x9000000L:
                        // The action-data tick is applied before DoEventActionData runs, unless a
                        // type '1' progress message turned such ticks off. Step is negative when
                        // the bar counts down, so Value moves in the direction set by the last
                        // type '0' progress message.
                        if (m_ProgressInfo.EnableActionData)
                            m_ProgressInfo.Value += m_ProgressInfo.Step;
                        return DoEventActionData(message);

                    case 0xA000000L:
                    {
                        // A null result or an empty first slot falls back to DoEvents and returns
                        // 1, leaving the progress state untouched.
                        string[] progress = _ParseProgressString(message);
                        if (progress == null || progress[0] == null)
                        {
                            return DoEvents(message);
                        }
                        // The first character of the first field picks the progress subtype; any
                        // other character changes nothing but still reaches DoEvents and returns
                        // 0.
                        switch (progress[0][0])
                        {
                            // Subtype '0' resets the bar. For "1: 0 2: 1500 3: 0 4: 1 ", Maximum
                            // becomes 1500, Up is true because the third field is "0", Value
                            // starts at 0, and ScriptInProgress is true. With a third field of "1"
                            // the bar counts down and Value starts at 1500.
                            case '0':
                                m_ProgressInfo.Maximum = Convert.ToDouble(progress[1]);
                                m_ProgressInfo.Up = progress[2] == "0";
                                m_ProgressInfo.Value = m_ProgressInfo.Up ? 0d : m_ProgressInfo.Maximum;
                                m_ProgressInfo.ScriptInProgress = progress[3] == "1";
                                break;
                            // Subtype '1' sets how far each action-data message moves the bar: "1:
                            // 1 2: 24 3: 1 " gives Step 24, or -24 when the bar counts down, and
                            // turns on action-data ticks. A third field of "0" turns them off and
                            // keeps the old Step. The sign is fixed from Up at this moment, so a
                            // later subtype '0' that flips direction leaves Step unchanged.
                            case '1':
                                if (progress[2] != "0")
                                {
                                    m_ProgressInfo.Step = m_ProgressInfo.Up ? Convert.ToDouble(progress[1]) : -1d * Convert.ToDouble(progress[1]);
                                    m_ProgressInfo.EnableActionData = true;
                                }
                                else
                                {
                                    m_ProgressInfo.EnableActionData = false;
                                }
                                break;
                            case '2':
                                // Subtype '2' moves the bar by its ticks, down for a backward bar,
                                // only after a type '0' message has set a non-zero Maximum. Ticks
                                // that arrive earlier are dropped.
                                if (m_ProgressInfo.Maximum != 0d)
                                {
                                    m_ProgressInfo.Value += m_ProgressInfo.Up ? Convert.ToDouble(progress[1]) : -1d * Convert.ToDouble(progress[1]);
                                }
                                break;
                        }
                        // Every parsed progress message ends here, whatever its subtype, and
                        // returns 0.
                        DoEvents(message);
                        return 0;
                    }

                    case 0xB000000L:
                        return DoEvents(message);

                    case 0xC000000L:
                        return DoEvents(message);

                    case 0xD000000L:
                        return DoEvents(message);

                    case 0xE000000L:
                        return DoEvents(message);

                    case 0x19000000L:
                        m_LogSettings.LogFileWriteLine("[InstallerMsg] RMFILESINUSE: " + message);
                        m_LogSettings.LogFileFlush();

                        DoEvents(message);
                        return 0;

                    case 0x1A000000L:
                        // m_InstallEnd is false after this kind and true after 0x1B000000, so it
                        // reflects which of the two arrived last.
                        m_InstallEnd = false;
                        return DoEvents(message);

                    case 0x1B000000L:
                        m_InstallEnd = true;
                        return DoEvents(message);

                    default:
                        break;
                }
            }
            catch (Exception exn)
            {
                // Any exception, such as an index error from DoEventOutOfDiskSpace, is shown in a
                // box and then handled like an unknown kind, returning 0.
                MessageBox.Show(exn.ToString(), "Exeption", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            DoEvents(message);
            return 0;
        }

        /// <summary>
        /// Logs the message and marks the run as out of disk space with final message id 1. It then
        /// takes the resource name and the needed and available sizes from the text and shows them
        /// on the install page through the ID_ErrorDiskSpaceKb format resource. Always returns 0
        /// when it completes.
        /// </summary>
        private int DoEventOutOfDiskSpace(string m)
        {
            m_LogSettings.LogFileWriteLine("[InstallerMsg] OUTOFDISKSPACE: " + m);
            m_LogSettings.LogFileFlush();

            m_OutOfDiskSpace = true;
            // The flags are set before parsing, so they hold even when the text has an unexpected
            // shape and a split below throws into _OnExternalUI's catch.
            m_FinalMessageId = 1;

            // For text shaped like "Disk 'C:' needed: 1200 KB available: 800 KB", piece 1 is C:
            // and piece 2 is the rest. Splitting the rest on ':' gives " 1200 KB available" and "
            // 800 KB". Text without apostrophes, or with fewer than two colons after the name,
            // throws IndexOutOfRangeException.
            string[] strspc = m.Split(new char[] { '\'' });
            string rname = strspc[1];
            string temp = strspc[2];
            strspc = temp.Split(':');
            string neededkb = strspc[1];
            neededkb = neededkb.TrimStart(new char[] { ' ' });
            string availablekb = strspc[2];
            availablekb = availablekb.TrimStart(new char[] { ' ' });
            // Only the first space-separated word of each part is kept after leading spaces are
            // trimmed, so the example gives 1200 and 800.
            strspc = neededkb.Split(' ');
            neededkb = strspc[0];
            strspc = availablekb.Split(' ');
            availablekb = strspc[0];

            // FindResource throws when the key is missing. The name, needed and available values
            // are passed to the resource string as arguments 0, 1 and 2.
            String strErrorDiskSpaceKb = (String)Application.Current.FindResource("ID_ErrorDiskSpaceKb");
            String strMessageToShow = String.Format(strErrorDiskSpaceKb, rname, neededkb, availablekb);

            PageInstall.SetMessage(strMessageToShow);
           
            return 0;
        }
        /// <summary>
        /// Turns an action-start message into a localized caption on the install page. The text
        /// between the last ':' and the last '.' is the action key, looked up as
        /// ID_Action_&lt;key&gt;; if that lookup fails, ID_Action_Unknown is formatted with the key
        /// instead. Returns 1.
        /// </summary>
        private int DoEventActionStart(string m)
        {
            string strActionName = "";
            // For "Action x: InstallFiles. Copying files", iPos points just past the colon and the
            // trimmed text is InstallFiles. Without any ':', iPos becomes 0 and the text starts at
            // the beginning.
            int iPos = m.LastIndexOf(":") + 1;
            int iStrLen = m.LastIndexOf(".") - iPos;
            // When no '.' follows the last ':', the length is zero or negative, no lookup happens,
            // and an empty caption clears the page message. A '.' inside the description moves the
            // end, so the key takes in extra text and the fallback caption is used.
            if (iStrLen > 0)
            {
                string strMessage = m.Substring(iPos, iStrLen);

                strMessage = strMessage.Trim();
                try
                {
                    // Ressource for language found in SetupManager.exe
                    strActionName = (String)Application.Current.FindResource("ID_Action_" + strMessage);
                }
                catch
                {
                    // Ressource for language not found, generate standard message
                    strActionName = GetStringResource("ID_Action_Unknown");
                    strActionName = String.Format(strActionName, strMessage);
                }
            }
            m_LogSettings.LogFileWriteLineMsiMsg("[OnExternalUI] Event ActionStart msg: " +
                                                m);


            PageInstall.SetMessage(strActionName);

            // The 1 returned here is what _OnExternalUI passes back for action-start messages.
            return 1;
        }
        /// <summary>
        /// Ignores the message; _OnExternalUI moves the bar for action data before calling this.
        /// </summary>
        private int DoEventActionData(string m)
        {
            return 1;
        }

        /// <summary>
        /// Shared fallback for message kinds that need no handling: the message is not used and 1
        /// is returned.
        /// </summary>
        private int DoEvents(string m)
        {
            return 1;
        }

        /// <summary>
        /// Logs the question and the answer, and returns the fixed code 7, the sum 1 + 2 + 4,
        /// without showing anything to the user.
        /// </summary>
        private int DoEventUser(string m)
        {
            m_LogSettings.LogFileWriteLine("[UserRequest] Question: " + m);

            int iRet = 1 + 2 + 4;
            m_LogSettings.LogFileWriteLine("[UserRequest] Answer: " + Convert.ToString(iRet));
            m_LogSettings.LogFileFlush();
            
            return iRet;
        }
        /// <summary>
        /// Plain get and set over m_ParticipateUserExperience, with no checks.
        /// </summary>
        public Boolean ParticipateUserExperience
        {
            get { return m_ParticipateUserExperience; }
            set { this.m_ParticipateUserExperience = value; }
        }
 
        // result [0] package selected and available in combobox
        //                => selected start
        // result -1 no package selected
        // result -2 file does not exist => start nothing available
        // result -3 exceptin => start nothing available
        private int SetApplicationSelectionComboBox()
        {
            // Datacontext  m_Packages != clear => ComboBox1 in XAML empty
            PageSelectPackage.SelectPackagePackage.DataContext = null;
            // Selected is reset before Clear, so no stale index remains when the list ends up
            // empty or an exception is thrown.
            int result = -1;
            m_Packages.Selected = -1;
            m_Packages.Clear();
            m_LogSettings.LogFileWriteLine("[ApplicationSelection] Source: PathName=" + m_setupDlgInfoXml);
            if (File.Exists(m_setupDlgInfoXml))
            {
                // Load runs outside the try, so a file that exists but cannot be parsed throws out
                // of this method instead of giving -3.
                XDocument xmlSetupDlgInfo = XDocument.Load(m_setupDlgInfoXml);
                try
                {
                    IEnumerable<XElement> ProductDirs =
                        from ProductDir in xmlSetupDlgInfo.Descendants("StartDialogSettings").Descendants("ProductSubdirs").Descendants("ProductDir")
                        select ProductDir;
                    // An entry becomes a package only when it is selectable, its subdirectory
                    // exists under m_setupRootPath, and its TargetSystem equals the selected
                    // target system exactly, including case.
                    foreach (var ProductDir in ProductDirs)
                    {
                        // Selectable is upper-cased first, so yes and Yes both count. A missing
                        // Selectable or TargetSystem attribute throws NullReferenceException and
                        // ends the scan with -3, keeping the packages added so far.
                        if (0 == ProductDir.Attribute("Selectable").Value.ToUpper().CompareTo("YES"))
                        {
                            // Directory exists with this product 
                            if (Directory.Exists(m_setupRootPath + "\\" + ProductDir.Value))
                            {
                                // Check for Target System
                                if (0 == ProductDir.Attribute("TargetSystem").Value.CompareTo(m_TargetSystems.ValueList[m_TargetSystems.Selected]))
                                {
                                    // packages which can be modified are added without validation of founded setup.xml
                                    // information was given in the InstallDlg 
                                    m_Packages.Add(ProductDir.Value);
                                }
                            }
                        }
                    }
                    // The first package is preselected; with no match, result and Selected both
                    // stay -1.
                    if (m_Packages.ValueList.Count > 0)
                    {
                        m_Packages.Selected = 0;
                        result = 0;
                    }
                }
                catch (Exception exn)
                {
                    result = -3;
                    m_LogSettings.LogFileWriteLine("[ApplicationSelection] Exception(a): " + exn);
                    m_LogSettings.LogFileFlush();
                }
            }
            else
            {
                m_LogSettings.LogFileWriteLine("[ApplicationSelection] Error: File "+ m_setupDlgInfoXml+ " not found.");
                result = -2;
            }
            m_LogSettings.LogFileFlush();
            // The list is rebound on every path, including -2 and -3, so the combo box shows the
            // current, possibly empty, list.
            PageSelectPackage.SelectPackagePackage.DataContext = m_Packages;
            return result;
        }
        /// <summary>
        /// Fills m_Versions with installed product versions from the registry and preselects the
        /// first one; returns true when at least one version was found. On a 64-bit system both
        /// registry views are read and 32-bit entries get the " (Win32)" suffix; on a 32-bit system
        /// the default key is read and no suffix is added.
        /// </summary>
        private Boolean SetVersionSelectionComboBox()
        {
            Boolean retS = false;

            PageSelectVersion.SelectVersionVersion.DataContext = null;
            m_Versions.Clear();
            string versions = "";
            string versions64 = "";
            string win32Suffix = "";
            if (Environment.Is64BitOperatingSystem)
            {
                win32Suffix = " (Win32)";
                versions = GetProductVersions(m_RegistryLMKey32, versions);


                m_LogSettings.LogFileWriteLine("[SetVersionCombobox] Source: RegPath=Win32 Version=" + versions);

                versions64 = GetProductVersions(m_RegistryLMKey64, versions64);
                m_LogSettings.LogFileWriteLine("[SetVersionCombobox] Source: RegPath=x64 Versions=" + versions64);
            }
            else
            {
                // On 32-bit systems the result goes into versions64, so it is listed without the
                // suffix, and versions stays empty.
                versions64 = GetProductVersions(m_RegistryLMKeyDefault, versions);
                m_LogSettings.LogFileWriteLine("[SetVersionCombobox] Source: RegPath=Win32 Version=" + versions64);
            }
            List<string> vlist = new List<string>();
            if (versions64.Length > 0)
            {
                versions64 = versions64.Trim(new char[] { ';' });
                string[] s = versions64.Split(new char[] { ';' });
                foreach (String v in s)
                {
                    vlist.Add(v);
                }
            }
            if (versions.Length > 0)
            {
                versions = versions.Trim(new char[] { ';' });
                string[] s = versions.Split(new char[] { ';' });
                foreach (String v in s)
                {
                    // The suffix keeps a version found in both views as two separate entries, for
                    // example 5.1.2 and 5.1.2 (Win32).
                    vlist.Add(v + win32Suffix);
                }
            }
            // Sort uses culture-aware string order, not numeric order: 10.0.1 comes before 9.0.1,
            // and the preselected first entry is the lowest in text order.
            vlist.Sort();
            foreach (String v in vlist)
            {
                m_Versions.Add(v);
            }
            if (m_Versions.ValueList.Count > 0)
            {
                m_Versions.Selected = 0;
                retS = true;
            }
            m_LogSettings.LogFileFlush();
            PageSelectVersion.SelectVersionVersion.DataContext = m_Versions;
            return retS;
        }
      
        /// <summary>
        /// Adds to the given ';'-separated list each distinct Major.Minor.Type found under
        /// VersionInfo in the children of each subkey of m_RegQuadatoRoot, and returns the combined
        /// list. On an exception the error is logged and the list built so far is returned.
        /// </summary>
        private String GetProductVersions(RegistryKey root, String versions)
        {
            String s = versions;
            try
            {
                RegistryKey regQuadatoW3 = root.OpenSubKey(m_RegQuadatoRoot);
                // The key is opened through m_RegQuadatoRoot, but the children are opened through
                // a literal path. Both must name the same key. A missing key throws
                // NullReferenceException, which is caught below, and the versions found so far are
                // kept.
                foreach (String regW3Root in regQuadatoW3.GetSubKeyNames())
                {
                    RegistryKey regRoot = root.OpenSubKey(@"Software\QUADATO\QUADATO W3\" + regW3Root);
                    foreach (String RegChild in regRoot.GetSubKeyNames())
                    {
                        RegistryKey regVer = root.OpenSubKey(@"Software\QUADATO\QUADATO W3\" + regW3Root + @"\" + RegChild + @"\VersionInfo");
                        if (regVer != null)
                        {
                            // If Major, Minor or Type is absent, GetValue returns null and
                            // ToString throws, which stops the whole scan at that key.
                            String v = regVer.GetValue("Major").ToString();
                            v += ".";
                            v += regVer.GetValue("Minor").ToString();
                            v += ".";
                            v += regVer.GetValue("Type").ToString();
                            // A version already in the ';'-separated list is skipped.
                            if ((";" + s + ";").IndexOf(";" + v + ";") == -1)
                            {
                                // Separators go only between entries: starting from "" and finding
                                // 5.1.2, then 6.0.1, gives "5.1.2;6.0.1".
                                if (s.Length > 0)
                                {
                                    s += ";";
                                }
                                s += v;
                            }
                        }
                    }
                }
            }
            catch (Exception exn)
            {
                m_LogSettings.LogFileWriteLine("[GetProductVersion] Exception: " + exn);
                m_LogSettings.LogFileFlush();
            }
            return s;
        }
        /// <summary>
        /// Reports whether the start-dialog XML lists a selectable product whose subdirectory
        /// exists under m_setupRootPath and whose TargetSystem equals target exactly. It applies
        /// the same filter as SetApplicationSelectionComboBox but only records a match. A missing
        /// file, or an exception during the scan, is logged and the result found so far is
        /// returned.
        /// </summary>
        private Boolean ExistsSubdir4TargetSystem(string target)
        {
            bool rc = false;
            // Load sits outside the try here too, so a file that cannot be parsed throws to the
            // caller.
            if (File.Exists(m_setupDlgInfoXml))
            {
                XDocument xmlSetupDlgInfo = XDocument.Load(m_setupDlgInfoXml);
                try
                {
                    IEnumerable<XElement> ProductDirs =
                        from ProductDir in xmlSetupDlgInfo.Descendants("StartDialogSettings").Descendants("ProductSubdirs").Descendants("ProductDir")
                        select ProductDir;
                    foreach (var ProductDir in ProductDirs)
                    {
                        if (0 == ProductDir.Attribute("Selectable").Value.ToUpper().CompareTo("YES"))
                        {
                            // Directory exists with this product 
                            if (Directory.Exists(m_setupRootPath + "\\" + ProductDir.Value))
                            {
                                // Check for Target System
                                if (0 == ProductDir.Attribute("TargetSystem").Value.CompareTo(target))
                                {
                                    // The loop goes on after a match, and rc is never reset, so
                                    // true stays true even if a later malformed entry throws and
                                    // is logged.
                                    rc = true;
                                }
                            }
                        }
                    }

                }
                catch (Exception exn)
                {
                    m_LogSettings.LogFileWriteLine("[ExistSubdir4TargetSystem] Exception: " + exn);
                    m_LogSettings.LogFileFlush();
                }
            }
            else
            {
                m_LogSettings.LogFileWriteLine("[ExistSubdir4TargetSystem] Error: File "+m_setupDlgInfoXml+" not found.");
            }
            m_LogSettings.LogFileFlush();
            return rc;

        }
        /// <summary>
        /// For each Application product in m_ProductInfoList that IsApplicationInstalled reports as
        /// installed, compares the fourth version number of the installed and packaged versions.
        /// When the installed one is higher, UI languages are taken from the installed package and
        /// m_UiLanguagesModify is rebuilt. Returns true if this happened for any product; a later
        /// match overwrites an earlier one's languages.
        /// </summary>
        private Boolean SetDataforInstalledPlatform()
        {
            Boolean retS = false;
            foreach (ProductInfo productInfo in m_ProductInfoList)
            {
                if (productInfo.Type == ProductTypes.Application)
                {
                    // Update Application is for an installed platform smaller - check next
                    if (IsApplicationInstalled(productInfo.ProductCode))
                    {
                        // Check for powerpack with versions higher platform version
                        Version insversion = new Version(productInfo.InstalledProductVersion);
                        // new Version throws on an empty or malformed version string, and nothing
                        // in this method catches it.
                        Version selversion = new Version(productInfo.ProductVersion);
                        if (insversion.Revision > selversion.Revision)
                        {
                            // Set Uilanguage from installed package
                            m_UiLanguagesList.Copy(GetLanguageInfoByUuid(productInfo.ProductCode, productInfo.InstalledProductVersion, "UiLanguageInfo"));
                            // The language string is rebuilt from the list just replaced, so the
                            // two stay in step.
                            m_UiLanguagesModify = GetLanguageStringFromList(m_UiLanguagesList);
                            retS = true;
                        }
                    }
                }
            }
            return retS;
        }
        /// <summary>
        /// Rebuilds product, language and data-type state from the selected package's setup.xml.
        /// Each Component named ProductSubdir points to a subdirectory whose own setup.xml is read
        /// into a ProductInfo and merged into the shared lists. Returns true when at least one such
        /// setup.xml was read. Before the window is initialized, the lists are only cleared and
        /// false is returned.
        /// </summary>
        private bool SetApplicationDataXml()
        {
            m_SelectedProductProperties.IsLastVersionSelectable = false;
            bool rc = false;
            string lastVersion = "";

            // m_SelectedProductInfo, m_LicenseProductInfo and m_LicensePackageSelected are not
            // cleared here, so values from an earlier call remain until this call overwrites them.
            m_ProductInfoList.Clear();
            m_SelectedProductProperties.Clear();
            m_UiLanguagesList.Clear();
            m_HelpLanguagesList.Clear();
            m_LanguageUi.Clear();
            m_LanguageHelp.Clear();
            m_DataInfoList.Clear();


            int iCounter = 0;


            if (this.IsInitialized)
            {
                PageSelectPackage.SelectPackageVersion.Content = "";
                PageSelectPackage.SelectPackageUid.Content = "";
                PageSelectPackage.SelectPackagePackagename.Content = "";
                PageSelectPackage.SelectPackageProduct.Content = "";

                // The selected package's file is
                // m_setupRootPath\m_selectedApplicationSubDir\setup.xml, and its parsed document
                // is kept in m_xmlApplicationData.
                m_selectedApplicationInfoXml = m_setupRootPath + "\\" + m_selectedApplicationSubDir + "\\" + "setup.xml";
                if (File.Exists(m_selectedApplicationInfoXml))
                {
                    m_LogSettings.LogFileWriteLine("[DataCollection] Application source: PathName=" + m_selectedApplicationInfoXml);
                    m_xmlApplicationData = XDocument.Load(m_selectedApplicationInfoXml);
                    int j = 0;
                    try
                    {
                        // The query is deferred, so each foreach below walks the components
                        // afresh. A missing Settings or ProductComponents element throws while the
                        // query is built, and is logged as Exception(a).
                        IEnumerable<XElement> Components =
                            from Component in m_xmlApplicationData.Element("Settings").Element("ProductComponents").Descendants("Component")
                            select Component;
                        // This first pass only counts ProductSubdir components; iCounter == 1
                        // later marks a package that has a single subdirectory.
                        try
                        {
                            foreach (var Component in Components)
                            {
                                XElement xmlComponent = Component;
                                XAttribute componentName = xmlComponent.Attribute("Name");
                                if (componentName != null)
                                {
                                    if (0 == componentName.Value.CompareTo("ProductSubdir"))
                                    {
                                        iCounter++;
                                    }
                                }
                            }
                        }
                        catch (Exception exn)
                        {
                            m_LogSettings.LogFileWriteLine("[SetApplicationDataXml] Exception: " + exn);
                            m_LogSettings.LogFileFlush();
                        }
                        Boolean bFirst = true;    // Take last version information only
                        // bFirst stays true until the first Platform, PowerPack, Stealth or
                        // MntService product has been processed, so in that same iteration both
                        // the selection block and the version block below see it as true.
                        foreach (var Component in Components)
                        {
                            XElement xmlComponent = Component;
                            XAttribute componentName = xmlComponent.Attribute("Name");
                            if (componentName != null)
                            {
                                if (0 == componentName.Value.CompareTo("ProductSubdir"))
                                {
                                    ProductInfo productInfo = new ProductInfo();
                                    productInfo.Copy(GetProductInfoXml(xmlComponent));
                                    string setupSub = m_setupRootPath + "\\" + xmlComponent.Value + "\\" + "setup.xml";
                                    // A listed subdirectory without setup.xml is logged and
                                    // skipped; it is not counted in j and does not enter
                                    // m_ProductInfoList.
                                    if (File.Exists(setupSub))
                                    {
                                        m_LogSettings.LogFileWriteLine("[DataCollection] Source: PathName=" + setupSub);
                                        XDocument xmlSettings = XDocument.Load(setupSub);
                                        ProductInfo productInfoXml = new ProductInfo();
                                        // This ProductInfo is built from both the component and
                                        // the subdirectory's own settings document, and it is the
                                        // one stored and used below.
                                        productInfoXml.Copy(GetProductInfoXml(xmlComponent, xmlSettings));
                                        m_ProductInfoList.Add(productInfoXml);

                                        // Set license
                                        if (productInfoXml.Type == ProductTypes.License)
                                        {
                                            m_LicenseProductInfo.Copy(productInfoXml);
                                            // A license product becomes the selected product, and
                                            // turns on license handling, only when it is the sole
                                            // ProductSubdir. Once m_LicensePackageSelected is set,
                                            // SetLicensePropertiesXml runs for this product and
                                            // each later one in the loop.
                                            if (iCounter == 1)
                                            {
                                                m_LicensePackageSelected = true;
                                                m_SelectedProductInfo.Copy(productInfoXml);
                                            }
                                        }
                                        if (productInfoXml.Type == ProductTypes.Platform ||
                                        productInfoXml.Type == ProductTypes.PowerPack ||
                                        productInfoXml.Type == ProductTypes.Stealth_SamePowerPackFeatures ||
                                        productInfoXml.Type == ProductTypes.Stealth_SamePlatformFeatures ||
                                        productInfoXml.Type == ProductTypes.MntService)
                                        {
                                            // Only the first product of these kinds becomes
                                            // m_SelectedProductInfo, and its version is what the
                                            // language lists below are adjusted for.
                                            if (bFirst)
                                            {
                                                m_SelectedProductInfo.Copy(productInfoXml);
                                            }
                                        }
                                        if (productInfoXml.Type == ProductTypes.Platform ||
                                            productInfoXml.Type == ProductTypes.PowerPack ||
                                            productInfoXml.Type == ProductTypes.Application)
                                        {
                                            // Fill dialog from Platform
                                            // Combobox ImportLanguages
                                            m_UiLanguagesList.Copy(GetLanguageInfoXml(m_UiLanguagesList, xmlSettings, "UiLanguageInfo"));
                                            // Each Platform, PowerPack or Application adds its
                                            // languages to the running list, which is then
                                            // adjusted for the selected product's version; the
                                            // rebinding repeats after each such product.
                                            m_UiLanguagesList.Copy(UpdateLanguageInfoForVersion(m_UiLanguagesList, "UiLanguageInfo", m_SelectedProductInfo.ProductVersion));
                                            // DataContext is cleared before SetLanguageData
                                            // refills m_LanguageUi, which it may replace through
                                            // ref, and is set again afterwards, so the combo box
                                            // binds to the refilled collection.
                                            PageInstall.InstallUiLanguage.DataContext = null;
                                            SetLanguageData(m_UiLanguagesList, ref m_LanguageUi);
                                            PageInstall.InstallUiLanguage.DataContext = m_LanguageUi;

                                            // Combobox ImportHelpLanguages
                                            m_HelpLanguagesList.Copy(GetLanguageInfoXml(m_HelpLanguagesList, xmlSettings, "HelpLanguageInfo"));
                                            m_HelpLanguagesList.Copy(UpdateLanguageInfoForVersion(m_HelpLanguagesList, "HelpLanguageInfo", m_SelectedProductInfo.ProductVersion));
                                            PageInstall.InstallHelpLanguage.DataContext = null;
                                            SetLanguageData(m_HelpLanguagesList, ref m_LanguageHelp);
                                            PageInstall.InstallHelpLanguage.DataContext = m_LanguageHelp;
                                        }
                                        if (productInfoXml.Type == ProductTypes.Platform ||
                                            productInfoXml.Type == ProductTypes.PowerPack ||
                                            productInfoXml.Type == ProductTypes.Database ||
                                            productInfoXml.Type == ProductTypes.ProfileDB)
                                        {
                                            // Add Datatype for later use
                                            try
                                            {
                                                // DataTypes, split on ';', limits which unnamed data
                                                // types start checked; an empty value checks all of
                                                // them.
                                                String sDataTypes = GetPropertyForProductCode(productInfoXml.ProductCode, "DataTypes");
                                                List<string> lDataTypes = new List<string>();
                                                if (sDataTypes.Length > 0)
                                                {
                                                    foreach (String dt in sDataTypes.Split(';'))
                                                    {
                                                        lDataTypes.Add(dt);
                                                    }
                                                }
                                                // Get all available data
                                                SetupXmlSettings setupXmlSettings = new SetupXmlSettings(xmlSettings);
                                                setupXmlSettings.Initialize();
                                                // Merge datatypes for selection of available respectively currently installed data
                                                foreach (var line in setupXmlSettings.SettingsDataInfo)
                                                {
                                                    // Each SettingsDataInfo entry has a feature key and
                                                    // a name. An entry already added by an earlier
                                                    // product is merged instead of duplicated.
                                                    DataInfo di = GetDataInfo(m_DataInfoList, line.Key);
                                                    if (di == null)
                                                    {
                                                        // DataType not in DataInfoList => add informations
                                                        DataInfo newdi = new DataInfo();
                                                        newdi.Feature = line.Key;
                                                        // A type with a name in the settings is checked only
                                                        // when its key is T0, and its MaxPath is not set
                                                        // here. An unnamed type gets its name from the
                                                        // ID_Data_<key> resource, is checked when DataTypes
                                                        // is empty or lists it, and takes MaxPath from the
                                                        // settings.
                                                        if (line.Value.Length > 0)
                                                        {
                                                            newdi.Name = line.Value;
                                                            // First data type not selectable if not already installed
                                                            if (newdi.Feature.CompareTo("T0") == 0)
                                                                newdi.Checked = true;
                                                            else
                                                                newdi.Checked = false;
                                                        }
                                                        else
                                                        {
                                                            newdi.Name = GetStringResource("ID_Data_" + line.Key);
                                                            newdi.Checked = false;
                                                            if (lDataTypes.Count == 0 || lDataTypes.Contains(line.Key)) newdi.Checked = true;
                                                            // Maxlength of pathname if action deinstallation or 
                                                            // to be installed ones not installed
                                                            newdi.MaxPath = setupXmlSettings.GetMaxPath(newdi.Feature);
                                                        }
                                                        newdi.Enabled = true;
                                                        m_DataInfoList.Add(newdi);
                                                    }
                                                    else
                                                    {
                                                        // DataType set in DataInfoList
                                                        // Data available respectively installed => check
                                                        // First data type not selectable if not already installed
                                                        if (!di.Checked)
                                                        {
                                                            // Merging never unchecks: a checked type stays
                                                            // checked, and an unchecked one becomes checked when
                                                            // DataTypes is empty or lists it. MaxPath becomes
                                                            // whatever GetLongestOf returns for the stored and
                                                            // the new value.
                                                            if (lDataTypes.Count == 0 || lDataTypes.Contains(line.Key)) di.Checked = true;
                                                        }
                                                        // Maxlength of pathname if action deinstallation or 
                                                        // to be install ones not installed
                                                        di.MaxPath = GetLongestOf(di.MaxPath, setupXmlSettings.GetMaxPath(di.Feature));
                                                    }
                                                }
                                            }
                                            catch (Exception exn)
                                            {
                                                m_LogSettings.LogFileWriteLine("[DataCollection] Exception(c): " + exn);
                                                m_LogSettings.LogFileFlush();
                                            }
                                        }
                                        if (m_LicensePackageSelected)
                                        {
                                            SetLicensePropertiesXml(xmlSettings, productInfoXml);
                                        }
                                        if (productInfoXml.Type == ProductTypes.Platform ||
                                        productInfoXml.Type == ProductTypes.PowerPack ||
                                        productInfoXml.Type == ProductTypes.Stealth_SamePowerPackFeatures ||
                                        productInfoXml.Type == ProductTypes.Stealth_SamePlatformFeatures ||
                                        productInfoXml.Type == ProductTypes.MntService)
                                        {
                                            if (bFirst)
                                            {
                                                // Check for modify - last installed version can only modified
                                                bFirst = false;
                                                // lastVersion starts as this package's
                                                // ProductVersion before GetLastInstalledVersion may
                                                // overwrite it through ref.
                                                lastVersion = productInfoXml.ProductVersion;
                                                // This is an assignment, not a comparison. The flag
                                                // stores whether a last installed version was found,
                                                // and lastVersion then holds that version for the
                                                // registry path.
                                                if (m_SelectedProductProperties.IsLastVersionSelectable = GetLastInstalledVersion(productInfoXml.RegistryPath, ref lastVersion))
                                                {
                                                    SetApplicationPropertiesLastVersion(productInfoXml.RegistryPath+@"\"+lastVersion);
                                                }
                                                // The package's own settings are applied after any
                                                // last-version properties, and only for the first
                                                // platform-type product.
                                                SetApplicationPropertiesXml(xmlSettings, productInfoXml);
                                            }
                                        }
                                        // j counts the subdirectories whose setup.xml was read,
                                        // whatever their type.
                                        j++;
                                    }
                                    else
                                    {
                                        m_LogSettings.LogFileWriteLine("[DataCollection] File not found: PathName=" + setupSub);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exn)
                    {
                        m_LogSettings.LogFileWriteLine("[DataCollection] Exception(a): " + exn);
                        m_LogSettings.LogFileFlush();
                    }

                    // With at least one readable subdirectory, the current properties come from
                    // the last installed version when one was found, otherwise from the standard
                    // settings, and the info box is refreshed. An exception in the loop still
                    // reaches this step with the j reached so far.
                    if (j > 0)
                    {
                        if (m_SelectedProductProperties.IsLastVersionSelectable)
                            SetLastVersionPropertiesToCurrent();
                        else
                            SetStandardPropertiesToCurrent();
                        SetInfoBox4SelectedApplication();
                        rc = true;
                    }
                }
                else
                {
                    m_LogSettings.LogFileWriteLine("[DataCollection] File not found: PathName=" + m_selectedApplicationInfoXml);
                }
                m_LogSettings.LogFileFlush();
            }
            return rc;
        }
        /// <summary>
        /// Rebuilds languages and data types for m_ApplicationToModify from installed-product data
        /// instead of setup.xml files. After SetProductInfoList fills m_ProductInfoList, UI and
        /// help languages come from Application products, and data types from PowerPack, Database
        /// and ProfileDB products. When SetProductInfoList fails, all of this is skipped and false
        /// is returned.
        /// </summary>
        private Boolean SetApplicationDataReg()
        {
            if (SetProductInfoList(m_ApplicationToModify, false))
            {
                foreach (ProductInfo productInfo in m_ProductInfoList)
                {
                    // ApplicationType is read per product code; a value that is not a number makes
                    // Convert.ToInt32 throw, and nothing here catches it.
                    Int32 iAppType = Convert.ToInt32(GetPropertyByUuid(productInfo.ProductCode, "ApplicationType"));
                    if (iAppType == ApplicationTypes.Application)
                    {
                        // Fill dialog from Application(s)
                        // Combobox ImportLanguages
                        // Preselect languages from registry
                        m_UiLanguagesList.Copy(GetLanguageInfoByUuid(productInfo.ProductCode, productInfo.InstalledProductVersion, "UiLanguageInfo"));
                        // Like the UI list, the help list is replaced rather than merged, so with
                        // several Application products the last one's languages win.
                        m_HelpLanguagesList.Copy(GetLanguageInfoByUuid(productInfo.ProductCode, productInfo.InstalledProductVersion, "HelpLanguageInfo"));
                    }
                }
                // Both collections are cleared and unbound before refilling, so the combo boxes
                // bind to the rebuilt data.
                m_LanguageUi.Clear();
                m_LanguageHelp.Clear();
                PageInstall.InstallUiLanguage.DataContext = null;
                PageInstall.InstallHelpLanguage.DataContext = null;
                SetLanguageData(m_UiLanguagesList, ref m_LanguageUi);
                SetLanguageData(m_HelpLanguagesList, ref m_LanguageHelp);
                PageInstall.InstallUiLanguage.DataContext = m_LanguageUi;
                PageInstall.InstallHelpLanguage.DataContext = m_LanguageHelp;


                // Unlike the languages, data types are merged across products, so the list ends up
                // as the union of each AvailableDataTypes value.
                m_DataInfoList.Clear();
                foreach (ProductInfo productInfo in m_ProductInfoList)
                {
                    Int32 iAppType = Convert.ToInt32(GetPropertyByUuid(productInfo.ProductCode, "ApplicationType"));
                    if (iAppType == ApplicationTypes.PowerPack ||
                        iAppType == ApplicationTypes.Database ||
                        iAppType == ApplicationTypes.ProfileDB)
                    {
                        // installedDataTypes decides the check marks: an available type is checked
                        // when FindInList finds it there, and no step here sets Checked to false.
                        String installedDataTypes = GetDataTypesByUuid(productInfo.ProductCode);
                        String sAllDataTypes = GetPropertyByUuid(productInfo.ProductCode, "AvailableDataTypes");
                        // Get all available data types
                        string[] sDataTypes = sAllDataTypes.Split(';');
                        // Merge datatypes for selection of available respectively currently installed data
                        foreach (String s in sDataTypes)
                        {
                            // Empty entries, such as the one after a trailing ';', are skipped.
                            if (s.Length > 0)
                            {
                                if (!FindInDataInfo(m_DataInfoList, s))
                                {
                                    DataInfo di = new DataInfo();
                                    di.Feature = s;
                                    string resourceName = "ID_Data_" + s;
                                    di.Name = GetStringResource(resourceName);
                                    if (FindInList(installedDataTypes, s)) di.Checked = true;
                                    di.Enabled = true;
                                    m_DataInfoList.Add(di);
                                }
                                else
                                {
                                    // Each stored entry with the same feature is updated, not only
                                    // the first.
                                    foreach (DataInfo di in m_DataInfoList)
                                    {
                                        if (di.Feature.CompareTo(s) == 0)
                                        {
                                            if (FindInList(installedDataTypes, s)) di.Checked = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Returns true whenever SetProductInfoList succeeded, even if no product added
                // languages or data types.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds a basic ProductInfo for one ProductSubdir component: Type from its numeric Type
        /// attribute, Subdir from its text, InternalName from the subdirectory's setup.xml through
        /// PackageXmlData, and IsTrial false. A missing Type attribute throws
        /// NullReferenceException, and a non-numeric one throws FormatException.
        /// </summary>
        private ProductInfo GetProductInfoXml(XElement comp)
        {
            PackageXmlData xmlPackageData = new PackageXmlData(m_setupRootPath + "\\" + comp.Value, "setup.xml", null);
            ProductInfo pi = new ProductInfo()
            {
                IsTrial = false,
                Type = Convert.ToInt32(comp.Attribute("Type").Value),
                Subdir = comp.Value,
                InternalName = xmlPackageData.GetData("InternalName")
            };
            return pi;
        }
    }
}
