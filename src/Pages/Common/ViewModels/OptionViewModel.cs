/*
 * Represents one selectable optional component whose checked state lives in a bool property of
 * another object, given as a lambda such as () => target.Flag. The constructor takes the lambda
 * apart with expression trees and reflection to find the target instance and its PropertyInfo. It
 * then takes the initial selection from the property or from the isSelected argument, or leaves it
 * as it is, depending on resuming and install mode. Afterwards, selection and port changes keep
 * the option in the data model's FirewallOptions list while it is selected and has at least one
 * TCP or UDP port. IsSelectedChangedEvent is raised on each selection change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Obrotro.Console.Common;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using System.Collections.Specialized;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// View model for <see cref="OptionalComponentPageViewModel"/>
    /// </summary>
    public class OptionViewModel : BaseViewModel, IFirewallOptionViewModel
    {
        /// <summary>
        /// The data model whose FirewallOptions list this option adds itself to and removes itself
        /// from.
        /// </summary>
        private readonly BaseDataModel _dataModel;

        /// <summary>
        /// Ports are held as strings. Only the counts of the two collections decide membership in
        /// FirewallOptions, not their contents.
        /// </summary>
        public ObservableCollection<string> UdpPorts { get; private set; }
        public ObservableCollection<string> TcpPorts { get; private set; }

        /// <summary>
        /// The lambda naming the backing bool property; IsSelected's setter passes it to
        /// OnPropertyChanged.
        /// </summary>
        public Expression<Func<bool>> Property { get; set; }
        private string _firewallName = string.Empty;
        public string FirewallName
        {
            get
            {
                return _firewallName;
            }
            set
            {
                OnPropertyChanged(ref _firewallName, value, () => FirewallName);
            }
        }

        public string Title { get; set; }
        public string Description { get;  set; }

        private string _config = String.Empty;
        public string Config
        {
            get
            {
                return _config;
            }
            set
            {
                OnPropertyChanged(ref _config, value, () => Config);
            }
        }


        /// <summary>
        /// Display name; it is the same as Title.
        /// </summary>
        public string Name
        {
            get { return Title; }
        }

        /// <summary>
        /// Backs <see cref="Enabled"/>.
        /// </summary>
        private bool _enabled;

        /// <summary>
        /// Is this option enabled.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { OnPropertyChanged(ref _enabled, value, () => Enabled); }
        }

        public bool IsSelected
        {
            get
            {
                // No backing field is kept here. The value is read from the target object by
                // reflection each time, so the target property is its only store.
                return (bool) propertyInfo.GetValue(targetObject, null);
            }
            set
            {
                // Passes the property expression, not a field reference, to the base class.
                OnPropertyChanged(Property, value, () => IsSelected);
            }
        }

        /// <summary>
        /// propertyInfo and targetObject are resolved once in the constructor from Property and
        /// never change afterwards.
        /// </summary>
        private readonly PropertyInfo propertyInfo;

        private readonly object targetObject;

        private Type targetType;

        private bool visible;

        /// <summary>
        /// Returns or sets a value indicating to the this option is visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }

            set
            {
                OnPropertyChanged(ref visible, value, () => Visible);
            }
        }

        /// <summary>
        /// Backs <see cref="IsDeprecated"/>.
        /// </summary>
        private bool _deprecated = false;

        /// <summary>
        /// Returns or sets a value indicating if this option is deprecated.
        /// </summary>
        public bool IsDeprecated
        {
            get { return _deprecated; }
            // A plain field write. Unlike the other flags, it raises no change notification.
            set { _deprecated = value; }
        }

        /// <summary>
        /// Backs <see cref="ShowInSummary"/>.
        /// </summary>
        private bool _showInSummary;

        /// <summary>
        /// Returns or sets a value indicating if this should be show in the summary page.
        /// </summary>
        public bool ShowInSummary
        {
            get { return _showInSummary; }
            set
            {
                OnPropertyChanged(ref _showInSummary, value, () => ShowInSummary);
            }
        }

        /// <summary>
        /// Backs <see cref="MoreInfoVisible"/>.
        /// </summary>
        private bool _moreInfoVisible;

        /// <summary>
        /// Returns or sets a value indicating if the question mark button should be visible.
        /// </summary>
        public bool MoreInfoVisible
        {
            get { return _moreInfoVisible; }
            set
            {
                OnPropertyChanged(ref _moreInfoVisible, value, () => MoreInfoVisible);
            }
        }

        /// <summary>
        /// Backs <see cref="MoreInfoViewModel"/>.
        /// </summary>
        private MoreInfoViewModel _moreInfoViewModel;

        /// <summary>
        /// Returns or sets the view model of the more info popup.
        /// </summary>
        public MoreInfoViewModel MoreInfoViewModel
        {
            get { return _moreInfoViewModel; }
            set
            {
                OnPropertyChanged(ref _moreInfoViewModel, value, () => MoreInfoViewModel);
            }
        }

        /// <summary>
        /// Gets the automation name for the keyboard shortcut.
        /// </summary>
        public string KeyboardShortcutAutomationName
        {
            get
            {
                // The first underscore marks the access key, and the character after it is
                // announced. For Title "_Install" the position is 0 and "I" is passed to the
                // format string. A title with no underscore, or one ending in an underscore,
                // yields an empty string.
                int shortcutPosition = Title.IndexOf("_", StringComparison.OrdinalIgnoreCase);
                if (shortcutPosition >= 0 && shortcutPosition < Title.Length - 1)
                {
                    return string.Format(CultureInfo.CurrentCulture, PageStrings.ListBoxItem_SelectionShortcutKey_AutomationName, Title.Substring(shortcutPosition + 1, 1));
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Raised after FirewallOptions has been updated for a selection change; the sender is the
        /// option itself.
        /// </summary>
        internal delegate void IsSelectedChangedEventHandler(object sender);

        internal event IsSelectedChangedEventHandler IsSelectedChangedEvent;

        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification="ArgumentDelegate is a Func, and as such, is validated.")]
        public OptionViewModel(Expression<Func<bool>> relatedProperty, string title, string description, BaseDataModel dataModel, bool? isSelected = null)
        {
            // Make sure the arguments are valid.
            if (relatedProperty == null)
            {
                // relatedProperty, a non-empty title and dataModel are required. A null
                // description is accepted.
                throw new ArgumentNullException("relatedProperty");
            }

            if (String.IsNullOrEmpty(title))
            {
                throw new ArgumentException("Title cannot be empty or null.", "title");
            }

            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            _dataModel = dataModel;

            // Both collections start empty, so a new option joins FirewallOptions only after ports
            // are added.
            UdpPorts = new ObservableCollection<string>();
            TcpPorts = new ObservableCollection<string>();

            // Gets the expression (property) from the given.
            Property = relatedProperty;

            // Gets the property reference from the expression.
            var propertyExpression = relatedProperty.Body as MemberExpression;
            // The body must be a member access such as target.Flag. A method call or a constant is
            // rejected here.
            if (propertyExpression == null)
            {
                throw new ArgumentException("Target lambda must return a property.");
            }

            // Gets the target object from the expression.
            var targetExpression = propertyExpression.Expression;

            // Expression is null for a static member, so only instance properties are accepted.
            if (targetExpression == null)
            {
                throw new ArgumentException("Target Expression must not be null.");
            }

            // Compiles and runs the object part of the lambda once to capture the instance. Later
            // reassignment of a variable the lambda closed over is not followed.
            targetObject = Expression.Lambda(targetExpression).Compile().DynamicInvoke();
            targetType = targetObject.GetType();
            // Looks the property up by name on the runtime type, which may be derived from the
            // declared type. The result is null when no public property of that name exists.
            propertyInfo = targetType.GetProperty(propertyExpression.Member.Name);

            Title = title;
            Description = description;

            // When resuming, the selection is copied from the property itself so components appear
            // as they were left. A missing getter, a non-bool property or a null propertyInfo
            // falls back to selected.
            if (InstallationEnvironment.UserPrefs.InstallationResuming)
            {
                if (propertyInfo != null)
                {
                    MethodInfo getMethod = propertyInfo.GetGetMethod();

                    if (null == getMethod)
                    {
                        IsSelected = true;
                        Log.TraceErr("Property {0} does not have an accessible get method, defaulting to OptionViewModel.IsSelected.", propertyExpression.Member.Name);
                    }
                    else if (getMethod.ReturnType == typeof(bool))
                    {
                        // Set the value of the viewModel this option based on the value of the related property.
                        // When resuming an installation we need to display the components as they were left configured.
                        IsSelected = (bool)getMethod.Invoke(targetObject, null);
                    }
                    else
                    {
                        IsSelected = true;
                    }
                }
                else
                {
                    IsSelected = true;
                    Log.TraceErr("Property {0} does not have an accessible get method, defaulting to OptionViewModel.IsSelected.", propertyExpression.Member.Name);
                }
            }
            else if (InstallationEnvironment.InstallationMode == InstallMode.Install)
            {
                // Set the selection based on whether this is an install or upgrade and the value of the isSelected argument.
                IsSelected = isSelected ?? true;
            }

            // In other modes, when not resuming, IsSelected is not assigned, so the property's
            // current value stands. Enabled, Visible and ShowInSummary start true in every case.
            Enabled = true;
            Visible = true;
            ShowInSummary = true;

            // Registered after the initial selection has been set, so that assignment does not run
            // IsSelectedChanged. Both port collections feed PortsChanged.
            RegisterOnPropertyChangedHandler(() => IsSelected, IsSelectedChanged);
            TcpPorts.CollectionChanged += PortsChanged;
            UdpPorts.CollectionChanged += PortsChanged;
        }

        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "We are not comparing to string.Empty but performing and negated comparison.")]
        private void IsSelectedChanged()
        {
            // In FirewallOptions only while selected with at least one port. The Contains check
            // prevents a duplicate entry; every other case takes the removal branch.
            if (IsSelected && (UdpPorts.Count != 0 || TcpPorts.Count != 0))
            {
                if (!_dataModel.FirewallOptions.Contains(this))
                {
                    _dataModel.FirewallOptions.Add(this);
                }
            }
            else
            {
                _dataModel.FirewallOptions.Remove(this);
            }

            if (IsSelectedChangedEvent != null)
            {
                IsSelectedChangedEvent(this);
            }
        }

        private void PortsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // IsSelectedChanged removes an option when it is deselected, so port edits need no
            // action until the option is selected again.
            if (!IsSelected)
                return;

            // Example: a selected option with one TCP port is listed. Removing that port leaves
            // both counts at 0 and drops it. Adding a UDP port later lists it again.
            if (_dataModel.FirewallOptions.Contains(this))
            {
                if (UdpPorts.Count == 0 && TcpPorts.Count == 0)
                    _dataModel.FirewallOptions.Remove(this);
            }
            else if (UdpPorts.Count != 0 || TcpPorts.Count != 0)
            {
                _dataModel.FirewallOptions.Add(this);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "We are not comparing to string.Empty but performing and negated comparison.")]
        public override string ToString()
        {
            // Prefers FirewallName and falls back to Title when FirewallName is null or empty.
            if (!String.IsNullOrEmpty(FirewallName))
            {
                return FirewallName;
            }
            return Title;
        }
    }
}
