// Stand-in for Unity Netcode for GameObjects (NetworkSceneManager): the server loads a scene through SceneManager on the next frame (loads are asynchronous in Netcode), spawns the new scene's NetworkObjects, then raises OnLoadEventCompleted on a later frame, after the new objects' Start.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public enum SceneEventProgressStatus { Started, ServerOnlyAction }

    public class SceneEvent { public AsyncOperation AsyncOperation; }

    public class NetworkSceneManager
    {
        public delegate void OnEventCompletedDelegateHandler(string sceneName, LoadSceneMode loadSceneMode,
            List<ulong> clientsCompleted, List<ulong> clientsTimedOut);

        public event OnEventCompletedDelegateHandler OnLoadEventCompleted;
        public bool ActiveSceneSynchronizationEnabled { get; set; }

        readonly NetworkManager manager;
        string pending;
        int loads;

        internal NetworkSceneManager(NetworkManager manager) { this.manager = manager; }

        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!manager.IsServer)
            {
                Debug.LogWarning("[Netcode] Only the server can load a scene.");
                return SceneEventProgressStatus.ServerOnlyAction;
            }
            Cancel();
            pending = sceneName;
            int load = ++loads;
            SceneManager.sceneLoaded += OnSceneLoaded;
            Stubs.Host.NextFrame(() =>
            {
                if (load != loads || pending == null || !manager.IsListening) return;
                // Dynamically spawned objects not destroyed with the scene move out of it and survive a Single load.
                if (loadSceneMode == LoadSceneMode.Single)
                    foreach (var no in manager.SpawnManager.SpawnedObjects.Values)
                        if (no != null && !no.DestroyWithScene && no.transform.parent == null)
                            Object.DontDestroyOnLoad(no.gameObject);
                SceneManager.LoadScene(sceneName, loadSceneMode);
            });
            return SceneEventProgressStatus.Started;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != pending) return;
            Cancel();
            if (!manager.IsListening) return;
            manager.SpawnSceneObjects();
            var completed = new List<ulong>(manager.Clients.Keys);
            Stubs.Host.NextFrame(() => OnLoadEventCompleted?.Invoke(scene.name, mode, completed, new List<ulong>()));
        }

        internal void Cancel()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            pending = null;
        }
    }
}
