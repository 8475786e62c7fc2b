/*
 * Builds the option list for the VDA features wizard page and keeps its selections in step as the
 * user moves through the wizard. The static builder creates the option models, stores each in a
 * static field, and sets their starting selection from saved preferences, the install mode and the
 * upgrade state. PageValidate saves the real-time audio choice and collapses the more-info panels.
 * PageActivate puts the saved choices back when moving forward and switches descriptions between
 * the firewall-enabled and firewall-disabled texts. Because the fields are static, every instance
 * of the page reads and writes the same option objects.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Windows;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
	public sealed class VdaFeaturesPageViewModel : Common.ViewModels.FeaturesPageViewModel
	{
		#region Class Members

		/// <summary>
		/// Port range text added to the real-time audio option's UDP port list.
		/// </summary>
		private const string RtpPortNumber = "16500 - 16509";
		/// <summary>
		/// Port range text added to the screen sharing option's TCP port list.
		/// </summary>
		private const string ScreenSharingNumnber = "52525 - 52625";
		private static Common.ViewModels.OptionViewModel _remoteAssist;
		private static Common.ViewModels.OptionViewModel _realTimeAudio;
		private static Common.ViewModels.OptionViewModel _uplOption;
		private static Common.ViewModels.OptionViewModel _screenSharing;
		private static Common.ViewModels.OptionViewModel _applicationType;
		/// <summary>
		/// Real-time audio selection captured in PageValidate and restored in PageActivate on
		/// MoveNext; it stays false until PageValidate has run.
		/// </summary>
		private static bool _realTimeAudioSelection;

		#endregion


		#region Construct

		public VdaFeaturesPageViewModel(MainWindowViewModel mainWindowViewModel, VdaDataModel dataModel)
			: base(mainWindowViewModel, dataModel, CreateListOfOptions(dataModel))
		{
		}

		/// <summary>
		/// This method create and adds optional data to op tions
		/// So that we can view options on UI
		/// </summary>
		/// <param name="dataModel">Contains information that is specific to this installation.</param>
		private static IEnumerable<OptionViewModel> CreateListOfOptions(VdaDataModel dataModel)
		{
			// The order of insertion here is the order of the list handed to the base constructor.
			List<OptionViewModel> options = new List<OptionViewModel>();

			// Only allow configuration on first time install for remote only
			if (InstallationEnvironment.InstallationMode != InstallMode.RemoteOnly)
			{
				// Created only outside RemoteOnly mode, so in that mode this field is not set by
				// this call; later code checks the mode or null before using it.
				_remoteAssist = new OptionViewModel(() => dataModel.ConfigureRemoteAssistance,
				                                    PageStrings.ConfigureVdaPage_ShadowingTitle,
																						PageStrings.ConfigureVdaPage_FE_RemoteAssistDescription, dataModel)
				                {
					                FirewallName = PageStrings.ConfigureVdaPage_ShadowingName,
													MoreInfoViewModel = new MoreInfoViewModel(PageStrings.RemoteAssistInfo_Text, string.Empty, string.Empty)
				                };
				options.Add(_remoteAssist);
			}

			// Only allow configuration on first time install for remote only
			if (InstallationEnvironment.InstallationMode != InstallMode.RemoteOnly)
			{
				_realTimeAudio = new OptionViewModel(() => dataModel.ConfigureUdpPorts,
				                                     PageStrings.ConfigureVdaPage_RemoteRTATitle,
				                                     PageStrings.ConfigureVdaPage_FE_RemoteRTADescription, dataModel)
				                 {
					                 FirewallName = PageStrings.ConfigureVdaPage_RealTimeAudioName,
													MoreInfoViewModel = new MoreInfoViewModel(PageStrings.RealTimeAudioInfo_Text, "", "")
				                 };
				// Attaches the RTP port range, so this option is the one that carries UDP ports.
				_realTimeAudio.UdpPorts.Add(RtpPortNumber);
				options.Add(_realTimeAudio);
			}

			// Add UPL Option
			bool selected = false;

			// A resumed install restores the UPL choice from saved preferences; a new run starts
			// with it cleared.
			if (InstallationEnvironment.UserPrefs.InstallationResuming)
			{
				selected = InstallationEnvironment.UserPrefs.EnableUpl;
			}

			_uplOption = new OptionViewModel(() => dataModel.EnableUpl,
																							 PageStrings.ConfigureVdaPage_UPLTitle,
																							 PageStrings.ConfigureVdaPage_UPLDescription, dataModel)
			{
				IsSelected = selected,
				IsDeprecated = false,
				MoreInfoViewModel = new MoreInfoViewModel(PageStrings.UPLInfo_Text, PageStrings.UPLInfo_Label, PageStrings.UPLInfo_Target)
			};
			// The option stays in the list, so the base page still holds it even after it is
			// hidden below.
			options.Add(_uplOption);

			// Don't show UPL as option anymore
			_uplOption.Visible = false;

			// Screen sharing
			_screenSharing = new OptionViewModel(() => dataModel.ConfigureScreenSharingPorts,
																					PageStrings.ConfigureVdaPage_ScreenSharingTitle,
																					PageStrings.ConfigureVdaPage_FE_ScreenSharingDescription, dataModel)
											{
												FirewallName = PageStrings.ConfigureVdaPage_ScreenSharingName,
												MoreInfoViewModel = new MoreInfoViewModel(PageStrings.ConfigureVdaPage_ScreenSharingInfo_Text, "", "")
											};
			// Attaches the screen sharing range as TCP ports, unlike real-time audio, which uses
			// UDP.
			_screenSharing.TcpPorts.Add(ScreenSharingNumnber);
			options.Add(_screenSharing);

			// Selected when the saved application type is CloudVda, so a fresh preference set that
			// names another type leaves it cleared.
			_applicationType = new OptionViewModel(() => dataModel.IsCloudApplicationType,
																								PageStrings.ConfigureVdaPage_CloudVDATitle,
																								PageStrings.ConfigureVdaPage_FE_CloudVDADescription, dataModel, false)
			{
					IsSelected = InstallationEnvironment.UserPrefs.ApplicationType == MetaInstaller.MetaInstallerApplication.MetainstallerApplicationType.CloudVda,
					MoreInfoViewModel = new MoreInfoViewModel(PageStrings.ConfigureVdaPage_CloudVDAInfo_Text, string.Empty, string.Empty)
			};
			options.Add(_applicationType);
			
			// Do not read saved options if we are in upgrade mode
			if (InstallationEnvironment.Upgrading)
			{
				// On upgrade the list is returned with only the selections set above, and no saved
				// or default values are applied to the three firewall options.
				return options;
			}

			// Only Server mode changes anything here, because both inner branches skip RemoteOnly.
			// A resumed install restores the three firewall options from preferences, and a new
			// install clears them.
			if (InstallationEnvironment.InstallationMode == InstallMode.Server ||
					InstallationEnvironment.InstallationMode == InstallMode.RemoteOnly)
			{
				// Read preexisting settings based on user preferences if install is resumed
				if (InstallationEnvironment.UserPrefs.InstallationResuming)
				{
					if (InstallationEnvironment.InstallationMode != InstallMode.RemoteOnly)
					{
						_remoteAssist.IsSelected = InstallationEnvironment.UserPrefs.InstallRemoteAssistance;
						_realTimeAudio.IsSelected = InstallationEnvironment.UserPrefs.ConfigureUdpPorts;
						_screenSharing.IsSelected = InstallationEnvironment.UserPrefs.ConfigureScreenSharingPorts;
					}
				}
				else
				{
					if (InstallationEnvironment.InstallationMode != InstallMode.RemoteOnly)
					{
						_remoteAssist.IsSelected = false;
						_realTimeAudio.IsSelected = false;
						_screenSharing.IsSelected = false;
					}
				}
			}

			return options;
		}

		#endregion


		#region Overrides

		/// <summary>
		/// Picks the TS management component when ServerVdaInstallation is set and the WS one
		/// otherwise. The page is enabled only when the base state is true and that component can
		/// install; CanInstallOnThisMachine is called only if the base state is true.
		/// </summary>
		public override bool GetPageState()
		{
			bool pageState = base.GetPageState();

			InstallableComponent component = Obrotro.MetaInstaller.Vda.Components.IcaManagementWS.ServerVdaInstallation
																							 ? InstallationEnvironment.Manager.GetComponent<Obrotro.MetaInstaller.Vda.Components.IcaManagementTS  >()
																							 : InstallationEnvironment.Manager.GetComponent<Obrotro.MetaInstaller.Vda.Components.IcaManagementWS>();

			return pageState && component.CanInstallOnThisMachine();
		}

		/// <summary>
		/// On MoveNext outside RemoteOnly mode, options are found by FirewallName. Real-time audio
		/// gets the value saved by PageValidate, and screen sharing gets the stored preference. The
		/// result of the base call is ignored, so this method always returns Allow.
		/// </summary>
		public override MetaInstaller.WizardFramework.Result PageActivate(WizardOperation action)
		{
			if (action == WizardOperation.MoveNext && InstallationEnvironment.InstallationMode != InstallMode.RemoteOnly)
			{
				foreach (Common.ViewModels.OptionViewModel item in this.BaseDataModel.ConfigOptions)
				{
					if (string.Equals(item.FirewallName, PageStrings.ConfigureVdaPage_RealTimeAudioName))
					{
						item.IsSelected = _realTimeAudioSelection;
					}

					if (string.Equals(item.FirewallName, PageStrings.ConfigureVdaPage_ScreenSharingName))
					{
						item.IsSelected = InstallationEnvironment.UserPrefs.ConfigureScreenSharingPorts;
					}
				}
			}

			base.PageActivate(action);

			// FE strings are used when the firewall is enabled and FD strings when it is not;
			// RemoteOnly mode is skipped because those option fields may not be set.
			if (InstallationEnvironment.InstallationMode != InstallMode.RemoteOnly)
			{
				if (FirewallEnabled)
				{
					_remoteAssist.Description = PageStrings.ConfigureVdaPage_FE_RemoteAssistDescription;
					_realTimeAudio.Description = PageStrings.ConfigureVdaPage_FE_RemoteRTADescription;
					_screenSharing.Description = PageStrings.ConfigureVdaPage_FE_ScreenSharingDescription;				
				}
				else
				{
					_remoteAssist.Description = PageStrings.ConfigureVdaPage_FD_ShadowingDescription;
					_realTimeAudio.Description = PageStrings.ConfigureVdaPage_FD_RemoteRTADescription;
					_screenSharing.Description = PageStrings.ConfigureVdaPage_FD_ScreenSharingDescription;
				}
			}

			return Result.Allow;
		}

		/// <summary>
		/// Saves the real-time audio choice before leaving the page so PageActivate can restore it
		/// later.
		/// </summary>
		public override Result PageValidate(WizardOperation action)
		{
			if (_realTimeAudio != null)
			{
				_realTimeAudioSelection = _realTimeAudio.IsSelected;
			}

			// Each more-info panel is collapsed so the page comes back with the panels closed.
			if (_realTimeAudio != null && _realTimeAudio.MoreInfoViewModel != null)
			{
				_realTimeAudio.MoreInfoViewModel.IsVisible = false;
			}

			if (_remoteAssist != null && _remoteAssist.MoreInfoViewModel != null)
			{
				_remoteAssist.MoreInfoViewModel.IsVisible = false;
			}

			if (_screenSharing != null && _screenSharing.MoreInfoViewModel != null)
			{
				_screenSharing.MoreInfoViewModel.IsVisible = false;
			}

			if (_applicationType != null && _applicationType.MoreInfoViewModel != null)
			{
				_applicationType.MoreInfoViewModel.IsVisible = false;
			}

			// The prerequisite list is refreshed from the current selections before the base
			// validation runs.
			this.BaseDataModel.UpdatePrerequisiteList();

			return base.PageValidate(action);
		}

		#endregion
	}
}
