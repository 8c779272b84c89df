/*
 * Uploads a configuration file to a remote device in numbered blocks over the worker's answer
 * channel. UploadConfiguration loads the file and starts a background loop that repeats the
 * capability request until a confirmation zeroes the retry counter. A Ready confirmation sends
 * block 1, and each ConfirmConfiguration reply sends the next block until the file runs out.
 * Notification and status handlers report results as text through the worker. The held
 * ConfigurationFileInfo is shared state, and an upload counts as in progress while it is non-null.
 */
using FmUtils.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Protocols
{
	internal class AdditionalDataProcessor
	{
		#region Fields
		FortProtocols.Tworker _tworker;
		ConfigurationFileInfo _configurationFile;
		/// <summary>
		/// Retries left for the capability request. The background loop decrements it, and
		/// ConfirmDataTransferCapability sets it to zero to stop the loop.
		/// </summary>
		byte sendCapabilityCounter;
		#endregion Fields

		#region Constructor

		internal AdditionalDataProcessor(FortProtocols.Tworker tworker)
		{
			_tworker = tworker;
		}

		#endregion Constructor

		#region Internal Properties

		/// <summary>
		/// True from UploadConfiguration until a cancel, a terminal notification or the end of the
		/// file clears the held file.
		/// </summary>
		internal bool UploadingInProgress { get { return _configurationFile != null; } }

		#endregion Internal Properties

		#region Internal Methods

		internal void UploadConfiguration(string fileName)
		{
			_configurationFile = new ConfigurationFileInfo(fileName);
			// The request is sent five times, five minutes apart. A counter zeroed by a
			// confirmation is only seen after the current sleep ends.
			sendCapabilityCounter = 5;

			Task.Run(() =>
			{
				while (sendCapabilityCounter > 0)
				{
					SendTransferConfigurationCapability();
					//Ждать 5 мин и посылать запрос еще 5 раз.
					System.Threading.Thread.Sleep(5 * 60 * 1000);
					lock (this)
					{
						// Without this check, a zero set during the sleep would wrap the byte to
						// 255 and restart the retries.
						if (sendCapabilityCounter > 0)
							sendCapabilityCounter--;
					}
				}
			});
		}

		internal void CancelUploadConfiguration()
		{
			_configurationFile = null;
		}

		internal void Notification(NotificationCode notificationCode)
		{
			switch (notificationCode)
			{
				case NotificationCode.DefaultConfiguration:
					// A reset to the default configuration restarts the handshake, but only while
					// an upload is pending.
					if (_configurationFile != null)
						SendTransferConfigurationCapability();
					break;
				case NotificationCode.ConfigurationUploadOk:
					_tworker.RecivedText("ConfigurationUploadOk");
					_configurationFile = null;
					break;
				case NotificationCode.ConfigurationAppliedAndRestarted:
					_tworker.RecivedText("ConfigurationAppliedAndRestarted");
					_configurationFile = null;
					break;
				case NotificationCode.ConfigurationAppliedNeedRestart:
					_tworker.RecivedText("ConfigurationAppliedNeedRestart");
					_configurationFile = null;
					break;
				case NotificationCode.ConfigurationTypeError:
					_tworker.RecivedText("ConfigurationTypeError");
					_configurationFile = null;
					break;
				case NotificationCode.ConfigurationCrcError:
					_tworker.RecivedText("ConfigurationCrcError");
					_configurationFile = null;
					break;
				default:
					break;
			}
		}

		internal void StatusUploadingConfiguration(StatusUploadingConfigurationCode statusUploadingConfigurationCode, 
			ushort lastBlockNumber, ushort totalBlocks)
		{
			switch (statusUploadingConfigurationCode)
			{
				case StatusUploadingConfigurationCode.DefaultConfiguration:
					_tworker.RecivedText("DefaultConfiguration");
					break;
				case StatusUploadingConfigurationCode.WorkConfiguration:
					_tworker.RecivedText("WorkConfiguration");
					break;
				case StatusUploadingConfigurationCode.Uploaded:
					_tworker.RecivedText("ConfigurationUploaded");
					break;
				case StatusUploadingConfigurationCode.InProgress:
					_tworker.RecivedText(string.Format("ConfigurationUploadInProgress ({0}/{1})", lastBlockNumber, totalBlocks));
					break;
				default:
					break;
			}			
		}

		internal void ConfirmConfiguration(UploadingResultCode uploadingResultCode, ushort blockNumber)
		{
			switch (uploadingResultCode)
			{				
				// Both codes continue with the block after the number the device reports, so a
				// mismatch resynchronises on the device's count.
				case UploadingResultCode.Ok:
				case UploadingResultCode.MismatchBlockNumber:
					SendConfigurationBlock(blockNumber + 1);
					break;
				case UploadingResultCode.NeedReload:
					_tworker.RecivedText("ConfigurationUploadAgain");
					// Restarts the whole transfer from the first block.
					SendConfigurationBlock(1);
					break;
				// Halt only reports. The file stays held, so UploadingInProgress remains true.
				case UploadingResultCode.Halt:
					_tworker.RecivedText("ConfigurationUploadHalted");
					break;
				default:
					break;
			}
		}

		internal void ConfirmDataTransferCapability(DataTransferCapabilityResultCode dataTransferCapabilityResultCode, ushort blockSize)
		{
			lock(this)
			{
				sendCapabilityCounter = 0;
			}
			switch (dataTransferCapabilityResultCode)
			{
				case DataTransferCapabilityResultCode.Ready:
					// Copied to a local so that a concurrent cancel cannot null it between the
					// check and the use.
					var configurationFile = _configurationFile;
					if (configurationFile == null) break;
					configurationFile.BlockSize = blockSize;
					SendConfigurationBlock(1);
					break;
				case DataTransferCapabilityResultCode.NotReady:
					_tworker.RecivedText("ConfigurationUploadNotReady");
					break;
				case DataTransferCapabilityResultCode.NotSupport:
					_tworker.RecivedText("ConfigurationUploadNotSupport");
					break;
				case DataTransferCapabilityResultCode.BadHW:
					_tworker.RecivedText("ConfigurationBadHW");
					break;
				case DataTransferCapabilityResultCode.ExceedingMaxSize:
					_tworker.RecivedText("ConfigurationExceedingMaxSize");
					break;
				default:
					break;
			}
		}

		#endregion Internal Methods

		#region Private Methods

		void SendAdditionalDataPacket(List<byte> data)
		{
			// Packet layout: two fixed header bytes, the payload length as a little-endian ushort,
			// the payload, then a CRC16-CCITT over the payload only. The 6 covers header, length
			// and CRC.
			var packet = new List<byte>(6 + data.Count);

			packet.Add((byte)68);
			packet.Add((byte)83);
			packet.AddLittleEndianUShort((ushort)data.Count);
			packet.AddRange(data);
			packet.AddLittleEndianUShort(data.CRC16CCITT());
			_tworker.SendAnswer(packet.ToArray());
		}

		void SendTransferConfigurationCapability()
		{
			// Eight bytes: the request type, the target type, two hardware version bytes and the
			// file size as a little-endian uint.
			var text = new List<byte>(8);

			text.Add((byte)AdditionDataBlockType.DataTransferCapability);
			text.Add((byte)AdditionDataBlockType.Configuration);
			text.AddRange(_configurationFile.HwVersion);
			text.AddLittleEndianUInt(_configurationFile.FileSize);
			SendAdditionalDataPacket(text);
		}

		void SendConfigurationBlock(int blockNumber)
		{
			if (_configurationFile == null) return;
			// Block numbers start at 1. Once a block's start offset reaches FileSize, the upload
			// is finished and the file is dropped. For example, a 1000-byte file in 256-byte
			// blocks ends when block 5 is requested.
			if (_configurationFile.HasMoreData(blockNumber))
			{ 
				var text = new List<byte>();

				text.Add((byte)AdditionDataBlockType.Configuration);
				text.AddLittleEndianUShort((ushort)blockNumber);
				text.AddLittleEndianUShort(_configurationFile.BlockCount);
				text.AddRange(_configurationFile.GetBlockData(blockNumber));
				SendAdditionalDataPacket(text);
			}
			else _configurationFile = null;
		}

		#endregion Private Methods
	}
}
