using System.Collections.Generic;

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
}
