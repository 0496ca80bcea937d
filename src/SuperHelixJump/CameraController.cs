using UnityEngine;

namespace SuperHelixJump
{
	public class CameraController : MonoBehaviour
	{
		public static CameraController instance;

		public Transform _playerTransform;
		public float yOffset;
		private Transform _transform;

		private void Awake()
		{
			instance = this;
			_transform = GetComponent<Transform> ();
		}

		//LateUpdate is called more less when done update
		private void LateUpdate()
		{
			//if game is over then we dont want to move the camera up
			if (GameManager.instance.curGameState != GameManager.gameState.running)
				return;
			
			// The camera only moves down. With y = 10, yOffset = 5 and the ball at 3, it goes to
			// 8; with the ball at 7 it stays at 10.
			_transform.position = new Vector3 (0, Mathf.Min (_playerTransform.position.y,transform.position.y - yOffset) + yOffset, -50);
		}
	} 

}
