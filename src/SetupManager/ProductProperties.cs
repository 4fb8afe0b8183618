using System.ComponentModel;

namespace Quadato.SetupManager
{
    /// <summary>
    /// One installer property of the selected product, such as ESS_CMDSYSTEMROOT. The strings are
    /// never null, so the command-line builders can read them as they are.
    /// </summary>
    public class ProductProperty : INotifyPropertyChanged
    {
        private string m_PropertyName = "";
        private string m_CurrentValue = "";
        private string m_StandardValue = "";
        private string m_LastValue = "";
        private bool m_IsVisible = false;

        /// <summary>
        /// The installer property name; empty while the package exports no such property.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return m_PropertyName;
            }
            set
            {
                m_PropertyName = value;
            }
        }

        /// <summary>
        /// The value shown and edited on the Properties page and passed to the installer.
        /// </summary>
        public string CurrentValue
        {
            get
            {
                return m_CurrentValue;
            }
            set
            {
                m_CurrentValue = value;
                OnPropertyChanged("CurrentValue");
            }
        }

        /// <summary>
        /// The value the package's setup.xml gives, taken by the Standard button.
        /// </summary>
        public string StandardValue
        {
            get
            {
                return m_StandardValue;
            }
            set
            {
                m_StandardValue = value;
            }
        }

        /// <summary>
        /// The value of the last installed version, taken by the Last version button.
        /// </summary>
        public string LastValue
        {
            get
            {
                return m_LastValue;
            }
            set
            {
                m_LastValue = value;
            }
        }

        /// <summary>
        /// True when the package lets the user change the property.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return m_IsVisible;
            }
            set
            {
                m_IsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The installer properties of the selected product. The entries are the same objects for
    /// the whole life of an instance, so bindings to them stay valid across Clear.
    /// </summary>
    public class ProductProperties : INotifyPropertyChanged
    {
        private readonly ProductProperty m_SystemRoot = new ProductProperty();
        private readonly ProductProperty m_AddonRoot = new ProductProperty();
        private readonly ProductProperty m_DataRoot = new ProductProperty();
        private readonly ProductProperty m_DataRootWrk = new ProductProperty();
        private readonly ProductProperty m_CustomerCode = new ProductProperty();
        private readonly ProductProperty m_StationSettings = new ProductProperty();
        private readonly ProductProperty m_CompanySettings = new ProductProperty();
        private readonly ProductProperty m_UserSettings = new ProductProperty();
        private readonly ProductProperty m_Measurement = new ProductProperty();
        private readonly ProductProperty m_OnlineHelp = new ProductProperty();
        private bool m_IsLastVersionSelectable = false;

        public ProductProperty SystemRoot { get { return m_SystemRoot; } }
        public ProductProperty AddonRoot { get { return m_AddonRoot; } }
        public ProductProperty DataRoot { get { return m_DataRoot; } }
        public ProductProperty DataRootWrk { get { return m_DataRootWrk; } }
        public ProductProperty CustomerCode { get { return m_CustomerCode; } }
        public ProductProperty StationSettings { get { return m_StationSettings; } }
        public ProductProperty CompanySettings { get { return m_CompanySettings; } }
        public ProductProperty UserSettings { get { return m_UserSettings; } }
        public ProductProperty Measurement { get { return m_Measurement; } }
        public ProductProperty OnlineHelp { get { return m_OnlineHelp; } }

        /// <summary>
        /// True when a last installed version was found whose values can be taken over.
        /// </summary>
        public bool IsLastVersionSelectable
        {
            get
            {
                return m_IsLastVersionSelectable;
            }
            set
            {
                m_IsLastVersionSelectable = value;
                OnPropertyChanged("IsLastVersionSelectable");
            }
        }

        /// <summary>
        /// Empties and hides every entry, before the properties of another package are read.
        /// </summary>
        public void Clear()
        {
            foreach (ProductProperty pp in new ProductProperty[] { m_SystemRoot, m_AddonRoot, m_DataRoot, m_DataRootWrk,
                m_CustomerCode, m_StationSettings, m_CompanySettings, m_UserSettings, m_Measurement, m_OnlineHelp })
            {
                pp.PropertyName = "";
                pp.CurrentValue = "";
                pp.StandardValue = "";
                pp.LastValue = "";
                pp.IsVisible = false;
            }
            IsLastVersionSelectable = false;
        }

        /// <summary>
        /// Stores an exported property of the package in the entry named by prop: propval becomes
        /// the standard value and iswritable its visibility. The entry is chosen by name, not by
        /// proptype, because ESS_CMDDATACFGROOT comes with the system root's type. CurrentValue and
        /// LastValue are left as they are, and an unknown name is ignored.
        /// </summary>
        public void SetProperty(string prop, string defval, string propval, string externalName, int proptype, bool iswritable)
        {
            ProductProperty pp = null;

            switch (prop)
            {
                case "ESS_CMDSYSTEMROOT": pp = m_SystemRoot; break;
                case "ESS_CMDDATACFGROOT": pp = m_AddonRoot; break;
                case "ESS_CMDDATAROOT": pp = m_DataRoot; break;
                case "ESS_CMDDATAROOTWRK": pp = m_DataRootWrk; break;
                case "ESS_CMDCOMPANYCODE": pp = m_CustomerCode; break;
                case "ESS_CMDSTATIONSETTINGS": pp = m_StationSettings; break;
                case "ESS_CMDCOMPANYSETTINGS": pp = m_CompanySettings; break;
                case "ESS_CMDUSERSETTINGS": pp = m_UserSettings; break;
                case "ESS_CMDMEASUREMENT": pp = m_Measurement; break;
                case "ESS_CMDONLINEHELP": pp = m_OnlineHelp; break;
                default: return;
            }

            pp.PropertyName = prop;
            pp.StandardValue = propval;
            pp.IsVisible = iswritable;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
