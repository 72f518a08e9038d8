namespace UMod.Streaming
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using UMod.Shared;
	using UnityEngine;

	[Serializable]
	public struct DownloadSpeed : IEquatable<DownloadSpeed>
	{
		static readonly Dictionary<DownloadUnit,string> unitStrings = new Dictionary<DownloadUnit, string> 
		{
			{DownloadUnit.Bytes, "Bytes"},
			{DownloadUnit.KiloBytes, "KB/s"},
			{DownloadUnit.MegaBytes, "MB/s"}
		};
		
		decimal speed;
		DownloadUnit unit;

		const int maxHistory = 4;
		const long kiloByteUnit = 1024;
		const long megaByteUnit = 1048576;
		
		// History for averaging speeds, needed because sometimes 
		// a huge spike causes the aggregate speed to underestimate
		// fairly badly
		static readonly List<long> lastSpeeds = new List<long>();
		static DownloadSpeed currentSpeed;
		static DateTime lastTime;
		static long lastBytes;
		
		internal DownloadSpeed (decimal speed, DownloadUnit unit = DownloadUnit.Bytes)
		{
			this.speed = decimal.Round(speed, 2);
			this.unit = unit;
		}

		static DownloadSpeed()
		{
			zero = new DownloadSpeed();
		}
		
		public DownloadUnit Unit
		{
			get
			{
				return this.unit;
			}
		}
		
		public decimal Speed
		{
			get
			{
				return this.speed;
			}
		}
		
		/// <summary>
		/// Returns true if the is the same speed.
		/// </summary>
		/// <param name='other'>
		/// The speed to compare with.
		/// </param>
		public bool Equals(DownloadSpeed other)
		{
			return this.Speed == other.Speed && this.Unit == other.Unit;
		}
		
		/// <summary>
		/// A ToString that shows the unit type by default.
		/// </summary>
		public override string ToString()
		{
			return ToString(true);
		}
		
		/// <summary>
		/// Returns a formatted String
		/// </summary>
		/// <param name='showUnit'>
		/// If true shows the unit in a string
		/// </param>
		public string ToString(bool showUnit)
		{
			if (!showUnit)
				return Speed.ToString();

			return string.Format("{0} {1}", Speed, UnitString(this.unit));
		}
		
		/// <summary>
		/// Get a hash code for this instance.
		/// </summary>
		public override int GetHashCode ()
		{
			return this.unit.GetHashCode() + this.Speed.GetHashCode();
		}
		
		/// <summary>
		/// Determines if the provided object is equal to this instance.
		/// If the object is a DownloadSpeed then <see cref="Equals(DownloadSpeed)"/> is returned,
		/// otherwise the base implementation decides.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is DownloadSpeed) {
				var otherSpeed = (DownloadSpeed)obj;
				return Equals(otherSpeed);
			}
			else {
				return base.Equals(obj);
			}
		}
		
		/// <summary>
		/// Unit string
		/// </summary>
		/// <param name="unit">Unit.</param>
		public static string UnitString(DownloadUnit unit)
		{
			foreach (var kvp in unitStrings)
				if (kvp.Key == unit)
					return kvp.Value;
			
			return "Bytes";
		}

		/// <summary>
		/// Prepares the download speed measurer
		/// </summary>
		public static void StartMeasuring()
		{
			lastSpeeds.Clear();
			currentSpeed = DownloadSpeed.zero;
			lastTime = DateTime.Now;
			lastBytes = 0;
		}

		/// <summary>
		/// Measures the speed and returns a good estimate of 
		/// the current download speed.
		/// </summary>
		/// <returns>The speed.</returns>
		/// <param name="currentBytes">Current bytes.</param>
		public static DownloadSpeed Measure(long currentBytes)
		{
			if (lastBytes == 0)
			{
				lastTime = DateTime.Now;
				lastBytes = currentBytes;
				return currentSpeed;
			}
			
			var timeDiff = DateTime.Now - lastTime;

			if (timeDiff.TotalSeconds == 0)
				return currentSpeed;
			
			var bytesDiff = currentBytes - lastBytes;
			var estSpeed = (long)(bytesDiff / timeDiff.TotalSeconds);
			
			lastSpeeds.Add(estSpeed);
			
			if (lastSpeeds.Count > maxHistory)
			{
				lastSpeeds.RemoveAt(0);
			}
			
			currentSpeed = FromBytesPerSecond (estSpeed);
			
			lastTime = DateTime.Now;
			lastBytes = currentBytes;
			
			return currentSpeed;
		}

		/// <summary>
		/// Measures the speed and returns a good estimate of the current download speed.
		/// Also returns an average of the result.
		/// </summary>
		/// <returns>The speed average.</returns>
		/// <param name="currentBytes">Current bytes.</param>
		public static DownloadSpeed MeasureAverage(long currentBytes)
		{
			// refresh the current speed, ignore the return value since we want the
			// average family of values...
			Measure (currentBytes);
			
			// no history ==> no data
			if (DownloadSpeed.lastBytes == 0 || DownloadSpeed.lastSpeeds.Count == 0)
				return currentSpeed;
			
			// average the history
			long sumOfAll = 0;
			
			foreach (var s in lastSpeeds)
				sumOfAll += s;
			
			long averageOfAll = sumOfAll / lastSpeeds.Count;
			
			return FromBytesPerSecond (averageOfAll);
		}
		
		public static DownloadSpeed FromBytesPerSecond(long bytesPerSecond)
		{
			var unit = DownloadUnit.Bytes;
			var speed = (decimal)bytesPerSecond;
			
			if (bytesPerSecond > DownloadSpeed.megaByteUnit)
			{
				unit = DownloadUnit.MegaBytes;
				speed /= DownloadSpeed.megaByteUnit;
			}
			else if (bytesPerSecond > DownloadSpeed.kiloByteUnit)
			{
				unit = DownloadUnit.KiloBytes;
				speed /= DownloadSpeed.kiloByteUnit;
			}

			return new DownloadSpeed(speed, unit);
		}

		public static DownloadSpeed zero;

	}
	
	abstract class InputStream
	{
		public abstract Stream OpenRead ();

		protected float progress = 0;
	}
	
	sealed class LocalInputStream : InputStream
	{
		public FileInfo TargetFile { get { return this.targetFile; } }
		
		public float CopyProgress { get { return copyProgress; }}
		public bool IsCopying { get { return isCopying; }}

		FileInfo targetFile = null;
		float copyProgress = 0f;

		bool isCopying = false;
	
		public LocalInputStream (FileInfo targetFile)
		{
			if (targetFile == null)
				throw new ArgumentNullException ("targetFile");
		
			this.targetFile = targetFile;
		}
		
		public global::System.Collections.IEnumerator WaitForCopy(FileInfo targetFile)
		{
			if (targetFile == null)
				throw new ArgumentNullException ("targetFile");

			this.isCopying = true;

			using (var fromStream = this.OpenRead())
			{
				using (var toStream = targetFile.Create())
				{
					var copyRoutine = StreamExtensions.CopyToAsync(fromStream, toStream, (progress) => 
					                                {
						copyProgress = Mathf.InverseLerp(0, fromStream.Length, (float)progress);

						if (copyProgress >= 1f)
							this.isCopying = false;
					}, 16);

					while (copyRoutine.MoveNext())
					{
						yield return null;
					}
				}
			}
		}
		
		public override Stream OpenRead ()
		{
			if (!targetFile.Exists)
				return null;
			
			return this.targetFile.Open (FileMode.Open, FileAccess.Read);
		}
	}
	
	sealed class RemoteInputStream : InputStream
	{
		public DownloadSpeed DownloadSpeed { get { return downloadSpeed; }}
		public float DownloadProgress { get { return downloadProgress / 100f; }}
		public bool IsDownloading { get { return isDownloading; }}

		Uri uri = null;
		WebClient remote = new WebClient ();
		LocalInputStream local = null;
		
		DownloadSpeed downloadSpeed = DownloadSpeed.zero;
		float downloadProgress = 0f;
		bool isDownloading = false;
		
		int downloadBytes = 0;

		public RemoteInputStream (Uri uri)
		{
			if (uri == null)
				throw new ArgumentNullException ("uri");
			
			this.uri = uri;
		}

		public void DownloadImmediatley (FileInfo targetFile = null)
		{
			// Without a context the completion event comes on a pool thread, not on this spinning one
			var context = System.Threading.SynchronizationContext.Current;
			System.Threading.SynchronizationContext.SetSynchronizationContext (null);
			var enumerator = WaitForDownload (targetFile);
			
			try {
				while (enumerator.MoveNext ())
					;
			}
			finally {
				System.Threading.SynchronizationContext.SetSynchronizationContext (context);
			}
		}

		public System.Collections.IEnumerator WaitForDownload (FileInfo targetFile = null)
		{
			if (targetFile == null) {
				targetFile = new FileInfo (Path.GetTempFileName ());
			}
			
			downloadProgress = 0f;
			downloadBytes = 0;

			isDownloading = true;
			
			bool isDone = false;
			bool success = false;
			
			remote.DownloadFileCompleted += (object sender, System.ComponentModel.AsyncCompletedEventArgs args) =>
			{
				success = args.Error == null && !args.Cancelled;
				isDone = true;
				isDownloading = false;
			};
			
			remote.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs args) =>
			{
				downloadProgress = args.ProgressPercentage;
				downloadBytes += (int)args.BytesReceived;
				downloadSpeed = DownloadSpeed.MeasureAverage (args.BytesReceived);
			};

			DownloadSpeed.StartMeasuring ();
			remote.DownloadFileAsync (uri, targetFile.FullName);
			
			while (!isDone)
				yield return null;
			
			if (success && targetFile.Exists)
				local = new LocalInputStream (targetFile);
		}
		
		public override Stream OpenRead ()
		{
			if (local != null)
				return local.OpenRead ();

			return remote.OpenRead (uri);
		}
	}
	
	sealed class StreamingClient : InputStream
	{
		public DownloadSpeed DownloadSpeed { get { return IsRemoteStream ? RemoteStream.DownloadSpeed : DownloadSpeed.zero; }}
		public float DownloadProgress { get { return IsRemoteStream ? RemoteStream.DownloadProgress : 0f; }}
		public bool IsDownloading { get { return IsRemoteStream ? RemoteStream.IsDownloading : false; }}
		
		public bool IsCopyingOrDownloading { get { return IsRemoteStream ? RemoteStream.IsDownloading : IsLocalStream ? LocalStream.IsCopying : false; }}
		public float StreamOperationProgress { get { return IsRemoteStream ? RemoteStream.DownloadProgress : IsLocalStream ? LocalStream.CopyProgress : 0f; }}

		public bool IsRemoteStream { get { return stream is RemoteInputStream; }}
		public bool IsLocalStream  { get { return stream is LocalInputStream; }}

		RemoteInputStream RemoteStream { get { return stream as RemoteInputStream; }}
		LocalInputStream LocalStream { get { return stream as LocalInputStream; }}

		InputStream stream = null;
		
		public StreamingClient (Uri uri)
		{
			if (uri.IsFile) {
				stream = new LocalInputStream (new FileInfo (uri.LocalPath));
			}
			else {
				stream = new RemoteInputStream (uri);
			}			
		}
		
		public IEnumerator WaitForFileCopyOrDownload (FileInfo copyOrDownloadTo)
		{
			if (stream is RemoteInputStream) {
				var remote = stream as RemoteInputStream;
				
				return remote.WaitForDownload (copyOrDownloadTo);
				
			}
			else if (stream is LocalInputStream) {
				var local = stream as LocalInputStream;
				
				return local.WaitForCopy (copyOrDownloadTo);
			}
			
			return null;
		}
		
		public IEnumerator WaitForFileDownloadIfNotLocal (FileInfo downloadToFileIfNotLocal = null)
		{
			if (stream is RemoteInputStream) {
				var remote = stream as RemoteInputStream;

				return remote.WaitForDownload (downloadToFileIfNotLocal);
			}

			return null;
		}
		
		public override Stream OpenRead ()
		{
			return stream.OpenRead ();
		}
	}
}
