/*
 * Drives the tournament screen from the server's tournament and tournament card lists.
 * UpdateVisuals picks register, claim or play mode, which sets the buttons, the fee or reward
 * text, the loss markers and the progress animator. currentWins and currentLosses remember what is
 * shown, so later updates animate only changes. The register and claim coroutines push a loading
 * popup, call the server, refetch cards, pop the scene and redraw. After the screen has been
 * disabled once, OnEnable resumes the game state and refreshes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IceEngine;

/// <summary>
/// Unlike the other locations, the tournament scene itself is the entire location
/// Therefore it shares a lot of common things with the GameState script
/// </summary>
public class TournamentScene : GameScreen {
	
	public GameObject playButton;
	public GameObject registerButton;
	public GameObject claimRewardButton;
	public GameObject[] losses;
	public Animator progressAC;
	public Animator entryFeeAC;
	public Text entryFeeText;
	public Text entryFeeTitle;
	public Text playerAmountText;
	
	private WELTADORServer serv;
	/// <summary>
	/// -1 means nothing is shown yet. The first MarkProgress or UpdateLossAmount call then sets
	/// state without a change animation.
	/// </summary>
	private int currentWins = -1;
	private int currentLosses = -1;
	/// <summary>
	/// Set in OnDisable so OnEnable resumes and refreshes only on a return, not on the first
	/// enable.
	/// </summary>
	private bool wasDisabled;
	
	public GameState gameState;
	
	/// <summary>
	/// The refresh and the event subscriptions wait until the authenticator reports a connection,
	/// because both read server data.
	/// </summary>
	public override void Start() {
		base.Start();
		serv = WELTADORServer.Instance;
		Authenticator.Instance.RunWhenConnected(() => {
			UpdateVisuals();
			gameState.OnTournamentCardsUpdated += UpdateVisuals;
			gameState.OnLocationStatsReceived += UpdatePlayerAmount;
		});
	}
	
	/// <summary>
	/// Needs at most one card, exactly one tournament and exactly one fee; otherwise it logs and
	/// leaves the screen as it is. No card shows register, a claimable card shows claim, and any
	/// other card shows play.
	/// </summary>
	void UpdateVisuals() {
		List<TournamentCardDTO> cards = serv.tournamentCards;
		List<TournamentDTO> tournaments = serv.tournaments;
		if(cards.Count > 1) {
			Debug.LogError("More than one active tournament card, should not happen");
			return;
		}
		if(tournaments.Count != 1) {
			Debug.LogError("Expected to find a single tournament, but there were " + tournaments.Count);
			return;
		}
		TournamentDTO tournament = tournaments.Single();
		if(tournament.participationFee.Count != 1) {
			Debug.LogError("Expected for a single participation fee, but there were " + tournament.participationFee.Count);
			return;
		}
		TournamentCardDTO card = cards.SingleOrDefault();
		if(card == null)
			UpdateVisualsRegister(tournament);
		else if(card.canWinningsBeClaimed)
			UpdateVisualsClaim(card);
		else
			UpdateVisualsPlay(tournament, card);
		UpdatePlayerAmount();
	}
	
	void UpdateVisualsRegister(TournamentDTO tournament) {
		ShowCredits(tournament.participationFee);
		MarkProgressUnstarted();
		entryFeeTitle.text = Translate.String("#LOCATION_ENTRY_FEE");
		ActivateButtons(true, false, false);
		// The register button stays visible but is clickable only when CreditDTO.Contains accepts
		// the inventory credits against the fee.
		registerButton.GetComponent<Button>().interactable = CreditDTO.Contains(serv.inventory.credits, tournament.participationFee);
	}
	
	void UpdateVisualsClaim(TournamentCardDTO card) {
		MarkProgress(card);
		entryFeeTitle.text = Translate.String("#REWARD");
		ActivateButtons(false, true, false);
	}
	
	void UpdateVisualsPlay(TournamentDTO tournament, TournamentCardDTO card) {
		MarkProgress(card);
		entryFeeTitle.text = Translate.String("#REWARD");
		ActivateButtons(false, false, true);
	}
	
	void ActivateButtons(bool register, bool claim, bool play) {
		registerButton.SetActive(register);
		claimRewardButton.SetActive(claim);
		playButton.SetActive(play);
	}
	
	void ShowCredits(List<CreditDTO> credits) {
		// Single() throws unless the list has exactly one entry.
		entryFeeText.text = CreditFormatter.Format(credits.Single().amount);
	}
	
	void MarkProgressUnstarted() {
		UpdateLossAmount(0);
		progressAC.SetTrigger("NotStarted");
	}
	
	/// <summary>
	/// The first call jumps to "Win{n}Static" without sound. A later call with different wins fires
	/// "Win{n}", such as "Win3", and plays the victory sound if winnings are claimable, else the
	/// win sound. Unchanged wins leave the animator alone.
	/// </summary>
	void MarkProgress(TournamentCardDTO card) {
		Debug.Log("Wins: " + card.wins + " losses " + card.losses);
		UpdateLossAmount(card.losses);
		ShowCredits(card.currentWinnings);
		if(currentWins < 0) {
			progressAC.SetTrigger("Win" + card.wins + "Static");
			currentWins = card.wins;
		}
		else if(currentWins != card.wins) {
			progressAC.SetTrigger("Win" + card.wins);
			currentWins = card.wins;
			if(card.canWinningsBeClaimed) {
				SoundManager.Instance.PlayMenuSound(PoolSounds.Tournament_Victory);
			} else {
				SoundManager.Instance.PlayMenuSound(PoolSounds.Tournament_Win);
			}
		}
	}
	
	void UpdateLossAmount(int lossAmount) {
		// Pops only when the count changed since an earlier call. Example: three markers, losses
		// going from 1 to 2: marker 0 gets Visible, marker 1 gets Appear with the loss sound,
		// marker 2 gets Hide.
		bool animateWithPop = currentLosses != lossAmount && currentLosses >= 0;
		currentLosses = lossAmount;
		for(int i = 0; i < losses.Length; i++) {
			GameObject loss = losses[i];
			Animator anim = loss.GetComponent<Animator>();
			
			if(i < lossAmount) {
				if(animateWithPop && i == lossAmount - 1) {
					anim.SetTrigger("Appear");
					SoundManager.Instance.PlayMenuSound(PoolSounds.Tournament_Loss);
				} else
					anim.SetTrigger("Visible");
			} else
				anim.SetTrigger("Hide");
		}
	}
	
	public void OnRegister() {
		SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
		StartCoroutine(Register());
	}
	
	/// <summary>
	/// Order: check the tournament, push a loading popup, register, fetch the wallet, play the pay
	/// animation, fetch cards, pop, then show progress and the play button. Each this == null check
	/// uses Unity's destroyed-object equality to stop if the scene was left during a wait.
	/// </summary>
	IEnumerator Register() {
		//check that there is an active tournament
		if(serv.tournaments.Count != 1) {
			Debug.LogError("Expected to find a single tournament, but there were " + serv.tournaments.Count);
			yield break;
		}
		long tournamentId = serv.tournaments.Single().id;
		//show loading popup
		ScreenManager.Instance.PushPopup("LoadingPopup", Translate.String("#REGISTERING"), string.Empty, string.Empty);
		//send request to register
		var routine = this.StartCoroutine<StateDTO>(serv.RegisterForTournament(tournamentId));
		yield return routine.coroutine;
		//check if scene has been left
		if(this == null)
			yield break;
		//interpret result and perform action
		StateDTO result = routine.returnVal;
		if(result == null) {
			Debug.LogWarning("Null as result from registering tournament");
			ScreenManager.Instance.PopScene();
			yield break;
		}
		// The returned state is read as a TournamentRegisterStatus; any result other than Success
		// pops the scene and stops.
		TournamentRegisterStatus status = (TournamentRegisterStatus)result.state;
		if(status != TournamentRegisterStatus.Success) {
			Debug.Log("Result when registering to tournament: " + status);
			ScreenManager.Instance.PopScene();
			yield break;
		}
		
		// The wallet fetch runs as a coroutine owned by the server object, not by this scene.
		yield return serv.StartCoroutine(serv.FetchWallet());
		
		if(this == null) {
			ScreenManager.Instance.PopScene();
			yield break;
		}
		
		//everything is good!
		//hide register button
		registerButton.SetActive(false);
		entryFeeAC.SetTrigger("Pay");
		yield return StartCoroutine(serv.FetchTournamentCards());
		// The pop comes before the destroyed check, so it runs even if the scene was left.
		ScreenManager.Instance.PopScene();
		if(this == null)
			yield break;
		
		//then grab the newly obtained card
		if(serv.tournamentCards.Count != 1) {
			Debug.Log("No card to be found after registering for tournament");
			yield break;
		}
		//show the play button
		MarkProgress(serv.tournamentCards.Single());
		playButton.SetActive(true);
	}
	
	public void OnPlay() {
		// Uses the first card's id; RuntimeConfiguration gets it before the in-game scene is
		// pushed.
		TournamentCardDTO card = serv.tournamentCards.FirstOrDefault();
		if(card == null) {
			Debug.LogError("No active tournament card found when user pressed play button");
			return;
		}
		SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
		//load match itself
		RuntimeConfiguration.Instance.NextMatchTournament(card.id);
	
		ScreenManager.Instance.PushScene("IngameScene", false, false);
	}
	
	public void OnClaimWinnings() {
		SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
		StartCoroutine(ClaimWinnings());
	}
	
	/// <summary>
	/// Same pattern as Register. After a successful claim, GameState is told, cards are refetched,
	/// challenge progress is reported and a reward popup shows the formatted amount. The screen is
	/// redrawn only if no card remains.
	/// </summary>
	IEnumerator ClaimWinnings() {
		//check that there is an active tournament card
		if(serv.tournamentCards.Count != 1) {
			Debug.LogError("Expected to find a single tournament card, but there were " + serv.tournamentCards.Count);
			yield break;
		}
		long cardId = serv.tournamentCards.Single().id;
		//show loading popup
		ScreenManager.Instance.PushPopup("LoadingPopup", Translate.String("#CLAIMING"), string.Empty, string.Empty);
		//send request to claim winnings
		var routine = this.StartCoroutine<WinningsDTO>(serv.ClaimTournamentWinnings(cardId));
		yield return routine.coroutine;
		//check if scene has been left
		if(this == null)
			yield break;
		//interpret result and perform action
		WinningsDTO result = routine.returnVal;
		if(result == null) {
			Debug.LogWarning("Null as result from claiming winnings");
			ScreenManager.Instance.PopScene();
			yield break;
		}
		if(result.winnings == null) {
			Debug.LogWarning("When claiming winnings, null as winnings list");
			ScreenManager.Instance.PopScene();
			yield break;
		}
		// Exactly one winnings entry is required, because Single() below reads the amount.
		if(result.winnings.Count != 1) {
			Debug.LogWarning("Expected exactly one type of credits in the winning list but there were " + result.winnings.Count);
			ScreenManager.Instance.PopScene();
			yield break;
		}
		TournamentRegisterStatus status = (TournamentRegisterStatus)result.state;
		if(status != TournamentRegisterStatus.Success) {
			Debug.Log("Result when claiming tournament winnings: " + status);
			ScreenManager.Instance.PopScene();
			yield break;
		}
		gameState.TournamentWinningsClaimed();
		yield return StartCoroutine(serv.FetchTournamentCards());
		ScreenManager.Instance.PopScene();
		if(this == null)
			yield break;
		decimal amount = result.winnings.Single().amount;
		string title = Translate.String("#TOURNAMENT_REWARD");
		string content = CreditFormatter.Format(amount);
		Debug.Log(
			"Won "+amount+" = "+content
		);
		// The int cast drops the fraction, so 12.75 credits count as 12.
		ChallengeManager.Instance.ChallengeAchieved(ChallengeType.EarnRewardCredits, (int)amount);
		ChallengeManager.Instance.ChallengeAchieved(ChallengeType.FinishTournaments, 1);
		ScreenManager.Instance.PushPopup("PopupClaimReward", title, content, string.Empty);
		
		//then verify that no card is left
		if(serv.tournamentCards.Count != 0) {
			Debug.Log("Cards still found after claiming winnings");
			yield break;
		}
		
		UpdateVisuals();
	}
	
	
	public override void OnDisable() {
		base.OnDisable();
		wasDisabled = true;
	}
	
	/// <summary>
	/// Only a re-enable after a disable resumes the game state and redraws.
	/// </summary>
	public override void OnEnable() {
		base.OnEnable();
		if(wasDisabled) {
			gameState.SceneResumed();
			UpdateVisuals();
		}
	}
	
	void UpdatePlayerAmount() {
		int? amount = serv.GetPlayerAmount(-42);
		// A null amount is shown as "na".
		playerAmountText.text = amount == null ? "na" : amount.ToString();
	}

}
