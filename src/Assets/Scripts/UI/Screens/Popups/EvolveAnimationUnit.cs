/*
 * Shows a unit portrait on a mesh with a damage-type border, plus glow and sparkles that can be
 * tinted. Setting UnitMetaData picks the border and starts an async portrait load, and Cleanup
 * disposes the loaded portrait.
 */
using UnityEngine;

public class EvolveAnimationUnit : MonoBehaviour
{


	#region Member Variables

	[SerializeField]
	private string m_damageTypeBorderPrefix;
	[SerializeField]
	private GeometricMesh m_textureMesh;	
	[SerializeField]
	private SpriteRenderer m_borderSprite;
	
	[SerializeField]
	private bool m_useLargePortrait = false;
	
	[SerializeField]
	private MeshRenderer m_glowMeshRenderer;
	
	[SerializeField]
	private ParticleSystem m_sparkles;
	
	private CardPortrait m_cardPortrait;
	/// <summary>
	/// Host for the portrait load; it defaults to this object when unset, so AsyncTarget must be
	/// set before UnitMetaData to take effect.
	/// </summary>
	private MonoBehaviour m_asyncTarget;
	#endregion

	#region Properties
	public UnitMetaData UnitMetaData
	{
		set
		{
			// A null value is ignored, leaving the previous portrait and border in place.
			if(value != null)
			{
				if(m_asyncTarget == null)
				{
					m_asyncTarget = this;
				}
				DamageType = value.UnitType;
				CardPortrait.CreateAsync(value.MetaId, false, m_useLargePortrait, false, m_asyncTarget,
					(CardPortrait cp) => 
					{
						if(cp == null)
						{
							return;
						}
						m_textureMesh.texture = cp.Texture;
						// The UV rect is cropped to the mesh's scale ratio; for example, a scale
						// of 2 by 1 gives aspect 2.
						float aspect = m_textureMesh.transform.localScale.x / m_textureMesh.transform.localScale.y;
						m_textureMesh.uvRect = MathUtil.GetSubRectWithAspect(cp.TextureCoords, aspect);
						m_cardPortrait = cp;
					});
			}
		}
	}
	
	public MonoBehaviour AsyncTarget
	{
		set
		{
			m_asyncTarget = value;
		}
	}

	public DamageType DamageType
	{
		set
		{
			if(m_damageTypeBorderPrefix != null && m_borderSprite != null)
			{
				// The border sprite name is the prefix plus the enum name, loaded from resources.
				string spriteName = m_damageTypeBorderPrefix + value.ToString();					
				m_borderSprite.sprite = ResourceObjects.Load(spriteName) as Sprite;
			}
		}
	}
	
	public Color GlowColor
	{
		set
		{
			if(m_glowMeshRenderer != null)
			{
				// Changes the shared material, so every renderer using that material gets the
				// color.
				m_glowMeshRenderer.sharedMaterial.color = value;
			}
			
			if(m_sparkles != null)
			{
				m_sparkles.startColor = value;
			}
		}
	}
	#endregion
	
	#region Cleanup

	public void Cleanup()
	{
		// Disposes the portrait from the last completed load; does nothing if no load has
		// completed.
		if(m_cardPortrait != null)
		{
			m_cardPortrait.Dispose ();
		}
	}
	#endregion
}
