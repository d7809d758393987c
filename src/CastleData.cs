using System.Collections.Generic;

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
    /// Always returns 0 and never reads either argument.
    /// </summary>
    public int GetOneCastleImportData(string managedFilePath,int iSelectedIndex)
    {
        return 0;
    }
}
