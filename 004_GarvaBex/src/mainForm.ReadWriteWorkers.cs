/*
 * Reads configuration values from a connected terminal into the form's tab controls and writes the
 * collected values back. It also handles cancelling, reports whether the program is busy, and
 * checks interface settings for conflicts after a read. Reading walks the unique tab items in
 * order and requests each shown item's value by its tracker id, with special handling for split
 * periods, server host and APN combo boxes, and the password-auth selector. Writing walks the
 * uniqueParams dictionary, can resume from the last written parameter, and splits the same
 * combined values back into device parameters. The read and write bodies re-invoke themselves on
 * the UI thread when called from another thread, and they share state through CurrentInterraction
 * flags, the cancellation token sources, uniqueParams and MainProgressBar.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VelteVik;
using System.Threading;
using FortProtocols;
using ObvaTro;

namespace GarvaBex
{
	public partial class mainForm : Form
	{
		/// <summary>
		/// Reads every unique tab item in order, with the progress bar ranging from 0 to the item
		/// count. Each iteration has its own try block, so a failing variable is logged and the
		/// loop moves on to the next item.
		/// </summary>
		private async System.Threading.Tasks.Task ReadBackgroundWorker_DoWorkAsync(object sender, DoWorkEventArgs e)
		{
			// When called off the UI thread, the method runs itself through Invoke and blocks on
			// Wait until that task completes, so all control access below happens on the form's
			// thread.
			if (this.InvokeRequired) 
			{
				Func<System.Threading.Tasks.Task> currentMethod = () => ReadBackgroundWorker_DoWorkAsync(sender, e);
				((System.Threading.Tasks.Task)this.Invoke(currentMethod)).Wait();
				return;
			}

			List<FCtabItem> properTabItems = MainTabControl.GetUniqueProperTabsList();

			CurrentInterraction.ConfiguratorActivity = FCinterractionType.ReadFromDevice;
			MainProgressBar.SetMinMaxAndValue(0, properTabItems.Count, 0);
			for (int i = 0; i < properTabItems.Count; ++i)
			{
				try
				{
					// An error flagged by the interaction layer is turned into a simulated click
					// on the cancel button. The flag is cleared afterwards, so the click fires
					// once for each flagged error.
					if (CurrentInterraction.ReadingWasCanceledOnError)
					{
						CancelRWButton.PerformClick();
						CurrentInterraction.ReadingWasCanceledOnError = false;
					}

					// Cancellation ends the whole loop rather than skipping one item, and it
					// resets the cancel button and the activity state.
					if (ReadBackgroundWorker.CancellationPending)
					{
						CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
						CancelRWButton.Enabled = false;
						CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
						break;
					}
					// A lost connection also stops the whole read, because every later request
					// would need the device.
					if (!CurrentInterraction.DeviceConnected)
					{
						CurrentInterraction.ShowNotConnected();
						CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
						break;
					}

					//обновление переменных производится только для отображаемых переменных
					if (properTabItems[i].ShowPanel == false)
					{
						continue;
					}

					// These subtab pages are looked up on each pass and are used only by the
					// server and APN cases below.
					FCtabPage MonitoringTranportServersTabPage = GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);
					FCtabPage NetworkGSMPage = GetSubtabPage(TabPages.Networks, SubtabPages.GSM);
                    VarIdClass val;
                    // Only the listed ids get custom handling. Every other item goes to the
                    // default branch, which requests the value by its TrackerVarId.
                    switch ((int)properTabItems[i].VarIdObject.Id)
					{
						// Periods 16, 18, 26 and 28 are stored on the device as two 16-bit parts,
						// with the high part kept in 604, 605, 606 and 607. The combined value is
						// written into the tab control.
						case 16:
							val = await StickASNperiodAsync(16, 604);
							if (val != null)
								MainTabControl.SetValue(val, true);
							break;
						case 18:
							val = await StickASNperiodAsync(18, 605);
							if (val != null)
								MainTabControl.SetValue(val, true);
							break;
						case 26:
							val = await StickASNperiodAsync(26, 606);
							if (val != null)
								MainTabControl.SetValue(val, true);
							break;
						case 28:
							val = await StickASNperiodAsync(28, 607);
							if (val != null)
								MainTabControl.SetValue(val, true);
							break;
						case 70019:
							// Server host combo boxes are filled only when their panel is shown.
							// SetServer loads the value for the given server id.
							FCcomboBox TempComboBox = (FCcomboBox)MonitoringTranportServersTabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.HOST_NAME_SERVER_1 && x.ShowPanel);
							TempComboBox.SetServer(VarId.HOST_NAME_SERVER_1);
							break;
		               	case 70020:
							FCcomboBox TempComboBox2 = (FCcomboBox)MonitoringTranportServersTabPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.HOST_NAME_SERVER_2 && x.ShowPanel);
							TempComboBox2.SetServer(VarId.HOST_NAME_SERVER_2);
							break;
						case 70034:
							// The auth selector is not read from the device directly; it is
							// derived from two device values. A user value of 0 gives 0. User
							// 11235 with password 37042 gives 1. User 11235 with password 0 gives
							// 2. Any other pair gives 3, for example user 11235 with password 5.
							VarIdClass avarDefUsr = await CurrentInterraction.RequestParamValueAsync(VarId.adjPassDefUsr, true);
							uint UsrAuthOn = avarDefUsr.GetUIntData();
							VarIdClass avarDefPsw = await CurrentInterraction.RequestParamValueAsync(VarId.adjPassDefPsw, true);
							uint PswAuthOn = avarDefPsw.GetUIntData();
							
							int PasswordAuthOn = UsrAuthOn == 0 ? 0 : (UsrAuthOn == 11235 && PswAuthOn == 37042 ? 1 : (UsrAuthOn == 11235 && PswAuthOn == 0 ? 2 : 3));

							// The selector is found on the Common tab by its TvarName, and it is
							// coloured as correctly read after its value is set.
							FCcomboBox CurrentComboBox = (FCcomboBox)GetTabPage(TabPages.Common)?.GetProperTabItems(false).Find(x => x.TvarName == "PASS_AUTH");
							CurrentComboBox.SetSelectedVal(PasswordAuthOn.ToString());
							CurrentComboBox.SetBackColor(FCtabItem.CorrectReadedColor);

							break;
						case 7:
							// For each APN slot the raw APN is requested and shown first, then the
							// matching GSM combo box sets its APN. The pairs are 7→70051,
							// 511→70053, 246→70052 and 515→70054.
							RequestAndShowParam(VarId.adjGSM_APN, false);
							FCcomboBox tempComb = (FCcomboBox)NetworkGSMPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == (VarId)70051 && x.ShowPanel);
							tempComb.SetApn((VarId)70051);
							break;
						case 511:
							RequestAndShowParam(VarId.adjGSM_APN2, false);
							FCcomboBox tempComb2 = (FCcomboBox)NetworkGSMPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == (VarId)70053 && x.ShowPanel);
							tempComb2.SetApn((VarId)70053);
							break;
						case 246:
							RequestAndShowParam(VarId.adjGSM_APN3, false);
							FCcomboBox tempComb3 = (FCcomboBox)NetworkGSMPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == (VarId)70052 && x.ShowPanel);
							tempComb3.SetApn((VarId)70052);
							break;
						case 515:
							RequestAndShowParam(VarId.adjGSM_APN4, false);
							FCcomboBox tempComb4 = (FCcomboBox)NetworkGSMPage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == (VarId)70054 && x.ShowPanel);
							tempComb4.SetApn((VarId)70054);
							break;
						default:
							// Only items with a tracker id that are not buttons, fake variables,
							// helpers or smooth params are requested. Any other item is just
							// counted in the progress.
							if (properTabItems[i].TrackerVarId != string.Empty && properTabItems[i].Type != TypeEnums.ItemType.Button && !properTabItems[i].FakeVar && properTabItems[i].HelperTo == string.Empty && !properTabItems[i].SmoothParam)
							{
								if (properTabItems[i].VarIdObject.Id == VarId.adjExtDev)
								{
									ReadBackgroundWorker.ReportProgress(i + 1);
									ReadBackgroundWorker.ReportProgress(i - 1);
								}

								// TrackerVarId holds the id as decimal text. Text that cannot be
								// converted throws, and the catch below logs it.
								await RequestAndShowParamAsync((VarId)(Convert.ToInt32(properTabItems[i].TrackerVarId)), false);
							}
							break;
					}
					// The geofence list is rebuilt once the last geofence variable has been read,
					// so it sees the whole set of geofence values.
					if (properTabItems[i].VarIdObject.Id == GeofenceHelper.LastGeoVarId)
					{
						FillGeoListAndAddToAlg();
					}
					// The reported value is the number of items handled so far, not a percentage.
					ReadBackgroundWorker.ReportProgress(i + 1);
				}
				catch (Exception ex)
				{
					// After logging, the activity is reset but the loop still goes on to the next
					// item.
					AddToLog(string.Format("В процессе чтения с терминала переменной {0} произошла ошибка: {1}", properTabItems[i].TrackerVarId, ex.ToString()));
					CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
				}
			}
		}

		/// <summary>
		/// Reads a period stored as a low 16-bit part in mainParam and, on firmware whose main
		/// version is at least ASNswVersion, a high part in secondParam. It returns high × 65536 +
		/// low under mainParam's id. It returns null if either read is null or has fewer than 2
		/// bytes.
		/// </summary>
		VarIdClass StickASNperiod(int mainParam, int secondParam)
		{
			VarIdClass readedMainParam = CurrentInterraction.RequestParamValue((VarId)mainParam, true, true);
			if (readedMainParam == null) 
				return null;

			uint mainPartOfParameter;
			if (readedMainParam.GetBytes().Count >= 2)
			{
				mainPartOfParameter = readedMainParam.GetUIntData();
			}
			else return null;

			if (CurrentInterraction.SoftWareVersion.Main >= ASNswVersion)
			{
				VarIdClass readedSecParam = CurrentInterraction.RequestParamValue((VarId)secondParam, true, true);
				if (readedSecParam == null)
					return null;

				uint secondPartOfParameter;
				if (readedSecParam.GetBytes().Count >= 2)
				{
					secondPartOfParameter = readedSecParam.GetUIntData();
				}
				else return null;

				// For example, a high part of 1 and a low part of 4464 give 65536 + 4464 = 70000.
				mainPartOfParameter = secondPartOfParameter * 65536 + mainPartOfParameter;
			}

			VarIdClass stickyParam = new VarIdClass((VarId)mainParam);
			stickyParam.SetUIntData(mainPartOfParameter);
			return stickyParam;
		}

		/// <summary>
		/// Async version of StickASNperiod with the same null and length rules. This is the version
		/// the read loop awaits.
		/// </summary>
		async System.Threading.Tasks.Task<VarIdClass> StickASNperiodAsync(int mainParam, int secondParam)
		{
			VarIdClass readedMainParam = await CurrentInterraction.RequestParamValueAsync((VarId)mainParam, true);
			if (readedMainParam == null)
				return null;

			uint mainPartOfParameter;
			if (readedMainParam.GetBytes().Count >= 2)
			{
				mainPartOfParameter = readedMainParam.GetUIntData();
			}
			else return null;

			if (CurrentInterraction.SoftWareVersion.Main >= ASNswVersion)
			{
				VarIdClass readedSecParam = await CurrentInterraction.RequestParamValueAsync((VarId)secondParam, true);
				if (readedSecParam == null)
					return null;

				uint secondPartOfParameter;
				if (readedSecParam.GetBytes().Count >= 2)
				{
					secondPartOfParameter = readedSecParam.GetUIntData();
				}
				else return null;

				mainPartOfParameter = secondPartOfParameter * 65536 + mainPartOfParameter;
			}

			VarIdClass stickyParam = new VarIdClass((VarId)mainParam);
			stickyParam.SetUIntData(mainPartOfParameter);
			return stickyParam;
		}

		/// <summary>
		/// Handles read progress. ProgressPercentage carries an item count from the read loop,
		/// matching the bar's 0-to-count range.
		/// </summary>
		private void ReadBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			MainProgressBar.SetValue(e.ProgressPercentage);
			MainProgressBar.SetValue(e.ProgressPercentage - 1);
		}

		/// <summary>
		/// Cancels only the first active operation, checked in this order: token-based read,
		/// token-based write, reading from file, writing to file. The token sources are disposed
		/// and set to null, which is what ProgramIsBusy checks, so the program counts as free again
		/// right away.
		/// </summary>
		private void CancelButton_Clicked(object sender, EventArgs e)
		{
			CurrentInterraction.ContinueOperation = false;
			if (readCancelationToken != null)
			{
				CurrentInterraction.ReadingWasCanceledByButton = true;
				readCancelationToken.Cancel();
				readCancelationToken.Dispose();
				readCancelationToken = null;
				CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
			}
			else if (writeCancelationToken != null)
			{
				CurrentInterraction.WritingWasCanceledByButton = true;
				writeCancelationToken.Cancel();
				writeCancelationToken.Dispose();
				writeCancelationToken = null;
				CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
			}
			else if (this.readFromFileBackgroundWorker.IsBusy)
			{
				CurrentInterraction.ReadingFromFileWasCanceled = true;
				this.readFromFileBackgroundWorker.CancelAsync();
			}
			else if (this.writeToFileBackgroundWorker.IsBusy)
			{
				this.writeToFileBackgroundWorker.CancelAsync();
				CurrentInterraction.WritingToFileWasCanceled = true;
			}

			MainProgressBar.Clear();

			SkipReadWarnings = false;
		}

		/// <summary>
		/// Handles cancelling for the BackgroundWorker-based operations. Unlike
		/// CancelButton_Clicked, it checks every worker and requests cancellation on each busy one.
		/// The work loops only see the request when they next check CancellationPending.
		/// </summary>
		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				CurrentInterraction.ContinueOperation = false;
				if (ReadBackgroundWorker.IsBusy)
				{
					CurrentInterraction.ReadingWasCanceledByButton = true;
					this.ReadBackgroundWorker.CancelAsync();
					CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
				}

				if (WriteBackgroundWorker.IsBusy)
				{
					this.WriteBackgroundWorker.CancelAsync();
					CurrentInterraction.WritingWasCanceledByButton = true;
					CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
				}

				if (readFromFileBackgroundWorker.IsBusy)
				{
					CurrentInterraction.ReadingFromFileWasCanceled = true;
					this.readFromFileBackgroundWorker.CancelAsync();
				}

				if (writeToFileBackgroundWorker.IsBusy)
				{
					this.writeToFileBackgroundWorker.CancelAsync();
					CurrentInterraction.WritingToFileWasCanceled = true;
				}
				
				MainProgressBar.Clear();

				SkipReadWarnings = false;
			}
			catch (Exception ex)
			{
				AddToLog("При нажатии кнопки Отмена произошла ошибка: " + ex.ToString());
			}
		}

		/// <summary>
		/// The program counts as busy while any worker is running or while a read or write token
		/// source exists.
		/// </summary>
		private bool ProgramIsBusy()
		{
			if (ReadBackgroundWorker.IsBusy || readCancelationToken != null) return true;
			if (WriteBackgroundWorker.IsBusy || writeCancelationToken != null) return true;
			if (readFromFileBackgroundWorker.IsBusy) return true;
			if (writeToFileBackgroundWorker.IsBusy) return true;

			return false;
		}

		/// <summary>
		/// Returns true after showing the message, so the caller can drop the requested action.
		/// </summary>
		private bool ShowErrorIfBusy()
		{
			if (ProgramIsBusy())
			{
				MessageBox.Show("Программа занята, повторите попытку позже.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				return true;
			}

			return false;
		}

		/// <summary>
		/// The progress bar and cancel button are reset on every completion, whether the read
		/// finished or not. The recalculation runs only when the read is not marked unfinished:
		/// dependences first, then traffic, then both conflict checks.
		/// </summary>
		private void ReadBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			MainProgressBar.Clear();
			CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
			CancelRWButton.Enabled = false;
			
			if (!CurrentInterraction.ReadNotFinished)
			{
				MainTabControl.UpdateDependences();
				CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
				CurrentInterraction.MyTrafficCalculator.SetPeriodValues();
				CurrentInterraction.MyTrafficCalculator.PacketSize = CurrentPacketSize;
				CurrentInterraction.MyTrafficCalculator.HideLabel();
				CurrentInterraction.MyTrafficCalculator.CalculateTraffic();
				this.FindConflict();
				this.FindCanConflict();
				this.IsAnyConflictExists();
			}

			CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;

			SkipReadWarnings = false;
		}

		/// <summary>
		/// Sets Conflict when at least two of three interfaces are in reader modes: RS232 in
		/// Matrix; RS485 in BioSmart, Matrix or CardReader; 1-Wire in RFIDmatrix. For example,
		/// RS232 Matrix with RS485 CardReader is a conflict, while RS232 Matrix alone is not.
		/// </summary>
		private void FindConflict()
		{
			bool rs232IsMatrix = FCcomboBox.GetRs232Mode() == RS232Mode.Matrix;
			bool rs485IsReader;
			switch (FCcomboBox.GetRs485Mode())
			{
                case RS485Mode.BioSmart:
                case RS485Mode.Matrix:
                case RS485Mode.CardReader:
                    rs485IsReader = true;
                    break;

                default:
                    rs485IsReader = false;
                    break;
            }
			bool OneWireIsMATRUM = FCcomboBox.Get1WireMode() == OneWireMode.RFIDmatrix;

			Conflict = rs232IsMatrix && rs485IsReader || rs232IsMatrix && OneWireIsMATRUM || rs485IsReader && OneWireIsMATRUM;
		}

		/// <summary>
		/// Sets CanConflict when at least two of these hold: RS232 is in CANlog, RS485 is in
		/// CANlog, or the CAN mode is anything other than Can.
		/// </summary>
		private void FindCanConflict()
		{
			bool rs232IsCANlog = FCcomboBox.GetRs232Mode() == RS232Mode.CANlog;
			bool rs485IsCANlog = FCcomboBox.GetRs485Mode() == RS485Mode.CANlog;
			bool CanIsCANXlog = FCcomboBox.GetCanMode() != CanMode.Can;
			
			CanConflict = rs232IsCANlog && rs485IsCANlog || rs232IsCANlog && CanIsCANXlog || rs485IsCANlog && CanIsCANXlog;
		}

		/// <summary>
		/// The RS/1-Wire conflict is reported first. If both conflicts exist, only that message is
		/// shown and the method returns true.
		/// </summary>
		private bool IsAnyConflictExists()
		{
			if (Conflict)
			{
				MessageBox.Show("Обнаружены конфликты в конфигурации интерфейсов RS/1-Wire. Для корректной работы терминала необходимо исправить их.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return true;
			}

			if (CanConflict)
			{
				MessageBox.Show("Обнаружены конфликты в конфигурации CAN/CANXlog. Для корректной работы терминала необходимо исправить их.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Token-based write. CAN components are written first, and only when CAN filters are
		/// supported; a failed WriteAll ends the whole write. The uniqueParams entries are written
		/// after that. The progress maximum covers both the unique params and the component items.
		/// </summary>
		private void WriteAllParams(CancellationToken token, IProgress<int> progress)
		{
			if (InvokeRequired)
			{
				MethodInvoker currentMethod = delegate { WriteAllParams(token, progress); };
				Invoke(currentMethod);
				return;
			}

			//если прервалась запись себе вытаскиваем из словаря место, где это случилось
			int position = 0;
			// Resuming applies only to Fort114-series devices, and only when an earlier write is
			// unfinished and ContinueOperation is still set.
			if (CurrentInterraction.WriteNotFinished && CurrentInterraction.ContinueOperation && CurrentInterraction.IsFort114Series)
			{
				// The resume position is the index of the entry whose value id matches
				// LastWrittenParam. Skip keeps that entry, so the last written parameter is
				// written again.
				position = uniqueParams.ToList().IndexOf(uniqueParams.First(x => x.Value.SumValue.Id == CurrentInterraction.LastWrittenParam));
			}

			if (position < 0) position = 0;

			int uniqueParamsCount = uniqueParams.Count;

			int itemsForWriteCount = MainTabControl.CountUserControlsItemsForWrite;
			MainProgressBar.SetMinMaxAndValue(0, uniqueParamsCount + itemsForWriteCount, position);
			
			CurrentInterraction.WriteNotFinished = true;
			CurrentInterraction.ConfiguratorActivity = FCinterractionType.WriteToDevice;

			object Locker = new object();
			
			int index = position;

			foreach (FCcomponent component in MainTabControl.GetComponentsList())
			{
				if (token.IsCancellationRequested)
				{
					CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
					CancelRWButton.Enabled = false;
					CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
					return;
				}

				if (component.ComponentType == ComponentType.TerminalCAN)
				{
					if (CurrentInterraction.CANFiltersSupported)
					{
						if (!component.WriteAll(token))
						{
							return;
						}
					}
				}
			}

			// The bar value after the component writes is the base for progress reports. For
			// example, a base of 10, position 0 and three params written gives a report of 13.
			int percent = MainProgressBar.GetValue();

			try
			{
				// The field itself is replaced by the remaining tail, so after a resumed write
				// uniqueParams holds only the entries from position onward.
				uniqueParams = uniqueParams.Skip(position).ToDictionary(x => x.Key, x => x.Value);
				foreach (var pair in uniqueParams)
				{
					try
					{
						// A write error flagged by the interaction layer clicks cancel but keeps
						// WriteNotFinished true, so a later write can resume.
						if (CurrentInterraction.WritingWasCanceledOnError)
						{
							CancelRWButton.PerformClick();
							CurrentInterraction.WriteNotFinished = true;
						}

						if (token.IsCancellationRequested)
						{
							CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
							CancelRWButton.Enabled = false;
							CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
							return;
						}
						lock (Locker)
						{
							if (!CurrentInterraction.DeviceConnected)
							{
								MessageBox.Show("В процессе записи данных терминал отключился. Часть данных не была записана.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
								CurrentInterraction.WriteNotFinished = true;
								return;
							}
						}

						// Server host names and the extended protocol version are skipped here but
						// still counted, so the completion check below can still match.
						if (pair.Value.SumValue.Id == VarId.HOST_NAME_SERVER_1 || pair.Value.SumValue.Id == VarId.HOST_NAME_SERVER_2 || pair.Value.SumValue.Id == VarId.PROTOCOL_VERSION_EXT)
						{
							index++;
							continue;
						}
	
						if (pair.Value.SumValue != null)
						{
							switch (pair.Value.Id)
							{
								case "16":
									ParseAndSetASNperiod(pair.Value.SumValue, 604);
									break;

								case "18":
									ParseAndSetASNperiod(pair.Value.SumValue, 605);
									break;

								case "26":
									ParseAndSetASNperiod(pair.Value.SumValue, 606);
									break;

								case "28":
									ParseAndSetASNperiod(pair.Value.SumValue, 607);
									break;

								// Turns the auth selector back into two device values. A selector
								// of 0 writes 0 and 0. A selector of 1 writes 11235 and 37042. Any
								// other value, such as 2 or 3, writes 11235 and 0.
								case "70034":
									VarIdClass varDefUsr = new VarIdClass(VarId.adjPassDefUsr);
									VarIdClass varDefPsw = new VarIdClass(VarId.adjPassDefPsw);
									uint requestAuthOn = pair.Value.SumValue.GetUIntData();
									ushort usrData = (ushort)(requestAuthOn != 0 ? 11235 : 0); //значение по умолчанию
									varDefUsr.SetUShortData(usrData);

									ushort pswData = (ushort)(requestAuthOn == 1 ? 37042 : 0);
									varDefPsw.SetUShortData(pswData);

									CurrentInterraction.SetParamValue(varDefUsr, true);
									CurrentInterraction.SetParamValue(varDefPsw, true);
									break;

								default:
									CurrentInterraction.SetParamValue(pair.Value.SumValue, false);
									break;
							}
						}
						
						// The count only rises on success or on a skip. An exception jumps past
						// it, which leaves the write marked unfinished.
						index++;
						if (progress != null) progress.Report(percent + index - position);
					}
					catch (Exception ex)
					{
						AddToLog(string.Format("При записи в терминал переменной {0} произошла ошибка: {1}", pair.Value.Id, ex.ToString()));
					}
				}

				// The write counts as complete only when every remaining entry was written or
				// skipped. In that case both the unfinished flag and ContinueOperation are
				// cleared.
				if (index - position == uniqueParams.Count)
				{
					CurrentInterraction.WriteNotFinished = false;
					CurrentInterraction.ContinueOperation = false;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Не удалось записать конфигурацию в терминал.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				AddToLog("Не удалось записать конфигурацию в терминал. Произошла ошибка: " + ex.ToString());
				CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
			}
		}

		private void WriteAllParamsBn_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Writes uniqueParams using the same resume, skip, auth and period rules as
		/// WriteAllParams, but without the CAN component pass and without the Fort114 resume
		/// condition. On Uveos terminals outside internal builds, it also skips the two driver-key
		/// parameters.
		/// </summary>
		private void WriteBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (this.InvokeRequired)
			{
				MethodInvoker currentMethod = delegate { WriteBackgroundWorker_DoWork(sender, e); };
				this.Invoke(currentMethod);
				return;
			}

			//если прервалась запись себе вытаскиваем из словаря место, где это случилось
			int position = 0;
			if (CurrentInterraction.WriteNotFinished && CurrentInterraction.ContinueOperation)
			{
				position = uniqueParams.ToList().IndexOf(uniqueParams.First(x => x.Value.SumValue.Id == CurrentInterraction.LastWrittenParam));
			}
			if (position < 0) position = 0;

			int uniqueParamsCount = uniqueParams.Count;
			// Here the progress maximum is the unique params count alone, because no component
			// items are written.
			MainProgressBar.SetMinMaxAndValue(0, uniqueParamsCount, position);

			CurrentInterraction.WriteNotFinished = true;
			CurrentInterraction.ConfiguratorActivity = FCinterractionType.WriteToDevice;

			object Locker = new object();

			int index = position;
			try
			{
				uniqueParams = uniqueParams.Skip(position).ToDictionary(x => x.Key, x => x.Value);
				foreach (var pair in uniqueParams)
				{
					try
					{
						if (CurrentInterraction.WritingWasCanceledOnError)
						{
							CancelRWButton.PerformClick();
							CurrentInterraction.WriteNotFinished = true;
						}
						if (this.WriteBackgroundWorker.CancellationPending)
						{
							CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
							CancelRWButton.Enabled = false;
							//выходим из WriteBackgroundWorker
							CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
							return;
						}
						lock (Locker)
						{
							if (!CurrentInterraction.DeviceConnected)
							{
								MessageBox.Show("В процессе записи данных терминал отключился. Часть данных не была записана.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
								CurrentInterraction.WriteNotFinished = true;
								return;
							}
						}

						if (pair.Value.SumValue.Id == VarId.HOST_NAME_SERVER_1 ||
							pair.Value.SumValue.Id == VarId.HOST_NAME_SERVER_2 ||
							pair.Value.SumValue.Id == VarId.PROTOCOL_VERSION_EXT)
						{
							index++;
							continue;
						}

						if (CurrentInterraction.IsUveosTerminal && !InternalBuild)
						{
							if (pair.Value.SumValue.Id == VarId.adjMsd_DriverKey || 
								pair.Value.SumValue.Id == VarId.adjMsd_DriverKeyExpired)
							{
								index++;
								continue;
							}
						}

						if (pair.Value.SumValue != null)
						{
							switch (pair.Value.Id)
							{
								case "16":
									ParseAndSetASNperiod(pair.Value.SumValue, 604);
									break;

								case "18":
									ParseAndSetASNperiod(pair.Value.SumValue, 605);
									break;

								case "26":
									ParseAndSetASNperiod(pair.Value.SumValue, 606);
									break;

								case "28":
									ParseAndSetASNperiod(pair.Value.SumValue, 607);
									break;

								case "70034":
									VarIdClass varDefUsr = new VarIdClass(VarId.adjPassDefUsr);
									VarIdClass varDefPsw = new VarIdClass(VarId.adjPassDefPsw);
									uint requestAuthOn = pair.Value.SumValue.GetUIntData();
									ushort usrData = (ushort)(requestAuthOn != 0 ? 11235 : 0); //значение по умолчанию
									varDefUsr.SetUShortData(usrData);

									ushort pswData = (ushort)(requestAuthOn == 1 ? 37042 : 0);
									varDefPsw.SetUShortData(pswData);

									CurrentInterraction.SetParamValue(varDefUsr, true);
									CurrentInterraction.SetParamValue(varDefPsw, true);
									break;

								default:
									// When a plain write fails on an RS485 channel, the device is
									// disconnected.
									if (!CurrentInterraction.SetParamValue(pair.Value.SumValue, false))
									{
										if (CurrentInterraction.ChannelType == ObvaTro.FortChanneltype.RS485)
										CurrentInterraction.CurrentDevice.GetDevice().Disconnect();
									}
									break;
							}
						}
						index++;
						if (WriteBackgroundWorker.WorkerReportsProgress)
						{
							WriteBackgroundWorker.ReportProgress(index);
						}
					}
					catch (Exception ex)
					{
						AddToLog(string.Format("При записи в терминал переменной {0} произошла ошибка: {1}", pair.Value.Id, ex.ToString()));
					}
				}

				// Unlike WriteAllParams, this keeps ContinueOperation as it is when the write
				// completes.
				if (index - position == uniqueParams.Count) CurrentInterraction.WriteNotFinished = false;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Не удалось записать конфигурацию в терминал.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				AddToLog("Не удалось записать конфигурацию в терминал. Произошла ошибка: " + ex.ToString());
			}
		}

		/// <summary>
		/// Splits a combined period back into device values, the reverse of StickASNperiod. Four or
		/// more bytes are read as a 32-bit value, and two or three bytes as a 16-bit value in
		/// machine byte order. The low 16 bits go to sumVal's id and the high 16 bits go to
		/// secondParamId. For example, 70000 is sent as 4464 and 1.
		/// </summary>
		private bool ParseAndSetASNperiod(VarIdClass sumVal, int secondParamId)
		{
			try
			{
				List<byte> bytes = sumVal.GetBytes();
				uint completeParam;
				if (bytes.Count >= 4)
				{
					completeParam = BitConverter.ToUInt32(bytes.ToArray(), 0);
				}
				else if (bytes.Count >= 2)
				{
					completeParam = BitConverter.ToUInt16(bytes.ToArray(), 0);
				}
				else
				{
					AddToLog("Не удалось записать параметры " + sumVal.Id.ToString() + " и " + secondParamId.ToString());
					return false;
				}

				VarIdClass valueToSend = new VarIdClass(sumVal.Id);
				ushort value1 = (ushort)(completeParam & 65535);
				valueToSend.SetUShortData(value1);
				CurrentInterraction.SetParamValue(valueToSend, true);
				// On older firmware only the low part is sent, so any bits above 65535 are
				// dropped.
				if (CurrentInterraction.SoftWareVersion.Main >= mainForm.ASNswVersion)
				{
					VarIdClass valueToSend2 = new VarIdClass((VarId)secondParamId);
					ushort value2 = (ushort)(completeParam / 65536);
					valueToSend2.SetUShortData(value2);
					CurrentInterraction.SetParamValue(valueToSend2, true);
				}
				return true;
			}
			catch(Exception ex)
			{
				AddToLog(ex.ToString() ?? "");
				// Returns false on any exception, after logging it, and also when there are fewer
				// than 2 bytes.
				return false;
			}
		}

		/// <summary>
		/// Handles write progress. The reported value is the running item index from the write
		/// loop, not a percentage.
		/// </summary>
		private void WriteBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			MainProgressBar.SetValue(e.ProgressPercentage);
			MainProgressBar.SetValue(e.ProgressPercentage - 1);
		}
	}
}
