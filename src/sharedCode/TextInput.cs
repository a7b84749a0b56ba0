/*
 * Wraps the on-screen touch keyboard: DoInput opens it prefilled with the last accepted string,
 * and Update polls until it reports done. Then the text is stored and the callback is called,
 * unless the user canceled.
 */
using UnityEngine;

public class TextInput : MonoBehaviour 
{ 
    private System.Action<string> m_inputDoneDelegate;
    private bool m_doingInput = false;    
    private TouchScreenKeyboard m_touchScreenKeyboard = null;
    private string m_inputString    = string.Empty;    
    
    public string InputString
    {
        get
        {
            return m_inputString;
        }
    }
    
    // Use this for initialization
    void Start() 
    {       
    }
    
    // Update is called once per frame
    void Update() 
    {        
        if (m_doingInput && m_touchScreenKeyboard.done)
        {
            // A canceled keyboard leaves m_inputString unchanged and skips the callback.
            if (!m_touchScreenKeyboard.wasCanceled)
            {
                m_inputString = m_touchScreenKeyboard.text;
                if (m_inputDoneDelegate != null)
                {
                    m_inputDoneDelegate(m_inputString);
                }
            }
            m_touchScreenKeyboard = null;
            m_doingInput = false;
        }
    }
    
    public void DoInput(System.Action<string> inputDone)
    {
        m_touchScreenKeyboard = TouchScreenKeyboard.Open(m_inputString, TouchScreenKeyboardType.Default, false);
        m_inputDoneDelegate = inputDone;
        m_doingInput = true;  
    }
    
    public void ClearInput()
    {
        // Stops polling, so the open keyboard's result is ignored.
        m_doingInput = false;
        m_inputString = string.Empty;   
    }
    
    public void Cleanup()
    {
        m_inputDoneDelegate = null;
    }
}
