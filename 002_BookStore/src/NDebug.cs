using System;
using UnityEngine;

/// <summary>
/// The project's own logger over UnityEngine.Debug. Log prints only in debugMode; errors,
/// warnings and exceptions always print.
/// </summary>
public static class NDebug
{
	public static bool debugMode;

	public static void Log(params object[] args)
	{
		if (debugMode)
		{
			Debug.Log(Join(args));
		}
	}

	public static void LogError(params object[] args)
	{
		Debug.LogError(Join(args));
	}

	public static void LogWarning(params object[] args)
	{
		Debug.LogWarning(Join(args));
	}

	public static void LogException(Exception exception)
	{
		Debug.LogException(exception);
	}

	static string Join(object[] args)
	{
		return args == null ? "null" : string.Join(" ", Array.ConvertAll(args, a => a == null ? "null" : a.ToString()));
	}
}
