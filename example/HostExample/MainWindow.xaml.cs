/*
 * Hosts the tool window from a plain WPF window. The constructor opens the amplifier connection,
 * hands the manager two splash callbacks and closes the tool window when this window closes. Start
 * brings an open tool window forward; otherwise it starts the tool only after
 * AreAllCombinationsPresent accepts the Assort and No pairs read from ServoAmp's parameters.
 * Reconnect connects again and resumes an open tool window. The two splash methods share one
 * field, so at most one splash exists at a time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Conet.Manager;
using MotorAutoSetup.Model;

namespace HostExample
{
    /// <summary>
    /// The host program's part: it keeps the amplifier connection, starts the tool window and
    /// supplies the splash dialog.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The only open splash, or null; ShowSplash and CloseSplash are the only writers.
        /// </summary>
        private Window splash;

        public MainWindow()
        {
            InitializeComponent();
            // Connected before the manager is first used, so its ServoAmp reads the amplifier.
            AmpConnection.Instance.Connect();
            MotorAutoSetupManager.Instance.MainWindowShowSplashDialog = ShowSplash;
            MotorAutoSetupManager.Instance.MainWindowCloseSplashDialog = CloseSplash;
            Closing += (s, e) =>
            {
                // Skipped when the tool window is not shown, so closing the host with no tool open
                // does nothing extra.
                if (MotorAutoSetupManager.Instance.IsWindowVisible)
                {
                    MotorAutoSetupManager.Instance.Close();
                }
            };
        }

        private void StartClick(object sender, RoutedEventArgs e)
        {
            var manager = MotorAutoSetupManager.Instance;
            if (manager.IsWindowVisible)
            {
                manager.Activate();
                return;
            }
            // One Assort and No pair per parameter in the ServoAmp's table; when the check rejects
            // them, nothing is started and only the message box appears.
            var defined = manager.ServoAmp.Parameters.GetAllParameter().Select(p => Tuple.Create(p.Assort, p.No)).ToList();
            if (!manager.AreAllCombinationsPresent(defined))
            {
                MessageBox.Show(this, "Motor Auto Setup needs parameters that this amplifier does not define.");
                return;
            }
            manager.Start();
        }

        private void ReconnectClick(object sender, RoutedEventArgs e)
        {
            AmpConnection.Instance.Connect();
            if (MotorAutoSetupManager.Instance.IsWindowVisible)
            {
                MotorAutoSetupManager.Instance.ConnectResume();
            }
        }

        private void DisconnectClick(object sender, RoutedEventArgs e)
        {
            AmpConnection.Instance.Disconnect();
        }

        private void ShowSplash(string message)
        {
            CloseSplash();
            splash = new Window { Owner = this, Content = new TextBlock { Text = message, Margin = new Thickness(24) }, SizeToContent = SizeToContent.WidthAndHeight, WindowStyle = WindowStyle.None, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            splash.Show();
        }

        private void CloseSplash()
        {
            splash?.Close();
            splash = null;
        }
    }
}
