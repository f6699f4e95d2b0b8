/*
 * Checks that Preferences reads typed values by slash-separated paths and falls back to defaults
 * when a value is missing or unreadable. Also checks that LocalizationManager falls back from a
 * culture to its language and then to English. A Danish table is added to AssetCache before the
 * manager is built, so that LoadLocalization can find it for da-DK.
 */
using System.Globalization;
using LEGO.Base;
using LEGO.Base.Assets;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests.Base
{
    public class PreferencesAndLocalizationTests : EngineTest
    {
        [Fact]
        public void PreferencesReadTypedValues()
        {
            var prefs = new Preferences("<?xml version=\"1.0\"?><prefs><camera><fov>25.5</fov><steps>12</steps>" +
                "<offset>1,2.5,-3</offset><names>a,b</names></camera></prefs>");

            Assert.Equal(25.5f, prefs.GetPrefAsFloat("camera/fov"));
            // The same on a device whose locale writes decimals with a comma.
            var culture = CultureInfo.CurrentCulture;
            // Floats must parse the same under a culture that writes decimals with a comma. The
            // previous culture is restored in finally so that other tests are unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(25.5f, prefs.GetPrefAsFloat("camera/fov"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(12, prefs.GetPrefAsInt("camera/steps"));
            Assert.Equal(new Vector3(1f, 2.5f, -3f), prefs.GetPrefAsVector3("camera/offset"));
            Assert.Equal(new[] { "a", "b" }, prefs.GetPrefAsStringArr("camera/names"));
            // Missing prefs: zero, an empty string, or null for an array.
            Assert.Equal(0, prefs.GetPrefAsInt("camera/none"));
            // A value that isn't a number, such as a,b, also reads as 0.
            Assert.Equal(0f, prefs.GetPrefAsFloat("camera/names"));
            Assert.Equal("", prefs.GetPrefAsString("camera/none"));
            Assert.Null(prefs.GetPrefAsStringArr("camera/none"));
        }

        private static LocalizationManager WithDanish()
        {
            AssetCache.AddResourceEntity(new TextAsset("<?xml version=\"1.0\"?><localization><GUI><InternetLossPanel>" +
                "<OkButton>Ja</OkButton></InternetLossPanel></GUI></localization>") { name = "dbix_da-dk" });
            return new LocalizationManager("DBIX");
        }

        [Fact]
        public void LocalizationPicksTheCultureThenTheLanguageThenEnglish()
        {
            var localization = WithDanish();

            localization.LoadLocalization("da-DK");
            Assert.Equal("Ja", localization.GetLocalizedString("GUI/InternetLossPanel/OkButton"));
            // A key the culture lacks comes from en-us.
            Assert.StartsWith("No internet connection", localization.GetLocalizedString("GUI/InternetLossPanel/TextBody"));

            // da-GL has no table of its own here and falls back to the Danish one.
            localization.LoadLocalization("da-GL");
            Assert.Equal("Ja", localization.GetLocalizedString("GUI/InternetLossPanel/OkButton"));

            // No French table exists, so the English OK answers. A key that no table has gives an
            // empty string.
            localization.LoadLocalization("fr-fr");
            Assert.Equal("OK", localization.GetLocalizedString("GUI/InternetLossPanel/OkButton"));
            Assert.Equal("", localization.GetLocalizedString("GUI/NoSuchPanel/OkButton"));
        }
    }
}
