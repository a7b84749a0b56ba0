/*
 * Base class for battle minigames. BeginMinigame takes the simulation objects from the assigned
 * MinigameManager and notifies the listener. Subclasses handle damage and health events.
 * PositionToMatchGuidelines scales and moves a holder supplied by the subclass so that its two
 * guideline points span a chosen fraction of the screen width.
 */
using UnityEngine;

public abstract class BaseMinigame : MonoBehaviour
{
  protected SimulationMaster  m_simulationMaster = null;
  protected BattleSimulation  m_battleSimulation = null;
  protected MiniGameListener  m_listener = null;
  protected MinigameManager   m_minigameManager = null;

  public MiniGameListener Listener            { get { return m_listener; } set { m_listener = value; } }
  public MinigameManager MinigameManager      { get { return m_minigameManager; } set { m_minigameManager = value; } }

  protected virtual void Awake()
  {
  }

  protected virtual void Start()
  {
  }

  public virtual void BeginMinigame(SkirmishParameters skirmishParams)
  {
    // MinigameManager must be set before this call, because both simulation references are read
    // from it.
    m_simulationMaster = m_minigameManager.SimulationMaster;
    m_battleSimulation = m_simulationMaster.BattleSimulation;

    if (m_listener != null)
    {
      m_listener.OnMinigameStarted(this);
    }
  }

  public abstract void OnVisualDamageEvent(BattleEvent be);

  public abstract void OnVisualHealthEvent(BattleEvent be);

  protected abstract void GetMinigameGuidelines(out Transform mainHolder, out Vector3 leftPoint, out Vector3 rightPoint);

  public void PositionToMatchGuidelines(float startScreenPctX, float endScreenPctX)
  {
    Transform mainHolder;
    Vector3 leftPoint;
    Vector3 rightPoint;
    GetMinigameGuidelines(out mainHolder, out leftPoint, out rightPoint);

    Camera camera = m_minigameManager.SimulationMaster.BattleCamera;

    Vector3 leftScreen = camera.WorldToScreenPoint(mainHolder.TransformPoint(leftPoint));
    Vector3 rightScreen = camera.WorldToScreenPoint(mainHolder.TransformPoint(rightPoint));
    float currentWidth = rightScreen.x - leftScreen.x;
    float targetWidth = (endScreenPctX - startScreenPctX) * Screen.width;

    // A near-zero current span would give an enormous scale, so scaling is skipped in that case.
    // For example, a span of 200 px on a 1000 px screen with a range of 0.2 to 0.8 targets 600 px,
    // which triples the scale.
    if (Mathf.Abs(currentWidth) > 0.0001f)
    {
      mainHolder.localScale = mainHolder.localScale * (targetWidth / currentWidth);
    }

    // The left point is read again after scaling. It is then moved within its own z plane onto the
    // ray through the target screen x, keeping its screen y.
    Vector3 worldLeft = mainHolder.TransformPoint(leftPoint);
    Ray targetRay = camera.ScreenPointToRay(new Vector3(startScreenPctX * Screen.width, leftScreen.y, 0.0f));
    Vector3 targetLeft = GameUtil.GetRayIntersectionAtZPlane(targetRay, worldLeft.z);
    mainHolder.position += targetLeft - worldLeft;
  }
}
