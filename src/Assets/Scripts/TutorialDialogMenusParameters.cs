/// <summary>
/// Carries the JIT tutorial whose texts TutorialDialogMenus steps through.
/// </summary>
public class TutorialDialogMenusParameters : StateParameters
{
    public TutorialManager.TutorialJITMenu tutorial;
}
