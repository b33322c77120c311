using Data;
using UnityEngine;

namespace Shelter
{
    /// <summary>
    /// A built object in the shelter: remembers its saved data and hands it back with the current
    /// position and rotation.
    /// </summary>
    public class ShelterObject : MonoBehaviour
    {
        private ShelterObjectData data;

        public void Initialize(ShelterObjectData data)
        {
            this.data = data;
        }

        /// <summary>
        /// The saved data with Position and Rotation (z degrees) refreshed from the transform.
        /// </summary>
        public ShelterObjectData GetData()
        {
            data.Position = transform.position;
            data.Rotation = transform.eulerAngles.z;
            return data;
        }
    }
}
