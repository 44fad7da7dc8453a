/*
 * Defines attribute classes in the JetBrains.Annotations namespace that act as markers or carry a
 * small value. None of them does more than store constructor arguments, apart from the equality
 * check on LocalizationRequiredAttribute. Their AttributeUsage settings limit where each may be
 * applied and whether it may repeat.
 */
using System;

namespace JetBrains.Annotations {
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class LocalizationRequiredAttribute : Attribute {
		/// <summary>
		/// Chains to the bool constructor, so a bare [LocalizationRequired] means Required is true.
		/// </summary>
		public LocalizationRequiredAttribute() : this(true) {
		}

		public LocalizationRequiredAttribute(bool required) {
			Required = required;
		}

		[UsedImplicitly]
		public bool Required { get; private set; }

		/// <summary>
		/// Two instances are equal only when the other object is also this attribute and has the
		/// same Required value; null or any other type compares unequal.
		/// </summary>
		public override bool Equals(object obj) {
			var attribute = obj as LocalizationRequiredAttribute;
			return attribute != null && attribute.Required == Required;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}

	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class StringFormatMethodAttribute : Attribute {
		public StringFormatMethodAttribute(string formatParameterName) {
			FormatParameterName = formatParameterName;
		}

		[UsedImplicitly]
		public string FormatParameterName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	public sealed class InvokerParameterNameAttribute : Attribute {
	}

	/// <summary>
	/// The attribute is applied to its own class, and AllowMultiple lets several base types be
	/// required through repeated use.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	[BaseTypeRequired(typeof(Attribute))]
	public sealed class BaseTypeRequiredAttribute : Attribute {
		public BaseTypeRequiredAttribute(Type baseType) {
			// Each use names one type, which is wrapped in a one-element array.
			BaseTypes = new[] { baseType };
		}

		public Type[] BaseTypes { get; private set; }
	}

	/// <summary>
	/// With no AttributeUsage of its own, the language defaults apply: all targets, not repeatable,
	/// inherited.
	/// </summary>
	[MeansImplicitUse]
	public sealed class PublicAPIAttribute : Attribute {
		public PublicAPIAttribute() {
		}

		public PublicAPIAttribute(string comment) {
		}
	}

	[AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
	public sealed class InstantHandleAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public sealed class PureAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcMasterAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcModelTypeAttribute : Attribute {
	}

	/// <summary>
	/// Derives from PathReferenceAttribute rather than Attribute directly, so it takes on that
	/// type's members; AspMvcViewAttribute does the same.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute {
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class AspMvcSupressViewErrorAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcDisplayTemplateAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcEditorTemplateAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcViewAttribute : PathReferenceAttribute {
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
	public sealed class AspMvcActionSelectorAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
	public sealed class RazorSectionAttribute : Attribute {
	}
}
