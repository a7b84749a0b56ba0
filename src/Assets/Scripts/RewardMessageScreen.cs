/*
 * Screen that adds no behavior to the base shell screen, with an empty parameters type for
 * launching it.
 */
using UnityEngine;

public class RewardMessageScreen : BaseShellScreen
{
    public RewardMessageScreen()
    {

    }

    public override void Initialize( StateParameters parameters )
    {
        base.Initialize( parameters );
    }
}

public class RewardMessageScreenParameters : StateParameters
{
    public RewardMessageScreenParameters()
    {

    }
}
