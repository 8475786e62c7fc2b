/*
 * Runs the license agreement page of the installer wizard. The Accept and Reject flags always
 * mirror each other, and a change to Accept turns the Next button on or off. It can open the
 * license RTF file with its shell-associated application, and it shows the page only for fresh
 * full installs or upgrades that are not resuming.
 */
using Obrotro.MetaInstaller.Exceptions;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public sealed class EulaPageViewModel : BasePageViewModel
    {
        bool _accept;
        bool _reject;

        public EulaPageViewModel(MainWindowViewModel mainWindowViewModel,BaseDataModel dataModel) : base(mainWindowViewModel, dataModel)
        {
            // The license text is expected as Eula.rtf under the documentation root. PrintEula
            // does nothing if the file is missing.
            EulaFileName = Path.Combine(InstallationEnvironment.DocumentationRoot, "Eula.rtf");

            // Starting with Reject set also sets Accept to false, so the user must actively accept
            // before Next is enabled.
            Reject = true;
            PageTitle = PageStrings.EulaPage_PageTitle;
            NavigationTitle = PageStrings.EulaPage_NavigationTitle;

            PropertyChanged += EulaPageViewModelPropertyChanged;

            PrintCommand = new SimpleParameterCommand(PrintEula, CanPrintEula);

            Accept = false;
            NextButtonEnabled = false;
        }

        public SimpleParameterCommand PrintCommand { get; set; }

        public override bool GetPageState()
        {
            // Example: Upgrade mode with an underlying Modify returns false. Full mode that is not
            // resuming returns true. A resumed install skips the page because it was accepted
            // before.
            if((InstallationEnvironment.InstallationMode == InstallMode.Full 
                || InstallationEnvironment.InstallationMode == InstallMode.Upgrade) 
              && InstallationEnvironment.UnderlyingInstallMode != InstallMode.Modify)
            {
                return !InstallationEnvironment.UserPrefs.InstallationResuming;
            }

            return false;
        }

        private void EulaPageViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Accept")
            {
                this.NextButtonEnabled = Accept;
            }
        }

        public string EulaFileName { get; set; }

        public bool Accept
        {
            get { return _accept; }
            set
            {
                // Each setter also writes the opposite value into the other flag, so the two radio
                // choices never agree.
                OnPropertyChanged(ref _accept, value, () => Accept);
                OnPropertyChanged(ref _reject, !value, () => Reject);
            }
        }
        public bool Reject
        {
            get { return _reject; }
            set
            {
                OnPropertyChanged(ref _reject, value, () => Reject);
                OnPropertyChanged(ref _accept, !value, () => Accept);
            }
        }

        bool CanPrintEula(object o)
        {
            return true;
        }


        public void PrintEula(object o)
        {
            if (!File.Exists(EulaFileName))
            {
                return;
            }

            //Set up process for EULA
            var eulaProcess = new Process();
            // Shell execute opens the file with whatever application is registered for .rtf,
            // rather than running it as a program.
            eulaProcess.StartInfo.UseShellExecute = true;
            eulaProcess.StartInfo.RedirectStandardOutput = false;
            eulaProcess.StartInfo.FileName = EulaFileName;

            try
            {
                eulaProcess.Start();
            }
            catch (Exception ex)
            {
                // Launch failures are only logged, so printing never interrupts the wizard.
                Log.TraceErr(ex.ToString());
                Log.TraceErr(ex.StackTrace);
            }

            eulaProcess.Dispose();
        }

        public override Result PageActivate(WizardOperation action)
        {
            base.PageActivate(action);

            return Result.OK;
        }
    }
}
