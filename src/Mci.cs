/*
 * Drives winmm's mciSendStringA command strings to play one WAV under an alias. Open releases any
 * earlier use of the alias, opens the file as waveaudio and sets its volume, Play rewinds and
 * plays, and Close releases it. Every command goes through Send, which returns the MCI code (0 on
 * success) or -1 on an exception and records failures in LastError instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace HealOnKill
{
    internal static class Mci
    {
        [DllImport("winmm.dll", EntryPoint = "mciSendStringA", CharSet = CharSet.Ansi)]
        private static extern int mciSendString(string cmd,
            StringBuilder buf, int bufSize, IntPtr cb);

        public static string LastError;

        private static int Send(string cmd)
        {
            try
            {
                // The reply buffer is required by the call, but its text is never read.
                StringBuilder sb = new StringBuilder(256);
                int rc = mciSendString(cmd, sb, sb.Capacity, IntPtr.Zero);
                if (rc != 0) LastError = cmd + " -> " + rc;
                return rc;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return -1;
            }
        }

        // winmm volume is 0-1000.
        public static bool Open(string alias, string path, float volume)
        {
            // Frees the alias first so reopening it is not refused; this command's error is
            // ignored.
            Send("close " + alias);
            // The path is quoted so folders with spaces still open.
            if (Send("open \"" + path + "\" type waveaudio alias " + alias) != 0) return false;
            float v = volume;
            if (v < 0f) v = 0f;
            if (v > 1f) v = 1f;
            // A volume of 0.9 becomes 900.
            Send("setaudio " + alias + " volume to " + ((int)Math.Round(v * 1000f)));
            return true;
        }

        // Rewind, then play.
        public static bool Play(string alias)
        {
            // Rewinding lets each kill restart the sound from the beginning.
            if (Send("seek " + alias + " to start") != 0) return false;
            return Send("play " + alias) == 0;
        }

        public static void Close(string alias) { Send("close " + alias); }
    }
}
