/*
 * Binds one tracker variable to a WinForms CheckBox. Depending on the XML settings, the box stands
 * either for a single bit at TrackerVarOffset or for equality with an expected value. ParseItem
 * fills the settings, and GetControl builds the panel around a fresh CheckBox and hooks its
 * handlers. SetValue turns bytes read from the device into the checked state. GetValue and the
 * write-button methods go the other way: they merge this box's contribution into the value just
 * read from the device and write it back. The CheckedChanged and EnabledChanged handlers keep the
 * main form's packet-size total, the traffic calculator and dependent controls in step, and
 * UpdateDependence applies rules coming from other items.
 */
using FM.Digy;
using VelteVik;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
  /// <summary>
  /// FCtabItem supplies the members used here without being declared, such as TrackerVarId,
  /// TvarDataType, VarIdObject, ItemPanel, the read and write buttons and the colour constants.
  /// </summary>
  public class FCcheckBox : FCtabItem
  {
    /// <summary>
    /// Bit position inside the device value. SetValue reads this bit, GetValue sets it, and
    /// IsNeededControl matches against it.
    /// </summary>
    public int TrackerVarOffset;

    /// <summary>
    /// When a "question" attribute set ExpectedValue, the box means "value equals ExpectedValue"
    /// instead of "bit at TrackerVarOffset is 1". Because -1 marks the unset state, -1 itself can
    /// never be an expected value.
    /// </summary>
    public bool IsNeedToCompareWithExpectedValue
    {
      get
      {
        return this.ExpectedValue != -1;
      }
    }

    /// <summary>
    /// Mask that ApplyWordBitMask applies to word values. It has an effect only when it is in the
    /// range 1..65535. The value 30720 also selects the extra packet-size branch in both event
    /// handlers.
    /// </summary>
    public uint BitMask;
    /// <summary>
    /// Set only when the defval attribute is exactly "1". GetControl and ClearParam put the box
    /// back to this state.
    /// </summary>
    public bool DefaultValue;
    /// <summary>
    /// When true, a checked box means the bit or value is absent, both when reading from the device
    /// and when building a value to write.
    /// </summary>
    private bool InvertValueFlag;
    /// <summary>
    /// Shared across all instances. FixEraConflicts clears it while it unchecks other boxes, so
    /// that their CheckedChanged handlers do not call back into FixEraConflicts.
    /// </summary>
    private static bool NeedToFixConflicts = true;
    public int ExpectedValue = -1;
    /// <summary>
    /// Number of bytes added to or removed from the main form's packet-size total when this box is
    /// toggled, enabled or disabled. When it is 0, the generic adjustment at the end of
    /// CheckboxCheckedChanged is skipped.
    /// </summary>
    public int ByteCount;
    /// <summary>
    /// Copied to CheckBox.Tag. The value "temp" singles out one box within the check111 group.
    /// </summary>
    public string Tag = "";
    public string State = string.Empty;
    /// <summary>
    /// Placeholder only. GetControl replaces it with a new CheckBox that has the handlers attached.
    /// </summary>
    private CheckBox checkBox = new CheckBox();

    public FCcheckBox()
    {
    }

    /// <summary>
    /// Attributes with empty values are skipped, so those fields keep their defaults, and unknown
    /// attribute names are ignored. The numeric conversions throw on non-numeric text, and the
    /// exception propagates to the caller. For example, bit_mask="255" sets BitMask to 255.
    /// </summary>
    public override void ParseItem(XmlNode item)
    {
      for (int index = 0; index < item.Attributes.Count; ++index)
      {
        if (!string.IsNullOrEmpty(item.Attributes[index].Value))
        {
          switch (item.Attributes[index].Name)
          {
            case "tvar_offset":
              this.TrackerVarOffset = Convert.ToInt32(item.Attributes[index].Value);
              continue;
            case "bit_mask":
              this.BitMask = Convert.ToUInt32(item.Attributes[index].Value);
              continue;
            case "defval":
              // Only the exact text "1" yields true; "true" or "yes" leave DefaultValue false.
              this.DefaultValue = item.Attributes[index].Value == "1";
              continue;
            case "question":
              this.ExpectedValue = Convert.ToInt32(item.Attributes[index].Value);
              continue;
            case "byte_count":
              this.ByteCount = Convert.ToInt32(item.Attributes[index].Value);
              continue;
            case "tag":
              this.Tag = item.Attributes[index].Value;
              continue;
            case "state":
              this.State = item.Attributes[index].Value;
              // Any state other than "fakevar" is stored but leaves FakeVar unchanged.
              if (!(this.State == "fakevar"))
                continue;
              this.FakeVar = true;
              continue;
            case "invert":
              // Convert.ToBoolean accepts "true" or "false" in any letter case and throws on "1"
              // or "0".
              this.InvertValueFlag = Convert.ToBoolean(item.Attributes[index].Value);
              continue;
            default:
              continue;
          }
        }
      }
    }

    /// <summary>
    /// Ignores values meant for other variables, and values that arrive before GetControl has built
    /// the panel. The bytes are decoded according to TvarDataType into num1. The box is then
    /// checked either by comparison with ExpectedValue or by testing one bit, the result is
    /// inverted if InvertValueFlag is set, and the panel is coloured as correctly read. Any
    /// exception is logged and colours the panel as incorrectly read.
    /// </summary>
    public override void SetValue(List<byte> val, string trmVarId)
    {
      if (this.TrackerVarId != trmVarId || this.ItemPanel == null)
        return;
      uint num1 = 0;
      // An empty read marks the item as incorrect and leaves the checked state as it was.
      if (val.Count == 0)
      {
        this.SetBackColor(FCtabItem.IncorrectReadedColor);
      }
      else
      {
        try
        {
          switch (this.TvarDataType)
          {
            case "word":
              uint num2 = ByteConverter.getUshortFromLI(val.ToArray(), 0);
              // For variable 1222 the mask is applied only in expected-value mode, so in bit mode
              // every bit of the word is visible to the test at the end.
              if (this.VarIdObject.Id == (VarId) 1222)
              {
                if (this.IsNeedToCompareWithExpectedValue)
                  num2 = (uint) this.ApplyWordBitMask((ushort) num2);
                num1 = num2;
                break;
              }
              // All other word variables are masked before use. For example, raw 4660 (0x1234)
              // with BitMask 255 gives 52 (0x34).
              num1 = (uint) this.ApplyWordBitMask((ushort) num2);
              break;
            case "long":
              // Long values are used as a full 32-bit number with no mask.
              num1 = ByteConverter.getUintFromLI(val.ToArray(), 0);
              break;
            case "string":
              // The string type is decoded only for variable 635. Any other string variable
              // returns here, leaving the box and its colour unchanged.
              if (this.VarIdObject.Id == (VarId) 635)
              {
                string hexString = ByteConverter.GetHexString(val.ToArray());
                if (!string.IsNullOrEmpty(hexString))
                {
                  // The first byte must read "AA" in hex. If it does not, the mismatch is logged
                  // and a restore of the first byte is attempted. If the restore fails, the box is
                  // cleared and marked incorrect; if it succeeds, val[0] in the caller's list is
                  // patched to 170 (0xAA).
                  if (hexString.Substring(0, 2).ToUpper() != "AA")
                  {
                    mainForm.AddToLog("В checkBox Bluetooth (id=" + this.TrackerVarId + ") не совпал контрольный флаг");
                    if (!FCbluetoothString.RestoreFirstByteOfBLEMAC())
                    {
                      this.checkBox.Checked = false;
                      this.SetBackColor(FCtabItem.IncorrectReadedColor);
                      return;
                    }
                    val[0] = (byte) 170;
                  }
                  try
                  {
                    // The second byte's two hex digits become the value. For example, a hex string
                    // beginning "AA05" gives 5.
                    num1 = Convert.ToUInt32(hexString.Substring(2, 2), 16);
                    break;
                  }
                  catch
                  {
                    // Reached when the hex string is shorter than four characters or its second
                    // pair cannot be parsed. num1 stays 0 whether or not the restore succeeds; a
                    // successful restore also zeroes val[1].
                    if (FCbluetoothString.RestoreSecondByteOfBLEMAC())
                    {
                      val[1] = (byte) 0;
                      num1 = 0U;
                      break;
                    }
                    break;
                  }
                }
                else
                {
                  // An empty hex string clears the box, marks it incorrect and logs the event.
                  this.checkBox.Checked = false;
                  this.SetBackColor(FCtabItem.IncorrectReadedColor);
                  mainForm.AddToLog("В checkBox Bluetooth (id=" + this.TrackerVarId + ") пришел пустой пакет");
                  return;
                }
              }
              else
                return;
            default:
              // Data types other than word, long and string are logged and marked incorrect.
              mainForm.AddToLog(string.Format("Ошибка при задании значения переменной id={0}: разбор типа {1} для CheckBox не реализован", (object) trmVarId, (object) this.TvarDataType));
              this.SetBackColor(FCtabItem.IncorrectReadedColor);
              return;
          }
          // For variable 188 the CheckedChanged handler is detached while the box is set from
          // device data, so the password-length check there does not run on values read from the
          // device. It is attached again after the update.
          if (this.VarIdObject.Id == (VarId) 188)
            this.checkBox.CheckedChanged -= new EventHandler(this.CheckboxCheckedChanged);
          if (this.IsNeedToCompareWithExpectedValue)
          {
            // Compares the whole value with ExpectedValue. For example, with ExpectedValue 3, a
            // value of 3 checks the box and a value of 7 clears it.
            this.checkBox.Checked = (long) num1 == (long) this.ExpectedValue;
          }
          else
          {
            // Tests one bit. For example, with TrackerVarOffset 2 and num1 = 6 (binary 110), (6 >>
            // 2) & 1 = 1, so the box is checked.
            int num2 = (int) (byte) (num1 >> this.TrackerVarOffset & 1U);
            this.checkBox.Checked = (byte) num2 == (byte) 1;
          }
          if (this.InvertValueFlag)
            this.checkBox.Checked = !this.checkBox.Checked;
          if (this.VarIdObject.Id == (VarId) 188)
            this.checkBox.CheckedChanged += new EventHandler(this.CheckboxCheckedChanged);
          this.SetBackColor(FCtabItem.CorrectReadedColor);
        }
        catch (Exception ex)
        {
          mainForm.AddToLog("Ошибка при присвоении значения переменной id=" + this.TrackerVarId + ": " + ex.ToString());
          this.SetBackColor(FCtabItem.IncorrectReadedColor);
        }
      }
    }

    /// <summary>
    /// Masks only word values, and only when BitMask fits in 16 bits and is not zero; any other
    /// value is returned unchanged.
    /// </summary>
    private ushort ApplyWordBitMask(ushort val)
    {
      if (this.TvarDataType == "word" && this.BitMask != 0U && (this.BitMask > 0U && this.BitMask <= (uint) ushort.MaxValue))
        val = (ushort) ((uint) val & this.BitMask);
      return val;
    }

    /// <summary>
    /// Builds a fresh VarIdClass that holds only this box's contribution: the bit at
    /// TrackerVarOffset, or ExpectedValue, with special combining rules for variable 1222. It is
    /// encoded by TvarDataType and also stored in VarIdObject. Variable 524 returns null when it is
    /// logically unchecked. After an exception, the error is logged and whatever VarIdObject
    /// currently holds is returned.
    /// </summary>
    public override VarIdClass GetValue()
    {
      try
      {
        uint data = 0;
        // flag1 is the logical value after undoing any inversion; every branch below works from
        // it.
        bool flag1 = this.InvertValueFlag ? !this.checkBox.Checked : this.checkBox.Checked;
        if (this.IsNeedToCompareWithExpectedValue)
        {
          // For variable 524, only a checked box yields a value (ExpectedValue); an unchecked box
          // yields null, which the write methods report as a failure.
          if (this.VarIdObject.Id == (VarId) 524)
          {
            if (!flag1)
              return (VarIdClass) null;
            data = (uint) this.ExpectedValue;
          }
          else if (this.VarIdObject.Id == (VarId) 1222)
          {
            // Looks up the sibling 1222 box at offset 14 on the DrivingStyle page. If that box is
            // unchecked, 16384 is ORed in. For example, ExpectedValue 5 with this box checked
            // gives 5 | 16384 = 16389 when the sibling is unchecked, and 5 when it is checked.
            uint num = ((FCcheckBox) mainForm.GetTabPage(TabPages.DrivingStyle)?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x =>
            {
              if (x.VarIdObject.Id == (VarId) 1222)
                return ((FCcheckBox) x).TrackerVarOffset == 14;
              return false;
            })) as FCcheckBox).IsChecked() ? 0U : 16384U;
            data = flag1 ? (uint) this.ExpectedValue | num : num;
          }
          else if (flag1)
            data = (uint) this.ExpectedValue;
        }
        else
        {
          if (this.VarIdObject.Id == (VarId) 1222)
          {
            // Looks up the sibling 1222 box whose BitMask is 8191. If it is checked, 7038 is ORed
            // in. For example, offset 14 checked with that sibling checked gives 16384 | 7038 =
            // 23422.
            uint num1 = ((FCcheckBox) mainForm.GetTabPage(TabPages.DrivingStyle)?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x =>
            {
              if (x.VarIdObject.Id == (VarId) 1222)
                return ((FCcheckBox) x).BitMask == 8191U;
              return false;
            })) as FCcheckBox).IsChecked() ? 7038U : 0U;
            int num2 = flag1 ? 1 : 0;
            data = flag1 ? (uint) ((num2 & 1) << this.TrackerVarOffset) | num1 : num1;
          }
          else
            data = (uint) ((flag1 ? 1 : 0) & 1) << this.TrackerVarOffset;
        }
        // A new object for this id replaces VarIdObject on every call. The code below and the
        // callers read the id and data from this object.
        this.VarIdObject = new VarIdClass(this.TrackerVarId);
        switch (this.TvarDataType)
        {
          case "word":
            // The mask is skipped for 1222, so its combined bits survive the conversion; the value
            // is still cut to 16 bits.
            if (this.VarIdObject.Id != (VarId) 1222)
              data = (uint) this.ApplyWordBitMask((ushort) data);
            this.VarIdObject.SetUShortData((ushort) data);
            break;
          case "long":
            this.VarIdObject.SetUIntData(data);
            break;
          case "string":
            // Only the low byte of the computed value is stored for string variables.
            List<byte> data1 = new List<byte>();
            data1.Add((byte) data);
            this.VarIdObject.SetByteArrayData(data1);
            break;
        }
      }
      catch (Exception ex)
      {
        mainForm.AddToLog("Произошла ошибка при формировании переменной id=" + this.TrackerVarId + " типа " + this.TvarDataType + " для записи: " + ex.ToString());
      }
      return this.VarIdObject;
    }

    /// <summary>
    /// Unchecks every checked 524 box on the GSM subtab whose ExpectedValue differs from the one
    /// just checked, and shows a warning if any box was changed. Boxes that share expectedValue
    /// stay checked. The static flag is cleared during the loop because each uncheck raises that
    /// box's CheckedChanged, which would otherwise call this method again.
    /// </summary>
    private static void FixEraConflicts(int expectedValue)
    {
      bool flag = false;
      FCcheckBox.NeedToFixConflicts = false;
      foreach (FCcheckBox fcCheckBox in mainForm.GetSubtabPage(TabPages.Networks, SubtabPages.GSM)?.GetProperTabItems(false).FindAll((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 524)))
      {
        if (fcCheckBox.checkBox.Checked && fcCheckBox.ExpectedValue != expectedValue)
        {
          fcCheckBox.checkBox.Checked = false;
          flag = true;
        }
      }
      if (flag)
        MessageBox.Show("Профиль ЭРА-ГЛОНАСС может быть включен только для одного из четырёх профилей сим-карт. Конфликтующие профили были автоматически отключены.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
      FCcheckBox.NeedToFixConflicts = true;
    }

    /// <summary>
    /// Colours the panel as changed unless it is a fake variable, then runs the side effect for
    /// this variable id. After that, when the box sits on mainForm, it updates the packet-size
    /// total: either through the check111 group rules, the BitMask 30720 rule, the variable 112
    /// rule, the dependent numeric controls, or the plain ByteCount. Branches that return early
    /// skip the later steps.
    /// </summary>
    private void CheckboxCheckedChanged(object sender, EventArgs e)
    {
      if (!this.FakeVar)
        this.SetBackColor(FCtabItem.ChangedColor);
      // Null when the box has not yet been placed on a form.
      Control topLevelControl = this.checkBox.TopLevelControl;
      switch (this.VarIdObject.Id)
      {
        case (VarId) 70006:
          mainForm.CurrentInterraction.MyTrafficCalculator.SetCurrentPeriod(this.checkBox.Checked);
          break;
        case (VarId) 12:
          // Variable 12 updates the calculator only for user changes, not while reading from the
          // device or from a file.
          if (mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.ReadFromDevice && mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.ReadFromFile)
          {
            mainForm.CurrentInterraction.MyTrafficCalculator.SetTwoServersActiveFlag();
            break;
          }
          break;
        case (VarId) 20:
          mainForm.CurrentInterraction.MyTrafficCalculator.SetRoamingCheck(this.checkBox.Checked);
          break;
        case (VarId) 109:
          // For variable 109, only bit 2 affects the calculator.
          if (this.TrackerVarOffset == 2)
          {
            mainForm.CurrentInterraction.MyTrafficCalculator.RecalculateRotatePointSize(this.checkBox.Checked, 17);
            break;
          }
          break;
        case (VarId) 188:
          if (mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.ReadFromDevice || mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.ReadFromFile)
          {
            // Variable 188 first asks the device for the password parameter (id 2) when the form
            // is ready, the device is connected and no authorisation is needed. A checked box with
            // a password shorter than 4 characters is refused and unchecked again. That uncheck
            // re-enters this handler with Checked false and passes straight through.
            FCtextEdit control = mainForm.GetTabPage(TabPages.Common)?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 2)) as FCtextEdit;
            if (mainForm.CurrentInterraction.FormReady && mainForm.CurrentInterraction.DeviceConnected && !mainForm.CurrentInterraction.AuthRequired(AuthState.RnoW))
              mainForm.RequestAndShowParam((VarId) 2, true);
            if (this.checkBox.Checked && control.GetText().Length < 4)
            {
              int num = (int) MessageBox.Show("Для включения данной функции в конфигурации должен быть установлен пароль длиной 4 или более символов");
              this.checkBox.Checked = false;
              break;
            }
            break;
          }
          break;
        case (VarId) 524:
          if (FCcheckBox.NeedToFixConflicts)
          {
            FCcheckBox.FixEraConflicts(this.ExpectedValue);
            break;
          }
          break;
        case (VarId) 628:
          // Variable 628 changes the packet size by 5 either way, but only when notifications are
          // selected. Otherwise it returns, which also skips the bookkeeping further down.
          if (topLevelControl == null || !((mainForm) topLevelControl).UserNotificationSelected)
            return;
          if (this.checkBox.Checked)
          {
            ((mainForm) topLevelControl).ChangePacketSizeValue(5, false);
            break;
          }
          ((mainForm) topLevelControl).ChangePacketSizeValue(-5, false);
          break;
        case (VarId) 629:
          mainForm.CurrentInterraction.MyTrafficCalculator.RecalculateRotatePointSize(this.checkBox.Checked, 7);
          break;
        case (VarId) 635:
          // Bit 1 of variable 635 is checked for conflicts only on firmware 1.69 beta 30 or later:
          // Main above 1.69, or exactly 1.69 with Beta at least 30. For example, 1.69 beta 29
          // skips the check. Any conflicting serial or 1-Wire mode is listed, the trailing ", " is
          // removed, a message is shown and the box is unchecked.
          if (this.TrackerVarOffset == 1 && this.checkBox.Checked && (mainForm.CurrentInterraction.SoftWareVersion.Main > 1.69 || mainForm.CurrentInterraction.SoftWareVersion.Main == 1.69 && mainForm.CurrentInterraction.SoftWareVersion.Beta >= 30U))
          {
            StringBuilder stringBuilder = new StringBuilder();
            RS232Mode rs232Mode = FCcomboBox.GetRs232Mode();
            RS485Mode rs485Mode = FCcomboBox.GetRs485Mode();
            OneWireMode oneWireMode = FCcomboBox.Get1WireMode();
            if (rs232Mode == RS232Mode.Matrix)
              stringBuilder.Append("MATRIX (RS232), ");
            if (rs485Mode == RS485Mode.Matrix)
              stringBuilder.Append("MATRIX (RS485), ");
            if (rs485Mode == RS485Mode.CardReader)
              stringBuilder.Append("АвтоГРАФ-CardReader (RS485), ");
            if (rs485Mode == RS485Mode.BioSmart)
              stringBuilder.Append("Bio Smart (RS485), ");
            if (oneWireMode == OneWireMode.RFIDmatrix)
              stringBuilder.Append("RFID Matrix III (1-Wire), ");
            if (oneWireMode == OneWireMode.iButton)
              stringBuilder.Append("iButton (1-Wire), ");
            if (stringBuilder.Length == 0)
              break;
            stringBuilder.Remove(stringBuilder.Length - 2, 2);
            int num = (int) MessageBox.Show(string.Format("Обнаружены конфликты, из-за которых опция передачи идентификатора iBeacon не будет работать: {0}.", (object) stringBuilder) + Environment.NewLine + "Изменения были отменены.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            this.checkBox.Checked = false;
            break;
          }
          // Bits 2 and 3 of variable 635 exclude each other: checking one unchecks the box
          // registered under the other's key.
          if (this.checkBox.Checked)
          {
            if (this.TrackerVarOffset == 2)
            {
              ((FCcheckBox) mainForm.MainTabControl.FindItemInProperTabItems("635.3", true)).SetChecked(false);
              break;
            }
            if (this.TrackerVarOffset == 3)
            {
              ((FCcheckBox) mainForm.MainTabControl.FindItemInProperTabItems("635.2", true)).SetChecked(false);
              break;
            }
            break;
          }
          break;
      }
      // Everything below calls mainForm methods, so it runs only when the box is hosted there.
      if (!(topLevelControl is mainForm))
        return;
      // The check111 group (boxes named "check111"). A non-temp box adds its ByteCount, plus 2
      // more when the temp box is checked, and the sign flips on uncheck. For example, ByteCount 2
      // with temp checked gives +4 on check and -4 on uncheck.
      if (this.checkBox.Name == "check111" && this.checkBox.Tag.ToString() != "temp")
      {
        Control[] controlArray = topLevelControl.Controls.Find("check111", true);
        bool flag = false;
        foreach (CheckBox checkBox in controlArray)
        {
          if (checkBox.Tag.ToString() == "temp")
          {
            flag = checkBox.Checked;
            break;
          }
        }
        int num = this.ByteCount;
        if (flag)
          num += 2;
        if (!this.checkBox.Checked)
          num *= -1;
        ((mainForm) topLevelControl).ChangePacketSizeValue(num, false);
      }
      else
      {
        if (this.checkBox.Name == "check111" && this.checkBox.Tag.ToString() == "temp")
        {
          // The temp box itself adds or removes bytes for every checked member of the group.
          this.CalculateFuelTempBytes(topLevelControl);
        }
        else
        {
          // Uses the numeric control named "numeric" + TrackerVarId whose Maximum is 32, and
          // counts 1 + ceil(value / 8) bytes. For example, a value of 10 gives 1 + 2 = 3. If no
          // such control exists, it returns. Either way the plain ByteCount step is skipped.
          if (this.BitMask == 30720U)
          {
            NumericUpDown numericUpDown = (NumericUpDown) null;
            foreach (NumericUpDown control in topLevelControl.Controls.Find("numeric" + this.TrackerVarId, true))
            {
              if (control.Maximum == new Decimal(32))
              {
                numericUpDown = control;
                break;
              }
            }
            if (numericUpDown == null)
              return;
            int num = 1 + Convert.ToInt32(Math.Ceiling(numericUpDown.Value / new Decimal(8)));
            if (!this.checkBox.Checked)
              num = -num;
            ((mainForm) topLevelControl).ChangePacketSizeValue(num, false);
            return;
          }
          else if (this.VarIdObject.Id == (VarId) 112 && this.TrackerVarOffset < 8)
          {
            if (this.checkBox.Checked)
            {
              if (!FCcheckBox.AtLeastOneOldCanExceptCurrentIsActive(this.TrackerVarOffset))
                ((mainForm) topLevelControl).ChangePacketSizeValue(3, false);
            }
            else
            {
              if (!FCcheckBox.AtLeastOneOldCanExceptCurrentIsActive(this.TrackerVarOffset))
                ((mainForm) topLevelControl).ChangePacketSizeValue(-3, false);
            }
          }
          else if (this.TvarName.Contains("ENDLESS_ZUM"))
          {
            string profileNum = this.TvarName.Replace("ENDLESS_ZUM_", "");
            FCnumericUpDown control = (FCnumericUpDown) mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.Buzzer)?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.TvarName == "ZUM_P" + profileNum + "_PULSE_CNT"));
            if (!this.checkBox.Checked)
            {
              control.ShowNumeric(20);
              this.WriteButton.Height = 0;
              this.ReadButton.Height = 0;
            }
            else
            {
              control.HideNumeric(ushort.MaxValue - (ushort) 1);
              this.WriteButton.Height = 20;
              this.ReadButton.Height = 20;
            }
          }
          else if (this.VarIdObject.Id == (VarId) 70033)
          {
            FCnumericUpDown control = (FCnumericUpDown) mainForm.GetSubtabPage(TabPages.DrivingStyle, SubtabPages.TeachMode)?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 1231));
            if (!this.checkBox.Checked)
            {
              control.ShowNumeric(30);
              this.WriteButton.Height = 0;
              this.ReadButton.Height = 0;
            }
            else
            {
              control.HideNumeric(ushort.MaxValue - (ushort) 535);
              this.WriteButton.Height = 20;
              this.ReadButton.Height = 20;
            }
          }
          // The pages for the 70055..70060 branches. Each box pairs with one numeric: 14 and 15 on
          // HomeNetwork, 24 and 25 on Roaming, 1215 and 1216 on AltParams. Checked shows the
          // numeric minimum with 10 and collapses the buttons; unchecked reverses both. These run
          // after the branches above, so any box reaching here is tested.
          FCtabPage subtabPage1 = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.HomeNetwork);
          FCtabPage subtabPage2 = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Roaming);
          FCtabPage subtabPage3 = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.AltParams);
          if (this.VarIdObject.Id == (VarId) 70055)
          {
            FCnumericUpDown control = (FCnumericUpDown) subtabPage1?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 14));
            if (this.checkBox.Checked)
            {
              control.ShowNumericMin(10);
              this.WriteButton.Height = 0;
              this.ReadButton.Height = 0;
            }
            else
            {
              control.HideNumericMin((short) 0);
              this.WriteButton.Height = 20;
              this.ReadButton.Height = 20;
            }
          }
          else if (this.VarIdObject.Id == (VarId) 70056)
          {
            FCnumericUpDown control = (FCnumericUpDown) subtabPage1?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 15));
            if (this.checkBox.Checked)
            {
              control.ShowNumericMin(10);
              this.WriteButton.Height = 0;
              this.ReadButton.Height = 0;
            }
            else
            {
              control.HideNumericMin((short) 0);
              this.WriteButton.Height = 20;
              this.ReadButton.Height = 20;
            }
          }
          else if (this.VarIdObject.Id == (VarId) 70057)
          {
            FCnumericUpDown control = (FCnumericUpDown) subtabPage2?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 24));
            if (this.checkBox.Checked)
            {
              control.ShowNumericMin(10);
              this.WriteButton.Height = 0;
              this.ReadButton.Height = 0;
            }
            else
            {
              control.HideNumericMin((short) 0);
              this.WriteButton.Height = 20;
              this.ReadButton.Height = 20;
            }
          }
          else if (this.VarIdObject.Id == (VarId) 70058)
          {
            FCnumericUpDown control = (FCnumericUpDown) subtabPage2?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 25));
            if (this.checkBox.Checked)
            {
              control.ShowNumericMin(10);
              this.WriteButton.Height = 0;
              this.ReadButton.Height = 0;
            }
            else
            {
              control.HideNumericMin((short) 0);
              this.WriteButton.Height = 20;
              this.ReadButton.Height = 20;
            }
          }
          else if (this.VarIdObject.Id == (VarId) 70059)
          {
            FCnumericUpDown control = (FCnumericUpDown) subtabPage3?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 1215));
            if (this.checkBox.Checked)
            {
              control.ShowNumericMin(10);
              this.WriteButton.Height = 0;
              this.ReadButton.Height = 0;
            }
            else
            {
              control.HideNumericMin((short) 0);
              this.WriteButton.Height = 20;
              this.ReadButton.Height = 20;
            }
          }
          else if (this.VarIdObject.Id == (VarId) 70060)
          {
            FCnumericUpDown control = (FCnumericUpDown) subtabPage3?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 1216));
            if (this.checkBox.Checked)
            {
              control.ShowNumericMin(10);
              this.WriteButton.Height = 0;
              this.ReadButton.Height = 0;
            }
            else
            {
              control.HideNumericMin((short) 0);
              this.WriteButton.Height = 20;
              this.ReadButton.Height = 20;
            }
          }
          // Plain packet-size step, reached by every box not handled by an earlier return:
          // ±ByteCount according to the new state.
          if (this.ByteCount == 0)
            return;
          if (!this.checkBox.Checked)
          {
            ((mainForm) topLevelControl).ChangePacketSizeValue(-this.ByteCount, false);
          }
          else
          {
            ((mainForm) topLevelControl).ChangePacketSizeValue(this.ByteCount, false);
          }
        }
      }
    }

    /// <summary>
    /// Offset 8 matches none of bits 0..7, so this checks all of the variable 112 boxes.
    /// </summary>
    public static bool AtLeastOneOldCanIsActive()
    {
      return FCcheckBox.AtLeastOneOldCanExceptCurrentIsActive(8);
    }

    /// <summary>
    /// True if any variable 112 box for bits 0..7, other than the one at offset, is checked. With
    /// no such boxes, the result is false.
    /// </summary>
    private static bool AtLeastOneOldCanExceptCurrentIsActive(int offset)
    {
      List<FCtabItem> fcTabItemList = mainForm.MainTabControl.GetProperTabsList().FindAll((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 112 && ((FCcheckBox) x).TrackerVarOffset < 8 && ((FCcheckBox) x).TrackerVarOffset != offset));
      if (fcTabItemList.Count == 0)
        return false;
      foreach (FCtabItem fcTabItem in fcTabItemList)
      {
        if (((FCcheckBox) fcTabItem).checkBox.Checked)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Counts the checked non-temp check111 boxes and multiplies by this (temp) box's ByteCount.
    /// For example, 3 checked boxes with ByteCount 2 give +6, or -6 when the temp box is unchecked.
    /// This matches the +2 per box that the non-temp branch adds while temp is checked.
    /// </summary>
    private void CalculateFuelTempBytes(Control mainControl)
    {
      Control[] controlArray = mainControl.Controls.Find("check111", true);
      int num1 = 0;
      foreach (CheckBox control in controlArray)
      {
        if (control.Checked && (string) control.Tag != "temp")
          ++num1;
      }
      int num2 = num1 * this.ByteCount;
      if (!this.checkBox.Checked)
        num2 = -num2;
      ((mainForm) mainControl).ChangePacketSizeValue(num2, false);
    }

    /// <summary>
    /// Keeps the packet-size total consistent with the rule that a disabled box contributes
    /// nothing. Enabling a checked box adds its bytes, and disabling it removes them, using the
    /// same per-case sizes as CheckboxCheckedChanged.
    /// </summary>
    private void CheckboxEnabledChanged(object sender, EventArgs e)
    {
      Control topLevelControl = this.checkBox.TopLevelControl;
      if (topLevelControl == null || !(topLevelControl is mainForm))
        return;
      if (this.checkBox.Name == "check111")
      {
        Control[] controlArray = topLevelControl.Controls.Find("check111", true);
        CheckBox checkBox = (CheckBox) null;
        foreach (CheckBox checkBox1 in controlArray)
        {
          if (checkBox1.Tag.ToString() == "temp")
          {
            checkBox = checkBox1;
            break;
          }
        }
        // Without a temp box in the group, nothing is adjusted.
        if (checkBox == null)
          return;
        bool flag1 = checkBox.Checked;
        bool flag2 = checkBox.Enabled;
        // A change on the temp box copies its Enabled state to the whole group. If temp is
        // checked, it adds or removes ByteCount times the number of checked members. Setting
        // Enabled on the other members also raises their own EnabledChanged, which runs the branch
        // below.
        if (this.checkBox.Tag.ToString() == "temp")
        {
          int num = 0;
          foreach (CheckBox checkBox1 in controlArray)
          {
            checkBox1.Enabled = flag2;
            if (checkBox1.Checked && checkBox1.Tag.ToString() != "temp")
              ++num;
          }
          if (flag1 & flag2)
            ((mainForm) topLevelControl).ChangePacketSizeValue(this.ByteCount * num, false);
          if (flag1 && !flag2)
            ((mainForm) topLevelControl).ChangePacketSizeValue(-this.ByteCount * num, false);
        }
        else
        {
          // A non-temp member adds or removes only its own ByteCount, without the extra 2 used in
          // the checked-changed path.
          if (this.checkBox.Checked && this.checkBox.Enabled)
            ((mainForm) topLevelControl).ChangePacketSizeValue(this.ByteCount, false);
          if (!this.checkBox.Checked || this.checkBox.Enabled)
            return;
          ((mainForm) topLevelControl).ChangePacketSizeValue(-this.ByteCount, false);
        }
      }
      else
      {
        // Same 1 + ceil(value / 8) count as the checked-changed path, applied only to a checked
        // box.
        if (this.BitMask == 30720U && this.checkBox.Checked)
        {
          NumericUpDown numericUpDown = (NumericUpDown) null;
          foreach (NumericUpDown control in topLevelControl.Controls.Find("numeric" + this.TrackerVarId, true))
          {
            if (control.Maximum == new Decimal(32))
            {
              numericUpDown = control;
              break;
            }
          }
          if (numericUpDown == null)
            return;
          int num = Convert.ToInt32(Math.Ceiling(numericUpDown.Value / new Decimal(8)));
          if (this.checkBox.Enabled)
          {
            ((mainForm) topLevelControl).ChangePacketSizeValue(num + 1, false);
            return;
          }
          ((mainForm) topLevelControl).ChangePacketSizeValue(-num - 1, false);
          return;
        }
        // Bit 7 of variable 112 adds or removes the shared 3-byte block when any of bits 0..7 is
        // checked, then continues to the plain step below.
        if (this.VarIdObject.Id == (VarId) 112 && this.TrackerVarOffset == 7)
        {
          if (!FCcheckBox.AtLeastOneOldCanIsActive())
            return;
          if (this.checkBox.Enabled)
            ((mainForm) topLevelControl).ChangePacketSizeValue(3, false);
          else
            ((mainForm) topLevelControl).ChangePacketSizeValue(-3, false);
        }
        // No plain adjustment while reading from the device or from a file. Otherwise only a
        // checked box adds or removes ByteCount.
        if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice || mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile)
          return;
        if (!this.checkBox.Enabled && this.checkBox.Checked)
          ((mainForm) topLevelControl).ChangePacketSizeValue(-this.ByteCount, false);
        if (!this.checkBox.Enabled || !this.checkBox.Checked)
          return;
        ((mainForm) topLevelControl).ChangePacketSizeValue(this.ByteCount, false);
      }
    }

    /// <summary>
    /// The success flag from the write is discarded here.
    /// </summary>
    public override void WriteButtonClick()
    {
      this.CheckBoxWriteBtnClick();
    }

    /// <summary>
    /// Read-modify-write for one variable. It builds this box's value, reads the current value from
    /// the device, changes only this box's bit, and writes the result back. It returns true when
    /// the bit already matched or the write succeeded, and false on a null value, a refused write
    /// or an exception. In expected-value mode it also returns false after writing.
    /// </summary>
    public bool CheckBoxWriteBtnClick()
    {
      try
      {
        VarIdClass valueType = this.GetValue();
        if (valueType == null)
        {
          mainForm.AddToLog("Не удалось записать параметр id=" + this.TrackerVarId + ". Текущее значение этого элемента на форме было нулевым");
          return false;
        }
        VarIdClass paramValue = mainForm.CurrentInterraction.RequestParamValue(valueType.Id, true, true);
        if (paramValue == null)
        {
          mainForm.AddToLog("Не удалось записать параметр id=" + this.TrackerVarId + ". Значение, пришедшее из терминала, было нулевым");
          return false;
        }
        uint valueFromDev;
        uint newDevVal;
        // Expected-value mode skips merging and writes GetValue's value as it is. For variable
        // 188, a checked box first needs a password of at least 4 characters, and the password
        // parameter (id 2) is written before the value.
        if (this.IsNeedToCompareWithExpectedValue)
        {
          if (this.VarIdObject.Id == (VarId) 188)
          {
            FCtextEdit control = mainForm.GetTabPage(TabPages.Common)?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 2)) as FCtextEdit;
            if (this.checkBox.Checked && control.GetText().Length < 4)
            {
              int num = (int) MessageBox.Show("Для включения данной функции в конфигурации должен быть установлен пароль длиной 4 или более символов. Изменения были отменены.");
              this.checkBox.Checked = false;
              return false;
            }
            VarIdClass valueType1 = control.GetValue();
            if (this.checkBox.Checked)
              mainForm.CurrentInterraction.SetParamValue(valueType1, true);
          }
          mainForm.CurrentInterraction.SetParamValue(this.GetValue(), true);
          return false;
        }
        // For the 635 string variable, the local value is in byte 0 of GetValue's data, while the
        // device's bit byte is byte 1; the device's byte 0 is the flag byte tested in SetValue.
        if (this.TvarDataType == "string" && this.VarIdObject.Id == (VarId) 635)
        {
          valueFromDev = (uint) valueType.GetBytes()[0];
          newDevVal = (uint) paramValue.GetBytes()[1];
        }
        else
        {
          valueFromDev = valueType.GetUIntData();
          newDevVal = paramValue.GetUIntData();
        }
        // For variable 1222 the whole value built by GetValue replaces the device value when the
        // two differ.
        if (this.VarIdObject.Id == (VarId) 1222)
        {
          if ((int) valueFromDev == (int) newDevVal)
            return true;
          newDevVal = valueFromDev;
        }
        else
        {
          // Compares only the bit at TrackerVarOffset; if it already matches the device, nothing
          // is written.
          int num1 = (int) (byte) ((long) valueFromDev >> this.TrackerVarOffset & 1L);
          int num2 = (int) (byte) ((long) newDevVal >> this.TrackerVarOffset & 1L);
          if (num1 == num2)
            return true;
          if (num1 == 1)
          {
            // The device bit is 0 here, and in bit mode the local value holds only that bit, so
            // adding sets it. For example, device 5 (101) with offset 1 gives 5 + 2 = 7.
            newDevVal += valueFromDev;
            // Keeps bits 2 and 3 of 635 exclusive in the written value. For example, device 8 (bit
            // 3 set) with offset 2 gives 8 + 4 = 12, then bit 3 is cleared to give 4.
            if (this.VarIdObject.Id == (VarId) 635)
            {
              if (this.TrackerVarOffset == 2)
              {
                if ((int) (byte) ((long) newDevVal >> 3 & 1L) == 1)
                  newDevVal -= 8U;
              }
              else if (this.TrackerVarOffset == 3 && (int) (byte) ((long) newDevVal >> 2 & 1L) == 1)
                newDevVal -= 4U;
            }
          }
          else
            newDevVal -= (uint) (1 << this.TrackerVarOffset);
        }
        switch (this.TvarDataType)
        {
          case "word":
            paramValue.SetUShortData((ushort) newDevVal);
            break;
          case "long":
            paramValue.SetUIntData(newDevVal);
            break;
          // Only byte 1 of the device data is replaced. An empty list fails with a log entry, and
          // a one-byte list throws and is caught below.
          case "string":
            List<byte> bytes = paramValue.GetBytes();
            if (bytes.Count == 0)
            {
              mainForm.AddToLog("При записи в терминал единичной переменной " + this.TrackerVarId + " произошла ошибка: в терминале нет данных");
              return false;
            }
            bytes[1] = (byte) newDevVal;
            break;
        }
        if (mainForm.CurrentInterraction.SetParamValue(paramValue, true))
          return true;
        mainForm.AddToLog("При записи в терминал единичной переменной " + this.TrackerVarId + " произошла ошибка: терминал вернул false.");
        return false;
      }
      catch (Exception ex)
      {
        mainForm.AddToLog("При записи в терминал единичной переменной " + this.TrackerVarId + " произошла ошибка: " + ex.ToString());
        return false;
      }
    }

    /// <summary>
    /// Same read-modify-write as CheckBoxWriteBtnClick, except that the device read is awaited. The
    /// writes still go through the synchronous SetParamValue.
    /// </summary>
    public async Task<bool> CheckBoxWriteBtnClickAsync()
    {
      try
      {
        VarIdClass currentTabItemValue = this.GetValue();
        if (currentTabItemValue == null)
        {
          mainForm.AddToLog("Не удалось записать параметр id=" + this.TrackerVarId + ". Текущее значение этого элемента на форме было нулевым");
          return false;
        }
        VarIdClass paramValue = await mainForm.CurrentInterraction.RequestParamValueAsync(currentTabItemValue.Id, true);
        if (paramValue == null)
        {
          mainForm.AddToLog("Не удалось записать параметр id=" + this.TrackerVarId + ". Значение, пришедшее из терминала, было нулевым");
          return false;
        }
        uint valueFromDev;
        uint newDevVal;
        if (this.IsNeedToCompareWithExpectedValue)
        {
          if (this.VarIdObject.Id == (VarId) 188)
          {
            FCtextEdit control = mainForm.GetTabPage(TabPages.Common)?.GetProperTabItems(false).Find((Predicate<FCtabItem>) (x => x.VarIdObject.Id == (VarId) 2)) as FCtextEdit;
            if (this.checkBox.Checked && control.GetText().Length < 4)
            {
              int num = (int) MessageBox.Show("Для включения данной функции в конфигурации должен быть установлен пароль длиной 4 или более символов. Изменения были отменены.");
              this.checkBox.Checked = false;
              return false;
            }
            VarIdClass passwordValue = control.GetValue();
            if (this.checkBox.Checked)
              mainForm.CurrentInterraction.SetParamValue(passwordValue, true);
          }
          mainForm.CurrentInterraction.SetParamValue(this.GetValue(), true);
          return false;
        }
        if (this.TvarDataType == "string" && this.VarIdObject.Id == (VarId) 635)
        {
          valueFromDev = (uint) currentTabItemValue.GetBytes()[0];
          newDevVal = (uint) paramValue.GetBytes()[1];
        }
        else
        {
          valueFromDev = currentTabItemValue.GetUIntData();
          newDevVal = paramValue.GetUIntData();
        }
        if (this.VarIdObject.Id == (VarId) 1222)
        {
          if ((int) valueFromDev == (int) newDevVal)
            return true;
          newDevVal = valueFromDev;
        }
        else
        {
          int num1 = (int) (byte) ((long) valueFromDev >> this.TrackerVarOffset & 1L);
          int num2 = (int) (byte) ((long) newDevVal >> this.TrackerVarOffset & 1L);
          if (num1 == num2)
            return true;
          if (num1 == 1)
          {
            newDevVal += valueFromDev;
            if (this.VarIdObject.Id == (VarId) 635)
            {
              if (this.TrackerVarOffset == 2)
              {
                if ((int) (byte) ((long) newDevVal >> 3 & 1L) == 1)
                  newDevVal -= 8U;
              }
              else if (this.TrackerVarOffset == 3 && (int) (byte) ((long) newDevVal >> 2 & 1L) == 1)
                newDevVal -= 4U;
            }
          }
          else
            newDevVal -= (uint) (1 << this.TrackerVarOffset);
        }
        switch (this.TvarDataType)
        {
          case "word":
            paramValue.SetUShortData((ushort) newDevVal);
            break;
          case "long":
            paramValue.SetUIntData(newDevVal);
            break;
          case "string":
            List<byte> bytes = paramValue.GetBytes();
            if (bytes.Count == 0)
            {
              mainForm.AddToLog("При записи в терминал единичной переменной " + this.TrackerVarId + " произошла ошибка: в терминале нет данных");
              return false;
            }
            bytes[1] = (byte) newDevVal;
            break;
        }
        if (mainForm.CurrentInterraction.SetParamValue(paramValue, true))
          return true;
        mainForm.AddToLog("При записи в терминал единичной переменной " + this.TrackerVarId + " произошла ошибка: терминал вернул false.");
        return false;
      }
      catch (Exception ex)
      {
        mainForm.AddToLog("При записи в терминал единичной переменной " + this.TrackerVarId + " произошла ошибка: " + ex.ToString());
        return false;
      }
    }

    /// <summary>
    /// Returns null for hidden items, and for internal-build items whose matching show flag is off
    /// on the current interaction. Otherwise it builds the base panel, creates a new CheckBox and
    /// lays out the label, box, units and, when allowed, the read and write buttons. Errors are
    /// logged and give null.
    /// </summary>
    public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
    {
      TableLayoutPanel itemPanel = (TableLayoutPanel) null;
      if (!this.IsVisible || this.ForInternalBuild && !mainForm.CurrentInterraction.ShowInternalParamEra || this.ForInternalBuild114m && !mainForm.CurrentInterraction.ShowInternalParam114m || this.ForInternalBuild114plus && !mainForm.CurrentInterraction.ShowInternalParam114plus)
        return itemPanel;
      try
      {
        itemPanel = base.GetControl(hideReadWriteButtons);
        if (itemPanel == null)
          return (TableLayoutPanel) null;
        // The previous box's state is carried over only when it differs from the default, a device
        // is connected, and the form is neither creating a configuration nor reading from a file.
        // In every other case the new box starts at DefaultValue.
        bool checked1 = this.checkBox.Checked;
        this.checkBox = new CheckBox();
        this.checkBox.Name = "check" + this.TrackerVarId;
        this.checkBox.Height = this.PanelHeight;
        this.checkBox.Tag = (object) new string(this.Tag.ToCharArray());
        this.checkBox.Checked = this.DefaultValue;
        if (checked1 != this.DefaultValue && mainForm.CurrentInterraction.DeviceConnected && (mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.CreateConfiguration && mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.ReadFromFile))
          this.checkBox.Checked = checked1;
        // The handlers are attached after the initial Checked assignment, so building the control
        // does not change the packet-size total. Handlers added earlier by AttachEvent stay on the
        // old instance.
        this.checkBox.CheckedChanged += new EventHandler(this.CheckboxCheckedChanged);
        this.checkBox.EnabledChanged += new EventHandler(this.CheckboxEnabledChanged);
        this.checkBox.AutoCheck = true;
        this.checkBox.Dock = DockStyle.Top;
        // With ItemPanelInvert "true", the box comes before its label.
        if (this.ItemPanelInvert == "true" && this.TrackerVarLabel != null)
        {
          itemPanel.Controls.Add((Control) this.checkBox);
          itemPanel.Controls.Add((Control) this.TrackerVarLabel);
        }
        else
        {
          if (this.TrackerVarLabel != null)
            itemPanel.Controls.Add((Control) this.TrackerVarLabel);
          itemPanel.Controls.Add((Control) this.checkBox);
        }
        if (this.TrackerVarUnits != null)
          itemPanel.Controls.Add((Control) this.TrackerVarUnits);
        if (!string.IsNullOrEmpty(this.TrackerVarId) && !hideReadWriteButtons && !this.FakeVar)
        {
          itemPanel.Controls.Add((Control) this.ReadButton);
          itemPanel.Controls.Add((Control) this.WriteButton);
          // Items that serve as helpers keep their buttons but collapse them to height 0.
          if (this.HelperTo != string.Empty)
          {
            this.WriteButton.Height = 0;
            this.ReadButton.Height = 0;
          }
        }
        this.ItemPanel = itemPanel;
        // PanelState is attached only when the buttons are shown.
        if (!hideReadWriteButtons)
          itemPanel.Tag = (object) new PanelState(itemPanel);
      }
      catch (Exception ex)
      {
        mainForm.AddToLog("Произошла ошибка при формировании контролла с id=" + this.TrackerVarId + ": " + ex.ToString());
        return (TableLayoutPanel) null;
      }
      return itemPanel;
    }

    public override void ClearParam()
    {
      // Resetting to the default raises CheckedChanged if the state changes, before the base class
      // clears the rest.
      this.checkBox.Checked = this.DefaultValue;
      base.ClearParam();
    }

    /// <summary>
    /// Applies every dominant dependence whose source item exists.
    /// </summary>
    public override void UpdateDependence()
    {
      if (this.DominantDependences.Count == 0)
        return;
      foreach (Dependence dominantDependence in this.DominantDependences)
      {
        if (dominantDependence.DependsOnTabItem != null)
          this.UpdateDep(dominantDependence);
      }
    }

    /// <summary>
    /// Tests the source item's control according to dep.What and calls SetCheckBox on a match.
    /// Length matches equal text length, or any non-empty text when ImportantValue is -1; for
    /// example, "-1" with text "ab" applies. Checked compares against exactly "true". LenMoreThan
    /// matches a length greater than or equal to the value. Unknown kinds do nothing.
    /// </summary>
    private void UpdateDep(Dependence dep)
    {
      if (string.IsNullOrEmpty(dep.What))
        return;
      if (!(dep.What == "Length"))
      {
        if (!(dep.What == "Checked"))
        {
          if (dep.What == "SelectedIndex")
          {
            if (((ComboBox) dep.DependsOnTabItem.GetVarDataControl()).SelectedIndex != Convert.ToInt32(dep.ImportantValue))
              return;
            this.SetCheckBox(dep);
            return;
          }
          if (dep.What == "SelectedValue")
          {
            if (((ComboBox) dep.DependsOnTabItem.GetVarDataControl()).SelectedValue.ToString() != dep.ImportantValue)
              return;
            // For source 70049, DominantElementWasChanged is detached and both items are flagged
            // as detached while the change is applied, then everything is restored.
            if (dep.DependsOnTabItem.VarIdObject.Id == (VarId) 70049)
            {
              this.DeAttachEvent();
              dep.DependsOnTabItem.Deattached = true;
              this.Deattached = true;
            }
            this.SetCheckBox(dep);
            if (dep.DependsOnTabItem.VarIdObject.Id != (VarId) 70049)
              return;
            this.AttachEvent();
            dep.DependsOnTabItem.Deattached = false;
            this.Deattached = false;
            return;
          }
          if (dep.What == "LenLessThan")
          {
            if (dep.DependsOnTabItem.GetVarDataControl().Text.Length >= Convert.ToInt32(dep.ImportantValue))
              return;
            this.SetCheckBox(dep);
            return;
          }
          if (!(dep.What == "LenMoreThan") || dep.DependsOnTabItem.GetVarDataControl().Text.Length < Convert.ToInt32(dep.ImportantValue))
            return;
          this.SetCheckBox(dep);
          return;
        }
        bool flag = false;
        if (dep.ImportantValue == "true")
          flag = true;
        if (((CheckBox) dep.DependsOnTabItem.GetVarDataControl()).Checked != flag)
          return;
        this.SetCheckBox(dep);
      }
      else
      {
        if (dep.DependsOnTabItem.GetVarDataControl().Text.Length == Convert.ToInt32(dep.ImportantValue))
          this.SetCheckBox(dep);
        if (Convert.ToInt32(dep.ImportantValue) != -1 || dep.DependsOnTabItem.GetVarDataControl().Text.Length <= 0)
          return;
        this.SetCheckBox(dep);
      }
    }

    /// <summary>
    /// Applies dep.WhatChange: Enabled, Checked or ShowTooltip. A NewValue of exactly "false" gives
    /// false; anything else gives true. Changing Enabled or Checked raises the matching handler,
    /// which updates the packet size.
    /// </summary>
    private void SetCheckBox(Dependence dep)
    {
      if (string.IsNullOrEmpty(dep.WhatChange))
        return;
      if (!(dep.WhatChange == "Enabled"))
      {
        if (!(dep.WhatChange == "Checked"))
        {
          if (!(dep.WhatChange == "ShowTooltip"))
            return;
          if (dep.NewValue == "false")
          {
            this.SetShowToolTip(false);
            return;
          }
          this.SetShowToolTip(true);
          return;
        }
        if (dep.NewValue == "false")
        {
          this.checkBox.Checked = false;
          return;
        }
        this.checkBox.Checked = true;
      }
      else
      {
        if (dep.NewValue == "false")
        {
          this.checkBox.Enabled = false;
          return;
        }
        this.checkBox.Enabled = true;
      }
    }

    /// <summary>
    /// Parses number, which throws on non-numeric text, and matches it against the bit offset, or
    /// against ExpectedValue when one is set. For example, offset 3 with no expected value matches
    /// "3" but not "4".
    /// </summary>
    public override bool IsNeededControl(string number)
    {
      int num = Convert.ToInt32(number);
      if (num == this.TrackerVarOffset)
        return true;
      if (this.ExpectedValue != -1)
        return num == this.ExpectedValue;
      return false;
    }

    public override void AttachEvent()
    {
      // Subscribes on the current box only; each call adds one more subscription.
      this.checkBox.CheckedChanged += new EventHandler(this.DominantElementWasChanged);
    }

    public override void DeAttachEvent()
    {
      this.checkBox.CheckedChanged -= new EventHandler(this.DominantElementWasChanged);
    }

    public override Control GetVarDataControl()
    {
      return (Control) this.checkBox;
    }

    public bool IsChecked()
    {
      return this.checkBox.Checked;
    }

    /// <summary>
    /// Unchecking first raises CheckedChanged while the box is still enabled, so its bytes are
    /// removed once; the EnabledChanged that follows then finds the box unchecked and does not
    /// remove them again.
    /// </summary>
    public void SetCheckboxEnabled(bool isEnabled)
    {
      if (!isEnabled)
        this.checkBox.Checked = false;
      this.checkBox.Enabled = isEnabled;
    }

    public void SetChecked(bool isChecked)
    {
      this.checkBox.Checked = isChecked;
    }

    public static bool GetiBeaconState()
    {
      // Returns false when no item is registered under "635.1".
      FCcheckBox fcCheckBox = (FCcheckBox) mainForm.MainTabControl.FindItemInProperTabItems("635.1", true);
      if (fcCheckBox == null)
        return false;
      return fcCheckBox.IsChecked();
    }
  }
}
