using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Reads and writes the entries of the game's data files. An entry is its four fields in the order
/// of the lists passed in, each field's Shift_JIS bytes followed by one 0x00 byte.
/// </summary>
internal static class RetsudenFile
{
    private static Encoding encShiftJis = Encoding.GetEncoding(932);

    /// <summary>
    /// Reads at most nCount entries from nPos, stopping at the end of the data, into slot nIndex
    /// onward of the lists (a slot past the end is added), and returns the position after them.
    /// </summary>
    public static int ReadEntries(byte[] data, int nPos, int nCount, int nIndex, params List<string>[] lists)
    {
        for (; nCount > 0 && nPos < data.Length; nCount--, nIndex++)
        {
            foreach (List<string> lst in lists)
            {
                int nEnd = Array.IndexOf(data, (byte)0, nPos);
                string strField = encShiftJis.GetString(data, nPos, nEnd - nPos);
                if (nIndex < lst.Count)
                {
                    lst[nIndex] = strField;
                }
                else
                {
                    lst.Add(strField);
                }
                nPos = nEnd + 1;
            }
        }
        return nPos;
    }

    /// <summary>
    /// Writes slots nIndex to nIndex + nCount - 1 of the lists as entries.
    /// </summary>
    public static void WriteEntries(Stream stream, int nIndex, int nCount, params List<string>[] lists)
    {
        for (int index = nIndex; index < nIndex + nCount; index++)
        {
            foreach (List<string> lst in lists)
            {
                byte[] bytes = encShiftJis.GetBytes(lst[index]);
                stream.Write(bytes, 0, bytes.Length);
                stream.WriteByte(0);
            }
        }
    }

    /// <summary>
    /// Message.n6p holds the heirloom count (4 bytes, little-endian), the heirloom entries, then the
    /// castle entries to its end. This returns where the castle entries start.
    /// </summary>
    public static int GetMessageCastleStart(byte[] data)
    {
        List<string> lstSkip = new List<string>();
        return ReadEntries(data, 4, BitConverter.ToInt32(data, 0), 0, lstSkip, lstSkip, lstSkip, lstSkip);
    }
}
