/*
 * Pairs an integer id with a directory string as plain get and set properties. Nothing checks that
 * the directory exists or that ids are unique.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.IO.Packaging;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;

namespace Quadato.SetupManager
{
  public class MacroDir
  {
    private int m_Id;
    private string m_Dir;

    public int Id
    {
      get
      {
        return m_Id;
      }
      set
      {
        m_Id = value;
      }
    }

    public string Dir
    {
      get
      {
        return m_Dir;
      }
      set
      {
        m_Dir = value;
      }
    }
  }
}
