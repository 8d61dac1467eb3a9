/*
 * Grows a tunnel as a list of rail nodes and moves a tracker transform along it. Each node carries
 * a world-space ring mesh joining it to its predecessor. OnLevelStart loads the current level's
 * settings, clears leftovers and seeds the rail at the tracker. Each Update then advances a
 * fractional position and calls EnsureDrawDistance to append nodes ahead, where AddSegment may
 * spawn weighted-random enemies. Update also draws the visible meshes and, near a level's end,
 * fades the music and shifts the fog toward the portal colour. Start publishes the static instance
 * that ships use for NearestRail, drops and point text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class TunnelGenerator : LevelAwareBehaviour {
    /// <summary>
    /// One rail point holds its position, its direction of travel and its up vector, plus the ring
    /// mesh back to the previous node; EnsureDrawDistance later frees that mesh and sets it to
    /// null.
    /// </summary>
    public class Node {
        public Vector3 position;
        public Vector3 forward;
        public Vector3 up;
        public Mesh mesh;

        public Node(Vector3 position, Vector3 forward, Vector3 up) {
            this.position = position;
            this.forward = forward;
            this.up = up;
        }
    }

    /// <summary>
    /// Builds a tube section between two nodes as before/after vertex pairs around a circle of
    /// tunnelRadius. It works in world space because Update draws it with the identity matrix. Each
    /// ring uses its own node's up and right vectors, so the rings tilt to follow a bend.
    /// </summary>
    Mesh SegmentBetween(Node before, Node after) {
        // Cross(up, forward) gives the right-hand side in Unity's left-handed axes: up (0,1,0) and
        // forward (0,0,1) give (1,0,0).
        var tunnelRight = Vector3.Normalize (Vector3.Cross (before.up, before.forward));
        var tunnelRight2 = Vector3.Normalize (Vector3.Cross (after.up, after.forward));

        var mesh = new Mesh();
        var vertices = new List<Vector3>();
        var uvs = new List<Vector2>();
        var tris = new List<int>();

        // The first pair sits at angle 0, straight to the right. u is 0 on the before ring and 1
        // on the after ring.
        vertices.Add(before.position + tunnelRight * tunnelRadius);
        vertices.Add(after.position + tunnelRight2 * tunnelRadius);

        uvs.Add(new Vector2(0, 0));
        uvs.Add(new Vector2(1, 0));

        float x;
        float y;
        var alignment = false;
        // Each π/8 step adds one pair at the next angle. v alternates between 1 and 0 from pair to
        // pair, so the texture spans one band per step, mirrored between neighbours.
        for (float i = Mathf.PI / 8; i < Mathf.PI * 2; i += Mathf.PI / 8) {
            x = Mathf.Cos (i) * this.tunnelRadius;
            y = Mathf.Sin (i) * this.tunnelRadius;

            vertices.Add(before.position + before.up * y + tunnelRight * x);
            vertices.Add(after.position + after.up * y + tunnelRight2 * x);

            if (alignment) {
                uvs.Add(new Vector2(0, 0));
                uvs.Add(new Vector2(1, 0));
            } else {
                uvs.Add(new Vector2(0, 1));
                uvs.Add(new Vector2(1, 1));
            }
            alignment = !alignment;

            // With n vertices after adding, n-4 and n-3 are the previous before/after vertices and
            // n-2 and n-1 are the new ones, so these two triangles fill the quad between them. The
            // lines after the loop close the last quad back onto vertices 0 and 1.
            tris.Add(vertices.Count - 3);
            tris.Add(vertices.Count - 2);
            tris.Add(vertices.Count - 4);

            tris.Add(vertices.Count - 1);
            tris.Add(vertices.Count - 2);
            tris.Add(vertices.Count - 3);
        }

        // Knit it together with the start.
        tris.Add (0);
        tris.Add (vertices.Count - 2); // Last before vertex.
        tris.Add (1); // First after vertex.

        tris.Add (1); // First after vertex.
        tris.Add (vertices.Count - 2); // Last before vertex.
        tris.Add (vertices.Count - 1); // Last after vertex.

        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.triangles = tris.ToArray();
        return mesh;
    }

    /// <summary>
    /// Makes a weighted random choice among the spawners whose inclusive minRange to maxRange
    /// covers the rail index.
    /// </summary>
    EnemySpawner PickSpawner(int railIndex) {
        var viable = new List<EnemySpawner>();
        var totalWeight = 0f;

        foreach (var spawner in spawners) {
            if (spawner.minRange <= railIndex && spawner.maxRange >= railIndex) {
                totalWeight += spawner.weight;
                viable.Add(spawner);
            }
        }

        // Example: weights 1 and 3 give a total of 4. A choice of 2.5 falls to 1.5 after the first
        // spawner and to -1.5 after the second, so the second is returned.
        var choice = UnityEngine.Random.Range(0, totalWeight);

        foreach (var spawner in viable) {
            choice -= spawner.weight;
            if (choice <= 0 && spawner.weight > 0) {
                return spawner;
            }
        }

        // Reached when no spawner covers the index, since the total is then 0 and the list is
        // empty, or when only zero-weight entries are left, because those are never picked.
        return null;
    }

    /// <summary>
    /// The current bend: the segments left in it and its per-segment pitch and yaw in degrees.
    /// stepPhi is only ever reset to 0, so bends turn only about the Y axis.
    /// </summary>
    private int stepsRemaining;
    private float stepDelta;
    private float stepPhi;

    void AddSegment() {
        var last = rail [rail.Count - 1];

        if (this.stepsRemaining <= 0) {
            // The int overload excludes 15, so a bend lasts 5 to 14 segments.
            this.stepsRemaining = UnityEngine.Random.Range(5, 15);
            // The float overload gives a yaw of -1 to 1 degrees a segment, so the tunnel bends either way.
            this.stepDelta = UnityEngine.Random.Range(-1f, 1f);
            this.stepPhi = 0;
        }

        --this.stepsRemaining;

        Quaternion curRotation = Quaternion.Euler(this.stepPhi, this.stepDelta, 0);
        
        // The same rotation is applied to forward and up on each segment, so a bend accumulates:
        // 10 segments at 1 degree turn the tunnel by 10 degrees.
        var curDirection = curRotation * last.forward;
        Node cur = new Node(last.position + curDirection * segmentSize, curDirection, curRotation * last.up);
        cur.mesh = SegmentBetween(last, cur);

        // Enemies appear only while GameManager.IsRunning() is true, beyond the first ten nodes,
        // and on every spawnDensity-th node; with spawnDensity 3 that is at counts 12, 15, 18 and
        // so on.
        if (GameManager.IsRunning() && rail.Count > 10 && rail.Count % spawnDensity == 0) {
            // The offset lies in the new node's cross-section, within 30% of the radius, which is
            // 6 units at radius 20.
            var randomPoint2D = UnityEngine.Random.insideUnitCircle * tunnelRadius * 0.3f;
            var tunnelRight = Vector3.Cross (cur.up, cur.forward);
            var randomPoint = cur.up * randomPoint2D.y + tunnelRight * randomPoint2D.x;

            // rail.Count is the index the new node is about to take.
            var spawner = PickSpawner (rail.Count);

            if (spawner != null) {
                // Enemies face back along the tunnel and start with a random drift of up to 20
                // units per second.
                var enemy = Instantiate (spawner.prefab, cur.position + randomPoint, Quaternion.LookRotation(-cur.forward, cur.up));
                var body = enemy.GetComponent<Rigidbody>();
                body.velocity = UnityEngine.Random.insideUnitSphere * 20;
            }
        }

        rail.Add (cur);
    }

    /// <summary>
    /// Appends nodes until the rail reaches past segmentIndex + drawDistance. Level 0 has no end,
    /// while later levels stop at totalCount nodes.
    /// </summary>
    void EnsureDrawDistance() {
        while (rail.Count <= segmentIndex + drawDistance && (GameManager.level == 0 || rail.Count < this.totalCount)) {
            // Before each append, the mesh drawDistance + 1 nodes from the end is freed. The loop
            // condition keeps that index behind segmentIndex, so Update never draws it: with
            // drawDistance 10 and 15 nodes, rail[4] is freed. The nodes themselves stay in the
            // list.
            if (rail.Count > drawDistance + 1) {
                var doomedSegment = rail[rail.Count - drawDistance - 1];
                Destroy (doomedSegment.mesh);
                doomedSegment.mesh = null;
            }

            AddSegment();
        }
    }

    /// <summary>
    /// segmentIndex is the node the tracker has passed, and segmentPosition is its fraction, from 0
    /// to 1, of the way to the next node.
    /// </summary>
    private float segmentPosition;
    private int segmentIndex;

    [UnityEngine.HideInInspector]
    public Material material;
    public Color fogColor = Color.black;
    public Color portalColor = Color.white;

    /// <summary>
    /// Measured in rail segments per second; multiplied by segmentSize it gives world speed.
    /// </summary>
    public float speed = 1;
    public float segmentSize = 5;
    public float tunnelRadius = 20;
    [UnityEngine.HideInInspector]
    public int totalCount = 2000;
    public int drawDistance = 10;

    public Transform tracker;

    /// <summary>
    /// Grows for the whole level and is replaced in OnLevelStart. NearestRail scans it from the
    /// start.
    /// </summary>
    List<Node> rail = new List<Node>();

    void Start() {
        // instance is published before the first level is built, so ships created from then on can
        // reach it.
        instance = this;
        OnLevelStart ();
    }

    public static TunnelGenerator instance;
    public PointText pointTextPrefab;

    public AudioClip levelCompleteSound;
    public Camera bgCamera;
    public List<AudioClip> levelMusic = new List<AudioClip>();
    public AudioClip titleMusic;

    public List<LevelDefinition> levels = new List<LevelDefinition>();
    private int spawnDensity = 3;

    [UnityEngine.HideInInspector]
    public int killsPerDrop = 10;
    public List<ShipBehaviour> drops = new List<ShipBehaviour> ();

    [UnityEngine.HideInInspector]
    public List<EnemySpawner> spawners = new List<EnemySpawner>();

    void Update() {
        if (GameState.Dead != GameManager.state) {
            segmentPosition += speed * Time.deltaTime;  // Advance forward in the space.
        }

        // Whole segments taken out of segmentPosition advance the index. Several may pass in one
        // slow frame, and each one extends the rail.
        while (1 < segmentPosition) {
            --segmentPosition;
            ++segmentIndex;
            EnsureDrawDistance ();
        }

        if (0 < GameManager.level) {
            // The level-complete sound is cued seven segments before the end.
            if (segmentIndex == totalCount - 7) {
                GameManager.PlaySound (this.levelCompleteSound, 1, 0.05f);
            }
            // Returning here matters: the rail stops at totalCount nodes, so rail[segmentIndex +
            // 1] below would be out of range.
            if (segmentIndex >= totalCount - 1) {
                RenderSettings.fogColor = this.portalColor;
                this.bgCamera.backgroundColor = this.portalColor;
                GameManager.instance.NewLevel ();
                return;
            }
        }

        // The tracker is interpolated between the current node and the next, then aimed at a point
        // one unit ahead of each node blended the same way, so it turns smoothly through bends.
        this.tracker.position = Vector3.Lerp (rail [segmentIndex].position, rail [segmentIndex + 1].position, segmentPosition);

        var forward = rail[segmentIndex].position + rail[segmentIndex].forward;
        var nextForward = rail[segmentIndex + 1].position + rail[segmentIndex + 1].forward;
        var facing = Vector3.Lerp (forward, nextForward, segmentPosition);
        this.tracker.LookAt (facing);

        // Each frame draws only the segments from the current node up to drawDistance ahead, on
        // layer 11 with the level's material.
        for (int i = segmentIndex; i < Mathf.Min(this.segmentIndex + this.drawDistance, this.totalCount); ++i) {
            Graphics.DrawMesh (rail [i].mesh, Matrix4x4.identity, material, 11);
        }

        if (0 < GameManager.level) {
            if (rail.Count >= this.totalCount) {
                // e rises from 0 to 1 over the last drawDistance segments; with drawDistance 10
                // and totalCount 2000, index 1994.5 gives 0.55.
                var e = (this.segmentIndex - this.totalCount + this.drawDistance + 1 + this.segmentPosition) / this.drawDistance;
                // The music fades linearly, so e 0.55 gives volume 0.18. Squaring e below makes
                // the fog and background shift late: 0.55 becomes about 0.30.
                GameManager.instance.musicSource.volume = 0.4f * (1 - e);

                e *= e;

                var color = Color.Lerp (fogColor, portalColor, e);
                RenderSettings.fogColor = color;
                this.bgCamera.backgroundColor = color;
            }
        }
    }

    /// <summary>
    /// Walks the rail from its first node and stops at the first node no closer than the best so
    /// far, returning the distance and node of that local minimum. An empty rail gives infinity and
    /// null.
    /// </summary>
    public float NearestRail(Vector3 point, out Node bestNode) {
        var bestDistance = float.PositiveInfinity;
        bestNode = null;

        foreach (var node in rail) {
            var d = Vector3.Distance (node.position, point);
            if (d < bestDistance) {
                bestDistance = d;
                bestNode = node;
            } else {
                break;
            }
        }

        return bestDistance;
    }

    public override void OnGameStart() {
        // killCount spans the whole game, so it is reset here and not per level.
        ShipBehaviour.killCount = 0;
    }

    public override void OnLevelStart() {
        // Enemies, bullets and pickups from the previous level are removed before the new rail is
        // built.
        foreach (var tagName in new String[] { "Enemy", "Bullet", "Powerup" }) {
            foreach (var leftover in GameObject.FindGameObjectsWithTag (tagName)) {
                Destroy (leftover);
            }
        }

        if (GameManager.level < 1) {
            GameManager.PlayMusic(titleMusic);
        } else {
            // Music cycles through the list: with 3 tracks, level 4 plays track 1.
            GameManager.PlayMusic(levelMusic[GameManager.level % levelMusic.Count]);
        }

        // Level 0 and level 1 both use levels[0], and levels past the end of the list reuse the
        // last definition.
        var iLevel = GameManager.level - 1;
        if (iLevel < 0) {
            iLevel = 0;
        } else if (iLevel >= levels.Count) {
            iLevel = levels.Count - 1;
        }

        var level = this.levels[iLevel];
        this.material = level.material;
        this.killsPerDrop = level.killsPerDrop;
        this.spawnDensity = level.spawnDensity;
        // The list is shared by reference, not copied.
        this.spawners = level.spawners;
        this.totalCount = level.levelLength;

        GameManager.instance.musicSource.volume = 0.4f;

        RenderSettings.fogColor = this.fogColor;
        this.bgCamera.backgroundColor = this.fogColor;

        segmentIndex = 0;
        // The old rail's meshes are destroyed with it.
        foreach (var node in rail) {
            Destroy (node.mesh);
        }
        rail = new List<Node> ();

        // Reset ourselves.
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;

        // rail0 sits one segment behind the tracker and only serves as the start of rail1's mesh.
        // It is never added, so index 0 is the node at the tracker.
        var rail0 = new Node(tracker.position - tracker.forward * segmentSize, tracker.forward, tracker.up);
        var rail1 = new Node(tracker.position, tracker.forward * segmentSize, tracker.up);
        var rail2 = new Node(tracker.position + tracker.forward * segmentSize, tracker.forward, tracker.up);

        rail1.mesh = SegmentBetween (rail0, rail1);
        rail2.mesh = SegmentBetween (rail1, rail2);

        rail.Add (rail1);
        rail.Add (rail2);

        tracker.LookAt (rail2.position);

        // Extends the two seed nodes out to the draw distance.
        EnsureDrawDistance ();
    }
}
