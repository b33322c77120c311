/*
 * Waits in real time, unaffected by timeScale, by yielding until Time.realtimeSinceStartup passes
 * the deadline; zero or negative delays return at once, and Milliseconds(250) waits 0.25 seconds.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Utils
{
    public static class AsyncDelay
    {
        public static async Task Seconds(float seconds)
        {
            if (seconds <= 0f) return;

            float until = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < until)
            {
                await Task.Yield();
            }
        }

        public static Task Milliseconds(int milliseconds)
        {
            return Seconds(milliseconds / 1000f);
        }
    }
}
