
/*
 * Auto-run view model for the user credential installer. Launching the user credential
 * installation from it just calls the base ShowMetaInstaller.
 */
namespace Obrotro.MetaInstaller.UI.Pages.UserCredential.ViewModels
{
	public class UserCredentialAutoRunViewModel : Pages.Common.ViewModels.AutoRunViewModel
	{
		public UserCredentialAutoRunViewModel(UserCredentialMainWindowViewModel mainWindowViewModel)
		{
			MetaInstallerMainWindowViewModel = mainWindowViewModel;
		}

		public override void LaunchUserCredentialInstallation()
		{
			ShowMetaInstaller();
		}
	}
}
