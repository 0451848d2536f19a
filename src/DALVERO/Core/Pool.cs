using System;
using System.Collections.Generic;
using UnityEngine;

namespace DALVERO.Core
{
    /// <summary>
    /// A reference to a prefab asset that the pool spawns.
    /// </summary>
    [Serializable]
    public struct AssetManagerRef
    {
        public GameObject asset;
    }

    /// <summary>
    /// One spawn of a pooled object. The default refers to nothing; a reference stops being valid once
    /// its spawn is despawned.
    /// </summary>
    public struct PoolRef
    {
        private readonly PoolObject pooled;
        private readonly int spawn;

        internal PoolRef(PoolObject pooled)
        {
            this.pooled = pooled;
            spawn = pooled.spawnCount;
        }

        public bool isValid
        {
            get { return pooled != null && pooled.spawned && pooled.spawnCount == spawn; }
        }

        public Transform transform
        {
            get { return pooled.transform; }
        }

        public GameObject gameObject
        {
            get { return pooled.gameObject; }
        }

        public void Despawn(bool immediate)
        {
            if (isValid)
            {
                pooled.Despawn();
            }
        }
    }

    /// <summary>
    /// An instance of a prefab that the pool hands out. Despawn hides it and keeps it for the next
    /// Spawn of the same prefab.
    /// </summary>
    public class PoolObject : MonoBehaviour
    {
        private static readonly Dictionary<GameObject, Stack<PoolObject>> pools = new Dictionary<GameObject, Stack<PoolObject>>();

        private GameObject prefab;
        internal int spawnCount;
        internal bool spawned;

        public static PoolRef Spawn(AssetManagerRef assetRef)
        {
            Stack<PoolObject> pool;
            if (!pools.TryGetValue(assetRef.asset, out pool))
            {
                pools[assetRef.asset] = pool = new Stack<PoolObject>();
            }

            // Instances destroyed with their scene are skipped.
            PoolObject pooled = null;
            while (pooled == null && pool.Count > 0)
            {
                pooled = pool.Pop();
            }

            if (pooled == null)
            {
                var instance = Instantiate(assetRef.asset);
                pooled = instance.GetComponent<PoolObject>();
                if (pooled == null)
                {
                    pooled = instance.AddComponent<PoolObject>();
                }
                pooled.prefab = assetRef.asset;
            }

            pooled.spawned = true;
            pooled.spawnCount++;
            pooled.gameObject.SetActive(true);
            return new PoolRef(pooled);
        }

        public void Despawn()
        {
            if (!spawned)
            {
                return;
            }

            spawned = false;
            gameObject.SetActive(false);
            pools[prefab].Push(this);
        }
    }
}
