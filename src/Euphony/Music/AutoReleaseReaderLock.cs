/*
 * Releases, on Dispose, a reader lock the caller already acquired, so a using block frees it.
 */
using System;
using System.Threading;

namespace Euphony.Music
{
	public class AutoReleaseReaderLock : IDisposable
	{
		ReaderWriterLock	_rwLock;

		public AutoReleaseReaderLock(ReaderWriterLock rwLock)
		{
			this._rwLock = rwLock;
		}

		public void Dispose()
		{
			_rwLock.ReleaseReaderLock();
		}
	}
}
