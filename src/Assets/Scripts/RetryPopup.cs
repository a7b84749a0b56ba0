/*
 * Error popup variant whose OK button retries and whose Cancel button can move to another state.
 */
using UnityEngine;

public class RetryPopup : ErrorPopup
{
    public RetryPopup()
    {

    }

    public override void Initialize( StateParameters parameters )
    {
        base.Initialize( parameters );

        RetryPopupParameters rparameters = parameters as RetryPopupParameters;
        if( rparameters != null )
        {
        }
    }

    public override void ActionKey( string key )
    {

        if( key == "OkayButton" )
        {
			if( m_retryFunction != null )
			{							
				// The popup is removed before the retry callback runs; without a callback, OK
				// falls through to the base class.
				StateBehavior.RemoveTopState();
				
				if( m_retryFunction != null )
				{
					m_retryFunction( true );
				}
				return;
			}
        }
        else if( key == "CancelButton" )
        {
            if( !string.IsNullOrEmpty( m_nextState ) )
            {
                // NEXT_STATE asks the shell root to advance, any other name is run as a state, and
                // an empty one just closes the popup.
                if( m_nextState == NEXT_STATE ) {
                    m_shellRoot.GoToNextState();
                } else {
                    StateBehavior.RunState( m_nextState );
                }
                return;
            }
            else {
                key = "ButtonBack";
            }
        }

        base.ActionKey( key );
    }
}

public class RetryPopupParameters : ErrorPopupParameters
{
    public RetryPopupParameters()
    {
    }
}
