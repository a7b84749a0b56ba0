/*
 * Carries the callback handed on to the expand-inventory popup.
 */
using System;

public class CapacityReachedPopupParameters : StateParameters
{
  public Action<bool> expandFinishCallback;
}
