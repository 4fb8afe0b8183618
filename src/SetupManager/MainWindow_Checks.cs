/*
 * Validates what the setup window asks for and checks the machine before packages are chosen or
 * installed. On the Properties page, paths and the customer code are validated field by field,
 * failing fields are colored red, and one error text is built from the collected error codes. Disk
 * space is summed per drive over the checked products that are not installed yet and compared with
 * free space. Installed products are queried through the MSI interop and the registry, and default
 * roots and values come from environment variables and the registry. The methods share the
 * selected product's properties and info, the product list, and m_LogSettings, where log lines are
 * written and then flushed before a check returns its verdict.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.XPath;

namespace Quadato.SetupManager
{
    /// <summary>
    /// Setup for applications.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Helper

        /// <summary>
        /// Validates pp field by field. Each label and box is reset to its normal brush before it
        /// is tested, so a field corrected since the last call loses its red color. Negative codes
        /// are collected without duplicates in the order first met: two empty paths and one missing
        /// drive give [-1, -5], and the message gets two texts after the header. Stages run in
        /// order (field checks, data path length, work path length), the first failing stage
        /// returns false, and the log is flushed on every exit.
        /// </summary>
        private bool CheckApplicationProperties(ProductProperties pp)
        {
            int result = 0;
            List<int> err = new List<int>();

            // Check SystemRoot
            PageProperties.PropertiesError.Visibility = Visibility.Hidden;
            PageProperties.PropertiesProgramRootDescription.Foreground = m_LabelForegroundBrush;
            PageProperties.PropertiesProgramRoot.Foreground = m_TextBoxForegroundBrush;
            // The field's visibility is passed along, so a field the page hides always passes with
            // 0.
            if (0 > (result = CheckValidPath(PageProperties.PropertiesProgramRoot.Visibility, pp.SystemRoot.CurrentValue)))
            {
                if (!err.Contains(result)) err.Add(result);
                m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.SystemRoot.CurrentValue);
                PageProperties.PropertiesProgramRootDescription.Foreground = Brushes.Red;
                PageProperties.PropertiesProgramRoot.Foreground = Brushes.Red;
            }

            // Check CustomerCode
            PageProperties.PropertiesCustomerCodeDescription.Foreground = m_LabelForegroundBrush;
            PageProperties.PropertiesCustomerCode.Foreground = m_TextBoxForegroundBrush;
            if (0 > (result = CheckCustomerCode(PageProperties.PropertiesCustomerCode.Visibility, pp.CustomerCode.CurrentValue)))
            {
                if (!err.Contains(result)) err.Add(result);
                m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid directory (CustomerCode): " + pp.CustomerCode.CurrentValue);
                PageProperties.PropertiesCustomerCodeDescription.Foreground = Brushes.Red;
                PageProperties.PropertiesCustomerCode.Foreground = Brushes.Red;
            }

            // With AddonPath set, the data root, work root and settings roots are not checked at
            // all.
            if (m_LogSettings.AddonPath == false)
            {
                // Check DataRoot
                PageProperties.PropertiesDataRootDescription.Foreground = m_LabelForegroundBrush;
                PageProperties.PropertiesDataRoot.Foreground = m_TextBoxForegroundBrush;
                if (0 > (result = CheckValidPath(PageProperties.PropertiesDataRoot.Visibility, pp.DataRoot.CurrentValue)))
                {
                    if (!err.Contains(result)) err.Add(result);
                    m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.DataRoot.CurrentValue);
                    PageProperties.PropertiesDataRootDescription.Foreground = Brushes.Red;
                    PageProperties.PropertiesDataRoot.Foreground = Brushes.Red;
                }
                // Check DataRootWork
                PageProperties.PropertiesDataRootWorkDescription.Foreground = m_LabelForegroundBrush;
                PageProperties.PropertiesDataRootWork.Foreground = m_TextBoxForegroundBrush;
                if (0 > (result = CheckValidPath(PageProperties.PropertiesDataRootWork.Visibility, pp.DataRootWrk.CurrentValue)))
                {
                    if (!err.Contains(result)) err.Add(result);
                    m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.DataRootWrk.CurrentValue);
                    PageProperties.PropertiesDataRootWorkDescription.Foreground = Brushes.Red;
                    PageProperties.PropertiesDataRootWork.Foreground = Brushes.Red;
                }
                // Check UserSettings
                PageProperties.PropertiesUserSettingsDescription.Foreground = m_LabelForegroundBrush;
                PageProperties.PropertiesUserSettings.Foreground = m_TextBoxForegroundBrush;
                if (0 > (result = CheckValidPath(PageProperties.PropertiesUserSettings.Visibility, pp.UserSettings.CurrentValue)))
                {
                    if (!err.Contains(result)) err.Add(result);
                    m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.UserSettings.CurrentValue);
                    PageProperties.PropertiesUserSettingsDescription.Foreground = Brushes.Red;
                    PageProperties.PropertiesUserSettings.Foreground = Brushes.Red;
                }
                // Check StationSettings
                PageProperties.PropertiesStationSettingsDescription.Foreground = m_LabelForegroundBrush;
                PageProperties.PropertiesStationSettings.Foreground = m_TextBoxForegroundBrush;
                if (0 > (result = CheckValidPath(PageProperties.PropertiesStationSettings.Visibility, pp.StationSettings.CurrentValue)))
                {
                    if (!err.Contains(result)) err.Add(result);
                    m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.StationSettings.CurrentValue);
                    PageProperties.PropertiesStationSettingsDescription.Foreground = Brushes.Red;
                    PageProperties.PropertiesStationSettings.Foreground = Brushes.Red;
                }
                // Check CompanySettings
                PageProperties.PropertiesCompanySettingsDescription.Foreground = m_LabelForegroundBrush;
                PageProperties.PropertiesCompanySettings.Foreground = m_TextBoxForegroundBrush;
                if (0 > (result = CheckValidPath(PageProperties.PropertiesCompanySettings.Visibility, pp.CompanySettings.CurrentValue)))
                {
                    if (!err.Contains(result)) err.Add(result);
                    m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.CompanySettings.CurrentValue);
                    PageProperties.PropertiesCompanySettingsDescription.Foreground = Brushes.Red;
                    PageProperties.PropertiesCompanySettings.Foreground = Brushes.Red;
                }
            }

            // Show errormessages
            if (err.Count > 0)
            {
                // Header plus one resource text per distinct code; a code outside -1 to -8 adds
                // nothing.
                string s = GetStringResource("ID_ErrorPathHeader");
                foreach (int i in err)
                {
                    switch (i)
                    {
                        case -1: s += GetStringResource("ID_ErrorPathEmpty"); break;
                        case -2: s += GetStringResource("ID_ErrorPathSyntax"); break;
                        case -3: s += GetStringResource("ID_ErrorCustomerCode"); break;
                        case -4: s += GetStringResource("ID_ErrorPathEnvironment"); break;
                        case -5: s += GetStringResource("ID_ErrorDriveNotFound"); break;
                        case -6: s += GetStringResource("ID_ErrorDriveNotLocalOrNetwork"); break;
                        case -7: s += GetStringResource("ID_ErrorDriveIsCDRom"); break;
                        case -8: s += GetStringResource("ID_ErrorDriveIsUnknown"); break;
                    }
                }
                PageProperties.PropertiesError.Text = s;
                PageProperties.PropertiesError.Visibility = Visibility.Visible;
                m_LogSettings.LogFileFlush();
                return false;
            }

            // Colors are reset again before each length check. Both CheckMaxPathLength calls read
            // the selected product's properties and info rather than pp.
            PageProperties.PropertiesCustomerCodeDescription.Foreground = m_LabelForegroundBrush;
            PageProperties.PropertiesCustomerCode.Foreground = m_TextBoxForegroundBrush;
            PageProperties.PropertiesDataRootDescription.Foreground = m_LabelForegroundBrush;
            PageProperties.PropertiesDataRoot.Foreground = m_TextBoxForegroundBrush;
            // Mode 1 uses the fixed folder QUADATO rather than the customer code, so only the data
            // root is marked red.
            string lp = CheckMaxPathLength(1);
            if (lp.Length > 0)
            {
                m_LogSettings.LogFileWriteLine("[CheckMaxDataPath] DataPath to long: " + lp);
                PageProperties.PropertiesDataRootDescription.Foreground = Brushes.Red;
                PageProperties.PropertiesDataRoot.Foreground = Brushes.Red;
                string s = GetStringResource("ID_ErrorLengthOfPathName") + " (" + lp + ")";
                PageProperties.PropertiesError.Text = s;
                PageProperties.PropertiesError.Visibility = Visibility.Visible;
                m_LogSettings.LogFileFlush();
                return false;
            }

            PageProperties.PropertiesCustomerCodeDescription.Foreground = m_LabelForegroundBrush;
            PageProperties.PropertiesCustomerCode.Foreground = m_TextBoxForegroundBrush;
            PageProperties.PropertiesDataRootWorkDescription.Foreground = m_LabelForegroundBrush;
            PageProperties.PropertiesDataRootWork.Foreground = m_TextBoxForegroundBrush;
            // The mode 2 path contains the customer code, so when it is too long both the customer
            // code and the work root turn red.
            string wlp = CheckMaxPathLength(2);
            if (wlp.Length > 0)
            {
                m_LogSettings.LogFileWriteLine("[CheckMaxDataPath] WorkPath to long: " + wlp);
                PageProperties.PropertiesCustomerCodeDescription.Foreground = Brushes.Red;
                PageProperties.PropertiesCustomerCode.Foreground = Brushes.Red;
                PageProperties.PropertiesDataRootWorkDescription.Foreground = Brushes.Red;
                PageProperties.PropertiesDataRootWork.Foreground = Brushes.Red;
                string s = GetStringResource("ID_ErrorLengthOfPathName") + " (" + wlp + ")";
                PageProperties.PropertiesError.Text = s;
                PageProperties.PropertiesError.Visibility = Visibility.Visible;
                m_LogSettings.LogFileFlush();
                return false;
            }

            m_LogSettings.LogFileFlush();
            return true;
        }

        /// <summary>
        /// Checks the properties of the selected product, the ones the Properties page shows.
        /// </summary>
        private bool CheckApplicationProperties()
        {
            return CheckApplicationProperties(m_SelectedProductProperties);
        }

        /// <summary>
        /// Returns 0 for a hidden field or a valid path. Otherwise it returns a negative code that
        /// CheckApplicationProperties turns into text: -1 empty, -2 syntax, -4 unknown environment
        /// variable, -5 drive not found, -6 drive of another type, -7 CD-ROM drive, -8 unknown
        /// drive type.
        /// </summary>
        private int CheckValidPath(Visibility v, string p)
        {
            if (v == Visibility.Visible)
            {
                string path = p;
                if (path.Length == 0) return -1;
                if (path.Length == 1) if (path.CompareTo("-") == 0) return -2;
                // Only a variable at the very start is expanded. With DATA set to "D:\Files",
                // "%DATA%\App" becomes "D:\Files\App". "%DATA" without a closing sign gives -2,
                // and an unset variable gives -4; a % elsewhere is left as it is.
                int pos1 = path.IndexOf("%");
                if (pos1 == 0)
                {
                    int pos2 = path.IndexOf("%", pos1 + 1);
                    if (pos2 > 0)
                    {
                        string env = path.Substring(pos1 + 1, pos2 - pos1 - 1);
                        string value = System.Environment.GetEnvironmentVariable(env);
                        if (value == null) return -4;
                        // Replace swaps every occurrence of the token, not only the leading one.
                        path = path.Replace("%" + env + "%", value);
                    }
                    else
                    {
                        return -2;
                    }
                }
                // Checked again because the text may have changed through expansion.
                if (path.Length == 0) return -1;
                // Only a drive letter or a backslash can start a valid path (see the regex below),
                // and DriveInfo throws on any other first character.
                if (!Regex.IsMatch(path, @"^[a-zA-Z\\]")) return -2;
                if (path.Substring(0, 1).CompareTo(@"\") != 0)
                {
                    bool driveFound = false;
                    // The DriveInfo built from the first letter has a name such as "D:\",
                    // upper-cased to match the names GetDrives returns. The type tests use this
                    // drive's DriveType.
                    DriveInfo d = new DriveInfo(path.Substring(0, 1));
                    DriveInfo[] drivelist = DriveInfo.GetDrives();
                    foreach (DriveInfo drive in drivelist)
                    {
                        if (drive.Name.CompareTo(d.Name.ToUpper()) == 0)
                        {
                            driveFound = true;
                            if (d.DriveType == DriveType.CDRom) return -7;
                            if (d.DriveType == DriveType.Unknown) return -8;
                            // Fixed, network and removable drives pass; other types, such as RAM
                            // disks or drives without a root directory, give -6.
                            if (d.DriveType != DriveType.Fixed && d.DriveType != DriveType.Network && d.DriveType != DriveType.Removable) return -6;
                        }
                    }
                    // A letter with no mounted drive, e.g. "Q:\x" when Q: does not exist, gives
                    // -5. A path starting with a backslash, such as a UNC path, skips the drive
                    // test entirely.
                    if (driveFound == false) return -5;
                }
                // RegEx: "^(([a-zA-Z]\:)|(\\))(\\{1}|((\\{1})[^\\]([^/:*?<>\"|]*))+)$"
                Regex re = new Regex(@"^(([a-zA-Z]\:)|(\\))(\\{1}|((\\{1})[^\\]([^/:*?<>""|]*))+)$");
                if (!re.IsMatch(path))
                {
                    return -2;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns "" when there is room for the checked products that are not installed yet: their
        /// program size on the drive of the program directory and their data size on the drive of
        /// the data directory, added up where both share a drive. Otherwise it returns each drive
        /// short of room as "{drive} {MB needed} MB", joined with ';'.
        /// </summary>
        private string CheckDiskSpace()
        {
            // Keys are upper-cased drives such as "C:", so sizes on the same drive add up. Two
            // products of 100 MB program and 50 MB data, with the program root on C: and the data
            // root on D:, give C: 200 and D: 100.
            Dictionary<string, double> needed = new Dictionary<string, double>();
            foreach (ProductInfo pi in m_ProductInfoList)
            {
                if (pi.Checked && !IsApplicationInstalled(pi.ProductCode))
                {
                    AddDiskSpace(needed, m_SelectedProductProperties.SystemRoot.CurrentValue, pi.PackageProgSize);
                    AddDiskSpace(needed, m_SelectedProductProperties.DataRoot.CurrentValue, pi.PackageDataSize);
                }
            }

            // Only drives short of room are listed, e.g. "C: 200.00 MB;D: 100.00 MB" when both
            // lack space.
            string result = "";
            foreach (KeyValuePair<string, double> drive in needed)
            {
                string missing = GetMissingDiskSpace(drive.Key, drive.Value);
                if (missing.Length > 0)
                {
                    if (result.Length > 0) result += ";";
                    result += missing;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds mb to the drive of path. Environment variables in the path are expanded first, and a
        /// path without a drive letter, such as a UNC path, is skipped.
        /// </summary>
        private void AddDiskSpace(Dictionary<string, double> needed, string path, double mb)
        {
            string p = Environment.ExpandEnvironmentVariables(path);
            // A path such as "\\server\share" has no colon at index 1 and adds nothing.
            if (p.Length < 2 || p[1] != ':') return;

            string drive = p.Substring(0, 2).ToUpper();
            double sum = 0;
            // TryGetValue leaves sum at 0 for a new drive, so the first entry for a drive stores
            // mb itself.
            needed.TryGetValue(drive, out sum);
            needed[drive] = sum + mb;
        }

        /// <summary>
        /// Returns "" when the drive has mb free, else "{drive} {mb} MB". A drive that cannot be
        /// read counts as short of room.
        /// </summary>
        private string GetMissingDiskSpace(string drive, double mb)
        {
            try
            {
                // mb is converted to bytes at 1048576 per MB, so 1.5 MB needs 1572864 free bytes.
                if (new DriveInfo(drive).AvailableFreeSpace >= mb * 1048576) return "";
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[CheckDiskSpace] Exception: " + ex);
            }
            // Reached when space is short or DriveInfo threw, e.g. for a drive that is not ready.
            // The amount reported is the full need, not the gap to the free space.
            return drive + " " + String.Format("{0:0.00}", mb) + " MB";
        }

        /// <summary>
        /// Runs before each package. Windows Installer keeps its cache on the system drive, so that
        /// drive needs room for the program size of the checked products not installed yet. If it
        /// has not, the Install page says so, the out-of-disk state is set as the installer's own
        /// message sets it, and false is returned.
        /// </summary>
        private bool CheckCDrive()
        {
            double mb = 0;
            foreach (ProductInfo pi in m_ProductInfoList)
            {
                if (pi.Checked && !IsApplicationInstalled(pi.ProductCode)) mb += pi.PackageProgSize;
            }

            // The system drive comes from the system directory's root: "C:\Windows\System32" gives
            // "C:\", cut to "C:". Data sizes are not counted here.
            string missing = GetMissingDiskSpace(Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 2), mb);
            if (missing.Length == 0) return true;

            m_LogSettings.LogFileWriteLine("[CheckCDrive] Not enough disk space: " + missing);
            m_LogSettings.LogFileFlush();
            PageInstall.SetMessage(String.Format(GetStringResource("ID_ErrorDiskSpace"), missing));
            m_OutOfDiskSpace = true;
            m_FinalMessageId = 1;
            return false;
        }

        /// <summary>
        /// Returns 0 if the code is valid or the field is hidden. It returns -1 for empty, -2 if
        /// the code has a character not allowed in a folder name, and -3 for the reserved name
        /// QUADATO in any letter case, which mode 1 of CheckMaxPathLength uses as a folder of its
        /// own.
        /// </summary>
        private int CheckCustomerCode(Visibility v, string c)
        {
            if (v == Visibility.Visible)
            {
                if (c.Length == 0) return -1;
                // Any of \ : / * ? " < > | gives -2, e.g. "A/B". The reserved name test runs only
                // after this one.
                Regex re = new Regex(@"[\\:/*?""<>|]");
                if (re.IsMatch(c)) return -2;
                if (c.ToUpper().CompareTo("QUADATO") == 0) return -3;
            }
            return 0;
        }

        /// <summary>
        /// Builds, for each data feature, the deepest path that will be created and keeps the
        /// longest. It returns that path if it is longer than 243 characters, otherwise "". Worked
        /// example for mode 1: "D:\Data" (7) + "\" + ExternalName "App" (3) + "\" + version "2.0"
        /// (3) + "\" + feature text "Parts" (5) + "\QUADATO\" (9) + MaxPath of 30 gives 60
        /// characters, which is accepted. Any mode other than 1 or 2 leaves the base empty.
        /// </summary>
        private string CheckMaxPathLength(int mode)
        {
            //260
            //243 = 260 - 9 - max length - listseperator
            string maxpath = ""; // calculated max path
            string basepath = ""; // basepath (environmentvariable resolved)
            if (mode == 1)
                basepath = m_SelectedProductProperties.DataRoot.CurrentValue + @"\" + m_SelectedProductInfo.ExternalName + @"\" + m_SelectedProductInfo.ProductVersion;
            else if (mode == 2)
                basepath = m_SelectedProductProperties.DataRootWrk.CurrentValue;
            // Expansion runs after the parts are joined, so a root written with a variable is
            // resolved before lengths are compared.
            basepath = Environment.ExpandEnvironmentVariables(basepath);
            foreach (DataInfo di in m_DataInfoList)
            {
                string path_sub = "";
                string feature_content = GetStringResource("ID_Data_" + di.Feature);
                if (mode == 1)
                    path_sub = basepath + "\\" + feature_content + "\\QUADATO\\";
                else if (mode == 2)
                    path_sub = basepath + "\\" + feature_content + "\\" + m_SelectedProductProperties.CustomerCode.CurrentValue + "\\";
                string p = path_sub + di.MaxPath;
                // Strictly greater keeps the first of equally long paths. An empty data list
                // leaves maxpath empty, so the result is "".
                if (p.Length > maxpath.Length) maxpath = p;
            }
            if (maxpath.Length > 243)
                return maxpath;
            else
                return "";
        }

        private bool IsApplicationInstalled(string pCode)
        {
            // Only the DEFAULT install state counts as installed; every other state returned for
            // the product code gives false.
            if (MSIInterop.MSIdll.MsiQueryProductState(pCode) == MSIInterop.MSIdll.INSTALLSTATE.DEFAULT)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks in the 32-bit registry view first, then the 64-bit view. A DisplayName that is
        /// missing or not a string moves on to the next view, and "" means neither view has one.
        /// </summary>
        private string GetDisplayNameOfInstalledApplication(string pcode)
        {
            string o;
            Microsoft.Win32.RegistryKey key = m_RegistryLMKey32.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + pcode);
            if (key != null)
            {
                o = key.GetValue("DisplayName") as string;
                if (o != null)
                    return o;
            }
            key = m_RegistryLMKey64.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + pcode);
            if (key != null)
            {
                o = key.GetValue("DisplayName") as string;
                if (o != null)
                    return o;
            }
            return "";
        }

        private string GetVersionOfInstalledApplication(string productcode)
        {
            // The builder holds 33 characters, and uilen is passed by reference to
            // MsiGetProductInfo. The method returns the builder's text, which is still empty if
            // the call threw before writing.
            uint uilen = 33;
            StringBuilder sb = new StringBuilder((int)uilen);
            try
            {
                MSIInterop.MSIdll.MsiGetProductInfo(productcode, "VersionString", sb, ref uilen);
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetVersionOfInstalledApplication] Exception: " + ex);
                m_LogSettings.LogFileFlush();
            }
            return sb.ToString();
        }

        /// <summary>
        /// The unversioned property is preferred, and the versioned lookup runs only when it yields
        /// null. "" comes back when both are null or a lookup throws.
        /// </summary>
        private string GetTargetSystemOfInstalledApplication(string productcode)
        {
            try
            {
                string res = "";
                if ((res = GetUnversionedPropertyByUuid(productcode, "ApplicationTargetSystem")) == null)
                {
                    res = GetPropertyByUuid(productcode, "ApplicationTargetSystem");
                }
                if (res != null)
                    return res;
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetTargetSystemOfInstalledApplication] Exception: " + ex);
                m_LogSettings.LogFileFlush();
            }
            return "";
        }

        /// <summary>
        /// Returns the variable's value, or "c:" when it is unset, empty or reading it throws;
        /// GetStandardDataRoot follows the same rule.
        /// </summary>
        private string GetStandardWorkOrSettingsRoot(string env)
        {
            string s = null;
            try
            {
                s = System.Environment.GetEnvironmentVariable(env);
            }
            catch { }
            if (s == null || s.Length == 0)
            {
                s = "c:";
            }
            return s;
        }

        /// <summary>
        /// env may list two names separated by ';', and normally only the first is used. For
        /// InternalId "9001", a 64-bit OS picks ProgramW6432 for an x64 target and the second name
        /// otherwise, while a 32-bit OS keeps the first. A failed lookup falls back to "c:" as with
        /// the other roots.
        /// </summary>
        private string GetStandardSystemRoot(string env)
        {
            string s = null;
            if (env.Contains(";"))
            {
                string[] e = env.Split(';');
                env = e[0];
                if (m_SelectedProductInfo.InternalId.CompareTo("9001") == 0)
                {
                    if (System.Environment.Is64BitOperatingSystem)
                    {
                        if (m_SelectedProductInfo.TargetSystem.CompareTo("x64") == 0)
                            env = "ProgramW6432";
                        else
                            env = e[1];
                    }
                    else
                    {
                        env = e[0];
                    }
                }
            }
            try
            {
                s = System.Environment.GetEnvironmentVariable(env);
            }
            catch { }
            if (s == null || s.Length == 0)
            {
                s = "c:";
            }
            return s;
        }

        private string GetStandardDataRoot(string env)
        {
            string s = null;
            try
            {
                s = System.Environment.GetEnvironmentVariable(env);
            }
            catch { }
            if (s == null || s.Length == 0)
            {
                s = "c:";
            }
            return s;
        }

        /// <summary>
        /// Registry.GetValue returns the default when the value is missing and null when the key is
        /// missing. Null and empty text both become "Company name", and a value that is not a
        /// string makes the cast throw.
        /// </summary>
        private string GetStandardCompanyCode(string regkey, string regvaluename, string defaultvalue)
        {
            string s = null;
            s = (string)Microsoft.Win32.Registry.GetValue(regkey, regvaluename, defaultvalue);
            if (s == null)
            {
                s = "Company name";
            }
            else
            {
                if (s.Length == 0)
                {
                    s = "Company name";
                }
            }
            return s;
        }

        /// <summary>
        /// Outer ';' are trimmed and the first entry is the default, so "a;b" gives "a". For
        /// InternalId 10, 30 or 31 with system language id "1033", the second entry "b" is used, so
        /// the list then needs at least two entries. Convert.ToInt32 throws on an InternalId that
        /// is not a number.
        /// </summary>
        private string GetStandardMeasurement(string valuelist)
        {
            string s = null;
            string v = valuelist.Trim(';');
            string[] value = v.Split(';');
            s = value[0];
            if (Convert.ToInt32(m_SelectedProductInfo.InternalId) == 10 ||
                Convert.ToInt32(m_SelectedProductInfo.InternalId) == 30 ||
                Convert.ToInt32(m_SelectedProductInfo.InternalId) == 31)
            {
                if (m_SystemLanguageId.CompareTo("1033") == 0)
                {
                    s = value[1];
                }
            }
            return s;
        }

        /// <summary>
        /// Runs the prerequisite checks for the package selection page. The verdict is left in
        /// SelectPackageError and in whether the first page's Next button is visible.
        /// </summary>
        private void CheckPrerequisites()
        {
            // Skip changes
            if (m_InstallMode == 5) return;

            // Check Access Database Engine Runtime
            CheckAccessDbEngine();
            // The index is guarded because Selected is negative when no target system is chosen.
            // The result may be overwritten below, and the last line shows whatever text is left.
            if (m_TargetSystems.Selected >= 0) PageSelectPackage.SelectPackageError.Text = CheckAccessDbEngine(m_TargetSystems.ValueList[m_TargetSystems.Selected]);

            string r = "";
            // Check .Net Framework 4.5.2 and MsXML6
            r = CheckDotNetVersion(r);
            r = CheckMsxml6(r);
            if (r.Length > 0)
            {
                m_PageButtonControl[0].ButtonNext.IsVisible = false;
                PageSelectPackage.SelectPackageError.Text = r;
                PageSelectPackage.SelectPackageError.Visibility = Visibility.Visible;
            }
            else
            {
                PageSelectPackage.SelectPackageError.Visibility = Visibility.Hidden;
                // Check closed QUADATO process
                while (IsQuadatoRunning(1) != 0) ;
            }
            // Windows XP check
            if (m_OSName.Contains("Windows XP"))
            {
                string e = GetStringResource("ID_ErrorNotLicensedForOS");
                PageSelectPackage.SelectPackageError.Text = string.Format(e, m_OSName);
                PageSelectPackage.SelectPackageError.Visibility = Visibility.Visible;
                m_PageButtonControl[0].ButtonNext.IsVisible = false;
            }
            // Shows whatever text the checks left, including the Access engine text after the
            // prerequisites passed and the label was hidden.
            if (PageSelectPackage.SelectPackageError.Text.Length > 0) PageSelectPackage.SelectPackageError.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns 0 when no QUADATO process exists. In mode 0 it shows a notice and returns 1. In
        /// mode 1, OK returns 1 so the caller checks again, while Cancel closes the window and
        /// scanning goes on. Other modes show nothing.
        /// </summary>
        private int IsQuadatoRunning(int mode)
        {
            Process[] procs = Process.GetProcesses();
            foreach (Process proc in procs)
            {
                // Names are compared upper-cased, so any letter case matches. The text depends on
                // m_InstallMode: 3 or 5 remove, 2 modify, anything else install. It is formatted
                // with the process id and name.
                if (proc.ProcessName.ToUpper().CompareTo("QUADATO") == 0)
                {
                    string s = "";
                    if (m_InstallMode == 3 || m_InstallMode == 5) s = GetStringResource("ID_ErrorQuadatoRunningTaskRemove");
                    else if (m_InstallMode == 2) s = GetStringResource("ID_ErrorQuadatoRunningTaskModify");
                    else s = GetStringResource("ID_ErrorQuadatoRunningTaskInstall");
                    s = string.Format(s, proc.Id, proc.ProcessName);
                    string c = Title;
                    string mwt = proc.MainWindowTitle;
                    // A non-empty main window title switches to the variant that names the running
                    // window by its title.
                    if (mwt != null)
                    {
                        if (mwt.Length > 0)
                            if (m_InstallMode == 3 || m_InstallMode == 5) s = GetStringResource("ID_ErrorQuadatoRunningRemove");
                            else if (m_InstallMode == 2) s = GetStringResource("ID_ErrorQuadatoRunningModify");
                            else s = GetStringResource("ID_ErrorQuadatoRunningInstall");
                        s = string.Format(s, proc.MainWindowTitle);
                    }
                    MessageBoxResult answer = MessageBoxResult.None;
                    if (mode == 0)
                    {
                        MessageBox.Show(s, c, MessageBoxButton.OK);
                        return 1;
                    }
                    else if (mode == 1)
                    {
                        answer = MessageBox.Show(s, c, MessageBoxButton.OKCancel);
                        if (answer == MessageBoxResult.OK) return 1; else Close();
                    }
                }
            }
            return 0;
        }

        private string CheckDotNetVersion(string msg)
        {
            // Check .Net Framework 4.5.2
            int targetVersion = 379893;
            // Release is read as an integer. Registry.GetValue yields null when the key is missing
            // and Int32.MinValue when the value is missing, and both fail the comparison with
            // targetVersion.
            object o = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", Int32.MinValue);
            if (o == null || (int)o < targetVersion)
            {
                if (msg.Length == 0) msg = GetStringResource("ID_ErrorMissingPackages"); else msg = msg + ",";
                msg = msg + " " + GetStringResource("ID_ErrorFrameworkFull");
                msg = msg + ". " + GetStringResource("ID_ErrorFrameworkLocation");
                return msg;
            }
            return "";
        }

        private string CheckMsxml6(string msg)
        {
            // Check MSXML6
            try
            {
                // The test is whether value "6.0" exists under the version list. A missing key
                // falls through, and a missing value makes ToString throw, which the catch also
                // lets fall through, so both cases append the MSXML text. msg is returned
                // unchanged when the value is found.
                Microsoft.Win32.RegistryKey key = m_RegistryCRKeyDefault.OpenSubKey(@"CLSID\{2933BF90-7B36-11D2-B20E-00C04F983E60}\VersionList");
                if (key != null)
                {
                    string val = key.GetValue("6.0").ToString();
                    if (val != null) return msg;
                }
            }
            catch { }
            if (msg.Length == 0) msg = GetStringResource("ID_ErrorMissingPackages"); else msg = msg + ",";
            return msg + " " + GetStringResource("ID_ErrorMsXml60");
        }

        /// <summary>
        /// Reads the CLSID registered for the ACE OLE DB provider. It then looks for that CLSID's
        /// InprocServer32 key in the 32-bit and the 64-bit registry views and sets the matching
        /// flag. Flags are only ever set to true here; an exception is logged and leaves any flag
        /// already set.
        /// </summary>
        private void CheckAccessDbEngine()
        {
            try
            {
                // Check for Access Database Engine Runtime 64 bit and 32 bit 
                Microsoft.Win32.RegistryKey key = m_RegistryCRKeyDefault.OpenSubKey(@"Microsoft.ACE.OLEDB.12.0\CLSID");
                if (key != null)
                {
                    string clsid = key.GetValue("").ToString();
                    string server;
                    key = m_RegistryCRKey32.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32");
                    if (key != null)
                    {
                        server = key.GetValue("").ToString();
                        if (server != null)
                        {
                            m_ACEOLE32Installed = true;
                        }
                    }
                    key = m_RegistryCRKey64.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32");
                    if (key != null)
                    {
                        server = key.GetValue("").ToString();
                        if (server != null)
                        {
                            m_ACEOLE64Installed = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[OLEDB] Exception: " + ex);
                m_LogSettings.LogFileFlush();
            }
        }

        /// <summary>
        /// Returns the x64 fix text only for the exact, case-sensitive target "x64"; other targets
        /// get "".
        /// </summary>
        private string CheckAccessDbEngine(string targetSys)
        {
            // ACEOLE required
            if (!IsACEOLErequired(m_ProductInfoList)) return "";

            // Target x64
            if (targetSys.CompareTo("x64") == 0)
            {
                return GetStringResource("ID_Error64MsAceOleDbFix");
            }
            return "";
        }

        private bool IsACEOLErequired(ProductInfoList pil)
        {
            return true;
        }
        #endregion
    }
}
