/*
 * Describes a configuration file for a block upload. It reads two hardware-version bytes at
 * offsets 1 and 2 and records the file length. Once BlockSize is set, it serves 1-based blocks,
 * reopening the file for each read.
 */
using System.Collections.Generic;
using System.IO;

namespace Protocols
{
	internal class ConfigurationFileInfo
	{
		private string _fileName;

		private ushort _blockSize;

		public byte[] HwVersion { get; private set; }
		public uint FileSize { get; private set; }
		public ushort BlockSize
		{
			get { return _blockSize; }
			set
			{
				_blockSize = value;
				// Ceiling division: 1000 bytes at 256 per block gives 3+1 = 4 blocks. 1024 bytes
				// gives 4+1, and the zero remainder then drops it to 4.
				BlockCount = (ushort)(FileSize / _blockSize + 1);
				if (FileSize % _blockSize == 0)
					BlockCount--;
			}
		}
		public ushort BlockCount { get; private set; }

		public ConfigurationFileInfo(string fileName)
		{
			_fileName = fileName;
			using (var fileStream = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				fileStream.Seek(1, SeekOrigin.Begin);
				HwVersion = new byte[2];
				fileStream.Read(HwVersion, 0, 2);
			}
			FileSize = (uint)new FileInfo(fileName).Length;
		}

		internal IEnumerable<byte> GetBlockData(int blockNumber)
		{
			int count = BlockSize;
			int start = (blockNumber - 1) * BlockSize;
			// The last block is shortened. Block 4 of a 1000-byte file starts at 768 and reads 232
			// bytes instead of 256.
			if (start + count > FileSize)
				count = (int)(FileSize - start);

			// FileShare.ReadWrite lets the file be read while another process has it open for
			// writing.
			FileStream fileStream = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			if (start > 0)
				fileStream.Seek(start, SeekOrigin.Begin);

			var data = new byte[count];
			fileStream.Read(data, 0, count);
			fileStream.Close();
			return data;
		}

		internal bool HasMoreData(int blockNumber)
		{
			return FileSize > (blockNumber - 1) * BlockSize;
		}
	}	
}
