/*
 * Describes one language entry and an observable list of such entries. Only Checked and Enabled
 * raise PropertyChanged, so bound views track just those two. Id, Name and Code change silently.
 * The list's Copy replaces its contents with another list's items and Append adds them, sharing
 * the same LanguageInfo instances.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.IO.Packaging;
using System.ComponentModel;

namespace Quadato.SetupManager
{
  public class LanguageInfo : INotifyPropertyChanged
  {
    private Boolean m_Checked;
    private Boolean m_Enabled;
    private int     m_Id;
    private String  m_Name;
    private String  m_Code;

    /// <summary>
    /// With li given, this copies its checked state, id, name and code, while Enabled stays at its
    /// default false. With null, every field keeps its default.
    /// </summary>
    public LanguageInfo(LanguageInfo li = null)
    {
      if (li != null)
      {
        m_Checked = li.m_Checked;
        m_Id = li.m_Id;
        m_Name = li.m_Name;
        m_Code = li.m_Code;
      }

    }

    public Boolean Checked
    {
      get
      {
        return m_Checked;
      }
      set
      {
        m_Checked = value;
        OnPropertyChanged("Checked");
      }
    }

    public Boolean Enabled
    {
      get
      {
        return m_Enabled;
      }
      set
      {
        m_Enabled = value;
        OnPropertyChanged("Enabled");
      }
    }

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

    public String Name
    {
      get
      {
        return m_Name;
      }
      set
      {
        m_Name = value;
      }
    }

    public String Code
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


    protected virtual void OnPropertyChanged(string propertyName)
    {
      // The null check makes raising the event a no-op when nothing has subscribed.
      if (this.PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;


  }

  public class LanguageInfoList :  ObservableCollection<LanguageInfo>
  {
    public LanguageInfoList(LanguageInfo li = null)
    {
      if (li != null) this.Add(li);
    }

    /// <summary>
    /// Clear runs first, so lil ends up as the only content.
    /// </summary>
    public void Copy(LanguageInfoList lil)
    {
      this.Clear();
      Append(lil);
    }

    public void Append(LanguageInfoList lil)
    {

      if (lil.Count > 0)
      {
        foreach (var li in lil)
        {
          // Items are added by reference, so a change to an entry's Checked state shows in both
          // lists. Each Add raises CollectionChanged.
          this.Add(li);
        }
      }

    }


  }
}
