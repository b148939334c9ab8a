/*
 * Bit-flag helpers over 64-bit integers. EnumHelper tests, sets and clears bits with plain AND, OR
 * and AND-NOT. IntPtrEnumHelper applies the same operations to IntPtr values by widening them with
 * ToInt64 and wrapping the result in a new IntPtr.
 */
using System;

namespace tcshext.Service
{
    internal static class IntPtrEnumHelper
    {
        public static bool HasFlags( IntPtr val, object flag )
        {
            // flag must be a boxed long; unboxing a boxed int or enum value to long throws
            // InvalidCastException.
            return EnumHelper.HasFlag( val.ToInt64(), (long)flag );
        }

        public static IntPtr SetFlag( IntPtr val, object flag )
        {
            return new IntPtr( EnumHelper.SetFlag( val.ToInt64(), (long)flag ) );
        }

        public static IntPtr UnsetFlag( IntPtr val, object flag )
        {
            return new IntPtr( EnumHelper.UnsetFlag( val.ToInt64(), (long)flag ) );
        }
    }
    internal static class EnumHelper
    {
        public static bool HasFlag( long val, long flag )
        {
            // True only when every bit of flag is set: val 6 with flag 2 is true, with flag 3
            // false, and a zero flag is always true.
            return ( val & flag ) == flag;
        }

        public static long SetFlag( long val, long flag )
        {
            return val | flag;
        }

        public static long UnsetFlag( long val, long flag )
        {
            return val & ~flag;
        }
    }
}
