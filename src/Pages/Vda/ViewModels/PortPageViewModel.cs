/*
 * Backs the wizard page where the user enters the VDA port as text and chooses whether the
 * firewall is configured automatically. Each Port assignment is validated first; the Next button
 * is enabled or disabled to match, and a valid value is parsed into VdaDataModel.WcfPort by the
 * handler registered in the constructor. The constructor also picks the component group for the OS
 * type. PageValidate later rebuilds that group's TCP port list from WcfPort and the group's own
 * ports.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;

    using Obrotro.MetaInstaller.Exceptions;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.Vda.ComponentGroups;
    using Obrotro.MetaInstaller.WizardFramework;

    public sealed class PortPageViewModel : VdaPageViewModel
    {
        private string _port;
        private ComponentGroupViewModel _vdaGroup;

        public PortPageViewModel(MainWindowViewModel mainWindowViewModel, VdaDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.PortPage_PageTitle;
            NavigationTitle = PageStrings.PortPage_NavigationTitle;

            // A null WcfPort becomes "0", which passes validation; the handler is registered only
            // on the next line, so this first assignment is not written back to the data model.
            Port = VdaDataModel.WcfPort.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
            RegisterOnPropertyChangedHandler(() => Port, SetPortInDataModel);

            try
            {
                if (InstallationEnvironment.IsServerOS)
                {
                    // First() throws when no group of this type exists; the catch then leaves
                    // _vdaGroup null, and PageValidate skips the port list.
                    _vdaGroup = VdaDataModel.ComponentGroups.Where(g => g.ComponentGroup is RdsComponentGroup).First();
                }
                else
                {
                    _vdaGroup = VdaDataModel.ComponentGroups.Where(g => g.ComponentGroup is XdsComponentGroup).First();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only runs after the setter's ValidatePort succeeded, so the parse gets digits within 0
        /// to 65535.
        /// </summary>
        private void SetPortInDataModel()
        {
            VdaDataModel.WcfPort = int.Parse(this.Port, CultureInfo.InvariantCulture);
        }

        public string Port
        {
            get
            {
                return _port;
            }

            set
            {
                // On invalid input the exception is rethrown before OnPropertyChanged, so _port
                // and WcfPort keep their previous values.
                try
                {
                    ValidatePort(value);
                    NextButtonEnabled = true;
                }
                catch (Exception)
                {
                    NextButtonEnabled = false;
                    throw;
                }

                OnPropertyChanged(ref this._port, value, () => Port);
            }
        }

        public bool ConfigureFirewall
        {
            get
            {
                return this.VdaDataModel.AutomaticFirewallConfig;
            }

            set
            {
                // The value is stored on the data model rather than in a field, which is why the
                // getter reads it back from there.
                OnPropertyChanged(() => VdaDataModel.AutomaticFirewallConfig, value, () => ConfigureFirewall);
            }
        }

        public override bool GetPageState()
        {
            return InstallationEnvironment.InstallationMode == InstallMode.Install;
        }

        public override Result PageValidate(WizardOperation action)
        {
            if (null == _vdaGroup)
            {
                return base.PageValidate(action);
            }

            // Set the VDA tcp ports on the main component whether the basePort changed or not.
            _vdaGroup.TcpPorts.Clear();
            // WcfPort goes first, followed by the group's own ports. Example: WcfPort 8080 and
            // group ports {80, 1494} give {8080, 80, 1494}.
            _vdaGroup.TcpPorts.Add( VdaDataModel.WcfPort.GetValueOrDefault().ToString( CultureInfo.InvariantCulture ));
            foreach (var c in _vdaGroup.ComponentGroup.TcpPorts)
            {
                _vdaGroup.TcpPorts.Add(c);
            }
           
            string httpPort;

            if (InstallationEnvironment.IsServerOS)
            {
                httpPort = "80";
            }
            else
            {
                httpPort = "80";
            }

            // Only make changes if the basePort is different from the port on which HTTP runs
            if (string.Compare(httpPort, Port, StringComparison.Ordinal) != 0)
            {
                _vdaGroup.TcpPorts.Remove(httpPort);
            }

            return base.PageValidate(action);
        }

        private static void ValidatePort(string value)
        {
            int port = 0;
            try
            {
                // Parse throws on null, non-numeric or overflowing text, and each case is reported
                // as the same InvalidPort error.
                port = Int32.Parse(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                throw new MetaInstallerException(Properties.Resources.CmdLineInvalidPort, "InvalidPort");
            }

            // Accepts 0 to IPEndPoint.MaxPort (65535); "70000" parses but fails here.
            if (port > IPEndPoint.MaxPort || port < 0)
            {
                throw new MetaInstallerException(Properties.Resources.CmdLineInvalidPort, "InvalidPort");
            }
        }
    }
}
