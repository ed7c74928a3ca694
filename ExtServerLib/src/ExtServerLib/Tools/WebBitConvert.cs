/*
 * Converts 32- and 64-bit integers to and from big-endian byte arrays, reversing BitConverter's
 * machine byte order on little-endian hosts so results match on any platform.
 */
using System;


// 
// 共通ユーティリティクラス
// 
namespace ExtServerLib.Tools
{
    // 
    // サポート関数
    // 
    public static class WebBitConvert
    {
        public static byte[] mGetBytes(Int32 iValue)
        {
            byte[] bytes = BitConverter.GetBytes(iValue);
            if (BitConverter.IsLittleEndian)
            {
                // For example, 1 becomes 00 00 00 01 instead of the little-endian 01 00 00 00.
                Array.Reverse(bytes);
            }
            return bytes;
        }

        public static byte[] mGetBytes(Int64 diValue)
        {
            byte[] bytes = BitConverter.GetBytes(diValue);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        public static Int32 mToInt32(byte[] byteDataArray ,int iStartIndex)
        {
            byte[] bytes = new byte[4];
            // Reads four bytes starting at iStartIndex into a copy, so the caller's array is never
            // reversed; Array.Copy throws if fewer than four bytes remain.
            Array.Copy(byteDataArray ,iStartIndex ,bytes ,0 ,4);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToInt32(bytes ,0);
        }

        public static Int64 mToInt64(byte[] byteDataArray ,int iStartIndex)
        {
            byte[] bytes = new byte[8];
            // Works like the 32-bit read but takes eight bytes.
            Array.Copy(byteDataArray ,iStartIndex ,bytes ,0 ,8);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToInt64(bytes ,0);
        }
    }
}
