namespace Taxi.Annotations
{
    using System;
    using JetBrains.Annotations;

    #region ItemNotNull/ItemCanBeNull attributes

    /// <summary>
    /// ItemNotNull attribute indicates that collection element is never null.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Field | global::System.AttributeTargets.Parameter | global::System.AttributeTargets.Property | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Method)]
    public sealed class ItemNotNullAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemNotNullAttribute"/> class.
        /// </summary>
        public ItemNotNullAttribute() { }
    }

    /// <summary>
    /// ItemCanBeNull attribute indicates that collection element can be null.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Field | global::System.AttributeTargets.Parameter | global::System.AttributeTargets.Property | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Method)]
    public sealed class ItemCanBeNullAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemCanBeNullAttribute"/> class.
        /// </summary>
        public ItemCanBeNullAttribute() { }
    }

    #endregion

    /// <summary>
    /// This is a pure marker with no state, so only its presence carries meaning. It can be placed
    /// on an assembly, class, interface or struct, but not on single members.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly | global::System.AttributeTargets.Class | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Struct)]
    public sealed class ImplicitNotNullAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImplicitNotNullAttribute"/> class.
        /// </summary>
        public ImplicitNotNullAttribute() { }
    }

    /// <summary>
    /// This marker has no state and can be placed only on parameters.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvokerParameterNameAttribute"/> class.
        /// </summary>
        public InvokerParameterNameAttribute() { }
    }

    /// <summary>
    /// Indicates that marked element should be localized or not.
    /// </summary>
    /// <example>
    /// <code>
    /// [LocalizationRequiredAttribute(true)]
    /// class Foo {
    ///   string str = "my string"; // Warning: Localizable string
    /// }
    /// </code>
    /// </example>
    [global::System.AttributeUsage(global::System.AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationRequiredAttribute"/> class.
        /// </summary>
        public LocalizationRequiredAttribute()
            : this(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationRequiredAttribute"/> class.
        /// </summary>
        /// <param name="required">If <c>true</c> element should be localized.</param>
        public LocalizationRequiredAttribute(bool required)
        {
            // The setter is private, so the flag is fixed once the attribute is built. The
            // parameterless constructor passes true, so a bare [LocalizationRequired] means
            // Required is true, and only [LocalizationRequired(false)] turns it off.
            Required = required;
        }

        /// <summary>
        /// Gets a value indicating whether element should be localized.
        /// <value><c>true</c> if element should be localized; otherwise, <c>false</c>.</value>
        /// </summary>
        public bool Required { get; private set; }
    }

    /// <summary>
    /// AllowMultiple is left at its default of false, so a type carries this marker at most once.
    /// It can be placed only on classes, interfaces and structs.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Struct)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CannotApplyEqualityOperatorAttribute"/> class.
        /// </summary>
        public CannotApplyEqualityOperatorAttribute() { }
    }

    /// <summary>
    /// When applied to a target attribute, specifies a requirement for any type marked
    /// with the target attribute to implement or inherit specific type or types.
    /// </summary>
    /// <example>
    /// <code>
    /// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
    /// public class ComponentAttribute : Attribute 
    /// {}
    /// 
    /// [Component] // ComponentAttribute requires implementing IComponent interface
    /// public class MyComponent : IComponent
    /// {}
    /// </code>
    /// </example>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTypeRequiredAttribute"/> class.
        /// </summary>
        /// <param name="baseType">Specifies which types are required.</param>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            // The setter is private, so each instance keeps one required type for its whole life.
            // AllowMultiple = true lets one class carry several of these attributes, one instance
            // per required type. The class is itself marked with
            // BaseTypeRequired(typeof(Attribute)), so it states the rule it expresses.
            BaseType = baseType;
        }

        /// <summary>
        /// Gets the required type.
        /// </summary>
        [NotNull]
        public Type BaseType { get; private set; }
    }

    /// <summary>
    /// This marker has no state and, like InvokerParameterName, can be placed only on parameters.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstantHandleAttribute"/> class.
        /// </summary>
        public InstantHandleAttribute() { }
    }

    /// <summary>
    /// Indicates that a method does not make any observable state changes.
    /// The same as <c>System.Diagnostics.Contracts.PureAttribute</c>.
    /// </summary>
    /// <example>
    /// <code>
    /// [Pure] int Div(int x, int y) {
    ///  x / y; 
    /// // Warning: Expression is ignored 
    /// // except for exception raising 
    /// // and may be 
    /// // safely removed
    /// }
    /// </code>
    /// </example>
    [global::System.AttributeUsage(global::System.AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PureAttribute"/> class.
        /// </summary>
        public PureAttribute() { }
    }
}
