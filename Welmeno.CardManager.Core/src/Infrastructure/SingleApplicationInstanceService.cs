/*
 * Detects whether this is the first running instance. It creates a named mutex on the first
 * CheckFirstInstance call and holds it until Dispose. The result is cached, so later calls return
 * the same answer without touching the mutex. After Dispose, the next call creates a new mutex.
 */
using Castle.Core.Logging;

using Welmeno.Castle.Extensions.Aspects;

using System;
using System.Threading;

namespace Welmeno.CardManager.Infrastructure
{
    /// <summary>
    /// Ensures that the application has only single instance on one machine.
    /// </summary>
    [LoggingAspect]
    public class SingleApplicationInstanceService : ISingleApplicationInstanceService, IDisposable
    {
        #region Constants
        
		/// <summary>
		/// Application identifier.
		/// </summary>
		private const string ApplicationIdentifier = @"Local\Welmeno.CardManager.Infrastructure.SingleApplicationInstanceService.Mutex";
       
		#endregion

        #region Construc/Dispose
		
		public SingleApplicationInstanceService()
		{
			isFirstInstance = false;
			Logger = NullLogger.Instance;
		}

		#endregion

		#region Locked Properties

		/// <inheritdoc/>
		public ILogger Logger { get; set; }

		#endregion

        #region Locked Functions
		
		/// <inheritdoc/>
		public bool CheckFirstInstance()
		{
			if (mutex == null)
			{
				bool createdNew;
				// The Local\ prefix puts the name in the current session's namespace. With
				// initiallyOwned true, the creating instance owns the mutex. createdNew is false
				// when another process already holds that name.
				mutex = new Mutex(true,
				                  ApplicationIdentifier,
				                  out createdNew);

				isFirstInstance = createdNew;

				GC.KeepAlive(mutex);
			}

			return isFirstInstance;
		}
		
		/// <inheritdoc/>
		public void Dispose()
		{
			if (mutex != null)
			{
				mutex.Dispose();
				mutex = null;

				isFirstInstance = false;
			}
		}
		#endregion

		#region Variables
		
		private bool isFirstInstance;
		private Mutex mutex;
        #endregion
    }
}
