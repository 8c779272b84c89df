/*
 * Wraps one WinForms TabControl that is configured from XML attributes and filled with pages
 * parsed from XML nodes. It works either as the main control (left-aligned, owner-drawn, with
 * icons) or as a sub control. The expected order is: the constructor (type defaults, then
 * ParseSettings), then ParseTabControl to build FCtabPage objects, then GetTabControl to create
 * the WinForms pages. For the main type, GetTabControl also refills the static properTabItems and
 * TabItems lists, links recessive items to the items they depend on, and attaches dominant-item
 * events. Lookups, value setting, unique-parameter merging and the Bluetooth scan read all work on
 * those static lists, which every instance shares.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using VelteVik;

namespace GarvaBex
{
    /// <summary>
    /// One instance per TabControl. Its TabPages and settings belong to the instance, but the item
    /// lists and icon dimensions are static, so whichever instance last rebuilds or parses them
    /// overwrites them for all.
    /// </summary>
    public class FCtabControl
    {
        /// <summary>
        /// Working copy of the control's position. location_x and location_y each change one
        /// coordinate and then assign the whole point, so the other coordinate keeps the value it
        /// had from the type defaults or an earlier attribute.
        /// </summary>
        private Point leftTopCorner;
        /// <summary>
        /// Static, default 40 pixels: an icon_h parsed for one instance changes the icon height
        /// used by every instance that later reaches the end of ParseSettings.
        /// </summary>
        public static int IconHeight = 40;
        /// <summary>
        /// Static like IconHeight; set by icon_w and applied to the ImageList at the end of
        /// ParseSettings.
        /// </summary>
        public static int IconWidth = 40;

        /// <summary>
        /// Counts only items in the static list whose panel is shown. It stays 0 until a main
        /// control's GetTabControl, or ClearParams, has filled the list.
        /// </summary>
        public int CountProperTabItems
        {
            get
            {
                return properTabItems.Count(x => x.ShowPanel == true);
            }
        }

        /// <summary>
        /// Adds up each page's own read count; the result is 0 when no pages were parsed.
        /// </summary>
        public int CountUserControlsItemsForRead
        {
            get
            {
                int result = 0;

                foreach (var item in TabPages)
                {
                    result += item.GetUserControlsItemsForRead();
                }

                return result;
            }
        }

        /// <summary>
        /// Same walk as the read count, using each page's write count instead.
        /// </summary>
        public int CountUserControlsItemsForWrite
        {
            get
            {
                int result = 0;

                foreach (var item in TabPages)
                {
                    result += item.GetUserControlsItemsForWrite();
                }

                return result;
            }
        }

        /// <summary>
        /// The single WinForms control this wrapper configures. Get returns it as it is;
        /// GetTabControl clears and refills its pages before returning it.
        /// </summary>
        private TabControl currentTabControl = new TabControl();
        /// <summary>
        /// Starts as the control's Size after the type defaults. page_w and page_h each replace one
        /// dimension and push the whole size back to the control.
        /// </summary>
        Size pageSize;

        /// <summary>
        /// Page models in XML order. ParseTabControl appends to this list and nothing in this class
        /// removes entries, so a second parse adds a second set of pages.
        /// </summary>
        public List<FCtabPage> TabPages = new List<FCtabPage>();
        /// <summary>
        /// Static list refilled from every page's GetProperTabItems(true) result. It is the main
        /// source for FindItemInProperTabItems, SetValue, the unique lists and
        /// CreateUniqueParamsDic.
        /// </summary>
        public static List<FCtabItem> properTabItems = new List<FCtabItem>();
        /// <summary>
        /// Static companion list filled from GetProperTabItems(false). Dependency resolution and
        /// dominant-event wiring search this list rather than properTabItems.
        /// </summary>
        public static List<FCtabItem> TabItems = new List<FCtabItem>();

        /// <summary>
        /// Fixed by the constructor. ParseTabControl and GetTabControl switch on it to choose the
        /// page flavour and to decide whether icons and item lists are built.
        /// </summary>
        FCtabControlType tabControlType;

        /// <summary>
        /// Images are keyed by the page index as a string. The list is attached to the control only
        /// for the main type, and its ImageSize comes from the static icon dimensions at the end of
        /// ParseSettings.
        /// </summary>
        public ImageList IconsForTabControl = new ImageList();

        /// <summary>
        /// Single dictionary reused by CreateUniqueParamsDic. Each call clears and refills it and
        /// returns this same object, so a result from an earlier call changes when the method runs
        /// again.
        /// </summary>
        Dictionary<string, UniqueParam> uniqueParams = new Dictionary<string, UniqueParam>();
        /// <summary>
        /// Tab header size for the main control, 120 by 40 by default. The panel_item_w attribute
        /// writes its Height and panel_item_h writes its Width.
        /// </summary>
        private Size panelItemSize = new Size(120, 40);
        /// <summary>
        /// Items of TabItems that report themselves recessive. SetDependences collects them and
        /// UpdateDependences walks them again.
        /// </summary>
        private List<FCtabItem> recessiveTabItemList = new List<FCtabItem>();
        /// <summary>
        /// Items whose events were attached by the last AttachEventsToDominantTabItems call. They
        /// are kept so the next GetTabControl can detach them before the lists are rebuilt.
        /// </summary>
        private List<FCtabItem> dominantTabItemList = new List<FCtabItem>();

        /// <summary>
        /// Applies the defaults for the given type and records the resulting position and size as
        /// starting values. The XML node's attributes then override them.
        /// </summary>
        public FCtabControl(FCtabControlType type, XmlNode tab)
        {
            tabControlType = type;
            switch (tabControlType)
            {
                // Main layout: tabs stacked down the left side with a fixed header size, at
                // location 12,12. No Size is set, so pageSize starts from a new TabControl's
                // default size.
                case FCtabControlType.MainTabControl:
                    {
                        // заполняем TabControl
                        currentTabControl.Alignment = TabAlignment.Left;
                        currentTabControl.Multiline = true;
                        currentTabControl.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)));
                        currentTabControl.Dock = DockStyle.None;
                        currentTabControl.Margin = new Padding(3, 3, 3, 3);
                        currentTabControl.MaximumSize = new Size(0, 0);
                        currentTabControl.MinimumSize = new Size(0, 0);
                        currentTabControl.Name = "Main_TabControl";
                        currentTabControl.SelectedIndex = 0;
                        currentTabControl.TabIndex = 0;
                        currentTabControl.SizeMode = TabSizeMode.Fixed;
                        // OwnerDrawFixed makes the control raise DrawItem for every tab header
                        // instead of painting it, so the look of the headers depends on whoever
                        // handles DrawItem; CallDrawItem forces such a repaint.
                        currentTabControl.DrawMode = TabDrawMode.OwnerDrawFixed;
                        currentTabControl.Location = new Point(12, 12);
                        currentTabControl.ItemSize = panelItemSize;
                        // Only the main control reacts to tab selection.
                        currentTabControl.Selected += CurrentTabControl_Selected;
                    }
                    break;
                // Sub layout: top tabs drawn by the system, fixed at 5,180 with size 400 by 250.
                // These become the starting position and page size that XML attributes adjust.
                case FCtabControlType.SubTabControl:
                    {
                        // заполняем TabControl
                        currentTabControl.Alignment = TabAlignment.Top;
                        currentTabControl.Multiline = true;
                        currentTabControl.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)));
                        currentTabControl.Appearance = TabAppearance.Normal;
                        currentTabControl.CausesValidation = true;
                        currentTabControl.Cursor = System.Windows.Forms.Cursors.Default;
                        currentTabControl.Dock = DockStyle.None;
                        currentTabControl.DrawMode = TabDrawMode.Normal;
                        currentTabControl.Enabled = true;
                        currentTabControl.Margin = new Padding(3, 3, 3, 3);
                        currentTabControl.MaximumSize = new Size(0, 0);
                        currentTabControl.MinimumSize = new Size(0, 0);
                        currentTabControl.SelectedIndex = 0;
                        currentTabControl.TabIndex = 2;
                        currentTabControl.Location = new Point(5, 180);
                        currentTabControl.Size = new Size(400, 250);
                    }
                    break;
                // Nothing after the switch runs for this type: the control keeps its TabControl
                // defaults, leftTopCorner and pageSize stay empty, and the attributes are never
                // parsed.
                case FCtabControlType.UnknownType:
                    mainForm.AddToLog("Тип контролла не был определен");
                    return;
            }
            // Captured after the defaults so that each XML attribute later overrides only the one
            // coordinate or dimension it names.
            leftTopCorner = currentTabControl.Location;
            pageSize = currentTabControl.Size; // размер страниц TabControl
            ParseSettings(tab);
        }

        /// <summary>
        /// Page tags are assigned from the page Id in GetTabControl. Selecting the page whose Id
        /// renders as "11" recomputes traffic through the current interaction; selecting any other
        /// page does nothing here.
        /// </summary>
        private void CurrentTabControl_Selected(object sender, TabControlEventArgs e)
        {
            if (currentTabControl.SelectedTab.Tag.ToString() == "11")
            {
                mainForm.CurrentInterraction.MyTrafficCalculator.CalculateTraffic();
            }
        }

        /// <summary>
        /// Walks every attribute of the node once, in document order, and ignores names it does not
        /// recognise. Each numeric case has its own try, so a value that Convert.ToInt32 cannot
        /// parse is logged and the remaining attributes are still processed.
        /// </summary>
        public void ParseSettings(XmlNode tab)
        {
            for (int i = 0; i < tab.Attributes.Count; i++)
            {
                switch (tab.Attributes[i].Name)
                {
                    case "alignment":
                        {
                            string s = tab.Attributes[i].Value;
                            s = s.ToLower();
                            // Compared in lower case, so "Top" and "TOP" both work. An unknown
                            // value falls back to Left rather than keeping the type default, so a
                            // sub control given "middle" ends up left-aligned.
                            switch (s)
                            {
                                case "left":
                                    currentTabControl.Alignment = TabAlignment.Left;
                                    break;
                                case "right":
                                    currentTabControl.Alignment = TabAlignment.Right;
                                    break;
                                case "top":
                                    currentTabControl.Alignment = TabAlignment.Top;
                                    break;
                                case "bottom":
                                    currentTabControl.Alignment = TabAlignment.Bottom;
                                    break;
                                default:
                                    currentTabControl.Alignment = TabAlignment.Left;
                                    break;
                            }
                        }
                        break;
                    case "multiline":
                        // Only the text "false", in any case, turns multiline off. Every other
                        // value, including an empty one, turns it on.
                        if (tab.Attributes[i].Value.ToLower() == "false")
                        {
                            currentTabControl.Multiline = false;
                        }
                        else
                        {
                            currentTabControl.Multiline = true;
                        }
                        break;
                    // An empty value leaves X unchanged but still reassigns the location; for
                    // example, location_x="" keeps 12 on the main control.
                    case "location_x":
                        try
                        {
                            string s = tab.Attributes[i].Value;
                            if (!string.IsNullOrEmpty(s))
                            {
                                leftTopCorner.X = Convert.ToInt32(s);
                            }
                            currentTabControl.Location = leftTopCorner;
                        }
                        catch (Exception e)
                        {
                            mainForm.AddToLog("Ошибка разбора координаты главного TabControl: " + e.ToString());
                        }
                        break;
                    case "location_y":
                        try
                        {
                            string s = tab.Attributes[i].Value;

                            // When IsEraGlonassTerminal is set, the node's id attribute overrides
                            // the given Y. Id 4 gives 120, or 170 in an internal build. Id 20
                            // gives 10, or 70 when IsAsnTerminal, plus 110 in an internal build
                            // (for example 180). In those two cases the attribute's own value is
                            // ignored, and because the id is read by name, its position in the
                            // node does not matter.
                            bool needAdjustLocation = mainForm.CurrentInterraction.IsEraGlonassTerminal;
                            bool isEraGlonassPlatterKIT = false;
                            bool isASN_Box = false;
                            if (needAdjustLocation)
                            {
                                if (tab.Attributes.GetNamedItem("id") != null)
                                {
                                    isEraGlonassPlatterKIT = tab.Attributes.GetNamedItem("id").Value == "4";
                                    isASN_Box = tab.Attributes.GetNamedItem("id").Value == "20";
                                }
                            }

                            if (isEraGlonassPlatterKIT)
                            {
                                leftTopCorner.Y = 120;
                                if (mainForm.InternalBuild)
                                {
                                    leftTopCorner.Y += 50;
                                }
                            }
                            else if (isASN_Box)
                            {
                                leftTopCorner.Y = 10;
                                if (mainForm.CurrentInterraction.IsAsnTerminal)
                                {
                                    leftTopCorner.Y = 70;
                                }
                                if (mainForm.InternalBuild)
                                {
                                    leftTopCorner.Y += 110;
                                }
                            }
                            else if (!string.IsNullOrEmpty(s))
                            {
                                leftTopCorner.Y = Convert.ToInt32(s);
                            }
                            currentTabControl.Location = leftTopCorner;
                        }
                        catch (Exception e)
                        {
                            mainForm.AddToLog("Ошибка разбора координаты главного TabControl: " + e.ToString());
                        }
                        break;
                    // Stored in the static field and applied to the ImageList only after the loop,
                    // so icon_w and icon_h may appear in any order.
                    case "icon_w":
                        try
                        {
                            string s = tab.Attributes[i].Value;
                            if (!string.IsNullOrEmpty(s))
                            {
                                IconWidth = Convert.ToInt32(s);
                            }
                        }
                        catch (Exception e)
                        {
                            mainForm.AddToLog("Ошибка разбора ширины прямоугольника под картинку-иконку главного TabControl: " + e.ToString());
                        }
                        break;
                    case "icon_h":
                        try
                        {
                            string s = tab.Attributes[i].Value;
                            if (!string.IsNullOrEmpty(s))
                            {
                                IconHeight = Convert.ToInt32(s);
                            }
                        }
                        catch (Exception e)
                        {
                            mainForm.AddToLog("Ошибка разбора высоты прямоугольника под картинку-иконку главного TabControl: " + e.ToString());
                        }
                        break;
                    // Writes the Height of the header size, not its Width. The size is pushed to
                    // the control only while that dimension is positive, so "0" is kept in
                    // panelItemSize but not applied; a later panel_item_h still applies the whole
                    // size, including that 0.
                    case "panel_item_w":
                        try
                        {
                            string s = tab.Attributes[i].Value;
                            if (!string.IsNullOrEmpty(s))
                            {
                                panelItemSize.Height = Convert.ToInt32(s);
                            }
                            if (panelItemSize.Height > 0)
                            {
                                currentTabControl.ItemSize = panelItemSize;
                            }
                        }
                        catch (Exception e)
                        {
                            mainForm.AddToLog("Ошибка разбора ширины прямоугольников под иконку и название страницы: " + e.ToString());
                        }
                        break;
                    // Mirror of panel_item_w: this one writes Width and applies the size only
                    // while Width is positive.
                    case "panel_item_h":
                        try
                        {
                            string s = tab.Attributes[i].Value;
                            if (!string.IsNullOrEmpty(s))
                            {
                                panelItemSize.Width = Convert.ToInt32(s);
                            }
                            if (panelItemSize.Width > 0)
                            {
                                currentTabControl.ItemSize = panelItemSize;
                            }
                        }
                        catch (Exception e)
                        {
                            mainForm.AddToLog("Ошибка разбора высоты прямоугольника под картинку-иконку главного TabControl: " + e.ToString());
                        }
                        break;
                    // For example, page_w="500" on the sub control gives 500 by 250 until a page_h
                    // changes the height.
                    case "page_w": // размер страниц TabControl
                        try
                        {
                            string s = tab.Attributes[i].Value;
                            if (!string.IsNullOrEmpty(s))
                            {
                                pageSize.Width = Convert.ToInt32(s);
                            }
                            if (pageSize.Width > 0)
                            {
                                currentTabControl.Size = pageSize;
                            }
                        }
                        catch (Exception e)
                        {
                            mainForm.AddToLog("Ошибка разбора ширины TabPage главного TabControl: " + e.ToString());
                        }
                        break;
                    // When IsEraGlonassTerminal is set, id 4 forces the height to 375, and id 20
                    // widens the page by 10 instead of reading the value; that +10 is lost if a
                    // page_w attribute comes later in the node. Otherwise the attribute sets the
                    // height; for example, page_h="300" after page_w="500" gives 500 by 300.
                    case "page_h": // размер страниц TabControl
                        try
                        {
                            string s = tab.Attributes[i].Value;

                            bool needAdjustPageHeight = mainForm.CurrentInterraction.IsEraGlonassTerminal;
                            bool isEraGlonassPlatterKIT = false;
                            bool isASN_Box = false;
                            if (needAdjustPageHeight)
                            {
                                if (tab.Attributes.GetNamedItem("id") != null)
                                {
                                    isEraGlonassPlatterKIT = tab.Attributes.GetNamedItem("id").Value == "4";
                                    isASN_Box = tab.Attributes.GetNamedItem("id").Value == "20";
                                }
                            }
                            if (isEraGlonassPlatterKIT)
                            {
                                pageSize.Height = 375;
                            }
                            else if (isASN_Box)
                            {
                                pageSize.Width += 10;
                            }
                            else if (!string.IsNullOrEmpty(s))
                            {
                                pageSize.Height = Convert.ToInt32(s);
                            }

                            // For id 20 the height is whatever it was before, so the size reaches
                            // the control only if that earlier height is already positive.
                            if (pageSize.Height > 0)
                            {
                                currentTabControl.Size = pageSize;
                            }
                        }
                        catch (Exception e)
                        {
                            mainForm.AddToLog("Ошибка разбора высоты TabPage главного TabControl: " + e.ToString());
                        }
                        break;
                }
            }

            // Runs after every attribute, so the ImageList always takes the current static icon
            // size: 40 by 40 unless icon_w or icon_h changed it here or in another instance.
            IconsForTabControl.ImageSize = new Size(IconWidth, IconHeight);
        }

        /// <summary>
        /// Uses no instance state. Returns the value of the first attribute named exactly
        /// "supportedHWversions", or an empty string when the node has none.
        /// </summary>
        public string GetSupportedHWversions(XmlNode rootTab)
        {
            var result = string.Empty;

            for (int i = 0; i < rootTab.Attributes.Count; i++)
            {
                if (rootTab.Attributes[i].Name == "supportedHWversions")
                {
                    result = rootTab.Attributes[i].Value;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Each node becomes an FCtabPage named after its position: tab0, tab1, and so on. The flag
        /// passed to ParseTab is true only for the main control. An exception stops the loop, keeps
        /// the pages already added, and is logged rather than thrown.
        /// </summary>
        public void ParseTabControl(XmlNodeList incomingTabs)
        {
            try
            {
                for (int i = 0; i < incomingTabs.Count; i++)
                {
                    FCtabPage fCtabPage;
                    switch (tabControlType)
                    {
                        case FCtabControlType.MainTabControl:
                            fCtabPage = FCtabPage.ParseTab(incomingTabs[i], "tab" + i.ToString(), true);
                            break;
                        case FCtabControlType.SubTabControl:
                            fCtabPage = FCtabPage.ParseTab(incomingTabs[i], "tab" + i.ToString(), false);
                            break;
                        // No page is parsed for an unknown type; the null result is skipped just
                        // below.
                        default:
                            fCtabPage = null;
                            break;
                    }
                    if (fCtabPage != null)
                    {
                        TabPages.Add(fCtabPage);
                    }
                }
            }
            catch (Exception e)
            {
                mainForm.AddToLog("Ошибка при разборе переменных по вкладкам tabControl-а: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the control without building any pages; GetTabControl is the call that fills
        /// them.
        /// </summary>
        public TabControl Get()
        {
            return currentTabControl;
        }

        /// <summary>
        /// Reads Hidden on each page and discards the value, so any effect comes from that
        /// property's getter.
        /// </summary>
        public void Rebuild()
        {
            if (TabPages.Count > 0)
            {
                foreach (var tabPage in TabPages)
                {
                    _ = tabPage.Hidden;
                }
            }
        }

        /// <summary>
        /// Builds the WinForms pages from TabPages and returns the control. For the sub type it
        /// returns null when no page was created, so the caller can leave the control out. Any
        /// exception is logged, and the control is still refreshed and returned holding whatever
        /// pages were added before the failure.
        /// </summary>
        public TabControl GetTabControl()
        {
            try
            {
                // Old pages and icons are removed only when there are pages to replace them. With
                // an empty TabPages, the earlier pages stay on the control.
                if (TabPages.Count > 0)
                {
                    IconsForTabControl.Images.Clear();
                    currentTabControl.TabPages.Clear();
                }
                if (tabControlType == FCtabControlType.MainTabControl)
                {
                    // AttachEventsToDominantTabItems resets dominantTabItemList without detaching
                    // anything, so this is the only place where the items wired by the previous
                    // build lose their events.
                    DeAttachEventsFromDominantTabItems();
                }

                for (int i = 0; i < TabPages.Count; i++)
                {
                    TabPage tp = null;
                    switch (tabControlType)
                    {
                        case FCtabControlType.MainTabControl:
                            tp = TabPages[i].CreateTabPage(i, false);
                            break;
                        case FCtabControlType.SubTabControl:
                            tp = TabPages[i].CreateTabPage(i, true);
                            break;
                        default:
                            mainForm.AddToLog("Тип контролла не определен");
                            return null;
                    }

                    if (tp != null)
                    {
                        if (tabControlType == FCtabControlType.MainTabControl)
                        {
                            // Only main pages that have an icon get an image, stored under the key
                            // i (as text) and selected with ImageIndex i.
                            if (TabPages[i].GetIcon() != null)
                            {
                                IconsForTabControl.Images.Add(Convert.ToString(i), TabPages[i].GetIcon());
                                tp.ImageIndex = i;
                            }
                        }

                        tp.Text = TabPages[i].GetName();
                        // The Tag carries the page Id that CurrentTabControl_Selected compares
                        // with "11".
                        tp.Tag = TabPages[i].Id;
                        currentTabControl.TabPages.Add(tp);
                        tp.BringToFront();
                    }
                }

                // The item lists can only be gathered after every page has created its controls.
                // The order below matters: first both lists, then the dependencies that search
                // TabItems, then the event wiring, and the icons are attached last.
                switch (tabControlType)
                {
                    case FCtabControlType.MainTabControl:
                        MakeProperTabItemsList();
                        MakeTabItemsList();
                        SetDependences();   // Нужно вызвать после того, как все вкладки добавлены в TabControl и создан properTabItems
                        AttachEventsToDominantTabItems();
                        currentTabControl.ImageList = IconsForTabControl;
                        break;
                    case FCtabControlType.SubTabControl:
                        // An empty sub control is reported to the caller as null instead of being
                        // returned.
                        if (currentTabControl.TabPages.Count == 0)
                        {
                            return null;
                        }
                        break;
                    default:
                        mainForm.AddToLog("Не прошло определение типа таб контрола");
                        break;
                }
            }
            catch (Exception e)
            {
                mainForm.AddToLog("При формировании интерфейса произошла ошибка: " + e.ToString());
            }
            currentTabControl.Refresh();
            return currentTabControl;
        }

        /// <summary>
        /// Collects the recessive items from TabItems and resolves each dependency ID to an item of
        /// TabItems. A miss is stored as null. Each recessive item then updates itself. IDs of the
        /// form "var.part" resolve through the two-part rule of FindItemInProperTabItems. An error
        /// is logged and stops the remaining items.
        /// </summary>
        public void SetDependences()
        {
            try
            {
                recessiveTabItemList.Clear();
                foreach (var tabItem in TabItems)
                {
                    if (tabItem.IsItRecessive())
                    {
                        recessiveTabItemList.Add(tabItem);
                    }
                }
                // With no recessive items there is nothing to resolve, and the empty list also
                // makes UpdateDependences a no-op.
                if (recessiveTabItemList.Count < 1)
                {
                    return;
                }
                foreach (var recessiveTabItem in recessiveTabItemList)
                {
                    if (recessiveTabItem.DominantDependences.Count > 0)
                    {
                        foreach (var dependence in recessiveTabItem.DominantDependences)
                        {
                            if (!string.IsNullOrEmpty(dependence.DependsOnID))
                            {
                                dependence.DependsOnTabItem = FindItemInProperTabItems(dependence.DependsOnID, false);
                            }
                        }
                    }
                    recessiveTabItem.UpdateDependence();
                }
            }
            catch (Exception e)
            {
                mainForm.AddToLog(string.Format("Ошибка при задании переменных, от которых зависит данная: {0}", e));
            }
        }

        /// <summary>
        /// Re-evaluates the recessive items collected by the last SetDependences, skipping those
        /// flagged DependsOnFakeVar. Before any main GetTabControl the list is empty, so this
        /// returns at once.
        /// </summary>
        public void UpdateDependences()
        {
            try
            {
                if (recessiveTabItemList.Count < 1)
                {
                    return;
                }
                foreach (var recessiveTabItem in recessiveTabItemList)
                {
                    if (!recessiveTabItem.DependsOnFakeVar)
                    {
                        recessiveTabItem.UpdateDependence();
                    }
                }
            }
            catch (Exception e)
            {
                mainForm.AddToLog(string.Format("Ошибка при обновлении состояния переменных, зависящих от других переменных: {0}", e));
            }
        }

        /// <summary>
        /// Detaches every item wired by the last build and forgets them, so a repeated build starts
        /// from an empty list.
        /// </summary>
        private void DeAttachEventsFromDominantTabItems()
        {
            foreach (var item in dominantTabItemList)
            {
                item.DeAttachEvent();
            }
            dominantTabItemList.Clear();
        }

        /// <summary>
        /// Gathers the dominant items of TabItems. For each one it replaces RecessiveTabItems with
        /// the items found in TabItems for its recessive IDs, then calls AttachEvent. IDs that
        /// match nothing are dropped without logging.
        /// </summary>
        private void AttachEventsToDominantTabItems()
        {
            try
            {
                dominantTabItemList.Clear();
                foreach (var item in TabItems)
                {
                    if (item.IsItDominant())
                    {
                        dominantTabItemList.Add(item);
                    }
                }
                if (dominantTabItemList.Count < 1)
                {
                    return;
                }

                string[] arr = null;
                foreach (var item in dominantTabItemList)
                {
                    // Cleared first so that repeated builds do not stack links left over from
                    // earlier runs.
                    item.RecessiveTabItems.Clear();
                    arr = item.GetRecessiveTabItemIDs();
                    if (arr == null)
                    {
                        break;
                    }
                    foreach (var childItemID in arr)
                    {
                        FCtabItem checkedFCtabItem = FindItemInProperTabItems(childItemID, false);
                        if (checkedFCtabItem != null)
                        {
                            item.RecessiveTabItems.Add(checkedFCtabItem);
                        }
                    }
                    item.AttachEvent();
                }
            }
            catch (Exception e)
            {
                mainForm.AddToLog("Ошибка при привязке событий к данному контроллу: " + e.ToString());
            }
        }

        /// <summary>
        /// Looks up an item by tracker ID in properTabItems, or in TabItems when proper is false,
        /// and returns the first match or null. An ID with a dot is split: "635.0" matches an item
        /// whose TrackerVarId is "635" and whose IsNeededControl accepts "0"; any parts after the
        /// second are not used. An ID without a dot, such as "312", needs an exact TrackerVarId
        /// match.
        /// </summary>
        public FCtabItem FindItemInProperTabItems(string searchID, bool proper = true)
        {
            List<FCtabItem> list = proper ? properTabItems : TabItems;
            FCtabItem res = null;

            // searchID может состоять из двух частей, разделенных точкой

            string[] arr = searchID.Split('.');

            if (arr.Count() == 1)
            {
                foreach (var item in list)
                {
                    if (item.TrackerVarId == searchID)
                    {
                        return item;
                    }
                }
            }
            else
            {
                foreach (var item in list)
                {
                    if (item.TrackerVarId == arr[0] && item.IsNeededControl(arr[1]))
                    {
                        return item;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Each page reapplies its name for the current language; the control itself is not rebuilt
        /// here.
        /// </summary>
        public void SetLanguage()
        {
            // Перевод языка в табе
            foreach (var page in TabPages)
            {
                page.SetName();
            }
        }

        /// <summary>
        /// Returns the static list itself, not a copy, so the caller sees it emptied and refilled
        /// by later builds or by ClearParams.
        /// </summary>
        public List<FCtabItem> GetProperTabsList()
        {
            return properTabItems;
        }

        /// <summary>
        /// Returns one item per VarIdObject.Id, keeping the first in page order; the result is a
        /// new list.
        /// </summary>
        public List<FCtabItem> GetUniqueProperTabsList()
        {
            return properTabItems.GroupBy(x => x.VarIdObject.Id).Select(x => x.First()).ToList();
        }

        /// <summary>
        /// Concatenates each page's user controls, in page order, into a fresh list.
        /// </summary>
        public List<FCcomponent> GetComponentsList()
        {
            List<FCcomponent> result = new List<FCcomponent>();
            foreach (var page in TabPages)
            {
                result.AddRange(page.GetUserControls());
            }
            return result;
        }

        /// <summary>
        /// After the same de-duplication, drops items by a substring of TvarName when the matching
        /// read option is off. Contains is case-sensitive, and "CAN_MASK" already covers both
        /// CAN_MASK_REQ names. Because filtering happens after grouping, when the kept item for an
        /// ID is dropped, no other item with that ID takes its place.
        /// </summary>
        public List<FCtabItem> GetUniqueProperTabsList(TCPReadOptions readOptions)
        {
            List<FCtabItem> result = properTabItems.GroupBy(x => x.VarIdObject.Id).Select(x => x.First()).ToList();
            if (!readOptions.ReadGeozones)
            {
                result.RemoveAll(x => x.TvarName.Contains("GEO"));
            }
            if (!readOptions.ReadAlgorithmiX)
            {
                result.RemoveAll(x => x.TvarName.Contains("ALGX"));
            }
            if (!readOptions.ReadCanMask)
            {
                result.RemoveAll(x => x.TvarName.Contains("CAN_SETTING") || x.TvarName.Contains("CAN_MASK") || x.TvarName.Contains("CAN_HEADER")
                                       || x.TvarName.Contains("CAN_MASK_REQ") || x.TvarName.Contains("CAN_MASK_REQ2"));
            }
            return result;
        }

        /// <summary>
        /// Pushes the value into every shown item whose ID matches, so an ID placed on several
        /// pages updates all of them. When needBackcolor is false, each updated item is recoloured
        /// with NotReadedColor after its value is set.
        /// </summary>
        public void SetValue(VarIdClass param, bool needBackcolor = true)
        {
            foreach (var item in properTabItems)
            {
                if (item.ShowPanel)
                {
                    if (item.VarIdObject.Id == param.Id)
                    {
                        item.SetValue(param.GetBytes(), param.IdNum.ToString());
                        if (!needBackcolor)
                        {
                            item.SetBackColor(FCtabItem.NotReadedColor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cleared outside the try, so a failure midway leaves the list holding only the items of
        /// the pages gathered before it.
        /// </summary>
        private void MakeProperTabItemsList()
        {
            properTabItems.Clear();
            try
            {
                foreach (var page in TabPages)
                {
                    properTabItems.AddRange(page.GetProperTabItems(true));
                }
            }
            catch (Exception e)
            {
                mainForm.AddToLog("Ошибка! Возникли проблемы с созданием списка элементов формы: " + e.ToString());
            }
        }

        /// <summary>
        /// Same as MakeProperTabItemsList, but for TabItems using GetProperTabItems(false).
        /// </summary>
        private void MakeTabItemsList()
        {
            TabItems.Clear();
            try
            {
                foreach (var page in TabPages)
                {
                    TabItems.AddRange(page.GetProperTabItems(false));
                }
            }
            catch (Exception e)
            {
                mainForm.AddToLog("Ошибка! Возникли проблемы с созданием списка элементов формы: " + e.ToString());
            }
        }

        /// <summary>
        /// Builds one UniqueParam per TrackerVarId from the items that pass the filters below,
        /// merging duplicates according to their data type. Returns the shared uniqueParams
        /// dictionary, or null if any item throws; the dictionary then holds a partial result. With
        /// skipAuthParams set, authorisation and password values are left out.
        /// </summary>
        public Dictionary<string, UniqueParam> CreateUniqueParamsDic(bool skipAuthParams = false)
        {
            uniqueParams.Clear();

            foreach (var item in properTabItems)
            {
                try
                {
                    // Filters applied in order: non-variables, smooth parameters and helper items
                    // are skipped. Only items whose HelperTo equals the empty string pass, so a
                    // null HelperTo is skipped as well.
                    if (item.IsNotVar)
                    {
                        continue;
                    }

                    if (item.SmoothParam)
                    {
                        continue;
                    }

                    if (item.HelperTo != string.Empty)
                    {
                        continue;
                    }

                    // Read-only values are left out, except VAR_TEMP_MCU and VAR_VOLTAGE.
                    if (item.ReadOnly)
                    {
                        if (item.VarIdObject.Id != VarId.VAR_TEMP_MCU && item.VarIdObject.Id != VarId.VAR_VOLTAGE)
                        {
                            continue;
                        }
                    }

                    // Items with a hidden panel or hidden control never reach the result.
                    if (!item.ShowPanel || !item.IsVisible)
                    {
                        continue;
                    }

                    // Items marked for an internal build are kept only while the current
                    // interaction allows showing that build's parameters.
                    if ((item.ForInternalBuild && !mainForm.CurrentInterraction.ShowInternalParamEra) ||
                        (item.ForInternalBuild114m && !mainForm.CurrentInterraction.ShowInternalParam114m) ||
                        (item.ForInternalBuild114plus && !mainForm.CurrentInterraction.ShowInternalParam114plus))
                    {
                        continue;
                    }

                    // A disabled control is skipped when it belongs to Algorithmix: an action
                    // parameter, or a combo box or numeric box carrying a non-empty algorithmixID.
                    // Other disabled controls are kept.
                    if (!item.GetVarDataControl().Enabled)
                    {
                        if (Algorithmix.IsActionParam(item.TrackerVarId))
                        {
                            continue;
                        }

                        if (item is FCcomboBox && ((FCcomboBox)item).algorithmixID != string.Empty)
                        {
                            continue;
                        }

                        if (item is FCnumericUpDown && ((FCnumericUpDown)item).algorithmixID != string.Empty)
                        {
                            continue;
                        }
                    }

                    // VAR_AUTH_CODE is dropped with a warning message box, shown once for every
                    // such item.
                    if (skipAuthParams)
                    {
                        if (item.VarIdObject.Id == VarId.VAR_AUTH_CODE)
                        {
                            MessageBox.Show("Значения пароля и настроек авторизации не будут сохранены в файл конфигурации!", "Внимание!");
                            continue;
                        }
                    }

                    // The remaining authorisation and password values are dropped without a
                    // message.
                    if (skipAuthParams)
                    {
                        if (item.VarIdObject.Id == VarId.VAR_AUTH_SETTING || item.VarIdObject.Id == VarId.VAR_PASSWORD || item.VarIdObject.Id == VarId.VAR_PASSWORD_RAW)
                        {
                            continue;
                        }
                    }

                    // Repeated ID: the first item already created the entry, so this one only
                    // bumps Number and merges its value into SumValue. Repeated VAR_TERMINAL_TIME
                    // items are ignored completely, without being counted.
                    if (uniqueParams.ContainsKey(item.TrackerVarId))
                    {
                        if (item.VarIdObject.Id == VarId.VAR_TERMINAL_TIME)
                        {
                            continue;
                        }
                        UniqueParam currentUniqueParamValue = uniqueParams[item.TrackerVarId];
                        // Number grows even when the merge below is skipped because a value is
                        // missing.
                        currentUniqueParamValue.Number++;
                        VarIdClass tmpViClass = item.GetValue();

                        if (currentUniqueParamValue.SumValue == null || tmpViClass == null)
                        {
                            continue;
                        }

                        uint tmpByteNumberValue;
                        uint sumByteNumberValue;

                        switch (item.TvarDataType)
                        {
                            // Values are added as uint and stored back as ushort, so the sum wraps
                            // at 16 bits: 0xFFF0 + 0x0020 stores 0x0010.
                            case "word":
                                tmpByteNumberValue = tmpViClass.GetUIntData();
                                sumByteNumberValue = currentUniqueParamValue.SumValue.GetUIntData();
                                sumByteNumberValue += tmpByteNumberValue;
                                currentUniqueParamValue.SumValue.SetUShortData((ushort)sumByteNumberValue);
                                break;
                            // The sum stays uint and wraps past 0xFFFFFFFF under C#'s default
                            // unchecked arithmetic.
                            case "long":
                                tmpByteNumberValue = tmpViClass.GetUIntData();
                                sumByteNumberValue = currentUniqueParamValue.SumValue.GetUIntData();
                                sumByteNumberValue += tmpByteNumberValue;
                                currentUniqueParamValue.SumValue.SetUIntData(sumByteNumberValue);
                                break;
                            case "byte_array":
                                // Only VAR_APN is merged. Among the first 8 bytes of the
                                // accumulated value, each zero byte takes this item's byte at the
                                // same position: accumulated 05 00 00 with 01 07 09 gives 05 07
                                // 09. Arrays shorter than 8 bytes are logged and skipped. Other
                                // byte arrays keep the first item's value.
                                if (item.VarIdObject.Id == VarId.VAR_APN)
                                {
                                    var uniqueParamsArr = currentUniqueParamValue.SumValue.GetBytes();
                                    var tbImArr = tmpViClass.GetBytes();
                                    if (uniqueParamsArr.Count < 8 || tbImArr.Count < 8)
                                    {
                                        mainForm.AddToLog("При склеивании 166 переменной произошла ошибка из-за длины параметров");
                                        mainForm.AddToLog("uniqueParamsArr.Count=" + uniqueParamsArr.Count);
                                        mainForm.AddToLog("tbImArr.Count=" + tbImArr.Count);
                                        continue;
                                    }
                                    for (int i = 0; i < 8; i++)
                                    {
                                        if (uniqueParamsArr[i] == 0)
                                        {
                                            uniqueParamsArr[i] = tbImArr[i];
                                        }
                                    }
                                }
                                break;
                            case "string":
                                // For VAR_WIEGAND_READER, both values must be exactly 50 bytes.
                                // From index 2 on, each 0xFF byte of the accumulated value takes
                                // this item's byte, while bytes 0 and 1 stay as the first item had
                                // them.
                                if (item.VarIdObject.Id == VarId.VAR_WIEGAND_READER)
                                {
                                    var uniqueParamsArr = currentUniqueParamValue.SumValue.GetBytes();
                                    var tbImArr = tmpViClass.GetBytes();
                                    int arrayLength = 50;
                                    if (uniqueParamsArr.Count != arrayLength || tbImArr.Count != arrayLength)
                                    {
                                        mainForm.AddToLog("При склеивании 232 переменной произошла ошибка из-за длины параметров");
                                        mainForm.AddToLog("uniqueParamsArr.Count=" + uniqueParamsArr.Count);
                                        mainForm.AddToLog("tbImArr.Count=" + tbImArr.Count);
                                        continue;
                                    }
                                    for (int i = 2; i < arrayLength; i++)
                                    {
                                        if (uniqueParamsArr[i] == 0xFF)
                                        {
                                            uniqueParamsArr[i] = tbImArr[i];
                                        }
                                    }
                                }
                                else if (item.VarIdObject.Id == VarId.VAR_SINGLE_WIRE_ID)
                                {
                                    try
                                    {
                                        var uniqueParamsArr = currentUniqueParamValue.SumValue.GetBytes();
                                        var tbImArr = tmpViClass.GetBytes();
                                        int arrayLength = 58;
                                        switch (uniqueParamsArr.Count)
                                        {
                                            case 1:
                                                if (tbImArr.Count == 1)
                                                {
                                                    uniqueParamsArr[0] += tbImArr[0];
                                                }
                                                if (tbImArr.Count == arrayLength)
                                                {
                                                    tbImArr[1] = uniqueParamsArr[0];
                                                    currentUniqueParamValue.SumValue.SetByteArrayData(tbImArr.ToList());
                                                }
                                                break;
                                            // When the accumulated value has 58 bytes, a
                                            // single-byte part is added to byte 1, and a 58-byte
                                            // part fills the 0xFF bytes from index 2, as for the
                                            // Wiegand reader.
                                            case 58:
                                                if (tbImArr.Count == 1)
                                                {
                                                    uniqueParamsArr[1] += tbImArr[0];
                                                }
                                                if (tbImArr.Count == arrayLength)
                                                {
                                                    for (int i = 2; i < arrayLength; i++)
                                                    {
                                                        if (uniqueParamsArr[i] == 0xFF)
                                                        {
                                                            uniqueParamsArr[i] = tbImArr[i];
                                                        }
                                                    }
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                        // Any other length of this item's part is logged with both
                                        // counts.
                                        if (tbImArr.Count != 1 && tbImArr.Count != arrayLength)
                                        {
                                            mainForm.AddToLog("При склеивании 635 переменной произошла ошибка из-за длины параметров");
                                            mainForm.AddToLog("uniqueParamsArr.Count=" + uniqueParamsArr.Count);
                                            mainForm.AddToLog("tbImArr.Count=" + tbImArr.Count);
                                            continue;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        mainForm.AddToLog(string.Format("При склеивании 635 переменной произошла ошибка: {0}", ex));
                                    }
                                }
                                break;
                            // Other data types keep the first item's value; only Number changes.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // First occurrence: an item without a value is skipped without an entry,
                        // so a later item with the same ID may create the entry instead.
                        VarIdClass value = item.GetValue();
                        if (value == null)
                        {
                            continue;
                        }
                        UniqueParam u = new UniqueParam(item.TrackerVarId, 1, value)
                        {
                            Length = item.TvarLength,
                            Name = item.TvarName,
                        };

                        // Type is overwritten only when the item reports a non-empty old-format
                        // type.
                        string typeInOldFormat = item.GetTypeInOldFormat();
                        if (!string.IsNullOrEmpty(typeInOldFormat))
                        {
                            u.Type = typeInOldFormat;
                        }
                        uniqueParams.Add(item.TrackerVarId, u);
                    }
                }
                catch (Exception e)
                {
                    // One failing item abandons the whole result: the error is logged with the
                    // item's ID and null is returned.
                    mainForm.AddToLog(string.Format("При формировании списка уникальных переменных на переменной {0} произошла ошибка: {1}",
                                                item.TrackerVarId, e.ToString()));
                    return null;
                }
            }
            return uniqueParams;
        }

        /// <summary>
        /// Rebuilds properTabItems from the current pages, then clears every item except
        /// VAR_TEMP_MCU. The first item that throws is logged, false is returned, and the items
        /// after it stay as they were. On success the control is repainted and true is returned.
        /// TabItems and the dependency links are not rebuilt by this method.
        /// </summary>
        public bool ClearParams()
        {
            MakeProperTabItemsList();
            if (properTabItems == null)
            {
                return false;
            }
            for (int i = 0; i < properTabItems.Count; i++)
            {
                if (properTabItems[i].VarIdObject.Id != VarId.VAR_TEMP_MCU)
                {
                    try
                    {
                        properTabItems[i].ClearParam();
                    }
                    catch (Exception e)
                    {
                        mainForm.AddToLog(string.Format("При очистке переменной {0} произошла ошибка: {1}",
                                    properTabItems[i].TrackerVarId, e.ToString()));
                        return false;
                    }
                }
            }
            currentTabControl.Refresh();
            return true;
        }

        /// <summary>
        /// Returns all group-box items of all pages, unfiltered; only the parameterless
        /// ClearGroupBoxes uses it.
        /// </summary>
        private List<FCtabItem> GetItemsForGroupBoxes()
        {
            List<FCtabItem> result = new List<FCtabItem>();

            foreach (var page in TabPages)
            {
                result.AddRange(page.GetItemsForGroupBoxes());
            }
            return result;
        }

        /// <summary>
        /// Same gathering, filtered per page by the group box type and the changeable flag, and
        /// kept in page order.
        /// </summary>
        public List<FCtabItem> GetItemsForGroupBoxes(TypeEnums.GroupBoxType grbType, bool changeable)
        {
            List<FCtabItem> result = new List<FCtabItem>();

            foreach (var page in TabPages)
            {
                result.AddRange(page.GetItemsForGroupBoxes(grbType, changeable));
            }
            return result;
        }

        /// <summary>
        /// Reads the Bluetooth scanner values from the device in a fixed sequence and returns the
        /// result of the first step that fails. It needs a connection, reads variable 635 and finds
        /// its part-0 check box, and offers to switch that box on. It then writes item 312's value
        /// to the device and finally reads and shows every non-changeable BluetoothScanner
        /// group-box item.
        /// </summary>
        public TypeEnums.BleScanRequestResult RequestAndShowBluetoothParams()
        {
            if (!mainForm.CurrentInterraction.DeviceConnected)
            {
                return TypeEnums.BleScanRequestResult.DeviceNotFound;
            }

            if (!mainForm.RequestAndShowParam((VarId)Convert.ToInt32("635"), true))
            {
                return TypeEnums.BleScanRequestResult.BluetoothParamNotFound;
            }

            FCtabItem bleSetting = FindItemInProperTabItems("635.0");
            if (bleSetting == null)
            {
                return TypeEnums.BleScanRequestResult.BluetoothParamNotFound;
            }

            // The item must hold a CheckBox; any other control makes this cast throw
            // InvalidCastException, which this method does not catch.
            CheckBox checkBox = (CheckBox)bleSetting.GetVarDataControl();
            if (!checkBox.Checked)
            {
                if (MessageBox.Show("Данная операция не может быть выполнена, так как Bluetooth выключен. Включить Bluetooth?",
                                        "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    // Authorisation is checked again after the dialog and a fresh status request.
                    // If read-write access is still required, the scan stops as BluetoothOff.
                    if (mainForm.CurrentInterraction.AuthRequired(AuthState.RW))
                    {
                        AuthRequest authForm = new AuthRequest();
                        authForm.ShowDialog();
                        mainForm.CurrentInterraction.RequestAuthStatus(true);
                        if (mainForm.CurrentInterraction.AuthRequired(AuthState.RW))
                        {
                            return TypeEnums.BleScanRequestResult.BluetoothOff;
                        }
                    }

                    // The box is ticked before CheckBoxWriteBtnClick runs; a false result returns
                    // BluetoothOff with the box left ticked.
                    checkBox.CheckState = CheckState.Checked;
                    if (!((FCcheckBox)bleSetting).CheckBoxWriteBtnClick())
                    {
                        return TypeEnums.BleScanRequestResult.BluetoothOff;
                    }
                }
                else
                {
                    return TypeEnums.BleScanRequestResult.BluetoothOff;
                }
            }

            FCtabItem flag = FindItemInProperTabItems("312");
            if (flag == null)
            {
                return TypeEnums.BleScanRequestResult.FlagNotFound;
            }

            // Sends the value that item 312 returns from GetValue; a refused write ends the scan
            // as FlagWritingFailed.
            if (!mainForm.CurrentInterraction.SetParamValue(flag.GetValue(), true))
            {
                return TypeEnums.BleScanRequestResult.FlagWritingFailed;
            }

            List<FCtabItem> itemsToChange = GetItemsForGroupBoxes(TypeEnums.GroupBoxType.BluetoothScanner, false);
            if (itemsToChange.Count == 0)
            {
                return TypeEnums.BleScanRequestResult.DisplayBoxesNotFound;
            }

            // The connection is checked before every read, so a disconnect midway returns
            // DeviceNotFound with the earlier items already updated. A non-numeric TrackerVarId or
            // any read error ends the scan as Unknown.
            foreach (var item in itemsToChange)
            {
                try
                {
                    if (!mainForm.CurrentInterraction.DeviceConnected)
                    {
                        return TypeEnums.BleScanRequestResult.DeviceNotFound;
                    }

                    VarId tmpVarId = (VarId)Convert.ToInt32(item.TrackerVarId);
                    VarIdClass temp = mainForm.CurrentInterraction.RequestParamValue(tmpVarId, true, true);
                    if (temp != null)
                    {
                        // Values for items whose panel is hidden are read from the device but not
                        // shown.
                        if (item.ShowPanel)
                        {
                            item.SetValue(temp.GetBytes(), temp.IdNum.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    mainForm.AddToLog("При чтении параметра Bluetooth-сканера id = " + item.TrackerVarId + " произошла ошибка: " + ex.ToString());
                    return TypeEnums.BleScanRequestResult.Unknown;
                }
            }
            return TypeEnums.BleScanRequestResult.Success;
        }


        /// <summary>
        /// Same sequence as RequestAndShowBluetoothParams, except that the 635 read and the check
        /// box write are awaited. The flag write and the per-item reads are still synchronous
        /// calls, and the message box and authorisation dialog are modal, so those steps block the
        /// calling thread.
        /// </summary>
        public async System.Threading.Tasks.Task<TypeEnums.BleScanRequestResult> RequestAndShowBluetoothParamsAsync()
        {
            if (!mainForm.CurrentInterraction.DeviceConnected)
            {
                return TypeEnums.BleScanRequestResult.DeviceNotFound;
            }

            if (!await mainForm.RequestAndShowParamAsync((VarId)Convert.ToInt32("635"), true))
            {
                return TypeEnums.BleScanRequestResult.BluetoothParamNotFound;
            }

            FCtabItem bleSetting = FindItemInProperTabItems("635.0");
            if (bleSetting == null)
            {
                return TypeEnums.BleScanRequestResult.BluetoothParamNotFound;
            }

            CheckBox checkBox = (CheckBox)bleSetting.GetVarDataControl();
            if (!checkBox.Checked)
            {
                if (MessageBox.Show("Данная операция не может быть выполнена, так как Bluetooth выключен. Включить Bluetooth?",
                                        "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    if (mainForm.CurrentInterraction.AuthRequired(AuthState.RW))
                    {
                        AuthRequest authForm = new AuthRequest();
                        authForm.ShowDialog();
                        mainForm.CurrentInterraction.RequestAuthStatus(true);
                        if (mainForm.CurrentInterraction.AuthRequired(AuthState.RW))
                        {
                            return TypeEnums.BleScanRequestResult.BluetoothOff;
                        }
                    }

                    checkBox.CheckState = CheckState.Checked;
                    if (!await ((FCcheckBox)bleSetting).CheckBoxWriteBtnClickAsync())
                    {
                        return TypeEnums.BleScanRequestResult.BluetoothOff;
                    }
                }
                else
                {
                    return TypeEnums.BleScanRequestResult.BluetoothOff;
                }
            }

            FCtabItem flag = FindItemInProperTabItems("312");
            if (flag == null)
            {
                return TypeEnums.BleScanRequestResult.FlagNotFound;
            }

            if (!mainForm.CurrentInterraction.SetParamValue(flag.GetValue(), true))
            {
                return TypeEnums.BleScanRequestResult.FlagWritingFailed;
            }

            List<FCtabItem> itemsToChange = GetItemsForGroupBoxes(TypeEnums.GroupBoxType.BluetoothScanner, false);
            if (itemsToChange.Count == 0)
            {
                return TypeEnums.BleScanRequestResult.DisplayBoxesNotFound;
            }

            foreach (var item in itemsToChange)
            {
                try
                {
                    if (!mainForm.CurrentInterraction.DeviceConnected)
                    {
                        return TypeEnums.BleScanRequestResult.DeviceNotFound;
                    }

                    VarId tmpVarId = (VarId)Convert.ToInt32(item.TrackerVarId);
                    VarIdClass temp = mainForm.CurrentInterraction.RequestParamValue(tmpVarId, true, true);
                    if (temp != null)
                    {
                        if (item.ShowPanel)
                        {
                            item.SetValue(temp.GetBytes(), temp.IdNum.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    mainForm.AddToLog("При чтении параметра Bluetooth-сканера id = " + item.TrackerVarId + " произошла ошибка: " + ex.ToString());
                    return TypeEnums.BleScanRequestResult.Unknown;
                }
            }
            return TypeEnums.BleScanRequestResult.Success;
        }

        /// <summary>
        /// Clears every group-box item of every page, whatever its type.
        /// </summary>
        public void ClearGroupBoxes()
        {
            var listToClear = GetItemsForGroupBoxes();

            if (listToClear.Count == 0)
            {
                return;
            }

            foreach (var item in listToClear)
            {
                item.ClearParam();
            }
        }

        /// <summary>
        /// Clears only the group-box items that match the type and changeable flag; an empty
        /// selection returns without touching anything.
        /// </summary>
        public void ClearGroupBoxes(TypeEnums.GroupBoxType grbType, bool changeable)
        {
            var listToClear = GetItemsForGroupBoxes(grbType, changeable);

            if (listToClear.Count == 0)
            {
                return;
            }

            foreach (var item in listToClear)
            {
                item.ClearParam();
            }
        }

        /// <summary>
        /// Refresh invalidates the control and repaints it at once, which for the owner-drawn main
        /// control raises DrawItem for the tab headers.
        /// </summary>
        public void CallDrawItem()
        {
            currentTabControl.Refresh();
        }

    }
}
