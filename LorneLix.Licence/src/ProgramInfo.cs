/*
 * Names a program and its version, serialised as "PIN" and "PIV", with casts to and from the
 * InstalledSoftwareLicensing_v2 type. Two instances are equal when both strings match exactly.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LorneLix.Licence
{
    [Serializable]
    public class ProgramInfo : IEquatable<ProgramInfo>
    {
        #region Public properties

        [XmlElement(Form = XmlSchemaForm.Unqualified, ElementName = "PIN")]
        public string Name { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, ElementName = "PIV")]
        public string Version { get; set; }

        #endregion

        #region Public operators

        /// <summary>
        /// Implicit, so a ProgramInfo can be passed directly wherever the v2 type is expected.
        /// </summary>
        public static implicit operator InstalledSoftwareLicensing_v2.ProgramInfo(ProgramInfo programInfo)
        {
            return new InstalledSoftwareLicensing_v2.ProgramInfo {Name = programInfo.Name, Version = programInfo.Version};
        }

        public static explicit operator ProgramInfo(InstalledSoftwareLicensing_v2.ProgramInfo programInfo)
        {
            return new ProgramInfo { Name = programInfo.Name, Version = programInfo.Version };
        }

        #endregion

        #region Equals and GetHashCode

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            // Exact runtime types must match, so an instance of a derived type never equals a base
            // ProgramInfo.
            if (GetType() != obj.GetType()) return false;
            ProgramInfo other = (ProgramInfo)obj;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes only Name, which equal objects always share. A null Name makes this throw.
            return Name.GetHashCode();
        }

        public bool Equals(ProgramInfo other)
        {
            return this == other;
        }

        public static bool operator ==(ProgramInfo a, ProgramInfo b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;

            // string.Equals is ordinal and case-sensitive, so "App" with "1.0" differs from "app"
            // with "1.0". The left operand's Name and Version must be non-null.
            if (!a.Name.Equals(b.Name)) return false;
            if (!a.Version.Equals(b.Version)) return false;
            return true;
        }

        public static bool operator !=(ProgramInfo a, ProgramInfo b)
        {
            return !(a == b);
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // For a Name of "App" and a Version of "1.2" this gives "App v1.2".
            return string.Format("{0} v{1}", Name, Version);
        }
        
        #endregion
    }
}
