/*
 * Types a message into a text box one character at a time with a click sound per character, while
 * a next arrow bobs. Show stores the callbacks and starts typing after a short delay. The first
 * OnClickNext while typing skips to the full text; the next one plays a sound, hides the arrow and
 * calls messageFinished.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;

public class MessageBox : MonoBehaviour
{
    public Text txtCharacterName;
    public Text txtMessage;
    public Button btnNextArrow;

    bool _onSkip = false;
    string _messageText;
    Action _messageFinished;
    Action _messageTextEnd;

    void Start()
    {
        // ArrowAnimation adds the tweened value to the arrow's y on every update, so the arrow
        // drifts up while the value is positive and down while it is negative, ping-ponging every
        // 0.5 s.
        iTween.ValueTo(btnNextArrow.gameObject,
                       iTween.Hash(
                "from", 1f,
                "to", -1f,
                "islocal", true,
                "time", 0.5f,
                "onupdate", "ArrowAnimation",
                "onupdatetarget", gameObject,
                "looptype", iTween.LoopType.pingPong
            ));       
    }

    void Show(Action messageFinished = null, Action messageTextEnd = null)
    {
        _messageFinished = messageFinished;
        _messageTextEnd = messageTextEnd;

        btnNextArrow.gameObject.SetActive(false);

        txtMessage.text = string.Empty;
        StartCoroutine(StartMessage());
    }

    public void Show(string message, Action messageFinished = null, Action messageTextEnd = null, bool isBoy = true)
    {
        _messageText = message;
        Show(messageFinished, messageTextEnd);
    }

    void ArrowAnimation(float value)
    {
        Vector3 vec = btnNextArrow.transform.localPosition;
        vec.y += value;
        btnNextArrow.transform.localPosition = vec;

    }

    IEnumerator StartMessage()
    {
        yield return new WaitForSeconds(0.5f); //	最初だけ暗転中なので時間取る

        // Typing runs as its own coroutine and the arrow appears one frame later, while characters
        // are still being added, so a click can skip.
        StartCoroutine(Message());

        yield return null;

        btnNextArrow.gameObject.SetActive(true);
    }

    /// <summary>
    /// 1文字ずつ表示してく
    /// </summary>
    /// <returns>The message.</returns>
    IEnumerator Message()
    {
        txtMessage.text = string.Empty;

        _messageText = _messageText.Replace("<name>", DataManager.SaveData.Name);
    
        _onSkip = false;
        var messageIndex = 0;

        // An empty message equals the empty text at once, so the loop never runs. Otherwise each
        // 0.1 s adds one character; for example five characters take about 0.5 s.
        while (txtMessage.text != _messageText && !_onSkip) {

            SoundManager.PlaySE("KeybordType");
            txtMessage.text += _messageText[messageIndex];
            messageIndex++;
            yield return new WaitForSeconds(0.1f);
        }

        txtMessage.text = _messageText;

        if (_messageTextEnd != null) {
            _messageTextEnd();
        }
        // Marks typing as done, so the next click finishes the message instead of skipping.
        _onSkip = true;
    }

    /// <summary>
    /// 次ボタンが押された時に呼ばれる。
    /// </summary>
    public void OnClickNext()
    {
        //	表示中なら中断してすべて表示し切る
        if (_onSkip == false) {
            _onSkip = true;
            return;
        }

        //	それ以外なら終了
        SoundManager.PlaySE("OK");
        btnNextArrow.gameObject.SetActive(false);
        
        if (_messageFinished != null) {
            _messageFinished();
        }

    }
}
