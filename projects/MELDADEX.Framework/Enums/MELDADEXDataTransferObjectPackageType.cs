/*
 * Open-ended enum-like type: any int converts implicitly to a new instance, and equality, hashing
 * and text all use the wrapped integer, so an instance built from 2 equals Handshake. JSON goes
 * through a custom converter.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Converters;
using MELDADEX.Framework.Logger;

namespace MELDADEX.Framework.Enums
{
    [JsonConverter(typeof(MELDADEXDataTransferObjectPackageTypeJsonConverter))]
    public class MELDADEXDataTransferObjectPackageType
    {
        protected int InternalValue { get; set; }

        public static readonly MELDADEXDataTransferObjectPackageType None = 0;
        public static readonly MELDADEXDataTransferObjectPackageType All = 1;
        public static readonly MELDADEXDataTransferObjectPackageType Handshake = 2;

        public static implicit operator MELDADEXDataTransferObjectPackageType(int value)
        {
            return new MELDADEXDataTransferObjectPackageType() { InternalValue = value };
        }

        /// <summary>
        /// Converting a null instance to int throws NullReferenceException.
        /// </summary>
        public static implicit operator int(MELDADEXDataTransferObjectPackageType value)
        {
            return value.InternalValue;
        }

        public static bool operator ==(MELDADEXDataTransferObjectPackageType left, MELDADEXDataTransferObjectPackageType right)
        {
            // The null-conditional reads make two nulls equal and make null unequal to every
            // instance, including one that holds 0.
            return left?.InternalValue == right?.InternalValue;
        }

        public static bool operator !=(MELDADEXDataTransferObjectPackageType left, MELDADEXDataTransferObjectPackageType right)
        {
            return left?.InternalValue != right?.InternalValue;
        }

        public override string ToString()
        {
            return InternalValue.ToString();
        }

        /// <summary>
        /// Instances compare by value, not by reference, and GetHashCode returns the integer so
        /// that equal values hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            var obj2 = obj as MELDADEXDataTransferObjectPackageType;
            if (obj2 == null)
                return false;
            return InternalValue == obj2.InternalValue;
        }

        public override int GetHashCode()
        {
            return InternalValue;
        }
    }
}
