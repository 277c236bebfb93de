/*
 * Wraps a Type for data contracts by storing only its assembly qualified name and resolving that
 * name again on conversion back to Type. Equality and hash code compare the stored names.
 */
using System;
using System.Runtime.Serialization;

namespace Galmevex.Log4View.Configuration
{
    /// <summary>
    /// A type that a data contract can hold: it is saved by its assembly qualified name.
    /// </summary>
    [Serializable, DataContract]
    public class SerializableType
    {
        [DataMember]
        private string _typeName;

        public SerializableType(Type type)
        {
            _typeName = type == null ? null : type.AssemblyQualifiedName;
        }

        public static explicit operator SerializableType(Type type)
        {
            return new SerializableType(type);
        }

        public static implicit operator Type(SerializableType type)
        {
            // A null wrapper or name gives null, and Type.GetType also gives null when the name no
            // longer resolves.
            return type == null || type._typeName == null ? null : Type.GetType(type._typeName);
        }

        public override bool Equals(object obj)
        {
            var other = obj as SerializableType;
            return other != null && _typeName == other._typeName;
        }

        public override int GetHashCode()
        {
            return _typeName == null ? 0 : _typeName.GetHashCode();
        }
    }
}
