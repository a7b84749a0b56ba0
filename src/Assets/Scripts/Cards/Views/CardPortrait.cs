/*
 * Holds a portrait texture plus the UV rectangle to show from it, and records which render-farm
 * entry and asset-bundle texture it holds so Dispose can release them. Create loads synchronously.
 * CreateAsync returns an empty portrait at once and fills it from a coroutine that tries candidate
 * sprite names in order, falling back to a missing-portrait texture. Foil portraits come from the
 * card render farm when a pro license and a foil sprite exist. Tiny portraits come from an atlas
 * bundle cached in static dictionaries, which PreloadTinyTextures must fill before GetTinyTexture
 * can return anything.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class CardPortrait : System.IDisposable
{
	public delegate void AsyncLoadCompleteDelegate(CardPortrait cp);
	private Texture m_texture;

	/// <summary>
	/// Asset-bundle texture held through ResourceObjects; when non-empty, Dispose releases it
	/// together with m_cardOutput.
	/// </summary>
	private string m_cardLoaderTextureName;
	/// <summary>
	/// Render-farm key acquired for this portrait; Dispose releases it when non-empty.
	/// </summary>
	private string m_renderFarmEntryId;
	/// <summary>
	/// UV rectangle into the texture: its size becomes the material scale and its position the
	/// offset.
	/// </summary>
	private Rect m_textureCoords;
	private CardLoader.CardOutput m_cardOutput = null;


	/// <summary>
	/// Set by Dispose; the async loader polls it to stop waiting and release what it loaded.
	/// </summary>
	private bool m_disposed = false;

	/// <summary>
	/// Shared by all portraits: atlas textures keyed by asset name, and the JSON index mapping
	/// sprite names to an atlas name and rect. Both stay null until PreloadTinyTextures finishes.
	/// </summary>
	private static Dictionary<string, Texture2D> s_tinyAssetTextures = null;
	private static Dictionary<string, object> s_tinyAssetJson = null;

	public CardPortrait()
	{
		m_texture = null;
		m_cardLoaderTextureName = null;
		m_renderFarmEntryId = null;
		m_textureCoords = new Rect();
		m_cardOutput = null;
		m_disposed = false;
	}
	
	public Texture Texture { get { return m_texture; } set { m_texture = value; } }
	public Rect TextureCoords { get { return m_textureCoords; } set { m_textureCoords = value; } }
	public string CardLoaderTextureName { get { return m_cardLoaderTextureName; } set { m_cardLoaderTextureName = value; } }
	public string RenderFarmEntryId { get { return m_renderFarmEntryId; } set { m_renderFarmEntryId = value; } }
	public CardLoader.CardOutput CardLoaderOutput { get { return m_cardOutput; } set { m_cardOutput = value; } }
	public bool IsDisposed { get { return m_disposed; } }


	/// <summary>
	/// A whole-texture portrait uses Rect(0,0,1,1), giving scale 1 and offset 0; an atlas entry
	/// shows only its sub-rectangle.
	/// </summary>
	public void ApplyToMaterial(Material material)
	{
		material.mainTexture = m_texture;
		material.mainTextureScale = m_textureCoords.size;
		material.mainTextureOffset = m_textureCoords.position;
	}

	/// <summary>
	/// Releases the render-farm entry first, then the asset-bundle texture, clearing each name so a
	/// second call releases nothing again. The texture reference is dropped, not destroyed.
	/// </summary>
	public void Dispose()
	{
		if (string.IsNullOrEmpty(m_renderFarmEntryId) == false)
		{
			GameMaster.Instance.CardRenderFarm.ReleaseRenderItem(m_renderFarmEntryId);
			m_renderFarmEntryId = null;
		}

		if (string.IsNullOrEmpty(m_cardLoaderTextureName) == false)
		{
			ResourceObjects.ReleaseFromAssetBundle(m_cardLoaderTextureName, m_cardOutput);
			m_cardLoaderTextureName = null;
			m_cardOutput = null;
		}

		m_texture = null;

		m_disposed = true;
	}

	/*
	 * Intended for Shell UI to show a portrait. Not to be used in battle
	 */
	public static CardPortrait Create(string metaId, bool useFoil, bool highRes, bool fullBody)
	{
		Debug.LogWarning("I dont think Sync card loading is really supported - " + metaId);
		UnitMetaData meta = DataLibrary.Instance.GetUnitMeta(metaId);
		if (meta == null)
		{
			return null;
		}
		// Tiny body art is only wanted for low-res, non-foil, full-body requests.
		bool tinyBody = !useFoil && !highRes && fullBody;

		// For meta id "abc", a tiny low-res body gives "abc_body_low" and a high-res request gives
		// "abc_high".
		string renderId = metaId + 
			(tinyBody ? "_body" : string.Empty) +
			(highRes ? "_high" : "_low");
		
		string spriteName = meta.PortraitSpriteName;
		string foilSpriteName = meta.FoilPortraitName;

		Texture retVal = null;
		Rect retCoords = new Rect();
		string renderFarmEntry = null;
		string cardloaderEntry = null;

		// The foil path needs a pro license and a foil sprite; if the farm call fails, loading
		// falls through to the plain sprites below.
		if (useFoil && Application.HasProLicense() && !string.IsNullOrEmpty(foilSpriteName))
		{
			bool retVal1 = GameMaster.Instance.CardRenderFarm.AcquireOrAddCardRender(renderId, null, foilSpriteName, highRes, useFoil, out retVal, out retCoords);
			if (retVal1)
			{
				return new CardPortrait() { Texture = retVal, TextureCoords = retCoords, RenderFarmEntryId = renderId };
			}
		}

		// load the portrait images, use the best one that fits the desired criteria
		// don't copy to the cardfarm, since this is used for intro and overlay
		string hiResName = spriteName;
		string lowResFullBodyName = spriteName + "_small";
		string lowResTinyBodyName = spriteName + "_small_body";

		// Lookup order is the tiny body sprite when wanted, then the high-res or "_small" sprite,
		// then the base name.
		Sprite spriteObj = null;
		if (tinyBody)
		{
			spriteObj = ResourceObjects.Load(lowResTinyBodyName);
		}
		
		// if still null, try the normal ones
		if (spriteObj == null)
		{
			if (highRes)
			{
				spriteObj = ResourceObjects.Load(hiResName);
			}
			else
			{
				spriteObj = ResourceObjects.Load(lowResFullBodyName);
			}
		}

		// if still null, try just the base portrait
		if (spriteObj == null)
		{
			spriteObj = ResourceObjects.Load(spriteName);
		}

		if (spriteObj != null)
		{
			retVal = spriteObj.texture;
		}
		// Coordinates cover the whole texture; Texture stays null if every candidate failed, and
		// no farm or loader entry is recorded, so Dispose releases nothing.
		retCoords = new Rect(0f, 0f, 1f, 1f);

		return new CardPortrait() { Texture = retVal, TextureCoords = retCoords, RenderFarmEntryId = renderFarmEntry, CardLoaderTextureName = cardloaderEntry, CardLoaderOutput = null };
    }



	/// <summary>
	/// On the foil path the callback runs before this returns. Otherwise the returned portrait
	/// stays empty until the coroutine on target finishes and invokes the callback. An unknown meta
	/// id returns null without calling back.
	/// </summary>
	public static CardPortrait CreateAsync(string metaId, bool useFoil, bool highRes, bool fullBody, MonoBehaviour target, AsyncLoadCompleteDelegate asyncCompleteDel)
	{
		UnitMetaData meta = DataLibrary.Instance.GetUnitMeta(metaId);
		if (meta == null)
		{
			return null;
		}

		bool tinyBody = !useFoil && !highRes && fullBody;
		

		string renderId = metaId +
			(tinyBody ? "_body" : string.Empty) +
			(highRes ? "_high" : "_low");
		string spriteName = meta.PortraitSpriteName;
		string foilSpriteName = meta.FoilPortraitName;

		if (useFoil && Application.HasProLicense() && !string.IsNullOrEmpty(foilSpriteName))
		{
			Texture retVal1; 
			Rect retCoords1 = new Rect();
			bool success = GameMaster.Instance.CardRenderFarm.AcquireOrAddCardRender(renderId, null, foilSpriteName, highRes, useFoil, out retVal1, out retCoords1);
			if (success)
			{
				CardPortrait cp = new CardPortrait() { Texture = retVal1, TextureCoords = retCoords1, RenderFarmEntryId = renderId };
				if (asyncCompleteDel != null)
				{
					asyncCompleteDel(cp);
				}

				return cp;
			}
		}

		// load the portrait images, use the best one that fits the desired criteria
		List<string> texLoadList = new List<string>();
		string hiResName = spriteName;
		string lowResFullBodyName = spriteName + "_small";
		string lowResTinyBodyName = spriteName + "_small_body";

		// Candidates are tried in list order with the base name last; for high res it appears
		// twice, since hiResName equals spriteName.
		if (tinyBody)
		{
			texLoadList.Add(lowResTinyBodyName);
		}

		if (highRes)
		{
			texLoadList.Add(hiResName);
		}
		else
		{
			texLoadList.Add(lowResFullBodyName);
		}

		texLoadList.Add(spriteName);

		CardPortrait cp2 = new CardPortrait();
		// The coroutine runs on target, so it stops if target is destroyed or its GameObject is
		// deactivated; animated is passed as false.
		target.StartCoroutine(AsyncLoadProgress(cp2, texLoadList, renderId, highRes, fullBody, false, asyncCompleteDel));
		return cp2;
	}

	/// <summary>
	/// Reads the platform and resolution tinyart bundle file into memory asynchronously, builds the
	/// bundle from those bytes, loads the JSON index and the numbered atlas textures, then unloads
	/// the bundle. Once the cache exists, it does nothing.
	/// </summary>
	public static IEnumerator PreloadTinyTextures()
	{
		if (s_tinyAssetTextures == null)
		{
			string extendedBundleName = PatchConfig.Instance.PlatformCode + "/" + PatchConfig.Instance.ResolutionCode + "/tinyart.unity3d";

			string path = GameMaster.Instance.FilePatcher.FindAssetBundlePath(extendedBundleName);
			System.IO.FileInfo fi = new System.IO.FileInfo(path);
			// The buffer is sized from the file length, and the read fills it in place.
			byte[] bundleBytes = new byte[fi.Length];
			AsyncFileRead afr = new AsyncFileRead();
			afr.ReadFile(path, bundleBytes, (bool success) => { });
			if (afr != null)
			{
				// Polls once per frame until the read reports completion; an error is only logged,
				// and the bundle is still built from the buffer.
				while (!afr.Update())
				{
					yield return null;
				}

				if (afr.GetError() != null)
				{
					Debug.LogError("error reading asset bundle at path: " + path + ": " + afr.GetError());
				}
			}

			AssetBundleCreateRequest assetBundleRequest = AssetBundle.CreateFromMemory(bundleBytes);
			yield return assetBundleRequest;

			AssetBundle ab = null;
			if (assetBundleRequest != null)
			{
				ab = assetBundleRequest.assetBundle;
				if (ab == null)
				{
					Debug.LogError("Could not load bundle from path " + path);
				}
			}

			bundleBytes = null;

			if (ab == null)
			{
				yield break;
			}

			TextAsset ta = ab.Load("tinyart") as TextAsset;
			s_tinyAssetJson = JSONUtil.Deserialize(ta.text) as Dictionary<string, object>;

			s_tinyAssetTextures = new Dictionary<string, Texture2D>();
			int count = 0;
			// Atlases are numbered from 0, and the first missing one ends the scan, so tinyart_0
			// to tinyart_2 present loads three.
			while (true)
			{
				string currFileName = "tinyart_" + count;
				Texture2D tex = ab.Load(currFileName, typeof(Texture2D)) as Texture2D;
				if (tex == null)
				{
					break;
				}

				s_tinyAssetTextures[currFileName] = tex;
				++count;
			}

			// Unload(false) frees the bundle but keeps the already loaded textures held in the
			// cache.
			ab.Unload(false);

		}
	}

	/// <summary>
	/// Returns null until a preload has finished. When the cache is empty it starts one on the
	/// shell scene, but the preload yields before filling the cache, so that same call still
	/// returns null.
	/// </summary>
	public static CardPortrait GetTinyTexture(string metaId)
	{
		UnitMetaData meta = DataLibrary.Instance.GetUnitMeta(metaId);
		if (meta == null)
		{
			return null;
		}

		if (s_tinyAssetTextures == null)
		{
			ShellRoot shell = LoadableSceneContent.GetLoadedScene<ShellRoot>();

			shell.StartCoroutine(PreloadTinyTextures());

			if (s_tinyAssetTextures == null)
			{
				return null;
			}
		}

		Dictionary<string, object> tinyAssetData;
		// The index key is the portrait sprite name plus "_small"; its entry names the atlas file
		// and a rect.
		if (JSONUtil.TryGetObjectFromJSON(s_tinyAssetJson, meta.PortraitSpriteName + "_small", out tinyAssetData))
		{
			string tex2dName = JSONUtil.GetStringFromJSON(tinyAssetData, "atlas", null);
			// When the name contains ".png", the last four characters are dropped, so
			// "tinyart_3.png" becomes "tinyart_3".
			if (tex2dName.Contains(".png"))
			{
				tex2dName = tex2dName.Substring(0, tex2dName.Length - 4);
			}

			if (!s_tinyAssetTextures.ContainsKey(tex2dName))
			{
				return null;
			}

			Texture2D atlas = s_tinyAssetTextures[tex2dName];


			List<float> texRect = JSONUtil.GetFloatListFromJSON(tinyAssetData, "rect", null);
			if (texRect == null)
			{
				return null;
			}

			// The values x, y, width and height serve as UV offset and scale in ApplyToMaterial;
			// no farm or loader entry is recorded, so Dispose releases nothing.
			Rect actualDimensions = new Rect(texRect[0], texRect[1], texRect[2], texRect[3]);

			return new CardPortrait() { Texture = atlas, TextureCoords = actualDimensions };
		}

		return null;
	}


	/// <summary>
	/// Takes names from the front of texLoadList and loads each from asset bundles until one yields
	/// a texture. That load stays held by recording its name and output on the portrait, and a load
	/// without a texture is released. If cp is disposed mid-wait, the pending load is released and
	/// the loop stops; the missing portrait is then set and the callback still runs.
	/// </summary>
	static IEnumerator AsyncLoadProgress(CardPortrait cp, List<string> texLoadList, string renderId, bool highRes, bool fullBody, bool animated, AsyncLoadCompleteDelegate asyncCompleteDel)
	{
		Texture texture = null;
		Rect textureCoords = new Rect(0f, 0f, 1f, 1f);
		string loaderTextureName = null;
		CardLoader.CardOutput cardOutput = null;
		while (texLoadList.Count > 0)
		{
			string testTextureName = texLoadList[0];
			texLoadList.RemoveAt(0);

			CardLoader.CardOutput testCardOutput = new CardLoader.CardOutput();
			if (ResourceObjects.LoadFromAssetBundle(testTextureName, testCardOutput, null))
			{
				// wait for done
				while (!testCardOutput.Done && !cp.IsDisposed)
				{
					yield return null;
				}

				if (cp.IsDisposed || testCardOutput.Texture == null)
				{
					ResourceObjects.ReleaseFromAssetBundle(testTextureName, testCardOutput);
				}
			}

			if (cp.IsDisposed)
            {
                break;
            }

            if (testCardOutput.Texture != null)
			{
				texture = testCardOutput.Texture;
				textureCoords = new Rect(0f, 0f, 1f, 1f);
				loaderTextureName = testTextureName;
				cardOutput = testCardOutput;
				break;
			}
		}

		// if valid, transfer to the render farm. otherwise, use the missing portrait.
		if (texture != null)
		{
			cp.Texture = texture;
			cp.TextureCoords = textureCoords;
			cp.CardLoaderTextureName = loaderTextureName;
			cp.CardLoaderOutput = cardOutput;
			// Only low-res, portrait-only, non-animated art is copied into the render farm; on
			// success the portrait holds both the farm entry and the loader texture, and Dispose
			// releases both.
			bool shouldAtlas = !highRes && !fullBody && !animated;
			if (shouldAtlas && Application.HasProLicense() == true)
			{
				Texture newTexture;
				Rect newTexCoords;
				bool success = GameMaster.Instance.CardRenderFarm.AcquireOrAddCardRender(renderId, texture, null, highRes, animated, out newTexture, out newTexCoords);
				if (success)
				{
					cp.Texture = newTexture;
					cp.TextureCoords = newTexCoords;
					cp.RenderFarmEntryId = renderId;
				}
				else
				{
					Debug.LogError("Error adding to cardrenderfarm: " + renderId);
				}
			}
		}
		else
		{
			// texture not found in asset bundle
			texture = Resources.Load<Texture2D>("MissingPortrait");
			cp.Texture = texture;
			cp.TextureCoords = new Rect(0f, 0f, 1f, 1f);
		}

		if (asyncCompleteDel != null)
		{
			asyncCompleteDel(cp);
		}
	}
}
