/*
 * Popup that closes itself when its okay button is pressed, by forwarding the back key.
 */
using UnityEngine;
using UnityEngine.Events;

using TMPro;

public class TeamEmptyConfirmPopup : BaseShellScreen
{
    public override void ActionKey(string key)
    {
        if (key == "OkayButton")
        {
            key = "ButtonBack";
        }

        base.ActionKey(key);
    }
}
