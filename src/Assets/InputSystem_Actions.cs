// Unity generates this class from the project's input actions asset (InputSystem_Actions.inputactions);
// here it is written by hand with the same actions and bindings: Player/Move (W A S D and the arrow keys),
// Player/Attack (left mouse button), Player/Sprint (left shift).
using UnityEngine.InputSystem;

public class InputSystem_Actions
{
    private readonly InputActionMap m_Player;
    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Attack;
    private readonly InputAction m_Player_Sprint;

    public InputSystem_Actions()
    {
        m_Player = new InputActionMap("Player");
        m_Player_Move = m_Player.AddAction("Move", InputActionType.Value);
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s").With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow").With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
        m_Player_Attack = m_Player.AddAction("Attack", InputActionType.Button, "<Mouse>/leftButton");
        m_Player_Sprint = m_Player.AddAction("Sprint", InputActionType.Button, "<Keyboard>/leftShift");
    }

    public PlayerActions Player => new PlayerActions(this);

    public struct PlayerActions
    {
        private readonly InputSystem_Actions m_Wrapper;

        public PlayerActions(InputSystem_Actions wrapper) { m_Wrapper = wrapper; }

        public InputAction Move => m_Wrapper.m_Player_Move;
        public InputAction Attack => m_Wrapper.m_Player_Attack;
        public InputAction Sprint => m_Wrapper.m_Player_Sprint;

        public void Enable() => m_Wrapper.m_Player.Enable();
        public void Disable() => m_Wrapper.m_Player.Disable();
    }
}
