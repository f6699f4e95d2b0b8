using Assets;
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace LEGO.Base
{
    /// <summary>
    /// Class used to process/read configuration data.
    /// </summary>
    public class Preferences
    {
        XmlDocument prefsDoc;

        public Preferences(string xml)
        {
            // All lookups run from the document's last child, taken as the root element.
            prefsDoc = OtherExtensions.GetXmlDocument(xml);
        }

        /// <summary>
        /// Reads a pref at a certain location within the configuration .xml and formats it into a float
        /// </summary>
        /// <returns>The pref as float.</returns>
        /// <param name="prefPath">Pref path.</param>
        public float GetPrefAsFloat(string prefPath)
        {
            float result = 0f;
            // The XML writes decimals with a dot, whatever the device locale.
            if (float.TryParse(GetPrefAsString(prefPath), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            DisplayPrefWarning(prefPath);
            // Zero is returned both for a missing pref and for text that does not parse.
            return 0f;
        }

        /// <summary>
        /// Reads a pref at a certain location within the configuration .xml and formats it into an int
        /// </summary>
        /// <param name="prefPath">Pref path.</param>
        /// <returns></returns>
        public int GetPrefAsInt(string prefPath)
        {
            int result = 0;
            if (int.TryParse(GetPrefAsString(prefPath), out result))
            {
                return result;
            }

            DisplayPrefWarning(prefPath);
            return 0;
        }

        /// <summary>
        /// Reads a pref at a certain location within the configuration .xml and formats it into a Vector3
        /// </summary>
        /// <param name="prefPath">Preference path.</param>
        /// <returns>The pref as Vector3.</returns>
        public Vector3 GetPrefAsVector3(string prefPath)
        {
            return Utils.ReadVector3(GetPrefAsString(prefPath));
        }

        /// <summary>
        /// Reads a pref at a certain location within the configuration .xml and formats it back into a string.
        /// </summary>
        /// <param name="prefPath">Preference path.</param>
        /// <returns>The pref as string.</returns>
        public string GetPrefAsString(string prefPath)
        {
            XmlNode node = prefsDoc.LastChild.SelectSingleNode(prefPath);
            if (node != null)
            {
                return node.InnerText;
            }

            // A missing node gives an empty string, which callers like GetLocalizedString treat as
            // not found.
            return "";
        }

        /// <summary>
        /// Reads a pref at a certain location within the configuration .xml and 
        /// formats the data as a string array using split by comma
        /// </summary>
        /// <param name="prefPath">Preference path.</param>
        /// <returns>The pref as string arr.</returns>
        public string[] GetPrefAsStringArr(string prefPath)
        {
            XmlNode node = prefsDoc.LastChild.SelectSingleNode(prefPath);
            if (node != null)
            {
                // Items are split on commas without trimming, so spaces after commas stay in the
                // values.
                return node.InnerText.Split(',');
            }

            // Unlike GetPrefAsString, a missing node returns null, not an empty array.
            return null;
        }

        private void DisplayPrefWarning(string val)
        {
            LEGOLogger.LogWarning("Couldn't find pref at '{0}'", val);
        }
    }
}
