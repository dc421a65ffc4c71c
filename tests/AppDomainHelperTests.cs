/*
 * Checks through IPlugin that AppDomainHelper.Main creates an application domain with the
 * requested friendly name and base directory, and that a null name gives false, a null domain and
 * a non-empty last error.
 */
namespace Tests
{
    using System;
    using Xunit;

    public class AppDomainHelperTests
    {
        [Fact]
        public void GetAppDomainCreatesTheNamedDomain()
        {
            IPlugin plugin = new AppDomainHelper.Main();

            Assert.True(plugin.GetAppDomain("helper-domain", AppDomain.CurrentDomain.BaseDirectory, "helper", out var domain));

            var created = (AppDomain) domain;
            Assert.Equal("helper-domain", created.FriendlyName);
            // Trailing slashes and backslashes are trimmed from both paths, so a separator at the
            // end of either one does not fail the comparison.
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'), created.SetupInformation.ApplicationBase.TrimEnd('/', '\\'));
            AppDomain.Unload(created);
        }

        [Fact]
        public void GetAppDomainWithoutNameAnswersFalseAndKeepsTheReason()
        {
            IPlugin plugin = new AppDomainHelper.Main();

            Assert.False(plugin.GetAppDomain(null, AppDomain.CurrentDomain.BaseDirectory, "helper", out var domain));

            Assert.Null(domain);
            Assert.NotEqual(string.Empty, plugin.GetLastError());
        }
    }
}
