using LEGO.Base.Assets;
using LEGO.Extensions;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.Base
{
    /// <summary>
    /// Manages language culture data for the application
    /// </summary>
    public class LocalizationManager
    {
        private static readonly string DefaultCutlure = "en-us";

        //String keys
        private Dictionary<string, string> _fontOverrides;

        //Culture file handling
        private Preferences _localizationPrefs;
        private Dictionary<string, TextAsset> _culturesToFiles;

        private string _culture;

        public LocalizationManager(string tag)
        {
            _culturesToFiles = new Dictionary<string, TextAsset>();
            _fontOverrides = new Dictionary<string, string>();
            AddFontOverrides();
            LoadCultures(tag);
        }

        /// <summary>
        /// If need be override the active font asset used for a particular culture
        /// </summary>
        private void AddFontOverrides()
        {
        }

        /// <summary>
        /// Look for culture files matching the tag, cultures can share data.
        /// </summary>
        /// <param name="tag"></param>
        private void LoadCultures(string tag)
        {
            var textAssets = AssetCache.GetResourceEntities<TextAsset>();
            tag = tag.ToLowerInvariant();
            foreach (var textAsset in textAssets)
            {
                // Asset names are matched against the lowercased tag, so a file like
                // "app_en-us_en-gb" serves both cultures.
                if (textAsset.name.StartsWith(tag + "_"))
                {
                    var allSupportedCultures = textAsset.name.Substring(tag.Length + 1, textAsset.name.Length - (tag.Length + 1));
                    string[] cultures = allSupportedCultures.Split('_');
                    foreach (var culture in cultures)
                    {
                        // Dictionary.Add throws if two files list the same culture, so each
                        // culture must appear in only one file.
                        _culturesToFiles.Add(culture, textAsset);
                    }
                }
            }
        }

        /// <summary>
        /// Load the localized .xml file containig game text
        /// </summary>
        /// <param name="culture"></param>
        public void LoadLocalization(string culture)
        {
            // Lowercased to match keys taken from lowercase asset names.
            _culture = culture.ToLowerInvariant();
            _localizationPrefs = new Preferences(GetLocalizationAsset(_culture));
        }

        /// <summary>
        /// Check if any designer calls have been made to override the current font for a culture
        /// </summary>
        /// <param name="font"></param>
        /// <returns></returns>
        public bool GetOverrideFontForCulture(out Font font)
        {
            font = null;
            // Requires LoadLocalization to have run first; a null culture makes ContainsKey throw.
            if (_fontOverrides.ContainsKey(_culture))
            {
                font = AssetCache.GetResourceEntity<Font>(_fontOverrides[_culture]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Retreive the localized xml file from the asset bundle.
        /// </summary>
        /// <param name="culture"></param>
        /// <returns></returns>
        private string GetLocalizationAsset(string culture)
        {
            TextAsset localizationFile = null;
            var splitCulture = culture.Split('-');
            if (_culturesToFiles.ContainsKey(culture))
            {
                localizationFile = _culturesToFiles[culture];
            }
            else
            {
                foreach (var cult2File in _culturesToFiles)
                {
                    // Falls back to the first file sharing the language part, e.g. "en-ca" can
                    // load "en-us" data; which one wins depends on dictionary order.
                    if (cult2File.Key.Split('-')[0].Equals(splitCulture[0]))
                    {
                        localizationFile = cult2File.Value;
                        break;
                    }
                }
            }

            if (localizationFile == null)
            {
                LEGOLogger.LogWarning("Couldn't find localization file for culture {0}", culture);
                // Throws if no file lists the default culture, so one must always be bundled.
                localizationFile = _culturesToFiles[DefaultCutlure];
            }
            return localizationFile.text;
        }

        /// <summary>
        /// Call to retrieve localized text
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetLocalizedString(string path)
        {
            string res = _localizationPrefs.GetPrefAsString(path);
            if (string.IsNullOrEmpty(res))
            {
                LEGOLogger.LogWarning("Couldn't load localized text at path '{0}' for culture '{1}'", path, _culture);
                // Each miss reparses the default culture's XML, so repeated misses cost a full
                // parse every time.
                res = new Preferences(GetLocalizationAsset(DefaultCutlure)).GetPrefAsString(path);

                if (string.IsNullOrEmpty(res))
                {
                    LEGOLogger.LogWarning("Couldn't load localized text at path '{0}' even for the default culture '{1}'", path, DefaultCutlure);
                }
            }
            return res;
        }

    }
}
