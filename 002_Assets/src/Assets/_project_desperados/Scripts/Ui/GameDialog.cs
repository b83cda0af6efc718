/*
 * Shows a level's conversation one dialogue box at a time. Each message is typed out a character
 * at a time with a sound, and speaker portraits stack on the left or right side. Init waits a
 * delay, activates the object and calls NextDialogue. NextDialogue then either completes the
 * message being typed, starts PlayDialogue for the next box, or flags a close. The PlayDialogue
 * coroutine and NextDialogue share the typing state (dialog_message, charPos, fastForward,
 * checkFastForward), so a click mid-message finishes that message instead of skipping it. Update
 * performs the close by destroying portraits, popping an input block, hiding the dialog and
 * possibly advancing the level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameDialog : MonoBehaviour
{
    /// <summary>
    /// Seconds waited after each typed character, passed to WaitForSeconds, so it runs on scaled
    /// game time.
    /// </summary>
    public float timeBetweenChars;
    /// <summary>
    /// Seconds Init waits before showing the dialog and its first box.
    /// </summary>
    public float timeBeforeShowDialog;

    public AudioClip textSoundEffect;

    /// <summary>
    /// Portraits created for each side. Slot 0 holds the current speaker at full colour, and later
    /// slots are greyed and offset further out.
    /// </summary>
    private List<Transform> charListLeft = new List<Transform>();
    private List<Transform> charListRight = new List<Transform>();
    /// <summary>
    /// Index into conversation of the box being shown. Init sets it to -1, so the first
    /// NextDialogue moves it to 0.
    /// </summary>
    private List<GameManager.GameLevelData.DialogueBox> conversation;

    private TextMesh msg;
    private mUILayout msg_layout;
    private Transform imgLeft;
    private Transform imgRight;
    private TextMesh charName;
    private string dialog_message = String.Empty;
    private int charPos;
    private int dialogPos;

    private bool fastForward;
    /// <summary>
    /// Set once a message starts typing and cleared only by Init. From then on, NextDialogue treats
    /// a call made while charPos is short of the message length as a fast-forward.
    /// </summary>
    private bool checkFastForward;

    private bool beginLvlConversation;

    private TimeManager.Timer waitTimer;

    private AudioSource textSound;

    /// <summary>
    /// Set by NextDialogue or the close click and acted on in the next Update.
    /// </summary>
    private bool close_requested;

    #region UNITY_CB

    /// <summary>
    /// Looks up the named child objects. A missing child is only logged, and its field stays null.
    /// </summary>
    private void Awake()
    {

        Transform dialogTransform = transform.Find("dialog_msg");
        if (dialogTransform)
        {
            msg = dialogTransform.GetComponent<TextMesh>();
            msg_layout = dialogTransform.GetComponent<mUILayout>();
        }
        else
            DebugConsole.Log("NO existe el objeto <dialog_msg>");

        dialogTransform = transform.Find("dialog_char_name");
        if (dialogTransform)
            charName = dialogTransform.GetComponent<TextMesh>();
        else
            DebugConsole.Log("NO existe el objeto <dialog_char_name>");

        imgLeft = transform.Find("dialog_imgL");
        if (imgLeft == null)
            DebugConsole.Log("NO existe el objeto <dialog_imgL>");

        imgRight = transform.Find("dialog_imgR");
        if (imgRight == null)
            DebugConsole.Log("NO existe el objeto <dialog_imgR>");
    }

    /// <summary>
    /// Resets all conversation state, then polls the timer once per frame until
    /// timeBeforeShowDialog has elapsed.
    /// </summary>
    public IEnumerator Init(List<GameManager.GameLevelData.DialogueBox> _conversation)
    {
        charPos = 0;
        dialogPos = -1;
        fastForward = false;
        checkFastForward = false;
        conversation = _conversation;
        close_requested = false;

        waitTimer = new TimeManager.Timer(true, timeBeforeShowDialog);

        // wait for timer
        while (!waitTimer.HasElapsed())
            yield return null;

        gameObject.SetActive(true);
        // With dialogPos at -1 this starts box 0. An empty conversation gives Count - 1 = -1, so
        // it requests a close at once.
        NextDialogue();
    }

    private IEnumerator PlayDialogue(GameManager.GameLevelData.DialogueBox _dialog)
    {

        dialog_message = LocalizationManager.GetText(_dialog.message);
        charName.text = LocalizationManager.GetText(_dialog.charName);
        if (_dialog.showOnTheRight)
        {
            //search if exist this char in list
            int idx = 0;
            Transform transTmp = null;
            // An existing portrait is found by comparing its object name with the speaker sprite's
            // name, and idx ends at that portrait's slot.
            foreach (Transform _trans in charListRight)
            {
                if (_trans.name == _dialog.image.name)
                {
                    transTmp = _trans;
                    break;
                }
                idx++;
            }
            if (transTmp)
            {
                Sprite sprite = transTmp.GetComponent<SpriteRenderer>().sprite;
                string nameTmp = transTmp.name;
                // Portrait objects never move. Instead, names and sprites shift down one slot from
                // idx to 1, greying each, and the speaker is written into slot 0. Example: [A,B,C]
                // with C speaking (idx 2) becomes [C,A,B].
                for (int i = idx; i > 0; i--)
                {
                    charListRight[i].name = charListRight[i - 1].name;
                    charListRight[i].GetComponent<SpriteRenderer>().sprite = charListRight[i - 1].GetComponent<SpriteRenderer>().sprite;
                    charListRight[i - 1].GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f);
                }
                charListRight[0].name = nameTmp;
                charListRight[0].GetComponent<SpriteRenderer>().sprite = sprite;
                // A scale of (-1,1,1) mirrors the right-hand portrait horizontally.
                charListRight[0].transform.localScale = Vector3.left + Vector3.up + Vector3.forward;
                charListRight[0].GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f);
            }
            else
            {
                // A new speaker is cloned from the imgRight template and inserted at slot 0. Every
                // older portrait is greyed, its layout x offset is reduced by 0.15, and it is
                // pushed 0.01 further back in z.
                GameObject go = (GameObject)Instantiate(imgRight.gameObject);
                go.name = _dialog.image.name;
                go.transform.parent = transform;
                go.transform.localScale = Vector3.left + Vector3.up + Vector3.forward;
                go.GetComponent<SpriteRenderer>().sprite = _dialog.image;
                charListRight.Insert(0, go.transform);
                for (int i = 1; i < charListRight.Count; i++)
                {
                    charListRight[i].GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f);
                    charListRight[i].GetComponent<mUILayout>().offsetValue_x -= 0.15f;
                    Vector3 instPos = charListRight[i].transform.position;
                    charListRight[i].transform.position = new Vector3(instPos.x, instPos.y, instPos.z + 0.01f);
                }
            }

            // The opposite side is greyed entirely, so only the current speaker appears bright.
            foreach (Transform _trans in charListLeft)
            {
                _trans.GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f);
            }
        }
        else
        {
            //search if exist this char in list
            int idx = 0;
            Transform transTmp = null;
            foreach (Transform _trans in charListLeft)
            {
                if (_trans.name == _dialog.image.name)
                {
                    transTmp = _trans;
                    break;
                }
                idx++;
            }
            if (transTmp)
            {
                Sprite sprite = transTmp.GetComponent<SpriteRenderer>().sprite;
                string nameTmp = transTmp.name;
                for (int i = idx; i > 0; i--)
                {
                    charListLeft[i].name = charListLeft[i - 1].name;
                    charListLeft[i].GetComponent<SpriteRenderer>().sprite = charListLeft[i - 1].GetComponent<SpriteRenderer>().sprite;
                    charListLeft[i - 1].GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f);
                }
                charListLeft[0].name = nameTmp;
                charListLeft[0].GetComponent<SpriteRenderer>().sprite = sprite;
                charListLeft[0].GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f);
            }
            else
            {
                // Same as the right side, but the clone is not mirrored and older portraits move
                // by +0.15 in layout x.
                GameObject go = (GameObject)Instantiate(imgLeft.gameObject);
                go.name = _dialog.image.name;
                go.transform.parent = transform;
                go.GetComponent<SpriteRenderer>().sprite = _dialog.image;
                charListLeft.Insert(0, go.transform);
                for (int i = 1; i < charListLeft.Count; i++)
                {
                    charListLeft[i].GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f);
                    charListLeft[i].GetComponent<mUILayout>().offsetValue_x += 0.15f;
                    Vector3 instPos = charListLeft[i].transform.position;
                    charListLeft[i].transform.position = new Vector3(instPos.x, instPos.y, instPos.z + 0.01f);
                }
            }

            foreach (Transform _trans in charListRight)
            {
                _trans.GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f);
            }
        }

        msg.text = String.Empty;

        // An empty localized message skips straight to the next box. The empty dialog_message
        // makes NextDialogue's fast-forward test false, so it advances.
        if (String.IsNullOrEmpty(dialog_message))
        {
            NextDialogue();
        }
        else
        {
            checkFastForward = true;
            charPos = 0;
            // Each pass appends one character and waits, unless NextDialogue has set fastForward.
            // In that case the remaining text is appended at once and charPos ends at Length + 1,
            // so the next NextDialogue advances.
            while (charPos < dialog_message.Length)
            {
                if (fastForward)
                {
                    fastForward = false;
                    msg.text += dialog_message.Substring(charPos);
                    charPos = dialog_message.Length;
                    msg_layout.SetDirty(false);
                }
                else
                {
                    string nextChar = dialog_message.Substring(charPos, 1);
                    msg.text += nextChar;
                    msg_layout.SetDirty(false);
                    // A new clip starts only when the previous one has finished and the character
                    // is not a space, so clips do not overlap while typing.
                    if (textSound == null || !textSound.isPlaying)
                    {
                        if (nextChar != " ")
                        {
                            textSound = AudioManager.PlaySound(textSoundEffect, false, "SFX");
                        }
                    }
                    yield return new WaitForSeconds(timeBetweenChars);
                }
                ++charPos;
            }
        }
    }

    private void NextDialogue()
    {
        // While a message is still typing, a call completes it. Only a call made after typing has
        // ended moves to the next box.
        if (checkFastForward && charPos < dialog_message.Length) // === fast forward
        {
            fastForward = true;
        }
        else if (dialogPos < conversation.Count - 1)
        {
            ++dialogPos;
            StartCoroutine(PlayDialogue(conversation[dialogPos]));
        }
        else // === All messages showed
        {
            close_requested = true; // == close dialog
        }
    }

    private void NextDialog_click()
    {
        NextDialogue();
    }

    /// <summary>
    /// Closes the dialog even if boxes remain unshown.
    /// </summary>
    private void DialogClose_click()
    {
        close_requested = true;
    }

    /// <summary>
    /// Teardown runs here, once per close request. Portraits are destroyed and the lists cleared,
    /// so the next Init starts with no speakers.
    /// </summary>
    private void Update()
    {
        if (close_requested)
        {
            foreach (Transform trans in charListLeft)
            {
                Destroy(trans.gameObject);
            }
            charListLeft.Clear();
            foreach (Transform trans in charListRight)
            {
                Destroy(trans.gameObject);
            }
            charListRight.Clear();
            close_requested = false;
            // Pops a layer from InputTouchManager's block stack before the dialog is hidden.
            InputTouchManager.PopLayerBlock();
            gameObject.SetActive(false);

            // If the level has ended, closing the dialog moves LevelManager on to its next step.
            if (LevelManager.IsLevelEnded())
                LevelManager.NextStep();
        }
    }
    #endregion UNITY_CB

}
