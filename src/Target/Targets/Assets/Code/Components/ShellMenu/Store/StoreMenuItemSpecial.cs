/*
 * Subclass of ShellMenuItemController that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StoreMenuItemSpecial : ShellMenuItemController
{
}
