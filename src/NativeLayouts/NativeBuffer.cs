/*
 * Lays out a 24-byte native value that is only touched through raw pointers by two static helpers,
 * which pass it on to Module1 calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NativeLayouts
{
    /// <summary>
    /// C++ 標準ライブラリにて std::string, std::vector を .NET にて実装するために必要な構造体です。
    /// std::string/std::vector の実装に仕様変更があった場合は、それに合わせてこの構造体の定義も合わせる必要があります。
    /// 
    /// std::string/std::vector の定義上、オブジェクト自体を固定アドレスでメモリに配置する必要があるため、
    /// Marshal.AllocHGlobal() よりアロケートしたメモリ空間に配置する必要があります。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [UnsafeValueType]
    [NativeCppClass]
    internal unsafe struct NativeBuffer
    {
        /// <summary>
        /// Clears the destination's ints at offsets 16 and 20 before the Module1 calls, which get
        /// false here where Release passes true.
        /// </summary>
        [SpecialName]
        public static void CopyFrom( NativeBuffer* A_0, NativeBuffer* A_1 )
        {
            *(int *) ( (nint) A_0 + 16 ) = 0;
            *(int *) ( (nint) A_0 + 20 ) = 0;
            Module1.lg( A_0, false, 0u );
            Module1.lf( A_0, A_1, 0u, UInt32.MaxValue );
        }

        [SpecialName]
        public static void Release( NativeBuffer* A_0 )
        {
            Module1.lg( A_0, true, 0u );
        }
    }
}
