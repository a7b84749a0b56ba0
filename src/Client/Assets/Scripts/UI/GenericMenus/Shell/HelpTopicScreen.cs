/*
 * Behaves as GenericMenuScreen; both overrides only call the base implementation.
 */
using UnityEngine;

public class HelpTopicScreen : GenericMenuScreen
{
  protected override void Awake()
  {
    base.Awake();
  }
  
  public override void Initialize( StateParameters parameters )
  {
    base.Initialize( parameters );
  }
}
