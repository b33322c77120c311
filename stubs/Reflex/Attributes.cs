// Stand-in for Reflex.Attributes (Reflex DI replacement, not Reflex).
using System;

namespace Reflex.Attributes
{
    /// <summary>Marks a field that the container fills after construction.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InjectAttribute : Attribute { }
}
