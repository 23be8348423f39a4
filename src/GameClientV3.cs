/*
 * Runs one pool match on this device, either offline as local multiplayer or online as host or
 * joining side. Awake gathers the scene components, and Start picks the mode: offline play starts
 * at once, while online both sides wait for the ServerBroadcastedMatch signal before
 * PostConnectionInit. PostConnectionInit wires the gameState handlers that report results,
 * serialize state, accept turn records and advance the rule machine. The game begins in
 * PossiblyStartGame only once clientReadyToStart and serverReadyToStart are both set, and Hit
 * turns a requested shot into an impulse and spin on the cue ball.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections;
using System.Linq;
using IceEngine;

public class GameClientV3 : IGameClient {
	GameState gameState;
	BallLink cueBallLink;

	RuleMachine ruleMachine;
	Vector3 tmp;

	MovementRecorder movementRecorder;
	Replay replay;

	int cueBallLayer;
	StatusDebug statusDebug;
	BallStats ballStats;
	TurnRecordStorage recordStorage;
	MatchConnector matchConnector;
	GameStateSerializer gameStateSerializer;
	OkCancelPopup reconnectPopup;
	MatchMakingPopup matchMakingPopup;
	/// <summary>
	/// Set by the OnGameStarted and OnGameEnded handlers added in Start; OnExitSceneServer reads
	/// the pair to decide which match state to report on leaving.
	/// </summary>
	bool gameStartedSuccessfully = false;
	bool gameEndedSuccessfully = false;
	TurnTimer turnTimer;
	TableArea table;

	void Awake() {
		table = IngameScene.fullTableArea;
		ballHitLocation = new Vector2();
		statusDebug = FindObjectOfType<StatusDebug>();

		gameState = IngameScene.gameState;
		ruleMachine = FindObjectOfType<RuleMachine>();
		ballStats = FindObjectOfType<BallStats>();
		cueBallLink = cueBall.GetComponentInParent<BallLink>();
		cueBallLayer = LayerMask.NameToLayer("Cueball");
		recordStorage = FindObjectOfType<TurnRecordStorage>();
		matchConnector = GetComponent<MatchConnector>();
		turnTimer = FindObjectOfType<TurnTimer>();

		movementRecorder = FindObjectOfType<MovementRecorder>();
		replay = FindObjectOfType<Replay>();

		// First throws if no lerper has isMine true, or if none has it false, so the scene needs
		// one sending and one receiving lerper.
		BallPosLerper[] lerpers = FindObjectsOfType<BallPosLerper>();
		cueBallLerperSending = lerpers.First(b => b.isMine);
		cueBallLerperReceiving = lerpers.First(b => !b.isMine);
		gameStateSerializer = FindObjectOfType<GameStateSerializer>();
	}

	void Start() {
		ballStats.UpdateBallStats();
		gameState.OnGameEnded += (VictoryState state) => gameEndedSuccessfully = true;
		gameState.OnGameStarted += () => gameStartedSuccessfully = true;

		// Offline, the local machine is the host and both players count as connected at once;
		// clientReadyToStart is set here, and serverReadyToStart is set later in
		// PostConnectionInit after a frame.
		if (offline) {
			Debug.Log("Playing in offline mode, local multiplayer");
			isHost = true;
			player = gameObject.AddComponent<LocalPlayer>();
			gameState.PlayersConnected();
			ruleMachine.enabled = true;
			clientReadyToStart = true;

			StartCoroutine(PostConnectionInit());

			gameState.OnReplayDone += () => {
				replay.current.ClientReplayFinished = true;
			};

			gameState.OnRealtimeStarted += ResetEnglishBall;
			UpdateNames(WELTADORServer.Instance.opponentInfo);
		} else {
			player = GetComponent<Player>();

			NetworkTransport.Shutdown();
			matchConnector.enabled = true;
			matchMakingPopup = FindObjectOfType<MatchMakingPopup>();
			gameStateSerializer.LoadEarlierGameState();

			gameState.OnOpponentFound += UpdateNames;

			IBufferedClient bufClient = GetComponentInChildren<IBufferedClient>();
			bufClient.RegisterHandler((short)SignalType.ServerBroadcastedMatch, 
                                      (netMsg) => ConnectingWELTADORSucceeded()
			);

			if (startInfo.IsServer) {
				bufClient.RegisterHandler((short)SignalType.ServerBroadcastedMatch, (netMsg) => {
					bufClient.Send(new SignalMessage {
						messageType = (short)SignalType.ServerBroadcastedMatch
					});
				});
				isHost = true;
				
				HostGame();
				ruleMachine.enabled = true;
				GetComponent<ServerFetchOpponentInfo>().enabled = true;

				// The host's half of the readiness pair is set only when the matchmaking popup
				// animation ends; the game still waits for clientReadyToStart.
				System.Action serverConnectedToMatch = () => {
					serverReadyToStart = true;
					PossiblyStartGame();
				};
				matchMakingPopup.animationFinishedCallback = serverConnectedToMatch;
			} else {
				// The joining side sends the signal first, and the host's echo is what triggers
				// ConnectingWELTADORSucceeded here.
				bufClient.Send(new SignalMessage { 
					messageType = (short)SignalType.ServerBroadcastedMatch
				});
				StartCoroutine(WELTADORServer.Instance.FetchOpponentInfo());
				ConnectToExistingGame();
				ruleMachine.enabled = true;
			}
		}
	}

	void HostGame() {
		GetComponent<MatchConnectorServer>().HostGame(null, null);
		StartCoroutine(ReportMatchReady());
	}

	void ConnectToExistingGame() {
		GetComponent<MatchConnectorClient>().StartRegisteringToExistingMatch(null);
	}

	void ResetEnglishBall() {
		lastEnglishballLocalPos = Vector3.zero;
		ballHitLocation = Vector2.zero;
	}

	void ConnectingWELTADORSucceeded() {
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// signal arriving after the scene is gone is ignored.
		if (this == null) return;
		RemovePossiblePopup();
		StartCoroutine(PostConnectionInit());
		gameState.PlayersConnected();
	}

	/// <summary>
	/// The two server requests run one after the other; OnExitSceneServer is subscribed only once
	/// both have finished.
	/// </summary>
	IEnumerator ReportMatchReady() {
		WELTADORServer serv = WELTADORServer.Instance;
		yield return StartCoroutine(serv.ReportNetworkId(startInfo.MatchId,
			GetComponent<MatchConnectorServer>().networkId));

		yield return StartCoroutine(serv.MatchStateChange(startInfo.MatchId, MatchState.WaitingOpponent));
		Msg(Translate.String("#STATUS_WAITING_OPPONENT"));
		gameState.OnExitScene += OnExitSceneServer;
	}

	void RemovePossiblePopup() {
		if (reconnectPopup != null) {
			ScreenManager.Instance.PopScene();
			reconnectPopup = null;
		}
	}

	public void ReconnectPopup(string title, string content) {
		title = Translate.String(title);
		content = Translate.String(content);
		if (reconnectPopup == null) {
			reconnectPopup = (OkCancelPopup)ScreenManager.Instance.PushPopup("PopupReconnectingToMatch", title, content, string.Empty);
			reconnectPopup.OnCancel += () => {
				ScreenManager.Instance.PopScene();
			};
		} else {
			reconnectPopup.title.text = title;
			reconnectPopup.content.text = content;
		}
	}

	void StartInXSecs(float secs, System.Action a) {
		StartCoroutine(StartInXSecsIen(secs, a));
	}

	IEnumerator StartInXSecsIen(float secs, System.Action a) {
		yield return new WaitForSeconds(secs);
		a();
	}

	/// <summary>
	/// Started and ended reports nothing; started but not ended reports Unfinished; never started
	/// reports CanceledBeforeStarting. Without startInfo no state is sent, but the transport is
	/// shut down either way.
	/// </summary>
	void OnExitSceneServer() {
		if (startInfo != null) {
			if (!gameStartedSuccessfully) {
				MatchStateChange(MatchState.CanceledBeforeStarting);
			} else if (!gameEndedSuccessfully) {
				MatchStateChange(MatchState.Unfinished);
			}
		}

		NetworkTransport.Shutdown();
	}

	void MatchStateChange(MatchState newState) {
		// The coroutine runs on the WELTADORServer instance, not on this component, so it is not
		// bound to this component's lifetime.
		if (offline) return;
		WELTADORServer serv = WELTADORServer.Instance;
		serv.StartCoroutine(serv.MatchStateChange(startInfo.MatchId, newState));
	}

	IEnumerator PollProgress() {
		WELTADORServer serv = WELTADORServer.Instance;
		while (true) {
			if (this == null) {
				yield break;
			}
			yield return StartCoroutine(serv.FetchProgressAfterMatch());
			if (serv.rankChange != null && serv.rankChange.experienceAwarded != 0) {
				yield break;
			}
			yield return new WaitForSeconds(0.2f);
		}
	}

	IEnumerator PostConnectionInit() {
		Msg(Translate.String("#STATUS_CONNECTED"));

		gameState.OnGameStarted += () => {
			if (isHost) player.RpcFireEventOnClient(GameState.Events.OnGameStarted);
		};

		gameState.OnGameEnded += (VictoryState state) => {
			if (!offline) {
				// A canceled match is not reported; otherwise the flag passed is whether the
				// server side won.
				if (state != VictoryState.MatchCanceled) {
					WELTADORServer.Instance.NotifyServerOfMatchStatus(state == VictoryState.ServerWon);
				}
				StartCoroutine(PollProgress());
				if (RuntimeConfiguration.Instance.IsTournamentMatch()) {
					WELTADORServer.Instance.StartCoroutine(WELTADORServer.Instance.PollCardChange());
				}
			}
			ScreenManager.Instance.PopAllActivePopups();
			ScreenManager.Instance.PushPopup("GameOverScene", string.Empty, string.Empty, string.Empty);
		};

		gameState.OnExitScene += NetworkTransport.Shutdown;

		gameState.OnHitRequested += (Vector2 v) => {
			Hit(v, ballHitLocation);
		};

		gameState.OnCueBallMoved += () => ShowCueBall();

		gameState.OnReplayDone += () => ballStats.UpdateBallStats();

		GameState.StateChange possiblySerialize = () => {
			if (!offline) {
				gameStateSerializer.SerializeState();
			}
		};

		gameState.OnGameStarted += possiblySerialize;

		gameState.OnRecordingDone += (FullTurnRecord record) => {
			// Online, only records of this side's own turn are processed, and a timed-out one is
			// counted as a rejected replay instead of being turned into an outcome and
			// transferred.
			if (!record.outcome.IsMyTurn() && !offline) {
				return;
			}
			if (record.outcome.Timeout && !offline) {
				AnalyticsPool.Event(AnalyticsEvents.MatchReplayRejected);
			} else {
				ballStats.UpdateBallStats();
				ruleMachine.CreateTurnOutcome();
				if (!offline) movementRecorder.Transfer();
			}
		};

		gameState.OnRealtimeStarted += ResetEnglishBall;
		gameState.OnRealtimeStarted += turnTimer.EnsureClockIsRunning;

		gameState.OnGameStarted += () => {
			MatchStateChange(MatchState.ActivelyPlaying);
		};

		if (!offline) {
			WELTADORServer.Instance.UpdateWallet();
			gameState.OnCueBallDragged += UpdateSendingLerperPos;
		}

		gameState.OnBreakOver += () => {
			if (ruleMachine.state == RuleMachine.State.Break) {
				ruleMachine.state = RuleMachine.State.ColorUndecided;
			}
		};

		gameState.OnColorDecided += (BallType.Type leftType) => {
			ruleMachine.state = RuleMachine.State.ColorDecided;
		};

		gameState.OnReplayAccepted += () => movementRecorder.fullTurnRecord.ServerAccepted = true;

		if (offline) {
			// With no server to confirm turns offline, each finished recording is accepted locally
			// at once.
			gameState.OnRecordingDone += (FullTurnRecord record) => {
				record.ServerAccepted = true;
				gameState.ReplayAccepted();
			};
			WELTADORTimeout timeoutHandler = GetComponent<WELTADORTimeout>();
			gameState.OnTimeOutVisual += () => timeoutHandler.OnTimeout(null);
		}

		// The host places the cue ball and waits a frame before signalling readiness; offline it
		// is also the client, so it can try to start right away, while a joining side asks the
		// host with CmdClientReadyToStart.
		if (isHost) {
			ruleMachine.MoveCueBallToStartingPos();
			ShowCueBall();
			yield return new WaitForEndOfFrame();
			if (offline) {
				serverReadyToStart = true;
				PossiblyStartGame();
			}
		} else {
			player.CmdClientReadyToStart();
		}

		if (matchMakingPopup) {
			matchMakingPopup.MatchConnected();
		}
	}

	/// <summary>
	/// Both readiness flags must be set, so whichever arrives second starts the game. A match whose
	/// earlier state was loaded resends that state to clients; otherwise realtime starts for both
	/// sides with ball in hand. The turn clock runs in either case.
	/// </summary>
	public override void PossiblyStartGame() {
		if (clientReadyToStart && serverReadyToStart) {
			if (!offline) {
				movementRecorder.SyncAllPositionsImmediately();
			}
			player.RpcFireEventOnClient(GameState.Events.OnCueBallMoved);
			gameState.GameStarted();
			Debug.Log("GameStarted");
			if (!offline && gameStateSerializer.WasThisGameLoadedSuccessfully(startInfo.MatchId)) {
				gameStateSerializer.SendToClients();
			} else {
				gameState.RealtimeStarted();
				gameState.MyRealtimeStarted();
				player.RpcFireEventOnClient(GameState.Events.OnRealtimeStarted);
				player.RpcFireEventOnClient(GameState.Events.OnOtherPlayersRealtimeStarted);
				gameState.BallInHand();
			}
			turnTimer.EnsureClockIsRunning();
		}
	}

	void ShowCueBall() {
		cueBallLink.EnableColliders(true);
		cueBallLink.UpdateGraphicsPos();
		cueBallLink.SetLayerAll(cueBallLayer);
		cueBallLink.Show(true);
	}

	public override void UpdateSendingLerperPos(Vector2 v) {
		cueBallLerperSending.BallPosChanged(v);
	}

	public override void Hit(Vector3 force, Vector2 ballHitLocation, int? assumedTurn = null, Vector3? cueballPos = null) {
		// A command meant for another turn is dropped: for example, assumedTurn 3 with 4 stored
		// records does not match and returns early.
		if (assumedTurn != null && assumedTurn.Value != recordStorage.Count()) {
			Debug.Log("Dismissed command to hit, because it was for earlier turn");
			return;
		}
		if (cueballPos != null) {
			// The position arrives in table coordinates and is converted to world space before the
			// cue ball is moved.
			Vector2 c = cueballPos.Value;
			table.ToWorld(ref c);
			cueBall.transform.position = c;
		}
		// The clamp caps the input length at 1, e.g. (3,4,0) of length 5 becomes (0.6,0.8,0). The
		// stored hit data keeps this clamped value, and multiplying by mass makes the impulse a
		// velocity change of at most maxHitVelocityChange.
		force = Vector3.ClampMagnitude(force, 1f);
		this.ballHitLocation = ballHitLocation;
		movementRecorder.StoreHitData(force, ballHitLocation);
		force *= cueBall.mass * maxHitVelocityChange;
		cueBallLerperReceiving.Deactivate();
		cueBallLerperSending.Deactivate();
		// SetupSpin reads the ballHitLocation field assigned above, so it must run after that
		// assignment.
		SetupSpin();
		cueBall.AddForce(force, ForceMode2D.Impulse);
		gameState.CueBallHit();
	}

	void SetupSpin() {
		// The horizontal hit offset becomes a negated angle effect and the vertical offset a
		// follow amount: a location of (0.5, -1) gives -0.5 times maxAngleEffectBySpin and
		// -maxPartialFollowBySpin.
		cueBall.GetComponent<Spin>().angleEffectOnNextHit = -1f * ballHitLocation.x * maxAngleEffectBySpin;
		cueBall.GetComponent<PostCollisionImpulse>().partialVelocityForward = ballHitLocation.y * maxPartialFollowBySpin;
	}

	public override bool PossiblyStartTurnTimer() {
		if (!isHost) return false;
		if (replay.current.outcome.GameEnded()) {
			Debug.Log("Game ended, not starting turn timer");
			return false;
		}

		if (replay.current.TurnTimerStarted) {
			Debug.Log("Turn timer already started, not starting it again");
			return false;
		}

		replay.current.TurnTimerStarted = true;
		turnTimer.EnsureClockIsRunning();
		return false;
	}

	public void UpdateNames(OpponentInfoDTO dto) {
		// The host's player is index 0 and the joining side's is 1; with no user info or opponent
		// data the names fall back to the numbered placeholders.
		int myIndex = 1, opponentIndex = 0;
		if (isHost) {
			myIndex = 0;
			opponentIndex = 1;
		}
		WELTADORServer serv = WELTADORServer.Instance;
		string myName = (serv.userInfo != null ? serv.userInfo.Nickname : "Player #1");
		string opName = (dto != null ? dto.OpponentNickname : "Player #2");
		ruleMachine.GetPlayer(myIndex).name = myName;
		ruleMachine.GetPlayer(opponentIndex).name = opName;

		PlayerNameSetter[] nameSetters = FindObjectsOfType<PlayerNameSetter>();
		for (int i = 0; i < nameSetters.Length; i++) {
			nameSetters[i].UpdateName();
		}
	}

	void Msg(string msg) {
		Debug.Log(msg);
		statusDebug.ShowMessage(msg);
	}

	public int GetPlayerIndex(bool isMine) {
		// Offline, the local player is 0; online, index 0 belongs to the host, so a joining side's
		// own player is 1 and its opponent 0.
		if (offline) {
			if (isMine) {
				return 0;
			} else {
				return 1;
			}
		} else {
			if (isHost == isMine) {
				return 0;
			} else {
				return 1;
			}
		}
	}

	public override void InstantlyEndGame(bool serverWon) {
		player.RpcGameEnded(serverWon);
	}

	public override void SendChatMessage(long dtoId, int messageIndex) {
		mySpeechBubble.ShowBubble(dtoId, messageIndex);
	}

	public override bool AtLeastV3() {
		return true;
	}
}
