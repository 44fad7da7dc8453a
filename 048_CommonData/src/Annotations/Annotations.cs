using System;
namespace Common.Data.Annotations
{
    /// <summary>
    /// Indicates that marked element should be localized or not
    /// </summary>
    /// <example><code>
    /// [LocalizationRequiredAttribute(true)]
    /// class Foo {
    ///   string str = "my string"; // Warning: Localizable string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form means localization is required, the same as passing true.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) { }

        /// <summary>
        /// Required can be set only here, so a given instance never changes its answer after
        /// construction.
        /// </summary>
        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        [UsedImplicitly]
        public bool Required { get; private set; }

        /// <summary>
        /// Determines whether the given object is a localization attribute with the same Required value
        /// </summary>
        public override bool Equals(object obj)
        {
            // The "as" cast gives null for any other type, so Equals returns false for
            // non-matching types and for null instead of throwing.
            var attribute = obj as LocalizationRequiredAttribute;

            // Only Required is compared, so any two instances with the same flag are equal.
            return attribute != null && attribute.Required == Required;
        }

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Indicates that marked method builds string by format pattern and (optional) arguments.
    /// Parameter, which contains format string, should be given in constructor.
    /// The format string should be in <see cref="string.Format(IFormatProvider, string, object[])"/>-like form
    /// </summary>
    /// <example><code>
    /// [StringFormatMethod("message")]
    /// void ShowError(string message, params object[] args) { /* do something */ }
    /// 
    /// void Foo() {
    ///   ShowError("Failed : {0}"); // Warning: Non-existing argument in format string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <param name="formatParameterName">
        /// Specifies which parameter of an annotated method should be treated as format-string
        /// </param>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // This stores the name of the method's parameter that holds the format string, not the
            // format string itself.
            FormatParameterName = formatParameterName;
        }

        [UsedImplicitly]
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked parameter takes the name of one of the calling method's parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    /// <summary>
    /// Indicates that the marked parameter is restricted (constrained) to a class to which applies
    /// the specified <see cref="System.Attribute"/> class.
    /// </summary>
    /// <example>
    /// <code>
    /// using System;
    ///
    /// static class Helpers {
    ///   [Obsolete]
    ///   public static void Deprecated &lt;[BaseTypeRequired(typeof(Attribute))] TEntry&gt;() { }
    /// }
    ///
    /// class SomeClass { }
    ///
    /// Helpers.Deprecated&lt;SomeClass&gt;(); // error: 'SomeClass' doesn't inherit 'System.Attribute'
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <param name="baseType">Specifies the type that all constraint classes are required to inherit from.</param>
        public BaseTypeRequiredAttribute(Type baseType)
        {
            // Each instance carries exactly one base type. Because the class allows multiple uses,
            // a class lists several base types by repeating the attribute.
            BaseTypes = new[] {baseType};
        }

        /// <summary>
        /// Specifies all constraint classes are required to inherit from any of types from this array.
        /// </summary>
        public Type[] BaseTypes { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked symbol is used implicitly (e.g. via reflection, in external library),
    /// so this symbol will not be marked as unused (as well as by other usage inspections).
    /// </summary>
    [MeansImplicitUse]
    public sealed class PublicAPIAttribute : Attribute
    {
        /// <summary>
        /// Neither constructor stores anything, so both forms mark a symbol in the same way.
        /// </summary>
        public PublicAPIAttribute() { }

        /// <summary>
        /// The comment argument is accepted for readability only and is discarded.
        /// </summary>
        public PublicAPIAttribute(string comment) { }
    }

    /// <summary>
    /// Indicates that the marked parameter is fully consumed while the called method runs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute { }

    /// <summary>
    /// Indicates that the marked method makes no observable state changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute { }

    /// <summary>
    /// Marks a parameter that takes the name of an MVC master page.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute { }

    /// <summary>
    /// Marks a parameter that takes the model type of an MVC view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute { }

    /// <summary>
    /// Marks a parameter or method that refers to an MVC partial view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute { }

    /// <summary>
    /// Turns off view reference checks for the marked class or method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute { }

    /// <summary>
    /// Marks a parameter that takes the name of an MVC display template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute { }

    /// <summary>
    /// Marks a parameter that takes the name of an MVC editor template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute { }

    /// <summary>
    /// Marks a parameter or method that refers to an MVC view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute { }

    /// <summary>
    /// Marks a property or parameter that selects an MVC action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute { }

    /// <summary>
    /// Marks a parameter or method that refers to a Razor section.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute { }
}
