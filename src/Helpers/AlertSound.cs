using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Media;

namespace AspectAlarmNotifier.Helpers
{
    /// <summary>
    /// Plays one sound at a time through one MediaPlayer. The player is made on the calling thread,
    /// and every later call must come from that thread.
    /// </summary>
    class AlertSound
    {
        #region Constructor
        public AlertSound()
        {
            _mediaPlayer = new MediaPlayer();
        }
        #endregion

        #region Data
        private MediaPlayer _mediaPlayer;
        private const double _fadeOutTime = 0.5;
        private const string _defaultSoundFile = "DefaultAlert.wav";
        #endregion

        #region Stop
        public void Stop()
        {
            // Is sound playing?
            if (_mediaPlayer.Position.Milliseconds > 0)
            {
                // Fade out...
                double delta = 1.0;
                // Example: 1 / 0.5 × 0.01 = 0.02 per step, so about 50 steps of 10 ms, roughly
                // half a second.
                double stepSize = delta / _fadeOutTime * 0.01;

                // Start fading out.
                while (delta >= 0)
                {
                    delta -= stepSize;
                    _mediaPlayer.Volume = delta;
                    Thread.Sleep(10);
                }

                // Set to zero (just in case).
                _mediaPlayer.Volume = 0;

                // Wait until the volume changes.
                Thread.Sleep(10);

                // Stop the sound.
                _mediaPlayer.Stop();
            }
        }
        #endregion

        #region Play
        /// <summary>
        /// Plays the file if it exists and starts buffering within 50 ms; otherwise plays
        /// DefaultAlert.wav from the program folder when allowed.
        /// </summary>
        public void Play(string file, bool playDefaultSoundOnError = true)
        {
            // Stop any playing sound.
            Stop();

            // Set the volume.
            _mediaPlayer.Volume = 0.8;

            try
            {
                // Was a sound file specified and does it exist?
                if (File.Exists(file))
                {
                    // Create and play the custom sound file.
                    _mediaPlayer.Open(new Uri(file));
                    _mediaPlayer.Play();

                    // Give it a long enough time to determine if error occurs.
                    Thread.Sleep(50);

                    // Is is playing OK?
                    if (_mediaPlayer.BufferingProgress > 0)
                    {
                        // Return immediately.
                        return;
                    }
                }
            }

            catch (Exception)
            {
            }

            // Should we play the default sound?
            if (playDefaultSoundOnError)
            {
                try
                {
                    // Build the sound file name and pat to that in the app diretory.
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    path = System.IO.Path.Combine(path, _defaultSoundFile);

                    // Create and play the default sound file.
                    _mediaPlayer.Open(new Uri(path));
                    _mediaPlayer.Play();
                }

                catch (Exception)
                {
                }
            }
        }
        #endregion
    }
}
