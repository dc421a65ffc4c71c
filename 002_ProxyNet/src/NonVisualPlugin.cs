/*
 * Base component for plugins without a user interface. The host's Start, Stop, Pause and Resume
 * calls arrive through explicit interface methods and become the OnStart, OnStop, OnPause and
 * OnResume events that derived code subscribes to. Each instance takes a unique ID from
 * PluginServices when it is constructed. The host reference set through the plugin interface lives
 * in one field, which the private Host property also uses.
 */
namespace Proxy.Net
{
    using Proxy.Net.CrossPlatform;
    using Proxy.Net.Internal;
    using System;
    using System.ComponentModel;

    [Plugin, NonVisualPlugin]
    public class NonVisualPlugin : Component, IHYCrossPlatformNonVisualPlugin, IHYCrossPlatformPlugin, IHYCrossPlatformInterface
    {
        /// <summary>
        /// Assigned from the shared counter during field initialisation, so IDs follow creation
        /// order. For example, the third plugin object created in the process gets 3 if nothing
        /// else has taken IDs yet.
        /// </summary>
        private readonly int p_InstanceID = PluginServices.GetNextID();
        private EventHandler e_OnPause;
        private EventHandler e_OnResume;
        private EventHandler e_OnStart;
        private EventHandler e_OnStop;
        private IHYCrossPlatformHost p_Host;

        public event EventHandler OnPause
        {
            add
            {
                // The custom accessors keep each event in a plain delegate field. Delegate.Combine
                // on a null field returns just the new handler, and Remove returns null once the
                // last handler is gone. The null checks in the interface methods rely on that
                // null.
                this.e_OnPause = Delegate.Combine(this.e_OnPause, value) as EventHandler;
            }
            remove
            {
                this.e_OnPause = Delegate.Remove(this.e_OnPause, value) as EventHandler;
            }
        }

        public event EventHandler OnResume
        {
            add
            {
                this.e_OnResume = Delegate.Combine(this.e_OnResume, value) as EventHandler;
            }
            remove
            {
                this.e_OnResume = Delegate.Remove(this.e_OnResume, value) as EventHandler;
            }
        }

        public event EventHandler OnStart
        {
            add
            {
                this.e_OnStart = Delegate.Combine(this.e_OnStart, value) as EventHandler;
            }
            remove
            {
                this.e_OnStart = Delegate.Remove(this.e_OnStart, value) as EventHandler;
            }
        }

        public event EventHandler OnStop
        {
            add
            {
                this.e_OnStop = Delegate.Combine(this.e_OnStop, value) as EventHandler;
            }
            remove
            {
                this.e_OnStop = Delegate.Remove(this.e_OnStop, value) as EventHandler;
            }
        }

        /// <summary>
        /// Explicit implementation, so the host reaches these methods only through the interface;
        /// with no subscribers the call does nothing.
        /// </summary>
        void IHYCrossPlatformNonVisualPlugin.Pause()
        {
            if (this.e_OnPause != null)
            {
                this.e_OnPause(this, EventArgs.Empty);
            }
        }

        void IHYCrossPlatformNonVisualPlugin.Resume()
        {
            if (this.e_OnResume != null)
            {
                this.e_OnResume(this, EventArgs.Empty);
            }
        }

        void IHYCrossPlatformNonVisualPlugin.Start()
        {
            if (this.e_OnStart != null)
            {
                this.e_OnStart(this, EventArgs.Empty);
            }
        }

        void IHYCrossPlatformNonVisualPlugin.Stop()
        {
            if (this.e_OnStop != null)
            {
                this.e_OnStop(this, EventArgs.Empty);
            }
        }

        private IHYCrossPlatformHost Host
        {
            get
            {
                return this.p_Host;
            }
            set
            {
                this.p_Host = value;
            }
        }

        protected int InstanceID
        {
            get { return this.p_InstanceID; }
        }

        /// <summary>
        /// Shares p_Host with the private Host property, so both always return the same reference.
        /// </summary>
        IHYCrossPlatformHost IHYCrossPlatformPlugin.Host
        {
            get
            {
                return this.p_Host;
            }
            set
            {
                this.p_Host = value;
            }
        }
    }
}
