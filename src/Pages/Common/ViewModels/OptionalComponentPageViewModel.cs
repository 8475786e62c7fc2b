/*
 * Serves as the base for wizard pages that list optional components behind a select-all check box.
 * The constructor adds the given options to the data model's shared OptionalComponents collection,
 * exposes them read-only through ListOfOptions and watches each option's IsSelected. SelectAll and
 * the options stay in step both ways. Changing an option recomputes SelectAll, and changing
 * SelectAll pushes its value to the visible, enabled options. The _selectingAll flag stops the two
 * paths from feeding each other.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Obrotro.Console.Common;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;
using System.Windows.Automation;
using System.Windows.Threading;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// Contains all the logic for running the Optional Component Page <see cref="Views.OptionalComponentPage"/>.
    /// </summary>
    public abstract class OptionalComponentPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Raised at the end of PageActivate, after SelectAll and ShowSelectAll have been
        /// refreshed.
        /// </summary>
        internal delegate void PageActivateDelegate();
        internal event PageActivateDelegate OnPageActivate;
        private bool _selectAll;
        /// <summary>
        /// True only while the SelectAll setter is raising its notification.
        /// </summary>
        private bool _selectingAll;
        private bool _showSelectAll;

        protected OptionalComponentPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel, IEnumerable<OptionViewModel> options)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.OptionalComponentPage_PageTitle;
            NavigationTitle = PageStrings.OptionalComponentPage_NavigationTitle;

            // A disabled page adds no options and leaves ListOfOptions null.
            if (!Enabled)
                return;

            // Wraps the shared collection, so options added to OptionalComponents elsewhere also
            // appear in ListOfOptions.
            ListOfOptions = new ReadOnlyObservableCollection<OptionViewModel>(BaseDataModel.OptionalComponents);

            foreach (var newOption in options)
            {
                BaseDataModel.OptionalComponents.Add(newOption);
                newOption.PropertyChanged += OptionViewModelPropertyChanged;
            }

            RegisterOnPropertyChangedHandler(() => SelectAll, SelectAllChanged);

            // Ensures the Next button starts in the enabled state.
            NextButtonEnabled = true;
        }

        /// <summary>
        /// Provides the state of this page.
        /// </summary>
        /// <returns>Returns <c>true</c> if this page should be shown otherwise <c>false</c>.</returns>
        public override bool GetPageState()
        {
            // The page is hidden when resuming, and in Update or Uninstall mode.
            var enabled = !InstallationEnvironment.UserPrefs.InstallationResuming;

            // Update is hidden if this is during a re-install or an uninstall.
            if ((InstallationEnvironment.InstallationMode == InstallMode.Update) ||
                (InstallationEnvironment.InstallationMode == InstallMode.Uninstall))
            {
                enabled = false;
            }

            return enabled;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Does not apply to a variable derived from an automatic property.")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"), SuppressMessage("Microsoft.Globalization", "CA1306:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Obrotro.MetaInstaller.Log.TraceMsg(System.String)")]
        public override Result PageActivate(WizardOperation action)
        {
            base.PageActivate(action);

            // Hidden options count as satisfied. For example, with two visible selected options
            // and one hidden unselected option, SelectAll becomes true.
            SelectAll = ListOfOptions.All(option => option.IsSelected || !option.Visible);

            // The select-all box is shown only when there are two or more visible options.
            ShowSelectAll = ListOfOptions.Count(optionViewModel => optionViewModel.Visible) > 1;

            if (OnPageActivate != null)
            {
                OnPageActivate();
            }

            return Result.Next;
        }

        /// <summary>
        /// Returns or sets a value indicating if the user has selected all the options.
        /// </summary>
        public bool SelectAll
        {
            get
            {
                return _selectAll;
            }

            set
            {
                // The flag is held around the notification so that option changes made by
                // SelectAllChanged are ignored by OptionViewModelPropertyChanged instead of
                // recomputing SelectAll in the middle of the loop.
                _selectingAll = true;
                OnPropertyChanged(ref _selectAll, value, () => SelectAll);
                _selectingAll = false;
            }
        }

        /// <summary>
        /// Returns or sets the <see cref="OptionViewModel"/> list for the page.
        /// </summary>
        public ReadOnlyObservableCollection<OptionViewModel> ListOfOptions
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns or sets a value indicating to render the select all.
        /// </summary>
        public bool ShowSelectAll
        {
            get
            {
                return _showSelectAll;
            }

            set
            {
                OnPropertyChanged(ref _showSelectAll, value, () => ShowSelectAll);
            }
        }

        private void OptionViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OptionViewModel option = sender as OptionViewModel;

            if (option == null)
            {
                return;
            }

            // Reacts only to IsSelected changes outside a select-all, using the same visible-only
            // rule as PageActivate.
            if (!_selectingAll && string.Equals(e.PropertyName, ReflectionUtilities.GetPropertyName(() => option.IsSelected)))
            {
                SelectAll = ListOfOptions.All(anOption => anOption.IsSelected || !anOption.Visible);
            }
        }

        private void SelectAllChanged()
        {
            // Checking the box selects every visible, enabled option. Unchecking clears them only
            // while all visible options are still selected, which is the case when the user
            // cleared the box. When SelectAll drops to false because one option was deselected,
            // the other options keep their values. Disabled options are never changed.
            if (SelectAll || ListOfOptions.All(option => option.IsSelected || !option.Visible))
            {
                foreach (var option in ListOfOptions)
                {
                    if (option.Visible && option.Enabled)
                    {
                        option.IsSelected = SelectAll;
                    }
                }
            }
        }
    }
}
