#region Utils
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Denotes a static class that contains extension methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ExtensionAttribute : Attribute
    { } 
}
#endregion
