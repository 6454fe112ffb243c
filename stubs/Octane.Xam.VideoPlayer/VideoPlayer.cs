// Replacement for the Octane video player view, which the registry does not serve; it stands in
// for the device's player. It holds its source and "plays" it on a clock: CurrentTime advances
// while playing, Playing is raised on the main queue when playback starts.
using System;
using System.Diagnostics;
using Xamarin.Forms;

namespace Octane.Xam.VideoPlayer
{
    public class VideoPlayer : View
    {
        readonly Stopwatch clock = new Stopwatch();
        TimeSpan position;
        string source;

        public bool AutoPlay { get; set; }

        /// <summary>A new source starts from the beginning, playing when AutoPlay is set.</summary>
        public string Source
        {
            get { return source; }
            set
            {
                source = value;
                clock.Reset();
                position = TimeSpan.Zero;
                if (AutoPlay)
                    Play();
            }
        }

        public bool IsPlaying => clock.IsRunning;

        public TimeSpan CurrentTime => position + clock.Elapsed;

        public event EventHandler Playing;

        public void Play()
        {
            if (string.IsNullOrEmpty(source) || clock.IsRunning)
                return;
            clock.Start();
            Device.BeginInvokeOnMainThread(() => Playing?.Invoke(this, EventArgs.Empty));
        }

        public void Pause()
        {
            position += clock.Elapsed;
            clock.Reset();
        }

        public void Seek(int seconds)
        {
            position = TimeSpan.FromSeconds(seconds);
            if (clock.IsRunning)
                clock.Restart();
        }
    }
}
