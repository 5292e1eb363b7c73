// Replacement for ReactiveUI.Fody: marks a property whose setter the weaver makes raise its change.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
