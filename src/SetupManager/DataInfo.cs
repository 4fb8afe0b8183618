/*
 * Bindable row and list types for features. DataInfo raises PropertyChanged only for Checked and
 * Enabled, so changes to Feature, Name or MaxPath send no notification to bindings.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Quadato.SetupManager {
	public class DataInfo : INotifyPropertyChanged {
		private bool m_Checked;
		private bool m_Enabled;
		private string m_Feature;
		private string m_Name;
		private string m_MaxPath;

		public bool Checked {
			get {
				return m_Checked;
			}
			set {
				m_Checked = value;
				OnPropertyChanged("Checked");
			}
		}
		public bool Enabled {
			get {
				return m_Enabled;
			}
			set {
				m_Enabled = value;
				OnPropertyChanged("Enabled");
			}
		}
		public string Feature {
			get {
				return m_Feature;
			}
			set {
				m_Feature = value;
			}
		}
		public string Name {
			get {
				return m_Name;
			}
			set {
				m_Name = value;
			}
		}
		public string MaxPath {
			get {
				return m_MaxPath;
			}
			set {
				m_MaxPath = value;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public class DataInfoList : ObservableCollection<DataInfo>
	{
		/// <summary>
		/// Clears this list and adds the same DataInfo objects from dil, so both lists share items,
		/// and each Clear and Add raises a collection change. Passing this list itself leaves it
		/// empty, because it is cleared before the loop.
		/// </summary>
		public void Copy(DataInfoList dil) {
			this.Clear();

			if (0 < dil.Count) {
				foreach (DataInfo data in dil) {
					this.Add(data);
				}
			}
		}
	}
}
