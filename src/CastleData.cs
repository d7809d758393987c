using System.Collections.Generic;
using System.IO;

public class LegacyBridge
{
    public LegacyBridge()
    {
    }
}

internal partial class CastleData
{
    /// <summary>
    /// The lists are filled in parallel, so one index refers to the same castle in each list.
    /// </summary>
    public List<string> lstStrFullName;
    public List<string> lstStrRubyYomi;
    public List<string> lstStrRetsuden;
    public List<string> lstStrBornEtc;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public CastleData()
    {
        lstStrFullName = new List<string>();
        lstStrRubyYomi = new List<string>();
        lstStrBornEtc = new List<string>();
        lstStrRetsuden = new List<string>();
        // Runs after the lists are created, since the import fills them.
        CastleData_Import();
    }

    /// <summary>
    /// Reads the castle entries of Message.n6p in the working folder, which follow its heirlooms.
    /// </summary>
    private void CastleData_Import()
    {
        byte[] data = File.ReadAllBytes("Message.n6p");
        RetsudenFile.ReadEntries(data, RetsudenFile.GetMessageCastleStart(data), int.MaxValue, 0, lstStrFullName, lstStrRubyYomi, lstStrBornEtc, lstStrRetsuden);
    }

    /// <summary>
    /// Writes the castles into Message.n6p in the working folder, and keeps its heirloom part as it is.
    /// </summary>
    public void AllSaveToMessageN6P()
    {
        byte[] data = File.ReadAllBytes("Message.n6p");
        using (FileStream fs = File.Create("Message.n6p"))
        {
            fs.Write(data, 0, RetsudenFile.GetMessageCastleStart(data));
            RetsudenFile.WriteEntries(fs, 0, lstStrFullName.Count, lstStrFullName, lstStrRubyYomi, lstStrBornEtc, lstStrRetsuden);
        }
    }

    /// <summary>
    /// Always returns 0 and never reads either argument.
    /// </summary>
    public int GetOneCastleImportData(string managedFilePath,int iSelectedIndex)
    {
        return 0;
    }
}
