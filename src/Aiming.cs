using UnityEngine;

/// <summary>
/// Aims and shoots with the cue stick it sits on, while the stick is shown on a realtime turn.
/// The local player's stick follows the mouse: press, drag and release shoots from the release
/// point toward the press point, stronger the longer the drag. With ball in hand, a press on the
/// cue ball drags the ball instead. In single player the other stick shoots for the computer.
/// </summary>
public class Aiming : MonoBehaviour
{
    public bool isMine;
    public float sensitivity = 1;
    /// <summary>
    /// Drag length in world units that gives full strength at sensitivity 1.
    /// </summary>
    public float maxDragDistance = 2f;
    public float computerDelay = 1f;
    public float computerStrength = 0.7f;

    /// <summary>
    /// Normalized direction of the shot being aimed, valid while aimingShot is true.
    /// </summary>
    public Vector2 direction { get; private set; }
    public bool aimingShot { get; private set; }

    GameState gameState;
    StickHitAnimation hitAnimation;
    InputPrioritizer inputPrioritizer;
    RuleMachine ruleMachine;
    IGameClient gameClient;
    BallLink cueBall;
    float ballRadius;

    bool realtime;
    bool ballInHand;
    bool pressed;
    bool draggingBall;
    Vector2 pressPoint;
    float realtimeStartedAt;

    void Awake()
    {
        gameState = IngameScene.gameState;
        hitAnimation = GetComponent<StickHitAnimation>();
        inputPrioritizer = FindObjectOfType<InputPrioritizer>();
        ruleMachine = FindObjectOfType<RuleMachine>();
        GameObject cueBallPhysics = GameObject.FindGameObjectWithTag("CueBall");
        cueBall = cueBallPhysics.GetComponentInParent<BallLink>();
        ballRadius = cueBallPhysics.GetComponent<BallRadius>().GetRadius();

        gameState.OnNetworkStarted += (GameObject versionRoot) => gameClient = versionRoot.GetComponent<IGameClient>();
        gameState.OnRealtimeStarted += () => {
            realtime = true;
            realtimeStartedAt = Time.time;
        };
        gameState.OnReplayStarted += () => realtime = false;
        gameState.OnGameEnded += (VictoryState state) => realtime = false;
        gameState.OnCueBallHit += () => realtime = ballInHand = false;
        gameState.OnBallInHand += () => ballInHand = true;
    }

    public static Aiming GetMyAiming()
    {
        foreach (Aiming aiming in FindObjectsOfType<Aiming>()) {
            if (aiming.isMine) {
                return aiming;
            }
        }
        return null;
    }

    /// <summary>
    /// Moves the stick to where the cue ball is shown, keeping the stick's rotation and depth.
    /// </summary>
    public void UpdatePos()
    {
        Vector3 pos = cueBall.graphics.transform.position;
        pos.z = transform.position.z;
        transform.position = pos;
    }

    void Update()
    {
        if (!realtime || !hitAnimation.enabled) {
            pressed = aimingShot = false;
            return;
        }
        UpdatePos();
        if (isMine) {
            HandleInput();
        } else if (gameClient != null && gameClient.singlePlayer && Time.time - realtimeStartedAt >= computerDelay) {
            ComputerShot();
        }
    }

    void HandleInput()
    {
        Vector2 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if (Input.GetMouseButtonDown(0) && inputPrioritizer.activeMode == InputPrioritizer.InputMode.Aiming) {
            pressed = true;
            pressPoint = point;
            draggingBall = ballInHand && Vector2.Distance(point, cueBall.physics.transform.position) <= ballRadius;
        }
        if (!pressed) {
            return;
        }
        Vector2 drag = pressPoint - point;
        if (draggingBall) {
            PlaceCueBall(point);
        } else {
            Aim(drag);
        }
        if (Input.GetMouseButtonUp(0)) {
            pressed = aimingShot = false;
            inputPrioritizer.setActive(InputPrioritizer.InputMode.None);
            if (!draggingBall) {
                Shoot(drag, Mathf.Min(1f, Mathf.Clamp01(drag.magnitude / maxDragDistance) * sensitivity));
            }
        }
    }

    /// <summary>
    /// Turns the stick so its z angle is the shot's angle, the angle the replay of the shot uses.
    /// </summary>
    void Aim(Vector2 shot)
    {
        aimingShot = shot.sqrMagnitude > 0f;
        if (!aimingShot) {
            return;
        }
        direction = shot.normalized;
        Vector3 euler = transform.eulerAngles;
        euler.z = Mathf.Atan2(shot.y, shot.x) * Mathf.Rad2Deg;
        transform.eulerAngles = euler;
    }

    void Shoot(Vector2 shot, float strength)
    {
        // A release without a drag cancels the shot.
        if (strength < 0.01f) {
            return;
        }
        realtime = false;
        gameState.HitRequested(shot.normalized * strength);
    }

    /// <summary>
    /// Moves the cue ball to the pointer, kept on the table and off the other balls.
    /// </summary>
    void PlaceCueBall(Vector3 point)
    {
        point.z = cueBall.physics.transform.position.z;
        IngameScene.fullTableArea.ClampInsideTable(ref point, ballRadius);
        if (Util.BallExistsAtLocation(point, ballRadius, BallType.Type.Cue)) {
            return;
        }
        cueBall.physics.transform.position = point;
        cueBall.UpdateGraphicsPos();
        gameState.CueBallDragged(point);
    }

    /// <summary>
    /// The computer (player index 1) shoots straight at the nearest ball it may legally hit first.
    /// </summary>
    void ComputerShot()
    {
        Vector2 from = cueBall.physics.transform.position;
        Vector2 shot = Vector2.right;
        float nearest = float.MaxValue;
        foreach (BallType ball in FindObjectsOfType<BallType>()) {
            Vector2 toBall = (Vector2)ball.transform.position - from;
            if (ball.ballType != BallType.Type.Cue && !ball.GetComponentInParent<BallLink>().IsPocketed()
                && ruleMachine.IsPlayersObjectBall(ball, 1) && toBall.magnitude < nearest) {
                nearest = toBall.magnitude;
                shot = toBall;
            }
        }
        Aim(shot);
        Shoot(shot, computerStrength);
    }
}
