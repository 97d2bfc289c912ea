/*
 * Holds bytes, a target path and whether that path is absolute, for a file write that
 * Utilities.SaveFile defers.
 */
using iBoxDB.LocalServer;
using UnityEngine;

namespace Evvezo.ACM
{
	public class SafeDataSave
	{
		public byte[] data;
		public string filePath;
		public bool isAbsolutePath;
		
		public SafeDataSave(byte[] _data, string _filePath, bool _isAbsolutePath)
		{
			data = _data;
			filePath = _filePath;
			isAbsolutePath = _isAbsolutePath;
		}

		public SafeDataSave()
		{
		}
	}
}
