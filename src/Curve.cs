/*
 * Piecewise curve read from XML that turns a game-state quantity, chosen by Abscissa, into a
 * number. GetValue measures that quantity from the room, dungeon, network session, ship config or
 * community events. It then walks CurvePoints to find the segment holding it, interpolates with
 * the point's fixed Factor or a Link slope, and clamps the result to Min/Max; where no segment
 * applies it returns the clamped BaseValue. Singletons and databases are cached in static fields
 * shared by every Curve, and the point scratch fields are static too, so they only hold meaning
 * inside one GetValue call.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class Curve
{
    private bool arePointsSorted = false;

    /// <summary>
    /// Fetched lazily in GetValue and kept once non-null; it is shared by all curves.
    /// </summary>
    private static Dungeon _dungeon;

    private static ShipConfig _shipConfig;
    static IDatabase<ShipConfig> _shipConfigDB;
    static GameNetworkManager _gameNetManager;
    static List<ulong> _withHeroesPlayerIDs;
    static ulong _playerID;
    /// <summary>
    /// _point and _nextPoint are scratch for the segment search in GetValue and are overwritten on
    /// each iteration.
    /// </summary>
    static CurvePoint _point;
    static CurvePoint _nextPoint;
    static PrivateGameConfigManager privateGameConfigManager;
    
    /// <summary>
    /// Infinite bounds mean GetCappedValue leaves a value unchanged unless Min or Max is set in
    /// XML.
    /// </summary>
    public Curve()
    {
        this.Min = float.NegativeInfinity; 
        this.Max = float.PositiveInfinity;
    }

    [XmlAttribute("Abscissa")]
    public CurveAbscissa Abscissa { get; private set; }
    [XmlAttribute("BaseValue")]
    public float BaseValue { get; private set; }
    [XmlAttribute("Min")]
    public float Min { get; private set; }
    [XmlAttribute("Max")] 
    public float Max { get; private set; }
    [XmlElement("CurvePoint")]
    public List<CurvePoint> CurvePoints { get; private set; }
    [XmlAttribute("Debug")] 
    public bool Debug { get; private set; }

    private void AssertPointsAreSorted()
    {
        if (!arePointsSorted)
        {
            arePointsSorted = true;
        }
    }

    /// <summary>
    /// Clamps into [Min, Max]: with Min 0 and Max 5, 7 becomes 5 and -2 becomes 0.
    /// </summary>
    private float GetCappedValue(
        float value)
    {
        float cappedValue = Mathf.Max(Mathf.Min(
            value, this.Max), this.Min);
        if (this.Debug)
        {
            Diagnostics.LogWarning(
                "Curve.GetCappedValue cappedValue=" + 
                cappedValue);
        }
        return cappedValue;
    }

    /// <summary>
    /// Returns -1 without clamping when a room-based abscissa gets no room or the abscissa is
    /// unknown. Room defaults to null, so callers of room-based curves must pass one.
    /// </summary>
    public  float GetValue(
        Room room = null)
    {
        // The dungeon is re-queried only while null. Only the SpaceShip case tests it for null
        // before use.
        if (_dungeon == null)
        {
            _dungeon = SingletonManager.Get<Dungeon>(false);
        }   
        float abscissaValue = 0;
        switch (this.Abscissa)
        {
            case CurveAbscissa.RoomDepth:
                if (room == null)
                {
                    Diagnostics.LogError(
                        "Curve.GetValue: a room must be specified to get the RoomDepth!");
                    return -1;
                }
                abscissaValue = room.Depth;
                break;
            case CurveAbscissa.RoomDepthPercent:
                if (room == null)
                {
                    Diagnostics.LogError(
                        "Curve.GetValue: a room must be specified to get the RoomDepthPercent!");
                    return -1;
                }
                // Depth as a percentage of the dungeon's MaxDepth: depth 3 with MaxDepth 12 gives
                // 25.
                abscissaValue = 100f * room.Depth / _dungeon.MaxDepth;
                break;
            case CurveAbscissa.RoomOpeningIndex:
                if (room == null)
                {
                    Diagnostics.LogError(
                        "Curve.GetValue: a room must be specified to get the RoomOpeningIndex!");
                    return -1;
                }
                abscissaValue = room.OpeningIndex;
                break;
            case CurveAbscissa.RoomOpeningIndexPercent:
                if (room == null)
                {
                    Diagnostics.LogError(
                        "Curve.GetValue: a room must be specified to get the RoomOpeningIndexPercent!");
                    return -1;
                }
                // Opening index as a percentage of RoomCount minus 2: index 4 with 10 rooms gives
                // 100 * 4 / 8 = 50.
                abscissaValue = 100f * room.OpeningIndex / (_dungeon.RoomCount - 2);
                break;
            case CurveAbscissa.RoomSurface:
                if (room == null)
                {
                    Diagnostics.LogError(
                        "Curve.GetValue: a room must be specified to get the FloorSurface!");
                    return -1;
                }
                abscissaValue = room.FloorSurface;
                break;            
            case CurveAbscissa.IsMultiplayer:
                if (_gameNetManager == null)
                {
                    _gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
                }
                // 1 in a multiplayer session, 0 otherwise.
                abscissaValue = _gameNetManager.IsMultiplayerSession() ? 1 : 0;
                break;            
            case CurveAbscissa.PlayerCount:
                if (_gameNetManager == null)
                {
                    _gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
                }
                abscissaValue = _gameNetManager.GetPlayerCount();
                break;            
            case CurveAbscissa.Level:
                abscissaValue = _dungeon.Level;
                break;
            case CurveAbscissa.Difficulty:
                abscissaValue = (int) _dungeon.Difficulty;
                break;
            case CurveAbscissa.ExitWaveNumber:
                abscissaValue = _dungeon.ExitWaveNumber;
                break;
            case CurveAbscissa.SpaceShip:
                // Defaults to the ship named for the next generation and switches to the current
                // dungeon's ship when a dungeon is cached. Only the database is cached; the ship
                // config is fetched again on each call.
                StaticString shipName = Dungeon.NextDungeonGenerationParams.ShipName;
                if (_dungeon != null)
                {
                    shipName = _dungeon.ShipName;               
                }
                if (_shipConfigDB == null)
                {
                    _shipConfigDB = Databases.GetDatabase<ShipConfig>();
                }
                _shipConfig = _shipConfigDB.GetValue(shipName);
                abscissaValue = _shipConfig.AbscissaValue;
                break;
            // 0 when there is no exit room, 1 when the crystal is Plugged, 2 for any other crystal
            // state.
            case CurveAbscissa.CrystalPhaseStatus:
                if (_dungeon.ExitRoom != null)
                {
                    if (_dungeon.CurrentCrystalState == CrystalState.Plugged)
                    {
                        abscissaValue = 1;
                    }
					else
					{
						abscissaValue = 2;
					}
                }
                else
                {
                    abscissaValue = 0;
                }
                break;

            // Counts players with no recruited hero. Outside multiplayer it stays 0. Otherwise it
            // starts from the player count, drops 1 if the local player has any active hero, then
            // drops one per distinct owner of remote active heroes. Example: 4 players, a local
            // hero, and remote heroes owned by A, A and B give 4 - 1 - 2 = 1.
            case CurveAbscissa.PlayerWithoutHeroCount:
                abscissaValue = 0;
                if (_gameNetManager == null)
                {
                    _gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
                }
                if (_gameNetManager.IsMultiplayerSession())
                {
                    abscissaValue = _gameNetManager.GetPlayerCount();
                    if (Hero.LocalPlayerActiveRecruitedHeroes.Count > 0)
                    {
                        abscissaValue--;
                    }
                    // The static list is reused between calls and cleared, so owners from a
                    // previous call are not counted.
                    if (_withHeroesPlayerIDs == null)
                    {
                        _withHeroesPlayerIDs = new List<ulong>();
                    }
                    else
                    {
                        _withHeroesPlayerIDs.Clear();
                    }
                    for (int recruitedHeroIt = 0;
                         recruitedHeroIt < Hero.RemotePlayersActiveRecruitedHeroes.Count;
                         ++recruitedHeroIt)
                    {
                        _playerID = Hero.RemotePlayersActiveRecruitedHeroes[recruitedHeroIt].NetSyncElement.OwnerPlayerID;
                        if (!_withHeroesPlayerIDs.Contains(_playerID))
                        {
                            _withHeroesPlayerIDs.Add(_playerID);
                        }
                    }
                    abscissaValue -= _withHeroesPlayerIDs.Count;
                }
                break;
            case CurveAbscissa.ResetResearchesCount:
                abscissaValue = _dungeon.ResetResearchesCount;
                break;
            case CurveAbscissa.EventForcingEnabled:
                // 1 when the dungeon's UpcomingPositiveEvents property is above 0, else 0.
                abscissaValue = (_dungeon.GetSimPropertyValue(SimulationProperties.UpcomingPositiveEvents) > 0 ? 1 : 0);
                break;
            case CurveAbscissa.CurrentCommunityEvent:
                if(privateGameConfigManager == null)
                {
                    privateGameConfigManager = SingletonManager.Get<PrivateGameConfigManager>(true);
                }
                // Takes the first active event in array order and stays 0 when none is active.
                for (int communityEventIt = 0; communityEventIt < privateGameConfigManager.CommunityEvents.Length; ++communityEventIt)
                {
                    if (privateGameConfigManager.IsCommunityEventActive(privateGameConfigManager.CommunityEvents[communityEventIt].Event))
                    {                  
                        // index+1 because 0 must be the default behavior
                        abscissaValue = communityEventIt + 1; 
                        break;
                    }
                }
                break;

            default:
                Diagnostics.LogError(
                    "Curve.GetValue: invalid abscissa (" + this.Abscissa + ")");
                return -1;
        }

        if (this.Debug)
        {
            Diagnostics.Log(
                "Curve.GetValue this.Abscissa=" + this.Abscissa);
            Diagnostics.Log(
                "Curve.GetValue abscissaValue=" + abscissaValue);
        }

        if (this.Debug)
        {
            Diagnostics.Log(
                "Curve.GetValue this.CurvePoints=" + this.CurvePoints);
        }

        if (this.CurvePoints != null)
        {
            if (this.Debug)
            {
                Diagnostics.Log(
                    "Curve.GetValue this.CurvePoints.Count=" + this.CurvePoints.Count);
            }
            this.AssertPointsAreSorted();
            // The search relies on points ascending by X. It returns the first point hit exactly,
            // or uses the first point whose X is at or below the value while the next point's X is
            // above it. The last point's segment extends without end, and a value below the first
            // point matches no segment, so it falls through to BaseValue.
            for (int pointIt = 0; 
                    pointIt < this.CurvePoints.Count; 
                    ++pointIt)
            {
                _point = this.CurvePoints[pointIt];
                // An exact hit returns the point's Y directly, before any factor is considered.
                if (abscissaValue == _point.X)
                {
                    // We hit a curve point!
                    if (this.Debug)
                    {
                        Diagnostics.Log(
                            "Curve.GetValue exact Curve._point found");
                    }
                    return this.GetCappedValue(_point.Y);
                }
                _nextPoint = (pointIt < this.CurvePoints.Count - 1) ?
                                    this.CurvePoints[pointIt+1] : null;
                if (_point.X <= abscissaValue &&
                    (_nextPoint == null || _nextPoint.X > abscissaValue))
                {
                    // This is the curve part corresponding to our abscissa value
                    if (this.Debug)
                    {
                        Diagnostics.Log(
                            "Curve.GetValue range start = " + _point.X);
                    }
                    float factor = 0;
                    // NegativeInfinity is the CurvePoint sentinel for no Factor, and a set Factor
                    // wins over Link. Example: a point at X 4, Y 1 with Factor 3, read at abscissa
                    // 6, gives 1 + 3 * 2 = 7.
                    if (_point.Factor != float.NegativeInfinity)
                    {
                        if (this.Debug)
                        {
                            Diagnostics.Log(
                                "Curve.GetValue factor set");
                        }
                        factor = _point.Factor;
                    }
                    else if (_point.Link && _nextPoint != null)
                    {
                        if (this.Debug)
                        {
                            Diagnostics.Log(
                                "Curve.GetValue compute factor for link");
                        }
                        // The slope to the next point gives linear interpolation: points (0, 10)
                        // linked to (10, 30), read at abscissa 5, give slope 2 and 10 + 2 * 5 =
                        // 20. A Link on the last point has no next point and falls to the else
                        // branch.
                        factor = (_nextPoint.Y - _point.Y) / (_nextPoint.X - _point.X);
                    }
                    else
                    {
                        if (this.Debug)
                        {
                            Diagnostics.Log(
                                "Curve.GetValue neither factor nor link = base value");
                        }
                        // Leaves the point loop, so the clamped BaseValue is returned rather than
                        // this point's Y.
                        break;
                    }
                    return this.GetCappedValue(_point.Y + 
                                            factor * (abscissaValue - _point.X));
                }
            }
        }
        // Reached when CurvePoints is null, when no segment contains the value, or when the
        // segment has neither Factor nor Link.
        return this.GetCappedValue(this.BaseValue);
    }
}
