/*
 * Models one configurator tab page built from an XML tab node and turns it into a WinForms
 * TabPage. ParseTab reads the node's names, icon, id and items, plus either its "constantPG" group
 * boxes or a nested FCtabControl built from "subtab" children. CreateTabPage then lays out the
 * icon header, the item panels, the nested control and the group boxes, and keeps the page it
 * built so that later SetName and Hide calls act on it. SetName, SetValue and the Get* collectors
 * recurse through subTabControl.TabPages, so a page and its nested pages behave as one tree.
 * Visibility, captions and prefilled values read shared mainForm state: the configured language
 * and the CurrentInterraction flags.
 */
using GarvaBex.Properties;
using VelteVik;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
    public class FCtabPage
    {
        /// <summary>
        /// True only when ParseTab found a "subtab" child and built subTabControl; every recursive
        /// method checks this before walking subTabControl.TabPages.
        /// </summary>
        public bool SubTabControlExist
        {
            get
            {
                if (this.subTabControl == (FCtabControl) null)
                    return false;
                return true;
            }
        }

        public int Id;
        public string RuName = string.Empty;
        public string EnName = string.Empty;
        public string Icon = string.Empty;
        /// <summary>
        /// Stays "tab1" until ParseTab overwrites it with its tabId argument, and ParseTab hands
        /// the new value to each constantPG group box.
        /// </summary>
        public string TabId = "tab1";
        /// <summary>
        /// Filled by ParseTab in document order, and CreateTabPage stacks the item panels top to
        /// bottom in this same order.
        /// </summary>
        public List<FCtabItem> Items = new List<FCtabItem>();
        public Bitmap BitmapForPage;
        /// <summary>
        /// Null when the tab node has no "subtab" child.
        /// </summary>
        public FCtabControl subTabControl;
        /// <summary>
        /// Set to true on each nested page by its parent's SetName; nothing in this class reads it.
        /// </summary>
        public bool IfPartOfInternalTabControl;
        /// <summary>
        /// Starts as an unattached TabPage, so SetName called before CreateTabPage changes a page
        /// that is never shown; CreateTabPage replaces it with the built page, or with null.
        /// </summary>
        private TabPage tabPageForTabControl = new TabPage();
        public bool Hidden;
        /// <summary>
        /// Only added to the page, along with pictureboxForIcon, when CreateTabPage builds a
        /// top-level page rather than one inside a sub-tab control.
        /// </summary>
        private Label nameOfTabPage = new Label();
        private PictureBox pictureboxForIcon = new PictureBox();
        /// <summary>
        /// Filled only from "constantPG" children, and only when the tab has no "subtab" child.
        /// </summary>
        public List<FCgroupBox> GroupBoxes = new List<FCgroupBox>();

        /// <summary>
        /// Hidden is only set here and is not read anywhere in this class.
        /// </summary>
        public void Hide()
        {
            this.Hidden = true;
            this.tabPageForTabControl.Visible = false;
        }

        /// <summary>
        /// A page counts as visible if any nested page, any group box or any qualifying item is
        /// visible, so a page with none of these is invisible. CreateTabPage uses this to drop
        /// empty pages.
        /// </summary>
        public bool Visible
        {
            get
            {
                if (this.SubTabControlExist)
                {
                    foreach (FCtabPage subTabControlTabPage in this.subTabControl.TabPages)
                    {
                        if (subTabControlTabPage.Visible)
                            return true;
                    }
                }
                foreach (FCgroupBox groupBox in this.GroupBoxes)
                {
                    if (groupBox.Visible)
                        return true;
                }
                foreach (FCtabItem fcTabItem in this.Items)
                {
                    // An item qualifies when it is shown and visible and either carries none of
                    // the three internal-build flags or carries a flag whose matching
                    // ShowInternalParam switch is on. For example, an item marked only
                    // ForInternalBuild114m counts only while ShowInternalParam114m is true.
                    if (fcTabItem.ShowPanel && fcTabItem.IsVisible && (!fcTabItem.ForInternalBuild && !fcTabItem.ForInternalBuild114m && !fcTabItem.ForInternalBuild114plus || fcTabItem.ForInternalBuild && mainForm.CurrentInterraction.ShowInternalParamEra || (fcTabItem.ForInternalBuild114m && mainForm.CurrentInterraction.ShowInternalParam114m || fcTabItem.ForInternalBuild114plus && mainForm.CurrentInterraction.ShowInternalParam114plus)))
                        return true;
                }
                return false;
            }
        }

        public string GetName()
        {
            // Returns the English name unless the configured language is Ru; the result is empty
            // when the matching attribute was absent.
            string str = this.EnName;
            if (mainForm.Config.Language == CurrentLanguage.Ru)
                str = this.RuName;
            return str;
        }

        public void SetName()
        {
            if (this.tabPageForTabControl != (TabPage)null)
            {
                string name = this.GetName();
                // An empty name leaves the previous caption in place, for example a tab with only
                // en_name while Russian is selected.
                if (!string.IsNullOrEmpty(name))
                {
                    this.nameOfTabPage.Text = name;
                    this.tabPageForTabControl.Text = name;
                }
            }
            foreach (FCtabItem fcTabItem in this.Items)
                fcTabItem.SetName();
            // Nested pages are flagged before being renamed, and the call recurses to any depth.
            if (this.SubTabControlExist)
            {
                foreach (FCtabPage subTabControlTabPage in this.subTabControl.TabPages)
                {
                    subTabControlTabPage.IfPartOfInternalTabControl = true;
                    subTabControlTabPage.SetName();
                }
            }
            if (this.GroupBoxes == null)
                return;
            foreach (FCgroupBox groupBox in this.GroupBoxes)
                groupBox.SetName();
        }

        /// <summary>
        /// Passes the same bytes and variable id to every direct item, then recurses into nested
        /// pages; items inside GroupBoxes are not reached from here.
        /// </summary>
        public void SetValue(List<byte> val, string trmVarId)
        {
            for (int index = 0; index < this.Items.Count; ++index)
                this.Items[index].SetValue(val, trmVarId);
            if (!this.SubTabControlExist)
                return;
            foreach (FCtabPage subTabControlTabPage in this.subTabControl.TabPages)
                subTabControlTabPage.SetValue(val, trmVarId);
        }

        /// <summary>
        /// Runs one scan over the children to detect "subtab" and "constantPG", then picks one of
        /// three layouts. With subtabs, items come only from "spec" children and the subtabs become
        /// a nested control. With constant groups, it builds group boxes plus "spec" items.
        /// Otherwise every child is offered as an item. On any exception it logs the error and
        /// returns null.
        /// </summary>
        public static FCtabPage ParseTab(XmlNode tab, string tabId, bool setName)
        {
            FCtabPage tab1 = new FCtabPage();
            try
            {
                bool subTabExist = false;
                bool constantsExist = false;
                if (tab.ChildNodes.Count != 0)
                {
                    for (int i = 0; i < tab.ChildNodes.Count; ++i)
                    {
                        // constantPG is only used when there is no subtab; with subtabs present,
                        // constantPG nodes are skipped entirely.
                        if (tab.ChildNodes[i].Name == "subtab")
                            subTabExist = true;
                        if (tab.ChildNodes[i].Name == "constantPG")
                            constantsExist = true;
                    }
                }
                if (subTabExist)
                {
                    for (int i = 0; i < tab.ChildNodes.Count; ++i)
                    {
                        if (tab.ChildNodes[i].Name == "spec")
                        {
                            foreach (XmlNode childNode in tab.ChildNodes[i].ChildNodes)
                            {
                                // CreateAndParseItem can return null for nodes it does not turn
                                // into items, and those are dropped.
                                FCtabItem fcTabItem = FCtabItem.CreateAndParseItem(childNode);
                                if (fcTabItem != null)
                                    tab1.Items.Add(fcTabItem);
                            }
                        }
                    }
                    tab1.TabId = tabId;
                    // Only ru_name, en_name, icon and id are read; any other attribute is ignored.
                    for (int i = 0; i < tab.Attributes.Count; ++i)
                    {
                        string name = tab.Attributes[i].Name;
                        if (!(name == "ru_name"))
                        {
                            if (!(name == "en_name"))
                            {
                                if (!(name == "icon"))
                                {
                                    if (name == "id")
                                        int.TryParse(tab.Attributes[i].Value, out tab1.Id);
                                }
                                else
                                    tab1.Icon = tab.Attributes[i].Value;
                            }
                            else
                                tab1.EnName = tab.Attributes[i].Value;
                        }
                        else
                            tab1.RuName = tab.Attributes[i].Value;
                    }
                    // The control receives the whole tab node, and then only the "subtab" children
                    // are parsed into its pages.
                    tab1.subTabControl = new FCtabControl(FCtabControlType.SubTabControl, tab);
                    tab1.subTabControl.ParseTabControl(tab.SelectNodes("subtab"));
                }
                else
                {
                    tab1.subTabControl = (FCtabControl)null;
                    // TabId has to be set before the constantPG loop below, because ParseGroupBox
                    // is passed tab1.TabId.
                    tab1.TabId = tabId;
                    for (int i = 0; i < tab.Attributes.Count; ++i)
                    {
                        string name = tab.Attributes[i].Name;
                        if (!(name == "ru_name"))
                        {
                            if (!(name == "en_name"))
                            {
                                if (!(name == "icon"))
                                {
                                    if (name == "id")
                                        int.TryParse(tab.Attributes[i].Value, out tab1.Id);
                                }
                                else
                                    tab1.Icon = tab.Attributes[i].Value;
                            }
                            else
                                tab1.EnName = tab.Attributes[i].Value;
                        }
                        else
                            tab1.RuName = tab.Attributes[i].Value;
                    }
                    if (tab.ChildNodes.Count != 0)
                    {
                        if (constantsExist)
                        {
                            foreach (XmlNode selectNode in tab.SelectNodes("constantPG"))
                            {
                                FCgroupBox fcGroupBox = new FCgroupBox();
                                FCgroupBox groupBox = FCgroupBox.ParseGroupBox(selectNode, tab1.TabId);
                                if (groupBox != null)
                                    tab1.GroupBoxes.Add(groupBox);
                            }
                            for (int i = 0; i < tab.ChildNodes.Count; ++i)
                            {
                                if (tab.ChildNodes[i].Name == "spec")
                                {
                                    foreach (XmlNode childNode in tab.ChildNodes[i].ChildNodes)
                                    {
                                        FCtabItem fcTabItem = FCtabItem.CreateAndParseItem(childNode);
                                        if (fcTabItem != null)
                                            tab1.Items.Add(fcTabItem);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without subtabs or constant groups, every direct child, not just
                            // "spec", is tried as an item.
                            foreach (XmlNode childNode in tab.ChildNodes)
                            {
                                FCtabItem fcTabItem = FCtabItem.CreateAndParseItem(childNode);
                                if (fcTabItem != null)
                                    tab1.Items.Add(fcTabItem);
                            }
                        }
                    }
                }
                return tab1;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка в разборе вкладки: " + ex.ToString());
                // A failure part-way through discards the partly filled page, so callers receive
                // null rather than an incomplete tab.
                tab1 = (FCtabPage)null;
            }
            return tab1;
        }

        /// <summary>
        /// Builds a white, auto-scrolling TabPage named "tabPage" plus number. A top-level page
        /// gets an icon and name header, then item panels are stacked below it, followed by the
        /// nested control and the group boxes. The result is stored in tabPageForTabControl; it is
        /// null when the page is not Visible or when building throws.
        /// </summary>
        public TabPage CreateTabPage(int number, bool pageOfSubTabControl)
        {
            TabPage tabPage = new TabPage();
            try
            {
                tabPage.BackColor = Color.White;
                tabPage.AutoScroll = true;
                tabPage.Name = "tabPage" + Convert.ToString(number);
                tabPage.Padding = new Padding(3);
                tabPage.TabIndex = 0;
                tabPage.AutoScroll = true;
                int iconWidth = FCtabControl.IconWidth;
                int iconHeight = FCtabControl.IconHeight;
                if (!pageOfSubTabControl)
                {
                    this.pictureboxForIcon.Location = new Point(15, 5);
                    this.nameOfTabPage.Text = this.GetName();
                    this.nameOfTabPage.TabIndex = 0;
                    this.nameOfTabPage.AutoSize = true;
                    this.nameOfTabPage.Name = "name_of_tabPage" + Convert.ToString(number);
                    tabPage.Controls.Add((Control)this.pictureboxForIcon);
                    tabPage.Controls.Add((Control)this.nameOfTabPage);
                    if (!string.IsNullOrEmpty(this.Icon))
                    {
                        // The icon name is looked up in the resources and rescaled to the shared
                        // icon size. The label sits 10 px to the right of the icon, at half the
                        // icon height. For example, with an icon width of 32 the label x is 15 +
                        // 32 + 10 = 57.
                        this.BitmapForPage = new Bitmap((Image)(Bitmap)Resources.ResourceManager.GetObject(this.Icon), iconWidth, iconHeight);
                        this.pictureboxForIcon.Image = (Image)this.BitmapForPage;
                        this.pictureboxForIcon.Size = new Size(iconWidth, iconHeight);
                        this.nameOfTabPage.Location = new Point(this.pictureboxForIcon.Location.X + iconWidth + 10, iconHeight / 2);
                        tabPage.ImageIndex = 0;
                    }
                }
                // num1 is the y position of the next panel. It starts at 6 and, on top-level
                // pages, moves down by the icon height to clear the header. With an icon height of
                // 32, the first panel sits at y = 38, and a 40 px panel pushes the next one to 78.
                int num1 = 6;
                if (!pageOfSubTabControl)
                    num1 += iconHeight;
                foreach (FCtabItem obj in this.Items)
                {
                    // Items with these variable ids are prefilled before their control is built:
                    // the web-page field with the firmware URL, the name field with the terminal
                    // name, and six check boxes set to checked. If such an item is not the
                    // expected type, the cast throws and the page comes back null.
                    switch (obj.VarIdObject.Id)
                    {
                        case VelteVik.VarId.SOFT_WWW_PAGE:
                            ((FCtextEdit)obj).SetText(this.GetURL());
                            break;
                        case VelteVik.VarId.UNIJSON_NAME:
                            ((FCtextEdit)obj).SetText(this.GetTerminalName());
                            break;
                        case VelteVik.VarId.SENSOR_DUTURONU_NAPR_V_SENSOR:
                        case VelteVik.VarId.SENSOR_DUTURONU_NAPR_V_SENSOR_M:
                        case VelteVik.VarId.BT_WLAN_ON:
                        case VelteVik.VarId.BT_WLAN_ON_M:
                        case VelteVik.VarId.USB_BOX_ON:
                        case VelteVik.VarId.USB_BOX_ON_M:
                            ((FCcheckBox)obj).SetChecked(true);
                            break;
                    }
                    // Only panels that exist and have ShowPanel take up vertical space, so hidden
                    // items leave no gap in the stack.
                    TableLayoutPanel control = obj.GetControl(false);
                    obj.SetVisibility();
                    if (control != null && obj.ShowPanel)
                    {
                        control.Location = new Point(0, num1);
                        tabPage.Controls.Add((Control)control);
                        control.BringToFront();
                        num1 += control.Size.Height;
                    }
                    tabPage.Refresh();
                }
                if (this.SubTabControlExist)
                {
                    // The nested control is added after the item panels and is not given a
                    // location here.
                    TabControl tabControl = this.subTabControl.GetTabControl();
                    if (tabControl != (TabControl)null)
                    {
                        tabPage.Controls.Add((Control)tabControl);
                        tabControl.BringToFront();
                        tabPage.Refresh();
                    }
                }
                if (this.GroupBoxes != null)
                {
                    foreach (FCgroupBox groupBox in this.GroupBoxes)
                    {
                        // Group boxes are added without setting a location here; a null box is
                        // skipped.
                        GroupBox boxControl = groupBox.GetGroupBox();
                        if (boxControl != (GroupBox)null)
                            tabPage.Controls.Add((Control)boxControl);
                    }
                }
                tabPage.HorizontalScroll.Visible = false;
                tabPage.HorizontalScroll.Enabled = false;
                // Visible is checked only after all controls are built, and an invisible page also
                // clears tabPageForTabControl.
                if (!this.Visible)
                    tabPage = (TabPage)null;
                this.tabPageForTabControl = tabPage;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog(ex.ToString());
                tabPage = (TabPage)null;
            }
            return tabPage;
        }

        /// <summary>
        /// A connected device's FortType takes precedence. Otherwise, CreateConfiguration uses the
        /// type for the file hardware number, and DoingNothing uses Fort114Type. Any other activity
        /// while disconnected, or a null type, gives "".
        /// </summary>
        public string GetURL()
        {
            FortType fortType1 = (FortType)null;
            if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.CreateConfiguration)
                fortType1 = FortType.GetFortTypeByHW(mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);
            if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.DoingNothing && !mainForm.CurrentInterraction.DeviceConnected)
                fortType1 = (FortType)new Fort114Type();
            if (mainForm.CurrentInterraction.DeviceConnected)
            {
                FortType fortType2 = mainForm.CurrentInterraction.FortType;
                if ((object)fortType2 == null)
                    return "";
                return fortType2.FirmwareURL;
            }
            FortType fortType3 = fortType1;
            if ((object)fortType3 == null)
                return "";
            return fortType3.FirmwareURL;
        }

        /// <summary>
        /// Chooses the FortType by the same rules as GetURL, but returns its TerminalName.
        /// </summary>
        public string GetTerminalName()
        {
            FortType fortType1 = (FortType)null;
            if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.CreateConfiguration)
                fortType1 = FortType.GetFortTypeByHW(mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);
            if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.DoingNothing && !mainForm.CurrentInterraction.DeviceConnected)
                fortType1 = (FortType)new Fort114Type();
            if (mainForm.CurrentInterraction.DeviceConnected)
            {
                FortType fortType2 = mainForm.CurrentInterraction.FortType;
                if ((object)fortType2 == null)
                    return "";
                return fortType2.TerminalName;
            }
            FortType fortType3 = fortType1;
            if ((object)fortType3 == null)
                return "";
            return fortType3.TerminalName;
        }

        /// <summary>
        /// Returns null unless CreateTabPage loaded an icon for a top-level page.
        /// </summary>
        public System.Drawing.Image GetIcon() => this.pictureboxForIcon.Image;

        /// <summary>
        /// Collects items that already have an ItemPanel, which in practice means after their
        /// controls were built, and that have ShowPanel set. onlyVars also drops IsNotVar items.
        /// The order is direct items, then items of changeable group boxes, then the nested pages'
        /// results.
        /// </summary>
        public List<FCtabItem> GetProperTabItems(bool onlyVars = false)
        {
            List<FCtabItem> fcTabItemList = new List<FCtabItem>();
            foreach (FCtabItem fcTabItem in this.Items)
            {
                if (fcTabItem.ItemPanel != null && fcTabItem.ShowPanel && (!onlyVars || !fcTabItem.IsNotVar))
                    fcTabItemList.Add(fcTabItem);
            }
            foreach (FCgroupBox groupBox in this.GroupBoxes)
            {
                if (groupBox.Changeable)
                {
                    foreach (FCtabItem fcTabItem in groupBox.Items)
                    {
                        if (fcTabItem.ItemPanel != null && fcTabItem.ShowPanel && (!onlyVars || !fcTabItem.IsNotVar))
                            fcTabItemList.Add(fcTabItem);
                    }
                }
            }
            if (!this.SubTabControlExist)
                return fcTabItemList;
            foreach (FCtabPage subTabControlTabPage in this.subTabControl.TabPages)
                fcTabItemList.AddRange((IEnumerable<FCtabItem>)subTabControlTabPage.GetProperTabItems(onlyVars));
            return fcTabItemList;
        }

        /// <summary>
        /// Collects Component-type items from this page and from nested pages; components inside
        /// group boxes are not included.
        /// </summary>
        public List<FCcomponent> GetUserControls()
        {
            List<FCcomponent> userControls = new List<FCcomponent>();
            foreach (FCtabItem fcTabItem in this.Items)
            {
                if (fcTabItem.Type == TypeEnums.ItemType.Component)
                    userControls.Add((FCcomponent)fcTabItem);
            }
            if (!this.SubTabControlExist)
                return userControls;
            foreach (FCtabPage subTabControlTabPage in this.subTabControl.TabPages)
                userControls.AddRange((IEnumerable<FCcomponent>)subTabControlTabPage.GetUserControls());
            return userControls;
        }

        /// <summary>
        /// Adds up ReadParamsCount over components, nested pages included. For example, components
        /// with 3 and 2 read parameters plus a nested page totalling 4 give 9.
        /// </summary>
        public int GetUserControlsItemsForRead()
        {
            int itemsForRead = 0;
            foreach (FCtabItem fcTabItem in this.Items)
            {
                if (fcTabItem.Type == TypeEnums.ItemType.Component)
                    itemsForRead += ((FCcomponent)fcTabItem).ReadParamsCount;
            }
            if (!this.SubTabControlExist)
                return itemsForRead;
            foreach (FCtabPage subTabControlTabPage in this.subTabControl.TabPages)
                itemsForRead += subTabControlTabPage.GetUserControlsItemsForRead();
            return itemsForRead;
        }

        /// <summary>
        /// Same walk as GetUserControlsItemsForRead, but sums WriteParamsCount.
        /// </summary>
        public int GetUserControlsItemsForWrite()
        {
            int itemsForWrite = 0;
            foreach (FCtabItem fcTabItem in this.Items)
            {
                if (fcTabItem.Type == TypeEnums.ItemType.Component)
                    itemsForWrite += ((FCcomponent)fcTabItem).WriteParamsCount;
            }
            if (!this.SubTabControlExist)
                return itemsForWrite;
            foreach (FCtabPage subTabControlTabPage in this.subTabControl.TabPages)
                itemsForWrite += subTabControlTabPage.GetUserControlsItemsForWrite();
            return itemsForWrite;
        }

        /// <summary>
        /// Takes every item of every group box, whatever its Changeable or Visible setting, then
        /// appends the results from nested pages.
        /// </summary>
        public List<FCtabItem> GetItemsForGroupBoxes()
        {
            List<FCtabItem> groupBoxes = new List<FCtabItem>();
            if (this.GroupBoxes == null)
                return groupBoxes;
            foreach (FCgroupBox groupBox in this.GroupBoxes)
            {
                foreach (FCtabItem fcTabItem in groupBox.Items)
                    groupBoxes.Add(fcTabItem);
            }
            if (!this.SubTabControlExist)
                return groupBoxes;
            foreach (FCtabPage subTabControlTabPage in this.subTabControl.TabPages)
                groupBoxes.AddRange((IEnumerable<FCtabItem>)subTabControlTabPage.GetItemsForGroupBoxes());
            return groupBoxes;
        }

        /// <summary>
        /// Needed because GetProperTabItems on this page already includes the nested pages' items;
        /// this check tells whether an item actually belongs to a nested page.
        /// </summary>
        private bool IsSubTabItem(FCtabItem item)
        {
            if (!this.SubTabControlExist)
                return false;
            foreach (FCtabPage subTabControlTabPage in this.subTabControl.TabPages)
            {
                if (subTabControlTabPage.GetProperTabItems(false).Contains(item))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// For the State type, first adds this page's own TimeAndState item, skipping any that
        /// belong to a nested page. It then adds items of visible group boxes matching the type and
        /// changeable flag, and recurses, so each nested page can contribute its own TimeAndState
        /// item.
        /// </summary>
        public List<FCtabItem> GetItemsForGroupBoxes(TypeEnums.GroupBoxType grbType, bool changeable)
        {
            List<FCtabItem> groupBoxes = new List<FCtabItem>();
            foreach (FCtabItem properTabItem in this.GetProperTabItems(false))
            {
                if (properTabItem.Type == TypeEnums.ItemType.TimeAndState && grbType == TypeEnums.GroupBoxType.State && !this.IsSubTabItem(properTabItem))
                {
                    groupBoxes.Add(properTabItem);
                    // The break limits this page level to at most one TimeAndState item.
                    break;
                }
            }
            if (this.GroupBoxes == null)
                return groupBoxes;
            foreach (FCgroupBox groupBox in this.GroupBoxes)
            {
                if (groupBox.Changeable == changeable && groupBox.Type == grbType && groupBox.Visible)
                {
                    foreach (FCtabItem fcTabItem in groupBox.Items)
                        groupBoxes.Add(fcTabItem);
                }
            }
            if (!this.SubTabControlExist)
                return groupBoxes;
            foreach (FCtabPage subTabControlTabPage in this.subTabControl.TabPages)
                groupBoxes.AddRange((IEnumerable<FCtabItem>)subTabControlTabPage.GetItemsForGroupBoxes(grbType, changeable));
            return groupBoxes;
        }
    }
}
