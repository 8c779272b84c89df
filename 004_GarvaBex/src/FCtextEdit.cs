/*
 * Binds one configuration variable to a WinForms text box, converting between raw device bytes and
 * text in several formats selected by the lowercase State attribute. ParseItem fills the settings
 * from XML, and GetControl builds a fresh text box with its event handlers. SetValue decodes
 * incoming bytes into the box, and GetValue encodes the box text back into a VarIdClass that
 * WriteButtonClick sends to the terminal. In the "one_wire_filter" state, each instance edits one
 * 6-byte slot of a shared 50-byte packet, and the main form's OneWireFiltersActive array tracks
 * which slots currently add to the packet size. Dependence rules from other tab items can toggle,
 * shorten or overwrite the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using VelteVik;

namespace GarvaBex
{
	public class FCtextEdit:FCtabItem
	{
		/// <summary>
		/// Text restored by ClearParam, and by GetControl when no device is connected; an empty
		/// value disables that substitution in GetControl.
		/// </summary>
		public string DefaultValue = string.Empty;

		/// <summary>
		/// Input filter built from the "te_mask" attribute; while it is null, typed and pasted text
		/// is not filtered.
		/// </summary>
		TextMask mask;
		public int TrackerVarOffset;			// смещение данных, показать с позиции (начиная с нуля).
		public int SubstringLength;				// длина подстроки (количество выводимых символов).
		/// <summary>
		/// Fixed text box height in pixels; zero keeps automatic height and sets only the width.
		/// </summary>
		public int Panel_Height;
		/// <summary>
		/// Amount passed to mainForm.ChangePacketSizeValue when a 1-wire filter becomes non-empty
		/// (added) or empty (subtracted); zero turns that accounting off.
		/// </summary>
		public int ByteCount;
		
		/// <summary>
		/// Last coordinate decoded by SetValue; it is reset to 0 on every key press, so GetValue
		/// knows whether to reformat it or parse the typed text.
		/// </summary>
		public double DoubleValue = 0;
		
		TextBox textBox = new TextBox();
        public string State = string.Empty;
		/// <summary>
		/// Index of this instance's 1-wire filter slot; -1 means the attribute was missing or
		/// failed to parse, and every 1-wire path then refuses to read or write.
		/// </summary>
		public int FilterID = -1;
		/// <summary>
		/// Free tag checked by SetStateValue to choose special display rules.
		/// </summary>
		public string Marker=string.Empty;

        /// <summary>
        /// Packet start label; the low byte is written first (0xAA, then 0x55), so a received
        /// packet's hex string has to begin with "AA55".
        /// </summary>
        static short oneWirePacketLabel = 0x55AA;

		public FCtextEdit ()
		{
		}

		/// <summary>
		/// Attributes with empty values are skipped, so fields keep their defaults. Only a bad
		/// filter_id is caught here; other numeric parse errors reach the caller.
		/// </summary>
		public override void ParseItem(XmlNode item)
		{
			for (int j = 0; j < item.Attributes.Count; j++)
			{
				if (!string.IsNullOrEmpty(item.Attributes[j].Value))
				{
					string attr = item.Attributes[j].Name;
					switch (attr)
					{
						case "te_mask":
							// Lowercased so that mask letters match regardless of case in the XML.
							mask = new TextMask(item.Attributes[j].Value.ToLower());
							break;
						case "state":
                            // State is lowercased so that every later switch on State can compare
                            // against lowercase literals.
                            State = item.Attributes[j].Value.ToLower();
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
						case "filter_id":
							try
							{
								FilterID = Convert.ToInt32(item.Attributes[j].Value);
							}
							catch (Exception Ex)
							{
								mainForm.AddToLog(string.Format("При разборе id фильтра 1-wire произошла ошибка: {0}", Ex));
								FilterID = -1;
							}
							break;
						case "tvar_offset"://смещение данных, показать с позиции (начиная с нуля).
							TrackerVarOffset = Convert.ToInt32(item.Attributes[j].Value);
							break;
						case "substring_length"://длина подстроки (количество выводимых символов).
							SubstringLength = Convert.ToInt32(item.Attributes[j].Value);
							break;
						case "panel_height":
							Panel_Height = Convert.ToInt32(item.Attributes[j].Value);
							break;
						case "marker":
							Marker = item.Attributes[j].Value;
							break;
						case "byte_count":
							ByteCount = Convert.ToInt32(item.Attributes[j].Value);
							break;
						case "defval":
							DefaultValue = item.Attributes[j].Value;
							break;
					}
				}
			}
		}

		#region SetValue
		/// <summary>
		/// Ignores data addressed to another variable or arriving before GetControl has created the
		/// panel. Any exception during decoding is logged and marks the field as incorrectly read.
		/// </summary>
		public override void SetValue(List<byte> val, string trmVarId)
		{
			if (TrackerVarId != trmVarId)
				return;
			if (ItemPanel == null)
				return;
			string Text = string.Empty;
			try
			{
				switch (State)
				{
				   case "one_wire_filter":
						// The whole packet as hex, two characters per byte; a valid packet is a
						// 2-byte label followed by 6-byte filter slots.
						Text = FM.Digy.ByteConverter.GetHexString(val.ToArray());
						if (string.IsNullOrEmpty(Text))
						{
							textBox.Text = string.Empty;
							SetBackColor(IncorrectReadedColor);
							mainForm.AddToLog("В 1-wire датчиках пришел пустой пакет");
							return;
						}
						//пакет должен быть больше определенной длины
						if (Text.Length < 50)
						{
							textBox.Text = "";
							SetBackColor(IncorrectReadedColor);
							mainForm.AddToLog("В 1-wire датчиках пришел короткий пакет:");
							return;
						}
						if (Text.Substring(0, 4).ToUpper() != "AA55")
						{
							textBox.Text = "";
							SetBackColor(IncorrectReadedColor);
							mainForm.AddToLog("В 1-wire датчиках (id=" + TrackerVarId + ") пришел некорректный контрольный флажок");
							return;
						}
						if (FilterID == -1)// значит при разборе фильтра была ошибка
						{
							textBox.Text = "";
							SetBackColor(IncorrectReadedColor);
							mainForm.AddToLog("В 1-wire датчиках был некорректный id фильтра");
							return;
						}
						// After the 4-character label is dropped, filter n occupies characters
						// n*12 to n*12+11, i.e. bytes 2+n*6, the same position PutValueToArray
						// writes. For example, FilterID 2 reads characters 24–35. A slot past the
						// end of the packet throws, and the exception is logged by the catch
						// below.
						Text = Text.Substring(4);
						string fText = Text.Substring(FilterID * 12, 12).ToUpper();
						// An all-FF slot is shown as an empty field; PutValueToArray writes
						// FFFFFFFFFFFF back for an empty field.
						if (fText == "FFFFFFFFFFFF")
							fText = "";
						textBox.Text = fText;
						SetBackColor(CorrectReadedColor);
						break;
					case "can_mask":
						// The bytes arrive low byte first and are reversed to display the most
						// significant byte first; GetValue reverses them again before writing.
						val.Reverse();
						Text = FM.Digy.ByteConverter.GetHexString(val.ToArray());

						if (string.IsNullOrEmpty(Text))
							Text = "FFFFFFFF";

						textBox.Text = Text;
						SetBackColor(CorrectReadedColor);
						break;
					case "can_header":
						val.Reverse();
						Text = FM.Digy.ByteConverter.GetHexString(val.ToArray());

						if (string.IsNullOrEmpty(Text))
							Text = "00000000";
						textBox.Text = Text;
						SetBackColor(CorrectReadedColor);
						break;
					// Shows a substring of the ASCII payload. For example, text length 20 with
					// offset 5 and length 10 shows characters 5–14, while offset 15 with length 10
					// needs 25 characters and is rejected. A SubstringLength of 0 shows everything
					// from the offset to the end.
					case "bluetooth":
						if (TrackerVarOffset < 0)
						{
							SetBackColor(IncorrectReadedColor);
							mainForm.AddToLog(string.Format("У id={0} некорректный сдвиг: {1}", TrackerVarId, TrackerVarOffset));
							break;
						}
						Text = FM.Digy.ByteConverter.getStringAscii(val.ToArray(), 0, val.Count);
						// An empty payload leaves the box unchanged but is still marked as read
						// correctly.
						if (Text.Length == 0)
						{
							SetBackColor(CorrectReadedColor);
							break;
						}
						if (TrackerVarOffset + SubstringLength > Text.Length)
						{
							SetBackColor(IncorrectReadedColor);
							mainForm.AddToLog("У id=" + TrackerVarId + " попытка разобрать больше данных, чем пришло");
							break;
						}
						string str = string.Empty;
						if (SubstringLength > 0)
							str = Text.Substring(TrackerVarOffset, SubstringLength);
						else
							str = Text.Substring(TrackerVarOffset);
						textBox.Text = str;
						SetBackColor(CorrectReadedColor);
						break;
					case "coordinates":
						// A 4-byte value is decoded as float and an 8-byte value as double; any
						// other length keeps the previous DoubleValue.
						if (val.Count == 4)
							DoubleValue = BitConverter.ToSingle(val.ToArray(), 0);
						if (val.Count == 8)
							DoubleValue = BitConverter.ToDouble(val.ToArray(), 0);
						// 225 is the value GetValue writes for an empty field, so it round-trips
						// back to an empty box.
						if (DoubleValue == 225.0)
							textBox.Text = "";
						else
							textBox.Text = DoubleValue.ToString("f6", CultureInfo.InvariantCulture);
						SetBackColor(CorrectReadedColor);
						break;
					case "opt":
						UInt32 DataUInt = BitConverter.ToUInt32(val.ToArray(), 0);
						// 65535 is what GetValue writes for an empty field, so it is displayed as
						// empty.
						if (DataUInt != 65535)
							textBox.Text = DataUInt.ToString();
						else
						{
							textBox.Text = "";
						}

						SetBackColor(CorrectReadedColor);
						break;
					default:
						if (VarIdObject.Id != VarId.PASS)
							textBox.Text = string.Empty;
						// STATE_DETAIL text is decoded as Windows-1251; every other variable is
						// decoded as ASCII.
						if (VarIdObject.Id == VarId.STATE_DETAIL)
							textBox.Text = FCtabItem.GetWin1251StringFromBytes(val);
						else
							textBox.Text = FCtabItem.GetASCIIStringFromBytes(val);
						SetBackColor(CorrectReadedColor);
						break;
				}
			}
			catch (Exception ex)
			{
				mainForm.AddToLog("Ошибка при присвоении значения переменной id=" + TrackerVarId + ": " + ex.ToString());
				SetBackColor(IncorrectReadedColor);
			}
		}
		#endregion

		#region GetValue
		/// <summary>
		/// A new VarIdClass is built on each call. If encoding throws, the error is logged and the
		/// object is returned without data. Only a missing FilterID returns null.
		/// </summary>
		public override VarIdClass GetValue()
		{
			try
			{
				VarIdObject = new VarIdClass(TrackerVarId);
                string stringVal = string.Empty;
                List<Byte> arr = new List<Byte>();
				switch (State)
				{
                    case "one_wire_filter":
						if (FilterID == -1)
						{
							mainForm.AddToLog("Произошла ошибка при формировании переменной id=" + TrackerVarId + " типа " + TvarDataType + " для записи: FilterID в файле интерфейса не указан или указан неверно.");
							return null;
						}
						// Builds a 50-byte packet of FF (meaning empty filters) with the label in
						// bytes 0–1, then writes only this instance's slot. If PutValueToArray
						// fails, the all-FF packet is still sent.
						byte[] arrInc = new byte[50];
						//байты 1-2 контрольные флаги, тут запишем 0x55aa
						arrInc[0] = (byte)(oneWirePacketLabel % 256); //тут будут два байта указывающие что это пакет данных
						arrInc[1] = (byte)(oneWirePacketLabel / 256);
						for (int i = 2; i < arrInc.Length; i++)
							arrInc[i] = 0xFF;

						byte[] tempArray = PutValueToArray(arrInc);
						if (tempArray != null)
							arrInc = tempArray;
                        VarIdObject.SetByteArrayData(arrInc.ToList());
						break;
					case "can_mask":
					case "can_header":
						stringVal = textBox.Text;
						if (string.IsNullOrEmpty(stringVal))
							stringVal = "00000000";
						// For example, "1A2" becomes "000001A2", then bytes 00 00 01 A2, reversed
						// to A2 01 00 00 to match the order SetValue expects.
						stringVal = stringVal.PadLeft(8, '0');
                        for (int i = 0; i < 8; i += 2)
                        {
                            string b = stringVal.Substring(i, 2);
                            arr.Add(Convert.ToByte(b, 16));
                        }
                        arr.Reverse();
                        VarIdObject.SetByteArrayData(arr);
						break;
					case "coordinates":
						// 225 is written when the field is empty; SetValue turns it back into an
						// empty box.
						float floatVal = 225;
						if (textBox.Text != "")
                        {
                            // A non-zero DoubleValue means the text still holds a value decoded
                            // from the device, so the stored double is reformatted; after any key
                            // press it is 0 and the typed text is parsed with the current culture.
                            if (DoubleValue == 0)
                                floatVal = float.Parse(textBox.Text);
                            else
                                floatVal = float.Parse(DoubleValue.ToString("f6"));
                        }
						VarIdObject.SetFloatData(floatVal);
						break;
					case "opt":
						// 65535 is written for an empty field; SetValue turns it back into an
						// empty box.
						uint opt_var = 65535;
						if (textBox.Text != "")
							opt_var = UInt32.Parse(textBox.Text, NumberFormatInfo.InvariantInfo);
						VarIdObject.SetUIntData(opt_var);
						break;
					default:
						VarIdObject.SetStringData(textBox.Text);
						break;
				}
			}
			catch (Exception ex)
			{
				mainForm.AddToLog("Произошла ошибка при формировании переменной id=" + TrackerVarId + " типа " + TvarDataType + " для записи: " + ex.ToString());
			}
			return VarIdObject;
		}

		// записывает значение одного из фильтров в переданный массив.
		private byte[] PutValueToArray(byte[] arr)
		{
			try
			{
				string val = textBox.Text;
				if (string.IsNullOrEmpty(val))
					val = "FFFFFFFFFFFF";
				if (val.Length < 12)
					val = val.PadLeft(12, '0');
				int count = FilterID * 6 + 2;

				for (int pos = 0; pos < 12; pos += 2)
				{
					string b = val.Substring(pos, 2);
					arr[count] = Convert.ToByte(b, 16);
					count++;
				}
				return arr;
			}
			catch (Exception Ex)
			{
				mainForm.AddToLog("Произошла ошибка при записи одного из фильтров id=" + TrackerVarId + ": " + Ex.ToString());
				return null;
			}
		}
		#endregion

		#region обработчики контрола

		#region Обработчики ввода с клавиатуры
		// обработчик нажатия клавиши
		void TextBoxKeyDown(object sender, KeyEventArgs e)
		{
			#region Вставка из буфера обмена
			// вставка из буфера обмена
			try
			{
				// Any key clears the stored coordinate, so GetValue uses the edited text from now
				// on.
				DoubleValue = 0;
				// Paste is handled here and then suppressed, so the default handling never inserts
				// unfiltered clipboard text.
				if (e.Control && (e.KeyCode == Keys.V))
				{
					string text = Clipboard.GetText();
					if (string.IsNullOrEmpty(text))
					{
						e.Handled = true;
						return;
					}
					if (mask == null)
					{
						// With no mask, the raw text is pasted only when the box is editable.
						if (!textBox.ReadOnly)
							((TextBox)sender).Paste(text);
						e.Handled = true;
						return;
					}
					//отфильтровываем то, что скопировано
					string filteredText = mask.FilterText(text);
					int maxLength = filteredText.Length;
					switch (State)
					{
						case "can_mask":
						case "can_header":
							// The length that stays after the paste replaces the selection. For
							// example, 3 characters with none selected allow 5 more under a 29-bit
							// mask (8) or 1 under an 11-bit mask (4).
							int currentStringLength = 0;
							if (textBox.SelectionLength == 0)
							{
								currentStringLength = textBox.TextLength;
							}
							else
							{
								currentStringLength = textBox.TextLength - textBox.SelectionLength;
							}
							// Refreshes CurrentCANType before reading it; if neither type matches,
							// the filtered text's own length remains the limit.
							CANMaskHelper.FillCurrentCanMode();
							switch (CANMaskHelper.CurrentCANType)
							{								
								case CANType.CanMask29bit:
									maxLength = 8;
									break;
								case CANType.CanMask11bit:
									maxLength = 4;
									break;
							}							
							int canLength = maxLength - currentStringLength;
							if (canLength < filteredText.Length)
								filteredText = filteredText.Substring(0, Math.Max(canLength, 0));
							break;
					}

					if (!string.IsNullOrEmpty(filteredText))
						((TextBox)sender).Paste(filteredText);
					e.Handled = true;
					return;
				}
			}
			catch (Exception Ex)
			{
				mainForm.AddToLog("При вставке текста в текстовое поле id=" + TrackerVarId + " произошла ошибка: " + Ex.ToString());
			}
			#endregion

			#region Копирование в буфер обмена (Ctrl+C)
			// копирование в буфер обмена
			try
			{
				if (e.Control && (e.KeyCode == Keys.C))
				{
					string text = ((TextBox)sender).SelectedText;
					if (!string.IsNullOrEmpty(text))
						Clipboard.SetText(text);
					e.Handled = true;
					return;
				}
			}
			catch (Exception Ex)
			{
				mainForm.AddToLog("При копировании текста из текстового поля id=" + TrackerVarId + " произошла ошибка: " + Ex.ToString());
			}
			#endregion

			#region Выделение всего текста (Ctrl+A)
			try
			{
				if (e.Control && (e.KeyCode == Keys.A))
				{
					((TextBox)sender).SelectAll();
					e.Handled = true;
					return;
				}
			}
			catch (Exception Ex)
			{
				mainForm.AddToLog("При выделении всего текста в текстовом поле id=" + TrackerVarId + " произошла ошибка: " + Ex.ToString());
			}
			#endregion

			#region Вырезание текста (Ctrl+X)
			try
			{
				if (e.Control && (e.KeyCode == Keys.X))
				{
					string text = ((TextBox)sender).SelectedText;
					// The selection is removed by hand and the caret is put back at its start; a
					// read-only box only copies.
					int firstSel = ((TextBox)sender).SelectionStart;
					if (!string.IsNullOrEmpty(text))
						Clipboard.SetText(text);
					if (!textBox.ReadOnly)
					{
						((TextBox)sender).Text = ((TextBox)sender).Text.Substring(0, firstSel) +
							((TextBox)sender).Text.Substring(firstSel + text.Length, (((TextBox)sender).Text.Length) - (firstSel + text.Length));
						((TextBox)sender).SelectionStart = firstSel;
					}
					e.Handled = true;
				}
			}
			catch (Exception Ex)
			{
				mainForm.AddToLog("При вырезании текста из текстового поля id=" + TrackerVarId + " произошла ошибка: " + Ex.ToString());
			}
			#endregion
		}

		// обработчик нажатия кнопки
		void TextBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			// Backspace always passes so the user can delete characters that no longer match the
			// mask.
			if (e.KeyChar == (char)8)
				return;

			if (mask == null)
				return;

			// Lowercase hex letters are uppercased before the check, so the mask only needs
			// uppercase digits.
			if (mask.ContainsHex())
				e.KeyChar = e.KeyChar.ToString().ToUpper().ToCharArray()[0];

			if (!mask.SymbolSuitsMask(e.KeyChar))
			{
				e.Handled = true;
				return;
			}
		}
		#endregion

		#region Обработчик изменения содержимого

		// события изменения содержимого текстового поля
		void TextBoxTextChanged(object sender, EventArgs e)
		{
			if (State == "one_wire_filter")
			{
				// предупреждает добавление лишнего
				if (textBox.Text.Length > 12)
					textBox.Text = textBox.Text.Substring(0, 12);
				// создание механизма, позволяющего высчитывать, сколько в результирующей строке остается байт, не заравезирвированных устройствами 1wire
				// формирует правильный размер результирующего пакета к моменту записи
				// если в пакете присутствуют данные 1wire, то его подлине присуждается заначение 50, то есть длина всего RW пакита
				// в противном случае, результирующий пакет имеет размер 14 символов(7 байт), то есть длина RW + контрольного байта
				if (ByteCount == 0)
					return;

				Control mainF = this.textBox.TopLevelControl;
				if (mainF == null)
					return;
				if (!(mainF is mainForm))
					return;

                // The OneWireFiltersActive flag makes sure ByteCount is added only once when the
                // field goes from empty to non-empty, and taken away only once when it goes back
                // to empty. Without it, every keystroke would change the packet size again.
                if (!((mainForm)mainF).OneWireFiltersActive[FilterID] && !string.IsNullOrEmpty(textBox.Text))
				{
					((mainForm)mainF).ChangePacketSizeValue(ByteCount);
                    ((mainForm)mainF).OneWireFiltersActive[FilterID] = true;
				}

				if (((mainForm)mainF).OneWireFiltersActive[FilterID] && string.IsNullOrEmpty(textBox.Text))
				{
					((mainForm)mainF).ChangePacketSizeValue(-ByteCount);
					((mainForm)mainF).OneWireFiltersActive[FilterID] = false;
				}
			}

			if (State == "coordinates")
			{
				// The caret is moved to the end because replacing Text resets its position.
				textBox.Text = CulturalTransform.ReplaceSeparator(textBox.Text);
				textBox.SelectionStart = textBox.Text.Length;
			}

            // Text set while reading a file or the device is not marked as changed, but the
            // secondary-server flag still gets refreshed.
            if ((mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile) ||
			    (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice))
            {
				if (VarIdObject.Id == VarId.SERVER_SECONDARY)
					mainForm.CurrentInterraction.MyTrafficCalculator.SetTwoServersActiveFlag();
				return;
            }

			// A user edit colors the field as changed, except for fake variables.
			if (!FakeVar)
			    SetBackColor(ChangedColor);
		}

        /// <summary>
        /// Disabling a non-empty field takes its ByteCount out of the packet size, and enabling
        /// adds it back. An empty field has nothing counted, so it is skipped.
        /// </summary>
        void TextBoxEnabledChanged(object sender, EventArgs e)
        {
            if (ByteCount == 0)
                return;

            Control mainF = this.textBox.TopLevelControl;
            if (mainF == null)
                return;
            if (!(mainF is mainForm))
                return;

            if (string.IsNullOrEmpty(textBox.Text))
                return;

            if (textBox.Enabled)
                ((mainForm)mainF).ChangePacketSizeValue(ByteCount);
            else
                ((mainForm)mainF).ChangePacketSizeValue(-ByteCount);
        }

		/// <summary>
		/// When focus leaves, short hex input is left-padded with zeros to full width, e.g. "1F"
		/// becomes "0000001F" when MaxLength is 8. Empty text stays empty.
		/// </summary>
		void TextBoxWasLeaved(object sender, EventArgs e)
		{
			string colVal = textBox.Text;
			if (string.IsNullOrEmpty(colVal))
				return;
			switch (State)
			{
				case "one_wire_filter":
					if (colVal.Length < 12)
						textBox.Text = colVal.PadLeft(12, '0');
					return;
				case "can_mask":
				case "can_header":
					switch (textBox.MaxLength)
					{
						case 4:
							if (colVal.Length < 4)
								textBox.Text = colVal.PadLeft(4, '0');
							return;
						case 8:
							if (colVal.Length < 8)
								textBox.Text = colVal.PadLeft(8, '0');
							return;
					}
					return;
			}
		}
		#endregion
		void TextBoxLostFocus(object sender, System.EventArgs e)
		{
			//надо перерисовать адрес сервера
			if (VarIdObject.Id == VarId.SERVER_PRIMARY || VarIdObject.Id == VarId.SERVER_SECONDARY)
				mainForm.CurrentInterraction.MyTrafficCalculator.SetTwoServersActiveFlag();
		}
		#endregion

		/// <summary>
		/// The 1-wire path performs a read-modify-write: it reads the current packet from the
		/// device, replaces only this filter's slot, and writes the packet back, so other filters
		/// keep the values stored on the device.
		/// </summary>
		public override void WriteButtonClick()
		{
			try
			{	// если тип контролла - одно из значений для 1wire датчиков
				if (State == "one_wire_filter")//
				{
					//мы будем записывать данные по одному фильтру. Для начала проверим, указан ли id фильтра.
					if (FilterID == -1)
					{
						mainForm.AddToLog("Не удалось записать параметр id=" + TrackerVarId + ". Идентификатор фильтра не задан или задан некорректно");
						return;
					}
					//надо получить и показаниия этих данных, для верности.
					VarIdClass mytfrVarReceived = GetValue();//переменная на форме, мы знаем ее id. I/O не требуется.
					if (mytfrVarReceived == null)
					{
						mainForm.AddToLog("Не удалось записать параметр id=" + TrackerVarId + ". Текущее значение этого элемента на форме было нулевым");
						return;
					}
					VarIdClass deviceVarValid = mainForm.CurrentInterraction.RequestParamValue(mytfrVarReceived.Id, true, true);
					if (deviceVarValid == null)
					{
						mainForm.AddToLog("Не удалось записать параметр id=" + TrackerVarId + ". Значение, пришедшее из терминала, было нулевым");
						return;
					}
					List<Byte> deviceValArr = deviceVarValid.GetBytes();
					const int validPacketSize = 50;
					const int validOneWirePacketSize = validPacketSize + 14;
					// The device reply has to be 64 bytes: the 50-byte packet plus 14 more bytes,
					// which are cut off before writing.
					if (deviceValArr.Count != validOneWirePacketSize)
					{
						mainForm.AddToLog("Не удалось записать параметр id=" + TrackerVarId + ". Длина переменных была некорректна");
						mainForm.AddToLog(string.Format("deviceValArr.Count={0}", deviceValArr.Count));
						return;
					}
					// устанавливаю флаги записи
					deviceValArr[0] = (byte)(oneWirePacketLabel % 256); //флаг контрольного блока
					deviceValArr[1] = (byte)(oneWirePacketLabel / 256); //контрольного блока
					//прокатываю туда-сюда значение 1wire фильтра
					byte[] tempArray = PutValueToArray(deviceValArr.ToArray());
					if (tempArray != null)
						deviceValArr = tempArray.ToList();
					//обрезаю все, что после контрольного блока
					deviceValArr.RemoveRange(validPacketSize, validOneWirePacketSize - validPacketSize);
					//устанавливаю полученное значение
                    deviceVarValid.SetByteArrayData(deviceValArr.ToList());

					mainForm.CurrentInterraction.SetParamValue(deviceVarValid, true);
					return;
				}
				// For a password shorter than 4 characters, writing is blocked while authorization
				// is enabled. The state comes from the KEY_AUTH combo box on the Common tab, or is
				// read from the device instead when one is connected and
				// AuthRequired(AuthState.RnoW) returns false.
				if (mainForm.CurrentInterraction.IsFort114MWithAuth && VarIdObject.Id == VarId.PASS && textBox.TextLength < 4)
				{
					bool authOn = (mainForm.GetTabPage(TabPages.Common)?.GetProperTabItems(false).
					   Find(x => x.VarIdObject.Id == VarId.KEY_AUTH) as FCcomboBox).GetSelectedValue() != 0;
					if (mainForm.CurrentInterraction.DeviceConnected)
						if (!mainForm.CurrentInterraction.AuthRequired(AuthState.RnoW))
							authOn = mainForm.CurrentInterraction.RequestParamValue(VarId.KEY_AUTH_READ, true, true).GetUIntData() != 0;
					if (authOn)
						{ MessageBox.Show("При включенной функции авторизации в конфигурации должен быть установлен пароль длиной 4 или более символов. Запись отменена.", "Внимание!"); return; }
				}

				mainForm.CurrentInterraction.SetParamValue(GetValue(), true);
			}
			catch (Exception Ex)
			{
				mainForm.AddToLog("При записи в терминал единичной переменной " + TrackerVarId + " произошла ошибка: " + Ex.ToString());
			}
		}

		/// <summary>
		/// Returns null when the item is hidden, is an internal parameter that is not shown, or has
		/// no label. Each call creates a new text box, so every later method acts on the box from
		/// the latest call.
		/// </summary>
		public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
		{
			TableLayoutPanel retPan = null;
			try
			{
				#region Инициализация переменных
				if (!IsVisible)
					return null;

				if (ForInternalBuild && (!mainForm.CurrentInterraction.ShowInternalParamEra))
					return null;
                if (ForInternalBuild114m && (!mainForm.CurrentInterraction.ShowInternalParam114m))
                    return null;
                if (ForInternalBuild114plus && (!mainForm.CurrentInterraction.ShowInternalParam114plus))
                    return null;

				retPan = base.GetControl(hideReadWriteButtons);
				if (retPan == null)
				{
					mainForm.AddToLog("Контролл " + TrackerVarId + " из базового класса пришел нулевым");
					return null;
				}

				// Keeps the text of the previous box so it survives the rebuild.
				string defValue = textBox.Text;

				textBox = new TextBox();
				textBox.Name = "text" + TrackerVarId;
				if (mainForm.CurrentInterraction.DeviceConnected)
					textBox.Text = string.Empty;
				else
				{
					// Offline, the box gets the default value (terminal name for PRODUCT, firmware
					// URL for FBOS) whenever one is defined and differs from the previous text;
					// otherwise the previous text is kept.
					if (defValue != DefaultValue && DefaultValue != string.Empty)
					{
						if (VarIdObject.Id == VarId.PRODUCT)
							textBox.Text = mainForm.CurrentInterraction.FortType?.TerminalName;
						else
						{
							if (VarIdObject.Id == VarId.FBOS)
								textBox.Text = mainForm.CurrentInterraction.FortType?.FirmwareURL;
							else
								textBox.Text = DefaultValue;
						}
					}
					else
						textBox.Text = defValue;
				}

				if (Panel_Height != 0)
				{
					textBox.AutoSize = false;
					textBox.Size = new System.Drawing.Size(ItemPanelDataWidth, Panel_Height);
				}
				else
					textBox.Width = this.ItemPanelDataWidth;
				if (TvarLength > 0)
					textBox.MaxLength = TvarLength;
				textBox.Dock = DockStyle.Left;
				if (ReadOnly || FakeVar)
					textBox.ReadOnly = true;

				if (!string.IsNullOrEmpty(State))
				{
					switch (State)
					{
						case "password":
							textBox.UseSystemPasswordChar = true;
							break;
                        case "one_wire_filter":
                            textBox.CharacterCasing = CharacterCasing.Upper;
							textBox.MaxLength = 12;
                            break;
						case "can_mask":
						case "can_header":
							// Two hex digits per byte of the variable length.
							textBox.MaxLength = TvarLength * 2;
							textBox.CharacterCasing = CharacterCasing.Upper;
							break;
						case "coordinates":
							textBox.MaxLength = 11;
							break;
					}
				}

				#region Подключение обработчиков событий
				// Handlers are attached to the newly created box; the previous box keeps its own
				// handlers.
				textBox.KeyDown += new KeyEventHandler(TextBoxKeyDown);
				textBox.KeyPress += new KeyPressEventHandler(TextBoxKeyPress);
				textBox.TextChanged += new EventHandler(TextBoxTextChanged);
				textBox.Leave += new EventHandler(TextBoxWasLeaved);
				textBox.LostFocus += new EventHandler(TextBoxLostFocus);
				textBox.EnabledChanged += new System.EventHandler(TextBoxEnabledChanged);
				#endregion
				#endregion

				if (TrackerVarLabel == null)
				{
					mainForm.AddToLog("У переменной " + TrackerVarId + " нет названия, она не была создана.");
					return null;
				}

				if (ItemPanelInvert == "true")
				{
					retPan.Controls.Add(textBox);
					retPan.Controls.Add(TrackerVarLabel);
				}
				else
				{
					retPan.Controls.Add(TrackerVarLabel);
					retPan.Controls.Add(textBox);
				}

				if (TrackerVarUnits != null)
					retPan.Controls.Add(TrackerVarUnits);

				if 	(!string.IsNullOrEmpty(TrackerVarId) && (!hideReadWriteButtons))
				{
					switch (State)
					{
						case "password":
						// Password and read-only fields get only a Read button; fake variables get
						// neither button.
						case "readonly":
							retPan.Controls.Add(ReadButton);
							break;
						default:
							if (!FakeVar) 
							{ 
							retPan.Controls.Add(ReadButton); 
							retPan.Controls.Add(WriteButton); 
							}
							break;
					}
				}
				ItemPanel = retPan;
				if (!hideReadWriteButtons)
					retPan.Tag = new PanelState(retPan);
				return retPan;
			}
			catch (Exception Ex)
			{
				mainForm.AddToLog("Произошла ошибка при формировании контролла с id=" + TrackerVarId + ": " + Ex.ToString());
				return null;
			}
		}

		/// <summary>
		/// Restores the same defaults that GetControl uses offline before the base class clears the
		/// rest.
		/// </summary>
		public override void ClearParam()
		{
			if (VarIdObject.Id == VarId.PRODUCT)
				textBox.Text = mainForm.CurrentInterraction.FortType?.TerminalName;
			else
				if (VarIdObject.Id == VarId.FBOS)
			        textBox.Text = mainForm.CurrentInterraction.FortType?.FirmwareURL;
				else
					textBox.Text = DefaultValue;
			base.ClearParam();
		}

		public override void UpdateDependence()
		{
			// Skipped while Deattached is set, so a text change made by UpdateDep does not set off
			// the dependency update again.
			if (DominantDependences.Count == 0 || Deattached)
				return;
			foreach (Dependence dep in DominantDependences)
			{
				if (dep.DependsOnTabItem != null)
					UpdateDep(dep);
			}
		}

		void UpdateDep(Dependence dep)
		{
			if (string.IsNullOrEmpty(dep.What))
				return;
			switch (dep.What)
			{
				case "Checked":
					if (dep.DependsOnTabItem != null)
					{
						bool b = false;
						if (dep.ImportantValue == "true")
							b = true;
						// The dependency source is cast to CheckBox; the rule applies when its
						// checked state equals ImportantValue ("true" or anything else meaning
						// false).
						CheckBox c = (CheckBox)dep.DependsOnTabItem.GetVarDataControl();
						if (c.Checked == b)
						{
							SetTextEdit(dep);
						}
					}
					break;
				case "SelectedIndex":
					if ((dep.DependsOnTabItem != null) && ((ComboBox)dep.DependsOnTabItem.GetVarDataControl()).SelectedIndex == Convert.ToInt32(dep.ImportantValue))
					{
						SetTextEdit(dep);
					}
					break;
				case "SelectedValue":
					// Unlike the other cases, this one does not check DependsOnTabItem for null;
					// UpdateDependence already skips those.
					if (Convert.ToInt32(((ComboBox)dep.DependsOnTabItem.GetVarDataControl()).SelectedValue) == Convert.ToInt32(dep.ImportantValue))
					{
						if (dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_MAIN ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_BACK ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_GPRS ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_MAIN_NEW ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_BACK_NEW ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_PRIMARY ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_SECONDARY)
						//если мы присваиваем имени протокола значение по умолчанию
						{
							// For protocol selectors, the TextChanged handler is detached and both
							// items are flagged Deattached while the text is set, then everything
							// is restored. This keeps the default text from being handled as a
							// user change.
							DeAttachEvent();
							dep.DependsOnTabItem.Deattached = true;//ставим этот элемент в Deattached режим
							Deattached = true;
						}
						SetTextEdit(dep);
						if (dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_MAIN ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_BACK ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_GPRS ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_MAIN_NEW ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_BACK_NEW ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_PRIMARY ||
							dep.DependsOnTabItem.VarIdObject.Id == VarId.PROTO_SECONDARY)
						{
							AttachEvent();//аттачим событие обратно
							dep.DependsOnTabItem.Deattached = false;//отменяем Deattached mode;
							Deattached = false;
						}
					}
					break;
			}
		}

		void SetTextEdit(Dependence dep)
		{
			ushort LengthVal;
			if (string.IsNullOrEmpty(dep.WhatChange))
				return;
			switch (dep.WhatChange)
			{
				case "Enabled":
                    if (dep.NewValue == "false")
                        textBox.Enabled = false;
                    else
                        textBox.Enabled = true;
					break;
				case "Length":
                    if (string.IsNullOrEmpty(dep.NewValue))
						break;
                    LengthVal = Convert.ToUInt16(dep.NewValue);
					if (State == "can_mask" || State == "can_header")
					{
                        // A length beyond the box's full hex width is ignored.
                        if (LengthVal > (TvarLength * 2))
                            break;
						textBox.MaxLength = LengthVal;
						// Drops the first 4 characters when enough text exists. For example,
						// LengthVal 4 turns "0000ABCD" into "ABCD"; shorter text is only limited
						// by the new MaxLength.
						if (textBox.Text.Length >= (LengthVal + 4))
							textBox.Text = textBox.Text.Substring(4, LengthVal);
					}
                    break;
				case "URL":
				case "NTPURL":
                    // "---" and "___" mean the rule leaves the current text unchanged.
                    if (dep.NewValue != "---")
						textBox.Text = dep.NewValue;
                    break;
				case "Text":
                    if (dep.NewValue != "___")
						textBox.Text = dep.NewValue;
                    break;
                case "Visible":
                    break;
			}
		}

        /// <summary>
        /// Matches only 1-wire filter items whose FilterID equals the decimal number passed in.
        /// </summary>
        public override bool IsNeededControl(string number)
        {
            if (State != "one_wire_filter")
                return false;

            if (Convert.ToInt32(number) == FilterID)
                return true;
            return false;
        }

		public override void AttachEvent()//аттачим событие обратно
		{
			textBox.TextChanged += new EventHandler(DominantElementWasChanged);
		}

		public override void DeAttachEvent()
		{
			textBox.TextChanged -= new EventHandler(DominantElementWasChanged);
		}

		public override Control GetVarDataControl()
		{
			return textBox;
		}

		// установка такого статуса
		public override void SetStateValue(string val)
		{
			try
			{
				// For the http_error_code marker, 65535 is shown as a dash instead of the number.
				if ((this.Marker == "http_error_code")&&(val=="65535"))
                   textBox.Text = "——";
				else
					textBox.Text = val;
				// These markers also copy the value into the label, with a placeholder text when
				// the value is empty.
				if (Marker == "runtime" || Marker == "cfg_state")
				{
					if (string.IsNullOrEmpty(val))
						TrackerVarLabel.Text = "Неизвестно";
					else
						TrackerVarLabel.Text = val;
				}

				SetBackColor(CorrectReadedColor);
			}
			catch (Exception Ex)
			{
				mainForm.AddToLog("Ошибка при присвоении статуса переменной id=" + TrackerVarId + ": " + Ex.ToString());
				SetBackColor(IncorrectReadedColor);
			}
		}
		
		#region optical traffic transform result getter and setter

		/// <summary>
		/// Expects a value and its unit separated by a single space, e.g. "12.5 MB", and puts the
		/// unit into the units label.
		/// </summary>
		public void SetTrafficCalcResult(string res)
		{
			string[] pair = res.Split(new char[] { ' ' });	// первый состоит из объема трафика, второй - размерности
			textBox.Text = pair[0];
			TrackerVarUnits.Text = pair[1];
		}

		public string GetText()
		{
			return this.textBox.Text;
		}

		public void SetText(string text)
		{
			this.textBox.Text = text;
		}
		#endregion
	}
}
