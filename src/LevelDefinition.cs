/*
 * Bundles one level's tunnel settings, which TunnelGenerator copies into itself each time a level
 * starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
class LevelDefinition
{
	public List<EnemySpawner> spawners = new List<EnemySpawner> ();
	public Material material;

	public int killsPerDrop = 10;
	public int levelLength = 2000;
	public int spawnDensity = 3;
}
