using System.Collections.Generic;
using System.IO;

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

    /// <summary>
    /// Reads the warlord entries of BFile.n6p in the working folder, slot 0 first.
    /// </summary>
    private void BushouData_Import()
    {
        RetsudenFile.ReadEntries(File.ReadAllBytes("BFile.n6p"), 0, int.MaxValue, 0, lstStrFullName, lstStrRubyYomi, lstStrBornEtc, lstStrRetsuden);
    }

    /// <summary>
    /// Reads the one warlord entry of a .n6b file into slot iSelectedIndex and returns the bytes read.
    /// </summary>
    public int GetOneBushouImportData(string managedFilePath, int iSelectedIndex)
    {
        return RetsudenFile.ReadEntries(File.ReadAllBytes(managedFilePath), 0, 1, iSelectedIndex, lstStrFullName, lstStrRubyYomi, lstStrBornEtc, lstStrRetsuden);
    }

    /// <summary>
    /// Writes slot iSelectedIndex as the one warlord entry of a .n6b file.
    /// </summary>
    public void SetOneBushouExportData(string managedFilePath, int iSelectedIndex)
    {
        using (FileStream fs = File.Create(managedFilePath))
        {
            RetsudenFile.WriteEntries(fs, iSelectedIndex, 1, lstStrFullName, lstStrRubyYomi, lstStrBornEtc, lstStrRetsuden);
        }
    }

    /// <summary>
    /// Writes every slot to BFile.n6p in the working folder, in slot order.
    /// </summary>
    public void AllSaveToBFileN6P()
    {
        using (FileStream fs = File.Create("BFile.n6p"))
        {
            RetsudenFile.WriteEntries(fs, 0, lstStrFullName.Count, lstStrFullName, lstStrRubyYomi, lstStrBornEtc, lstStrRetsuden);
        }
    }
}
