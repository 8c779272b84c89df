/*
 * Provides a configurator item whose value is free text edited in a RichTextBox, with its limits
 * and behaviour read from XML attributes in ParseItem. GetControl builds the row (a name label
 * with a used/maximum character counter, the box and optional read/write buttons) and wires the
 * key, text and enabled handlers. SetValue fills the box from device bytes, and GetValue packs its
 * text back into a VarIdClass for writing. Clipboard shortcuts are handled by hand so pasted text
 * stays plain and within MaxLength, and a mask can filter typed characters. Dependences on other
 * items' checkbox or combo box state can enable or disable the box, which in turn can change the
 * packet size on the main form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
    public class FCrichTextBox: FCtabItem
    {
        /// <summary>
        /// GetControl replaces this with a new box each time it runs, so every method works on the
        /// most recently built one.
        /// </summary>
        RichTextBox richTextBox = new RichTextBox();
        /// <summary>
        /// This stays null unless a te_mask attribute was parsed, and while it is null
        /// TextBoxKeyPress lets every key through.
        /// </summary>
        TextMask mask;
        public string DefaultValue = string.Empty;
        public string State = string.Empty;
        public int TrackerVarOffset;
        public int SubstringLength;
        public int Panel_Height; //размер поля панели
        public string Marker = string.Empty;
        public int ByteCount; // размер пакета данных, который передается при включенном контроллер

        public FCrichTextBox() : base() { }

        /// <summary>
        /// Attributes with empty values are skipped, so the field keeps its initial value when an
        /// attribute is blank. Mask and state values are lowercased before use. Numeric attributes
        /// go through Convert.ToInt32, which throws FormatException on a non-number, and that
        /// exception leaves ParseItem. Unknown attribute names are ignored.
        /// </summary>
        public override void ParseItem(XmlNode item)
        {
            for (int i = 0; i < item.Attributes.Count; i++)
            {
                if (string.IsNullOrEmpty(item.Attributes[i].Value))
                {
                    continue;
                }
                switch (item.Attributes[i].Name)
                {
                    case "te_mask":
                        mask = new TextMask(item.Attributes[i].Value.ToLower());
                        break;
                    case "state":
                        State = item.Attributes[i].Value.ToLower();
                        // A single state value sets at most one of the three flags; any other
                        // state string is stored but sets none of them.
                        switch (State)
                        {
                            case "readonly":
                                ReadOnly = true;
                                break;
                            case "depends_on_fakevar":
                                DependsOnFakeVar = true;
                                break;
                            case "fakevar":
                                FakeVar = true;
                                break;
                        }
                        break;
                    case "tvar_offset":
                        TrackerVarOffset = Convert.ToInt32(item.Attributes[i].Value);
                        break;
                    case "substring_length":
                        SubstringLength = Convert.ToInt32(item.Attributes[i].Value);
                        break;
                    case "panel_height":
                        Panel_Height = Convert.ToInt32(item.Attributes[i].Value);
                        break;
                    case "marker":
                        Marker = item.Attributes[i].Value;
                        break;
                    case "byte_count":
                        ByteCount = Convert.ToInt32(item.Attributes[i].Value);
                        break;
                    case "defval":
                        DefaultValue = item.Attributes[i].Value;
                        break;
                }
            }
        }

        public override void SetValue(List<byte> val, string trmVarId)
        {
            // Values for other variables are ignored, and so are values that arrive before
            // GetControl has built the panel.
            if (TrackerVarId != trmVarId) return;
            if (ItemPanel == null) return;

            try
            {
                // The box is emptied first, so a failing decode leaves it blank instead of showing
                // the previous value.
                richTextBox.Text = string.Empty;
                richTextBox.Text = GetWin1251StringFromBytes(val);
                SetBackColor(CorrectReadedColor);
            }
            catch (Exception error)
            {
                mainForm.AddToLog("Ошибка при присвоении значения переменной id=" + TrackerVarId + ": " + error.ToString());
                SetBackColor(IncorrectReadedColor);
            }
        }

        public override VelteVik.VarIdClass GetValue()
        {

            try
            {
                // A new VarIdClass is built on every call from the box's current text.
                VarIdObject = new VelteVik.VarIdClass(TrackerVarId);
                VarIdObject.SetWin1251StringData(richTextBox.Text);
            }
            catch (Exception e)
            {
                // On failure the error is only logged, and the VarIdObject field is returned as it
                // stands.
                mainForm.AddToLog("Произошла ошибка при формировании переменной id=" + TrackerVarId + " типа " + TvarDataType + " для записи: " + e.ToString());
            }
            return VarIdObject;
        }

        /// <summary>
        /// Ctrl+V, Ctrl+C, Ctrl+A and Ctrl+X are handled here rather than by the control, and each
        /// one sets Handled so the default handling does not also run. Each shortcut sits in its
        /// own try block: an error is logged and the next check runs, but because they test
        /// different keys at most one of them acts.
        /// </summary>
        private void TextBoxKeyDown(Object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    string clipTextOriginal = Clipboard.GetText();
                    if (string.IsNullOrEmpty(clipTextOriginal))
                    {
                        // An empty clipboard still marks the key as handled, so nothing is pasted.
                        e.Handled = true;
                        return;
                    }

                    // CRLF becomes a single LF so each line break counts as one character against
                    // MaxLength. The text is then cut to the room left once the selection is
                    // replaced: with MaxLength 100, 90 characters present and 5 selected, at most
                    // 15 characters go in.
                    string clipNormalized = clipTextOriginal.Replace("\r\n", "\n");
                    string clip_text = clipNormalized.Substring(0, Math.Min(clipNormalized.Length, richTextBox.MaxLength - richTextBox.Text.Length + richTextBox.SelectionLength));
                    string val = richTextBox.Text;
                    // In a read-only box the paste is dropped but the key is still marked as
                    // handled.
                    if (richTextBox.ReadOnly == false)
                    {
                        if (richTextBox.SelectionLength != 0)
                        {// вызываем в случае, когда  substring очищать нужно не с нуля
                            val = (richTextBox).Text.Substring(0, richTextBox.SelectionStart)
                                + (richTextBox).Text.Substring(richTextBox.SelectionStart + richTextBox.SelectionLength);
                        }
                        // The caret ends right after the inserted text: pasting "xy" at position 3
                        // leaves it at 5.
                        int selStart = richTextBox.SelectionStart;
                        richTextBox.Text = val.Insert(selStart, clip_text);
                        richTextBox.SelectionStart = selStart + clip_text.Length;
                    }
                    e.Handled = true;
                    return;
                }
            }
            catch (Exception error)
            {
                mainForm.AddToLog("При вставке текста в текстовое поле id=" + TrackerVarId + " произошла ошибка: " + error.ToString());
            }

            try
            {
                // Only the plain selected text is copied. With no selection the clipboard is left
                // untouched, but the key is still marked as handled.
                if (e.Control && e.KeyCode == Keys.C)
                {
                    string selectedText = richTextBox.SelectedText;
                    if (!string.IsNullOrEmpty(selectedText))
                    {
                        Clipboard.SetText(selectedText);
                    }
                    e.Handled = true;
                    return;
                }
            }
            catch (Exception error)
            {
                mainForm.AddToLog("При копировании текста из текстового поля id=" + TrackerVarId + " произошла ошибка: " + error.ToString());
            }

            try
            {
                if (e.Control && e.KeyCode == Keys.A)
                {
                    richTextBox.SelectAll();
                    e.Handled = true;
                    return;
                }
            }
            catch (Exception error)
            {
                mainForm.AddToLog("При выделении всего текста в текстовом поле id=" + TrackerVarId + " произошла ошибка: " + error.ToString());
            }

            try
            {
                // Cut copies the selection, then removes it only when the box is editable, so in a
                // read-only box it acts like Ctrl+C. For "abcdef" with "cd" selected at index 2,
                // the text becomes "ab" + "ef" and the caret goes back to 2.
                if (e.Control && e.KeyCode == Keys.X)
                {
                    string selectedText = richTextBox.SelectedText;
                    int selectionStart = richTextBox.SelectionStart;
                    if (!string.IsNullOrEmpty(selectedText))
                    {
                        Clipboard.SetText(selectedText);
                    }
                    if (richTextBox.ReadOnly == false)
                    {
                        richTextBox.Text = richTextBox.Text.Substring(0, selectionStart)
                                              + richTextBox.Text.Substring(selectionStart + selectedText.Length,
                                                richTextBox.Text.Length - (selectionStart + selectedText.Length));
                        richTextBox.SelectionStart = selectionStart;
                    }
                    e.Handled = true;
                }
            }
            catch (Exception error)
            {
                mainForm.AddToLog("При вырезании текста из текстового поля id=" + TrackerVarId + " произошла ошибка: " + error.ToString());
            }
        }

        /// <summary>
        /// Backspace (char 8) always passes, and with no mask every character does. When the mask
        /// contains hex, the character is uppercased before the check, so typing 'a' enters 'A' if
        /// 'A' fits. A character that does not fit is suppressed through Handled.
        /// </summary>
        private void TextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 8) return;
            if (mask == null) return;

            if (mask.ContainsHex())
            {
                e.KeyChar = e.KeyChar.ToString().ToUpper().ToCharArray()[0];
            }
            if (!mask.SymbolSuitsMask(e.KeyChar))
            {
                e.Handled = true;
                return;
            }
        }

        private void TextBoxTextChanged(object sender, EventArgs e)
        {
            // The "name (length/max)" counter is refreshed on every change, using the Russian or
            // English name according to the configured language.
            string currentLangName = mainForm.Config.Language == CurrentLanguage.Ru ? RuName : EnName;
            TrackerVarLabel.Text = string.Format("{0} ({1}/{2})", currentLangName, richTextBox.TextLength, richTextBox.MaxLength);

            // Text loaded while reading from a file or a device does not mark the item as changed.
            // Only other edits tint it ChangedColor, and never for a fake variable.
            if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile ||
                mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice)
            {
                return;
            }
            if (!FakeVar)
            {
                SetBackColor(ChangedColor);
            }
        }

        private void TextBoxEnabledChanged(Object sender, EventArgs e)
        {
            // Zero means this field has no effect on the packet size.
            if (ByteCount == 0)
            {
                return;
            }

            //параметр ByteCount в конфигураторе означает инкремент или декремент размера пакета данных, который передается при включенном контроллере.
            Control mainFormContainer = richTextBox.TopLevelControl;
            // Before the box sits on a mainForm, TopLevelControl is null or another form, so
            // enabling or disabling it then leaves the packet size untouched.
            if (mainFormContainer == null || !(mainFormContainer is mainForm))
            {
                return;
            }
            // An empty box contributes nothing, so toggling it leaves the size alone. Otherwise
            // enabling adds ByteCount and disabling subtracts it: with ByteCount 4, disabling then
            // enabling applies -4 and then +4.
            if (string.IsNullOrEmpty(richTextBox.Text))
            {
                return;
            }
            if (richTextBox.Enabled)
            {
                ((mainForm)mainFormContainer).ChangePacketSizeValue(ByteCount, false);
            }
            else
            {
                ((mainForm)mainFormContainer).ChangePacketSizeValue((-1)*ByteCount, false);
            }
        }

        /// <summary>
        /// Writes this one variable straight away, building it through GetValue; failures are
        /// logged, not rethrown.
        /// </summary>
        public override void WriteButtonClick()
        {
            try
            {
                mainForm.CurrentInterraction.SetParamValue(GetValue(), true);
            }
            catch (Exception error)
            {
                mainForm.AddToLog("При записи в терминал единичной переменной " + TrackerVarId + " произошла ошибка: " + error.ToString());
            }
        }

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            TableLayoutPanel tableRow = null;
            try
            {
                // The base row is required; a null result is logged and the item is not built.
                tableRow = base.GetControl(hideReadWriteButtons);
                if (tableRow == null)
                {
                    mainForm.AddToLog("Контролл " + TrackerVarId + " из базового класса пришел нулевым");
                    return null;
                }

                // A new box replaces the old one, without any of its text or handlers;
                // DefaultValue, when set, becomes the starting text.
                richTextBox = new RichTextBox
                {
                    Name = "richText" + TrackerVarId
                };

                if (!string.IsNullOrEmpty(DefaultValue))
                {
                    // The default is set before the handlers below are attached, so loading it
                    // neither fires TextBoxTextChanged nor marks the item as changed.
                    richTextBox.Text = DefaultValue;
                }
                // A nonzero panel_height gives a fixed-size box of that height; otherwise only the
                // width is set and the height stays the control's own.
                if (Panel_Height != 0)
                {
                    richTextBox.AutoSize = false;
                    richTextBox.Size = new Size(ItemPanelDataWidth, Panel_Height);
                }
                else
                {
                    richTextBox.Width = ItemPanelDataWidth;
                }
                // A TvarLength of zero or less leaves the control's default MaxLength in place.
                if (TvarLength > 0)
                {
                    richTextBox.MaxLength = TvarLength;
                }
                richTextBox.Dock = DockStyle.Left;
                // Fake variables are made read-only, just like items whose state is readonly.
                if (ReadOnly || FakeVar)
                {
                    richTextBox.ReadOnly = true;
                }
                richTextBox.KeyDown += new KeyEventHandler(TextBoxKeyDown);
                richTextBox.KeyPress += new KeyPressEventHandler(TextBoxKeyPress);
                richTextBox.TextChanged += new EventHandler(TextBoxTextChanged);
                richTextBox.EnabledChanged += new EventHandler(TextBoxEnabledChanged);

                // A missing label aborts the build after the box and its handlers already exist,
                // returning null without adding anything to the row.
                if (TrackerVarLabel == null)
                {
                    mainForm.AddToLog("У переменной " + TrackerVarId + " нет названия, она не была создана.");
                    return null;
                }
                // The counter suffix shows the DefaultValue length, for example " (5/20)" for a
                // five-character default with a limit of 20.
                TrackerVarLabel.Text += string.Format(" ({0}/{1})", richTextBox.TextLength, richTextBox.MaxLength);

                // ItemPanelInvert is compared with the string "true"; when it matches, the box
                // comes before the label.
                if (ItemPanelInvert == "true")
                {
                    tableRow.Controls.Add(richTextBox);
                    tableRow.Controls.Add(TrackerVarLabel);
                }
                else
                {
                    tableRow.Controls.Add(TrackerVarLabel);
                    tableRow.Controls.Add(richTextBox);
                }
                // Read and write buttons appear only for a real variable that has an id, and only
                // when buttons are not hidden.
                if (!string.IsNullOrEmpty(TrackerVarId) && hideReadWriteButtons == false && FakeVar == false)
                {
                    tableRow.Controls.Add(ReadButton);
                    tableRow.Controls.Add(WriteButton);
                }
                ItemPanel = tableRow;
                // A PanelState is attached to the row's Tag only when the buttons are shown.
                if (hideReadWriteButtons == false)
                {
                    tableRow.Tag = new PanelState(tableRow);
                }
            }
            catch (Exception error)
            {
                mainForm.AddToLog("Произошла ошибка при формировании контролла с id=" + TrackerVarId + ": " + error.ToString());
                return null;
            }
            return tableRow;
        }

        public override void ClearParam()
        {
            // This restores DefaultValue, which is an empty string when no defval was parsed. It
            // fires TextBoxTextChanged, so the counter updates before the base reset runs.
            richTextBox.Text = DefaultValue;
            base.ClearParam();
        }

        public override void UpdateDependence()
        {
            // Only dependences that have a target item are evaluated, in list order, so a later
            // one can override an Enabled value set by an earlier one.
            if (DominantDependences.Count == 0)
                return;
            foreach (var dep in DominantDependences)
            {
                if (dep.DependsOnTabItem != null)
                {
                    UpdateDep(dep);
                }
            }
        }

        private void UpdateDep(Dependence dep)
        {
            if (string.IsNullOrEmpty(dep.What))
                return;
            switch (dep.What)
            {
                // The condition holds when the checkbox state equals ImportantValue read as a
                // boolean: only "true" means checked, and any other string means unchecked.
                case "Checked":
                    {
                        if (dep.DependsOnTabItem != null)
                        {
                            bool check = false;
                            if (dep.ImportantValue == "true")
                            {
                                check = true;
                            }
                            if (((CheckBox)dep.DependsOnTabItem.GetVarDataControl()).Checked == check)
                            {
                                SetTextEdit(dep);
                            }
                        }
                    }
                    break;
                case "SelectedIndex":
                    {
                        // ImportantValue is parsed as an integer index. The target control is cast
                        // to ComboBox, so a dependence on another control type throws
                        // InvalidCastException here.
                        if (((ComboBox)dep.DependsOnTabItem.GetVarDataControl()).SelectedIndex == Convert.ToInt32(dep.ImportantValue))
                        {
                            SetTextEdit(dep);
                        }
                    }
                    break;
                case "SelectedValue":
                    {
                        // SelectedValue and ImportantValue are both converted to int before they
                        // are compared.
                        if (Convert.ToInt32(((ComboBox)dep.DependsOnTabItem.GetVarDataControl()).SelectedValue) == Convert.ToInt32(dep.ImportantValue))
                        {
                            SetTextEdit(dep);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the Enabled property can be changed: NewValue "false" disables the box and any
        /// other value enables it. Changing Enabled fires TextBoxEnabledChanged, which may adjust
        /// the packet size.
        /// </summary>
        private void SetTextEdit(Dependence dep)
        {
            if (string.IsNullOrEmpty(dep.WhatChange))
                return;
            if (dep.WhatChange == "Enabled")
            {
                if (dep.NewValue == "false")
                {
                    richTextBox.Enabled = false;
                }
                else
                {
                    richTextBox.Enabled = true;
                }
            }
        }

        public override void AttachEvent()
        {
            // This lets the box act as a dominant element: each text change calls the base
            // DominantElementWasChanged. DeAttachEvent removes the same subscription.
            richTextBox.TextChanged += new EventHandler(DominantElementWasChanged);
        }

        public override void DeAttachEvent()
        {
            // Removing through a new delegate works because delegates compare equal by target and
            // method.
            richTextBox.TextChanged -= new EventHandler(DominantElementWasChanged);
        }

        public override Control GetVarDataControl()
        {
            return richTextBox;
        }

        public string GetText()
        {
            return richTextBox.Text;
        }

        public void SetText(string text)
        {
            richTextBox.Text = text;
        }

        /// <summary>
        /// Appends the text after a space, or refuses with a warning if the result would exceed
        /// MaxLength. The check counts the space even for an empty box: with MaxLength 20 and 15
        /// characters present, a 5-character text gives 21 and is refused. An empty box takes the
        /// text alone, with null becoming an empty string.
        /// </summary>
        public void Paste (string text)
        {
            if ((richTextBox.Text + " " + text).Length > richTextBox.MaxLength)
            {
                MessageBox.Show("Невозможно вставить дату и время, т.к. длина текста превысит максимальный размер поля.", "Внимание!");
                return;
            }
            if (richTextBox.Text.Length == 0)
            {
                richTextBox.Text = text ?? "";
                return;
            }
            richTextBox.Text += " " + text;
        }

        /// <summary>
        /// Rebuilds the name through the base and then re-adds the length/maximum counter.
        /// </summary>
        public override void SetName()
        {
            base.SetName();
            TrackerVarLabel.Text += string.Format(" ({0}/{1})", richTextBox.TextLength, richTextBox.MaxLength);
        }
    }
}
