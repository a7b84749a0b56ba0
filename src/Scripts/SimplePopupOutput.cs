/*
 * Mutable result object passed to popup coroutines such as SimplePopup.CreateAndShowOkPopup. Both
 * flags start false.
 */
using UnityEngine;

public class SimplePopupOutput
{
    private bool m_finished;
    private bool m_confirmed;

    public SimplePopupOutput()
    {
        m_finished = false;
        m_confirmed = false;
    }

    public bool Finished
    {
        get { return m_finished; }
        set { m_finished = value; }
    }

    public bool Confirmed
    {
        get { return m_confirmed; }
        set { m_confirmed = value; }
    }
}
