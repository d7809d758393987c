using System.Collections.Generic;

internal partial class BushouData
{
    /// <summary>
    /// The four lists are filled in parallel, so one index refers to the same warlord in each list.
    /// </summary>
    public List<string> lstStrFullName;
    public List<string> lstStrRubyYomi;
    public List<string> lstStrBornEtc;
    public List<string> lstStrRetsuden;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public BushouData()
    {
        lstStrFullName = new List<string>();
        lstStrRubyYomi = new List<string>();
        lstStrBornEtc = new List<string>();
        lstStrRetsuden = new List<string>();
        // Runs after the lists are created, since the import fills them.
        BushouData_Import();
    }
}
