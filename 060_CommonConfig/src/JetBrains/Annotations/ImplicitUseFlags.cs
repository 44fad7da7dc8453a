using System;

namespace JetBrains.Annotations
{
    /// <summary>
    /// ImplicitUseKindFlags
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>
        /// Access
        /// </summary>
        Access = 1,
        /// <summary>
        /// Assign
        /// </summary>
        Assign = 2,
        /// <summary>
        /// InstantiatedWithFixedConstructorSignature
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        /// InstantiatedNoFixedConstructorSignature
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// ImplicitUseTargetFlags
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default
        /// </summary>
        Default = Itself,
        /// <summary>
        /// Itself
        /// </summary>
        Itself = 1,
        /// <summary>
        /// Members
        /// </summary>
        Members = 2,
        /// <summary>
        /// WithMembers
        /// </summary>
        WithMembers = Itself | Members
    }
}
