/*
 * Holds three strings for a help package, its product code, package path and language id, as plain
 * get and set properties with no checks and no change notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.IO.Packaging;
using Microsoft.Win32;
using System.Security.Principal;

namespace Quadato.SetupManager
{
  public class HelpPackageInfo
  {
    private string m_Code;
    private string m_PathName;
    private string m_LangId;

    public string ProductCode
    {
      get
      {
        return m_Code;
      }
      set
      {
        m_Code = value;
      }
    }

    public string PackagePathName
    {
      get
      {
        return m_PathName;
      }
      set
      {
        m_PathName = value;
      }
    }

    public string LanguageId
    {
      get
      {
        return m_LangId;
      }
      set
      { m_LangId = value; }
    }
  }
}
