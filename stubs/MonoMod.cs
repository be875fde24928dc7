// Stand-in for MonoMod's HookGen: keeps each method's hooks, which the stand-in game runs through.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
	public static class HookEndpointManager
	{
		private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

		private static List<Delegate> Hooks(MethodBase method) => hooks.TryGetValue(method, out var methodHooks) ? methodHooks : hooks[method] = new List<Delegate>();
		/// <summary>
		/// Only records the hook, whereas MonoMod applies a detour at once.
		/// </summary>
		public static void Add(MethodBase method, Delegate hook) => Hooks(method).Add(hook);
		public static void Remove(MethodBase method, Delegate hook) => Hooks(method).Remove(hook);

		// Runs the body through the hooks, the newest outermost
		public static void Invoke<T>(MethodBase method, T self, Action<T> body)
		{
			Action<T> call = body;
			foreach (Action<Action<T>, T> hook in Hooks(method).ToArray())
			{
				var orig = call;
				call = instance => hook(orig, instance);
			}
			call(self);
		}
	}
}
