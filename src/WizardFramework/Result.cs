namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// The answer of a page to <see cref="WizardPage.PageValidate"/> or <see cref="WizardPage.PageActivate"/>.
    /// Only the success value lets the wizard move on; every other value keeps the user on the page.
    /// </summary>
    public enum Result
    {
        Success = 0,
        OK = Success,
        Ok = Success,
        Next = Success,
        Allow = Success,

        Cancel = 1,
        Blocked = 2,
        LoadCurrentPage = 3,
        Failure = 4,
        Failed = Failure,
        PrerequisiteFailure = 5
    }
}
