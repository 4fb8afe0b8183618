/*
 * Reads what is installed and what may be installed, for the setup window. Registry lookups search
 * the local-machine keys under m_RegQuadatoRoot or m_RegLicenseRoot, through the 32-bit view first
 * and then the 64-bit view, or through the view that GetRegistryBaseLM or the caller supplies.
 * Windows Installer queries through MSIdll list locally installed features. Language lists can be
 * built from registry values, extended from a setup.xml document, marked with recorded or
 * installed choices and then shown in a combo box. The remaining methods work on the shared
 * m_ProductInfoList, m_SelectedProductInfo, progress fields and help-language lists to build error
 * texts, check whether an install is allowed, move the progress bar and install help packages.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using MSIInterop;

namespace Quadato.SetupManager
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Gets the directory specified by the given uuid and property from registry (all versions)
        /// </summary>
        private string GetDirectoryByUuid(string uuid, string pprop)
        {
            // The expected layout is root\version\culture\InstallInfo, with Properties holding
            // ProductCode and Directories holding the requested value. Each version and culture is
            // tried in turn, and the first match is returned. A product code present in both views
            // therefore yields the 32-bit directory.
            RegistryKey key = m_RegistryLMKey32.OpenSubKey(m_RegQuadatoRoot);
            RegistryKey irclocal;
            RegistryKey ircset;
            try
            {
                foreach (string ver in key.GetSubKeyNames())
                {
                    irclocal = m_RegistryLMKey32.OpenSubKey(m_RegQuadatoRoot + "\\" + ver);
                    foreach (string culture in irclocal.GetSubKeyNames())
                    {
                        ircset = m_RegistryLMKey32.OpenSubKey(m_RegQuadatoRoot + "\\" + ver + "\\" + culture + "\\InstallInfo\\Properties");
                        if (ircset != null)
                        {
                            // Convert.ToString turns a missing ProductCode into an empty string,
                            // so such a culture simply fails to match. CompareTo is
                            // case-sensitive, so uuid must match the stored code exactly in case.
                            if (Convert.ToString(ircset.GetValue("ProductCode")).CompareTo(uuid) == 0)
                            {
                                // If the matching culture has no Directories key, the search goes
                                // on with the next culture instead of stopping.
                                ircset = m_RegistryLMKey32.OpenSubKey(m_RegQuadatoRoot + "\\" + ver + "\\" + culture + "\\InstallInfo\\Directories");
                                if (ircset != null)
                                {
                                    // A missing pprop value makes GetValue return null and
                                    // ToString throw. The catch below then ends this pass, and the
                                    // search moves on to the other view.
                                    return ircset.GetValue(pprop).ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exObj)
            {
                // Any exception ends the whole 32-bit pass, including a missing root key (key is
                // null), so later versions in this view are never checked. A culture key without a
                // ProductCode value is only passed over.
                m_LogSettings.LogFileWriteLine("[GetProperty(32)] Exception: " + exObj);
            }

            // The 64-bit view is reached only when the 32-bit pass found no match or threw. The
            // key layout and the matching rules are the same.
            key = m_RegistryLMKey64.OpenSubKey(m_RegQuadatoRoot);
            try
            {
                foreach (string ver in key.GetSubKeyNames())
                {
                    irclocal = m_RegistryLMKey64.OpenSubKey(m_RegQuadatoRoot + "\\" + ver);
                    foreach (string culture in irclocal.GetSubKeyNames())
                    {
                        ircset = m_RegistryLMKey64.OpenSubKey(m_RegQuadatoRoot + "\\" + ver + "\\" + culture + "\\InstallInfo\\Properties");
                        if (ircset != null)
                        {
                            if (Convert.ToString(ircset.GetValue("ProductCode")).CompareTo(uuid) == 0)
                            {
                                ircset = m_RegistryLMKey64.OpenSubKey(m_RegQuadatoRoot + "\\" + ver + "\\" + culture + "\\InstallInfo\\Directories");
                                if (ircset != null)
                                {
                                    return ircset.GetValue(pprop).ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exObj)
            {
                m_LogSettings.LogFileWriteLine("[GetProperty(64)] Exception: " + exObj);
            }
            // Null means no view produced a match, including the case where both roots are absent.
            return null;
        }

        /// <summary>
        /// Gets the directory specified by the given uuid and property from registry (unversioned)
        /// </summary>
        private string GetUnversionedDirectoryByUuid(string uuid, string pprop)
        {
            // It works like GetDirectoryByUuid but has one level fewer. Under m_RegLicenseRoot
            // each subkey holds InstallInfo directly, with no culture level between.
            RegistryKey key = m_RegistryLMKey32.OpenSubKey(m_RegLicenseRoot);
            RegistryKey ircptr;
            try
            {
                foreach (string ver in key.GetSubKeyNames())
                {
                    ircptr = m_RegistryLMKey32.OpenSubKey(m_RegLicenseRoot + "\\" + ver + "\\InstallInfo\\Properties");
                    if (ircptr != null)
                    {
                        if (Convert.ToString(ircptr.GetValue("ProductCode")).CompareTo(uuid) == 0)
                        {
                            ircptr = m_RegistryLMKey32.OpenSubKey(m_RegLicenseRoot + "\\" + ver + "\\InstallInfo\\Directories");
                            if (ircptr != null)
                            {
                                return ircptr.GetValue(pprop).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exObj)
            {
                m_LogSettings.LogFileWriteLine("[GetUnversionedProperty(32)] Exception: " + exObj);
            }

            // Second pass in the 64-bit view, reached only when the 32-bit pass returned nothing.
            key = m_RegistryLMKey64.OpenSubKey(m_RegLicenseRoot);
            try
            {
                foreach (string ver in key.GetSubKeyNames())
                {

                    ircptr = m_RegistryLMKey64.OpenSubKey(m_RegLicenseRoot + "\\" + ver + "\\InstallInfo\\Properties");
                    if (ircptr != null)
                    {
                        if (Convert.ToString(ircptr.GetValue("ProductCode")).CompareTo(uuid) == 0)
                        {
                            ircptr = m_RegistryLMKey64.OpenSubKey(m_RegLicenseRoot + "\\" + ver + "\\InstallInfo\\Directories");
                            if (ircptr != null)
                            {
                                return ircptr.GetValue(pprop).ToString();
                            }

                        }
                    }
                }
            }
            catch (Exception exObj)
            {
                m_LogSettings.LogFileWriteLine("[GetUnversionedProperty(64)] Exception: " + exObj);
            }

            // Null means not found, so callers must check for it before use.
            return null;
        }

        /// <summary>
        /// Gets the internal identifier of an application specified by a given uuid from registry
        /// </summary>
        private string GetInternalIdByUuid(string uuid)
        {
            string appId;
            // An ApplicationId that is missing or null becomes an empty string, so callers always
            // get a string back.
            if ((appId = GetPropertyByUuid(uuid, "ApplicationId")) != null)
                return appId;
            return "";
        }

        /// <summary>
        /// Joins with ';' the ProductCodesUsed values of every GENERIC application registered for
        /// version, except the one whose ProductCode equals uuid. For example, two other generic
        /// applications holding "A;B" and "C" give "A;B;C". Here the path order is culture\version,
        /// and one registry view comes from GetRegistryBaseLM.
        /// </summary>
        private string GetUsedUuids(string version, string uuid)
        {
            string myuuids = "";
            RegistryKey key = null;
            RegistryKey ircset = null;
            string arctype = null;
            try
            {
                key = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot);
                foreach (string culture in key.GetSubKeyNames())
                {
                    ircset = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot + "\\" + culture + "\\" + version + "\\InstallInfo\\Properties");
                    if (ircset != null)
                    {
                        try
                        {
                            // A culture whose ApplicationType is missing or not numeric throws
                            // here and is logged and skipped. The cultures after it are still
                            // read.
                            arctype = ircset.GetValue("ApplicationType").ToString();
                            if (Convert.ToInt32(arctype) == (int)MSIdll.ARCTYPE.GENERIC)
                            {
                                if (ircset.GetValue("ProductCode").ToString().CompareTo(uuid) != 0)
                                {
                                    // The separator goes in only between entries, so one match
                                    // yields its ProductCodesUsed unchanged.
                                    if (myuuids.Length > 0)
                                    {
                                        myuuids += ";";
                                    }
                                    myuuids += ircset.GetValue("ProductCodesUsed").ToString();
                                }
                            }
                        }
                        catch (Exception exObj)
                        {
                            m_LogSettings.LogFileWriteLine("[GetUsedUuids] Exception(a): " + exObj);
                            m_LogSettings.LogFileFlush();
                        }
                    }
                }
            }
            catch (Exception exObj)
            {
                // A missing root key ends the method here. The result is then an empty string, or
                // whatever was collected before the failure.
                m_LogSettings.LogFileWriteLine("[GetUsedUuids] Exception(b): " + exObj);
                m_LogSettings.LogFileFlush();
            }
            return myuuids;
        }

        /// <summary>
        /// Gets the language information of a product specified by uuid
        /// The information contains the installation status per language
        /// </summary>
        private LanguageInfoList GetLanguageInfoByUuid(string uuid, string ver, string lt)
        {
            // Starts from the languages available for ver, all unchecked and enabled. It then
            // checks every language whose prefixed feature is installed locally for uuid, and
            // disables the master language. lt must be "UiLanguageInfo" or "HelpLanguageInfo"; any
            // other value leaves the prefix and the master empty.
            LanguageInfoList localLanguageInfoList = GetAvailableLanguageInfoReg(ver, lt);
            StringBuilder buffer = new StringBuilder(256);
            StringBuilder sizebuffer = new StringBuilder(256);
            String feature_prefix = "";

            // use version string and uuid for master
            string master_lang = "";
            if (lt.CompareTo("UiLanguageInfo") == 0)
            {
                feature_prefix = "AVLng_";
                master_lang = GetPropertyByUuid(uuid, "UILanguage");
            }
            else if (lt.CompareTo("HelpLanguageInfo") == 0)
            {
                feature_prefix = "AVHelp_";
                master_lang = GetPropertyByUuid(uuid, "HelpLanguage");
            }
            // Trimming first keeps an empty leading element out of the split. For example,
            // ";1031;1033;" becomes "1031;1033", and its master is 1031.
            master_lang = master_lang.Trim(';');
            string[] master_langs = master_lang.Split(';');

            // code to find installed langs in current uuid
            int index = 0;
            do
            {
                // Features are enumerated by index from 0. MsiEnumFeatures returns 0 for each
                // feature found and a nonzero code once the index runs past the last one, which
                // ends the loop.
                if (MSIdll.MsiEnumFeatures(uuid, index, buffer, sizebuffer) == 0)
                {
                    if (buffer.ToString().StartsWith(feature_prefix))
                    {
                        if (MSIdll.MsiQueryFeatureState(uuid, buffer.ToString()) == MSIdll.INSTALLSTATE.LOCAL)
                        {
                            // Removing the prefix leaves the language code to compare with each
                            // entry's Code resource. For example, a local feature "AVLng_X" checks
                            // the entry whose Code is "X".
                            String code = buffer.ToString().Replace(feature_prefix, "");
                            for (int j = 0; j < localLanguageInfoList.Count; j++)
                            {
                                if (localLanguageInfoList[j].Code.CompareTo(code) == 0)
                                {
                                    localLanguageInfoList[j].Checked = true;
                                }
                                // This runs only inside a locally installed, prefixed feature. If
                                // none is installed, the master stays enabled. master_langs[0] is
                                // converted for each entry, so it must be numeric.
                                if (localLanguageInfoList[j].Id == Convert.ToInt32(master_langs[0]))
                                {
                                    localLanguageInfoList[j].Enabled = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
                index++;
            }
            while (true);
            return localLanguageInfoList;
        }

        /// <summary>
        /// A language as the lists show it: its name and Windows language code come from the
        /// resources ID_LangName_{id} and ID_LangCode_{id}. It starts unchecked and enabled.
        /// </summary>
        private LanguageInfo GetLanguageInfo(string id)
        {
            LanguageInfo languageInfo = new LanguageInfo(null);
            // The id must be numeric because Convert.ToInt32 throws otherwise. Callers pass ids
            // split from registry strings or XML attributes.
            languageInfo.Id = Convert.ToInt32(id);
            languageInfo.Name = GetStringResource("ID_LangName_" + id);
            languageInfo.Code = GetStringResource("ID_LangCode_" + id);
            languageInfo.Checked = false;
            languageInfo.Enabled = true;
            return languageInfo;
        }

        /// <summary>
        /// Gets the languages available for a version from registry: AvailableUILanguage for
        /// "UiLanguageInfo", AvailableHelpLanguage for "HelpLanguageInfo". The list is empty when
        /// the value is not set.
        /// </summary>
        private LanguageInfoList GetAvailableLanguageInfoReg(string ver, string lt)
        {
            LanguageInfoList languageInfoList = new LanguageInfoList();
            string ids = null;

            // Any other lt leaves ids null, and an empty list comes back.
            if (lt.CompareTo("UiLanguageInfo") == 0)
                ids = GetPropertyForVersion("AvailableUILanguage", ver, ApplicationTypes.Application);
            else if (lt.CompareTo("HelpLanguageInfo") == 0)
                ids = GetPropertyForVersion("AvailableHelpLanguage", ver, ApplicationTypes.Application);

            if (ids != null)
            {
                // Empty segments from doubled or trailing separators are skipped. For example,
                // "1031;;1033;" yields two entries.
                foreach (string id in ids.Split(';'))
                {
                    if (id.Length > 0)
                        languageInfoList.Add(GetLanguageInfo(id));
                }
            }
            return languageInfoList;
        }

        /// <summary>
        /// Gets the entries of lil followed by each language of the package's setup.xml
        /// (Settings/{lt}/Info, attribute Id) that lil does not hold yet.
        /// </summary>
        private LanguageInfoList GetLanguageInfoXml(LanguageInfoList lil, XDocument xmlSettings, string lt)
        {
            LanguageInfoList languageInfoList = new LanguageInfoList();
            // New languages are added to this new list rather than to lil. The entries of lil stay
            // first, in their order.
            languageInfoList.Append(lil);

            foreach (XElement info in xmlSettings.Descendants("Settings").Elements(lt).Elements("Info"))
            {
                XAttribute id = info.Attribute("Id");
                if (id != null && id.Value.Length > 0)
                {
                    // Matching is by numeric Id, so a language listed twice in the XML, or already
                    // in lil, is added only once. A non-numeric Id attribute throws.
                    if (!FindInLanguageInfo(languageInfoList, Convert.ToInt32(id.Value)))
                        languageInfoList.Add(GetLanguageInfo(id.Value));
                }
            }
            return languageInfoList;
        }

        /// <summary>
        /// Gets the entries of lil with the languages installed last time for this version checked;
        /// the first one recorded is the master language, which is checked and cannot be unchecked.
        /// When nothing is recorded and nothing is checked yet, the system language becomes the
        /// master, else English, else the first entry.
        /// </summary>
        private LanguageInfoList UpdateLanguageInfoForVersion(LanguageInfoList lil, string lt, string version)
        {
            LanguageInfoList languageInfoList = new LanguageInfoList();
            languageInfoList.Append(lil);
            string ids = null;

            // The version may be empty when no platform was read before; there is then nothing
            // recorded to look up.
            if (!String.IsNullOrEmpty(version))
            {
                if (lt.CompareTo("UiLanguageInfo") == 0)
                    ids = GetUILanguageForVersion(version);
                else if (lt.CompareTo("HelpLanguageInfo") == 0)
                    ids = GetHelpLanguageForVersion(version);
            }

            // A value made only of separators, such as ";;", counts as nothing recorded and leads
            // to the fallback branch.
            if (ids != null && ids.Trim(';').Length > 0)
            {
                // The first recorded id is the master. For example, "1031;1033" checks both and
                // disables 1031.
                string master = ids.Trim(';').Split(';')[0];
                foreach (LanguageInfo languageInfo in languageInfoList)
                {
                    // Checks are only added here and never cleared, so entries already checked in
                    // lil stay checked.
                    if (FindInList(ids, languageInfo.Id.ToString()))
                        languageInfo.Checked = true;
                    if (languageInfo.Id.ToString().CompareTo(master) == 0)
                        languageInfo.Enabled = false;
                }
            }
            else if (languageInfoList.Count > 0 && !languageInfoList.Any(l => l.Checked))
            {
                // m_SystemLanguageId is compared as a string with the Id's decimal form.
                LanguageInfo master = languageInfoList.FirstOrDefault(l => l.Id.ToString().CompareTo(m_SystemLanguageId) == 0);
                if (master == null)
                    master = languageInfoList.FirstOrDefault(l => l.Id == 1033);
                if (master == null)
                    master = languageInfoList[0];
                master.Checked = true;
                master.Enabled = false;
            }
            return languageInfoList;
        }

        /// <summary>
        /// Fills a language combo box with the names of the checked languages in list order and
        /// selects the master language (0 if there is none).
        /// </summary>
        private void SetLanguageData(LanguageInfoList lil, ref ComboBoxData cbd)
        {
            // Clearing first lets the combo box be refilled each time the list changes, without
            // keeping old names.
            cbd.Clear();
            foreach (LanguageInfo languageInfo in lil)
            {
                if (languageInfo.Checked)
                    cbd.Add(languageInfo.Name);
            }
            foreach (LanguageInfo languageInfo in lil)
            {
                if (languageInfo.Checked && !languageInfo.Enabled)
                {
                    // The first checked and disabled entry is the master. Lookup is by name, so if
                    // two languages share a name, the first position is selected.
                    cbd.Selected = cbd.ValueList.IndexOf(languageInfo.Name);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the locally installed features of uuid that start with "Data_", with the prefix
        /// removed, joined by ';' in enumeration order. For example, Data_A installed locally and
        /// Data_B not installed give "A". An empty string means none are installed.
        /// </summary>
        private string GetDataTypesByUuid(string uuid)
        {
            string mydatatypes = "";
            StringBuilder buffer = new StringBuilder(256);
            StringBuilder sizebuffer = new StringBuilder(256);
            String feature_prefix = "Data_";
            int index = 0;
            do
            {
                // The enumeration ends at the first nonzero return, as in GetLanguageInfoByUuid.
                if (MSIdll.MsiEnumFeatures(uuid, index, buffer, sizebuffer) == 0)
                {
                    if (buffer.ToString().StartsWith(feature_prefix))
                    {
                        if (MSIdll.MsiQueryFeatureState(uuid, buffer.ToString()) == MSIdll.INSTALLSTATE.LOCAL)
                        {
                            String type = buffer.ToString().Replace(feature_prefix, "");
                            // A separator goes in only when an entry is already present.
                            if (mydatatypes.Length > 0) mydatatypes += ";";
                            mydatatypes += type;
                        }
                    }
                }
                else
                {
                    break;
                }
                index++;
            }
            while (true);
            return mydatatypes;
        }

        /// <summary>
        /// Lists the product codes registered for version in the view given by root, in three
        /// groups. Applications come first: every type except UPDATE_ONLY and SETUP_ONLY.
        /// UPDATE_ONLY entries follow, then SETUP_ONLY entries. For example, cultures holding
        /// GENERIC P1, SETUP_ONLY S1 and UPDATE_ONLY U1 give "P1;U1;S1", whatever the order of the
        /// cultures.
        /// </summary>
        private string GetVersionUuids(RegistryKey root, string version)
        {
            string myuuids = "";
            RegistryKey key;
            RegistryKey ircptr;
            bool isProduct;
            try
            {
                // If this key is missing, the outer catch ends the method, and an empty string
                // comes back.
                key = root.OpenSubKey(m_RegQuadatoRoot);

                // three passes, first collect all generic applications
                foreach (string culture in key.GetSubKeyNames())
                {
                    // This uses a literal path, not m_RegQuadatoRoot, and the culture\version
                    // order. The culture list comes from m_RegQuadatoRoot, so the two must name
                    // the same key.
                    ircptr = root.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + culture + "\\" + version + "\\InstallInfo\\Properties");
                    if (ircptr != null)
                    {
                        // An entry stays in the first group unless its ApplicationType names one
                        // of the two other groups. An unreadable type is logged and the entry
                        // still counts as an application.
                        isProduct = true;
                        try
                        {
                            if (Convert.ToInt32(ircptr.GetValue("ApplicationType").ToString()) == (int)MSIdll.ARCTYPE.UPDATE_ONLY) isProduct = false;
                            if (Convert.ToInt32(ircptr.GetValue("ApplicationType").ToString()) == (int)MSIdll.ARCTYPE.SETUP_ONLY) isProduct = false;
                        }
                        catch (Exception exObj)
                        {
                            m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(a): " + exObj);
                            m_LogSettings.LogFileFlush();
                        }
                        if (isProduct)
                        {
                            try
                            {
                                if (myuuids.Length > 0)
                                {
                                    myuuids += ";";
                                }
                                myuuids += ircptr.GetValue("ProductCode").ToString();
                            }
                            catch (Exception exObj)
                            {
                                m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(b): " + exObj);
                                m_LogSettings.LogFileFlush();
                            }
                        }
                    }
                }
                
                // second pass, collect all components of generic applications
                foreach (string culture in key.GetSubKeyNames())
                {
                    // Same literal path as the first pass. Only UPDATE_ONLY entries are taken
                    // here, and an entry whose type cannot be read is logged and left out.
                    ircptr = root.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + culture + "\\" + version + "\\InstallInfo\\Properties");
                    if (ircptr != null)
                    {
                        try
                        {
                            if (Convert.ToInt32(ircptr.GetValue("ApplicationType").ToString()) == (int)MSIdll.ARCTYPE.UPDATE_ONLY)
                            {
                                try
                                {
                                    if (myuuids.Length > 0)
                                    {
                                        myuuids += ";";
                                    }
                                    myuuids += ircptr.GetValue("ProductCode").ToString();
                                }
                                catch (Exception exObj)
                                {
                                    m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(c): " + exObj);
                                    m_LogSettings.LogFileFlush();
                                }
                            }
                        }
                        catch (Exception exObj)
                        {
                            m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(d): " + exObj);
                            m_LogSettings.LogFileFlush();
                        }
                    }
                }

                // third pass, collect all support modules
                foreach (string culture in key.GetSubKeyNames())
                {
                    // Third pass over the same cultures. Only SETUP_ONLY entries are added, so
                    // they always come after both other groups.
                    ircptr = root.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + culture + "\\" + version + "\\InstallInfo\\Properties");
                    if (ircptr != null)
                    {
                        try
                        {
                            if (Convert.ToInt32(ircptr.GetValue("ApplicationType").ToString()) == (int)MSIdll.ARCTYPE.SETUP_ONLY)
                            {
                                try
                                {
                                    if (myuuids.Length > 0)
                                    {
                                        myuuids += ";";
                                    }
                                    myuuids += ircptr.GetValue("ProductCode").ToString();
                                }
                                catch (Exception exObj)
                                {
                                    m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(e): " + exObj);
                                    m_LogSettings.LogFileFlush();
                                }
                            }

                        }
                        catch (Exception exObj)
                        {
                            m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(f): " + exObj);
                            m_LogSettings.LogFileFlush();
                        }
                    }
                }
            }
            catch (Exception exObj)
            {
                m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(g): " + exObj);
                m_LogSettings.LogFileFlush();
            }
            return myuuids;
        }

        /// <summary>
        /// Returns the error message for an application that is allready installed,
        /// naming the installed application and its version.
        /// </summary>
        private string GetAllreadyInstalledErrorString()
        {
            // The resource text takes the display name at {0}. The installed version is then
            // appended in parentheses. Both come from m_SelectedProductInfo.ProductCode.
            string ErrString = GetStringResource("ID_LabErrorInstalled");
            ErrString = String.Format(ErrString, GetDisplayNameOfInstalledApplication(m_SelectedProductInfo.ProductCode));
            ErrString = ErrString + " (" + GetVersionOfInstalledApplication(m_SelectedProductInfo.ProductCode) + ")";
            return ErrString;
        }


        /// <summary>
        /// Returns the error message for application components that cannot be installed
        /// without the selected application.
        /// </summary>
        private string GetInstallApplicationComponentsErrorString()
        {
            string ErrString = GetStringResource("ID_ErrorInstall_1");
            // The resource text takes the selected product's name at {0}.
            ErrString = String.Format(ErrString, m_SelectedProductInfo.ProductName);
            return ErrString;
        }

        /// <summary>
        /// Returns an error message if the generic component is removed
        /// but one or more of its dependent applications are not removed.
        /// </summary>
        private string GetRemoveApplicationComponentsErrorString()
        {
            string RemoveProductsStr = "";
            string DependendProductsStr = "";
            string ErrString = "";
            int i;
            // Entry 0 of m_ProductInfoList is taken as the generic component, and the later
            // entries as its dependents. The list must not be empty, because this access is
            // outside any try.
            RemoveProductsStr = m_ProductInfoList[0].ProductName;
            // The check applies only when entry 0 is checked, which means it is chosen for
            // removal. Otherwise the result is an empty string.
            if (m_ProductInfoList[0].Checked == true)
            {
                i = m_ProductInfoList.Count - 1;
                while (i >= 1)
                {
                    // An entry counts as a blocking dependent when it is installed, left unchecked
                    // and not UPTODATE. For example, [G checked, A installed unchecked, B checked]
                    // gives the dependents "A".
                    if ((m_ProductInfoList[i].StatusInt != (int)ProductInfo.statusFlags.UPTODATE)
                     && (IsApplicationInstalled(m_ProductInfoList[i].ProductCode) == true) 
                     && (m_ProductInfoList[i].Checked == false)
                        )
                    {
                        // The scan runs from the last entry down to entry 1, so names are joined
                        // with ';' in reverse list order.
                        if (DependendProductsStr.Length > 0) DependendProductsStr += ";";
                        DependendProductsStr += m_ProductInfoList[i].ProductName;
                    }
                    i--;
                }
                if (DependendProductsStr.Length > 0)
                {
                    ErrString = GetStringResource("ID_ErrorRemove_1");
                    ErrString = String.Format(ErrString, RemoveProductsStr, DependendProductsStr);
                }
            }
            // An empty string means removal may go ahead, and a non-empty one is the message to
            // show.
            return ErrString;
        }

        /// <summary>
        /// Eventhandler for progress event.
        /// This event is generated by the progress MSI call back function
        /// </summary>
        private void ProgressEvent(object sender, System.EventArgs e)
        {
            // Each package owns a band of m_ProgressStepsPerPackage on the bar, ending at
            // maxBaseStep. For example, with 300 steps and package 0, the bar moves by the full
            // step up to 200. It moves by half past 200, since 300/3 is 100 in integer division,
            // and by a quarter past 240.
            int nextBaseStep = (int)m_ProgressInfoInstall.Value;
            int maxBaseStep = (m_ProgressPackageIndex + 1) * m_ProgressStepsPerPackage;
            double progressStep = m_ProgressBaseStep;
            if (nextBaseStep > maxBaseStep - m_ProgressStepsPerPackage / 3)
            {
                progressStep = m_ProgressBaseStep / 2.0;
            }
            if (nextBaseStep > maxBaseStep - m_ProgressStepsPerPackage / 5)
            {
                progressStep = m_ProgressBaseStep / 4.0;
            }
            // Within 5 of the band's end, the bar steps back by twice the current step instead.
            // Callbacks thus keep it moving without passing into the next package's band.
            if (m_ProgressInfoInstall.Value < maxBaseStep - 5)
            {
                m_ProgressInfoInstall.Value += progressStep;
            }
            else
            {
                m_ProgressInfoInstall.Value -= progressStep * 2;
            }
        }

        /// <summary>
        /// Checks if installation of the checked application components is allowed.
        /// Components can only be installed together with their application
        /// or when the application is already installed.
        /// </summary>
        private bool IsInstallApplicationComponentsAllowed()
        {
            bool bInstallPackage = true;
            int i = 0;
            int j = 0;
            // For a GENERIC selection, entry 0 is the generic component and entry 1 is the
            // application. Otherwise the application is entry 0, and the components follow it.
            if (m_SelectedProductInfo.Type == (int)MSIdll.ARCTYPE.GENERIC) j = 1;
            try
            {
                // Components are checked only when the application is neither chosen nor installed
                // already. Then any checked component not already INSTALLED makes the result
                // false.
                if (m_ProductInfoList[j].Checked != true)                                      // application installation not checked
                {
                    if (IsApplicationInstalled(m_ProductInfoList[j].ProductCode) != true)      // and has not been installed before
                    {
                        i = m_ProductInfoList.Count - 1;
                        while (i >= j + 1)
                        {
                            if ((m_ProductInfoList[i].StatusInt != (int)ProductInfo.statusFlags.INSTALLED) && 
                                (m_ProductInfoList[i].Checked == true))
                            {
                                bInstallPackage = false;
                            }
                            i--;
                        }
                    }
                }
            }
            catch (Exception exObj)
            {
                // A product list too short for index j lands here. The result then stays true.
                m_LogSettings.LogFileWriteLine("[InstallAllowed] Error: Accessing product list failed. " +  exObj );
                m_LogSettings.LogFileFlush();

            }
            return bInstallPackage;
        }

        /// <summary>
        /// Installs a help package
        /// </summary>
        private bool InstallHelpPackage(List<HelpPackageInfo> msiData, string lid, MSIdll.InstallUIHandler iuihdl)
        {
            // Installs every listed package for language lid that is not installed yet. If several
            // files share that language, each of them is installed.
            foreach (HelpPackageInfo pack in msiData)
            {
                if(IsApplicationInstalled(pack.ProductCode) == false)
                {
                    if (pack.LanguageId.CompareTo(lid) == 0)
                    {
                        m_LogSettings.LogFileWriteLine("[InstallHelp] Installing MsiPackage: " + pack.PackagePathName);
                        m_LogSettings.LogFileFlush();
                        // The external UI handler is set again before each install, so installer
                        // messages reach iuihdl, filtered by m_MessageFilter.
                        MSIdll.MsiSetExternalUI(iuihdl, m_MessageFilter, IntPtr.Zero);
                        MSIdll.MsiInstallProduct(pack.PackagePathName, "");
                        m_LogSettings.LogFileWriteLine("[InstallHelp] Installing MsiPackage: " + pack.PackagePathName + " completed");
                        m_LogSettings.LogFileFlush();
                    }
                }

            }
            // Returns true in every case.
            return true;
        }

        /// <summary>
        /// Is help package available on disk?
        /// </summary>
        private bool IsHelpPackageOnDisk(List<HelpPackageInfo> msiData, string lid)
        {
            foreach (HelpPackageInfo pack in msiData)
            {
                // Language ids are compared as strings, for example "1033", as read from the
                // package XML.
                if (pack.LanguageId.CompareTo(lid) == 0)
                    return true;
            } 
            return false;
        }

        /// <summary>
        /// Installs the Help packages specified by the current selected help languagenames
        /// </summary>
        private bool InstallHelpPackages(string targetsystem, MSIdll.InstallUIHandler iuihdl, bool install = false)
        {
            // Help packages are handled only when the OnlineHelp property is "0". For any other
            // value, nothing is read, the help-language list is left unchanged, and the method
            // returns true.
            if (m_SelectedProductProperties.OnlineHelp.CurrentValue.CompareTo("0") == 0)
            {
                // check if folder exists
                string myhelpdir = m_setupRootPath + "\\" + "Platform Help" + " (" + targetsystem + ")";
                if (System.IO.Directory.Exists(myhelpdir))
                {
                    // build up package info list
                    List<HelpPackageInfo> list = new List<HelpPackageInfo>();
                    string[] filenames = System.IO.Directory.GetFiles(myhelpdir, "*.xml");

                    // read all help package information from xml files
                    foreach (string filename in filenames)
                    {
                        XDocument xdoc;
                        XmlReaderSettings readerSettings = new XmlReaderSettings();
                        // DTDs are ignored and no resolver is set, so the package XML is read
                        // without processing DTDs or loading external resources.
                        readerSettings.DtdProcessing = DtdProcessing.Ignore;
                        readerSettings.XmlResolver = null;
                        using (XmlReader reader = XmlReader.Create(filename, readerSettings))
                        {
                            xdoc = XDocument.Load(reader);
                        }
                        try
                        {
                            var settings =
                                xdoc
                                .Descendants("Settings")
                                .Descendants("ProductInfo")
                                .Descendants("Info");
                            // Each XML file yields one package. Its fields come from the Info
                            // elements named ProductCode, PackageName and LanguageId, and other
                            // names are ignored.
                            HelpPackageInfo package = new HelpPackageInfo();
                            foreach (XElement element in settings)
                            {
                                // An Info element without a Name attribute throws. The whole file
                                // is then logged and left out of the list.
                                if (0 == element.Attribute("Name").Value.CompareTo("ProductCode"))
                                {
                                    package.ProductCode = element.Value;
                                }
                                else if (0 == element.Attribute("Name").Value.CompareTo("PackageName"))
                                {
                                    package.PackagePathName = myhelpdir + "\\" + element.Value;
                                }
                                else if (0 == element.Attribute("Name").Value.CompareTo("LanguageId"))
                                {
                                    package.LanguageId = element.Value;
                                }
                            }
                            list.Add(package);
                        }
                        catch (Exception exObj)
                        {
                            m_LogSettings.LogFileWriteLine("[installHelpPackages] Exception: " + exObj );
                        }
                    }

                    // The help languages are rebuilt on every call from the checked UI languages
                    // that have a package on disk, even when install is false.
                    m_HelpPackageLanguageList.Clear();
                    foreach (LanguageInfo lang in m_UiLanguagesList)
                    { 
                        if(lang.Checked == true && IsHelpPackageOnDisk(list,lang.Id.ToString()) == true)
                        {
                             m_HelpPackageLanguageList.Add(lang);
                        }
                    }
                    // With no match, English (1033) is used when its package exists, and is marked
                    // checked. Otherwise the list stays empty.
                    if(m_HelpPackageLanguageList.Count == 0 && IsHelpPackageOnDisk(list,"1033") == true) // fallback option:always English help
                    {
                        LanguageInfo LangInfo = GetLanguageInfo("1033");
                        LangInfo.Checked = true;
                        m_HelpPackageLanguageList.Add(LangInfo);
                    }

                    // install packages
                    if (install == true)
                    {
                        foreach (LanguageInfo lang in m_HelpPackageLanguageList)
                        {
                            InstallHelpPackage(list, lang.Id.ToString(), iuihdl);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Gets total count of packages to install ( + components )
        /// </summary>
        private int GetInstallPackageCount() 
        {
            // Counts checked products, with each one already installed counting as two. For
            // example, three checked products of which one is installed give 4.
            int i = 0;
            foreach (ProductInfo myInfo in m_ProductInfoList)
            {
                if (myInfo.Checked == true)
                {
                    if (IsApplicationInstalled(myInfo.ProductCode) == true)
                    {
                        i = i + 2;
                    }
                    else
                    {
                        i = i + 1;
                    }
                }
            }
            return i;
        }
    }
}
