/*
 * Describes one kind of enemy and the rail index range and weight used when choosing spawns.
 */
using System;
using UnityEngine;

[Serializable]
class EnemySpawner {
    public int minRange;
    public int maxRange;
    public GameObject prefab;

    public float weight = 1;
}
