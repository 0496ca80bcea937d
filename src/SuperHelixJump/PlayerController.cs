using UnityEngine;

namespace SuperHelixJump
{
    /// <summary>
    /// The ball. While the game runs, a plain ring part bounces it, a fail part ends the run and the finish ring
    /// ends the level.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        public static PlayerController instance;

        // Rings fallen through since the last bounce; PlatformBehavior raises it, AddScore reads it.
        public int comboCounter;

        public float bounceSpeed = 6f;
        public AudioClip bounceClip;

        private Rigidbody _rigidbody;

        private void Awake()
        {
            instance = this;
            _rigidbody = GetComponent<Rigidbody>();
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (GameManager.instance.curGameState != GameManager.gameState.running)
                return;

            if (collision.gameObject.tag == "fail")
            {
                // Stopped until ReviveGame makes it non-kinematic again.
                _rigidbody.isKinematic = true;
                GameManager.instance.GameOver();
            }
            else if (collision.gameObject.tag == "finish")
            {
                GameManager.instance.Finish();
            }
            else
            {
                _rigidbody.velocity = new Vector3(0f, bounceSpeed, 0f);
                comboCounter = 0;
                AudioManager.instance.PlaySfx(bounceClip, 1f, 1f);
            }
        }
    }
}
