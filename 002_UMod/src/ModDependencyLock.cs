using System.Collections.Generic;

namespace UMod
{
	/// <summary>
	/// Represents an instance of a lock on changing the dependency state of a ModHost.
	/// </summary>
    internal sealed class ModDependencyLock : System.IDisposable
	{
		/// <summary>
		/// Gets whether or not the dependency state is currently locked on any mod in the game.
		/// </summary>
		public static bool IsDependencyLocked => lockedObjects.Count > 0;
		static List<ModDependencyLock> lockedObjects = new List<ModDependencyLock>();

		public ModDependencyLock()
		{
			lockedObjects.Add(this);
		}

		public void Dispose()
		{
			lockedObjects.Remove(this);
		}
	}
}
