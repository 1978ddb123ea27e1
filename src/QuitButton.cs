/*
 * Click quits the application; Unity ignores the quit in the editor.
 */
using UnityEngine;

class QuitButton : MonoBehaviour
{
    public void Click()
    {
        Application.Quit();
    }
}
