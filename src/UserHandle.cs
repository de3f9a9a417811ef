using System;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// The former name of an <see cref="Identity"/>, which extends it; every UserHandle the library
    /// makes is an Identity.
    /// </summary>
    [Obsolete("Deprecated since 3.3.0.0. Use Identity instead.")]
    public interface UserHandle
    {
    }
}
