/*
 * Passes CrystalStoreScreen a callback that is run with true after a verified purchase.
 */
using System;

public class CrystalStoreScreenParameters : StateParameters {
	public System.Action<bool> purchaseFinishedCallback;
}
