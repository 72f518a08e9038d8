namespace UMod
{
	using System;
	using Moddable;
	using Shared;
	using Streaming;
	using Settings;
	using UnityEngine;
	
	public sealed class UModVersion : ModVersion<UModVersion>
	{
		public override int MajorVersion
		{
			get
			{
				return 2;
			}
		}
		
		public override int MinorVersion
		{
			get
			{
				return 9;
			}
		}
		
		public override int RevisionVersion
		{
			get
			{
				return 3;
			}
		}
	}
	
	/// <summary>
	/// Defines an asset provider attribute for a component. 
	/// </summary>
	[global::System.AttributeUsageAttribute((global::System.AttributeTargets.Class), AllowMultiple = false, Inherited = false)]
	public class ModdableComponentAssetProviderAttribute : global::System.Attribute
	{
		/// <summary>
		/// Reference to the Component type
		/// </summary>
		public global::System.Type componentType;
		public ModdableComponentAssetProviderAttribute (global::System.Type componentType)
		{
			this.componentType = componentType;
		}
	}
	
	/// <summary>
	/// Attribute used to expose classes, fields and methods to mods.
	/// </summary>
	[global::System.AttributeUsageAttribute(global::System.AttributeTargets.Class | global::System.AttributeTargets.Method | global::System.AttributeTargets.Field)]
	public sealed class ModExposedAttribute : global::System.Attribute
	{
		public string OverrideName { get { return overrideName; } }
		private string overrideName = string.Empty;
		
		public ModExposedAttribute (string overrideName = "")
		{
			this.overrideName = overrideName;
		}
	}
}
