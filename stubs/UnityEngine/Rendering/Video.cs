// Stand-in for UnityEngine.Video: VideoPlayer whose end (loopPointReached) the host raises with Stubs.Host.EndVideo.
using System;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        [field: NonSerialized] public event EventHandler loopPointReached;
        internal void ReachEnd() => loopPointReached?.Invoke(this);
    }
}
