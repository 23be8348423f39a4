/*
 * Builds the match screen's object graph in code and returns its root, which holds GameState and
 * IngameScene, with the camera, table, balls, cushions, pockets, rule machine, replay, score rows
 * and cue sticks under it. An inactive version-3 client and the MatchRequester that points at it
 * come last. The layer numbers below are shared between DefineLayers and the ball, pocket and
 * trigger builders. The collision rules DefineLayers sets decide which of those objects ever
 * touch.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match screen ("IngameScene") as its scene file would hold it: the table (20 x 10 world units,
/// centred at the origin) with its cushions and six pockets, the sixteen balls, both cue sticks and
/// every script of the match with its inspector fields. Objects are made in the order the scripts'
/// Awake and Start calls need: the screen first, MatchRequester last.
/// </summary>
public static class MatchScreen
{
    /// <summary>
    /// The playing area spans x from -10 to 10 and y from -5 to 5. Display also divides x by
    /// BallRadius * 1.732 (about 0.433) to group racked balls into rows.
    /// </summary>
    public const float HalfWidth = 10f, HalfHeight = 5f, BallRadius = 0.25f;
    /// <summary>
    /// Layer indices used for Physics2D collision rules. The ballReturn layer gets no name, only
    /// its collision settings.
    /// </summary>
    const int billiard = 8, cueball = 9, pocketed = 10, ballReturn = 11;

    /// <summary>
    /// The project's layer settings: pocketed balls leave the table and meet nothing but the ball
    /// return, which balls on the table do not meet.
    /// </summary>
    public static void DefineLayers()
    {
        LayerMask.DefineLayer(billiard, "Billiard");
        LayerMask.DefineLayer(cueball, "Cueball");
        LayerMask.DefineLayer(pocketed, "Pocketed");
        // The list includes the pocketed layer itself, so pocketed balls also pass through one
        // another, besides the default layer and the table's balls.
        foreach (int layer in new[] { 0, billiard, cueball, pocketed })
            Physics2D.IgnoreLayerCollision(pocketed, layer, true);
        Physics2D.IgnoreLayerCollision(ballReturn, billiard, true);
        Physics2D.IgnoreLayerCollision(ballReturn, cueball, true);
    }

    public static GameObject Build()
    {
        var root = new GameObject("IngameScene");
        var gameState = root.AddComponent<GameState>();
        var scene = root.AddComponent<IngameScene>();
        // IngameScene is handed the GameState on the same object rather than finding it itself.
        scene.gameStateFromEditor = gameState;

        var camera = global::Build.Child<Camera>(root, "Main Camera");
        camera.tag = "MainCamera";
        // An orthographic size of 6 shows 12 world units vertically: the 10-unit table plus a unit
        // above and below. The MainCamera tag makes this the camera that Camera.main returns,
        // which Commands.Touch uses.
        camera.orthographicSize = 6f;
        camera.transform.position = new Vector3(0, 0, -10);

        var table = global::Build.Child(root, "Table");
        // The rect's size matches the playing area, 20 x 10.
        table.AddComponent<RectTransform>().sizeDelta = new Vector2(2 * HalfWidth, 2 * HalfHeight);
        scene.fullTableAreaFromEditor = table.AddComponent<TableArea>();
        table.AddComponent<AimingTouchActivator>();
        global::Build.Text(root, "Status").gameObject.AddComponent<StatusDebug>();
        root.AddComponent<InputPrioritizer>();
        global::Build.Child<PauseButton>(root, "PauseButton");
        global::Build.Child<EnglishBallHitLocation>(root, "EnglishBallHitLocation");
        var storage = global::Build.Child<TurnRecordStorage>(root, "TurnRecordStorage");

        var balls = global::Build.Child(root, "Balls");
        balls.AddComponent<BallMovementListener>().movementLimit = 0.1f;
        balls.AddComponent<BallStats>();
        // The cue ball sits directly under Balls, not under Rack. Rack-only lookups, such as
        // Display's rack listing, therefore see balls 1 to 15 only.
        BallLink cue = Ball(balls, 0);
        var rack = global::Build.Child(balls, "Rack");
        var randomizer = rack.AddComponent<BallPlacementRandomizer>();
        randomizer.footSpot = global::Build.Child(rack, "FootSpot").transform;
        // The foot spot is at x = 5, halfway to the right rail. The cue ball's start at x = -5
        // mirrors it.
        randomizer.footSpot.position = new Vector3(HalfWidth / 2, 0, 0);
        for (int number = 1; number <= 15; number++)
            Ball(rack, number);
        Cushions(root);
        Pockets(root);

        var rules = global::Build.Child<RuleMachine>(root, "RuleMachine");
        rules.enabled = false;
        rules.table = scene.fullTableAreaFromEditor;
        rules.cueBallLink = cue;
        rules.cueBallStartingPos = global::Build.Child(root, "CueBallStart").transform;
        rules.cueBallStartingPos.position = new Vector3(-HalfWidth / 2, 0, 0);

        var replay = global::Build.Child(root, "Replay");
        // Collision strength maps linearly to volume. For example, a magnitude of 10 gives 0.5 and
        // 20 gives 1.
        replay.AddComponent<MovementRecorder>().collisionMagnitudeToVolume = AnimationCurve.Linear(0, 0, 20, 1);
        replay.AddComponent<Replay>();
        replay.AddComponent<ReplayLoop>();
        root.AddComponent<TurnTimer>();
        root.AddComponent<PhysicsPosUpdater>();
        for (int side = 0; side < 2; side++)
        {
            var row = global::Build.Child<BallRowPositioner>(root, "BallRow" + side);
            row.positionContainer = global::Build.Child(row.gameObject, "Positions");
            for (int i = 0; i < 7; i++)
                global::Build.Child(row.positionContainer, "Position" + i).transform.position = new Vector3(-3 + i, (side == 0 ? 1 : -1) * (HalfHeight + 1.5f), 0);
            global::Build.Text(root, side == 0 ? "NameLeft" : "NameRight").gameObject.AddComponent<PlayerNameSetter>().isAtLeft = side == 0;
        }
        Stick(root, true);
        Stick(root, false);
        global::Build.Child<BallPosLerper>(root, "CueBallSending").isMine = true;
        global::Build.Child<BallPosLerper>(root, "CueBallReceiving").isMine = false;
        root.AddComponent<EventSounds>();
        root.AddComponent<PocketingReporter>();
        root.AddComponent<PocketingStreak>();
        root.AddComponent<GameStateSerializer>();
        root.AddComponent<AnalyticsGameClosed>();
        root.AddComponent<AnalyticsGameStuckForfeit>();
        root.AddComponent<AnalyticsOnlineGameEnded>();
        root.AddComponent<AnalyticsOnlineGameStarted>();
        root.AddComponent<AnalyticsOnlineStartLookingForMatch>();
        root.AddComponent<AnalyticsSceneLoaded>();

        GameObject version3 = VersionRoot(root, cue, scene.fullTableAreaFromEditor);
        var requester = global::Build.Child<MatchRequester>(root, "MatchRequester");
        // The array is indexed by version number, and only index 3 holds a client.
        requester.versions = new GameObject[] { null, null, null, version3 };
        requester.gameObject.AddComponent<MatchStatusChecker>().enabled = false;
        requester.gameObject.AddComponent<MatchConnectorRetry>();
        requester.gameObject.AddComponent<MatchConnectorCanceler>();
        return root;
    }

    /// <summary>
    /// A ball: graphics, physics and gloss children under its BallLink, as BallLink and BallStats
    /// expect; the gloss holds the flash shown when a wrong ball is hit first.
    /// </summary>
    static BallLink Ball(GameObject parent, int number)
    {
        var ball = global::Build.Child(parent, "Ball" + number);
        global::Build.Child<MeshRenderer>(ball, "Graphics");
        var physics = global::Build.Child(ball, "Physics");
        // The cue ball alone goes on the cueball layer with the CueBall tag; every other ball is
        // on the billiard layer.
        physics.layer = number == 0 ? cueball : billiard;
        if (number == 0)
            physics.tag = "CueBall";
        physics.AddComponent<Rigidbody2D>();
        var collider = physics.AddComponent<CircleCollider2D>();
        collider.radius = BallRadius;
        collider.sharedMaterial = new PhysicsMaterial2D { bounciness = 0.9f };
        physics.AddComponent<DistanceJoint2D>().enabled = false;
        var type = physics.AddComponent<BallType>();
        type.number = number;
        // Number 0 gives Cue, 8 gives Eight, 1 to 7 give Solid and 9 to 15 give Striped.
        type.ballType = number == 0 ? BallType.Type.Cue : number == 8 ? BallType.Type.Eight : number < 8 ? BallType.Type.Solid : BallType.Type.Striped;
        physics.AddComponent<BallRadius>();
        physics.AddComponent<BallVelocityChangerListener>();
        physics.AddComponent<Friction>();
        physics.AddComponent<PostCollisionImpulse>();
        physics.AddComponent<Spin>();
        var gloss = global::Build.Child<SpriteRenderer>(ball, "Gloss").gameObject;
        gloss.AddComponent<BallRimColor>();
        var flash = global::Build.Child<SpriteRenderer>(gloss, "Flash").gameObject;
        var animator = flash.AddComponent<Animator>();
        animator.AddState("Idle", 0f);
        // Flash lasts 0.5 seconds and then returns to Idle. The Flash trigger can start it from
        // any state.
        animator.AddState("Flash", 0.5f, "Idle");
        animator.AddTransition("Any", "Flash", "Flash");
        return ball.AddComponent<BallLink>();
    }

    /// <summary>
    /// Four rails split into six cushions, leaving the mouths of the six pockets open.
    /// </summary>
    static void Cushions(GameObject root)
    {
        const float thickness = 1f, cornerGap = 0.6f, middleGap = 0.45f;
        // With the constants this is 10 - 0.6 - 0.45 = 8.95 units per half of a long rail.
        float longRail = HalfWidth - cornerGap - middleGap;
        // Each long cushion is centred at x = ±(0.45 + 4.475) = ±4.925, so it spans 0.45 to 9.4.
        // That leaves a 0.9-unit gap at the middle pocket and 0.6 units at each corner. At y =
        // ±5.5 with thickness 1, its inner face lies exactly on the table edge at y = ±5.
        foreach (int y in new[] { -1, 1 })
            foreach (int x in new[] { -1, 1 })
                Cushion(root, new Vector2(x * (middleGap + longRail / 2), y * (HalfHeight + thickness / 2)), new Vector2(longRail, thickness));
        // The end cushions sit at x = ±10.5 with height 2 * (5 - 0.6) = 8.8, covering y from -4.4
        // to 4.4 and leaving the corner mouths open.
        foreach (int x in new[] { -1, 1 })
            Cushion(root, new Vector2(x * (HalfWidth + thickness / 2), 0), new Vector2(thickness, 2 * (HalfHeight - cornerGap)));
    }

    static void Cushion(GameObject root, Vector2 position, Vector2 size)
    {
        var box = global::Build.Child<BoxCollider2D>(root, "Cushion");
        box.transform.position = position;
        box.size = size;
        box.sharedMaterial = new PhysicsMaterial2D { bounciness = 0.75f };
    }

    static void Pockets(GameObject root)
    {
        var places = new[] { new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(0, 1), new Vector2(1, 1) };
        foreach (Vector2 p in places)
        {
            var pocket = global::Build.Child(root, "Pocket");
            // A middle pocket sits one ball radius past the rail, at (0, ±5.25). Corner pockets
            // sit at (±10.1, ±5.1).
            pocket.transform.position = p.x == 0
                ? new Vector3(0, p.y * (HalfHeight + BallRadius), 0)
                : new Vector3(p.x * (HalfWidth + 0.1f), p.y * (HalfHeight + 0.1f), 0);
            var mouth = pocket.AddComponent<CircleCollider2D>();
            mouth.isTrigger = true;
            // The mouth trigger (radius 0.55) is wider than the 0.9-unit middle gap's half-width,
            // and the bottom trigger (radius 0.2) lies inside it.
            mouth.radius = 0.55f;
            pocket.AddComponent<Pocket>();
            var bottom = global::Build.Child<CircleCollider2D>(pocket, "Bottom");
            bottom.isTrigger = true;
            bottom.radius = 0.2f;
            bottom.gameObject.AddComponent<BottomOfPocket>();
            // The ball return behind the pocket pulls a pocketed ball off the table to its stopper.
            var pull = Trigger(pocket, "BallReturn", 1.5f);
            // The return sits one unit outward along the pocket's direction from its centre. For
            // the bottom middle pocket, (0, -1) places it at (0, -6.25); for a corner, the unit
            // diagonal is about (0.707, 0.707).
            pull.transform.position = pocket.transform.position + (Vector3)p.normalized;
            pull.AddComponent<ConstantPull>();
            Trigger(pull, "BallStopper", 0.05f).AddComponent<BallStopper>();
        }
    }

    static GameObject Trigger(GameObject parent, string name, float radius)
    {
        var trigger = global::Build.Child<CircleCollider2D>(parent, name);
        // Being on the ballReturn layer, these triggers ignore balls on the billiard and cueball
        // layers and meet only pocketed ones.
        trigger.gameObject.layer = ballReturn;
        trigger.isTrigger = true;
        trigger.radius = radius;
        return trigger.gameObject;
    }

    /// <summary>
    /// A cue stick: its hit animation pulls back, strikes (sending OnHitMidway, then HitDone) and
    /// can be cancelled before the strike.
    /// </summary>
    static void Stick(GameObject root, bool mine)
    {
        var stick = global::Build.Child(root, mine ? "StickMine" : "StickOther");
        var animator = stick.AddComponent<Animator>();
        animator.AddState("Idle", 0f);
        animator.AddState("Pull", 0.5f);
        // Hit lasts 0.4 seconds, sends OnHitMidway at 0.1 and HitDone at its end, then returns to
        // Idle.
        animator.AddState("Hit", 0.4f, "Idle", (0.1f, "OnHitMidway"), (0.4f, "HitDone"));
        animator.AddTransition("Idle", "Pull", "Pull");
        animator.AddTransition("Pull", "Hit", "Hit");
        // HitCanceled has a transition only from Pull, so a cancel after Hit has begun changes
        // nothing.
        animator.AddTransition("Pull", "HitCanceled", "Idle");
        stick.AddComponent<Aiming>().isMine = mine;
        stick.AddComponent<StickHitAnimation>();
        global::Build.Child<SpriteRenderer>(stick, "Sprite");
        var line = global::Build.Child(stick, "AimingLine");
        line.AddComponent<LineRenderer>();
        line.AddComponent<AimingLine>();
        line.AddComponent<SettingSetterAimingAssists>();
        stick.AddComponent<SettingSetterAimingSensitivity>();
    }

    /// <summary>
    /// The version-3 game client with everything the offline and online flows look up on it; it
    /// stays inactive until MatchRequester picks it.
    /// </summary>
    static GameObject VersionRoot(GameObject root, BallLink cue, TableArea table)
    {
        var v3 = global::Build.Child(root, "Version3");
        // The object is deactivated before its components are added, so their Awake calls wait
        // until something activates it.
        v3.SetActive(false);
        v3.AddComponent<MatchConnector>().enabled = false;
        v3.AddComponent<MatchConnectorServer>();
        v3.AddComponent<MatchConnectorClient>();
        v3.AddComponent<NetworkStats>();
        v3.AddComponent<BufferedClientV3>();
        v3.AddComponent<UNETClient>();
        v3.AddComponent<WELTADORMatchClient>();
        v3.AddComponent<WELTADORTimerSyncer>();
        v3.AddComponent<WELTADORTimeout>().table = table;
        v3.AddComponent<WELTADORConnectionProblemReporter>();
        v3.AddComponent<Player>();
        v3.AddComponent<ServerFetchOpponentInfo>().enabled = false;
        v3.AddComponent<ClientReplayTimeLimiter>();
        // Last, so the transport it uses on starting has started before it.
        var client = v3.AddComponent<GameClientV3>();
        client.enabled = false;
        // The true argument includes inactive children. First() takes the Rigidbody2D that Ball
        // put on the cue ball's Physics child and throws if there is none.
        client.cueBall = cue.GetComponentsInChildren<Rigidbody2D>(true).First();
        return v3;
    }
}
