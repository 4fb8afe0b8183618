using System.Collections.Generic;
using System.Xml.Linq;

namespace Quadato.SetupXml {
	/// <summary>
	/// The data features a package's setup.xml offers, read from Settings/DataInfo/Info: the
	/// Feature attribute is the key, the element text the display name and the MaxPath attribute
	/// the longest path the feature's data creates below its folder. Call Initialize first.
	/// </summary>
	public class SetupXmlSettings {
		private XDocument m_Document = null;
		private List<KeyValuePair<string, string>> m_DataInfo = new List<KeyValuePair<string, string>>();
		private Dictionary<string, string> m_MaxPath = new Dictionary<string, string>();

		public SetupXmlSettings(XDocument document) {
			m_Document = document;
		}

		/// <summary>
		/// Feature and display name of each data feature, in document order. The name is empty
		/// when the element has no text.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> SettingsDataInfo {
			get {
				return m_DataInfo;
			}
		}

		/// <summary>
		/// An Info element without a Feature attribute throws, as PackageXmlData does for the same
		/// section.
		/// </summary>
		public void Initialize() {
			m_DataInfo.Clear();
			m_MaxPath.Clear();

			foreach (XElement info in m_Document.Descendants("Settings").Elements("DataInfo").Elements("Info")) {
				string feature = info.Attribute("Feature").Value;

				m_DataInfo.Add(new KeyValuePair<string, string>(feature, info.Value));

				XAttribute maxpath = info.Attribute("MaxPath");
				if (null != maxpath)
					m_MaxPath[feature] = maxpath.Value;
			}
		}

		/// <summary>
		/// Returns "" for a feature without a MaxPath attribute or an unknown feature.
		/// </summary>
		public string GetMaxPath(string feature) {
			string maxpath = null;

			if (!m_MaxPath.TryGetValue(feature, out maxpath))
				maxpath = "";

			return maxpath;
		}
	}
}
