using UnityEngine;

namespace SuperHelixJump
{
    /// <summary>
    /// One ring of the tower: parts tagged plain, fail or finish, and a trigger under them that the ball falls
    /// through.
    /// </summary>
    public class PlatformBehavior : MonoBehaviour
    {
        public void ChangeColorTheme()
        {
            ColorTheme theme = ColorThemes.instance._stageColors[GameManager.instance.colorsToPic];
            foreach (Renderer part in GetComponentsInChildren<Renderer>())
            {
                if (part.tag == "fail")
                {
                    part.material.color = theme.failColor;
                }
                else if (part.tag == "finish")
                {
                    part.material.color = theme.finishColor;
                }
                else
                {
                    part.material.color = theme.solidColor;
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // AddScore reads the combo before it is raised, so a combo of 2 at level 3 scores 9. The ring breaks
            // away, so it scores once and leaves the gap that ReviveGame fills.
            GameManager.instance.AddScore();
            PlayerController.instance.comboCounter++;
            Destroy(gameObject);
        }
    }
}
