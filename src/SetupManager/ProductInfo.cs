/*
 * Holds one installable product's settings and install state for WPF data binding, along with a
 * collection type and two sets of numeric type codes. StatusInt stores a numeric code, and Status
 * maps it to and from localized texts that the constructor loads from application resources.
 * Setters of Checked, Enabled, StatusInt, Status, InstalledProductVersion, InstalledTargetSystem
 * and IsTrial raise PropertyChanged; the other properties change without notice. Copy overwrites
 * every field from another instance.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Quadato.SetupManager
{
    /// <summary>
    /// 存储产品信息
    /// </summary>
    public class ProductInfo : INotifyPropertyChanged
    {
        #region 实现接⼝ INotifyPropertyChanged

        /// <summary>
        /// Raises PropertyChanged with the given name when anything is subscribed. Setters call it
        /// after storing the value, so handlers read the new one.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// StatusInt values the code compares against by name.
        /// </summary>
        public enum statusFlags
        {
            /// <summary>
            /// These values equal the StatusInt codes 1 and 20, which Status maps to the
            /// ID_InstallStatus_1 and ID_InstallStatus_20 texts.
            /// </summary>
            INSTALLED = 1,
            UPTODATE = 20,
        }

        /// <summary>
        /// 初始状态信息
        /// </summary>
        public ProductInfo()
        {
            // FindResource throws if a key is missing, and the cast fails if a resource is not a
            // string. Construction therefore needs Application.Current with all eight
            // ID_InstallStatus keys loaded. These texts are what Status returns and what its
            // setter matches against.
            Status_1 = (string)Application.Current.FindResource("ID_InstallStatus_1"); 
            Status_2 = (string)Application.Current.FindResource("ID_InstallStatus_2");
            Status_4 = (string)Application.Current.FindResource("ID_InstallStatus_4");
            Status_10 = (string)Application.Current.FindResource("ID_InstallStatus_10");
            Status_11 = (string)Application.Current.FindResource("ID_InstallStatus_11");
            Status_12 = (string)Application.Current.FindResource("ID_InstallStatus_12");
            Status_20 = (string)Application.Current.FindResource("ID_InstallStatus_20");
            Status_30 = (string)Application.Current.FindResource("ID_InstallStatus_30");
        }

        /// <summary>
        /// 复制信息
        /// </summary>
        /// <param name="p"></param>
        public void Copy(ProductInfo p)
        {
            // p must not be null. Every field is overwritten, including the status texts, so
            // afterwards Status maps codes using p's texts.
            m_Checked = p.Checked;
            m_Enabled = p.Enabled;

            // Assigning the field directly skips the StatusInt setter, so no StatusInt or Status
            // notification is raised here.
            m_Status = p.StatusInt;
            m_Type = p.Type;

            m_InstalledProductVersion = p.InstalledProductVersion;
            m_InstalledTargetSystem = p.m_InstalledTargetSystem;

            m_IName = p.InternalName;
            m_Description = p.Description;
            m_Id = p.InternalId;

            m_EName = p.ExternalName;
            m_RegPath = p.RegistryPath;
            m_Company = p.Company;
            m_CompanyLogo = p.m_CompanyLogo;
            m_CompanyLogoBack = p.m_CompanyLogoBack;

            m_Subdir = p.Subdir;

            m_PName = p.ProductName;
            m_MsiName = p.PackageName;
            m_PCode = p.ProductCode;
            m_PVer = p.ProductVersion;
            m_PLogo = p.ProductLogo;

            // IsTrial is the only property Copy announces. Bindings on Checked, Enabled, Status
            // and the others are not told about the new values.
            m_IsTrial = p.IsTrial;
            OnPropertyChanged("IsTrial");

            m_RegisterUrl = p.RegisterUrl;
            m_RegisterKey = p.RegisterKey;

            m_PackageSize = p.m_PackageSize;
            m_PackageProgSize = p.PackageProgSize;
            m_PackageDataSize = p.m_PackageDataSize;

            m_Status_1 = p.Status_1;
            m_Status_2 = p.Status_2;
            m_Status_4 = p.Status_4;
            m_Status_10 = p.Status_10;
            m_Status_11 = p.Status_11;
            m_Status_12 = p.Status_12;
            m_Status_20 = p.Status_20;
            m_Status_30 = p.Status_30;

            m_TargetSystem = p.TargetSystem;
        }

        #region 数据成员
         
        private bool m_Checked = false;
        /// <summary>
        ///  是否选中,默认为false(未选中)
        /// </summary>
        public bool Checked
        {
            get
            {
                return m_Checked;
            }
            set
            {
                // Every assignment raises Checked, even when the value is unchanged; Enabled
                // behaves the same way.
                m_Checked = value;
                OnPropertyChanged("Checked"); //数据发生变化时调⽤
            }
        }

        private bool m_Enabled = false;
        /// <summary>
        ///  控件是否使能,默认为false(不使能)
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                m_Enabled = value;
                OnPropertyChanged("Enabled"); //数据发生变化时调⽤
            }
        }

        /// <summary>
        /// The numeric install state, which Status turns into text. Code 0, and any code with no
        /// text such as 3, shows as an empty string.
        /// </summary>
        private int m_Status = 0;
        /// <summary>
        ///  安装状态： 0初始化，1警告，2错误，3忽略次数，4禁止，
        ///            10需要安装，11需要升级，12需要修复，需要卸载，20已正确安装，30当前包不可用
        /// </summary>
        public int StatusInt
        {
            get
            {
                return m_Status;
            }
            set
            {
                // Both names are raised because Status is computed from this field.
                m_Status = value;
                OnPropertyChanged("StatusInt"); //数据发生变化时调⽤
                OnPropertyChanged("Status"); //数据发生变化时调⽤
            }
        }

        /// <summary>
        /// Changing Type raises no PropertyChanged, so a bound view does not refresh from it.
        /// </summary>
        private int m_Type = 0;
        public int Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }

        /// <summary>
        /// Display texts for codes 1 to 30, filled from resources in the constructor or from
        /// another instance by Copy. The Status_N setters change them without raising any
        /// notification.
        /// </summary>
        private string m_Status_1 = null;
        private string m_Status_2 = null;
        private string m_Status_4 = null;
        private string m_Status_10 = null;
        private string m_Status_11 = null;
        private string m_Status_12 = null;
        private string m_Status_20 = null;
        private string m_Status_30 = null;

        /// <summary>
        ///  状态字符串： ""禁止，"警告"，"错误"，"需要安装"，"需要升级"，"需要修复"，需要卸载，"安装成功"
        /// </summary>
        public string Status
        {
            get
            {
                // Example: StatusInt 11 returns the ID_InstallStatus_11 text, while StatusInt 5
                // falls to default and returns an empty string.
                switch (m_Status)
                {
                    case 0:
                        return "";
                    case 1:
                        return m_Status_1;
                    case 2:
                        return m_Status_2;
                    case 4:
                        return m_Status_4;
                    case 10:
                        return m_Status_10;
                    case 11:
                        return m_Status_11;
                    case 12:
                        return m_Status_12;
                    case 20:
                        return m_Status_20;
                    case 30:
                        return m_Status_30;
                    default:
                        break;
                }
                return "";

            }
            set
            {
                // Reverse lookup from text to code. value must not be null, because CompareTo is
                // called on it. Every comparison runs in turn, so if two texts are equal the later
                // code wins; identical texts for 10 and 11 give 11. A null status text never
                // matches, because CompareTo(null) returns a positive number. A text that matches
                // nothing leaves the code unchanged, but both notifications still fire.
                if (0 == value.CompareTo(""))
                {
                    m_Status = 0;
                }
                if (0 == value.CompareTo(m_Status_1))
                {
                    m_Status = 1;
                }
                if (0 == value.CompareTo(m_Status_2))
                {
                    m_Status = 2;
                }
                if (0 == value.CompareTo(m_Status_4))
                {
                    m_Status = 4;
                }
                if (0 == value.CompareTo(m_Status_10))
                {
                    m_Status = 10;
                }
                if (0 == value.CompareTo(m_Status_11))
                {
                    m_Status = 11;
                }
                if (0 == value.CompareTo(m_Status_12))
                {
                    m_Status = 12;
                }
                if (0 == value.CompareTo(m_Status_20))
                {
                    m_Status = 20;
                }
                if (0 == value.CompareTo(m_Status_30))
                {
                    m_Status = 30;
                }
                OnPropertyChanged("StatusInt"); //数据发生变化时调⽤
                OnPropertyChanged("Status"); //数据发生变化时调⽤
            }
        }

        private string m_InstalledProductVersion = null;
        /// <summary>
        /// 对应产品已经安装的产品版本号
        /// </summary>
        public string InstalledProductVersion
        {
            get
            {
                return m_InstalledProductVersion;
            }
            set
            {
                // Raises its own name on every set, as InstalledTargetSystem below does.
                m_InstalledProductVersion = value;
                OnPropertyChanged("InstalledProductVersion"); //数据发生变化时调⽤
            }
        }

        private string m_InstalledTargetSystem = null;
        /// <summary>
        /// 对应产品已经安装的操作系统
        /// </summary>
        public string InstalledTargetSystem
        {
            get
            {
                return m_InstalledTargetSystem;
            }
            set
            {
                m_InstalledTargetSystem = value;
                OnPropertyChanged("InstalledTargetSystem"); //数据发生变化时调⽤
            }
        }

        private string m_Id = null;
        /// <summary>
        /// 对应配置文件中的Id属性；作为程序内部記录安装包info.xml中Id
        /// </summary>
        public string InternalId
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

        private string m_IName = null;
        /// <summary>
        /// 对应配置文件中的Name属性；作为程序内部記录 info.xml中Name ,SetupParams.xml中“Name=”的字符串
        /// </summary>
        public string InternalName
        {
            get
            {
                return m_IName;
            }
            set
            {
                m_IName = value;
            }
        }

        private string m_Description = null;
        /// <summary>
        /// 对应配置文件中的Description属性；作为程序内部記录 UI显示
        /// </summary>
        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                m_Description = value;
            }
        }

        private string m_EName = null;
        /// <summary>
        /// 对应配置文件中的ExternalName属性；作为结果显示“产品名称”
        /// </summary>
        public string ExternalName
        {
            get
            {
                return m_EName;
            }
            set
            {
                m_EName = value;
            }
        }

        private string m_RegPath = null;
        /// <summary>
        /// 对应配置文件中的RegistryPath属性；作为结果显示“安装路径”
        /// </summary>
        public string RegistryPath
        {
            get
            {
                return m_RegPath;
            }
            set
            {
                m_RegPath = value;
            }
        }

        private string m_Company = null;
        /// <summary>
        /// 对应配置文件中的Company属性；
        /// </summary>
        public string Company
        {
            get
            {
                return m_Company;
            }
            set
            {
                m_Company = value;
            }
        }

        private string m_CompanyLogo = null;
        /// <summary>
        /// 对应配置文件中的CompanyLogo属性；作为UI显示PackageListItems中Logo的公司Logo图片
        /// </summary>
        public string CompanyLogo
        {
            get
            {
                return m_CompanyLogo;
            }
            set
            {
                m_CompanyLogo = value;
            }
        }

        private string m_CompanyLogoBack = null;
        /// <summary>
        /// 对应配置文件中的CompanyLogoBack属性；作为UI显示PackageListItems中Logo的背景公司Logo图片
        /// </summary>
        public string CompanyLogoBack
        {
            get
            {
                return m_CompanyLogoBack;
            }
            set
            {
                m_CompanyLogoBack = value;
            }
        }

        private string m_Subdir = null;
        /// <summary>
        /// 当需要程序自动指定实际安装路径时，对应为安装路径此属性；
        /// </summary>
        public string Subdir
        {
            get
            {
                return m_Subdir;
            }
            set
            {
                m_Subdir = value;
            }
        }

        private string m_PName = null;
        /// <summary>
        /// 对应配置文件中的ProductName属性；PDS只读属性，从安装包中读
        /// </summary>
        public string ProductName
        {
            get
            {
                return m_PName;
            }
            set
            {
                m_PName = value;
            }
        }

        private string m_MsiName = null;
        /// <summary>
        /// 对应配置文件中的@Package属性；
        /// </summary>
        public string PackageName
        {
            get
            {
                return m_MsiName;
            }
            set
            {
                m_MsiName = value;
            }
        }

        private string m_PCode = null;
        /// <summary>
        /// 对应配置文件中的ProductCode属性；PDS只读属性，从安装包中读
        /// </summary>
        public string ProductCode
        {
            get
            {
                return m_PCode;
            }
            set
            {
                m_PCode = value;
            }
        }

        private string m_PVer = null;
        /// <summary>
        /// 对应配置文件中的ProductVersion属性；PDS只读属性，从安装包中读
        /// </summary>
        public string ProductVersion
        {
            get
            {
                return m_PVer;
            }
            set
            {
                m_PVer = value;
            }
        }

        private string m_PLogo = null;
        /// <summary>
        /// 对应配置文件中的ProductLogo属性；PDS只读属性，从安装包中读
        /// </summary>
        public string ProductLogo
        {
            get
            {
                return m_PLogo;
            }
            set
            {
                m_PLogo = value;
            }
        }

        private bool m_IsTrial = false;
        /// <summary>
        /// 对应配置文件中的IsTrial属性；PDS只读属性，从安装包中读
        /// </summary>
        public bool IsTrial
        {
            get
            {
                return m_IsTrial;
            }
            set
            {
                m_IsTrial = value;
                // Raised on every set; Copy raises it as well after assigning the field.
                OnPropertyChanged("IsTrial"); //数据发生变化时调⽤
            }
        }

        /// <summary>
        /// Kept as text, unlike the program and data sizes below, which are doubles; Copy carries
        /// all three over.
        /// </summary>
        private string m_PackageSize = null;
        /// <summary>
        /// 对应配置文件中的PackageSize属性；PDS只读属性，从安装包中读
        /// </summary>
        public string PackageSize
        {
            get
            {
                return m_PackageSize;
            }
            set
            {
                m_PackageSize = value;
            }
        }

        private double m_PackageProgSize = 0;
        /// <summary>
        /// 程序的大小
        /// </summary>
        public double PackageProgSize
        {
            get
            {
                return m_PackageProgSize;
            }
            set
            {
                m_PackageProgSize = value;
            }
        }

        private double m_PackageDataSize = 0;
        /// <summary>
        /// 数据的大小
        /// </summary>
        public double PackageDataSize
        {
            get
            {
                return m_PackageDataSize;
            }
            set
            {
                m_PackageDataSize = value;
            }
        }

        private string m_RegisterUrl = null;
        /// <summary>
        /// 注册URL
        /// </summary>
        public string RegisterUrl
        {
            get
            {
                return m_RegisterUrl;
            }
            set
            {
                m_RegisterUrl = value;
            }
        }

        private string m_RegisterKey = null;
        /// <summary>
        /// 注册URL变量名，如“HardwareKey”
        /// </summary>
        public string RegisterKey
        {
            get
            {
                return m_RegisterKey;
            }
            set
            {
                m_RegisterKey = value;
            }
        }

        private string m_TargetSystem = null;
        /// <summary>
        /// 目标操作系统字符串
        /// </summary>
        public string TargetSystem
        {
            get
            {
                return m_TargetSystem;
            }
            set
            {
                m_TargetSystem = value;
            }
        }

        /// <summary>
        /// 状态1的显示字符串
        /// </summary>
        public string Status_1
        {
            // Setting a status text does not raise Status. A bound Status keeps its old text until
            // StatusInt or Status is set again.
            get
            {
                return m_Status_1;
            }
            set
            {
                m_Status_1 = value;
            }
        }

        /// <summary>
        /// 状态2的显示字符串
        /// </summary>
        public string Status_2
        {
            get
            {
                return m_Status_2;
            }
            set
            {
                m_Status_2 = value;
            }
        }

        /// <summary>
        /// 状态4的显示字符串
        /// </summary>
        public string Status_4
        {
            get
            {
                return m_Status_4;
            }
            set
            {
                m_Status_4 = value;
            }
        }

        /// <summary>
        /// 状态10的显示字符串
        /// </summary>
        public string Status_10
        {
            get
            {
                return m_Status_10;
            }
            set
            {
                m_Status_10 = value;
            }
        }

        /// <summary>
        /// 状态11的显示字符串
        /// </summary>
        public string Status_11
        {
            get
            {
                return m_Status_11;
            }
            set
            {
                m_Status_11 = value;
            }
        }

        /// <summary>
        /// 状态12的显示字符串
        /// </summary>
        public string Status_12
        {
            get
            {
                return m_Status_12;
            }
            set
            {
                m_Status_12 = value;
            }
        }

        /// <summary>
        /// 状态20的显示字符串
        /// </summary>
        public string Status_20
        {
            get
            {
                return m_Status_20;
            }
            set
            {
                m_Status_20 = value;
            }
        }

        /// <summary>
        /// 状态30的显示字符串
        /// </summary>
        public string Status_30
        {
            get
            {
                return m_Status_30;
            }
            set
            {
                m_Status_30 = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// An observable list of ProductInfo. Bound item controls refresh when items are added or
    /// removed, while changes inside an item are reported through that item's own PropertyChanged.
    /// </summary>
    public class ProductInfoList : ObservableCollection<ProductInfo>
    {
    }

    /// <summary>
    /// The Type attribute of a ProductSubdir component in setup.xml.
    /// </summary>
    public static class ProductTypes
    {
        /// <summary>
        /// Codes 11, 12, 13 and 20 equal the ApplicationTypes constants of the same names.
        /// </summary>
        public const int License = 1;
        public const int Platform = 10;
        public const int Application = 11;
        public const int PowerPack = 12;
        public const int Database = 13;
        public const int ProfileDB = 20;
        public const int MntService = 97;
        public const int Stealth_SamePlatformFeatures = 98;
        public const int Stealth_SamePowerPackFeatures = 99;
    }

    /// <summary>
    /// The ApplicationType value of an installed product in the registry.
    /// </summary>
    public static class ApplicationTypes
    {
        /// <summary>
        /// These are the same numbers as the matching ProductTypes constants, so a registry value
        /// equals the product type code of the same name.
        /// </summary>
        public const int Application = 11;
        public const int PowerPack = 12;
        public const int Database = 13;
        public const int ProfileDB = 20;
    }
}
