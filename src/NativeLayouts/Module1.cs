using System;
using System.Runtime.InteropServices;

namespace NativeLayouts
{
    /// <summary>
    /// The string operations on NativeBuffer. The characters stand in the first 16 bytes or, when
    /// they don't fit, in storage from Marshal.AllocHGlobal whose address stands there instead. The
    /// length (int) is at offset 16 and the capacity (int) at offset 20.
    /// </summary>
    internal static unsafe class Module1
    {
        /// <summary>
        /// Keeps the first newSize characters in the inline bytes, and frees the heap storage when
        /// release is true and the buffer has some.
        /// </summary>
        public static void lg( NativeBuffer* A_0, bool release, uint newSize )
        {
            byte* pBuffer = (byte*) A_0;
            if ( release && *(int*) ( pBuffer + 20 ) > 15 )
            {
                IntPtr pHeap = *(IntPtr*) pBuffer;
                Buffer.MemoryCopy( (void*) pHeap, pBuffer, 16, newSize );
                Marshal.FreeHGlobal( pHeap );
            }
            *(int*) ( pBuffer + 20 ) = 15;
            *(int*) ( pBuffer + 16 ) = (int) newSize;
            pBuffer[newSize] = 0;
        }

        /// <summary>
        /// Makes A_0 hold at most count characters of A_1 from offset, growing it when they don't fit.
        /// </summary>
        public static void lf( NativeBuffer* A_0, NativeBuffer* A_1, uint offset, uint count )
        {
            byte* pDest = (byte*) A_0;
            byte* pSource = (byte*) A_1;
            uint nCount = Math.Min( count, (uint) *(int*) ( pSource + 16 ) - offset );
            if ( *(int*) ( pDest + 20 ) < nCount )
            {
                lg( A_0, true, 0u );
                *(IntPtr*) pDest = Marshal.AllocHGlobal( (int) nCount + 1 );
                *(int*) ( pDest + 20 ) = (int) nCount;
            }
            byte* pDestChars = *(int*) ( pDest + 20 ) > 15 ? *(byte**) pDest : pDest;
            byte* pSourceChars = *(int*) ( pSource + 20 ) > 15 ? *(byte**) pSource : pSource;
            Buffer.MemoryCopy( pSourceChars + offset, pDestChars, nCount, nCount );
            *(int*) ( pDest + 16 ) = (int) nCount;
            pDestChars[nCount] = 0;
        }
    }
}
