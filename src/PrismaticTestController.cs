/*
 * Drives a sword-attack demo in which UI toggles pick a band skin, mark which hit zones are crits
 * and choose an element, and public methods (several taking an AnimationEvent) then recolour the
 * hit-zone bands, set sword and indicator animator parameters and spawn damage-number and
 * element-bonus clones. The choices are not cached: selectedToggle, fullCrit and
 * currentElementIndex scan the toggles on every read, so each call uses whatever is switched on at
 * that moment. SpawnDamageNumber creates a number, and ModifyDamageNumber later picks one unmarked
 * TextMeshPro per call, tags it "_DIRTY" and animates its value and size by the element's buff or
 * debuff.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Unity adds these components when the object lacks them, so the GetComponent call for
/// AnimatorEventRedirect below finds one.
/// </summary>
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AnimatorEventRedirect))]
[RequireComponent(typeof(AdvancedAnimatorEvents))]
public class PrismaticTestController : MonoBehaviour 
{
    Animator m_animator;

    [SerializeField]
    Sprite m_basicBandSprite;

    [SerializeField]
    Sprite[] m_bandSprites = new Sprite[] { };

    [SerializeField]
    Toggle[] m_toggles = new Toggle[] { };

    [SerializeField]
    Toggle[] m_critToggles = new Toggle[3];

    [SerializeField]
    GameObject[] m_damageNumbers = new GameObject[] { };

    [SerializeField]
    Animator m_indicator;

    [SerializeField]
    Animator m_timingSword;

    [SerializeField]
    Animator m_attackingSword;

    [SerializeField]
    Toggle[] m_elementToggles = new Toggle[] { };

    [SerializeField]
    Text m_timeScaleLabel;

    [SerializeField]
    Transform m_TextMeshProContainer;

    [SerializeField]
    Transform m_damageNumberTransformMatch;

    [SerializeField]
    ElementBonusController m_elementBonus;

    [SerializeField]
    Transform m_elementBonusTransformMatch;

    [SerializeField]
    Sprite m_blueElementBonusArrow;

    /// <summary>
    /// Element 2 multiplies damage by 2 and scale by 1.5, element 0 multiplies by 0.5 and 0.75, and
    /// either change runs over 0.75 seconds of scaled time.
    /// </summary>
    [SerializeField]
    float m_elementDamageBuffMultiplier = 2.0f,
    m_elementDamageBuffScale = 1.5f,
    m_elementDamageDebuffMultiplier = 0.5f,
    m_elementDamageDebuffScale = 0.75f,
    m_elementDamageModifierDuration = 0.75f;

    // Use this for initialization
    void Start () {        
        m_animator = GetComponent<Animator>();        
        // These paths sit directly under this transform, unlike the "TimingMiniGame/..." paths
        // used by ResetHitZones and RecolorHitZone.
        SetBandToBaseColor("Zone1");
        SetBandToBaseColor("Zone2");
        SetBandToBaseColor("Zone3");
    }

    public void DoCheckBox(Toggle toggle)
    {
        // Only a toggle named "Loop" is forwarded, as an animator bool of the same name.
        if (toggle.name == "Loop")
        {
            m_animator.SetBool(toggle.name, toggle.isOn);
        }
    }

    public void DoCheckBox( ToggleGroup toggleGroup )
    {        
    }

    public void AdjustParticleRedirectIndexForHit( int hitNumber )
    {
        // A hit whose crit toggle is off uses redirect index 0; a crit hit, or a hit number beyond
        // the crit toggles, uses the selected skin plus one (skin 2 gives 3), and if no skin
        // toggle is on the index is left unchanged.
        if(hitNumber < m_critToggles.Length && !m_critToggles[hitNumber].isOn)
        {
           GetComponent<AnimatorEventRedirect>().AnimatableRedirectIndex0 = 0;
        }
        else if(m_toggles.Length > 0)
        {
            for(int i = 0; i < m_toggles.Length; ++i)
            {
                if (m_toggles[i].isOn)
                {
                    GetComponent<AnimatorEventRedirect>().AnimatableRedirectIndex0 = i + 1;
                    break;
                }
            }
        }
    }

    public void AdjustTimingSword()
    {
        // The Prismatic trigger and skin are only sent when every hit was a crit.
        if (fullCrit)
        {
            m_timingSword.SetTrigger("Prismatic");
            m_timingSword.SetInteger("SwordSkin", selectedToggle);
        }
    }

    public void AdjustAttackingSword()
    {
        m_attackingSword.SetBool("FullCrit", fullCrit);
        m_attackingSword.SetInteger("SwordSkin", selectedToggle);
    }

    public void SpawnDamageNumber(AnimationEvent e)
    {
        // The event's intParameter is the hit number and its stringParameter is the text to show,
        // so an out-of-range hit spawns nothing.
        if (m_damageNumberTransformMatch != null && m_damageNumbers.Length > 0 && (e.intParameter >= 0 && e.intParameter < m_critToggles.Length))
        {
            // With skin 2 selected and the hit critted this gives 3, but with only three prefabs
            // the clamp lowers it to 2; a non-crit hit always uses 0.
            int dmgIndex = Mathf.Clamp((m_critToggles[e.intParameter].isOn ? selectedToggle + 1 : 0), 0, m_damageNumbers.Length - 1);
            GameObject newGo = Instantiate(m_damageNumbers[dmgIndex].gameObject) as GameObject;
            if (m_damageNumberTransformMatch.parent != null)
            {
                // Passing false keeps the clone's local values, so copying the marker's local
                // transform next places it exactly on the marker within the same parent.
                newGo.transform.SetParent(m_damageNumberTransformMatch.parent, false);
            }
            newGo.transform.localPosition = m_damageNumberTransformMatch.localPosition;
            newGo.transform.localScale = m_damageNumberTransformMatch.localScale;
            newGo.transform.localEulerAngles = m_damageNumberTransformMatch.localEulerAngles;
            foreach (var tmp in newGo.transform.GetComponentsInChildren<TextMeshPro>())
            {
                tmp.text = e.stringParameter;
            }
            // The arrow is optional: element 0 turns it 180 degrees, element 2 swaps in the blue
            // sprite, and any other element hides it.
            var tmpContainer = newGo.transform.FindChild("TMPContainer/ElementBonusArrow");
            if (tmpContainer != null)
            {
                switch (currentElementIndex)
                {
                    case 0: // assume the arrow will point up, so just flip it
                        tmpContainer.localEulerAngles = new Vector3(tmpContainer.localEulerAngles.x, tmpContainer.localEulerAngles.y, tmpContainer.localEulerAngles.z + 180);
                        break;
                    case 2: // flip the color, still aimed correctly
                        tmpContainer.GetComponent<SpriteRenderer>().sprite = m_blueElementBonusArrow;
                        break;
                    default:
                        tmpContainer.gameObject.SetActive(false);
                        break;
                }
            }            
        }
    }

    public void ModifyDamageNumber()
    {
        // Each call animates at most one number, and the "_DIRTY" suffix stops a later call from
        // choosing the same one again.
        var textMeshPros = FindObjectsOfType<TextMeshPro>();
        foreach (var tmp in textMeshPros)
        {
            if (!tmp.name.Contains("_DIRTY"))
            {
                tmp.name += "_DIRTY";
                StartCoroutine("AnimateDamageNumber", tmp);
                break;
            }
        }
    }

    IEnumerator AnimateDamageNumber( TextMeshPro tmp )
    {
        // Only elements 0 and 2 change the number; any other element leaves it as it is.
        if(currentElementIndex == 0)
        {
            int dmgValue = 0;
            // If the text is not an integer, dmgValue stays 0 and the animation just shrinks the
            // text while showing 0.
            int.TryParse(tmp.text, out dmgValue);
            float targetVal = (float)dmgValue * m_elementDamageDebuffMultiplier;
            Vector3 startScale = tmp.transform.localScale;
            Vector3 targetScale = startScale * m_elementDamageDebuffScale;
            float startTime = Time.time;
            while (Time.time - startTime < m_elementDamageModifierDuration)
            {
                // Time.time is scaled time, so a lower Time.timeScale stretches the animation; for
                // example, 100 runs down through about 75 to 50.
                float t = Mathf.Clamp((Time.time - startTime) / m_elementDamageModifierDuration, 0, 1);
                tmp.text = Mathf.RoundToInt(Mathf.Lerp((float)dmgValue, targetVal, t)).ToString();
                tmp.transform.localScale = Vector3.Lerp(startScale, targetScale, t);
                yield return new WaitForEndOfFrame();
            }
            // The loop stops before t reaches 1, so the final value and scale are set exactly
            // here.
            tmp.text = Mathf.RoundToInt(targetVal).ToString();
            tmp.transform.localScale = targetScale;
        }
        else if (currentElementIndex == 2)
        {
            int dmgValue = 0;
            int.TryParse(tmp.text, out dmgValue);
            float targetVal = (float)dmgValue * m_elementDamageBuffMultiplier;
            Vector3 startScale = tmp.transform.localScale;
            Vector3 targetScale = startScale * m_elementDamageBuffScale;
            float startTime = Time.time;
            while (Time.time - startTime < m_elementDamageModifierDuration)
            {
                float t = Mathf.Clamp((Time.time - startTime) / m_elementDamageModifierDuration, 0, 1);
                tmp.text = Mathf.RoundToInt(Mathf.Lerp((float)dmgValue, targetVal, t)).ToString();
                tmp.transform.localScale = Vector3.Lerp(startScale, targetScale, t);
                yield return new WaitForEndOfFrame();
            }
            tmp.text = Mathf.RoundToInt(targetVal).ToString();
            tmp.transform.localScale = targetScale;
        }
    }

    public void SpawnElementBonus()
    {
        int elementIndex = currentElementIndex;
        // An element index that has no matching set is skipped.
        if (m_elementBonus != null && m_elementBonusTransformMatch != null && m_elementBonus.sets.Length > elementIndex)
        {
            GameObject newGo = Instantiate(m_elementBonus.gameObject) as GameObject;
            var newEmPrime = newGo.GetComponent<ElementBonusController>();
            // The clone's set is chosen here; its scale is not copied from the marker, so it keeps
            // the cloned object's own local scale.
            newEmPrime.setIndex = elementIndex;
            
            if (m_elementBonusTransformMatch.parent != null)
            {
                newGo.transform.SetParent(m_elementBonusTransformMatch.parent, false);
            }
            newGo.transform.localPosition = m_elementBonusTransformMatch.localPosition;            
            newGo.transform.localEulerAngles = m_elementBonusTransformMatch.localEulerAngles;
        }
    }

    public int currentElementIndex
    {
        get
        {
            // Returns the first element toggle that is on; with none on it returns 0, which the
            // damage code treats as the debuff element.
            if(m_elementToggles.Length > 0)
            {
                for(int i = 0; i < m_elementToggles.Length; ++i)
                {
                    if(m_elementToggles[i].isOn)
                    {
                        return i;
                    }
                }
            }
            return 0;
        }
    }

    public void SetTimeScaleLabel(float value)
    {
        // Rounds to two decimals for display, for example 0.756 becomes 75.6, then 76, then 0.76.
        m_timeScaleLabel.text = "Sword transformation speed: " + (Mathf.Round(value * 100) / 100).ToString();
    }

    public void PossibleCrit(int zoneNumber)
    {
        // Fires the indicator only for zones whose crit toggle is on; a zone past the end of the
        // array is ignored.
        if(zoneNumber < m_critToggles.Length && m_critToggles[zoneNumber].isOn)
        {
            m_indicator.SetTrigger("Crit");
        }
    }

    bool fullCrit
    {
        get
        {
            // An empty crit array counts as a full crit because no toggle can be off.
            if (m_critToggles.Length > 0)
            {
                for (int i = 0; i < m_critToggles.Length; ++i)
                {
                    if (!m_critToggles[i].isOn)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    public void ResetHitZones()
    {
        // Zones go back to the plain sprite while their Crit overlays take the selected skin's
        // band sprite.
        SetBandColor("TimingMiniGame/Zone1", m_basicBandSprite );
        SetBandColor("TimingMiniGame/Zone2", m_basicBandSprite);
        SetBandColor("TimingMiniGame/Zone3", m_basicBandSprite);
        SetBandToBaseColor("TimingMiniGame/Zone1/Crit");
        SetBandToBaseColor("TimingMiniGame/Zone2/Crit");
        SetBandToBaseColor("TimingMiniGame/Zone3/Crit");
    }

    public void RecolorHitZone( int zoneIndex )
    {
        if (fullCrit)
        {
            // Zone indices start at 0 while child names start at 1, so index 0 recolours
            // "TimingMiniGame/Zone1" and its Crit child.
            int zoneNumber = zoneIndex + 1;
            SetBandColor("TimingMiniGame/Zone" + zoneNumber, selectedToggle);
            SetBandColor("TimingMiniGame/Zone" + zoneNumber + "/Crit", selectedToggle);
        }
    }

    public void SetBandColor( AnimationEvent e )
    {
        SetBandColor(e.stringParameter, e.intParameter);
    }

    public void SetBandColor( string path, int index )
    {
        // An index at or past the end of m_bandSprites does nothing.
        if(m_bandSprites.Length > index)
        {
            SetBandColor(path, m_bandSprites [ index ]);
        }
    }

    public void SetBandColor( string path, Sprite sprite )
    {
        if (!string.IsNullOrEmpty(path))
        {
            var child = transform.FindChild(path);
            if (child != null && child.GetComponent<SpriteRenderer>() != null)
            {
                child.GetComponent<SpriteRenderer>().sprite = sprite;
            }
        }
    }

    public void SetBandToBaseColor( string childName )
    {
        if (m_bandSprites.Length > 0 && !string.IsNullOrEmpty(childName))
        {
            var child = transform.FindChild(childName);
            if (child != null && child.GetComponent<SpriteRenderer>() != null)
            {
                SpriteRenderer sr = child.GetComponent<SpriteRenderer>();
                // Uses the selected skin's sprite, so this needs m_bandSprites to have an entry at
                // that index.
                sr.sprite = m_bandSprites [ selectedToggle ];
            }
        }
    }

    public void PulseBand( string childName )
    {
        if (!string.IsNullOrEmpty(childName))
        {
            var child = transform.FindChild(childName);
            if (child != null)
            {
                StartCoroutine("PulseBandAnimate", child);
            }
        }
    }

    IEnumerator PulseBandAnimate(Transform child)
    {
        Vector3 originalScale = child.localScale;
        // The band jumps to 115% of its size and then shrinks back linearly.
        Vector3 largeScale = originalScale * 1.15f;
        child.localScale = largeScale;
        int i = 0, count = 20;
        while( i < count )
        {
            // t runs from 0 to 0.95 over 20 frames, so the timing depends on frame count rather
            // than on time or timeScale.
            float t = ((float)i / (float)count) ;
            child.localScale = largeScale + (originalScale - largeScale) * t;
            ++i;
            yield return new WaitForEndOfFrame();
        }        
        // Restores the exact original size, which the last loop step falls short of.
        child.localScale = originalScale;
    }
        
    int selectedToggle
    {
        get
        {
            // Returns the first skin toggle that is on, or 0 when none is on.
            if (m_toggles.Length > 0)
            {
                for (int i = 0; i < m_toggles.Length; ++i)
                {
                    if (m_toggles[i].isOn)
                    {
                        return i;
                    }
                }
            }
            return 0;
        }
    }
}
