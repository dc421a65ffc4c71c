// Stand-in for the MathCore library: the code annotation that marks a value that must not be null.
// It only documents; nothing checks it.
namespace MathCore.Annotations
{
    using System;

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
