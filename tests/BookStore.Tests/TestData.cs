/*
 * Gives each test a fresh engine and its own temporary data root. On disposal, the test fails if
 * any logged line recorded an exception. Engine and log state are reached through static calls, so
 * tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BookStore.Tests
{
    /// <summary>Each test gets a clean engine and its own data root; the code under test must throw nothing.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string root;

        protected EngineTest()
        {
            root = Path.Combine(Path.GetTempPath(), "bookstore-tests", Guid.NewGuid().ToString("N"));
            EngineLoop.Reset();
            Application.SetDataRoot(root);
            Debug.echo = false;
            Debug.ClearRecentLines();
        }

        public virtual void Dispose()
        {
            // Exception lines are gathered before reset and cleanup, and asserted last, so cleanup
            // still runs when the test fails.
            string[] thrown = Debug.GetRecentLines().Where(l => l.Contains("[Exception]")).ToArray();
            EngineLoop.Reset();
            // Catching IOException also covers a root that was never created, since
            // DirectoryNotFoundException derives from it.
            try { Directory.Delete(root, true); } catch (IOException) { }
            Assert.True(thrown.Length == 0, string.Join("\n", thrown));
        }

        protected string WriteFile(string relative, string text)
        {
            string path = Path.Combine(root, relative);
            // Creates any missing folders, so "a/b.txt" first creates root/a.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
