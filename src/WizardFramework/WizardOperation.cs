namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// The navigation operation that the wizard asks a page to validate or to activate for.
    /// The pages name the same operation in several ways; such names share one value.
    /// </summary>
    public enum WizardOperation
    {
        Next = 0,
        MoveNext = Next,
        Forward = Next,
        GoForward = Next,
        NextOrFinish = Next,
        Finish = Next,

        Back = 1,
        GoBack = Back,
        Previous = Back,

        Cancel = 2
    }
}
