/*
 * Binds one device parameter to a WinForms drop-down whose selected entry Id, as a string, is the
 * parameter's numeric value. ParseItem reads the XML description and the entry list. GetControl
 * builds the panel and a fresh ComboBox. SetValue turns bytes read from the terminal into a
 * selection, and GetValue with WriteButtonClick turn the selection back into a variable that is
 * merged into the terminal's current value before sending. UpdateDependence and UpdateDep follow
 * other controls, refiltering entries or picking server, NTP or APN presets, while the change
 * handler reports packet size and rolls back conflicting interface modes. SetValue does nothing
 * until GetControl has set ItemPanel.
 */
using FortProtocols;
using VelteVik;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
    /// <summary>
    /// A tab item whose value is the Id of the selected list entry. Every read and write converts
    /// that Id string to a number, so list Ids must be numeric text for the numeric paths to work.
    /// </summary>
    public class FCcomboBox : FCtabItem
    {
        /// <summary>
        /// Holds every parsed entry plus the currently visible subset. The ComboBox is bound to
        /// GetCurrentItems, so code that changes visibility calls FillCurrentWithVisible and then
        /// assigns DataSource again; without the rebinding the box keeps showing the old subset.
        /// </summary>
        public ItemsList ComboBoxItems = new ItemsList();

        /// <summary>
        /// Applied only to word and long variables, and only when nonzero, so zero means the whole
        /// value is used. In WriteButtonClick it also limits which bits are compared with the
        /// terminal's value and replaced.
        /// </summary>
        public uint BitMask;
        /// <summary>
        /// Bit position of this control's field inside the shared variable. When positive, the
        /// field is one bit wide, or eight bits when FullByte is set. When zero, the value starts
        /// at bit 0. IsNeededControl also matches on this offset when algorithmixID is empty.
        /// </summary>
        public int TrackerVarOffset;
        /// <summary>
        /// Set by a fullbyte attribute with any nonempty text, because ParseItem skips empty
        /// attributes and assigns true without reading the value.
        /// </summary>
        public bool FullByte;

        /// <summary>
        /// When nonempty, IsNeededControl compares the requested number with this string instead of
        /// with the offset.
        /// </summary>
        public string algorithmixID = string.Empty;

        /// <summary>
        /// Selected by ClearParam, on the first build of the control, when filtering drops the
        /// current entry, and as the rollback target when the rejected choice equals the previous
        /// one.
        /// </summary>
        public int DefaultValue;

        /// <summary>
        /// Used only for byte_array variables. 'speed' maps to byte 0 of the array and 'length' to
        /// byte 1. Any other nonempty marker is logged as an error when reading and aborts the
        /// write.
        /// </summary>
        public string Marker = string.Empty;

        /// <summary>
        /// Raw state attribute. The values 'fakevar' and 'smooth_param' also set the inherited
        /// FakeVar and SmoothParam flags.
        /// </summary>
        public string State = string.Empty;

        /// <summary>
        /// Id string last applied by SetValue. For ALGX variables it is stored even when no entry
        /// has that Id.
        /// </summary>
        public string BackupSelectedId = string.Empty;
        /// <summary>
        /// ByteCount of the previous selection. Packet-size updates are sent as differences:
        /// switching from a 4-byte entry to a 6-byte entry reports +2, and switching back reports
        /// -2.
        /// </summary>
        private int PrevByteValue = 0;
        /// <summary>
        /// Id that was selected before the current change. DropDown captures it when the list opens
        /// and SetValue captures it before applying a read. The change handler uses it to roll back
        /// a rejected choice, and SetDrivingStyleValues uses it to restore the profile when the
        /// user declines.
        /// </summary>
        private int PrevValue = 0;
        /// <summary>
        /// Set when the change handler rolls a selection back. SetValue clears it before selecting
        /// and colours the panel as correctly read only if it is still false afterwards, so a
        /// rolled-back read is not shown as correct.
        /// </summary>
        private bool ValueChanged = false;

        /// <summary>
        /// True while UpdateDependence runs. For ordinary variables it stops the change handler
        /// from showing the changed colour. It is cleared only when the entry restored after the
        /// update is the same one that was selected before.
        /// </summary>
        private bool UpdatingDependence = false;

        /// <summary>
        /// Filled by FillDrivingStyleProfiles from the configuration. SetDrivingStyleValues looks
        /// profiles up here, so that call has to come first.
        /// </summary>
        private List<DrivingStyleProfile> DrivingStyleProfiles;

        /// <summary>
        /// These three flags are static, so every combo box shares them. UpdateDependence clears
        /// them, and UpdateDep sets one when a server or APN rule has settled the value. Any of
        /// them set stops the loop over the remaining dependences.
        /// </summary>
        private static bool NoCheckServer1 = false;
        private static bool NoCheckServer2 = false;
        private static bool NoCheckApn = false;

        /// <summary>
        /// Zero keeps the ComboBox's own drop-down width; a positive value from the dropdownwidth
        /// attribute lets the list be wider than the box.
        /// </summary>
        private int DropDownWidth = 0;


        /// <summary>
        /// Status light for the NTP check. It is grey before a check and after any selection
        /// change, green after a reply, and red after a failure. GetControl replaces it for the
        /// time-zone variable.
        /// </summary>
        private PictureBox lamp = new PictureBox();
        /// <summary>
        /// Check button. GetControl creates and adds it only for the time-zone variable, and only
        /// there are its click and enabled handlers hooked.
        /// </summary>
        private Button button = new Button();
        /// <summary>
        /// Replaced by a new instance on every GetControl call. Handlers hooked on the old instance
        /// do not carry over, so GetControl attaches the value-changed and drop-down handlers again
        /// on the new one.
        /// </summary>
        private ComboBox comboBox = new ComboBox();


        public FCcomboBox()
        {
        }

        /// <summary>
        /// Setting DataSource again after the base rename can reset the selection and raise the
        /// change handler, which may paint the panel as changed. So the selected index and back
        /// colour are saved first and put back after the rebinding.
        /// </summary>
        public override void SetName()
        {
            base.SetName();

            int selectedIndex = comboBox.SelectedIndex;
            Color color = ItemPanel.BackColor;

            comboBox.DataSource = ComboBoxItems.GetCurrentItems;

            comboBox.SelectedIndex = selectedIndex;
            ItemPanel.BackColor = color;
        }

        /// <summary>
        /// Reads the item's XML attributes one by one. Empty values are skipped, and unknown names
        /// fall through the switch. Numeric and boolean attributes go through Convert, so malformed
        /// text throws to the caller. Child nodes hold the entry list and are passed to
        /// ComboBoxItems.
        /// </summary>
        public override void ParseItem(XmlNode item)
        {
            for (int i = 0; i < item.Attributes.Count; i++)
            {
                if (!string.IsNullOrEmpty(item.Attributes[i].Value))
                {
                    string name = item.Attributes[i].Name;

                    switch (name)
                    {
                        case "bit_mask":
                            BitMask = Convert.ToUInt32(item.Attributes[i].Value);
                            break;
                        case "tvar_offset":
                            TrackerVarOffset = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                        case "defval":
                            DefaultValue = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                        case "algorithmix_id":
                            algorithmixID = item.Attributes[i].Value;
                            break;
                        case "marker":
                            Marker = item.Attributes[i].Value;
                            break;
                        case "state":
                            State = item.Attributes[i].Value;
                            // Only these two state values raise flags; any other state text is
                            // kept in State alone.
                            switch (State)
                            {
                                case "fakevar":
                                    FakeVar = true;
                                    break;
                                case "smooth_param":
                                    SmoothParam = true;
                                    break;

                            }

                            break;
                        case "readonly":
                            ReadOnly = Convert.ToBoolean(item.Attributes[i].Value);
                            break;
                        case "fullbyte":
                            FullByte = true;
                            break;
                        case "dropdownwidth":
                            DropDownWidth = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                    }
                }
            }

            // An item without child nodes leaves ComboBoxItems as it was.
            if (item.ChildNodes.Count == 0) return;

            ComboBoxItems.ParseItemsList(item);
        }

        /// <summary>
        /// Applies a value read for trmVarId. The value is widened to uint, masked by BitMask, and
        /// then narrowed to this control's field, which is the reverse of what GetValue does when
        /// writing. Reads for other ids return at once, so one read can be offered to every item.
        /// </summary>
        public override void SetValue(List<byte> val, string trmVarId)
        {
            if (TrackerVarId != trmVarId) return;


            // No panel means GetControl has not built the control yet, so the value is dropped
            // instead of being stored for later.
            if (ItemPanel == null) return;       // панель пнуждается в обновлении

            try
            {
                uint value = 0;

                // на всякий случай, для корректного сброса к дефолтному значению
                if (comboBox.SelectedIndex != -1) PrevValue = Convert.ToInt32(((ComboAndCheckListBoxItem)comboBox.SelectedItem).Id);

                // For word, two bytes are read from index 0, and for long four bytes; each is then
                // masked by BitMask. byte_array needs a Marker to know which bytes to use. Any
                // other type is only logged, and value stays 0 for the steps below.
                switch (TvarDataType)
                {
                    case "word":
                        value = FM.Digy.ByteConverter.getUshortFromLI(val.ToArray(), 0);
                        value = ApplyWordBitMask((ushort)value);

                        break;

                    case "long":
                        value = FM.Digy.ByteConverter.getUintFromLI(val.ToArray(), 0);
                        value = ApplyLongBitMask(value);

                        break;

                    case "byte_array": // спидомер, длина импульса

                        // Without a marker the array cannot be interpreted, so only a log entry
                        // and the incorrect-read colour result. value remains 0 for the steps
                        // below.
                        if (string.IsNullOrEmpty(Marker))
                        {
                            mainForm.AddToLog("При присвоении значения переменной id=" + trmVarId + ", длина массива была " + val.Count);

                            SetBackColor(IncorrectReadedColor);
                        }
                        else
                        {
                            value = GetValueFromByteArray(val);
                        }
                        break;

                    default:

                        mainForm.AddToLog(string.Format("Ошибка при задании значения переменной id={0}: " +
                            "разбор типа {1} для ComboBox не реализован", trmVarId, TvarDataType));
                        break;
                }

                // Extracts this control's field. Example: offset 3, FullByte false, value 168
                // (binary 10101000). 168 >> 3 = 21, the byte cast keeps 21, and & 1 gives 1. With
                // FullByte set, the byte after shifting is kept whole, and the & 255 repeats what
                // the cast already did.
                if (TrackerVarOffset > 0)
                {
                    if (FullByte)
                    {
                        value = (byte)(value >> TrackerVarOffset);
                        value &= 255;
                    }
                    else
                    {
                        value = (byte)(value >> TrackerVarOffset);
                        value &= 1; // применить битовую маску на 1 бит
                    }
                }
                else if (FullByte)
                {
                    value &= 255;
                }

                // Cleared just before the selection is made, so the check inside the UI call sees
                // only a rollback made by the change handler during this call.
                ValueChanged = false;

                // ALGX variables keep the raw read value as their backup even when it matches no
                // list entry.
                if (VarIdObject.Name.Contains("ALGX"))
                {
                    BackupSelectedId = value.ToString();
                }

                // Обработчик изменения данных в комбобоксе из другого потока (не UI)
                comboBox.Invoke((MethodInvoker)delegate
                {
                    // SetValue can run on a non-UI thread, so the selection is made through
                    // Invoke. Only a value that is the Id of a visible entry is selected;
                    // otherwise the old selection stays and the panel is marked incorrectly read.
                    // Setting SelectedValue raises the change handler, which may roll the choice
                    // back and set ValueChanged.
                    if (ComboBoxItems.GetCurrentItems.Exists(x => x.Id == value.ToString()))
                    {
                        comboBox.SelectedValue = value.ToString();
                        BackupSelectedId = value.ToString();
                        if (!ValueChanged) SetBackColor(CorrectReadedColor);
                    }
                    else
                    {
                        SetBackColor(IncorrectReadedColor);
                    }

                });
            }
            catch (Exception exc)
            {
                // Any decoding or UI error is logged with the variable id, and the panel is marked
                // incorrectly read, instead of the exception being passed on.
                mainForm.AddToLog("Ошибка при присвоении значения переменной id=" + TrackerVarId + ": " + exc.ToString());
                SetBackColor(IncorrectReadedColor);
            }
        }

        /// <summary>
        /// Masks only word variables whose mask lies between 1 and 65535; a larger mask leaves the
        /// value unchanged. Example: 0x1234 with mask 0x00F0 gives 0x0030.
        /// </summary>
        private ushort ApplyWordBitMask(ushort val)
        {
            if (TvarDataType == "word" && BitMask > 0 && BitMask <= ushort.MaxValue) val &= (ushort)BitMask;

            return val;
        }

        /// <summary>
        /// Long counterpart of the word mask: for long variables any nonzero mask is ANDed with the
        /// value, and zero leaves it unchanged.
        /// </summary>
        private uint ApplyLongBitMask(uint val)
        {
            if (TvarDataType == "long" && BitMask > 0 && BitMask <= uint.MaxValue) val &= BitMask;

            return val;
        }

        /// <summary>
        /// Reads a 16-bit value with BitConverter, which combines two adjacent bytes in the
        /// machine's byte order. 'speed' starts at byte 0 and needs at least two bytes; 'length'
        /// starts at byte 1 and needs three. An unknown marker returns 0 after logging.
        /// </summary>
        private uint GetValueFromByteArray(List<byte> val)
        {
            uint value = 0;
            byte[] bytes = new byte[2];

            bytes = val.ToArray();

            switch (Marker)
            {
                // [0,0]
                case "speed":
                    value = (uint)(BitConverter.ToUInt16(bytes, 0) / 1);
                    break;

                // [1,2]
                case "length":
                    value = (uint)(BitConverter.ToUInt16(bytes, 1) / 1);
                    break;

                default:
                    mainForm.AddToLog("У переменной некорректен marker");
                    SetBackColor(IncorrectReadedColor);
                    break;
            }

            return value;
        }

        /// <summary>
        /// Builds a new VarIdClass from the selection with the field placed at its offset. Example:
        /// selection 1, offset 4, not FullByte: (1 &amp; 1) &lt;&lt; 4 = 16. With FullByte:
        /// selection 3 at offset 8 gives 0x300. If an exception occurs before the new object is
        /// made, the previous VarIdObject is returned after logging.
        /// </summary>
        public override VarIdClass GetValue()
        {
            try
            {
                uint value = Convert.ToUInt32(comboBox.SelectedValue); // 0, если это дефолтный пустой член перечисления

                if (TrackerVarOffset > 0)
                {
                    if (FullByte)
                    {
                        value = ((value & 255) << TrackerVarOffset);
                    }
                    else
                    {
                        value = ((value & 1) << TrackerVarOffset);
                    }
                }
                else if (FullByte)
                {
                    // At offset 0 with FullByte, both the cast and & 255 keep only the low 8 bits,
                    // so a larger Id would be truncated.
                    value = (byte)(value & 255);
                }
                // A fresh object per call, so nothing from an earlier read or write stays in the
                // returned data.
                VarIdObject = new VarIdClass(TrackerVarId);

                byte[] res;
                switch (TvarDataType)
                {
                    case "word":
                        value = ApplyWordBitMask((ushort)value);
                        VarIdObject.SetUShortData((ushort)value);

                        break;

                    case "long":
                        value = ApplyLongBitMask(value);
                        VarIdObject.SetUIntData((uint)value);

                        break;

                    // For byte_array the value's low byte goes to position 0 (speed) or 1 (length)
                    // of a two-byte array, and the other byte stays 0. WriteButtonClick copies
                    // only that one byte into the terminal's array, so the zero byte is never sent
                    // as is. With an empty marker, no data is set on the new object.
                    case "byte_array":

                        if (string.IsNullOrEmpty(Marker)) break;

                        res = new byte[2];

                        switch (Marker)
                        {
                            // [0,0]
                            case "speed":
                                res[0] = (byte)value;
                                break;
                            // [1,2]
                            case "length":
                                res[1] = (byte)value;
                                break;

                            default:
                                break;
                        }

                        if (res != null)
                        {
                            List<byte> newVal = res.ToList();

                            VarIdObject = new VarIdClass(TrackerVarId);
                            VarIdObject.SetByteArrayData(newVal);

                            break;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                mainForm.AddToLog("Произошла ошибка при формировании переменной id=" + TrackerVarId + " типа " + TvarDataType + " для записи: " + e.ToString());
            }

            return VarIdObject;
        }

        /// <summary>
        /// Handles the write button. The server, protocol and auth-type selectors do not send their
        /// own id; they push the variables they stand for. Every other variable is written by
        /// read-modify-write: the terminal's current value is requested, only this control's field
        /// is replaced in it, and nothing is sent when that field already matches.
        /// </summary>
        public override void WriteButtonClick()
        {
            try
            {
                switch (VarIdObject.Id)
                {
                    // Основной сервер
                    case VarId.F_ID_TSP_UDP_DST_CONN_PARAMS:
                        // The server selector only mirrors the URL and port fields, so those two
                        // values are sent in its place.
                        SetServerAndPort(VarId.F_ID_TSP_IP_ADDR_CONN_PARAMS, VarId.F_ID_TSP_UDP_DST_PORT_CONN_PARAMS);
                        return;

                    // Основной протокол
                    case VarId.FORT_PARAM_NAVTP_MAIN:

                        // The protocol is stored as two check-box bits of another variable, so
                        // those check boxes are written through their own handlers.
                        SetProtocol(VarId.FORT_PARAM_NAVTP_MAIN);
                        return;

                    // Второй сервер
                    case VarId.F_ID_TSP_TCP_DST_CONN_PARAMS:
                        SetServerAndPort(VarId.F_ID_TSP_IP_ADDR2_CONN_PARAMS, VarId.F_ID_TSP_TCP_DST_PORT_CONN_PARAMS);
                        return;

                    case VarId.F_ID_AUTH_TYPE: // Тип авторизации
                        // For terminals flagged IsFort114MWithAuth, the password field is read
                        // again from the device first. A nonzero auth type is then refused with a
                        // message box when that password is shorter than 4 characters or the
                        // device reports a fifteen-zero IMEI.
                        if (mainForm.CurrentInterraction.IsFort114MWithAuth)
                        {
                            var passwordItem = (mainForm.GetTabPage(TabPages.Common)
                                ?.GetProperTabItems(false).Find(x=>x.VarIdObject.Id == VarId.F_ID_MDM_SET_CLBR_PASS)) as FCtextEdit;
                            mainForm.RequestAndShowParam(passwordItem.VarIdObject.Id, true);

                            if (Convert.ToUInt32(comboBox.SelectedValue) != 0)
                            {
                                if (passwordItem.GetText().Length < 4)
                                {
                                    MessageBox.Show(
                                        "В конфигурации установлена авторизация по паролю, но длина пароля меньше 4 символов. Запись отменена.",
                                        "Ошибка!",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    return;
                                }
                                if (mainForm.CurrentInterraction.CurrentDevice.GetIMEI() == "000000000000000")
                                {
                                    MessageBox.Show(
                                        "В конфигурации установлена авторизация по паролю, но IMEI устройства некорректный. Обратитесь в поддержку. Запись отменена.",
                                        "Ошибка!",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    return;
                                }
                            }
                        }

                        // The auth type itself is not written; two other variables are set
                        // instead. The pass variable gets 0 for type 0 and a fixed code for any
                        // other type. The second variable gets a fixed code only for type 1 and 0
                        // otherwise. Example: type 2 sends the nonzero pass code and 0.
                        var authPassVar = new VarIdClass(VarId.F_ID_MDM_AUTH_PASS);
                        var authImeiVar = new VarIdClass(VarId.F_ID_MDM_SIZE_LIMITATION);

                        var authTypeValue = Convert.ToUInt32(comboBox.SelectedValue);
                        var authPassValue = (ushort)(authTypeValue == 0 ? 0 : 11235);
                        authPassVar.SetUShortData(authPassValue);

                        var authImeiValue = (ushort)(authTypeValue == 1 ? 37042 : 0);
                        authImeiVar.SetUShortData(authImeiValue);

                        mainForm.CurrentInterraction.SetParamValue(authPassVar, true);
                        mainForm.CurrentInterraction.SetParamValue(authImeiVar, true);
                        return;

                    default:

                        // terminalVarValue and varValue are two separate reads of the same id. The
                        // byte_array paths take their terminal bytes from the first, and the
                        // numeric paths and the final write use the second.
                        VarIdClass requestVarIdObject = GetValue();
                        VarIdClass terminalVarValue = mainForm.CurrentInterraction.RequestParamValue(requestVarIdObject.Id, true, true);

                        if (requestVarIdObject == null)
                        {
                            mainForm.AddToLog("Не удалось записать параметр id=" + TrackerVarId + ". Текущее значение этого элемента на форме было нулевым");
                            return;
                        }

                        VarIdClass varValue = mainForm.CurrentInterraction.RequestParamValue(requestVarIdObject.Id, true, true);

                        if (varValue == null)
                        {
                            mainForm.AddToLog("Не удалось записать параметр id=" + TrackerVarId + ". Значение, пришедшее из терминала, было нулевым");
                            return;
                        }

                        // formValue already has the field shifted into place by GetValue, so below
                        // it can be added straight into the terminal value.
                        uint formValue = requestVarIdObject.GetUIntData();
                        uint formBoxValue = 0;
                        uint terValue = varValue.GetUIntData();
                        uint terBoxValue = 0;

                        byte[] terBytes = null;


                        if (FullByte)
                        {
                            if (TrackerVarOffset > 0)
                            {
                                // Compares only the byte at the offset. Example: offset 8, form
                                // value 0x0300, terminal value 0x1234. The form byte is 3 and the
                                // terminal byte is 0x12, so they differ and a write follows.
                                formBoxValue = (byte)((formValue >> TrackerVarOffset) & 255);

                                terBoxValue = (byte)((terValue >> TrackerVarOffset) & 255);

                                if (formBoxValue == terBoxValue)
                                {
                                    return;
                                }

                                // Clears that byte of the terminal value and adds the form's byte
                                // in its place. Continuing the example: 0x1234 - 0x1200 + 0x0300 =
                                // 0x0334. All other bits keep the device's value.
                                terValue = terValue - (terValue & (255u << TrackerVarOffset)) + formValue;
                            }
                            else
                            {
                                // At offset 0 with FullByte, only the low byte is compared. It is
                                // masked again by type, so an unsupported type aborts with a log
                                // entry before anything is sent.
                                formBoxValue = (byte)(formValue & 255);

                                terBoxValue = (byte)(terValue & 255);

                                switch (TvarDataType)
                                {
                                    case "word":
                                        formBoxValue = ApplyWordBitMask((ushort)formBoxValue);
                                        terBoxValue = ApplyWordBitMask((ushort)terBoxValue);
                                        break;

                                    case "long":
                                        formBoxValue = ApplyLongBitMask(formBoxValue);
                                        terBoxValue = ApplyLongBitMask(terBoxValue);
                                        break;

                                    case "byte_array":

                                        // Only the marker's byte of the terminal array is
                                        // replaced, and the other byte keeps the device's value.
                                        // An equal byte returns early, because there is nothing to
                                        // send.
                                        var tmp = requestVarIdObject.GetBytes().ToArray();
                                        terBytes = terminalVarValue.GetBytes().ToArray();

                                        switch (Marker)
                                        {
                                            // [0,0]
                                            case "speed":
                                                if (tmp[0] == terBytes[0])
                                                    return;

                                                terBytes[0] = tmp[0];
                                                break;
                                            // [1,2]
                                            case "length":
                                                if (tmp[1] == terBytes[1])
                                                    return;

                                                terBytes[1] = tmp[1];
                                                break;

                                            default:
                                                mainForm.AddToLog(
                                                    "При записи переменной не удалось определить её подвид, запись произведена не была");
                                                return;
                                        }
                                        break;

                                    default:
                                        mainForm.AddToLog("Не удалось записать единичный параметр id=" + TrackerVarId +
                                                          ". Текущее значение этого элемента на форме имеет некорректный тип");
                                        return;
                                }

                                // An unchanged field means the terminal already holds this value,
                                // so no write is made.
                                if (formBoxValue == terBoxValue)
                                {
                                    return;
                                }

                                // Swaps the low field inside the terminal value. Example: terminal
                                // 0x1234, field 0x34, form 0x56 gives 0x1234 - 0x34 + 0x56 =
                                // 0x1256.
                                terValue = terValue - terBoxValue + formValue;
                            }
                        }
                        else
                        {
                            if (TrackerVarOffset > 0)
                            {
                                // A single bit at the offset. When the bits differ, setting it
                                // adds formValue, which is exactly that bit. Clearing it subtracts
                                // the same bit, which is valid because the terminal bit is known
                                // to be 1 at that point. Example: offset 2, terminal 1, form bit 1
                                // gives 1 + 4 = 5.
                                formBoxValue = (byte)((formValue >> TrackerVarOffset) & 1);
                                terBoxValue = (byte)((terValue >> TrackerVarOffset) & 1);

                                if (formBoxValue == terBoxValue)
                                {
                                    return;
                                }

                                if (formBoxValue == 1)
                                {
                                    terValue += formValue;
                                }
                                else
                                {
                                    var maskZero = 1 << TrackerVarOffset;
                                    terValue -= (uint)maskZero;
                                }
                            }
                            else
                            {
                                // Offset 0 without FullByte compares the whole masked value. The
                                // terminal's bits outside the mask are kept by subtracting its
                                // masked part and adding the form's. Example: mask 0x0F, terminal
                                // 0x25, form 3 gives 0x25 - 5 + 3 = 0x23.
                                switch (TvarDataType)
                                {
                                    case "word":
                                        formBoxValue = ApplyWordBitMask((ushort)formValue);
                                        terBoxValue = ApplyWordBitMask((ushort)terValue);
                                        break;

                                    case "long":
                                        formBoxValue = ApplyLongBitMask(formValue);
                                        terBoxValue = ApplyLongBitMask(terValue);
                                        break;

                                    case "byte_array":

                                        var tmp = requestVarIdObject.GetBytes().ToArray();
                                        terBytes = terminalVarValue.GetBytes().ToArray();

                                        switch (Marker)
                                        {
                                            // [0,0]
                                            case "speed":
                                                if (tmp[0] == terBytes[0])
                                                    return;

                                                terBytes[0] = tmp[0];
                                                break;
                                            // [1,2]
                                            case "length":
                                                if (tmp[1] == terBytes[1])
                                                    return;

                                                terBytes[1] = tmp[1];
                                                break;

                                            default:
                                                mainForm.AddToLog(
                                                    "При записи переменной не удалось определить её подвид, запись произведена не была");
                                                return;
                                        }
                                        break;

                                    default:
                                        mainForm.AddToLog("Не удалось записать единичный параметр id=" + TrackerVarId +
                                                          ". Текущее значение этого элемента на форме имеет некорректный тип");
                                        return;
                                }


                                if (formBoxValue == terBoxValue)
                                {
                                    return;
                                }

                                terValue = terValue - terBoxValue + formValue;
                            }
                        }

                        // Writes the merged value back into the terminal's own variable object,
                        // which keeps its id, and sends it.
                        switch (TvarDataType)
                        {
                            case "word":
                                varValue.SetUShortData((ushort)terValue);
                                break;

                            case "long":
                                varValue.SetUIntData((uint)terValue);
                                break;

                            case "byte_array":

                                varValue.SetByteArrayData(terBytes.ToList());
                                break;
                        }

                        mainForm.CurrentInterraction.SetParamValue(varValue, true);

                        break;
                }

            }
            catch (Exception e)
            {
                mainForm.AddToLog("При записи в терминал единичной переменной " + TrackerVarId + " произошла ошибка: " + e.ToString());
            }
        }

        /// <summary>
        /// Looks up the visible URL and port items on the servers subtab and sends their current
        /// values. If either item is missing, the null dereference throws and WriteButtonClick's
        /// catch logs it.
        /// </summary>
        private void SetServerAndPort(VarId urlId, VarId portId)
        {
            FCtabPage tabPage = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);

            FCtextEdit urlItem = (FCtextEdit)tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == urlId && x.ShowPanel);
            VarIdClass urlVar = urlItem.GetValue();

            FCnumericUpDown portItem = (FCnumericUpDown)tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == portId && x.ShowPanel);
            VarIdClass portVar = portItem.GetValue();

            mainForm.CurrentInterraction.SetParamValue(urlVar, true);
            mainForm.CurrentInterraction.SetParamValue(portVar, true);
        }

        /// <summary>
        /// Finds the two extension check boxes, which are bits 4 and 2 of one variable, and
        /// triggers each one's own write handler. For any id other than FORT_PARAM_NAVTP_MAIN, both
        /// stay as freshly made, unbound check boxes.
        /// </summary>
        private void SetProtocol(VarId protocolId)
        {
            FCtabPage tabPage = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);

            FCcheckBox cb1 = new FCcheckBox();
            FCcheckBox cb2 = new FCcheckBox();

            switch (protocolId)
            {
                case VarId.FORT_PARAM_NAVTP_MAIN:
                    cb1 = (FCcheckBox)tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ID_TSP_USE_MSG_EXTENSION_CONN_PARAMS && x.Type == TypeEnums.ItemType.CheckBox && ((FCcheckBox)x).TrackerVarOffset == 4);
                    cb2 = (FCcheckBox)tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ID_TSP_USE_MSG_EXTENSION_CONN_PARAMS && x.Type == TypeEnums.ItemType.CheckBox && ((FCcheckBox)x).TrackerVarOffset == 2);

                    break;

                case VarId.FORT_PARAM_NAVTP_OLD_FL:

                    break;
            }

            uint value1 = cb1.GetValue().GetUIntData();
            uint value2 = cb2.GetValue().GetUIntData();

            cb1.CheckBoxWriteBtnClick();
            cb2.CheckBoxWriteBtnClick();
        }

        /// <summary>
        /// Selecting the default value raises the change handler before the base clears the item's
        /// state.
        /// </summary>
        public override void ClearParam()
        {
            comboBox.SelectedValue = DefaultValue.ToString();

            base.ClearParam();
        }

        /// <summary>
        /// При построении контрола читается значение
        /// </summary>
        /// <param name="hideReadWriteButtons"></param>
        /// <returns></returns>
        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            TableLayoutPanel panel = null;

            try
            {
                // Builds nothing, returning null, when the item is hidden or when it belongs to an
                // internal build whose matching show flag is off on the current interaction.
                if (!IsVisible ||
                    (ForInternalBuild && !mainForm.CurrentInterraction.ShowInternalParamEra) ||
                    (ForInternalBuild114m && !mainForm.CurrentInterraction.ShowInternalParam114m) ||
                    (ForInternalBuild114plus && !mainForm.CurrentInterraction.ShowInternalParam114plus)
                )
                {
                    return panel;
                }

                // The base builds the panel and the label, units and read and write buttons that
                // are added below.
                panel = base.GetControl(hideReadWriteButtons);

                if (panel == null) return null;

                // The selection is saved before the ComboBox is replaced, so a rebuild keeps the
                // user's choice. A missing selection, or one equal to the default, falls back to
                // DefaultValue.
                var savedValue = comboBox.SelectedValue;
                var savedIndex = comboBox.SelectedIndex;

                // DropDownList allows no free text, so only Ids from the list can ever be
                // selected.
                comboBox = new ComboBox()
                {
                    IntegralHeight = false,
                    MaxDropDownItems = 14,
                    Name = "combo" + TrackerVarId,
                    Width = ItemPanelDataWidth,
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Dock = DockStyle.Left
                };
                // ширина, на которой всегда должны быть вся инфа по элементам, хоть и шире, чем другие локации под данные
                if (DropDownWidth != 0)
                {
                    comboBox.DropDownWidth = DropDownWidth;
                }
                // Without this handler, the wheel would change the value of a closed box while the
                // user scrolls the page.
                comboBox.MouseWheel += new MouseEventHandler(PreventMouseWheel);
                comboBox.DisplayMember = "RuText";
                comboBox.ValueMember = "Id";
                comboBox.DataSource = ComboBoxItems.GetCurrentItems;
                // Its own BindingContext gives this box a separate currency manager, so its
                // position does not follow other controls bound to the same list.
                comboBox.BindingContext = new System.Windows.Forms.BindingContext();

                if (savedIndex == -1 || savedValue == null || Convert.ToInt32(savedValue) == DefaultValue)
                {
                    comboBox.SelectedValue = DefaultValue.ToString();
                }
                else
                {
                    comboBox.SelectedValue = savedValue.ToString();
                }

                // The handlers are attached only after the initial selection, so building the
                // control does not count as a user change.
                comboBox.SelectedValueChanged += ComboBoxSelectedValueChanged;
                comboBox.DropDown += DropDown;

                // Inverted panels put the box before the label. The label is left out entirely
                // when it is null.
                if (ItemPanelInvert == "true" && TrackerVarLabel != null)
                {
                    panel.Controls.Add(comboBox);
                    panel.Controls.Add(TrackerVarLabel);
                }
                else
                {
                    if (TrackerVarLabel != null && IsVisible) panel.Controls.Add(TrackerVarLabel);
                    panel.Controls.Add(comboBox);
                }

                if (TrackerVarUnits != null) panel.Controls.Add(TrackerVarUnits);


                // Only the time-zone variable gets the check button and the status lamp.
                if (VarIdObject.Id == VarId.F_ID_MDM_TIME_ZONE)
                {
                    button = new Button()
                    {
                        Text = "Проверить",
                        Width = 84,
                        Height = PanelHeight,
                        Visible = true,
                        Dock = DockStyle.Left,
                        BackColor = mainForm.FortMonitorColor,
                        ForeColor = Color.White,
                        FlatStyle = FlatStyle.Flat
                    };
                    button.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(48, 173, 209);
                    button.FlatAppearance.BorderSize = 0;

                    button.Click += Button_Click;
                    button.EnabledChanged += Button_EnabledChanged;


                    panel.Controls.Add(button);
                    // Column 4 is widened to fit the 84-pixel button.
                    panel.ColumnStyles[4].Width = 84;

                    lamp = new PictureBox();
                    lamp.Image = Properties.Resources.circle_grey;
                    lamp.Size = new Size(PanelHeight, PanelHeight);
                    lamp.SizeMode = PictureBoxSizeMode.CenterImage;

                    panel.Controls.Add(lamp);
                }

                // The read button is shown for real, non-fake variables unless buttons are hidden,
                // and always for the server and protocol selectors. Read-only items, and
                // ERA-read-only items on UVEOS terminals outside internal builds, disable the box
                // instead of getting a write button.
                if ((!string.IsNullOrEmpty(TrackerVarId) && !hideReadWriteButtons && !FakeVar) ||
                    VarIdObject.Id == VarId.F_ID_TSP_UDP_DST_CONN_PARAMS || VarIdObject.Id == VarId.F_ID_TSP_TCP_DST_CONN_PARAMS || VarIdObject.Id == VarId.FORT_PARAM_NAVTP_MAIN)
                {
                    panel.Controls.Add(ReadButton);

                    if (ReadOnly)
                    {
                        comboBox.Enabled = false;
                    }
                    else if (ReadOnlyOnEra && mainForm.CurrentInterraction.IsUveosTerminal && !mainForm.InternalBuild)
                    {
                        comboBox.Enabled = false;
                    }
                    else
                    {
                        panel.Controls.Add(WriteButton);
                    }
                }

                ItemPanel = panel;

                // The time-zone item never gets a PanelState tag, even when read and write buttons
                // are shown.
                if (VarIdObject.Id == VarId.F_ID_MDM_TIME_ZONE) hideReadWriteButtons = true;

                if (!hideReadWriteButtons) panel.Tag = new PanelState(panel);
            }
            catch (Exception e)
            {
                mainForm.AddToLog("Произошла ошибка при формировании контролла с id=" + TrackerVarId + ": " + e.ToString());
                panel = null;
            }

            return panel;
        }

        /// <summary>
        /// The colour follows the enabled state, so the button looks inactive while a check is
        /// running.
        /// </summary>
        private void Button_EnabledChanged(object sender, EventArgs e)
        {
            button.BackColor = button.Enabled ? mainForm.FortMonitorColor : System.Drawing.Color.Gainsboro;
        }

        /// <summary>
        /// The button is disabled during the check, and focus moves to the label. The selected Id
        /// picks a known NTP server, and Id 0 means the URL typed in the NTP field. Afterwards, if
        /// a device is connected and time sync is available, terminal time is compared with PC UTC.
        /// </summary>
        private async void Button_Click(object sender, EventArgs e)
        {
            button.Enabled = false;

            TrackerVarLabel.Focus();

            lamp.Image = Properties.Resources.circle_grey;

            int selectedId = Convert.ToInt32(((ComboAndCheckListBoxItem)comboBox.SelectedItem).Id);

            await CheckNTPServer(selectedId);

            button.Enabled = true;

            if (mainForm.CurrentInterraction.DeviceConnected && TimeSync.IsAvailable())
            {
                MTInfo state = mainForm.CurrentInterraction.GetState();

                if (state == null) return;

                // A sync is offered when the difference exceeds 30 seconds either way. Example: a
                // terminal 40 seconds behind gives a difference of 40, so the question is shown.
                var diff = (DateTime.UtcNow - state.MTDate).TotalSeconds;

                if (Math.Abs(diff) > 30.0)
                {
                    var res = MessageBox.Show("Время в терминале не соответствует действительности. Произвести синхронизацию времени на основе времени ПК?", "Внимание!", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                    if (res == DialogResult.OK)
                    {
                        TimeSync.Perform();
                    }
                }
            }
        }

        // событие, перехватывающее скролинг при закрытом комбобоксе
        private void PreventMouseWheel(object sender, MouseEventArgs e)
        {
            // Wheel events are marked handled only while the list is closed, so an open list still
            // scrolls.
            if (!((ComboBox)sender).DroppedDown) ((HandledMouseEventArgs)e).Handled = true;
        }

        /// <summary>
        /// Re-evaluates each dominant dependence in order and then tries to reselect the entry
        /// chosen before, by Id. The loop stops early once a server or APN rule has settled the
        /// value. Server, protocol, time-zone, firmware URL and APN selectors keep whatever the
        /// rules chose, and nothing is restored for them.
        /// </summary>
        public override void UpdateDependence()
        {
            if (DominantDependences.Count == 0 || Deattached) return;

            try
            {
                UpdatingDependence = true;

                var temp = (ComboAndCheckListBoxItem)comboBox.SelectedItem;

                // The shared flags are cleared here so that a stop from an earlier update, or from
                // another box, does not cut this loop short.
                NoCheckServer1 = false;
                NoCheckServer2 = false;
                NoCheckApn = false;

                foreach (Dependence mainDependence in DominantDependences)
                {
                    if (mainDependence.DependsOnTabItem == null) continue;

                    UpdateDep(mainDependence);

                    if (NoCheckServer1 || NoCheckServer2 || NoCheckApn) break;
                }

                if (temp == null || VarIdObject.Id == VarId.FORT_PARAM_FW_URL
                                 || VarIdObject.Id == VarId.F_ID_TSP_UDP_DST_CONN_PARAMS || VarIdObject.Id == VarId.F_ID_TSP_TCP_DST_CONN_PARAMS || VarIdObject.Id == VarId.FORT_PARAM_NAVTP_MAIN
                                 || VarIdObject.Id == VarId.F_ID_MDM_TIME_ZONE
                                 || VarIdObject.Id == VarId.FORT_PARAM_APN1 || VarIdObject.Id == VarId.FORT_PARAM_ERA_APN1
                                 || VarIdObject.Id == VarId.FORT_PARAM_APN2 || VarIdObject.Id == VarId.FORT_PARAM_ERA_APN2
                ) return;

                // When the old entry is still in the visible list it is selected again. Otherwise
                // the panel is painted as changed.
                var index = ComboBoxItems.GetCurrentItems.FindIndex(x => x.Id == temp.Id);

                if (index != -1)
                {
                    comboBox.SelectedIndex = index;

                    if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice ||
                        mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile)
                        SetBackColor(CorrectReadedColor);

                    // If the restored selection did not take, UpdatingDependence stays true, so
                    // later change events still skip the changed colour.
                    if (temp.Id == ((ComboAndCheckListBoxItem)comboBox.SelectedItem)?.Id) UpdatingDependence = false;
                }
                else
                {
                    SetBackColor(ChangedColor);
                }
            }
            catch (Exception e)
            {
                mainForm.AddToLog("При обновлении зависимостей у comboBox с id=" + TrackerVarId + " произошла ошибка: " + e.ToString());
            }
        }

        /// <summary>
        /// Dispatches on the dependence's What. Most kinds compare the dominant control's current
        /// state with ImportantValue and, on a match, apply SetComboBox. The empty kind instead
        /// refilters the entry list.
        /// </summary>
        private void UpdateDep(Dependence mainDependence)
        {
            switch (mainDependence.What)
            {
                // Empty What rebuilds the list: hide all entries, apply this dependence's
                // visibility changes, run the list's post-check, then bind the visible subset
                // again.
                case "":
                    ComboBoxItems.HideAll();
                    ComboBoxItems.ApplyChanges(mainDependence);
                    ComboBoxItems.PreCheckAfterDependences();
                    ComboBoxItems.FillCurrentWithVisible();

                    comboBox.DataSource = ComboBoxItems.GetCurrentItems;

                    object value = comboBox.SelectedValue;

                    if (value == null) return;

                    if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice ||
                        mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile)
                        SetBackColor(CorrectReadedColor);

                    // For ALGX variables, an Id of -1 is shown as an incorrect read.
                    if (
                        VarIdObject.Name.ToLower()
                            .Contains("algx")
                            && (value == null || value.ToString() == "-1")) SetBackColor(IncorrectReadedColor);
                    break;

                case "Checked":

                    // ImportantValue 'true' means the rule applies when the check box is checked;
                    // any other text means it applies when the box is unchecked.
                    bool state = false;

                    if (mainDependence.ImportantValue == "true") state = true;

                    if (((CheckBox)mainDependence.DependsOnTabItem.GetVarDataControl()).Checked != state) return;

                    SetComboBox(mainDependence);
                    break;

                case "SelectedValue":

                    // The dominant combo box's value is compared as a string, so '1' and '01' do
                    // not match.
                    object val = ((ComboBox)mainDependence.DependsOnTabItem.GetVarDataControl()).SelectedValue;

                    if (val == null || val.ToString() != mainDependence.ImportantValue) return;

                    SetComboBox(mainDependence);
                    break;

                case "Value":

                    // The hardware type comes from the connected device, or else from the file's
                    // hardware number. When the text is that type's firmware URL, or a fixed
                    // address while disconnected with an unknown type, the current choice is kept.
                    // Otherwise the box is reset to 0. The dependence is applied only when the
                    // text also equals ImportantValue.
                    string text = ((TextBox)mainDependence.DependsOnTabItem.GetVarDataControl()).Text;

                    if (text != null)
                    {
                        bool onlyNotActive = false;
                        FortType fortType;

                        if (mainForm.CurrentInterraction.DeviceConnected)
                        {
                            fortType = FortType.GetFortTypeByHW(mainForm.CurrentInterraction.HardWareVersion.TrackerHWNumber);
                        }
                        else
                        {
                            fortType = FortType.GetFortTypeByHW(mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);

                            if (text == "updates.example/fw/114" && fortType == null) onlyNotActive = true;
                        }

                        if (fortType != null && text == fortType.FirmwareURL)
                            onlyNotActive = true;

                        if (!onlyNotActive)
                            comboBox.SelectedValue = "0";

                        if (text == mainDependence.ImportantValue && onlyNotActive) SetComboBox(mainDependence);
                    }

                    break;

                case "TextValue": // для контроллов с текстом

                    string txt = ((TextBox)mainDependence.DependsOnTabItem.GetVarDataControl()).Text;

                    if (txt == null || txt != mainDependence.ImportantValue) return;

                    SetComboBox(mainDependence);
                    break;

                case "URL":

                    // While reading from a device or file, the server selectors ignore URL and
                    // port changes, so fields that were just loaded do not reset them.
                    if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice ||
                        mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile)
                        if (VarIdObject.Id == VarId.F_ID_TSP_UDP_DST_CONN_PARAMS || VarIdObject.Id == VarId.F_ID_TSP_TCP_DST_CONN_PARAMS) return;

                    var urlTextbox = mainDependence.DependsOnTabItem;

                    if (urlTextbox != null)
                    {
                        var urlString = ((TextBox)urlTextbox.GetVarDataControl()).Text;
                        // The port is taken from the visible item whose IdNum is one above the URL
                        // item's; the pairing relies on that numbering.
                        var port = ((NumericUpDown)mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers)
                                .Items.Find(x => x.VarIdObject.IdNum == urlTextbox.VarIdObject.IdNum + 1 && x.ShowPanel)
                                .GetVarDataControl()).Value;

                        bool shouldBeFinded = false;

                        foreach (MonitoringServer s in MonitoringServer.Servers)
                        {
                            if (s.IsValid(urlString, port.ToString()))
                            {
                                shouldBeFinded = true;
                                break;
                            }
                        }

                        // A URL and port pair that matches no known server selects 0 and sets a
                        // shared flag, which stops UpdateDependence from applying further rules.
                        if (!shouldBeFinded)
                        {
                            if (VarIdObject.Id == VarId.F_ID_TSP_UDP_DST_CONN_PARAMS)
                            {
                                NoCheckServer1 = true;
                            }
                            else
                            {
                                NoCheckServer2 = true;
                            }

                            // если что-либо изменится в случае пользовательского сервера, то комбобокс в дефолтный сбросится
                            comboBox.SelectedValue = "0";

                            SetBackColor(NotReadedColor);

                            break;
                        }

                        // ImportantValue holds the URL and port joined by an underscore; it is
                        // applied only when both match and the box does not already show NewValue.
                        if (urlString == mainDependence.ImportantValue.Split('_')[0] && port.ToString() == mainDependence.ImportantValue.Split('_')[1] && comboBox.SelectedValue.ToString() != mainDependence.NewValue)
                        {
                            SetComboBox(mainDependence);

                            SetBackColor(NotReadedColor);
                        }
                    }
                    break;

                // Mirror of the URL rule. The URL item is the visible one whose IdNum is one below
                // the port's, and ImportantValue lists the port first, then the URL.
                case "Port":

                    if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice ||
                        mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile)
                        if (VarIdObject.Id == VarId.F_ID_TSP_UDP_DST_CONN_PARAMS || VarIdObject.Id == VarId.F_ID_TSP_TCP_DST_CONN_PARAMS) return;

                    var portControl = mainDependence.DependsOnTabItem;

                    if (portControl != null)
                    {
                        var port = ((NumericUpDown)portControl.GetVarDataControl()).Value;

                        var urlString = ((TextBox)mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers)
                            .Items.Find(x => x.VarIdObject.IdNum == portControl.VarIdObject.IdNum - 1 && x.ShowPanel)
                            .GetVarDataControl()).Text;

                        if (port.ToString() == mainDependence.ImportantValue.Split('_')[0] && urlString == mainDependence.ImportantValue.Split('_')[1] && comboBox.SelectedValue.ToString() != mainDependence.NewValue)
                            SetComboBox(mainDependence);
                    }
                    break;

                // A URL that matches no known NTP server selects 0. A known one selects NewValue
                // only when it equals ImportantValue.
                case "NTPURL":

                    var ntpTextbox = mainDependence.DependsOnTabItem;

                    if (ntpTextbox != null)
                    {
                        var ntpUrl = ((TextBox)ntpTextbox.GetVarDataControl()).Text;

                        bool shouldBeFinded = false;

                        foreach (NTPServer s in NTPServer.Servers)
                        {
                            if (s.IsValid(ntpUrl))
                            {
                                shouldBeFinded = true;
                                break;
                            }
                        }

                        if (!shouldBeFinded)
                        {
                            comboBox.SelectedValue = "0";
                            break;
                        }

                        if (ntpUrl == mainDependence.ImportantValue && comboBox.SelectedValue.ToString() != mainDependence.NewValue)
                            SetComboBox(mainDependence);
                    }
                    break;

                case "Text":

                    // While reading from a device or file, the APN selectors ignore these text
                    // changes, so loaded fields do not override them.
                    if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice ||
                        mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile)
                        if (VarIdObject.Id == VarId.FORT_PARAM_APN1 ||
                            VarIdObject.Id == VarId.FORT_PARAM_ERA_APN1 || VarIdObject.Id == VarId.FORT_PARAM_APN2 ||
                            VarIdObject.Id == VarId.FORT_PARAM_ERA_APN2) return;

                    var controlsTextbox = mainDependence.DependsOnTabItem;

                    if (controlsTextbox != null)
                    {
                        // Works out which APN, login and password triple the edited field belongs
                        // to. When its id is in none of the groups, all three stay MAIN_ID.
                        VarId apn = VarId.MAIN_ID, apnLogin = VarId.MAIN_ID, apnPass = VarId.MAIN_ID;

                        switch (controlsTextbox.VarIdObject.Id)
                        {
                            case VarId.F_ID_TSP_APN500: // первый блок APN - ЖСО, ИВБ
                            case VarId.F_ID_TSP_CLBR_TP_GPRS_USER:
                            case VarId.F_ID_TSP_CLBR_TP_GPRS_PASS:

                                apn = VarId.F_ID_TSP_APN500;
                                apnLogin = VarId.F_ID_TSP_CLBR_TP_GPRS_USER;
                                apnPass = VarId.F_ID_TSP_CLBR_TP_GPRS_PASS;
                                break;

                            case VarId.F_ID_TSP_CLBR_TP_GPRS1_HOSTPASSW: // второй блок APN - ЖСО, ИВБ
                            case VarId.F_ID_TSP_CLBR_TP_GPRS1_HOST_HOSTPASSW:
                            case VarId.F_ID_TSP_CLBR_TP_GPRS_HOST_HOSTPASSW:

                                apn = VarId.F_ID_TSP_CLBR_TP_GPRS1_HOSTPASSW; // 244
                                apnLogin = VarId.F_ID_TSP_CLBR_TP_GPRS1_HOST_HOSTPASSW; // 245
                                apnPass = VarId.F_ID_TSP_CLBR_TP_GPRS_HOST_HOSTPASSW; // 246
                                break;

                            case VarId.F_ID_GSM0_APN_ADDR: // первый блок APN - ЭРА
                            case VarId.F_ID_GSMI_APN_LOGIN:
                            case VarId.F_ID_GSM1_APN_PASS:

                                apn = VarId.F_ID_GSM0_APN_ADDR;
                                apnLogin = VarId.F_ID_GSMI_APN_LOGIN;
                                apnPass = VarId.F_ID_GSM1_APN_PASS;
                                break;

                            case VarId.F_ID_GSM1_NET_CODE: // второй блок APN - ЭРА
                            case VarId.F_ID_GSM1_NET_CLID:
                            case VarId.F_ID_GSM1_NET_NETTP:

                                apn = VarId.F_ID_GSM1_NET_CODE;
                                apnLogin = VarId.F_ID_GSM1_NET_CLID;
                                apnPass = VarId.F_ID_GSM1_NET_NETTP;
                                break;
                        }

                        var tabItems = mainForm.GetSubtabPage(TabPages.Networks, SubtabPages.GSM).GetProperTabItems(true);

                        // Each field is read from the visible item on the GSM subtab. A missing
                        // item yields null text instead of an exception.
                        var apnString = ((TextBox)tabItems.Find(x => x.VarIdObject.Id == apn && x.ShowPanel)?.GetVarDataControl())?.Text;
                        var loginString = ((TextBox)tabItems.Find(x => x.VarIdObject.Id == apnLogin && x.ShowPanel)?.GetVarDataControl())?.Text;
                        var passString = ((TextBox)tabItems.Find(x => x.VarIdObject.Id == apnPass && x.ShowPanel)?.GetVarDataControl())?.Text;

                        bool shouldBeFinded = false;
                        string emergeId = string.Empty;

                        // The first operator whose APN, login and password all match is selected,
                        // and NoCheckApn stops further rules. With no match, 0 is selected. Both
                        // outcomes paint the panel as not read.
                        foreach (MobileOperator s in MobileOperator.Operators)
                        {
                            if (s.IsValid(apnString, loginString, passString))
                            {
                                shouldBeFinded = true;

                                emergeId = s.Id;

                                NoCheckApn = true;

                                break;
                            }
                        }

                        if (!shouldBeFinded)
                        {
                            comboBox.SelectedValue = "0";

                            SetBackColor(NotReadedColor);
                            break;
                        }

                        comboBox.SelectedValue = emergeId;

                        SetBackColor(NotReadedColor);
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies the dependence's action. Enabled sets the enabled state: 'false' disables and
        /// any other text enables. SelectedValue selects NewValue. An empty or unknown action does
        /// nothing.
        /// </summary>
        private void SetComboBox(Dependence dep)
        {
            if (string.IsNullOrEmpty(dep.WhatChange)) return;

            switch (dep.WhatChange)
            {
                case "Enabled":

                    if (dep.NewValue == "false")
                        comboBox.Enabled = false;
                    else
                        comboBox.Enabled = true;

                    string idName = VarIdObject.Id.ToString();

                    // For algorithmix event-action parameters, the numeric item with the same id
                    // is enabled only when algorithmix is on and paramEnabled holds. paramEnabled
                    // needs ImportantValue other than '0' and this box just disabled. A box whose
                    // only entry is Id '0' is then kept disabled.
                    if (idName.Contains("ALGX_EVENT") && idName.Contains("ACTION") && idName.Contains("PARAM"))
                    {
                        FCtabItem numericItem = mainForm.GetTabPage(TabPages.Algorithmix)?.GetProperTabItems(false)
                            .Find(x => x is FCnumericUpDown && x.VarIdObject.Id == VarIdObject.Id);

                        bool algorithmixEnabled = ((FCcheckBox)mainForm.GetTabPage(TabPages.Algorithmix)?.GetProperTabItems(false)
                            .Find(x => x.VarIdObject.Id == VarId.F_ID_ALGX_ENABLE)).IsChecked();

                        bool paramEnabled = dep.ImportantValue != "0" && !comboBox.Enabled;

                        ((FCnumericUpDown)numericItem).SetNumericEnabled(algorithmixEnabled && paramEnabled);

                        if (HasOnlyNotUseParameter()) comboBox.Enabled = false;
                    }
                    break;

                case "SelectedValue":

                    comboBox.SelectedValue = dep.NewValue;
                    break;
            }
        }

        /// <summary>
        /// With an algorithmix id set, the number is compared as a string. Otherwise it is parsed
        /// as an int and compared with TrackerVarOffset, and non-numeric input throws.
        /// </summary>
        public override bool IsNeededControl(string number)
        {
            if (!string.IsNullOrEmpty(algorithmixID)) return number == algorithmixID;

            return Convert.ToInt32(number) == TrackerVarOffset;
        }

        /// <summary>
        /// SelectedIndexChanged tells dependent items to re-evaluate. SetServerComboboxValue and
        /// SetApnComboboxValue detach it while selecting 0, so that fallback is not propagated.
        /// </summary>
        public override void AttachEvent()
        {
            comboBox.SelectedIndexChanged += DominantElementWasChanged;
        }

        public override void DeAttachEvent()
        {
            comboBox.SelectedIndexChanged -= DominantElementWasChanged;
        }

        /// <summary>
        /// These attach and detach the value-changed handler, so code can set a value or a new data
        /// source without running its side effects.
        /// </summary>
        private void AttachValueChangedEvent()
        {
            comboBox.SelectedValueChanged += ComboBoxSelectedValueChanged;
        }

        private void DeAttachValueChangedEvent()
        {
            comboBox.SelectedValueChanged -= ComboBoxSelectedValueChanged;
        }

        public override Control GetVarDataControl()
        {
            return comboBox;
        }

        /// <summary>
        /// Recomputes entry visibility for the current hardware and software. The selected entry is
        /// kept if it is still visible, and otherwise DefaultValue is selected. The entry is
        /// captured before rebinding because assigning DataSource resets the selection.
        /// </summary>
        public override void FilterByInternalSW()
        {
            SetItemsVisibility();

            ComboBoxItems.FillCurrentWithVisible();

            ComboAndCheckListBoxItem selectedItem = null;

            if (ComboBoxItems.GetCurrentItems.Find(x => x.Id == GetSelectedValue().ToString()) != null)
                selectedItem = (ComboAndCheckListBoxItem)comboBox.SelectedItem;

            comboBox.DataSource = ComboBoxItems.GetCurrentItems;

            if (selectedItem != null)
                comboBox.SelectedValue = selectedItem.Id;
            else
                comboBox.SelectedValue = DefaultValue.ToString();

            base.ClearParam();
        }

        /// <summary>
        /// Reading a file filters by hardware only, using the device's number when one is connected
        /// and the file's otherwise. Creating a configuration uses the file's hardware number.
        /// Everything else filters by software and hardware; with no device, the default software
        /// version is used with commas turned into dots, plus a fixed hardware string.
        /// </summary>
        public void SetItemsVisibility()
        {
            switch (mainForm.CurrentInterraction.ConfiguratorActivity)
            {
                case FCinterractionType.ReadFromFile:

                    ComboBoxItems.HideAll();

                    if (mainForm.CurrentInterraction.DeviceConnected)
                        ComboBoxItems.CheckHWversion(mainForm.CurrentInterraction.HardWareVersion.TrackerHWNumber);
                    else
                        ComboBoxItems.CheckHWversion(mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);
                    break;

                case FCinterractionType.CreateConfiguration:

                    ComboBoxItems.HideAll();
                    ComboBoxItems.CheckHWversion(mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);
                    break;

                default:

                    ComboBoxItems.HideAll();

                    if (mainForm.CurrentInterraction.DeviceConnected)
                        ComboBoxItems.CheckHWandSWVersion(mainForm.CurrentInterraction.SoftWareVersion, mainForm.CurrentInterraction.HardWareVersion.TrackerHWNumber);
                    else
                        ComboBoxItems.CheckHWandSWVersion(new SWVersion((mainForm.DefaultSWver.fullString ?? "").Replace(',', '.')), "05.20");
                    break;
            }
        }

        public int GetSelectedValue()
        {
            // A null selection converts to 0.
            return Convert.ToInt32(comboBox.SelectedValue);
        }

        /// <summary>
        /// Selects the entry found for the id. An unknown id or any error selects the first visible
        /// entry.
        /// </summary>
        public void SetSelectedValue(int geoId)
        {
            try
            {
                ComboAndCheckListBoxItem item = ComboBoxItems.Get(geoId);

                if (item != null)
                    comboBox.SelectedItem = item;
                else
                    SetDefaultValue();
            }
            catch
            {
                SetDefaultValue();
            }
        }

        /// <summary>
        /// Same as SetSelectedValue, but the entry is looked up by its string Id.
        /// </summary>
        public void SetSelectedVal(string id)
        {
            try
            {
                ComboAndCheckListBoxItem item = ComboBoxItems.GetSelectedItem(id);

                if (item != null)
                    comboBox.SelectedItem = item;
                else
                    SetDefaultValue();
            }
            catch
            {
                SetDefaultValue();
            }
        }

        /// <summary>
        /// Selects the first visible entry, which is not necessarily DefaultValue.
        /// </summary>
        public void SetDefaultValue()
        {
            comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Sends a 48-byte SNTP client request to UDP port 123 of the first resolved address, reads
        /// the transmit timestamp from bytes 40 to 47 and adds it to the NTP epoch of 1900. A
        /// socket error is retried once. Other errors, and a second failure, return false with the
        /// 1900 date. The lamp shows the outcome.
        /// </summary>
        private async Task<Tuple<bool, DateTime>> CheckNTPServer(int selectedId, int tryNum = 1)
        {
            try
            {
                DateTime networkDateTime = new DateTime(1900, 1, 1);
                string ntpServer = string.Empty;

                if (selectedId != 0)
                {
                    // A nonzero Id must exist in NTPServer.Servers. Otherwise Find returns null,
                    // the dereference throws, and the general catch reports failure.
                    ntpServer = NTPServer.Servers.Find(x => x.Id == selectedId.ToString()).Url;
                }
                else
                {
                    // ссылка в текстбоксе
                    var urlTextbox = mainForm.GetSubtabPage(TabPages.Networks, SubtabPages.GSM)
                        ?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ID_NTP_SERVERS) as FCtextEdit;
                    ntpServer = urlTextbox.GetText();

                    // An empty NTP field returns false at once, without touching the lamp.
                    if (ntpServer == string.Empty) return new Tuple<bool, DateTime>(false, networkDateTime);
                }

                byte[] ntpData = new byte[48];

                // 0x1B in the first byte is the standard SNTP header for version 3, client mode;
                // the remaining bytes stay zero.
                ntpData[0] = 0x1B;

                IPAddress[] addresses = Dns.GetHostEntry(ntpServer).AddressList;

                IPEndPoint ipEndPoint = new IPEndPoint(addresses[0], 123);

                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // The timeout applies to the blocking Receive, which runs on a worker thread. A
                // timeout surfaces as a SocketException and so takes the retry path.
                socket.ReceiveTimeout = 3000;

                await socket.ConnectAsync(ipEndPoint);

                socket.Send(ntpData);

                if (await Task.Run(() => {return socket.Receive(ntpData);}) == 0)
                {
                    lamp.Image = Properties.Resources.circle_red;
                }

                socket.Close();



                // Both halves are big-endian 32-bit numbers. The fraction is scaled to
                // milliseconds: 0x80000000 gives 0x80000000 × 1000 / 2^32 = 500 ms, added to the
                // whole seconds × 1000.
                ulong intPart = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | (ulong)ntpData[43];
                ulong fractPart = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | (ulong)ntpData[47];

                ulong milliseconds = (intPart * 1000) + (fractPart * 1000) / 0x100000000L;

                networkDateTime = networkDateTime.AddMilliseconds((long)milliseconds);

                lamp.Image = Properties.Resources.circle_green;

                return new Tuple<bool, DateTime>(true, networkDateTime);
            }
            catch (SocketException e)
            {
                lamp.Image = Properties.Resources.circle_red;
                mainForm.AddToLog($"При попытке проверки NTP-сервера произошла ошибка: {e.SocketErrorCode}-{e.Message}");

                if (tryNum == 1)
                {
                    var task = await CheckNTPServer(selectedId, 2);
                    return task;
                }
                else
                {
                    return new Tuple<bool, DateTime>(false, new DateTime(1900, 1, 1));
                }
            }
            catch (Exception e)
            {
                lamp.Image = Properties.Resources.circle_red;
                mainForm.AddToLog("При попытке проверки NTP-сервера произошла ошибка: " + e.Message);

                return new Tuple<bool, DateTime>(false, new DateTime(1900, 1, 1));
            }
        }

        /// <summary>
        /// No is the default button, so pressing Enter keeps the current profile.
        /// </summary>
        private bool UserWantsToChangeProfile()
        {
            var userAnswer = MessageBox.Show("Вы уверены, что хотите применить выбранный профиль стиля вождения?",
                "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);

            return userAnswer == DialogResult.Yes;
        }

        /// <summary>
        /// For ALGX names split into X_EVENTn_ACTIONm_ID parts, one bit per event and action is
        /// kept in the form's ActiveUserNotification mask. The offset is 3 × event + action - 4:
        /// event 1, action 1 gives bit 0, and event 2, action 3 gives bit 5. nameParts needs at
        /// least four parts.
        /// </summary>
        private void CalculateUserNotifications(string[] nameParts)
        {
            if (!nameParts[1].Contains("EVENT") || !nameParts[2].Contains("ACTION") || !nameParts[3].Contains("ID")) return;

            var parent = comboBox.TopLevelControl;

            int eventID = int.Parse(nameParts[1].Replace("EVENT", ""));
            int actionID = int.Parse(nameParts[2].Replace("ACTION", ""));

            int offset = 3 * eventID + actionID - 4; // сдвигаем флаг

            // Selecting Id '81' sets this bit, and the first such selection adds 5 to the packet
            // size when the box is enabled. Any other Id clears the bit, and 5 is taken off when
            // the mask becomes empty.
            if (comboBox.SelectedValue.ToString() == "81")
            {
                ((mainForm)parent).ActiveUserNotification |= 1u << offset;

                if (!((mainForm)parent).UserNotificationSelected)
                {
                    if (comboBox.Enabled) ((mainForm)parent).ChangePacketSizeValue(5, false);

                    ((mainForm)parent).UserNotificationSelected = true;
                }
            }
            else
            {
                if (!((mainForm)parent).UserNotificationSelected) return;

                ((mainForm)parent).ActiveUserNotification &= ~(1u << offset);

                if (((mainForm)parent).ActiveUserNotification == 0)
                {
                    ((mainForm)parent).UserNotificationSelected = false;

                    ((mainForm)parent).ChangePacketSizeValue(-5, false);
                }
            }
        }

        /// <summary>
        /// Casts the selected value of the stands-detection box to ParkingMode. Only a missing tab
        /// returns None; a missing item throws.
        /// </summary>
        public static ParkingMode GetParkingMode()
        {
            FCtabPage tabPage = mainForm.GetTabPage(TabPages.TransportMonitoring);

            if (tabPage == null) return ParkingMode.None;

            FCcomboBox cb = (FCcomboBox)tabPage.GetProperTabItems(true).Find(x => x.VarIdObject.Id == VarId.F_ID_NAVL_PR_DET_STANDS);

            return (ParkingMode)cb.GetSelectedValue();
        }

        /// <summary>
        /// These mode readers return None when the page or item is missing. Otherwise the selected
        /// Id is cast straight to the enum, so list Ids have to match the enum values.
        /// </summary>
        public static RS485Mode GetRs485Mode()
        {
            FCtabPage tabPage = mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.RS);

            if (tabPage == null) return RS485Mode.None;

            FCtabItem item = tabPage.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.FORT_PARAM_PIN_0);

            if (item == null) return RS485Mode.None;

            return (RS485Mode)((FCcomboBox)item).GetSelectedValue();
        }

        public static RS232Mode GetRs232Mode()
        {
            FCtabPage tabPage = mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.RS);

            if (tabPage == null) return RS232Mode.None;

            FCtabItem item = tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.FORT_PARAM_PIN_4);

            if (item == null) return RS232Mode.None;

            return (RS232Mode)((FCcomboBox)item).GetSelectedValue();
        }

        public static OneWireMode Get1WireMode()
        {
            FCtabPage tabPage = mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.OneWire);

            if (tabPage == null) return OneWireMode.None;

            FCtabItem item = tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.FORT_PARAM_PORT_0);

            if (item == null) return OneWireMode.None;

            return (OneWireMode)((FCcomboBox)item).GetSelectedValue();
        }

        public static CanMode GetCanMode()
        {
            FCtabPage tabPage = mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.CAN);

            if (tabPage == null) return CanMode.None;

            FCtabItem item = tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ID_OBD_INTERRACT_TYPE);

            if (item == null) return CanMode.None;

            return (CanMode)((FCcomboBox)item).GetSelectedValue();
        }

        /// <summary>
        /// Records the selection as the list opens. It is the rollback target when the change
        /// handler rejects the new choice.
        /// </summary>
        private void DropDown(object sender, EventArgs e)
        {
            if (comboBox.SelectedItem == null) return;

            PrevValue = Convert.ToInt32(((ComboAndCheckListBoxItem)comboBox.SelectedItem).Id);
        }

        /// <summary>
        /// Runs on every selection change, including ones made by code, such as rollbacks,
        /// rebinding and values set by dependences.
        /// </summary>
        private void ComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            // The panel shows the changed colour unless the variable is fake or dependences are
            // being updated. The server and protocol selectors always show it.
            if ((!FakeVar && !UpdatingDependence) ||
                VarIdObject.Id == VarId.F_ID_TSP_UDP_DST_CONN_PARAMS || VarIdObject.Id == VarId.F_ID_TSP_TCP_DST_CONN_PARAMS || VarIdObject.Id == VarId.FORT_PARAM_NAVTP_MAIN)
                SetBackColor(ChangedColor);

            var parent = comboBox.TopLevelControl;

            if (comboBox.SelectedItem == null) return;

            string[] nameParts = TvarName.Split('_');

            // ALGX variables only update the notification mask and skip packet size and conflict
            // checks.
            if (TvarName.Contains("ALGX"))
            {
                CalculateUserNotifications(nameParts);
                return;
            }

            var form = parent as mainForm;

            // The packet size gets the difference in ByteCount from the previous selection, and
            // only while the box is enabled, but PrevByteValue is always updated. Example: from 0
            // bytes to 8 adds 8, then to 2 adds -6.
            if (form != null && comboBox.Enabled)
            {
                int byteCount = ((ComboAndCheckListBoxItem)comboBox.SelectedItem).ByteCount;
                form.ChangePacketSizeValue(byteCount - PrevByteValue, false);
            }

            PrevByteValue = ((ComboAndCheckListBoxItem)comboBox.SelectedItem).ByteCount;

            // While loading from a file or device, the warnings and conflict checks below are
            // skipped, so loaded values are accepted as they are.
            if (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile ||
                        mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice)
            {
                return;
            }

            int comboBoxValue = Convert.ToInt32(((ComboAndCheckListBoxItem)comboBox.SelectedItem).Id);
            bool ibeaconIsSelected = FCcheckBox.GetiBeaconState();

            switch (VarIdObject.Id)
            {
                case VarId.F_ID_FL_LEARNING_MODE: // Обучение пробегу

                    mainForm.CurrentInterraction.MyTrafficCalculator.ProfileIndexChanged(comboBox.SelectedIndex);

                    break;

                case VarId.F_ID_FL_LEARNING_PERIOD: // Период обучения пробегу

                    mainForm.CurrentInterraction.MyTrafficCalculator.PeriodIndexChanged(comboBox.SelectedIndex);

                    break;

                case VarId.F_ID_NAVL_WAKEUP_MODE:

                    if (GetParkingMode() != ParkingMode.Accelerometer && GetSelectedValue() == 1)
                    {
                        MessageBox.Show(
                            "Для корректной работы необходимо включить режим определения стоянок по акселерометру и настроить чувствительность акселерометра",
                            "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }

                    break;

                // Value 5 conflicts with the listed RS485, 1-Wire and iBeacon modes. Value 1
                // conflicts with CANlog on RS485 or, on non-ERA terminals, with any CAN mode. Any
                // other value clears the form's conflict flags.
                case VarId.FORT_PARAM_PIN_4: // RS232
                    {
                        if (comboBoxValue == 5) // Matrix
                        {
                            RS485Mode rs485Mode = GetRs485Mode();
                            OneWireMode oneWireMode = Get1WireMode();

                            StringBuilder conflict = new StringBuilder();

                            if (rs485Mode == RS485Mode.BioSmart) conflict.Append("Bio Smart (RS485), ");
                            if (rs485Mode == RS485Mode.Matrix) conflict.Append("MATRIX (RS485), ");
                            if (rs485Mode == RS485Mode.CardReader) conflict.Append("АвтоГРАФ-CardReader (RS485), ");
                            if (oneWireMode == OneWireMode.RFIDmatrix) conflict.Append("RFID Matrix III (1-Wire), ");
                            if (ibeaconIsSelected) conflict.Append("Передавать идентификатор iBeacon (Bluetooth), ");

                            if (conflict.Length != 0)
                            {
                                conflict.Remove(conflict.Length - 2, 2); // удалить последние ', '

                                MessageBox.Show($"Обнаружены конфликты, из-за которых опция Matrix в RS232 не будет работать: {conflict}." + Environment.NewLine + @"Изменения были отменены.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                // The rollback goes to PrevValue, or to DefaultValue when
                                // PrevValue is the rejected choice itself. Setting it runs this
                                // handler again with the restored value, and ValueChanged tells
                                // SetValue not to show a correct read.
                                if (PrevValue != 5)
                                    comboBox.SelectedValue = PrevValue.ToString();
                                else
                                    comboBox.SelectedValue = DefaultValue.ToString();

                                ValueChanged = true;
                            }

                            break;
                        }

                        if (comboBoxValue == 1) // CANlog
                        {
                            RS485Mode rs485Mode = GetRs485Mode();
                            CanMode canMode = GetCanMode();

                            if (rs485Mode == RS485Mode.CANlog || (!mainForm.CurrentInterraction.IsEraGlonassTerminal && canMode != 0 && canMode != CanMode.None))
                            {
                                ((mainForm)parent).CanConflict = true;

                                MessageBox.Show("В данный момент в RS485 уже выбрана опция CANXlog или используется CAN. Для включения CANXlog RS232 устраните конфликты." + Environment.NewLine + @"Изменения были отменены.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                if (PrevValue != 1)
                                    comboBox.SelectedValue = PrevValue.ToString();
                                else
                                    comboBox.SelectedValue = DefaultValue.ToString();

                                ValueChanged = true;
                            }

                            break;
                        }

                        ((mainForm)parent).CanConflict = ((mainForm)parent).Conflict = false;
                    }
                    break;

                case VarId.FORT_PARAM_PIN_0: // RS485
                    {
                        // Values 1, 6 and 7 conflict with Matrix on RS232, RFID on 1-Wire and
                        // iBeacon. Value 4 conflicts with CANlog on RS232 or any CAN mode on
                        // non-ERA terminals. Other values clear both conflict flags.
                        switch (comboBoxValue)
                        {
                            case 1:
                            case 6:
                            case 7:

                                RS232Mode rs232Mode = GetRs232Mode();
                                OneWireMode rfidMode = Get1WireMode();

                                StringBuilder conflict = new StringBuilder();

                                if (rs232Mode == RS232Mode.Matrix) conflict.Append("MATRIX (RS232), ");
                                if (rfidMode == OneWireMode.RFIDmatrix) conflict.Append("RFID Matrix III (1-Wire), ");
                                if (ibeaconIsSelected) conflict.Append("Передавать идентификатор iBeacon (Bluetooth), ");

                                if (conflict.Length != 0)
                                {
                                    conflict.Remove(conflict.Length - 2, 2); // удалить последние ', '

                                    MessageBox.Show($"Обнаружены конфликты, из-за которых выбранная опция в RS485 не будет работать: {conflict}." + Environment.NewLine + @"Изменения были отменены.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                    if (PrevValue != 1 && PrevValue != 6 && PrevValue != 7)
                                        comboBox.SelectedValue = PrevValue.ToString();
                                    else
                                        comboBox.SelectedValue = DefaultValue.ToString();

                                    ValueChanged = true;
                                }

                                break;

                            case 4: // CANlog

                                RS232Mode selectedRs232Mode = GetRs232Mode();
                                CanMode canMode = GetCanMode();

                                if (selectedRs232Mode == RS232Mode.CANlog || (!mainForm.CurrentInterraction.IsEraGlonassTerminal && canMode != 0 && canMode != CanMode.None))
                                {
                                    ((mainForm)parent).CanConflict = true;

                                    MessageBox.Show(
                                        "В данный момент в RS232 уже выбрана опция CANXlog или используется CAN. Для включения CANXlog RS485 устраните конфликты." +
                                        Environment.NewLine + @"Изменения были отменены.",
                                        "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                    if (PrevValue != 4)
                                        comboBox.SelectedValue = PrevValue.ToString();
                                    else
                                        comboBox.SelectedValue = DefaultValue.ToString();

                                    ValueChanged = true;
                                }

                                break;

                            default:
                                ((mainForm)parent).CanConflict = ((mainForm)parent).Conflict = false;
                                break;
                        }
                    }
                    break;

                case VarId.FORT_PARAM_PORT_0: // 1 Wire
                    {
                        // Value 1 conflicts with Matrix on RS232, the listed RS485 modes and
                        // iBeacon. Other values clear only the general conflict flag.
                        if (comboBoxValue == 1)
                        {
                            RS232Mode rs232Mode = GetRs232Mode();
                            RS485Mode rs485Mode = GetRs485Mode();

                            StringBuilder conflict = new StringBuilder();

                            if (rs232Mode == RS232Mode.Matrix) conflict.Append("MATRIX (RS232), ");
                            if (rs485Mode == RS485Mode.BioSmart) conflict.Append("Bio Smart (RS485), ");
                            if (rs485Mode == RS485Mode.Matrix) conflict.Append("MATRIX (RS485), ");
                            if (rs485Mode == RS485Mode.CardReader) conflict.Append("АвтоГРАФ-CardReader (RS485), ");
                            if (ibeaconIsSelected) conflict.Append("Передавать идентификатор iBeacon (Bluetooth), ");

                            if (conflict.Length != 0)
                            {
                                conflict.Remove(conflict.Length - 2, 2); // удалить последние ', '

                                MessageBox.Show($"Обнаружены конфликты, из-за которых выбранная опция в 1-Wire не будет работать: {conflict}." + Environment.NewLine + @"Изменения были отменены.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                if (PrevValue != 1)
                                    comboBox.SelectedValue = PrevValue.ToString();
                                else
                                    comboBox.SelectedValue = DefaultValue.ToString();

                                ValueChanged = true;
                            }
                        }
                        else
                        {
                            ((mainForm)parent).Conflict = false;
                        }
                    }
                    break;

                case VarId.F_ID_OBD_INTERRACT_TYPE: // CAN
                    {
                        // CAN values 1 to 3 conflict with CANlog on either serial port and are
                        // rolled back the same way. Other values clear the CAN conflict flag.
                        if (comboBoxValue == 1 || comboBoxValue == 2 || comboBoxValue == 3)
                        {
                            RS232Mode rs232Mode = GetRs232Mode();
                            RS485Mode rs485Mode = GetRs485Mode();

                            if (rs232Mode == RS232Mode.CANlog || rs485Mode == RS485Mode.CANlog)
                            {
                                ((mainForm)parent).CanConflict = true;

                                MessageBox.Show("В данный момент в RS232/RS485 выбрана опция CANXlog. Для использования CAN отключите её." + Environment.NewLine + @"Изменения были отменены.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                if (PrevValue != 1 && PrevValue != 2 && PrevValue != 3)
                                    comboBox.SelectedValue = PrevValue.ToString();
                                else
                                    comboBox.SelectedValue = DefaultValue.ToString();

                                ValueChanged = true;
                            }
                        }
                        else
                        {
                            ((mainForm)parent).CanConflict = false;
                        }
                    }
                    break;


                case VarId.F_ID_MDM_SPEED_UINT: // Ед. Измерения ускорения

                    // Switches units and limits of the dependent acceleration items to match the
                    // chosen unit.
                    SetAccelerationUnits(Convert.ToInt32(comboBox.SelectedValue));

                    break;

                case VarId.FORT_PARAM_DRIVING_STYLE_PROFILE: // Профиль стиля вождения

                    // Fills the driving-style thresholds from the chosen profile after a
                    // confirmation dialog.
                    SetDrivingStyleValues(Convert.ToInt32(comboBox.SelectedValue));
                    break;

                case VarId.F_ID_MDM_TIME_ZONE: // NTP-сервер
                    {
                        // A new selection makes the last check result stale, so the lamp goes back
                        // to grey.
                        lamp.Image = Properties.Resources.circle_grey;
                    }
                    break;
            }
        }

        /// <summary>
        /// Manages HAS & GT200 units
        /// </summary>
        /// <param name="value"></param>
        public static void SetAccelerationUnits(int value)
        {
            // Value 1 selects g with a range of 0 to 4, and anything else selects m/s² with 0.5 to
            // 39. The early return checks the first HAS item, so at least one has to exist.
            string ru = "м/с²";
            string en = "m/s²";
            double max = 39;
            double min = 0.5;

            if (value == 1)
            {
                ru = en = "g";
                max = 4;
                min = 0;
            }

            FCtabPage tabPage = mainForm.GetTabPage(TabPages.DrivingStyle);

            // HAS
            var HASItems = tabPage?.GetProperTabItems(false).FindAll(x => x.VarIdObject.Id == VarId.F_ID_MDM_SIZE);

            if (HASItems[0].RuUnits == ru) return;

            // Only the acceleration, turning and slowing-down items change units. The GT200 items
            // below get units and maximum but keep their minimum.
            foreach (FCnumericUpDown nud in HASItems)
            {
                if (nud.Marker.MarkerType == MarkerTypeEnum.Acceleration || nud.Marker.MarkerType == MarkerTypeEnum.Turning || nud.Marker.MarkerType == MarkerTypeEnum.Slowdowning)
                {
                    nud.RuUnits = ru;
                    nud.EnUnits = en;
                    nud.MaxValue = max;
                    nud.MinValue = min;

                    nud.UpdateNumeric();
                }
            }

            // GT200
            var gt200 = (FCnumericUpDown)tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ID_MDM_TP_DEV_ID);

            if (gt200 == null) return;

            gt200.RuUnits = ru;
            gt200.EnUnits = en;
            gt200.MaxValue = max;

            gt200.UpdateNumeric();

            var gt200Second = (FCnumericUpDown)tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ID_MDM_TP_DEV_TYPE);

            gt200Second.RuUnits = ru;
            gt200Second.EnUnits = en;
            gt200Second.MaxValue = max;

            gt200Second.UpdateNumeric();
        }

        /// <summary>
        /// Reads the current URL and port of server 1 or 2 and selects the matching known server,
        /// or 0. For any other id the lookups use MAIN_ID.
        /// </summary>
        public void SetServer(VarId id)
        {
            var urlId = VarId.MAIN_ID;
            var portId = VarId.MAIN_ID;
            string url = string.Empty;
            string port = string.Empty;

            switch (id)
            {
                case VarId.F_ID_TSP_UDP_DST_CONN_PARAMS:
                    urlId = VarId.F_ID_TSP_IP_ADDR_CONN_PARAMS;
                    portId = VarId.F_ID_TSP_UDP_DST_PORT_CONN_PARAMS;

                    break;
                case VarId.F_ID_TSP_TCP_DST_CONN_PARAMS:
                    urlId = VarId.F_ID_TSP_IP_ADDR2_CONN_PARAMS;
                    portId = VarId.F_ID_TSP_TCP_DST_PORT_CONN_PARAMS;

                    break;
            }

            url = GetUrl(urlId);
            port = GetPort(portId);

            SetServerComboboxValue(url, port);
        }

        /// <summary>
        /// These detach and attach the dependence handlers of the visible URL and port items for
        /// one server.
        /// </summary>
        private void DeAttachEvents(VarId serverId, VarId portId)
        {
            FCtabPage tabPage = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);

            FCtextEdit urlItem = (FCtextEdit)tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == serverId && x.ShowPanel);
            FCnumericUpDown portItem = (FCnumericUpDown)tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == portId && x.ShowPanel);

            urlItem.DeAttachEvent();
            portItem.DeAttachEvent();
        }

        private void AttachEvents(VarId serverId, VarId portId)
        {
            FCtabPage tabPage = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);

            FCtextEdit urlItem = (FCtextEdit)tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == serverId && x.ShowPanel);
            FCnumericUpDown portItem = (FCnumericUpDown)tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == portId && x.ShowPanel);

            urlItem.AttachEvent();
            portItem.AttachEvent();
        }

        /// <summary>
        ///  Is used only on loading of configuration
        /// </summary>
        /// <param name="url"></param>
        /// <param name="port"></param>
        private void SetServerComboboxValue(string url, string port)
        {
            // The first known server that matches the URL and port is selected. With no match, 0
            // is selected with the index handler detached, so dependents are not notified. Both
            // outcomes paint the panel as correctly read.
            foreach (MonitoringServer s in MonitoringServer.Servers)
            {
                if (s.IsValid(url, port))
                {
                    comboBox.SelectedValue = s.Id;

                    SetBackColor(CorrectReadedColor);
                    return;
                }
            }

            DeAttachEvent();
            comboBox.SelectedValue = "0";
            AttachEvent();

            SetBackColor(CorrectReadedColor);
        }

        /// <summary>
        /// Returns the text form of the visible URL item's value. A missing item throws.
        /// </summary>
        private static string GetUrl(VarId urlId)
        {
            FCtextEdit urlItem = (FCtextEdit)mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers)?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == urlId && x.ShowPanel);

            VarIdClass urlVar = urlItem.GetValue();

            return urlVar.GetTextViewOfData();
        }

        /// <summary>
        /// Returns the port item's value as text, so it can be compared with server definitions as
        /// a string.
        /// </summary>
        private static string GetPort(VarId portId)
        {
            FCnumericUpDown portItem = (FCnumericUpDown)mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers)?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == portId && x.ShowPanel);

            VarIdClass portVar = portItem.GetValue();

            return portVar.GetTextViewOfData();
        }

        /// <summary>
        /// Reads the two extension bits, offsets 4 and 2, from their check boxes and turns them
        /// into the protocol selection.
        /// </summary>
        public void SetProtocolCombobox(VarId id)
        {
            FCtabPage tabPage = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);

            FCtabItem cb1 = tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ID_TSP_USE_MSG_EXTENSION_CONN_PARAMS && x.Type == TypeEnums.ItemType.CheckBox && ((FCcheckBox)x).TrackerVarOffset == 4);
            FCtabItem cb2 = tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ID_TSP_USE_MSG_EXTENSION_CONN_PARAMS && x.Type == TypeEnums.ItemType.CheckBox && ((FCcheckBox)x).TrackerVarOffset == 2);

            bool checkbox1 = ((FCcheckBox)cb1).GetValue().GetUIntData() != 0;
            bool checkbox2 = ((FCcheckBox)cb2).GetValue().GetUIntData() != 0;

            SetServerProtocolValue(checkbox1, checkbox2);
        }

        private void SetServerProtocolValue(bool egtsChecked, bool fortExtChecked)
        {
            // The bit-4 flag wins and gives '2'. The bit-2 flag alone gives '1', and neither flag
            // gives '0'. Each case paints the panel as correctly read.
            if (egtsChecked)
            {
                comboBox.SelectedValue = "2";

                SetBackColor(CorrectReadedColor);
                return;
            }

            if (fortExtChecked)
            {
                comboBox.SelectedValue = "1";

                SetBackColor(CorrectReadedColor);
                return;
            }

            if (!fortExtChecked && !egtsChecked)
            {
                comboBox.SelectedValue = "0";
                SetBackColor(CorrectReadedColor);
                return;
            }

            comboBox.SelectedValue = "0";

            SetBackColor(IncorrectReadedColor);
        }

        /// <summary>
        /// Chooses the APN, login and password fields for the first or second tariff of either
        /// terminal family and selects the operator they match.
        /// </summary>
        public void SetApn(VarId id)
        {
            string apn = "";
            string login = "";
            string pass = "";

            switch (id)
            {
                case VarId.FORT_PARAM_APN1: // для ЖСО и ИВБ

                    apn = GetApnProp(VarId.F_ID_TSP_APN500);
                    login = GetApnProp(VarId.F_ID_TSP_CLBR_TP_GPRS_USER);
                    pass = GetApnProp(VarId.F_ID_TSP_CLBR_TP_GPRS_PASS);

                    break;
                case VarId.FORT_PARAM_ERA_APN1: // первый тариф - ЭРА

                    apn = GetApnProp(VarId.F_ID_GSM0_APN_ADDR);
                    login = GetApnProp(VarId.F_ID_GSMI_APN_LOGIN);
                    pass = GetApnProp(VarId.F_ID_GSM1_APN_PASS);

                    break;
                case VarId.FORT_PARAM_APN2: // второй тариф

                    apn = GetApnProp(VarId.F_ID_TSP_CLBR_TP_GPRS1_HOSTPASSW);
                    login = GetApnProp(VarId.F_ID_TSP_CLBR_TP_GPRS1_HOST_HOSTPASSW);
                    pass = GetApnProp(VarId.F_ID_TSP_CLBR_TP_GPRS_HOST_HOSTPASSW);

                    break;
                case VarId.FORT_PARAM_ERA_APN2: // второй тариф - ЭРА

                    apn = GetApnProp(VarId.F_ID_GSM1_NET_CODE);
                    login = GetApnProp(VarId.F_ID_GSM1_NET_CLID);
                    pass = GetApnProp(VarId.F_ID_GSM1_NET_NETTP);

                    break;
            }

            SetApnComboboxValue(apn, login, pass);
        }

        /// <summary>
        /// Returns the text of the visible GSM-subtab item for this id. A missing item throws.
        /// </summary>
        private static string GetApnProp(VarId apnId)
        {
            FCtextEdit apnItem = (FCtextEdit)mainForm.GetSubtabPage(TabPages.Networks, SubtabPages.GSM)?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == apnId && x.ShowPanel);

            VarIdClass apnVar = apnItem.GetValue();

            return apnVar.GetTextViewOfData();
        }

        /// <summary>
        /// The first matching operator is selected. Otherwise 0 is selected with dependents
        /// detached. Both outcomes count as a correct read.
        /// </summary>
        private void SetApnComboboxValue(string apn, string login, string pass)
        {
            foreach (MobileOperator s in MobileOperator.Operators)
            {
                if (s.IsValid(apn, login, pass))
                {
                    comboBox.SelectedValue = s.Id;

                    SetBackColor(CorrectReadedColor);
                    return;
                }
            }

            DeAttachEvent();
            comboBox.SelectedValue = "0";
            AttachEvent();

            SetBackColor(CorrectReadedColor);
        }

        /// <summary>
        /// Adds each geofence except demo points as an entry, passing IdNum - 1 as the index and
        /// whether the name lacks ACTION. It then refilters, rebinds keeping the previous
        /// SelectedValue, and runs the dependences again.
        /// </summary>
        public void AddGeofences(Dictionary<int, Shape> geofences)
        {
            string index = (VarIdObject.IdNum - 1).ToString();
            bool isActionTab = !TvarName.Contains("ACTION");  // geo с геозонами - условия и действия

            foreach (KeyValuePair<int, Shape> item in geofences)
            {
                if (item.Value.GeofenceType == GeofenceType.DEMO_POINT) continue;

                ComboBoxItems.AddItem(item, index, isActionTab);
            }

            SetItemsVisibility();

            ComboBoxItems.FillCurrentWithVisible();

            var index2 = comboBox.SelectedValue;

            comboBox.DataSource = ComboBoxItems.GetCurrentItems;

            if (index2 != null) comboBox.SelectedValue = index2;

            UpdateDependence();
        }

        public int GetSelectedGeoId()
        {
            // Throws when nothing is selected; IsGeofenceSelected returns false in that case
            // instead.
            return ((ComboAndCheckListBoxItem)comboBox.SelectedItem).GeofenceId;
        }

        /// <summary>
        /// Removes the geofence entries, refilters and rebinds. The selection is not kept, so the
        /// dependences are run again afterwards.
        /// </summary>
        public void RemoveGeofences()
        {
            ComboBoxItems.RemoveGeofences();

            SetItemsVisibility();

            ComboBoxItems.FillCurrentWithVisible();

            comboBox.DataSource = ComboBoxItems.GetCurrentItems;

            UpdateDependence();
        }

        public bool IsGeofenceSelected(int geoId)
        {
            if (comboBox.SelectedItem == null) return false;

            return ((ComboAndCheckListBoxItem)comboBox.SelectedItem).GeofenceId == geoId;
        }

        public string GetSelectedId()
        {
            // Returns '0' when nothing is selected, the same Id the code uses for 'not set'.
            if (comboBox.SelectedItem == null) return "0";

            return ((ComboAndCheckListBoxItem)comboBox.SelectedItem).Id;
        }

        /// <summary>
        /// Replaces all entries with the configuration's profiles. The value handler is detached
        /// during rebinding, so the new list does not start SetDrivingStyleValues and its
        /// confirmation dialog.
        /// </summary>
        public void FillDrivingStyleProfiles()
        {
            ComboBoxItems.ClearItems();

            DrivingStyleProfiles = mainForm.Config.DrivingStyleProfiles;

            foreach (DrivingStyleProfile profile in DrivingStyleProfiles)
            {
                ComboBoxItems.AddDrivingStyleProfile(profile);
            }

            SetItemsVisibility();

            ComboBoxItems.FillCurrentWithVisible();

            DeAttachValueChangedEvent();

            comboBox.DataSource = ComboBoxItems.GetCurrentItems;

            AttachValueChangedEvent();

            SetBackColor(NotReadedColor);
        }

        /// <summary>
        /// Asks for confirmation first. On No, PrevValue is selected again with the handler
        /// detached, so the dialog is not shown twice. On Yes, profile values go into the items by
        /// marker type, and braking and side times go into two separate items. Profile 0 paints
        /// them all as not read.
        /// </summary>
        public void SetDrivingStyleValues(int value)
        {
            var tabPage = mainForm.GetTabPage(TabPages.DrivingStyle);
            var items = tabPage?.GetProperTabItems(false).FindAll(x => x.VarIdObject.Id == VarId.F_ID_MDM_SIZE);

            var braking = tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ID_H_ACCEL_AXIS_DOWN) as FCnumericUpDown;
            var sideAcceleration = tabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ID_H_ACCEL_AXIS_TO) as FCnumericUpDown;

            DrivingStyleProfile profile = DrivingStyleProfiles.Find(x => x.Id == value);

            if (!UserWantsToChangeProfile())
            {
                DeAttachValueChangedEvent();

                comboBox.SelectedValue = PrevValue.ToString();

                AttachValueChangedEvent();

                return;
            }

            foreach (FCnumericUpDown nud in items)
            {
                switch (nud.Marker.MarkerType)
                {
                    case MarkerTypeEnum.Acceleration:
                        {
                            nud.SetDrivingStyleValue(profile.AccelerationValue);
                        }
                        break;

                    case MarkerTypeEnum.Time:
                        {
                            nud.SetDrivingStyleTime(profile.AccelerationTime);
                        }
                        break;

                    case MarkerTypeEnum.Slowdowning:
                        {
                            nud.SetDrivingStyleValue(profile.BrakingValue);
                        }
                        break;

                    case MarkerTypeEnum.SideAcceleration:
                        {
                            nud.SetDrivingStyleValue(profile.SideAccelerationValue);
                        }
                        break;
                }

                if (value == 0) nud.SetBackColor(NotReadedColor);
            }

            braking?.SetDrivingStyleTime(profile.BrakingTime);
            sideAcceleration?.SetDrivingStyleTime(profile.SideAccelerationTime);
            if (value == 0)
            {
                braking?.SetBackColor(NotReadedColor);
                sideAcceleration?.SetBackColor(NotReadedColor);
            }
        }

        public void SetComboboxEnabled(bool enabled)
        {
            comboBox.Enabled = enabled;
        }

        // проверка состояния комбобокса
        public bool HasOnlyNotUseParameter()
        {
            // True when the box holds exactly one entry and the first visible entry has Id '0',
            // which SetComboBox uses to keep the box disabled.
            return comboBox.Items.Count == 1 && ComboBoxItems.GetCurrentItems[0].Id == "0";
        }

        /// <summary>
        /// Only colours the panel: correctly read when the current URL and port match a known
        /// server, changed otherwise. The selection is left as it is.
        /// </summary>
        public void SetServerColor(VarId id)
        {
            string url = "";
            string port = "";

            switch (id)
            {
                case VarId.F_ID_TSP_UDP_DST_CONN_PARAMS:

                    url = GetUrl(VarId.F_ID_TSP_IP_ADDR_CONN_PARAMS);
                    port = GetPort(VarId.F_ID_TSP_UDP_DST_PORT_CONN_PARAMS);

                    break;
                case VarId.F_ID_TSP_TCP_DST_CONN_PARAMS:

                    url = GetUrl(VarId.F_ID_TSP_IP_ADDR2_CONN_PARAMS);
                    port = GetPort(VarId.F_ID_TSP_TCP_DST_PORT_CONN_PARAMS);

                    break;
            }

            SetServerComboboxColor(url, port);
        }

        private void SetServerComboboxColor(string url, string port)
        {
            foreach (MonitoringServer s in MonitoringServer.Servers)
            {
                if (s.IsValid(url, port))
                {
                    SetBackColor(CorrectReadedColor);
                    return;
                }
            }

            SetBackColor(ChangedColor);
        }
    }
}
