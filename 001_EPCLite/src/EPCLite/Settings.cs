/*
 * Keeps application settings as case-insensitive string pairs and hands them out as typed values.
 * Initialize loads the table named "Settings" through Utility.GetSettings, and SetValues accepts a
 * table directly. Both then copy the tcdws_ and epcws_ keys into the TcdWsSettings and
 * EpcWsSettings objects. Each GetSetting overload and GetList records the key it was asked for,
 * with the value it yielded and a type label, so GetActiveEntries can list every setting the
 * program has read. Keys are stored lower-cased, though the dictionaries ignore case anyway.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using EPCLite.DAL.TcdWs;

namespace EPCLite
{
	public class Settings
	{
        public static Settings Default = new Settings();
        public class SettingEntry
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public string ValueType { get; set; }
        }
        /// <summary>
        /// _dict holds every loaded value; _activeDict and _activeDict_v hold only keys that have
        /// been read, the latter with a type label for GetActiveEntries.
        /// </summary>
        Dictionary<string, string> _dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        Dictionary<string, string> _activeDict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        Dictionary<string, SettingEntry> _activeDict_v = new Dictionary<string, SettingEntry>(StringComparer.InvariantCultureIgnoreCase);
        TcdWsSettings _tcdWsSettings = new TcdWsSettings();

        public TcdWsSettings TcdWsSettings { get { return _tcdWsSettings; } }

        EPCLite.DAL.EpcWsSettings _epcWsSettings = new DAL.EpcWsSettings();
        public EPCLite.DAL.EpcWsSettings EpcWsSettings { get { return _epcWsSettings; } }

        void initTcdWsSettings(Dictionary<string, string> values)
        {
            if (_dict == null || _dict.Count == 0)
                return;

            // If tcdws_app_name exists, all seven other tcdws_ keys must exist too or
            // KeyNotFoundException is thrown, and tcdws_active and tcdws_use_genart_shortcuts must
            // parse as true or false.
            if (_dict.ContainsKey("tcdws_app_name"))
            {
                _tcdWsSettings.Url = _dict["tcdws_url"];
                _tcdWsSettings.LegacyUrl = _dict["tcdws_legacy_url"];
                _tcdWsSettings.Variant = _dict["tcdws_variant"];
                _tcdWsSettings.AppName = _dict["tcdws_app_name"];
                _tcdWsSettings.IsActive = bool.Parse(_dict["tcdws_active"]);
                _tcdWsSettings.thumbnail_url_path = _dict["tcdws_thumbnail_url_path"];
                _tcdWsSettings.image_url_path = _dict["tcdws_image_url_path"];
                _tcdWsSettings.use_genart_shortcuts = bool.Parse(_dict["tcdws_use_genart_shortcuts"]);
            }

            // Likewise epcws_image_url_path must exist whenever epcws_thumbnail_url_path does.
            if (_dict.ContainsKey("epcws_thumbnail_url_path"))
            {
                _epcWsSettings.thumbnail_url_path = _dict["epcws_thumbnail_url_path"];
                _epcWsSettings.image_url_path = _dict["epcws_image_url_path"];
            }
        }

		/// <summary>
		/// One entry per distinct key that has been read, ignoring case, each with the value seen
		/// on its first read.
		/// </summary>
		public List<SettingEntry> GetActiveEntries()
		{
			var items = new List<SettingEntry>();
			foreach (var key in _activeDict_v.Keys)
				items.Add(_activeDict_v[key]);
			return items;
		}

		public void Initialize()
		{
			try
			{
				var dt = EPCLite.DAL.Utility.GetSettings("Settings");
				// Column 0 of each row is the key and column 1 the value; a repeated key keeps the
				// last value.
				foreach (DataRow row in dt.Rows)
				{
					// The literal text "null" becomes an empty string here.
					if (row[1].ToString() == "null") {
						_dict[row[0].ToString().ToLowerInvariant()] = "";
					} else {
                        _dict[row[0].ToString().ToLowerInvariant()] = row[1].ToString();
                    }
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

            initTcdWsSettings(_dict);
		}

		/// <summary>
		/// Adds or overwrites entries and leaves keys absent from dt in place; unlike Initialize,
		/// it keeps the text "null" as it is.
		/// </summary>
		public void SetValues(DataTable dt)
		{
			foreach (DataRow row in dt.Rows)
			{
                _dict[row[0].ToString().ToLowerInvariant()] = row[1].ToString();
			}

            initTcdWsSettings(_dict);
		}

		/// <summary>
		/// Does not refresh TcdWsSettings or EpcWsSettings, and does not change the value already
		/// recorded for a key in the active list.
		/// </summary>
		public void SetValue(string key, string value)
		{
            _dict[key.ToLowerInvariant()] = value;
		}

		public string GetSetting(string key)
		{
			try
			{
				// For a missing key, CheckActiveDict throws KeyNotFoundException, which becomes an
				// Exception naming the key, and the key is not recorded.
				CheckActiveDict(key);
				return _dict[key.ToLowerInvariant()];
			}
			catch(KeyNotFoundException)
			{
				throw new Exception(string.Format("The specified key [{0}] does not exist in application settings", key));
			}
		}

		public string GetSetting(string key, string defaultValue)
		{
			CheckActiveDict(key, defaultValue);
            // A missing key returns defaultValue without storing it, so SettingExists stays false;
            // the default is still recorded in the active list.
            if (!_dict.ContainsKey(key.ToLowerInvariant())) {
                return defaultValue;
            }

            try
			{
				return _dict[key.ToLowerInvariant()];
			}
			catch(KeyNotFoundException)
			{
                _dict[key.ToLowerInvariant()] = defaultValue;
                return defaultValue;
			}
		}

		private void CheckActiveDict(string key)
		{
			if (!_activeDict.ContainsKey(key))
			{
				_activeDict[key] = _dict[key];
				_activeDict_v[key] = new SettingEntry { Name = key, Value = _dict[key], ValueType = "String" };
			}
		}

		private void CheckActiveDict(string key, string defaultValue)
		{
			if (!_activeDict.ContainsKey(key))
			{
                if (!_dict.ContainsKey(key)) {
                    _activeDict[key] = defaultValue;
                } else {
                    _activeDict[key] = _dict[key];
                }
				_activeDict_v[key] = new SettingEntry { Name = key, Value = _activeDict[key], ValueType = "String" };
			}
		}

        private void CheckActiveDict(string key, string defaultValue, string valueType)
        {
			if (!_activeDict.ContainsKey(key))
			{
                if (!_dict.ContainsKey(key)) {
                    _activeDict[key] = defaultValue;
                } else {
                    _activeDict[key] = _dict[key];
                }
				_activeDict_v[key] = new SettingEntry { Name = key, Value = _activeDict[key], ValueType = valueType };
			}
		}

        public bool GetSetting(string key, bool defaultValue)
        {
            CheckActiveDict(key, defaultValue.ToString(), "Bool");
            if (!_dict.ContainsKey(key.ToLowerInvariant()))
            {
                return defaultValue;
            }
            try
            {
                // bool.Parse accepts True or False in any case with surrounding whitespace; any
                // other text throws FormatException instead of returning the default.
                return bool.Parse(_dict[key.ToLowerInvariant()]);
            }
            catch (KeyNotFoundException)
            {
                _dict[key.ToLowerInvariant()] = defaultValue.ToString();
                return defaultValue;
            }
        }

        public int GetSetting(string key, int defaultValue)
        {
            CheckActiveDict(key, defaultValue.ToString(), "Int");
            if (!_dict.ContainsKey(key.ToLowerInvariant()))
            {
                return defaultValue;
            }
            try
            {
                // Parsed with the current culture; non-numeric text throws FormatException.
                return int.Parse(_dict[key.ToLowerInvariant()]);
            }
            catch (KeyNotFoundException)
            {
                _dict[key.ToLowerInvariant()] = defaultValue.ToString();
                return defaultValue;
            }
        }

        public decimal GetSetting(string key, decimal defaultValue)
        {
            CheckActiveDict(key, defaultValue.ToString(NumberFormatInfo.InvariantInfo), "Decimal");
            // With no ContainsKey check, a missing key reaches the catch, which stores the default
            // in invariant form, for example 1.5m as "1.5", so later reads find it.
            try
            {
                return decimal.Parse(_dict[key.ToLowerInvariant()], NumberFormatInfo.InvariantInfo);
            }
            catch (KeyNotFoundException)
            {
                _dict[key.ToLowerInvariant()] = defaultValue.ToString(NumberFormatInfo.InvariantInfo);
                return defaultValue;
            }
        }

        public string[] GetList(string key)
        {
            CheckActiveDict(key, "", "StringListPipeSeparated");
            key = key.ToLowerInvariant();
            if (!_dict.ContainsKey(key))
            {
                return new string[] { };
            }
            var value = _dict[key];

            // to be extra safe we replace all possible delimiters with a pipe
            value = value.Replace(";", "|");
            value = value.Replace(",", "|");
            while (value.Contains(" |"))
                value = value.Replace(" |", "|");
            while (value.Contains("| "))
                value = value.Replace("| ", "|");

			return value.Split(new string[] { "|" }, StringSplitOptions.None);
        }

        public Color GetSetting(string key, Color defaultValue)
        {
            CheckActiveDict(key, "", "Color");
        	key = key.ToLowerInvariant();
            if (!_dict.ContainsKey(key))
            {
        		return defaultValue;
        	}
        	// FromHtml accepts forms such as #RRGGBB or a color name, and an empty stored value
        	// gives Color.Empty.
        	return ColorTranslator.FromHtml(_dict[key]);
        }

		public Size GetSetting(string key, Size defaultValue)
		{
            CheckActiveDict(key, "", "Size");
			key = key.ToLowerInvariant();
			if (!_dict.ContainsKey(key))
			{
				return defaultValue;
			}
			var converter = new SizeConverter();
			var value = _dict[key];
			// The stored text is width and height parsed invariantly, for example "800, 600".
			return (Size)converter.ConvertFromInvariantString(value);
		}

        public bool SettingExists(string key)
        {
            if (_dict.ContainsKey(key.ToLowerInvariant()))
            {
                return true;
            }
            return false;
        }

        public string[] UserVisiblePriceCols
        {
            get
            {
                // Falls back to VisiblePriceCols when UserVisiblePriceCols is missing or empty,
                // and that key must then exist or GetSetting throws; the value is split on pipes
                // only, unlike GetList.
                var value = GetSetting("UserVisiblePriceCols", "");
                if (value == "")
                {
                    value = GetSetting("VisiblePriceCols");
                }
                return value.Split(new string[] { "|" }, StringSplitOptions.None);
            }
        }

        private Font _baseFont;
        public Font BaseFont
        {
            get
            {
                // Built once from the BaseFont text through FontConverter and then cached, so
                // later changes to that setting are not picked up.
                if (_baseFont == null)
                {
                    var converter = new FontConverter();
                    var value = GetSetting("BaseFont");
                    _baseFont = (Font)converter.ConvertFromInvariantString(value); 
                }
                return _baseFont;
            }
        }
	}
}
