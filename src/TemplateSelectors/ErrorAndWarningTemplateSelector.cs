using System.Windows;
using System.Windows.Controls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.TemplateSelectors
{
	public class ErrorAndWarningTemplateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Gets or sets the error and warning template for a BackgroundApplicationsViewModel.
		/// </summary>
		/// <value>
		/// The error and warning template.
		/// </value>
		public DataTemplate ErrorAndWarningTemplate { get; set; }

		/// <summary>
		/// Gets or sets the error only template for a BackgroundApplicationsViewModel.
		/// </summary>
		public DataTemplate ErrorOnlyTemplate { get; set; }

		/// <summary>
		/// Gets or sets the warning only template for a BackgroundApplicationsViewModel.
		/// </summary>
		public DataTemplate WarningOnlyTemplate { get; set; }

		/// <summary>
		/// Selects the data template for the given item.
		/// </summary>
		/// <param name="item">Item to assess for which template to use.</param>
		/// <param name="container">Container in which template will be presented.</param>
		/// <returns>Data template appropriate for the given item.</returns>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{

			var viewModel = item as BackgroundApplicationsViewModel;

			// Items that are not a BackgroundApplicationsViewModel, null included, get the
			// warning-only template.
			var select = WarningOnlyTemplate;
			if (viewModel != null)
			{
				if (viewModel.HasErrors && viewModel.HasWarnings)
				{
					select = ErrorAndWarningTemplate;
				}
				else if (viewModel.HasErrors)
				{
					select = ErrorOnlyTemplate;
				}
				else
				{
					// Also reached when the item has neither errors nor warnings.
					select = WarningOnlyTemplate;
				}
			}

			return select;
		}
	}
}
