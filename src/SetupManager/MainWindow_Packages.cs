/*
 * Drives the setup window's install, remove and modify runs through Windows Installer. Each run
 * counts its packages and calls StartInstallerProgress, which zeroes the bar, starts the 250 ms
 * progress timer and registers _OnExternalUI. It then walks m_ProductInfoList, logging around
 * every MsiInstallProduct or MsiConfigureProduct(Ex) call and recording the outcome in each
 * entry's StatusInt, Checked and InstalledProductVersion. The bar position is shared state,
 * m_ProgressPackageIndex times m_ProgressStepsPerPackage, and every return fills the bar and stops
 * the timer. The modify path works out which language and data-type features were added or removed
 * since the saved selection, then trims them for each product to the features that product has.
 */
namespace Quadato.SetupManager
{
  using System;
  using System.IO;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Management;
  using System.Security;
  using System.Security.Principal;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Threading;
  using System.Windows.Shapes;
  using System.Xml.XPath;
  using Quadato.SetupManager;
  using Microsoft.Win32;

  public partial class MainWindow : Window
  {
    /// <summary>
    /// Installs, reinstalls or modifies every checked product in list order, and runs the
    /// configurator for one unchecked view entry. Returns false only when the user cancels between
    /// packages. An incomplete install, a stop for lack of disk space or a failed drive check still
    /// returns true.
    /// </summary>
    private bool InstallApplicationComponents()
    {
      string sFeatures = GetFeatureStringFromList(m_DataInfoList);
      string sLanguage = GetLanguageStringFromList(m_UiLanguagesList);

      // With no data type checked, the defaults for the selected product version are used; the UI
      // language falls back the same way below.
      if (sFeatures.Length == 0)
      {
        sFeatures = GetDataTypesForVersion(m_SelectedProductInfo.ProductVersion);
      }

      if (sLanguage.Length == 0)
      {
        sLanguage = GetUILanguageForVersion(m_SelectedProductInfo.ProductVersion);
      }

      string strPathname = "";
      string strCmdLine = "";

      // cnt only sizes the bar. The loop advances m_ProgressPackageIndex once per handled package,
      // and once more for each removal that comes before a reinstall. Every return sets the bar to
      // cnt times the steps per package regardless.
      int cnt = GetInstallPackageCount();

      MSIInterop.MSIdll.InstallUIHandler UIhandler;
      // This must run before the loop, because it resets m_ProgressPackageIndex and the bar to 0,
      // so the progress arithmetic below starts fresh on each call.
      DispatcherTimer dispatcherTimer = StartInstallerProgress(cnt, out UIhandler);

      // Set only in the second case group, when a product is still absent after its install
      // attempt; it decides whether the error message box is shown at the end.
      bool installIncomplete = false;

      foreach (ProductInfo pi in m_ProductInfoList)
      {
        if (pi.Checked)
        {
          // The drive check runs before each checked product; once it fails no further product is
          // handled, and the method still ends normally and returns true.
          if (CheckCDrive() == false)
          {
            break;
          }

          // Type 1 installs a view package, reinstalling it when already marked installed. The
          // second group removes and reinstalls or modifies in place. Types 97 to 99 always
          // remove, then reinstall. Any other type is skipped without advancing progress.
          switch (pi.Type)
          {
            //*******************************************************
            case 1: // E3.x Hotline-Line
              // CompareTo(...) == 0 serves as an equality test; any other type-1 entry is passed
              // over without touching progress or the cancel poll.
              if (pi.InternalId.CompareTo("2000") == 0 ||
                  pi.InternalId.CompareTo("2001") == 0 ||
                  pi.InternalId.CompareTo("2002") == 0) // Only if E3x is selected
              {
                m_ProgressBaseStep = 6;

                string useOfAware = "NO";

                // StatusInt 1 is what this branch assigns after installing, so an entry already at
                // 1 is removed first. The new install is then told ESS_INSTWRAP=YES, while a first
                // install passes NO.
                if (pi.StatusInt == 1)
                {
                  m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;

                  useOfAware = "YES";

                  m_ProgressInfo.Reset();
                  // StatusInt is 10 only while the removal runs and drops to 0 after it, the same
                  // pattern every removal in this file follows.
                  pi.StatusInt = 10;
                  m_LogSettings.LogFileWriteLine("[Install] Removing ProductCode: " + pi.ProductCode);
                  m_LogSettings.LogFileFlush();
                  MSIInterop.MSIdll.MsiSetExternalUI(UIhandler, m_MessageFilter, IntPtr.Zero);
                  // The removal's return value is not read; the entry is reset to not installed
                  // and left checked whatever the installer did.
                  MSIInterop.MSIdll.MsiConfigureProduct(pi.ProductCode, 999, MSIInterop.MSIdll.INSTALLSTATE.ABSENT);
                  m_LogSettings.LogFileFlush();
                  m_LogSettings.LogAppendMsiLogFile();
                  m_LogSettings.LogFileWriteLine("[Install] Removing ProductCode: " + pi.ProductCode + "completed");
                  m_LogSettings.LogFileFlush();
                  pi.StatusInt = 0;
                  pi.Checked = true;
                  pi.InstalledProductVersion = "";
                  // The removal takes its own progress slot, so a reinstall moves the bar by two
                  // packages.
                  m_ProgressPackageIndex++;
                }

                m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;

                string licenseOption = "NO";

                // Both ids are tested in turn, so a selected id of 51 ends with CPM and a selected
                // id of 20 with View; any other selected id keeps NO.
                if (m_SelectedProductInfo.InternalId.CompareTo("20") == 0) licenseOption = "View"; // Server
                if (m_SelectedProductInfo.InternalId.CompareTo("51") == 0) licenseOption = "CPM"; // 2.0 Client

                // The package is looked up as setup root, Subdir and PackageName joined with
                // backslashes. A missing file is only logged and the entry keeps its state, yet
                // progress still advances.
                strPathname = m_setupRootPath + "\\" + pi.Subdir + "\\" + pi.PackageName;

                if (File.Exists(strPathname))
                {
                  strCmdLine = "";

                  // License package, add other properties
                  if (m_LicensePackageSelected)
                  {
                    // Each of the three root properties is written as NAME="value", separated by
                    // single spaces. Without a license package the command line starts with the
                    // space of the part appended next.
                    strCmdLine = strCmdLine +
                      m_SelectedProductProperties.SystemRoot.PropertyName + "=\"" + m_SelectedProductProperties.SystemRoot.CurrentValue + "\" " +
                      m_SelectedProductProperties.DataRoot.PropertyName + "=\"" + m_SelectedProductProperties.DataRoot.CurrentValue + "\" " +
                      m_SelectedProductProperties.DataRootWrk.PropertyName + "=\"" + m_SelectedProductProperties.DataRootWrk.CurrentValue + "\"";
                  }

                  // Example: a server selection with a first install appends ESS_LIC4VIEW="View"
                  // ESS_INSTWRAP="NO".
                  strCmdLine = strCmdLine + " ESS_LIC4VIEW=\"" + licenseOption + "\" ESS_INSTWRAP=\"" + useOfAware + "\"";

                  m_ProgressInfo.Reset();
                  pi.StatusInt = 11;
                  m_LogSettings.LogFileWriteLine("[Install] Installing MsiPackage: " + strPathname);
                  m_LogSettings.LogFileWriteLine("[Install] Cmd: " + strPathname + " " + strCmdLine);
                  m_LogSettings.LogFileFlush();
                  MSIInterop.MSIdll.MsiSetExternalUI(UIhandler, m_MessageFilter, IntPtr.Zero);

                  MSIInterop.MSIdll.MsiInstallProduct(strPathname, strCmdLine);
                  
                  m_LogSettings.LogFileFlush();
                  m_LogSettings.LogAppendMsiLogFile();
                  m_LogSettings.LogFileWriteLine("[Install] Installing MsiPackage: " + strPathname + " completed");
                  m_LogSettings.LogFileFlush();

                  // Whenever the file existed, the entry is marked installed with the package's
                  // version and unchecked, without asking the installer whether the install
                  // worked. Being unchecked keeps it out of a later pass.
                  pi.StatusInt = 1;
                  pi.Checked = false;
                  pi.InstalledProductVersion = pi.ProductVersion;
                }
                else
                {
                  m_LogSettings.LogFileWriteLine("[Install] File not found: Pathname=" + strPathname);
                  m_LogSettings.LogFileFlush();
                }

                m_ProgressPackageIndex++;

                // Cancel is polled only after the index step of a package. On cancel the bar is
                // filled and the timer stopped before returning false, and later entries are left
                // untouched.
                if (Exec_gridProgressButtonCancel())
                {
                  m_ProgressInfoInstall.Value = cnt * m_ProgressStepsPerPackage;
                  dispatcherTimer.Stop();
                  return (false);
                }
              }
              break;

            case 10:
            case 11: // E3.x Client-Installation
            case 12: // E3.x Server-Installation
            case 13: // E3.x Help-Installation
            case 20: // E2.x Client-Installation
              {
                if (pi.Type == ProductTypes.Application) m_ProgressBaseStep = 2; else m_ProgressBaseStep = 4;

                // An installed entry is either modified in place or removed. The installed test is
                // repeated below, so a removal that worked leads straight into a reinstall, while
                // a modify or a failed removal skips it.
                if (IsApplicationInstalled(pi.ProductCode))
                {
                  m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;

                  // Wait until QUADATO is closed
                  if (pi.Type == ProductTypes.Application)
                  {
                    // These loops spin on the UI thread until IsQuadatoRunning(0) returns 0.
                    // Neither the timer nor the window gets a chance to run while the loop spins.
                    do { } while (IsQuadatoRunning(0) != 0);
                  }

                  Version installedVersion = new Version(pi.InstalledProductVersion);
                  Version availableVersion = new Version(pi.ProductVersion);

                  if (pi.Type == ProductTypes.Application && installedVersion.Revision > availableVersion.Revision)
                  {
                    InstallHelpPackages(pi.TargetSystem, UIhandler, false); // Update existing Help-Packages
                    // Modify -> Target-Version higher
                    string languageAdd = GetLangFeaturesToAdd(m_UiLanguagesList, m_HelpLanguagesList, m_UiLanguagesModify, m_HelpLanguagesModify); // Get all UiLanguages and add HelpLanguages
                    string languageRem = GetLangFeaturesToRemove(m_UiLanguagesList, m_HelpLanguagesList, m_UiLanguagesModify, m_HelpLanguagesModify);
                    // Help languages come from what the installed version supports rather than
                    // from a list, while UI language and data types come from the current
                    // selection.
                    string featureString = GetFeatureString(sLanguage, GetHelpLanguageForVersion(pi.InstalledProductVersion), sFeatures);
                    ConfigureInstalledProduct(pi, UIhandler, featureString, languageAdd, languageRem, sLanguage);
                  }
                  else
                  {
                    // Remove Help-Packages
                    if (pi.Type == ProductTypes.Application)
                    {
                      // The old application's help products are removed before the application
                      // itself, using the registry list it recorded.
                      RemoveHelpPackages(pi, UIhandler);
                    }

                    m_ProgressInfo.Reset();
                    pi.StatusInt = 10;
                    m_LogSettings.LogFileWriteLine("[Install] Removing ProductCode: " + pi.ProductCode);
                    m_LogSettings.LogFileFlush();
                    MSIInterop.MSIdll.MsiSetExternalUI(UIhandler, m_MessageFilter, IntPtr.Zero);
                    // Unlike the other removals here, this return code is written to the log.
                    int ret = MSIInterop.MSIdll.MsiConfigureProduct(pi.ProductCode, 999, MSIInterop.MSIdll.INSTALLSTATE.ABSENT);

                    m_LogSettings.LogFileFlush();
                    m_LogSettings.LogAppendMsiLogFile();
                    m_LogSettings.LogFileWriteLine("[Install] " + Convert.ToString(ret) + "=MsiConfigureProduct()");
                    m_LogSettings.LogFileWriteLine("[Install] Removing ProductCode: " + pi.ProductCode + " completed");
                    m_LogSettings.LogFileFlush();
                    pi.StatusInt = 0;
                    pi.Checked = true;
                    pi.InstalledProductVersion = "";
                  }
                  m_ProgressPackageIndex++;
                }

                // Reached for a product that was never installed or was just removed.
                if (!IsApplicationInstalled(pi.ProductCode))
                {
                  m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;

                  // The disk-space flag is cleared here, so the test at the end of the loop body
                  // reflects only what happens from this install on.
                  m_OutOfDiskSpace = false;

                  InstallHelpPackages(pi.TargetSystem, UIhandler, false); // Install or update existing Help-Packages

                  // Properties come from the current selection for this entry, whereas a modify
                  // reads them from the registry.
                  string propertyString = GetPropertyStringFromSelectedProductProperties(pi);

                  string additionalInstallOptions = "";

                  // UX="true" is added only when the user-experience option was offered and
                  // accepted.
                  if (m_AddDialogUserExperience && m_ParticipateUserExperience)
                      additionalInstallOptions = " UX=\"true\"";

                  // Help languages here come from m_HelpPackageLanguageList, not from the
                  // installed version as in the modify path.
                  string featureString = GetFeatureString(sLanguage, GetLanguageStringFromList(m_HelpPackageLanguageList), sFeatures);

                  strPathname = m_setupRootPath + "\\" + pi.Subdir + "\\" + pi.PackageName;

                  if (File.Exists(strPathname))
                  {
                    // A transform named after m_SystemLanguageId with the .mst extension, found
                    // beside the package, is applied when present. The command line then reads
                    // TRANSFORMS="..." followed by the properties, the optional UX option and the
                    // feature string.
                    string msiTransform = m_setupRootPath + "\\" + pi.Subdir + "\\" + m_SystemLanguageId + ".mst";

                    if (File.Exists(msiTransform))
                    {
                      strCmdLine = "TRANSFORMS=\"" + msiTransform + "\" ";
                    }
                    else
                    {
                      strCmdLine = "";
                    }

                    strCmdLine = strCmdLine +
                      propertyString +
                      additionalInstallOptions +
                      " " +
                      featureString;

                    // Wait until QUADATO is closed
                    if (pi.Type == ProductTypes.Application)
                    {
                      do { } while (IsQuadatoRunning(0) != 0);
                    }

                    m_ProgressInfo.Reset();
                    pi.StatusInt = 11;
                    m_LogSettings.LogFileWriteLine("[Install] Installing MsiPackage: " + strPathname);
                    m_LogSettings.LogFileWriteLine("[Install] CmdLine: " + strPathname + " " + strCmdLine);
                    m_LogSettings.LogFileFlush();
                    MSIInterop.MSIdll.MsiSetExternalUI(UIhandler, m_MessageFilter, IntPtr.Zero);

                    // The return value is not read; the installed test after the call alone
                    // decides the entry's new state.
                    MSIInterop.MSIdll.MsiInstallProduct(strPathname, strCmdLine);
                    
                    m_LogSettings.LogFileFlush();
                    m_LogSettings.LogAppendMsiLogFile();
                    m_LogSettings.LogFileWriteLine("[Install] Installing MsiPackage: " + strPathname + " completed");
                    m_LogSettings.LogFileFlush();

                    if (pi.Type == ProductTypes.Application)
                    {
                        // Help packages are handled a second time, with true, only after an
                        // application package; other types skip this call.
                        InstallHelpPackages(pi.TargetSystem, UIhandler, true); // Install or update existing Help-Packages
                    }
                  }
                  else
                  {
                    m_LogSettings.LogFileWriteLine("[Install] File not found: Pathname=" + strPathname);
                    m_LogSettings.LogFileFlush();
                  }

                  // The state comes from the installer afterwards, so a missing package file also
                  // ends in the failure branch.
                  if (IsApplicationInstalled(pi.ProductCode))
                  {
                    pi.StatusInt = 1;
                    pi.Checked = false;
                    pi.InstalledProductVersion = pi.ProductVersion;
                  }
                  else
                  {
                    if (m_OutOfDiskSpace)
                      pi.StatusInt = 0;
                    else
                      pi.StatusInt = 0;

                    pi.Checked = true;
                    pi.InstalledProductVersion = "";
                    installIncomplete = true;
                    // This break leaves the switch, not the foreach. The index step and cancel
                    // poll below are skipped for this entry, and the loop goes on with the next
                    // product unless m_OutOfDiskSpace is set.
                    break;
                  }
                }

                // Counted once more for the install, so a remove-then-install takes two progress
                // slots.
                m_ProgressPackageIndex++;

                if (Exec_gridProgressButtonCancel())
                {
                  m_ProgressInfoInstall.Value = cnt * m_ProgressStepsPerPackage;
                  dispatcherTimer.Stop();
                  return (false);
                }
                break;
              }

            case 97:
            case 98:
            case 99:
              {
                m_ProgressBaseStep = 4;

                // Installed entries of these types are always removed first and never modified in
                // place.
                if (IsApplicationInstalled(pi.ProductCode))
                {
                  m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;

                  // Cleared before the removal here, whereas the second group clears it only
                  // before installing.
                  m_OutOfDiskSpace = false;

                  m_ProgressInfo.Reset();
                  pi.StatusInt = 10;
                  m_LogSettings.LogFileWriteLine("[Install] Removing ProductCode: " + pi.ProductCode);
                  m_LogSettings.LogFileFlush();
                  MSIInterop.MSIdll.MsiSetExternalUI(UIhandler, m_MessageFilter, IntPtr.Zero);
                  MSIInterop.MSIdll.MsiConfigureProduct(pi.ProductCode, 999, MSIInterop.MSIdll.INSTALLSTATE.ABSENT);
                  m_LogSettings.LogFileFlush();
                  m_LogSettings.LogAppendMsiLogFile();
                  m_LogSettings.LogFileWriteLine("[Install] Removing ProductCode: " + pi.ProductCode + " completed");
                  m_LogSettings.LogFileFlush();
                  pi.StatusInt = 0;
                  pi.Checked = true;
                  pi.InstalledProductVersion = "";
                  m_ProgressPackageIndex++;
                }

                if (!IsApplicationInstalled(pi.ProductCode))
                {
                  m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;

                  string propertyString = "";

                  // Only properties shown to the user are passed, and each root path gets
                  // pi.ExternalName appended as a subfolder. For example, root D:\Data with
                  // external name Lib gives NAME="D:\Data\Lib". CustomerCode is passed unchanged.
                  if (m_SelectedProductProperties.SystemRoot.IsVisible)
                  {
                    propertyString = m_SelectedProductProperties.SystemRoot.PropertyName + "=\"" + m_SelectedProductProperties.SystemRoot.CurrentValue + "\\" + pi.ExternalName + "\"";
                  }

                  if (m_SelectedProductProperties.DataRoot.IsVisible)
                  {
                    // A separating space is added only after an earlier property, so the string
                    // has no leading or doubled spaces and stays empty when nothing is visible.
                    if (propertyString.Length > 0) propertyString = propertyString + " ";
                    propertyString = propertyString + m_SelectedProductProperties.DataRoot.PropertyName + "=\"" + m_SelectedProductProperties.DataRoot.CurrentValue + "\\" + pi.ExternalName + "\"";
                  }

                  if (m_SelectedProductProperties.DataRootWrk.IsVisible)
                  {
                    if (propertyString.Length > 0) propertyString = propertyString + " ";
                    propertyString = propertyString + m_SelectedProductProperties.DataRootWrk.PropertyName + "=\"" + m_SelectedProductProperties.DataRootWrk.CurrentValue + "\\" + pi.ExternalName + "\"";
                  }

                  if (m_SelectedProductProperties.CustomerCode.IsVisible)
                  {
                    if (propertyString.Length > 0) propertyString = propertyString + " ";
                    propertyString = propertyString + m_SelectedProductProperties.CustomerCode.PropertyName + "=\"" + m_SelectedProductProperties.CustomerCode.CurrentValue + "\"";
                  }

                  strPathname = m_setupRootPath + "\\" + pi.Subdir + "\\" + pi.PackageName;

                  if (File.Exists(strPathname))
                  {
                    strCmdLine = propertyString;

                    m_ProgressInfo.Reset();
                    pi.StatusInt = 11;
                    m_LogSettings.LogFileWriteLine("[Install] Installing MsiPackage: " + strPathname);
                    m_LogSettings.LogFileWriteLine("[Install] CmdLine: " + strPathname + " " + strCmdLine);
                    m_LogSettings.LogFileFlush();
                    MSIInterop.MSIdll.MsiSetExternalUI(UIhandler, m_MessageFilter, IntPtr.Zero);
                    MSIInterop.MSIdll.MsiInstallProduct(strPathname, strCmdLine);
                    m_LogSettings.LogFileFlush();
                    m_LogSettings.LogAppendMsiLogFile();
                    m_LogSettings.LogFileWriteLine("[Install] Installing MsiPackage: " + strPathname + " completed");
                    m_LogSettings.LogFileFlush();
                  }
                  else
                  {
                    m_LogSettings.LogFileWriteLine("[Install] File not found: Pathname=" + strPathname);
                    m_LogSettings.LogFileFlush();
                  }

                  // Unlike the second group, a failure here leaves installIncomplete unset and
                  // does not skip the index step or the cancel poll.
                  if (IsApplicationInstalled(pi.ProductCode))
                  {
                    pi.StatusInt = 1;
                    pi.Checked = false;
                    pi.InstalledProductVersion = pi.ProductVersion;
                  }
                  else
                  {
                    pi.StatusInt = 0;
                    pi.Checked = true;
                    pi.InstalledProductVersion = "";
                  }
                }

                // This step runs for every entry of these types, even when the package file was
                // missing.
                m_ProgressPackageIndex++;

                if (Exec_gridProgressButtonCancel())
                {
                  m_ProgressInfoInstall.Value = cnt * m_ProgressStepsPerPackage;
                  dispatcherTimer.Stop();
                  return (false);
                }
                break;
              }

            default:
              break;
          }
        }
        else
        {
            // Unchecked entries are not installed. Only the type-1 entry with id 2000 gets its
            // configurator run, and only for a server selection.
            if (pi.Type == 1) // View
            {
                if (pi.InternalId.CompareTo("2000") == 0) // E3x CustomHelp only
                {
                    string licenseOption3 = "NO";
                    if (m_SelectedProductInfo.InternalId.CompareTo("20") == 0) licenseOption3 = "View"; // Server
                    // licenseOption3 can only be NO or View, so this test holds exactly when the
                    // selected product id is 20.
                    if (licenseOption3.CompareTo("NO") != 0)
                    {
                        // Path.Combine joins the setup root, the package subdirectory and the
                        // executable name.
                        string pathname = System.IO.Path.Combine(m_setupRootPath, pi.Subdir, "Configurator.exe");
                        try
                        {
                            if (System.IO.File.Exists(pathname))
                            {
                                string strDataroot = GetUnversionedDirectoryByUuid(pi.ProductCode, "DataRoot");
                                Process p = new System.Diagnostics.Process();
                                p.StartInfo.FileName = pathname;
                                // Example: with a DataRoot of C:\Data, the arguments read /auto
                                // /View "/licappdir:C:\Data\" with the quotes around the last
                                // argument.
                                p.StartInfo.Arguments = "/auto /" + licenseOption3 + " \"/licappdir:" + strDataroot + "\\\"";
                                p.Start();
                                // WaitForExit blocks this thread until the configurator ends; any
                                // exception from the lookup, start or wait is swallowed and the
                                // entry is left as it was.
                                p.WaitForExit();
                                p.Close();
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        // Tested after every entry, checked or not; once the flag is set the whole loop ends and
        // later entries stay unhandled.
        if (m_OutOfDiskSpace) break;
      }

      // The bar is filled and the timer stopped on this normal path too, so no further
      // ProgressEvent ticks follow.
      m_ProgressInfoInstall.Value = cnt * m_ProgressStepsPerPackage;
      dispatcherTimer.Stop();

      if (installIncomplete)
      {
        // Installation incomplete only when cancelled during external UI (usually during LicenseManager)
        // not when setup reboot required
        if (m_FinalMessageId == 0)
        {
          // The message box uses the window title as caption and is shown once after all entries,
          // however many installs failed.
          string strMsgBoxHeader = this.Title;
          string strMsgBoxText = GetStringResource("ID_ErrorInstallationIncomplete");
          MessageBox.Show(strMsgBoxText, strMsgBoxHeader, MessageBoxButton.OK);
        }
      }

      // An incomplete install still returns true; only a cancel returns false.
      return true;
    }

    /// <summary>
    /// Sets the progress bar up for cnt packages, starts the timer that moves it and routes the
    /// installer's messages to _OnExternalUI. The caller keeps UIhandler in a local until its last
    /// Msi call and stops the returned timer.
    /// </summary>
    private DispatcherTimer StartInstallerProgress(int cnt, out MSIInterop.MSIdll.InstallUIHandler UIhandler)
    {
      m_ProgressInfoInstall.Value = 0;
      // Each package owns 480 steps of the bar. With cnt 3 the maximum is 1440, and the bar sits
      // at 960 once m_ProgressPackageIndex reaches 2. With cnt 0 the maximum is 0.
      m_ProgressStepsPerPackage = 480;
      m_ProgressInfoInstall.Maximum = cnt * m_ProgressStepsPerPackage;
      m_ProgressPackageIndex = 0;
      // The base step starts at 4 for every run, and the loops change it before each package.
      m_ProgressBaseStep = 4;

      DispatcherTimer dispatcherTimer = new DispatcherTimer();

      dispatcherTimer.Tick += new EventHandler(ProgressEvent);
      // ProgressEvent runs every 250 ms on the dispatcher, so it only fires while the UI thread is
      // free.
      dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
      dispatcherTimer.Start();

      System.IntPtr displayHandle = IntPtr.Zero;

      UIhandler = new MSIInterop.MSIdll.InstallUIHandler(_OnExternalUI);
      
      // MSI logging is set up before the first installer call of the run, so every call's log can
      // be appended afterwards.
      m_LogSettings.LogSetMsiLogging();

      // The installer's own dialogs are switched off, and its progress and messages are shown
      // through the external handler registered next.
      MSIInterop.MSIdll.MsiSetInternalUI(MSIInterop.MSIdll.INSTALLUILEVEL.NONE | MSIInterop.MSIdll.INSTALLUILEVEL.SOURCERESONLY, ref displayHandle);
      MSIInterop.MSIdll.MsiSetExternalUI(UIhandler, m_MessageFilter, IntPtr.Zero);

      return dispatcherTimer;
    }

    /// <summary>
    /// Modifies an installed product in place: its registry properties and featureString make the
    /// command line, with ADDLOCAL and REMOVE of those features of the comma-separated lists that
    /// the product has.
    /// </summary>
    private void ConfigureInstalledProduct(ProductInfo pi, MSIInterop.MSIdll.InstallUIHandler UIhandler, string featureString, string featuresToAdd, string featuresToRemove, string sLanguage)
    {
      // msiFeatures lists what the installed product really has, so one shared add list and one
      // shared remove list can serve products with different feature sets.
      string msiFeatures = GetMsiFeaturesByUuid(pi.ProductCode);
      // Features are kept only when they exist in the installed package, so
      // ADDLOCAL and REMOVE never name a feature the package lacks.
      string addFeatures = GetAvailableFeatures(msiFeatures, featuresToAdd);
      string remFeatures = GetAvailableFeatures(msiFeatures, featuresToRemove);

      // The command line is built as registry properties, featureString, ADDLOCAL and REMOVE, each
      // part preceded by one space only when something came before. For example, only
      // ADDLOCAL="AVLng_fr" is passed when the other parts are empty.
      string strCmdLine = GetPropertyStringFromRegistry(pi);

      if (featureString.Length > 0)
      {
        if (strCmdLine.Length > 0) strCmdLine = strCmdLine + " ";
        strCmdLine = strCmdLine + featureString;
      }

      if (addFeatures.Length > 0)
      {
        if (strCmdLine.Length > 0) strCmdLine = strCmdLine + " ";
        strCmdLine = strCmdLine + "ADDLOCAL=\"" + addFeatures + "\"";
      }

      if (remFeatures.Length > 0)
      {
        if (strCmdLine.Length > 0) strCmdLine = strCmdLine + " ";
        strCmdLine = strCmdLine + "REMOVE=\"" + remFeatures + "\"";
      }

      // Wait until QUADATO is closed
      if (pi.Type == ProductTypes.Application)
      {
        do { } while (IsQuadatoRunning(0) != 0);
      }

      m_ProgressInfo.Reset();
      // StatusInt is 12 while the modify runs and 2 afterwards, whatever the installer returned.
      pi.StatusInt = 12;

      m_LogSettings.LogFileWriteLine("[Modify] Modifying MsiPackage: " + pi.ProductCode);
      m_LogSettings.LogFileWriteLine("[Modify] CmdLine: " + strCmdLine);
      m_LogSettings.LogFileFlush();
      MSIInterop.MSIdll.MsiSetExternalUI(UIhandler, m_MessageFilter, IntPtr.Zero);
      // INSTALLSTATE.DEFAULT with a command line reconfigures the product in place rather than
      // removing it; the return value is not read.
      MSIInterop.MSIdll.MsiConfigureProductEx(pi.ProductCode, 999, MSIInterop.MSIdll.INSTALLSTATE.DEFAULT, strCmdLine);

      // The UI language is saved on the client afterwards, so the next modify can
      // compare against it.
      if (pi.Type == ProductTypes.Application) SetPropertyByUuid(pi.ProductCode, "UILanguage", sLanguage);

      pi.StatusInt = 2;
      m_LogSettings.LogFileFlush();
      m_LogSettings.LogAppendMsiLogFile();
      m_LogSettings.LogFileWriteLine("[Modify] Modifying MsiPackage: " + pi.ProductCode + " completed");
      m_LogSettings.LogFileFlush();
    }

    /// <summary>
    /// Removing entry 0 is allowed only together with every other installed entry. It returns false
    /// when entry 0 is checked and any later installed entry whose StatusInt is not 20 is
    /// unchecked. When entry 0 is unchecked it returns true without looking further. The list must
    /// hold at least one entry, or index 0 throws.
    /// </summary>
    private bool IsRemoveApplicationComponentsAllowed()
    {
      bool retval = true;
      int i;

      if (m_ProductInfoList[0].Checked == true)
      {
        // The loop runs from the last entry down to 1 and does not stop at the first unchecked
        // one. The short-circuit means the installer is asked only about entries not at StatusInt
        // 20.
        for (i = m_ProductInfoList.Count - 1; i >= 1; i--) // #0 is setup
        {
          if (m_ProductInfoList[i].StatusInt != 20 && // CheckBox could be disabled before installing wiht isEnabled property
              IsApplicationInstalled(m_ProductInfoList[i].ProductCode) == true)
          {
            if (m_ProductInfoList[i].Checked == false)
            {
              retval = false;
            }
          }
        }
      }

      return retval;
    }

    /// <summary>
    /// Removes the help products that the installed application recorded under its registry
    /// properties key. Every failure is logged and swallowed, and the method returns true in every
    /// case.
    /// </summary>
    private bool RemoveHelpPackages(ProductInfo pi, MSIInterop.MSIdll.InstallUIHandler iuihdl)
    {
      RegistryKey lmKey;

      try
      {
        if (Environment.Is64BitOperatingSystem)
        {
          // On a 64-bit system the registry view follows the installed target: Win32 reads the
          // 32-bit view and anything else the 64-bit one. A 32-bit system uses the default key.
          if (pi.InstalledTargetSystem.CompareTo("Win32") == 0 ) lmKey = m_RegistryLMKey32; else lmKey = m_RegistryLMKey64;
        }
        else
        {
          lmKey = m_RegistryLMKeyDefault;
        }

        string shortVersion = GetShortVersion(pi.InstalledProductVersion);
        // The key is found by external name and the short form of the installed version. If it is
        // missing, OpenSubKey returns null, the next line throws, and the outer catch logs it, so
        // nothing is removed.
        RegistryKey k = lmKey.OpenSubKey(@"Software\QUADATO\QUADATO W3\" + pi.ExternalName + @"\" + shortVersion + @"\InstallInfo\Properties");
        // AvailableUILanguage holds names separated by ';', and each name is a value in the same
        // key whose data is a product code. For example, de;en reads the values de and en.
        string[] ui = k.GetValue("AvailableUILanguage").ToString().Split(';');

        List<string> langProductCodes = new List<string>();

        foreach (String a in ui)
        {
          try
          {
            // A language without its value is logged and skipped, so the remaining codes are still
            // collected.
            langProductCodes.Add(k.GetValue(a).ToString());
          }
          catch (Exception ex2)
          {
            m_LogSettings.LogFileWriteLine("[RemoveHelp] Exception adding value to list: " + ex2);
          }
        }
        k.Close();

        foreach (String m in langProductCodes)
        {
          // Only codes the installer reports as installed are removed, and the result of each
          // removal is not read.
          if (IsApplicationInstalled(m))
          {
            m_ProgressInfo.Reset();
            m_LogSettings.LogFileWriteLine("[RemoveHelp] Removing ProductCode: " + m);
            m_LogSettings.LogFileFlush();
            MSIInterop.MSIdll.MsiSetExternalUI(iuihdl, m_MessageFilter, IntPtr.Zero);
            MSIInterop.MSIdll.MsiConfigureProduct(m, 999, MSIInterop.MSIdll.INSTALLSTATE.ABSENT);
            m_LogSettings.LogFileWriteLine("[RemoveHelp] Removing ProductCode: " + m + " completed");
            m_LogSettings.LogFileFlush();
          }
        }
      }
      catch (Exception ex)
      {
        m_LogSettings.LogFileWriteLine("[RemoveHelp] Exception while removing HelpPackages: " + ex);
      }

      return (true);
    }

    /// <summary>
    /// Counts checked entries that the installer reports as installed, the same test
    /// RemoveApplicationComponents applies per entry before removing.
    /// </summary>
    private int GetRemovePackageCount()
    {
      int cnt = 0;

      foreach (ProductInfo pi in m_ProductInfoList)
      {
        if (pi.Checked)
        {
          if (IsApplicationInstalled(pi.ProductCode))
          {
            cnt++;
          }
        }
      }

      return cnt;
    }
    /// <summary>
    /// Removes checked, installed entries from the last to the first, so entry 0 goes last. Returns
    /// false only on a cancel, which is polled only in install mode 3.
    /// </summary>
    private bool RemoveApplicationComponents()
    {
      int i;
      int cntR = GetRemovePackageCount();

      MSIInterop.MSIdll.InstallUIHandler UIhandler;
      DispatcherTimer dispatcherTimer = StartInstallerProgress(cntR, out UIhandler);

      for (i = m_ProductInfoList.Count - 1; i >= 0; i--)
      {
        if (m_ProductInfoList[i].Checked == true)
        {
          if (m_ProductInfoList[i].Type == ProductTypes.Application) m_ProgressBaseStep = 2; else m_ProgressBaseStep = 4;

          if (IsApplicationInstalled(m_ProductInfoList[i].ProductCode.ToString()) == true)
          {
            m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;

            // Wait until QUADATO is closed
            if (m_ProductInfoList[i].Type == ProductTypes.Application)
            {
              do { } while (IsQuadatoRunning(0) != 0);
            }

            // Remove Help-Packages
            if (m_InstallMode == 3 && m_ProductInfoList[i].Type == ProductTypes.Application)
            {
              // In mode 3, the application's help products are removed before the application
              // itself.
              RemoveHelpPackages(m_ProductInfoList[i], UIhandler);
            }

            // Remove library
            if (m_InstallMode == 5 && m_ProductInfoList[i].InternalId.CompareTo("3") == 0)
            {
              // In mode 5, the same registry lookup removes the products listed for the entry
              // whose id is 3.
              RemoveHelpPackages(m_ProductInfoList[i], UIhandler);
            }

            m_ProgressInfo.Reset();
            m_ProductInfoList[i].StatusInt = 10;
            m_LogSettings.LogFileWriteLine("[Remove] Removing ProductCode: " + m_ProductInfoList[i].ProductCode.ToString());
            m_LogSettings.LogFileFlush();
            MSIInterop.MSIdll.MsiSetExternalUI(UIhandler, m_MessageFilter, IntPtr.Zero);
            MSIInterop.MSIdll.MsiConfigureProduct(m_ProductInfoList[i].ProductCode.ToString(), 999, MSIInterop.MSIdll.INSTALLSTATE.ABSENT);
            m_LogSettings.LogFileFlush();
            m_LogSettings.LogAppendMsiLogFile();
            m_LogSettings.LogFileWriteLine("[Remove] Removing ProductCode: " + m_ProductInfoList[i].ProductCode.ToString() + " completed");
            m_LogSettings.LogFileFlush();
            // After the call the entry is set to StatusInt 4 and unchecked regardless of the
            // installer's result, so it is not removed again in a later pass.
            m_ProductInfoList[i].StatusInt = 4;
            m_ProductInfoList[i].Checked = false;
            m_ProgressPackageIndex++;

            if (m_InstallMode == 3)
            {
              // Cancel is polled only in mode 3; in other modes a started run always goes to the
              // last entry.
              if (Exec_gridProgressButtonCancel())
              {
                m_ProgressInfoInstall.Value = cntR * m_ProgressStepsPerPackage;
                dispatcherTimer.Stop();
                return (false);
              }
            }
          }
        }
      }

      // The bar is filled and the timer stopped before the normal return.
      m_ProgressInfoInstall.Value = cntR * m_ProgressStepsPerPackage;
      dispatcherTimer.Stop();

      return true;
    }
    /// <summary>
    /// Uses the same type test as the loop in ModifyApplicationComponents, so each counted entry
    /// advances the bar once and the bar ends exactly full.
    /// </summary>
    private int GetModifyPackageCount()
    {
      int cnt = 0;

      foreach (ProductInfo pi in m_ProductInfoList)
      {
        if (pi.Checked)
        {
          if (pi.Type == ProductTypes.Application || pi.Type == 12 || pi.Type == 13)
          {
            cnt++;
          }
        }
      }

      return cnt;
    }

    /// <summary>
    /// Modifies every checked client, server and help package (types 11, 12 and 13) in place, with
    /// the languages and data types now checked. Language and Data_ features checked since the
    /// start are added and those unchecked are removed. Returns false only when the user cancels
    /// between packages.
    /// </summary>
    private bool ModifyApplicationComponents()
    {
      string sFeatures = GetFeatureStringFromList(m_DataInfoList);
      string sLanguage = GetLanguageStringFromList(m_UiLanguagesList);
      // Help languages are those checked now in m_HelpLanguagesList, and this one string is passed
      // unchanged to every product.
      string featureString = GetFeatureString(sLanguage, GetLanguageStringFromList(m_HelpLanguagesList), sFeatures);
      // Computed once against the ids saved before the change, the Modify strings, and shared by
      // all products. ConfigureInstalledProduct later keeps only the features each product has.
      string featuresToAdd = GetLangFeaturesToAdd(m_UiLanguagesList, m_HelpLanguagesList, m_UiLanguagesModify, m_HelpLanguagesModify);
      string featuresToRemove = GetLangFeaturesToRemove(m_UiLanguagesList, m_HelpLanguagesList, m_UiLanguagesModify, m_HelpLanguagesModify);

      // Empty entries left by an empty list before a comma are dropped by GetAvailableFeatures.
      foreach (DataInfo di in m_DataInfoList)
      {
        // A null m_DataInfoModify counts as empty, so every checked data type is then added and
        // none removed. For example, a data type X checked now but absent from the list appends
        // ,Data_X to the add list.
        bool installed = FindInList(m_DataInfoModify ?? "", di.Feature);
        if (di.Checked && !installed) featuresToAdd = featuresToAdd + ",Data_" + di.Feature;
        if (!di.Checked && installed) featuresToRemove = featuresToRemove + ",Data_" + di.Feature;
      }

      int cnt = GetModifyPackageCount();

      // The delegate is held in a local for the whole method, as in InstallApplicationComponents.
      MSIInterop.MSIdll.InstallUIHandler UIhandler;
      DispatcherTimer dispatcherTimer = StartInstallerProgress(cnt, out UIhandler);

      foreach (ProductInfo pi in m_ProductInfoList)
      {
        if (pi.Checked && (pi.Type == ProductTypes.Application || pi.Type == 12 || pi.Type == 13))
        {
          if (pi.Type == ProductTypes.Application) m_ProgressBaseStep = 2; else m_ProgressBaseStep = 4;
          m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;

          // The cancel poll follows each product, so a cancelled run leaves later products
          // unchanged but does not undo the ones already modified.
          ConfigureInstalledProduct(pi, UIhandler, featureString, featuresToAdd, featuresToRemove, sLanguage);

          m_ProgressPackageIndex++;

          if (Exec_gridProgressButtonCancel())
          {
            m_ProgressInfoInstall.Value = cnt * m_ProgressStepsPerPackage;
            dispatcherTimer.Stop();
            return (false);
          }
        }
      }

      m_ProgressInfoInstall.Value = cnt * m_ProgressStepsPerPackage;
      dispatcherTimer.Stop();

      return true;
    }

    /// <summary>
    /// Returns every feature of the installed product, semicolon-joined.
    /// </summary>
    private string GetMsiFeaturesByUuid(string productCode)
    {
      string features = "";
      System.Text.StringBuilder buffer = new System.Text.StringBuilder(256);
      System.Text.StringBuilder parentbuffer = new System.Text.StringBuilder(256);

      // Features are walked by index until the call returns non-zero, as in GetDataTypesByUuid.
      for (int index = 0; MSIInterop.MSIdll.MsiEnumFeatures(productCode, index, buffer, parentbuffer) == 0; index++)
      {
        // Example: features Main and AVLng_de give Main;AVLng_de. An unknown product makes the
        // first call fail, and the result is empty.
        if (features.Length > 0) features += ";";
        features += buffer.ToString();
      }
      return features;
    }

    /// <summary>
    /// Returns, comma-separated, the features of the languages checked now but not in the list of
    /// ids taken before the change: AVLng_{Code} for UI languages, AVHelp_{Code} for help languages.
    /// </summary>
    private string GetLangFeaturesToAdd(LanguageInfoList ui, LanguageInfoList help, string uiModify, string helpModify)
    {
      // UI features come first and help features are appended to them. For example, UI language de
      // and help language en, both newly checked, give AVLng_de,AVHelp_en.
      string features = GetLangFeatures(ui, uiModify, "AVLng_", true, "");
      return GetLangFeatures(help, helpModify, "AVHelp_", true, features);
    }

    /// <summary>
    /// The same as GetLangFeaturesToAdd for the languages unchecked now but in the list of ids taken
    /// before the change.
    /// </summary>
    private string GetLangFeaturesToRemove(LanguageInfoList ui, LanguageInfoList help, string uiModify, string helpModify)
    {
      string features = GetLangFeatures(ui, uiModify, "AVLng_", false, "");
      return GetLangFeatures(help, helpModify, "AVHelp_", false, features);
    }

    /// <summary>
    /// Appends to features the prefixed code of each language whose check state is the given one
    /// while its id is not (checked) or is (unchecked) in the list modify. A null list is empty.
    /// </summary>
    private string GetLangFeatures(LanguageInfoList lil, string modify, string prefix, bool check, string features)
    {
      foreach (LanguageInfo li in lil)
      {
        // Comparing with != check flips the test with the mode. With check true, a checked
        // language must be absent from modify; with check false, an unchecked one must be present.
        // Languages are matched by Id but named by Code, so an unchecked language with code fr
        // whose Id is in modify adds AVLng_fr.
        if (li.Checked == check && FindInList(modify ?? "", li.Id.ToString()) != check)
        {
          if (features.Length > 0) features += ",";
          features += prefix + li.Code;
        }
      }
      return features;
    }

    /// <summary>
    /// Returns, comma-separated and in their order, the entries of the comma-separated features
    /// that the semicolon-joined msiFeatures of a package hold.
    /// </summary>
    private string GetAvailableFeatures(string msiFeatures, string features)
    {
      string available = "";
      // Empty entries are dropped by the split, so a leading comma or an empty features string is
      // harmless. For example, ,Data_A,AVLng_fr against Data_A;Main gives Data_A.
      foreach (string feature in features.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
      {
        if (FindInList(msiFeatures, feature))
        {
          if (available.Length > 0) available += ",";
          available += feature;
        }
      }
      return available;
    }
  }
}
