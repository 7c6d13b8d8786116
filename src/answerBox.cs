/*
 * A yes/no popup. ShowPopUpQuestion sets the text and stores two callbacks, and yes and No call
 * them with an empty string. Callers close the box from their callbacks with simpleNo.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class answerBox : MonoBehaviour
{
    private System.Action<string> onCompleteQuestion;
    private System.Action<string> onFalseQuestion;

    public Text text;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
     
    }

    public void ShowPopUpQuestion(string question,System.Action<string> onComplete, System.Action<string> onFalse)
    {
        onCompleteQuestion = onComplete;
        onFalseQuestion = onFalse;
        TextEx.SetText(text, question, false, false);
    }

    public void yes()
    {
        // If ShowPopUpQuestion was never called, the callback is null and this does nothing.
        onCompleteQuestion?.Invoke("");
    }

    public void No()
    {
        onFalseQuestion?.Invoke("");
    }

    public void simpleNo()
    {
        gameObject.SetActive(false);
        Destroy(this);
    }
}
