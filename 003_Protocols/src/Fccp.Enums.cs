/*
 * Byte codes of the upload protocol. Senders cast them to byte, so the numeric values are the wire
 * format and must not change.
 */
namespace Protocols
{
	internal enum AdditionDataBlockType : byte
	{
		//Server -> FORT
		DataTransferCapability = 0x1,
		Configuration = 0x2,
		Firmware = 0x3,
		Command = 0x4,
		CanFilters = 0x5,
		//FORT -> Server
		ConfirmConfiguration = 0x6,
		ConfirmFirmware = 0x7,
		ConfirmCommand = 0x8,
		ConfirmCanFilters = 0x9,
		ConfirmDataTransferCapability = 0xA,
		NotificationForServer = 0xB,
		RequestOfSatusUploadingConfiguration = 0xC,
		SatusUploadingConfiguration = 0xD
	}

	internal enum NotificationCode : byte
	{
		DefaultConfiguration = 0,
		ConfigurationUploadOk = 1,
		ConfigurationAppliedAndRestarted = 2,
		ConfigurationAppliedNeedRestart = 3,
		/// <summary>
		/// Members without an explicit value continue the count, so these two are 4 and 5.
		/// </summary>
		ConfigurationTypeError,
		ConfigurationCrcError
	}
	internal enum StatusUploadingConfigurationCode : byte
	{
		DefaultConfiguration = 0,
		WorkConfiguration = 1,
		Uploaded = 2,
		InProgress = 3
	}
	internal enum UploadingResultCode : byte
	{
		Ok = 0,
		MismatchBlockNumber,
		NeedReload,
		Halt
	}
	internal enum DataTransferCapabilityResultCode : byte
	{
		Ready = 0,
		NotReady,
		NotSupport,
		BadHW,
		ExceedingMaxSize
	}
}
