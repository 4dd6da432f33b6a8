using UnityEngine;

/// <summary>
/// Base class for module-specific attack behaviours.
/// Each unique module asset gets a prefab with a custom subclass.
/// PlayerCombat instantiates this as a child while the module is equipped.
/// </summary>
public abstract class PlayerAttackBehaviour : MonoBehaviour
{
  protected PlayerCombat Combat { get; private set; }
  protected PlayerBody Body { get; private set; }
    protected Rigidbody Rb { get; private set; }

  public void Initialize(PlayerCombat combat, PlayerBody body, Rigidbody rb)
  {
    Combat = combat;
    Body = body;
      Rb = rb;
  }

  public abstract void ExecuteAttack(int comboStep, bool rejected);
    public abstract void ExecuteDodge(Vector3 dir, bool rejected);
}
