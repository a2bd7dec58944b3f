/*
 * Checks the licence check for a part marked with DesignLicenseProvider. The check uses a .lic
 * file beside the test assembly, named after the part's full type name. Each test removes the file
 * afterwards. The key tests compare keys only as true/false conditions, so no key is ever shown.
 */
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using App.Licensing;
using Xunit;

namespace SchedulerLibrary.Tests
{
    /// <summary>
    /// This attribute makes LicenseManager.Validate and IsValid ask DesignLicenseProvider about
    /// this class.
    /// </summary>
    [LicenseProvider(typeof(DesignLicenseProvider))]
    public class LicensedPart
    {
    }

    /// <summary>
    /// No key computed for this machine is written or shown: failures compare keys without
    /// printing them.
    /// </summary>
    public class LicenceTests
    {
        private static readonly string LicenceFile = Path.Combine(Path.GetDirectoryName(typeof(LicensedPart).Assembly.Location), typeof(LicensedPart).FullName + ".lic");

        [Fact]
        public void WithoutALicenceFile_ThePartIsRefused()
        {
            // Any file left by an earlier test is removed first.
            File.Delete(LicenceFile);

            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(LicensedPart)));
            Assert.False(LicenseManager.IsValid(typeof(LicensedPart)));
        }

        [Fact]
        public void WithAnotherMachinesKey_ThePartIsRefused()
        {
            File.WriteAllText(LicenceFile, "000000-000000-000000-000000-000000-000000");
            try
            {
                Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(LicensedPart)));
            }
            finally
            {
                // Deleted in finally, so a failed assert does not leave the file for the next
                // test.
                File.Delete(LicenceFile);
            }
        }

        [Fact]
        public void ComputeLicenseKey_IsTheSameOnOneMachineAndFollowsItsFlags()
        {
            // The six flags all go into the key. Flipping only the third one has to give a
            // different key.
            string key = DesignLicenseProvider.ComputeLicenseKey(true, true, true, true, true, true);

            Assert.True(key == DesignLicenseProvider.ComputeLicenseKey(true, true, true, true, true, true));
#pragma warning disable xUnit2008 // Assert.Matches would print the key when it fails.
            Assert.True(Regex.IsMatch(key, @"^\d{6}(-\d{6}){5}$"));
#pragma warning restore xUnit2008
            Assert.False(key == DesignLicenseProvider.ComputeLicenseKey(true, true, false, true, true, true));
        }
    }
}
