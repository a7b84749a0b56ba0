/*
 * Store menu screen whose Awake and Initialize overrides only call the GenericMenuScreen base.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StoreMenuScreen : GenericMenuScreen
{
  protected override void Awake()
  {
    base.Awake();
  }

  public override void Initialize(StateParameters parameters)
  {
    base.Initialize(parameters);
  }
}
