using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Spawns the lasers of the laser data file, each at its spawn time, and knows the arena's named
/// points and the beam renderers.
/// </summary>
public class LaserMinigame : MonoBehaviour
{
    private static LaserMinigame instance;

    [SerializeField] private GameObject laserPrefab;
    [SerializeField] private GameObject[] laserRenderers;
    [SerializeField] private Transform[] points;

    private void Awake()
    {
        instance = this;
    }

    public void InitLasers()
    {
        foreach (Laser._LaserData data in JSON.parse<Laser._LaserData[]>(Resources.Load<TextAsset>("lasers").text))
        {
            StartCoroutine(SpawnLaser(data));
        }
    }

    private IEnumerator SpawnLaser(Laser._LaserData data)
    {
        yield return new WaitForSeconds(data.spawn.time);
        Instantiate(laserPrefab).GetComponent<Laser>().Init(data);
    }

    public static GameObject GetLaserRendererTypeByIndex(int index)
    {
        return instance.laserRenderers[index];
    }

    /// <summary>
    /// The start and end points that from and to name, and the start moved a quarter turn sideways by
    /// the length of the path, whose offset from the start is the sideways leg.
    /// </summary>
    public static Tuple<Vector3, Vector3, Vector3> GetTupleOfPossibleLaserMovingDirections(string from, string to)
    {
        Vector3 start = instance.points.First(p => p.name == from).position;
        Vector3 end = instance.points.First(p => p.name == to).position;
        return Tuple.Create(start, end, start + Vector3.Cross(Vector3.up, end - start));
    }
}
