/*
 * Plays a sound file or stream on one shared background worker, so the caller never waits for
 * playback. The static constructor builds the single player and worker. Play hands the source to
 * the worker, whose handler sets it on the player, plays it synchronously and logs any exception.
 * A request made while a sound is still playing is dropped, not queued.
 */
using System;
using System.Media;
using System.IO;
using System.ComponentModel;

namespace Common
{
    public static class MySoundPlayer
    {
        static SoundPlayer _player;
        static BackgroundWorker _bw;

        static MySoundPlayer()
        {
            _player = new SoundPlayer();
            _bw = new BackgroundWorker();
            _bw.DoWork += new DoWorkEventHandler(_bw_DoWork);
        }

        static void _bw_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is string)
            {
                _player.SoundLocation = (string)(e.Argument);
                try
                {
                    _player.PlaySync();
                }
                catch (Exception ex)
                {
                    Utility.WriteLog("Exception in MySoundPlayer: " + ex.ToString());
                }
            }
            else if (e.Argument is Stream)
            {
                _player.Stream = (Stream)e.Argument;
                try
                {
                    _player.PlaySync();
                }
                catch (Exception ex)
                {
                    Utility.WriteLog("Exception in MySoundPlayer: " + ex.ToString());
                }
            }
        }

        public static void Play(string fileName)
        {
            // RunWorkerAsync throws while the worker is busy, so an overlapping request is ignored
            // here instead.
            if (_bw.IsBusy)
            {
                return;
            }
            _bw.RunWorkerAsync(fileName);
        }

        public static void Play(Stream stream)
        {
            if (_bw.IsBusy)
            {
                return;
            }
            _bw.RunWorkerAsync(stream);
        }

    }
}
