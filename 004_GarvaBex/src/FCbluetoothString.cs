/*
 * Edits one Bluetooth MAC-address slot inside a shared device variable: a 12-hex-digit address in
 * a text box plus a type picked in a combo box. ParseItem reads the slot number (ble_addr_id), the
 * input mask, the widths, the sensor captions and the combo items from XML, and GetControl builds
 * the row. SetValue checks the label byte at index 0, asking the device to restore it when it
 * differs, and cuts this slot's 7 bytes out for ParseBLERowString. GetValue and WriteButtonClick
 * go the other way through PutValueToArray, which writes 6 address bytes and a type byte at offset
 * 2 + (slot − 1) × 7. Combo selection and enabled changes report byte-count changes to the main
 * form's packet size, and a "Checked" dependence can enable or disable both inputs.
 */
using FM.Digy;
using VelteVik;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
    public class FCbluetoothString : FCtabItem
    {
        TextBox textBox = new TextBox();
        ComboBox comboBox = new ComboBox();
        /// <summary>
        /// Source of the combo's items; GetCurrentItems is rebound on every language change.
        /// </summary>
        public ItemsList ComboBoxItems = new ItemsList();

        /// <summary>
        /// Stays null when te_mask is absent, and then keyboard and paste input are not filtered.
        /// </summary>
        private TextMask mask;
        /// <summary>
        /// Used as the combo index whenever a read brings an empty or unlabelled value.
        /// </summary>
        public int DefaultValue = 0;
        public string RuNameSensor = string.Empty;
        public string EnNameSensor = string.Empty;
        public int SensorTextWidth = 100;//минимальная ширина отведенная под показ данных
        public int SensorDataWidth = 200;
        public Label SensorTypeLabel;
        /// <summary>
        /// Slot number, counted from 1; 0 means unset or unparsable, and GetValue and
        /// WriteButtonClick refuse to build a value in that case.
        /// </summary>
        ushort bleMACaddressID = 0;
        public int TrackerVarOffset = 0;
        /// <summary>
        /// ByteCount of the last selected combo item, so a later selection reports only the
        /// difference to the main form.
        /// </summary>
        int PrevByteValue = 0;

        public override void SetName()
        {
            base.SetName();  //cамое первое устанавливаем тут String

            SetSensorTypeName();

            // Rebinding DataSource resets the selection and fires the selection handler, which
            // marks the row as changed, so the old index and panel color are saved here and put
            // back afterwards.
            int oldIndex = comboBox.SelectedIndex; //combo
            Color oldColor = ItemPanel.BackColor;
            SetComboBoxName();
            comboBox.SelectedIndex = oldIndex;
            ItemPanel.BackColor = oldColor; //сделал так, т.к. это как-то связано со сменой цвета панели при языке
        }
        private void SetSensorTypeName()
        {
            if (mainForm.Config.Language == CurrentLanguage.Ru)
            {
                SensorTypeLabel.Text = RuNameSensor;
            }
            else
            {
                SensorTypeLabel.Text = EnNameSensor;
            }
        }
        /// <summary>
        /// DisplayMember is always "RuText" here, whichever language is active.
        /// </summary>
        private void SetComboBoxName()
        {
            comboBox.DisplayMember = "RuText";
            comboBox.DataSource = ComboBoxItems.GetCurrentItems;
        }

        public override void ParseItem(XmlNode item)
        {
            for (int i = 0; i < item.Attributes.Count; i++)
            {
                if (!string.IsNullOrEmpty(item.Attributes[i].Value))
                {
                    switch (item.Attributes[i].Name)
                    {
                        case "tvar_offset":
                            TrackerVarOffset = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                        case "te_mask":
                            mask = new TextMask(item.Attributes[i].Value.ToLower());
                            break;
                        case "defval":
                            DefaultValue = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                        case "ru_sensor_name":
                            RuNameSensor = item.Attributes[i].Value;
                            break;
                        case "en_sensor_name":
                            EnNameSensor = item.Attributes[i].Value;
                            break;
                        case "sensor_t_width":
                            SensorTextWidth = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                        case "sensor_dt_width":
                            SensorDataWidth = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                        // Convert.ToUInt16 throws on non-numeric text or values above 65535; the
                        // error is logged and the id falls back to 0, which later blocks writing.
                        case "ble_addr_id":
                            try
                            {
                                bleMACaddressID = Convert.ToUInt16(item.Attributes[i].Value);
                            }
                            catch (Exception e)
                            {
                                mainForm.AddToLog($"При разборе id MAC-адреса у Bluetooth произошла ошибка: {e.ToString()}");
                                bleMACaddressID = 0;
                            }
                            break;
                    }
                }
            }
            // Without child nodes the combo list is left as it was.
            if (item.ChildNodes.Count == 0)
            {
                return;
            }

            ComboBoxItems.ParseItemsList(item);
        }
        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            //получим панель с необходимыми полями ввода
            TableLayoutPanel panel = null;
            try
            {
                panel = base.GetControl(hideReadWriteButtons);
                panel.Controls.Clear();
                panel.ColumnCount = 6;
                panel.ColumnStyles.Clear();

                // The first column is widened by ItemPanelOffset because the label gets that much
                // left margin.
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ItemPanelTextWidth + ItemPanelOffset));
                TrackerVarLabel.Margin = new Padding(ItemPanelOffset, 0, 0, 0);
                panel.Controls.Add(TrackerVarLabel);

                textBox = new TextBox
                {
                    CharacterCasing = CharacterCasing.Upper, //верхний регистр
                    Name = "text" + TrackerVarId,
                    Width = ItemPanelDataWidth,
                    Dock = DockStyle.Left
                };
                // MaxLength is set only for a positive TvarLength; TextBoxTextChanged still caps
                // the text at 12 characters.
                if (TvarLength > 0)
                {
                    textBox.MaxLength = TvarLength;
                }
                textBox.TextChanged += new EventHandler(TextBoxTextChanged);
                textBox.Leave += new EventHandler(TextBoxWasLeaved);
                textBox.KeyDown += new KeyEventHandler(TextBoxKeyDown);
                textBox.KeyPress += new KeyPressEventHandler(TextBoxKeyPress);

                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ItemPanelDataWidth));
                panel.Controls.Add(textBox);

                SensorTypeLabel = new Label()
                {
                    AutoSize = true,
                    Width = SensorTextWidth,
                    Dock = DockStyle.Left,
                    TextAlign = System.Drawing.ContentAlignment.MiddleLeft
                };
                SensorTypeLabel.Click += new EventHandler(LabelClick);
                SetSensorTypeName();

                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, SensorTextWidth));
                panel.Controls.Add(SensorTypeLabel);

                comboBox = new ComboBox
                {
                    Name = "combo" + TrackerVarId,
                    Width = SensorDataWidth,
                    DropDownStyle = ComboBoxStyle.DropDownList, //запрет ввода и строки и выбор только из списка 
                    Dock = DockStyle.Left,
                    DisplayMember = "RuText",
                    ValueMember = "Id",
                    DataSource = ComboBoxItems.GetCurrentItems
                };
                comboBox.Refresh();
                // Handlers are attached after DataSource is set in the initializer, so the initial
                // binding doesn't adjust the packet size or mark the row changed.
                comboBox.SelectedValueChanged += new EventHandler(ComboBoxSelectedValueChanged);
                comboBox.EnabledChanged += new EventHandler(CmEnabledChanged);

                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, SensorDataWidth));
                panel.Controls.Add(comboBox);

                // Read and write buttons are added only for an item with an id and when they are
                // not hidden; PanelState is attached under the same hide condition.
                if (!string.IsNullOrEmpty(TrackerVarId))
                {
                    if (!hideReadWriteButtons)
                    {
                        panel.Controls.Add(ReadButton);
                        panel.Controls.Add(WriteButton);
                    }
                }
                ItemPanel = panel;
                if (!hideReadWriteButtons)
                {
                    panel.Tag = new PanelState(panel);
                }
            }
            catch (Exception e)
            {
                mainForm.AddToLog($"Произошла ошибка при формировании строки MAC-адреса Bluetooth с id={TrackerVarId}, {bleMACaddressID}: {e}");
                return null;
            }

            return panel;
        }
        /// <summary>
        /// Truncating assigns Text again, which raises TextChanged once more; that second pass is
        /// no longer over 12 and marks the row as changed.
        /// </summary>
        private void TextBoxTextChanged(object sender, EventArgs e)
        {
            if (textBox.Text.Length > 12) //если длина строки больше 12 (хотя мы выставляем ограничение при создании text box в MaxLength)
            {
                textBox.Text = textBox.Text.Substring(0, 12);
            }
            else
            {
                SetBackColor(ChangedColor);
            }
        }
        //плюс если вдруг пользователь ввел длину BLE_MAC меньше 12 цифр, то он автоматически дополняет это нулями
        private void TextBoxWasLeaved(object sender, EventArgs e)
        {
            string hex = textBox.Text;
            if (string.IsNullOrEmpty(hex))
            {
                return;
            }
            // Example: "1A2B3C" becomes "0000001A2B3C" when focus leaves; an empty box stays
            // empty.
            if (hex.Length < 12)
            {
                textBox.Text = hex.PadLeft(12, '0');
            }
        }

        /// <summary>
        /// Example: with the previous item at 0 bytes, picking a 7-byte item reports +7; switching
        /// then to a 3-byte item reports −4.
        /// </summary>
        private void ComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            SetBackColor(ChangedColor);

            mainForm form = comboBox.TopLevelControl as mainForm; //изменяем значение
            if (form != null)
            {
                if (comboBox.Enabled) //не меняем, если нет - ведь эта переменная только для перестраховки
                {
                    // Assumes SelectedItem is a ComboAndCheckListBoxItem; the size is reported
                    // only while the combo sits on the main form and is enabled.
                    int byteCount = ((ComboAndCheckListBoxItem)comboBox.SelectedItem).ByteCount; //мы ведь уже изменили значение комбобокса

                    form.ChangePacketSizeValue(-PrevByteValue + byteCount, false);
                }
            }

            // Recorded even when nothing was reported, so the next change starts from the current
            // item.
            PrevByteValue = ((ComboAndCheckListBoxItem)comboBox.SelectedItem).ByteCount; //запоминаем смешение
        }


        private void TextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            // Backspace always passes; with no mask every key passes unchanged.
            if (e.KeyChar == (char)8) //backspace
            {
                return;
            }
            if (mask == null)
            {
                return;
            }

            if (mask.ContainsHex())
            {
                // The character is upper-cased before the mask check, so lower-case hex digits are
                // accepted and entered as capitals.
                e.KeyChar = e.KeyChar.ToString().ToUpper().ToCharArray()[0]; //приведем к верхнему регистру
            }
            if (!mask.SymbolSuitsMask(e.KeyChar))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Enabling adds the whole ByteCount of the selected item and disabling subtracts it. This
        /// pairs with the selection handler, which reports only differences and only while enabled.
        /// </summary>
        private void CmEnabledChanged(object sender, EventArgs e) //в случае, если элемент сделали активным или неактивным
        {
            Control topLevelCm = comboBox.TopLevelControl;
            if (topLevelCm == null)
            {
                return;
            }
            if (!(topLevelCm is mainForm))
            {
                return;
            }

            int byteCount = ((ComboAndCheckListBoxItem)comboBox.SelectedItem).ByteCount;
            if (comboBox.Enabled)
            {
                ((mainForm)topLevelCm).ChangePacketSizeValue(byteCount, false);
            }
            else
            {
                ((mainForm)topLevelCm).ChangePacketSizeValue(-byteCount, false);
            }
        }
        private static byte BluetoothPacketLabel = 0xAA; //константа для первого байта bluetooth mac адреса

        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            //сначала перехватим вставку из буфера
            try
            {
                // Every Ctrl+V path sets Handled, so only the filtered or raw text inserted here
                // reaches the box and not the default paste.
                if (e.Control && e.KeyCode == Keys.V)
                {
                    string inBuffer = System.Windows.Forms.Clipboard.GetText();
                    if (string.IsNullOrEmpty(inBuffer))
                    {
                        e.Handled = true;
                        return;
                    }

                    // Without a mask the clipboard text is pasted as is, unless the box is
                    // read-only.
                    if (mask == null)
                    {
                        if (!textBox.ReadOnly)
                        {
                            ((TextBox)sender).Paste(inBuffer);
                        }
                        e.Handled = true;
                        return;
                    }

                    string filtered = mask.FilterText(inBuffer);
                    if (!string.IsNullOrEmpty(filtered))
                    {
                        ((TextBox)sender).Paste(filtered);
                    }
                    e.Handled = true;
                    return;
                }
            }
            catch (Exception moreException)
            {
                mainForm.AddToLog("При вставке текста в текстовое поле id=" + TrackerVarId +
                    " произошла ошибка: " + moreException.ToString());
            }
            //теперь перехватим копирование в буфер
            try
            {
                // Ctrl+C copies only a non-empty selection; an empty selection leaves the
                // clipboard untouched.
                if (e.Control && e.KeyCode == Keys.C)
                {
                    string toBuff = ((TextBox)sender).SelectedText;
                    if (!string.IsNullOrEmpty(toBuff))
                    {
                        System.Windows.Forms.Clipboard.SetText(toBuff);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception moreException)
            {
                mainForm.AddToLog("При копировании текста из текстового поля id=" + TrackerVarId +
                    " произошла ошибка: " + moreException.ToString());
            }
        }
        /// <summary>
        /// Ignores values meant for other ids and calls made before the row was built.
        /// </summary>
        public override void SetValue(List<byte> val, string trmVarId)
        {
            if (TrackerVarId != trmVarId)
            {
                return;
            }
            if (ItemPanel == null)
            {
                return;
            }
            try
            {
                string hex = ByteConverter.GetHexString(val.ToArray());
                // An empty value clears the address, selects the default type and marks the row as
                // read incorrectly.
                if (string.IsNullOrEmpty(hex))
                {
                    textBox.Text = string.Empty;
                    comboBox.SelectedIndex = DefaultValue;
                    SetBackColor(IncorrectReadedColor);
                    mainForm.AddToLog($"В MAC-адресе Bluetooth (id={TrackerVarId}, {bleMACaddressID}) пришел пустой пакет");
                    return;
                }

                // The first two hex characters are byte 0, which must equal BluetoothPacketLabel.
                string BluetoothLabel = hex.Substring(0, 2);
                if (BluetoothPacketLabel != Convert.ToByte(BluetoothLabel, 16))
                {
                    mainForm.AddToLog($"В MAC-адресе Bluetooth (id={TrackerVarId}, {bleMACaddressID}) не совпал контрольный флаг");
                    // After a successful restore on the device only the local val[0] is patched;
                    // the already built hex still holds the old label, but Substring(4) drops it
                    // anyway.
                    if (RestoreFirstByteOfBLEMAC())
                    {
                        val[0] = 0xAA;
                    }
                    else
                    {
                        textBox.Text = string.Empty;
                        comboBox.SelectedIndex = DefaultValue;
                        SetBackColor(IncorrectReadedColor);
                        return;
                    }
                }


                // Removes 4 hex characters, that is bytes 0 and 1 of the value, so slot 1 starts
                // at character 0.
                hex = hex.Substring(4); //удалим первый символ присланный и последний бит чексуммы

                //ниже заглавные и в конце верхнего регистра
                string requiredBleAddr = hex.Substring((bleMACaddressID - 1) * 14, 14).ToUpper();

                int type = 0;
                textBox.Text = ParseBLERowString(requiredBleAddr, out type);
                // The type byte from ParseBLERowString is used directly as the combo index.
                comboBox.SelectedIndex = type;
                SetBackColor(CorrectReadedColor);
            }
            catch (Exception e)
            {
                mainForm.AddToLog("Ошибка при присвоении значения переменной id=" + TrackerVarId + ": " + e.ToString());
                SetBackColor(IncorrectReadedColor);
            }
        }
        /// <summary>
        /// Метод запишет в терминал каноничное значение для байта признака BluetoothLabel
        /// </summary>
        /// <returns></returns>
        public static bool RestoreFirstByteOfBLEMAC()
        {
            // Stops without reading when the interaction reports that read-write authorization is
            // still needed.
            if (mainForm.CurrentInterraction.AuthRequired(AuthState.RW))
            {
                mainForm.AddToLog("Невозможно записать параметр BLE_MAC. Авторизация не пройдена");
                return false;
            }

            // Reads the whole BluetoothMAC variable from the device, sets byte 0 of its byte list
            // to the label and returns whether SetParamValue succeeded.
            VarIdClass deviceVarIdObject = mainForm.CurrentInterraction.RequestParamValue(VarId.BluetoothMAC, true, true);
            if (deviceVarIdObject == null)
            {
                mainForm.AddToLog("Не удалось записать параметр BLE_MAC. Значение, пришедшее из терминала, было нулевым");
                return false;
            }
            List<byte> deviceValArr = deviceVarIdObject.GetBytes();
            if (deviceValArr.Count == 0)
            {
                mainForm.AddToLog("При записи в терминал единичной переменной BLE_MAC произошла ошибка: в терминале нет данных");
                return false;
            }

            deviceValArr[0] = BluetoothPacketLabel;
            if (mainForm.CurrentInterraction.SetParamValue(deviceVarIdObject, true)) //& запись в терминал
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Метод запишет каноничное значение для последнего байта метки чексуммы
        /// </summary>
        /// <returns></returns>
        public static bool RestoreSecondByteOfBLEMAC()
        {
            // Same read-modify-write as RestoreFirstByteOfBLEMAC but sets byte 1 to 0x00, and it
            // has no authorization check.
            VarIdClass deviceVarIdObject = mainForm.CurrentInterraction.RequestParamValue(VarId.BluetoothMAC, true, true);
            if (deviceVarIdObject == null)
            {
                mainForm.AddToLog("Не удалось записать параметр BLE_MAC. Значение, пришедшее из терминала, было нулевым");
                return false;
            }
            List<byte> deviceValArr = deviceVarIdObject.GetBytes();
            if (deviceValArr.Count == 0)
            {
                mainForm.AddToLog("При записи в терминал единичной переменной BLE_MAC произошла ошибка: в терминале нет данных");
                return false;
            }

            deviceValArr[1] = 0x00;
            if (mainForm.CurrentInterraction.SetParamValue(deviceVarIdObject, true)) //& запись в терминал
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// При считывании устройством он возвращает только одну строку и дополняет ее 16-ю символами, из которых только 12 данных
        /// </summary>
        /// <param name="hex"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ParseBLERowString(string hex, out int type)
        {
            type = 0;
            hex = hex.ToUpper();
            if (string.IsNullOrEmpty(hex))
            {
                return string.Empty;
            }

            try
            {
                // Example: "A1B2C3D4E5F603" gives "A1B2C3D4E5F6" with type 3; "FFFFFFFFFFFFFF"
                // gives an empty address with type 0, since 0xFF is mapped to 0. Input shorter
                // than 14 characters throws, is logged, and returns empty with type left at 0
                // unless the address part parsed.
                string adr = hex.Substring(0, 12);
                if (adr == "FFFFFFFFFFFF" || adr == "000000000000")
                {
                    adr = string.Empty;
                }
                type = Convert.ToInt32(hex.Substring(12, 2), 16);
                if (type == 0xFF)
                {
                    type = 0;
                }

                return adr;
            }
            catch (Exception e)
            {
                mainForm.AddToLog("ParseBLERowString. hex: " + hex + "\r\nError: " + e.ToString());
            }
            return string.Empty;
        }

        public override VarIdClass GetValue()
        {
            try
            {
                // On an exception the object created here is still returned, without the byte data
                // set below.
                VarIdObject = new VarIdClass(TrackerVarId);
                if (bleMACaddressID == 0)
                {
                    mainForm.AddToLog($"Произошла ошибка при формировании переменной Bluetooth id={TrackerVarId} для записи: bleMACaddressID в файле интерфейса не указан или указан неверно.");
                    return null;
                }
                // 58 bytes hold 2 header bytes plus 8 slots of 7 bytes (2 + 8 × 7 = 58).
                byte[] byteArray = new byte[0x3A]; //58 байт

                byteArray[0x00] = BluetoothPacketLabel; //считаем, что выбор остальных бит слова состояния зависит только от этого
                for (int i = 1; i < byteArray.Length; i++)
                {
                    byteArray[i] = 0xFF;
                }
                // If PutValueToArray fails, the array stays as the label followed by 0xFF filler.
                byte[] tempArray = PutValueToArray(byteArray);
                if (tempArray != null)
                {
                    byteArray = tempArray;
                }

                VarIdObject.SetByteArrayData(byteArray.ToList());
            }
            catch (Exception e)
            {
                mainForm.AddToLog("Произошла ошибка при формировании переменной id=" + TrackerVarId +
                    " типа " + TvarDataType + " для записи: " + e.ToString());
            }
            return VarIdObject;
        }
        private byte[] PutValueToArray(byte[] arr)
        {
            try
            {
                string hex = textBox.Text;
                // An empty box is written as all F, which ParseBLERowString reads back as an empty
                // address.
                if (string.IsNullOrEmpty(hex))
                {
                    hex = "FFFFFFFFFFFF";
                }
                if (hex.Length < 12)
                {
                    hex = hex.PadLeft(12, '0');
                }

                // Example: id 1 writes the address to bytes 2..7 and the type to byte 8; id 3
                // writes bytes 16..21 and type byte 22.
                int BluetoothIndexValue = ((bleMACaddressID - 1) * 7) + 2;

                for (int i = 0; i < 12; i += 2)
                {
                    string t = hex.Substring(i, 2);
                    arr[BluetoothIndexValue] = Convert.ToByte(t, 16);
                    BluetoothIndexValue += 1;
                }
                byte a = (byte)comboBox.SelectedIndex;
                arr[BluetoothIndexValue] = a;

                return arr;
            }
            catch (Exception e)
            {
                mainForm.AddToLog($"Произошла ошибка при записи одного из MAC-адресов id={TrackerVarId}, {bleMACaddressID}: {e.ToString()}");
                return null;
            }
        }

        public override void WriteButtonClick()
        {
            try
            {
                if (bleMACaddressID == 0)
                {
                    mainForm.AddToLog("Не удалось записать параметр id=" + TrackerVarId + ". Порядковый номер ble_addr_id не задан или задан некорректно");
                    return;
                }
                // GetValue serves only as a check here and for its Id; the bytes actually written
                // come from the device read below, so the other slots keep their device values.
                VarIdClass deviceVarIdObject = GetValue();
                if (deviceVarIdObject == null)
                {
                    mainForm.AddToLog("Не удалось записать параметр id=" + TrackerVarId + ". Текущее значение этого элемента на форме было нулевым");
                    return;
                }

                VarIdClass tempVarIdObject = mainForm.CurrentInterraction.RequestParamValue(deviceVarIdObject.Id, true, true);
                if (tempVarIdObject == null)
                {
                    mainForm.AddToLog("Не удалось записать параметр id=" + TrackerVarId + ". Значение, пришедшее из терминала, было нулевым");
                    return;
                }

                List<byte> deviceValArr = tempVarIdObject.GetBytes();

                int oldTrmPacketSize = 0x3A; //58 байт
                int newTrmPacketSize = TvarLength;
                // The device value must be exactly TvarLength bytes long, or nothing is written.
                if (deviceValArr.Count != newTrmPacketSize)
                {
                    mainForm.AddToLog("Не удалось записать параметр id=" + TrackerVarId + ". Длина переменных была некорректна");
                    mainForm.AddToLog($"deviceValArr.Count={deviceValArr.Count}");
                    return;
                }

                deviceValArr[0] = BluetoothPacketLabel; //считаем, что выбор остальных бит слова состояния зависит только от этого
                byte[] tempArray = PutValueToArray(deviceValArr.ToArray());
                if (tempArray != null)
                {
                    deviceValArr = tempArray.ToList();
                }

                // Trims everything after byte 58. Example: a TvarLength of 60 removes 2 bytes
                // starting at index 58, so 58 bytes are written.
                deviceValArr.RemoveRange(oldTrmPacketSize, newTrmPacketSize - oldTrmPacketSize);

                tempVarIdObject.SetByteArrayData(deviceValArr.ToList());

                mainForm.CurrentInterraction.SetParamValue(tempVarIdObject, true);
            }
            catch (Exception e)
            {
                mainForm.AddToLog("При записи в терминал единичной переменной " + TrackerVarId + " произошла ошибка: " + e.ToString());
            }
        }

        /// <summary>
        /// Only dependences with a DependsOnTabItem set are applied.
        /// </summary>
        public override void UpdateDependence()
        {
            if (DominantDependences.Count == 0)
            {
                return;
            }

            foreach (Dependence dep in DominantDependences)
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
            {
                return;
            }
            if (dep.What == "Checked")
            {
                if (dep.DependsOnTabItem != null)
                {
                    bool ImportantValue = false;
                    // Only the exact text "true" counts as true; any other text means false.
                    if (dep.ImportantValue == "true")
                    {
                        ImportantValue = true;
                    }
                    // Assumes the controlling item's data control is a CheckBox; the change
                    // applies only when its state equals the expected value.
                    if (((CheckBox)(dep.DependsOnTabItem.GetVarDataControl())).Checked == ImportantValue)
                    {
                        SetBLEString(dep);
                    }
                }
            }
        }
        private void SetBLEString(Dependence dep)
        {
            if (string.IsNullOrEmpty(dep.WhatChange))
            {
                return;
            }
            if (dep.WhatChange == "Enabled")
            {
                // Only the exact text "false" disables both inputs; any other NewValue enables
                // them.
                if (dep.NewValue == "false")
                {
                    textBox.Enabled = false;
                    comboBox.Enabled = false;
                }
                else
                {
                    textBox.Enabled = true;
                    comboBox.Enabled = true;
                }
            }
        }
        public override bool IsNeededControl(string number) //обновление мака ble при записи
        {
            // number goes through Convert.ToInt32, so non-numeric text throws here rather than
            // returning false.
            if (Convert.ToInt32(number) == TrackerVarOffset)
            {
                return true;
            }
            return false;
        }

        public override void ClearParam()
        {
            textBox.Text = string.Empty;
            // Resets to index 0, not to DefaultValue, before the base class clears its own state.
            comboBox.SelectedIndex = 0;
            base.ClearParam();
        }

    }
}
