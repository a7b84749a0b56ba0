// Stand-in for Soomla.Store.SoomlaStore (in-app billing): answers unpaid; a purchase starts and is cancelled on later frames, unless a test calls CompleteNextPurchaseForTest.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
	public static class SoomlaStore
	{
		private static SoomlaStoreRunner s_runner;
		private static Dictionary<string, string> s_testPurchaseExtra;

		public static void Initialize(IStoreAssets storeAssets)
		{
			StoreInfo.SetStoreAssets(storeAssets);
		}

		/// <summary>
		/// Empty here; Soomla starts its billing service in the background.
		/// </summary>
		public static void StartIabServiceInBg()
		{
		}

		public static void StopIabServiceInBg()
		{
		}

		public static void CompleteNextPurchaseForTest(Dictionary<string, string> extra)
		{
			s_testPurchaseExtra = extra;
		}

		public static void BuyMarketItem(string productId, string payload)
		{
			if (s_runner == null)
			{
				GameObject go = new GameObject("SoomlaStore");
				go.hideFlags = HideFlags.HideAndDontSave;
				Object.DontDestroyOnLoad(go);
				s_runner = go.AddComponent<SoomlaStoreRunner>();
			}
			Dictionary<string, string> extra = s_testPurchaseExtra;
			// Consumed by this one purchase; later ones are cancelled until
			// CompleteNextPurchaseForTest is called again.
			s_testPurchaseExtra = null;
			s_runner.StartCoroutine(Answer(StoreInfo.GetPurchasableItemWithProductId(productId), payload, extra));
		}

		private static IEnumerator Answer(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
		{
			yield return null;
			StoreEvents.OnMarketPurchaseStarted(item);
			yield return null;
			if (extra != null)
			{
				StoreEvents.OnMarketPurchase(item, payload, extra);
			}
			else
			{
				StoreEvents.OnMarketPurchaseCancelled(item);
			}
		}
	}
}
