using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Malee.Hive.Components;

namespace Malee.Pooling
{
  /// <summary>
  /// Pools of instances of the prefabs set in the scene, each found by the name of an enum value.
  /// Despawned instances are deactivated under the pool and reused by the next Spawn of their key.
  /// An effect spawned at a position goes back to its pool once its particle system has stopped.
  /// </summary>
  public class Pooling<T> : SingletonBehaviour<T> where T : Pooling<T>
  {
    [Serializable]
    public class Prefab
    {
      public string     name;
      public GameObject prefab;
    }

    public Prefab[]     prefabs;

    private Dictionary<string, List<GameObject>> pools = new Dictionary<string, List<GameObject>>();

    #region Spawn

    public GameObject Spawn(Enum key, Vector3 position)
    {
      var instance      = GetInstance(key);
      instance.transform.position = position;
      Activate(instance);

      var particles     = instance.GetComponent<ParticleSystem>();

      if (particles)
      {
        StartCoroutine(DespawnStopped(particles));
      }

      return instance;
    }

    public TC Spawn<TC>(Enum key) where TC : Component
    {
      return Activate(GetInstance(key)).GetComponent<TC>();
    }

    #endregion

    #region ParticleSystem

    /// <summary>
    /// Spawns and plays a particle system; it is despawned once it has stopped.
    /// </summary>
    public ParticleSystem ParticleSystem(Enum key, Vector3 position)
    {
      var particles     = Spawn(key, position).GetComponent<ParticleSystem>();
      particles.Play();

      return particles;
    }

    private IEnumerator DespawnStopped(ParticleSystem particles)
    {
      do
      {
        yield return null;
      }
      while (particles.isPlaying);

      Despawn(particles);
    }

    #endregion

    #region Despawn

    public void Despawn(Component component, float delay = 0)
    {
      if (delay > 0)
      {
        StartCoroutine(DespawnLater(component.gameObject, delay));
      }
      else
      {
        Deactivate(component.gameObject);
      }
    }

    private IEnumerator DespawnLater(GameObject instance, float delay)
    {
      yield return new WaitForSeconds(delay);

      Deactivate(instance);
    }

    #endregion

    #region GetInstance

    private GameObject GetInstance(Enum key)
    {
      var name          = key.ToString();
      List<GameObject> pool;

      if (!pools.TryGetValue(name, out pool))
      {
        pools[name]     = pool = new List<GameObject>();
      }

      var instance      = pool.Find(item => !item.activeSelf);

      if (!instance)
      {
        instance        = (GameObject) Instantiate(Array.Find(prefabs, item => item.name == name).prefab);
        instance.transform.SetParent(transform, false);
        pool.Add(instance);
      }

      return instance;
    }

    #endregion

    #region Activate

    private GameObject Activate(GameObject instance)
    {
      instance.SetActive(true);
      instance.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);

      return instance;
    }

    #endregion

    #region Deactivate

    private void Deactivate(GameObject instance)
    {
      if (instance.activeSelf)
      {
        instance.SendMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
        instance.SetActive(false);
        instance.transform.SetParent(transform, false);
      }
    }

    #endregion
  }
}
