/*
 * Turns product descriptions into ProductInfo objects and gathers the property values a setup run
 * starts from. GetProductInfoXml reads a package's XML and checks the installed state.
 * GetProductInfoReg builds the same object from the registry alone, and the two SetProductInfoList
 * overloads fill m_ProductInfoList with such objects for a removal or a modify.
 * UpdateListViewForInstalledApplication then resets the check marks by comparing versions. The
 * logo, info box and property methods all read m_SelectedProductInfo, so it must be set before
 * they run; the property methods write into m_SelectedProductProperties. The registry helpers at
 * the end find a product key by its ProductCode, searching the 32-bit view before the 64-bit view.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Quadato.Installer.XmlData;

namespace Quadato.SetupManager
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds a ProductInfo from one component element and that component's settings document.
        /// The Type attribute and the Settings/ProductInfo path must exist, or the method throws to
        /// its caller. Each Info element is matched against a fixed set of names; unknown names are
        /// ignored, and when a name repeats, the last element wins. The installed state then sets
        /// StatusInt, Checked and Enabled.
        /// </summary>
        private ProductInfo GetProductInfoXml(XElement comp, XDocument compdata)
        {
            ProductInfo pinfo = new ProductInfo();
            pinfo.IsTrial = false;
            // Convert.ToInt32 throws on a missing or non-numeric Type attribute; nothing here
            // catches it.
            pinfo.Type = Convert.ToInt32(comp.Attribute("Type").Value);
            // The text content of the component element is the subdirectory.
            pinfo.Subdir = comp.Value;
            var infos = from Info in compdata.Element("Settings").Element("ProductInfo").Descendants("Info")
                         select Info;
            foreach (XElement x in infos)
            {
                // A missing Name attribute throws a NullReferenceException out of the loop and the
                // method. The tests below use string.CompareTo, which is case-sensitive.
                string prop = x.Attribute("Name").Value;
                if (0 == prop.CompareTo("InternalName"))      pinfo.InternalName = x.Value;
                if (0 == prop.CompareTo("InternalId"))        pinfo.InternalId = x.Value;
                if (0 == prop.CompareTo("ExternalName"))      pinfo.ExternalName = x.Value;
                if (0 == prop.CompareTo("RegistryPath"))      pinfo.RegistryPath = x.Value;
                if (0 == prop.CompareTo("Company"))           pinfo.Company = x.Value;
                if (0 == prop.CompareTo("CompanyLogo"))       pinfo.CompanyLogo = x.Value;
                if (0 == prop.CompareTo("CompanyLogoBack"))   pinfo.CompanyLogoBack = x.Value;
                if (0 == prop.CompareTo("ProductName"))       pinfo.ProductName = x.Value;
                if (0 == prop.CompareTo("PackageName"))       pinfo.PackageName = x.Value;
                if (0 == prop.CompareTo("ProductCode"))       pinfo.ProductCode = x.Value;
                if (0 == prop.CompareTo("ProductVersion"))    pinfo.ProductVersion = x.Value;
                if (0 == prop.CompareTo("ProductLogo"))       pinfo.ProductLogo = x.Value;
                // Only the exact text "true" sets the flag, so "True" or " true" gives false.
                if (0 == prop.CompareTo("IsTrial")) { if (0 == x.Value.CompareTo("true")) pinfo.IsTrial = true; else pinfo.IsTrial = false; }
                if (0 == prop.CompareTo("RegisterUrl"))       pinfo.RegisterUrl = x.Value;
                if (0 == prop.CompareTo("RegisterKey"))       pinfo.RegisterKey = x.Value;
                if (0 == prop.CompareTo("PackageSize"))
                {
                    pinfo.PackageProgSize = 0;
                    pinfo.PackageDataSize = 0;
                    // Leading and trailing separators are trimmed before the split. For example,
                    // "1048576;2097152;" gives the parts "1048576" and "2097152".
                    string sizes = x.Value.Trim(new char[] { ';' });
                    string[] splitSizes = sizes.Split(new char[] { ';' });
                    try
                    {
                        // Each part is divided by 1048576 (1024 × 1024), so 1048576 becomes 1.0
                        // and 2097152 becomes 2.0. A single part makes the next line throw an
                        // index exception; the program size already set here is kept, and the data
                        // size stays 0.
                        pinfo.PackageProgSize = Convert.ToDouble(splitSizes[0]) / 1048576; // string to double
                        pinfo.PackageDataSize = Convert.ToDouble(splitSizes[1]) / 1048576; // string to double
                    }
                    catch (Exception exc)
                    {
                        m_LogSettings.LogFileWriteLine("[GetProductInfoXml] Exception: " + exc);
                        m_LogSettings.LogFileFlush();
                    }
                    // The sum is formatted with two decimals in the current culture. The example
                    // above gives "3.00"; an unparsable value leaves both sizes 0 and gives
                    // "0.00".
                    double totalSize = pinfo.PackageProgSize + pinfo.PackageDataSize;
                    pinfo.PackageSize = String.Format("{0:0.00}" , totalSize);
                }
                if (0 == prop.CompareTo("TargetSystem")) pinfo.TargetSystem = x.Value;
            }
            // collect description
            try
            {
                // The resource key is built from InternalId, so a product without that Info
                // element looks up "ID_Description_". Any exception from the lookup is logged and
                // the description becomes "---".
                pinfo.Description = GetStringResource("ID_Description_" + pinfo.InternalId);
            }
            catch
            {
                m_LogSettings.LogFileWriteLine("[GetProductData] String Id: ID_Description_" + pinfo.InternalId + " not found");
                pinfo.Description = "---";
            }

            bool state = IsApplicationInstalled(pinfo.ProductCode);
            pinfo.Enabled = true;
            // A product that is not installed starts checked and an installed one unchecked; the
            // Type 1 branch below can override this.
            pinfo.Checked = !state;
            if (state)
            {
                pinfo.StatusInt = 1; 
                pinfo.InstalledProductVersion = GetVersionOfInstalledApplication(pinfo.ProductCode);
                pinfo.InstalledTargetSystem = GetTargetSystemOfInstalledApplication(pinfo.ProductCode);
                // For Type 1, a newer package version forces the product checked and disables the
                // checkbox, so the update cannot be deselected. An installed version that cannot be
                // read leaves the product unchecked and enabled.
                System.Version a;
                if (pinfo.Type == 1 && System.Version.TryParse(pinfo.InstalledProductVersion, out a))
                {
                    System.Version b = new System.Version(pinfo.ProductVersion);
                    if (b.CompareTo(a) > 0)
                    {
                        pinfo.Checked = true;
                        pinfo.Enabled = false;
                    }
                    else
                    {
                        pinfo.Checked = false;
                    }
                }
            }
            else
            {
                // The product compared here is never selectable while it is not installed; every
                // other product stays enabled.
                pinfo.StatusInt = 0; 
                if (pinfo.InternalName.Equals("LicenseClient", StringComparison.InvariantCultureIgnoreCase))
                {
                    pinfo.Enabled = false;
                }
            }
            return pinfo;
        }

        /// <summary>
        /// Builds a ProductInfo for an installed product from the registry and Windows Installer.
        /// An installed product starts checked with status 1, any other unchecked with status 0.
        /// </summary>
        private ProductInfo GetProductInfoReg(string productCode)
        {
            ProductInfo pinfo = new ProductInfo();
            pinfo.ProductCode = productCode;
            // GetPropertyByUuid returns null when no key holds the code; Convert.ToInt32(null)
            // gives 0, so such a product gets Type 0.
            pinfo.Type = Convert.ToInt32(GetPropertyByUuid(productCode, "ApplicationType"));
            pinfo.InternalId = GetInternalIdByUuid(productCode);
            pinfo.ProductName = GetDisplayNameOfInstalledApplication(productCode);
            pinfo.ExternalName = GetExternalNameByUuid(productCode);
            // The package version and the installed version are the same value here.
            // UpdateListViewForInstalledApplication therefore unchecks these products when they
            // have one of its version-compared types.
            pinfo.ProductVersion = GetVersionOfInstalledApplication(productCode);
            pinfo.InstalledProductVersion = pinfo.ProductVersion;
            pinfo.TargetSystem = GetTargetSystemOfInstalledApplication(productCode);
            pinfo.InstalledTargetSystem = pinfo.TargetSystem;
            bool state = IsApplicationInstalled(productCode);
            pinfo.StatusInt = state ? 1 : 0;
            pinfo.Checked = state;
            pinfo.Enabled = true;
            return pinfo;
        }

        /// <summary>
        /// Lists the products of a version to remove, one per code of the semicolon-joined list and
        /// in its order. Returns false when the list stays empty.
        /// </summary>
        private bool SetProductInfoList(string productCodes, string version)
        {
            m_LogSettings.LogFileWriteLine("[SetProductInfoList] Version: " + version);
            // The list is cleared first, so it holds only this call's products, and an empty code
            // string leaves it empty.
            m_ProductInfoList.Clear();
            foreach (string code in productCodes.Split(';'))
            {
                // Empty segments are skipped. "A;;B;" yields entries for A and B only.
                if (code.Length > 0)
                    m_ProductInfoList.Add(GetProductInfoReg(code));
            }
            return m_ProductInfoList.Count > 0;
        }

        /// <summary>
        /// Lists an installed product (index 0) and the installed products of its ProductCodesUsed
        /// property, to remove or to modify. Returns false when the product is not installed. For a
        /// removal, components another application of the same version also uses are left out, and
        /// an installed product of that version that uses this one is listed unchecked: the removal
        /// is then refused and false is returned.
        /// </summary>
        private bool SetProductInfoList(string productCode, bool remove)
        {
            // The list is cleared before the install check, so a false return always leaves it
            // empty.
            m_ProductInfoList.Clear();
            if (!IsApplicationInstalled(productCode))
            {
                m_LogSettings.LogFileWriteLine("[SetProductInfoList] Not installed: ProductCode=" + productCode);
                m_LogSettings.LogFileFlush();
                return false;
            }

            m_ProductInfoList.Add(GetProductInfoReg(productCode));
            string version = "";
            string usedByOthers = "";
            if (remove)
            {
                // GetShortVersion trims the installed version to the key used for the version
                // lookups. For a modify, version and usedByOthers stay as empty strings.
                version = GetShortVersion(m_ProductInfoList[0].InstalledProductVersion);
                usedByOthers = GetUsedUuids(version, productCode);
            }
            // Null means the property or the product key was not found, and then only the main
            // product is listed.
            string used = GetPropertyByUuid(productCode, "ProductCodesUsed");

            if (used != null)
            {
                foreach (string code in used.Split(';'))
                {
                    // The main product and codes already added are skipped, so a code repeated in
                    // ProductCodesUsed is listed once.
                    if (code.Length == 0 || m_ProductInfoList.Any(p => p.ProductCode.CompareTo(code) == 0)) continue;
                    // A used component is left out when it is not installed or when it appears in
                    // the list of codes other applications of this version use; leaving it out
                    // keeps the removal from taking it away from them.
                    if (!IsApplicationInstalled(code) || FindInList(usedByOthers, code)) continue;
                    m_ProductInfoList.Add(GetProductInfoReg(code));
                }
            }

            if (remove)
            {
                bool dependent = false;
                // Every product code registered for the same version is checked, to see whether
                // any of them uses the product being removed.
                foreach (string code in GetVersionUuids(GetRegistryBaseLM(), version).Split(';'))
                {
                    if (code.Length == 0 || m_ProductInfoList.Any(p => p.ProductCode.CompareTo(code) == 0)) continue;
                    if (!IsApplicationInstalled(code)) continue;
                    string codesUsed = GetPropertyByUuid(code, "ProductCodesUsed");
                    // A product without ProductCodesUsed is treated as using nothing.
                    if (FindInList(codesUsed ?? "", productCode))
                    {
                        ProductInfo pinfo = GetProductInfoReg(code);
                        // The dependent product is listed unchecked so the page can show it
                        // without selecting it for removal.
                        pinfo.Checked = false;
                        m_ProductInfoList.Add(pinfo);
                        dependent = true;
                    }
                }
                // One dependent product is enough to refuse the removal; the error text goes to
                // the remove page and the log, and the list still holds every product found.
                if (dependent)
                {
                    string errString = GetRemoveApplicationComponentsErrorString();
                    PageRemove.RemoveMessage.Text = errString;
                    m_LogSettings.LogFileWriteLine("[SetProductInfoList] Removal refused: " + errString);
                    m_LogSettings.LogFileFlush();
                    return false;
                }
            }
            m_LogSettings.LogFileFlush();
            return true;
        }

        /// <summary>
        /// Resets the check marks of the listed products from their package and installed versions;
        /// it always returns true. Products of other types keep their marks.
        /// </summary>
        private bool UpdateListViewForInstalledApplication()
        {
            foreach (ProductInfo pinfo in m_ProductInfoList)
            {
                if (pinfo.Type == 10) 
                {
                    pinfo.Checked = true; 
                    if (pinfo.ProductVersion.CompareTo(pinfo.InstalledProductVersion) == 0) pinfo.Checked = false; 
                }
                else
                    if (pinfo.Type == ProductTypes.Application || pinfo.Type == 20 || pinfo.Type == 13 || pinfo.Type == 12)
                {
                    pinfo.Checked = true; 
                    if (pinfo.ProductVersion.CompareTo(pinfo.InstalledProductVersion) == 0) pinfo.Checked = false; 
                    if (pinfo.Type == ProductTypes.Application)
                    {
                        System.Version a = new System.Version(0, 0, 0, 0);
                        if (pinfo.InstalledProductVersion != null) a = new System.Version(pinfo.InstalledProductVersion);
                        System.Version b = new System.Version(pinfo.ProductVersion);
                        if (a.Revision > b.Revision)
                        {
                            pinfo.Checked = false;
                        }
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Loads the product logo, the company logo and the logo background of
        /// m_SelectedProductInfo into their image controls. A failed load is logged and the control
        /// keeps its previous image.
        /// </summary>
        private void SetApplicationLogos()
        {
           // The product logo has no default, so a null ProductLogo leaves the image as it was.
           if (m_SelectedProductInfo.ProductLogo != null)
            {
                try
                {
                    imageApplicationLogo.Source = BitmapFrame.Create(new Uri(GetProductLogoPathname(m_SelectedProductInfo.ProductLogo)));
                }
                catch (Exception exc)
                {
                    m_LogSettings.LogFileWriteLine("[AppLogo] Error: ArgNull. " + exc);
                    m_LogSettings.LogFileFlush();
                }
            }
            
            // A null company logo uses a fixed default file name; the background below follows the
            // same rule.
            if (m_SelectedProductInfo.CompanyLogo == null)
            {
                /* fallback log*/
                try
                {
                    dlgQUADATOLogo.Source = BitmapFrame.Create(new Uri(GetCompanyLogoPathname("QUADATO-Logo.png")));
                }
                catch (Exception exc)
                {
                    m_LogSettings.LogFileWriteLine("[AppLogo] Error: ArgNull. " + exc);
                    m_LogSettings.LogFileFlush();
                }
            }
            else
            {
                try
                {
                    dlgQUADATOLogo.Source = BitmapFrame.Create(new Uri(GetCompanyLogoPathname(m_SelectedProductInfo.CompanyLogo)));
                }
                catch (Exception exc)
                {
                    m_LogSettings.LogFileWriteLine("[AppLogo] Error: ArgNull. " + exc);
                    m_LogSettings.LogFileFlush();
                }
            }

            if (m_SelectedProductInfo.CompanyLogoBack == null)
            {
                /* fallback log*/
                try
                {
                    imageApplicationLogoBack.Source = BitmapFrame.Create(new Uri(GetCompanyLogoBackPathname("Logo-Background.png")));
                }
                catch (Exception exc)
                {
                    m_LogSettings.LogFileWriteLine("[AppLogo] Error: ArgNull. " + exc);
                    m_LogSettings.LogFileFlush();
                }
            }
            else
            {
                try
                {
                    imageApplicationLogoBack.Source = BitmapFrame.Create(new Uri(GetCompanyLogoBackPathname(m_SelectedProductInfo.CompanyLogoBack)));
                }
                catch (Exception exc)
                {
                    m_LogSettings.LogFileWriteLine("[AppLogo] Error: ArgNull. " + exc);
                    m_LogSettings.LogFileFlush();
                }
            }
        }

        /// <summary>
        /// Refreshes the logos and fills the version, product code, package name and product name
        /// labels of the package page from m_SelectedProductInfo. Each label is the localized
        /// caption, a space and the value; the method always returns true.
        /// </summary>
        private bool SetInfoBox4SelectedApplication()
        {
            SetApplicationLogos();
            PageSelectPackage.SelectPackageVersion.Content = GetStringResource("ID_ProductVersion") + " " + m_SelectedProductInfo.ProductVersion;
            PageSelectPackage.SelectPackageUid.Content = GetStringResource("ID_ProductCode") + " " + m_SelectedProductInfo.ProductCode;
            PageSelectPackage.SelectPackagePackagename.Content = GetStringResource("ID_PackageName") + " " + m_SelectedProductInfo.PackageName;
            PageSelectPackage.SelectPackageProduct.Content = GetStringResource("ID_ProductName") + " " + m_SelectedProductInfo.ProductName;
            return true;
        }

        /// <summary>
        /// Sets the LastValue of each directory and property entry from an earlier installation. A
        /// value found by the per-version lookups wins. Otherwise the registry value under regpath
        /// is used, and the default m_pathUnknown applies when that value is missing. Any exception
        /// stops the remaining assignments, but values already set are kept.
        /// </summary>
        private void SetApplicationPropertiesLastVersion(string regpath)
        {
            try
            {
                string regPathDirectories = "Software\\QUADATO\\QUADATO W3\\" + regpath + "\\InstallInfo\\Directories";
                m_LogSettings.LogFileWriteLine("[GetApplicationProperties] Source: RegPath=" + regPathDirectories);
                m_LogSettings.LogFileFlush();
                // A missing Directories key is only logged, and the Properties key below is still
                // read.
                RegistryKey regkey = GetRegistryBaseLM().OpenSubKey(regPathDirectories);
                if (regkey != null)
                {
                    string val = "";
                    string pathfromvalue = "";

                    string tempsr = "";
                    if (m_SelectedProductInfo.Type == 99 || m_SelectedProductInfo.Type == 98)
                    {
                        tempsr = GetSystemRootForVersion(m_SelectedProductInfo.ProductVersion);
                    }
                    else
                    {
                        tempsr = GetSystemRootForVersion(m_SelectedProductInfo.ProductVersion);
                    }
                    if (tempsr != null)
                    {
                        m_SelectedProductProperties.SystemRoot.LastValue = tempsr;
                    }
                    else
                    {
                        val = regkey.GetValue("SystemRoot",m_pathUnknown).ToString();
                        // An existing but empty registry value is replaced with a marker string
                        // before conversion, so GetPathFromRegistryEntry never receives an empty
                        // path.
                        if (0 == val.Length) val="=isEmpty?";
                        pathfromvalue = GetPathFromRegistryEntry(val, false);
                        m_SelectedProductProperties.SystemRoot.LastValue = pathfromvalue;
                    }

                    // AddonRoot has no registry fallback; it and the AddonPath flag are set only
                    // when the alternative addon root exists.
                    string tempaddon = GetAlternativeRegisterAddonRoot(m_SelectedProductInfo.ProductVersion);
                    if (tempaddon != null)
                    {
                        m_SelectedProductProperties.AddonRoot.LastValue = tempaddon;
                        m_LogSettings.AddonPath = true; // addon group is installed
                    }
                    
            
                    string tempdr = "";
                    if (m_SelectedProductInfo.Type == 99 || m_SelectedProductInfo.Type == 98)
                    {
                        tempdr = GetExternDataRootForVersion(m_SelectedProductInfo.ProductVersion);
                    }
                    else
                    {
                        tempdr = GetDataRootForVersion(m_SelectedProductInfo.ProductVersion);
                    }
                    if (tempdr != null)
                    {
                        m_SelectedProductProperties.DataRoot.LastValue = tempdr;
                    }
                    else
                    {
                        val = regkey.GetValue("DataRoot",m_pathUnknown).ToString();
                        if (0 == val.Length) val="=isEmpty?";
                        pathfromvalue = GetPathFromRegistryEntry(val, false);
                        m_SelectedProductProperties.DataRoot.LastValue = pathfromvalue;
                    }
   
                    string tempwr = "";
                    if (m_SelectedProductInfo.Type == 99 || m_SelectedProductInfo.Type == 98)
                    {
                        tempwr = GetExternDataRootWorkForVersion(m_SelectedProductInfo.ProductVersion);
                    }
                    else
                    {
                        tempwr = GetDataRootWorkForVersion(m_SelectedProductInfo.ProductVersion);
                    }
                    if (tempwr != null)
                    {
                        m_SelectedProductProperties.DataRootWrk.LastValue = tempwr;
                    }
                    else
                    {
                        val = regkey.GetValue("DataRootWork",m_pathUnknown).ToString();
                        if (0 == val.Length) val="=isEmpty?";
                        // The work data root is the only entry converted with the second argument
                        // true.
                        pathfromvalue = GetPathFromRegistryEntry(val, true);
                        m_SelectedProductProperties.DataRootWrk.LastValue = pathfromvalue;
                    }
  
                    string tempcc = GetCompanyConfigurationsRootForVersion(m_SelectedProductInfo.ProductVersion);               
                    if (tempcc != null)
                    {
                        m_SelectedProductProperties.CompanySettings.LastValue = tempcc;
                    }
                    else
                    {
                        val = regkey.GetValue("CompanyConfigurationsRoot", m_pathUnknown).ToString();
                        if (0 == val.Length) val="=isEmpty?";
                        pathfromvalue = GetPathFromRegistryEntry(val, false);
                        m_SelectedProductProperties.CompanySettings.LastValue = pathfromvalue;
                    }
                    
                    string tempsc = GetStationConfigurationsRootForVersion(m_SelectedProductInfo.ProductVersion);
                    if (tempsc != null)
                    {
                        m_SelectedProductProperties.StationSettings.LastValue = tempsc;
                    }
                    else
                    {
                        val = regkey.GetValue("StationConfigurationsRoot", m_pathUnknown).ToString();
                        if (0 == val.Length) val="=isEmpty?";
                        pathfromvalue = GetPathFromRegistryEntry(val, false);
                        m_SelectedProductProperties.StationSettings.LastValue = pathfromvalue;
                    }
                    
                    string tempus = GetUserConfigurationsRootForVersion(m_SelectedProductInfo.ProductVersion);
                    if (tempus != null)
                    {
                        m_SelectedProductProperties.UserSettings.LastValue = tempus;
                    }
                    else
                    {
                        val = regkey.GetValue("UserConfigurationsRoot",m_pathUnknown).ToString();
                        if (0 == val.Length) val="=isEmpty?";
                        pathfromvalue = GetPathFromRegistryEntry(val, false);
                        m_SelectedProductProperties.UserSettings.LastValue = pathfromvalue;
                    }
                }
                else
                {
                    m_LogSettings.LogFileWriteLine("[GetApplicationProperties] Error: RegPath " + regPathDirectories + " not found");
                    m_LogSettings.LogFileFlush();
                }

                string regPathProperties = "Software\\QUADATO\\QUADATO W3\\" + regpath + "\\InstallInfo\\Properties";
                m_LogSettings.LogFileWriteLine("[GetApplicationProperties] Source: RegPath=" + regPathProperties);
                m_LogSettings.LogFileFlush();
                RegistryKey regkey2 = GetRegistryBaseLM().OpenSubKey(regPathProperties);
                // CustomerCode, Measurement and OnlineHelp fall back to the registry values, with
                // a fixed default for each when the value is missing.
                if (regkey2 != null)
                {
                    string tempcc = GetCompanyCodeForVersion(m_SelectedProductInfo.ProductVersion);               
                    if (tempcc != null) m_SelectedProductProperties.CustomerCode.LastValue = tempcc; else m_SelectedProductProperties.CustomerCode.LastValue = regkey2.GetValue("CompanyCode", "=Company?").ToString();
                    string tempme = GetMeasurementForVersion(m_SelectedProductInfo.ProductVersion);               
                    if (tempme !=null) m_SelectedProductProperties.Measurement.LastValue = tempme; else m_SelectedProductProperties.Measurement.LastValue = regkey2.GetValue("Measurement", "mm").ToString();
                    string tempoh = GetOnlineHelpForVersion(m_SelectedProductInfo.ProductVersion);               
                    if (tempoh !=null) m_SelectedProductProperties.OnlineHelp.LastValue = tempoh; else m_SelectedProductProperties.OnlineHelp.LastValue = regkey2.GetValue("OnlineHelp", "1").ToString();
                }
                else
                {
                    m_LogSettings.LogFileWriteLine("[GetApplicationProperties] Error: RegPath " + regPathProperties + " not found");
                    m_LogSettings.LogFileFlush();
                }
                
            }
            catch (Exception exc)
            {
                m_LogSettings.LogFileWriteLine("[GetApplicationProperties] Exception(a): " + exc);
                m_LogSettings.LogFileFlush();
            }
        }

        private void SetLicensePropertiesLastVersion (string regpath)
        {
        }

        /// <summary>
        /// Gives each property exported by the package a default and a current value and stores
        /// both in m_SelectedProductProperties. The version and type come from
        /// m_SelectedProductInfo; pinfo supplies only the Company folder name. Each property first
        /// uses the value found for the selected version. When that value is null, it uses the
        /// standard root built from the package default plus the company and a suffix.
        /// </summary>
        private void SetApplicationPropertiesXml(XDocument compdata, ProductInfo pinfo)
        {
            try
            {
                // load exported data from installation package
                var query = from Property in compdata.Element("Settings").Element("ExportedProperties").Descendants("Property")
                            select Property;
                foreach (XElement x in query)
                {
                    // Each element has its own try, so a malformed property is logged and the
                    // others are still processed.
                    try
                    {
                        string prop = x.Attribute("Name").Value;
                        int proptype = Convert.ToInt32(x.Attribute("Type").Value);
                        // Convert.ToBoolean accepts "true" or "false" in any case and throws on
                        // any other text.
                        bool iswritable = Convert.ToBoolean(x.Attribute("Visibility").Value);
                        string defval = x.Value;
                        string propval = "";

                        switch (proptype)
                        {
                            case (int)PackageXmlData.PropertyType.Unknown:
                                propval = defval;
                                break;
                            case (int)PackageXmlData.PropertyType.DataRootWrk:
                                if (m_SelectedProductInfo.Type == 99 || m_SelectedProductInfo.Type == 98)
                                {
                                    propval = GetExternDataRootWorkForVersion(m_SelectedProductInfo.ProductVersion);
                                }
                                else
                                {
                                    propval = GetDataRootWorkForVersion(m_SelectedProductInfo.ProductVersion);
                                }
                                if (propval == null)
                                {
                                    if (m_SelectedProductInfo.Type == 99 || m_SelectedProductInfo.Type == 98)
                                    {
                                        propval = GetStandardWorkOrSettingsRoot(defval) + "\\" + pinfo.Company;
                                    }
                                    else
                                    {
                                        // With no stored value, company "C" and a standard root R,
                                        // other types get R\C\Data, while types 98 and 99 get R\C.
                                        propval = GetStandardWorkOrSettingsRoot(defval) + "\\" + pinfo.Company + "\\Data";
                                    }
                                }
                                break;
                            case (int)PackageXmlData.PropertyType.CompanySettings:
                                propval = GetCompanyConfigurationsRootForVersion(m_SelectedProductInfo.ProductVersion);
                                if (propval == null)
                                {
                                    propval = GetStandardWorkOrSettingsRoot(defval) + "\\" + pinfo.Company + "\\Settings";
                                }
                                break;
                            case (int)PackageXmlData.PropertyType.StationSettings:
                                propval = GetStationConfigurationsRootForVersion(m_SelectedProductInfo.ProductVersion);
                                if (propval == null)
                                {
                                    propval = GetStandardWorkOrSettingsRoot(defval) + "\\" + pinfo.Company + "\\Settings";
                                }
                                break;
                            case (int)PackageXmlData.PropertyType.UserSettings:
                                propval = GetUserConfigurationsRootForVersion(m_SelectedProductInfo.ProductVersion);
                                if (propval == null)
                                {
                                    propval = GetStandardWorkOrSettingsRoot(defval) + "\\" + pinfo.Company + "\\Settings";
                                }
                                break;
                            case (int)PackageXmlData.PropertyType.SystemRoot:
                                if (m_SelectedProductInfo.Type == 99 || m_SelectedProductInfo.Type == 98)
                                {
                                    // Type 99 and type 98 read different stored system roots; both
                                    // fall back to the standard root plus the company.
                                    if ( m_SelectedProductInfo.Type == 99 ) propval = GetExternSystemRootForVersion(m_SelectedProductInfo.ProductVersion);
                                    if ( m_SelectedProductInfo.Type == 98 ) propval = GetLockedExternSystemRootForVersion(m_SelectedProductInfo.ProductVersion);
                                }
                                else
                                {
                                    propval = GetSystemRootForVersion(m_SelectedProductInfo.ProductVersion);
                                }
                                if (propval == null)
                                {
                                    propval = GetStandardSystemRoot(defval) + "\\" + pinfo.Company;
                                }
                                break;
                            case (int)PackageXmlData.PropertyType.DataRoot:
                                if (m_SelectedProductInfo.Type == 99 || m_SelectedProductInfo.Type == 98)
                                {
                                    propval = GetExternDataRootForVersion(m_SelectedProductInfo.ProductVersion);
                                }
                                else
                                {
                                    propval = GetDataRootForVersion(m_SelectedProductInfo.ProductVersion);
                                }
                                if (propval == null)
                                {
                                    if (m_SelectedProductInfo.Type == 99 || m_SelectedProductInfo.Type == 98)
                                    {
                                        propval = GetStandardDataRoot(defval) + "\\" + pinfo.Company;
                                    }
                                    else
                                    {
                                        propval = GetStandardDataRoot(defval) + "\\" + pinfo.Company + "\\O_Data";
                                    }
                                }
                               break;
                            case (int)PackageXmlData.PropertyType.CompanyCode: 
                                propval = GetCompanyCodeForVersion(m_SelectedProductInfo.ProductVersion);
                                if (propval == null)
                                {
                                    // DefaultKey and DefaultValue are read only when no company
                                    // code is stored, so a missing attribute throws only then.
                                    propval = GetStandardCompanyCode(defval, x.Attribute("DefaultKey").Value, x.Attribute("DefaultValue").Value);
                                }
                                break;
                            case (int)PackageXmlData.PropertyType.Measurement: 
                                // Measurement ignores any stored value and always uses the
                                // standard value derived from the package default.
                                propval = GetStandardMeasurement(defval);
                                break;
                            case (int)PackageXmlData.PropertyType.OnlineHelp: 
                                propval = defval;
                                break;
                            // An unlisted type keeps the empty string as its current value but is
                            // still stored.
                            default:
                                break;
                        }

                        m_SelectedProductProperties.SetProperty(prop, defval, propval, m_SelectedProductInfo.ExternalName, proptype, iswritable);

                        // The system-root property also sets the addon property. An explicit addon
                        // root is stored with type 0. Otherwise the system-root values are copied,
                        // but only when AddonRoot is visible.
                        if (0 == prop.CompareTo("ESS_CMDSYSTEMROOT"))
                        {
                            string explicitAddonPath = GetAlternativeRegisterAddonRoot(m_SelectedProductInfo.ProductVersion);
                            if (explicitAddonPath == null)
                            {
                                if (m_SelectedProductProperties.AddonRoot.IsVisible)
                                {
                                    m_SelectedProductProperties.SetProperty("ESS_CMDDATACFGROOT", defval, propval, m_SelectedProductInfo.ExternalName, proptype, iswritable);
                                }
                            }
                            else
                            {
                                m_SelectedProductProperties.SetProperty("ESS_CMDDATACFGROOT", defval, explicitAddonPath, m_SelectedProductInfo.ExternalName, 0, iswritable);
                            }
                        }

                    }
                    catch (Exception exc)
                    {
                        m_LogSettings.LogFileWriteLine("[DataCollection] Exception(d): " + exc);
                        m_LogSettings.LogFileFlush();
                    }
                }
            }
            catch (Exception exc)
            {
                // Reached when Settings or ExportedProperties is missing; then no property is set.
                m_LogSettings.LogFileWriteLine("[DataCollection] Exception(b): " + exc);
                m_LogSettings.LogFileFlush();
            }
        }

        /// <summary>
        /// Works the same way for a license package, but only the Unknown and SystemRoot types get
        /// a value; every other type is stored with an empty current value.
        /// </summary>
        private void SetLicensePropertiesXml(XDocument compdata, ProductInfo pinfo)
        {
            // load exported data from installation package
            try
            {
                var query = from Property in compdata.Element("Settings").Element("ExportedProperties").Descendants("Property")
                            select Property;
                foreach (XElement x in query)
                {
                    try
                    {
                        string prop = x.Attribute("Name").Value;
                        int proptype = Convert.ToInt32(x.Attribute("Type").Value);
                        bool iswritable = Convert.ToBoolean(x.Attribute("Visibility").Value);
                        string defval = x.Value;
                        string propval = "";

                        switch (proptype)
                        {
                            case (int)PackageXmlData.PropertyType.Unknown:
                                propval = defval;
                                break;
                            case (int)PackageXmlData.PropertyType.SystemRoot:
                                propval = GetSystemRootForVersion(m_SelectedProductInfo.ProductVersion);
                                if (propval == null)
                                {
                                    propval = GetStandardSystemRoot(defval) + "\\" + pinfo.Company;
                                }
                                break;
                            default:
                                break;
                        }
                        m_SelectedProductProperties.SetProperty(prop, defval, propval, m_SelectedProductInfo.ExternalName, proptype, iswritable);
                    }
                    catch (Exception exc)
                    {
                        m_LogSettings.LogFileWriteLine("[DataCollection LicenseProperties] Exception(b): " + exc);
                        m_LogSettings.LogFileFlush();
                    }
                }
            }
            catch (Exception exc)
            {
                m_LogSettings.LogFileWriteLine("[DataCollection LicenseProperties] Exception(a): " + exc);
                m_LogSettings.LogFileFlush();
            }
        }

        /// <summary>
        /// Returns the value pprop from the Properties key of the installation whose ProductCode
        /// matches uuid, or null. Each product and version key is searched in the 32-bit view
        /// first, then the 64-bit view, and the first match wins. The match is case-sensitive.
        /// </summary>
        private string GetPropertyByUuid(string uuid, string pprop)
        {
            RegistryKey rootKey = m_RegistryLMKey32.OpenSubKey(m_RegQuadatoRoot);
            string regpath = "";
            RegistryKey productKey;
            string versionName;
            RegistryKey propertiesKey;
            try
            {
                string[] productNames = rootKey.GetSubKeyNames();
                for (int j = 0; j < productNames.Length; ++j)
                {
                    regpath = productNames[j];
                    // The product names come from m_RegQuadatoRoot but are opened below the
                    // literal path, so both must refer to the same key.
                    productKey = m_RegistryLMKey32.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + regpath);
                    string[] versionNames = productKey.GetSubKeyNames();

                    for (int k = 0; k < versionNames.Length; ++k)
                    {
                        versionName = versionNames[k];
                        propertiesKey = m_RegistryLMKey32.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + regpath + "\\" + versionName + "\\InstallInfo\\Properties");
                        if (propertiesKey != null)
                        {
                            // A Properties key without a ProductCode is passed over. A match
                            // without pprop throws. That abandons the rest of the current view,
                            // and the search goes on in the next view.
                            if (Convert.ToString(propertiesKey.GetValue("ProductCode")).CompareTo(uuid) == 0)
                            {
                                return propertiesKey.GetValue(pprop).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // A missing root key also ends here, through a NullReferenceException; the 64-bit
                // search still runs.
                m_LogSettings.LogFileWriteLine("[GetProperty(32)] Exception: " + exc);
            }
            rootKey = m_RegistryLMKey64.OpenSubKey(m_RegQuadatoRoot);
            try
            {
                string[] productNames = rootKey.GetSubKeyNames();
                for (int j = 0; j < productNames.Length; ++j)
                {
                    regpath = productNames[j];
                    productKey = m_RegistryLMKey64.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + regpath);
                    string[] versionNames = productKey.GetSubKeyNames();

                    for (int k = 0; k < versionNames.Length; ++k)
                    {
                        versionName = versionNames[k];
                        propertiesKey = m_RegistryLMKey64.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + regpath + "\\" + versionName + "\\InstallInfo\\Properties");
                        if (propertiesKey != null)
                        {
                            if (Convert.ToString(propertiesKey.GetValue("ProductCode")).CompareTo(uuid) == 0)
                            {
                                return propertiesKey.GetValue(pprop).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_LogSettings.LogFileWriteLine("[GetProperty(64)] Exception: " + exc);
            }
            // Null means neither view held a match with the value.
            return null;
        }

        /// <summary>
        /// Gets the name of the key below the QUADATO W3 root that holds the product given by uuid,
        /// from the 32-bit registry view first, then the 64-bit view. Returns "" if no key matches.
        /// </summary>
        private string GetExternalNameByUuid(string uuid)
        {
            foreach (RegistryKey view in new RegistryKey[] { m_RegistryLMKey32, m_RegistryLMKey64 })
            {
                try
                {
                    RegistryKey rootkey = view.OpenSubKey(m_RegQuadatoRoot);
                    foreach (string name in rootkey.GetSubKeyNames())
                    {
                        // Keys here are opened relative to the root, and an exception in one view
                        // is logged before the next view is tried.
                        RegistryKey namekey = rootkey.OpenSubKey(name);
                        foreach (string ver in namekey.GetSubKeyNames())
                        {
                            RegistryKey propkey = namekey.OpenSubKey(ver + "\\InstallInfo\\Properties");
                            if (propkey != null && uuid.CompareTo(Convert.ToString(propkey.GetValue("ProductCode"))) == 0)
                                return name;
                        }
                    }
                }
                catch (Exception exc)
                {
                    m_LogSettings.LogFileWriteLine("[GetExternalName] Exception: " + exc);
                }
            }
            return "";
        }

        /// <summary>
        /// Overwrites pprop in the Properties key whose ProductCode matches uuid and returns true
        /// after the first write. The search order is the same as GetPropertyByUuid, and keys are
        /// opened writable, which needs write access.
        /// </summary>
        private bool SetPropertyByUuid(string uuid, string pprop, string pval)
        {
            RegistryKey rootKey = m_RegistryLMKey32.OpenSubKey(m_RegQuadatoRoot);
            string regpath = "";
            RegistryKey productKey;
            string versionName;
            RegistryKey propertiesKey;
            try
            {
                string[] productNames = rootKey.GetSubKeyNames();
                for (int j = 0; j < productNames.Length; ++j)
                {
                    regpath = productNames[j];
                    productKey = m_RegistryLMKey32.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + regpath);
                    string[] versionNames = productKey.GetSubKeyNames();

                    for (int k = 0; k < versionNames.Length; ++k)
                    {
                        versionName = versionNames[k];
                        propertiesKey = m_RegistryLMKey32.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + regpath + "\\" + versionName + "\\InstallInfo\\Properties", true);
                        if (propertiesKey != null)
                        {
                            if (Convert.ToString(propertiesKey.GetValue("ProductCode")).CompareTo(uuid) == 0)
                            {
                                // A missing value is never created: the search goes on to the next
                                // version and view, and false is returned when no matching key has
                                // pprop.
                                if (propertiesKey.GetValue(pprop) != null)
                                {
                                    propertiesKey.SetValue(pprop, pval);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // A failure while opening keys writable, such as a denied access, is logged and
                // the 64-bit view is still searched.
                m_LogSettings.LogFileWriteLine("[SetProperty(32)] Exception: " + exc);
            }
            rootKey = m_RegistryLMKey64.OpenSubKey(m_RegQuadatoRoot);
            try
            {
                string[] productNames = rootKey.GetSubKeyNames();
                for (int j = 0; j < productNames.Length; ++j)
                {
                    regpath = productNames[j];
                    productKey = m_RegistryLMKey64.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + regpath);
                    string[] versionNames = productKey.GetSubKeyNames();

                    for (int k = 0; k < versionNames.Length; ++k)
                    {
                        versionName = versionNames[k];
                        propertiesKey = m_RegistryLMKey64.OpenSubKey("Software\\QUADATO\\QUADATO W3\\" + regpath + "\\" + versionName + "\\InstallInfo\\Properties", true);
                        if (propertiesKey != null)
                        {
                            if (Convert.ToString(propertiesKey.GetValue("ProductCode")).CompareTo(uuid) == 0)
                            {
                                if (propertiesKey.GetValue(pprop) != null)
                                {
                                   propertiesKey.SetValue(pprop, pval);
                                   return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_LogSettings.LogFileWriteLine("[SetProperty(64)] Exception: " + exc);
            }
            return false;
        }

        /// <summary>
        /// Looks up pprop like GetPropertyByUuid but below m_RegLicenseRoot, with no version level:
        /// each product key holds InstallInfo\Properties directly. The 32-bit view comes first, and
        /// null means no match.
        /// </summary>
        private string GetUnversionedPropertyByUuid(string uuid, string pprop)
        {
            RegistryKey rootKey = m_RegistryLMKey32.OpenSubKey(m_RegLicenseRoot);
            string regpath = "";
            RegistryKey propertiesKey;
            try
            {
                string[] productNames = rootKey.GetSubKeyNames();
                for (int j = 0; j < productNames.Length; ++j)
                {
                    regpath = productNames[j];
                    // The names come from m_RegLicenseRoot but are opened under the literal
                    // prefix, so both must refer to the same parent key.
                    propertiesKey = m_RegistryLMKey32.OpenSubKey("Software\\QUADATO\\" + regpath + "\\InstallInfo\\Properties");
                    if (propertiesKey != null)
                    {
                        if (Convert.ToString(propertiesKey.GetValue("ProductCode")).CompareTo(uuid) == 0)
                        {
                            return propertiesKey.GetValue(pprop).ToString();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_LogSettings.LogFileWriteLine("[GetUnversionedProperty(32)] Exception: " + exc);
            }
            // A match without pprop throws, and that exception sends the search on to the 64-bit
            // view as well.
            rootKey = m_RegistryLMKey64.OpenSubKey(m_RegLicenseRoot);
            try
            {
                string[] productNames = rootKey.GetSubKeyNames();
                for (int j = 0; j < productNames.Length; ++j)
                {
                    regpath = productNames[j];
                    propertiesKey = m_RegistryLMKey64.OpenSubKey("Software\\QUADATO\\" + regpath + "\\InstallInfo\\Properties");
                    if (propertiesKey != null)
                    {
                        if (Convert.ToString(propertiesKey.GetValue("ProductCode")).CompareTo(uuid) == 0)
                        {
                            return propertiesKey.GetValue(pprop).ToString();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_LogSettings.LogFileWriteLine("[GetUnversionedProperty(64)] Exception: " + exc);
            }
            return null;
        }
       
    }
}
