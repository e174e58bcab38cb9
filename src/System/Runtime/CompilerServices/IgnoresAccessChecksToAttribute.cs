// Allows access to private members of Assembly-CSharp without relying on reflection

using System.Runtime.CompilerServices;

[assembly: IgnoresAccessChecksTo("Assembly-CSharp")]
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here because the runtime checks this attribute by name but .NET Standard does not
    /// ship it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName) {}
    }
}
