/*
 * Lets the player drag an aiming circle inside a round limit to choose where the ball is struck,
 * then stores that point, scaled by the limit radius, on the game client. Pointer handlers set a
 * clamped target, and Update eases the circle toward it. Time-out or realtime-start events close
 * the popup.
 */
using IceEngine;
using UnityEngine;
using UnityEngine.UI;

public class EnglishBallPopup : PopupScreen {
  public float maxDstInSec = 30f;
  public Image aimingCircle;
  public RectTransform limit;

  private float maxDstFromMiddle;
  private GameState gameState;
  private Vector3 targetPoint;
  private Vector3 middlePoint;
  private IGameClient gameClient;
  private EnglishBallHitLocation smallHitLocation;

  public override void Start() {
    base.Start();
    gameState = IngameScene.gameState;
    middlePoint = Vector3.zero;
    gameClient = FindObjectOfType<IGameClient>();
    aimingCircle.transform.localPosition = gameClient.lastEnglishballLocalPos;
    // NaN means no target yet, so Update leaves the circle at its restored position until the
    // first press.
    targetPoint = new Vector3(float.NaN, float.NaN, float.NaN);
    gameState.Popup();
    gameState.OnTimeOut += ExitPopup;
    gameState.OnMyRealtimeStarted += ExitPopup;
    gameState.OnOtherPlayersRealtimeStarted += ExitPopup;
    smallHitLocation = FindObjectOfType<EnglishBallHitLocation>();
  }

  public void OnPointerDown() {
    maxDstFromMiddle = Vector2.Distance(middlePoint, limit.position);
    CalculatePoint();
  }

  public void OnDrag() {
    CalculatePoint();
  }

  private void CalculatePoint() {
    targetPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    targetPoint.z = 0;
    // With radius 2, a touch at (3,0) is clamped to (2,0).
    targetPoint = Vector3.MoveTowards(middlePoint, targetPoint, maxDstFromMiddle);
    targetPoint.z = aimingCircle.transform.position.z;
  }

  public void OnPointerUp() {
    gameClient.ballHitLocation = aimingCircle.transform.position;
    // Scaling by the radius turns that (2,0) into (1,0), so a point on the limit edge has length
    // 1.
    gameClient.ballHitLocation /= maxDstFromMiddle;
    gameClient.lastEnglishballLocalPos = aimingCircle.transform.localPosition;
    SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
    ExitPopup();
  }

  public void ExitPopup() {
    // Unity reports a destroyed component as null, so a late event call does nothing.
    if (this == null) {
      return;
    }

    ScreenManager.Instance.PopScene();
    gameState.ExitPopup();
  }

  public override void Update() {
    base.Update();
    if (float.IsNaN(targetPoint.x)) {
      return;
    }

    aimingCircle.transform.position = Vector3.MoveTowards(aimingCircle.transform.position, targetPoint, maxDstInSec * Time.deltaTime);
    smallHitLocation.SetHitLocation(aimingCircle.transform.position / maxDstFromMiddle);
  }

  public override void OnBackButton() {
    base.OnBackButton();
    gameState.ExitPopup();
  }
}
