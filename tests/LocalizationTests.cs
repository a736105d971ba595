/*
 * Checks the localized texts file and the formatting of distances. The shipped file must pass its
 * checksum check and be readable through CTextDictionary. Changed copies of it written to a
 * temporary file must fail the same check. Distances are formatted in, and parsed back from, the
 * unit and decimal separator set in the user settings. The tests that need configuration run
 * inside a CTestEnvironment that their using block disposes at the end.
 */
using System;
using System.IO;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The xUnit collection keeps these tests from running in parallel with the other classes that
    /// use the same singletons.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class LocalizationTests
    {
        // the build copies CyleNor.Core.Localization's popups folder next to the test assembly
        private static string TextsFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "popups", CTextDictionary.TextsFileName); }
        }

        [Fact]
        public void TheShippedTextsFileIsReadAndItsChecksumHolds()
        {
            long calculated;
            // Besides passing or failing, the check returns through calculated the checksum it
            // computed from the file's texts.
            Assert.True(CTextDictionary.CheckLocalizationFile(EFileLocation.Local, TextsFile, out calculated));

            // ReadLocalizedFile takes only a language code, so it runs inside the environment set
            // up with InBin.
            using (new CTestEnvironment(ETestSetup.InBin))
            {
                CTextDictionary dictionary = new CTextDictionary();
                dictionary.ReadLocalizedFile("en");

                // Reading the file gives the same checksum value that the file check calculated.
                Assert.Equal(calculated, dictionary.HashCode);
                Assert.Equal("Arial Narrow", dictionary.FontFamily);
                Assert.Equal(15f, dictionary.FontSize);
                Assert.Equal("English", dictionary.GetLocalizedText("language.en"));
                // The extra argument is substituted into the title text.
                Assert.Equal("Error 171", dictionary.GetLocalizedText("popups.errormessage.title", "171"));
                // substitutions and the \n of the file
                Assert.Equal("The grid spacing must be at least 0.500m.",
                    dictionary.GetLocalizedText("popups.2352.advice", new[] { "0.500m", string.Empty }));
                // Two arguments fill two slots; for 2352 the second slot gets an empty string.
                Assert.Equal("Software version: 1.2\nHardware version: 3",
                    dictionary.GetLocalizedText("popups.2023.advice", new[] { "1.2", "3" }));
                // an id the file does not hold falls back to its last part
                Assert.Equal("Not in the file", dictionary.GetLocalizedText("popups.data.not_in_the_file"));
            }
        }

        [Fact]
        public void ATextsFileWhoseChecksumDoesNotMatchIsRejected()
        {
            string copy = Path.GetTempFileName();
            try
            {
                long calculated;
                string[] lines = File.ReadAllLines(TextsFile);
                // The first line holds the stored checksum before its first ';'.
                long shipped = Int64.Parse(lines[0].Substring(0, lines[0].IndexOf(';')));

                // one text changed, checksum kept
                string[] changedText = (string[])lines.Clone();
                changedText[changedText.Length - 1] += "!";
                File.WriteAllLines(copy, changedText);
                Assert.False(CTextDictionary.CheckLocalizationFile(EFileLocation.Local, copy, out calculated));
                // As this assertion expects, appending one character adds its code (33 for '!') to
                // the shipped sum, reduced modulo 979797979.
                Assert.Equal((shipped + '!') % 979797979, calculated);

                // texts kept, checksum changed
                string[] changedChecksum = (string[])lines.Clone();
                // Only the number before ';' is replaced; the rest of the first line is kept.
                changedChecksum[0] = (shipped + 1) + changedChecksum[0].Substring(changedChecksum[0].IndexOf(';'));
                File.WriteAllLines(copy, changedChecksum);
                Assert.False(CTextDictionary.CheckLocalizationFile(EFileLocation.Local, copy, out calculated));
                // The texts are unchanged, so the calculated value is still the shipped one; only
                // the stored number differs.
                Assert.Equal(shipped, calculated);

                // no file
                Assert.False(CTextDictionary.CheckLocalizationFile(EFileLocation.Local, copy + ".missing", out calculated));
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary copy is always removed.
                File.Delete(copy);
            }
        }

        [Fact]
        public void ADistanceIsFormattedInTheUnitAndWithTheSeparatorOfTheUserSettings()
        {
            using (new CTestEnvironment(ETestSetup.Configuration))
            {
                CUserSettings settings = CConfiguration.Instance.UserSettings;
                CUnits units = new CUnits();

                settings.UnitDistance = EUnitDistance.Meter;
                settings.DecimalSeparator = EDecimalSeparator.Comma;
                Assert.Equal("1,500m", units.GetFormattedValue(1.5, EResultValueType.eDistance));
                // The default negative sign is the Unicode minus (U+2212); the third argument true
                // gives the ASCII hyphen instead.
                Assert.Equal("−1,500m", units.GetFormattedValue(-1.5, EResultValueType.eDistance));
                Assert.Equal("-1,500m", units.GetFormattedValue(-1.5, EResultValueType.eDistance, true));
                // a value that rounds to zero loses its minus
                Assert.Equal("0,000m", units.GetFormattedValue(-0.0001, EResultValueType.eDistance));
                // With the comma separator, "1,5" is parsed back to 1.5 m.
                Assert.Equal(1.5, units.GetDelocalizedValue("1,5", EResultValueType.eDistance), 9);

                // feet, inch and 1/16 inch: 1 m = 3.28084 ft -> 3' 3 3/8"
                settings.UnitDistance = EUnitDistance.FeetIn;
                // 3.28084 ft leaves 0.28084 ft = 3.370 in; 0.370 in is about 5.92 sixteenths,
                // which rounds to 6/16 = 3/8, and the inch is padded to "03".
                Assert.Equal("3'03\"3/8", units.GetFormattedValue(1.0, EResultValueType.eDistance));
                // Parsing gives the rounded 3 ft 3.375 in back in metres, not the 1 m that was
                // formatted.
                Assert.Equal(CUnitConverter.FtToMeter(3 + 3.375 / 12), units.GetDelocalizedValue("3'03\"3/8", EResultValueType.eDistance), 9);
                // a whole inch stays whole, though (p - ft) * 12 falls just below it in doubles
                Assert.Equal("1'01\"", units.GetFormattedValue(CUnitConverter.FtToMeter(1 + 1.0 / 12), EResultValueType.eDistance));

                // decimal feet with the decimal point
                settings.UnitDistance = EUnitDistance.Foot;
                settings.DecimalSeparator = EDecimalSeparator.Point;
                // 3.28084 ft is rounded to three decimals and written with the point.
                Assert.Equal("3.281ft", units.GetFormattedValue(1.0, EResultValueType.eDistance));
            }
        }
    }
}
