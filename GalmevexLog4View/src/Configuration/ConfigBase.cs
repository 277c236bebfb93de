using System;
using System.Runtime.Serialization;

namespace Galmevex.Log4View.Configuration
{
    /// <summary>
    /// Base of the items that configurations hold in a <see cref="ConfigList{T}" />.
    /// </summary>
    [Serializable, DataContract]
    public abstract class ConfigBase<T> where T : ConfigBase<T>
    {
    }
}
