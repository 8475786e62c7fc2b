namespace Obrotro.MetaInstaller.Vda.Components
{
    /// <summary>
    /// The Profile Management plug-in of the VDA (profile data for monitoring).
    /// </summary>
    public class UpmVdaPluginComponent : OptionalComponent
    {
        public UpmVdaPluginComponent(InstallationManager manager)
            : base(manager, "Obrotro Profile Management WMI Plug-in", @"x64\Virtual Desktop Components\UpmVdaPlugin_x64.msi", "{15E6A348-7C75-43EC-97B1-31447F6BD293}", "{C5839EB9-0057-4BED-946E-CC2D0F841D3A}")
        {
        }
    }
}
