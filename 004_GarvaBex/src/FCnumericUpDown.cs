using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using VelteVik;

namespace GarvaBex
{
    /// <summary>
    /// Элемент с поворотным контролом для числовых значений (type="numericupdown")
    /// </summary>
    public class FCnumericUpDown : FCtabItem
    {
        public double DefaultValue;
        public double MinValue;
        public double MaxValue = 65535;
        public double Increment = 1;
        public string algorithmixID = string.Empty;
        public Marker Marker = new Marker(string.Empty);
        // bit_mask > 0: the value is the field (word/long >> tvar_offset) & bit_mask, counted from minval
        public uint BitMask;
        public int BitOffset;

        NumericUpDown numericUpDown = new NumericUpDown();
        bool built;

        public FCnumericUpDown()
        {
            Type = TypeEnums.ItemType.NumericUpDown;
        }

        public override void ParseItem(XmlNode item)
        {
            foreach (XmlAttribute attr in item.Attributes)
            {
                if (string.IsNullOrEmpty(attr.Value))
                    continue;
                switch (attr.Name)
                {
                    case "defval": DefaultValue = mainForm.StringToDouble(attr.Value); break;
                    case "minval": MinValue = mainForm.StringToDouble(attr.Value); break;
                    case "maxval": MaxValue = mainForm.StringToDouble(attr.Value); break;
                    case "inc": Increment = mainForm.StringToDouble(attr.Value); break;
                    case "marker": Marker = new Marker(attr.Value.ToLower()); break;
                    case "algorithmix_id": algorithmixID = attr.Value; break;
                    case "bit_mask": BitMask = Convert.ToUInt32(attr.Value); break;
                    case "tvar_offset": BitOffset = Convert.ToInt32(attr.Value); break;
                    case "state":
                        switch (attr.Value.ToLower())
                        {
                            case "readonly": ReadOnly = true; break;
                            case "fakevar": FakeVar = true; break;
                            case "depends_on_fakevar": DependsOnFakeVar = true; break;
                        }
                        break;
                }
            }
        }

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            try
            {
                TableLayoutPanel retPan = base.GetControl(hideReadWriteButtons);
                if (retPan == null)
                    return null;

                if (TrackerVarLabel == null)
                {
                    mainForm.AddToLog("У переменной " + TrackerVarId + " нет названия, она не была создана.");
                    return null;
                }

                decimal value = built ? numericUpDown.Value : (decimal)DefaultValue;
                built = true;
                numericUpDown = new NumericUpDown
                {
                    Name = "numeric" + TrackerVarId,
                    Width = ItemPanelDataWidth,
                    Dock = DockStyle.Left,
                    ReadOnly = ReadOnly || FakeVar
                };
                UpdateNumeric();
                numericUpDown.Value = Clamp(value);
                numericUpDown.ValueChanged += NumericValueChanged;

                if (ItemPanelInvert == "true")
                {
                    retPan.Controls.Add(numericUpDown);
                    retPan.Controls.Add(TrackerVarLabel);
                }
                else
                {
                    retPan.Controls.Add(TrackerVarLabel);
                    retPan.Controls.Add(numericUpDown);
                }

                if (TrackerVarUnits != null)
                    retPan.Controls.Add(TrackerVarUnits);

                if (!string.IsNullOrEmpty(TrackerVarId) && !hideReadWriteButtons)
                {
                    retPan.Controls.Add(ReadButton);
                    if (!ReadOnly && !FakeVar)
                        retPan.Controls.Add(WriteButton);
                    retPan.Tag = new PanelState(retPan);
                }
                ItemPanel = retPan;
                return retPan;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Произошла ошибка при формировании контролла с id=" + TrackerVarId + ": " + ex.ToString());
                return null;
            }
        }

        decimal Clamp(decimal value)
        {
            return Math.Max(numericUpDown.Minimum, Math.Min(numericUpDown.Maximum, value));
        }

        void NumericValueChanged(object sender, EventArgs e)
        {
            if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile ||
                mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice)
                return;
            if (!FakeVar)
                SetBackColor(ChangedColor);
        }

        /// <summary>
        /// Применяет к контролу пределы, шаг и единицы измерения элемента
        /// </summary>
        public void UpdateNumeric()
        {
            numericUpDown.Minimum = (decimal)MinValue;
            numericUpDown.Maximum = (decimal)MaxValue;
            numericUpDown.Increment = (decimal)Increment;
            numericUpDown.DecimalPlaces = Math.Max(0, -(int)Math.Floor(Math.Log10(Increment > 0 ? Increment : 1)));
            if (TrackerVarUnits != null)
                TrackerVarUnits.Text = GetUnits();
        }

        public override void SetValue(List<byte> val, string trmVarId)
        {
            if (TrackerVarId != trmVarId || ItemPanel == null)
                return;
            try
            {
                double value;
                switch (TvarDataType)
                {
                    case "word": value = BitConverter.ToUInt16(val.ToArray(), 0); break;
                    case "long": value = BitConverter.ToUInt32(val.ToArray(), 0); break;
                    case "float": value = BitConverter.ToSingle(val.ToArray(), 0); break;
                    case "byte_array": value = Marker.SetValDouble(val.ToArray()); break;
                    default:
                        mainForm.AddToLog(string.Format("Ошибка при задании значения переменной id={0}: разбор типа {1} для NumericUpDown не реализован", trmVarId, TvarDataType));
                        SetBackColor(IncorrectReadedColor);
                        return;
                }

                if (BitMask > 0)
                    value = ((uint)value >> BitOffset & BitMask) + MinValue;
                decimal dec = (decimal)value;
                if (dec < numericUpDown.Minimum || dec > numericUpDown.Maximum)
                {
                    mainForm.AddToLog(string.Format("Значение {0} переменной id={1} вне допустимого диапазона", value, trmVarId));
                    SetBackColor(IncorrectReadedColor);
                    return;
                }
                numericUpDown.Value = dec;
                SetBackColor(CorrectReadedColor);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка при присвоении значения переменной id=" + TrackerVarId + ": " + ex.ToString());
                SetBackColor(IncorrectReadedColor);
            }
        }

        public override VarIdClass GetValue()
        {
            try
            {
                VarIdObject = new VarIdClass(TrackerVarId);
                double value = (double)numericUpDown.Value;
                if (BitMask > 0)
                    value = (uint)(value - MinValue) << BitOffset;
                switch (TvarDataType)
                {
                    case "word": VarIdObject.SetUShortData((ushort)value); break;
                    case "long": VarIdObject.SetUIntData((uint)value); break;
                    case "float": VarIdObject.SetFloatData(value); break;
                    case "byte_array": VarIdObject.SetByteArrayData(Marker.GetValDouble(new byte[8], value).ToList()); break;
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Произошла ошибка при формировании переменной id=" + TrackerVarId + " типа " + TvarDataType + " для записи: " + ex.ToString());
            }
            return VarIdObject;
        }

        public override void WriteButtonClick()
        {
            try
            {
                VarIdClass current = GetValue();
                if (TvarDataType == "byte_array")
                {
                    // в одной переменной лежат значения нескольких элементов: меняем только свои байты
                    VarIdClass device = mainForm.CurrentInterraction.RequestParamValue(current.Id, true, true);
                    if (device == null)
                        return;
                    byte[] toWrite = Marker.Write(current.GetBytes().ToArray(), device.GetBytes().ToArray());
                    if (toWrite == null)
                        return;
                    device.SetByteArrayData(toWrite.ToList());
                    current = device;
                }
                if (BitMask > 0)
                {
                    // в одной переменной лежат поля нескольких элементов: меняем только свои биты
                    VarIdClass device = mainForm.CurrentInterraction.RequestParamValue(current.Id, true, true);
                    if (device == null)
                        return;
                    uint mask = BitMask << BitOffset;
                    uint merged = device.GetUIntData() & ~mask | current.GetUIntData() & mask;
                    if (TvarDataType == "word") current.SetUShortData((ushort)merged); else current.SetUIntData(merged);
                }
                mainForm.CurrentInterraction.SetParamValue(current, true);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При записи в терминал единичной переменной " + TrackerVarId + " произошла ошибка: " + ex.ToString());
            }
        }

        public override void ClearParam()
        {
            numericUpDown.Value = Clamp((decimal)DefaultValue);
            base.ClearParam();
        }

        public override void AttachEvent()
        {
            numericUpDown.ValueChanged += DominantElementWasChanged;
        }

        public override void DeAttachEvent()
        {
            numericUpDown.ValueChanged -= DominantElementWasChanged;
        }

        public override Control GetVarDataControl()
        {
            return numericUpDown;
        }

        public int GetNumericUpDownValue()
        {
            return Convert.ToInt32(numericUpDown.Value);
        }

        public void SetNumericValue(decimal value)
        {
            numericUpDown.Value = Clamp(value);
        }

        public void SetNumericEnabled(bool enabled)
        {
            numericUpDown.Enabled = enabled;
        }

        /// <summary> Значение из профиля стиля вождения (ещё не записано в терминал) </summary>
        public void SetDrivingStyleValue(double value)
        {
            SetNumericValue((decimal)value);
            SetBackColor(ChangedColor);
        }

        public void SetDrivingStyleTime(double time)
        {
            SetDrivingStyleValue(time);
        }

        /// <summary> Показать поле с заданным значением (вспомогательный чекбокс снят) </summary>
        public void ShowNumeric(int value)
        {
            numericUpDown.Visible = true;
            SetNumericValue(value);
        }

        /// <summary> Скрыть поле, в переменную уходит особое значение </summary>
        public void HideNumeric(int value)
        {
            numericUpDown.Visible = false;
            numericUpDown.Maximum = Math.Max(numericUpDown.Maximum, value);
            numericUpDown.Value = value;
        }

        /// <summary> Показать поле с нижней границей min </summary>
        public void ShowNumericMin(int min)
        {
            numericUpDown.Visible = true;
            numericUpDown.Minimum = min;
        }

        /// <summary> Скрыть поле, в переменную уходит value </summary>
        public void HideNumericMin(short value)
        {
            numericUpDown.Visible = false;
            numericUpDown.Minimum = Math.Min((decimal)MinValue, value);
            numericUpDown.Value = value;
        }
    }
}
