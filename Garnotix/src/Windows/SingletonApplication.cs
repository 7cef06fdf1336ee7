#region Using directives

using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows.Forms;

#endregion

namespace Garnotix.Windows
{
    /// <summary>
    /// Runs one instance of the application per user. The first instance publishes an
    /// ActivationMonitor over an IPC channel; a later start asks it to bring the window to the
    /// front and ends.
    /// </summary>
    public sealed class SingletonApplication
    {
        private const string MonitorUri = "ActivationMonitor";

        private static readonly SingletonApplication m_instance = new SingletonApplication();

        private SingletonApplication()
        {
        }

        public static SingletonApplication Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// The main form of the first instance.
        /// </summary>
        public Form MainForm { get; private set; }

        /// <summary>
        /// Runs the form made by <paramref name="createMainForm"/>, unless another instance runs
        /// already; that one is activated instead.
        /// </summary>
        public void Run(Func<Form> createMainForm)
        {
            string portName = System.Windows.Forms.Application.ProductName + "." + Environment.UserName;
            IpcClientChannel client = new IpcClientChannel();
            ChannelServices.RegisterChannel(client, false);
            try
            {
                ActivationMonitor monitor = (ActivationMonitor)Activator.GetObject(typeof(ActivationMonitor),
                    "ipc://" + portName + "/" + MonitorUri);
                monitor.ActivateApplication();
                return;
            }
            catch (RemotingException)
            {
                // No instance listens yet.
            }

            // Mono names both IPC channels alike, so the client makes room for the server.
            ChannelServices.UnregisterChannel(client);
            ChannelServices.RegisterChannel(new IpcServerChannel(portName), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(ActivationMonitor), MonitorUri,
                WellKnownObjectMode.Singleton);
            using (MainForm = createMainForm())
            {
                System.Windows.Forms.Application.Run(MainForm);
            }
        }
    }
}
