/*
 * Switches the UI between pointer and navigation modes. Moving or clicking the mouse shows and
 * unlocks the cursor and clears the EventSystem selection, remembering the selected Button. Axis
 * input above 0.5, a non-mouse key press or a held KeyCode in the checked range hides and locks
 * the cursor and restores that Button when nothing active is selected.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

public class MouseKeyboardUIFix : MonoBehaviour
{
    private Vector3 lastMousePosition;
    private Button lastSelectedButton;

    private void Start()
    {
        lastMousePosition = Input.mousePosition;
    }

    void Update()
    {
        if (Input.mousePosition != lastMousePosition || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
            {
                lastSelectedButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
                EventSystem.current.SetSelectedGameObject(null);
            }

            lastMousePosition = Input.mousePosition;
        }

        float dirX = Input.GetAxisRaw("Horizontal");
        float dirY = Input.GetAxisRaw("Vertical");

        bool joystickButtonPressed = false;
        // KeyCode values 330 through 349 are tried in turn, and the loop stops at the first one
        // held.
        for (int key = 330; key <= 349; key++)
        {
            if (Input.GetKey((KeyCode)key))
            {
                joystickButtonPressed = true;
                break;
            }
        }

        // Includes the middle button, unlike the pointer check above, so a middle click with no
        // movement changes neither mode.
        bool mouseClick = Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2);

        // The final mouseClick == false means any mouse click this frame blocks the switch to
        // navigation, even while axis input is held.
        if (((Mathf.Abs(dirX) > 0.5f || Mathf.Abs(dirY) > 0.5f || (Input.anyKeyDown && mouseClick == false )) || joystickButtonPressed) && mouseClick == false)
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

            if (EventSystem.current != null)
            {
                // Selection is restored only when none is active, so keyboard navigation resumes
                // on the button the mouse cleared.
                if (EventSystem.current.currentSelectedGameObject == null ||
                    EventSystem.current.currentSelectedGameObject.activeInHierarchy == false)
                {
                    if (lastSelectedButton != null)
                    {
                        lastSelectedButton.Select();
                    }
                }
            }
        }
    }
}
