// Stand-in for the game (Drift19): only the members that the plugin reads. It holds the values that the
// game would set during a race; whoever plays the game's part (the example, the tests) sets them.
using VehiclePhysics;

namespace Drift19;

public class MainApplication
{
    public static MainApplication Instance { get; set; }

    public RaceManager GetRaceManager { get; set; }
}

public class RaceManager
{
    public DriftPointManager driftPointManager = new();
}

public class DriftPointManager
{
    public float angleMultiplayer;
    public float speedMultiplayer;
    public float maxMultiplierValue;
    public float bestDrift;
    public bool countedLastDrift;
    public float currentTime;
    public float currentPoints;
    public float driftAngle;
    public float driftAngleABS;
    public bool driftEnabled;
    public bool driftFailed;
    public bool drifting;
    public float driftOnSoftFailTime;
    public float driftSuccessTime;
    public bool hasCollidedRecently;
}

/// <summary>The game's vehicle controller, built on the vehicle physics library's VehicleBase.</summary>
public class ECCVPVehicleController : VehicleBase
{
    public bool initialized;
}
