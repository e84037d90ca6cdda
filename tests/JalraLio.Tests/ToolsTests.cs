/*
 * Checks the offline measurement store kept under Data, in a folder named after the user's email,
 * and the weight checks that read numbers in the culture chosen through CultureManager and BX.ini.
 */
using System.Globalization;
using System.IO;
using Infralution.Localization.Wpf;
using JalraLio.Model;
using Newtonsoft.Json;
using Xunit;

namespace JalraLio.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void OfflineMeasurementsAreAppendedPerPatientAndCounted()
        {
            using (Workspace workspace = new Workspace())
            {
                // The store folder takes its name from Email in the [User] section of User.ini;
                // with no measurements saved yet hasData is false.
                workspace.WriteConfig("User.ini", "[User]\nEmail=ana@mail.example\n");
                Assert.False(Tools.Tools.hasData());

                Tools.Tools.dataSave(new newMeasurement { patientId = 7, z5 = "512" });
                Tools.Tools.dataSave(new newMeasurement { patientId = 7, z5 = "513" });
                // Each patientId gets its own JSON array file: the two for patient 7 land in
                // 7.json in write order, patient 9 in its own file, and the count adds up all
                // three.
                Tools.Tools.dataSave(new newMeasurement { patientId = 9, z5 = "514" });

                string file = Path.Combine(workspace.Root, "Data", "ana@mail.example", "patientData", "7.json");
                newMeasurement[] saved = JsonConvert.DeserializeObject<newMeasurement[]>(File.ReadAllText(file));
                Assert.Equal(new[] { "512", "513" }, new[] { saved[0].z5, saved[1].z5 });
                Assert.Equal(3, Tools.Tools.getMeasurementCount());
                Assert.True(Tools.Tools.hasData());
            }
        }

        /// <summary>
        /// The decimal separator follows the culture, 72.5 in en-GB and 72,5 in fr-FR; both ends 14
        /// and 250 pass, while 250.5 and 13,9 fall outside.
        /// </summary>
        [Theory]
        [InlineData("en-GB", "72.5", "250", "250.5")]
        [InlineData("fr-FR", "72,5", "14", "13,9")]
        public void WeightIsReadInTheChosenLanguageWithin14To250(string culture, string valid, string limit, string outside)
        {
            // CultureManager sets both thread cultures and the defaults for new threads, so the
            // previous culture is put back in finally to keep later tests from reading numbers in
            // this one.
            CultureInfo previous = CultureManager.UICulture;
            CultureManager.UICulture = new CultureInfo(culture);
            try
            {
                using (Workspace workspace = new Workspace())
                {
                    workspace.WriteConfig("BX.ini", "[CultureInfo]\nCultureValue=" + culture + "\n");
                    Assert.True(Tools.Tools.validWeight(valid));
                    Assert.False(Tools.Tools.validWeight("heavy"));
                    Assert.True(Tools.Tools.validLimitsWeight(valid));
                    Assert.True(Tools.Tools.validLimitsWeight(limit));
                    Assert.False(Tools.Tools.validLimitsWeight(outside));
                }
            }
            finally
            {
                CultureManager.UICulture = previous;
            }
        }
    }
}
