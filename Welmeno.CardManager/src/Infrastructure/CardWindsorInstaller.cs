/*
 * Sets up the card library, registers its file, card and reader services in Windsor, and adapts
 * NLog to the library's ILog logging interface. Install first applies the library settings, whose
 * card family filter comes from GetSupportedCardFamily: an app setting when present and parseable,
 * otherwise the value tied to the application type. The NLogLoggerFactory handed to the library
 * creates NLogLogger wrappers, which check the level on the wrapped NLog logger before forwarding
 * each call.
 */
using System;
using System.Configuration;

using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.Setting;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Infrastructure
{
	public class CardWindsorInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			ConfigureCardLibrary();

			container.Register(Component.For<IFileService>()
			                   .ImplementedBy<FileService>()
			                   .LifestyleSingleton());

			// Transient: each resolve of ICardService creates a new CardService, unlike the shared
			// file and reader services.
			container.Register(Component.For<ICardService>()
			                   .ImplementedBy<CardService>()
			                   .LifestyleTransient());

			container.Register(Component.For<IReaderService>()
			                   .ImplementedBy<ReaderService>()
			                   .LifestyleSingleton());
		}

		/// <summary>
		/// The AssemblyConfig instance is not stored; only the fluent calls on it are made. The PIN
		/// language is fixed here, while the card family filter varies with configuration.
		/// </summary>
		private void ConfigureCardLibrary()
		{
			// Determine supported card family
			var supportedCardFamily = GetSupportedCardFamily();

			// Configure card library
			new AssemblyConfig()
				.SetCardFamilyFiltr(supportedCardFamily)
				.SetPinLanguageId(PinLanguageId.CyrillicSerbian)
				.UseLogging(new NLogLoggerFactory());
		}

		/// <summary>
		/// Returns the card family from the SupportedCardFamily app setting, falling back to
		/// AppTypeTools.GetCardFamilyByAppType() when the setting is missing, empty or unparseable,
		/// or when reading it throws. The default is computed before the try block, so an exception
		/// from AppTypeTools is not caught here and reaches the caller.
		/// </summary>
		private CardFamily GetSupportedCardFamily()
		{
			// Default card family by application type
			var defaultCardFamily = AppTypeTools.GetCardFamilyByAppType();

			// Any exception while reading or parsing the setting, such as one from a malformed
			// configuration file, is swallowed by the empty catch and yields the default.
			try
			{
				// Determine supported card family form configration file
				// Helpula for development
				var supportedConfigurationParam = ConfigurationManager.AppSettings["SupportedCardFamily"];

				// If that param dont exist, determine supported card family by application type
				if(string.IsNullOrEmpty(supportedConfigurationParam))
				{
					return defaultCardFamily;
				}

				// Parse supported card family from configration file param
				if(Enum.TryParse(supportedConfigurationParam,
				                 true,
				                 out CardFamily supportedCardFamilyFromFile))
				{
					// Parsing ignores letter case, so a member name in any casing matches;
					// Enum.TryParse also accepts a numeric string, even one no member defines,
					// while an unknown name fails and falls through to the default.
					return supportedCardFamilyFromFile;
				}
			}
            catch
			{
                // Ignore errors, return default value
			}

			// If nothing from upper is executed, determine supported card family by application type
			return defaultCardFamily;
		}
	}

	/// <summary>
	/// Supplies NLog-backed loggers to the card library; the generic and Type overloads both name
	/// the logger by the type's full name, so they give the same NLog logger name for the same
	/// type.
	/// </summary>
	public class NLogLoggerFactory : ILogFactory
	{
		public virtual ILog Create<T>()
		{
			return new NLogLogger(NLog.LogManager.GetLogger(typeof(T).FullName));
		}

		public virtual ILog Create(System.Type type)
		{
			return new NLogLogger(NLog.LogManager.GetLogger(type.FullName));
		}

		/// <summary>
		/// Uses the name exactly as given, so the logger name need not be tied to any type.
		/// </summary>
		public ILog Create(string name)
		{
			return new NLogLogger(NLog.LogManager.GetLogger(name));
		}
	}

	/// <summary>
	/// Wraps one NLog logger and checks the matching level before each call, so a disabled level
	/// does no work beyond the check.
	/// </summary>
	public class NLogLogger : ILog
	{
		private readonly NLog.ILogger logger;

		/// <summary>
		/// Rejects a null logger through Guard.ThrowIfNull, so every later call can use the field
		/// without a null check.
		/// </summary>
		public NLogLogger(NLog.ILogger logger)
		{
			Guard.ThrowIfNull(logger, nameof(logger));

			this.logger = logger;
		}

		#region ILog Members

		/// <summary>
		/// The level flags are read from the NLog logger on every call rather than cached, so level
		/// changes in the NLog configuration take effect at once.
		/// </summary>
		public bool IsDebugEnabled
		{
			get { return logger.IsDebugEnabled; }
		}

		public bool IsErrorEnabled
		{
			get { return logger.IsErrorEnabled; }
		}

		public bool IsFatalEnabled
		{
			get { return logger.IsFatalEnabled; }
		}

		public bool IsInfoEnabled
		{
			get { return logger.IsInfoEnabled; }
		}

		public bool IsWarnEnabled
		{
			get { return logger.IsWarnEnabled; }
		}

		public void Debug(string message)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(message);
			}
		}

		/// <summary>
		/// The factory delegate is only invoked when debug is enabled, so building an expensive
		/// message costs nothing at a disabled level.
		/// </summary>
		public void Debug(System.Func<string> messageFactory)
		{
			if (IsDebugEnabled)
			{
				logger.Debug(messageFactory());
			}
		}

		/// <summary>
		/// NLog takes the exception first, so the arguments are passed in reverse order of this
		/// method's parameters.
		/// </summary>
		public void Debug(string message, System.Exception exception)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(exception, message);
			}
		}

		/// <summary>
		/// Formatting is left to NLog; no string is built here.
		/// </summary>
		public void DebugFormat(string format, params object[] args)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(format, args);
			}
		}

		public void DebugFormat(System.Exception exception, string format, params object[] args)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(exception, format, args);
			}
		}

		/// <summary>
		/// The format provider controls culture-specific formatting of the args, for example the
		/// decimal separator used for numbers.
		/// </summary>
		public void DebugFormat(System.IFormatProvider formatProvider, string format, params object[] args)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(formatProvider, format, args);
			}
		}

		public void DebugFormat(System.Exception exception, System.IFormatProvider formatProvider, string format, params object[] args)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(exception, formatProvider, format, args);
			}
		}

		public void Error(string message)
		{
			if(IsErrorEnabled)
			{
				logger.Error(message);
			}
		}

		public void Error(System.Func<string> messageFactory)
		{
			if (IsErrorEnabled)
			{
				logger.Error(messageFactory());
			}
		}

		public void Error(string message, System.Exception exception)
		{
			if(IsErrorEnabled)
			{
				logger.Error(exception, message);
			}
		}

		public void ErrorFormat(string format, params object[] args)
		{
			if(IsErrorEnabled)
			{
				logger.Error(format, args);
			}
		}

		public void ErrorFormat(System.Exception exception, string format, params object[] args)
		{
			if(IsErrorEnabled)
			{
				logger.Error(exception, format, args);
			}
		}

		public void ErrorFormat(System.IFormatProvider formatProvider, string format, params object[] args)
		{
			if(IsErrorEnabled)
			{
				logger.Error(formatProvider, format, args);
			}
		}

		public void ErrorFormat(System.Exception exception, System.IFormatProvider formatProvider, string format, params object[] args)
		{
			if(IsErrorEnabled)
			{
				logger.Error(exception, formatProvider, format, args);
			}
		}

		public void Fatal(string message)
		{
			if(IsFatalEnabled)
			{
				logger.Fatal(message);
			}
		}

		/// <summary>
		/// Fatal messages go through the same enabled check, so a disabled fatal level also skips
		/// the factory call.
		/// </summary>
		public void Fatal(System.Func<string> messageFactory)
		{
			if (IsFatalEnabled)
			{
				logger.Fatal(messageFactory());
			}
		}

		public void Fatal(string message, System.Exception exception)
		{
			if(IsFatalEnabled)
			{
				logger.Fatal(exception, message);
			}
		}

		public void FatalFormat(string format, params object[] args)
		{
			if(IsFatalEnabled)
			{
				logger.Fatal(format, args);
			}
		}

		public void FatalFormat(System.Exception exception, string format, params object[] args)
		{
			if(IsFatalEnabled)
			{
				logger.Fatal(exception, format, args);
			}
		}

		public void FatalFormat(System.IFormatProvider formatProvider, string format, params object[] args)
		{
			if(IsFatalEnabled)
			{
				logger.Fatal(formatProvider, format, args);
			}
		}

		public void FatalFormat(System.Exception exception, System.IFormatProvider formatProvider, string format, params object[] args)
		{
			if(IsFatalEnabled)
			{
				logger.Fatal(exception, formatProvider, format, args);
			}
		}

		public void Info(string message)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(message);
			}
		}

		public void Info(System.Func<string> messageFactory)
		{
			if (IsDebugEnabled)
			{
				logger.Debug(messageFactory());
			}
		}

		public void Info(string message, System.Exception exception)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(exception, message);
			}
		}

		public void InfoFormat(string format, params object[] args)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(format, args);
			}
		}

		public void InfoFormat(System.Exception exception, string format, params object[] args)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(exception, format, args);
			}
		}

		public void InfoFormat(System.IFormatProvider formatProvider, string format, params object[] args)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(formatProvider, format, args);
			}
		}

		public void InfoFormat(System.Exception exception, System.IFormatProvider formatProvider, string format, params object[] args)
		{
			if(IsDebugEnabled)
			{
				logger.Debug(exception, formatProvider, format, args);
			}
		}

		public void Warn(string message)
		{
			if(IsWarnEnabled)
			{
				logger.Warn(message);
			}
		}

		public void Warn(System.Func<string> messageFactory)
		{
			if (IsWarnEnabled)
			{
				logger.Warn(messageFactory());
			}
		}

		public void Warn(string message, System.Exception exception)
		{
			if(IsWarnEnabled)
			{
				logger.Warn(exception, message);
			}
		}

		public void WarnFormat(string format, params object[] args)
		{
			if(IsWarnEnabled)
			{
				logger.Warn(format, args);
			}
		}

		public void WarnFormat(System.Exception exception, string format, params object[] args)
		{
			if(IsWarnEnabled)
			{
				logger.Warn(exception, format, args);
			}
		}

		public void WarnFormat(System.IFormatProvider formatProvider, string format, params object[] args)
		{
			if(IsWarnEnabled)
			{
				logger.Warn(formatProvider, format, args);
			}
		}

		/// <summary>
		/// Forwards all four arguments in NLog's order, exception first and format provider second.
		/// </summary>
		public void WarnFormat(System.Exception exception, System.IFormatProvider formatProvider, string format, params object[] args)
		{
			if(IsWarnEnabled)
			{
				logger.Warn(exception, formatProvider, format, args);
			}
		}

		#endregion
	}
}
