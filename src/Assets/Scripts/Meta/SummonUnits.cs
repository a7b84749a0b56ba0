/*
 * Presents a batch of summoned units one card at a time. Initialize turns the given inventory ids
 * into units and starts an asynchronous portrait load for each; each finished load is stored in
 * m_cardPortraits under its inventory id. LoadNextCard takes the front unit and picks an animator
 * trigger: NewGod or New for a unit whose meta id is still unseen, and Repeat otherwise. It then
 * shows the unit's portrait at once if it has loaded, or from a coroutine that waits for it. When
 * no units remain, the screen backs out, and the finished delegate runs after the outro
 * transition.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SummonUnits : BaseShellScreen
{
    public delegate void SummonUnitsFinishedDelegate();

    private SummonUnitsFinishedDelegate m_finishedDelegate = null;
    /// <summary>
    /// Rarity at or above this value plays NewGod instead of New; with 4, rarity 4 or 5 plays
    /// NewGod and rarity 3 plays New.
    /// </summary>
    [SerializeField] private RawImage m_portrait = null;
    private CardPortrait m_cardPortrait = null;
    [SerializeField] private int m_minimumGodRarity = 4;
    /// <summary>
    /// An id is removed after its first card, so a second copy of the same unit in one batch plays
    /// Repeat.
    /// </summary>
    private List<string> m_unseenUnitIds;
    private List<InventoryUnitDataDB> m_inventoryUnits;
    /// <summary>
    /// Portraits that have loaded but have not been shown yet; an entry is removed once it is
    /// displayed, and m_cardPortrait then owns it.
    /// </summary>
    private Dictionary<uint, CardPortrait> m_cardPortraits;

	public override void Initialize(StateParameters parameters)
	{
        base.Initialize(parameters);

        m_inventoryUnits = new List<InventoryUnitDataDB>();
        m_cardPortraits = new Dictionary<uint, CardPortrait>();
        
        PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
        SummonUnitsParameters unitParameters = parameters as SummonUnitsParameters;
        // With other parameter types, m_inventoryUnits stays empty, so LoadNextCard goes straight
        // to the back action without reading m_unseenUnitIds.
        if (unitParameters != null)
        {
            foreach (uint invId in unitParameters.inventoryIds)
            {
                InventoryUnitDataDB unit = playerData.GetUnit(invId);
                m_inventoryUnits.Add(unit);
                // Each callback captures this copy, so every portrait is stored under its own
                // unit's id.
                uint localInvId = invId;
                CardPortrait.CreateAsync(unit.UnitMetaId, false, true, false, m_shellRoot, delegate(CardPortrait cp)
                {
                    Debug.Log("createasync loaded cp: " + cp);
                    // A failed load adds no entry.
                    if (cp == null)
                        return;
                    m_cardPortraits.Add(localInvId, cp);
                });
            }

            m_unseenUnitIds = unitParameters.unseenUnits;
            m_finishedDelegate = unitParameters.summonUnitsFinished;
        }
    }

    private void LoadNextCard()
    {
        if (m_inventoryUnits.Count == 0)
        {
            // This is not "SkipButton", so the key goes to the base ActionKey handling.
            ActionKey("ButtonBack");
        }
        else
        {
            var unit = m_inventoryUnits[0];
            uint inventoryId = unit.InventoryUnitId;
            if (m_unseenUnitIds.Contains(unit.UnitMetaId))
            {
                UnitMetaData unitMeta = DataLibrary.Instance.GetUnitMeta(unit.UnitMetaId);
                if (unitMeta.Rarity >= m_minimumGodRarity)
                {
                    m_animator.SetTrigger("NewGod");
                }
                else
                {
                    m_animator.SetTrigger("New");
                }

                m_unseenUnitIds.Remove(unit.UnitMetaId);
            }           
            else
            {
                m_animator.SetTrigger("Repeat");
            }

            // The previous card's portrait is released before it is replaced.
            if (m_cardPortrait != null)
            {
                m_cardPortrait.Dispose();
            }

            m_inventoryUnits.RemoveAt(0);
            // The asynchronous load may not have completed yet, so a coroutine waits for it.
            if (!m_cardPortraits.ContainsKey(inventoryId))
            {
                StartCoroutine(SetCardPortraitOnLoad(inventoryId));
            }
            else
            {
                Debug.Log("had cardportrait ready: " + m_cardPortraits.Count);
                m_cardPortrait = m_cardPortraits[inventoryId];
                m_cardPortraits.Remove(inventoryId);
                m_portrait.texture = m_cardPortrait.Texture;
            }
        }
    }

    /// <summary>
    /// Polls once per frame until the load callback in Initialize adds the entry, then takes it out
    /// of the dictionary, the same way the ready branch of LoadNextCard does.
    /// </summary>
    private IEnumerator SetCardPortraitOnLoad(uint invId)
    {
        Debug.Log("waiting for cardportrait");
        while (!m_cardPortraits.ContainsKey(invId))
        {
            yield return null;
        }
        Debug.Log("cardportrait loaded");
        m_cardPortrait = m_cardPortraits[invId];
        m_cardPortraits.Remove(invId);
        m_portrait.texture = m_cardPortrait.Texture;

    }

    public override void OnTransitionInFinished()
    {
        base.OnTransitionInFinished();
    }

    public override void OnTransitionOutFinished(bool shouldDelete)
    {
        Debug.Log("CardUnveil OnTransitionOutFinished " + m_finishedDelegate);
        // The base handling runs first, and then the caller's delegate is invoked, if one was
        // given.
        base.OnTransitionOutFinished(shouldDelete);

        if (m_finishedDelegate != null)
        {
            m_finishedDelegate();
        }
    }

    public override void ActionKey(string key)
    {
        if (key == "SkipButton")
        {
            m_animator.SetTrigger("SkipAnimation");
        }
        else
        {
            base.ActionKey(key);
        }
    }

    /// <summary>
    /// Disposes both the portrait on display and any loaded but unshown ones. Only after that is
    /// the card loader asked to clean up unused images, and then the base cleanup runs.
    /// </summary>
    protected override void Cleanup()
    {
        Debug.Log("Cleanup CardUnveil");
        if (m_cardPortrait != null)
        {
            m_cardPortrait.Dispose();
            m_cardPortrait = null;
        }

        if (m_inventoryUnits != null)
        {
            m_inventoryUnits.Clear();
        }

        if (m_cardPortraits != null)
        {
            foreach (CardPortrait cardPortrait in m_cardPortraits.Values)
            {
                cardPortrait.Dispose();
            }

            m_cardPortraits.Clear();
        }

        GameMaster.Instance.CardLoader.CleanupUnusedImages();
        base.Cleanup();
    }
}

/// <summary>
/// Filled by the caller and passed to SummonUnits.Initialize.
/// </summary>
public class SummonUnitsParameters : StateParameters
{
    public List<uint> inventoryIds;
    public List<string> unseenUnits;
    public SummonUnits.SummonUnitsFinishedDelegate summonUnitsFinished;
}
