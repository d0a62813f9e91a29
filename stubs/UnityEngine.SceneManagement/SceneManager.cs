// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement): the host registers a
// builder for each build index; loading destroys the scene and runs that builder.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();

        public static void RegisterScene(int buildIndex, Action build) => builders[buildIndex] = build;

        /// <summary>At the end of the frame when called inside one, at once otherwise.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (Engine.inFrame)
                Engine.pendingScene = sceneBuildIndex;
            else
                Load(sceneBuildIndex);
        }

        internal static void Load(int buildIndex)
        {
            Engine.DestroyScene();
            builders[buildIndex]();
        }
    }
}
