// Stand-in for the Unity packages Cinemachine, URP PixelPerfectCamera and SuperTiled2Unity, and the Nakama Unity extension NewSocket (engine stand-in, not those packages).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Unity.Cinemachine
{
    /// <summary>
    /// With a Follow target it moves its own transform to the target's x/y each LateUpdate; then, as
    /// the main camera's CinemachineBrain does, the main camera takes its x/y (keeping its own z and,
    /// when this camera is its child, this camera's world position).
    /// </summary>
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public Transform Follow { get; set; }
        /// <summary>
        /// LookAt is stored but never read in this stub, whereas in Cinemachine it is the aim
        /// target that rotation behaviours turn the camera toward.
        /// </summary>
        public Transform LookAt { get; set; }

        private void LateUpdate()
        {
            if (Follow != null)
            {
                var f = Follow.position;
                transform.position = new Vector3(f.x, f.y, transform.position.z);
            }
            // Every virtual camera moves the main camera here, with no priority, blend or damping,
            // and whether or not that camera has a CinemachineBrain, so with several the last to
            // update wins; in Cinemachine the brain follows only the live camera of highest
            // priority.
            var main = Camera.main;
            if (main == null)
            {
                return;
            }
            var p = transform.position;
            main.transform.position = new Vector3(p.x, p.y, main.transform.position.z);
            transform.position = p;
        }
    }

    public class CinemachineCamera : CinemachineVirtualCameraBase
    {
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class PixelPerfectCamera : MonoBehaviour
    {
        public int assetsPPU { get; set; } = 100;
    }
}

namespace SuperTiled2Unity
{
    public class SuperMap : MonoBehaviour
    {
        public string m_Version;
        public string m_TiledVersion;
        public int m_Width;
        public int m_Height;
        public int m_TileWidth;
        public int m_TileHeight;
        public ImportErrors m_ImportErrors;
    }

    public class SuperTileset : ScriptableObject
    {
        public List<SuperTile> m_Tiles = new List<SuperTile>();
    }

    public class SuperTile : TileBase
    {
        public Sprite m_Sprite;
        internal override Sprite TileSprite => m_Sprite;
    }

    [Serializable]
    public class CustomProperty
    {
        public string m_Name;
        public string m_Value;
    }

    public class SuperCustomProperties : MonoBehaviour
    {
        public List<CustomProperty> m_Properties = new List<CustomProperty>();

        public bool TryGetCustomProperty(string name, out CustomProperty property)
        {
            property = m_Properties.Find(p => string.Equals(p.m_Name, name, StringComparison.OrdinalIgnoreCase));
            return property != null;
        }
    }

    public class ImportErrors : ScriptableObject
    {
        public class WrongTextureSize
        {
            public string m_TextureAssetPath;
            public int m_ExpectedWidth, m_ExpectedHeight, m_ActualWidth, m_ActualHeight;
        }

        public class ErrorsInDependency
        {
            public string m_DependencyAssetPath;
            public List<string> m_Reasons = new List<string>();
        }

        public class WrongPixelsPerUnit
        {
            public string m_DependencyAssetPath;
            public float m_DependencyPPU, m_ExpectingPPU;
        }

        public class MissingTileSprites
        {
            public string m_TextureAssetPath;
            public List<int> m_MissingSprites = new List<int>();
        }

        public List<WrongTextureSize> m_WrongTextureSizes = new List<WrongTextureSize>();
        public List<string> m_MissingDependencies = new List<string>();
        public List<ErrorsInDependency> m_ErrorsInAssetDependencies = new List<ErrorsInDependency>();
        public List<WrongPixelsPerUnit> m_WrongPixelsPerUnits = new List<WrongPixelsPerUnit>();
        public List<MissingTileSprites> m_MissingTileSprites = new List<MissingTileSprites>();
        public List<string> m_GenericErrors = new List<string>();
        public List<string> m_MissingTags = new List<string>();
        public List<string> m_MissingLayers = new List<string>();
        public List<string> m_MissingSortingLayers = new List<string>();
    }
}

namespace Nakama
{
    /// <summary>The Nakama Unity package's socket factory; events come on the socket's worker thread.</summary>
    public static class ClientExtensions
    {
        public static ISocket NewSocket(this IClient client) => Socket.From(client);
    }
}
