using Next.Input;
using UnityEngine;

/// <summary>
/// On the in-game UI: hands the joystick's direction and the boost button to the game's input
/// manager, which takes input once the server has accepted the join.
/// </summary>
public class JoystickBehaviour : MonoBehaviour
{
    private bool isBoosting;

    public void OnJoystickMove(Vector2 direction)
    {
        InputManager input = GetInputManager();
        if (input != null)
        {
            input.OnJotstickMove(direction.x, direction.y, isBoosting);
        }
    }

    public void OnBoostDown()
    {
        isBoosting = true;
        InputManager input = GetInputManager();
        if (input != null)
        {
            input.OnBeginBoost();
        }
    }

    public void OnBoostUp()
    {
        isBoosting = false;
        InputManager input = GetInputManager();
        if (input != null)
        {
            input.OnEndBoost();
        }
    }

    private InputManager GetInputManager()
    {
        Next.Game.Game game = Camera.main.GetComponent<GameBehaviour>().game;
        if (game == null || !game.inputManager.getEnable())
        {
            return null;
        }
        return game.inputManager;
    }
}
