/*
 * Unity component holding an Inspector-assigned enemy prefab and lists of spawn and patrol points,
 * and calling StartGameExample from Unity's Start callback.
 */
using System.Collections.Generic;
using Characters.LocalNPC;
using UnityEngine;

namespace SceneBootLoaders
{
    public class DefaultSceneBootstrap : MonoBehaviour
    {
        [SerializeField] private NpcBaseHuman enemyPrefab;
        [SerializeField] private List<Transform> spawnPoints;
        [SerializeField] private List<Transform> patrolPoints;

        private void Start()
        {
            StartGameExample();
        }
        
        private void StartGameExample()
        {
        }
    }
}
