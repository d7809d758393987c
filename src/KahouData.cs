using System;
using System.Collections.Generic;
using System.IO;

internal partial class KahouData
{
    /// <summary>
    /// The lists are filled in parallel, so one index refers to the same treasure in each list.
    /// </summary>
    public List<string> lstStrFullName;
    public List<string> lstStrRubyYomi;
    public List<string> lstStrRetsuden;
    public List<string> lstStrBornEtc;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public KahouData()
    {
        lstStrFullName = new List<string>();
        lstStrRubyYomi = new List<string>();
        lstStrBornEtc = new List<string>();
        lstStrRetsuden = new List<string>();
        // Runs after the lists are created, since the import fills them.
        KahouData_Import();
    }

    /// <summary>
    /// Reads the heirloom entries of Message.n6p in the working folder.
    /// </summary>
    private void KahouData_Import()
    {
        byte[] data = File.ReadAllBytes("Message.n6p");
        RetsudenFile.ReadEntries(data, 4, BitConverter.ToInt32(data, 0), 0, lstStrFullName, lstStrRubyYomi, lstStrBornEtc, lstStrRetsuden);
    }

    /// <summary>
    /// Writes the heirlooms into Message.n6p in the working folder, and keeps its castle part as it is.
    /// </summary>
    public void AllSaveToMessageN6P()
    {
        byte[] data = File.ReadAllBytes("Message.n6p");
        int nCastleStart = RetsudenFile.GetMessageCastleStart(data);
        using (FileStream fs = File.Create("Message.n6p"))
        {
            fs.Write(BitConverter.GetBytes(lstStrFullName.Count), 0, 4);
            RetsudenFile.WriteEntries(fs, 0, lstStrFullName.Count, lstStrFullName, lstStrRubyYomi, lstStrBornEtc, lstStrRetsuden);
            fs.Write(data, nCastleStart, data.Length - nCastleStart);
        }
    }
}
