/*
 * Runs the bookstore from a console. Command-line options are read in pairs, then the data root
 * and the I2 term table are set and the boot scene is built. An engine-loop hook runs after every
 * update: it passes one queued console line to Phone unless a touch is in progress, logs the
 * catalogue once for each new Data object, and opens the book given by --open once the store has
 * loaded and the loading screen is hidden. Ctrl+C asks Application to quit rather than ending the
 * process.
 */
using System;
using System.IO;
using BookStore;
using BookStore.Structure;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The program: the Unity host's part. Args: --url &lt;service url&gt; [--data &lt;data root&gt;] [--open &lt;book key&gt;]
	/// [--referrer &lt;install referrer&gt;] [--camera denied]. The console's lines stand in for the phone (see Phone).
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			string url = "http://127.0.0.1:8085", open = null;
			string root = Path.Combine(Path.GetTempPath(), "bookstore");
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--camera") Phone.Camera(args[i + 1]);
				else if (args[i] == "--url") url = args[i + 1].TrimEnd('/');
				else if (args[i] == "--data") root = args[i + 1];
				else if (args[i] == "--open") open = args[i + 1];
				else if (args[i] == "--referrer") AndroidJavaClass.InstallReferrer = args[i + 1];
			}
			Application.SetDataRoot(root);
			I2.Loc.LocalizationManager.TermTablePath = Path.Combine(AppContext.BaseDirectory, "I2Terms.tsv");
			Debug.Log("service " + url + ", data root " + Application.dataRoot);

			ScenesManager scenes = BootScene.Build(url);
			Data logged = null;
			var lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
			// Console.ReadLine blocks, so a background thread reads it and fills the thread-safe
			// queue, which the loop hook drains one line per update.
			new System.Threading.Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Enqueue(l.Trim()); }) { IsBackground = true }.Start();
			EngineLoop.AfterUpdate += delegate
			{
				string line;
				if (!Phone.Touching && lines.TryDequeue(out line)) Debug.Log(Phone.Type(line));
				if (scenes.data != null && scenes.data != logged)
				{
					logged = scenes.data;
					Debug.Log("catalogue loaded: " + logged.CurrentLanguageData.books.Length + " books, " + logged.CurrentLanguageData.categories.Length + " categories (" + logged.LanguageSuffix + ")");
				}
				if (open != null && BootScene.StoreLoaded() && !scenes.loadingScreen.gameObject.activeSelf) { PlayerScene.Open(open); open = null; }
			};
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
			{
				e.Cancel = true;
				Application.Quit();
			};
			EngineLoop.Run();
		}
	}
}
