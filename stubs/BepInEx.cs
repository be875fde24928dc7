// Stand-in for BepInEx, the plug-in host: its plug-in attribute, base class and logger.
using BepInEx.Logging;
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
	public class BepInPlugin : Attribute
	{
		public string Name { get; }
		/// <summary>
		/// Keeps only the name; BepInEx's attribute also keeps the GUID and version.
		/// </summary>
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.Name = Name;
		}
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected ManualLogSource Logger { get; }
		protected BaseUnityPlugin()
		{
			Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
		}
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string sourceName;
		public ManualLogSource(string sourceName)
		{
			this.sourceName = sourceName;
		}
		public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
		public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
	}
}
