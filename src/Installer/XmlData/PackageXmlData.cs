/*
 * Reads an installer settings XML file once, from the constructor, into a key/value store and
 * keeps a text log of each step. Feature entries, UI language ids, product info and exported
 * properties are read in that order, and later entries with the same key replace earlier ones.
 * Exported properties are resolved by a numeric type code, many into paths built from an
 * environment variable plus the "Company" value, so whichever entry sets Company has to come
 * before them. Callers read results through GetData, GetRegExpMatches and Logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using Quadato.Installer.Data;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Quadato.Installer.XmlData {
	class PackageXmlData {
		public List<string> Logging {
			get {
				return m_Logging;
				}
		}
		private List<string> m_Logging = new List<string>();
		private string m_FilePath = null;
		private string m_FileName = null;
		/// <summary>
		/// Set only when a filter is given; each Feature attribute with at least one match is added
		/// to m_RegExpMatches.
		/// </summary>
		private Regex m_RegExp = null;
		private List<string> m_RegExpMatches = new List<string>();
		private DataList m_DataDictionary = new DataList();

		public PackageXmlData(string pathname, string filename, string filter = null) {
			m_FileName = filename;
			m_FilePath = pathname;

			if (null != filter)
				m_RegExp = new Regex(filter);

			Initialize();
		}

		public string GetData(string key) {
			return m_DataDictionary.Value(key);
		}

		public List<string> GetRegExpMatches() {
			return m_RegExpMatches;
		}

		/// <summary>
		/// Numeric values of the Type attribute on exported properties; the switch in Initialize
		/// picks how each property's text becomes its stored value.
		/// </summary>
		public enum PropertyType : int {
			Unknown = 0,
			SystemRoot = 100,
			DataRoot = 200,
			DataRootWrk = 300,
			CompanySettings = 301,
			StationSettings = 302,
			UserSettings = 303,
			CompanyCode = 500,
			Measurement = 600,
			OnlineHelp = 700,
		}

		/// <summary>
		/// The log line tells a replaced key from a new one by DataList.Add's return value.
		/// </summary>
		private void AddDataToDictionary(string key, string val) {
			if (m_DataDictionary.Add(key, val)) {
				m_Logging.Add("Changing value of key " + key + " to " + val);
			}
			else {
				m_Logging.Add("Adding key " + key + " value " + val);
			}
		}

		/// <summary>
		/// Returns the first attribute whose name compares equal to attr, or an empty string, never
		/// null, when there is none.
		/// </summary>
		private string GetAttributeValue(XmlNode item, string attr) {
			string AttrVal = string.Empty;
			XmlAttributeCollection xac = item.Attributes;

			foreach (XmlAttribute xa in xac) {
				if (0 == xa.Name.CompareTo(attr)) {
					AttrVal = xa.Value;
					break;
				}
			}

			return AttrVal;
		}

		/// <summary>
		/// Each section has its own try block, so an error is logged and the following sections
		/// still run. A failing doc.Load is outside them and reaches the constructor's caller.
		/// </summary>
		private void Initialize() {
			m_Logging.Add("Start collecting data");
			m_DataDictionary.Overwrite = true;
			string xmlfilepath = Path.Combine(m_FilePath, m_FileName);

			if (File.Exists(xmlfilepath)) {
				m_Logging.Add("Get data from file " + xmlfilepath);
				XmlDocument doc = new XmlDocument();
				doc.Load(xmlfilepath);
				XmlNodeList xmlnodelst;

				// get data features

				try {
					xmlnodelst = doc.SelectNodes("//Settings/DataInfo/Info");
					string val = "";					

					foreach (var item in xmlnodelst) {
						XmlNode xmlfeature = (XmlNode)item;

						// The separator goes before every item but the first, so features A and B
						// give "A;B".
						if (val.Length > 0)
							val += ";";

						if (null != m_RegExp) {
							MatchCollection matches = m_RegExp.Matches(xmlfeature.Attributes["Feature"].Value);

							if (0 < matches.Count) {
								m_RegExpMatches.Add(xmlfeature.Attributes["Feature"].Value);
							}
						}

						val += xmlfeature.Attributes["Feature"].Value;
						// Each feature is also stored under its own name, with the element text as
						// value.
						AddDataToDictionary(xmlfeature.Attributes["Feature"].Value, xmlfeature.InnerText);
					}

					if (0 < val.Length)
						AddDataToDictionary("DataFeatures", val);
				}
				catch (Exception e) {
					m_Logging.Add("Getting data features exception: " + e);
				}

				// get language ids

				try {
					xmlnodelst = doc.SelectNodes("//Settings/UiLanguageInfo/Info");
					string val = "";

					foreach (var item in xmlnodelst) {
						XmlNode xmlfeature = (XmlNode)item;

						if (val.Length > 0)
							val += ";";

						// A missing Id contributes an empty string, so ids 1, none, 3 give "1;;3".
						val += GetAttributeValue(xmlfeature, "Id");
					}

					if (0 < val.Length)
						AddDataToDictionary("LanguageUids", val);
				}
				catch (Exception e) {
					m_Logging.Add("Getting language ids exception: " + e);
				}				
				
				// get product information

				try {
					xmlnodelst = doc.SelectNodes("//Settings/ProductInfo/Info");

					foreach (var item in xmlnodelst) {
						XmlNode xmlfeature = (XmlNode)item;
						string key = GetAttributeValue(xmlfeature, "Name");
						string val = xmlfeature.InnerText;

						AddDataToDictionary(key, val);
					}
				}
				catch (Exception e) {
					m_Logging.Add("Getting product information exception: " + e);
				}

				// get exported properties

				try {
					xmlnodelst = doc.SelectNodes("//Settings/ExportedProperties/Property");

					foreach (var item in xmlnodelst) {
						XmlNode xmlfeature = (XmlNode)item;
						string key = GetAttributeValue(xmlfeature, "Name");
						// An empty or non-numeric Type throws here, and the catch below then skips
						// all remaining properties.
						int type = System.Convert.ToInt32(GetAttributeValue(xmlfeature, "Type"));
						string val = xmlfeature.InnerText;

						switch (type) {
							case (int)PropertyType.Unknown:
								AddDataToDictionary(key, val);
								break;

							case (int)PropertyType.SystemRoot:
								// SystemRoot text may name a 64-bit/32-bit pair of variables,
								// resolved by GetDataFromEnvlist.
								val = GetDataFromEnvlist(val);
								val = Path.Combine(val, GetData("Company"));
								AddDataToDictionary(key, val);
								break;

							case (int)PropertyType.DataRoot:
								val = GetDataFromEnv(val);
								// For example, a variable holding D:\Root and Company "X" give
								// D:\Root\X\O_Data.
								val = Path.Combine(val, GetData("Company"), "O_Data");
								AddDataToDictionary(key, val);
								break;
							case (int)PropertyType.DataRootWrk:
								val = GetDataFromEnv(val);
								val = Path.Combine(val, GetData("Company"), "Data");
								AddDataToDictionary(key, val);
								break;

							// All three settings types resolve to the same Settings folder under
							// the company path.
							case (int)PropertyType.CompanySettings:
							case (int)PropertyType.StationSettings:
							case (int)PropertyType.UserSettings:
								val = GetDataFromEnv(val);
								val = Path.Combine(val, GetData("Company"), "Settings");
								AddDataToDictionary(key, val);
								break;

							case (int)PropertyType.CompanyCode:
								// Here the text is a registry key path, DefaultKey names the value
								// to read and DefaultValue is the fallback.
								val = GetCompany(val, GetAttributeValue(xmlfeature, "DefaultKey"), GetAttributeValue(xmlfeature, "DefaultValue"));
								AddDataToDictionary(key, val);
								break;

							case (int)PropertyType.Measurement:
								val = GetMeasurement(val);
								AddDataToDictionary(key, val);
								break;

							case (int)PropertyType.OnlineHelp:
								val = GetOnlineHelp(val);
								AddDataToDictionary(key, val);
								break;

							// Unlisted type codes are only logged, and nothing is stored for that
							// key.
							default:
								m_Logging.Add("Property type " + GetAttributeValue(xmlfeature, "Type") + " not defined");
								break;
						}
					}
				}
				catch (Exception e) {
					m_Logging.Add("Getting exported properties exception: " + e);
				}
			}
			else {
				m_Logging.Add("File " + xmlfilepath + " not found");
			}

			m_Logging.Add("End collecting data");
		}

		/// <summary>
		/// Text with a semicolon is a pair: the first name is read in a 64-bit process and the
		/// second in a 32-bit one, so "A;B" reads B in a 32-bit process. A single name is read
		/// directly. An unset or empty result falls back to "c:".
		/// </summary>
		private string GetDataFromEnvlist(string env) {
			string[] envlist = null;
			string path = null;

			if (env.Contains<char>(';')) {
				envlist = env.Split(';');

				try {
					if (Environment.Is64BitProcess)
						path = Environment.GetEnvironmentVariable(envlist[0]);
					else
						path = Environment.GetEnvironmentVariable(envlist[1]);
				}
				catch {
				}
			}
			else {
				path = Environment.GetEnvironmentVariable(env);
			}

			if ((null == path) || (0 == path.Length)) {
				path = "c:";
			}

			return path;
		}

		/// <summary>
		/// An unset or empty variable gives "c:", as in GetDataFromEnvlist.
		/// </summary>
		private string GetDataFromEnv(string env) {
			string path = "c:";

			try {
				path = Environment.GetEnvironmentVariable(env);
			}
			catch{
			}

			if ((null == path) || (0 == path.Length)) {
				path = "c:";
			}

			return path;
		}

		/// <summary>
		/// Registry.GetValue gives null when the key does not exist, and ToString on that throws
		/// into the catch. Company then falls back to defval, and to "Company name" if that is
		/// empty.
		/// </summary>
		private string GetCompany(string regpath, string regkey, string defval) {
			string company = null;

			try {
				company = Registry.GetValue(regpath, regkey, defval).ToString();
			}
			catch {			
			}

			if (null == company)
				company = defval;

			if (null == company)
				company = "Company name";

			if (0 == company.Length)
				company = "Company name";

			return company;
		}

		/// <summary>
		/// Text holds semicolon-separated choices. The first is the default, and the second is used
		/// only when the UI culture LCID is 1033. For example, ";a;b;" trims to "a;b" and gives "b"
		/// under 1033, otherwise "a".
		/// </summary>
		private string GetMeasurement(string values) {
			string val = null;
			string trimstring = values.Trim(';');
			string[] valarry = trimstring.Split(';');

			if (0 < valarry.Count<string>())
				val = valarry[0];

			string lcid = CultureInfo.CurrentUICulture.LCID.ToString();

			//	'1033' -> 'en-US'
		
			if (0 == lcid.CompareTo("1033")) {
				if (1 < valarry.Count<string>())
					val = valarry[1];
			}

			return val;
		}

		/// <summary>
		/// A null or empty value becomes "0".
		/// </summary>
		private string GetOnlineHelp(string value) {
			string val = value;
			if (null == val)
				val = "0";

			if (0 == val.Length)
				val = "0";

			return val;
		}
	}
}
