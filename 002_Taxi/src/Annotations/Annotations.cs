using System;

namespace Taxi.Annotations
{
	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Default combines Access, Assign and InstantiatedWithFixedConstructorSignature, which is
		/// 1 | 2 | 4 = 7.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		/// <summary>Only entity marked with attribute considered used</summary>
		Access = 1,
		/// <summary>Indicates implicit assignment to a member</summary>
		Assign = 2,
		/// <summary>
		/// Indicates implicit instantiation of a type with fixed constructor signature.
		/// That means any unused constructor parameters won't be reported as such.
		/// </summary>
		InstantiatedWithFixedConstructorSignature = 4,
		/// <summary>Indicates implicit instantiation of a type</summary>
		InstantiatedNoFixedConstructorSignature = 8,
	}

	/// <summary>
	/// Specify what is considered to be used implicitly when marked
	/// with <seealso cref="ImplicitUseKindFlags"/>
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Default equals Itself, which is 1.
		/// </summary>
		Default = Itself,
		Itself = 1,
		/// <summary>Members of entity marked with attribute are considered used</summary>
		Members = 2,
		/// <summary>
		/// WithMembers is 1 | 2 = 3.
		/// </summary>
		WithMembers = Itself | Members
	}

	/// <summary>
	/// Because UpdatedContent is 2 | 4 = 6, it includes ModifyExistingContent. A check for
	/// ModifyExistingContent therefore also matches UpdatedContent.
	/// </summary>
	[Flags]
	public enum CollectionAccessType
	{
		/// <summary>Method does not use or modify content of the collection.</summary>
		None = 0,
		/// <summary>Method only reads content of the collection but does not modify it.</summary>
		Read = 1,
		/// <summary>Method can change content of the collection but does not add new elements.</summary>
		ModifyExistingContent = 2,
		/// <summary>Method can add new elements to the collection.</summary>
		UpdatedContent = ModifyExistingContent | 4,
	}

	/// <summary>
	/// These values are fixed explicitly, and they are not flags, so they must not be combined.
	/// </summary>
	public enum AssertionConditionType
	{
		/// <summary>Indicates that the marked parameter should be evaluated to true</summary>
		IS_TRUE = 0,
		/// <summary>Indicates that the marked parameter should be evaluated to false</summary>
		IS_FALSE = 1,
		/// <summary>Indicates that the marked parameter should be evaluated to null value</summary>
		IS_NULL = 2,
		/// <summary>Indicates that the marked parameter should be evaluated to not null value</summary>
		IS_NOT_NULL = 3,
	}
}
