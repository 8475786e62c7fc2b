/*
 * Binds the SPA port setting and the SQL Express selection to UserPrefs; a SQL Express write only
 * takes effect when a matching optional component is present and enabled.
 */
using System;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;

namespace Obrotro.MetaInstaller.UI.DataModels
{
    public sealed class SPADataModel : BaseDataModel
    {
        public bool ConfigureSPAPorts
        {
            get
            {
                return UserPrefs.ConfigureSPAPorts;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.ConfigureSPAPorts, value, () => ConfigureSPAPorts);
            }
        }

        public bool SelectSQLExpressComponent
        {
            get
            {
                return UserPrefs.InstallSqlServer;
            }
            set
            {
                OptionViewModel sqlExpressComponent = null;
                // Finds the first optional component whose Title equals the SQL Express
                // description string, using an ordinal, case-sensitive comparison.
                foreach (OptionViewModel optionalComponent in OptionalComponents)
                {
                    if (string.Compare(optionalComponent.Title, PageStrings.OptionalComponentSPAPage_SQLExpressDescription, StringComparison.Ordinal) == 0)
                    {
                        sqlExpressComponent = optionalComponent;
                        break;
                    }
                }
                // If no component matches, or the match is disabled, the assigned value is
                // discarded and UserPrefs.InstallSqlServer keeps its previous value.
                if (sqlExpressComponent != null && sqlExpressComponent.Enabled)
                {
                    OnPropertyChanged(() => UserPrefs.InstallSqlServer, value, () => SelectSQLExpressComponent);
                }
            }
        }
    }
}
