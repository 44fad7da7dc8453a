using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Common.Config.Attributes;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization;
using Common.SettingsUi.Views;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using JetBrains.Annotations;

namespace Common.SettingsUi.ViewModels
{
	/// <summary>
	/// Base for most of the ViewModels under the responsibility of <see cref="ISettingViewModel"/> and for dynamic settings views in general.
	/// </summary>
	public class BaseSettingViewModel : PropertyChangeHelper, ISettingViewModel
	{
		/// <param name="canShowLevels">Do not display the ContextLevel, ie. because it is managed independently.</param>
		public BaseSettingViewModel(string propertyName, ISettings settings, IList<ResourceManager> resourceManagers = null, bool canShowLevels = true)
			: this(settings.GetType().GetProperty(propertyName), settings, resourceManagers, canShowLevels)
		{ }

		/// <param name="canShowLevels">Do not display the ContextLevel, ie. because it is managed independently.</param>
		public BaseSettingViewModel(PropertyInfo propertyInfo, ISettings settings, IList<ResourceManager> resourceManagers = null, bool canShowLevels = true)
		{
			// All fields are assigned before the attribute lookups below, because GetAttribute and
			// ResolveResource read them.
			m_propertyInfo = propertyInfo;
			m_settings = settings;
			m_canShowLevels = canShowLevels;
			m_resourceManagers = resourceManagers;

			// The handler stays subscribed for the settings object's lifetime and is never
			// detached here.
			m_settings.PropertyChanged += OnSettingsPropertyChanged;

			// get the label for the name
			DescriptionAttribute descriptionAttr = GetAttribute<DescriptionAttribute>();
			if (descriptionAttr != null)
			{
				m_name = descriptionAttr.Description;
			}
			else
			{
				m_name = m_propertyInfo.Name;
			}
			// If no resource managers are given the raw name is kept as it is; otherwise an
			// unmatched name is split into words.
			ResolveResource(ref m_name);

#region Available values

			AvailableValuesPropertyAttribute valuesProperty = this.GetAttribute<AvailableValuesPropertyAttribute>();
			// Priority of sources: named property or method, then resolver, then the list or range
			// of AvailableValues, then the enum's members. A named source that yields null falls
			// through to the later ones.
			if (valuesProperty == null || UpdateAvailableValuesFromProperty(valuesProperty.PropertyName) == false)
			{
				AvailableValuesResolverAttribute valuesResolver = this.GetAttribute<AvailableValuesResolverAttribute>();
				if (valuesResolver != null)
				{
					m = valuesResolver.GetValues(m_settings);
				}
				else
				{
					AvailableValuesAttribute valuesList = this.GetAttribute<AvailableValuesAttribute>();
					if (valuesList != null)
					{
						m = valuesList.GetValues(m_settings);
					}
					else
					{
						// The range form is an AvailableValuesAttribute too, so it is taken above.
						AvailableValuesAttribute valuesRange = this.GetAttribute<AvailableValuesAttribute>();
						if (valuesRange != null)
						{
							m = valuesRange.GetValues(m_settings);
						}
						// finally check for an enum type of the setting type
						else if (m_propertyInfo.PropertyType.IsEnum)
						{
							Array enumValues = Enum.GetValues(m_propertyInfo.PropertyType);
							List<object> objects = new List<object>();
							m = objects;

							foreach (object enumValue in enumValues) {
								objects.Add(enumValue);
							}
						}
					}
				}
			}

			// remove exclusions
			IList<object> values = m as IList<object>;
			// Exclusions only apply when the values are an IList<object>; any other sequence stays
			// untouched.
			if (values != null)
			{
				ExcludedValuesAttribute valuesExcluded = this.GetAttribute<ExcludedValuesAttribute>();
				if (valuesExcluded != null)
				{
					// this can only be done when working with IList<object> so the Remove is available
					IList<object> excluded = valuesExcluded.GetValues(m_settings);
					if (excluded != null) {
						foreach (object value in excluded) {
							// Remove matches by Equals, and only the first match is removed, so a
							// value listed twice in the source stays in once.
							values.Remove(value);
						}
					}
				}
			}
#endregion


			// give available values a name if they have one
			AvailableValueNamesAttribute valueNamesAttr = GetAttribute<AvailableValueNamesAttribute>();
			if (valueNamesAttr != null)
			{
				// Names pair with values by position and Zip stops at the shorter list, so three
				// names for five values leaves two values unnamed. If m is null, Zip throws, and a
				// duplicate value makes ToDictionary throw.
				var names = valueNamesAttr.Values;
				m_availableValueNames = names
					.Zip(m, (name, avail) => (name, avail))
					.ToDictionary(x => x.avail, x => x.name);
			}

			ValueNameTranslatorAttribute valueTranslatorAttr = GetAttribute<ValueNameTranslatorAttribute>();
			if (valueTranslatorAttr != null)
			{
				// A translator replaces any names set just above, and it needs m to be non-null
				// with no duplicate values.
				m_availableValueNames = m.ToDictionary(v => v, v => valueTranslatorAttr.Translate(m_settings, v));
			}

			// get the index
			IndexAttribute indexAttr = GetAttribute<IndexAttribute>();
			if (indexAttr != null)
			{
				m_index = indexAttr.Index;
			}

			// get the group
			GroupAttribute groupAttr = GetAttribute<GroupAttribute>();
			if (groupAttr != null)
			{
				// A name read from a settings property takes priority over the fixed Name, and a
				// null result falls back to Name. GetValue is passed the instance even when the
				// property is static.
				if (!string.IsNullOrEmpty(groupAttr.PropertyName))
				{
					m_group = (string)m_settings.GetType().GetProperty(
							groupAttr.PropertyName,
							BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static
						)?.GetValue(m_settings, null);
				}

				if (m_group == null)
					m_group = groupAttr.Name;

				// m_globalGroup keeps the group key from before resource lookup, while m_group
				// holds the display text.
				m_globalGroup = m_group;
				ResolveResource(ref m_group);
			}
			else
			{
				// With no group on the property, a GroupAttribute on the settings class (inherited
				// ones included) supplies the group.
				GroupAttribute globalGroupAttr = m_settings.GetType().GetCustomAttribute<GroupAttribute>(true);
				if (globalGroupAttr != null)
				{
					if (!string.IsNullOrEmpty(globalGroupAttr.PropertyName))
					{
						m_group = (string)m_settings.GetType().GetProperty(
							globalGroupAttr.PropertyName,
							BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static
						)?.GetValue(m_settings, null);
					}

					if (m_group == null)
						m_group = globalGroupAttr.Name;

					m_globalGroup = m_group;
					ResolveResource(ref m_group);
				}
			}


			// get the format
			if (propertyInfo.IsDefined(typeof(FormatAttribute), true))
			{
				FormatAttribute formatAttr = this.GetAttribute<FormatAttribute>();
				m_format = formatAttr?.Format;

				// default to just showing the entire thing
				if (m_format != null)
				{
					if (m != null)
					{
						if (m_availableValueNames == null)
						{
							// Names built from the format are only used when no names or
							// translator were given; with format "{0:F1}" the value 2.5 shows as
							// "2.5".
							m_availableValueNames = m.ToDictionary(v => v, v => string.Format(m_format ?? "{0}", v));
						}
					}
				}
			}

			// get the min width and height
			MinWidthAttribute minWidth = this.GetAttribute<MinWidthAttribute>();
			if (minWidth != null)
				m_minWidth = minWidth.MinWidth;

			MinHeightAttribute minHeight = this.GetAttribute<MinHeightAttribute>();
			if (minHeight != null)
				m_minHeight = minHeight.MinHeight;

			// The tooltip used if the property requires a restart
			if (propertyInfo.IsDefined(typeof(RestartRequiredAttribute), true))
				m_tipText = Common.Localization.Properties.Resources.RestartMessage;


			// AccessLevel
			AccessLevelAttribute accessLevel = this.GetAttribute<AccessLevelAttribute>();
			if (accessLevel != null)
			{
				// Forced uses the declared level as it stands; otherwise the settings object may
				// override it, with the declared level passed as the default.
				if (accessLevel.Forced)
				{

					m_accessLevel = accessLevel.Level;
				}
				else
				{
					m_accessLevel = m_settings.GetAccessLevel(propertyInfo.Name, accessLevel.Level);
				}
			}
			else
			{
				m_accessLevel = m_settings.GetAccessLevel(propertyInfo.Name);
			}

			// The manager may be missing, and then ShowAccessLevel is false and AccessLevels is
			// null.
			m_accessManager = SeldavexServiceProvider.ResolveOrDefault<IAccessManager>();
			if (m_accessManager is INotifyPropertyChanged notifyPropertyChanged)
			{
				notifyPropertyChanged.PropertyChanged += OnAccessManagerPropertyChanged;
			}
		}

		/// <summary>
		/// Updates the property given by specified name as available values, if it exists and implements the <see cref="IList{T}"/>.
		/// </summary>
		/// <param name="propName"></param>
		/// <returns>Returns true if the specified property exists and implements the <see cref="IList{T}"/>, otherwise false.</returns>
		private bool UpdateAvailableValuesFromProperty(string propName = null)
		{
			// Called with no argument when values change, so it reuses the stored name.
			if (propName != null)
				m_availableValuesPropertyName = propName;

			if (string.IsNullOrEmpty(m_availableValuesPropertyName))
				return false;

			IEnumerable<object> collection = null;

			// look for a method first
			MethodInfo method = m_settings.GetType().GetMethod(
				m_availableValuesPropertyName,
				BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static
			);

			// A method here must take no parameters, because it is invoked with null arguments.
			// Its result is only kept if it is an IList<object>, so a List<string> counts as no
			// result.
			if (method != null)
			{
				collection = method.Invoke(m_settings, null) as IList<object>;
			}
			
			// look for a property then
			if (collection == null)
			{
				PropertyInfo property = m_settings.GetType().GetProperty(
					m_availableValuesPropertyName,
					BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static
				);

				if (property == null)
					return false;

				// The property's declared type must be assignable to IList<object>; a property
				// typed List<int> is ignored and m becomes null.
				if (typeof(IList<object>).IsAssignableFrom(property.PropertyType))
				{
					collection = (IList<object>)property.GetValue(m_settings, null);
				}
			}

			// m is overwritten even with null, so a failed refresh clears the earlier values.
			m = collection;

			// During construction m_format is still null here, so names from the format are built
			// later, in the format step.
			if (m_format != null)
			{
				m_availableValueNames = m?.ToDictionary(v => v, v => string.Format(m_format ?? "{0}", v));
			}

			return m != null;
		}

		/// <summary>
		/// Returns true only when a resource matched; the first non-empty match wins, in list
		/// order.
		/// </summary>
		public bool ResolveResource(ref string name)
		{
			if (m_resourceManagers != null)
			{
				foreach (var resourceManager in m_resourceManagers)
				{
					string res = resourceManager.GetString(name);
					if (!string.IsNullOrEmpty(res))
					{
						name = res;
						return true;
					}
				}

				name = SplitWordConverter.Split(name);
			}

			return false;
		}

		private UIElement CreateView()
		{
			UIElement view;
			// when we need a different view than the default one for the value type we use
			ViewAttribute viewAttr = this.GetAttribute<ViewAttribute>();
			// A ViewAttribute overrides the type-based choice of editor.
			if (viewAttr != null)
			{
				view = SettingViewFactory.GetSettingsView(this, viewAttr.ViewType);
			}
			else
			{
				view = SettingViewFactory.GetSettingsView(this, m_propertyInfo.PropertyType);
			}

			VisibilityBindingAttribute visibility = this.GetAttribute<VisibilityBindingAttribute>();
			if (visibility != null)
			{
				// Paths and Expression form one multi-binding, and the ExpressionConverter decides
				// the result from all the path values.
				if (visibility.Paths != null)
				{
					var binding = new MultiBinding();
					foreach (var path in visibility.Paths)
						binding.Bindings.Add(new Binding(path) { Source = m_settings });
					
					binding.Converter = new ExpressionConverter(visibility.Expression);
					BindingOperations.SetBinding(view, UIElement.VisibilityProperty, binding);
				}
				else
				{
					Binding binding = new Binding(visibility.Path);
					binding.Converter = new VisibilityConverter(visibility.Inversed);
					binding.Source = m_settings;
					BindingOperations.SetBinding(view, UIElement.VisibilityProperty, binding);
				}
			}

			EnabledBindingAttribute enabled = this.GetAttribute<EnabledBindingAttribute>();
			if (enabled != null)
			{
				if (enabled.Paths != null)
				{
					var binding = new MultiBinding();
					foreach (var path in enabled.Paths)
						binding.Bindings.Add(new Binding(path) {
							Source = m_settings, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
							Mode = BindingMode.OneWay
						});
					
					binding.Converter = new ExpressionConverter(enabled.Expression);
					BindingOperations.SetBinding(view, UIElement.IsEnabledProperty, binding);
				}
				else
				{
					Binding binding = new Binding(enabled.Path);
					if (enabled.Inversed)
					{
						binding.Converter = new BoolConverter(true);
					}

					binding.Source = m_settings;
					// OneWay keeps the binding from ever writing IsEnabled back into the settings.
					binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged; // enabled must refresh instantly?
					binding.Mode = BindingMode.OneWay; // only update this property, not the source property
					
					BindingOperations.SetBinding(view, UIElement.IsEnabledProperty, binding);
				}
			}

			return view;
		}

		public TAttr GetAttribute<TAttr>() where TAttr : Attribute
		{
			TAttr attribute = m_propertyInfo.GetCustomAttribute<TAttr>(true);
			if (attribute != null)
			{
				return attribute;
			}

			return default(TAttr);
		}

		private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs agrs)
		{
			// A change to the wrapped property raises both Value (or the subclass's name for it)
			// and FormattedValue, so the formatted text stays current.
			if (agrs.PropertyName == m_propertyInfo.Name)
			{
				OnPropertyChanged(ValuePropertyName);
				OnPropertyChanged(nameof(FormattedValue));
			}
			else if (m_availableValuesPropertyName != null && agrs.PropertyName == m_availableValuesPropertyName)
			{
				// for available values coming from a property, we should respond to changes
				if (UpdateAvailableValuesFromProperty())
				{
					OnPropertyChanged(nameof(AvailableValues));
				}
			}
		}

		private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(IAccessManager.AvailableAccessLevels))
			{
				OnPropertyChanged(nameof(AccessLevels));
			}
			else if (args.PropertyName == nameof(IAccessManager.CanEditAccessLevels))
			{
				OnPropertyChanged(nameof(ShowAccessLevel));
			}
		}

		#region Properties

		/// <summary>
		/// Flag that indicates if access level settings for the value can be changed.
		/// </summary>
		public virtual bool ShowAccessLevel => m_canShowLevels ? m_accessManager?.CanEditAccessLevels ?? false : false;

		/// <summary>
		/// Gets a formatted string for the current value
		/// </summary>
		public virtual string FormattedValue => string.Format(m_format ?? "{0}", Value);

		/// <summary>
		/// Gets the properties name that is bound to our value
		/// </summary>
		protected virtual string ValuePropertyName => "Value";

		/// <summary>
		/// Gets the available values of this setting
		/// </summary>
		public virtual IEnumerable<object> AvailableValues => m;

		public IDictionary<object, string> AvailableValueNames => m_availableValueNames;

		/// <summary>
		/// Get/sets the (reflection) property value
		/// </summary>
		public virtual object Value
		{
			get
			{
				return m_propertyInfo.GetValue(m_settings, null);
			}
			set
			{
				// Setting an equal value does nothing, so no write or change event is caused.
				if (Equals(value, Value))
					return;

				// types have to be the same or the setter will throw a wobbly
				if (value == null || m_propertyInfo.PropertyType.IsAssignableFrom(value.GetType()))
				{
					m_propertyInfo.SetValue(m_settings, value);
				}
				else
				{
					// Conversion operators are looked up on the target type only, explicit before
					// implicit, matching the runtime type of the value exactly.
					MethodInfo opExplicit = m_propertyInfo.PropertyType.GetMethod("op_Explicit", new[] {value.GetType()});
					if (opExplicit != null)
					{
						m_propertyInfo.SetValue(m_settings, opExplicit.Invoke(null, new[] {value}));
						return;
					}

					MethodInfo opImplicit = m_propertyInfo.PropertyType.GetMethod("op_Implicit", new[] {value.GetType()});
					if (opImplicit != null)
					{
						m_propertyInfo.SetValue(m_settings, opImplicit.Invoke(null, new[] {value}));
						return;
					}

					// With no conversion found, the raw value is passed on, and SetValue throws if
					// the types are incompatible.
					m_propertyInfo.SetValue(m_settings, value);
				}
			}
		}

		/// <summary>
		/// Does the specified <see cref="ISettings"/> instance manage this setting
		/// </summary>
		/// <param name="settings">The <see cref="ISettings"/> to test.</param>
		/// <returns>True if this instance manages this setting otherwise false</returns>
		public bool Contains(ISettings settings)
		{
			// Identity check, not Equals: two equal settings objects still count as different.
			return ReferenceEquals(settings, m_settings);
		}

		/// <summary>
		/// Gets the "place" that this setting should be displayed in
		/// </summary>
		public virtual int Index => m_index;

		/// <summary>
		/// Gets the human readable name of this setting
		/// </summary>
		public virtual string Name => m_name;

		/// <summary>
		/// Gets the UIElement whose <see cref="FrameworkElement.DataContext"/> is set to "this"
		/// </summary>
		public virtual UIElement View => m_view ?? (m_view = CreateView());

		/// <summary>
		/// Gets the human readable name of this settings group
		/// </summary>
		public virtual string Group => m_group;

		/// <summary>
		/// Gets the lower bound for the width of this control 
		/// </summary>
		public double? MinWidth => m_minWidth;

		/// <summary>
		/// Gets the lower bound for the height of this control
		/// </summary>
		public double? MinHeight => m_minHeight;

		/// <summary>
		/// Gets the settings object that this ViewModel wraps
		/// </summary>
		public ISettings Settings => m_settings;

		/// <summary>
		/// Gets the <see cref="PropertyInfo"/> that this ViewModel wraps
		/// </summary>
		public virtual PropertyInfo PropertyInfo => m_propertyInfo;

		/// <summary>
		/// Gets the prefered tip to show if this control has one
		/// </summary>
		public string TipText => m_tipText;

		public virtual AccessLevel AccessLevel
		{
			get => m_accessLevel;
			set
			{
				// Writes through to the settings object only when the level really changes.
				if (value == m_accessLevel)
					return;

				m_accessLevel = value;
				m_settings.SetAccessLevel(m_propertyInfo.Name, m_accessLevel);
				OnPropertyChanged();
			}
		}

		public virtual IList<AccessLevel> AccessLevels => m_accessManager?.AvailableAccessLevels;

		#endregion

		#region member fields

		protected readonly IAccessManager m_accessManager;

		protected readonly PropertyInfo m_propertyInfo;

		protected readonly ISettings m_settings;

		/// <summary>
		/// the individual default view
		/// </summary>
		private UIElement m_view;

		/// <summary>
		/// Index of this particular setting
		/// </summary>
		protected int m_index;

		/// <summary>
		/// readable name
		/// </summary>
		protected readonly string m_name;

		/// <summary>
		/// The group that this setting should belong to
		/// </summary>
		protected readonly string m_group;

		/// <summary>
		/// The group that this setting should belong to, if multiple views are part of a group
		/// </summary>
		protected readonly string m_globalGroup;

		/// <summary>
		/// Full range of this setting value
		/// </summary>
		protected IEnumerable<object> m;

		/// <summary>
		/// Dictionary that contains the values and names of them
		/// </summary>
		protected IDictionary<object, string> m_availableValueNames;

		protected string m_availableValuesPropertyName;

		/// <summary>
		/// Array of resource managers for additional resources to find
		/// </summary>
		protected readonly IList<ResourceManager> m_resourceManagers;

		protected AccessLevel m_accessLevel;
		protected readonly bool m_canShowLevels;
		protected double? m_minWidth;
		protected double? m_minHeight;

		/// <summary>
		/// Tip that can have a global old tip, e.g. for restart things
		/// </summary>
		protected string m_tipText;

		/// <summary>
		/// Format that describes how to print <see cref="Value"/>
		/// </summary>
		protected string m_format;
		#endregion
	}

	public class FilePathSettingViewModel : BaseSettingViewModel
	{
		public FilePathSettingViewModel([NotNull] PropertyInfo propertyInfo, [NotNull] ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers = null) 
			: base(propertyInfo, source, resourceManagers, canShowLevels)
		{
			if (propertyInfo.PropertyType != typeof(string) && propertyInfo.PropertyType != typeof(string))
				throw new ArgumentException($"{nameof(FilePathSettingViewModel)}: propertyType must be string");

			// Parameters are read in order: a string sets the file filter, a bool selects folder
			// mode, and later values override earlier ones of the same kind.
			if (m_propertyInfo.IsDefined(typeof(ViewAttribute), true))
			{
				ViewAttribute view = m_propertyInfo.GetCustomAttribute<ViewAttribute>();
				if (view.Parameters != null)
				{
					foreach (var arg in view.Parameters)
					{
						if (arg is string filter)
						{
							m_fileMask = filter;
						}
						else if (arg is bool isFolder)
						{
							m_isFolder = isFolder;
						}
					}
				}
			}

			BrowseCommand = new Command(Browse);
		}

		public ICommand BrowseCommand { get; }

		private void Browse()
		{
			if (m_isFolder)
			{
				FolderPickerDialog dialog = new FolderPickerDialog();

				if (dialog.ShowDialog())
				{
					Value = dialog.Folder;
				}
			}
			else
			{
				Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
				{
					Filter = m_fileMask,
					CheckFileExists = true,
					RestoreDirectory = true
				};

				// ShowDialog returns bool?, so only an explicit true counts as confirmation;
				// cancelling leaves Value as it was.
				if (dialog.ShowDialog() == true)
				{
					Value = dialog.FileName;
				}
			}
		}

		private readonly string m_fileMask;
		private readonly bool m_isFolder;
	}

	public class DateTimeSettingViewModel : BaseSettingViewModel
	{
		public DateTimeSettingViewModel([NotNull] PropertyInfo propertyInfo, [NotNull] ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers = null)
			: base(propertyInfo, source, resourceManagers, canShowLevels)
		{
			// Both DateTime and DateTime? are accepted; the Value property below works with
			// DateTime? either way.
			if (propertyInfo.PropertyType != typeof(DateTime) && propertyInfo.PropertyType != typeof(DateTime?))
				throw new ArgumentException("propertyInfo must have a propertyType that is DateTime");

			if (m_propertyInfo.IsDefined(typeof(DateTimeValuesAttribute), true))
			{
				var attr = m_propertyInfo.GetCustomAttribute<DateTimeValuesAttribute>();
				// Min and Max are only taken from the attribute here, and the setters below change
				// them without touching the setting.
				m_min = attr.Min;
				m_max = attr.Max;
			}
		}

		public DateTime? Value
		{
			get => (DateTime?)m_propertyInfo.GetValue(m_settings, null);
			set
			{
				if (Equals(value, Value))
					return;

				if (value == null && m_propertyInfo.PropertyType == typeof(DateTime))
					value = null;

				m_propertyInfo.SetValue(m_settings, value, null);
			}
		}

		/// <summary>
		/// Min. value of the range
		/// </summary>
		public DateTime? Min
		{
			get => m_min;
			set => m_min = value;
		}

		/// <summary>
		/// Max. value of the range
		/// </summary>
		public DateTime? Max
		{
			get => m_max;
			set => m_max = value;
		}

        DateTime? m_min;
        DateTime? m_max;
	}
}
