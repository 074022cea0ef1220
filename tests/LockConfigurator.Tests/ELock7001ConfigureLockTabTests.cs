/*
 * Drives ELock7001ConfigureLockTab's text properties with valid, empty, malformed and out-of-range
 * input, and checks the messages GetErrors returns, built from the Resources templates.
 */
using Lock7001Api;
using LockConfigurator.Properties;
using LockConfigurator.ViewModels;
using System.Linq;
using Xunit;

namespace LockConfigurator.Tests
{
    /// <summary>
    /// The configure tab's field rules, through its properties and INotifyDataErrorInfo.
    /// </summary>
    public class ELock7001ConfigureLockTabTests
    {
        private static string[] Errors(ELock7001ConfigureLockTab tab, string property)
        {
            // A null from GetErrors counts as no errors.
            return tab.GetErrors(property)?.Cast<string>().ToArray() ?? new string[0];
        }

        [Fact]
        public void NumericFields_ReportEmptyAndOverflowWithTheTypeRange()
        {
            var tab = new ELock7001ConfigureLockTab(new ELock7001());

            tab.LockNumber = "65536";
            // The @L@ and @R@ placeholders take the field's type range, 0 and 65535 for
            // LockNumber, and 65536 is one past it.
            Assert.Equal(Resources.ValidateError_OverflowValue.Replace("@L@", "0").Replace("@R@", "65535"),
                Assert.Single(Errors(tab, nameof(tab.LockNumber))));
            tab.ReadRepetitions = string.Empty;
            Assert.Equal(Resources.ValidateError_FieldIsEmpty, Assert.Single(Errors(tab, nameof(tab.ReadRepetitions))));
            tab.SectorNumber = "x";
            Assert.Single(Errors(tab, nameof(tab.SectorNumber)));

            tab.LockNumber = "65535";
            tab.MasterCard1 = "FFFFFFFFFFFFFFFF";
            tab.FID02 = "FFFFFFFF";
            Assert.Empty(Errors(tab, nameof(tab.LockNumber)));
            Assert.Empty(Errors(tab, nameof(tab.MasterCard1)));
            Assert.Empty(Errors(tab, nameof(tab.FID02)));

            // Read as decimal, 100000000 is below uint.MaxValue, so its overflow, together with
            // FFFFFFFF being accepted, shows that FID02 is read as hex.
            tab.FID02 = "100000000";
            Assert.Equal(Resources.ValidateError_OverflowValue.Replace("@L@", "0").Replace("@R@", uint.MaxValue.ToString()),
                Assert.Single(Errors(tab, nameof(tab.FID02))));
        }

        [Fact]
        public void SiteKey_MustHaveAtLeast32Characters()
        {
            var tab = new ELock7001ConfigureLockTab(new ELock7001());
            // A fresh tab starts with an empty SiteKey that is already reported.
            Assert.Equal(Resources.ValidateError_FieldIsEmpty, Assert.Single(Errors(tab, nameof(tab.SiteKey))));

            tab.SiteKey = new string('A', 31);
            Assert.Equal(Resources.ValidateError_InvalidMinLength.Replace("@L@", "32"), Assert.Single(Errors(tab, nameof(tab.SiteKey))));

            tab.SiteKey = new string('A', 32);
            Assert.Empty(Errors(tab, nameof(tab.SiteKey)));
            // With SiteKey valid HasErrors is false, so no other field of a fresh tab holds an
            // error.
            Assert.False(tab.HasErrors);
        }
    }
}
