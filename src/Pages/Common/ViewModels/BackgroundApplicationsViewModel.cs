/*
 * Backs a dialog that lists processes holding the installation back, split into error and warning
 * lists, with OK and Cancel commands that both close the window through the base class. The
 * constructor copies the given lists into observable collections kept in the base PropertyBag.
 * HasErrors and HasWarnings read those collections, and the two automation-name properties turn
 * them into one accessible text each. The static message properties choose Remove or Upgrade
 * wording from the current installation mode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Input;
using Obrotro.Console.Common;
using Obrotro.MetaInstaller.UI.Resources;
using Microsoft.Practices.Unity;
using Obrotro.Console.CommonControls.Commands;
using Obrotro.MetaInstaller.UI.Common.Converters;
using Obrotro.Console.CommonControls;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    using Console.CommonControls;

    class BackgroundApplicationsViewModel : WindowBaseViewModel
    {
        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public BackgroundApplicationsViewModel(IUnityContainer container, string title, IList<LockingProcessInfo> errorProcesses, IList<LockingProcessInfo> warningProcesses)
            : base(container, title)
        {
            // The two commands differ only in the argument passed to the base Close: false for OK,
            // true for Cancel.
            OkCommand = new DelegateCommand(o => Close(false));
            CancelCommand = new DelegateCommand(o => Close(true));
            // Both collections are created before anything is copied, so after construction
            // neither property is null; a null argument just leaves its collection empty.
            ErrorProcesses = new ObrotroObservableCollection<LockingProcessInfo>();
            WarningProcesses = new ObrotroObservableCollection<LockingProcessInfo>();

            if (errorProcesses != null)
            {
                // AddRange appends every item of the given list in order into the observable
                // collection.
                ErrorProcesses.AddRange(errorProcesses);
            }
            if (warningProcesses != null)
            {
                WarningProcesses.AddRange(warningProcesses);
            }
        }

        /// <summary>
        /// Held in the base PropertyBag instead of a backing field; the private setter means only
        /// this class replaces the instance, which the constructor does once.
        /// </summary>
        public ObrotroObservableCollection<LockingProcessInfo> ErrorProcesses
        {
            get
            {
                return PropertyBag.GetAuto<ObrotroObservableCollection<LockingProcessInfo>>();
            }
            private set
            {
                PropertyBag.SetAuto(value);
            }
        }

        /// <summary>
        /// False for an empty collection as well as a null one; when the constructor got a null
        /// errorProcesses, the list is empty and this gives false.
        /// </summary>
        public bool HasErrors => ErrorProcesses != null && ErrorProcesses.Any();

        public ObrotroObservableCollection<LockingProcessInfo> WarningProcesses
        {
            get
            {
                return PropertyBag.GetAuto<ObrotroObservableCollection<LockingProcessInfo>>();
            }
            private set
            {
                PropertyBag.SetAuto(value);
            }
        }

        /// <summary>
        /// Same rule as HasErrors, applied to the warning list.
        /// </summary>
        public bool HasWarnings => WarningProcesses != null && WarningProcesses.Any();

        /// <summary>
        /// Note shown at the bottom of the error message.
        /// </summary>
        public static string BottomNote
        {
            get
            {
                // Any installation mode other than Remove gets the Upgrade wording inserted into
                // the format string.
                if (InstallationEnvironment.InstallationMode == InstallMode.Remove)
                {
                    return string.Format(CultureInfo.CurrentCulture, PageStrings.BackgroundApps_BottomNote, PageStrings.BackgroundApps_Remove);
                }
                else
                {
                    return string.Format(CultureInfo.CurrentCulture, PageStrings.BackgroundApps_BottomNote, PageStrings.BackgroundApps_Upgrade);
                }
            }
        }

        public static string MustBeClosedErrorMessage
        {
            get
            {
                // Same Remove/Upgrade choice as BottomNote, filled into the must-be-closed format.
                if (InstallationEnvironment.InstallationMode == InstallMode.Remove)
                {
                    return string.Format(CultureInfo.CurrentCulture, PageStrings.BackgroundApps_MustBeClosed, PageStrings.BackgroundApps_Remove);
                }

                return string.Format(CultureInfo.CurrentCulture, PageStrings.BackgroundApps_MustBeClosed, PageStrings.BackgroundApps_Upgrade);
            }
        }

        public static string WarningRebootMessage
        {
            get
            {
                // Same Remove/Upgrade choice, filled into the reboot warning format.
                if (InstallationEnvironment.InstallationMode == InstallMode.Remove)
                {
                    return string.Format(CultureInfo.CurrentCulture, PageStrings.BackgroundApps_WarningReboot, PageStrings.BackgroundApps_Remove);
                }
                return string.Format(CultureInfo.CurrentCulture, PageStrings.BackgroundApps_WarningReboot, PageStrings.BackgroundApps_Upgrade);
            }
        }

        public static string WarningRebootMessageWithInstruction
        {
            get
            {
                // Same choice again, filled into the reboot warning format that carries an
                // instruction.
                if (InstallationEnvironment.InstallationMode == InstallMode.Remove)
                {
                    return string.Format(CultureInfo.CurrentCulture, PageStrings.BackgroundApps_WarningReboot_WithInstr, PageStrings.BackgroundApps_Remove);
                }
                return string.Format(CultureInfo.CurrentCulture, PageStrings.BackgroundApps_WarningReboot_WithInstr, PageStrings.BackgroundApps_Upgrade);
            }
        }

        /// <summary>
        /// Provides AutomationName for the GridView of error processes
        /// </summary>
        public string ErrorMessagesAutomationName
        {
            get
            {
                var message = string.Empty;
                // With no errors the empty string still goes through GetCleanText, so both
                // outcomes pass through the same cleanup.
                if (!this.HasErrors)
                {
                    return message.GetCleanText();
                }

                // The header sentence uses the four column titles in PID, title, process, user
                // order, matching the field order of every row appended below.
                var columnHeaders = string.Format(
                    CultureInfo.CurrentCulture,
                    PageStrings.BackgroundApps_ColumnHeadersDescription_Format,
                    PageStrings.BackgroundApps_ColumnHeader_PID,
                    PageStrings.BackgroundApps_ColumnHeader_Title,
                    PageStrings.BackgroundApps_ColumnHeader_Process,
                    PageStrings.BackgroundApps_ColumnHeader_UserName);
                var appNames = string.Empty;
                // Each error process appends its PID, window title, process name and user, each
                // row ending in a space; e.g. PID 42, title Editor, process app.exe, user admin
                // gives "42 Editor app.exe admin ".
                foreach (var err in this.ErrorProcesses)
                {
                    appNames += string.Format(
                        CultureInfo.CurrentCulture,
                        "{0} {1} {2} {3} ",
                        err.ProcessId,
                        err.WindowTitle,
                        err.ProcessName,
                        err.UserName);
                }

                // Headers and the concatenated rows are joined with one space before cleanup.
                message = string.Format(CultureInfo.CurrentCulture, "{0} {1}", columnHeaders, appNames);
                return message.GetCleanText();
            }
        }

        /// <summary>
        /// Provides AutomationName for the GridView of warning processes
        /// </summary>
        public string WarningMessagesAutomationName
        {
            get
            {
                var message = string.Empty;
                // With no warnings the empty string goes through the same GetCleanText cleanup as
                // a filled result.
                if (!this.HasWarnings)
                {
                    return message.GetCleanText();
                }

                var columnHeaders = string.Format(
                    CultureInfo.CurrentCulture,
                    PageStrings.BackgroundApps_ColumnHeadersDescription_Format,
                    PageStrings.BackgroundApps_ColumnHeader_PID,
                    PageStrings.BackgroundApps_ColumnHeader_Title,
                    PageStrings.BackgroundApps_ColumnHeader_Process,
                    PageStrings.BackgroundApps_ColumnHeader_UserName);
                var appNames = string.Empty;
                // Rows are built from WarningProcesses with the same field order as the error
                // rows.
                foreach (var warning in this.WarningProcesses)
                {
                    appNames += string.Format(
                        CultureInfo.CurrentCulture,
                        "{0} {1} {2} {3}",
                        warning.ProcessId,
                        warning.WindowTitle,
                        warning.ProcessName,
                        warning.UserName);
                }

                message = string.Format(CultureInfo.CurrentCulture, "{0} {1}", columnHeaders, appNames);
                return message.GetCleanText();
            }
        }
    }
}
