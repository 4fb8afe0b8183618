/*
 * Reads details of earlier installations from the local-machine registry and turns either those or
 * the values chosen in the window into space-separated NAME="value" property strings. The
 * version-based lookups share one pattern: the version is cut to Major.Minor.Build, each product
 * subkey under the root key is probed for InstallInfo\Properties, ApplicationType selects the
 * entry, and the value comes from Properties or from InstallInfo\Directories. The key they start
 * from depends on GetApplicationTargetSystem, so m_SelectedProductInfo must be set before any
 * lookup. Stored directory entries pass through GetPathFromRegistryEntry to become plain paths.
 * Most registry failures are logged to m_LogSettings and become null or empty results, and closing
 * the window is vetoed in the online install and silent remove modes until the matching flag
 * allows it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Resources;
using System.IO;
using Microsoft.Win32;
using System.Management;


namespace Quadato.SetupManager
{	
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Copies each listed property's StandardValue over its CurrentValue, so a later
        /// GetPropertyStringFromSelectedProductProperties emits the defaults and any edits to these
        /// ten properties are lost.
        /// </summary>
        private void SetStandardPropertiesToCurrent()
        {
            m_SelectedProductProperties.SystemRoot.CurrentValue = m_SelectedProductProperties.SystemRoot.StandardValue;
            m_SelectedProductProperties.AddonRoot.CurrentValue = m_SelectedProductProperties.AddonRoot.StandardValue;
            m_SelectedProductProperties.DataRoot.CurrentValue = m_SelectedProductProperties.DataRoot.StandardValue;
            m_SelectedProductProperties.DataRootWrk.CurrentValue = m_SelectedProductProperties.DataRootWrk.StandardValue;
            m_SelectedProductProperties.CustomerCode.CurrentValue = m_SelectedProductProperties.CustomerCode.StandardValue;
            m_SelectedProductProperties.StationSettings.CurrentValue = m_SelectedProductProperties.StationSettings.StandardValue;
            m_SelectedProductProperties.CompanySettings.CurrentValue = m_SelectedProductProperties.CompanySettings.StandardValue;
            m_SelectedProductProperties.UserSettings.CurrentValue = m_SelectedProductProperties.UserSettings.StandardValue;
            m_SelectedProductProperties.Measurement.CurrentValue = m_SelectedProductProperties.Measurement.StandardValue;
            m_SelectedProductProperties.OnlineHelp.CurrentValue = m_SelectedProductProperties.OnlineHelp.StandardValue;
        }

        /// <summary>
        /// base.OnClosing runs before the checks, and setting e.Cancel afterwards still vetoes the
        /// close. Modes 1 and 2 use m_isAllowedToCloseOnCancel_Install, modes 3 and 5 use
        /// m_isAllowedToCloseOnCancel_Remove; while the flag is false the window stays open. Any
        /// other mode closes without the close entry in the log.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (m_InstallMode == 1 /*INSTALLMODE_ONLINE_SILENT*/ ||
                               m_InstallMode == 2 /*INSTALLMODE_ONLINE_CUSTOM*/)
            {
                if (!m_isAllowedToCloseOnCancel_Install)
                {
                    e.Cancel = true;
                }
                else
                {
                    // A timestamped close line and a separator are written and flushed, so each
                    // session's log ends with a marker.
                    m_LogSettings.LogFileWriteLine("[Close] Time: " + DateTime.Now.ToString());
                    m_LogSettings.LogFileWriteLine("[----------]");
                    m_LogSettings.LogFileFlush();
                }
            }
            else if (m_InstallMode == 3 /*INSTALLMODE_REMOVE_SILENT*/ ||
                     m_InstallMode == 5 /*INSTALLMODE_UPDATE_REMOVE_SILENT*/)
            {
                if (!m_isAllowedToCloseOnCancel_Remove)
                {
                    e.Cancel = true;
                }
                else
                {
                    m_LogSettings.LogFileWriteLine("[Close] Time: " + DateTime.Now.ToString());
                    m_LogSettings.LogFileWriteLine("[----------]");
                    m_LogSettings.LogFileFlush();
                }
            }
        }

        /// <summary>
        /// Registers a class-level binding for ApplicationCommands.Help on FrameworkElement, so the
        /// Help command (F1 by default in WPF) raised from any element routes to Execute_Help; the
        /// binding is attached to the type, not to this window instance.
        /// </summary>
        private void InitHelp()
        {
            ExecutedRoutedEventHandler handler = new ExecutedRoutedEventHandler(Execute_Help);
            CommandBinding helpBinding = new CommandBinding(ApplicationCommands.Help, handler);
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), helpBinding);
        }

        private void Execute_Help(object sender, ExecutedRoutedEventArgs e)
        {
            Help();
        }

        #region Registry Functions
        private string GetSystemRootForVersion( string version )
        {
            Version ver = new Version(version);
            m_LogSettings.LogFileWriteLine( "[GetSystemRoot] ProductVersion: " + version );
            string reglocalpath = ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString();
            string retn = null;

            try
            {
                // If GetRegistryBaseLM gives null or the root key is absent, the call chain throws
                // here, the outer catch logs it and the method returns null.
                RegistryKey rootkey = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot);
                foreach ( string subkey in rootkey.GetSubKeyNames() )
                {
                    string regpath = "Software\\QUADATO\\QUADATO W3\\" + subkey + "\\" + reglocalpath +  "\\InstallInfo\\Properties";
                    RegistryKey loc = GetRegistryBaseLM().OpenSubKey(regpath);
                    if ( loc != null )
                    {
                        try
                        {
                            int apptype = Convert.ToInt32(loc.GetValue("ApplicationType"));
                            if (apptype != 1) //1 = client
                            {
                                string regpath_Dirs = "Software\\QUADATO\\QUADATO W3\\" + subkey + "\\" + reglocalpath + "\\InstallInfo\\Directories";
                                m_LogSettings.LogFileWriteLine("[GetSystemRoot] " +
                                                                "Source: " +
                                                                "Regpath=" + regpath_Dirs);
                                // A missing Directories key or SystemRoot value throws inside the
                                // inner try; it is logged and the loop moves on to the next
                                // product subkey with retn unchanged.
                                RegistryKey loc_Dirs = GetRegistryBaseLM().OpenSubKey(regpath_Dirs);
                                retn = GetPathFromRegistryEntry( loc_Dirs.GetValue("SystemRoot").ToString(), false );

                                m_LogSettings.LogFileWriteLine("[GetSystemRoot] " +
                                                                "Value: " +
                                                                "Path=" + retn);

                                m_LogSettings.LogFileFlush();
                                // Only a non-empty path sets m_SystemRootLocked; the internal id
                                // "9001" clears it again, and an empty result leaves the flag as
                                // it was.
                                if ( retn.Length > 0 )
                                {
                                    m_SystemRootLocked = true;

                                    if( m_SelectedProductInfo.InternalId.CompareTo("9001") == 0 )
                                        m_SystemRootLocked = false;                                  // may be changed
                                }
                                return retn;
                            }
                        }
                        catch (Exception ex)
                        {
                            m_LogSettings.LogFileWriteLine("[GetSystemRoot] Exception(b): " + ex);
                            m_LogSettings.LogFileFlush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetSystemRoot] Exception(a): " + ex);
                m_LogSettings.LogFileFlush();
            }

            m_LogSettings.LogFileFlush();
            return retn;
        }

        /// <summary>
        /// Same lookup as GetSystemRootForVersion, including its side effect on m_SystemRootLocked.
        /// </summary>
        private string GetLockedExternSystemRootForVersion(string version)
        {
            return GetSystemRootForVersion(version);
        }

        /// <summary>
        /// Reads valuename from InstallInfo\Directories of the first product subkey for the same
        /// Major.Minor.Build whose ApplicationType equals apptype exactly. iswrkdir is handed to
        /// GetPathFromRegistryEntry and decides whether the last path segment is kept. funcname
        /// only labels the log lines, e.g. "GetDataRoot". Unlike GetSystemRootForVersion it leaves
        /// m_SystemRootLocked alone, and it returns null when no subkey matches.
        /// </summary>
        private string GetDirectoryForVersion(string valuename, string version, int apptype, bool iswrkdir)
        {
            Version ver = new Version(version);
            string funcname = "Get" + valuename;
            m_LogSettings.LogFileWriteLine("[" + funcname + "] ProductVersion: " + version);
            string reglocalpath = ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString();
            string retn = null;

            try
            {
                RegistryKey rootkey = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot);
                foreach ( string subkey in rootkey.GetSubKeyNames() )
                {
                    string regpath = "Software\\QUADATO\\QUADATO W3\\" + subkey + "\\" + reglocalpath +  "\\InstallInfo\\Properties";
                    RegistryKey loc = GetRegistryBaseLM().OpenSubKey(regpath);
                    if (loc != null)
                    {
                        try
                        {
                            int atype = Convert.ToInt32(loc.GetValue("ApplicationType"));
                            if (atype == apptype)
                            {
                                string regpath_Dirs = "Software\\QUADATO\\QUADATO W3\\" + subkey + "\\" + reglocalpath + "\\InstallInfo\\Directories";
                                m_LogSettings.LogFileWriteLine("[" + funcname + "] " +
                                                               "Source: " +
                                                               "Regpath=" + regpath_Dirs);
                                RegistryKey loc_Dirs = GetRegistryBaseLM().OpenSubKey(regpath_Dirs);
                                retn = GetPathFromRegistryEntry( loc_Dirs.GetValue(valuename).ToString(), iswrkdir );

                                m_LogSettings.LogFileWriteLine("[" + funcname + "] " +
                                                                "Value: " +
                                                                "Path=" + retn);

                                m_LogSettings.LogFileFlush();
                                return retn;
                            }
                        }
                        catch (Exception ex)
                        {
                            m_LogSettings.LogFileWriteLine("[GetDirectoryForVersion] Exception(a): " + ex);
                            m_LogSettings.LogFileFlush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetDirectoryForVersion] Exception(b): " + ex);
                m_LogSettings.LogFileFlush();
            }

            m_LogSettings.LogFileFlush();
            return retn;
        }

        private string GetExternSystemRootForVersion(string version)
        {
            // The Extern variants search entries with ApplicationType 99 instead of
            // ApplicationTypes.Application.
            return GetDirectoryForVersion("SystemRoot", version, 99, false);
        }

        private string GetDataRootForVersion(string version)
        {
            return GetDirectoryForVersion("DataRoot", version, ApplicationTypes.Application, false);
        }

        private string GetExternDataRootForVersion(string version)
        {
            return GetDirectoryForVersion("DataRoot", version, 99, false);
        }

        private string GetDataRootWorkForVersion(string version)
        {
            // iswrkdir true keeps the full stored path; GetExternDataRootWorkForVersion passes
            // false, so for it the last segment is cut off.
            return GetDirectoryForVersion("DataRootWork", version, ApplicationTypes.Application, true);
        }

        private string GetExternDataRootWorkForVersion(string version)
        {
            return GetDirectoryForVersion("DataRootWork", version, 99, false);
        }

        private string GetUserConfigurationsRootForVersion(string version) 
        {
            return GetDirectoryForVersion("UserConfigurationsRoot", version, ApplicationTypes.Application, false);   
        }
   
        private string GetStationConfigurationsRootForVersion(string version) 
        {
            return GetDirectoryForVersion("StationConfigurationsRoot", version, ApplicationTypes.Application, false);
        }
   
        private string GetCompanyConfigurationsRootForVersion(string version) 
        {
            return GetDirectoryForVersion("CompanyConfigurationsRoot", version, ApplicationTypes.Application, false);
        }

        private string GetAlternativeRegisterAddonRoot(string version)
        {
            return GetDirectoryForVersion("AlternativeRegisterAddonRoot", version, ApplicationTypes.Application, true);
        }

        /// <summary>
        /// Scans every product and every version subkey and returns propertyname from the
        /// Properties key whose ProductCode equals productcode. break only leaves the version loop,
        /// so the scan goes on through the remaining product keys and a later match overwrites
        /// retn. If the matched key lacks propertyname, ToString on null throws, the exception is
        /// logged and "" is returned. Nothing matching also gives "", not null as in the
        /// version-based lookups.
        /// </summary>
        private string GetPropertyForProductCode(string productcode, string propertyname)
        {
            string retn = "";

            try
            {
                RegistryKey rootkey = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot);
                if (rootkey != null)
                {
                    foreach (string productName in rootkey.GetSubKeyNames())
                    {
                        RegistryKey productKey = rootkey.OpenSubKey(productName);
                        if (productKey != null)
                        {
                            foreach (string versionName in productKey.GetSubKeyNames())
                            {
                                RegistryKey versionKey = productKey.OpenSubKey(versionName);
                                if (versionKey != null)
                                {
                                    // A product folder without InstallInfo\Properties or a
                                    // ProductCode value gives "" and is passed over.
                                    RegistryKey propertiesKey = versionKey.OpenSubKey("InstallInfo\\Properties");
                                    string pcode = (propertiesKey != null) ? Convert.ToString(propertiesKey.GetValue("ProductCode")) : "";
                                    if (productcode.CompareTo(pcode) == 0)
                                    {
                                        retn = propertiesKey.GetValue(propertyname).ToString();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[getPropertyForProductCode] Exception reading registry: " + ex);
            }
            return retn;
        }

        /// <summary>
        /// Reads a plain value from InstallInfo\Properties of the first product subkey for the same
        /// Major.Minor.Build whose ApplicationType equals apptyp and which actually holds the
        /// value; an entry of the right type without it is logged and the search continues. A
        /// non-numeric ApplicationType makes Convert.ToInt32 throw, which ends the whole scan in
        /// the outer catch and returns null.
        /// </summary>
        private string GetPropertyForVersion(string valuename, string version, int apptyp)
        {
            Version ver = new Version(version);
            string funcname = "Get" + valuename;
            m_LogSettings.LogFileWriteLine("[" + funcname + "] ProductVersion: " + version);
            string reglocalpath = ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString();
            string retn = null;

            try
            {
                RegistryKey rootkey = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot);
                if (rootkey != null)
                {
                    foreach (string subkey in rootkey.GetSubKeyNames())
                    {
                        string regpath = "Software\\QUADATO\\QUADATO W3\\" + subkey + "\\" + reglocalpath + "\\InstallInfo\\Properties";
                        RegistryKey loc = GetRegistryBaseLM().OpenSubKey(regpath);
                        if (loc != null)
                        {
                            // The null check comes first, so a missing ApplicationType is logged
                            // and skipped here instead of being read as 0 as in the directory
                            // lookups.
                            object typeval = loc.GetValue("ApplicationType");
                            string val = typeval != null ? typeval.ToString() : null;
                            if (val != null)
                            {
                                int atype = Convert.ToInt32(val);
                                if (atype == apptyp)
                                {
                                    object propval = loc.GetValue(valuename);
                                    retn = propval != null ? propval.ToString() : null;

                                    if (retn != null)
                                    {
                                        m_LogSettings.LogFileWriteLine("[" + funcname + "] " +
                                                                       "Source: " +
                                                                       "Regpath=" + regpath);
                                        m_LogSettings.LogFileWriteLine("[" + funcname + "] " +
                                                                        "Value: " +
                                                                        "Property=" + retn);
                                        return retn;
                                    }
                                    else
                                    {
                                        m_LogSettings.LogFileWriteLine("[" + funcname + "] " +
                                                   "Property UILanguage not set: " +
                                                   "RegistryPath=" + regpath);
                                    }
                                }
                            }
                            else
                            {
                                m_LogSettings.LogFileWriteLine("[" + funcname + "] " +
                                    "Property ApplicationType not set: " +
                                    "RegistryPath=" + regpath);
                            }
                        }
                    }
                }
                else
                {
                    m_LogSettings.LogFileWriteLine("[" + funcname + "] " +
                        "Registry key not found: " +
                        "Key=Software\\QUADATO\\QUADATO W3");
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[" + funcname + "] " +
                    "Exception: " + ex);
            }

            m_LogSettings.LogFileFlush();
            return retn;
        }

        private string GetUILanguageForVersion(string version)
        {
            // Each wrapper fixes the value name and restricts the search to
            // ApplicationTypes.Application entries.
            return GetPropertyForVersion("UILanguage", version, ApplicationTypes.Application);
        }

        private string GetHelpLanguageForVersion(string version)
        {
            return GetPropertyForVersion("HelpLanguage", version, ApplicationTypes.Application);
        }

        private string GetMeasurementForVersion(string version)
        {
            return GetPropertyForVersion("Measurement", version, ApplicationTypes.Application);
        }

        private string GetOnlineHelpForVersion(string version)
        {
            return GetPropertyForVersion("OnlineHelp", version, ApplicationTypes.Application);
        }

        private string GetDataTypesForVersion(string version)
        {
            return GetPropertyForVersion("DataTypes", version, ApplicationTypes.Application);
        }

        private string GetCompanyCodeForVersion(string version)
        {
            return GetPropertyForVersion("CompanyCode", version, ApplicationTypes.Application);
        }

        private bool GetLastInstalledVersion(string regpath, ref string regvers)
        {
            Version regversion = new Version(regvers.Substring(0, regvers.LastIndexOf('.')));
            Version min_supported_version = new Version("2.1.0");
            regvers = "";

            try
            {
                Version maxver = new Version("0.0.0");
                RegistryKey rootkey = GetRegistryBaseLM().OpenSubKey(@"Software\Quadato\QUADATO W3\" + regpath);
                if (rootkey != null)
                {
                    foreach (string subkey in rootkey.GetSubKeyNames())
                    {
                        Version installver = new Version(subkey);
                        if (installver.CompareTo(min_supported_version) >= 0 && installver.CompareTo(regversion) <= 0)
                        {
                            if (installver.CompareTo(maxver) > 0)
                            {
                                maxver = installver; // Max installed version found
                            }
                        }
                    }

                    // maxver stays 0.0.0 when no subkey qualified, which is how "none found" is
                    // told apart from a result.
                    if (maxver.CompareTo(new Version("0.0.0")) > 0)
                    {
                        regvers = maxver.ToString();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetLastInstalledVersion] Exception: " + ex);
                m_LogSettings.LogFileFlush();
            }

            return false;
        }
        #endregion

        #region Get Methods
        /// <summary>
        /// If FindResource throws because the key is missing, or the cast to string fails, the
        /// preset fallback "(" + m_SystemLanguageId + ") " + sid is returned, e.g. "(1031)
        /// IDS_TITLE", so a missing text stays visible together with its key.
        /// </summary>
        private string GetStringResource(string sid)
        {
            string retn = "(" + m_SystemLanguageId + ") " + sid;
            try
            {
                retn = (string)Application.Current.FindResource(sid);
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine( "[getStringResource] Exception find ressource: " + ex );
            }
            return retn;
        }

        /// <summary>
        /// Produces three pairs such as ESS_CMDUILANGUAGES="1031;1033" ESS_CMDHELPLANGUAGES="1031"
        /// ESS_CMDDATATYPES="A;C"; the three inputs are inserted unchanged.
        /// </summary>
        private string GetFeatureString(string cmdGuiLine, string cmdHlpLine, string cmdFeatureLine)
        {
            string val = "";
            val = "ESS_CMDUILANGUAGES=\"" + cmdGuiLine +
                  "\" ESS_CMDHELPLANGUAGES=\"" + cmdHlpLine +
                  "\" ESS_CMDDATATYPES=\"" + cmdFeatureLine + "\"";
            return val;
        }

        /// <summary>
        /// Rebuilds the property string of an installed product from the registry by its
        /// ProductCode. Each lookup that returns non-null adds one pair after a single space, so
        /// absent values leave no empty pair. Directory values go through GetPathFromRegistryEntry
        /// with iswrkdir false, which drops their last segment, and then get "\" plus ExternalName;
        /// the work root keeps its full path and gets no suffix. Example: if the SystemRoot lookup
        /// returns "X=C:\Apps\Old\" and ExternalName is "Name", the pair is
        /// ESS_CMDSYSTEMROOT="C:\Apps\Name".
        /// </summary>
        private string GetPropertyStringFromRegistry(ProductInfo pi)
        {
            string val = "";
            string rval = null;

            if ((rval = GetDirectoryByUuid(pi.ProductCode, "SystemRoot")) != null)
                val = "ESS_CMDSYSTEMROOT=\"" + GetPathFromRegistryEntry(rval, false) + "\\" + pi.ExternalName + "\"";
            if ((rval = GetDirectoryByUuid(pi.ProductCode, "DataRoot")) != null)
            {
                if (val.Length > 0) val += " ";
                val += "ESS_CMDDATAROOT=\"" + GetPathFromRegistryEntry(rval, false) + "\\" + pi.ExternalName + "\"";
            }
            if ((rval = GetDirectoryByUuid(pi.ProductCode, "DataRootWork")) != null)
            {
                if (val.Length > 0) val += " ";
                val += "ESS_CMDDATAROOTWRK=\"" + GetPathFromRegistryEntry(rval, true) + "\"";
            }
            if ((rval = GetPropertyByUuid(pi.ProductCode, "CompanyCode")) != null)
            {
                if (val.Length > 0) val += " ";
                val += "ESS_CMDCOMPANYCODE=\"" + rval + "\"";
            }
            if ((rval = GetDirectoryByUuid(pi.ProductCode, "CompanyConfigurationsRoot")) != null)
            {
                if (val.Length > 0) val += " ";
                val += "ESS_CMDCOMPANYSETTINGS=\"" + GetPathFromRegistryEntry(rval, false) + "\\" + pi.ExternalName + "\"";
            }
            if ((rval = GetDirectoryByUuid(pi.ProductCode, "StationConfigurationsRoot")) != null)
            {
                if (val.Length > 0) val += " ";
                val += "ESS_CMDSTATIONSETTINGS=\"" + GetPathFromRegistryEntry(rval, false) + "\\" + pi.ExternalName + "\"";
            }
            if ((rval = GetDirectoryByUuid(pi.ProductCode, "UserConfigurationsRoot")) != null)
            {
                if (val.Length > 0) val += " ";
                val += "ESS_CMDUSERSETTINGS=\"" + GetPathFromRegistryEntry(rval, false) + "\\" + pi.ExternalName + "\"";
            }
            if ((rval = GetPropertyByUuid(pi.ProductCode, "Measurement")) != null)
            {
                if (val.Length > 0) val += " ";
                val += "ESS_CMDMEASUREMENT=\"" + rval + "\"";
            }
            if ((rval = GetPropertyByUuid(pi.ProductCode, "OnlineHelp")) != null)
            {
                if (val.Length > 0) val += " ";
                val += "ESS_CMDONLINEHELP=\"" + rval + "\"";
            }
            return val;
        }

        /// <summary>
        /// Builds the same pair format from the current values in m_SelectedProductProperties in a
        /// fixed order, leaving out each property whose PropertyName is empty. SystemRoot, DataRoot
        /// and the three settings roots get "\" plus ExternalName appended; the others are used as
        /// they are. AddonRoot is only added for ProductTypes.Application or type 10, and
        /// OnlineHelp also needs a non-empty CurrentValue. Example: SystemRoot "C:\Apps" with
        /// PropertyName "P" and ExternalName "Name" gives P="C:\Apps\Name".
        /// </summary>
        private string GetPropertyStringFromSelectedProductProperties(ProductInfo pi)
        {
            string val = "";
            
            // The first pair is written without a leading space, which is why each later block
            // tests val.Length before adding one.
            if( m_SelectedProductProperties.SystemRoot.PropertyName.Length > 0 )
                val += m_SelectedProductProperties.SystemRoot.PropertyName + "=\"" + m_SelectedProductProperties.SystemRoot.CurrentValue + "\\" + pi.ExternalName +"\"";

            if (pi.Type == ProductTypes.Application || pi.Type == 10)
            {
				if( m_SelectedProductProperties.AddonRoot.PropertyName.Length > 0 )
				{
					if (val.Length > 0) val += " ";
					val += m_SelectedProductProperties.AddonRoot.PropertyName + "=\"" + m_SelectedProductProperties.AddonRoot.CurrentValue + "\"";
				}
			}

            if( m_SelectedProductProperties.DataRoot.PropertyName.Length > 0 )
            {
                if( val.Length > 0 ) val+=" ";
                val += m_SelectedProductProperties.DataRoot.PropertyName + "=\"" + m_SelectedProductProperties.DataRoot.CurrentValue + "\\" + pi.ExternalName +"\"";
            }

            if (m_SelectedProductProperties.DataRootWrk.PropertyName.Length > 0)
            {
                if (val.Length > 0) val += " ";
                val += m_SelectedProductProperties.DataRootWrk.PropertyName + "=\"" + m_SelectedProductProperties.DataRootWrk.CurrentValue + "\"";
            }

            if (m_SelectedProductProperties.CustomerCode.PropertyName.Length > 0)
            {
                if (val.Length > 0) val += " ";
                val += m_SelectedProductProperties.CustomerCode.PropertyName + "=\"" + m_SelectedProductProperties.CustomerCode.CurrentValue + "\"";
            }

            if (m_SelectedProductProperties.UserSettings.PropertyName.Length > 0)
            {
                if (val.Length > 0) val += " ";
                val += m_SelectedProductProperties.UserSettings.PropertyName + "=\"" + m_SelectedProductProperties.UserSettings.CurrentValue + "\\" + pi.ExternalName + "\"";
            }

            if (m_SelectedProductProperties.StationSettings.PropertyName.Length > 0)
            {
                if (val.Length > 0) val += " ";
                val += m_SelectedProductProperties.StationSettings.PropertyName + "=\"" + m_SelectedProductProperties.StationSettings.CurrentValue + "\\" + pi.ExternalName + "\"";
            }

            if (m_SelectedProductProperties.CompanySettings.PropertyName.Length > 0)
            {
                if (val.Length > 0) val += " ";
                val += m_SelectedProductProperties.CompanySettings.PropertyName + "=\"" + m_SelectedProductProperties.CompanySettings.CurrentValue + "\\" + pi.ExternalName + "\"";
            }

            if (m_SelectedProductProperties.Measurement.PropertyName.Length > 0)
            {
                if (val.Length > 0) val += " ";
                val += m_SelectedProductProperties.Measurement.PropertyName + "=\"" + m_SelectedProductProperties.Measurement.CurrentValue + "\"";
            }

            if (m_SelectedProductProperties.OnlineHelp.CurrentValue.CompareTo("") != 0 && 
                m_SelectedProductProperties.OnlineHelp.PropertyName.CompareTo("") != 0)
            {
                if (val.Length > 0) val += " ";
                val += m_SelectedProductProperties.OnlineHelp.PropertyName + "=\"" + m_SelectedProductProperties.OnlineHelp.CurrentValue + "\"";
            }

            return val;
        }

        /// <summary>
        /// Joins the Feature of each checked entry with ';' in list order, e.g. A checked, B
        /// unchecked, C checked gives "A;C"; an empty or all-unchecked list gives "".
        /// </summary>
        private string GetFeatureStringFromList(DataInfoList dil)
        {
            string retn = "";
            foreach (DataInfo li in dil)
            {
                if (li.Checked)
                {
                    if (retn.Length != 0) retn += ";";
                    retn += li.Feature;
                }
            }
            return retn;
        }

        /// <summary>
        /// Two passes put checked entries that are not Enabled before checked Enabled ones, each
        /// group in list order. Example: 1031 checked and enabled, 1033 checked and disabled, 1036
        /// unchecked gives "1033;1031".
        /// </summary>
        private string GetLanguageStringFromList(LanguageInfoList lil)
        {
            string retn = "";

            foreach (LanguageInfo li in lil)
            {
                if (li.Checked && !li.Enabled)
                {
                    if (retn.Length != 0) retn += ";";
                    retn += Convert.ToString(li.Id);
                }
            }

            foreach (LanguageInfo li in lil)
            {
                if (li.Checked && li.Enabled)
                {
                    if (retn.Length != 0) retn += ";";
                    retn += Convert.ToString(li.Id);
                }
            }

            return retn;
        }

        /// <summary>
        /// Maps a numeric language id: the ids listed before the first break are returned
        /// unchanged, regional variants collapse to their base id, and anything else, including
        /// 3083, becomes "1033". Examples: "2055" gives "1031", "1049" stays "1049", "3082" gives
        /// "1034". A non-numeric string makes Convert.ToInt32 throw to the caller; null converts to
        /// 0 and ends at "1033".
        /// </summary>
        private string UpdateLanguageId(string lid)
        {
            string lidretn = lid;
            switch (Convert.ToInt32(lid))
            {
                case 1029: //  czech
                case 1030: //  danish
                case 1038: //  hungarian
                case 1041: //  japanese
                case 1045: //  polish
                case 1046: //  brazil, portuguese
                case 1049: //  russian
                case 1053: //  swedish
                case 1055: //  turkish
                case 2070: break; //  portuguese
                case 1031: //  german
                case 2055: //  german-switzerland
                case 3079: //  german-austria
                case 4103: //  german-luxemb
                case 5127: lidretn = "1031"; break; //  german-liechtenstein
                case 1033: //  english - us
                case 2057: lidretn = "1033"; break; //  english - uk
                case 1034: //  castilian spanish
                case 2058: //  mexican spanish
                case 3082: lidretn = "1034"; break; //  modern spanish
                case 1036: //  french
                case 2060: //  french - belgium
                case 3084: //  french - canadian
                case 4108: //  french - swiss
                case 5132: lidretn = "1036"; break; //  french - luxemb
                case 1040: //  italian
                case 2064: lidretn = "1040"; break; //  italian - switzerland
                case 1042: //  korean        
                case 2066: lidretn = "1042"; break; //  korean joahab
                case 1043: lidretn = "1043"; break; //  netherlands
                case 2067: lidretn = "1043"; break; //  belgium
                case 1028: //  chinese traditional
                case 3076: //  chinese - Hongkong
                case 4100: //  chinese - singapore
                case 2052: lidretn = "2052"; break; //  chinese simplified
                case 3083:      	 // international spanish
                default: lidretn = "1033"; break; // set to english as default
            }
            return lidretn;
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// Tests whether val is one of the ';'-separated items. Leading and trailing ';' are
        /// trimmed first, so "1031;1033;" splits into two items and finds "1033". Items are
        /// compared whole, so "103" does not match "1033", and spaces around an item are not
        /// removed.
        /// </summary>
        private bool FindInList(string lst, string val)
        {
            string[] sarr;
            string slst = lst.Trim(new char[] { ';' });
            sarr = slst.Split(new char[] { ';' });
            foreach (string schk in sarr)
            {
                if (schk.CompareTo(val) == 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search by Feature; true on the first equal entry.
        /// </summary>
        private bool FindInDataInfo(DataInfoList dil, string feature)
        {
            foreach (DataInfo dat_info in dil)
            {
                if (dat_info.Feature.CompareTo(feature) == 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first entry with an equal Feature, or null when none has it.
        /// </summary>
        private DataInfo GetDataInfo(DataInfoList dil, string feature)
        {
            foreach (DataInfo dat_info in dil)
            {
                if (dat_info.Feature.CompareTo(feature) == 0) return dat_info;
            }
            return null;
        }

        /// <summary>
        /// On equal lengths s2 is returned.
        /// </summary>
        private string GetLongestOf(string s1, string s2)
        {
            if (s1.Length > s2.Length) return s1;
            else return s2;
        }

        /// <summary>
        /// Matches on Id only; Checked and Enabled play no part.
        /// </summary>
        private bool FindInLanguageInfo(LanguageInfoList lil, int lid)
        {
            foreach (LanguageInfo linfo in lil)
            {
                if (linfo.Id == lid) return true;
            }
            return false;
        }

        /// <summary>
        /// Joins ProductName and the service-pack text from the Windows NT CurrentVersion key and
        /// appends the OS bitness, e.g. "Windows 7 Professional Service Pack 1 64 Bit"; without a
        /// service pack only the bitness is added. A missing ProductName concatenates as empty,
        /// leaving " 64 Bit" or " 32 Bit". Reading through HKLM_GetString uses
        /// Registry.LocalMachine directly, so the selected target system plays no part.
        /// </summary>
        private string GetOSName()
        {
            string os = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
            string sp = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion");

            if (sp != null && sp.Length > 0)
            {
                os = os + " " + sp;
            }

            if (Environment.Is64BitOperatingSystem)
            {
                os += " 64 Bit";
            }
            else
            {
                os += " 32 Bit";
            }
            return os;
        }

        /// <summary>
        /// Returns "" when the key is missing or any exception occurs, such as a value that is not
        /// a string, but null when the key exists without the value, so callers must handle both.
        /// </summary>
        public string HKLM_GetString(string path, string key)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(path);
                if (rk == null) return "";
                return (string)rk.GetValue(key);
            }
            catch { return ""; }
        }

        private string GetShortVersion(string ver)
        {
            Version version = new Version(ver);
            return version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Chooses between the 64-bit and 32-bit local-machine key fields by the target system; any
        /// other target, including "", gives null, and the callers' OpenSubKey on it then throws
        /// into their catch blocks.
        /// </summary>
        private RegistryKey GetRegistryBaseLM()
        {
            if (GetApplicationTargetSystem().CompareTo("x64") == 0)
                return m_RegistryLMKey64;
            else if (GetApplicationTargetSystem().CompareTo("Win32") == 0)
                return m_RegistryLMKey32;
            return null;
        }

        /// <summary>
        /// The selected product's TargetSystem takes precedence over m_ApplicationTarget, and with
        /// neither set the result is "". m_SelectedProductInfo itself must not be null.
        /// </summary>
        private string GetApplicationTargetSystem()
        {
            if (m_SelectedProductInfo.TargetSystem != null)
                return m_SelectedProductInfo.TargetSystem;
            else if (m_ApplicationTarget != null)
                return m_ApplicationTarget;

            return "";
        }

        /// <summary>
        /// Splits the stored entry on '=' and '?', takes the second piece and drops trailing
        /// backslashes. Example: "X=C:\Apps\Prod\" gives "C:\Apps\Prod", and with iswrkdir false
        /// the last segment is cut to give "C:\Apps". When the last backslash is absent or at index
        /// 0, the trimmed path is returned whole. An entry with neither separator has no second
        /// piece, so indexing throws and the input is returned unchanged after logging.
        /// </summary>
        private string GetPathFromRegistryEntry(string s, bool iswrkdir)
        {
            try
            {
                string[] sarr = s.Split(new char[] { '=', '?' });
                string sf = sarr[1].TrimEnd(new char[] { '\\' });
                if (!iswrkdir)
                {
                    int pos = sf.LastIndexOf("\\");
                    if (pos > 0) return sf.Substring(0, pos);
                }
                return sf;
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine( "[GetPathFromRegistryEntry] Exception: " + ex );
                m_LogSettings.LogFileFlush();
                return s;
            }
        }

        #endregion
    }
}
