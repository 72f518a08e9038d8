using System;

namespace UMod
{
	/// <summary>
	/// Represents the result of a load operation after an attempted mod load.
	/// </summary>
	public sealed class ModLoadResult
	{
		/// <summary>
		/// Gets when this mod was fully loaded.
		/// </summary>
		public DateTime LoadTimestamp => loadTimestamp;

		/// <summary>
		/// Gets how long the mod took to load.
		/// </summary>
		public TimeSpan ElapsedLoadTime => elapsedLoadTime;

		/// <summary>
		/// Gets the exception the engine may have encountered while loading the mod.
		/// </summary>
		/// <remarks>
		/// This very rarely will be null post load as the engine will allow a mod to
		/// continue unless a severe exception occured.
		/// </remarks>
		public Exception ThrownException => exception;

		/// <summary>
		/// Gets an error outlining a basic issue the engine encountered when loading a mod.
		/// </summary>
		public ModLoadError Error => error;

		/// <summary>
		/// Gets whether or not the load attempt was successful.
		/// </summary>
		public bool Success => success;

		/// <summary>
		/// Gets a friendly message for the error encountered.
		/// </summary>
		public string Message => ModStatus.GetMessageForStatus(error);

		DateTime loadTimestamp = DateTime.MinValue;
		TimeSpan elapsedLoadTime = TimeSpan.MinValue;
		Exception exception = null;
		ModLoadError error = ModLoadError.UnknownError;
		bool success = false;

		internal ModLoadResult(ModLoadError error, TimeSpan elapsed)
		{
			this.error = error;
			elapsedLoadTime = elapsed;
			success = error == ModLoadError.NoError;

			if (success)
				loadTimestamp = DateTime.Now;
		}

		internal ModLoadResult(ModLoadError error, TimeSpan elapsed, Exception e)
		{
			this.error = error;
			elapsedLoadTime = elapsed;
			exception = e;
			success = error == ModLoadError.NoError;

			if (success)
				loadTimestamp = DateTime.Now;
		}

		internal static readonly ModLoadResult defaultError = new ModLoadResult(ModLoadError.UnknownError, new TimeSpan(0));
	}
}
