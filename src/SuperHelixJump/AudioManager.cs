/*
 * Plays one-shot sound effects through the first AudioSource on this object, reached by other code
 * through a static instance set in Awake.
 */
using UnityEngine;

namespace SuperHelixJump
{
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager instance;

        private AudioSource[] _audioSources;

        public float sfxVolume = 1f;
        public float musicVolume = 1f;

        private void Awake()
        {
            instance = this;
            _audioSources = GetComponents<AudioSource>();
        }

        private void Start()
        {
           
        }

        public void PlaySfx(AudioClip _clip,float _volume,float _pitch)
        {
            // Effective volume is sfxVolume times _volume: 0.5 and 0.8 give 0.4.
            _audioSources[0].volume = sfxVolume * _volume;
            _audioSources[0].pitch = _pitch;
            _audioSources[0].PlayOneShot(_clip);
        }
    }
}
