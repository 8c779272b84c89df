/*
 * Presents a set of checkbox options whose state is packed into one byte, and moves that byte
 * between the screen and the device or file interaction. FullItemsList holds the parsed items and
 * their check state, while checkedListBox is only a view of it. After SetName, SetValue and
 * UpdateDependence, the view is refilled from GetCurrentItems and then synced with UpdateChecks.
 * Incoming bytes reach the list through SetChecks, and user clicks reach it through ClbItemCheck.
 * GetValue packs the state back into a byte, and GetControl must run first, because it builds the
 * control and sets ItemPanel, without which SetValue does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using VelteVik;

namespace GarvaBex
{
    public class FCcheckedListBox : FCtabItem
    {
        /// <summary>
        /// Source of truth for items and checks; the visible control is rebuilt from it rather than
        /// read back, except where GetValues takes the control.
        /// </summary>
        public ItemsList FullItemsList = new ItemsList();
        /// <summary>
        /// Replaced by a new instance in every GetControl call, so anything done to it before then
        /// acts on a control that is not on screen.
        /// </summary>
        CheckedListBox checkedListBox = new CheckedListBox();

        public FCcheckedListBox()
        {
        }

        public override void SetName()
        {
            try
            {
                base.SetName();
                // Clearing first keeps repeated SetName calls from adding the same items twice.
                checkedListBox.Items.Clear();
                checkedListBox.Items.AddRange(FullItemsList.GetCurrentItems.ToArray());
            }
            catch (Exception exc)
            {
                mainForm.AddToLog("При попытке задания имени списку элементов типа ComboAndCheckListBoxItem у id=" + TrackerVarId + " произошла ошибка: " + exc.ToString());
            }

        }

        public override void ParseItem(XmlNode item)
        {
            try
            {
                // A node without children leaves the item list as it was, so an empty definition
                // does not wipe earlier parsing.
                if (item.ChildNodes.Count == 0) return;
                FullItemsList.ParseItemsList(item);
            }
            catch (Exception exc)
            {
                mainForm.AddToLog("При парсинге списка элементов типа ComboAndCheckListBoxItem у id=" + TrackerVarId + " произошла ошибка: " + exc.ToString());
            }

        }

        public override void SetValue(List<byte> val, string trmVarId)
        {
            // Values addressed to another variable id are ignored, as are values that arrive
            // before the panel has been built.
            if (TrackerVarId != trmVarId) return;
            if (ItemPanel == null) return;
            try
            {

                // Only the first byte carries the checks, and an empty list throws here, so the
                // catch below marks the value as incorrect.
                byte value = val[0];
                // Its result only chooses the background colour; the checks are applied either
                // way.
                bool isChecksValid = FullItemsList.SetChecks(value);

                checkedListBox.Items.Clear();
                checkedListBox.Items.AddRange(FullItemsList.GetCurrentItems.ToArray());
                // Runs after the items are refilled, because it sets checks on whatever rows the
                // control holds at that moment.
                FullItemsList.UpdateChecks(this.checkedListBox);
                if (isChecksValid) SetBackColor(CorrectReadedColor);
                else SetBackColor(IncorrectReadedColor);
            }
            catch (Exception exc)
            {
                mainForm.AddToLog("Ошибка при присвоении значения переменной id=" + TrackerVarId + ": " + exc.ToString());
                SetBackColor(IncorrectReadedColor);
            }

        }

        public override VarIdClass GetValue()
        {
            // Two bytes, the second always zero; if GetValues throws, a zero first byte is still
            // sent on.
            byte[] buff = new byte[2];
            try
            {
                buff[0] = FullItemsList.GetValues(checkedListBox);
                buff[1] = 0;
            }
            catch (Exception exc)
            {
                mainForm.AddToLog("Произошла ошибка при формировании переменной id=" + TrackerVarId + " типа " + TvarDataType + " для записи: " + exc.ToString());
            }

            // Each call replaces VarIdObject with a fresh instance for the current id.
            VarIdObject = new VarIdClass(TrackerVarId);
            VarIdObject.SetByteArrayData(buff.ToList());



            return VarIdObject;
        }
        public override void WriteButtonClick()
        {
            try
            {
                mainForm.CurrentInterraction.SetParamValue(GetValue(), true);
            }
            catch (Exception exc)
            {

                mainForm.AddToLog("При записи в терминал единичной переменной " + TrackerVarId + " произошла ошибка: " + exc.ToString());
            }

        }
        public override void ClearParam()
        {
            // Once the handler is attached, each change here raises ItemCheck, so FullItemsList is
            // unchecked too.
            for (int i = 0; i < checkedListBox.Items.Count; i++)
                checkedListBox.SetItemCheckState(i, CheckState.Unchecked);
            base.ClearParam();
        }

        ItemCheckEventHandler handler;
        private void ClbItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the row changes, so NewValue, not the current state, gives
            // the new check.
            bool isItemChecked = e.NewValue == CheckState.Checked;
            FullItemsList.SetItemCheck(isItemChecked, e.Index);
            // Checks set while reading from the device or a file are not shown as user changes.
            if (mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.ReadFromDevice && mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.ReadFromFile)
                SetBackColor(ChangedColor);
        }

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            try
            {
                TableLayoutPanel myConstrol = base.GetControl(hideReadWriteButtons);
                if (myConstrol == null) return null;

                byte value;

                // Read from the old control before it is replaced, so rebuilding the panel keeps
                // the user's current checks.
                value = FullItemsList.GetValues(this.checkedListBox);
                if (handler != null) handler = null;

                checkedListBox = new CheckedListBox() { Name = "checkedlist" + TrackerVarId, Width = ItemPanelDataWidth, Dock = DockStyle.Left, DisplayMember="RuText", ValueMember="Id" };

                checkedListBox.Dock = DockStyle.Left;
                // With NoChecks the list starts from zero instead of the previous value.
                if (FullItemsList.NoChecks)
                    FullItemsList.SetChecks(0);
                else FullItemsList.SetChecks(value);

                checkedListBox.Items.AddRange(FullItemsList.GetCurrentItems.ToArray());

                FullItemsList.UpdateChecks(this.checkedListBox);
                checkedListBox.CheckOnClick = true;
                handler = new ItemCheckEventHandler(ClbItemCheck);
                checkedListBox.ItemCheck += handler;
                try
                {
                    // Row height times item count plus 30, for example 16 × 5 + 30 = 110 pixels;
                    // on failure the default height stays.
                    checkedListBox.Height = checkedListBox.GetItemHeight(0) * FullItemsList.CountAll + 30;
                }
                catch (Exception exc)
                {

                    mainForm.AddToLog("При задании высоты checkedListBox с id=" + this.TrackerVarId + " произошла ошибка: " + exc.ToString());
                }

                // Controls fill the panel in the order added, so inversion puts the list before
                // the label.
                if (ItemPanelInvert == "true" && TrackerVarLabel != null)
                {
                    myConstrol.Controls.Add(checkedListBox);
                    myConstrol.Controls.Add(TrackerVarLabel);
                }
                else
                { 
                    if (TrackerVarLabel != null)
                        myConstrol.Controls.Add(TrackerVarLabel);
                    myConstrol.Controls.Add(checkedListBox);
                }
                if (TrackerVarUnits != null)
                    myConstrol.Controls.Add(TrackerVarUnits);
                if (!string.IsNullOrEmpty(TrackerVarId) && !hideReadWriteButtons)
                {
                    myConstrol.Controls.Add(ReadButton);
                    myConstrol.Controls.Add(WriteButton);
                }

                ItemPanel = myConstrol;
                // Panel state is kept in Tag only when read and write buttons are shown.
                if (!hideReadWriteButtons) myConstrol.Tag = new PanelState(myConstrol);
                return myConstrol;

            }
            catch (Exception exc)
            {

                mainForm.AddToLog("Произошла ошибка при формировании контролла с id=" + TrackerVarId + ": " + exc.ToString());
                return null;
            }

        }

        public override bool IsItRecessive()
        {
            // The item list can mark the item recessive on its own; otherwise the base rule
            // decides.
            if (FullItemsList.Recessive) return true;
            return base.IsItRecessive();
        }

        public override bool IsItDominant()
        {
            if (FullItemsList.Dominant) return true;
            return base.IsItDominant();
        }
        public override void UpdateDependence()
        {
            // Without dominant dependences the visible items stay unchanged.
            if (DominantDependences.Count == 0) return;
            try
            {
                // Visibility is reset before each dependence narrows it, then
                // FillCurrentWithVisible turns the result into the current items.
                FullItemsList.ShowAll();
                foreach (Dependence dep in DominantDependences)
                {
                    if (dep.DependsOnTabItem != null)
                        UpdateDep(dep);
                    else UpdateDep(dep);
                }
                FullItemsList.FillCurrentWithVisible();
                checkedListBox.Items.Clear();

                checkedListBox.Items.AddRange(FullItemsList.GetCurrentItems.ToArray());
                // The control returned by UpdateChecks replaces the field.
                checkedListBox = FullItemsList.UpdateChecks(this.checkedListBox);
            }
            catch (Exception exc)
            {
                mainForm.AddToLog("При обновлении зависимостей у checkedListBox с id=" + TrackerVarId + " произошла ошибка: " + exc.ToString());

            }
        }

        private void UpdateDep(Dependence mainDependence)
        {
            try
            {
                // Failures are logged per dependence, so the rest are still applied.
                FullItemsList.ApplyChanges(mainDependence);

            }
            catch (Exception exc)
            {
                mainForm.AddToLog("При обновлении состояния элемента, зависимого от id=" + mainDependence.DependsOnID + " произошла ошибка: " + exc.ToString());

            }
        }

        public override Control GetVarDataControl()
        {
            // Returns whichever control the last GetControl call built.
            return checkedListBox;
        }
    }
}
