/*
 * Wraps Microsoft.Win32 registry access in string-based operations. Callers name a hive and a
 * subkey path, and each public method opens the base key and the subkey for that one call and
 * disposes both through using blocks. OpenKey returns null for a missing subkey, and each public
 * method turns that into false, an empty list, null or an exception. Values are read back as
 * strings and written only as REG_SZ.
 */
using System.Collections.Generic;

using Castle.Core.Logging;

using Microsoft.Win32;

using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Infrastructure
{
	/// <summary>
	/// Provides methods for working with registry.
	/// </summary>
	[LoggingAspect]
	public class RegistryService : IRegistryService
	{
		#region Construc/Dispose
		
		public RegistryService()
		{
			Logger = NullLogger.Instance;
		}
		
		#endregion

		#region Locked Properties

		/// <inheritdoc/>
		public ILogger Logger { get; set; }

		#endregion

		#region Private Methods

		/// <summary>
		/// Opens registry hive.
		/// </summary>
		/// <param name="hiveName">Name of registry hive.</param>
		/// <exception cref="System.InvalidOperationException">Hive not found. Exception because internal problem.</exception>
		/// <returns>Registry hive.</returns>
		private RegistryKey OpenHive(string hiveName)
		{
			Guard.ThrowIfNullOrEmpty(
				hiveName, nameof(hiveName));

			RegistryHive registryHive;
			// Parsing ignores case and uses the enum member names. So currentuser or LocalMachine
			// work, while HKEY_LOCAL_MACHINE fails and throws InvalidOperationException.
			if (!System.Enum.TryParse<RegistryHive>(
				                hiveName,
				                ignoreCase: true,
				                out registryHive))
			{
				throw new System.InvalidOperationException(
					$"Hive not found. hiveName='{hiveName}'");
			}

			//https://msdn.microsoft.com/en-us/library/microsoft.win32.registrykey.openbasekey(v=vs.110).aspx
			RegistryKey hive = RegistryKey.OpenBaseKey(registryHive,
			                                            RegistryView.Default);

			if (hive == null)
			{
				throw new System.InvalidOperationException(
					$"Hive not found. hiveName=NULL");
			}

			return hive;
		}

		/// <summary>
		/// Opens registry key.
		/// </summary>
		/// <param name="hive">Registry hive.</param>
		/// <param name="keyName">Name of registry key.</param>
		/// <param name="writable">Open this key for write or not.</param>
		/// <returns>Registry key - nullable.</returns>
		private RegistryKey OpenKey(RegistryKey hive, string keyName, bool writable)
		{
			Guard.ThrowIfNull(
				hive, nameof(hive));
			Guard.ThrowIfNullOrEmpty(
				keyName, nameof(keyName));

			// OpenSubKey returns null when the subkey is missing instead of throwing, and the
			// callers rely on that null.
			return hive.OpenSubKey(keyName,
			                                     writable: writable);
		}

		#endregion
		
		/// <inheritdoc/>
		public bool ExistKey(string hiveName, string keyName)
		{
			Guard.ThrowIfNullOrEmpty(
				hiveName, nameof(hiveName));
			Guard.ThrowIfNullOrEmpty(
				keyName, nameof(keyName));

			using (RegistryKey hive = OpenHive(hiveName))
			{
				using (RegistryKey key = OpenKey(hive, keyName, writable: false))
				{
					return key != null;
				}
			}
		}

		/// <inheritdoc/>
		public bool SetKey(string hiveName, string keyName)
		{
			Guard.ThrowIfNullOrEmpty(
				hiveName, nameof(hiveName));
			Guard.ThrowIfNullOrEmpty(
				keyName, nameof(keyName));

			using (RegistryKey hive = OpenHive(hiveName))
			{
				// CreateSubKey opens the key if it already exists and creates any missing parent
				// keys, so the call succeeds for both new and existing paths.
				using (RegistryKey key = hive.CreateSubKey(keyName))
				{
					return key != null;
				}
			}
		}

		/// <inheritdoc/>
		public List<string> GetSubkeyNames(string hiveName, string keyName)
		{
			Guard.ThrowIfNullOrEmpty(
				hiveName, nameof(hiveName));
			Guard.ThrowIfNullOrEmpty(
				keyName, nameof(keyName));

			List<string> result = new List<string>();
			using (RegistryKey hive = OpenHive(hiveName))
			{
				using (RegistryKey key = OpenKey(hive,
				                                                keyName,
				                                                writable: false))
				{
					// A missing key yields an empty list, not null.
					string[] names = key?.GetSubKeyNames();

					if (names != null)
					{
						result.AddRange(names);
					}
				}
			}

			return result;
		}

		/// <inheritdoc/>
		public bool ExistValue(string hiveName, string keyName, string name, string value)
		{
			// Only value is checked here; GetValue validates the other arguments.
			Guard.ThrowIfNull(
				value, nameof(value));

			string currentValue = GetValue(hiveName, keyName, name);
			if (currentValue == null)
			{
				return false;
			}

			// Comparison is ordinal and case-sensitive against GetValue's string form. A
			// multi-string value therefore matches only its entries joined with "; ".
			return currentValue == value;
		}

		/// <inheritdoc/>
		public string GetValue(string hiveName, string keyName, string name)
		{
			Guard.ThrowIfNullOrEmpty(
				hiveName, nameof(hiveName));
			Guard.ThrowIfNullOrEmpty(
					keyName, nameof(keyName));
			// Unlike hiveName and keyName, name goes through ThrowIfNull rather than
			// ThrowIfNullOrEmpty. An empty name addresses the key's default value.
			Guard.ThrowIfNull(name, nameof(name));
			
			using (RegistryKey hive = OpenHive(hiveName))
			{
				using (RegistryKey key = OpenKey(hive, keyName, writable: false))
				{
					if (key == null)
					{
						//neni klic, vraci se null
						return null;
					}

					// GetValue without options expands environment variables in REG_EXPAND_SZ
					// data, so the ExpandString branch returns the expanded text.
					object value = key?.GetValue(name);

					if (value == null)
					{
						//neni hodnota, vraci se null
						return null;
					}

					RegistryValueKind currentValueKind = key.GetValueKind(name);

					if (currentValueKind == RegistryValueKind.String)
					{
						return value.ToString();
					}

					if (currentValueKind == RegistryValueKind.MultiString)
					{
						// A REG_MULTI_SZ holding entries a and b becomes "a; b".
						string[] array = value as string[];

						return array == null? null: string.Join("; ", array);
					}

					if (currentValueKind == RegistryValueKind.ExpandString)
					{
						return value.ToString();
					}

					if (currentValueKind == RegistryValueKind.Binary)
					{
						// Bytes 0x01 0xAB become "01 AB": BitConverter gives 01-AB, and the dashes
						// are then replaced by spaces.
						return System.BitConverter.ToString((byte[])value).
							Replace("-", " ");
					}

					// DWord, QWord and any other kind not handled above end here with
					// InvalidOperationException.
					throw new System.InvalidOperationException(
						"Unexpected RegistryValueKind. currentValueKind='"
						+ currentValueKind.ToString() + "'");
				}
			}
		}

		/// <inheritdoc/>
		public bool SetValue(string hiveName, string keyName, string name, string value)
		{
			Guard.ThrowIfNullOrEmpty(
				hiveName, nameof(hiveName));
			Guard.ThrowIfNullOrEmpty(
				keyName, nameof(keyName));
			Guard.ThrowIfNull(name, nameof(name));
			Guard.ThrowIfNull(value, nameof(value));

			using (RegistryKey hive = OpenHive(hiveName))
			{
				using (RegistryKey key = OpenKey(hive, keyName, writable: true))
				{
					if (key == null)
					{
						throw new System.InvalidOperationException(
							$@"Key not found. hiveName='{hiveName}', keyName='{keyName}', name='{name}', value='{value}'");
					}

					//tohle je podle https://msdn.microsoft.com/en-us/library/bb427044(v=vs.110).aspx
					key.SetValue(name,
					             value,
					             RegistryValueKind.String);
					// The value is written as REG_SZ, replacing any earlier value and kind under
					// that name. The method either returns true or throws.
					return true;
				}
			}
		}
	}
}
