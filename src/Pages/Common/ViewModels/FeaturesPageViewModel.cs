/*
 * Provides a base for wizard pages that list selectable feature options with a "select all"
 * checkbox. The constructor adds the given options to the shared ConfigOptions collection, exposes
 * it read-only and listens for each option's selection changes. On activation it refreshes
 * firewall status, the select-all state and whether select-all is shown, then raises
 * OnPageActivate. A guard flag stops select-all's cascade of option changes from feeding back into
 * the select-all recomputation. Dispose releases the firewall configuration object.
 */
using Obrotro.Console.Common;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.WizardFramework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Obrotro.MetaInstaller.UI.Resources;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public abstract class FeaturesPageViewModel : BasePageViewModel, IDisposable
    {
        bool _selectAll;
        bool _selectingAll;
        bool _showSelectAll;
        private FirewallConfiguration _firewallCfg = new FirewallConfiguration();
        protected FeaturesPageViewModel(MainWindowViewModel mainWindowViewModel,BaseDataModel dataModel, IEnumerable<OptionViewModel> options) : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.FeaturesPage_PageTitle;
            NavigationTitle = PageStrings.FeaturesPage_NavigationTitle;
            // The read-only wrapper reflects later additions to ConfigOptions, including the
            // options added just below.
            ListOfOptions = new ReadOnlyObservableCollection<OptionViewModel>(BaseDataModel.ConfigOptions);

            foreach (var option in options)
            {
                Log.TraceMsg("\t adding option -- [{0}]:{1} inSummary:{2}", option.Name, (option.IsSelected ? "+selected" : "-deselected"), option.ShowInSummary ? "show" : "hide");
                BaseDataModel.ConfigOptions.Add(option);
                option.PropertyChanged += OptionViewModelPropertyChanged;
            }

            RegisterOnPropertyChangedHandler(() => SelectAll, SelectAllChanged);

            NextButtonEnabled = true;
        }

        public override bool GetPageState()
        {
            // The page is skipped when resuming and in Remove or Upgrade mode, where the feature
            // choices are already fixed.
            var isPageValid = !InstallationEnvironment.UserPrefs.InstallationResuming;

            if (InstallationEnvironment.InstallationMode == InstallMode.Remove ||
                InstallationEnvironment.InstallationMode == InstallMode.Upgrade)
            {
                isPageValid = false;
            }

            return isPageValid;
        }

        public override Result PageActivate(WizardOperation action)
        {
            base.PageActivate(action);

            // Firewall handling counts as active if the firewall is enabled or its service is
            // merely running.
            FirewallEnabled = _firewallCfg.IsFirewallEnabled || _firewallCfg.IsFirewallServiceRunning;

            // Hidden options count as selected, so they never keep the box unchecked.
            SelectAll = ListOfOptions.All(option => option.IsSelected || !option.Visible);

            // Select-all is offered only when more than one option is visible. With a single
            // visible option it would duplicate that option's own checkbox.
            ShowSelectAll = ListOfOptions.Count(optionViewModel => optionViewModel.Visible) > 1;

            if (OnPageActivate != null)
                OnPageActivate();

            return Result.OK;
        }

        protected bool FirewallEnabled { get; set; }
            
        public bool SelectAll
        {
            get { return _selectAll; }
            set
            {
                // While this flag is set, selection changes on options are ignored by
                // OptionViewModelPropertyChanged, which keeps the cascade from recomputing
                // SelectAll midway.
                _selectingAll = true;
                OnPropertyChanged(ref _selectAll, value, () => SelectAll);
                _selectingAll = false;
            }
        }
        public ReadOnlyObservableCollection<OptionViewModel> ListOfOptions { get; private set; }

        public bool ShowSelectAll { 
            get { return _showSelectAll; } 
            set { OnPropertyChanged(ref _showSelectAll, value, () => ShowSelectAll);} 
        }

        void OptionViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var option = sender as OptionViewModel;

            if (sender == null)
            {
                return;
            }

            // Only IsSelected changes made outside a select-all cascade recompute the select-all
            // box.
            if (!_selectingAll && string.Equals(e.PropertyName, ReflectionUtilities.GetPropertyName(() => option.IsSelected)))
            {
                IsSelectedChanged(option);
            }
        }

        public virtual void IsSelectedChanged(OptionViewModel option)
        {
            SelectAll = ListOfOptions.All(anOption => anOption.IsSelected || !anOption.Visible);
        }

        private void SelectAllChanged()
        {
            // Example: with options A, B and C all selected, unchecking the box sets SelectAll to
            // false while all are still selected, so every visible, enabled option is cleared. If
            // instead the user clears B, IsSelectedChanged sets SelectAll to false, the condition
            // fails, and A and C stay selected.
            if (SelectAll || ListOfOptions.All(option => option.IsSelected || !option.Visible))
            {
                foreach (var option in ListOfOptions)
                {
                    // Hidden or disabled options keep their current selection.
                    if (!option.Visible || !option.Enabled)
                        continue;
                    
                    option.IsSelected = SelectAll;
                }
            }
        }

        internal delegate void PageActivateDelegate();

        internal event PageActivateDelegate OnPageActivate;
        
        private bool _bDisposed = false;
        /// <summary>
        /// Guarded so that repeated calls dispose the firewall configuration only once.
        /// </summary>
        public void Dispose()
        {
            if (!_bDisposed)
                Dispose(true);

            _bDisposed = true;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(_firewallCfg != null)
                {
                    _firewallCfg.Dispose();
                    // Nulling the reference also makes later Dispose(true) calls skip it.
                    _firewallCfg = null;
                }
            }
        }
    }
}
