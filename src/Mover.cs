/*
 * Moves a unit along A* paths, keeps those paths in a cache shared by every mover, and keeps the
 * owner's movement in step with remote copies over the network. MoveToPosition runs on the owner.
 * It either reuses a cached path or asks the Seeker for one, and OnPathFound stores the result
 * before FollowPath starts it. FollowPath sends the rounded waypoints to the other peers, and each
 * peer then walks them in Update. Update advances a simulated virtualPosition, eases the displayed
 * realPosition toward it, and applies that to the transform. On non-owners, RPC_UpdatePosition
 * tunes a speed multiplier so the replica stays close to the owner.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Mover : MonoBehaviour
{
    /// <summary>
    /// Invoked from DoStopMove each time an active move ends, whether it ends locally or through
    /// the stop RPC.
    /// </summary>
    public Mover.MoveStoppedHandler OnMoveStopped;

    /// <summary>
    /// Scaled by the tile width in Awake. This puts it in the same units as MoveSpeed, so
    /// PlayRunAnim's speed ratio is meaningful.
    /// </summary>
    [SerializeField]
    private float moveDefaultSpeed;
    [SerializeField]
    private SpriteAnimationRuntime2 spriteAnim;
    [SerializeField]
    private bool netSync;
    [SerializeField]
    private float positionNetSyncPeriod;
    [SerializeField]
    private float positionNetSyncPeriodVariance;
    /// <summary>
    /// Multiplies MoveSpeed when a non-owner's displayed position catches up to its simulated
    /// position.
    /// </summary>
    [SerializeField]
    private float netSyncPosCatchingSpeedModifier;
    [SerializeField]
    private float netPosLateSpeedBonus;
    [SerializeField]
    private float netPosEarlySpeedMalus;
    [SerializeField]
    private float netPosSpeedModifierMin;
    [SerializeField]
    private float netPosSpeedModifierMax;
    /// <summary>
    /// Seconds. An "early" position update older than this is ignored, and the speed multiplier is
    /// reset to 1.
    /// </summary>
    [SerializeField]
    private float netPosEarlyMaxLag;
    [SerializeField]
    private bool snapToPixelGrid = true;
    /// <summary>
    /// Sprites are shifted by a random whole number in [-maxSpriteOffset, maxSpriteOffset] on both
    /// ground axes. A value of 0 disables the shift.
    /// </summary>
    [SerializeField]
    private int maxSpriteOffset;
    [SerializeField]
    private bool debug;
    [SerializeField]
    private bool debugPath;
    [SerializeField]
    private bool debugRepulsiveForce;
    [SerializeField]
    private bool debugControllerColliderHit;
    [SerializeField]
    private bool debugPositions;
    private Seeker pathSeeker;
    /// <summary>
    /// Destination of the current move request. It is also reused when a request is restarted after
    /// a graph update or a superseded path request.
    /// </summary>
    private Vector3 moveTargetPos;
    private float approachDistance;
    private float previousMoveSpeed;
    private SimMonoBehaviour simMB;
    private bool isRequestingPath;
    private Vector3 currentPathRequestTargetPos;
    /// <summary>
    /// Set when MoveToPosition is called for a new target while a path request is still in flight.
    /// OnPathFound then discards its result and asks again.
    /// </summary>
    private bool restartPathRequestOnceCurrentDone;
    private Vector3 currentMoveDirection;
    private Dungeon dungeon;
    private GameNetworkManager gameNetManager;
    private bool isFollowingPath;
    private Int2Position[] vectorPath;
    /// <summary>
    /// The callback that fires at the end of the path. It is cleared while a path is being
    /// searched, so a previous request's callback cannot fire for the new route.
    /// </summary>
    private MoveTargetReachedHandler onMoveTargetReached;
    /// <summary>
    /// The callback waiting for the current request. It moves into onMoveTargetReached only once a
    /// path is found, cached, or the target is already within reach.
    /// </summary>
    private MoveTargetReachedHandler onPathFound_onMoveTargetReached;
    private Attacker attackerCpnt;
    private UniqueIDNetSyncElement netSyncElement;
    /// <summary>
    /// Built by MoveToPosition as "start&gt;target": node indices, or rounded "x,z" coordinates
    /// when no node is found, e.g. "12&gt;57". Remote peers compare it to match position updates to
    /// the path they are walking.
    /// </summary>
    private StaticString pathKey;
    private int pathIndex;
    private static readonly char VECTORPATH_POSITIONS_SEPARATOR = ';';
    private static readonly char VECTORPATH_COORDINATES_SEPARATOR = ',';
    /// <summary>
    /// Static, so paths found by one mover are reused by every other mover. OnGraphsUpdatedStatic
    /// clears it.
    /// </summary>
    private static Dictionary<StaticString, CachedPath> pathCache = new Dictionary<StaticString, CachedPath>();
    private static Dictionary<StaticString, CachedPath> pathCacheTmp = new Dictionary<StaticString, CachedPath>();
    private static readonly uint MAX_PATH_CACHE_SIZE = 100u;
    private bool netSyncPosition;
    private float nextPositionSyncTime;
    private Transform tfm;
    /// <summary>
    /// Simulated position along the path. realPosition trails it smoothly on non-owners, and the
    /// transform shows realPosition, snapped to the pixel grid if enabled.
    /// </summary>
    private Vector3 virtualPosition;
    private Vector3 realPosition;
    private ITimeSynchronizationService timeSyncManager;
    /// <summary>
    /// Latency catch-up time taken from a remote path start. Update adds it to the first frame's
    /// delta and then zeroes it.
    /// </summary>
    private float additionnalDeltaTime;
    private Health healthCpnt;
    /// <summary>
    /// Scales remote path speed on non-owners. RPC_UpdatePosition raises it toward
    /// netPosSpeedModifierMax when late and lowers it toward netPosSpeedModifierMin when early.
    /// </summary>
    private float netPosSyncSpeedModifier = 1f;
    private Mover _hitMover;

    private StringBuilder vectorPathSerializerStrBuilder = new StringBuilder();

    public event Mover.MoveDirectionChangedHandler OnMoveDirectionChanged;

    /// <summary>
    /// Number of Seeker requests still waiting, counted over all movers. It goes up when a request
    /// starts and down in OnPathFound or OnDeath.
    /// </summary>
    public static int CurrentPathRequestCount { get; private set; }

    public bool CanMove { get; set; }

    public float MoveSpeed { get; set; }

    public bool IsMoving { get; private set; }

    public Vector3 MoveDirection => currentMoveDirection;

    /// <summary>
    /// Must be called once before the shared path cache is cleared on graph updates. Without it,
    /// cached paths keep pointing at old node indices.
    /// </summary>
    public static void ListenToGraphsUpdates()
    {
        AstarPath.OnGraphsUpdated += OnGraphsUpdatedStatic;
    }

    public static GraphNode GetClosestWalkableNodeFromPosition(Vector3 position)
    {
        // Walkability is enforced but distance is not, so the nearest walkable node is returned
        // however far away it is.
        NNConstraint constraint = new NNConstraint();
        constraint.constrainWalkability = true;
        constraint.constrainDistance = false;
        NNInfo nearest = AstarPath.active.GetNearest(position, constraint);
        return nearest.node;
    }

    /// <summary>
    /// Owner-side entry point. It runs the guards, resolves the start and target nodes, builds the
    /// cache key, and then does one of three things: follows a cached path, waits for queued graph
    /// updates, or starts (or schedules) a Seeker request. With approachDistance 0, only a target
    /// at exactly the current position counts as already reached.
    /// </summary>
    public void MoveToPosition(Vector3 targetPosition, MoveTargetReachedHandler onMoveTargetReached = null, bool forceRePath = false, float approachDistance = 0f)
    {
        if (this.debug)
        {
            Diagnostics.Log(base.name + " > MoveToPosition: current pos=" + this.tfm.position + " virtual pos=" + this.virtualPosition + " targetPosition=" + targetPosition + " onMoveTargetReached=" + onMoveTargetReached + " forceRePath=" + forceRePath + " approachDistance=" + approachDistance);
        }
        // Remote replicas only follow paths and stop commands sent by the owner, so a request
        // started here would go out of sync.
        if (this.netSync && !this.netSyncElement.IsOwnedByLocalPlayer())
        {
            Diagnostics.LogError(base.name + " > MoveToPosition should only be called on owner side!");
            return;
        }
        if (!this.CanMove)
        {
            Diagnostics.Log(base.name + " > Cannot move");
            return;
        }
        if (this.attackerCpnt != null && this.attackerCpnt.Target != null)
        {
            this.attackerCpnt.StopAttack();
        }
        // A repeated call with the same target and callback is ignored unless forceRePath is set.
        // The graph-update and restart paths pass true so they are never ignored.
        if (!forceRePath && this.IsMoving && this.moveTargetPos == targetPosition && this.onMoveTargetReached == onMoveTargetReached)
        {
            if (this.debug)
            {
                Diagnostics.Log(base.name + " > Already moving to the same position with the same final action");
            }
            return;
        }
        this.IsMoving = true;
        this.netSyncPosition = (this.netSync && this.positionNetSyncPeriod > 0f && this.gameNetManager.IsMultiplayerSession() && this.netSyncElement.IsOwnedByLocalPlayer());
        if (this.netSyncPosition)
        {
            // The first sync time is drawn from [now, now + 2 × period]. This spreads updates from
            // many movers across frames, e.g. with a period of 0.5 the first send is between 0 and
            // 1 second away.
            this.nextPositionSyncTime = Time.time + this.positionNetSyncPeriod + RandomGenerator.RangeFloat(-this.positionNetSyncPeriod, this.positionNetSyncPeriod);
        }
        this.moveTargetPos = targetPosition;
        this.onPathFound_onMoveTargetReached = onMoveTargetReached;
        this.onMoveTargetReached = null;
        this.approachDistance = approachDistance;
        // Example: with approachDistance 1.5, a target at a squared distance of 2.0 (≤ 2.25) is
        // reached at once. The end-of-path logic and callback run without any pathfinding.
        if (this.dungeon.GetSqrDistance(this.tfm.position, targetPosition) <= this.approachDistance * this.approachDistance)
        {
            if (this.debug)
            {
                Diagnostics.LogError(base.name + " > Already reached destination");
            }
            this.onMoveTargetReached = this.onPathFound_onMoveTargetReached;
            this.OnEndOfPathReached();
            return;
        }
        NNConstraint nnConstraint = new NNConstraint();
        nnConstraint.constrainWalkability = true;
        GraphNode startNode = AstarPath.active.GetNearest(this.tfm.position, nnConstraint).node;
        if (startNode == null)
        {
            Diagnostics.LogError(string.Concat(new object[]
            {
                base.name,
                " > No nearest node found from start (",
                this.tfm.position,
                ")"
            }));
        }
        GraphNode targetNode = AstarPath.active.GetNearest(targetPosition, nnConstraint).node;
        if (targetNode == null)
        {
            Diagnostics.LogError(string.Concat(new object[]
            {
                base.name,
                " > No nearest node found from target (",
                targetPosition,
                ")"
            }));
        }
        // Different areas are not connected. The request still goes ahead, and the result depends
        // on what the Seeker returns.
        if (startNode != null && targetNode != null && startNode.Area != targetNode.Area)
        {
            Diagnostics.LogWarning(string.Concat(new object[]
            {
                base.name,
                " > Trying to move to a different pathfinding grid (",
                this.tfm.position,
                " -> ",
                targetPosition,
                ")"
            }));
        }
        this.isFollowingPath = false;
        StringBuilder stringBuilder = new StringBuilder();
        if (startNode != null)
        {
            stringBuilder.Append(startNode.NodeIndex);
        }
        else
        {
            // The fallback key uses rounded ground coordinates, e.g. position (3.5, 0, -2.4) gives
            // "4,-2" with half-away-from-zero rounding.
            stringBuilder.AppendFormat("{0},{1}", Extensions.RoundHalfAwayFromZeroToInt(this.tfm.position.x), Extensions.RoundHalfAwayFromZeroToInt(this.tfm.position.z));
        }
        stringBuilder.Append(">");
        if (targetNode != null)
        {
            stringBuilder.Append(targetNode.NodeIndex);
        }
        else
        {
            stringBuilder.AppendFormat("{0},{1}", Extensions.RoundHalfAwayFromZeroToInt(this.moveTargetPos.x), Extensions.RoundHalfAwayFromZeroToInt(this.moveTargetPos.z));
        }
        this.pathKey = (StaticString)stringBuilder.ToString();
        if (pathCache.ContainsKey(this.pathKey))
        {
            // CachedPath is a struct, so the incremented copy must be written back into the
            // dictionary for the count to stick.
            CachedPath cachedPath = pathCache[this.pathKey];
            cachedPath.UseCount += 1u;
            pathCache[this.pathKey] = cachedPath;
            if (this.debug)
            {
                Diagnostics.Log("{0} > Mover.MoveToPosition({1} > {2}): Getting path from cache! \\o/ (pathKey={3}, use count={4})", new object[]
                {
                    base.name,
                    this.tfm.position,
                    this.moveTargetPos,
                    this.pathKey,
                    cachedPath.UseCount
                });
            }
            this.onMoveTargetReached = this.onPathFound_onMoveTargetReached;
            this.FollowPath(cachedPath.Path);
            return;
        }
        if (this.debug)
        {
            Diagnostics.LogWarning("{0} > Mover.MoveToPosition({1} > {2}): path not in cache, computing it :( (pathKey={3})", new object[]
            {
                base.name,
                this.tfm.position,
                this.moveTargetPos,
                this.pathKey
            });
        }
        // A path computed now would use the graph that is about to change. The instance handler
        // removes itself and reissues the request with forceRePath.
        if (AstarPath.active.IsAnyGraphUpdatesQueued)
        {
            if (this.debug)
            {
                Diagnostics.Log(base.name + " > Graph is updating, waiting for it to complete...");
            }
            AstarPath.OnGraphsUpdated += this.OnGraphsUpdated;
        }
        else if (this.isRequestingPath && this.currentPathRequestTargetPos != this.moveTargetPos)
        {
            if (this.debug)
            {
                Diagnostics.Log(base.name + " > Already requesting path, waiting for it to complete, then we'll restart...");
            }
            this.restartPathRequestOnceCurrentDone = true;
        }
        else
        {
            this.isRequestingPath = true;
            this.restartPathRequestOnceCurrentDone = false;
            this.currentPathRequestTargetPos = this.moveTargetPos;
            CurrentPathRequestCount++;
            if (this.debug)
            {
                Diagnostics.Log(string.Concat(new object[]
                {
                    base.name,
                    " > Mover.MoveToPosition(",
                    this.tfm.position,
                    " > ",
                    this.moveTargetPos,
                    "): >>>>> Requesting path"
                }));
            }
            // OnPathFound is called asynchronously with the result. isRequestingPath stays true
            // until then.
            this.pathSeeker.StartPath(this.tfm.position, this.moveTargetPos, new OnPathDelegate(this.OnPathFound));
        }
    }

    /// <summary>
    /// Teleports the unit by setting all three positions together. This stops Update from easing
    /// realPosition from the old spot or moving the transform back.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        this.virtualPosition = position;
        this.realPosition = position;
        this.tfm.position = position;
    }

    public void OnGraphsUpdated(AstarPath astarPath)
    {
        AstarPath.OnGraphsUpdated -= this.OnGraphsUpdated;
        this.MoveToPosition(this.moveTargetPos, this.onPathFound_onMoveTargetReached, true, this.approachDistance);
    }

    /// <summary>
    /// The direction event fires only when the normalized direction changes, so a move that changes
    /// speed but not heading does not raise it. The sprite direction is set on every call.
    /// </summary>
    public void UpdateMoveDirection(Vector3 direction)
    {
        if (this.currentMoveDirection.normalized != direction.normalized)
        {
            if (this.OnMoveDirectionChanged != null)
            {
                OnMoveDirectionChanged(direction);
            }
            this.currentMoveDirection = direction;
        }
        if (this.spriteAnim != null)
        {
            this.spriteAnim.SetAnimDirection(direction);
        }
    }

    /// <summary>
    /// With net sync, the stop goes out as an RPC to all peers, and the position is converted to
    /// Int2Position. Without net sync, it runs locally with the exact transform position.
    /// </summary>
    public void StopMove(bool playIdleAnim = true)
    {
        if (!this.IsMoving)
        {
            return;
        }
        if (this.netSync)
        {
            this.netSyncElement.SendRPCToAll(UniqueIDRPC.Mover_DoStopMove, new object[]
            {
                playIdleAnim,
                (Int2Position)this.tfm.position
            });
        }
        else
        {
            this.DoStopMove(playIdleAnim, this.tfm.position);
        }
    }

    private void RPC_DoStopMove(bool playIdleAnim, Int2Position stopPosition)
    {
        this.DoStopMove(playIdleAnim, (Vector3)stopPosition);
    }

    /// <summary>
    /// The IsMoving guard makes repeated stops harmless. virtualPosition jumps to the stop
    /// position, and Update then brings realPosition and the transform to match.
    /// </summary>
    private void DoStopMove(bool playIdleAnim, Vector3 stopPosition)
    {
        if (!this.IsMoving)
        {
            return;
        }
        this.virtualPosition = stopPosition;
        this.isFollowingPath = false;
        this.IsMoving = false;
        this.netSyncPosition = false;
        this.isRequestingPath = false;
        if (this.OnMoveStopped != null)
        {
            this.OnMoveStopped();
        }
        this.StopRunAnim();
    }

    /// <summary>
    /// Graph changes can change node indices and routes, so every cached path is dropped.
    /// </summary>
    private static void OnGraphsUpdatedStatic(AstarPath astarPath)
    {
        pathCache.Clear();
    }

    /// <summary>
    /// The dependencies are resolved here. Later code uses tfm, dungeon, timeSyncManager and the
    /// sync element without null checks, except for simMB, attackerCpnt, healthCpnt and spriteAnim.
    /// </summary>
    protected virtual void Awake()
    {
        this.tfm = base.transform;
        this.virtualPosition = this.tfm.position;
        this.realPosition = this.tfm.position;
        this.pathSeeker = base.GetComponent<Seeker>();
        this.simMB = base.GetComponent<SimMonoBehaviour>();
        this.attackerCpnt = base.GetComponent<Attacker>();
        this.netSyncElement = base.GetComponent<UniqueIDNetSyncElement>();
        this.dungeon = SingletonManager.Get<Dungeon>(true);
        this.gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
        this.timeSyncManager = Services.GetService<ITimeSynchronizationService>();
        this.healthCpnt = base.GetComponent<Health>();
        if (this.healthCpnt != null)
        {
            this.healthCpnt.OnDeath += this.OnDeath;
        }
        this.moveDefaultSpeed *= this.dungeon.GetTileSize().x;
        this.CanMove = true;
        if (this.spriteAnim != null && this.maxSpriteOffset > 0)
        {
            // The int overload of Random.Range excludes its upper bound, so the +1 makes the range
            // inclusive. With maxSpriteOffset 2, the values are -2 to 2.
            this.spriteAnim.transform.localPosition += (float)UnityEngine.Random.Range(-this.maxSpriteOffset, this.maxSpriteOffset + 1) * Vector3.right;
            this.spriteAnim.transform.localPosition += (float)UnityEngine.Random.Range(-this.maxSpriteOffset, this.maxSpriteOffset + 1) * Vector3.forward;
        }
    }

    /// <summary>
    /// The Seeker callback. It releases the request slot, restarts if the target changed meanwhile,
    /// rounds the waypoints to grid cells, stores them in the shared cache, and follows them only
    /// if the move was not stopped during the search.
    /// </summary>
    private void OnPathFound(Path path)
    {
        CurrentPathRequestCount--;
        this.isRequestingPath = false;
        if (this.restartPathRequestOnceCurrentDone)
        {
            if (this.debug)
            {
                Diagnostics.LogWarning(string.Concat(new object[]
                {
                    base.name,
                    " > Mover.OnPathFound: restarting path request to ",
                    this.moveTargetPos,
                    "!"
                }));
            }
            this.MoveToPosition(this.moveTargetPos, this.onPathFound_onMoveTargetReached, true, this.approachDistance);
            return;
        }
        // The callback is released even when IsMoving is false further down. In that case
        // FollowPath is skipped, so it does not fire.
        this.onMoveTargetReached = this.onPathFound_onMoveTargetReached;
        List<Vector3> vectorPath = path.vectorPath;
        Int2Position[] roundedPath = new Int2Position[vectorPath.Count];
        for (int i = 0; i < vectorPath.Count; i++)
        {
            // Waypoints keep only their ground coordinates: x maps to x and z maps to y in
            // Int2Position, rounded half away from zero.
            roundedPath[i].x = Extensions.RoundHalfAwayFromZeroToInt(vectorPath[i].x);
            roundedPath[i].y = Extensions.RoundHalfAwayFromZeroToInt(vectorPath[i].z);
        }
        if (pathCache.ContainsKey(this.pathKey))
        {
            if (this.debug)
            {
                Diagnostics.LogWarning("{0} > Mover.OnPathFound: {1} path already cached!", new object[]
                {
                    base.name,
                    this.pathKey
                });
            }
        }
        else
        {
            // Once the cache holds more than 100 entries, it is rebuilt with only the paths used
            // more than once, and their counts are reset to 0. A kept path must be reused twice
            // again to survive the next cleanup, and all single-use paths are dropped.
            if (pathCache.Count > (long)((ulong)Mover.MAX_PATH_CACHE_SIZE))
            {
                pathCacheTmp.Clear();
                IEnumerator enumerator = pathCache.Keys.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    object currentKey = enumerator.Current;
                    StaticString cachedPathKey = currentKey as StaticString;
                    if (pathCache[cachedPathKey].UseCount > 1u)
                    {
                        Mover.CachedPath cachedPath = pathCache[cachedPathKey];
                        cachedPath.UseCount = 0u;
                        pathCacheTmp.Add(cachedPathKey, cachedPath);
                    }
                }
                // A new dictionary is created from the temporary one, so pathCacheTmp can be
                // cleared and reused next time.
                pathCache = new Dictionary<StaticString, CachedPath>(pathCacheTmp);
                if (this.debug)
                {
                    Diagnostics.LogWarning("{0} > Mover.OnPathFound: path cache cleaned, {1} paths kept!", new object[]
                    {
                        base.name,
                        pathCache.Count
                    });
                }
            }
            pathCache.Add(this.pathKey, new Mover.CachedPath
            {
                Path = roundedPath,
                UseCount = 1u
            });
        }
        if (!this.IsMoving)
        {
            Diagnostics.Log(base.name + " > Move stopped during path finding");
            return;
        }
        this.FollowPath(roundedPath);
    }

    /// <summary>
    /// On a networked mover, the owner sends the waypoints, the path key and the synchronized start
    /// time to the others, and then follows locally with no catch-up (-1). For example, waypoints
    /// (1,2),(3,4) serialize as "1,2;3,4".
    /// </summary>
    public void FollowPath(Int2Position[] vectorPath)
    {
        if (this.netSync)
        {
            this.vectorPathSerializerStrBuilder.Length = 0;
            for (int i = 0; i < vectorPath.Length; i++)
            {
                this.vectorPathSerializerStrBuilder.AppendFormat("{0}{1}{2}", vectorPath[i].x, VECTORPATH_COORDINATES_SEPARATOR, vectorPath[i].y);
                if (i < vectorPath.Length - 1)
                {
                    this.vectorPathSerializerStrBuilder.Append(VECTORPATH_POSITIONS_SEPARATOR);
                }
            }
            this.netSyncElement.SendRPCToOthers(UniqueIDRPC.Mover_DoFollowPath, new object[]
            {
                this.pathKey,
                this.vectorPathSerializerStrBuilder.ToString(),
                timeSyncManager.Time.RoundWithDecimals(2)
            });
            this.DoFollowPath(this.pathKey, vectorPath, -1f);
        }
        else
        {
            this.DoFollowPath(this.pathKey, vectorPath, -1f);
        }
    }

    /// <summary>
    /// Parses the owner's "x,y;x,y" string. Any malformed entry, including an empty string (which
    /// splits into one empty element), drops the whole path with an error.
    /// </summary>
    private void RPC_DoFollowPath(Cyrotor.StaticString pathKey, string vectorPathSerial, float ownerStartTime)
    {
        string[] positionStrings = vectorPathSerial.Split(new char[]
        {
            VECTORPATH_POSITIONS_SEPARATOR
        });
        Int2Position[] parsedPath = new Int2Position[positionStrings.Length];
        for (int i = 0; i < positionStrings.Length; i++)
        {
            string[] coordinates = positionStrings[i].Split(new char[]
            {
                VECTORPATH_COORDINATES_SEPARATOR
            });
            int x;
            int y;
            if (coordinates.Length != 2 || !int.TryParse(coordinates[0], out x) || !int.TryParse(coordinates[1], out y))
            {
                Diagnostics.LogError(base.name + " > Invalid path received: " + vectorPathSerial);
                return;
            }
            parsedPath[i].x = x;
            parsedPath[i].y = y;
        }
        this.DoFollowPath(pathKey, parsedPath, ownerStartTime);
    }

    /// <summary>
    /// Common start of path following for owner and replicas. It places virtualPosition on the
    /// first waypoint, refreshes MoveSpeed from the simulation when present, and resets the path
    /// index.
    /// </summary>
    private void DoFollowPath(StaticString pathKey, Int2Position[] vectorPath, float ownerStartTime = -1f)
    {
        if (vectorPath.Length < 1)
        {
            Diagnostics.LogError(base.name + " > Empty path returned!");
            return;
        }
        if (!this.CanMove)
        {
            return;
        }
        this.virtualPosition = (Vector3)vectorPath[0];
        if (this.simMB != null)
        {
            // The same tile-width scaling as moveDefaultSpeed in Awake.
            this.MoveSpeed = this.GetMoveSpeed() * this.dungeon.GetTileSize().x;
        }
        this.previousMoveSpeed = this.MoveSpeed;
        this.IsMoving = true;
        this.isFollowingPath = true;
        this.pathKey = pathKey;
        this.vectorPath = vectorPath;
        this.pathIndex = 0;
        float time = (float)this.timeSyncManager.Time;
        // Remote peers get the time elapsed since the owner started. For example, an owner start
        // of 10.00 and a local time of 10.25 add 0.25 s of travel to the first Update frame. Start
        // times in the future or ≤ 0 add nothing.
        if (ownerStartTime > 0f && ownerStartTime < time)
        {
            this.additionnalDeltaTime = time - ownerStartTime;
        }
        else
        {
            this.additionnalDeltaTime = 0f;
        }
        this.PlayRunAnim();
    }

    protected virtual float GetMoveSpeed()
    {
        return this.simMB.GetSimPropertyValue(SimulationProperties.MoveSpeedReal);
    }

    /// <summary>
    /// Advances the path, sends periodic position updates from the owner, eases realPosition toward
    /// virtualPosition, and writes the transform. These steps run in this order every frame.
    /// </summary>
    private void Update()
    {
        if (this.isFollowingPath)
        {
            if (this.debugPath)
            {
                int positionIndex = 0;
                foreach (Int2Position position in this.vectorPath)
                {
                    Vector3 pathPoint = (Vector3)position;
                    Debug.DrawLine(pathPoint, pathPoint + 2f * Vector3.up, (this.pathIndex != positionIndex) ? Color.blue : Color.red);
                    positionIndex++;
                }
            }
            // Skips ahead while later waypoints are strictly closer to virtualPosition. This keeps
            // the index right after a jump, such as a sync correction or a path start.
            float closestSqrDistance = this.dungeon.GetSqrDistance(this.virtualPosition, (Vector3)this.vectorPath[this.pathIndex]);
            while (this.pathIndex + 1 < this.vectorPath.Length)
            {
                float sqrDistance = this.dungeon.GetSqrDistance(this.virtualPosition, (Vector3)this.vectorPath[this.pathIndex + 1]);
                if (sqrDistance >= closestSqrDistance)
                {
                    break;
                }
                closestSqrDistance = sqrDistance;
                this.pathIndex++;
            }
            if (this.pathIndex + 1 < this.vectorPath.Length)
            {
                // A negative dot product means the current and next waypoints lie on opposite
                // sides of virtualPosition. The mover is already between them, so it aims at the
                // next one.
                if (Vector3.Dot((Vector3)this.vectorPath[this.pathIndex + 1] - this.virtualPosition, (Vector3)this.vectorPath[this.pathIndex] - this.virtualPosition) < 0f)
                {
                    this.pathIndex++;
                }
            }
            Vector3 newPosition = this.virtualPosition;
            float deltaTime = Time.deltaTime + this.additionnalDeltaTime;
            this.additionnalDeltaTime = 0f;
            // The distance to travel this frame. On replicas it is scaled by
            // netPosSyncSpeedModifier so they can catch up or fall back toward the owner.
            float remainingDistance = this.MoveSpeed * deltaTime;
            if (this.netSync && !this.netSyncElement.IsOwnedByLocalPlayer())
            {
                remainingDistance *= this.netPosSyncSpeedModifier;
            }
            bool endOfPathReached = false;
            // Spends the frame's distance across several waypoints if needed. For example, with 2
            // units to travel and a waypoint 1.5 away, the mover lands on it and carries 0.5
            // toward the next. Division by magnitude is safe because the loop needs
            // remainingDistance > 0 and magnitude ≥ remainingDistance.
            while (!endOfPathReached && remainingDistance > 0f)
            {
                Vector3 toWaypoint = (Vector3)this.vectorPath[this.pathIndex] - newPosition;
                float magnitude = toWaypoint.magnitude;
                if (magnitude >= remainingDistance)
                {
                    newPosition += toWaypoint * (remainingDistance / magnitude);
                    break;
                }
                newPosition = (Vector3)this.vectorPath[this.pathIndex];
                remainingDistance -= magnitude;
                this.pathIndex++;
                if (this.pathIndex >= this.vectorPath.Length)
                {
                    endOfPathReached = true;
                    break;
                }
            }
            Vector3 direction = newPosition - this.virtualPosition;
            this.UpdateMoveDirection(direction);
            this.virtualPosition = newPosition;
            // The approach check uses the displayed transform position, not virtualPosition. A
            // move with approachDistance > 0 can end before the last waypoint.
            if (this.approachDistance > 0f && this.dungeon.GetSqrDistance(this.tfm.position, this.moveTargetPos) <= this.approachDistance * this.approachDistance)
            {
                endOfPathReached = true;
            }
            if (endOfPathReached)
            {
                this.OnEndOfPathReached();
            }
        }
        if (this.netSyncPosition && Time.time >= this.nextPositionSyncTime)
        {
            this.netSyncElement.SendUnreliableRPCToOthers(UniqueIDRPC.Mover_UpdatePosition, new object[]
            {
                (Int2Position)this.virtualPosition,
                this.pathKey,
                this.pathIndex,
                this.timeSyncManager.Time.RoundWithDecimals(2)
            });
            // Later sends are spread over [now, now + 2 × period], just like the first one set in
            // MoveToPosition.
            this.nextPositionSyncTime = Time.time + this.positionNetSyncPeriod + UnityEngine.Random.Range(-this.positionNetSyncPeriod, this.positionNetSyncPeriod);
        }
        Vector3 positionOffset = this.virtualPosition - this.realPosition;
        // Height is removed, so only ground-plane offsets affect facing and catch-up.
        positionOffset -= positionOffset.y * Vector3.up;
        float offsetSqrMagnitude = positionOffset.sqrMagnitude;
        if (offsetSqrMagnitude > 0f)
        {
            // A squared offset above 10 (more than about 3.16 units) turns the sprite toward the
            // catch-up movement, so a far correction does not look like sliding sideways.
            if (offsetSqrMagnitude > 10f)
            {
                this.UpdateMoveDirection(positionOffset);
            }
            if (this.netSync && !this.netSyncElement.IsOwnedByLocalPlayer())
            {
                // Replicas move at most catchUpStep per frame. For example, MoveSpeed 4, modifier
                // 1.5 and a 0.02 s frame give 0.12 units per frame, snapping once the gap is
                // smaller than that.
                float catchUpStep = this.MoveSpeed * this.netSyncPosCatchingSpeedModifier * Time.deltaTime;
                if (offsetSqrMagnitude > catchUpStep * catchUpStep)
                {
                    this.realPosition += catchUpStep * positionOffset.normalized;
                }
                else
                {
                    this.realPosition = this.virtualPosition;
                }
            }
            else
            {
                this.realPosition = this.virtualPosition;
            }
        }
        // Rounds the ground position in the transform's own local space, then converts it back to
        // world space, so the sprite sits on whole local units. Height is forced to 0.
        if (this.snapToPixelGrid)
        {
            Vector3 flatPosition = new Vector3(this.realPosition.x, 0f, this.realPosition.z);
            Vector3 localFlatPosition = this.tfm.InverseTransformPoint(flatPosition);
            localFlatPosition = localFlatPosition.RoundHalfAwayFromZero();
            flatPosition = this.tfm.TransformPoint(localFlatPosition);
            if (this.tfm.position != flatPosition)
            {
                this.tfm.position = flatPosition;
            }
        }
        else
        {
            this.tfm.position = this.realPosition;
        }
    }

    /// <summary>
    /// Keeps the run animation speed in line with changes to the simulated move speed during a
    /// move. It is skipped while the game is paused (timeScale 0).
    /// </summary>
    private void LateUpdate()
    {
        if (this.IsMoving && this.spriteAnim != null && Time.timeScale > 0f)
        {
            if (this.simMB != null)
            {
                this.MoveSpeed = this.GetMoveSpeed() * this.dungeon.GetTileSize().x;
            }
            if (this.MoveSpeed != this.previousMoveSpeed)
            {
                this.PlayRunAnim();
                this.previousMoveSpeed = this.MoveSpeed;
            }
        }
    }

    /// <summary>
    /// Replica-side correction. It compares the owner's path index and position with the local ones
    /// to decide whether the replica is late (speed up and jump the index forward) or early (slow
    /// down and move the index back). Dead units, messages from the future, other paths and
    /// out-of-range indices are ignored.
    /// </summary>
    private void RPC_UpdatePosition(Int2Position remotePosition, Cyrotor.StaticString remotePathKey, int remotePathIndex, float remoteTime)
    {
        if (this.healthCpnt != null && !this.healthCpnt.IsAlive())
        {
            return;
        }
        float localTime = (float)this.timeSyncManager.Time;
        bool isLate = false;
        bool isEarly = false;
        if (remoteTime > localTime)
        {
            return;
        }
        if (remotePathKey != this.pathKey)
        {
            return;
        }
        if (this.vectorPath == null || remotePathIndex < 0 || remotePathIndex >= this.vectorPath.Length)
        {
            return;
        }
        if (remotePathIndex > this.pathIndex)
        {
            isLate = true;
        }
        else if (remotePathIndex == this.pathIndex)
        {
            Vector3 currentWaypoint = (Vector3)this.vectorPath[this.pathIndex];
            // At the same index, the replica is late if the owner is closer to the current
            // waypoint than virtualPosition is.
            isLate = (Vector3.SqrMagnitude(currentWaypoint - (Vector3)remotePosition) < Vector3.SqrMagnitude(currentWaypoint - this.virtualPosition));
        }
        else
        {
            isEarly = (localTime - remoteTime <= this.netPosEarlyMaxLag);
        }
        if (isLate)
        {
            // A late replica first drops any slowdown, then adds the bonus up to the maximum. For
            // example, with a bonus of 0.1 and a max of 1.5, 0.8 becomes 1.0 and then 1.1.
            if (this.netPosSyncSpeedModifier < 1f)
            {
                this.netPosSyncSpeedModifier = 1f;
            }
            this.netPosSyncSpeedModifier = Mathf.Min(this.netPosSyncSpeedModifier + this.netPosLateSpeedBonus, this.netPosSpeedModifierMax);
            if (this.debugPositions)
            {
                Diagnostics.LogWarning("{0} > LATE this.netPosSyncSpeedModifier={1}", new object[]
                {
                    base.name,
                    this.netPosSyncSpeedModifier
                });
            }
            this.pathIndex = remotePathIndex;
        }
        else if (isEarly)
        {
            // The mirror of the late case: any speed-up is dropped first, then the malus is
            // subtracted down to the minimum.
            if (this.netPosSyncSpeedModifier > 1f)
            {
                this.netPosSyncSpeedModifier = 1f;
            }
            this.netPosSyncSpeedModifier = Mathf.Max(this.netPosSyncSpeedModifier - this.netPosEarlySpeedMalus, this.netPosSpeedModifierMin);
            if (this.debugPositions)
            {
                Diagnostics.LogWarning("{0} > EARLY this.netPosSyncSpeedModifier={1}", new object[]
                {
                    base.name,
                    this.netPosSyncSpeedModifier
                });
            }
            this.pathIndex = remotePathIndex;
        }
        else
        {
            // In step, or an early update that is too old, sets the multiplier back to normal
            // speed.
            this.netPosSyncSpeedModifier = 1f;
        }
    }

    private GraphNode GetClosestWalkableNode()
    {
        return GetClosestWalkableNodeFromPosition(this.tfm.position);
    }

    /// <summary>
    /// On the owner or a non-networked mover, it stops the move, which triggers the stop RPC when
    /// networked. Replicas only stop following and wait for that RPC. The callback is cleared after
    /// it runs, so it fires once per move.
    /// </summary>
    private void OnEndOfPathReached()
    {
        if (this.debug)
        {
            Diagnostics.LogWarning("Mover.OnEndOfPathReached");
        }
        this.isFollowingPath = false;
        if (!this.netSync || this.netSyncElement.IsOwnedByLocalPlayer())
        {
            this.StopMove(true);
        }
        if (this.onMoveTargetReached != null)
        {
            this.onMoveTargetReached();
            this.onMoveTargetReached = null;
        }
    }

    private void PlayRunAnim()
    {
        if (this.spriteAnim != null)
        {
            // Speed ratio in tile-scaled units, e.g. MoveSpeed 6 with default 4 plays the run
            // animation at 1.5×. A ratio of exactly 1 leaves the animation speed as it is.
            float speedRate = this.MoveSpeed / this.moveDefaultSpeed;
            if (speedRate != 1f)
            {
                this.spriteAnim.SetSpeed(speedRate, "RunBT");
            }
            this.spriteAnim.SetBool(SpriteAnimationBool.IsMoving, true);
        }
    }

    private void StopRunAnim()
    {
        if (this.spriteAnim != null)
        {
            this.spriteAnim.SetBool(SpriteAnimationBool.IsMoving, false);
        }
    }

    /// <summary>
    /// CanMove stays false after death, so later MoveToPosition and DoFollowPath calls do nothing.
    /// An in-flight request is released from the global count here.
    /// </summary>
    private void OnDeath(ulong attackerOwnerPlayerID)
    {
        this.StopMoving();
        if (this.isRequestingPath)
        {
            CurrentPathRequestCount--;
            this.isRequestingPath = false;
        }
    }

    /// <summary>
    /// Blocks further movement as well as stopping. CanMove must be set to true again before this
    /// mover can move.
    /// </summary>
    public void StopMoving()
    {
        this.CanMove = false;
        if (this.IsMoving)
        {
            this.StopMove(false);
        }
    }

    /// <summary>
    /// The rounded waypoint list for one path key, with a count of how many times it has been used.
    /// A count above 1 keeps the entry through a cache cleanup.
    /// </summary>
    public struct CachedPath
    {
        public Int2Position[] Path;
        public uint UseCount;
    }

    public delegate void MoveDirectionChangedHandler(Vector3 direction);

    public delegate void MoveStoppedHandler();
}
