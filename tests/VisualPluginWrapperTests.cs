/*
 * Checks that VisualPluginWrapper, after CreateInternalInstance builds a SamplePlugin, passes the
 * host, size, visibility, handle, mnemonic and tab calls made through IHYCrossPlatformVisualPlugin
 * on to that instance.
 */
namespace Tests
{
    using Proxy.Net.CrossPlatform;
    using Proxy.Net.WPF.Internal;
    using Xunit;

    public class VisualPluginWrapperTests
    {
        /// <summary>
        /// Exposes the wrapper's PluginInstance as a SamplePlugin, so the test can inspect the
        /// created control directly.
        /// </summary>
        private class OpenWrapper : VisualPluginWrapper
        {
            public SamplePlugin Inner
            {
                get { return (SamplePlugin) this.PluginInstance; }
            }
        }

        [Fact]
        public void CallsAreForwardedToTheCreatedPlugin()
        {
            var wrapper = new OpenWrapper();
            ((IHYCrossPlatformWrapper) wrapper).CreateInternalInstance(typeof(SamplePlugin));
            var plugin = (IHYCrossPlatformVisualPlugin) wrapper;
            var inner = wrapper.Inner;
            var host = new SampleHost();
            var form = new System.Windows.Forms.Form();
            // Showing the inner plug-in in a form gives it a managed top-level window, which the
            // mnemonic call below depends on.
            form.Controls.Add(inner);
            form.Show();

            plugin.Host = host;
            plugin.SetSize(200, 120);
            plugin.Hide();
            // Visibility is read between Hide and Show to confirm that Hide reached the inner
            // control.
            bool hidden = inner.Visible;
            plugin.Show();

            Assert.Same(host, inner.PluginHost);
            Assert.Same(host, plugin.Host);
            Assert.Equal(200, inner.Width);
            Assert.Equal(120, inner.Height);
            Assert.False(hidden);
            Assert.True(plugin.Visible);
            Assert.Equal(0x80, plugin.GetDialogCode());
            Assert.Equal((int) inner.Handle, plugin.GetHandle());
            // 'g' matches the &Go mnemonic, so the call clicks Go exactly once.
            Assert.True(plugin.HandleKeyboardAccelerator('g'));
            Assert.Equal(1, inner.GoClicks);
            Assert.True(plugin.ProcessTabKey(false));
            Assert.True(inner.Last.Focused);
            form.Dispose();
        }
    }
}
