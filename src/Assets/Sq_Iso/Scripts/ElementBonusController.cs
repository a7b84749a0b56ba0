/*
 * Applies the ElementBonusSet chosen by setIndex to two sprites and two particle systems at start,
 * then pins both sprite transforms to fixed world rotations every frame. Set materials replace the
 * renderers' materials only when assigned, while colours always apply.
 */
using UnityEngine;
using System;

public class ElementBonusController : MonoBehaviour
{
    public SpriteRenderer iconSpriteRenderer;
    public SpriteRenderer tipSpriteRenderer;

    public int setIndex;
    public ElementBonusSet[] sets = new ElementBonusSet[0];

    public Vector3 iconAngles = Vector3.zero;
    public Vector3 tipAngles = Vector3.zero;

    public ParticleSystem particles;
    public ParticleSystem particleBurst;

    void Start()
    {
        // An index past the end leaves the sprites and particles as authored.
        if (sets.Length > setIndex)
        {
            iconSpriteRenderer.sprite = sets[setIndex].iconSprite;
            tipSpriteRenderer.sprite = sets[setIndex].iconSprite;
            particles.startColor = sets[setIndex].particlesColor;
            particleBurst.startColor = sets[setIndex].particleBurstColor;
            if (sets[setIndex].particlesMaterial != null)
            {
                particles.GetComponent<ParticleSystemRenderer>().material = sets[setIndex].particlesMaterial;
            }
            if (sets[setIndex].particleBurstMaterial != null)
            {
                particleBurst.GetComponent<ParticleSystemRenderer>().material = sets[setIndex].particleBurstMaterial;
            }
        }
    }

    void Update()
    {
        // Writing world eulerAngles each frame holds the sprites at these angles however the
        // parent rotates.
        iconSpriteRenderer.transform.eulerAngles = iconAngles;
        tipSpriteRenderer.transform.eulerAngles = tipAngles;
    }
}

[System.Serializable]
public class ElementBonusSet
{
    public Sprite iconSprite;
    public Material particlesMaterial;
    public Material particleBurstMaterial;
    public Color particlesColor = Color.magenta;
    public Color particleBurstColor = Color.magenta;
}
