using System;
using SolvaRel.Common;

namespace SolvaRel.Service
{
    /// <summary>
    /// 资源ID。A resource id: the GUID string that names a resource in a repo. Converts from a
    /// string and back, and compares by its text.
    /// </summary>
    public readonly struct VelnoTixId : IEquatable<VelnoTixId>
    {
        private readonly string _id;

        public VelnoTixId(string id)
        {
            _id = id;
        }

        /// <summary>
        /// A new id from a freshly generated GUID.
        /// </summary>
        public static VelnoTixId New()
        {
            return new VelnoTixId(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Only an id in GUID form is valid.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(_id) && _id.IsResourceId();
        }

        public bool Equals(VelnoTixId other)
        {
            return string.Equals(_id, other._id, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is VelnoTixId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return _id != null ? _id.GetHashCode() : 0;
        }

        public override string ToString()
        {
            return _id ?? string.Empty;
        }

        public static bool operator ==(VelnoTixId left, VelnoTixId right) => left.Equals(right);

        public static bool operator !=(VelnoTixId left, VelnoTixId right) => !left.Equals(right);

        public static implicit operator VelnoTixId(string id) => new VelnoTixId(id);

        public static explicit operator string(VelnoTixId id) => id.ToString();
    }
}
