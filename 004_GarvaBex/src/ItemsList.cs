/*
 * Keeps two lists of ComboAndCheckListBoxItem entries for one combo box or checked list box.
 * allItems holds every item parsed from XML or added later, and currentItems holds the items whose
 * indexes are used as row indexes of the bound control. Visibility is recomputed from the
 * interaction state in mainForm (activity, device connection, hardware and software versions) by
 * SetVisibility, PreCheckAfterDependences and ApplyChanges, and FillCurrentWithVisible then
 * rebuilds currentItems from it. Rows are mapped back to allItems entries by matching their
 * Russian or English text, chosen by the configured language. Each item's Id serves as a bit
 * position when checks are packed into or read from a byte.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

namespace GarvaBex
{
    public class ItemsList
    {
        /// <summary>
        /// Master list: every visibility pass and every lookup by text walks it, and it is the only
        /// list that AddItem and AddDrivingStyleProfile append to.
        /// </summary>
        private List<ComboAndCheckListBoxItem> allItems = new List<ComboAndCheckListBoxItem>();
        /// <summary>
        /// Row-ordered subset. ParseItemsList adds every parsed item to it, and
        /// FillCurrentWithVisible replaces it with the visible items of allItems in their original
        /// order.
        /// </summary>
        private List<ComboAndCheckListBoxItem> currentItems = new List<ComboAndCheckListBoxItem>();

        /// <summary>
        /// Recomputes visibility from the current interaction state before filtering, so each read
        /// reflects that state at the moment of the call. It filters currentItems, not allItems, so
        /// items appended by AddItem after the last rebuild are not returned. The result is a new
        /// list, so changing it does not change currentItems.
        /// </summary>
        public List<ComboAndCheckListBoxItem> GetCurrentItems
        {
            get
            {
                SetVisibility();
                return currentItems.FindAll(x => x.Visible == true);
            }
        }

        public int CountAll
        {
            get { return allItems.Count; }
        }

        /// <summary>
        /// Обавление всех видимых элементов в список currentItems
        /// </summary>
        public void FillCurrentWithVisible()
        {
            // A new list replaces the old one, and its order follows allItems.
            currentItems = new List<ComboAndCheckListBoxItem>();
            foreach (ComboAndCheckListBoxItem item in allItems)
            {
                if (item.Visible == true)
                    currentItems.Add(item);
            }
        }

        /// <summary>
        /// Matches by display text in the configured language, not by reference or Id, and searches
        /// only currentItems, so any item with the same text counts as contained.
        /// </summary>
        public bool Contains(ComboAndCheckListBoxItem elem)
        {
            if (mainForm.Config.Language == CurrentLanguage.Ru)
            {
                for (int i = 0; i < currentItems.Count; i++)
                {
                    if (currentItems[i].RuText == elem.RuText)
                        return true;
                }
            }
            else
            {
                for (int i = 0; i < currentItems.Count; i++)
                {
                    if (currentItems[i].EnText == elem.EnText)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Проверка версии ПО
        /// </summary>
        /// <param name="deviceSoftVersion"></param>
        public void CheckVersion(SWVersion deviceSoftVersion)
        {
            try
            {
                // Every item's Visible is overwritten, so hiding done earlier by hardware or
                // dependency checks is lost. A lower Main hides the item, a higher Main shows it,
                // and an equal Main is decided by Beta. Example: a device version of 3.2 against
                // an item version of 3.5 hides it, and 4.0 against 3.5 shows it.
                foreach (ComboAndCheckListBoxItem item in allItems)
                {
                    if (deviceSoftVersion.Main < item.SW.Main)
                    {
                        item.Visible = false;
                    }
                    if (deviceSoftVersion.Main > item.SW.Main)
                    {
                        item.Visible = true;
                    }
                    if (deviceSoftVersion.Main == item.SW.Main)
                    {
                        if (deviceSoftVersion.Beta < item.SW.Beta)
                            item.Visible = false;
                        else
                            item.Visible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop part-way and is only logged, so items before the
                // failing one keep their new visibility.
                mainForm.AddToLog("Проблема при проверке бета-версии параметра в комбо-боксе или чеклистбоксе: " + ex.ToString());
            }
        }

        public void PreCheckAfterDependences()
        {
            // Picks the narrowing check that runs after dependencies. When reading a file, a
            // connected device supplies its software version and tracker hardware number;
            // otherwise only the file hardware number is used.
            switch (mainForm.CurrentInterraction.ConfiguratorActivity)
            {
                case FCinterractionType.ReadFromFile:
                    if(mainForm.CurrentInterraction.DeviceConnected)
                    {
                        CheckSWVersionAfterDependences(mainForm.CurrentInterraction.SoftWareVersion, mainForm.CurrentInterraction.HardWareVersion.TrackerHWNumber);
                    }
                    else
                    {
                        CheckSWVersionAfterDependences();
                    }
                    break;
                case FCinterractionType.CreateConfiguration:
                    // Creating a configuration always uses the file hardware number, even when a
                    // device is connected.
                    CheckSWVersionAfterDependences(mainForm.CurrentInterraction.SoftWareVersion, mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);
                    break;
                default:
                    if (mainForm.CurrentInterraction.DeviceConnected)
                    {
                        CheckSWVersionAfterDependences(mainForm.CurrentInterraction.SoftWareVersion, mainForm.CurrentInterraction.HardWareVersion.TrackerHWNumber);
                    }
                    else
                    {
                        // Without a connected device, the file-hardware check runs only when a
                        // full file hardware version is known.
                        if (!String.IsNullOrEmpty(mainForm.CurrentInterraction.HardWareVersion.FileHWFull))
                        {
                            if (!String.IsNullOrEmpty(mainForm.CurrentInterraction.HardWareVersion.TrackerHWFull) || String.IsNullOrEmpty(mainForm.CurrentInterraction.HardWareVersion.TrackerHWFull))
                            {
                                CheckSWVersionAfterDependences();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only narrows: visible items can become hidden, and hidden items are never shown, so what
        /// the dependency pass hid stays hidden. A Main of 0 turns off both software comparisons
        /// and leaves only the hardware exclusion. Example: sw 2.1 against an item at 2.3 hides it,
        /// while sw 0.1 hides nothing by version.
        /// </summary>
        public void CheckSWVersionAfterDependences(SWVersion sw, string hw)
        {
            foreach (ComboAndCheckListBoxItem item in allItems)
            {
                if (item.Visible)
                {
                    if ((sw.Main < item.SW.Main) && (sw.Main != 0))
                        item.Visible = false;
                    if (sw.Main == item.SW.Main)
                    {
                        if((sw.Beta < item.SW.Beta) && (sw.Main != 0))
                            item.Visible = false;
                    }
                    // The hardware number is found by a substring search in the item's exclusion
                    // text. The item is hidden if that text contains the number anywhere.
                    if (item.HWversionExcept.IndexOf(hw) != - 1)
                        item.Visible = false;
                }
            }
        }

        /// <summary>
        /// The same narrowing without any software comparison. The file hardware number is read
        /// from mainForm at call time.
        /// </summary>
        public void CheckSWVersionAfterDependences()
        {
            foreach (ComboAndCheckListBoxItem item in allItems)
            {
                if (item.Visible)
                {
                    if (item.HWversionExcept.IndexOf(mainForm.CurrentInterraction.HardWareVersion.FileHWNumber) != -1)
                        item.Visible = false;
                }
            }
        }
        public void SetVisibility()
        {
            // Each branch starts from a reset state. CheckHWversion and ShowAll make every item
            // visible, and CheckHWandSWVersion sets every item, so results from an earlier
            // ApplyChanges are discarded. A caller that wants dependencies applied must run them
            // after this.
            switch (mainForm.CurrentInterraction.ConfiguratorActivity)
            {
                case FCinterractionType.ReadFromFile:
                    if (mainForm.CurrentInterraction.DeviceConnected)
                    {
                        CheckHWversion(mainForm.CurrentInterraction.HardWareVersion.TrackerHWNumber);
                    }
                    else
                    {
                        CheckHWversion(mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);
                    }
                    break;
                case FCinterractionType.CreateConfiguration:
                    CheckHWversion(mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);
                    break;
                default:
                    if (mainForm.CurrentInterraction.DeviceConnected)
                    {
                        CheckHWandSWVersion(mainForm.CurrentInterraction.SoftWareVersion, mainForm.CurrentInterraction.HardWareVersion.TrackerHWNumber);
                    }
                    else
                    {
                        ShowAll();
                    }
                    break;
            }
        }


        /// <summary>
        /// Проверка версии железа
        /// </summary>
        /// <param name="hwVersion"></param>
        public void CheckHWversion(string hwVersion)
        {
            // Each item is first set visible and then hidden if its exclusion text contains
            // hwVersion. Earlier software and dependency hiding is therefore undone. Items with
            // empty exclusion text stay visible. An empty hwVersion matches any non-empty
            // exclusion text, because IndexOf of an empty string returns 0.
            try
            {
                foreach (ComboAndCheckListBoxItem item in allItems)
                {
                    item.Visible = true;
                    if (!string.IsNullOrEmpty(item.HWversionExcept))
                    {
                        if (item.HWversionExcept.IndexOf(hwVersion) != -1)
                            item.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка при сортировке переменных по версии железа: " + ex.ToString());
            }
        }

        public void CheckHWandSWVersion(SWVersion softVersion, string hwVersion)
        {
            try
            {
                // The software rule works as in CheckVersion, and the hardware exclusion is
                // applied afterwards, so it can only hide. Example: a device at 5.0 makes an item
                // at 4.0 visible, and the item is hidden again if its exclusion text contains the
                // tracker hardware number.
                foreach (ComboAndCheckListBoxItem item in allItems)
                {
                    // программная версия
                    if (softVersion.Main < item.SW.Main)
                    {
                        item.Visible = false;
                    }
                    if (softVersion.Main > item.SW.Main)
                    {
                        item.Visible = true;
                    }
                    if (softVersion.Main == item.SW.Main)
                    {
                        if (softVersion.Beta < item.SW.Beta)
                            item.Visible = false;
                        else
                            item.Visible = true;
                    }
                    // версия железа
                    if (!String.IsNullOrEmpty(item.HWversionExcept))
                    {
                        if (item.HWversionExcept.IndexOf(hwVersion) != -1)
                            item.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Проблема при проверке бета-версии параметра в комбо-боксе или чеклистбоксе: " + ex.ToString());
            }
        }
        /// <summary>
        /// показывает все переменные
        /// </summary>
        public void ShowAll()
        {
            // Only allItems is walked. currentItems holds the same objects, so its entries change
            // too, but its membership does not.
            for (int i = 0; i < allItems.Count; i++)
            {
                allItems[i].Visible = true;
            }
        }

        /// <summary>
        /// скрывает все переменные
        /// </summary>
        public void HideAll()
        {
            for (int i = 0; i < allItems.Count; i++)
            {
                allItems[i].Visible = false;
            }
        }

        /// <summary>
        /// Устанавливает галки в соответствии с битовой распиской байтовой переменной
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool SetChecks(byte val)
        {
            int intItemId;
            try
            {
                // Each item's Id is parsed as an integer bit position in val, and the item is
                // checked when the bit lookup returns 1. If an Id is not an integer, the method
                // logs the error and returns false, and items before it stay updated.
                for (int i = 0; i < allItems.Count; i++)
                {
                    intItemId = Convert.ToInt32(allItems[i].Id);
                    if (FM.Digy.ByteConverter.getBit(val, intItemId) == 1)
                        allItems[i].Checked = true;
                    else
                        allItems[i].Checked = false;
                }
                return true;
            }
            catch(Exception ex)
            {
                mainForm.AddToLog("При задании значения списку галок произошла ошибка: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Row i is resolved through the text of currentItems[i], so the rows must match
        /// currentItems in count and order. The same control is returned after its check states are
        /// set.
        /// </summary>
        public CheckedListBox UpdateChecks(CheckedListBox checkedListBox)
        {
            for(int i = 0; i < checkedListBox.Items.Count; i++)
            {
                if (GetItemByCurrentId(i).Checked)
                {
                    checkedListBox.SetItemCheckState(i, CheckState.Checked);
                }
                else
                {
                    checkedListBox.SetItemCheckState(i, CheckState.Unchecked);
                }
            }
            return checkedListBox;
        }

        /// <summary>
        /// Используется в методе GetValues возвращая внутренний id выбранного элемента, для того чтобы поставить 
        /// соответстующий ему бит в байтовой расписке
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private int GetItemInternalId(int index)
        {
            // Maps a display row to the integer Id of the first allItems entry with the same text
            // in the configured language. -1 means either no match or a logged failure, such as an
            // index past the end of currentItems or an Id that is not an integer.
            try
            {
                if (mainForm.Config.Language == CurrentLanguage.Ru)
                {
                    for (int i = 0; i < allItems.Count; i++)
                    {
                        if (allItems[i].RuText == currentItems[index].RuText)
                        {
                            return Convert.ToInt32(allItems[i].Id);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < allItems.Count; i++)
                    {
                        if (allItems[i].EnText == currentItems[index].EnText)
                        {
                            return Convert.ToInt32(allItems[i].Id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При попытке получения порядкового номера в списке произошла ошибка:" + ex.ToString());
            }
            return -1;
        }

        /// <summary>
        /// Используется в метоиде GetValues возвращая соответствующий каждой строке в комбо боксе эл.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private ComboAndCheckListBoxItem GetItemByCurrentId(int index)
        {
            // Resolves the row by text instead of returning currentItems[index] itself. It returns
            // the first allItems entry with that text, or null when none matches or an exception
            // was logged.
            try
            {
                if (mainForm.Config.Language == CurrentLanguage.Ru)
                {
                    for (int i=0; i< allItems.Count; i++)
                    {
                        if (allItems[i].RuText == currentItems[index].RuText)
                            return allItems[i];
                    }
                }
                else
                {
                    for (int i = 0; i < allItems.Count; i++)
                    {
                        if (allItems[i].EnText == currentItems[index].EnText)
                            return allItems[i];
                    }
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При попытке получения элемента по внешнему id произошла ошибка:" + ex.ToString());
            }
            return null;
        }

        public byte GetValues(CheckedListBox checkedListBox)
        {
            // Packs the checked rows into a byte. Row i is mapped to its item Id, and that Id is
            // the bit set when the row is checked. Example: checked rows whose Ids are 0 and 3
            // give 1 + 8 = 9. At most the first eight rows are read, and an exception returns the
            // bits gathered so far.
            byte resultByte = 0;
            try
            {
                // Extra rows are only logged; the loop limit below skips them.
                if (checkedListBox.Items.Count > 8)
                    mainForm.AddToLog("В checkedListBox элементов больше, чем должно быть");
                for (int i = 0; (i < checkedListBox.Items.Count) && (i < 8); i++)
                {
                    // 0) Проверяем, отмечен ли элемент
                    bool isChecked = checkedListBox.CheckedItems.Contains(checkedListBox.Items[i]);
                    // 1) Получим порядковый номер
                    int intIndexOfItemInList = GetItemInternalId(i);
                    // 2) Преобразуем в воответствующий бит, 
                    int resultBit = 0;
                    // A row that does not resolve to an Id adds no bit.
                    if (intIndexOfItemInList != -1)
                    {
                        resultBit = isChecked ? 1 : 0;
                        resultBit <<= intIndexOfItemInList;
                        // Bits are combined by addition, which equals a bitwise OR as long as each
                        // row resolves to a different Id.
                        resultByte += (byte)resultBit;
                    }
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При получении значения списка произошла ошибка: " + ex.ToString());
            }
            return resultByte;
        }

        /// <summary>
        /// Stores the check on the allItems entry matched by the text of row index, where NoChecks
        /// and UpdateChecks read it later.
        /// </summary>
        public void SetItemCheck(bool check, int index)
        {
            GetItemByCurrentId(index).Checked = check;
        }

        /// <summary>
        /// True when no row of currentItems resolves to a checked item, which includes the case
        /// where currentItems is empty.
        /// </summary>
        public bool NoChecks
        {
            get
            {
                for (int i = 0; i < currentItems.Count; i++)
                {
                    if (GetItemByCurrentId(i).Checked) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True as soon as any item has more than one parsed dominant dependence; an item with
        /// exactly one does not count.
        /// </summary>
        public bool Recessive
        {
            get
            {
                foreach (ComboAndCheckListBoxItem item in allItems)
                {
                    if (item.ParcedDominantDependences.Count > 1)
                    { 
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when any item has non-empty Dependents text.
        /// </summary>
        public bool Dominant
        {
            get
            {
                foreach (ComboAndCheckListBoxItem item in allItems)
                {
                    if (!String.IsNullOrEmpty(item.Dependents))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        
        /// <summary>
        /// вызывается в методе ApplyAllDependences для того, чтобы расставить зависимости в переменных
        /// </summary>
        /// <param name="mainDependence"></param>
        public void ApplyChanges(Dependence mainDependence)
        {
            // For each item, every parsed dependence with the same DependsOnID as mainDependence
            // is tested against the control of mainDependence.DependsOnTabItem, and the result
            // changes the item's Visible. Several matching dependences on one item are applied in
            // order, so the last one that changes Visible decides.
            for (int i = 0; i < allItems.Count; i++)
            {
                if (allItems[i].ParcedDominantDependences.Count != 0)
                {                    
                    foreach (Dependence dependence in allItems[i].ParcedDominantDependences)
                    {
                        if(mainDependence.DependsOnID == dependence.DependsOnID)
                        {
                            switch (dependence.What)
                            {
                                case "Length":
                                    // Fires when the text length equals ImportantValue, or when
                                    // ImportantValue is -1 and the text is not empty. Example: for
                                    // the text "ab", a value of 2 fires the first test, and a
                                    // value of -1 fires only the second.
                                    if((mainDependence.DependsOnTabItem.GetVarDataControl() as TextBox).Text.Length == Convert.ToInt32(dependence.ImportantValue))
                                    {
                                        SetCheckedListBox(dependence, allItems[i]);
                                    }
                                    if (((mainDependence.DependsOnTabItem.GetVarDataControl() as TextBox).Text.Length > 0) && (Convert.ToInt32(dependence.ImportantValue) == -1))
                                    {
                                        SetCheckedListBox(dependence, allItems[i]);
                                    }
                                    break;
                                case "SelectedIndex":
                                    // Sets Visible directly instead of going through
                                    // SetCheckedListBox, so WhatChange and NewValue play no part
                                    // here. The item is shown only while the selected index equals
                                    // ImportantValue.
                                    if ((mainDependence.DependsOnTabItem.GetVarDataControl() as ComboBox).SelectedIndex == Convert.ToInt32(dependence.ImportantValue))
                                    {
                                        allItems[i].Visible = true;
                                    }
                                    else
                                    {
                                        allItems[i].Visible = false;
                                    }
                                    break;
                                case "SelectedValue":
                                    // An ImportantValue of -2 fires whenever a value is selected,
                                    // and also when there is no tab item at all. Otherwise the
                                    // text of the selected value must equal ImportantValue. A null
                                    // selection moves on to the next dependence.
                                    if(mainDependence.DependsOnTabItem != null)
                                    {
                                        object obj = (mainDependence.DependsOnTabItem.GetVarDataControl() as ComboBox).SelectedValue;
                                        if (obj == null)
                                        {
                                            continue;
                                        }
                                        if (dependence.ImportantValue == "-2")
                                        {
                                            SetCheckedListBox(dependence, allItems[i]);
                                            break;
                                        }
                                        else if(obj.ToString() == dependence.ImportantValue)
                                        {
                                            SetCheckedListBox(dependence, allItems[i]);
                                        }
                                    }
                                    else
                                    {
                                        if (dependence.ImportantValue == "-2")
                                        {
                                            SetCheckedListBox(dependence, allItems[i]);
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        private void SetCheckedListBox(Dependence dep, ComboAndCheckListBoxItem im)
        {
            // Only a WhatChange of "Visible" is acted on. A NewValue of "false" hides the item,
            // and any other text shows it. Any other WhatChange leaves the item unchanged.
            if (String.IsNullOrEmpty(dep.WhatChange))
                return;
            if (dep.WhatChange == "Visible")
            {
                if (dep.NewValue == "false")
                {
                    im.Visible = false;
                }
                else
                {
                    im.Visible = true;
                }
            }
        }

        // метод, заполняющий список пунктов всех и доступных на данный момент
        public void ParseItemsList(XmlNode setOfItems)
        {
            // Appends without clearing. One item is created per child named "item", and the same
            // object goes into both lists, so later visibility changes made through allItems are
            // seen through currentItems. Other child nodes, such as comments, are skipped.
            foreach(XmlNode singleItem in setOfItems.ChildNodes)
            {
                if (singleItem.Name != "item")
                    continue;
                ComboAndCheckListBoxItem item = new ComboAndCheckListBoxItem(singleItem);
                allItems.Add(item);
                currentItems.Add(item);
            }
        }

        /// <summary>
        /// Searches only currentItems, so items added by AddItem are not found until currentItems
        /// is rebuilt. The result is null when nothing matches.
        /// </summary>
        public ComboAndCheckListBoxItem Get(int geoId)
        {
            return currentItems.Find(x => x.GeofenceId == geoId);          
        }

        /// <summary>
        /// Compares Id as a string, so "5" and "05" differ. The result is null when no item
        /// matches.
        /// </summary>
        public ComboAndCheckListBoxItem GetSelectedItem(string id)
        {
            return currentItems.Find(x => x.Id == id);
        }

        /// <summary>
        /// Adds only to allItems; currentItems picks the item up at the next
        /// FillCurrentWithVisible.
        /// </summary>
        public void AddItem(KeyValuePair<int, Shape> geofence, string varId, bool isEvent)
        {
            allItems.Add(new ComboAndCheckListBoxItem(geofence, varId, isEvent));
        }

        public void AddDrivingStyleProfile(DrivingStyleProfile profile)
        {
            allItems.Add(new ComboAndCheckListBoxItem(profile));
        }

        public void ClearItems()
        {
            allItems.Clear();
            currentItems.Clear();
        }

        /// <summary>
        /// Removes from both lists every item whose Id, read as an integer, lies in 61 to 110 or
        /// 203 to 252, inclusive. Every Id in the lists must convert to an integer, or
        /// Convert.ToInt32 throws.
        /// </summary>
        public void RemoveGeofences()
        {
            allItems.RemoveAll(x => Convert.ToInt32(x.Id) >= 61 && Convert.ToInt32(x.Id) <= 110);
            currentItems.RemoveAll(x => Convert.ToInt32(x.Id) >= 61 && Convert.ToInt32(x.Id) <= 110);
            allItems.RemoveAll(x => Convert.ToInt32(x.Id) >= 203 && Convert.ToInt32(x.Id) <= 252);
            currentItems.RemoveAll(x => Convert.ToInt32(x.Id) >= 203 && Convert.ToInt32(x.Id) <= 252);
        }
    }
}
