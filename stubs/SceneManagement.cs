// A stand-in for the Unity engine, not Unity: scene loading and the UI text that the scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        /// <summary>What builds each scene of the build, by its index: the console host fills it.</summary>
        public static readonly Dictionary<int, Action> scenesInBuild = new Dictionary<int, Action>();
        internal static Scene active;
        internal static int? pending;

        public static Scene GetActiveScene() => active;

        // The scene is built again at the start of the next step.
        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
