// Stand-in for Unity's engine side of animation, VFX, video and legacy input: host calls for the example and tests.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.Video;

namespace Stubs
{
    public static partial class Host
    {
        /// <summary>
        /// Host-only hooks with no Unity counterpart: they end videos, read animator triggers and
        /// VFX state, and set legacy input.
        /// </summary>
        public static void EndVideo(VideoPlayer player) => player.ReachEnd();
        public static IReadOnlyList<string> AnimatorTriggers(Animator animator) => animator.TriggersSet;
        public static IReadOnlyList<string> VfxEvents(VisualEffect effect) => effect.Events;
        public static bool VfxPlaying(VisualEffect effect) => effect.playing;
        public static void SetLegacyAxis(string axisName, float value) => UnityEngine.Input.axes[axisName] = value;
        public static void SetLegacyKey(KeyCode key, bool held) => UnityEngine.Input.SetKey(key, held);
        public static void LegacyMouseDown(int button) => UnityEngine.Input.MouseDown(button);
        public static void SetLegacyMousePosition(Vector3 position) => UnityEngine.Input.mousePosition = position;
    }
}
