/*
 * Error popup settings: title, reason, next state and retry callback.
 */
using System;
using UnityEngine;

public class ErrorPopupParameters : SearchPlayerParameters
{
	public string title;
	public string failReason;
	public string nextState;
	
	public Action<bool> retryFunction;
}
