using System;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// One placed shelter object, saved inside <see cref="PlayerProgress"/> (public fields for JsonUtility).
    /// </summary>
    [Serializable]
    public class ShelterObjectData
    {
        public string ObjectId;
        public string CatalogId;
        public string ObjectType;
        public Vector2 Position;
        /// <summary>Degrees about Z.</summary>
        public float Rotation;
    }
}
