/*
 * Builds a three-page Windows Forms editor for the Bushou, Kahou and Castle entries. Each page
 * pairs a searchable list of numbered labels with four text boxes laid over a background image.
 * Each page's data object holds four parallel string lists (lstStrFullName, lstStrRubyYomi,
 * lstStrBornEtc, lstStrRetsuden) that share one index with the list. Selecting an entry copies its
 * four strings into the boxes, and the boxes' TextChanged handlers write edits straight back at
 * the selected index. Pages are built and filled before their handlers are attached, so the first
 * fill writes nothing back. Saving and single-entry file exchange are handed to the data objects.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;

partial class RetsudenEditorForm : Form {
  /// <summary>
  /// Sets the caption and outer size first, because the tab control and every page are sized from
  /// the client area that follows from them. If any step throws, the form disposes itself and
  /// rethrows, so a half-built form does not keep its controls and fonts.
  /// </summary>
  public RetsudenEditorForm() {
    try {
      Text = "列伝エディタ";
      Width = 530;
      Height = 360;

      SetFormIcon();

      SetTabControl();
    }
    catch (Exception) {
      Dispose(true);
      throw;
    }
  }

  /// <summary>
  /// Looks up the resource set whose base name is the assembly's simple name plus
  /// ".RetsudenEditorRes" and takes its "icon" object. An object of another type makes the cast
  /// throw, and the constructor's handler then disposes the form and rethrows.
  /// </summary>
  public void SetFormIcon() {
    Assembly cAssembly = this.GetType().Assembly;
    Icon resImage = (Icon)(new ResourceManager(cAssembly.GetName().Name + ".RetsudenEditorRes", cAssembly)).GetObject("icon");
    this.Icon = resImage;
  }

  /// <summary>
  /// Builds the three pages in order, attaching each page's handlers only after the page has filled
  /// its text boxes from its data. If handlers were attached first, the first fill would run the
  /// write-back handlers and relabel entries during construction.
  /// </summary>
  public void SetTabControl() {
    tcRE = new TabControl();
    // The size is copied once from the client area, and the default top-left anchor means a later
    // resize of the form leaves the tab control at this size.
    tcRE.Size = this.ClientSize;

    tpBushou_Init();
    Bushou_SetEventHander();

    tpKahou_Init();
    Kahou_SetEventHander();

    tpCastle_Init();
    Castle_SetEventHander();

    tcRE.SelectedIndexChanged += new EventHandler(tcRE_SelectedIndexChanged);

    this.Controls.Add(tcRE);
  }

  public void tcRE_SelectedIndexChanged(Object sender, EventArgs e) {
  }

  /// <summary>
  /// The tab control whose SelectedTab decides which page's font GetStringMeasure uses.
  /// </summary>
  private TabControl tcRE = null;

  private TabPage tpBushou;
  private BushouData bdBushouData;
  private TextBox tbBushouSearch;
  private Button btnBushouSearch;
  private Button btnBushouImport;
  private OpenFileDialog ofdBushouImport;
  private Button btnBushouExport;
  private Button btnBushouAllSave;
  private ListBox lbBushouList;
  /// <summary>
  /// The last list index that was not -1. It is restored whenever the list reports no selection, so
  /// the boxes always show an existing entry.
  /// </summary>
  private int iLastBushouListSelected;
  private Panel plBushouRetsuden;
  private TextBox tbBushouFullName;
  private TextBox tbBushouRubyYomi;
  private TextBox tbBushouBornEtc;
  private TextBox tbBushouRetsuden;
  /// <summary>
  /// The font currently set on the four Bushou boxes. It is owned here and disposed when the font
  /// combo replaces it, and GetStringMeasure reads it.
  /// </summary>
  private Font fontBushou;
  private ComboBox cbFontBushou;
  private Button btnBushouAdds;
  private Button btnBushouDels;

  /// <summary>
  /// Lays out the Bushou page from fixed offsets, then creates the data and fills the list with one
  /// label per entry. Entry 0 is selected, and the boxes are filled and resized to their text.
  /// Every position is derived from the search box or the page edges, so moving the search box
  /// moves the row of buttons and the list with it.
  /// </summary>
  private void tpBushou_Init() {
    this.tpBushou = new TabPage();
    this.tpBushou.Text = "武将列伝";
    this.tpBushou.Size = this.tcRE.ClientSize;

    this.tbBushouSearch = new System.Windows.Forms.TextBox();
    this.tbBushouSearch.Width = 140;
    this.tbBushouSearch.Height = 16;
    this.tbBushouSearch.Left = 10;
    this.tbBushouSearch.Top = 10;

    this.btnBushouSearch = new System.Windows.Forms.Button();
    this.btnBushouSearch.Text = "検索";
    this.btnBushouSearch.Width = 60;
    this.btnBushouSearch.Height = this.tbBushouSearch.Height;
    this.btnBushouSearch.Left = tbBushouSearch.Right + 1;
    this.btnBushouSearch.Top = tbBushouSearch.Top;

    this.btnBushouImport = new System.Windows.Forms.Button();
    this.btnBushouImport.Text = "単独取込";
    this.btnBushouImport.Width = 70;
    this.btnBushouImport.Height = this.tbBushouSearch.Height;
    this.btnBushouImport.Left = this.btnBushouSearch.Right + 30;
    this.btnBushouImport.Top = this.tbBushouSearch.Top;

    this.btnBushouExport = new System.Windows.Forms.Button();
    this.btnBushouExport.Text = "単独出力";
    this.btnBushouExport.Width = 70;
    this.btnBushouExport.Height = this.tbBushouSearch.Height;
    this.btnBushouExport.Left = this.btnBushouImport.Right;
    this.btnBushouExport.Top = this.tbBushouSearch.Top;

    this.btnBushouAllSave = new System.Windows.Forms.Button();
    this.btnBushouAllSave.Text = "全て保存";
    this.btnBushouAllSave.Width = 70;
    this.btnBushouAllSave.Height = this.tbBushouSearch.Height;
    // Right-aligns the button 20 pixels inside the page's right edge. For example, a page Right of
    // 500 gives Left = 500 - 20 - 70 = 410.
    this.btnBushouAllSave.Left = this.tpBushou.Right - 20 - this.btnBushouAllSave.Width;
    this.btnBushouAllSave.Top = this.tbBushouSearch.Top;

    this.lbBushouList = new ListBox();
    this.lbBushouList.Width = this.tbBushouSearch.Width;
    this.lbBushouList.Left = this.tbBushouSearch.Left;
    this.lbBushouList.Top = this.tbBushouSearch.Bottom + 10;
    this.lbBushouList.Height = 200;

    this.plBushouRetsuden = new Panel();
    // Only the top is set here. The panel's size comes from its background image, so its left edge
    // can be computed only after Bushou_SetPanelBackImg has run.
    this.plBushouRetsuden.Top = this.lbBushouList.Top + 20;
    Bushou_SetPanelBackImg();
    this.plBushouRetsuden.Left = this.tpBushou.Right - 20 - this.plBushouRetsuden.Width;

    this.tbBushouFullName = new System.Windows.Forms.TextBox();
    this.tbBushouFullName.Top = 10;
    this.tbBushouFullName.Left = 10;
    this.tbBushouFullName.Width = 102;
    // MaxLength limits only what the user types. Text assigned in code, such as data loaded or
    // imported into the boxes, can be longer.
    this.tbBushouFullName.MaxLength = 37;
    this.tbBushouFullName.BackColor = Color.FromArgb(208, 208, 144);

    // The left edges and widths of this box and the next are provisional.
    // Bushou_TextBoxWidthUpdate replaces them at the end of setup and on every edit.
    this.tbBushouRubyYomi = new System.Windows.Forms.TextBox();
    this.tbBushouRubyYomi.Top = this.tbBushouFullName.Top;
    this.tbBushouRubyYomi.Left = this.tbBushouFullName.Right;
    this.tbBushouRubyYomi.MaxLength = 37;
    this.tbBushouRubyYomi.Width = 86;
    this.tbBushouRubyYomi.BackColor = Color.FromArgb(208, 208, 144);

    this.tbBushouBornEtc = new System.Windows.Forms.TextBox();
    this.tbBushouBornEtc.Top = this.tbBushouFullName.Top;
    this.tbBushouBornEtc.Left = this.tbBushouRubyYomi.Right;
    this.tbBushouBornEtc.Width = 88;
    this.tbBushouBornEtc.MaxLength = 37;
    this.tbBushouBornEtc.BackColor = Color.FromArgb(208, 208, 144);

    this.tbBushouRetsuden = new System.Windows.Forms.TextBox();
    this.tbBushouRetsuden.Top = this.tbBushouFullName.Bottom + 12;
    this.tbBushouRetsuden.Left = this.tbBushouFullName.Left;
    this.tbBushouRetsuden.Height = 90;
    this.tbBushouRetsuden.Width = 312;
    this.tbBushouRetsuden.MaxLength = 144;
    // Without word wrap, the body text shows line breaks only where they are stored in the text,
    // not wherever the 312-pixel box happens to end.
    this.tbBushouRetsuden.Multiline = true;
    this.tbBushouRetsuden.WordWrap = false;
    this.tbBushouRetsuden.BackColor = Color.FromArgb(208, 208, 144);

    // These boxes are children of the panel, so their Top and Left values are measured from the
    // panel's corner, over the background image.
    plBushouRetsuden.Controls.Add(tbBushouFullName);
    plBushouRetsuden.Controls.Add(tbBushouRubyYomi);
    plBushouRetsuden.Controls.Add(tbBushouBornEtc);
    plBushouRetsuden.Controls.Add(tbBushouRetsuden);

    this.cbFontBushou = new System.Windows.Forms.ComboBox();
    this.cbFontBushou.Width = 100;
    this.cbFontBushou.Left = this.tpBushou.Right - 20 - this.cbFontBushou.Width;
    this.cbFontBushou.Top = this.plBushouRetsuden.Bottom + 10;
    this.cbFontBushou.Height = this.tbBushouSearch.Height;
    // Fills the combo with the installed candidate fonts before the font is applied, so the direct
    // call below sees the first installed candidate as selected.
    Bushou_GetValidTenshoukiFontList();
    // Called directly with null arguments to apply the first font before the handler is wired. With
    // no candidate font installed, the fields take the form's font.
    Bushou_cbFont_SelectedIndexChanged(null, null);

    // The add and remove buttons sit 10 pixels below the list, side by side.
    this.btnBushouAdds = new System.Windows.Forms.Button();
    this.btnBushouAdds.Text = "50枠追加";
    this.btnBushouAdds.Width = 70;
    this.btnBushouAdds.Height = this.tbBushouSearch.Height;
    this.btnBushouAdds.Left = this.tbBushouSearch.Left;
    this.btnBushouAdds.Top = this.lbBushouList.Bottom + 10;

    this.btnBushouDels = new System.Windows.Forms.Button();
    this.btnBushouDels.Text = "50枠削除";
    this.btnBushouDels.Width = 70;
    this.btnBushouDels.Height = this.tbBushouSearch.Height;
    this.btnBushouDels.Left = this.btnBushouAdds.Right;
    this.btnBushouDels.Top = this.lbBushouList.Bottom + 10;

    this.tpBushou.Controls.Add(this.tbBushouSearch);
    this.tpBushou.Controls.Add(this.btnBushouSearch);
    this.tpBushou.Controls.Add(this.btnBushouImport);
    this.tpBushou.Controls.Add(this.btnBushouExport);
    this.tpBushou.Controls.Add(this.btnBushouAllSave);
    this.tpBushou.Controls.Add(this.lbBushouList);
    this.tpBushou.Controls.Add(this.plBushouRetsuden);
    this.tpBushou.Controls.Add(this.cbFontBushou);
    this.tpBushou.Controls.Add(this.btnBushouAdds);
    this.tpBushou.Controls.Add(this.btnBushouDels);

    this.tcRE.TabPages.Add(this.tpBushou);

    // The data object is created after every control exists, and its lstStrFullName count decides
    // how many labels the list gets. Labels use four zero-padded digits; for example, entry 7 with
    // name X becomes "0007 - X".
    this.bdBushouData = new BushouData();
    for (int i = 0; i < this.bdBushouData.lstStrFullName.Count; i++) {
      string item = string.Format("{0:0000} - {1}", i, this.bdBushouData.lstStrFullName[i]);
      this.lbBushouList.Items.Add(item);
    }
    // No list handler is attached yet, so selecting entry 0 raises nothing and the boxes are
    // filled explicitly below. Selecting index 0 needs the data to hold at least one entry.
    this.lbBushouList.SelectedIndex = 0;
    this.iLastBushouListSelected = 0;
    Bushou_BDataToTextBox();
    // Runs after the fill so the three single-line boxes are sized to the loaded strings rather
    // than to their provisional widths.
    Bushou_TextBoxWidthUpdate();
  }

  /// <summary>
  /// Loads the "retsuden_back" image from the same resource set as the icon and sizes the panel to
  /// match it exactly, so the box offsets line up with the image.
  /// </summary>
  private void Bushou_SetPanelBackImg() {
    Assembly cAssembly = this.GetType().Assembly;
    ResourceManager resManager = new ResourceManager(cAssembly.GetName().Name + ".RetsudenEditorRes", cAssembly);
    this.plBushouRetsuden.BackgroundImage = (Image)resManager.GetObject("retsuden_back");
    this.plBushouRetsuden.Size = this.plBushouRetsuden.BackgroundImage.Size;
  }

  /// <summary>
  /// From here on, every change to a box's text writes back to the data, including the refills done
  /// when another entry is selected. The font combo's handler is attached only after the direct
  /// call made during setup.
  /// </summary>
  private void Bushou_SetEventHander() {
    this.btnBushouSearch.Click += new EventHandler(this.Bushou_btnSearch_Click);
    this.btnBushouImport.Click += new System.EventHandler(this.Bushou_btnImport_Click);
    this.btnBushouExport.Click += new System.EventHandler(this.Bushou_btnExport_Click);
    this.btnBushouAllSave.Click += new EventHandler(Bushou_btnAllSave_Click);
    this.tbBushouSearch.KeyDown += new KeyEventHandler(this.Bushou_tbSearch_KeyDown);

    this.lbBushouList.SelectedIndexChanged += new EventHandler(Bushou_lbBushouList_SelectedIndexChanged);

    this.tbBushouFullName.TextChanged += new EventHandler(Bushou_tbFullName_TextChanged);
    this.tbBushouRubyYomi.TextChanged += new EventHandler(Bushou_tbRubyYomi_TextChanged);
    this.tbBushouBornEtc.TextChanged += new EventHandler(Bushou_tbBornEtc_TextChanged);
    this.tbBushouRetsuden.TextChanged += new EventHandler(Bushou_tbRetsuden_TextChanged);

    this.tbBushouFullName.Leave += new EventHandler(Bushou_textBox_Leave);
    this.tbBushouRubyYomi.Leave += new EventHandler(Bushou_textBox_Leave);
    this.tbBushouBornEtc.Leave += new EventHandler(Bushou_textBox_Leave);
    this.tbBushouRetsuden.Leave += new EventHandler(Bushou_textBox_Leave);

    this.cbFontBushou.SelectedIndexChanged += new EventHandler(Bushou_cbFont_SelectedIndexChanged);

    this.btnBushouAdds.Click += new System.EventHandler(this.Bushou_btnAddBushous_Click);
    this.btnBushouDels.Click += new System.EventHandler(this.Bushou_btnDelBushous_Click);
  }

  /// <summary>
  /// Finds the next list label matching the search box text as a regular expression, wrapping
  /// around the end of the list. An empty box does nothing.
  /// </summary>
  private void Bushou_btnSearch_Click(Object sender, EventArgs e) {
    if (this.tbBushouSearch.Text == "")return ;

    // The search starts one past the current entry and checks the current entry last, so repeated
    // searches step through every match in turn. For example, with 10 entries and entry 3
    // selected, it checks 4 through 9 and then 0 through 3.
    int endindex = this.GetBushouCBSelectedIndex() + 1;
    Regex regex;
    try {
      // The text is used as a .NET pattern as typed: case-sensitive and matched anywhere in the
      // label, including the number prefix, so "^0012" finds entry 12.
      regex = new Regex(this.tbBushouSearch.Text);
    }
    catch (ArgumentException) {
      // An unfinished pattern, such as an unclosed bracket, finds nothing.
      return ;
    }
    for (int index = endindex; index < this.lbBushouList.Items.Count ; index++) {
      Match match = regex.Match((string)this.lbBushouList.Items[index]);
      if (match.Success) {
        // Setting SelectedIndex raises the list's handler, which loads the found entry into the
        // boxes.
        this.lbBushouList.SelectedIndex = index;
        return ;
      }
    }
    for (int index = 0; index < endindex; index++) {
      Match match = regex.Match((string)this.lbBushouList.Items[index]);
      if (match.Success) {
        this.lbBushouList.SelectedIndex = index;
        return ;
      }
    }
  }

  /// <summary>
  /// Return and F3 both rerun the search, and because each search starts after the current entry,
  /// pressing either again moves on to the next match.
  /// </summary>
  private void Bushou_tbSearch_KeyDown(object sender, KeyEventArgs e) {
    if (e.KeyCode == Keys.Return) {
      Bushou_btnSearch_Click(sender, e);
    }
    if (e.KeyCode == Keys.F3) {
      Bushou_btnSearch_Click(sender, e);
    }
  }

  /// <summary>
  /// Makes a new open dialog each time, disposes the one kept from the previous import, and keeps
  /// the new one in ofdBushouImport. The dialog starts in the working directory and, because
  /// RestoreDirectory is set, restores that directory after it closes.
  /// </summary>
  private void Bushou_btnImport_Click(Object sender, EventArgs e) {
    OpenFileDialog ofdReadBushouData = new OpenFileDialog();
    if (this.ofdBushouImport != null) this.ofdBushouImport.Dispose();
    this.ofdBushouImport = ofdReadBushouData;
    ofdReadBushouData.InitialDirectory = ".";
    ofdReadBushouData.Filter = "天翔記武将列伝ファイル(*.n6b)|*.n6b";
    ofdReadBushouData.FilterIndex = 1;
    ofdReadBushouData.Title = "とある武将の列伝ファイルを選択してください";
    ofdReadBushouData.RestoreDirectory = true;
    if (ofdReadBushouData.ShowDialog() == DialogResult.OK) {
      if (ofdReadBushouData.FileName != null) {
        // The data object reads the chosen file into the selected slot. Refilling the boxes then
        // runs the TextChanged handlers, which store the strings back at that slot and rewrite its
        // list label.
        this.bdBushouData.GetOneBushouImportData(ofdReadBushouData.FileName, GetBushouCBSelectedIndex());
        Bushou_BDataToTextBox();
      }
    }
  }

  /// <summary>
  /// Asks for a destination with a save dialog, whose default overwrite prompt applies to existing
  /// files. Cancelling writes nothing.
  /// </summary>
  private void Bushou_btnExport_Click(Object sender, EventArgs e) {
    SaveFileDialog sfdWriteBushouData = new SaveFileDialog();
    sfdWriteBushouData.InitialDirectory = ".";
    sfdWriteBushouData.Filter = "武将列伝ファイル(*.n6b)|*.n6b";
    sfdWriteBushouData.FilterIndex = 1;
    sfdWriteBushouData.Title = "武将の列伝を出力するファイルを選択してください";
    sfdWriteBushouData.RestoreDirectory = true;
    if (sfdWriteBushouData.ShowDialog() == DialogResult.OK) {
      // The selected slot is written as the file's one entry.
      this.bdBushouData.SetOneBushouExportData(sfdWriteBushouData.FileName, GetBushouCBSelectedIndex());
    }
  }

  private void Bushou_btnAllSave_Click(Object sender, EventArgs e) {
    // No dialog is shown; where all entries are written is left to the data object.
    bdBushouData.AllSaveToBFileN6P();
  }

  /// <summary>
  /// Applies the chosen combo entry as a 12-point regular font to all four boxes. With no combo
  /// selection, the form's own font is used instead.
  /// </summary>
  private void Bushou_cbFont_SelectedIndexChanged(Object sender, EventArgs e) {
    Font fontOld = this.fontBushou;
    this.fontBushou = this.cbFontBushou.SelectedIndex < 0 ? this.Font : new Font((string)this.cbFontBushou.Items[this.cbFontBushou.SelectedIndex], 12, FontStyle.Regular);
    this.tbBushouFullName.Font = this.fontBushou;
    this.tbBushouRubyYomi.Font = this.fontBushou;
    this.tbBushouBornEtc.Font = this.fontBushou;
    this.tbBushouRetsuden.Font = this.fontBushou;
    // The old font is disposed only after all four boxes have been switched to the new one, so no
    // box is left holding a disposed font.
    if (fontOld != null) fontOld.Dispose();
  }

  /// <summary>
  /// The preferred display fonts shared by all three pages, in order of preference. Each page's
  /// combo lists the installed ones in this order, and the first one found becomes the page's
  /// default font.
  /// </summary>
  static string[] aryStrFontCandidate = new string[] {
                                                        "天翔 明朝",
                                                        "天翔 PC98",
                                                        "天翔 さざ波",
                                                        "天翔 八丁堀",
                                                        "真天翔明朝",
                                                        "ＭＳ 明朝",
                                                        "ＭＳ ゴシック",
		                                      };


  /// <summary>
  /// Compares each candidate with every installed family name by exact string equality. The outer
  /// loop runs over the candidates, so the combo follows candidate order, not installation order.
  /// For example, if only the sixth and seventh candidates are installed, the combo holds those
  /// two, and the sixth is selected. Selecting index 0 here raises nothing, because the combo's
  /// handler is not attached yet.
  /// </summary>
  private void Bushou_GetValidTenshoukiFontList() {
    InstalledFontCollection cFonts = new InstalledFontCollection();
    FontFamily[] ffs = cFonts.Families;

    for(int index = 0; index < RetsudenEditorForm.aryStrFontCandidate.Length; index++) {
      for (int font = 0; font < ffs.Length; font++) {
        FontFamily ff = ffs[font];
        if (ff.Name == RetsudenEditorForm.aryStrFontCandidate[index]) {
          this.cbFontBushou.Items.Add(ff.Name);
        }
      }
    }
    if (this.cbFontBushou.Items.Count > 0) {
      this.cbFontBushou.SelectedIndex = 0;
    }
  }

  /// <summary>
  /// Returns the list's selection when it names an existing item, and otherwise falls back to 0.
  /// With no selection, reads and edits therefore go to entry 0.
  /// </summary>
  private int GetBushouCBSelectedIndex() {
    int index = this.lbBushouList.SelectedIndex;
    if (0 <= index && index < this.lbBushouList.Items.Count) {
      return index;
    }
    else {
      return 0;// ダミー（index=-1が混ざり込んでた時は０にする）
    }
  }

  /// <summary>
  /// Either restores the remembered index when the list reports -1, or records the current index.
  /// The restoring assignment raises SelectedIndexChanged again, and that nested call sees a valid
  /// index, records it, and loads the entry.
  /// </summary>
  private void ModifyCBBushouSelectedIndex() {
    int index = this.lbBushouList.SelectedIndex;
    if (index == -1) {
      this.lbBushouList.SelectedIndex = this.iLastBushouListSelected;
    }
    else {
      this.iLastBushouListSelected = index;
    }
  }

  /// <summary>
  /// The first call repairs a -1 selection before Bushou_BDataToTextBox reads the index. The second
  /// runs after the refill, whose full-name handler rewrites the selected label, and it restores or
  /// records the index as it stands then.
  /// </summary>
  private void Bushou_lbBushouList_SelectedIndexChanged(Object sender, EventArgs e) {
    ModifyCBBushouSelectedIndex();
    Bushou_BDataToTextBox();
    ModifyCBBushouSelectedIndex();
  }

  /// <summary>
  /// Copies one entry into the four boxes using the same index into all four parallel lists. Each
  /// assignment runs that box's TextChanged handler, which stores the same string back at the same
  /// index and reflows the widths. The full-name handler also rewrites the entry's list label.
  /// </summary>
  private void Bushou_BDataToTextBox() {
    int index = this.GetBushouCBSelectedIndex();
    this.tbBushouFullName.Text = this.bdBushouData.lstStrFullName[index];
    this.tbBushouRubyYomi.Text = this.bdBushouData.lstStrRubyYomi[index];
    this.tbBushouBornEtc.Text = this.bdBushouData.lstStrBornEtc[index];
    this.tbBushouRetsuden.Text = this.bdBushouData.lstStrRetsuden[index];
  }

  /// <summary>
  /// Lays the three single-line boxes out left to right, each as wide as its text plus 12, with 8
  /// pixels between them. For example, a name measuring 80 pixels gives a box 92 wide, and the
  /// reading box starts 8 pixels past its right edge. Empty text measures as zero, so its box is 12
  /// wide.
  /// </summary>
  private void Bushou_TextBoxWidthUpdate() {
    this.tbBushouFullName.Width = this.GetStringMeasure(this.tbBushouFullName.Text);
    this.tbBushouRubyYomi.Left = this.tbBushouFullName.Right + 8;
    this.tbBushouRubyYomi.Width = this.GetStringMeasure(this.tbBushouRubyYomi.Text);
    this.tbBushouBornEtc.Left = this.tbBushouRubyYomi.Right + 8;
    this.tbBushouBornEtc.Width = this.GetStringMeasure(this.tbBushouBornEtc.Text);
  }

  /// <summary>
  /// Stores the edited name, then rebuilds the entry's label in the same "0000 - name" form used at
  /// setup, so edited and loaded labels look alike.
  /// </summary>
  private void Bushou_tbFullName_TextChanged(Object sender, EventArgs e) {
    int index = this.GetBushouCBSelectedIndex();
    this.bdBushouData.lstStrFullName[index] = this.tbBushouFullName.Text;

    string Item = string.Format("{0:0000} - {1}", index, this.tbBushouFullName.Text);
    // A new delegate for the same method on the same object compares equal, so this removes the
    // attached handler. Any selection event raised while the item is replaced therefore does not
    // refill the boxes during typing.
    this.lbBushouList.SelectedIndexChanged -= new EventHandler(Bushou_lbBushouList_SelectedIndexChanged);
    this.lbBushouList.Items[index] = Item;
    // Reflows the boxes while the list handler is detached, and then the handler is attached
    // again, so list selection keeps loading entries afterwards.
    Bushou_TextBoxWidthUpdate();
    this.lbBushouList.SelectedIndexChanged += new EventHandler(Bushou_lbBushouList_SelectedIndexChanged);
  }

  /// <summary>
  /// Storing the reading can change its width, and the born box's left edge depends on that width,
  /// so the row is reflowed.
  /// </summary>
  private void Bushou_tbRubyYomi_TextChanged(Object sender, EventArgs e) {
    int index = this.GetBushouCBSelectedIndex();
    this.bdBushouData.lstStrRubyYomi[index] = this.tbBushouRubyYomi.Text;
    Bushou_TextBoxWidthUpdate();
  }

  /// <summary>
  /// Storing the born text can change only the last box's width, but the whole row is reflowed the
  /// same way.
  /// </summary>
  private void Bushou_tbBornEtc_TextChanged(Object sender, EventArgs e) {
    int index = this.GetBushouCBSelectedIndex();
    this.bdBushouData.lstStrBornEtc[index] = this.tbBushouBornEtc.Text;
    Bushou_TextBoxWidthUpdate();
  }

  /// <summary>
  /// The body box has a fixed size, so the text is stored without any reflow.
  /// </summary>
  private void Bushou_tbRetsuden_TextChanged(Object sender, EventArgs e) {
    int index = this.GetBushouCBSelectedIndex();
    this.bdBushouData.lstStrRetsuden[index] = this.tbBushouRetsuden.Text;
  }

  private void Bushou_textBox_Leave(Object sender, EventArgs e) {
  }

  /// <summary>
  /// Appends 50 placeholder entries after the current last one, keeping the list and all four data
  /// lists the same length so one index addresses all five. For example, with 1000 entries this
  /// adds 1000 through 1049. The selection is left unchanged.
  /// </summary>
  private void Bushou_btnAddBushous_Click(Object sender, EventArgs e) {
    int nStartIndex = this.lbBushouList.Items.Count;
    int nLastPlus50 = nStartIndex + 50;
    for (int index2 = nStartIndex; index2 < nLastPlus50 ; index2++) {
      string FullName = string.Format("登録{0:0000}", index2);
      this.bdBushouData.lstStrFullName.Add(FullName);
      // The reading placeholder carries the index without padding, while the name is padded to
      // four digits; for example, index 5 gives "登録0005" and "ﾄｳﾛｸ5".
      this.bdBushouData.lstStrRubyYomi.Add(string.Format("ﾄｳﾛｸ{0}", index2));
      this.bdBushouData.lstStrBornEtc.Add("????～????");
      this.bdBushouData.lstStrRetsuden.Add("未入力");

      string Item = string.Format("{0:0000} - {1}", index2, FullName);
      this.lbBushouList.Items.Add(Item);
    }
  }

  private void Bushou_btnDelBushous_Click(Object sender, EventArgs e) {
    // The last 50 slots are removed, or all but slot 0 when there are fewer than 51. For example,
    // with 1050 entries this is 1049, the lower bound is 999, and the loop removes 1049 down to 1000.
    int nStartIndex = this.lbBushouList.Items.Count - 1;
    int nLast50Minus = Math.Max(nStartIndex - 50, 0);

    // When the selection lies in the range about to be removed, it moves first to the highest
    // entry that stays. The list handler then loads an entry that still exists before anything is
    // removed.
    if (this.GetBushouCBSelectedIndex() > nLast50Minus) {
      this.lbBushouList.SelectedIndex = nLast50Minus;
    }

    // Removes from the highest index downward, so each removal leaves the lower indexes unchanged.
    // The same index is removed from the list and from each of the four data lists.
    for (int index = nStartIndex; index > nLast50Minus; index--) {
      this.lbBushouList.Items.RemoveAt(index);
      this.bdBushouData.lstStrFullName.RemoveAt(index);
      this.bdBushouData.lstStrRubyYomi.RemoveAt(index);
      this.bdBushouData.lstStrBornEtc.RemoveAt(index);
      this.bdBushouData.lstStrRetsuden.RemoveAt(index);
    }
  }

  /// <summary>
  /// The Kahou page's state follows the Bushou fields one for one, with its own font, its own
  /// remembered index and its own data object.
  /// </summary>
  private TabPage tpKahou;
  private KahouData bdKahouData;
  private TextBox tbKahouSearch;
  private Button btnKahouSearch;
  private Button btnKahouImport;
  private Button btnKahouExport;
  private Button btnKahouAllSave;
  private ListBox lbKahouList;
  private int iLastKahouListSelected;
  private Panel plKahouRetsuden;
  private TextBox tbKahouFullName;
  private TextBox tbKahouRubyYomi;
  private TextBox tbKahouBornEtc;
  private TextBox tbKahouRetsuden;
  private Font fontKahou;
  private ComboBox cbFontKahou;
  private Button btnKahouAdds;
  private Button btnKahouDels;

  /// <summary>
  /// Builds the Kahou page with the same offsets as the Bushou page. Its labels carry three
  /// zero-padded digits instead of four. Only the search box, search button, save button, list,
  /// panel and font combo are placed on the page, and only three of the four boxes are placed on
  /// the panel.
  /// </summary>
  private void tpKahou_Init() {
    this.tpKahou = new TabPage();
    this.tpKahou.Text = "家宝列伝";
    this.tpKahou.Size = this.tcRE.ClientSize;

    this.tbKahouSearch = new System.Windows.Forms.TextBox();
    this.tbKahouSearch.Width = 140;
    this.tbKahouSearch.Height = 16;
    this.tbKahouSearch.Left = 10;
    this.tbKahouSearch.Top = 10;

    this.btnKahouSearch = new System.Windows.Forms.Button();
    this.btnKahouSearch.Text = "検索";
    this.btnKahouSearch.Width = 60;
    this.btnKahouSearch.Height = this.tbKahouSearch.Height;
    this.btnKahouSearch.Left = tbKahouSearch.Right + 1;
    this.btnKahouSearch.Top = tbKahouSearch.Top;

    this.btnKahouImport = new System.Windows.Forms.Button();
    this.btnKahouImport.Text = "単独取込";
    this.btnKahouImport.Width = 70;
    this.btnKahouImport.Height = this.tbKahouSearch.Height;
    this.btnKahouImport.Left = this.btnKahouSearch.Right + 30;
    this.btnKahouImport.Top = this.tbKahouSearch.Top;

    this.btnKahouExport = new System.Windows.Forms.Button();
    this.btnKahouExport.Text = "単独出力";
    this.btnKahouExport.Width = 70;
    this.btnKahouExport.Height = this.tbKahouSearch.Height;
    this.btnKahouExport.Left = this.btnKahouImport.Right;
    this.btnKahouExport.Top = this.tbKahouSearch.Top;

    this.btnKahouAllSave = new System.Windows.Forms.Button();
    this.btnKahouAllSave.Text = "全て保存";
    this.btnKahouAllSave.Width = 70;
    this.btnKahouAllSave.Height = this.tbKahouSearch.Height;
    this.btnKahouAllSave.Left = this.tpKahou.Right - 20 - this.btnKahouAllSave.Width;
    this.btnKahouAllSave.Top = this.tbKahouSearch.Top;

    this.lbKahouList = new ListBox();
    this.lbKahouList.Width = this.tbKahouSearch.Width;
    this.lbKahouList.Left = this.tbKahouSearch.Left;
    this.lbKahouList.Top = this.tbKahouSearch.Bottom + 10;
    this.lbKahouList.Height = 200;

    this.plKahouRetsuden = new Panel();
    this.plKahouRetsuden.Top = this.lbKahouList.Top + 20;
    Kahou_SetPanelBackImg();
    this.plKahouRetsuden.Left = this.tpKahou.Right - 20 - this.plKahouRetsuden.Width;

    this.tbKahouFullName = new System.Windows.Forms.TextBox();
    this.tbKahouFullName.Top = 10;
    this.tbKahouFullName.Left = 10;
    this.tbKahouFullName.Width = 102;
    this.tbKahouFullName.MaxLength = 37;
    this.tbKahouFullName.BackColor = Color.FromArgb(208, 208, 144);

    this.tbKahouRubyYomi = new System.Windows.Forms.TextBox();
    this.tbKahouRubyYomi.Top = this.tbKahouFullName.Top;
    this.tbKahouRubyYomi.Left = this.tbKahouFullName.Right;
    this.tbKahouRubyYomi.MaxLength = 37;
    this.tbKahouRubyYomi.Width = 86;
    this.tbKahouRubyYomi.BackColor = Color.FromArgb(208, 208, 144);

    this.tbKahouBornEtc = new System.Windows.Forms.TextBox();
    this.tbKahouBornEtc.Top = this.tbKahouFullName.Top;
    this.tbKahouBornEtc.Left = this.tbKahouRubyYomi.Right;
    this.tbKahouBornEtc.Width = 88;
    this.tbKahouBornEtc.MaxLength = 37;
    this.tbKahouBornEtc.BackColor = Color.FromArgb(208, 208, 144);

    this.tbKahouRetsuden = new System.Windows.Forms.TextBox();
    this.tbKahouRetsuden.Top = this.tbKahouFullName.Bottom + 12;
    this.tbKahouRetsuden.Left = this.tbKahouFullName.Left;
    this.tbKahouRetsuden.Height = 90;
    this.tbKahouRetsuden.Width = 312;
    this.tbKahouRetsuden.MaxLength = 144;
    this.tbKahouRetsuden.Multiline = true;
    this.tbKahouRetsuden.WordWrap = false;
    this.tbKahouRetsuden.BackColor = Color.FromArgb(208, 208, 144);

    // The born box is still filled, measured and bound to the data, but it is not on the panel and
    // so is not shown.
    plKahouRetsuden.Controls.Add(tbKahouFullName);
    plKahouRetsuden.Controls.Add(tbKahouRubyYomi);
    plKahouRetsuden.Controls.Add(tbKahouRetsuden);

    this.cbFontKahou = new System.Windows.Forms.ComboBox();
    this.cbFontKahou.Width = 100;
    this.cbFontKahou.Left = this.tpKahou.Right - 20 - this.cbFontKahou.Width;
    this.cbFontKahou.Top = this.plKahouRetsuden.Bottom + 10;
    this.cbFontKahou.Height = this.tbKahouSearch.Height;
    Kahou_GetValidTenshoukiFontList();
    // Applies the first installed candidate directly, because the combo's handler is attached only
    // later, in Kahou_SetEventHander.
    Kahou_cbFont_SelectedIndexChanged(null, null);

    this.btnKahouAdds = new System.Windows.Forms.Button();
    this.btnKahouAdds.Text = "50枠追加";
    this.btnKahouAdds.Width = 70;
    this.btnKahouAdds.Height = this.tbKahouSearch.Height;
    this.btnKahouAdds.Left = this.tbKahouSearch.Left;
    this.btnKahouAdds.Top = this.lbKahouList.Bottom + 10;

    this.btnKahouDels = new System.Windows.Forms.Button();
    this.btnKahouDels.Text = "50枠削除";
    this.btnKahouDels.Width = 70;
    this.btnKahouDels.Height = this.tbKahouSearch.Height;
    this.btnKahouDels.Left = this.btnKahouAdds.Right;
    this.btnKahouDels.Top = this.lbKahouList.Bottom + 10;

    this.tpKahou.Controls.Add(this.tbKahouSearch);
    this.tpKahou.Controls.Add(this.btnKahouSearch);
    this.tpKahou.Controls.Add(this.btnKahouAllSave);
    this.tpKahou.Controls.Add(this.lbKahouList);
    this.tpKahou.Controls.Add(this.plKahouRetsuden);
    this.tpKahou.Controls.Add(this.cbFontKahou);

    this.tcRE.TabPages.Add(this.tpKahou);

    this.bdKahouData = new KahouData();
    for (int i = 0; i < this.bdKahouData.lstStrFullName.Count; i++) {
      // Three-digit labels pad only up to 999; for example, entry 7 becomes "007 - name", while
      // entry 1000 shows all four digits.
      string item = string.Format("{0:000} - {1}", i, this.bdKahouData.lstStrFullName[i]);
      this.lbKahouList.Items.Add(item);
    }
    // As on the Bushou page, no handler is attached yet, so the boxes are filled explicitly, and
    // the data must hold at least one entry.
    this.lbKahouList.SelectedIndex = 0;
    this.iLastKahouListSelected = 0;
    Kahou_BDataToTextBox();
    Kahou_TextBoxWidthUpdate();
  }

  private void Kahou_SetPanelBackImg() {
    Assembly cAssembly = this.GetType().Assembly;
    ResourceManager resManager = new ResourceManager(cAssembly.GetName().Name + ".RetsudenEditorRes", cAssembly);
    this.plKahouRetsuden.BackgroundImage = (Image)resManager.GetObject("retsuden_back");
    this.plKahouRetsuden.Size = this.plKahouRetsuden.BackgroundImage.Size;
  }

  /// <summary>
  /// Attaches the same set of handlers as the Bushou page, so every box edit writes back to the
  /// Kahou data at the selected index.
  /// </summary>
  private void Kahou_SetEventHander() {
    this.btnKahouSearch.Click += new EventHandler(this.Kahou_btnSearch_Click);
    this.btnKahouImport.Click += new EventHandler(this.Kahou_btnImport_Click);
    this.btnKahouExport.Click += new EventHandler(this.Kahou_btnExport_Click);
    this.btnKahouAllSave.Click += new EventHandler(Kahou_btnAllSave_Click);
    this.tbKahouSearch.KeyDown += new KeyEventHandler(this.Kahou_tbSearch_KeyDown);

    this.lbKahouList.SelectedIndexChanged += new EventHandler(Kahou_lbKahouList_SelectedIndexChanged);

    this.tbKahouFullName.TextChanged += new EventHandler(Kahou_tbFullName_TextChanged);
    this.tbKahouRubyYomi.TextChanged += new EventHandler(Kahou_tbRubyYomi_TextChanged);
    this.tbKahouBornEtc.TextChanged += new EventHandler(Kahou_tbBornEtc_TextChanged);
    this.tbKahouRetsuden.TextChanged += new EventHandler(Kahou_tbRetsuden_TextChanged);

    this.tbKahouFullName.Leave += new EventHandler(Kahou_textBox_Leave);
    this.tbKahouRubyYomi.Leave += new EventHandler(Kahou_textBox_Leave);
    this.tbKahouBornEtc.Leave += new EventHandler(Kahou_textBox_Leave);
    this.tbKahouRetsuden.Leave += new EventHandler(Kahou_textBox_Leave);

    this.cbFontKahou.SelectedIndexChanged += new EventHandler(Kahou_cbFont_SelectedIndexChanged);

    this.btnKahouAdds.Click += new System.EventHandler(this.Kahou_btnAddKahous_Click);
    this.btnKahouDels.Click += new System.EventHandler(this.Kahou_btnDelKahous_Click);
  }

  /// <summary>
  /// Works like the Bushou search, over the three-digit labels: it starts after the current entry,
  /// wraps around, and ignores a pattern that fails to parse.
  /// </summary>
  private void Kahou_btnSearch_Click(Object sender, EventArgs e) {
    if (this.tbKahouSearch.Text == "")return ;

    int endindex = this.GetKahouCBSelectedIndex() + 1;
    Regex regex;
    try {
      regex = new Regex(this.tbKahouSearch.Text);
    }
    catch (ArgumentException) {
      return ;
    }
    for (int index = endindex; index < this.lbKahouList.Items.Count ; index++) {
      Match match = regex.Match((string)this.lbKahouList.Items[index]);
      if (match.Success) {
        this.lbKahouList.SelectedIndex = index;
        return ;
      }
    }
    for (int index = 0; index < endindex; index++) {
      Match match = regex.Match((string)this.lbKahouList.Items[index]);
      if (match.Success) {
        this.lbKahouList.SelectedIndex = index;
        return ;
      }
    }
  }

  private void Kahou_tbSearch_KeyDown(object sender, KeyEventArgs e) {
    if (e.KeyCode == Keys.Return) {
      Kahou_btnSearch_Click(sender, e);
    }
    if (e.KeyCode == Keys.F3) {
      Kahou_btnSearch_Click(sender, e);
    }
  }

  private void Kahou_btnExport_Click(Object sender, EventArgs e) {
  }
  private void Kahou_btnImport_Click(Object sender, EventArgs e) {
  }

  private void Kahou_btnAllSave_Click(Object sender, EventArgs e) {
    // Saving goes through a different method of the data object than the one the Bushou page
    // calls.
    bdKahouData.AllSaveToMessageN6P();
  }

  /// <summary>
  /// Works like the Bushou font handler, but on fontKahou: the new font is set on all four boxes
  /// before the old one is disposed.
  /// </summary>
  private void Kahou_cbFont_SelectedIndexChanged(Object sender, EventArgs e) {
    Font fontOld = this.fontKahou;
    this.fontKahou = this.cbFontKahou.SelectedIndex < 0 ? this.Font : new Font((string)this.cbFontKahou.Items[this.cbFontKahou.SelectedIndex], 12, FontStyle.Regular);
    this.tbKahouFullName.Font = this.fontKahou;
    this.tbKahouRubyYomi.Font = this.fontKahou;
    this.tbKahouBornEtc.Font = this.fontKahou;
    this.tbKahouRetsuden.Font = this.fontKahou;
    if (fontOld != null) fontOld.Dispose();
  }

  /// <summary>
  /// Uses the same candidate order and exact name match as the Bushou page, filling a separate
  /// combo.
  /// </summary>
  private void Kahou_GetValidTenshoukiFontList() {
    InstalledFontCollection cFonts = new InstalledFontCollection();
    FontFamily[] ffs = cFonts.Families;

    for(int index = 0; index < RetsudenEditorForm.aryStrFontCandidate.Length; index++) {
      for (int font = 0; font < ffs.Length; font++) {
        FontFamily ff = ffs[font];
        if (ff.Name == RetsudenEditorForm.aryStrFontCandidate[index]) {
          this.cbFontKahou.Items.Add(ff.Name);
        }
      }
    }
    if (this.cbFontKahou.Items.Count > 0) {
      this.cbFontKahou.SelectedIndex = 0;
    }
  }

  /// <summary>
  /// Falls back to 0 whenever the list has no valid selection, so edits then go to entry 0.
  /// </summary>
  private int GetKahouCBSelectedIndex() {
    int index = this.lbKahouList.SelectedIndex;
    if (0 <= index && index < this.lbKahouList.Items.Count) {
      return index;
    }
    else {
      return 0;// ダミー（index=-1が混ざり込んでた時は０にする）
    }
  }

  /// <summary>
  /// Restores the remembered index when the selection is -1, and otherwise records the current
  /// index.
  /// </summary>
  private void ModifyCBKahouSelectedIndex() {
    int index = this.lbKahouList.SelectedIndex;
    if (index == -1) {
      this.lbKahouList.SelectedIndex = this.iLastKahouListSelected;
    }
    else {
      this.iLastKahouListSelected = index;
    }
  }

  /// <summary>
  /// Repairs the selection, refills the boxes, then repairs or records again, as on the Bushou
  /// page.
  /// </summary>
  private void Kahou_lbKahouList_SelectedIndexChanged(Object sender, EventArgs e) {
    ModifyCBKahouSelectedIndex();
    Kahou_BDataToTextBox();
    ModifyCBKahouSelectedIndex();
  }

  /// <summary>
  /// Each assignment runs that box's write-back handler once the handlers are attached.
  /// </summary>
  private void Kahou_BDataToTextBox() {
    int index = this.GetKahouCBSelectedIndex();
    this.tbKahouFullName.Text = this.bdKahouData.lstStrFullName[index];
    this.tbKahouRubyYomi.Text = this.bdKahouData.lstStrRubyYomi[index];
    this.tbKahouBornEtc.Text = this.bdKahouData.lstStrBornEtc[index];
    this.tbKahouRetsuden.Text = this.bdKahouData.lstStrRetsuden[index];
  }

  /// <summary>
  /// Uses the same 8-pixel gap and 12-pixel padding as the Bushou row.
  /// </summary>
  private void Kahou_TextBoxWidthUpdate() {
    this.tbKahouFullName.Width = this.GetStringMeasure(this.tbKahouFullName.Text);
    this.tbKahouRubyYomi.Left = this.tbKahouFullName.Right + 8;
    this.tbKahouRubyYomi.Width = this.GetStringMeasure(this.tbKahouRubyYomi.Text);
    this.tbKahouBornEtc.Left = this.tbKahouRubyYomi.Right + 8;
    this.tbKahouBornEtc.Width = this.GetStringMeasure(this.tbKahouBornEtc.Text);
  }

  private void Kahou_tbFullName_TextChanged(Object sender, EventArgs e) {
    int index = this.GetKahouCBSelectedIndex();
    this.bdKahouData.lstStrFullName[index] = this.tbKahouFullName.Text;

    // The label format must stay the same as the setup format, so that an edited label keeps the
    // same three-digit prefix that searches match against.
    string Item = string.Format("{0:000} - {1}", index, this.tbKahouFullName.Text);
    // The list handler is detached while the label is replaced, so the boxes are not refilled in
    // the middle of an edit.
    this.lbKahouList.SelectedIndexChanged -= new EventHandler(Kahou_lbKahouList_SelectedIndexChanged);
    this.lbKahouList.Items[index] = Item;
    Kahou_TextBoxWidthUpdate();
    this.lbKahouList.SelectedIndexChanged += new EventHandler(Kahou_lbKahouList_SelectedIndexChanged);
  }

  private void Kahou_tbRubyYomi_TextChanged(Object sender, EventArgs e) {
    int index = this.GetKahouCBSelectedIndex();
    this.bdKahouData.lstStrRubyYomi[index] = this.tbKahouRubyYomi.Text;
    Kahou_TextBoxWidthUpdate();
  }

  private void Kahou_tbBornEtc_TextChanged(Object sender, EventArgs e) {
    int index = this.GetKahouCBSelectedIndex();
    this.bdKahouData.lstStrBornEtc[index] = this.tbKahouBornEtc.Text;
    Kahou_TextBoxWidthUpdate();
  }

  private void Kahou_tbRetsuden_TextChanged(Object sender, EventArgs e) {
    int index = this.GetKahouCBSelectedIndex();
    this.bdKahouData.lstStrRetsuden[index] = this.tbKahouRetsuden.Text;
  }

  private void Kahou_textBox_Leave(Object sender, EventArgs e) {
  }

  private void Kahou_btnAddKahous_Click(Object sender, EventArgs e) {
  }

  private void Kahou_btnDelKahous_Click(Object sender, EventArgs e) {
  }

  /// <summary>
  /// The Castle page state uses a tree view instead of a list box, so each entry is found through
  /// refTvCastleListNodes rather than through a selected index.
  /// </summary>
  private TabPage tpCastle;
  private CastleData bdCastleData;
  private TextBox tbCastleSearch;
  private Button btnCastleSearch;
  private Button btnCastleImport;
  private Button btnCastleExport;
  private Button btnCastleAllSave;
  private TreeView tvCastleList;
  private int iLastCastleListSelected;
  /// <summary>
  /// Holds every castle node in data order, so a node's position here is its index into the four
  /// data lists. Selection lookups and searches walk this list.
  /// </summary>
  private List<TreeNode> refTvCastleListNodes;
  private Panel plCastleRetsuden;
  private TextBox tbCastleFullName;
  private TextBox tbCastleRubyYomi;
  private TextBox tbCastleBornEtc;
  private TextBox tbCastleRetsuden;
  private Font fontCastle;
  private ComboBox cbFontCastle;
  private Button btnCastleAdds;
  private Button btnCastleDels;

  /// <summary>
  /// Builds the Castle page with the same offsets as the other pages, using a tree view for the
  /// list. No node is selected at the end of setup, so the index lookup falls back to 0 and entry 0
  /// is shown.
  /// </summary>
  private void tpCastle_Init() {
    this.tpCastle = new TabPage();
    this.tpCastle.Text = "城列伝";
    this.tpCastle.Size = this.tcRE.ClientSize;

    this.tbCastleSearch = new System.Windows.Forms.TextBox();
    this.tbCastleSearch.Width = 140;
    this.tbCastleSearch.Height = 16;
    this.tbCastleSearch.Left = 10;
    this.tbCastleSearch.Top = 10;

    this.btnCastleSearch = new System.Windows.Forms.Button();
    this.btnCastleSearch.Text = "検索";
    this.btnCastleSearch.Width = 60;
    this.btnCastleSearch.Height = this.tbCastleSearch.Height;
    this.btnCastleSearch.Left = tbCastleSearch.Right + 1;
    this.btnCastleSearch.Top = tbCastleSearch.Top;

    this.btnCastleImport = new System.Windows.Forms.Button();
    this.btnCastleImport.Text = "単独取込";
    this.btnCastleImport.Width = 70;
    this.btnCastleImport.Height = this.tbCastleSearch.Height;
    this.btnCastleImport.Left = this.btnCastleSearch.Right + 30;
    this.btnCastleImport.Top = this.tbCastleSearch.Top;

    this.btnCastleExport = new System.Windows.Forms.Button();
    this.btnCastleExport.Text = "単独出力";
    this.btnCastleExport.Width = 70;
    this.btnCastleExport.Height = this.tbCastleSearch.Height;
    this.btnCastleExport.Left = this.btnCastleImport.Right;
    this.btnCastleExport.Top = this.tbCastleSearch.Top;

    this.btnCastleAllSave = new System.Windows.Forms.Button();
    this.btnCastleAllSave.Text = "全て保存";
    this.btnCastleAllSave.Width = 70;
    this.btnCastleAllSave.Height = this.tbCastleSearch.Height;
    this.btnCastleAllSave.Left = this.tpCastle.Right - 20 - this.btnCastleAllSave.Width;
    this.btnCastleAllSave.Top = this.tbCastleSearch.Top;

    this.tvCastleList = new TreeView();
    // Keeps the selected node highlighted while focus is in the search box, so a search result
    // stays visible.
    this.tvCastleList.HideSelection = false;
    this.tvCastleList.Width = this.tbCastleSearch.Width;
    this.tvCastleList.Left = this.tbCastleSearch.Left;
    this.tvCastleList.Top = this.tbCastleSearch.Bottom + 10;
    this.tvCastleList.Height = 200;

    this.plCastleRetsuden = new Panel();
    this.plCastleRetsuden.Top = this.tvCastleList.Top + 20;
    Castle_SetPanelBackImg();
    this.plCastleRetsuden.Left = this.tpCastle.Right - 20 - this.plCastleRetsuden.Width;

    this.tbCastleFullName = new System.Windows.Forms.TextBox();
    this.tbCastleFullName.Top = 10;
    this.tbCastleFullName.Left = 10;
    this.tbCastleFullName.Width = 102;
    this.tbCastleFullName.MaxLength = 37;
    this.tbCastleFullName.BackColor = Color.FromArgb(208, 208, 144);

    this.tbCastleRubyYomi = new System.Windows.Forms.TextBox();
    this.tbCastleRubyYomi.Top = this.tbCastleFullName.Top;
    this.tbCastleRubyYomi.Left = this.tbCastleFullName.Right;
    this.tbCastleRubyYomi.MaxLength = 37;
    this.tbCastleRubyYomi.Width = 86;
    this.tbCastleRubyYomi.BackColor = Color.FromArgb(208, 208, 144);

    this.tbCastleBornEtc = new System.Windows.Forms.TextBox();
    this.tbCastleBornEtc.Top = this.tbCastleFullName.Top;
    this.tbCastleBornEtc.Left = this.tbCastleRubyYomi.Right;
    this.tbCastleBornEtc.Width = 88;
    this.tbCastleBornEtc.MaxLength = 37;
    this.tbCastleBornEtc.BackColor = Color.FromArgb(208, 208, 144);

    this.tbCastleRetsuden = new System.Windows.Forms.TextBox();
    this.tbCastleRetsuden.Top = this.tbCastleFullName.Bottom + 12;
    this.tbCastleRetsuden.Left = this.tbCastleFullName.Left;
    this.tbCastleRetsuden.Height = 90;
    this.tbCastleRetsuden.Width = 312;
    this.tbCastleRetsuden.MaxLength = 144;
    this.tbCastleRetsuden.Multiline = true;
    this.tbCastleRetsuden.WordWrap = false;
    this.tbCastleRetsuden.BackColor = Color.FromArgb(208, 208, 144);

    plCastleRetsuden.Controls.Add(tbCastleFullName);
    plCastleRetsuden.Controls.Add(tbCastleRubyYomi);
    // As on the Kahou page, the born box is left off the panel.
    plCastleRetsuden.Controls.Add(tbCastleRetsuden);

    this.cbFontCastle = new System.Windows.Forms.ComboBox();
    this.cbFontCastle.Width = 100;
    this.cbFontCastle.Left = this.tpCastle.Right - 20 - this.cbFontCastle.Width;
    this.cbFontCastle.Top = this.plCastleRetsuden.Bottom + 10;
    this.cbFontCastle.Height = this.tbCastleSearch.Height;
    Castle_GetValidTenshoukiFontList();
    Castle_cbFont_SelectedIndexChanged(null, null);

    this.btnCastleAdds = new System.Windows.Forms.Button();
    this.btnCastleAdds.Text = "50枠追加";
    this.btnCastleAdds.Width = 70;
    this.btnCastleAdds.Height = this.tbCastleSearch.Height;
    this.btnCastleAdds.Left = this.tbCastleSearch.Left;
    this.btnCastleAdds.Top = this.tvCastleList.Bottom + 10;

    this.btnCastleDels = new System.Windows.Forms.Button();
    this.btnCastleDels.Text = "50枠削除";
    this.btnCastleDels.Width = 70;
    this.btnCastleDels.Height = this.tbCastleSearch.Height;
    this.btnCastleDels.Left = this.btnCastleAdds.Right;
    this.btnCastleDels.Top = this.tvCastleList.Bottom + 10;

    this.tpCastle.Controls.Add(this.tbCastleSearch);
    this.tpCastle.Controls.Add(this.btnCastleSearch);
    this.tpCastle.Controls.Add(this.btnCastleAllSave);
    this.tpCastle.Controls.Add(this.tvCastleList);
    this.tpCastle.Controls.Add(this.plCastleRetsuden);
    this.tpCastle.Controls.Add(this.cbFontCastle);

    this.tcRE.TabPages.Add(this.tpCastle);

    this.bdCastleData = new CastleData();
    this.refTvCastleListNodes = new List<TreeNode>();
    Castle_AddElementTreeView();

    this.iLastCastleListSelected = 0;
    // With no node selected, GetCastleFlatSelectedIndex returns 0, so this shows entry 0.
    Castle_BDataToTextBox();
    Castle_TextBoxWidthUpdate();
  }

  private void Castle_SetPanelBackImg() {
    Assembly cAssembly = this.GetType().Assembly;
    ResourceManager resManager = new ResourceManager(cAssembly.GetName().Name + ".RetsudenEditorRes", cAssembly);
    this.plCastleRetsuden.BackgroundImage = (Image)resManager.GetObject("retsuden_back");
    this.plCastleRetsuden.Size = this.plCastleRetsuden.BackgroundImage.Size;
  }

  /// <summary>
  /// Attaches fewer handlers than the other pages: search, save, the font combo, three of the boxes
  /// and tree selection. The born box has no write-back handler, and AfterSelect takes the place of
  /// the list's SelectedIndexChanged.
  /// </summary>
  private void Castle_SetEventHander() {
    this.btnCastleSearch.Click += new EventHandler(this.Castle_btnSearch_Click);
    this.btnCastleAllSave.Click += new EventHandler(Castle_btnAllSave_Click);
    this.tbCastleSearch.KeyDown += new KeyEventHandler(this.Castle_tbSearch_KeyDown);

    this.tbCastleFullName.TextChanged += new EventHandler(Castle_tbFullName_TextChanged);
    this.tbCastleRubyYomi.TextChanged += new EventHandler(Castle_tbRubyYomi_TextChanged);
    this.tbCastleRetsuden.TextChanged += new EventHandler(Castle_tbRetsuden_TextChanged);

    this.cbFontCastle.SelectedIndexChanged += new EventHandler(Castle_cbFont_SelectedIndexChanged);

    this.tvCastleList.AfterSelect += new TreeViewEventHandler(this.Castle_tvCastleList_AfterSelect);
  }

  /// <summary>
  /// Searches node labels in data order, starting after the selected node and wrapping around, like
  /// the list searches.
  /// </summary>
  private void Castle_btnSearch_Click(Object sender, EventArgs e) {
    if (this.tbCastleSearch.Text == "")return ;

    int endindex = this.GetCastleFlatSelectedIndex() + 1;
    Regex regex;
    try {
      regex = new Regex(this.tbCastleSearch.Text);
    }
    catch (ArgumentException) {
      return ;
    }
    for (int index = endindex; index < this.refTvCastleListNodes.Count ; index++) {
      Match match = regex.Match(this.refTvCastleListNodes[index].Text);
      if (match.Success) {
        // Setting SelectedNode raises AfterSelect, which loads the found entry into the boxes.
        this.tvCastleList.SelectedNode = this.refTvCastleListNodes[index];
        return ;
      }
    }
    for (int index = 0; index < endindex; index++) {
      Match match = regex.Match(this.refTvCastleListNodes[index].Text);
      if (match.Success) {
        this.tvCastleList.SelectedNode = this.refTvCastleListNodes[index];
        return ;
      }
    }
  }

  private void Castle_tbSearch_KeyDown(object sender, KeyEventArgs e) {
    if (e.KeyCode == Keys.Return) {
      Castle_btnSearch_Click(sender, e);
    }
    if (e.KeyCode == Keys.F3) {
      Castle_btnSearch_Click(sender, e);
    }
  }

  /// <summary>
  /// Uses the same save method name as the Kahou page, on the Castle data object.
  /// </summary>
  private void Castle_btnAllSave_Click(Object sender, EventArgs e) {
    bdCastleData.AllSaveToMessageN6P();
  }

  /// <summary>
  /// Works like the other font handlers: the four boxes are switched to the new font before the old
  /// one is disposed.
  /// </summary>
  private void Castle_cbFont_SelectedIndexChanged(Object sender, EventArgs e) {
    Font fontOld = this.fontCastle;
    this.fontCastle = this.cbFontCastle.SelectedIndex < 0 ? this.Font : new Font((string)this.cbFontCastle.Items[this.cbFontCastle.SelectedIndex], 12, FontStyle.Regular);
    this.tbCastleFullName.Font = this.fontCastle;
    this.tbCastleRubyYomi.Font = this.fontCastle;
    this.tbCastleBornEtc.Font = this.fontCastle;
    this.tbCastleRetsuden.Font = this.fontCastle;
    if (fontOld != null) fontOld.Dispose();
  }

  /// <summary>
  /// Uses the same candidate order and exact name match as the other pages, filling the Castle
  /// combo.
  /// </summary>
  private void Castle_GetValidTenshoukiFontList() {
    InstalledFontCollection cFonts = new InstalledFontCollection();
    FontFamily[] ffs = cFonts.Families;

    for(int index = 0; index < RetsudenEditorForm.aryStrFontCandidate.Length; index++) {
      for (int font = 0; font < ffs.Length; font++) {
        FontFamily ff = ffs[font];
        if (ff.Name == RetsudenEditorForm.aryStrFontCandidate[index]) {
          this.cbFontCastle.Items.Add(ff.Name);
        }
      }
    }
    if (this.cbFontCastle.Items.Count > 0) {
      this.cbFontCastle.SelectedIndex = 0;
    }
  }

  /// <summary>
  /// Finds the selected node by reference in the flat list, taking longer as the list grows. No
  /// selection, or a node that is not in the list, gives 0.
  /// </summary>
  private int GetCastleFlatSelectedIndex() {
    TreeNode selNode = this.tvCastleList.SelectedNode;
    for (int index = 0; index < this.refTvCastleListNodes.Count ; index++) {
      if (selNode == this.refTvCastleListNodes[index])return index;
    }
    return 0;
  }

  /// <summary>
  /// No repair step is needed here, because the index lookup already falls back to 0.
  /// </summary>
  private void Castle_tvCastleList_AfterSelect(object sender, TreeViewEventArgs e) {
    Castle_BDataToTextBox();
  }

  /// <summary>
  /// Uses the same layout rule as the other pages: each box is its text width plus 12, with an
  /// 8-pixel gap before the next.
  /// </summary>
  private void Castle_TextBoxWidthUpdate() {
    this.tbCastleFullName.Width = this.GetStringMeasure(this.tbCastleFullName.Text);
    this.tbCastleRubyYomi.Left = this.tbCastleFullName.Right + 8;
    this.tbCastleRubyYomi.Width = this.GetStringMeasure(this.tbCastleRubyYomi.Text);
    this.tbCastleBornEtc.Left = this.tbCastleRubyYomi.Right + 8;
    this.tbCastleBornEtc.Width = this.GetStringMeasure(this.tbCastleBornEtc.Text);
  }

  /// <summary>
  /// Adds every castle as a top-level node, so the tree has a single level. Each node is also
  /// appended to the flat list in the same order.
  /// </summary>
  private void Castle_AddElementTreeView() {
    for (int i = 0; i < this.bdCastleData.lstStrFullName.Count; i++) {
      // Castle labels use the heirloom form "{0:000} - name". The node's place in the flat list is
      // its castle's index.
      TreeNode node = new TreeNode(string.Format("{0:000} - {1}", i, this.bdCastleData.lstStrFullName[i]));
      this.tvCastleList.Nodes.Add(node);
      this.refTvCastleListNodes.Add(node);
    }
  }

  /// <summary>
  /// The lookup gives the same index into all four Castle lists, and each assignment runs a
  /// write-back handler if one is attached.
  /// </summary>
  private void Castle_BDataToTextBox() {
    int index = this.GetCastleFlatSelectedIndex();
    this.tbCastleFullName.Text = this.bdCastleData.lstStrFullName[index];
    this.tbCastleRubyYomi.Text = this.bdCastleData.lstStrRubyYomi[index];
    this.tbCastleBornEtc.Text = this.bdCastleData.lstStrBornEtc[index];
    this.tbCastleRetsuden.Text = this.bdCastleData.lstStrRetsuden[index];
  }

  /// <summary>
  /// Stores the edited name at the selected node's data index, then rewrites that node's label in
  /// the setup format.
  /// </summary>
  private void Castle_tbFullName_TextChanged(Object sender, EventArgs e) {
    int index = this.GetCastleFlatSelectedIndex();
    this.bdCastleData.lstStrFullName[index] = this.tbCastleFullName.Text;

    // Relabelling a node does not change the selection, so the AfterSelect handler stays attached.
    this.refTvCastleListNodes[index].Text = string.Format("{0:000} - {1}", index, this.tbCastleFullName.Text);
    Castle_TextBoxWidthUpdate();
  }

  /// <summary>
  /// Storing the reading can change its width, so the row of boxes is reflowed.
  /// </summary>
  private void Castle_tbRubyYomi_TextChanged(Object sender, EventArgs e) {
    int index = this.GetCastleFlatSelectedIndex();
    this.bdCastleData.lstStrRubyYomi[index] = this.tbCastleRubyYomi.Text;
    Castle_TextBoxWidthUpdate();
  }

  /// <summary>
  /// The body box has a fixed size, so the text is only stored.
  /// </summary>
  private void Castle_tbRetsuden_TextChanged(Object sender, EventArgs e) {
    int index = this.GetCastleFlatSelectedIndex();
    this.bdCastleData.lstStrRetsuden[index] = this.tbCastleRetsuden.Text;
  }

  /// <summary>
  /// The width of the text in the font chosen on the shown tab, plus the room a text box needs
  /// around it.
  /// </summary>
  private int GetStringMeasure(string strText) {
    // Starts from the Bushou font and switches to the Kahou or Castle font only when that page is
    // the selected tab. The 12 added pixels leave room for the box's border and margins; for
    // example, text measuring 100 pixels gives 112.
    Font font = this.fontBushou;
    if (this.tcRE.SelectedTab == this.tpKahou) font = this.fontKahou;
    if (this.tcRE.SelectedTab == this.tpCastle) font = this.fontCastle;
    return TextRenderer.MeasureText(strText, font).Width + 12;
  }
}
