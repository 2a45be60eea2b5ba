using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BattleFSM;

public class ScreenClickEffect : MonoBehaviour {

	public const int PARTICLE_MAX = 5;

	[SerializeField] private GameObject _burstParticlePrefab;
	private ParticleSystem[] _burstParticlePool = new ParticleSystem[PARTICLE_MAX];

	private int _clickIndex = 0;

	public static bool isInBattle;

	// Use this for initialization
	void Start () {
		isInBattle = false;

		for (int i = 0; i < PARTICLE_MAX; i++) {
			GameObject pObj = Instantiate(_burstParticlePrefab);
			_burstParticlePool[i] = pObj.GetComponent<ParticleSystem>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Clicks burst only when no battle FSM manager exists.
		if (BattleFSMManager.GetInstance() == null) {
			// A held finger bursts once, when it touches down.
			if ((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) || Input.GetKeyDown (KeyCode.Mouse0)) {
				// z is the distance from the camera for ScreenToWorldPoint. A touch takes
				// precedence over the mouse.
				Vector3 pos = Input.touchCount > 0 ? new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 50f) : new Vector3(Input.mousePosition.x, Input.mousePosition.y, 50f);
				pos = Camera.main.ScreenToWorldPoint(pos);
				StartCoroutine(PlayClickFx(pos));
			}
		}
	}

	private IEnumerator PlayClickFx (Vector3 pos) {
		// Captured before the increment so the check after the wait can tell whether the particle
		// was taken over.
		int clickIndex = _clickIndex;
		// A round-robin pool: the sixth click reuses the particle of the first.
		ParticleSystem particle = _burstParticlePool[_clickIndex%PARTICLE_MAX];

		particle.transform.position = pos;
		particle.gameObject.SetActive(true);
		particle.Play();
		_clickIndex++;
		
		yield return new WaitForSeconds(particle.duration);

		// A click PARTICLE_MAX later has taken this particle over; its own burst hides it.
		if (_clickIndex <= clickIndex + PARTICLE_MAX)
			particle.gameObject.SetActive(false);
	}
}
