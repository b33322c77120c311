// Stand-in for Reflex.Attributes (Reflex DI replacement, not Reflex).
using System;

namespace Reflex.Attributes
{
    /// <summary>Marks a field, property or method that the container fills after construction.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InjectAttribute : Attribute { }
}
