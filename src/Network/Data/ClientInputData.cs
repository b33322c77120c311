using System;
using UnityEngine;

namespace Network.Data
{
    /// <summary>
    /// One CLIENT_INPUT (op 100) message: the local player's movement input and the position the
    /// client predicts after applying it. Plain floats, so JSON and binary carry the same values.
    /// </summary>
    [Serializable]
    public class ClientInputData
    {
        /// <summary>Increases by one per sent input; the server echoes the last applied one.</summary>
        public int sequence;
        /// <summary>Movement direction, each axis in -1..1.</summary>
        public float move_x;
        public float move_y;
        public bool is_running;
        public float position_x;
        public float position_y;

        public string ToJson() => JsonUtility.ToJson(this);
    }
}
