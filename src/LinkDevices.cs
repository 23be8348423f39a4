/*
 * Drives the device linking dialog, where the user either requests a code to show or types one in.
 * Button handlers disable the buttons, fire animator triggers and start coroutines on
 * WELTADORServer, so those coroutines keep running on that object. Creating a code polls the
 * server every 3 seconds until the status maps to a message; confirming sends the typed code once.
 * On a Success result the user info, inventory, active items, rank and tournament cards are
 * refreshed first, and DialogEndState then shows the translated result and enables only Ok.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using IceEngine;

public class LinkDevices : MonoBehaviour {
    Animator animator;

    public Button buttonCancel;
    public Button buttonOk;
    public Button linkConfirmButton;
    public InputField codeInputField;
    public Text showCodeText;
    public Text infoText;
    WELTADORServer serv;
    /// <summary>
    /// Read from the server settings in Awake; it is used both as the input limit and as the exact
    /// length needed before confirming.
    /// </summary>
    int linkDeviceCodeLength;

    void Awake(){
        animator = GetComponent<Animator>();
        serv = WELTADORServer.Instance;
        linkDeviceCodeLength = serv.serverSettings.linkDeviceCodeLength;
    }

    void Start() {
        // Ok stays disabled until DialogEndState reports a result.
        buttonOk.interactable = false;
        codeInputField.characterLimit = linkDeviceCodeLength;
    }

    void DisableButtons() {
        // The true argument includes inactive children, so buttons on hidden panels are disabled
        // too.
        var buttons = GetComponentsInChildren<Button>(true);
        for (int i = 0 ; i < buttons.Length ; i++) {
            buttons[i].interactable = false;
        }
    }

    public void OnCreateCode(){
        DisableButtons();
        animator.SetTrigger("CreatePressed");
        infoText.text = Translate.String("#DEVICE_LINK_CONTENT_CREATING_CODE");
        // Started on the server object so it can keep running after this dialog is destroyed;
        // CreateCode and DialogEndState check this == null for that case.
        serv.StartCoroutine(CreateCode());
    }

    public void OnInputCode(){
        DisableButtons();
        infoText.text = Translate.String("#DEVICE_LINK_CONTENT_INPUT_INSTRUCTIONS");
        animator.SetTrigger("InputPressed");
    }

    public void OnConfirmCode(){
        Debug.Log(codeInputField.text);
        linkConfirmButton.interactable = false;
        animator.SetTrigger("CodeConfirmed");
        // The field shows upper case, but the server receives the code in lower case.
        serv.StartCoroutine(LinkWithCode(codeInputField.text.ToLower()));
    }

    public void OnCodeValueChanged() {
        // Forces upper case while typing. Confirm is enabled only at exactly linkDeviceCodeLength
        // characters, and at that point the field is deactivated if the touch keyboard is showing.
        codeInputField.text = codeInputField.text.ToUpper();
        linkConfirmButton.interactable = codeInputField.text.Length == linkDeviceCodeLength;
        if (linkConfirmButton.interactable && TouchScreenKeyboard.visible)
            codeInputField.DeactivateInputField();
    }

    /// <summary>
    /// Only the first call focuses the field; later calls do nothing.
    /// </summary>
    bool neverActivatedInput = true;
    public void OnCodeinputShowingOnScreen() {
        if (neverActivatedInput) {
            neverActivatedInput = false;
            codeInputField.ActivateInputField();
        }
    }
        
    IEnumerator LinkWithCode(string code){
        var routine = serv.StartCoroutine<StateDTO>(serv.LinkWithCode(code));
        yield return routine.coroutine;

        // A null reply means the request failed, and it is shown as a generic linking failure.
        if (routine.returnVal == null) {
            DialogEndState("#DEVICE_LINK_CONTENT_LINKING_FAILED");
            yield break;
        }

        LinkingStatus status = (LinkingStatus)routine.returnVal.state;

        if (status == LinkingStatus.Success)
            yield return serv.StartCoroutine(SyncInfoAfterLinking());

        // For a status with no mapping, GetHash returns null, and that null is passed on to
        // DialogEndState.
        string endState = GetHash(status);

        DialogEndState(endState);
    }

    IEnumerator CreateCode(){
        var routine = serv.StartCoroutine<AccountLinkCodeDTO>(serv.GetAccountLinkingCode());
        yield return routine.coroutine;

        if (routine.returnVal == null || string.IsNullOrEmpty(routine.returnVal.code)) {
            DialogEndState("#DEVICE_LINK_CONTENT_CODE_GENERATION_FAILED");
            yield break;
        }

        // The dialog may have been destroyed while waiting; Unity's overloaded == makes this test
        // true in that case.
        if (this == null)
            yield break;
        
        string code = routine.returnVal.code.ToUpper();
        infoText.text = Translate.String("#DEVICE_LINK_CONTENT_CODE_GENERATED");
        showCodeText.text = code;
        animator.SetTrigger("ShowCode");
        // Polls every 3 seconds with no upper limit. Null replies and unmapped statuses keep the
        // loop going, and any mapped status ends it.
        while (true) {
            yield return new WaitForSeconds(3);
            var checkRoutine = serv.StartCoroutine<StateDTO>(serv.GetAccountLinkingStatus(code));
            yield return checkRoutine.coroutine;

            if (checkRoutine.returnVal != null) {
                LinkingStatus status = (LinkingStatus)checkRoutine.returnVal.state;
                if (status == LinkingStatus.Success)
                    yield return serv.StartCoroutine(SyncInfoAfterLinking());
                
                string endState = GetHash(status);
                if (endState != null) {
                    DialogEndState(endState);
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Maps a linking status to a translation key; the null returned for other statuses keeps
    /// CreateCode polling.
    /// </summary>
    string GetHash(LinkingStatus status) {
        switch (status) {
        case LinkingStatus.CodeExpired:
            return "#DEVICE_LINK_CONTENT_LINKING_CODE_EXPIRED";
        case LinkingStatus.Failed:
            return "#DEVICE_LINK_CONTENT_LINKING_FAILED";
        case LinkingStatus.FailedSteamAlreadyExists:
            return "#DEVICE_LINK_CONTENT_LINKING_FAILED_STEAM";
        case LinkingStatus.Success:
            return "#DEVICE_LINK_CONTENT_LINKING_SUCCESS";
        case LinkingStatus.FailedAlreadyLinkedAccounts:
            return "#DEVICE_LINK_CONTENT_ALREADY_LINKED";
        default:
            return null;
        }
    }

    /// <summary>
    /// Runs the five fetches one after another, each finishing before the next starts.
    /// </summary>
    IEnumerator SyncInfoAfterLinking() {
        yield return serv.StartCoroutine(serv.FetchUserInfo());
        yield return serv.StartCoroutine(serv.FetchInventory());
        yield return serv.StartCoroutine(serv.FetchActiveItems());
        yield return serv.StartCoroutine(serv.FetchRank());
        yield return serv.StartCoroutine(serv.FetchTournamentCards());
    }

    void DialogEndState(string contentHash){
        Debug.Log("Syncing end state: " + contentHash);
        // Skips the UI updates when the dialog is already destroyed, since the coroutines that
        // call this run on the server object.
        if (this != null) {
            infoText.text = Translate.String(contentHash);
            animator.SetTrigger("EmptyContent");
            buttonCancel.interactable = false;
            buttonOk.interactable = true;
        }
    }
}
