/*
 * Holds string entries by key, each as a small dictionary with a "Value" and an optional
 * "Availability". Add reports whether it replaced an existing entry, and Value returns the stored
 * string, or null for an unknown key.
 */
using System.Collections.Generic;

namespace Quadato.Installer.Data {
	public class DataList {
		public bool Overwrite {
			get {
				return m_Overwrite;
			}
			set {
				m_Overwrite = value;
			}
		}

		private Dictionary<string, Dictionary<string, string>> m_DataList = null;
		private bool m_Overwrite = true;

		public DataList() {
			m_DataList = new Dictionary<string, Dictionary<string, string>>(); 
		}

		public bool Add(string key, string value, string availability = null) {
			bool overwritten = false;
			Dictionary<string, string> dict = null;

			try {
				if (m_DataList.TryGetValue(key, out dict)) {
					string val = null;

					if (dict.TryGetValue("Value", out val)) {
						// With Overwrite false, an entry whose stored value is empty is still
						// replaced. A non-empty one stays, and the new value is dropped because
						// the second lookup below finds the old entry.
						if (m_Overwrite || (0 == val.Length)) {
							m_DataList.Remove(key);
							overwritten = true;
						}
					}
				}

				dict = null;

				if (!m_DataList.TryGetValue(key, out dict)) {
					dict = new Dictionary<string, string>();
					dict.Add("Value", value);

					if (null != availability)
						dict.Add("Availability", availability);

					m_DataList.Add(key, dict);
				}
			}
			catch {
			}

			return overwritten;
		}

		public string Value(string key) {
			string val = null;
			Dictionary<string, string> dict = null;

			try {
				if (m_DataList.TryGetValue(key, out dict)) {
					dict.TryGetValue("Value", out val);
				}
			}
			catch {
			}

			return val;
		}

	}

}
