/*
 * Wraps a Java UUID so it can be compared by value against another ComparableUuid or a raw UUID,
 * and can be built implicitly from a string through ToUuid. Equality and hashing delegate to the
 * wrapped UUID.
 */
using Java.Util;
using System;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    public sealed class ComparableUuid
    {
        public UUID Uuid { get; }

        public ComparableUuid(UUID uuid)
        {
            Uuid = uuid ?? throw new ArgumentNullException(nameof(uuid));
        }

        public override bool Equals(object obj)
        {
            // Unwraps a ComparableUuid, else tries obj as a UUID; null or any other type becomes a
            // null UUID and yields false.
            return Equals((obj as ComparableUuid)?.Uuid ?? obj as UUID);
        }

        public bool Equals(UUID o)
        {
            //https://docs.microsoft.com/en-us/dotnet/csharp/programming-guide/statements-expressions-operators/how-to-define-value-equality-for-a-type
            if (o == null)
            {
                return false;
            }

            return o.Equals(Uuid);
        }

        public override int GetHashCode()
        {
            return Uuid.GetHashCode();
        }


        /// <summary>
        /// Accepts a 4-character short form or a full UUID string; other lengths throw
        /// ArgumentException.
        /// </summary>
        public static implicit operator ComparableUuid(string s)
        {
            return s.ToUuid();
        }

        public static bool operator ==(ComparableUuid a, UUID b)
        {
            // Null on either side yields false, so != returns true whenever an operand is null.
            if (a is null || b is null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(ComparableUuid a, UUID b)
        {
            return !(a == b);
        }

        public static bool operator ==(UUID b, ComparableUuid a)
        {
            if (a is null || b is null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(UUID b, ComparableUuid a)
        {
            return !(a == b);
        }
    }
}
