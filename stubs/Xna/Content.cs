// Stand-in for the XNA Framework: loads source assets (.fx, .spritefont) from the exe's folder.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private readonly List<IDisposable> m_loaded = new List<IDisposable>();

        public ContentManager(IServiceProvider services)
        {
        }

        /// <summary>
        /// Each call builds and records a new asset here, unlike XNA, which caches by name and
        /// returns the same instance on a repeat load.
        /// </summary>
        public T Load<T>(string assetName)
        {
            string path = Path.Combine(StorageContainer.TitleLocation, assetName);
            IDisposable asset;
            if (typeof(T) == typeof(Effect))
                asset = new Effect(path + ".fx");
            else
                asset = new SpriteFont(path + ".spritefont");
            m_loaded.Add(asset);
            return (T)asset;
        }

        public void Unload()
        {
            foreach (IDisposable asset in m_loaded)
            {
                asset.Dispose();
            }
            m_loaded.Clear();
        }
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    public static class StorageContainer
    {
        public static string TitleLocation
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
