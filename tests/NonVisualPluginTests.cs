/*
 * Checks that the host-side Start, Pause, Resume and Stop calls on a NonVisualPlugin raise the
 * matching events in call order, and that these calls run without error when no handler is
 * attached.
 */
namespace Tests
{
    using System.Collections.Generic;
    using Proxy.Net;
    using Proxy.Net.CrossPlatform;
    using Xunit;

    public class NonVisualPluginTests
    {
        /// <summary>
        /// Logs the name of each event as it arrives and exposes InstanceID to the tests.
        /// </summary>
        private class RecordingPlugin : NonVisualPlugin
        {
            public readonly List<string> Calls = new List<string>();

            public RecordingPlugin()
            {
                this.OnStart += (s, e) => this.Calls.Add("start");
                this.OnStop += (s, e) => this.Calls.Add("stop");
                this.OnPause += (s, e) => this.Calls.Add("pause");
                this.OnResume += (s, e) => this.Calls.Add("resume");
            }

            public int ID
            {
                get { return this.InstanceID; }
            }
        }

        [Fact]
        public void HostCallsRunTheMatchingHandlers()
        {
            var plugin = new RecordingPlugin();
            var host = (IHYCrossPlatformNonVisualPlugin) plugin;

            host.Start();
            host.Pause();
            host.Resume();
            host.Stop();

            Assert.Equal(new[] { "start", "pause", "resume", "stop" }, plugin.Calls);
            // A plug-in created later must get a larger InstanceID than one created earlier.
            Assert.True(new RecordingPlugin().ID > plugin.ID);
        }

        [Fact]
        public void CallsWithoutHandlersDoNothing()
        {
            var plugin = (IHYCrossPlatformNonVisualPlugin) new NonVisualPlugin();

            plugin.Start();
            plugin.Pause();
            plugin.Resume();
            plugin.Stop();
        }
    }
}
