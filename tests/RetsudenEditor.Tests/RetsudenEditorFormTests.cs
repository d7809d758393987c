/*
 * Tests drive the editor form from outside by reading its private fields through reflection and by
 * raising key events on its boxes. Each test copies the .n6p files from the test output folder
 * into a fresh temporary folder and makes it the working directory before opening the form, so
 * what a test saves stays inside that copy. Restart disposes the form and opens a new one, which
 * lets a test check what a save left on disk. The tests cover the tab lists, regex search with
 * wrap-around, name edits, single-slot import and export, adding and deleting blocks of fifty
 * slots, and saving each tab.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

// The tests change the working directory, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the form as Main does, in its own copy of the stand-in game folder.
/// </summary>
public class RetsudenEditorFormTests : IDisposable
{
    /// <summary>
    /// Captured when the test object is built, so Dispose can put back the directory the runner
    /// started in.
    /// </summary>
    private string strOldDirectory = Environment.CurrentDirectory;
    private RetsudenEditorForm form;

    public RetsudenEditorFormTests()
    {
        // A random name per test keeps one test's saved files out of another's folder.
        string strGameDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(strGameDirectory);
        foreach (string strFile in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.n6p"))
        {
            File.Copy(strFile, Path.Combine(strGameDirectory, Path.GetFileName(strFile)));
        }
        // This is set before Restart because the form is created after it and must see the copied
        // files.
        Environment.CurrentDirectory = strGameDirectory;
        Restart();
    }

    public void Dispose()
    {
        form.Dispose();
        Environment.CurrentDirectory = strOldDirectory;
    }

    private void Restart()
    {
        // The null-conditional is needed because the constructor's first call has no form to
        // dispose yet.
        form?.Dispose();
        form = new RetsudenEditorForm();
        // Show creates the window and its controls, as Application.Run does in Main, so the tests
        // act on a live form.
        form.Show();
    }

    private T Get<T>(string strName)
    {
        // A name that matches no private instance field makes GetField return null, so GetValue
        // throws NullReferenceException, and a wrong T throws InvalidCastException.
        return (T)typeof(RetsudenEditorForm).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private void ShowTab(int index)
    {
        Get<TabControl>("tcRE").SelectedIndex = index;
    }

    private static void Press(TextBox tb, Keys key)
    {
        // OnKeyDown is protected on Control, so it is reached by reflection; it raises the box's
        // KeyDown handlers without the box needing focus.
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tb, new object[] { new KeyEventArgs(key) });
    }

    private string[] CastleLabels()
    {
        // Only top-level nodes are read, so any child nodes are left out of the labels.
        return Get<TreeView>("tvCastleList").Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
    }

    [Fact]
    public void StartListsEachTabAndShowsItsFirstEntry()
    {
        Assert.Equal("列伝エディタ", form.Text);
        // The tab order gives the indexes ShowTab uses: 0 for warlords, 1 for heirlooms, 2 for
        // castles.
        Assert.Equal(new[] { "武将列伝", "家宝列伝", "城列伝" }, Get<TabControl>("tcRE").TabPages.Cast<TabPage>().Select(tp => tp.Text));
        // Warlord rows carry a four-digit index, while heirloom and castle rows carry three
        // digits.
        Assert.Equal("0004 - 北条氏康", Get<ListBox>("lbBushouList").Items[4]);
        Assert.Equal(new object[] { "000 - 九十九髪茄子", "001 - 日本号", "002 - 平蜘蛛" }, Get<ListBox>("lbKahouList").Items.Cast<object>());
        Assert.Equal(new[] { "000 - 安土城", "001 - 小田原城", "002 - 春日山城" }, CastleLabels());
        Assert.Equal("織田信長", Get<TextBox>("tbBushouFullName").Text);
        Assert.Equal("九十九髪茄子", Get<TextBox>("tbKahouFullName").Text);
        Assert.Equal("安土城", Get<TextBox>("tbCastleFullName").Text);
        // The icon and the panel background are the placeholders of the resource set.
        Assert.Equal(System.Drawing.Color.FromArgb(0x58, 0x48, 0x30), form.Icon.ToBitmap().GetPixel(0, 0));
        Assert.Equal(new System.Drawing.Size(340, 140), Get<Panel>("plCastleRetsuden").Size);
    }

    [Fact]
    public void FontBoxesListTheInstalledCandidatesAndSetThePanelFields()
    {
        foreach (string strTab in new[] { "Bushou", "Kahou", "Castle" })
        {
            // Each tab's font box lists exactly one candidate, and its retsuden box already uses
            // that font.
            Assert.Equal(new object[] { "ＭＳ 明朝" }, Get<ComboBox>("cbFont" + strTab).Items.Cast<object>());
            Assert.Equal("ＭＳ 明朝", Get<TextBox>("tb" + strTab + "Retsuden").Font.Name);
        }
    }

    [Fact]
    public void ChoosingAWarlordLoadsItIntoThePanel()
    {
        // Setting SelectedIndex raises the list's change event, which fills the panel boxes from
        // the stored slot.
        Get<ListBox>("lbBushouList").SelectedIndex = 2;
        Assert.Equal("上杉謙信", Get<TextBox>("tbBushouFullName").Text);
        Assert.Equal("ｳｴｽｷﾞｹﾝｼﾝ", Get<TextBox>("tbBushouRubyYomi").Text);
        Assert.Equal("1530～1578", Get<TextBox>("tbBushouBornEtc").Text);
        // The stored line break shows in the box as a CR LF pair.
        Assert.Equal("越後の大名。義を重んじ、\r\n川中島で信玄と戦った。", Get<TextBox>("tbBushouRetsuden").Text);
    }

    [Fact]
    public void SearchFindsTheNextMatchAndWrapsRound()
    {
        ListBox lb = Get<ListBox>("lbBushouList");
        TextBox tbSearch = Get<TextBox>("tbBushouSearch");
        // The text is used as a regex, so the alternation matches rows 2 and 4; from row 0 the
        // button finds 2, F3 goes on to 4, and Return wraps back to 2.
        tbSearch.Text = "謙信|氏康";
        Get<Button>("btnBushouSearch").PerformClick();
        Assert.Equal(2, lb.SelectedIndex);
        Press(tbSearch, Keys.F3);
        Assert.Equal(4, lb.SelectedIndex);
        Press(tbSearch, Keys.Return);
        Assert.Equal(2, lb.SelectedIndex);
        Assert.Equal("上杉謙信", Get<TextBox>("tbBushouFullName").Text);

        // An unclosed bracket finds nothing, as does an empty box.
        tbSearch.Text = "謙信(";
        // A pattern that will not parse is caught and leaves the selection where it was.
        Press(tbSearch, Keys.Return);
        Assert.Equal(2, lb.SelectedIndex);
        tbSearch.Text = "";
        Press(tbSearch, Keys.Return);
        Assert.Equal(2, lb.SelectedIndex);
    }

    [Fact]
    public void NameEditIsStoredRelabelsTheRowAndWidensTheField()
    {
        TextBox tbFullName = Get<TextBox>("tbBushouFullName");
        int nWidth = tbFullName.Width;
        tbFullName.Text = "織田上総介信長";
        Assert.Equal("織田上総介信長", Get<BushouData>("bdBushouData").lstStrFullName[0]);
        Assert.Equal("0000 - 織田上総介信長", Get<ListBox>("lbBushouList").Items[0]);
        Assert.True(tbFullName.Width > nWidth);
        // After widening, the reading box is placed 8 pixels to the right of the name box.
        Assert.Equal(tbFullName.Right + 8, Get<TextBox>("tbBushouRubyYomi").Left);
    }

    [Fact]
    public void ImportReplacesTheSelectedSlot()
    {
        // The file holds the four fields in panel order, each ended by a null character and
        // encoded with code page 932.
        File.WriteAllBytes("one.n6b", Encoding.GetEncoding(932).GetBytes("真田信繁\0ｻﾅﾀﾞﾉﾌﾞｼｹﾞ\01567～1615\0大坂の陣で名を上げた。\0"));
        Get<ListBox>("lbBushouList").SelectedIndex = 3;
        // What 単独取込 does once a file is chosen.
        Get<BushouData>("bdBushouData").GetOneBushouImportData("one.n6b", 3);
        // The import only changes the data lists, so this private method is invoked to refresh the
        // panel boxes and the row label.
        typeof(RetsudenEditorForm).GetMethod("Bushou_BDataToTextBox", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
        Assert.Equal("0003 - 真田信繁", Get<ListBox>("lbBushouList").Items[3]);
        Assert.Equal("1567～1615", Get<TextBox>("tbBushouBornEtc").Text);
        Assert.Equal("大坂の陣で名を上げた。", Get<TextBox>("tbBushouRetsuden").Text);
        // Importing overwrites slot 3 in place, so the count stays at 5.
        Assert.Equal(5, Get<BushouData>("bdBushouData").lstStrFullName.Count);
    }

    [Fact]
    public void ExportedWarlordImportsBackUnchanged()
    {
        BushouData bdBushouData = Get<BushouData>("bdBushouData");
        // Exporting slot 1 and importing it into slot 4 must reproduce all four fields.
        bdBushouData.SetOneBushouExportData("out.n6b", 1);
        bdBushouData.GetOneBushouImportData("out.n6b", 4);
        Assert.Equal(bdBushouData.lstStrFullName[1], bdBushouData.lstStrFullName[4]);
        Assert.Equal(bdBushouData.lstStrRubyYomi[1], bdBushouData.lstStrRubyYomi[4]);
        Assert.Equal(bdBushouData.lstStrBornEtc[1], bdBushouData.lstStrBornEtc[4]);
        Assert.Equal(bdBushouData.lstStrRetsuden[1], bdBushouData.lstStrRetsuden[4]);
    }

    [Fact]
    public void AddAndDeleteFiftySlots()
    {
        ListBox lb = Get<ListBox>("lbBushouList");
        // One press appends fifty slots: 5 + 50 gives 55, and each new slot gets a name built from
        // its index.
        Get<Button>("btnBushouAdds").PerformClick();
        Assert.Equal(55, lb.Items.Count);
        Assert.Equal("0054 - 登録0054", lb.Items[54]);
        Assert.Equal("ﾄｳﾛｸ54", Get<BushouData>("bdBushouData").lstStrRubyYomi[54]);

        // A selection inside the deleted block moves to the highest slot that stays.
        lb.SelectedIndex = 54;
        // Deleting removes the last fifty: 55 − 50 leaves 5, and the selection at 54 drops to 4.
        Get<Button>("btnBushouDels").PerformClick();
        Assert.Equal(5, lb.Items.Count);
        Assert.Equal(5, Get<BushouData>("bdBushouData").lstStrRetsuden.Count);
        Assert.Equal(4, lb.SelectedIndex);

        // With fewer than 51 slots, all but slot 0 go.
        Get<Button>("btnBushouDels").PerformClick();
        // From 5 slots a press leaves only slot 0, and the selection follows it there.
        Assert.Single(Get<BushouData>("bdBushouData").lstStrFullName);
        Assert.Equal(0, lb.SelectedIndex);
    }

    [Fact]
    public void SaveAllWarlordsIsThereAfterARestart()
    {
        Get<TextBox>("tbBushouFullName").Text = "織田信長改";
        // Two adds and one delete go 5 → 55 → 105 → 55, so 55 slots should survive the save.
        Get<Button>("btnBushouAdds").PerformClick();
        Get<Button>("btnBushouAdds").PerformClick();
        Get<Button>("btnBushouDels").PerformClick();
        Get<Button>("btnBushouAllSave").PerformClick();
        Restart();
        ListBox lb = Get<ListBox>("lbBushouList");
        Assert.Equal(55, lb.Items.Count);
        Assert.Equal("0000 - 織田信長改", lb.Items[0]);
        // A generated slot keeps its default life-span text through the save.
        Assert.Equal("????～????", Get<BushouData>("bdBushouData").lstStrBornEtc[54]);
    }

    [Fact]
    public void SavingHeirloomsKeepsTheCastles()
    {
        // The heirloom tab is shown before editing, as a user would see it.
        ShowTab(1);
        Get<TextBox>("tbKahouFullName").Text = "九十九茄子";
        Get<Button>("btnKahouAllSave").PerformClick();
        Restart();
        Assert.Equal("000 - 九十九茄子", Get<ListBox>("lbKahouList").Items[0]);
        Assert.Equal(3, Get<ListBox>("lbKahouList").Items.Count);
        // Saving heirlooms must leave the castle entries as they were on disk, as the restart
        // shows.
        Assert.Equal(new[] { "000 - 安土城", "001 - 小田原城", "002 - 春日山城" }, CastleLabels());
        Assert.Equal("山の上に築かれた城。\r\n越後の要であった。", Get<CastleData>("bdCastleData").lstStrRetsuden[2]);
    }

    [Fact]
    public void SavingCastlesKeepsTheHeirlooms()
    {
        ShowTab(2);
        // Setting SelectedNode raises the tree's select event, which loads that castle into the
        // panel.
        Get<TreeView>("tvCastleList").SelectedNode = Get<TreeView>("tvCastleList").Nodes[1];
        Get<TextBox>("tbCastleRetsuden").Text = "新しい列伝";
        Get<Button>("btnCastleAllSave").PerformClick();
        Restart();
        Assert.Equal("新しい列伝", Get<CastleData>("bdCastleData").lstStrRetsuden[1]);
        Assert.Equal(3, CastleLabels().Length);
        Assert.Equal(new object[] { "000 - 九十九髪茄子", "001 - 日本号", "002 - 平蜘蛛" }, Get<ListBox>("lbKahouList").Items.Cast<object>());
        // The heirloom detail field must survive the castle save unchanged.
        Assert.Equal("茶釜", Get<KahouData>("bdKahouData").lstStrBornEtc[2]);
    }

    [Fact]
    public void ChoosingACastleNodeLoadsItIntoThePanel()
    {
        ShowTab(2);
        Get<TreeView>("tvCastleList").SelectedNode = Get<TreeView>("tvCastleList").Nodes[2];
        Assert.Equal("春日山城", Get<TextBox>("tbCastleFullName").Text);
        Assert.Equal("ｶｽｶﾞﾔﾏｼﾞｮｳ", Get<TextBox>("tbCastleRubyYomi").Text);
        Assert.Equal("山の上に築かれた城。\r\n越後の要であった。", Get<TextBox>("tbCastleRetsuden").Text);
    }

    [Fact]
    public void CastleSearchFindsANodeAndWrapsRound()
    {
        ShowTab(2);
        TreeView tv = Get<TreeView>("tvCastleList");
        Get<TextBox>("tbCastleSearch").Text = "安土|春日山";
        // The search starts after the current node 0, so the first match is node 2; F3 then wraps
        // round to node 0.
        Get<Button>("btnCastleSearch").PerformClick();
        Assert.Same(tv.Nodes[2], tv.SelectedNode);
        Assert.Equal("春日山城", Get<TextBox>("tbCastleFullName").Text);
        Press(Get<TextBox>("tbCastleSearch"), Keys.F3);
        Assert.Same(tv.Nodes[0], tv.SelectedNode);
        Get<TextBox>("tbCastleSearch").Text = "[春日山";
        // An unclosed bracket is not a valid pattern, so F3 leaves node 0 selected.
        Press(Get<TextBox>("tbCastleSearch"), Keys.F3);
        Assert.Same(tv.Nodes[0], tv.SelectedNode);
    }

    [Fact]
    public void CastleNameEditIsStoredAndRelabelsTheNode()
    {
        ShowTab(2);
        Get<TreeView>("tvCastleList").SelectedNode = Get<TreeView>("tvCastleList").Nodes[1];
        // The edit goes to the slot of the selected node, and its label keeps the three-digit
        // index.
        Get<TextBox>("tbCastleFullName").Text = "小田原新城";
        Assert.Equal("小田原新城", Get<CastleData>("bdCastleData").lstStrFullName[1]);
        Assert.Equal("001 - 小田原新城", CastleLabels()[1]);
    }
}
