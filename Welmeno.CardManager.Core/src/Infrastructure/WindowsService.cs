using System.ComponentModel;
using System.ServiceProcess;

namespace Welmeno.CardManager.Infrastructure
{
	/// <summary>
	/// Service for manipulation with windows services.
	/// </summary>
	public class WindowsService: IWindowsService
	{
		#region Construc/Dispose
		
		public WindowsService()
		{
		}
		#endregion

		
		/// <summary>
		/// Returns the state of the given service name.
		/// </summary>
		/// <param name="serviceName">Name of the windows service.</param>
		/// <returns>Textual state of the service.</returns>
		public string GetServiceState(string serviceName)
		{
			ServiceController service;
			try
			{
				// An invalid name throws ArgumentException here and is reported as not installed.
				service = new ServiceController(serviceName);
			}
			catch (System.ArgumentException)
			{
				return "not installed";
			}
			
			using (service)
			{
				ServiceControllerStatus status;
				try
				{
					// request status from Windows, and refresh local cached status
					service.Refresh();
					status = service.Status;
				}
				catch (Win32Exception ex)
				{
					// Errors are returned as text, so callers always get a string.
					return "Error: " + ex.Message;
				}
				catch (System.InvalidOperationException)
				{
					return "not installed";
				}

				switch (status)
				{
					case ServiceControllerStatus.Running:
						return "running";

					case ServiceControllerStatus.Stopped:
						return "stopped";

					case ServiceControllerStatus.Paused:
						return "paused";

					case ServiceControllerStatus.StopPending:
						return "stopping";

					case ServiceControllerStatus.StartPending:
						return "starting";

					case ServiceControllerStatus.ContinuePending:
						return "continue pending";

					case ServiceControllerStatus.PausePending:
						return "pause pending";

					default:
						// Reached only for status values not listed above.
						return "status Changing";
				}
			}
		}
	}
}
