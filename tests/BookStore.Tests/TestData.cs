using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BookStore.Tests
{
    /// <summary>Each test gets a clean engine and its own data root.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string root;

        protected EngineTest()
        {
            root = Path.Combine(Path.GetTempPath(), "bookstore-tests", Guid.NewGuid().ToString("N"));
            EngineLoop.Reset();
            Application.SetDataRoot(root);
            Debug.echo = false;
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        protected string WriteFile(string relative, string text)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
